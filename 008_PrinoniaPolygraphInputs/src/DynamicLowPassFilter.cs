using System;
using MathNet.Filtering;

namespace Prinonia.Polygraph.Inputs
{
    /// <summary>
    /// A low pass filter that can be used during capture to apply the same filter during scoring as was applied during the capture.
    /// </summary>
	public class DynamicLowPassFilter : InputSource
	{
        double samplingRate;
        double cornerFrequency;
        int filterOrder;
        OnlineFilter lowPassFilter;

        public DynamicLowPassFilter( InputSource source, double cornerFrequency, double samplesPerSecond, int filterOrder )
			: base( source )
		{
            this.cornerFrequency = cornerFrequency;
            this.samplingRate = samplesPerSecond;
            this.filterOrder = filterOrder;

            // CreateLowpass takes the corner in Hz, beside the sampling rate.
            lowPassFilter = OnlineFilter.CreateLowpass(ImpulseResponse.Finite, samplingRate, cornerFrequency, filterOrder);
        }

		protected override void OnReset()
		{
            this.lowPassFilter.Reset();
        }


        public bool EnableDebugOutput { get; set; }

		protected override double AddDataPoint( double data )
		{
			double r = data;

            r = this.lowPassFilter.ProcessSample(data);

            if (EnableDebugOutput)
			{
				Console.WriteLine( "TPBF: d = {0:0.00} --> r = {1:0.00}", data, r );
			}

			return r;
		}

		public override string ToString()
		{
			return $"Dynamic low pass filter - configured with (cornerFrequency: {cornerFrequency}, samplesPerSecond: {samplingRate}, filterOrder: {filterOrder})";
		}
	}
}
