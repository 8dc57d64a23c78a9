/*
 * Turns a numeric byte count into a short readable size string for display bindings, picking B,
 * KB, MB or GB by powers of 1024. Values of any other type return Binding.DoNothing, and
 * converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Prinonia.Converters
{
    public class FileSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is long || value is int || value is decimal || value is double)
            {
                double iValue = System.Convert.ToDouble(value);
                // Anything below one byte, negatives included, shows the placeholder text when one
                // is set; without a placeholder, 0.5 is truncated to "0 B".
                if (iValue < 1 && ZeroSizePlaceholder != null)
                {
                    return ZeroSizePlaceholder;
                }
                if (iValue < 1024)
                {
                    return ((int)iValue).ToString() + " B";
                }

                if (iValue < 1024 * 1024)
                {
                    // KB keeps one decimal and MB and GB keep two, formatted in the current
                    // culture: 1536 gives 1.5 KB and 5000000 gives 4.77 MB.
                    return Math.Round((iValue / 1024), 1).ToString() + " KB";
                }

                if (iValue < 1024 * 1024 * 1024)
                {
                    return Math.Round((iValue / 1024 / 1024), 2).ToString() + " MB";
                }

                return Math.Round((iValue / 1024 / 1024 / 1024), 2).ToString() + " GB";
            }
            else
            {
                return Binding.DoNothing;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public string ZeroSizePlaceholder { get; set; }
    }
}
