using System;
using System.Globalization;
using System.Printing;
using System.Windows.Data;

namespace CPSProUI.Converters
{
    /// <summary>
    /// Between the "&lt;key&gt;.orientation" preference ("Portrait" / "Landscape", read in any case, as
    /// PrintTicketContainer reads) and PageSetupControl.PageOrientation.
    /// </summary>
    public class PageOrientationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Equals(value as string, "landscape", StringComparison.OrdinalIgnoreCase) ? PageOrientation.Landscape : PageOrientation.Portrait;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is PageOrientation o && o == PageOrientation.Landscape ? "Landscape" : "Portrait";
        }
    }
}
