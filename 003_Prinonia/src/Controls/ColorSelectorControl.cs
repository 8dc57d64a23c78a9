using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Prinonia.Converters;

namespace Prinonia.Controls
{
    /// <summary>
    /// A colour swatch that opens a picker (standard colours, a hue slider and the
    /// <see cref="SaturationSelector"/> and <see cref="LuminositySelector"/> bands). A colour picked
    /// too close in luminosity to <see cref="OppositeColorConstraint"/> is moved away from it.
    /// </summary>
    public class ColorSelectorControl : Control
    {
        /// <summary>Smallest luminosity difference kept between a picked colour and the constraint.</summary>
        public const double MinimumContrast = 0.2;

        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(nameof(SelectedColor), typeof(Color), typeof(ColorSelectorControl),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        /// <summary>A transparent constraint (the default) constrains nothing.</summary>
        public static readonly DependencyProperty OppositeColorConstraintProperty = DependencyProperty.Register(nameof(OppositeColorConstraint), typeof(Color), typeof(ColorSelectorControl),
            new FrameworkPropertyMetadata(Colors.Transparent));

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(ColorSelectorControl),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty HueProperty = DependencyProperty.Register(nameof(Hue), typeof(double), typeof(ColorSelectorControl), new FrameworkPropertyMetadata(0.0, OnHslChanged));
        public static readonly DependencyProperty SaturationProperty = DependencyProperty.Register(nameof(Saturation), typeof(double), typeof(ColorSelectorControl), new FrameworkPropertyMetadata(0.0, OnHslChanged));
        public static readonly DependencyProperty LuminosityProperty = DependencyProperty.Register(nameof(Luminosity), typeof(double), typeof(ColorSelectorControl), new FrameworkPropertyMetadata(0.0, OnHslChanged));

        public static readonly RoutedEvent ColorChangedEvent = EventManager.RegisterRoutedEvent(nameof(ColorChanged), RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorSelectorControl));

        /// <summary>Picks the colour given as parameter and closes the picker; the template's palette buttons use it.</summary>
        public static RoutedUICommand SelectColorCommand { get; } = new RoutedUICommand("SelectColor", "SelectColorCommand", typeof(ColorSelectorControl));

        /// <summary>The palette shown by the default template.</summary>
        public static IList<Color> StandardColors { get; } = new[]
        {
            Colors.Black, Colors.DimGray, Colors.Gray, Colors.Silver, Colors.White, Colors.Brown, Colors.Maroon, Colors.Red,
            Colors.OrangeRed, Colors.Orange, Colors.Gold, Colors.Yellow, Colors.YellowGreen, Colors.Lime, Colors.Green, Colors.DarkGreen,
            Colors.Teal, Colors.Cyan, Colors.DeepSkyBlue, Colors.Blue, Colors.Navy, Colors.Indigo, Colors.Purple, Colors.Magenta,
        };

        private bool _syncing;

        static ColorSelectorControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorSelectorControl), new FrameworkPropertyMetadata(typeof(ColorSelectorControl)));
            CommandManager.RegisterClassCommandBinding(typeof(ColorSelectorControl), new CommandBinding(SelectColorCommand, (s, e) =>
            {
                ColorSelectorControl control = (ColorSelectorControl)s;
                if (e.Parameter is Color color)
                {
                    control.PickColor(color);
                }
                control.IsDropDownOpen = false;
                e.Handled = true;
            }));
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public Color OppositeColorConstraint
        {
            get { return (Color)GetValue(OppositeColorConstraintProperty); }
            set { SetValue(OppositeColorConstraintProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>Hue of the selected colour as a fraction of a turn (0..1).</summary>
        public double Hue
        {
            get { return (double)GetValue(HueProperty); }
            set { SetValue(HueProperty, value); }
        }

        public double Saturation
        {
            get { return (double)GetValue(SaturationProperty); }
            set { SetValue(SaturationProperty, value); }
        }

        public double Luminosity
        {
            get { return (double)GetValue(LuminosityProperty); }
            set { SetValue(LuminosityProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> ColorChanged
        {
            add { AddHandler(ColorChangedEvent, value); }
            remove { RemoveHandler(ColorChangedEvent, value); }
        }

        /// <summary>
        /// Moves <paramref name="color"/> to at least <see cref="MinimumContrast"/> luminosity away from
        /// <paramref name="opposite"/>, on the side away from it; a transparent opposite leaves the colour as it is.
        /// </summary>
        public static Color KeepContrast(Color color, Color opposite)
        {
            if (opposite.A == 0) return color;
            ColorHSL hsl = ColorHSL.FromRGB(color);
            ColorHSL other = ColorHSL.FromRGB(opposite);
            if (Math.Abs(hsl.L - other.L) >= MinimumContrast) return color;
            double l = other.L < 0.5 ? other.L + MinimumContrast : other.L - MinimumContrast;
            return new ColorHSL(hsl.H, hsl.S, l, hsl.A).ToRGB();
        }

        private void PickColor(Color color)
        {
            SetCurrentValue(SelectedColorProperty, KeepContrast(color, OppositeColorConstraint));
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorSelectorControl control = (ColorSelectorControl)d;
            if (!control._syncing)
            {
                ColorHSL hsl = ColorHSL.FromRGB((Color)e.NewValue);
                control._syncing = true;
                control.SetCurrentValue(HueProperty, hsl.H);
                control.SetCurrentValue(SaturationProperty, hsl.S);
                control.SetCurrentValue(LuminosityProperty, hsl.L);
                control._syncing = false;
            }
            control.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, ColorChangedEvent));
        }

        private static void OnHslChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorSelectorControl control = (ColorSelectorControl)d;
            if (control._syncing) return;
            control._syncing = true;
            control.PickColor(new ColorHSL(control.Hue, control.Saturation, control.Luminosity, control.SelectedColor.A / 255.0).ToRGB());
            control._syncing = false;
        }
    }
}
