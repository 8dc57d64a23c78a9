/*
 * Exposes the polygraph device service's device list and active device to UI bindings. Reads and
 * writes of ActiveDevice go straight to the service. The constructor subscribes this object to the
 * service's active-device-changed event through the weak-event helper. When that event arrives, it
 * raises PropertyChanged for ActiveDevice so bindings read the new value; Dispose removes the
 * subscription.
 */
using System;
using System.ComponentModel;
using System.Linq;
using CPSProUI.Providers;
using CPSProUI.Services;
using DNQ.Events;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Provides access to RecordingDevice instances to UI clients.
    /// </summary>
    public class RecordingDeviceProvider : IDisposable, INotifyPropertyChanged, IWeakEventTarget
    {
        #region members
        /// <summary>
        /// Set once in the constructor; every property reads through it, so the service is the only
        /// store of device state.
        /// </summary>
        CPSProUI.Services.IPolygraphDeviceService m_service;
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        #region construction

        public RecordingDeviceProvider(IPolygraphDeviceService service)
        {
            m_service = service;
            logger.Info("ActiveDeviceChangedEvent notification subscribed (via WeakEventNotification) to PolygraphDeviceService");
            Helper.TryAttachEvent(m_service.EventNotifier, PolygraphDeviceService.ActiveDeviceChangedEvent, this);
        } 
        #endregion

        #region properties
        /// <summary>
        /// The RecordingDevice that is currently used for data collection sessions.
        /// </summary>
        public RecordingDevice ActiveDevice
        {
            get { return m_service.GetActiveDevice(); }
            // No PropertyChanged is raised here; bindings update only if the service raises
            // ActiveDeviceChangedEvent.
            set { m_service.SetActiveDevice(value); }
        }

        /// <summary>
        /// A collection of RecordingDevice instances.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<RecordingDevice> Devices
        {
            // Hands back whatever collection the service exposes; no copy is made here.
            get { return m_service.Devices; }
        }

        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        public IComparable TargetFriendlyID { get { return "RecordingDeviceProvider"; } }

        public void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args)
        {
            if (eventName == PolygraphDeviceService.ActiveDeviceChangedEvent)
            {
                logger.Info("ActiveDeviceChangedEvent notification received (via WeakEventNotification) from PolygraphDeviceService");
                // With no subscribers, the notification is dropped.
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("ActiveDevice"));
                }
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Makes Dispose idempotent: a second call skips the detach.
        /// </summary>
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    logger.Info("Detached WeakEventNotification from PolygraphDeviceService.ActiveDeviceChangedEvent for RecordingDeviceProvider");
                    // Detaches only on an explicit Dispose; with disposing false, nothing is
                    // detached.
                    Helper.TryDetachEvent(m_service.EventNotifier, PolygraphDeviceService.ActiveDeviceChangedEvent, this);
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion
    }
}
