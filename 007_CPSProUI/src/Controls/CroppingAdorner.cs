/*
 * Lets the user pick a crop region over an image and cut the bitmap to it. One rectangle is kept
 * in the adorner's coordinates. Mouse down chooses between moving and corner resizing, each move
 * rebuilds the rectangle from the copy saved at drag start, and mouse up ends the drag and raises
 * CropChanged. OnRender paints Fill outside the rectangle, or outside its inscribed ellipse, and
 * BpsCrop scales the rectangle from displayed size to pixel size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CPSProUI.Controls
{
    /// <summary>Rectangle crops any rectangle; Shaped keeps it square and shows a round window.</summary>
    public enum CropMode
    {
        Rectangle,
        Shaped
    }

    /// <summary>
    /// Adorner over an Image that masks everything outside a crop rectangle with Fill. Dragging
    /// inside the rectangle moves it; dragging its bottom-right corner resizes it. BpsCrop returns
    /// the part of the image's bitmap under the rectangle.
    /// </summary>
    public class CroppingAdorner : Adorner
    {
        /// <summary>
        /// The resize hit test accepts points within CornerSize of the corner on each axis, a 24 by
        /// 24 area around the 12 by 12 handle drawn. MinSize is the smallest side a resize leaves.
        /// </summary>
        private const double CornerSize = 12, MinSize = 16;

        /// <summary>
        /// Reuses Shape.Fill as the property; AffectsRender makes setting a new brush repaint the
        /// mask.
        /// </summary>
        public static readonly DependencyProperty FillProperty = System.Windows.Shapes.Shape.FillProperty.AddOwner(typeof(CroppingAdorner),
            new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly RoutedEvent CropChangedEvent = EventManager.RegisterRoutedEvent("CropChanged",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CroppingAdorner));

        private Rect _crop;
        /// <summary>
        /// Non-null only during a drag, holding the mouse position at button down.
        /// </summary>
        private Point? _dragStart;
        /// <summary>
        /// Rect is a struct, so this is a copy taken at drag start. Every move offsets from it
        /// rather than from the previous move, so rounding does not build up.
        /// </summary>
        private Rect _dragStartCrop;
        private bool _resizing;

        public CroppingAdorner(UIElement adornedElement, Rect cropBounds) : base(adornedElement)
        {
            _crop = cropBounds;
            IsHitTestVisible = true;
        }

        public CropMode CropMode { get; set; }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public Rect ClippingRectangle => _crop;

        public event RoutedEventHandler CropChanged
        {
            add { AddHandler(CropChangedEvent, value); }
            remove { RemoveHandler(CropChangedEvent, value); }
        }

        protected override void OnRender(DrawingContext dc)
        {
            var size = AdornedElement.RenderSize;
            Geometry window = CropMode == CropMode.Shaped
                ? (Geometry)new EllipseGeometry(_crop)
                : new RectangleGeometry(_crop);
            // The mask is the whole element minus the window, so the crop area is left unpainted
            // and shows the image.
            var mask = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(new Rect(size)), window);
            dc.DrawGeometry(Fill, null, mask);
            dc.DrawRectangle(null, new Pen(Brushes.White, 1), _crop);
            dc.DrawRectangle(Brushes.White, null, new Rect(_crop.Right - CornerSize / 2, _crop.Bottom - CornerSize / 2, CornerSize, CornerSize));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(this);
            // The corner test comes first, so a press just outside the corner still resizes; a
            // press outside both areas is left unhandled.
            _resizing = Math.Abs(p.X - _crop.Right) <= CornerSize && Math.Abs(p.Y - _crop.Bottom) <= CornerSize;
            if (!_resizing && !_crop.Contains(p))
                return;
            _dragStart = p;
            _dragStartCrop = _crop;
            // Capture keeps move and up events arriving if the pointer leaves the adorner during a
            // drag.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_dragStart == null)
                return;
            var size = AdornedElement.RenderSize;
            Vector d = e.GetPosition(this) - _dragStart.Value;
            Rect r = _dragStartCrop;
            if (_resizing)
            {
                // Width is clamped between MinSize and the space right of the left edge. Example:
                // element 300 wide, crop at X 200 with width 50, dragged +80 gives min(130, 100) =
                // 100.
                double w = Math.Max(MinSize, Math.Min(r.Width + d.X, size.Width - r.X));
                double h = Math.Max(MinSize, Math.Min(r.Height + d.Y, size.Height - r.Y));
                if (CropMode == CropMode.Shaped)
                    w = h = Math.Min(w, h);
                r.Width = w;
                r.Height = h;
            }
            else
            {
                // The left edge is clamped into 0 through element width minus crop width, so the
                // rectangle stays inside. Example: 300 wide with a 100-wide crop allows X up to
                // 200.
                r.X = Math.Max(0, Math.Min(r.X + d.X, size.Width - r.Width));
                r.Y = Math.Max(0, Math.Min(r.Y + d.Y, size.Height - r.Height));
            }
            _crop = r;
            InvalidateVisual();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (_dragStart == null)
                return;
            _dragStart = null;
            ReleaseMouseCapture();
            // Raised once per completed press, not on each move.
            RaiseEvent(new RoutedEventArgs(CropChangedEvent, this));
        }

        /// <summary>The image's bitmap cut to the crop rectangle, scaled from screen to pixel units.</summary>
        public BitmapSource BpsCrop()
        {
            var image = AdornedElement as Image;
            var source = image?.Source as BitmapSource;
            if (source == null || image.ActualWidth <= 0 || image.ActualHeight <= 0)
                return null;
            // Factors from displayed units to pixels. Example: a 1000-pixel bitmap shown 500 wide
            // gives sx 2, so crop X 50, width 100 becomes pixel X 100, width 200.
            double sx = source.PixelWidth / image.ActualWidth, sy = source.PixelHeight / image.ActualHeight;
            int x = (int)Math.Max(0, _crop.X * sx), y = (int)Math.Max(0, _crop.Y * sy);
            // Width and height are cut to what lies inside the bitmap after the offset; if either
            // is zero or less, the method returns null instead of a CroppedBitmap.
            int w = (int)Math.Min(source.PixelWidth - x, _crop.Width * sx), h = (int)Math.Min(source.PixelHeight - y, _crop.Height * sy);
            if (w <= 0 || h <= 0)
                return null;
            return new CroppedBitmap(source, new Int32Rect(x, y, w, h));
        }
    }
}
