/*
 * A horizontal WPF picker element that paints a band of colours built from the fixed DisplayHue
 * and DisplayLuminosity across the saturation range from MinimumValue to MaximumValue, and lets
 * the user pick a saturation with the mouse. The range bounds and the selection are dependency
 * properties, and their coerce and change callbacks keep MinimumValue ≤ SelectedSaturation ≤
 * MaximumValue inside 0 to 1. Selection changes move the private selectorLocation marker position.
 * Drawing happens only in the LayoutUpdated handler, into a single DrawingVisual child.
 * InvalidateVisual repaints by forcing an arrange and thus a layout pass.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Prinonia.Converters;

namespace Prinonia.Controls
{
    /// <summary>
    /// Interaction logic for SaturationSelector
    /// </summary>
    public class SaturationSelector : System.Windows.FrameworkElement
    {
        /// <summary>
        /// Single visual child. Each RenderOpen call replaces its whole content: the band, the
        /// marker ticks and the pressed highlight.
        /// </summary>
        private DrawingVisual bandVisual;
        /// <summary>
        /// Makes bandVisual a visual child of this element, exposed to WPF through
        /// VisualChildrenCount and GetVisualChild.
        /// </summary>
        private VisualCollection children;

        public static readonly DependencyProperty DisplayHueProperty;
        public static readonly DependencyProperty DisplayLuminosityProperty;
        public static readonly DependencyProperty SelectedSaturationProperty;
        public static readonly DependencyProperty MinimumValueProperty;
        public static readonly DependencyProperty MaximumValueProperty;

        static SaturationSelector()
        {
            // All properties are registered with AffectsRender, so any change, including one from
            // a binding, leads to a repaint by LayoutUpdatedHandler.
            DisplayHueProperty = DependencyProperty.Register(
                    "DisplayHue",
                    typeof(double),
                    typeof(SaturationSelector),
                    new FrameworkPropertyMetadata(
                        0.00,
                        FrameworkPropertyMetadataOptions.AffectsRender));

            DisplayLuminosityProperty = DependencyProperty.Register(
                    "DisplayLuminosity",
                    typeof(double),
                    typeof(SaturationSelector),
                    new FrameworkPropertyMetadata(
                        0.5,
                        FrameworkPropertyMetadataOptions.AffectsRender));
            
            // Defaults to 0.0, the left end of the default range. Coercion runs before the change
            // callback sees a value.
            SelectedSaturationProperty = DependencyProperty.Register(
                    "SelectedSaturation",
                    typeof(double),
                    typeof(SaturationSelector),
                    new FrameworkPropertyMetadata(
                        0.0,
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        OnSelectedSaturationPropertyChanged,
                        CoerceSelectedSaturation));

            // MinimumValue and MaximumValue set both the saturations painted across the band and
            // the limits of SelectedSaturation. Each is coerced against the other.
            MinimumValueProperty = DependencyProperty.Register(
                    "MinimumValue",
                    typeof(double),
                    typeof(SaturationSelector),
                    new FrameworkPropertyMetadata(
                            0.0,
                            FrameworkPropertyMetadataOptions.AffectsRender,
                            new PropertyChangedCallback(OnMinimumValueProperyChanged),
                            new CoerceValueCallback(OnCoerceMinimumValuePropery)
                    )
            );

            MaximumValueProperty = DependencyProperty.Register(
                    "MaximumValue",
                    typeof(double),
                    typeof(SaturationSelector),
                    new FrameworkPropertyMetadata(
                            1.0,
                            FrameworkPropertyMetadataOptions.AffectsRender,
                            new PropertyChangedCallback(OnMaximumValueProperyChanged),
                            new CoerceValueCallback(OnCoerceMaximumValuePropery)
                    )
            );
        }

        public SaturationSelector()
            : base()
        {
            children = new VisualCollection(this);
            bandVisual = new DrawingVisual();
            children.Add(bandVisual);

            this.Loaded += new RoutedEventHandler(FrameworkElementLoadedHandler);
            this.LayoutUpdated += new EventHandler(LayoutUpdatedHandler);
        }

        public double DisplayHue
        {
            get
            {
                return (double)this.GetValue(DisplayHueProperty);
            }
            set
            {
                this.SetValue(DisplayHueProperty, value);
            }
        }

        public double DisplayLuminosity
        {
            get
            {
                return (double)this.GetValue(DisplayLuminosityProperty);
            }
            set
            {
                this.SetValue(DisplayLuminosityProperty, value);
            }
        }

        public double SelectedSaturation
        {
            get
            {
                return (double)this.GetValue(SelectedSaturationProperty);
            }
            set
            {
                this.SetValue(SelectedSaturationProperty, value);
            }
        }

        /// <summary>
        /// Clamps a requested saturation into MinimumValue..MaximumValue and rounds in-range values
        /// to three decimals: 0.6666 becomes 0.667, and 1.3 in the default range becomes 1.0.
        /// </summary>
        private static object CoerceSelectedSaturation(DependencyObject d, object baseValue)
        {
            object minValue = d.GetValue(MinimumValueProperty);
            object maxValue = d.GetValue(MaximumValueProperty);

            if (((IComparable)baseValue).CompareTo(minValue) < 0)
                return minValue;
            else if (((IComparable)baseValue).CompareTo(maxValue) > 0)
                return maxValue;
            else
                return Math.Round((double)baseValue, 3);
        }
        
        /// <summary>
        /// Only changes larger than 0.005 reach OnSelectedSaturationChanged. Going from 0.250 to
        /// 0.254 stores the value but leaves the marker in place.
        /// </summary>
        private static void OnSelectedSaturationPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            SaturationSelector selector = obj as SaturationSelector;
            double newValue = (double)args.NewValue,
                   oldValue = (double)args.OldValue;

            if (Math.Abs(newValue - oldValue) > 0.005)
                selector.OnSelectedSaturationChanged(oldValue, newValue);
        }

        public double MinimumValue
        {
            get
            {
                return (double)this.GetValue(MinimumValueProperty);
            }
            set
            {
                this.SetValue(MinimumValueProperty, value);
            }
        }

        /// <summary>
        /// Re-coerces the maximum and the selection from their last requested values. A maximum
        /// requested as 0.3 and held at a minimum of 0.5 returns to 0.3 when the minimum falls to
        /// 0.1.
        /// </summary>
        private static void OnMinimumValueProperyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            obj.CoerceValue(MaximumValueProperty);
            obj.CoerceValue(SelectedSaturationProperty);
        }

        /// <summary>
        /// Keeps the minimum within 0..MaximumValue: -0.5 becomes 0.0, and 0.9 with a maximum of
        /// 0.7 becomes 0.7. Data that is not IComparable is returned unchanged.
        /// </summary>
        private static object OnCoerceMinimumValuePropery(DependencyObject obj, object data)
        {
            if (data is IComparable)
            {
                if (((IComparable)data).CompareTo(0.0) < 0)
                    return 0.0;

                object maxValue = obj.GetValue(MaximumValueProperty);

                if (((IComparable)data).CompareTo(maxValue) > 0)
                    return maxValue;
            }

            return data;
        }

        public double MaximumValue
        {
            get
            {
                return (double)this.GetValue(MaximumValueProperty);
            }
            set
            {
                this.SetValue(MaximumValueProperty, value);
            }
        }

        /// <summary>
        /// Lets a minimum that was pushed down by the maximum return to its requested value, and
        /// clamps the selection into the new range.
        /// </summary>
        private static void OnMaximumValueProperyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            obj.CoerceValue(MinimumValueProperty);
            obj.CoerceValue(SelectedSaturationProperty);
        }

        /// <summary>
        /// Keeps the maximum within MinimumValue..1: with a minimum of 0.2, 0.1 becomes 0.2 and 2.0
        /// becomes 1.0.
        /// </summary>
        private static object OnCoerceMaximumValuePropery(DependencyObject obj, object data)
        {
            if (data is IComparable)
            {
                object minValue = obj.GetValue(MinimumValueProperty);
                if (((IComparable)data).CompareTo(minValue) < 0)
                    return minValue;

                if (((IComparable)data).CompareTo(1.0) > 0)
                    return 1.0;
            }

            return data;
        }

        protected bool _isMouseOver;
        /// <summary>
        /// Marker x-position in pixels, from 0 to ActualWidth. It tracks the pointer on hover and
        /// is reset from SelectedSaturation on load, on large enough changes, and when the pointer
        /// leaves unpressed.
        /// </summary>
        private double selectorLocation;

        /// <summary>
        /// Maps a band fraction to a saturation. With Minimum 0.1 and Maximum 0.5, a fraction of
        /// 0.25 gives 0.2.
        /// </summary>
        private double ToRange(double value)
        {
            return MinimumValue + (value * (MaximumValue - MinimumValue));
        }

        /// <summary>
        /// Inverse of ToRange: 0.2 in the range 0.1 to 0.5 gives 0.25. Multiplying by ActualWidth
        /// turns the result into pixels.
        /// </summary>
        private double FromRange(double value)
        {
            return (value - MinimumValue) / (MaximumValue - MinimumValue);
        }

        /// <summary>
        /// Rebuilds the visual after every layout pass: the clipped band first, then the marker
        /// ticks, then the highlight while pressed.
        /// </summary>
        private void LayoutUpdatedHandler(object sender, EventArgs e)
        {
            using (DrawingContext dc = bandVisual.RenderOpen())
            {
                // 100 strips, each twice the pitch wide, so each overlaps its right neighbour and
                // leaves no gaps. At the default width of 360 the pitch is 3.6, and the last strip
                // would reach 363.6.
                const double width = 100.0;
                double rectWidth = ActualWidth / width;

                // The clip cuts the overrunning last strip at the right edge. It is popped before
                // the ticks, which extend one pixel outside the element.
                dc.PushClip(new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight)));
                
                for (int i = 0; i < width; i++)
                {
                    // Strip i uses saturation ToRange(i / 100). The rightmost strip is one
                    // hundredth of the range below MaximumValue.
                    ColorHSL color = new ColorHSL(DisplayHue, ToRange(i / width), DisplayLuminosity);

                    SolidColorBrush brush = new SolidColorBrush(color.ToRGB());
                    dc.DrawRectangle(brush, null, new Rect(i * rectWidth, 0, rectWidth * 2.0, ActualHeight));
                }

                dc.Pop();

                // Top
                dc.DrawRectangle(Brushes.Black, null, new Rect(selectorLocation - 1.75, -1.0, 4.0, 3.0));
                // Bottom
                dc.DrawRectangle(Brushes.Black, null, new Rect(selectorLocation - 1.75, ActualHeight - 2.0, 4.0, 3.0));

                // While pressed, draws an 18-pixel rounded highlight centred on
                // SelectedSaturation's position. Its fill fades from the selected colour to
                // ToARGB(0.25) of a colour 0.05 lower in saturation.
                if (_isMouseLeftButtonDown)
                {
                    ColorHSL color = new ColorHSL(DisplayHue, SelectedSaturation, DisplayLuminosity);
                    RadialGradientBrush brush = new RadialGradientBrush();
                    brush.GradientOrigin = new Point(0.5, 0.25);
                    brush.Center = new Point(0.5, 0.5);
                    brush.RadiusX = 0.65;
                    brush.RadiusY = 1.00;

                    brush.GradientStops = new GradientStopCollection();
                    brush.GradientStops.Add(new GradientStop(color.ToRGB(), 0.0));
                    brush.GradientStops.Add(new GradientStop(new ColorHSL(DisplayHue, SelectedSaturation - 0.05, DisplayLuminosity).ToARGB(0.25), 1.0));
                    dc.DrawRoundedRectangle(brush, null, new Rect(FromRange(SelectedSaturation) * ActualWidth - 9.0, -1.0, 18.0, ActualHeight + 1.0), 3.0, 3.0);
                }
            }
        }

        /// <summary>
        /// ActualWidth is 0 until the element is loaded, so the marker is placed from the selected
        /// value here once a width exists.
        /// </summary>
        private void FrameworkElementLoadedHandler(object sender, RoutedEventArgs e)
        {
            selectorLocation = FromRange(SelectedSaturation) * ActualWidth;

            InvalidateVisual();
        }

        /// <summary>
        /// Moves the marker to the new value and requests a redraw. Derived classes can override
        /// this to observe selection changes above 0.005.
        /// </summary>
        protected virtual void OnSelectedSaturationChanged(double oldValue, double newValue)
        {
            if (!Double.IsNaN(ActualWidth) && !Double.IsInfinity(newValue))
            {
                selectorLocation = FromRange(newValue) * ActualWidth;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The only visual children are those in children. This override and GetVisualChild let WPF
        /// render bandVisual.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get { return children.Count; }
        }
        
        protected override Visual GetVisualChild(int index)
        {
            if (index < 0 || index >= children.Count)
                throw new ArgumentOutOfRangeException();

            return children[index];
        }

        /// <summary>
        /// Takes any finite available size and uses 360 by 24 in an unconstrained direction. For
        /// example, infinite height with a width of 200 gives 200 by 24.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            const double DEFAULT_WIDTH = 360;
            const double DEFAULT_HEIGHT = 24;

            double width = DEFAULT_WIDTH;
            double height = DEFAULT_HEIGHT;
            if (!(Double.IsNaN(availableSize.Width) || Double.IsInfinity(availableSize.Width)))
                width = availableSize.Width;

            if (!(Double.IsNaN(availableSize.Height) || Double.IsInfinity(availableSize.Height)))
                height = availableSize.Height;

            return new Size(width, height);
        }
        
        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);

            _isMouseOver = true;
            InvalidateVisual();
        }

        /// <summary>
        /// With the button held, leaving ends the drag and commits the last marker position.
        /// Without it, the preview marker snaps back to SelectedSaturation.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            _isMouseOver = false;

            if (_isMouseLeftButtonDown)
            {
                _isMouseLeftButtonDown = false;

                SelectedSaturation = Math.Round(ToRange(selectorLocation / ActualWidth), 3);
            }
            else
            {
                selectorLocation = FromRange(SelectedSaturation) * ActualWidth;
            }
            
            InvalidateVisual();
        }

        /// <summary>
        /// Tracks the pointer once it moves more than 0.5 pixels, clamped to 0..ActualWidth. The
        /// value is written only while the button is held; X 90 on a 360-pixel band in the default
        /// range gives 0.25.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (Math.Abs(e.GetPosition(this).X - selectorLocation) > 0.5)
            {
                selectorLocation = Math.Max(Math.Min(e.GetPosition(this).X, ActualWidth), 0);

                if (_isMouseLeftButtonDown)
                {
                    SelectedSaturation = Math.Round(ToRange(selectorLocation / ActualWidth), 3);
                }
                
                InvalidateVisual();
            }
        }

        protected bool _isMouseLeftButtonDown;

        /// <summary>
        /// The marker is already under the pointer from mouse moves, so pressing picks that
        /// saturation. It also sets the flag that drives dragging and the highlight.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            _isMouseLeftButtonDown = true;

            SelectedSaturation = Math.Round(ToRange(selectorLocation / ActualWidth), 3);

            InvalidateVisual();
        }

        /// <summary>
        /// Clears the drag flag and commits the final position, which removes the highlight on the
        /// next redraw.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            _isMouseLeftButtonDown = false;

            SelectedSaturation = Math.Round(ToRange(selectorLocation / ActualWidth), 3);

            InvalidateVisual();
        }
    }
}
