using System;

namespace Prinonia.Polygraph.Inputs
{
    /// <summary>
    /// Simple filter that uses the max value of the capture time to set
    /// a threshold of percentageAboveThreshold * maxValue to convert a 
    /// raw input to a 1 or 0 depending on whether the particular value
    /// was above this threshold.
    /// 
    /// Useful to allow a physiological measurement to generate a signal
    /// that is useful to detect inhale or exhale.
    /// </summary>
    public class BinaryFilter : InputSource, IValueProvider
    {

        private bool _autoThresholdHasBeenSet;
        /// <summary>
        /// Starts at double.MinValue so the first sample always becomes the running maximum.
        /// </summary>
        private double _autoThresholdMaxValue = double.MinValue;
        private int _autoThresholdIndex;
        private readonly int _autoThresholdSampleWindow;
        private readonly double _percentageAboveThreshold;
        private double _effectiveThreshold;
        private double _lastBinaryValue;
        private readonly int _debounceSampleWindow;
        private int _debounceCounter;


        /// <summary>
        /// Event that fires when the value goes from 0 to a non-zero value.
        /// </summary>
        public event EventHandler<TrueValueEventArgs> TrueValueDetected;

        /// <summary>
        /// Access the value that has been calculated since the latest actual data point.
        /// </summary>
        public double Value => _lastBinaryValue;

        /// <summary>
        /// Initialize a new binary filter class, intended to help convert a physiological signal
        /// into a simple breath flag
        /// </summary>
        /// <param name="source">The upstream input source</param>
        /// <param name="percentageAboveThreshold">
        ///     A value between 0 and 1 that represents the percentage above the 
        ///     maximum of the initial samples that will be above the threshold. 
        ///     A value of zero only allows values that are greater than the max. A high
        ///     value means that measurements will probably be pretty small to be allowed as a binary true.
        /// </param>
        /// <param name="autoThresholdSampleWindow">
        ///     Number of initial samples that figures out the maximum value of the input signal over that period
        /// </param>
        /// <param name="debounceSampleWindow">
        ///     Number of samples to wait after detecting a rising edge before looking for another rising edge
        /// </param>
        public BinaryFilter(InputSource source, double percentageAboveThreshold,
            int autoThresholdSampleWindow = 720, int debounceSampleWindow = 360) : base(source)
        {
            this._percentageAboveThreshold = percentageAboveThreshold;
            this._autoThresholdSampleWindow = autoThresholdSampleWindow;
            this._debounceSampleWindow = debounceSampleWindow;
            this._effectiveThreshold = double.NaN;
        }

        /// <summary>
        /// Reset any internal state of the binary filter
        /// </summary>
        protected override void OnReset()
        {
            _autoThresholdHasBeenSet = false;
            _autoThresholdMaxValue = double.MinValue;
            _autoThresholdIndex = 0;
            _effectiveThreshold = double.NaN;
            _debounceCounter = 0;
        }

        /// <summary>
        /// For the first autoThresholdSampleWindow samples this only tracks the maximum and outputs
        /// 0, so no rising edge can fire during learning.
        /// </summary>
        protected override double AddDataPoint(double originalData)
        {
            if (!_autoThresholdHasBeenSet)
            {
                _autoThresholdIndex++;
                if (originalData > _autoThresholdMaxValue)
                {
                    _autoThresholdMaxValue = originalData;
                }

                // Equality is tested after the increment, so a window of 0 or less never sets the
                // threshold and the output stays 0 until Reset.
                if (_autoThresholdIndex == _autoThresholdSampleWindow)
                {
                    _autoThresholdHasBeenSet = true;
                    // Threshold is max * (1 + percentage); for example max 2.0 and 0.25 give 2.5.
                    // A negative max with a positive percentage lowers the threshold instead of
                    // raising it.
                    _effectiveThreshold = _autoThresholdMaxValue + _autoThresholdMaxValue * _percentageAboveThreshold;
                }

                _lastBinaryValue = 0;
                return 0;
            }

            // A NaN threshold cannot reach here because the learning phase returns early.
            var binaryvalue = originalData > _effectiveThreshold ? 1d : 0d;

            // 040216 debounce - situation where value goes above and then back below threshold 
            // Need debouncing latch
            // If detected breath is low, (value=0) then start loop to set value=1 for n samples (n is sample window, predefined)
            // After timeout, set value=0

            if (_debounceSampleWindow > 0)
            {
                // A low sample keeps the output at 1 for up to debounceSampleWindow samples after
                // the last high, so a brief dip is not seen as a new breath.
                if (binaryvalue < 1)
                {
                    // detected low - should it stay on?
                    if ((_debounceCounter < _debounceSampleWindow) && (_lastBinaryValue > 0))
                    {
                        _debounceCounter++;
                        // latch high until timeout
                        binaryvalue = _lastBinaryValue;
                    }
                    else
                    {
                        // _lastBinaryValue is cleared here so the next high sample counts as a
                        // rising edge below.
                        _lastBinaryValue = 0;
                        _debounceCounter = 0;
                    }
                }
                else
                {
                    // Any high sample restarts the latch timeout.
                    _debounceCounter = 0;
                }
            }

            // Fires only on a 0 to 1 change; samples held high by the latch raise no event.
            if (binaryvalue > 0 && _lastBinaryValue == 0)
            {
                // detect rising edge...
                this.TrueValueDetected?.Invoke(this, new TrueValueEventArgs(originalData));
            }

            this._lastBinaryValue = binaryvalue;

            return binaryvalue;
        }

        public class TrueValueEventArgs : EventArgs
        {
            public double OriginalData { get; }

            public TrueValueEventArgs(double originalData)
            {
                this.OriginalData = originalData;
            }
        }

    }
}
