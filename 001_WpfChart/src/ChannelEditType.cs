/*
 * Three options a channel edit can take: Move, Interpolate or Ignore.
 */
namespace WpfChart
{
    public enum ChannelEditType { Move, Interpolate, Ignore }
}
