/*
 * Declares Win32 interop types for shell drag and drop: the sequential DROPFILES layout and the
 * COM IDropTarget interface with its enter, over, leave and drop callbacks.
 */
namespace CPSProUI
{
    using System;
    using System.Drawing;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Threading;

    // Declare signatures for Win32
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct DROPFILES
    {
        /// <summary>
        /// In the Win32 layout this is the byte offset from the start of the structure to the file
        /// name list. fWide marks whether the names are wide characters.
        /// </summary>
        public int pFiles;
        public System.Drawing.Point pt;
        public int fNC;
        public int fWide;
    }

    /// <summary>
    /// For a ComImport interface based on IUnknown, the method order must match the native vtable
    /// order, so these members must not be reordered.
    /// </summary>
    [ComImport]
    [Guid("00000122-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDropTarget
    {
        void DragEnter([In] System.Runtime.InteropServices.ComTypes.IDataObject dataObject, [In] uint keyState, [In] System.Drawing.Point pt, [In, Out] ref uint effect);

        void DragOver([In] uint keyState, [In] System.Drawing.Point pt, [In, Out] ref uint effect);

        void DragLeave();

        void Drop([In] System.Runtime.InteropServices.ComTypes.IDataObject dataObject, [In] uint keyState, [In] System.Drawing.Point pt, [In, Out] ref uint effect);
    }
}
