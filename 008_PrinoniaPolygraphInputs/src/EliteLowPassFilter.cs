/*
 * Second-order recursive low-pass filter. Each output is x[n] + 2x[n-1] + x[n-2], with inputs
 * pre-divided by a gain, plus two feedback terms on the previous outputs. The corner selects the
 * gain and feedback coefficients from a fixed table, and the gain is sized so a steady input comes
 * out at about the same level. Each of the first three samples passes through unchanged and
 * reseeds both histories.
 */
using System;
using System.Collections.Generic;

namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Represents 2-Pole low-pass filter, a simple IIR filter with two delay elements.
    /// </summary>
    public class EliteLowPassFilter : InputSource
	{

		public enum Corner
		{
			Hz0_5,
			Hz1,
			Hz1_8,
			Hz2,
			Hz5,
			Hz10,
			Hz20,
			Hz30,
			Hz60,
			Hz180
		}

		private double[] m_actual; // [3];
		private double[] m_filtered; // [3];
		private double m_gain;
		private double[] m_bconst;
		private int m_sample;
		private Corner m_corner;


		/// <summary>
		/// Each entry holds the gain, the coefficient on the output two steps back, and the
		/// coefficient on the previous output.
		/// </summary>
		private Dictionary<Corner, double[]> coefficients = new Dictionary<Corner, double[]>( )
		{
			{ Corner.Hz0_5, new[] { 52849.34675, -0.9877345005, 1.9876588137 } },
			{ Corner.Hz1, new[] { 13293.61156, -0.9756194436, 1.9753185472 } },
			{ Corner.Hz1_8, new[] { 4143.204922, -0.9565436765, 1.9555782403 } },
			{ Corner.Hz2, new[] { 3364.159944, -0.9518333004, 1.9506442963 } },
			{ Corner.Hz5, new[] { 557.9732922, -0.8838983287, 1.8767295268 } },
			{ Corner.Hz10, new[] { 147.8106306, -0.7812804814, 1.7542188284 } },
			{ Corner.Hz20, new[] { 41.18384114, -0.6105072551, 1.5133817834 } },
			{ Corner.Hz30, new[] { 20.2061201, -0.4775922501, 1.279632425 } },
			{ Corner.Hz60, new[] { 6.449489743, -0.24040820580, 0.6202041029 } },
			{ Corner.Hz180, new[] { 1.012417813, -0.9756194436, -1.9753185472 } }
		};


		public EliteLowPassFilter( InputSource source, Corner cornerFrequency )
			: base( source )
		{
			m_corner = cornerFrequency;
			m_actual = new double[ 3 ];
			m_filtered = new double[ 3 ];

			m_sample = 0;
			// A Corner value missing from the table makes the Dictionary indexer throw
			// KeyNotFoundException.
			m_bconst = new[] { coefficients[m_corner][1], coefficients[m_corner][2] };
			m_gain = coefficients[m_corner][0];
		}

		protected override void OnReset()
		{
			m_sample = 0;
			m_actual[ 0 ] = 0;
			m_actual[ 1 ] = 0;
			m_actual[ 2 ] = 0;
			m_filtered[ 0 ] = 0;
			m_filtered[ 1 ] = 0;
			m_filtered[ 2 ] = 0;
		}

		public bool EnableDebugOutput { get; set; }

		protected override double AddDataPoint( double data )
		{
			double r = data;
			// Seeding with the current sample avoids a ramp up from zero at start or after a
			// reset.
			if ( m_sample < 3 )
			{
				m_actual[ 0 ] = data / m_gain;
				m_actual[ 1 ] = data / m_gain;
				m_actual[ 2 ] = data / m_gain;

				m_filtered[ 0 ] = data;
				m_filtered[ 1 ] = data;
				m_filtered[ 2 ] = data;
				++m_sample;
				return data;
			}
			m_actual[ 0 ] = m_actual[ 1 ];
			m_actual[ 1 ] = m_actual[ 2 ];
			m_actual[ 2 ] = data / m_gain;
			m_filtered[ 0 ] = m_filtered[ 1 ];
			m_filtered[ 1 ] = m_filtered[ 2 ];

			// Steady-state example for Hz20: y = (4x / 41.184) / (1 - (1.5134 - 0.6105)) = 4x /
			// (41.184 × 0.0971) ≈ x.
			m_filtered[ 2 ] = m_actual[ 0 ] + m_actual[ 2 ] + 2 * m_actual[ 1 ] + m_bconst[ 0 ] * m_filtered[ 0 ] + m_bconst[ 1 ] * m_filtered[ 1 ];
			r = m_filtered[ 2 ];

			if ( EnableDebugOutput )
			{
				Console.WriteLine( "TPBF: d = {0:0.00} --> r = {1:0.00}", data, r );
			}

			++m_sample;

			return r;
		}

		public override string ToString()
		{
			return $"TwoPoleLowPassFilter {m_corner}";
		}
	}
}
