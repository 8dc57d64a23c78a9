/*
 * Describes one received sample to event handlers: its index and tick timestamp are fixed at
 * construction, while the other members can be set afterwards.
 */
using System;

namespace Prinonia.Polygraph
{
    public class DataReceivedEventArgs : EventArgs
    {
        public DataReceivedEventArgs( int sampleIndex, long timestampTicks )
        {
            this.SampleIndex = sampleIndex;
            this.Timestamp = timestampTicks;
        }

        public int SampleIndex { get; private set; }

        public long Timestamp { get; private set; }

        public byte SquareWave { get; set; }

        public TimeSpan RTC { get; set; }

        public int SOPCount { get; set; }

        public bool KeyFrame { get; set; }

        public override string ToString()
        {
            // For sample 5 at timestamp 1234 this gives "DataReceived #5 (1234)".
            return String.Format( "DataReceived #{0} ({1})", this.SampleIndex, this.Timestamp );
        }
    }
}
