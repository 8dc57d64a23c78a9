/*
 * Choices for automatic vertical centering: none, or based on signal amplitude.
 */
namespace WpfChart
{
    public enum AutoCenterMode { None, AmplitudeBased }
}
