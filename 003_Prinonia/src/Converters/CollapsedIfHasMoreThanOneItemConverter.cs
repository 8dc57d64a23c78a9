using System;
using System.Windows.Data;
using System.Windows;
using System.Globalization;
using System.Windows.Controls;

namespace Prinonia.Converters
{
    /// <summary>
    /// Hides the element only when it is bound to an ItemCollection with two or more items. null,
    /// an empty or one-item collection and any other type stay Visible.
    /// </summary>
    public class CollapsedIfHasMoreThanOneItemConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Check for a current value.
            if (value == null)
            {
                return Visibility.Visible;
            }

            //Check to ensure the value passed in is an ItemCollection.
            if (value.GetType() != typeof(ItemCollection))
            {
                return Visibility.Visible;
            }

            //If so, determine which value to return..
            if (((ItemCollection)value).Count > 1)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException();
        }

        #endregion
    }
}
