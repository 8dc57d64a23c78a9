/*
 * Adorner that draws a small marker circle at the right edge of the adorned channel canvas. The
 * circle sits at the channel's vertical offset, clamped into a band set by the channel's index and
 * the total channel count. It then draws a two-tone bent arrow from the marker to the channel's
 * last point, which is clamped to stay inside the element and left of the marker.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace WpfChart
{
    public class SimpleCircleAdorner : Adorner
    {
        private double _verticalOffset;

        public SimpleCircleAdorner(UIElement adornedElement, double verticalOffset)
            : base(adornedElement)
        {
            _verticalOffset = verticalOffset;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Point point = new Point(0, 0);

            var channel = AdornedElement as ChannelCanvas;
            if (channel != null)
            {
                point = new Point(AdornedElement.RenderSize.Width, channel.ChannelVerticalOffset);
                // Clamps Y to a per-channel band. With ChannelIndex 2, ChannelCount 5 and height
                // 400, Y stays between 2 * 22 = 44 and 400 - 3 * 22 = 334.
                if (point.Y < channel.ChannelIndex * 22)
                {
                    point.Y = channel.ChannelIndex * 22;
                }
                if (point.Y > AdornedElement.RenderSize.Height - (channel.ViewportManager.ChannelController.ChannelCount - channel.ChannelIndex) * 22)
                {
                    point.Y = AdornedElement.RenderSize.Height - (channel.ViewportManager.ChannelController.ChannelCount - channel.ChannelIndex) * 22;
                }
            }

            var markerBrush = new SolidColorBrush(Colors.Green)
            {
                Opacity = 0.2
            };
            var markerPen = new Pen(new SolidColorBrush(Colors.Navy), 1.5);
            double circleSize = 4;
            var strongPen = new Pen(new SolidColorBrush(Color.FromArgb(200, 40, 40, 40)), 2);
            var lightPen = new Pen(new SolidColorBrush(Color.FromArgb(40, 128, 128, 128)), 2);

            drawingContext.DrawEllipse(markerBrush, markerPen, point, circleSize, circleSize);

            // The arrow tip is the channel's last point, moved to at least 10 units left of the
            // marker and into the range 0 to Height.
            var annotationPoint = channel.LastPoint;

            if (annotationPoint.X > (point.X - 10))
            {
                annotationPoint.X = (point.X - 10);
            }

            if (annotationPoint.Y < 0)
            {
                annotationPoint.Y = 0;
            }

            if (annotationPoint.Y > AdornedElement.RenderSize.Height)
            {
                annotationPoint.Y = AdornedElement.RenderSize.Height;
            }

            // The strong stroke bends at a point 14 units above and 3 right of the tip.
            var arrowPointer = annotationPoint;
            arrowPointer.Y -= 14;
            arrowPointer.X += 3;

            drawingContext.DrawLine(strongPen, point, arrowPointer);
            drawingContext.DrawLine(strongPen, arrowPointer, annotationPoint);
            // Moving the bend 11 down and 2 right puts it 3 above and 5 right of the tip, so the
            // light stroke runs just beside the strong one.
            arrowPointer.Y += 11;
            arrowPointer.X += 2;
            drawingContext.DrawLine(lightPen, point, arrowPointer);
            drawingContext.DrawLine(lightPen, arrowPointer, annotationPoint);
        }
    }
}
