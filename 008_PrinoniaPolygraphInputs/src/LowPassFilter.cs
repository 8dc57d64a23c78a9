/*
 * Second-order recursive low-pass filter with a fixed coefficient set per Type. AddDataPoint still
 * returns its input unchanged; the filtered value is kept in m_filtered[2] and is visible here
 * only in the debug output. PassThru skips every state update.
 */
using System;

namespace Prinonia.Polygraph.Inputs
{
    public class LowPassFilter : InputSource
    {
        public enum Type
        {
            TwoPole_1Hz,
            TwoPole_1_5Hz,
            TwoPole_2Hz,
            TwoPole_5_5Hz,
            TwoPole_12Hz,

            PassThru,
        }

        private Type m_type;

        private double[] m_actual;
        private double[] m_filtered;
        private double[] m_factors;

        private int m_sample;

        public LowPassFilter(Type type, InputSource source)
            : base(source)
        {
            this.m_type = type;
            m_actual = new double[3];
            m_filtered = new double[3];
            m_sample = 0;

            if (m_type == Type.TwoPole_1Hz)
            {
                // Each set holds the shared weight of x[n] and x[n-2], then the weight of x[n-1],
                // then the two feedback weights.
                m_factors = new[] { 0.00424801, 0.00849602, -0.8243441859, 1.8073521457 };
            }
            else if (m_type == Type.TwoPole_5_5Hz)
            {
                m_factors = new[] { 0.090772004, 0.181544007, -0.3489469845, 0.9858589702 };
            }
            else if (m_type == Type.TwoPole_12Hz)
            {
                m_factors = new[] { 0.324578857, 0.649157715, -0.174237343, -0.122741225 };
            }
            else if (m_type == Type.TwoPole_1_5Hz)
            {
                m_factors = new[] { 0.011857682, 0.023715365, -0.7166338735, 1.6692031429 };
            }
            else if (m_type == Type.TwoPole_2Hz)
            {
                m_factors = new[] { 0.020083365564440545, 0.04016673112888109, -0.6413515381, 1.5610180758 };
            }
        }

        /// <summary>
        /// Zeroing the history and the counter means the next three samples refill the inputs
        /// before any filtering resumes.
        /// </summary>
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

        public bool EnableDebugOutput { get; set; }

        /// <summary>
        /// Apply filter on input data.
        /// </summary>
        /// <param name="data">The input data.</param>
        /// <returns>The input data; the filtered value is kept as internal state.</returns>
        protected override double AddDataPoint(double data)
        {
            if (m_type == Type.PassThru)
                return data;

            double retval = data;

            m_sample++;

            m_actual[0] = m_actual[1];
            m_actual[1] = m_actual[2];
            m_actual[2] = data;

            m_filtered[0] = m_filtered[1];
            m_filtered[1] = m_filtered[2];

            // The first three samples only fill the input history; the output history shifts
            // zeros, so the first value computed, on sample 4, starts from y[n-1] = y[n-2] = 0.
            if (m_sample <= 3)
                return data;

            // p1 is the output two steps back and p2 is the previous output, matching the third
            // and fourth factors.
            double p1 = m_filtered[0];
            double p2 = m_filtered[1];
            double x0 = m_actual[0];
            double x1 = m_actual[1];
            double x2 = m_actual[2];

            // compute the result of the LPF
            m_filtered[2] = m_factors[0] * (x0 + x2) + m_factors[1] * x1 + m_factors[2] * p1 + m_factors[3] * p2;


            if (EnableDebugOutput)
                Console.WriteLine("LPF: d = {0:0.00} --> r = {1:0.00}  (y = {2:0.00})", data, retval, m_filtered[2]);

            return retval;
        }

        public override string ToString()
        {
            return string.Format("LowPassFilter [{0}]", m_type);
        }
    }
}
