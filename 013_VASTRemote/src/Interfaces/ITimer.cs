using System;

namespace VASTRemote.Interfaces
{
	/// <summary>
	/// An interface for a timer.  
	/// </summary>
	public interface ITimer : IDisposable
	{
		/// <summary>
		/// Tell a timer to start a timer if it's not already running.  Eventually the timer events will start
		/// firing.
		/// </summary>
		void Start();

		/// <summary>
		/// Tell a timer to stop checking for events.
		/// </summary>
		void Stop();
	}

	/// <summary>
	/// Carries the moment a timer fired, so handlers can use the trigger time instead of reading
	/// the clock themselves.
	/// </summary>
	public interface ITimerElapsedEventArgs
	{
		/// <summary>
		/// Comes from the same reference clock that the factory's GetTimeUtc and
		/// GetReferenceTimeProvider use.
		/// </summary>
		DateTimeOffset TriggerTime { get; }
	}

	/// <summary>
	/// Creates timers and exposes their reference clock, so timestamps from timers and callers stay
	/// comparable.
	/// </summary>
	public interface ITimerFactory
	{
		/// <summary>
		/// Read a time stamp in the monotonic, accurate time-of-day clock.
		/// </summary>
		DateTimeOffset GetTimeUtc();

		/// <summary>
		/// Create a timer that does stuff.
		/// </summary>
		ITimer CreateTimer(int delay, int period, EventHandler<ITimerElapsedEventArgs> handler);

		/// <summary>
		/// Create a timer that fires periodically right away.
		/// </summary>
		ITimer CreateTimer(int period, EventHandler<ITimerElapsedEventArgs> handler);

		/// <summary>
		/// Returns a time provider for the same reference clock used by the timers.
		/// </summary>
		ITimeProvider GetReferenceTimeProvider();
	}
}
