/*
 * Records every value it receives in arrival order and remembers the latest one, passing each
 * value on unchanged; Data returns a fresh array copy on each read.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prinonia.Polygraph.Inputs
{
    public class DataMonitor : InputSource, IValueProvider
    {
        private double mLastValue;

        private List<double> mData = new List<double>();

        public DataMonitor(InputSource inputSource)
            : base(inputSource)
        { }

        protected override void OnReset()
        {
            // Only the history is cleared; Value keeps reporting the last value seen before the
            // reset.
            mData.Clear();
        }

        protected override double AddDataPoint(double originalData)
        {
            mData.Add(originalData);
            mLastValue = originalData;
            return originalData;
        }

        public double[] Data
        {
            get { return mData.ToArray(); }
        }

        public double Value
        {
            get { return mLastValue; }
        }
    }
}
