using System;

namespace VASTRemote.Interfaces
{
	/// <summary>
	/// An interface for a monotonic, accurate time-of-day time stamp and the rate at which timestamps are updated.
	/// </summary>
	public interface ITimeProvider
	{
		/// <summary>
		/// The rate at which timestamps are updated.  Some implementations will return a constant (at least over 
		/// some number of invocations of GetTimeUtc)
		/// </summary>
		double Rate { get; }

		/// <summary>
		/// Read a time stamp in the monotonic, accurate time-of-day clock.
		/// </summary>
		DateTimeOffset GetTimeUtc();
	}
}
