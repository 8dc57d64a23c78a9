/*
 * Supplies a current time that can run faster or slower than real time, scaled from a fixed UTC
 * starting point.
 */
using System;
using VASTRemote.Interfaces;

namespace VASTRemote.Providers
{
    class ReferenceTimeProvider : ITimeProvider
    {
        public static readonly double DefaultRate = 1;
        private DateTimeOffset _offsetUtc;
        private readonly double _rate;
        public double Rate => _rate;

        public ReferenceTimeProvider(double rate, DateTimeOffset offset)
        {
            _offsetUtc = offset.ToUniversalTime();
            _rate = rate;
        }

        public ReferenceTimeProvider(double rate)
            : this(rate, DateTimeOffset.UtcNow)
        {
            _offsetUtc = DateTimeOffset.UtcNow;
            _rate = rate;
        }

        public ReferenceTimeProvider()
            : this(DefaultRate)
        {
        }

        public DateTimeOffset GetTimeUtc()
        {
            // Rates within 0.001 of 1 skip scaling. Otherwise, with rate 2 and ten seconds after
            // the start point, the result is the start plus 20 seconds.
            if (Math.Abs(_rate - DefaultRate) <= 0.001) {
                return DateTimeOffset.Now;
            }
            double ms = (DateTimeOffset.UtcNow - _offsetUtc).TotalMilliseconds;
            ms *= _rate;
            return _offsetUtc.AddMilliseconds(ms);
        }
    }
}
