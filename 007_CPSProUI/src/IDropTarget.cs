/*
 * Declares the COM drop-target interface so managed code can drive a COM drop handler directly: a
 * caller passes its data to DragEnter and then Drop.
 */
using System;
using System.Runtime.InteropServices;

namespace CPSProUI
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00000122-0000-0000-C000-000000000046")]    
    public interface IDropTarget
    {
        void DragEnter(IDataObject pDataObj,
                    uint grfKeyState,
                    System.Drawing.Point pt,
                    ref uint pdwEffect);

        /// <summary>
        /// Keep the members in this order, because a ComImport interface is called by vtable slot,
        /// not by name.
        /// </summary>
        void DragOver(uint grfKeyState,
                        System.Drawing.Point pt,
                        ref uint pdwEffect);

        void DragLeave();

        void Drop(IDataObject pDataObj,
                    uint grfKeyState,
                    System.Drawing.Point pt,
                    ref uint pdwEffect);
    }
}
