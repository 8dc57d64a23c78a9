/*
 * Reports elapsed real time from a Stopwatch started at construction, under a given or generated
 * name.
 */
using System;
using System.Diagnostics;
using VASTRemote.Interfaces;

namespace VASTRemote
{
    public class StopwatchRefClock : IRefClock
    {
        private readonly Stopwatch _stopwatch;
        private readonly string _name;

        public StopwatchRefClock()
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            // Takes the last four of the hash code's eight hex digits, so a hash of 0x1A2B3C4D
            // gives the name STOPWATCH-3C4D.
            _name = "STOPWATCH-" + GetHashCode().ToString("X8").Substring(4, 4);
        }

        public StopwatchRefClock(string name)
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
            _name = name;
        }

        public TimeSpan ElapsedTime => _stopwatch.Elapsed;

        public long ElapsedMilliseconds => _stopwatch.ElapsedMilliseconds;

        public string Name => _name;

        public override string ToString()
        {
            return _name;
        }
    }
}
