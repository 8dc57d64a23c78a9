/*
 * Ignores the first 100 samples, then keeps a running sum of later samples and tracks the lowest
 * value that sum reaches. ComputeGDX stops the tracking and returns that minimum, or a fixed
 * default if the minimum exceeds 2e6, which includes the case where nothing was summed.
 */
namespace Prinonia.Polygraph.Inputs
{
    /// <summary>
    /// Calculates the GDX zero by computing the minimum of a running 
    /// sum of samples. 
    /// </summary>
	public class BloodPressureGDXCalculator : InputSource
	{
		private int m_sample;
		private double m_sum;
		private double m_sumMin;
		private bool m_keepRunning;

		public BloodPressureGDXCalculator( InputSource source )
			: base( source )
		{
			m_sample = 0;
			m_sum = 0;
			m_sumMin = double.MaxValue;
			m_keepRunning = true;
		}

		public double ComputeGDX()
		{
			m_keepRunning = false;
			if ( m_sumMin > 2e6 )
			{
				return 1.396038e6;
			}
			return m_sumMin;
		}

		protected override double AddDataPoint( double originalData )
		{
			if ( m_keepRunning )
			{
				// Post-increment: samples 0 through 99 are skipped, and the 101st sample is the
				// first one summed.
				if ( m_sample++ > 99 )
				{
					m_sum += originalData;
					if ( m_sum < m_sumMin )
					{
						m_sumMin = m_sum;
					}
				}
			}

			return originalData;
		}

		protected override void OnReset()
		{
			m_sample = 0;
			m_sumMin = double.MaxValue;
			m_sum = 0;
			m_keepRunning = true;
		}
	}
}
