/*
 * Translates between the WPF Stretch enum and the labels None, Stretch and Zoom. Convert and
 * ConvertBack share the same body, and each picks its direction from the runtime type of the
 * value, so the converter works whichever side of the binding holds the enum. Values of any other
 * type give DependencyProperty.UnsetValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Prinonia.Converters
{
    [ValueConversion(typeof(Stretch), typeof(string))]
    public class StretchConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Stretch)
            {
                switch ((Stretch)value)
                {
                    case Stretch.None:
                        {
                            return "None";
                        }
                    case Stretch.Fill:
                        {
                            return "Stretch";
                        }
                    // Uniform and UniformToFill both land here, so UniformToFill is shown as Zoom
                    // and comes back as Uniform.
                    default:
                        {
                            return "Zoom";
                        }
                }
            }
            else if (value is string)
            {
                // Matching ignores case, so "ZOOM" maps to Uniform; every other string becomes
                // Stretch.None, including "None", an empty string and any unknown label.
                if (string.Compare((string)value, "zoom", true) == 0)
                {
                    return Stretch.Uniform;
                }

                if (string.Compare((string)value, "stretch", true) == 0)
                {
                    return Stretch.Fill;
                }

                return Stretch.None;
            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A Stretch value that arrives here is turned into its label exactly as in Convert.
            if (value is Stretch)
            {
                switch ((Stretch)value)
                {
                    case Stretch.None:
                        {
                            return "None";
                        }
                    case Stretch.Fill:
                        {
                            return "Stretch";
                        }
                    default:
                        {
                            return "Zoom";
                        }
                }
            }
            else if (value is string)
            {
                // This uses the same case-insensitive mapping as Convert: "Stretch" gives Fill,
                // "zoom" gives Uniform, and anything else gives None.
                if (string.Compare((string)value, "zoom", true) == 0)
                {
                    return Stretch.Uniform;
                }

                if (string.Compare((string)value, "stretch", true) == 0)
                {
                    return Stretch.Fill;
                }

                return Stretch.None;

            }
            else
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
