/*
 * Low-pass filters an upstream signal with an EliteLowPassFilter at the chosen corner. It then
 * averages each consecutive block of filtered samples and, being a RootInputSource, pushes each
 * block mean into its own chain via ExternalAddDataPoint. A private Sink at the end of the filter
 * chain calls ProcessDataPoint for every filtered sample. The block size is 36 for Hz5, 9 for
 * Hz20, and 6 for any other corner.
 */
using System;

using NLog;

namespace Prinonia.Polygraph.Inputs
{
    /// <summary>
    /// Downsamples the data to one sample every SAMPLE_PERIOD raw samples
    /// just like was done in the EDX code
    /// </summary>
    public class Downsampler : RootInputSource
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        
        private int m_samplePeriod = 6;
        private Sink m_sinkFilter;
        private int m_sampleIndex;
        private double accumulator;
        EliteLowPassFilter.Corner m_cornerFrequency;

        public Downsampler(InputSource source)
            : this(source, EliteLowPassFilter.Corner.Hz20)
        {
        }

        /// <summary>
        /// The base is not given the source; data arrives only through the Sink attached to the
        /// filter.
        /// </summary>
        public Downsampler( InputSource source, EliteLowPassFilter.Corner nyquistFrequency)
        {
            m_cornerFrequency = nyquistFrequency;
            if ( m_cornerFrequency == EliteLowPassFilter.Corner.Hz5 )
            {
                m_samplePeriod = 36;
                accumulator = 0;  // 300Hz/36 ==> 8.33 Hz
            }
            else if ( m_cornerFrequency == EliteLowPassFilter.Corner.Hz20 )
            {
                m_samplePeriod = 9;
                accumulator = 0;  // 300 Hz /9 ==> 33.33 Hz
            }
            else
            {
                m_samplePeriod = 6;
                accumulator = 0;  // extract 50 Hz
            }
            
            var filterSource = new EliteLowPassFilter(source, nyquistFrequency);
            m_sinkFilter = new Sink( filterSource, ProcessDataPoint);
        }

        private void ProcessDataPoint( double value)
        {
            // E.g. with period 9, nine filtered samples are summed, their mean is emitted once,
            // and the accumulator is cleared, giving one output per nine inputs.
            accumulator += value;
            m_sampleIndex++;
            if (m_sampleIndex == m_samplePeriod)
            {
                m_sampleIndex = 0;
                ExternalAddDataPoint(accumulator / m_samplePeriod);
                accumulator = 0;
            }
        }

        /// <summary>
        /// Terminal chain link that hands each value to the callback and returns it unchanged.
        /// </summary>
        class Sink : InputSource
        {
            private Action<double> _callback;

            public Sink(InputSource src, Action<double> callback)
                : base(src)
            {
                _callback = callback;
            }

            protected override double AddDataPoint(double originalData)
            {
                _callback.Invoke(originalData);
                return originalData;
            }

            protected override void OnReset()
            {
            }
        }
    }
}
