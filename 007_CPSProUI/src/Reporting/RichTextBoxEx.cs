/*
 * A rich text box that can outline a contained table with a rectangle and four corner handles on
 * its adorner layer. SetResizable puts one outline in place, and any text change removes every
 * adorner on the box, since the stored rectangle no longer matches the moved content.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CPSProUI.Reporting {
    /// <summary>
    /// Mostly used for easier resizability of embedded tables
    /// </summary>
    public class RichTextBoxEx : RichTextBox {

        /// <summary>
        /// Without an adorner layer above the box there is nothing to remove.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e) {
            base.OnTextChanged(e);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null) {
                return;
            }
            Adorner[] adorners = layer.GetAdorners(this);
            if (adorners != null) {
                foreach (var item in adorners) {
                    layer.Remove(item);
                }
            }
        }

        public void SetResizable(Table element) {
            // The outline spans from the character rectangle at the table's first content position
            // to the one at its last, joined with Union.
            Rect r = element.ContentStart.GetCharacterRect(LogicalDirection.Backward);
            r.Union(element.ContentEnd.GetCharacterRect(LogicalDirection.Forward));
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            // Earlier outlines are removed so only one is shown at a time.
            Adorner[] adorners = layer.GetAdorners(this);
            if (adorners != null) {                
                foreach (var item in adorners) {
                    layer.Remove(item);
                }
            }
            layer.Add(new SimpleCircleAdorner(this, r));
            this.InvalidateVisual();
        }

        private class SimpleCircleAdorner : Adorner {
            /// <summary>
            /// Set when the adorner is created, so it does not follow later layout changes.
            /// </summary>
            private Rect _frame = Rect.Empty;

            public SimpleCircleAdorner(UIElement adornedElement, Rect frame)
                : base(adornedElement) {
                _frame = frame;
            }

            /// <summary>
            /// Draws a navy outline and a faint green circle of radius 2 at each corner, making new
            /// brushes and a new pen on every render.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext) {
                SolidColorBrush handleBrush = new SolidColorBrush(Colors.Green);
                handleBrush.Opacity = 0.2;
                Pen renderPen = new Pen(new SolidColorBrush(Colors.Navy), 1);
                double handleSize = 2;

                drawingContext.DrawRectangle(null, renderPen, _frame);

                drawingContext.DrawEllipse(handleBrush, renderPen, _frame.TopLeft, handleSize, handleSize);
                drawingContext.DrawEllipse(handleBrush, renderPen, _frame.TopRight, handleSize, handleSize);
                drawingContext.DrawEllipse(handleBrush, renderPen, _frame.BottomLeft, handleSize, handleSize);
                drawingContext.DrawEllipse(handleBrush, renderPen, _frame.BottomRight, handleSize, handleSize);                
            }
        }
    }
}
