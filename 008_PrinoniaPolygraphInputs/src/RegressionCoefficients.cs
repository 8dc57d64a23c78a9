/*
 * Holds the five coefficients of a fourth-degree polynomial and exposes it as Transform, y = Beta0
 * + Beta1 x + Beta2 x^2 + Beta3 x^3 + Beta4 x^4. The shorter constructors set missing higher terms
 * to 0 and a missing Beta1 to 1; for example, beta0 2 and beta1 3 map 4 to 14.
 */
using System;

namespace Prinonia.Polygraph.Inputs
{
    public class RegressionCoefficients
    {
        /// <summary>
        /// The lambda reads the Beta properties at call time and never yields null.
        /// </summary>
        public readonly Func<double, double?> Transform;

        public RegressionCoefficients(double beta0, double beta1, double beta2, double beta3, double beta4, bool wasCalibrated)
        {
            Beta0 = beta0;
            Beta1 = beta1;
            Beta2 = beta2;
            Beta3 = beta3;
            Beta4 = beta4;
            WasCalibrated = wasCalibrated;
            Transform = (x) =>
            {
                double? y = Beta0 + Beta1 * x + Beta2 * (x * x) + Beta3 * (x * x * x) + Beta4 * (x * x * x * x);

                return y;
            };
        }

        /// <summary>
        /// The default is the identity y = x, marked as not calibrated.
        /// </summary>
        public RegressionCoefficients()
            : this(0, 1, 0, 0, 0, false)
        {
        }

        /// <summary>
        /// Only this offset-only overload marks the result as calibrated; the other short overloads
        /// set WasCalibrated to false.
        /// </summary>
        public RegressionCoefficients(double beta0)
            : this(beta0, 1, 0, 0, 0, true)
        {
        }

        public RegressionCoefficients(double beta0, double beta1)
            : this(beta0, beta1, 0, 0, 0, false)
        {
        }

        public RegressionCoefficients(double beta0, double beta1, double beta2)
            : this(beta0, beta1, beta2, 0, 0, false)
        {
        }

        /// <summary>
        /// Builds a new Transform from the copied values instead of sharing the other instance's
        /// delegate.
        /// </summary>
        public RegressionCoefficients(RegressionCoefficients other)
            : this(other.Beta0, other.Beta1, other.Beta2, other.Beta3, other.Beta4, other.WasCalibrated)
        {
        }

        public double Beta0
        {
            get;
            private set;
        }

        public double Beta1
        {
            get;
            private set;
        }

        public double Beta2
        {
            get;
            private set;
        }

        public double Beta3
        {
            get;
            private set;
        }

        public double Beta4
        {
            get;
            private set;
        }

        public bool WasCalibrated
        {
            get;
            private set;
        }
    }
}
