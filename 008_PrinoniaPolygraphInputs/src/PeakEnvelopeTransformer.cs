using System;

namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Attempts to replicate a LPAS Mk VI EDA peak detector (envelope detector)
	/// </summary>
	public class PeakEnvelopeTransformer : InputSource, IValueProvider
	{
		private int _numSamplesSincePeak;
		private int _interval;
		private double _k;
		private double _peak;		

		public PeakEnvelopeTransformer(InputSource source, int halfTimeInterval) : base(source)
		{
			HalfTimeInterval = halfTimeInterval;
			Value = 0;
		}


		#region HalfTime Envelope
		/// <summary>
		/// The value response half-life in 100ms samples: I.E. the number the of samples since
		/// the peak at witch the response value will have halfed in value.
		/// </summary>
		public int HalfTimeInterval
		{
			get
			{
				return _interval;
			}
			set
			{
				_interval = value;
				// Decay constant for a half-life in samples: with an interval of 5, k is about
				// 0.1386, and after 5 samples the peak has halved.
				_k = _interval > 0 ? Math.Log(2) / _interval : 0;
			}
		}
		#endregion

		public double Value { get; private set; }

		protected override double AddDataPoint(double originalData)
		{
			double returnValue = originalData;

			// If we lower the interval to 0 then disable the filter
			if (HalfTimeInterval > 0)
			{
				// the envelope is szero'd at 10x the half time interval
				int maxInterval = HalfTimeInterval * 10; // 100 ms steps so 0.5 seconds == 5

				
				// deteriorate the peak value if its greater than 0
				if (_peak > 0)
				{	
					_numSamplesSincePeak++;
					// Exponential decay from the stored peak: peak * e^(-k*n).
					returnValue = _peak * Math.Pow(Math.E, -_k * _numSamplesSincePeak);
				}
				else
				{
					returnValue = _peak;
				}

				// Update the peak if the latest number is higher than the value so far
				if (returnValue < originalData)
				{
					_peak = originalData;
					returnValue = originalData;

					_numSamplesSincePeak = 0;
				}

				// Set the value to 0 if we dropped to below the max interval (LPAS Mk VI went by 0.5s steps)
				if (_numSamplesSincePeak >= maxInterval)
				{
					_peak = 0;
					returnValue = 0;
					_numSamplesSincePeak = 0;
				}						
			}

			this.Value = returnValue;

			return Value;
		}

		protected override void OnReset()
		{
			Value = 0;
			_numSamplesSincePeak = 0;
			_peak = 0;
		}
	}
}
