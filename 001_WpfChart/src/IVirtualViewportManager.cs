/*
 * What a viewport manager offers channel canvases: requests to scroll to a point, rearrange
 * channels, add to (optionally appending) or remove from the selection, notices of regenerated
 * points or changed scores, and shared chart state such as frequency, point limits, offsets and
 * horizontal scale.
 */
using System.Windows;

namespace WpfChart
{
    public interface IVirtualViewportManager
    {
        void RequestScrollIntoView(Point point);
        void RequestRearangeChannels();
        void RequestAddToSelection(ChannelCanvas sender, bool append);
        void RequestRemoveFromSelection(ChannelCanvas sender);
        void NotifyPointsRegenerated(ChannelCanvas sender);
        void NotifyScoresChanged(ChannelCanvas sender);

        // Stateful properties
        int Frequency { get; }
        int MaxPoints { get; }
        int PointsLimit { get; set; }
        ChartState ChartState { get; }
        bool IsSimulation { get; }

        double OffsetX { get; }
        double OffsetY { get; }
        double ScaleX { get; }

        IChannelController ChannelController { get; }
    }
}
