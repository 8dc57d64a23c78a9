using System;

namespace VASTRemote.Interfaces
{
    /// <summary>
    /// interface for querying elapsed time using sync'd millisecond timer
    /// </summary>
    public interface IRefClock
    {
        /// <summary>
        /// elapsed time since timer started
        /// </summary>
        TimeSpan ElapsedTime { get; }

        /// <summary>
        /// milliseconds since timer started
        /// </summary>
        long ElapsedMilliseconds { get; }

        /// <summary>
        /// name of timer, shown in logs
        /// </summary>
        string Name { get; }
    }
}
