/*
 * Models one polygraph recording device for WPF binding. Device type, display name and
 * multi-source flag are set by the internal constructor through read-only dependency properties
 * whose keys only this class and subclasses hold. Setting Source also writes the value into the
 * current user profile's configuration. State flags and reported instrument data can be set from
 * any thread, because their setters hand the write to the object's dispatcher. Capability and
 * firmware queries go to PolygraphDevice by device type, and the newest available firmware version
 * is computed once and cached.
 */
using System;
using Prinonia.Polygraph;
using System.Linq;
using System.Windows;

namespace CPSProUI.Providers
{
    public class RecordingDevice : DependencyObject
    {
        #region members
        /// <summary>
        /// Static, so all instances share one logger named after this class.
        /// </summary>
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Version() is 0.0; it becomes the cached result when no firmware version can be found.
        /// </summary>
        readonly Version EMPTY_VERSION = new Version();
        /// <summary>
        /// Null until MostRecentFirmwareVersionAvailable first runs; after that it is never null
        /// and never recomputed.
        /// </summary>
        Version m_mostRecentVersionOfFirmwareAvailable;
        #endregion

        #region construction

        /// <summary>
        /// Constructs a RecordingDevice instance.
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="name"></param>
        /// <param name="multiSource"></param>
        internal RecordingDevice(PolygraphDeviceType deviceType, string name, bool multiSource)
        {
            // The setters are protected, so these three values can change only from this class or
            // a subclass; here the constructor is the only place that sets them.
            this.DeviceType = deviceType;
            this.DisplayName = name;
            this.IsMultiSource = multiSource;
            logger.Info("Created new RecordingDevice instance for device name = {0}, device type = {1}", name, deviceType);
        }
        #endregion

        #region public properties (dependency)

        /// <summary>
        /// Only holders of this protected key can write DisplayName. Calling SetValue with the
        /// public DisplayNameProperty throws, because the property is registered read-only.
        /// </summary>
        protected static readonly DependencyPropertyKey DisplayNamePropertyKey = DependencyProperty.RegisterReadOnly(
            "DisplayName",
            typeof(String),
            typeof(RecordingDevice),
            new PropertyMetadata(""));

        /// <summary>
        /// The public identifier that bindings and GetValue use; it cannot be used to write.
        /// </summary>
        public static readonly DependencyProperty DisplayNameProperty = DisplayNamePropertyKey.DependencyProperty;

        public String DisplayName
        {
            get { return (String)GetValue(DisplayNameProperty); }
            protected set { SetValue(DisplayNamePropertyKey, value); }
        }

        protected static readonly DependencyPropertyKey DeviceTypePropertyKey = DependencyProperty.RegisterReadOnly(
            "DeviceType",
            typeof(PolygraphDeviceType),
            typeof(RecordingDevice),
            new PropertyMetadata(PolygraphDeviceType.Default));

        public static readonly DependencyProperty DeviceTypeProperty = DeviceTypePropertyKey.DependencyProperty;

        public PolygraphDeviceType DeviceType
        {
            get { return (PolygraphDeviceType)GetValue(DeviceTypeProperty); }
            protected set { SetValue(DeviceTypePropertyKey, value); }
        }



