/*
 * Scores each sample as four times its distance from a rolling mean, and passes that score on only
 * while the score's own longer rolling mean stays above 0.02, emitting zero otherwise. Raw samples
 * and scores sit in separate circular buffers, each with a running sum updated by subtracting the
 * overwritten entry and adding the new one.
 */
using System;

namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Determines whether or not the signal wave form is still running... since
	/// respiration has solid data even when the client isn't breathing.
	/// </summary>
	public class SignalPowerFilter : InputSource
	{

		private int rollingWindow;
		private double runningSum;
		private int totalSamples;
		private double[] lastSamples;
		private int sampleIndex;
		private double smoothRunningSum;
		private int totalSmoothSamples;
		private double[] smoothSamples;
		private int smoothSampleIndex;

		public SignalPowerFilter(InputSource source, int rollingWindow)
			: base(source)
		{
			lastSamples = new double[rollingWindow];
			smoothSamples = new double[rollingWindow * 3];
			this.rollingWindow = rollingWindow;
		}

		protected override double AddDataPoint(double originalData)
		{
			double average = originalData;

			runningSum = runningSum - lastSamples[sampleIndex] + originalData;
			lastSamples[sampleIndex] = originalData;
			sampleIndex = (sampleIndex + 1) % rollingWindow;						

			if (totalSamples < rollingWindow)
			{
				totalSamples++;
			}
			else
			{
				// Until the raw buffer fills, average equals the sample, so the deviation below is
				// zero.
				average = runningSum / rollingWindow;				
			}

			
			double deltaFactor = 4.0 * Math.Abs(originalData - average);

			smoothRunningSum = smoothRunningSum - smoothSamples[smoothSampleIndex] +  deltaFactor;
			smoothSamples[smoothSampleIndex] = deltaFactor;
			smoothSampleIndex = (smoothSampleIndex + 1) % smoothSamples.Length;						

			if (totalSmoothSamples < smoothSamples.Length)
			{
				totalSmoothSamples++;
			}
			else if ((smoothRunningSum / smoothSamples.Length) > 0.02)
			{
				// Reached only once the score buffer is full and its mean exceeds 0.02.
				return deltaFactor;
			}

			return 0;
		}

		protected override void OnReset()
		{
			totalSamples = 0;
		}
	}
}
