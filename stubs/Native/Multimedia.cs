// Stand-in for the interop library "Native": the Windows multimedia timer (winmm.dll). On Windows
// the calls go to winmm; elsewhere timeGetTime reads the system tick count and timeSetEvent runs
// a managed periodic thread that really calls the handler every period.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace Native
{
    public static class Multimedia
    {
        public const uint TIME_ONESHOT = 0x0000;
        public const uint TIME_PERIODIC = 0x0001;

        public delegate void TimerEventHandler(uint id, uint msg, ref uint userCtx, uint rsv1, uint rsv2);

        [DllImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
        private static extern uint timeBeginPeriod(uint period);

        [DllImport("winmm.dll", EntryPoint = "timeEndPeriod")]
        private static extern uint timeEndPeriod(uint period);

        [DllImport("winmm.dll", EntryPoint = "timeGetTime")]
        private static extern uint timeGetTime();

        [DllImport("winmm.dll", EntryPoint = "timeSetEvent", SetLastError = true)]
        private static extern uint timeSetEvent(uint delay, uint resolution, TimerEventHandler handler, ref uint userCtx, uint eventType);

        [DllImport("winmm.dll", EntryPoint = "timeKillEvent", SetLastError = true)]
        private static extern uint timeKillEvent(uint id);

        private static readonly ConcurrentDictionary<uint, CancellationTokenSource> timers = new ConcurrentDictionary<uint, CancellationTokenSource>();
        private static int lastTimerId;

        /// <summary>Requests a minimum timer resolution in ms; 0 (TIMERR_NOERROR) on success.</summary>
        public static uint TimeBeginPeriod(uint period) => OperatingSystem.IsWindows() ? timeBeginPeriod(period) : 0;

        public static uint TimeEndPeriod(uint period) => OperatingSystem.IsWindows() ? timeEndPeriod(period) : 0;

        /// <summary>Milliseconds since the system started (wraps at 2^32).</summary>
        public static uint TimeGetTime() => OperatingSystem.IsWindows() ? timeGetTime() : (uint)Environment.TickCount64;

        /// <summary>
        /// Starts a timer that calls handler after delay ms, and then every delay ms when eventType is
        /// TIME_PERIODIC. Returns the timer id (never 0).
        /// </summary>
        public static uint TimeSetEvent(uint delay, uint resolution, TimerEventHandler handler, ref uint userCtx, uint eventType)
        {
            if (OperatingSystem.IsWindows())
            {
                return timeSetEvent(delay, resolution, handler, ref userCtx, eventType);
            }
            var id = (uint)Interlocked.Increment(ref lastTimerId);
            var cts = new CancellationTokenSource();
            timers[id] = cts;
            var ctx = userCtx;
            var thread = new Thread(() =>
            {
                var clock = Stopwatch.StartNew();
                long due = delay;
                while (!cts.IsCancellationRequested)
                {
                    var wait = due - clock.ElapsedMilliseconds;
                    if (wait > 0 && cts.Token.WaitHandle.WaitOne((int)wait))
                    {
                        break;
                    }
                    handler(id, 0, ref ctx, 0, 0);
                    if ((eventType & TIME_PERIODIC) == 0)
                    {
                        break;
                    }
                    due += Math.Max(1, delay);
                }
                timers.TryRemove(id, out _);
            }) { IsBackground = true, Name = "MM-TIMER-" + id, Priority = ThreadPriority.AboveNormal };
            thread.Start();
            return id;
        }

        /// <summary>Stops a timer started by TimeSetEvent; 0 on success.</summary>
        public static uint TimeKillEvent(uint id)
        {
            if (OperatingSystem.IsWindows())
            {
                return timeKillEvent(id);
            }
            if (timers.TryRemove(id, out var cts))
            {
                cts.Cancel();
                return 0;
            }
            return 97; // MMSYSERR_INVALPARAM
        }
    }
}
