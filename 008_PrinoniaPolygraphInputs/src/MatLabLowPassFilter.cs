/*
 * Second-order direct-form IIR filter that takes its coefficients as denominator (a) and numerator
 * (b) arrays, with a built-in default set. The first three samples fill both histories with the
 * current value and are returned unchanged; every later sample is computed from the difference
 * equation.
 */
namespace Prinonia.Polygraph.Inputs
{
    public class MatLabLowPassFilter : InputSource
    {
        private double[] m_actual;
        private double[] m_filtered;
        private double[] m_bCoeff;
        private double[] m_aCoeff;

        private int m_sample;

        public MatLabLowPassFilter(InputSource source)
            : this(source, new[] { 1, -1.9506, 0.9518 }, new[] { 0.0002973, 0.0005945, 0.0002973 })
        {
            m_actual = new double[3];
            m_filtered = new double[3];
            m_sample = 0;
        }

        public MatLabLowPassFilter(InputSource source, double[] aCoeff, double[] bCoeff)
            : base(source)
        {
            m_actual = new double[3];
            m_filtered = new double[3];
            m_sample = 0;
            m_aCoeff = aCoeff;
            // Both arrays need at least three entries; aCoeff[0] is never read, so a is treated as
            // having a leading 1.
            m_bCoeff = bCoeff;
        }

        protected override void OnReset()
        {
            m_sample = 0;
            m_actual[0] = 0;
            m_actual[1] = 0;
            m_actual[2] = 0;
            m_filtered[0] = 0;
            m_filtered[1] = 0;
            m_filtered[2] = 0;
        }

        /// <summary>
        /// Apply filter on input data.
        /// </summary>
        /// <param name="data">The input data.</param>
        /// <returns>The filtered data.</returns>
        protected override double AddDataPoint(double data)
        {
            // Each of the first three samples overwrites all history with its own value, so
            // filtering starts from a flat state at the latest value; this repeats after OnReset.
            if (m_sample < 3)
            {
                m_actual[0] = data;
                m_actual[1] = data;
                m_actual[2] = data;

                m_filtered[0] = data;
                m_filtered[1] = data;
                m_filtered[2] = data;

                m_sample++;

                return data;
            }

            m_actual[0] = m_actual[1];
            m_actual[1] = m_actual[2];
            m_actual[2] = data;

            m_filtered[0] = m_filtered[1];
            m_filtered[1] = m_filtered[2];

            //y(n) = b0x(n) + b1x(n-1) + b2x(n-2) - a1y(n-1) - a2y(n-2)

            m_filtered[2] = m_bCoeff[0] * m_actual[2] +
                            m_bCoeff[1] * m_actual[1] +
                            m_bCoeff[2] * m_actual[0] - m_aCoeff[1] * m_filtered[1] - m_aCoeff[2] * m_filtered[0];

            var retVal = m_filtered[2];

            m_sample++;

            return retVal;
        }
    }
}
