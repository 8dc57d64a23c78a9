/*
 * Clamps each sample into [MinValue, MaxValue] and treats an infinite bound as no bound; with
 * bounds 0 and 10, an input of -3 becomes 0 and 12 becomes 10.
 */
using System;

namespace Prinonia.Polygraph.Inputs
{
    public class InputLimiter : InputSource
    {
        public InputLimiter(double minValue, double maxValue, InputSource source)
            : base(source)
        {
            // Bounds are ordered here so swapped arguments still give a valid range; NaN becomes
            // an open bound first.
            minValue = double.IsNaN(minValue) ? double.NegativeInfinity : minValue;
            maxValue = double.IsNaN(maxValue) ? double.PositiveInfinity : maxValue;
            MinValue = Math.Min(minValue, maxValue);
            MaxValue = Math.Max(minValue, maxValue);
        }

        /// <summary>
        /// The setters do not reorder the bounds; if MinValue is later set above a finite MaxValue,
        /// the upper clamp runs last and every output equals MaxValue.
        /// </summary>
        public double MinValue
        {
            get;
            set;
        }

        public double MaxValue
        {
            get;
            set;
        }

        protected override void OnReset()
        {
        }

        protected override double AddDataPoint(double originalData)
        {
            var d = originalData;
            if (!(double.IsNegativeInfinity(MinValue)))
            {
                d = Math.Max(originalData, MinValue);
            }
            if (!(double.IsPositiveInfinity(MaxValue)))
            {
                d = Math.Min(d, MaxValue);
            }
            return d;
        }

        public override string ToString()
        {
            return "Limiter [min: " + MinValue.ToString() + "; max: " + MaxValue.ToString() + "]";
        }
    }
}
