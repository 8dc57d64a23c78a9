/*
 * Drives a USB HID polygraph instrument. SendCommand builds a CPSCommand on a thread-pool thread
 * and waits up to three seconds while holding SynchRoot; if that wait fails, the device is
 * force-closed and disconnected. Replies arrive in ReadCompleteCallback, which sets the operating
 * mode, issues the next read after each collect report until _stopCollecting is set, and turns
 * status replies into a serial number string. Collecting starts the report count at minus
 * PreRollSampleCount, so the first reports are dropped; report values are read with the static
 * CPSInReport readers and pushed to the requested channel sources and any attached raw recorder.
 * Static helpers find the firmware folder and list the firmware versions named by its files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Microsoft.Win32;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;

using Prinonia.Polygraph.CPS;
using Prinonia.Polygraph.MUSTREVIEW;
using Prinonia.Core.IO;

namespace Prinonia.Polygraph.CPSpro {
    /// <summary>
    /// Provides a Polygraph Device that collects data from a CPSpro polygraph instrument.
    /// Communicates over USB.
    /// </summary>
    public class CPSproDevice : PolygraphDevice, ICPSproDevice, IBasicDataCollection {
        #region Constants
        /// <summary>
        /// Vendor and product IDs passed to Usb.Hid.CreateFromID in Connect to open the instrument.
        /// </summary>
        private const short PRODUCT_ID = 0x07c1;
        private const short VENDOR_ID = 0x11ae;
        #endregion

        #region Fields
        /// <summary>
        /// Captures the digits that end a firmware file name after a run of letters or spaces; for
        /// example, a name "Firmware 215" gives group 1 = "215", which
        /// EnumerateAvailableFirmwareVersions turns into version 2.15.
        /// </summary>
        private static readonly Regex rexVersion = new Regex(@"[a-zA-Z ]+(\d+)$", RegexOptions.Compiled);
        /// <summary>
        /// Second byte of every ConfigureChannels command. ConfigureSamplingRate stores it and
        /// ConfigureChannels resends the stored value, so the map and the rate always travel
        /// together.
        /// </summary>
        private byte _samplingRateFrequency = 1;
        private string _deviceSerialNumber = "";
        private Usb.Hid _device;
        private bool _isTimedout;
        /// <summary>
        /// Last map given to ConfigureChannels; it is resent unchanged when only the sampling rate
        /// changes, and is zero until first set.
        /// </summary>
        private byte _channelMap;
        /// <summary>
        /// Reset before each command is queued and set by the worker in its finally block, so
        /// SendCommand can wait for the write and the read registration to return or throw.
        /// </summary>
        private ManualResetEventSlim _sendEvent = new ManualResetEventSlim(false);
        private PolygraphDeviceOperatingMode _operatingMode = PolygraphDeviceOperatingMode.Unknown;
        /// <summary>
        /// Copy of the channels given to StartCollecting. Each channel's position in this list is
        /// also its slot index in the raw recorder packet.
        /// </summary>
        private List<PhysicalChannelSource> _requestedChannels;
        /// <summary>
        /// Restarted in StartCollecting and again when the pre-roll ends, and stopped in
        /// StopCollecting; DeviceFrequency divides the report count by its elapsed time.
        /// </summary>
        private Stopwatch _deviceFrequencyStopwatch;
        private bool _stopCollecting; //used to stop data collection
        /// <summary>
        /// Set to -PreRollSampleCount when collecting starts, so only reports after the pre-roll
        /// give positive, 1-based sample numbers.
        /// </summary>
        private int _totalReportsReceived; //this is the number of data sets we received from the instrument
        #endregion

        #region Construction
        internal CPSproDevice(IPolygraphDeviceSource source, ILogger logger)
            : base(source, logger) {
            _totalReportsReceived = 0;
            _operatingMode = PolygraphDeviceOperatingMode.Unknown;
            _stopCollecting = false;
            _deviceFrequencyStopwatch = new Stopwatch();
            // With 40, each collection drops its first 40 reports before any data reaches
            // observers.
            PreRollSampleCount = 40;
        }
        #endregion

        #region Overrides

        /// <summary>
        /// True only while a Hid handle is held. Disconnect, including the one after a command
        /// timeout, clears the handle.
        /// </summary>
        public override bool IsConnected {
            get {
                lock (SynchRoot) {
                    Console.WriteLine("CPSpro.IsConnected == {0}", _device != null);
                    return _device != null;
                }
            }
        }

        public override PolygraphDeviceOperatingMode OperatingMode {
            get {
                lock (SynchRoot) {
                    return _operatingMode;
                }
            }
        }


        /// <summary>
        /// Reports per second since the pre-roll ended; for example, 500 reports over 2000 ms gives
        /// 250.0. Returns 0 until more than PreRollSampleCount reports have been counted, or while
        /// the stopwatch shows 0 ms.
        /// </summary>
        public override double DeviceFrequency {
            get {
                lock (SynchRoot) {
                    double pTotalMilliseconds = _deviceFrequencyStopwatch.ElapsedMilliseconds;
                    if (_totalReportsReceived > PreRollSampleCount && pTotalMilliseconds > 0) {
                        return (_totalReportsReceived) * 1000.0 / pTotalMilliseconds;
                    }
                    return 0;
                }
            }
        }

        public override int SampleCount {
            get {
                lock (SynchRoot) {
                    // The count is negative during the pre-roll, which is reported here as 0.
                    return _totalReportsReceived > 0 ? _totalReportsReceived : 0;
                }
            }
        }

        #endregion

        #region Public Members

        public Usb.Hid Hid {
            get {
                lock (SynchRoot) {
                    return _device;
                }
            }
        }

        public override InstrumentFirmwareInfo FirmwareInfo {
            get {
                lock (SynchRoot) {
                    // IsConnected takes SynchRoot again; this works because C# lock is reentrant
                    // on the same thread.
                    if (!IsConnected) {
                        throw new InvalidOperationException("Device version is available only when the deivce is connected.");
                    }
                    return new InstrumentFirmwareInfo(_device.DeviceVersionNumber);
                }
            }
        }

        public override string SerialNumber {
            get {
                lock (SynchRoot) {
                    if (!IsConnected) {
                        throw new InvalidOperationException("Device serial number is available only when the deivce is connected.");
                    }
                    // Filled only when a status reply is parsed in ReadCompleteCallback, so it
                    // stays empty until RequestStatus has been answered.
                    return _deviceSerialNumber;
                }
            }
        }

        /// <summary>
        /// Opens the device only if no handle is held. A failure is logged and gives false instead
        /// of throwing; the returned task is already complete.
        /// </summary>
        public override Task<bool> Connect() {
            lock (SynchRoot) {
                Logger?.Log(LogLevel.Critical, "CPSproDevice", $"[CPSUsb] Connect");

                if (_device == null) {
                    try {
                        _device = Usb.Hid.CreateFromID(VENDOR_ID, PRODUCT_ID);
                    } catch (Exception e) {
                        Logger?.LogException(LogLevel.Warning, "CPSproDevice", "Cannot create device from VID/PID.", e);
                    }
                }

                return Task.FromResult(_device != null);
            }
        }

        /// <summary>
        /// Stops collection first, which sends Stop, and then flushes and closes the handle. Any
        /// exception is swallowed, so the handle is cleared and the mode reset to Unknown in every
        /// case.
        /// </summary>
        public override void Disconnect() {
            lock (SynchRoot) {
                Logger?.Log(LogLevel.Critical, "CPSproDevice", $"[CPSUsb] Disconnect");
                try {
                    // And attempt to flush
                    if (OperatingMode == PolygraphDeviceOperatingMode.Collecting) {
                        StopCollecting();
                    }

                    if (_device != null) {
                        _device.IOStream.Flush();
                        _device.FlushInputBuffers();
                        _device.Close();
                    }
                } catch {
                    //nothing to do
                }

                _device = null;
                _operatingMode = PolygraphDeviceOperatingMode.Unknown;
            }
        }


        /// <summary>
        /// If connecting fails, the method returns without error and sends no Collect command.
        /// </summary>
        public override async Task StartCollecting(IEnumerable<PhysicalChannelSource> requestedChannels) {
            if (!IsConnected) {
                await Connect();
            }

            lock (SynchRoot) {
                if (!IsConnected) { return; }

                // With PreRollSampleCount 40 the count goes from -40 to 0 over the first 40
                // reports, which are not delivered. The 41st report is sample 1.
                _totalReportsReceived = -1 * PreRollSampleCount;

                // This restart is provisional; ReadCompleteCallback restarts the stopwatch again
                // when the count reaches 0.
                _deviceFrequencyStopwatch.Restart();

                // A null argument keeps the list from the previous collection.
                if (requestedChannels != null) {
                    _requestedChannels = new List<PhysicalChannelSource>(requestedChannels);
                }

                _stopCollecting = false;
            }
            // Sent outside the lock; SendCommand takes SynchRoot itself.
            SendCommand(CommandCode.Collect);
        }

        public override Task StopCollecting() {
            lock (SynchRoot) {
                // Returns early if a stop is already pending, so repeated calls send Stop only
                // once until StartCollecting clears the flag.
                if (_stopCollecting) {
                    return Task.CompletedTask;
                }
                _deviceFrequencyStopwatch.Stop();
                // Also ends the read loop in ReadCompleteCallback, which disposes the collect
                // command instead of issuing another read.
                _stopCollecting = true;
            }
            SendCommand(CommandCode.Stop);

            return Task.CompletedTask;
        }

        public override Task RequestStatus() {
            // SendCommand drops Status requests, with a log entry, while the mode is Collecting.
            SendCommand(CommandCode.Status);
            return Task.CompletedTask;
        }

        public override Task ConfigureDigitalOut(byte digitalOut) {
            SendCommand(CommandCode.ConfigureDigitalOut, new[] { digitalOut });

            return Task.CompletedTask;
        }

        public override Task ConfigureChannels(byte channelMap) {
            _channelMap = channelMap;
            // Sends the new map together with the sampling rate stored last.
            SendCommand(CommandCode.ConfigureChannels, new[] { _channelMap, _samplingRateFrequency });

            return Task.CompletedTask;
        }

        public override Task ConfigureSamplingRate(byte samplingRateFlag) {
            _samplingRateFrequency = samplingRateFlag;
            // Uses the ConfigureChannels command code, resending the stored map together with the
            // new rate.
            SendCommand(CommandCode.ConfigureChannels, new[] { _channelMap, _samplingRateFrequency });

            return Task.CompletedTask;
        }

        #endregion

        #region Helper Members

        private void SendCommand(CommandCode code) {
            SendCommand(code, null);
        }

        /// <summary>
        /// Declared async void, so callers get no task and see none of its failures. Connect
        /// returns a completed task, so the await continues at once on the caller's thread.
        /// </summary>
        private async void SendCommand(CommandCode code, byte[] data) {
            if (_device == null) {
                // A failed connection is reported as a receive timeout.
                if (!await Connect()) {
                    OnReceiveTimedout();
                    return;
                }
            }

            lock (SynchRoot) {
                // Checked again inside the lock, because another thread may have disconnected
                // since the first check.
                if (_device == null) { return; }
                if (OperatingMode == PolygraphDeviceOperatingMode.Collecting && code == CommandCode.Status) {
                    Logger?.Log(LogLevel.Critical, "CPSproDevice", "Warning - Attempt to send a Status command during data collection: the command was ignored!");
                    return;
                }

                _sendEvent.Reset();

                // The worker runs Write and Read while this thread holds SynchRoot and blocks on
                // _sendEvent.
                ThreadPool.QueueUserWorkItem(
                    o => {
                        IPolygraphCommand command = null;
                        try {
                            // Cleared for each command, so a timeout from an earlier command does
                            // not trigger the force-close below.
                            _isTimedout = false;

                            //calling ad hoc to the concrete class internals
                            command = new CPSCommand(code, _device, data, Logger);
                            // Write sends the code and optional data. Read registers
                            // ReadCompleteCallback, which handles the reply and any later reports.
                            command.Write();
                            command.Read(ReadCompleteCallback);
                        } catch (Exception e) {
                            Logger?.LogException(
                                LogLevel.Error,
                                "CPSproDevice",
                                $"Error executing CPS command ({code})",
                                e);
                            // The flag makes OnReceiveTimedout fire only once for this failure.
                            if (!_isTimedout) {
                                _isTimedout = true;
                                OnReceiveTimedout();
                            }
                            // Disposed here only on failure; after a successful read,
                            // ReadCompleteCallback disposes the command.
                            command?.Dispose();
                        } finally {
                            // Set even on failure, so the wait below returns early instead of
                            // running the full three seconds.
                            _sendEvent.Set();
                        }
                    });
                //if we don't get the response in a certain amount of time, stop waiting
                if (!_sendEvent.Wait(TimeSpan.FromSeconds(3))) { //3 second timeout
                    // The worker may still be running when this flag is set.
                    _isTimedout = true;
                    OnReceiveTimedout();
                }

                //If we timed out, then (re)force-close the instrument
                if (_isTimedout) {
                    // After this the handle is null, and the next SendCommand reconnects through
                    // Connect.
                    _device.ForceClose();
                    Disconnect();
                }
            }
        }



        /// <summary>
        /// Converts the high-resolution counter to seconds (timestamp divided by
        /// Stopwatch.Frequency); its Ticks are passed to observers as the report timestamp.
        /// </summary>
        private void ReadCompleteCallback(IPolygraphCommand cmd) {
            var pTimestampTimespan =
                TimeSpan.FromSeconds((double)Stopwatch.GetTimestamp() / Stopwatch.Frequency);
            var returnedByte = CommandCode.NoOp;

            returnedByte = cmd.InputCode;

            // A mismatched reply is only logged, and the reply is still handled below.
            if (returnedByte != cmd.OutCode) {
                Console.WriteLine($"CPS I/O Error: Command requested was [{cmd.OutCode}] but instead received response [{returnedByte}]");
                Logger?.Log(LogLevel.Error, "CPSproDevice", $"CPS I/O Error: Command requested was [{cmd.OutCode}] but instead received response [{returnedByte}]");
            }

            if (Logger != null && Logger.CanDebug()) {
                Logger.Debug("CPSproDevice", $"[out: {cmd.OutCode}, in: {returnedByte}]");
                Console.WriteLine("CPS I/O: " + $"[out: {cmd.OutCode}, in: {returnedByte}]");
            }

            // Any reply to a command other than Collect, including Stop, sets Idle, disposes the
            // command and raises completion.
            if (cmd.OutCode != CommandCode.Collect) {
                _operatingMode = PolygraphDeviceOperatingMode.Idle;
                cmd.Dispose();
                OnCommandCompleted(new CommandCompletedEventArgs(cmd));
            } else {
                // Each reply to Collect counts as one report and keeps the mode at Collecting.
                _operatingMode = PolygraphDeviceOperatingMode.Collecting;

                _totalReportsReceived++;

                if (_totalReportsReceived == 0) { //timer starts with the first packet after the pre-roll
                    _deviceFrequencyStopwatch.Restart();
                }
                // COLLECT processing
                if (_totalReportsReceived > 0 && _requestedChannels != null) {
                    if (!(cmd is CPSCommand collectCommand)) {
                        OnErrorOccured(
                            "Invalid collect command was used - expecting CPSCommand..");
                        cmd.Dispose();
                        if (_stopCollecting == false) {
                            _stopCollecting = true;
                        }
                        return;
                    }

                    // The CPSInReport readers below are called with offset 0, so the report layout
                    // starts at index 0 of InReport.
                    var buffer = collectCommand.InReport;

                    ProcessInReportAndNotifyObservers(buffer, _totalReportsReceived, pTimestampTimespan.Ticks);
                    OnDataReceived(new DataReceivedEventArgs(_totalReportsReceived, pTimestampTimespan.Ticks));

                }

                try {
                    if (!_stopCollecting) {
                        // Issuing a new read from inside the callback forms the collection loop;
                        // it runs until _stopCollecting is set.
                        cmd.Read(ReadCompleteCallback);
                    } else {
                        cmd.Dispose();
                        OnCommandCompleted(new CommandCompletedEventArgs(cmd));
                    }
                } catch (TimeoutException e) {
                    Logger?.LogException(
                        LogLevel.Error,
                        "CPSproDevice",
                        $"Timeout on CPS command ({returnedByte})",
                        e);
                    cmd.Dispose();
                    // A read timeout ends collection: it sets the stop flag and raises the receive
                    // timeout only if it has not been raised yet.
                    if (_stopCollecting == false) { 
                        _stopCollecting = true; //force the end collecting once we get the timeout
                        if (_isTimedout == false) {
                            _isTimedout = true;
                            OnReceiveTimedout();
                        }
                    }
                }
            }

            //Process status (this would also be done if the device was in idle)
            if (returnedByte == CommandCode.Status) {
                // Status replies to a Status command have already set the mode to Idle above, so
                // their serial fields are parsed below.
                if (!(cmd is CPSCommand command)) {
                    OnErrorOccured(
                        "Invalid status request command was used - expecting CPSCommand..");
                    cmd.Dispose();
                    if (_stopCollecting == false) {
                        _stopCollecting = true;
                    }
                    return;
                }
                // Bytes 2, 3 and 4 of the status reply hold the firmware version, the status byte
                // and the reboot count.
                int firmwareVersion = command.InReport[2];
                byte statusByte = command.InReport[3];
                byte rebootCount = command.InReport[4];

                if (OperatingMode != PolygraphDeviceOperatingMode.Collecting) {
                    byte boardID = command.InReport[5];
                    byte[] serial = new byte[4];
                    serial[0] = command.InReport[6];
                    serial[1] = command.InReport[7];
                    serial[2] = command.InReport[8];
                    // Big-endian 24-bit value with the top bit of the first byte masked off; for
                    // example, bytes 0x81 0x02 0x03 give 65536 + 512 + 3 = 66051, and because the
                    // top bit was set, no "[*]" is added.
                    var sNum = ((serial[0] & 0x7F) << 16) +
                        (serial[1] << 8) + serial[2];

                    lock (SynchRoot) {
                        // A zero serial leaves the previous serial string unchanged.
                        if (sNum > 0) {
                            _deviceSerialNumber = sNum.ToString();
                            if ((serial[0] & 0x80) == 0) //MSB is flipped for some reason, clear it out, but let anyone else know its an old non-uniquie serial.
                            {
                                _deviceSerialNumber = _deviceSerialNumber + "[*]";
                            }

                            //add in for the MicroProRev numbers using the BoardID during status....
                            if (boardID == 0x80) { //its a MicroPro Rev 1.0
                                _deviceSerialNumber = _deviceSerialNumber + " M10";
                            } else if(boardID == 0x88) { //its a  MicroPro Rev 1.1
                                _deviceSerialNumber = _deviceSerialNumber + " M11";
                                
                            }
                            //other board numbers are ignored...so we do not just say M1 by itself....we need both rev numbers to read back
                        }

                    }

                    byte _mode = command.InReport[9];
                }

                if (Logger?.CanDebug() == true) {
                    Logger.Debug("CPSproDevice", $"Got status: [0x{statusByte:X}] S/N {_deviceSerialNumber}");
                }

                // Raised for every status reply, even while collecting.
                OnStatusReceived(new StatusReceivedEventArgs(new InstrumentFirmwareInfo(firmwareVersion), statusByte, rebootCount));
            }
        }

        /// <summary>
        /// Returns 1.0 if the given bit is set, else 0.0; for a value of 2, bit 1 gives 1 and bit 0
        /// gives 0.
        /// </summary>
        private double GetDigitalValue(uint value, int bit) {
            if ((value & (1 << bit)) != 0) {
                return 1;
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Produces one value per requested channel, in list order. Unknown channel types give 0
        /// but still take a slot, so packet indices stay in line with the channel list.
        /// </summary>
        private void
            ProcessInReportAndNotifyObservers(byte[] inputBuffer, int sampleCount, long timestamp) {
            if (OperatingMode != PolygraphDeviceOperatingMode.Collecting) { return; }

            if (_requestedChannels == null) {
                return;
            }

            RawDataRecorder.DataPointPacket packet = null;
            if (AttachedRawDataRecorder != null) {
                // A new packet is made for each report and is recorded only after every channel
                // value has been set.
                packet = AttachedRawDataRecorder.CreateDataPointPacket(this, _requestedChannels);
            }
            int index = 0;
            foreach (PhysicalChannelSource pcs in _requestedChannels) {
                double value = 0;
                switch (pcs.PhysicalType) {
                case PhysicalChannelType.AR:
                    value = CPSInReport.ARFromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.TR:
                    value = CPSInReport.TRFromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.AM:
                    value = CPSInReport.AMFromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.BP:
                    value = CPSInReport.BPFromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.FC:
                    value = CPSInReport.FCFromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.PL:
                    value = CPSInReport.PLFromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.SC:
                    value = CPSInReport.SCFromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.SR:
                    value = CPSInReport.SRFromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.AUX1:
                    value = CPSInReport.AUX1FromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.AUX2:
                    value = CPSInReport.AUX2FromBytes(inputBuffer, 0);
                    break;
                case PhysicalChannelType.SubjectVoice:
                    // The voice byte holds two flags: bit 1 is read for the subject channel and
                    // bit 0 for the examiner channel.
                    value = GetDigitalValue(CPSInReport.VoiceFromBytes(inputBuffer, 0), 1);
                    break;
                case PhysicalChannelType.ExaminerVoice:
                    value = GetDigitalValue(CPSInReport.VoiceFromBytes(inputBuffer, 0), 0);
                    break;
                default:
                    break;
                }

                if (packet != null) {
                    packet.SetValue(index, value);
                }

                // Each channel source receives its value directly, whether or not a recorder is
                // attached.
                pcs.ExternalAddDataPoint(value);
                index++;
            }

            if (AttachedRawDataRecorder != null) {
                AttachedRawDataRecorder.RecordDataPoint(packet);
            }
        }
        #endregion

        #region Device Source Provider

        /// <summary>
        /// Always returns one fixed source; the device itself is opened by vendor and product ID,
        /// not by this source.
        /// </summary>
        internal static IEnumerable<IPolygraphDeviceSource> EnumerateSources(ILogger logger) {
            return new IPolygraphDeviceSource[] { new DefaultDeviceSource() };
        }

        /// <summary>
        /// Gets the firmware path.
        /// </summary>
        /// <returns></returns>
        public static string GetFirmwarePath() {
            string pFirmwarePath = "";
            // Reads the "firmware" value from the 32-bit registry view of HKLM; a missing key
            // leaves the path empty.
            using (RegistryKey pKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"Software\Prinonia\CPS\devices\CPSproDevice", false)) {
                if (pKey != null) {
                    pFirmwarePath = pKey.GetValue("firmware", "", RegistryValueOptions.None).ToString();
                }
            }

            // Fallback: a devices\CPSproDevice\firmware folder under the common application data
            // folder.
            if (pFirmwarePath == "") {
                pFirmwarePath =
                    Path.Combine(
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                            "Prinonia", "CPS", "devices"),
                        "CPSproDevice");

                pFirmwarePath = Path.Combine(pFirmwarePath, "firmware");
            }

            return pFirmwarePath;
        }


        /// <summary>
        /// Lists the .dld files in the firmware folder. Names that do not match rexVersion are
        /// skipped; for the others the number n becomes Version(n / 100, n % 100). If the folder is
        /// missing, the list is empty.
        /// </summary>
        internal static IEnumerable<Version> EnumerateAvailableFirmwareVersions(
            IFileSystem fileSystem,
            ILogger iLogger) {
            List<Version> pResults = new List<Version>();
            string firmwarePath = GetFirmwarePath();

            // The folder check goes straight to Directory, while the file listing goes through the
            // injected fileSystem.
            if (Directory.Exists(firmwarePath)) {
                foreach (string pFile in fileSystem.EnumerateFiles(firmwarePath, "*.dld")) {
                    var pFileName = Path.GetFileNameWithoutExtension(pFile);
                    var colMatches = rexVersion.Match(pFileName);
                    if (colMatches.Success && colMatches.Groups.Count > 0 &&
                        colMatches.Groups[1].Success) {
                        int pVersionValue = int.Parse(colMatches.Groups[1].Value);
                        Version pFileVersion = new Version(pVersionValue / 100,
                                                      pVersionValue % 100);

                        pResults.Add(pFileVersion);
                    }
                }
            }

            // Sorted newest first by comparing b with a.
            pResults.Sort((va, vb) => vb.CompareTo(va));

            return pResults;
        }

        /// <summary>
        /// Fixed source whose ID, display name and location are all "default".
        /// </summary>
        private class DefaultDeviceSource : IPolygraphDeviceSource {
            #region Construction

            public DefaultDeviceSource() { }

            #endregion

            #region Overrides

            public string ID => "default";

            public string DisplayName => "default";

            public string Location => "default";

            public override string ToString() {
                return DisplayName;
            }

            #endregion
        }
        #endregion

        /// <summary>
        /// A live device cannot rewind or seek, so the rewind and seek calls always return false.
        /// </summary>
        public override bool SupportsRewind { get { return false; } }

        public override bool Rewind() { return false; }

        public override bool SupportsSeek { get { return false; } }

        public override bool Seek(int packetNumber) { return false; }
    }
}
