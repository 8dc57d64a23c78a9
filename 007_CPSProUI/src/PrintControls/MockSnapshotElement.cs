/*
 * Placeholder element that reserves a fixed area and marks it visibly. It asks for its width in
 * inches at 96 units per inch and a height of 300. It draws an inset border around the given
 * bounds, an X across the area it asked for, and its text with the width in red, centred.
 */
using System.Windows;
using WpfChart;
using System.Windows.Media;
using System.Globalization;

namespace CPSProUI.PrintControls
{
    public class MockSnapshotElement : ISnapshotElement
    {
        private string _text = "";
        private double _width = 1;

        public MockSnapshotElement(string text, double widthInInches = 1.0)
        {
            _text = text;
            _width = widthInInches;
        }

        #region ISnapshotElement Members

        public Size GetRequiredSize()
        {
            // 96 device-independent units per inch, so 1.5 inches gives 144. The height is always
            // 300.
            return new Size(_width * 96, 300);
        }

        public void TakeSnapshot(System.Windows.Media.DrawingContext context, Rect bounds)
        {
            Pen pen = new Pen(Brushes.Black, 1);
            Rect rect = new Rect(bounds.Left, bounds.Top, bounds.Width, bounds.Height);
            rect.Inflate(-2, -2);
            context.DrawRectangle(null, pen, rect);

            // The X covers the requested size from the top-left corner, which differs from the
            // border when the caller allots another size.
            rect = new Rect(bounds.Left, bounds.Top, _width * 96, 300);
            rect.Inflate(-2, -2);
            context.DrawLine(pen, rect.TopLeft, rect.BottomRight);
            context.DrawLine(pen, rect.TopRight, rect.BottomLeft);

            FormattedText text = new FormattedText(_text + "\r\nWidth: " + _width.ToString("0.0") + "in", CultureInfo.CurrentUICulture, System.Windows.FlowDirection.LeftToRight, new Typeface("Arial"), 10, Brushes.Red);
            context.DrawText(text, new Point(bounds.Left + (bounds.Width - text.Width) / 2, bounds.Top + (bounds.Height - text.Height) / 2));
        }

        #endregion
    }
}
