/*
 * Extends RichTextBox so a Table in its document can be outlined by an adorner drawn over the
 * table's bounds. SetResizable measures the table from its start and end text positions, then
 * replaces every adorner on the box with one outline. Any text change removes all of them, so an
 * outline lasts only until the next edit.
 */
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;

namespace CPSProUI.Controls
{
    public class RichTextBoxEx : RichTextBox
    {
        private int tmp;
        private Rect frame = Rect.Empty;

        //Remove the table adorners when text changes
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // The adorner layer can be absent, for instance when no AdornerDecorator is above the
            // control, and the method then returns without doing anything.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
                return;
            // Adorners are removed because their rectangle was computed from text positions that
            // an edit may have moved.
            Adorner[] adorners = layer.GetAdorners(this);
            if (adorners != null)
            {
                foreach (Adorner ad in adorners)
                {
                    layer.Remove(ad);
                }
            }
        }

        //set table as resizable
        public void SetResizable(Table element)
        {
            //Get the frame dimensions
            Rect frame = element.ElementStart.GetCharacterRect(LogicalDirection.Forward);
            // The union spans the character box at the table's start and the one at its end. For
            // example, a start box at (10, 20) and an end box at (200, 80), each 15 high and 0
            // wide, give a frame from (10, 20) to (200, 95).
            frame.Union(element.ElementEnd.GetCharacterRect(LogicalDirection.Backward));

            //Remove all adorners
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            // Clearing first keeps at most one outline on the box.
            Adorner[] adorners = layer.GetAdorners(this);
            if (adorners != null)
            {
                foreach (Adorner ad in adorners)
                {
                    layer.Remove(ad);
                }
            }

            //Create the adorner
            layer.Add(new SimpleCircleAdorner(this, frame));
            //Refresh
            this.InvalidateVisual();
        }

        private class SimpleCircleAdorner : Adorner
        {
            /// <summary>
            /// Held in the RichTextBox's own coordinates; since the adorned element is the box
            /// itself, the drawing lines up with the table as it was measured.
            /// </summary>
            Rect _frame = Rect.Empty;

            public SimpleCircleAdorner(UIElement adornedElement, Rect frame) :
                base(adornedElement)
            {
                _frame = frame;
            }

            //Draw green dots in the corners and a rectangle contouring the table
            protected override void OnRender(DrawingContext drawingContext)
            {
                SolidColorBrush renderBrush = new SolidColorBrush(Colors.Green);
                renderBrush.Opacity = 0.2;
                Pen renderPen = new Pen(new SolidColorBrush(Colors.Navy), 1.0);
                // Each corner dot has a radius of 2 and a 1-pixel navy outline; the rectangle is
                // drawn with no fill, so the table text stays visible.
                double renderRadius = 2.0;
                drawingContext.DrawRectangle(null, renderPen, _frame);
                drawingContext.DrawEllipse(renderBrush, renderPen, _frame.TopLeft, renderRadius, renderRadius);
                drawingContext.DrawEllipse(renderBrush, renderPen, _frame.TopRight, renderRadius, renderRadius);
                drawingContext.DrawEllipse(renderBrush, renderPen, _frame.BottomLeft, renderRadius, renderRadius);
                drawingContext.DrawEllipse(renderBrush, renderPen, _frame.BottomRight, renderRadius, renderRadius);
            }
        }
    }
}
