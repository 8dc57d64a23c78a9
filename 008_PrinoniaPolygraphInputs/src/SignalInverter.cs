/*
 * Outputs the reciprocal of each sample after clamping its magnitude into [Epsilon, 1/Epsilon] so
 * the result stays finite, and keeps the result as Value.
 */
using System;

namespace Prinonia.Polygraph.Inputs
{
    public class SignalInverter : InputSource, IValueProvider
    {
        public double Epsilon
        {
            get;
            private set;
        }
        public double EpsilonInverse
        {
            get;
            private set;
        }

        public SignalInverter(double epsilon, InputSource source) : base(source)
        {
            if (epsilon == 0 || double.IsNaN(epsilon) || double.IsInfinity(epsilon))
                throw new ArgumentOutOfRangeException("epsilon");
            Epsilon = epsilon;
            EpsilonInverse = 1/epsilon;
        }

        protected override void OnReset()
        {
        }

        protected override double AddDataPoint(double originalData)
        {
            // Example with Epsilon 0.01: 0.001 becomes 0.01 and gives 100, 500 becomes 100 and
            // gives 0.01, and 0 is treated as positive and gives 100.
            if (Math.Abs(originalData) < Epsilon)
            {
                originalData = originalData < 0 ? -Epsilon : Epsilon;
            }
            else if (Math.Abs(originalData) > EpsilonInverse)
            {
                originalData = originalData < 0 ? -EpsilonInverse : EpsilonInverse;
            }

            Value = 1 / originalData;
            return Value;
        }

        public double Value
        {
            get;
            private set;
        }
    }
}
