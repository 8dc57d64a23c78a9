/*
 * Polls the port factory on a timer and keeps the last set of ports it found. Each tick compares a
 * fresh enumeration with that set. It raises AvailablePortsChanged when the set differs and
 * RemoteDetected once for each port that was not there before. Run and Stop start and dispose the
 * timer under _syncRoot, and GetSerialPorts returns a copy of the set taken under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using VASTRemote.Interfaces;

namespace VASTRemote.Communication
{
    /// <summary>
    /// Scans the ports of a serial port factory every second while running: raises
    /// AvailablePortsChanged when the list changes and RemoteDetected for each port that appears.
    /// </summary>
    public class RemoteCommunicationWatchdog : IRemoteScanner
    {
        private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();
        private readonly object _syncRoot = new object();
        private readonly ISerialPortFactory _serialPortFactory;
        private readonly ITimerFactory _timerFactory;
        /// <summary>
        /// Each scan replaces this set instead of editing it, so a copy never reflects a
        /// half-applied scan.
        /// </summary>
        private HashSet<string> _ports = new HashSet<string>();
        private VASTRemote.Interfaces.ITimer _timer;

        public RemoteCommunicationWatchdog(ISerialPortFactory serialPortFactory, ITimerFactory timerFactory)
        {
            _serialPortFactory = serialPortFactory;
            _timerFactory = timerFactory;
        }

        public event EventHandler<RemoteDetectedEventArgs> RemoteDetected;
        public event EventHandler<EventArgs> AvailablePortsChanged;

        public bool IsReady { get; private set; }

        public IEnumerable<string> GetSerialPorts()
        {
            lock (_syncRoot) return _ports.ToList();
        }

        public void Run()
        {
            lock (_syncRoot)
            {
                // Calling Run while already running does nothing, so there is only ever one timer.
                if (_timer != null) return;
                _timer = _timerFactory.CreateTimer(0, 1000, (s, e) => Scan());
                _timer.Start();
            }
        }

        public void Stop()
        {
            lock (_syncRoot)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void Scan()
        {
            HashSet<string> found;
            try
            {
                found = new HashSet<string>(_serialPortFactory.EnumeratePorts());
            }
            catch (Exception ex)
            {
                logger.Warn(ex, "Unable to enumerate ports");
                // A failed enumeration keeps the old set and leaves IsReady as it was, so removals
                // only show up after a later scan succeeds.
                return;
            }
            List<string> added;
            bool changed;
            lock (_syncRoot)
            {
                added = found.Except(_ports).ToList();
                // This is tested apart from added because a port that vanishes changes the set
                // without adding anything.
                changed = !found.SetEquals(_ports);
                _ports = found;
            }
            // Both events are raised after the lock is released, so other threads reading
            // GetSerialPorts are not blocked while handlers run.
            if (changed)
            {
                AvailablePortsChanged?.Invoke(this, EventArgs.Empty);
            }
            foreach (var port in added)
            {
                logger.Info("Remote detected on {0}", port);
                RemoteDetected?.Invoke(this, new RemoteDetectedEventArgs(port));
            }
            // Ready once the first scan's ports have been handed on, so a caller waiting for it lists them.
            IsReady = true;
        }
    }
}
