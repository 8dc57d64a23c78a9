/*
 * Pairs a channel with the change arguments that channel raised. This lets a chart-level event
 * report which channel changed and how. Both values are fixed at construction.
 */
namespace CPSCore.CPS
{
    public class ChartDataChangedEventArgs
    {
        public ChartDataChangedEventArgs(Channel channel, ChannelDataChangeEventArgs channelDataChangeEventArgs)
        {
            this.Channel = channel;
            this.ChannelDataChangeEventArgs = channelDataChangeEventArgs;
        }

        public Channel Channel { get; }

        public ChannelDataChangeEventArgs ChannelDataChangeEventArgs { get; }

        public override string ToString()
        {
            if(this.Channel == null)
            {
                // Concatenating a null value yields empty text, so a missing channel, descriptor
                // or args never throws here.
                return $"Chan <null>: " + ChannelDataChangeEventArgs?.ToString();
            }
            else
            {
                return $"Chan {this.Channel.Id}: " + this.Channel.SignalDescriptor?.ToString() + ": " + ChannelDataChangeEventArgs?.ToString();
            }
        }
    }
}
