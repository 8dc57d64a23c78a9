/*
 * Exposes a WPF window's native handle through the Windows Forms IWin32Window interface, so it can
 * be passed to Windows Forms APIs as an owner. Handle is IntPtr.Zero when no window is found.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace CPSProUI
{
    /// <summary>
    /// This class wraps a WPF window and gives a Win32 handle to it.
    /// </summary>
    public class Win32Window : IWin32Window
    {
        public Win32Window(DependencyObject depObject)
        {
            // Finds the window that hosts the given element; an element not in any window yields a
            // zero handle.
            Window window = Window.GetWindow(depObject);
            if (window != null)
            {
                WindowInteropHelper wih = new WindowInteropHelper(window);
                // WindowInteropHelper returns IntPtr.Zero for a window that has not yet been
                // shown.
                Handle = wih.Handle;
            }
            else
            {
                Handle = IntPtr.Zero;
            }
        }

        public Win32Window(Window window)
        {
            if (window != null)
            {
                WindowInteropHelper wih = new WindowInteropHelper(window);
                Handle = wih.Handle;
            }
            else
            {
                Handle = IntPtr.Zero;
            }
        }

        public IntPtr Handle { get; private set; }
    }
}
