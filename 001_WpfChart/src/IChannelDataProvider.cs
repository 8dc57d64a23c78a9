/*
 * Data provider contract: handed a channel proxy on connect, released on disconnect.
 */
namespace WpfChart
{
    public interface IChannelDataProvider
    {
        void Connected(ChannelCanvas.IChannelDataProxy channelProxy);
        void Disconnected();

        bool IsConnected { get; }
    }
}
