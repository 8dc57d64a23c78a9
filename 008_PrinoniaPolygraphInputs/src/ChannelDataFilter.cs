/*
 * Declares the abstract base for filters that turn one double sample into another.
 */
namespace Prinonia.Polygraph.Inputs
{
    public abstract class ChannelDataFilter
    {
        public abstract double Apply(double data);
    }
}
