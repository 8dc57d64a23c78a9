using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Prinonia.Video
{
    /// <summary>
    /// Over the panel's own area, mouse input goes to the window beneath it in the same thread, so
    /// the panel gets no mouse events. Child controls are separate windows and still get theirs.
    /// </summary>
    internal class CustomTableLayoutPanel : TableLayoutPanel
    {
        // Constants for message handling
        private const int WM_NCHITTEST = 0x84;  // Message type that checks cursor hover
        private const int HTTRANSPARENT = -1;    // This value tells Windows "pass this message through"

        // This method intercepts Windows messages related to mouse hover
        protected override void WndProc(ref Message m)
        {
            // If Windows is checking if the mouse is over this control
            if (m.Msg == WM_NCHITTEST)
            {
                m.Result = (IntPtr)HTTRANSPARENT; // Force hover to pass through
                return; // Stop default handling
            }

            // Otherwise, handle all other messages normally
            base.WndProc(ref m);
        }
    }
}
