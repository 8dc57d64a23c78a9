/*
 * Gives indexed access to a counted set of channel canvases.
 */
namespace WpfChart
{
    public interface IChannelController
    {
        int ChannelCount { get; }
        ChannelCanvas GetChannel(int index);
    }
}
