using System;
using System.Collections;
using System.Collections.Generic;

namespace CPSCore.CPS
{
	public interface IData : IEnumerable<double>
	{

		/// <summary>
		/// Gets the Time Range of active data as percentages of the total data array length, where [0,1] will represent all active data
		/// in the channel. [.25, .5] would represent the region of active data starting 25% into the full data set with a span 
		/// corresponding to 25% of the total data.
		/// </summary>
		Prinonia.Core.TimeRange ActiveTimeRegion { get; }

		/// <summary>
		/// Gets the Sampling Frequency of the data array, in Hertz (events/second)
		/// </summary>
		double Frequency { get; }

		/// <summary>
		/// The number of samples in the whole data set, not only in the active region.
		/// </summary>
		int Count { get; }

		double this[int index] { get; }

		/// <summary>
		/// This contract does not fix the byte layout.
		/// </summary>
		byte[] ConvertToByteArray();
		void CopyTo(double[] array);
		void CopyTo(int[] array);
	}

}
