/*
 * Manages one polygraph instrument that is reached through a serial-port listener. A background
 * watchdog thread, shared by every instance, records the ports where a remote answers, and
 * EnumerateSources turns those ports into sources. Connect stops the watchdog and opens a
 * SerialPortListener on the chosen port, and Disconnected closes it and restarts the watchdog.
 * While the instrument is connected, listener status updates set the mode, serial number and
 * firmware info. StartCollecting registers ListenerOnDataReady, which splits each frame into
 * per-sample events, estimates the device frequency and feeds the requested channel sources. Most
 * firmware, flash, time and calibration methods wrap a single command against the listener and
 * return a default value when there is no connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VASTRemote;
using VASTRemote.Commands;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
using Microsoft.Win32;
using Prinonia.Core;
using Prinonia.Core.Encoders;
using Prinonia.Core.Firmware;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Elite;
using NLog;

namespace Prinonia.Polygraph
{
    /// <summary>
    /// Each instance owns at most one listener. The watchdog, its thread and the detected-port set
    /// are static, so every instance shares them.
    /// </summary>
    public class CPSEliteInstrument : PolygraphDevice, ICPSEliteInstrument, IBasicDataCollection, ICanBurnFirmware
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// A single static lock for all instances. It guards the listener reference, the sample
        /// count, the frequency, watchdog creation and the detectedRemotes set.
        /// </summary>
        private static readonly object _syncRoot = new object();

        /// <summary>
        /// Null while disconnected. Connect creates it and subscribes to it, and Disconnected
        /// unsubscribes, disconnects and clears it.
        /// </summary>
        private SerialPortListener _listener;
        private readonly static int _sampleStride = 18;     // The period between sets of data ready event args (corresponding to the sampling rate) and when status frames are received!!
        /// <summary>
        /// Starts at -20 * _sampleStride in StartCollecting and grows by _sampleStride per frame. A
        /// negative value marks a priming frame that is dropped, and zero marks the frame that
        /// anchors the clock.
        /// </summary>
        private int _sampleCount;
        private string _serialNumber;
        /// <summary>
        /// Never changed in place. Each update builds a new EliteInstrumentFirmwareInfo that
        /// carries over the parts it is not replacing.
        /// </summary>
        private EliteInstrumentFirmwareInfo _firmwareInfo;
        /// <summary>
        /// Samples per second, measured from the instrument's frame clock. It holds its last value
        /// until the first frame after the anchor frame sets it.
        /// </summary>
        private double _deviceFrequency;
        /// <summary>
        /// The frame clock of the most recent non-positive-count frame. The frame at count zero is
        /// the last to set it, so later timestamps are measured from that frame.
        /// </summary>
        private TimeSpan _firstFrameRTC;
        /// <summary>
        /// Added when the frame clock goes back past midnight, so that elapsed time stays positive.
        /// </summary>
        private static TimeSpan ONE_DAY = TimeSpan.FromDays(1);

        // the watchdog and underlying communications systems (CPS-ELITE-BKG thread)
        // FTDI is the instrument's USB link; the setting CPS_ELITE_CONNECTOR=pipe talks to the "elite-simulator" named pipe instead.
        private static ISerialPortFactory spFactory = Environment.GetEnvironmentVariable("CPS_ELITE_CONNECTOR") == "pipe" ? new VASTRemote.Providers.NamedPipeProvider() : (ISerialPortFactory)new VASTRemote.Providers.FtdiProvider();
        /// <summary>
        /// Supplies the timers for the watchdog and the listener, and the clock that the wait loop
        /// in EnumerateSources reads.
        /// </summary>
        private static ITimerFactory tmrFactory = new VASTRemote.Providers.TimerProvider();
        /// <summary>
        /// Assigned by the delegate that runs on the background thread, so it stays null until that
        /// delegate has run, even after EnsureWatchdogInitialized returns.
        /// </summary>
        private static RemoteCommunicationWatchdog watchdog;
        /// <summary>
        /// Port names where the watchdog reported a remote. Ports are added on RemoteDetected and
        /// removed when they leave the watchdog's port list.
        /// </summary>
        private static HashSet<string> detectedRemotes = new HashSet<string>();
        /// <summary>
        /// The channel sources from the last StartCollecting call with a non-null argument. The
        /// order of this list sets the value slot each source gets in raw data packets.
        /// </summary>
        private List<PhysicalChannelSource> _requestedChannels;
        private static Thread _watchdogThread;
        /// <summary>
        /// The synchronization context that the watchdog thread runs. The watchdog is created
        /// through it, so its events come from that thread's loop.
        /// </summary>
        private static Core.SingleThreadSynchronizationContext _stsc;
        /// <summary>
        /// Starts the watchdog thread and posts creation of the watchdog to it. The constructor and
        /// EnumerateSources both call it before they use the watchdog.
        /// </summary>
        private static void EnsureWatchdogInitialized()
        {
            if (null == watchdog)
            {
                lock (_syncRoot)
                {
                    // Re-checks under the lock, so a caller that waited on the lock returns when
                    // the watchdog already exists.
                    if (null != watchdog) { return; }
                    logger.Info("Initializing CPSElite Instrument watchdog");
                    _stsc = new Core.SingleThreadSynchronizationContext("CPS-ELITE-BKG");
                    // Lets the starting thread wait until the new thread is running before it
                    // posts work to its context.
                    using (ManualResetEventSlim threadReadyEvent = new ManualResetEventSlim(false))
                    {
                        _watchdogThread = new Thread(
                            (_) =>
                            {
                                // Signals before the loop starts, because the loop occupies this
                                // thread from then on.
                                threadReadyEvent.Set();
                                logger.Info("CPSElite watchdog thread started, setting SynchronizationContext = new SingleThreadSynchronizationContext");
                                SynchronizationContext.SetSynchronizationContext(_stsc);
                                // Hands the thread over to _stsc, so delegates posted to that
                                // context run here.
                                _stsc.RunOnCurrentThread();
                            }
                        );
                        logger.Info("Created new background thread for the watchdog to run on");
                        _watchdogThread.Name = _stsc.Name;
                        // As a background thread it does not keep the process alive at exit.
                        _watchdogThread.IsBackground = true;
                        _watchdogThread.Start(threadReadyEvent);
                        // Waits up to 2000 ms. A timeout is only logged, and the delegate is
                        // posted either way.
                        if (!threadReadyEvent.Wait(2000))
                        {
                            logger.Error("Critical error: watchdog thread not started after 1 second!");
                        }
                    }    
                    // Creates the watchdog, subscribes to it and runs it on the background thread,
                    // not on the caller's thread. The watchdog field becomes non-null only when
                    // this delegate runs.
                    _stsc.Post((_) =>
                    {
                        watchdog = new RemoteCommunicationWatchdog(spFactory, tmrFactory);
                        watchdog.AvailablePortsChanged += Watchdog_AvailablePortsChanged;
                        watchdog.RemoteDetected += Watchdog_RemoteDetected;
                        watchdog.Run();
                    }, null);
                }
            }
        }

        /// <summary>
        /// Makes sure the shared watchdog is running, so that Connect can ask it for ports.
        /// </summary>
        internal CPSEliteInstrument(IPolygraphDeviceSource source, ILogger logger) : base(source, logger)
        {
            EnsureWatchdogInitialized();
        }

        /// <summary>
        /// Looks up metrics by the full type name of SerialPortListener, so the metric properties
        /// below read counters registered under that name.
        /// </summary>
        private IMetrics _remoteMetrics = MetricsManager.GetMetrics(typeof(SerialPortListener).FullName);
        private PolygraphDeviceOperatingMode _operatingMode = PolygraphDeviceOperatingMode.Unknown;

        /// <summary>
        /// Reports true only when a listener exists and reports itself connected. Most commands
        /// below check this first.
        /// </summary>
        public override bool IsConnected
        {
            get
            {
                lock (_syncRoot)
                {
                    if (_listener != null)
                    {
                        logger.Debug("IsConnected = {0} (reason: listener.IsConnected = {0})", _listener.IsConnected);
                        return _listener.IsConnected;
                    }
                    logger.Debug("IsConnected = false (reason: listener = NULL)");
                    return false;
                }
            }
        }

        public override PolygraphDeviceOperatingMode OperatingMode
        {
            get
            {
                return _operatingMode;
            }
        }

        public override double DeviceFrequency
        {
            get
            {
                lock (_syncRoot) { return _deviceFrequency; }
            }
        }

        /// <summary>
        /// These three temperature helpers return 0 when there is no listener. The raw flag is
        /// passed on to the listener unchanged.
        /// </summary>
        private decimal GetBPTemperature(bool raw)
        {
            lock (_syncRoot)
            {
                return _listener == null ? 0.0m : _listener.GetBPTemperature(raw);
            }
        }

        private decimal GetARTemperature(bool raw)
        {
            lock (_syncRoot)
            {
                return _listener == null ? 0.0m : _listener.GetARTemperature(raw);
            }
        }

        private decimal GetTRTemperature(bool raw)
        {
            lock (_syncRoot)
            {
                return _listener == null ? 0.0m : _listener.GetTRTemperature(raw);
            }
        }

        public override int SampleCount
        {
            // Hides the priming phase. Right after StartCollecting the field holds -360 (that is,
            // -20 * 18), and this property reports 0 until frames push the field above zero.
            get { lock (_syncRoot) { return _sampleCount > 0 ? _sampleCount : 0; } }
        }
        public override InstrumentFirmwareInfo FirmwareInfo
        {
            get
            {
                return _firmwareInfo;
            }
        }

        public override string SerialNumber { get { return _serialNumber; } }

        public override bool SupportsSeek
        {
            get { return false; }
        }

        public override bool SupportsRewind
        {
            get { return false; }
        }

        /// <summary>
        /// These four properties cast the generic metric from _remoteMetrics to its concrete time
        /// or count type. The names match the metrics that the listener's metrics object holds.
        /// </summary>
        public TimeMetric LockTimeMetric
        {
            get
            {
                return (TimeMetric)_remoteMetrics.GetMetric<double>("LockTime");
            }
        }

        public TimeMetric ProcessTimeMetric
        {
            get
            {
                return (TimeMetric)_remoteMetrics.GetMetric<double>("ProcessTime");
            }
        }

        public CountMetric ChecksumErrorsMetric
        {
            get
            {
                return (CountMetric)_remoteMetrics.GetMetric<long>("ChecksumErrors");
            }
        }

        public CountMetric TimeoutErrorsMetric
        {
            get
            {
                return (CountMetric)_remoteMetrics.GetMetric<long>("TimeoutErrors");
            }
        }

        public override Task ConfigureChannels(byte channelMap)
        {
            if (IsConnected)
            {
                logger.Info("Executing command to configure channels to: {0:X2}", channelMap);
                OnCommandCompleted(new CommandCompletedEventArgs(new EliteCommand(CommandCode.ConfigureChannels)));
            }
            return Task.CompletedTask;
        }

        public override Task ConfigureDigitalOut(byte digitalOut)
        {
            return Task.CompletedTask;
        }

        public override Task ConfigureSamplingRate(byte samplingRateFlag)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Connects only when the source's location is among the watchdog's current ports. The
        /// result is IsConnected after the attempt, so a refused or failed connection returns false
        /// instead of throwing.
        /// </summary>
        public override async Task<bool> Connect()
        {
            Task connectTask = Task.CompletedTask;

            var connectedAlready = IsConnected;
            logger.Info("Attempting to connect CPSEliteInstrument (current status is: {0})", connectedAlready ? "CONNECTED" : "NOT CONNECTED");
            if (!connectedAlready)
            {
                // Fails with a NullReferenceException when the watchdog has not been created yet,
                // because it is read here without a null check.
                var comPorts = new HashSet<string>(watchdog.GetSerialPorts());
                // On success, the watchdog is stopped while this listener owns the port.
                // Disconnected calls watchdog.Run() to resume it.
                if (Source != null && comPorts.Contains(Source.Location))
                {
                    // stop watchdog
                    watchdog.Stop();
                    logger.Info("stopped watchdog");
                    lock (_syncRoot)
                    {
                        // The listener opens the source's port, which the check above found among
                        // the watchdog's ports.
                        var port = Source.Location;
                        // Reuses an existing listener and its subscriptions, so a repeated Connect
                        // does not subscribe twice.
                        if (_listener == null)
                        {
                            logger.Info("creating new serial port listener (port = {0})", port);
                            _listener = new SerialPortListener(spFactory,port, tmrFactory);
                            _listener.StatusUpdated += ListenerOnStatusUpdated;
                            _listener.Disconnected += Disconnected;
                        }

                        // connectTask stays completed when the listener already reports connected,
                        // so the await below returns at once.
                        if (_listener.IsConnected != true)
                        {
                            logger.Info("attempting to connect on {0}", port);
                            connectTask = _listener.Connect();
                        }
                    }

                    logger.Info("starting to await connect task");
                    // The await sits outside the lock because C# does not allow await inside a
                    // lock statement.
                    await connectTask;

                    // Copies the factory parameters received during connection.
                    // VerifyPressureCoefficients and GetFirmwareInfo read them later.
                    FactoryParams = _listener?.FactoryParams;
                    if (_listener?.IsConnected == true)
                    {
                        logger.Info("done awaiting connect task: CONNECTED/{0}, refreshing firmware information",OperatingMode);
                        // Main-board firmware is read every time. Display firmware and status are
                        // read only when the status update has put the instrument in Idle.
                        await GetFirmwareInfo(CommandTarget.Remote);

                        // if not in an operating mode, do not refresh display
                        if (OperatingMode == PolygraphDeviceOperatingMode.Idle)
                        {
                            // Updates the display part of _firmwareInfo through GetFirmwareInfo.
                            // Its errors are logged inside it, and it then returns
                            // FirmwareMetadata.Empty.
                            await GetFirmwareInfo(CommandTarget.Display);

                            try
                            {
                                // also get display status
                                var displayStatus =
                                    await GetDisplayStatusCommand.Execute(_listener) as DisplayStatusEventArgs;

                                if (displayStatus != null)
                                {
                                    // Rebuilds the firmware info with the display bootloader
                                    // version from the status reply and keeps every other part.
                                    _firmwareInfo = new EliteInstrumentFirmwareInfo(_firmwareInfo?.Version,
                                        _firmwareInfo?.MainFirmwareInfo, _firmwareInfo?.MainBootloaderVersion,
                                        _firmwareInfo?.DisplayFirmwareInfo, displayStatus.BootloaderVersion);
                                }
                            }
                            catch (Exception ex)
                            {
                                // A display-status failure only logs a warning and does not change
                                // the connection result.
                                logger.Warn("Unable to retrieve display status: " + ex.Message);
                            }
                        }
                    }
                    else
                    {
                        logger.Info("done awaiting connect task: NOT CONNECTED");
                    }
                }
                else if(Source == null)
                {
                    logger.Info("aborting connect because the Source was null!");
                }
                else
                {
                    logger.Info("aborting connect because watchdog.GetSerialPorts() does not contains Source.location = {0}", Source.Location);
                }
            }
            return IsConnected;
        }

        

        /// <summary>
        /// Handles both listener events and the reply to RequestStatus. It updates mode and serial
        /// number, rebuilds firmware info when the bundle or bootloader version changed, and then
        /// raises StatusReceived and the Status command completion whatever happened in the try
        /// block.
        /// </summary>
        private void ListenerOnStatusUpdated(object sender, InstrumentStatusEventArgs e)
        {
            _operatingMode = (PolygraphDeviceOperatingMode)e.Mode;
            _serialNumber = e.SerialNumber.ToString();
            try
            {
                var rem = sender as IRemote;
                if (rem?.FactoryParams != null)
                {
                    var bootloaderVersion = rem.FactoryParams.BootloaderVersion;
                    var version = rem.FactoryParams.FirmwareBundleVersion;
                    // Keeps the existing object when both versions are unchanged, so frequent
                    // status frames do not allocate new firmware info.
                    if (_firmwareInfo == null || version != _firmwareInfo.Version || 
                        bootloaderVersion != _firmwareInfo.MainBootloaderVersion)
                    {
                        _firmwareInfo = new EliteInstrumentFirmwareInfo(version,_firmwareInfo?.MainFirmwareInfo, bootloaderVersion,_firmwareInfo?.DisplayFirmwareInfo, _firmwareInfo?.DisplayBootloaderVersion);
                    }
                    logger.Debug("Instrument-ListenerOnStatusUpdated(S/N={0}, Mode = {1}, Ver = {2})", e.SerialNumber, this._operatingMode, _firmwareInfo);
                }
                else
                {
                    logger.Warn("Instrument-ListenerOnStatusUpdated(S/N={0}, Mode = {1}, Ver = {2}): sender was NULL, or factory params was NULL; expected valid factory params", e.SerialNumber, this._operatingMode, _firmwareInfo);
                }
            }
            catch (NullReferenceException ex)
            {
                // the object should not be null, however, it has been observed to be null on status updates
                logger.Error("Failed to set status due to null object.", ex);
            }
            catch (Exception ex)
            {
                logger.Error("Failed to set status for unknown reason.", ex);
            }
            // Runs after the try and catch blocks, so observers get the status even when reading
            // factory parameters threw.
            OnStatusReceived(new MUSTREVIEW.StatusReceivedEventArgs(_firmwareInfo, 0, 0) {TimeReceived = e.TimeReceived,Timestamp = e.Timestamp});
            OnCommandCompleted(new CommandCompletedEventArgs(new EliteCommand(CommandCode.Status)));
        }

        /// <summary>
        /// Leaves collecting mode before it tears down the connection. The stop command gets about
        /// one second, and teardown goes ahead whether the command finished or not.
        /// </summary>
        public override void Disconnect()
        {
            if (OperatingMode == PolygraphDeviceOperatingMode.Collecting)
            {
                if (_listener != null)
                {
                    // Both waits time out after one second and their results are ignored, so a
                    // device that does not answer delays Disconnect by a bounded time.
                    Task.Run(() =>
                    {
                        SetOperatingModeCommand.Execute(_listener, false).Wait(TimeSpan.FromSeconds(1.0));
                    }).Wait(TimeSpan.FromSeconds(1.0));
                }
                // Forced to Idle even when the stop command did not finish.
                _operatingMode = PolygraphDeviceOperatingMode.Idle;
            }

            // Shares its teardown path with the listener's own Disconnected event.
            Disconnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// The listener's Disconnected event and Disconnect both call this. It does nothing when no
        /// listener is attached, so calling it again does not raise a second timeout.
        /// </summary>
        private void Disconnected(object sender, EventArgs e)
        {
            if (_listener != null)
            {
                lock (_syncRoot)
                {
                    // Checks again under the lock because another caller may have cleared the
                    // listener in between.
                    if (_listener != null)
                    {
                        _listener.StatusUpdated -= ListenerOnStatusUpdated;
                        _listener.Disconnected -= Disconnected;
                        _listener.Disconnect();
                        _listener = null;
                    }
                    // Watchdog scanning resumes here once the port is released, which reverses the
                    // Stop in Connect.
                    _operatingMode = PolygraphDeviceOperatingMode.Idle;

                    // resume watchdog
                    watchdog.Run();
                }
                logger.Info("underlying _listener is disconnected; _listener = null");


                // Observers learn about every teardown through the receive-timeout notification,
                // including one the caller asked for.
                OnReceiveTimedout();
            }
        }

        /// <summary>
        /// Runs for every data frame. It advances the sample count, anchors or measures the frame
        /// clock, and then emits one DataReceived event per sample for frames from the anchor on.
        /// Example: the count starts at -360, the 20th frame brings it to 0 and sets the anchor,
        /// and a frame arriving 0.1 s after the anchor at count 18 gives 18 / 0.1 = 180 Hz.
        /// </summary>
        private void ListenerOnDataReady(object sender, DataReadyEventArgs e)
        {
            TimeSpan t2RTC = TimeSpan.Zero;
            lock (_syncRoot)
            {
                // Counts in samples, not frames, so the count divided by elapsed seconds is a
                // sample rate.
                _sampleCount += _sampleStride;

                // Every priming frame up to and including count 0 moves the anchor, so the anchor
                // is the last of them.
                if (_sampleCount <= 0)
                {
                    _firstFrameRTC = e.RTC;
                }
                else
                {
                    t2RTC = e.RTC - _firstFrameRTC;
                    // Handles the clock passing midnight. An anchor at 23:59:59.95 and a frame at
                    // 00:00:00.05 give -86399.9 s, and adding one day makes it 0.1 s.
                    if (t2RTC.TotalSeconds < 0)
                        t2RTC = t2RTC.Add(ONE_DAY);
                    _deviceFrequency = (double)_sampleCount / t2RTC.TotalSeconds;
                }

            }

            // Frames with a negative count are dropped. The anchor frame is emitted with t2RTC at
            // zero.
            if (_sampleCount >= 0)
            {
                uint baseOffsetUs = e.Samples[0].MicroSecondsOffset;
                // Should be more or less _sampleStride elements in e.Samples, we need to determine the timestamp for each sampling of the device
                for (int idx = 0; idx < Math.Min(_sampleStride, e.Samples.Length); idx++)
                {
                    // Offset of this sample from the frame's first sample. For example, 5000 µs
                    // gives dMs = 5.
                    double dUs = e.Samples[idx].MicroSecondsOffset - e.Samples[0].MicroSecondsOffset; // μS
                    double dMs = dUs/1000.0;


                    var dataPointRTC1 = t2RTC.TotalMilliseconds + dMs;
                    // Timestamp in ticks since the anchor frame. For example, 0.1 s elapsed plus 5
                    // ms gives 105 ms, which is 1,050,000 ticks.
                    long timestampTicks = (long) ((dataPointRTC1)*(double) TimeSpan.TicksPerMillisecond);

                    // The sample number is frame sequence times 18 plus the index. SquareWave
                    // alternates 0 and 1, and only the first sample of each frame is marked as a
                    // key frame.
                    DataReceivedEventArgs args = new DataReceivedEventArgs(e.Seq * _sampleStride + idx, timestampTicks)
                    {
                        SquareWave = (byte) (idx%2),
                        RTC = new TimeSpan((long) (e.RTC.Ticks + (dMs*TimeSpan.TicksPerMillisecond))),
                        SOPCount = e.SOPCounter,
                        KeyFrame = (idx == 0)
                    };


                    OnDataReceived(args);
                    ProcessDataEventAndNotifyObservers(e, idx);
                }
            }
        }

        /// <summary>
        /// Copies sample indx of the frame into each requested channel source. When a raw data
        /// recorder is attached, it also fills one packet whose slot i matches the source's
        /// position in _requestedChannels.
        /// </summary>
        private void ProcessDataEventAndNotifyObservers(DataReadyEventArgs e, int indx)
        {
            // Returns without any work until StartCollecting has stored a channel list.
            if (null == _requestedChannels) return;

            // build raw data recorder data packet, if we are logging raw data
            // (we will reuse the same packet as we populate the various physical channel sources)
            RawDataRecorder.DataPointPacket packetBuilder = null;
            if (null != AttachedRawDataRecorder)
            {
                // One packet serves all channels of this sample and is recorded once after the
                // loop.
                packetBuilder = AttachedRawDataRecorder.CreateDataPointPacket(this, _requestedChannels);
            }

            int i = 0;
            foreach (var chanSrc in _requestedChannels)
            {
                double v = 0;
                // Channel types that no case handles receive 0.
                switch (chanSrc.PhysicalType)
                {
                    case PhysicalChannelType.SubjectVoice:
                        v = e.Samples[indx].AnalogVoice;
                        break;
                    case PhysicalChannelType.AmbientTemp:
                        // T1 and T2 are values for the whole frame, so every sample in the frame
                        // repeats them.
                        v = e.T1;
                        break;
                    case PhysicalChannelType.AUX2:
                        v = e.T2;
                        break;
                    case PhysicalChannelType.BP:
                        v = e.Samples[indx].BP;
                        break;
                    case PhysicalChannelType.PL:
                        v = e.Samples[indx].PLE;
                        break;
                    case PhysicalChannelType.AR:
                        v = e.Samples[indx].AR;
                        break;
                    case PhysicalChannelType.TR:
                        v = e.Samples[indx].TR;
                        break;
                    case PhysicalChannelType.ARz:
                        v = e.Samples[indx].ARz;
                        break;
                    case PhysicalChannelType.TRz:
                        v = e.Samples[indx].TRz;
                        break;
                    case PhysicalChannelType.SC:
                        v = e.Samples[indx].SC;
                        break;
                    case PhysicalChannelType.SR:
                        v = e.Samples[indx].SR;
                        break;
                    case PhysicalChannelType.AM:
                        v = e.Samples[indx].SeatSensor;
                        break;
                    case PhysicalChannelType.TRTemperature:
                        // The temperature channels read the listener's current raw values under
                        // the shared lock, not values carried in the frame.
                        v = (double)GetTRTemperature(true); 
                        break;
                    case PhysicalChannelType.ARTemperature:
                        v = (double)GetARTemperature(true);
                        break;
                    case PhysicalChannelType.BPTemperature:
                        v = (double)GetBPTemperature(true);
                        break;
                    case PhysicalChannelType.HeadMovement:
                        v = e.Samples[indx].HeadMovement;
                        break;
                    case PhysicalChannelType.RightArmMovement:
                        v = e.Samples[indx].RightArmMovement;
                        break;
                    case PhysicalChannelType.LeftArmMovement:
                        v = e.Samples[indx].LeftArmMovement;
                        break;
                    case PhysicalChannelType.RightFootMovement:
                        v = e.Samples[indx].RightFootMovement;
                        break;
                    case PhysicalChannelType.LeftFootMovement:
                        v = e.Samples[indx].LeftFootMovement;
                        break;
                }

                // Slot i keeps the packet in the same channel order as the list passed to
                // CreateDataPointPacket.
                if (null != packetBuilder) { packetBuilder.SetValue(i, v); }
                chanSrc.ExternalAddDataPoint(v);

                i++;
            }

            // save the data to the raw data recorder.
            if (null != AttachedRawDataRecorder)
            {
                // Records one packet per sample, and only when a recorder is attached.
                AttachedRawDataRecorder.RecordDataPoint(packetBuilder);
            }
        }

        /// <summary>
        /// Sends a status request and routes the reply through ListenerOnStatusUpdated. The
        /// continuation runs on the caller's synchronization context, and a caller without one
        /// throws from FromCurrentSynchronizationContext.
        /// </summary>
        public override Task RequestStatus()
        {
            if (!IsConnected) return Task.CompletedTask;

            logger.Info("Requesting status from CPSElite polygraph instrument");
            return
                GetStatusCommand.Execute(_listener).ContinueWith((ct, o) =>
                {
                    try
                    {
                        // Result rethrows a failure of the command as an AggregateException, which
                        // the catch below logs.
                        var e = ct.Result;
                        logger.Info("Status received from instrument with SN ({0}): triggering PolygraphDevice event..",e.SerialNumber);
                        ListenerOnStatusUpdated(this, e);
                        this.OnCommandCompleted(new CommandCompletedEventArgs(new EliteCommand(CommandCode.Status)));
                    }
                    catch (Exception ex)
                    {
                        // This shouldn't be thrown, only if there is an unexpected error, but leaving this here to be safe
                        logger.Error(ex, "Error executing GetStatus command on CPSEliteInstrument polygraph device");
                        // Rethrowing faults the task this method returns, so callers see command
                        // failures.
                        throw ex;
                    }


                }, null, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public override bool Rewind()
        {
            return false;
        }

        public override bool Seek(int packetnumber)
        {
            return false;
        }

        /// <summary>
        /// Refuses to start when disconnected or already collecting, and fails the task for any
        /// mode with bit 128 of Mode set. Otherwise it arms the priming count, stores the channels
        /// and sends the collect command with ListenerOnDataReady as the data callback.
        /// </summary>
        public override Task StartCollecting(IEnumerable<PhysicalChannelSource> requestedChannels)
        {
            if (!IsConnected) return Task.CompletedTask;
            if (this.OperatingMode == PolygraphDeviceOperatingMode.Collecting) return Task.CompletedTask;
            // Returns a faulted task rather than throwing, so the error reaches the caller through
            // the task.
            if ((this.OperatingMode.Mode & 128) != 0)
                return Task.FromException(new CommandUnavailableException("Cannot start data collection in this mode"));

            // force delay of "frame phase" for "Key Frame" designations..
            _sampleCount = -20 * _sampleStride;

            if (null != requestedChannels)
            {
                // A null argument keeps the channel list from the previous call.
                _requestedChannels = new List<PhysicalChannelSource>(requestedChannels);
            }

            // The mode is set to collecting in the continuation once the command succeeded; a
            // failed or timed-out command faults the returned task. It is posted to the caller's
            // synchronization context, so a caller without one throws here.
            return SetOperatingModeCommand.Execute(_listener, true, ListenerOnDataReady).ContinueWith((t, o) =>
            {
                // Rethrows the command's own exception, so a failed start leaves the mode
                // unchanged.
                t.GetAwaiter().GetResult();
                _operatingMode = PolygraphDeviceOperatingMode.Collecting;
                OnCommandCompleted(new CommandCompletedEventArgs(new EliteCommand(CommandCode.Collect)));
            }, null, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Sends the stop command. The continuation does not look at the command task and runs on
        /// the default scheduler, so the returned task completes and Stop is reported even when the
        /// command failed.
        /// </summary>
        public override Task StopCollecting()
        {
            if (!IsConnected) return Task.CompletedTask;

            return
                SetOperatingModeCommand.Execute(_listener, false).ContinueWith((t) =>
                {
                    // Only Collecting changes to Idle, so any other mode stays as it is.
                    if (_operatingMode == PolygraphDeviceOperatingMode.Collecting)
                    {
                        _operatingMode = PolygraphDeviceOperatingMode.Idle;
                    }
                    OnCommandCompleted(new CommandCompletedEventArgs(new EliteCommand(CommandCode.Stop)));
                });
        }

        /// <summary>
        /// Reads the instrument's clock.
        /// </summary>
        public Task<DateTimeOffset> GetInstrumentTime()
        {
            if (IsConnected)
            {
                return GetTimeCommand.Execute(_listener);
            }

            // DateTimeOffset.MinValue stands for no connection.
            return Task.FromResult<DateTimeOffset>(DateTimeOffset.MinValue);
        }

        public Task SetInstrumentTime()
        {
            if (IsConnected)
            {
                // Sets the instrument's clock to the host's current UTC time.
                return SetTimeCommand.Execute(_listener, DateTimeOffset.UtcNow);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns false without sending anything when disconnected. Otherwise it returns the
        /// command's own result.
        /// </summary>
        public Task<bool> ResetBoard()
        {
            if (IsConnected)
            {
                return ResetInstrumentCommand.Execute(_listener, CommandTarget.Remote);
            }

            return Task.FromResult(false);
        }

        public async Task ExitBootLoaderMode(CommandTarget target)
        {
            if (IsConnected)
            {
                await ExitBootLoaderModeCommand.Execute(_listener, target);
            }
        }

        public async Task EnterBootLoaderMode(CommandTarget target)
        {
            if (IsConnected)
            {
                await EnterBootloaderCommand.Execute(_listener, target);
            }
        }

        /// <summary>
        /// Writes the bundle's metadata block to external flash block 15. It returns false when
        /// disconnected, and command errors are written to the console and rethrown.
        /// </summary>
        public async Task<bool> LoadFirmwareMetadata(CommandTarget target, FirmwareFile firmwareFile)
        {
            if (IsConnected)
            {
                try
                {
                    await WriteExternalFlashCommand.Execute(_listener, 15, firmwareFile.MetadataBlock.Data, target);
                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error sending firmware with message: {0}",ex.Message);
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes one firmware block and verifies it by MD5. Unless force is set, it first reads
        /// the block's checksum and skips the write when the checksum already matches. After any
        /// write it reads the checksum back and throws when it does not match.
        /// </summary>
        public async Task<bool> LoadFirmware(CommandTarget target, MemoryBlock memoryBlock, bool force)
        {
            if (IsConnected)
            {
                try
                {
                    var expectedMD5 = HexEncoder.GetString(memoryBlock.MD5Checksum);
                    // NEVER force a write a bad block!!
                    string actualMD5 = "";
                    if (!force)
                    {
                        // Asks for one block starting at memoryBlock.Index with 3 retries.
                        // GetExternalFlashChecksum turns failures into an empty list.
                        var cs = await GetExternalFlashChecksum(target, memoryBlock.Index, 1, 3);
                        actualMD5 = cs.Count > 0 ? HexEncoder.GetString(cs[0].MD5Checksum) : "";
                    }

                    // When force is set, the block is always written, but the check after the
                    // write still runs.
                    if (force || actualMD5 != expectedMD5)
                    {
                        // write the block
                        await WriteExternalFlashCommand.Execute(_listener, memoryBlock.Index, memoryBlock.Data, target);
                        // check the MD5 for each block
                        var b = await GetExternalFlashChecksum(target, memoryBlock.Index, 1, 3);
                        // Reads the block back after the write. A missing reply is treated like a
                        // wrong checksum.
                        var md5 = b.Count > 0 ? HexEncoder.GetString(b[0].MD5Checksum) : "";
                        // Raises an exception naming the block index. The catch writes it to the
                        // console and passes it to the caller.
                        if (md5 != expectedMD5)
                        {
                            throw (new Exception("Checksum failed for memory block "+memoryBlock.Index));
                        }
                    }
                    else
                    {
                        logger.Info("block "+memoryBlock.Index+" checksum matched; not writing again");
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error sending firmware with message: {0}", ex.Message);
                    throw;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends a zero-length write to the given location. Unlike LoadFirmware, it swallows
        /// exceptions and reports them as false.
        /// </summary>
        public async Task<bool> ClearExternalMemory(CommandTarget target, int location)
        {
            if (IsConnected)
            {
                try
                {
                    // Returns the command's own success flag.
                    return await WriteExternalFlashCommand.Execute(_listener, location, new byte[0], target);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error sending firmware with message: {0}", ex.Message);
                }
            }
            return false;
        }

        /// <summary>
        /// Passes progress to progressCallback and does nothing when disconnected.
        /// </summary>
        public async Task SaveFirmware(CommandTarget target, Action<int> progressCallback)
        {
            if (IsConnected)
            {
                await SaveFirmwareCommand.Execute(_listener, target, progressCallback);
                logger.Debug("Saving firmware metadata ({0})..", target);
            }
        }



        /// <summary>
        /// Reads firmware metadata from the remote board or the display and merges it into
        /// _firmwareInfo. It returns FirmwareMetadata.Empty when disconnected or when the command
        /// throws, and a null reply is returned as is.
        /// </summary>
        public async Task<FirmwareMetadata> GetFirmwareInfo(CommandTarget target)
        {
            if (IsConnected)
            {
                try
                {
                    var info = await GetFirmwareInfoCommand.Execute(_listener, target);
                    if (info != null)
                    {
                        // Remote updates the main-board part. Any other target is treated as the
                        // display.
                        if (target == CommandTarget.Remote)
                        {
                            if (_firmwareInfo == null || _firmwareInfo.MainVersion != info.Version)
                            {
                                // The bundle version comes from the existing info or, when that is
                                // missing, from FactoryParams. The main part is replaced only when
                                // its version changed.
                                _firmwareInfo = new EliteInstrumentFirmwareInfo(_firmwareInfo?.Version ?? FactoryParams?.FirmwareBundleVersion,info, _firmwareInfo?.MainBootloaderVersion, _firmwareInfo?.DisplayFirmwareInfo, _firmwareInfo?.DisplayBootloaderVersion);
                            }
                        }
                        else if (_firmwareInfo == null || _firmwareInfo.DisplayVersion != info.Version)
                        {
                            // Replaces only the display firmware part and keeps the main part and
                            // both bootloader versions.
                            _firmwareInfo = new EliteInstrumentFirmwareInfo(_firmwareInfo?.Version ?? FactoryParams?.FirmwareBundleVersion,_firmwareInfo?.MainFirmwareInfo, _firmwareInfo?.MainBootloaderVersion, info,_firmwareInfo?.DisplayBootloaderVersion);                        
                        }
                    }


                    // The reply is returned whether or not the cached info changed.
                    return info;
                }
                catch (Exception ex)
                {
                    logger.Error("Error getting firmware info ({0}): {1}", target, ex.Message);
                }
            }
            return FirmwareMetadata.Empty;
        }

        /// <summary>
        /// Returns an empty list when disconnected or on error, so callers such as LoadFirmware
        /// must check Count before indexing.
        /// </summary>
        public async Task<List<MemoryBlockMetadata>> GetExternalFlashChecksum(CommandTarget target, int firstBlockIndex, int numBlocks, int retry)
        {
            if (IsConnected)
            {
                try
                {
                    return await GetExternalFlashChecksumCommand.Execute(_listener, firstBlockIndex, numBlocks, target, retry);
                }
                catch (Exception ex)
                {
                    logger.Error("Error getting external flash checksum ({0}): {1}", target, ex.Message);
                }
            }
            return new List<MemoryBlockMetadata>();
        }

        /// <summary>
        /// Returns MemoryBlockMetadata.Undefined when disconnected or on error.
        /// </summary>
        public async Task<MemoryBlockMetadata> GetInternalFlashChecksum(CommandTarget target, int location)
        {
            if (IsConnected)
            {
                try
                {
                    return await GetInternalFlashChecksumCommand.Execute(_listener, location, target);
                }
                catch (Exception ex)
                {
                    logger.Error("Error getting internal flash checksum ({0}): {1}", target, ex.Message);
                }
            }
            return MemoryBlockMetadata.Undefined;
        }

        /// <summary>
        /// The &amp;&amp; short-circuit sends no command when disconnected and returns false.
        /// </summary>
        public async Task<bool> WriteExternalFlash(CommandTarget target, int blockIndex, byte[] data)
        {
            return IsConnected && await WriteExternalFlashCommand.Execute(_listener, blockIndex, data, target);
        }

        public async Task<byte[]> ReadExternalFlash(CommandTarget target, int blockIndex)
        {
            if (IsConnected)
            {
                return await ReadExternalFlashCommand.Execute(_listener, blockIndex, target);
            }
            // A disconnected read gives an empty array, not null.
            return new byte[] {};
        }

        public async Task<byte[]> ReadInternalFlash(CommandTarget target, int blockIndex)
        {
            if (IsConnected)
            {
                return await ReadInternalFlashCommand.Execute(_listener, blockIndex,target);
            }
            return new byte[] { };
        }

        /// <summary>
        /// May return null when no listener is attached.
        /// </summary>
        internal IRemote GetRemote()
        {
            return _listener;
        }

        /// <summary>
        /// Direct interface for the GET BYTE SEQUENCE command based on instrument diagnostics.
        /// </summary>
        /// <param name="target"> specifies which component on the board should listen to the command </param>
        /// <param name="numBytes"> number of bytes to send back (0-125)</param>
        /// <param name="echoBack"> flag to send back bytes payload (if true). Send back only 4 bytes framing and checksum if false. </param>
        /// <param name="value"> initialization value for payload </param>
        /// <param name="sendPadding">padding between beginning of the payload and end of the frame required</param>
        public async Task<GetByteSequenceCommand.ResponseBlock> GetByteSequence(CommandTarget target, int numBytes, bool echoBack, byte value, int sendPadding)
        {
            if (this.IsConnected)
            {
                return await GetByteSequenceCommand.Execute(_listener, numBytes, echoBack, value, sendPadding, target);
            }

            // Null means the device is not connected.
            return null;
        }

        /// <summary>
        /// False when disconnected. Otherwise it returns the command's result.
        /// </summary>
        public async Task<bool> NoOp(CommandTarget target)
        {
            return IsConnected && await NoOpCommand.Execute(_listener, target);
        }

        public async Task<bool> SaveCalibration(CPSEliteCalibrationData calibrationData)
        {
            if (IsConnected)
            {
                byte[] data = calibrationData.ToBytes();
                // Calibration data is stored in external flash block 256, the block that
                // LoadCalibration reads.
                return await WriteExternalFlashCommand.Execute(_listener, 256, data, CommandTarget.Remote);
            }
            return false;
        }

        public async Task<CPSEliteCalibrationData> LoadCalibration()
        {
            // Reads block 256, the block SaveCalibration writes, and parses it into calibration
            // data.
            var data = await ReadExternalFlashCommand.Execute(_listener, 256, CommandTarget.Remote);
            return new CPSEliteCalibrationData(data);
        }

        /// <summary>
        /// Compares the six stored pressure coefficients of each of the BP, AR and TR sensors with
        /// FactoryParams. It returns false, or throws when throwError is set, if any of them
        /// differ, and returns true when all eighteen match.
        /// </summary>
        public bool VerifyPressureCoefficients(CPSEliteCalibrationData calibrationData, bool throwError)
        {
            if (null == calibrationData)
            {
                if (throwError) throw new ArgumentNullException(nameof(calibrationData));
                return false; // put a breakpoint here to debug..
            }

            // All comparisons run without an early exit, so the log names every mismatching
            // coefficient.
            bool bpErrors = false; 
            if (calibrationData.BPData.Coefficients.PressureSensitivity_C1 != this.FactoryParams.BPCoefficients.PressureSensitivity_C1)
            {
                logger.Error("Error: BloodPressure PressureSensitivity_C1 does not match factory calibration value!");
                bpErrors = true;
            }
            if (calibrationData.BPData.Coefficients.PressureOffset_C2 != this.FactoryParams.BPCoefficients.PressureOffset_C2)
            {
                logger.Error("Error: BloodPressure PressureOffset_C2 does not match factory calibration value!");
                bpErrors = true;
            }
            if (calibrationData.BPData.Coefficients.TempSensitivityCoefficient_C3 != this.FactoryParams.BPCoefficients.TempSensitivityCoefficient_C3)
            {
                logger.Error("Error: BloodPressure TempSensitivityCoefficient_C3 does not match factory calibration value!");
                bpErrors = true;
            }
            if (calibrationData.BPData.Coefficients.TempOffsetCoefficient_C4 != this.FactoryParams.BPCoefficients.TempOffsetCoefficient_C4)
            {
                logger.Error("Error: BloodPressure TempOffsetCoefficient_C4 does not match factory calibration value!");
                bpErrors = true;
            }
            if (calibrationData.BPData.Coefficients.ReferenceTemp_C5 != this.FactoryParams.BPCoefficients.ReferenceTemp_C5)
            {
                logger.Error("Error: BloodPressure ReferenceTemp_C5 does not match factory calibration value!");
                bpErrors = true;
            }
            if (calibrationData.BPData.Coefficients.TemperatureSensitivity_C6 != this.FactoryParams.BPCoefficients.TemperatureSensitivity_C6)
            {
                logger.Error("Error: BloodPressure TemperatureSensitivity_C6 does not match factory calibration value!");
                bpErrors = true;
            }

            bool arErrors = false;
            if (calibrationData.ARData.Coefficients.PressureSensitivity_C1 != this.FactoryParams.ARCoefficients.PressureSensitivity_C1)
            {
                logger.Error("Error: AbdominalPressure PressureSensitivity_C1 does not match factory calibration value!");
                arErrors = true;
            }
            if (calibrationData.ARData.Coefficients.PressureOffset_C2 != this.FactoryParams.ARCoefficients.PressureOffset_C2)
            {
                logger.Error("Error: AbdominalPressure PressureOffset_C2 does not match factory calibration value!");
                arErrors = true;
            }
            if (calibrationData.ARData.Coefficients.TempSensitivityCoefficient_C3 != this.FactoryParams.ARCoefficients.TempSensitivityCoefficient_C3)
            {
                logger.Error("Error: AbdominalPressure TempSensitivityCoefficient_C3 does not match factory calibration value!");
                arErrors = true;
            }
            if (calibrationData.ARData.Coefficients.TempOffsetCoefficient_C4 != this.FactoryParams.ARCoefficients.TempOffsetCoefficient_C4)
            {
                logger.Error("Error: AbdominalPressure TempOffsetCoefficient_C4 does not match factory calibration value!");
                arErrors = true;
            }
            if (calibrationData.ARData.Coefficients.ReferenceTemp_C5 != this.FactoryParams.ARCoefficients.ReferenceTemp_C5)
            {
                logger.Error("Error: AbdominalPressure ReferenceTemp_C5 does not match factory calibration value!");
                arErrors = true;
            }
            if (calibrationData.ARData.Coefficients.TemperatureSensitivity_C6 != this.FactoryParams.ARCoefficients.TemperatureSensitivity_C6)
            {
                logger.Error("Error: AbdominalPressure TemperatureSensitivity_C6 does not match factory calibration value!");
                arErrors = true;
            }

            bool trErrors = false;
            if (calibrationData.TRData.Coefficients.PressureSensitivity_C1 != this.FactoryParams.TRCoefficients.PressureSensitivity_C1)
            {
                logger.Error("Error: ThoracicPressure PressureSensitivity_C1 does not match factory calibration value!");
                trErrors = true;
            }
            if (calibrationData.TRData.Coefficients.PressureOffset_C2 != this.FactoryParams.TRCoefficients.PressureOffset_C2)
            {
                logger.Error("Error: ThoracicPressure PressureOffset_C2 does not match factory calibration value!");
                trErrors = true;
            }
            if (calibrationData.TRData.Coefficients.TempSensitivityCoefficient_C3 != this.FactoryParams.TRCoefficients.TempSensitivityCoefficient_C3)
            {
                logger.Error("Error: ThoracicPressure TempSensitivityCoefficient_C3 does not match factory calibration value!");
                trErrors = true;
            }
            if (calibrationData.TRData.Coefficients.TempOffsetCoefficient_C4 != this.FactoryParams.TRCoefficients.TempOffsetCoefficient_C4)
            {
                logger.Error("Error: ThoracicPressure TempOffsetCoefficient_C4 does not match factory calibration value!");
                trErrors = true;
            }
            if (calibrationData.TRData.Coefficients.ReferenceTemp_C5 != this.FactoryParams.TRCoefficients.ReferenceTemp_C5)
            {
                logger.Error("Error: ThoracicPressure ReferenceTemp_C5 does not match factory calibration value!");
                trErrors = true;
            }
            if (calibrationData.TRData.Coefficients.TemperatureSensitivity_C6 != this.FactoryParams.TRCoefficients.TemperatureSensitivity_C6)
            {
                logger.Error("Error: ThoracicPressure TemperatureSensitivity_C6 does not match factory calibration value!");
                trErrors = true;
            }

            // A mismatch in any of the three sensors fails the whole check.
            if (bpErrors || arErrors || trErrors)
            {
                if (throwError)
                    throw new InstrumentFactoryCalibrationException("Instrument requires factory inspection: pressure sensor calibration mismatch detected!",InstrumentFactoryCalibrationException.CalibrationProblem.PressureCoefficientsOutOfRange);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds the directory that holds firmware bundle files. It reads the "firmware" value from
        /// a fixed key in the 32-bit view of HKEY_LOCAL_MACHINE and falls back to fixed subfolders
        /// of CommonApplicationData when the value is missing or empty.
        /// </summary>
        public static String GetFirmwarePath()
        {
            String firmwarePath = "";
            //Check the registry to be sure. This file path will be used to store firmware update bundle files
            using (RegistryKey regKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"Software\Prinonia\CPS\devices\CPSEliteDevice", false))
            {
                // A missing key leaves the path empty, which selects the fallback.
                if (regKey != null)
                {
                    firmwarePath = regKey.GetValue("firmware", "", RegistryValueOptions.None).ToString();
                }

            }
            // An empty path switches to the fallback path under the common application data
            // folder.
            if (firmwarePath == "")
            {
                String commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                firmwarePath = Path.Combine(commonPath, "Prinonia", "CPS", "devices");
                firmwarePath = Path.Combine(firmwarePath, "CPSEliteDevice");
                firmwarePath = Path.Combine(firmwarePath, "firmware");
            }
            return firmwarePath;
        }

        /// <summary>
        /// Returns the versions of all readable .cpfw bundles in the firmware path, newest first.
        /// Duplicates are kept, and a missing directory gives an empty list.
        /// </summary>
        internal static IEnumerable<Version> EnumerateAvailableFirmwareVersions(IFileSystem fileSystem, ILogger iLogger)
        {
            var versions = new List<Version>();
            var path = GetFirmwarePath();
            // Checks the directory through System.IO, but lists and opens files through the
            // injected fileSystem.
            if (Directory.Exists(path))
            {
                var files = fileSystem.EnumerateFiles(path, "*.cpfw");
                foreach (var file in files)
                {
                    try
                    {
                        // FileShare.ReadWrite lets bundles be read while another process has them
                        // open for writing.
                        using (var stream = fileSystem.OpenFile(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            FirmwareBundle fwBundleTemp = FirmwareBundle.Load(stream);
                            versions.Add(fwBundleTemp.Metadata.Version);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A bundle that fails to load is logged and skipped, and the scan goes on.
                        iLogger.Log(LogLevel.Error, "CPSEliteInstrument", "An error occurred while reading firmware information: " + ex.Message);
                    }
                }
            }

            // Comparing vb with va sorts in descending order. For example, 2.1, 1.9 and 1.10 come
            // out as 2.1, 1.10, 1.9.
            versions.Sort((va, vb) => vb.CompareTo(va));

            return versions;
        }

        /// <summary>
        /// Makes a source from each port in detectedRemotes. It first waits for the watchdog to
        /// report ready, polling every 100 ms for about 2 s.
        /// </summary>
        internal static IEnumerable<IPolygraphDeviceSource> EnumerateSources(ILogger iLogger)
        {
            var list = new List<IPolygraphDeviceSource>();

            EnsureWatchdogInitialized();

            logger.Debug("Enumerating CPS Elite polygraph instrument sources (will wait for watchdog to be ready if not ready)");
            var start = tmrFactory.GetTimeUtc();
            // Also waits while the watchdog is still null, because the background thread creates
            // it after EnsureWatchdogInitialized returns.
            while (null == watchdog || !watchdog.IsReady)
            {
                // wait for watchdog thread to initialize
                Thread.Sleep(100);
                // only wait up to 2 seconds
                if ((tmrFactory.GetTimeUtc() - start).TotalMilliseconds > 2000)
                {
                    logger.Error("Watchdog not ready after 2 seconds while enumerating CPS Elite sources.");
                    break;
                }
            }

            // Takes a snapshot of the detected ports under the lock that the watchdog handlers use
            // when they change the set.
            lock (_syncRoot)
            {
                logger.Info("Enumerating CPS Elite polygraph instrument sources: "+ detectedRemotes.Count.ToString() + " detected port(s)");
                foreach (var port in detectedRemotes)
                {
                    // The port name serves as the source's identifier and as its location, which
                    // Connect matches against the watchdog's ports.
                    list.Add(new CPSEliteInstrumentSource(port, "CPS Elite - " + port, port));
                }
            }
            

            return list;
        }

        /// <summary>
        /// Only removes ports. Intersecting with the current port list drops ports that are gone,
        /// and new ports are added only by RemoteDetected.
        /// </summary>
        private static void Watchdog_AvailablePortsChanged(object sender, EventArgs e)
        {
            var remotes = watchdog.GetSerialPorts();
            lock (_syncRoot)
            {
                detectedRemotes.IntersectWith(remotes);
            }
        }

        /// <summary>
        /// Adds a port once a remote answers on it. The HashSet ignores ports it already holds.
        /// </summary>
        private static void Watchdog_RemoteDetected(object sender, RemoteDetectedEventArgs e)
        {
            lock (_syncRoot)
            {
                detectedRemotes.Add(e.PortName);
            }
        }

        /// <summary>
        /// Calls a handler and logs any exception it throws instead of passing it on. An exception
        /// from one handler in a delegate list skips the handlers after it.
        /// </summary>
        protected override void RaiseEvent<T>(EventHandler<T> eventHandler, T eventArgs)
        {
            if (eventHandler != null)
            {
                try
                {
                    eventHandler(this, eventArgs);
                }
                catch (Exception ex)
                {
                    Logger?.LogException(LogLevel.Error, "PolygraphDevice", "Error raising event. This error will be silently ignored. (handler: " + eventHandler.Method, ex);
                }
            }
        }
    }
}
