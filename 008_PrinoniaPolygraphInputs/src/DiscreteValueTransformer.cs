namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Signal filters intended to handle situations where intensity = 0, 1, or maybe 2
	/// </summary>
	public class DiscreteValueTransformer : InputSource, IValueProvider
	{
		private int _numSamplesSinceActivation;
		private double _lastDigitalValue;

		public DiscreteValueTransformer(InputSource source, double threshold, int deBounceInterval)
		: base(source)
        {
			Threshold = threshold;
			DeBounceInterval = deBounceInterval;
        }

		public double Threshold { get; set; }

		public int DeBounceInterval { get; set; }

		/// <summary>
		/// Access the value that has been calculated since the latest actual data point.
		/// </summary>
		public double Value => _lastDigitalValue;

		/// <summary>
		/// Same latch as BinaryFilter, but with a fixed Threshold and no learning phase or
		/// rising-edge event.
		/// </summary>
		protected override double AddDataPoint(double originalData)
		{
			double digitalValue = originalData > Threshold ? 1 : 0;

			// 040216 debounce - situation where value goes above and then back below threshold 
			// Need debouncing latch
			// If detected breath is low, (value=0) then start loop to set value=1 for n samples (n is sample window, predefined)
			// After timeout, set value=0

			if (DeBounceInterval > 0)
			{
				if (digitalValue < 1)
				{
					// detected low - should it stay on?
					if ((_numSamplesSinceActivation < DeBounceInterval) && (_lastDigitalValue > 0))
					{
						_numSamplesSinceActivation++;
						// latch high until timeout
						digitalValue = _lastDigitalValue;
					}
					else
					{
						_lastDigitalValue = 0;
						_numSamplesSinceActivation = 0;
					}
				}
				else
				{
					_numSamplesSinceActivation = 0;
				}
			}


			this._lastDigitalValue = digitalValue;

			return digitalValue;
		}

		protected override void OnReset()
		{
			_lastDigitalValue = 0;
			_numSamplesSinceActivation = 0;
		}
	}
}
