/*
 * Tracks time that moves only when a caller feeds it a value through Update, and reports elapsed
 * time as the latest value minus the first one ever given. One ReaderWriterLockSlim guards the
 * base, the current value and the started flag together. A write from the feeding thread and reads
 * from any number of other threads therefore always see a matching pair. Until the first Update,
 * both elapsed properties report zero.
 */
using System;
using System.Threading;
using VASTRemote.Interfaces;

namespace VASTRemote
{
    public class ManualRefClock : IRefClock
    {
        private readonly string _name;
        /// <summary>
        /// Created without recursion support, so a thread that takes this lock again while already
        /// holding it gets a LockRecursionException instead of nesting.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock;
        private TimeSpan _base;
        private TimeSpan _current;
        private bool _started;

        public ManualRefClock(string name)
        {
            _name = name;
            _started = false;
            _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        }

        public void Update(TimeSpan time)
        {
            // lockTaken is set only after EnterWriteLock returns, so if acquiring the lock throws,
            // the finally block does not release a lock this thread never held.
            bool lockTaken = false;
            try
            {
                _lock.EnterWriteLock();
                lockTaken = true;
                _current = time;
                // The first value passed in becomes _base, so elapsed time is measured from it.
                if (!_started)
                {
                    _base = time;
                    _started = true;
                }
            }
            finally
            {
                if (lockTaken)
                {
                    _lock.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Treats the number as milliseconds, so 1500 is stored as a 1.5 second TimeSpan.
        /// </summary>
        public void Update(long millis)
        {
            Update(TimeSpan.FromMilliseconds(millis));
        }

        public TimeSpan ElapsedTime
        {
            get
            {
                bool lockTaken = false;
                try
                {
                    _lock.EnterReadLock();
                    lockTaken = true;
                    if (_started)
                    {
                        return _current - _base;
                    }

                    return TimeSpan.Zero;
                }
                finally
                {
                    if (lockTaken)
                    {
                        _lock.ExitReadLock();
                    }
                }
            }
        }

        public long ElapsedMilliseconds
        {
            get
            {
                bool lockTaken = false;
                try
                {
                    _lock.EnterReadLock();
                    lockTaken = true;
                    if (_started)
                    {
                        TimeSpan elapsed = _current - _base;
                        // The cast truncates toward zero, so 2.9 ms elapsed reports 2.
                        return (long)elapsed.TotalMilliseconds;
                    }

                    return 0;
                }
                finally
                {
                    if (lockTaken)
                    {
                        _lock.ExitReadLock();
                    }
                }
            }
        }

        public string Name => _name;

        public override string ToString()
        {
            return _name;
        }
    }
}
