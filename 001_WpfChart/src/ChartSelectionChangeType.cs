/*
 * Kinds of change reported for a chart selection, from creation through disposal.
 */
namespace WpfChart
{
    public enum ChartSelectionChangeType { Created, Resized, ChannelsChanged, Disposed }
}
