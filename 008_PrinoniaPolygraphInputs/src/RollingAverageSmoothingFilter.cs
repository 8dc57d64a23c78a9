/*
 * Moving average over the last size samples, kept as a circular buffer plus a running sum so each
 * sample costs constant time. The first size samples pass through unchanged while the buffer
 * fills.
 */
namespace Prinonia.Polygraph.Inputs
{
    public class RollingAverageSmoothingFilter : InputSource
    {
        private int m_size;

        private double[] m_data;
        private int m_index;

        private int m_sample;

        private double m_sum;

        public RollingAverageSmoothingFilter(int size, InputSource source)
            : base(source)
        {
            m_size = size;
            // size must be at least 1, because m_data[m_index] is read on the first sample.
            m_data = new double[m_size];
            m_index = 0;
            m_sum = 0;
        }

        /// <summary>
        /// Apply filter on input data.
        /// </summary>
        /// <param name="data">The input data.</param>
        /// <returns>The filtered data.</returns>
        protected override double AddDataPoint(double data)
        {
            // update our rolling sum
            m_sum = m_sum - m_data[m_index] + data;

            // update our holding buffer
            m_data[m_index] = data;

            // increment our index
            if (m_index < m_size - 1)
                m_index++;
            else
                m_index = 0;

            // increment our sample count
            if (m_sample < m_size)
            {
                m_sample++;
                return data;
            }
            else
            {
                // Example with size 3: inputs 1, 2 and 3 are returned as they are; input 4 makes
                // the sum 6 - 1 + 4 = 9, so 3 is returned.
                return m_sum / m_size;
            }
        }

        protected override void OnReset()
        {
            m_sample = 0;
            m_index = 0;
            m_sum = 0;

            for (int i = 0; i < m_size; i++)
            {
                m_data[i] = 0;
            }
        }

        public override string ToString()
        {
            return string.Format("RollingAverage [S:{0}]", m_size);
        }
    }
}
