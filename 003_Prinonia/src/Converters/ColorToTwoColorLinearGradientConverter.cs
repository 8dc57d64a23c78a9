/*
 * Turns a color string into a vertical two-stop gradient brush whose top and bottom colors are the
 * source shifted in HSL by their own lightness and saturation adjustments. Any adjustment set to
 * NaN is skipped. By default the top is lightened by 0.06 and the bottom darkened by 0.06, with
 * saturation left as it is. ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace Prinonia.Converters
{
    public class ColorToTwoColorLinearGradientConverter : IValueConverter
    {
        public ColorToTwoColorLinearGradientConverter()
        {
            this.LuminosityAdjustment1 = 0.06;
            this.LuminosityAdjustment2 = -0.06;
            this.SaturationAdjustment1 = Double.NaN;
            this.SaturationAdjustment2 = Double.NaN;
        }

        public double SaturationAdjustment1 { get; set; }

        public double SaturationAdjustment2 { get; set; }

        public double LuminosityAdjustment1 { get; set; }

        public double LuminosityAdjustment2 { get; set; }

        public Object Convert(Object value, Type targetType,
                              Object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: "#FF808080" has L of about 0.502, so the default stops land near L 0.562
            // and 0.442; being grey, it has no saturation to change.
            ColorHSL hslColor = ColorHSL.FromRGB((Color)System.Windows.Media.ColorConverter.ConvertFromString((string)value));
            // Both ends start from the unadjusted color, so when an end's lightness adjustment is
            // NaN its saturation step works on the original color.
            ColorHSL col1 = hslColor;
            ColorHSL col2 = hslColor;

            if (!Double.IsNaN(this.LuminosityAdjustment1))
            {
                col1 = ColorHSL.Brighten(hslColor, this.LuminosityAdjustment1);
            }

            // Saturation is applied after lightness, to col1 as it stands after brightening.
            if (!Double.IsNaN(this.SaturationAdjustment1))
            {
                col1 = ColorHSL.Saturate(col1, this.SaturationAdjustment1);
            }

            Color startCol = col1.ToRGB();

            if (!Double.IsNaN(this.LuminosityAdjustment2))
            {
                col2 = ColorHSL.Brighten(hslColor, this.LuminosityAdjustment2);
            }

            if (!Double.IsNaN(this.SaturationAdjustment2))
            {
                col2 = ColorHSL.Saturate(col2, this.SaturationAdjustment2);
            }

            Color endCol = col2.ToRGB();

            return new LinearGradientBrush(
                new GradientStopCollection(3) { 
                    new GradientStop(startCol, 0.0), 
                    new GradientStop(endCol, 1.0) }, 
                new Point(.5, 0), new Point(.5, 1));
        }

        public Object ConvertBack(Object value, Type targetType,
                                  Object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
