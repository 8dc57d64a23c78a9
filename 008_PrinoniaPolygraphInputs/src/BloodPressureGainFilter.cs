/*
 * Scales each sample by Gain, adds Offset, then subtracts the mean of the last smoothingSamples
 * scaled values, which removes the slowly varying component. Until the buffer has filled, the
 * output is zero, because the value is subtracted from itself.
 */
using System.Linq;

namespace Prinonia.Polygraph.Inputs
{
    /// <summary>
    /// Filter that does the priliminary conversion from GDX to mmHg before subtracting the DC component.
    /// </summary>
    public class BloodPressureGainFilter : InputSource
    {
        private int m_size;
        private double[] m_data;
        private int m_index;
        private int m_sample;
        private double m_sum;

        /// <summary>
        /// smoothingSamples must be at least 1; a zero-length buffer would fail on the first m_data
        /// access.
        /// </summary>
        public BloodPressureGainFilter(double offset, double gain, int smoothingSamples, InputSource source) : base(source)
        {
            m_size = smoothingSamples;
            m_data = new double[m_size];
            m_index = 0;
            Offset = offset;
            Gain = gain;
            GDX0 = 0;
        }

		public double Offset { get; set; }

		public double GDX0 { get; set; }

		public double Gain { get; set; }

        protected override void OnReset()
        {
            m_index = 0;
            m_sum = 0;
            for (var i = 0; i < m_size; i++)
            {
                m_data[i] = 0;
            }

            m_sample = 0;
        }

        protected override double AddDataPoint(double originalData)
        {
            var p = originalData * Gain + Offset;

            var q = p;
            var oldestSample = m_data[m_index];
            m_data[m_index] = p;



            if (m_index < m_size - 1) m_index++;
            else m_index = 0;

            // Running sum: add the new value and drop the one it overwrote, which is 0 while the
            // buffer is still filling.
            m_sum += p - oldestSample;
            if (m_sample < m_size)
            {
                m_sample++; // filter calculation not active until we've been through the filter difference clearing step
            }
            else
            {
                // E.g. size 4 and scaled values 10, 10, 10, then 14 on the fifth sample: sum 44,
                // mean 11, output 14 - 11 = 3. The mean includes the current sample.
                q = m_sum / m_size;
            }

            p -= q;

            return p;
        }
    }
}