        protected static readonly DependencyPropertyKey IsMultiSourcePropertyKey = DependencyProperty.RegisterReadOnly(
            "IsMultiSource",
            typeof(bool),
            typeof(RecordingDevice),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IsMultiSourceProperty = IsMultiSourcePropertyKey.DependencyProperty;

        public bool IsMultiSource
        {
            get { return (bool)GetValue(IsMultiSourceProperty); }
            protected set { SetValue(IsMultiSourcePropertyKey, value); }
        }

        /// <summary>
        /// Unlike the identity properties, this one can be written from anywhere, and its default
        /// is null rather than an empty string.
        /// </summary>
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register(
                "Source",
                typeof(string),
                typeof(RecordingDevice),
                new PropertyMetadata(null, SourceChangedCallBack)
                );

        /// <summary>
        /// Runs after the new value is already stored and cannot veto or roll it back. If the
        /// configuration write fails, the property keeps the new value while the profile does not.
        /// </summary>
        private static void SourceChangedCallBack(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var device = d as RecordingDevice;
            if (device != null)
            {
                // Null or empty values are stored on the device but never written to the
                // configuration.
                if (e.NewValue is string strValue && !string.IsNullOrEmpty(strValue))
                {
                    try
                    {
                        // devices/recording-device holds the key of the selected device, and that
                        // key names a child of devices/device-list whose source node receives the
                        // value. The target is chosen from the profile alone, not from this
                        // device's type or name.
                        var devicesNode = Global.UserProfileManager.CurrentProfile.Config.GetNode("devices");
                        var recordingNode = devicesNode.GetNode("recording-device");

                        var sourcePath = devicesNode.GetNode("device-list").GetNode(recordingNode.RawValue).GetNode("source").GetNodePath();

                        Global.UserProfileManager.CurrentProfile.Config.SetString(sourcePath, strValue);
                        // Assigning the value the property already holds raises no further change
                        // callback, so this does not recurse.
                        device.Source = strValue;
                    }
                    catch(Exception ex)
                    {
                        // Any failure in the node look-ups or the write is logged and swallowed;
                        // the caller is not told.
                        Log.LogError("Unable to assign Device Source!", ex);
                    }
                }
            }
        }

        public String Source
        {
            get { return (String)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        /// <summary>
        /// Enumerated afresh by PolygraphDevice on every read, for this device's type; nothing is
        /// cached.
        /// </summary>
        public System.Collections.Generic.IEnumerable<IPolygraphDeviceSource> Sources
        {
            get { return PolygraphDevice.EnumerateSources(this.DeviceType, Log.GetPolygraphLogger()); }
        }

        public static readonly DependencyProperty IsActiveDeviceProperty =
            DependencyProperty.Register(
                "IsActiveDevice",
                typeof(bool),
                typeof(RecordingDevice),
                new PropertyMetadata(false));

        public bool IsActiveDevice
        {
            get { return (bool)GetValue(IsActiveDeviceProperty); }
            set { SetValue(IsActiveDeviceProperty, value); }
        }

        public static readonly DependencyProperty IsCollectingDataProperty =
            DependencyProperty.Register(
                "IsCollectingData",
                typeof(bool),
                typeof(RecordingDevice),
                new PropertyMetadata(false));

        /// <summary>
        /// Readable and writable from any thread. Off the dispatcher thread, both accessors go
        /// through Dispatcher.Invoke, which blocks the caller until the dispatcher thread has done
        /// the access.
        /// </summary>
        public bool IsCollectingData
        {
            get 
            {
                if (Dispatcher.CheckAccess())
                {
                    return (bool)GetValue(IsCollectingDataProperty);
                }
                else
                {
                    return Dispatcher.Invoke(() => (bool)GetValue(IsCollectingDataProperty));
                }
            }
            set 
            {
                if (Dispatcher.CheckAccess())
                {
                    SetValue(IsCollectingDataProperty, value);
                }
                else
                {
                    // The value is passed as an Invoke argument and the call is synchronous, so
                    // the property is set before the setter returns.
                    Dispatcher.Invoke(new Action<bool>(v => SetValue(IsCollectingDataProperty, v)), value);
                }
            }
        }

        public static readonly DependencyProperty IsAvailableProperty =
            DependencyProperty.Register(
                "IsAvailable",
                typeof(bool),
                typeof(RecordingDevice),
                new PropertyMetadata(false));

        /// <summary>
        /// Only the setter marshals; the getter calls GetValue directly, so reads must come from
        /// the dispatcher thread.
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                return (bool)GetValue(IsAvailableProperty);
            }
            set
            {
                if (Dispatcher.CheckAccess())
                {
                    SetValue(IsAvailableProperty, value);
                }
                else
                {
                    Dispatcher.Invoke(new Action<bool>(v => SetValue(IsAvailableProperty, v)), value);
                }
            }
        }

        #region ISampleDataSource-Like Keys/Properties
        /// <summary>
        /// Reported instrument firmware information, if connected. null if not connected.
        /// </summary>
        public static readonly DependencyProperty ReportedFirmwareInfoProperty =
            DependencyProperty.Register(
                "ReportedFirmwareInfo",
                typeof(InstrumentFirmwareInfo),
                typeof(RecordingDevice),
                new PropertyMetadata(null));

        /// <summary>
        /// The reported firmware information.
        /// </summary>
        public InstrumentFirmwareInfo ReportedFirmwareInfo
        {
            // As with IsAvailable, reads are not marshalled and must come from the dispatcher
            // thread, while writes from any thread are marshalled by the setter.
            get
            {
                return (InstrumentFirmwareInfo)GetValue(ReportedFirmwareInfoProperty);
            }
            set
            {
                if (Dispatcher.CheckAccess())
                {
                    SetValue(ReportedFirmwareInfoProperty, value);
                }
                else
                {
                    Dispatcher.Invoke(new Action<InstrumentFirmwareInfo>(v => SetValue(ReportedFirmwareInfoProperty, v)), value);
                }
            }
        }

        /// <summary>
        /// Reported instrument serial number, if connected. null if not connected.
        /// </summary>
        public static readonly DependencyProperty ReportedSerialNumberProperty =
            DependencyProperty.Register(
                "ReportedSerialNumber",
                typeof(string),
                typeof(RecordingDevice),
                new PropertyMetadata(null));

        /// <summary>
        /// Same threading rule as ReportedFirmwareInfo: writes from any thread, reads on the
        /// dispatcher thread.
        /// </summary>
        public string ReportedSerialNumber
        {
            get
            {
                return (string)GetValue(ReportedSerialNumberProperty);
            }
            set
            {
                if (Dispatcher.CheckAccess())
                {
                    SetValue(ReportedSerialNumberProperty, value);
                }
                else
                {
                    Dispatcher.Invoke(new Action<string>(v => SetValue(ReportedSerialNumberProperty, v)), value);
                }
            }
        }

        #endregion
        #endregion

        #region public properties

        #region ISampleDataSource.MostRecentFirmwareVersionAvailable

        /// <summary>
        /// Most recent firmware version update file available for installation. If no firmware update is available version 0.0 is returned.
        /// </summary>
        public Version MostRecentFirmwareVersionAvailable
        {
            get
            {
                // The first read does the work. Its result, including the 0.0 fallback after an
                // error, is cached for the life of the instance, so firmware files added later are
                // not seen.
                if (m_mostRecentVersionOfFirmwareAvailable == null)
                {
                    Version ver = null;
                    try
                    {
                        // Looks up firmware versions for this device type through the global file
                        // system. Max picks the highest by Version ordering, so 2.10 ranks above
                        // 2.9 because components compare as numbers.
                        var vers = PolygraphDevice.GetFirmwareVersionsAvailable(this.DeviceType, Global.FileSystem, Log.GetPolygraphLogger());
                        if (vers != null)
                        {
                            ver = vers.Max();
                        }
                    }
                    catch(Exception e)
                    {
                        // Errors are logged and fall through to the 0.0 result instead of reaching
                        // the caller.
                        Log.LogError("An error occured while attempting to determine the most recent version of firmware available.", e);
                    }

                    // ver is still null here when the lookup threw, returned no list, or Max gave
                    // null.
                    if (ver == null)
                    {
                        m_mostRecentVersionOfFirmwareAvailable = EMPTY_VERSION;
                    }
                    else
                    {
                        m_mostRecentVersionOfFirmwareAvailable = ver;
                    }
                }
                return m_mostRecentVersionOfFirmwareAvailable;
            }
        }
        #endregion

        /// <summary>
        /// True if the recording device supports firmware updates.
        /// </summary>
        /// <returns></returns>
        public bool SupportsFirmwareUpdate { get { return PolygraphDevice.SupportsFirmwareUpdate(this.DeviceType); } }


        /// <summary>
        /// True if the device supports the functionality check.
        /// </summary>
        /// <returns></returns>
        public bool SupportsFunctionalityCheck { get { return PolygraphDevice.SupportsFunctionalityCheck(this.DeviceType); } }

        /// <summary>
        /// Indicates whether the device is a simulator device or not
        /// </summary>
        public bool IsSimulator { get { return PolygraphDevice.IsSimulator(this.DeviceType); } }
        
        /// <summary>
        /// Indicates whether the device requires EPM during data aqcuisition
        /// </summary>
        public bool RequiresEnhancedPowerManagement { get { return DeviceType == PolygraphDeviceType.CPSproDevice;  } }

        #endregion
    }
}
