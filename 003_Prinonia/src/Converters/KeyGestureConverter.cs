/*
 * Converts in both directions between text and KeyGesture objects. Strings are parsed through
 * KeyGestureValueSerializer, and gestures are rendered with their display string for the current
 * UI culture. Convert parses only when the binding asks for an InputGesture. ConvertBack decides
 * by the value's own type instead, so it parses a string whatever the target type is.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Input;

namespace Prinonia.Converters
{
    /// <summary>
    /// Converts between strings and key gestures.
    /// 1) Value is a string, target type is InputGesture to convert from a string into an InputGesture class
    /// 2) Value is a keygesture, and the target type is anything else.  Convert to a string for display.
    /// </summary>
    public class KeyGestureConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string && (targetType == typeof(InputGesture)))
            {
                string str = value as string;
                // Empty or whitespace text means no gesture, so null is returned rather than
                // handing the text to the serializer.
                if (string.IsNullOrWhiteSpace(str))
                {
                    return null;
                }
                return (new KeyGestureValueSerializer()).ConvertFromString(str, null);
            }
            else
            {
                // Any value that is not a KeyGesture, null included, displays as an empty string;
                // the culture argument is ignored and the thread's current UI culture decides the
                // text.
                KeyGesture keyGesture = value as KeyGesture;
                if (keyGesture == null)
                {
                    return "";
                }
                else
                {
                    return keyGesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture);
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                string str = value as string;
                if (string.IsNullOrWhiteSpace(str))
                {
                    return null;
                }
                return (new KeyGestureValueSerializer()).ConvertFromString(str, null);
            }
            else if (value is KeyGesture)
            {
                KeyGesture keyGesture = value as KeyGesture;
                if (keyGesture == null)
                {
                    return "";
                }
                else
                {
                    return keyGesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentUICulture);
                }
            }
            else
            {
                // Values that are neither strings nor gestures leave the bound source untouched.
                return Binding.DoNothing;
            }
        }

        #endregion
    }
}
