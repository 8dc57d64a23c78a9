/*
 * Holds summary statistics of a signal: average, extremes, gain, offset, standard deviation and
 * zero-crossing count, along with a free-text Debug string.
 */
namespace Prinonia.Polygraph.Inputs
{
    public class AggregateResult
    {
        public double Average { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
        public double Gain { get; set; }
        public double Offset { get; set; }
        public double StdDeviation { get; set; }
        public double ZeroCrossingCount { get; set; }
        public string Debug { get; set; }

        /// <summary>
        /// Returns the Debug text unchanged, so this is null until Debug has been set.
        /// </summary>
        public override string ToString()
        {
            return Debug;
        }
    }
}
