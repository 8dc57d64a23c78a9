/*
 * Draws a side panel into a snapshot with one rounded box per visible channel of the ChartCanvas.
 * Each box shows the channel's moniker text, its visual gain as "s=" with one decimal, and a
 * right-pointing triangle. GetRequiredSize reports the space the boxes need, using a fixed width
 * of 75. TakeSnapshot draws the boxes inside the given bounds. Both compute box height the same
 * way: moniker text height + 6 + gain text height + 4.
 */
using System.Windows;
using System.Windows.Media;

namespace WpfChart {
	public class ChannelSpinnersSnapshotElement : ISnapshotElement {
		private ChartCanvas _chart;


		public ChannelSpinnersSnapshotElement(ChartCanvas chart) {
			_chart = chart;
		}

		public bool BlackAndWhite {
			get;
			set;
		}

		/// <summary>
		/// Returns null for blank text; the callers here always pass a non-empty "s=..." string.
		/// </summary>
		private static FormattedText MakeText(string text, double emSize) {
			if (string.IsNullOrWhiteSpace(text))
				return null;
			return new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Tahoma"), emSize, Brushes.Black);
		}


		/// <summary>
		/// Builds a single closed, filled figure from the three vertices, so it can be both stroked
		/// and filled.
		/// </summary>
		private Geometry MakeTriangle(Point vertex1, Point vertex2, Point vertex3) {
			PathFigure triangle = new PathFigure();
			triangle.StartPoint = vertex1;
			triangle.Segments.Add(new LineSegment(vertex2, true));
			triangle.Segments.Add(new LineSegment(vertex3, true));
			triangle.IsClosed = true;
			triangle.IsFilled = true;

			return new PathGeometry() {
				Figures = { triangle }
			};
		}

		/// <summary>
		/// Top is the smallest visible ChannelVerticalOffset, and bottom is the largest offset plus
		/// box height. For example, offsets 40 and 100 with box height 30 give top 40, bottom 130
		/// and height 90.
		/// </summary>
		public Size GetRequiredSize() {
			double top = double.MaxValue;
			double bottom = double.MinValue;
			// Hidden channels take no space; if none are visible, the height is zero.
			for (int i = 0; i < _chart.ChannelCount; ++i) {
				ChannelCanvas chan = _chart.GetChannel(i);
				if (chan.Visibility != System.Windows.Visibility.Visible)
					continue;
				FormattedText gainText = MakeText("s=" + chan.SignalVisualGain.ToString("0.0"), 9);
				double textCenterDistance = chan.ChannelMonikerFormattedText.Height + 6 + gainText.Height + 4;
				double center = chan.ChannelVerticalOffset;
				if (top > center)
					top = center;
				if (bottom < (center + textCenterDistance))
					bottom = center + textCenterDistance;
			}

			// Bottom stays below top only when no channel was visible, because the starting values
			// are MaxValue and MinValue.
			double height = (bottom < top) ? 0 : (bottom - top);
			return new Size(75, height);
		}

		public void TakeSnapshot(DrawingContext context, Rect bounds) {
			Pen outlinePen = new Pen(Brushes.Black, 1);
			outlinePen.Freeze();
			Pen dotPen = new Pen(Brushes.Black, 1) { DashStyle = DashStyles.Dot };
			outlinePen.Freeze();

			for (int i = 0; i < _chart.ChannelCount; ++i) {
				ChannelCanvas chan = _chart.GetChannel(i);
				if (chan.Visibility != System.Windows.Visibility.Visible)
					continue;

				FormattedText gainText = MakeText("s=" + chan.SignalVisualGain.ToString("0.0"), 9);
				double textCenterDistance = chan.ChannelMonikerFormattedText.Height + 6 + gainText.Height + 4;
				// Centres the box vertically on the channel's offset, measured from bounds.Top.
				Point outlineUpperLeft = new Point(bounds.Left + 2, bounds.Top + (chan.ChannelVerticalOffset - (textCenterDistance / 2)));
				context.DrawRoundedRectangle(null, outlinePen, new Rect(outlineUpperLeft, new Size(bounds.Width - 8, textCenterDistance)), 3, 3);
				// The vertical divider sits 18 px left of the right edge and separates the
				// triangle column from the text.
				context.DrawLine(outlinePen, new Point(bounds.Right - 8 - 10, outlineUpperLeft.Y), new Point(bounds.Right - 8 - 10, outlineUpperLeft.Y + textCenterDistance));
				// A dotted rule just under the moniker separates it from the gain text.
				context.DrawLine(dotPen, new Point(bounds.Left + 2, outlineUpperLeft.Y + (chan.ChannelMonikerFormattedText.Height + 4)), new Point(bounds.Right - 8 - 10, outlineUpperLeft.Y + (chan.ChannelMonikerFormattedText.Height + 4)));
				context.DrawText(chan.ChannelMonikerFormattedText, new Point(bounds.Right - chan.ChannelMonikerFormattedText.Width - 12 - 10, outlineUpperLeft.Y));
				context.DrawText(gainText, new Point(bounds.Left + 6, outlineUpperLeft.Y + (chan.ChannelMonikerFormattedText.Height + 5)));

				// Makes an 18 px tall triangle with its tip 8 px from the right edge, at the box's
				// vertical centre.
				Geometry triangle = MakeTriangle(new Point(bounds.Right - 15, outlineUpperLeft.Y + ((textCenterDistance - 18) / 2)), new Point(bounds.Right - 8, outlineUpperLeft.Y + (textCenterDistance / 2)), new Point(bounds.Right - 15, outlineUpperLeft.Y + ((textCenterDistance + 18) / 2)));
				// In black-and-white mode the triangle is filled black instead of with the
				// channel's Stroke brush.
				if (this.BlackAndWhite)
					context.DrawGeometry(Brushes.Black, outlinePen, triangle);
				else
					context.DrawGeometry(chan.Stroke, outlinePen, triangle);
			}
		}
	}
}
