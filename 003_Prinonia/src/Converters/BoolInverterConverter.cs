/*
 * Negates a bound boolean in both directions; ConvertBack can also hand the negation back as an
 * Int16, Int32 or Byte (1 or 0) when the source property has one of those types.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Prinonia.Converters
{
    [ValueConversion(typeof(Boolean), typeof(Boolean))]
    public class BoolInverterConverter : IValueConverter
    {
        public object Convert(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // Convert.ToBoolean turns null into false, so a null value shows as true; a value
                // that cannot be read as a boolean gives UnsetValue instead of an exception.
                return !System.Convert.ToBoolean(value);
            }
            catch
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // This conversion has no try/catch, so a value that cannot be read as a boolean throws
            // here.
            bool inverted = System.Convert.ToBoolean(value);

            if (targetType == typeof(Boolean))
            {
                return !inverted;
            }
            else if (targetType == typeof(Int16))
            {
                return System.Convert.ToInt16(!inverted);
            }
            else if (targetType == typeof(Int32))
            {
                return System.Convert.ToInt32(!inverted);
            }
            else if (targetType == typeof(Byte))
            {
                return System.Convert.ToByte(!inverted);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
