/*
 * Moves numbers between double and fixed four-decimal text, choosing the result from the value's
 * runtime type and the requested target type. Convert and ConvertBack follow the same rules,
 * except that ConvertBack also formats an int as text when the target is Object. Any combination
 * it does not handle returns the value unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Prinonia.Converters
{
    public class StringToDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value becomes 0.0 for a double target, "0.0000" for a string target, and the
            // int 0 for any other target.
            if (value == null)
            {
                if (targetType == typeof(Double))
                {
                    return 0.0;
                }
                if (targetType == typeof(String))
                {
                    return "0.0000";
                }
                return 0;
            }
            else if (value is double)
            {
                if (targetType == typeof(double))
                {
                    return value;
                }
                // Any target other than double gets four decimals in the current culture, so 2.5
                // becomes "2.5000".
                return String.Format("{0:0.0000}", (double)value);
            }
            else if (value is int)
            {
                // An int requested as any type other than double or string falls through and is
                // returned as the int itself.
                if (targetType == typeof(double))
                {
                    return System.Convert.ToDouble((int)value);
                }
                if (targetType == typeof(string))
                {
                    return String.Format("{0:0.0000}", System.Convert.ToDouble((int)value));
                }
            }
            else if (value is string)
            {
                if (targetType == typeof(double))
                {
                    double dblResult = 0.0;
                    // TryParse uses the current culture rather than the culture argument, and
                    // leaves 0 when parsing fails, so "abc" converts to 0.0.
                    Double.TryParse((string)value, out dblResult);
                    return dblResult;
                }
                if (targetType == typeof(string))
                {
                    return value;
                }
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                if (targetType == typeof(Double))
                {
                    return 0.0;
                }
                if (targetType == typeof(String))
                {
                    return "0.0000";
                }
                return 0;
            }
            else if (value is double)
            {
                if (targetType == typeof(double))
                {
                    return value;
                }
                return String.Format("{0:0.0000}", (double)value);
            }
            else if (value is int)
            {
                if (targetType == typeof(double))
                {
                    return System.Convert.ToDouble((int)value);
                }
                // Unlike Convert, an Object target also receives the four-decimal text, so 3
                // becomes "3.0000".
                if (targetType == typeof(string) || targetType == typeof(Object))
                {
                    return String.Format("{0:0.0000}", System.Convert.ToDouble((int)value));
                }
            }
            else if (value is string)
            {
                if (targetType == typeof(double))
                {
                    double dblResult = 0.0;
                    Double.TryParse((string)value, out dblResult);
                    return dblResult;
                }
                if (targetType == typeof(string))
                {
                    return value;
                }
            }

            // Types other than null, double, int and string, such as a decimal, are passed through
            // as they are.
            return value;
        }
    }

}
