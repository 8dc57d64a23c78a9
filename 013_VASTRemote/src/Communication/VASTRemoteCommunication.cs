using NLog;
using System;
using VASTRemote.Interfaces;
using VASTRemote.Providers;

namespace VASTRemote.Communication
{
    /// <summary>
    /// Tracks the VAST Mobility connection and exposes the IRemote used for low-level remote communication.
    /// </summary>
    public class VASTRemoteCommunication
    {
        private ITimerFactory _timerFactory;
        private ISerialPortFactory _serialPortFactory;

        private SerialPortListener m_serPortListener;
        private RemoteCommunicationWatchdog m_watchDog;

        /// <summary>
        /// Raised whenever remote UI events are forwarded from the serial communication layer.
        /// </summary>
        public event EventHandler<RemoteUIEventArgs> RemoteMessageEventRecieved;

        /// <summary>
        /// Gets the active remote command channel.
        /// </summary>
        public IRemote Remote { get; private set; }
        /// <summary>
        /// Initializes communication using the default serial-port and timer providers.
        /// </summary>
        public VASTRemoteCommunication() : this(new SerialPortProvider(), new TimerProvider()) { }
        /// <summary>
        /// Initializes communication using caller-supplied serial-port and timer providers.
        /// </summary>
        /// <param name="serialPortFactory">Factory used to discover and open communication ports.</param>
        /// <param name="timerFactory">Factory used to schedule connection watchdog checks.</param>
        public VASTRemoteCommunication(ISerialPortFactory serialPortFactory, ITimerFactory timerFactory)
        {
            // Both providers are checked before the watchdog starts, because StartWatchdog hands
            // them straight to the watchdog.
            if (serialPortFactory == null)
            {
                throw new ArgumentNullException("serialPortFactory");
            }
            if (timerFactory == null)
            {
                throw new ArgumentNullException("timerFactory");
            }

            _timerFactory = timerFactory;
            _serialPortFactory = serialPortFactory;
            // Detection begins during construction, so RemoteDetected can fire before the caller
            // has subscribed to anything.
            StartWatchdog();
        }

        /// <summary>
        /// Gets a value indicating whether the communication layer currently has an active connection to VAST Mobility.
        /// </summary>
        public bool IsConnected => m_serPortListener != null && m_serPortListener.IsConnected;

        /// <summary>
        /// Starts monitoring for the remote device.
        /// </summary>
        private void StartWatchdog()
        {
            m_watchDog = new RemoteCommunicationWatchdog(_serialPortFactory, _timerFactory);
            m_watchDog.RemoteDetected += m_watchDog_CorrectSerialPortFound;
            m_watchDog.Run();
        }

        /// <summary>
        /// Handles notification that the expected remote device was detected.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Details about the detected remote device.</param>
        private void m_watchDog_CorrectSerialPortFound(object sender, RemoteDetectedEventArgs e)
        {
            // A detection while a listener is wired (the watchdog reports every port that appears
            // in one scan) keeps that listener, so no second listener opens a port.
            if (m_serPortListener != null) return;

            // The watchdog is stopped only when a concrete port name was found; a null port name
            // leaves detection running. A listener on that port becomes the Remote and connects;
            // its Disconnected restarts detection.
            if (e.PortName != null)
            {
                m_watchDog.Stop();
                m_serPortListener = new SerialPortListener(_serialPortFactory, e.PortName, _timerFactory);
                m_serPortListener.Disconnected += m_serPortListener_Disconnected;
                Remote = m_serPortListener;
                _ = m_serPortListener.Connect();
            }
        }

        /// <summary>
        /// Reacts to a lost remote connection and restarts detection for the next available device.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Additional event data.</param>
        private void m_serPortListener_Disconnected(object sender, EventArgs e)
        {
            //serPortListener has loss communication with the remote and must have closed
            //unset and restart
            if (m_serPortListener != null)
            {
                // Unsubscribing before dropping the reference keeps a stale listener from raising
                // Disconnected again and restarting the watchdog twice.
                m_serPortListener.Disconnected -= m_serPortListener_Disconnected;
                m_serPortListener = null;
                Remote = null;
            }

            // Detection restarts unconditionally, so the watchdog must already exist; the
            // constructor always creates it.
            m_watchDog.Run();
        }

        /// <summary>
        /// Forwards remote UI events emitted by the communication layer to subscribers.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Remote UI event payload.</param>
        private void m_serPortListener_MessageRecievedEvent(object sender, RemoteUIEventArgs e)
        {
            Console.WriteLine("Remote UI Event Received: {0}", e.EventID);
            // The null check guards against raising the event with no subscribers; a new args
            // object is built so subscribers never receive the listener's instance.
            if (RemoteMessageEventRecieved != null)
            {
                RemoteMessageEventRecieved(this, new RemoteUIEventArgs(e.EventID, e.TimeReceived));
            }
        }
    }
}
