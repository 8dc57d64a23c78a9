/*
 * Hosts a native preview window inside WPF through HwndHost, remembering its requested pixel size,
 * aspect ratio and a name that appears in console trace lines. The constructor records these
 * values and subscribes to Unloaded. Native teardown goes through DestroyWindowCore, while Dispose
 * logs before handing off to the HwndHost base disposal.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

using Prinonia.Media.Util;

namespace Prinonia.Media.Presentation
{
    public partial class PreviewWindow : System.Windows.Interop.HwndHost
    {
        private unsafe HWND__* _hwnd = null;
        private int _width;
        private int _height;
        
        private double _renderAspectRatio;
        
        private string _previewWindowName;
        private IPreviewSource _previewSource;
        
        private PUnknown _videoRendererWindow = null;

        private bool initialized = false;
        private void InitializeGlobals()
        {
            if ( !initialized )
            {
                initialized = true;
            }
        }
        
        private void HandleUnloaded( object sender, RoutedEventArgs rea )
        {
            Console.WriteLine("{0} was unloaded", _previewWindowName);
        }
        
        /// <summary>
        /// Destroys the window through the stored _hwnd, which is the same handle GetHandle
        /// returns.
        /// </summary>
        protected override unsafe void DestroyWindowCore(System.Runtime.InteropServices.HandleRef hwnd)
        {
            Console.WriteLine("{0} was destroyed (DestroyWindowCore)", _previewWindowName);
            
            Module1.DestroyWindow((HWND__*)_hwnd);
        }
        
        private void InternalDispose()
        {
            Console.WriteLine("{0} was disposed (DestroyWindowCore)", _previewWindowName);
        }
        
        /// <summary>
        /// If any step throws, needDispose is still true, so the finally block disposes the base
        /// host before the exception leaves the constructor.
        /// </summary>
        public PreviewWindow(float width, float height, string previewWindowName)
        {
            bool needDispose = true;
            try
            {
                // Casting to int truncates toward zero, so a width of 640.7 becomes 640.
                _width = (int)width;
                _height = (int)height;
                
                // The ratio is taken from the untruncated floats, so 1280 by 720 gives about
                // 1.778. A zero height yields infinity, not an exception.
                _renderAspectRatio = width/height;
                
                _previewWindowName = previewWindowName;
                
                _previewSource = null;
                
                Unloaded += HandleUnloaded;
                needDispose = false;
            }
            finally
            {
                if (needDispose)
                {
                    base.Dispose(true);
                }
            }
        }
        
        public unsafe void* GetHandle()
        {
            return _hwnd;
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Base disposal sits in the finally block so the host is still released if
                // InternalDispose throws.
                try
                {
                   InternalDispose();              
                }
                finally
                {               
                    base.Dispose(true);
                }              
            }
            else
            {
                base.Dispose(false);
            }
        }       
    }
}
