/*
 * Maps a whole-number percentage to a 0–1 fraction and back, returning
 * DependencyProperty.UnsetValue when the value cannot be converted to a double.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Prinonia.Converters
{
    [ValueConversion(typeof(int), typeof(double))]
    public class NumberToPercentageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                return System.Convert.ToDouble(value) / 100.0;
            }
            catch
            {
            }
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The conversion back truncates rather than rounds: 0.257 becomes 25.7, which is
                // cut to 25.
                return (int)(System.Convert.ToDouble(value) * 100.0);
            }
            catch
            {
            }
            return DependencyProperty.UnsetValue;
        }

    }
}
