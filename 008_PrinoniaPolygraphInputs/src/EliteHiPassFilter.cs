/*
 * Second-order recursive high-pass filter. Each output is x[n] + x[n-2] - 2x[n-1], with inputs
 * pre-divided by a gain, plus two feedback terms on the previous outputs. The corner chosen at
 * construction selects the gain and both feedback coefficients from a fixed table. Each of the
 * first three samples passes through unchanged and reseeds both histories.
 */
using System;
using System.Collections.Generic;

namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Represents 2-Pole hi-pass filter, a simple IIR filter with two delay elements. Based on Two Pole filter, aka Offline analysis
    /// </summary>
    public class EliteHiPassFilter : InputSource
	{
		public enum Corner
		{
			HZ0_016,
			Hz0_1,
			Hz0_5,
			Hz1,
			Hz1_8,
			Hz2,
			Hz3_6,
			Hz5,
			Hz10,
			Hz46,
			Hz66
		}
		
		/// <summary>
		/// Index 0 is the oldest of the three samples, index 2 the newest.
		/// </summary>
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
			{ Corner.HZ0_016, new[] { 1.0001974810, -0.9996051550, 1.9996050771 } },
			{ Corner.Hz0_1, new[] { 1.0012348960, -0.9975347754, 1.9975317330 } },
			{ Corner.Hz0_5, new[] { 1.0061897490, -0.9877345005, 1.9876588137 } },
			{ Corner.Hz1, new[] { 1.0124178130, -0.9756194436, 1.9753185472 } },
			{ Corner.Hz1_8, new[] { 1.0224630230, -0.9565436765, 1.9555782403 } },
			{ Corner.Hz2, new[] { 1.0249898690, -0.9518333004, 1.9506442963 } },
			{ Corner.Hz3_6, new[] { 1.0454310620, -0.9149758348, 1.9111970674 } },
			{ Corner.Hz5, new[] { 1.0636521750, -0.8838983287, 1.8767295268 } },
			{ Corner.Hz10, new[] { 1.1313819210, -0.7812804814, 1.7542188284 } },
			{ Corner.Hz46, new[] { 1.7804769120, -0.3256884848, 0.9209006026 } },
			{ Corner.Hz66, new[] { 2.3401312480, -0.2150858832, 0.4942199532 } }
		};

		public EliteHiPassFilter( InputSource source, Corner cornerFrequency )
			: base( source )
		{
			m_corner = cornerFrequency;
			m_actual = new double[ 3 ];
			m_filtered = new double[ 3 ];

			m_sample = 0;
			// A Corner value missing from the table makes the Dictionary indexer throw
			// KeyNotFoundException.
			m_bconst = new [] { coefficients[m_corner][1], coefficients[m_corner][2]};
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
			// All three history slots take the same value, so the difference term starts at zero.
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

			// For a constant input the three input terms cancel exactly, so a steady level is
			// carried only by the feedback terms and decays away.
			m_filtered[ 2 ] = m_actual[ 0 ] + m_actual[ 2 ] - ( 2.0 * m_actual[ 1 ] ) + m_bconst[ 0 ] * m_filtered[ 0 ] + m_bconst[ 1 ] * m_filtered[ 1 ];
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
			return $"TwoPoleHiPassFilter {m_corner}";
		}
	}
}
