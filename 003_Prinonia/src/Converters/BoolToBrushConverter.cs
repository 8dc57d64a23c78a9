using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Prinonia.Converters
{
    /// <summary>
    /// Only a boxed true gives a highlight. null, false and any non-bool value give Transparent.
    /// </summary>
    public class BoolToBrushConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //Check for a current value.
            if (value == null)
            {
                return Brushes.Transparent;
            }

            //Check to ensure the value passed in is a bool.
            if (value.GetType() != typeof(System.Boolean))
            {
                return Brushes.Transparent;
            }

            //If so, determine which value to return..
            if ((bool)value)
            {
                // Each call builds a new, unfrozen DarkGray brush rather than handing out the
                // shared Brushes.DarkGray.
                return new SolidColorBrush(Brushes.DarkGray.Color);
            }
            else
            {
                return Brushes.Transparent;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new InvalidOperationException();
        }

        #endregion
    }
}
