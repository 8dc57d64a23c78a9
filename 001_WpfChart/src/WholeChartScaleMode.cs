/*
 * Whole-chart print scaling: unmodified, scaled, or fitted to the page.
 */
namespace WpfChart
{
    public enum WholeChartScaleMode { Unmodified, Scaled, FitToPage }
}
