namespace CPSProUI.Services
{
    using CPSProUI.Providers;
    using DNQ.Events;
    using Prinonia.Core;
    using Prinonia.Polygraph;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    /// <summary>
    /// Owns the recording devices listed in the profile (devices.device-list), which of them is
    /// active (devices.recording-device), and the one instrument object that the pages share:
    /// pages acquire it under an owner name, and an exclusive owner keeps others out until it
    /// releases it.
    /// </summary>
    public class PolygraphDeviceService : IPolygraphDeviceService, IWeakEventTarget
    {
        public const string ActiveDeviceChangedEvent = "ActiveDeviceChanged";
        public const string DeviceStatsUpdatedEvent = "DeviceStatsUpdated";

        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        private readonly UserProfileManager m_profileManager;
        private readonly Notifier m_notifier = new Notifier();
        private readonly Dictionary<string, AcquisitionInfo> m_owners = new Dictionary<string, AcquisitionInfo>();
        private readonly SemaphoreSlim m_lock = new SemaphoreSlim(1, 1);
        private Dispatcher m_dispatcher;
        private PolygraphDevice m_device;
        private IPolygraphInstrumentDisplay m_display;
        private PolygraphDeviceType? m_displayType;

        public PolygraphDeviceService(UserProfileManager profileManager)
        {
            m_profileManager = profileManager;
            Devices = new ObservableCollection<RecordingDevice>();
            m_profileManager.CurrentProfileChangedNotifier.TryAttachEvent(UserProfileManager.CurrentProfileChangedEvent, this);
        }

        public IComparable TargetFriendlyID => "PolygraphDeviceService";

        /// <summary>
        /// The device list and the active device belong to the profile: a switched profile brings its own.
        /// </summary>
        public void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args)
        {
            if (eventName != UserProfileManager.CurrentProfileChangedEvent) return;
            Initialize(m_dispatcher);
            Raise(0, GetActiveDevice());
            HintUSBEvent();
        }

        public IWeakEventSource EventNotifier => m_notifier;

        public ObservableCollection<RecordingDevice> Devices { get; }

        public void Initialize(Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
            Devices.Clear();
            var config = m_profileManager.CurrentProfile.Config;
            string active = config.GetString("devices.recording-device");
            var list = config.GetNode("devices.device-list");
            foreach (var node in list?.Children ?? new Prinonia.Core.Config.IConfigNode[0])
            {
                if (!Enum.TryParse(node.Name, out PolygraphDeviceType type))
                {
                    logger.Warn("Unknown recording device '{0}' in the profile is skipped", node.Name);
                    continue;
                }
                bool multiSource = node.GetNode("multisource")?.Value is bool b && b;
                var device = new RecordingDevice(type, node.Name, multiSource);
                device.IsActiveDevice = node.Name == active;
                // Source's change callback stores the value under the active device's entry, so
                // only the active device shows its source; the others are read from the profile.
                if (device.IsActiveDevice) device.Source = node.GetString("source");
                Devices.Add(device);
            }
            logger.Info("{0} recording device(s) configured, active: {1}", Devices.Count, active);
        }

        public RecordingDevice GetActiveDevice()
        {
            return Devices.FirstOrDefault(d => d.IsActiveDevice);
        }

        public void SetActiveDevice(RecordingDevice device)
        {
            if (device == null || device == GetActiveDevice()) return;
            foreach (var d in Devices) d.IsActiveDevice = d == device;
            m_profileManager.CurrentProfile.Config.SetString("devices.recording-device", device.DeviceType.ToString());
            device.Source = ConfiguredSource(device.DeviceType);
            if (m_owners.Count == 0) DropDevice();
            Raise(0, device);
            HintUSBEvent();
        }

        public async Task<PolygraphDevice> AcquireActiveDevice(AcquisitionInfo info)
        {
            await m_lock.WaitAsync();
            try
            {
                var other = m_owners.Values.FirstOrDefault(o => o.Owner != info.Owner && o.IsExclusive);
                if (other != null)
                    throw new DeviceAcquisitionFailedException("The instrument is in use by " + other);

                var active = GetActiveDevice();
                if (active == null)
                    throw new DeviceAcquisitionFailedException("No recording device is selected.");

                string configured = ConfiguredSource(active.DeviceType);
                var wanted = await Task.Run(() => FindSource(active.DeviceType, configured, active.IsMultiSource));
                if (wanted == null)
                    throw new SourceNotFoundException("No source found for " + active.DisplayName + (string.IsNullOrEmpty(configured) ? "" : " (" + configured + ")"));

                if (m_device == null || m_device.DeviceType != active.DeviceType || m_sourceId != wanted.ID)
                {
                    DropDevice();
                    m_device = PolygraphDevice.GetDevice(active.DeviceType, wanted, Log.GetPolygraphLogger());
                    m_sourceId = wanted.ID;
                }
                if (!m_device.IsConnected)
                    await m_device.Connect();

                m_owners[info.Owner] = info;
                logger.Info("Device {0} acquired by {1}", active.DisplayName, info);
                return m_device;
            }
            finally
            {
                m_lock.Release();
            }
        }

