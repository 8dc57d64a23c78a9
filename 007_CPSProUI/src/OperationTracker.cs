/*
 * Counts pending operations, collects their exceptions, and runs one continuation on the WPF
 * dispatcher when the count drops to zero or a watchdog timer elapses. StartLongOperation arms the
 * timer, stores the continuation and pushes a first frame, which EndLongOperation later pops.
 * Every PushOperationFrame adds one to the count and restarts the timer, and every
 * PopOperationFrame takes one away, optionally recording an exception first. The timer is created
 * only by StartLongOperation, so it or the two-argument constructor must run before any push or
 * pop. All shared fields are guarded by _lockObject, and _isComplete lets whichever of completion
 * or timeout comes first fire the continuation, and only that one.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace CPSProUI
{
    //#####################################################################################
    /// <summary> Check Operation Tracker</summary> 
    //#####################################################################################
    public class OperationTracker
    {
        #region private members

        private System.Collections.Generic.List<Exception> _exceptions;
        private int _pendingOperationCount;
        private TimeSpan _time;
        private Action<AggregateException> _continuationDelegate;
        private System.Timers.Timer _watchDog;
        private bool _isComplete;
        private object _lockObject = new object();
        #endregion
        /// <summary>
        /// Leaves the timer and continuation unset, so StartLongOperation has to be called before
        /// pushing or popping frames.
        /// </summary>
        public OperationTracker()
        {
            _exceptions = new List<Exception>();
            _isComplete = false;
        }
        public OperationTracker(TimeSpan time, Action<AggregateException> continuationDelegate)
        {
            _exceptions = new List<Exception>();
            StartLongOperation(time, continuationDelegate);
            _isComplete = false;
        }
        public void StartLongOperation(TimeSpan time, Action<AggregateException> continuationDelegate)
        {
            _time = time;
            _watchDog = new System.Timers.Timer();
            // Timer intervals are in milliseconds, so a TimeSpan of 30 seconds becomes 30000.
            _watchDog.Interval = _time.TotalMilliseconds;
            _watchDog.Elapsed += new System.Timers.ElapsedEventHandler(TimeoutHandler);
            _watchDog.Start();
            if (continuationDelegate == null)
            {
                throw new ArgumentNullException();
            }
            _continuationDelegate = continuationDelegate;
            // This initial frame takes the count from 0 to 1, so completion waits at least for
            // EndLongOperation.
            PushOperationFrame();
        }
        /// <summary>
        /// Runs on a thread-pool thread and takes the lock, and records a timeout even when
        /// the operations already finished.
        /// </summary>
        private void TimeoutHandler(object sender, System.Timers.ElapsedEventArgs e)
        {
            AggregateException errors = null;
            lock (_lockObject)
            {
                _watchDog.Stop();
                _watchDog.Elapsed -= new System.Timers.ElapsedEventHandler(TimeoutHandler);
                _exceptions.Add(new TimeoutException("Operation Timed Out"));
                // If the operations already completed, the timeout is recorded but the
                // continuation is not run again.
                if (!_isComplete)
                {
                    errors = ConsolidateErrors();
                    _isComplete = true;
                }
            }
            if (errors != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(_continuationDelegate, errors);
            }
        }

        public void EndLongOperation()
        {
            PopOperationFrame();
        }
        /// <summary>
        /// On success the list may be empty, giving an AggregateException with no inner exceptions
        /// instead of null.
        /// </summary>
        private AggregateException ConsolidateErrors()
        {
            return new AggregateException(_exceptions);
        }
        /// <summary>
        /// Stopping and starting restarts the countdown, so the timeout measures time since the
        /// last push, not the total run time; pops do not restart it.
        /// </summary>
        private void ResetTimer()
        {
            _watchDog.Stop();
            _watchDog.Interval = _time.TotalMilliseconds;
            _watchDog.Start();
        }
        public void PushOperationFrame()
        {
            lock (_lockObject)
            {
                // Once the continuation has fired, new frames are rejected, because their results
                // could no longer be reported.
                if (!_isComplete)
                {
                    _pendingOperationCount++;
                    ResetTimer();
                }
                else
                {
                    throw new Exception("Error: Continuation Delegate was already fired, don't push more operations into the tracker");
                }
            }
        }
        public void PopOperationFrame(Exception e)
        {
            lock (_lockObject)
            {
                // Added before the pop so that, if this pop ends the count, the exception is part
                // of the aggregate handed to the continuation.
                _exceptions.Add(e);
            }
            PopOperationFrame();
        }
        public void PopOperationFrame()
        {
            AggregateException errors = null;
            lock (_lockObject)
            {
                _pendingOperationCount--;
                // Only an exact zero completes the tracker; popping more frames than were pushed
                // leaves the count negative and fires nothing.
                if (_pendingOperationCount == 0)
                {
                    _watchDog.Stop();
                    _watchDog.Elapsed -= new System.Timers.ElapsedEventHandler(TimeoutHandler);
                    if (!_isComplete)
                    {
                        errors = ConsolidateErrors();
                        _isComplete = true;
                    }
                 }
            }
            if (errors != null)
            {
                // Called outside the lock, so other threads that push or pop do not wait for the
                // UI thread to finish the continuation.
                System.Windows.Application.Current.Dispatcher.Invoke(_continuationDelegate, errors);
            }
        }
    }
}
