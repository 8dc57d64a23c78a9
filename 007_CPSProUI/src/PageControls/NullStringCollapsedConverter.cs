using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace CPSProUI.PageControls
{
    /// <summary>Collapses an element whose bound text is null or blank (a name part the subject lacks).</summary>
    public class NullStringCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrWhiteSpace(value as string) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
