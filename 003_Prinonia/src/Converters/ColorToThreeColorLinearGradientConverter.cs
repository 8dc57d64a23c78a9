/*
 * Turns a color string into a vertical three-stop gradient brush whose stops, at offsets 0, 0.5
 * and 1, are the color with its HSL lightness shifted by LuminosityAdjustment1, 2 and 3.
 * ConvertBack returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Prinonia.Converters
{
    public class ColorToThreeColorLinearGradientConverter : IValueConverter
    {
        /// <summary>
        /// The defaults leave the top unchanged and darken the middle and bottom by 0.06 and 0.12;
        /// example: L 0.5 gives stops at 0.5, 0.44 and 0.38.
        /// </summary>
        public ColorToThreeColorLinearGradientConverter()
        {
            this.LuminosityAdjustment1 = 0.0;
            this.LuminosityAdjustment2 = -0.06;
            this.LuminosityAdjustment3 = -0.12;
        }

        public double LuminosityAdjustment1 { get; set; }

        public double LuminosityAdjustment2 { get; set; }

        public double LuminosityAdjustment3 { get; set; }

        public Object Convert(Object value, Type targetType,
                              Object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a string, because the cast throws on anything else.
            Color col = (Color)System.Windows.Media.ColorConverter.ConvertFromString((string)value);
            

            ColorHSL hslColor = ColorHSL.FromRGB(col);
            // Every stop starts from the same source color, so the adjustments do not add up, and
            // each result is clamped to 0..1 lightness. ToRGB keeps the source alpha on all three
            // stops.
            Color startCol = ColorHSL.Brighten(hslColor, this.LuminosityAdjustment1).ToRGB();
            Color middleCol = ColorHSL.Brighten(hslColor, this.LuminosityAdjustment2).ToRGB();
            Color endCol = ColorHSL.Brighten(hslColor, this.LuminosityAdjustment3).ToRGB();

            return new LinearGradientBrush(new GradientStopCollection(3) { 
                new GradientStop(startCol, 0.0), 
                new GradientStop(middleCol, 0.50), 
                new GradientStop(endCol, 1.0) }, new Point(.5, 0), new Point(.5, 1));
        }

        public Object ConvertBack(Object value, Type targetType,
                                  Object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
