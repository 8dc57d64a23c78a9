using System;
using System.Globalization;
using System.Text;
using System.Windows.Data;

namespace Prinonia.Converters
{
    /// <summary>
    /// Lowercases each capital and puts an underscore before it, except at the start. Example:
    /// "FirstName" becomes "first_name". Consecutive capitals split one by one, so "ID" becomes
    /// "i_d".
    /// </summary>
    public class CamelCaseToUnderscoreConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter only supports strings. Throw an exception if the target
            // type is not a string type.
            if (targetType != typeof(string))
            {
                // targetType is checked before value, so a binding to a non-string property throws
                // even when the value is null.
                throw new ArgumentException(string.Format("TargetType[{0}] is not supported", targetType.ToString()));
            }

            // Return an empty string if there is no value.
            if (value == null)
            {
                return String.Empty;
            }

            // Convert the value to a string and cycle over the characters in the
            // string converting each as necessary to produce the final string.
            string valueString = value.ToString();
            StringBuilder returnValue = new StringBuilder();

            for (int i = 0; i < valueString.Length; i++)
            {
                // If the current character is uppercase we should lowercsae and
                // precede it by an underscore.
                if (char.IsUpper(valueString[i]))
                {
                    if (i != 0)
                    {
                        returnValue.Append('_');
                    }
                    returnValue.Append(char.ToLower(valueString[i]));
                }

                // Otherwise simply add the appropriate character.
                else
                {
                    returnValue.Append(valueString[i]);
                }
            }

            return returnValue.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This converter only supports strings. Throw an exception if the target
            // type is not a string type.
            if (targetType != typeof(string))
            {
                throw new ArgumentException(string.Format("TargetType[{0}] is not supported", targetType.ToString()));
            }

            // Return an empty string if there is no value.
            if (value == null)
            {
                return String.Empty;
            }

            // Convert the value to a string and cycle over the characters in the
            // string converting each as necessary to produce the final string.
            string valueString = value.ToString();
            StringBuilder returnValue = new StringBuilder();

            for (int i = 0; i < valueString.Length; i++)
            {
                // If we're on the first character, just uppercase it.
                if (i == 0)
                {
                    // The first character is uppercased even when it is an underscore, so a
                    // leading underscore is kept as is.
                    returnValue.Append(char.ToUpper(valueString[i]));
                }

                // If the current character is an underscore, skip it and uppercase
                // the next character.
                else if (valueString[i] == '_')
                {
                    // The underscore is dropped and the character after it is consumed here. A
                    // trailing underscore produces nothing.
                    i++;
                    if (i < valueString.Length)
                    {
                        returnValue.Append(char.ToUpper(valueString[i]));
                    }
                }

                // Otherwise simply add the appropriate character.
                else
                {
                    // Other characters are copied unchanged. Example: "first_name" becomes
                    // "FirstName", the exact inverse of Convert for single-capital words.
                    returnValue.Append(valueString[i]);
                }
            }

            return returnValue.ToString();
        }

        #endregion
    }
}
