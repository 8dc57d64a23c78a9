/*
 * Pressing on the handle finds the direct child of this canvas that holds the handle and remembers
 * the press point and that child's Left and Top, then captures the mouse. Each later move sets
 * Left and Top to those start values plus how far the mouse has moved. Releasing the button clears
 * the dragged child and releases capture. The dragged child is the only state the three handlers
 * share; while it is null, moves and releases do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DragCanvas
{
    /// <summary>
    /// A Canvas whose child can be moved with the mouse by pressing on the DragHandle element
    /// (a dialog's border) and dragging; the child's Canvas.Left/Top follow the mouse.
    /// </summary>
    public class DragCanvas : Canvas
    {
        public static readonly DependencyProperty DragHandleProperty = DependencyProperty.Register("DragHandle",
            typeof(UIElement), typeof(DragCanvas), new UIPropertyMetadata(null));

        private UIElement _dragged;
        private Point _start;
        private double _startLeft, _startTop;

        public UIElement DragHandle
        {
            get { return (UIElement)GetValue(DragHandleProperty); }
            set { SetValue(DragHandleProperty, value); }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // only a press directly on the handle starts a drag, so the dialog's own controls keep working
            if (DragHandle == null || e.OriginalSource != DragHandle)
                return;
            _dragged = FindChild(DragHandle);
            if (_dragged == null)
                return;
            _start = e.GetPosition(this);
            // An unset Canvas.Left or Top is NaN, so it counts as 0 to keep the offsets from
            // becoming NaN; with Left unset, a press at x=100 and a move to x=130 gives Left 30.
            _startLeft = double.IsNaN(GetLeft(_dragged)) ? 0 : GetLeft(_dragged);
            _startTop = double.IsNaN(GetTop(_dragged)) ? 0 : GetTop(_dragged);
            // Capture keeps move and release events coming to this canvas when the mouse leaves
            // it, so the drag still ends on release.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            if (_dragged == null)
                return;
            Point p = e.GetPosition(this);
            SetLeft(_dragged, _startLeft + p.X - _start.X);
            SetTop(_dragged, _startTop + p.Y - _start.Y);
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (_dragged == null)
                return;
            _dragged = null;
            ReleaseMouseCapture();
        }

        private UIElement FindChild(DependencyObject element)
        {
            // Walks up the visual tree from the handle to the first element that is a direct child
            // of this canvas; returns null if the handle is under none of them.
            while (element != null)
            {
                if (element is UIElement ui && Children.Contains(ui))
                    return ui;
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);
            }
            return null;
        }
    }
}
