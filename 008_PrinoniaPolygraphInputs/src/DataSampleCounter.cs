/*
 * Counts samples flowing through the chain and invokes a callback each time NumberOfSamples is
 * reached, leaving the data unchanged. The callback runs synchronously inside the data path, and
 * afterwards the counter either re-arms or stops for good, depending on Repeats.
 */
using System;

namespace Prinonia.Polygraph.Inputs
{
    public class DataSampleCounter : InputSource
    {
        private int _samplesCounted;

        private Action _countReachedCallback;

        private bool _countReached;

        private bool _repeats;

        public DataSampleCounter(int numberOfSamples, bool repeats, Action countReachedCallback, InputSource source)
            : base(source)
        {
            if (countReachedCallback == null)
                throw new ArgumentNullException("countReachedCallback can not be null.");

            NumberOfSamples = numberOfSamples;
            _repeats = repeats;
            _countReachedCallback = countReachedCallback;
            _samplesCounted = 0;
            // A target of zero marks the count as already reached, so the callback never fires.
            _countReached = _samplesCounted == numberOfSamples;
        }

        public bool Repeats
        {
            get { return _repeats; }
            set
            {
                if (value)
                {
                    // Switching from non-repeating to repeating re-arms a counter that had
                    // stopped; switching to false only takes effect the next time the target is
                    // hit.
                    if (value != _repeats)
                        _countReached = false;
                }

                _repeats = value;
            }
        }

        public int NumberOfSamples
        {
            get;
            set;
        }

        protected override void OnReset()
        {
            _samplesCounted = 0;
            _countReached = _samplesCounted == NumberOfSamples;
        }

        protected override double AddDataPoint(double originalData)
        {
            if (!_countReached)
            {
                _samplesCounted++;
                // The check is for equality, so with a target of 3 and Repeats on, the callback
                // fires on samples 3, 6, 9 and so on.
                if (_samplesCounted == NumberOfSamples)
                {
                    _samplesCounted = 0;

                    _countReachedCallback();

                    if (!Repeats)
                        _countReached = true;
                }
            }

            return originalData;
        }
    }
}
