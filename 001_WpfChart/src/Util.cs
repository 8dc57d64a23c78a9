/*
 * Builds bold 12-unit Arial FormattedText for chart labels, laid out left to right in the current
 * UI culture, with the given brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;

namespace WpfChart
{
    class Util
    {
        public static FormattedText CreateChartLabel(string text, Brush brush)
        {
            var format = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface("Arial"), 12, brush);
            format.SetFontWeight(FontWeights.Bold);
            return format;
        }
    }
}
