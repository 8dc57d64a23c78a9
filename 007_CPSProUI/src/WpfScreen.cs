using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace CPSProUI
{
    /// <summary>
    /// The monitor a WPF window is on, with its areas in device-independent units (the window's
    /// DPI scale applied to the Windows Forms screen's pixel rectangles).
    /// </summary>
    public class WpfScreen
    {
        private readonly System.Windows.Forms.Screen _screen;
        private readonly DpiScale _dpi;

        private WpfScreen(System.Windows.Forms.Screen screen, DpiScale dpi)
        {
            _screen = screen;
            _dpi = dpi;
        }

        public static WpfScreen GetScreenFrom(Window window)
        {
            var handle = new WindowInteropHelper(window).Handle;
            return new WpfScreen(System.Windows.Forms.Screen.FromHandle(handle), VisualTreeHelper.GetDpi(window));
        }

        public Rect WorkingArea => ToDip(_screen.WorkingArea);

        public Rect DeviceBounds => ToDip(_screen.Bounds);

        public bool IsPrimary => _screen.Primary;

        private Rect ToDip(System.Drawing.Rectangle r)
        {
            return new Rect(r.X / _dpi.DpiScaleX, r.Y / _dpi.DpiScaleY, r.Width / _dpi.DpiScaleX, r.Height / _dpi.DpiScaleY);
        }
    }
}
