/*
 * A horizontal WPF picker element that paints a band of colours built from the fixed DisplayHue
 * and DisplaySaturation across the luminosity range from MinimumValue to MaximumValue, and lets
 * the user pick a luminosity with the mouse. The minimum, maximum and selected values are
 * dependency properties whose coerce and change callbacks keep them nested inside 0 to 1. A change
 * to the selection moves the private selectorLocation pixel position of the marker. All drawing
 * goes into one DrawingVisual child from the LayoutUpdated handler, so a change is repainted when
 * InvalidateVisual forces a new arrange and, with it, a layout pass.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Prinonia.Converters;

namespace Prinonia.Controls
{
    /// <summary>
    /// Interaction logic for Luminosity Selector
    /// </summary>
    public class LuminositySelector : System.Windows.FrameworkElement
    {
        /// <summary>
        /// The only visual child. Each RenderOpen call replaces its whole content: the band, the
        /// marker ticks and the pressed highlight.
        /// </summary>
        private DrawingVisual bandVisual;
        /// <summary>
        /// Holds bandVisual as a visual child of this element, which WPF then reaches through
        /// VisualChildrenCount and GetVisualChild.
        /// </summary>
        private VisualCollection children;

        public static readonly DependencyProperty DisplayHueProperty;
        public static readonly DependencyProperty DisplaySaturationProperty;
        public static readonly DependencyProperty SelectedLuminosityProperty;
        public static readonly DependencyProperty MinimumValueProperty;
        public static readonly DependencyProperty MaximumValueProperty;
        
        static LuminositySelector()
        {
            // Every property here is registered with AffectsRender, so setting any of them,
            // bindings included, triggers the redraw path through LayoutUpdatedHandler.
            DisplayHueProperty = DependencyProperty.Register(
                    "DisplayHue",
                    typeof(double),
                    typeof(LuminositySelector),
                    new FrameworkPropertyMetadata(
                        0.00,
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        OnDisplayHuePropertyChanged));

            DisplaySaturationProperty = DependencyProperty.Register(
                    "DisplaySaturation",
                    typeof(double),
                    typeof(LuminositySelector),
                    new FrameworkPropertyMetadata(
                        0.75,
                        FrameworkPropertyMetadataOptions.AffectsRender));

            // Defaults to 0.5, the middle of the default 0 to 1 range. The coerce callback clamps
            // the value before the change callback sees it.
            SelectedLuminosityProperty = DependencyProperty.Register(
                    "SelectedLuminosity",
                    typeof(double),
                    typeof(LuminositySelector),
                    new FrameworkPropertyMetadata(
                        0.5,
                        FrameworkPropertyMetadataOptions.AffectsRender,
                        OnSelectedLuminosityPropertyChanged,
                        CoerceSelectedLuminosity));

            // MinimumValue and MaximumValue bound both the luminosities shown across the band and
            // the values SelectedLuminosity may take. Each one is coerced against the other.
            MinimumValueProperty = DependencyProperty.Register(
                    "MinimumValue",
                    typeof(double),
                    typeof(LuminositySelector),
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
                    typeof(LuminositySelector),
                    new FrameworkPropertyMetadata(
                            1.0,
                            FrameworkPropertyMetadataOptions.AffectsRender,
                            new PropertyChangedCallback(OnMaximumValueProperyChanged),
                            new CoerceValueCallback(OnCoerceMaximumValuePropery)
                    )
            );
        }

        public LuminositySelector()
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

        private static void OnDisplayHuePropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
        }

        public double DisplaySaturation
        {
            get
            {
                return (double)this.GetValue(DisplaySaturationProperty);
            }
            set
            {
                this.SetValue(DisplaySaturationProperty, value);
            }
        }

        public double SelectedLuminosity
        {
            get
            {
                return (double)this.GetValue(SelectedLuminosityProperty);
            }
            set
            {
                this.SetValue(SelectedLuminosityProperty, value);
            }
        }

        /// <summary>
        /// Clamps a requested selection into MinimumValue..MaximumValue and rounds in-range values
        /// to three decimals: 0.12345 becomes 0.123, while -0.2 in the default range becomes 0.0.
        /// The casts rely on the property's registered double type.
        /// </summary>
        private static object CoerceSelectedLuminosity(DependencyObject d, object baseValue)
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
        /// Forwards only changes larger than 0.005 to OnSelectedLuminosityChanged. A move from
        /// 0.500 to 0.503 updates the property but leaves selectorLocation where it was.
        /// </summary>
        private static void OnSelectedLuminosityPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            LuminositySelector selector = obj as LuminositySelector;
            double newValue = (double)args.NewValue,
                   oldValue = (double)args.OldValue;

            if (Math.Abs(newValue - oldValue) > 0.005)
                selector.OnSelectedLuminosityChanged(oldValue, newValue);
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
        /// Re-runs coercion on the maximum and the selection from their last requested values.
        /// Example: a MaximumValue of 0.3 set while the minimum was 0.5 is held at 0.5, then
        /// returns to 0.3 once the minimum drops to 0.2.
        /// </summary>
        private static void OnMinimumValueProperyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            obj.CoerceValue(MaximumValueProperty);
            obj.CoerceValue(SelectedLuminosityProperty);
        }

        /// <summary>
        /// Keeps the minimum within 0..MaximumValue: -0.1 becomes 0.0, and 0.8 with a maximum of
        /// 0.6 becomes 0.6. Data that is not IComparable passes through unchanged.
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
        /// Mirrors the minimum's callback. It lets a minimum held down by an earlier, smaller
        /// maximum return to its requested value, and clamps the selection into the new range.
        /// </summary>
        private static void OnMaximumValueProperyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            obj.CoerceValue(MinimumValueProperty);
            obj.CoerceValue(SelectedLuminosityProperty);
        }

        /// <summary>
        /// Keeps the maximum within MinimumValue..1: with a minimum of 0.4, 0.3 becomes 0.4 and 1.5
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
        /// Marker position in pixels, from 0 to ActualWidth. It follows the pointer on hover and is
        /// reset from the selected value on load, on selection changes above the threshold, and
        /// when the pointer leaves without a press.
        /// </summary>
        private double selectorLocation;

        /// <summary>
        /// Maps a band fraction (0 at the left edge, 1 at the right) to a luminosity. With Minimum
        /// 0.2 and Maximum 0.6, 0.5 gives 0.4.
        /// </summary>
        private double ToRange(double value)
        {
            return MinimumValue + (value * (MaximumValue - MinimumValue));
        }

        /// <summary>
        /// Inverse of ToRange: 0.4 in the range 0.2 to 0.6 gives 0.5. Callers multiply the result
        /// by ActualWidth to get pixels.
        /// </summary>
        private double FromRange(double value)
        {
            return (value - MinimumValue) / (MaximumValue - MinimumValue);
        }

        /// <summary>
        /// Repaints everything after each layout pass, in this order: the clipped band, the marker
        /// ticks, then the pressed highlight on top.
        /// </summary>
        private void LayoutUpdatedHandler(object sender, EventArgs e)
        {
            using (DrawingContext dc = bandVisual.RenderOpen())
            {
                // The clip holds the band, whose last strip overruns the right edge, inside the
                // element. It is popped before the ticks are drawn, and they stick out one pixel
                // above and below.
                dc.PushClip(new RectangleGeometry(new Rect(0, 0, ActualWidth, ActualHeight)));
                
                // The band has 100 strips, each drawn twice its pitch wide so it overlaps the next
                // and no gap shows. With ActualWidth 180 the pitch is 1.8, so strip 99 starts at
                // 178.2 and is clipped at 180 rather than ending at 181.8.
                const double width = 100.0;
                double rectWidth = ActualWidth / width;
                for (int i = 0; i < width; i++)
                {
                    // Strip i shows ToRange(i / 100). The leftmost strip uses MinimumValue; the
                    // last stops one hundredth of the range short of MaximumValue.
                    ColorHSL color = new ColorHSL(DisplayHue, DisplaySaturation, ToRange(i / width));

                    SolidColorBrush brush = new SolidColorBrush(color.ToRGB());
                    dc.DrawRectangle(brush, null, new Rect(i * rectWidth, 0, rectWidth * 2.0, ActualHeight));
                }

                dc.Pop();

                // Top
                dc.DrawRectangle(Brushes.Black, null, new Rect(selectorLocation - 1.75, -1.0, 4.0, 3.0));
                // Bottom
                dc.DrawRectangle(Brushes.Black, null, new Rect(selectorLocation - 1.75, ActualHeight - 2.0, 4.0, 3.0));

                // While the left button is held, draws an 18-pixel rounded highlight centred on
                // the selected value's position. Its fill runs from the selected colour out to
                // ToARGB(0.25) of a colour 0.05 lower in luminosity.
                if (_isMouseLeftButtonDown)
                {
                    ColorHSL color = new ColorHSL(DisplayHue, DisplaySaturation, SelectedLuminosity);
                    RadialGradientBrush brush = new RadialGradientBrush();
                    brush.GradientOrigin = new Point(0.5, 0.25);
                    brush.Center = new Point(0.5, 0.5);
                    brush.RadiusX = 0.65;
                    brush.RadiusY = 1.00;

                    brush.GradientStops = new GradientStopCollection();
                    brush.GradientStops.Add(new GradientStop(color.ToRGB(), 0.0));
                    brush.GradientStops.Add(new GradientStop(new ColorHSL(DisplayHue, DisplaySaturation, SelectedLuminosity - 0.05).ToARGB(0.25), 1.0));
                    dc.DrawRoundedRectangle(brush, null, new Rect(FromRange(SelectedLuminosity) * ActualWidth - 9.0, -1.0, 18.0, ActualHeight + 1.0), 3.0, 3.0);
                }
            }
        }

        /// <summary>
        /// ActualWidth is 0 before loading, so the marker is placed from the selected value again
        /// here, once the element has a size.
        /// </summary>
        private void FrameworkElementLoadedHandler(object sender, RoutedEventArgs e)
        {
            selectorLocation = FromRange(SelectedLuminosity) * ActualWidth;

            InvalidateVisual();
        }

        /// <summary>
        /// Places the marker at the new value and requests a redraw. Derived classes can override
        /// this to react to selections that pass the 0.005 threshold.
        /// </summary>
        protected virtual void OnSelectedLuminosityChanged(double oldValue, double newValue)
        {
            if (!Double.IsNaN(ActualWidth) && !Double.IsInfinity(newValue))
            {
                selectorLocation = FromRange(newValue) * ActualWidth;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The only visual children are those in children. WPF finds and renders bandVisual through
        /// this override and GetVisualChild.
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
        /// Fills any finite space offered and falls back to 180 by 12 in an unconstrained
        /// direction. For example, infinite width with a finite height of 20 gives 180 by 20.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            const double DEFAULT_WIDTH = 180;
            const double DEFAULT_HEIGHT = 12;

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
        /// If the button is still held, leaving ends the drag and commits the marker's last
        /// position. Otherwise the marker, which followed the pointer as a preview, snaps back to
        /// the selected value.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            _isMouseOver = false;

            if (_isMouseLeftButtonDown)
            {
                _isMouseLeftButtonDown = false;

                SelectedLuminosity = Math.Round(ToRange(selectorLocation / ActualWidth), 3);
            }
            else
            {
                selectorLocation = FromRange(SelectedLuminosity) * ActualWidth;
            }
            
            InvalidateVisual();
        }

        /// <summary>
        /// The marker follows the pointer once it moves more than 0.1 pixels, clamped to
        /// 0..ActualWidth. The position is written back only while the button is held; X 150 on a
        /// 200-pixel band in the default range sets 0.75.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (Math.Abs(e.GetPosition(this).X - selectorLocation) > 0.1)
            {
                selectorLocation = Math.Max(Math.Min(e.GetPosition(this).X, ActualWidth), 0);

                if (_isMouseLeftButtonDown)
                {
                    SelectedLuminosity = Math.Round(ToRange(selectorLocation / ActualWidth), 3);
                }
                
                InvalidateVisual();
            }
        }

        protected bool _isMouseLeftButtonDown;

        /// <summary>
        /// Mouse moves already put the marker under the pointer, so pressing selects the value at
        /// that point. It also sets the drag flag read by OnMouseMove and the highlight drawing.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            _isMouseLeftButtonDown = true;

            SelectedLuminosity = Math.Round(ToRange(selectorLocation / ActualWidth), 3);

            InvalidateVisual();
        }

        /// <summary>
        /// Ends the drag and commits the final position, so the next redraw drops the highlight.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            _isMouseLeftButtonDown = false;

            SelectedLuminosity = Math.Round(ToRange(selectorLocation / ActualWidth), 3);

            InvalidateVisual();
        }
    }
}
