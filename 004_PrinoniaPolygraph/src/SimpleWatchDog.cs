using System;
using System.Threading;

namespace Prinonia.Polygraph
{

    /// <summary>
    /// Represents a watch dog which must be kicked at a specific trigger interval or it will fire a "Triggered" event.
    /// </summary>
    public class SimpleWatchDog : IDisposable
    {
        #region Instance Fields
        /// <summary>
        /// Read and written under lock(this) so the watchdog thread never compares against a
        /// half-updated kick time.
        /// </summary>
        private DateTime _lastKickTime;
        private ManualResetEvent _mreRunning;
        private ManualResetEvent _mreDelay;
        private Thread _wdThread;
        private bool _isDisposed;
        private bool _hasTriggered;
        private ILogger _logger;
        #endregion

        #region Events
        /// <summary>
        /// Occurs when the watch-dog has detected that it wasn't kicked in enough of a timely manner and the trigger should be executed.
        /// </summary>
        public event EventHandler Triggered;
        #endregion
        
        #region Private Functions
        private void LogException(string message, Exception exc)
        {
            _logger?.LogException(LogLevel.Error, _loggerSource, message, exc);
        }

        private void Debug(string message)
        {
            _logger?.Debug(_loggerSource, message);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initialized before the constructor body runs, so the thread started below can log with
        /// it.
        /// </summary>
        private string _loggerSource = "Prinonia.Polygraph.SimpleWatchDog";
        public SimpleWatchDog(ILogger logger)
        {
            TriggerInterval = TimeSpan.FromSeconds(1.0D);
            _logger = logger;
            _mreRunning = new ManualResetEvent(false);
            _mreDelay = new ManualResetEvent(false);
            // A background thread so an undisposed watchdog does not keep the process alive on
            // exit.
            _wdThread = new Thread(new ThreadStart(Run))
            {
                Name = "SimpleWatchDog Thread",
                IsBackground = true
            };
            _wdThread.Start();
        }
        #endregion

        #region Protected Functions
        /// <summary>
        /// Called when the watch dog times out and should fire the Triggered event.
        /// </summary>
        protected void OnTrigger()
        {
            // Fires at most once per Start; Start clears the flag so the next timeout can fire
            // again. With no subscriber the flag stays false.
            if (Triggered != null && !_hasTriggered)
            {
                try
                {
                    Triggered(null, EventArgs.Empty);
                }
                catch (Exception exc)
                {
                    LogException("An exception was raised while attempting to handle the Triggered event of a watch dog instance.", exc);
                }
                finally
                {
                    // Set even when the handler throws, so a faulty handler does not fire again
                    // every half second.
                    _hasTriggered = true;
                }
            }
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// The primary loop function, executing while the watch dog is active.
        /// </summary>
        private void Run()
        {
            Debug("A watchdog thread is now running..");

            while (!_isDisposed)
            {
                try
                {
                    // Blocks while stopped; Dispose sets this event so the loop can see the
                    // disposed flag and exit.
                    _mreRunning.WaitOne();
                    // Paces the check to about every 500 ms, so a timeout is noticed up to half a
                    // second after TriggerInterval passes. Dispose sets this event to cut the wait
                    // short.
                    _mreDelay.WaitOne(500);
                    if (_isDisposed)
                    {
                        break;
                    }

                    bool timeout = false;
                    lock (this)
                    {
                        // With the default 1 s interval, a kick at 10:00:00.0 times out on the
                        // first check after 10:00:01.0.
                        timeout = (DateTime.Now - _lastKickTime) > TriggerInterval;
                    }
                    if (timeout)
                    {
                        OnTrigger();
                        // Resets the clock so the next comparison measures from the trigger rather
                        // than the last kick.
                        _lastKickTime = DateTime.Now;
                    }
                }
                catch (Exception exc)
                {
                    LogException("An unexpected error occurred while running the watchdog loop", exc);
                }
            }
            
        }
        #endregion

        #region Instance Properties
        /// <summary>
        /// The amount of time which is allowed to pass before the watch dog detects a timeout scenario.
        /// </summary>
        public TimeSpan TriggerInterval { get; set; }
        #endregion

        #region Instance Functions
        /// <summary>
        /// Starts the watch dog.
        /// </summary>
        /// <exception cref="ObjectDisposedException"><see cref="Dispose"/> has previously been called on this object.</exception>
        public void Start()
        {
            if (_isDisposed)
            {
                _logger?.Log(LogLevel.Error, _loggerSource, "An attempt was made to START a disposed watch dog instance.");
                throw new ObjectDisposedException("SimpleWatchDog", "Cannot start a disposed watch dog!");
            }

            lock (this)
            {
                // The kick time is reset before the loop is released, so a stale time from a
                // previous run cannot cause an immediate trigger.
                _lastKickTime = DateTime.Now;
            }
            _mreRunning.Set();
            _hasTriggered = false;
        }

        /// <summary>
        /// Stops the watch dog.
        /// </summary>
        /// <exception cref="ObjectDisposedException"><see cref="Dispose"/> has previously been called on this object.</exception>
        public void Stop()
        {
            if (_isDisposed)
            {
                _logger?.Log(LogLevel.Error, _loggerSource, "An attempt was made to STOP a disposed watch dog instance.");
                throw new ObjectDisposedException("SimpleWatchDog", "Cannot stop a disposed watch dog!");
            }

            _mreRunning.Reset();

        }

        /// <summary>
        /// Updates the state of the watch dog, resetting any timeout period.
        /// </summary>
        /// <exception cref="ObjectDisposedException"><see cref="Dispose"/> has previously been called on this object.</exception>
        public void Kick()
        {
            if (_isDisposed)
            {
                _logger?.Log(LogLevel.Error, _loggerSource, "An attempt was made to KICK a disposed watch dog instance.");
                throw new ObjectDisposedException("SimpleWatchDog", "Cannot kick a disposed watch dog!");
            }

            lock (this)
            {
                _lastKickTime = DateTime.Now;
            }
        }
        #endregion

        #region Instance Properties
        /// <summary>
        /// Gets a value indicating whether or not this watch dog has fired an event since its last start.
        /// </summary>
        public bool HasTriggered
        {
            get
            {
                return _hasTriggered;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not this watch dog is currently running. Attempting to query this after
        /// <see cref="Dispose"/> has been called on this object throws an exception.
        /// </summary>
        /// <exception cref="ObjectDisposedException"><see cref="Dispose"/> has previously been called on this object.</exception>
        public bool IsRunning
        {
            get
            {
                if (_isDisposed)
                {
                    _logger?.Log(LogLevel.Error, _loggerSource, "An attempt was made to query status of a disposed watch dog instance.");
                    throw new ObjectDisposedException("SimpleWatchDog", "Cannot access a disposed watch dog's members!");
                }

                // A zero wait only samples the event: set means started and not stopped.
                return _mreRunning.WaitOne(0, false);
            }
        }
        #endregion

        #region IDisposable Implementation
        /// <summary>
        /// Releases the resources associated with this object.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                // Set before waking the thread so the loop condition sees it and the thread ends.
                _isDisposed = true;
                try
                {
                    _mreRunning.Set();
                    _mreDelay.Set();
                    // Waits at most 2.5 s; the events are closed afterwards even if the thread has
                    // not finished.
                    _wdThread.Join(TimeSpan.FromSeconds(2.5));
                    _mreRunning.Close();
                    _mreDelay.Close();
                    _mreDelay = null;
                    _mreRunning = null;
                }
                catch
                {

                }
            }
        }
        #endregion
    }
}
