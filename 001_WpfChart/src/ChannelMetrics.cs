using System;
using System.Linq;

namespace WpfChart {
	public class ChannelMetrics {
		public ChannelMetrics(double min, double max, double offsetPercentile) {
			Min = min;
			DampMin = min;
			Max = max;
			DampMax = max;
			Range = max - min;
			Offset = min + (Range * (double.IsNaN(offsetPercentile) ? 0.5 : offsetPercentile));
		}

		public static ChannelMetrics FromChannelData(double[] data) {
			return FromChannelData(data, 0, data.Length);
		}


		public static ChannelMetrics FromChannelData(double[] data, int offset, int count) {
			// Sanity.
			if (data == null || data.Length == 0 || offset > data.Length || count < 2) {
				// Too little data for a range; a zero-width metric with its offset at zero keeps
				// callers working.
				return new ChannelMetrics(0, 0, 0.5) { DampMax = 0, DampMin = 0 };
			}

			// Copy.  We need to sort the array to compute stats, and we can't destroy
			// the original data.  Yes, that's potentially a lotta garbage.  We might
			// need a better way to compute this metric.
			double[] dataCopy = null;
			// Sorting below would reorder the caller's samples, so a copy is always sorted
			// instead.
			if (offset == 0 && count == data.Length) {
				dataCopy = (double[])data.Clone();
			} else {
				// Clamps the window so at least two samples are taken; e.g. length 10, offset 9,
				// count 5 becomes offset 8, count 2.
				offset = Math.Min(data.Length - 2, offset);
				count = Math.Min(data.Length - offset, Math.Max(2, count));
				dataCopy = new double[count];
				Array.Copy(data, offset, dataCopy, 0, count);
			}

			Array.Sort(dataCopy);
			double outlierPercentage = 0.05;
			// With 100 samples this is 5, so the damped bounds are sorted[5] and sorted[94].
			int outlierOffset = (int)(dataCopy.Length * outlierPercentage);
			double max;
			double min;
			int top;
			double damperMin;
			double damperMax;

			top = Math.Max((dataCopy.Length - 1) - outlierOffset, 0);
			min = dataCopy[0];
			max = dataCopy[dataCopy.Length - 1];

			// Min/Max of top and outlierOffset keep the damped bounds ordered and in range even
			// when the copy is very short.
			damperMin = dataCopy[Math.Min(top, outlierOffset)];
			damperMax = dataCopy[Math.Max(top, outlierOffset)];

			double realMin = min;
			double realMax = max;
			// Midpoint of the damped bounds as a fraction of the full range; e.g. min 0, max 10,
			// damped 1..5 gives 0.3. A flat signal makes this NaN, which the constructor turns
			// into 0.5.
			double dampedOffsetPercentage = ((damperMin + ((damperMax - damperMin) * 0.5)) - min) / (max - min);


			return new ChannelMetrics(realMin, realMax, dampedOffsetPercentage) { DampMin = damperMin, DampMax = damperMax };
		}


		/// <summary>
		/// The distance between the minimum signal value (Min) and the maximum signal
		/// value (Max).  In other words, this is used to calculate our visual gain.
		/// </summary>
		public double Range {
			get;
			private set;
		}

		/// <summary>
		/// The center point of our data, taking into account the visual dampening of extreme
		/// signal values.  In other words, we draw from 'Min' to 'Max', but we're aligned based
		/// on DampMin+DampMax.
		/// </summary>
		public double Offset {
			get;
			private set;
		}

		public double Min {
			get;
			private set;
		}

		public double Max {
			get;
			private set;
		}


		public double DampMin {
			get;
			private set;
		}

		public double DampMax {
			get;
			private set;
		}
	}
}
