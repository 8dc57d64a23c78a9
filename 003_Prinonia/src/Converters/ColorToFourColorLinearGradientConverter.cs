/*
 * Builds a vertical four-stop gradient brush from a color string, with the source color at the top
 * and stops at 0.45, 0.55 and 1.0 darkened by 16, 32 and 48 per channel. Only Convert does
 * anything; ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace Prinonia.Converters
{
    public class ColorToFourColorLinearGradientConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType,
                              Object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a string, because the cast throws on anything else.
            Color col = (Color)System.Windows.Media.ColorConverter.ConvertFromString((string)value);
            int i = 16;
            // Each step subtracts 16 and stops at 0; example: a channel of 40 gives 24, 8, then 0.
            // The derived stops always use alpha 255, while the first stop keeps the source
            // color's alpha.
            Color upperMiddle = System.Windows.Media.Color.FromArgb(255, (byte)Math.Max(0, col.R - i), (byte)Math.Max(0, col.G - (byte)i), (byte)Math.Max(0, col.B - (byte)i));
            Color lowerMiddle = System.Windows.Media.Color.FromArgb(255, (byte)Math.Max(0, upperMiddle.R - i), (byte)Math.Max(0, upperMiddle.G - (byte)i), (byte)Math.Max(0, upperMiddle.B - (byte)i));
            // This stop is the darkest, and it sits at the bottom (offset 1.0).
            Color bottom = System.Windows.Media.Color.FromArgb(255, (byte)Math.Max(0, lowerMiddle.R - i), (byte)Math.Max(0, lowerMiddle.G - (byte)i), (byte)Math.Max(0, lowerMiddle.B - (byte)i));
            return new LinearGradientBrush(new GradientStopCollection(4) { new GradientStop(col, 0.0), new GradientStop(upperMiddle, 0.45), new GradientStop(lowerMiddle, 0.55), new GradientStop(bottom, 1.0) }, new Point(.5, 0), new Point(.5, 1));
        }

        public Object ConvertBack(Object value, Type targetType,
                                  Object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
