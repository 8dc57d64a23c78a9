using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;

namespace Prinonia.Converters
{
    /// <summary>
    /// Only a boxed true is Visible. null, false and any other type collapse the element, so a
    /// nullable or string "True" hides it.
    /// </summary>
    public class BoolToCollapsedConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Check for a current value.
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            //Check to ensure the value passed in is a bool.
            if (value.GetType() != typeof(System.Boolean))
            {
                return Visibility.Collapsed;
            }

            //If so, determine which value to return..
            if ((bool)value)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException();
        }

        #endregion
    }
}
