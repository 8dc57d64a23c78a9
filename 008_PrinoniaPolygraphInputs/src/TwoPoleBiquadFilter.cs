using System;
using System.Linq;

namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// UNTESTED - Based off of an IIR low-pass filter lecture.
	/// </summary>	
	public class TwoPoleBiquadFilter : InputSource
	{		
		/// <summary>
		/// Various smoothing curves
		/// </summary>
		public enum Type
		{			
			/// <summary>
			/// 2-pole 1Hz curve with a 100Hz sample rate (100 samples/second).
			/// 
			/// Coefficients lifted from the lecture and slightly corrected.
			/// </summary>
			TwoPole_1Hz
		}
		

		private Type m_type;		
		private double[] m_actual, m_filtered;
		private double m_gain;
		private double[] m_aconst, m_bconst;		
		private int m_sample;

		/// <summary>
		/// Creates a two pole biquad filter.
		/// </summary>		
		public TwoPoleBiquadFilter(Type type, InputSource source):base(source)
		{
			m_type = type;

			m_actual = new double[3];
			m_filtered = new double[3];			
			m_sample = 0;

			// Only TwoPole_1Hz sets coefficients; any other Type would leave m_bconst null and
			// AddDataPoint would throw.
			if (m_type == Type.TwoPole_1Hz)
			{
				// Feed-forward taps are 1, 2, 1 applied to the gain-scaled input, not these
				// values.
				m_aconst = new double[] { 0.00504759, 0.01009518, 0.00504759 };
				m_bconst = new double[] { -0.8008026467, 1.7786317778 };

				// The input is divided by this gain before filtering so the filter's passband gain
				// is about 1.
				m_gain = 180.4169259;
			}			
		}



		protected override void OnReset()
		{
			m_sample = 0;

			m_actual[0] = m_actual[1] = m_actual[2] = 0;
			m_filtered[0] = m_filtered[1] = m_filtered[2] = 0;
		}

		
		public bool EnableDebugOutput
		{
			get;
			set;
		}

		
		protected override double AddDataPoint(double data)
		{
			double returnValue = data;
			
			// The first sample after construction or reset starts from zeroed history.
			if (m_sample == 0)
			{
				m_actual[0] = m_actual[1] = m_actual[2] = 0;
				m_filtered[0] = m_filtered[1] = m_filtered[2] = 0;
			}

			// Shift the history one step; index 2 is the newest sample, index 0 the oldest.
			m_actual[0] = m_actual[1];
			m_actual[1] = m_actual[2];
			m_actual[2] = data / m_gain;

			m_filtered[0] = m_filtered[1];
			m_filtered[1] = m_filtered[2];
			// y[n] = x[n] + 2x[n-1] + x[n-2] + b0*y[n-2] + b1*y[n-1], with x already divided by
			// the gain.
			m_filtered[2] = (m_actual[0] + m_actual[2] + (2 * m_actual[1])) + (m_bconst[0] * m_filtered[0]) + (m_bconst[1] * m_filtered[1]);

			returnValue = m_filtered[2];

			if (EnableDebugOutput)
				Console.WriteLine("TPBF: d = {0:0.00} --> r = {1:0.00}", data, returnValue);

			m_sample++;

			return returnValue;
		}

		public override string ToString()
		{
			return string.Format("TwoPoleBiquadFilter [{0}]", m_type);
		}
	}
}
