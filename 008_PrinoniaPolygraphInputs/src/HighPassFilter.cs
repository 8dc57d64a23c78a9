/*
 * Second-order recursive high-pass filter with a fixed coefficient set chosen by Type, plus a
 * PassThru mode that returns its input unchanged. Each sample is divided by the set's gain, and
 * the output is x[n-2] - 2x[n-1] + x[n] plus two feedback terms from the previous outputs. The
 * first sample seeds the input history with its own value, so the filter does not start with a
 * step from zero.
 */
using System;

namespace Prinonia.Polygraph.Inputs
{
    public class HighPassFilter : InputSource
    {
        public enum Type
        {
            TwoPole_56Hz_016Fc,
            TwoPole_10Hz_016Fc,
            TwoPole_46Hz_5305Fc,
            TwoPole_46Hz_1Fc,
            PassThru
        }

        private Type m_type;

        private double[] m_actual;
        private double[] m_filtered;
        private double m_gain;
        private double[] m_aconst;
        private double[] m_bconst;
        private int m_sample;
        private int m_samplesToSkip;

        public HighPassFilter(Type type, InputSource source, int samplesToSkip)
            : base(source)
        {
            this.m_type = type;
            m_actual = new double[3];
            m_filtered = new double[3];
            m_sample = 0;

            // number of leading samples passed through unfiltered
            m_samplesToSkip = samplesToSkip;

            // PassThru leaves m_bconst and m_gain unset; AddDataPoint returns before reading them.
            if (m_type == Type.TwoPole_56Hz_016Fc)
            {
                m_bconst = new[] { -0.9983095117, 1.9983080816 };
                m_gain = 1.000846317;
            }
            else if (m_type == Type.TwoPole_10Hz_016Fc)
            {
                m_bconst = new[] { -0.9906253072, 1.9905811573 };
                m_gain = 1.004720563;
            }
            else if (m_type == Type.TwoPole_46Hz_5305Fc)
            {
                m_bconst = new[] { -0.9025998208, 1.8976070427 };
                m_gain = 1.052574279;
            }
            else if (m_type == Type.TwoPole_46Hz_1Fc)
            {
                m_bconst = new[] { -0.8243441859, 1.8073521457 };
                m_gain = 1.101413674;
            }
            // The feed-forward taps 1, -2, 1 are shared by all types.
            m_aconst = new[] { 1.0, -2.0, 1.0 };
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

        public bool EnableDebugOutput { get; set; }

        /// <summary>
        /// Apply filter on input data.
        /// </summary>
        /// <param name="data">The input data.</param>
        /// <returns>The filtered data.</returns>
        protected override double AddDataPoint(double data)
        {
            if (m_type == Type.PassThru)
                return data;

            double retval = data;

            // Runs on the first sample and again after OnReset sets m_sample back to 0, replacing
            // the zeroed input history with the current value.
            if (m_sample == 0)
            {
                m_actual[0] = m_actual[1] = m_actual[2] = data;
                m_filtered[0] = m_filtered[1] = m_filtered[2] = 0;
            }

            m_sample++;

            // m_sample has already been incremented here, so with samplesToSkip 3, samples 1 and 2
            // return raw and sample 3 is the first one filtered; values of 0 or 1 skip nothing.
            // Skipped samples do not enter the history, which still holds the first sample's value
            // when filtering starts.
            if (m_sample < m_samplesToSkip)
            {
                return data;
            }


            

            m_actual[0] = m_actual[1];
            m_actual[1] = m_actual[2];
            m_actual[2] = data / m_gain;

            m_filtered[0] = m_filtered[1];
            m_filtered[1] = m_filtered[2];

            // m_bconst[0] weights the older output y[n-2] and m_bconst[1] weights the newer
            // y[n-1].
            m_filtered[2] = m_aconst[0]*m_actual[0] +
                            m_aconst[1]*m_actual[1] +
                            m_aconst[2]*m_actual[2] +
                            (m_bconst[0]*m_filtered[0] +
                             m_bconst[1]*m_filtered[1]);


            retval = m_filtered[2];

            if (EnableDebugOutput)
            {
                Console.WriteLine("HPF: d = {0:0.00} --> r = {1:0.00}",
                    data,
                    retval);
            }

            return retval;
        }
    }
}
