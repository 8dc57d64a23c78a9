/*
 * Optimization levels with explicit values 0, 10, 50 and 100 that rise with the level.
 */
namespace WpfChart
{
    public enum OptimizationMode { None = 0, RecordingOnly = 10, Balanced = 50, Maximum = 100 }
}
