/*
 * Converts each incoming sample to mmHg (unless the input already is mmHg) using the GDX0 zero and
 * a fixed counts-to-mmHg coefficient, and publishes it as BloodPressure. Samples of 5 mmHg or more
 * also go into three-second ring buffers of pressures and sample-to-sample differences. Once the
 * buffers are full, every quarter second the differences are standardised and rising edges above
 * Threshold are found. Edges with enough mean pressure and rise count as beats, and their average
 * spacing becomes beats per minute. PulseRate changes only when the last four estimates agree
 * within 3 bpm, or average below 1. The raw sample is passed downstream unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using NLog;

namespace Prinonia.Polygraph.Inputs
{
	public class BloodPressureAndPulseCalculator : InputSource
	{
		private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
		private double m_bloodPressure;
		private double m_pulseRate;
		/// <summary>
		/// Ring buffers covering three seconds, both written at m_index; after each write m_index
		/// points at the oldest entry.
		/// </summary>
		private double[] m_delta;
		private double[] m_data;
		/// <summary>
		/// The last four per-window beat estimates; zero entries count in their average, so early
		/// or failed windows pull it down.
		/// </summary>
		private double[] m_pulseRates;
		private int m_pulseRateIndex;
		private int[] peakIndexes;
		private int m_samples;
		private int m_index;
		private double m_previousSample;
		private readonly bool m_inputIsMMHG;

		private readonly int m_samplesPerSecond;

		/// <summary>
		/// Buffer sizes come from samplesPerSecond, e.g. 40 Hz gives 120-entry buffers;
		/// samplesPerSecond must be at least 4, or the quarter-second modulo below divides by zero.
		/// </summary>
		public BloodPressureAndPulseCalculator( InputSource source, int samplesPerSecond, double threshold, bool inputIsMmHg)
			: base( source )
		{
            GDX0 = 0d;

			Threshold = threshold;
			m_samplesPerSecond = samplesPerSecond;
			m_samples = 0;
			m_index = 0;
			m_delta = new double[ m_samplesPerSecond * 3 ];
			m_data = new double[ m_samplesPerSecond * 3 ];
			m_pulseRates = new double[ 4 ];
			peakIndexes = new int[ 10 ];
			m_pulseRate = 0.0;

			m_previousSample = 0;

			m_inputIsMMHG = inputIsMmHg;

			MinPressureForPulseDetection = 40;
			MinPressureDeltaForPulseDetection = 0.05;

			logger.Debug( "BloodPressureAndPulseCalculator initialized (@{0} Hz, {1}, threshold: {2:0.00})", samplesPerSecond, inputIsMmHg ? "input is mmHg" : "input is NOT mmHg", threshold );
		}

		public BloodPressureAndPulseCalculator( InputSource source )
			: this( source, 40, 2.0, false )
		{
		}

		public double Threshold { get; }

		/// <summary>
		/// Raw count subtracted before scaling to mmHg; it starts at 0 and only matters when the
		/// input is not mmHg.
		/// </summary>
		public double GDX0 { get; set; }

		internal double Delta { get; private set; }

		internal double Average { get; private set; }

		internal double DeltaAverage { get; private set; }

		internal double DeltaVariance { get; private set; }

		internal double DeltaStandardDeviation { get; private set; }

		internal double Value { get; private set; }

		internal int[] Peaks => peakIndexes;

		internal int NumberOfPeaks { get; private set; }

		public double MinPressureForPulseDetection { get; set; }

		public double MinPressureDeltaForPulseDetection { get; set; }

		private void UpdatePulseRate_v1( double dataPoint )
		{
			Value = dataPoint;
			// The very first sample has no predecessor, so its difference is taken as 0.
			Delta = m_samples > 0 ? Value - m_previousSample : 0;
			m_samples++;
			m_data[ m_index ] = dataPoint;
			m_delta[ m_index ] = Delta;
			m_index = ( m_index + 1 ) % m_data.Length;
			m_previousSample = Value;

			// At 40 Hz this runs every 10 samples once 120 have arrived; before that, only the
			// statistics branch at the bottom runs.
			if ( m_samples >= m_data.Length && m_samples % ( m_samplesPerSecond / 4 ) == 0 )
			{
				double total = 0, totalDelta = 0, totalDeltaSquared = 0;
				for ( var i = 0; i < m_data.Length; i++ )
				{
					total += m_data[ i ];
					totalDelta += m_delta[ i ];
					totalDeltaSquared += m_delta[i] * m_delta[i];
				}

				Average = total / m_data.Length;
				DeltaAverage = totalDelta / m_delta.Length;

				// Population variance from the sum of squares minus the squared sum over n; it is
				// floored at double.Epsilon so the standardising division cannot divide by zero.
				DeltaVariance = ( totalDeltaSquared - totalDelta * totalDelta / m_data.Length ) / m_data.Length;
				DeltaStandardDeviation = Math.Sqrt( DeltaVariance );
				if ( DeltaStandardDeviation < double.Epsilon )
				{
					DeltaStandardDeviation = double.Epsilon;
				}

				// skip is a fifth of a second (8 samples at 40 Hz); edges within skip of either
				// end of the window are not examined.
				int p = 0, skip = m_samplesPerSecond / 5; // 200 ms
				bool above = false;
				for ( int i = skip; i < m_delta.Length - skip; i++ )
				{
					// Adding m_index walks the ring from oldest (i = 0) to newest.
					double n = ( m_delta[( m_index + i ) % m_delta.Length] - DeltaAverage ) / DeltaStandardDeviation;
					if ( n > Threshold && !above )
					{
						above = true;
						double maxDelta = 0;
						// Looks up to skip samples past the edge for the highest pressure and the
						// steepest rise. ix becomes an absolute sample number, e.g. m_samples 200,
						// j 50, 40 Hz gives 200 + 50 - 120 = 130, so spacings stay comparable
						// across windows.
						var searchEnd = Math.Min( i + skip, m_data.Length - 1 );
						double peakMax = m_data[( m_index + i ) % m_delta.Length];
						int ix = i;
						for ( var j = i; j <= searchEnd; j++ )
						{
							if ( m_data[( m_index + j ) % m_data.Length] > peakMax )
							{
								peakMax = m_data[( m_index + j ) % m_data.Length];
							}

							if ( m_delta[( m_index + j ) % m_delta.Length] > maxDelta )
							{
								maxDelta = m_delta[( m_index + j) % m_delta.Length];
								ix = m_samples + j - m_samplesPerSecond * 3;
							}
						}

						// The lowest pressure in the skip samples before the edge serves as the
						// foot of the pulse.
						var starting = Math.Max( i - skip, 0 );
						double startingVal = m_data[( m_index + i ) % m_delta.Length];
						for ( var j = starting; j < i; j++ )
						{
							if ( m_data[( m_index + j ) % m_data.Length] < startingVal )
							{
								startingVal = m_data[( m_index + j) % m_data.Length];
							}
						}

						if ( Average > MinPressureForPulseDetection && peakMax - startingVal > MinPressureDeltaForPulseDetection )
						{
							p++;
							if ( p >= peakIndexes.Length )
							{
								break;
							}

							peakIndexes[ p - 1 ] = ix;
						}

						// Jumps past the search region so one pulse is not counted twice.
						i += skip;
					}
					else if ( n < Threshold )
					{
						above = false;
					}
				}

				NumberOfPeaks = p;
				double beat = 0;

				if ( p >= 2 )
				{
					for ( int i = 1; i < p; i++ )
					{
						beat += peakIndexes[ i ] - peakIndexes[ i - 1 ];
					}

					// E.g. peaks at 130, 162, 194 at 40 Hz: mean spacing 32 samples = 0.8 s,
					// giving 75 bpm. Results below 40, or above 200 (or 4 × samplesPerSecond if
					// that is lower), become 0.
					beat = beat / ( p - 1 ) / m_samplesPerSecond;
					beat = 60 / beat;
					if ( beat < 40 || beat > Math.Min( 200, m_samplesPerSecond * 4 ) )
					{
						beat = 0;
					}
				}

				m_pulseRates[ m_pulseRateIndex ] = beat;
				m_pulseRateIndex = ( m_pulseRateIndex + 1 ) % m_pulseRates.Length;
				double pulseRateAverage = m_pulseRates.Sum() / m_pulseRates.Length;

				// Reliable only when all four stored estimates lie within 3 bpm of their mean;
				// otherwise the previous PulseRate is kept.
				bool isReliable = m_pulseRates.All( rate => Math.Abs( rate - pulseRateAverage ) < 3 );
				if ( isReliable )
				{
					Interlocked.Exchange( ref m_pulseRate, pulseRateAverage );
				}
				else if ( pulseRateAverage < 1 )
				{
					Interlocked.Exchange( ref m_pulseRate, 0 );
				}
			}
			else if ( m_samples < m_data.Length )
			{
				double totalDelta = 0, total = 0, totalDeltaSquared = 0;
				for ( var i = 0; i < m_samples; i++ )
				{
					total += m_data[ i ];
					totalDelta += m_delta[ i ];
					totalDeltaSquared += m_delta[i] * m_delta[i];
				}

				Average = total / m_samples;
				DeltaAverage = totalDelta / m_samples;
				DeltaVariance = ( totalDeltaSquared - totalDelta * totalDelta / m_samples ) / m_samples;
				DeltaStandardDeviation = Math.Sqrt( DeltaVariance );
			}
		}

		protected override double AddDataPoint( double originalData )
		{
			var p = originalData;
            // Computes (p - GDX0) × 1.3342e-05, i.e. counts above zero times mmHg per count.
            if ( !m_inputIsMMHG )
            {
                double GDXcoefficient = 1.3342e-05;

                // subtract zero count, multiple gdx counts by mmHg/cts and or to find mmHg
                p = -GDX0 * GDXcoefficient + GDXcoefficient * p;
            }

            // Interlocked writes let readers on other threads see whole values of BloodPressure
            // and PulseRate.
            Interlocked.Exchange( ref m_bloodPressure, p );

            // Below 5 mmHg the pulse is cleared and the buffers are not fed, so they resume from
            // where they stopped.
            if ( p < 5 )
            {
				Interlocked.Exchange( ref m_pulseRate, 0 );
			}
			else
			{
				UpdatePulseRate_v1( p );
			}

			return originalData;
		}

		public double BloodPressure => m_bloodPressure;
        public double PulseRate => m_pulseRate;

		protected override void OnReset()
		{
		}

		/// <summary>
		/// Runs the same detection over recorded data with threshold 1.45, and averages every
		/// non-zero PulseRate seen after each sample; returns 0 if none occurred.
		/// </summary>
		public static double PulseRateFromOfflineData( IEnumerable<double> data, int frequency, bool inputIsMmHg )
		{
			var rootInput = new RootInputSource();
			var bpCalc = new BloodPressureAndPulseCalculator( rootInput, frequency, 1.45, inputIsMmHg);
			var count = 0;
			double sum = 0;
			foreach (var dataPoint in data)
			{
				rootInput.ExternalAddDataPoint(dataPoint);
				if ( bpCalc.PulseRate > 0 )
				{
					sum += bpCalc.PulseRate;
					count++;
				}
			}

			if ( count > 0 )
			{
				return sum / count;
			}

			return 0;
		}
	}
}
