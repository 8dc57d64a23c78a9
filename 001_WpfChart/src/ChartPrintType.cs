/*
 * Print scope choice: only the visible view or the entire chart.
 */
namespace WpfChart
{
    public enum ChartPrintType { CurrentView, WholeChart }
}