        private string m_sourceId;

        public async Task ReleaseActiveDevice(string owner)
        {
            await m_lock.WaitAsync();
            try
            {
                if (!m_owners.Remove(owner)) return;
                logger.Info("Device released by {0}", owner);
                if (m_owners.Count == 0 && m_device != null)
                {
                    if (m_device.OperatingMode == PolygraphDeviceOperatingMode.Collecting)
                        await m_device.StopCollecting();
                }
            }
            finally
            {
                m_lock.Release();
            }
            UpdateActiveDeviceStatus();
        }

        public IPolygraphInstrumentDisplay GetInstrumentDisplay()
        {
            var type = GetActiveDevice()?.DeviceType ?? PolygraphDeviceType.Default;
            if (m_display == null || m_displayType != type)
            {
                m_display = PolygraphDevice.CreateInstrumentDisplayInterface(type);
                m_displayType = type;
            }
            return m_display;
        }

        public async Task<bool> ConnectDevice()
        {
            if (m_device == null) return false;
            bool connected = m_device.IsConnected || await m_device.Connect();
            UpdateActiveDeviceStatus();
            return connected;
        }

        public void DisconnectDevice()
        {
            m_device?.Disconnect();
            UpdateActiveDeviceStatus();
        }

        public void HintUSBEvent()
        {
            var devices = Devices.Select(d => (Device: d, d.DeviceType, Source: ConfiguredSource(d.DeviceType), d.IsMultiSource)).ToList();
            Task.Run(() =>
            {
                foreach (var d in devices)
                {
                    IPolygraphDeviceSource source = null;
                    try { source = FindSource(d.DeviceType, d.Source, d.IsMultiSource); }
                    catch (Exception e) { logger.Warn(e, "Looking for sources of {0} failed", d.DeviceType); }
                    d.Device.IsAvailable = source != null;
                }
                UpdateActiveDeviceStatus();
            });
        }

        public void UpdateActiveDeviceStatus()
        {
            // RecordingDevice belongs to the UI thread; HintUSBEvent calls this from a worker.
            if (m_dispatcher != null && !m_dispatcher.CheckAccess())
            {
                m_dispatcher.Invoke(UpdateActiveDeviceStatus);
                return;
            }
            var active = GetActiveDevice();
            if (active == null) return;
            var device = m_device;
            if (device != null && device.DeviceType == active.DeviceType && device.IsConnected)
            {
                active.ReportedFirmwareInfo = device.FirmwareInfo;
                active.ReportedSerialNumber = device.SerialNumber;
                active.IsCollectingData = device.OperatingMode == PolygraphDeviceOperatingMode.Collecting;
            }
            else
            {
                active.IsCollectingData = false;
            }
            Raise(1, active);
        }

        /// <summary>
        /// The configured source (matched by location, id or name) or, where only one instrument
        /// can be attached, the first one found; null when there is none.
        /// </summary>
        private static IPolygraphDeviceSource FindSource(PolygraphDeviceType type, string configured, bool multiSource)
        {
            var sources = PolygraphDevice.EnumerateSources(type, Log.GetPolygraphLogger())?.ToList() ?? new List<IPolygraphDeviceSource>();
            var match = string.IsNullOrEmpty(configured) ? null
                : sources.FirstOrDefault(s => s.Location == configured || s.ID == configured || s.DisplayName == configured);
            if (match == null && (!multiSource || string.IsNullOrEmpty(configured)))
                match = sources.FirstOrDefault();
            return match;
        }

        private string ConfiguredSource(PolygraphDeviceType type)
        {
            return m_profileManager.CurrentProfile.Config.GetNode("devices.device-list." + type)?.GetString("source");
        }

        private void DropDevice()
        {
            if (m_device == null) return;
            try { m_device.Disconnect(); }
            catch (Exception e) { logger.Warn(e, "Disconnecting the previous device failed"); }
            m_device = null;
            m_sourceId = null;
        }

        private void Raise(int index, RecordingDevice device)
        {
            var args = new WeakEventArgs(device, index == 0 ? ActiveDeviceChangedEvent : DeviceStatsUpdatedEvent);
            if (m_dispatcher == null || m_dispatcher.CheckAccess())
                m_notifier.Raise(index, args);
            else
                m_dispatcher.BeginInvoke(new Action(() => m_notifier.Raise(index, args)));
        }

        private class Notifier : WeakEventSource
        {
            public Notifier() : base(new[] { ActiveDeviceChangedEvent, DeviceStatsUpdatedEvent })
            {
            }

            public void Raise(int index, WeakEventArgs args)
            {
                InvokeListenersForWeakEvent(index, args);
            }
        }
    }
}
