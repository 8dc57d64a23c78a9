using System;
using System.Runtime.InteropServices;

namespace CPSProUI
{
    /// <summary>
    /// Screen and theme queries the windowing code reads as Win32.DPI and Win32.IsAppThemed(),
    /// added to Prinonia.Core.Win32.
    /// </summary>
    public static class Win32Extensions
    {
        private const int LOGPIXELSX = 88;

        extension(Prinonia.Core.Win32)
        {
            /// <summary>The system's logical pixels per inch (96 at 100% scaling).</summary>
            public static int DPI
            {
                get
                {
                    IntPtr hdc = GetDC(IntPtr.Zero);
                    try
                    {
                        return GetDeviceCaps(hdc, LOGPIXELSX);
                    }
                    finally
                    {
                        ReleaseDC(IntPtr.Zero, hdc);
                    }
                }
            }

            /// <summary>Non-zero when visual styles are on for this application.</summary>
            public static int IsAppThemed()
            {
                return UxIsAppThemed();
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("uxtheme.dll", EntryPoint = "IsAppThemed")]
        private static extern int UxIsAppThemed();
    }
}
