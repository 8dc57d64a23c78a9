/*
 * Adds the numeric binding parameter to the bound value on the way to the target and subtracts it
 * on the way back, clamping both results to MinimumAllowed..MaximumAllowed. Either direction
 * returns Binding.DoNothing when the value or the parameter is null or cannot be read as a double,
 * so the binding leaves the other side as it is.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Prinonia.Converters
{
    [ValueConversion(typeof(double), typeof(double))]
    public class AdditiveConverter: IValueConverter
    {
        /// <summary>
        /// The limits start as the whole double range, so nothing is clamped until a limit is set.
        /// </summary>
        public AdditiveConverter()
        {
            this.MinimumAllowed = Double.MinValue;
            this.MaximumAllowed = Double.MaxValue;
        }

        public double MinimumAllowed { get; set; }

        public double MaximumAllowed { get; set; }

        public object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value != null && parameter != null)
            {
                try
                {
                    double sourceValue = System.Convert.ToDouble(value);
                    double adder = System.Convert.ToDouble(parameter);
                    // Example: value 10, parameter "5", MaximumAllowed 12 gives Math.Max(min, 15)
                    // = 15, then Math.Min(15, 12) = 12.
                    return Math.Min(Math.Max(MinimumAllowed, sourceValue + adder), MaximumAllowed);
                }
                catch
                {
                }
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value != null && parameter != null)
            {
                try
                {
                    double sourceValue = System.Convert.ToDouble(value);
                    double adder = System.Convert.ToDouble(parameter);
                    // Clamping happens after the subtraction, so a clamped Convert does not round
                    // trip: 10 becomes 12 as above, and 12 comes back as 7.
                    return Math.Min(Math.Max(MinimumAllowed, sourceValue - adder), MaximumAllowed);
                }
                catch
                {
                }
            }

            return Binding.DoNothing;
        }
    }
}
