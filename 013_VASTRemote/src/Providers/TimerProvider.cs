/*
 * Gives UTC time and timers on System.Threading.Timer: each timer starts disarmed, Start arms it,
 * Stop disarms it for a later Start, and ticks call the handler on a thread-pool thread with the
 * tick's UTC time.
 */
using System;
using System.Threading;
using VASTRemote.Interfaces;

namespace VASTRemote.Providers
{
    /// <summary>
    /// ITimerFactory on the system clock and System.Threading.Timer.
    /// </summary>
    public class TimerProvider : ITimerFactory
    {
        private class ElapsedEventArgs : EventArgs, ITimerElapsedEventArgs
        {
            public DateTimeOffset TriggerTime { get; set; }
        }

        private class PeriodicTimer : VASTRemote.Interfaces.ITimer
        {
            private readonly Timer _timer;
            private readonly int _delay;
            private readonly int _period;

            public PeriodicTimer(int delay, int period, EventHandler<ITimerElapsedEventArgs> handler)
            {
                _delay = delay;
                _period = period;
                // Infinite due time and period keep the timer silent until Start, so no tick can
                // reach the handler before then.
                _timer = new Timer(_ => handler(this, new ElapsedEventArgs { TriggerTime = DateTimeOffset.UtcNow }),
                    null, Timeout.Infinite, Timeout.Infinite);
            }

            /// <summary>
            /// Each call restarts the countdown: with delay 1000 and period 500, ticks come 1 s,
            /// 1.5 s and 2 s after the call.
            /// </summary>
            public void Start() => _timer.Change(_delay, _period);

            public void Stop() => _timer.Change(Timeout.Infinite, Timeout.Infinite);

            public void Dispose() => _timer.Dispose();
        }

        public DateTimeOffset GetTimeUtc() => DateTimeOffset.UtcNow;

        public VASTRemote.Interfaces.ITimer CreateTimer(int delay, int period, EventHandler<ITimerElapsedEventArgs> handler)
            => new PeriodicTimer(delay, period, handler);

        /// <summary>
        /// The period also serves as the first delay, so the first tick comes one period after
        /// Start, not at once.
        /// </summary>
        public VASTRemote.Interfaces.ITimer CreateTimer(int period, EventHandler<ITimerElapsedEventArgs> handler)
            => new PeriodicTimer(period, period, handler);

        public ITimeProvider GetReferenceTimeProvider() => new ReferenceTimeProvider();
    }
}
