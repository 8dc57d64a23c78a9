using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Prinonia.Core.IO;
using Prinonia.Polygraph.MUSTREVIEW;

namespace Prinonia.Polygraph.Simulators
{
    /// <summary>
    /// Provides a simulator for a CPS device, which is recorded in the "raw" format by the <see cref="RawDataRecorder"/> class.
    /// </summary>
    /// <seealso cref="Prinonia.Polygraph.PolygraphDevice" />
    public class CPSproSimulator : PolygraphDevice
    {
        /// <summary>
        /// The product identifier
        /// </summary>
        private const Int16 PRODUCT_ID = 1985;

        /// <summary>
        /// The vendor identifier
        /// </summary>
        private const Int16 VENDOR_ID = 4526;


        /// <summary>
        /// The operating mode
        /// </summary>
        private PolygraphDeviceOperatingMode _operatingMode = PolygraphDeviceOperatingMode.Unknown;

        /// <summary>
        /// The is timedout
        /// </summary>
        private bool _isTimedout;

        /// <summary>
        /// The requested channels
        /// </summary>
        private List<PhysicalChannelSource> _requestedChannels;

        /// <summary>
        /// The send event
        /// </summary>
        private System.Threading.ManualResetEvent _sendEvent = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// The is connected
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// The stop collecting
        /// </summary>
        private bool _stopCollecting;

        /// <summary>
        /// The total reports received
        /// </summary>
        private int _totalReportsReceived;

        /// <summary>
        /// The channel map
        /// </summary>
        private byte _channelMap;

        /// <summary>
        /// The device frequency stopwatch
        /// </summary>
        /// <seealso cref="DeviceFrequency"/>
        private System.Diagnostics.Stopwatch _deviceFrequencyStopwatch;

        /// <summary>
        /// The device GUID
        /// </summary>
        private Guid _deviceGUID;

        /// <summary>
        /// The input stream
        /// </summary>
        private Stream _inputStream;

        /// <summary>
        /// The TMR simulate read data
        /// </summary>
        private MultiMediaTimer _tmrSimulateReadData;

        /// <summary>
        /// The collect command driven by the read timer
        /// </summary>
        private CPSproSimulatorCommand _collectCommand;

        /// <summary>
        /// The synch lock information
        /// </summary>
        private string _synchLockInfo = String.Empty;

        /// <summary>
        /// The source channel map
        /// </summary>
        private Dictionary<PhysicalChannelType, Int32> _sourceChannelMap = new Dictionary<PhysicalChannelType, int>();

        /// <summary>
        /// Initializes a new instance of the <see cref="CPSproSimulator"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="logger">The logger.</param>
        internal CPSproSimulator(IPolygraphDeviceSource source, ILogger logger) : base(source, logger)
        {
            this.PreRollSampleCount = 10;
            _totalReportsReceived = 0;

            _operatingMode = PolygraphDeviceOperatingMode.Idle;
            _stopCollecting = false;
            _deviceFrequencyStopwatch = new System.Diagnostics.Stopwatch();
            _deviceGUID = Guid.NewGuid();

            this.FirmwareInfo = new InstrumentFirmwareInfo(new Version(0,1));
        }

        /// <summary>
        /// Gets a value indicating whether the device is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public override bool IsConnected
        {
            get
            {
                Console.WriteLine("Simulator.IsConnected == {0}", _isConnected);
                return _isConnected;
            }
        }

        /// <summary>
        /// Gets the mode of operation of the device.
        /// </summary>
        /// <value>
        /// The operating mode.
        /// </value>
        public override PolygraphDeviceOperatingMode OperatingMode
        {
            get
            {
                return _operatingMode;
            }
        }

        /// <summary>
        /// Gets the device frequency.
        /// </summary>
        /// <value>
        /// The device frequency.
        /// </value>
        public override Double DeviceFrequency
        {
            get
            {
                // Nominal rate returned during pre-roll and before any time has elapsed; it
                // matches the 25 ms period of the read timer (1000 / 25 = 40).
                Double frequency = 40;
                lock (this.SynchRoot)
                {
                    Double elapsedMilis = _deviceFrequencyStopwatch.ElapsedMilliseconds;
                    if (_totalReportsReceived > this.PreRollSampleCount
                        && elapsedMilis > 0)
                    {
                        // The integer product _totalReportsReceived * 1000 is formed before the
                        // division by a double; it overflows past about 2.1 million reports, which
                        // is roughly 14.9 hours at 40 Hz.
                        frequency = _totalReportsReceived * 1000 / elapsedMilis;
                    }
                }
                return frequency;
            }
        }

        /// <summary>
        /// Gets the count of samples that have been received since starting to collect.
        /// </summary>
        /// <value>
        /// The sample count.
        /// </value>
        public override Int32 SampleCount
        {
            get
            {
                lock (this.SynchRoot)
                {
                    // During pre-roll the internal counter is negative, so 0 is reported instead.
                    return _totalReportsReceived > 0 ? _totalReportsReceived : 0; ;
                }
            }
        }

        public Usb.Hid Hid
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the firmware version.
        /// </summary>
        /// <value>
        /// The firmware version.
        /// </value>
        public override InstrumentFirmwareInfo FirmwareInfo { get; }

       

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        public override string SerialNumber
        {
            get
            {
                return "0000-1";
            }
        }

        /// <summary>
        /// Attempts to open a connection to the device.
        /// </summary>
        public override Task<bool> Connect()
        {
            this.Logger?.Log(LogLevel.Trace, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Attempting to connect", _deviceGUID));
            Console.WriteLine(string.Format("[CPSUsb] Simulator/{0}: Attempting to connect (src = {1})", _deviceGUID, this.Source?.Location ?? "NULL"));
            lock (this.SynchRoot)
            {
                _synchLockInfo = "Connect";
                if (!this.IsConnected)
                {
                   
                    String msg = String.Format("[CPSUsb] Simulator/{0}: Device is not already connected --> connecting to source [{1}] .. ", _deviceGUID, this.Source?.DisplayName ?? "-N/A-");
                    if (_inputStream == null && this.Source != null && this.Source.Location != null)
                    {
                        Int32 packetStartOffset = 0;
                        // This first pass reads only the plain-text header lines, which end at the
                        // first empty line, to find HEADER SIZE and CHANNELS. The using block
                        // closes the file before it is reopened for decompression.
                        using (_inputStream = File.Open(this.Source.Location, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            using (StreamReader sr = new StreamReader(_inputStream))
                            {
                                String nextLine = String.Empty;
                                do
                                {
                                    nextLine = sr.ReadLine();
                                    // ReadLine returns null at end of file. A header with no empty
                                    // line therefore throws here instead of ending the loop.
                                    if (nextLine.StartsWith("HEADER SIZE:", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (!Int32.TryParse(nextLine.Substring("HEADER SIZE:".Length).Trim(), out packetStartOffset))
                                        {
                                            // -1 marks an unparsable HEADER SIZE; the seek below
                                            // then falls back to offset 224. A missing HEADER SIZE
                                            // line leaves the offset at 0.
                                            packetStartOffset = -1;
                                        }
                                    }
                                    else if (nextLine.StartsWith("CHANNELS:", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        String[] channels = nextLine.Substring("CHANNELS:".Length).Trim().Split(',');
                                        _sourceChannelMap = new Dictionary<PhysicalChannelType, int>();
                                        for (Int32 i = 0; i < channels.Length; i++)
                                        {
                                            // Maps each channel type to its column index in the
                                            // recorded packets, in the order they are listed.
                                            // Dictionary.Add throws if the same type appears
                                            // twice.
                                            _sourceChannelMap.Add(RawDataRecorder.PhysicalTypeFromChannelDescriptor(channels[i].Trim()), i);
                                        }
                                    }
                                }
                                while (nextLine != String.Empty);
                                sr.Close();
                            }
                        }

                        // The file is opened a second time, positioned just past the text header,
                        // and wrapped in a GZip decompressor. From here on _inputStream is the
                        // compressed packet body, and closing it closes the file.
                        var gz = File.Open(this.Source.Location, FileMode.Open, FileAccess.Read, FileShare.Read);
                        gz.Seek((packetStartOffset != -1 ? packetStartOffset : 224), SeekOrigin.Begin);
                        var newStream = new GZipStream(gz, CompressionMode.Decompress);
                        _inputStream = newStream;
                    }
                    _isConnected = _inputStream != null;
                    msg += _isConnected ? " (connected)" : " (not connected)";
                    Console.WriteLine(msg);

                    if (this.Logger != null)
                    {
                        this.Logger.Log(_isConnected ? LogLevel.Debug : LogLevel.Trace, "CPSproSimulator", msg);
                    }

                }

                else
                {
                    this.Logger?.Log(LogLevel.Debug, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Device already connected --> No need to do anything.", _deviceGUID));
                }

                _synchLockInfo = "--";
            }
            return Task.FromResult(_isConnected);
        }

        /// <summary>
        /// Closes the connection to the device.
        /// </summary>
        public override void Disconnect()
        {
            // Stopped before SynchRoot is taken, because StopCollecting disposes the read timer.
            if (this.OperatingMode == PolygraphDeviceOperatingMode.Collecting)
            {
                this.StopCollecting();
            }
            lock (this.SynchRoot)
            {
                _synchLockInfo = "Disconnect";
                this.Logger?.Log(LogLevel.Trace, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Disconnect", _deviceGUID));
                try
                {
                    if (this.IsConnected)
                    {
                        _inputStream?.Close();
                        _inputStream = null;
                        _isConnected = false;
                    }
                }
                catch
                {
                }
                _synchLockInfo = "--";
            }
        }

        /// <summary>
        /// Starts the collecting.
        /// </summary>
        /// <param name="requestedChannels">The requested channels.</param>
        public override async Task StartCollecting(IEnumerable<PhysicalChannelSource> requestedChannels)
        {
            if (!this.IsConnected)
            {
                if (await this.Connect() == false)
                {
                    return;
                }
            }

            lock (this.SynchRoot)
            {
                this._synchLockInfo = "StartCollecting";
                if (this.IsConnected == false)
                {
                    return;
                }
                // The counter starts at minus PreRollSampleCount so that the first ten timer ticks
                // are discarded as pre-roll; with 10 it runs from -10 up to 0, and the stopwatch
                // is restarted again when it reaches 0.
                _totalReportsReceived = -1 * this.PreRollSampleCount;
                _deviceFrequencyStopwatch.Restart();
                if (requestedChannels != null)
                {
                    _requestedChannels = new List<PhysicalChannelSource>(requestedChannels);
                }
                _stopCollecting = false;

                // Raises the system timer resolution to 1 ms so the 25 ms period is kept closely.
                // Each call must be paired with TimeEndPeriod, which StopCollecting makes only
                // when a timer exists.
                Native.Multimedia.TimeBeginPeriod(1);

                this._synchLockInfo = "--";
            }

            await this.SendCommand(CommandCode.Collect);
        }


        /// <summary>
        /// Stops the collecting.
        /// </summary>
        public override Task StopCollecting()
        {
            MultiMediaTimer releasedTimer = null;
            Boolean alreadyStopped = false;
            lock (this.SynchRoot)
            {
                _synchLockInfo = "StopCollecting";
                if (_tmrSimulateReadData != null)
                {
                    // Ends the 1 ms resolution request made in StartCollecting. It runs only when
                    // a timer was created, so a stop without a matching Collect tick leaves the
                    // count unbalanced.
                    Native.Multimedia.TimeEndPeriod(1);
                    releasedTimer = _tmrSimulateReadData;
                    _tmrSimulateReadData = null;
                }

                // A second stop returns below without sending Stop again. The timer is still
                // released below, because a tick may have recreated it in the meantime.
                if (_stopCollecting)
                {
                    alreadyStopped = true;
                }
                else
                {
                    _deviceFrequencyStopwatch.Stop();
                    _stopCollecting = true;
                }
                _synchLockInfo = "--";
            }

            // The timer is disposed outside SynchRoot, because a running tick holds the timer
            // lock while it waits for SynchRoot. No tick runs afterwards, so the Collect command
            // is completed here.
            if (releasedTimer != null)
            {
                releasedTimer.Dispose();
                _collectCommand?.Dispose();
            }
            if (alreadyStopped)
            {
                return Task.CompletedTask;
            }
            return this.SendCommand(CommandCode.Stop);
        }

        /// <summary>
        /// Requests the status.
        /// </summary>
        public override Task RequestStatus()
        {
            return this.SendCommand(CommandCode.Status);
        }

        /// <summary>
        /// Configures the digital out.
        /// </summary>
        /// <param name="digitalOut">The digital out.</param>
        public override Task ConfigureDigitalOut(Byte digitalOut)
        {
            return this.SendCommand(CommandCode.ConfigureDigitalOut, new byte[1] { digitalOut });
        }

        /// <summary>
        /// Configures the channels.
        /// </summary>
        /// <param name="channelMap">The channel map.</param>
        public override Task ConfigureChannels(byte channelMap)
        {
            // The map is kept so that ConfigureSamplingRate can resend it.
            _channelMap = channelMap;
            return this.SendCommand(CommandCode.ConfigureChannels, new byte[2] { _channelMap, 1 });
        }

        /// <summary>
        /// Configures the sampling rate.
        /// </summary>
        /// <param name="samplingRateFlag">The sampling rate flag.</param>
        public override Task ConfigureSamplingRate(byte samplingRateFlag)
        {
            // The sampling rate flag is not used; the call only sends the current channel map
            // again under the ConfigureChannels code.
            return this.SendCommand(CommandCode.ConfigureChannels, new byte[2] { _channelMap, 1 });
        }

        /// <summary>
        /// Sends the command.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <returns></returns>
        private Task SendCommand(CommandCode code)
        {
            return this.SendCommand(code, null);
        }

        /// <summary>
        /// Sends the command.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="data">The data.</param>
        private async Task SendCommand(CommandCode code, Byte[] data)
        {
            if (this.IsConnected == false)
            {
                bool result = await this.Connect();

                if (result == false)
                {
                    this.OnReceiveTimedout();
                    return;
                }
            }

            lock (this.SynchRoot)
            {
                _synchLockInfo = "SendCommand - Part I";
                if (this.IsConnected == false)
                {
                    return;
                }
                _synchLockInfo = "--";
            }
            // The event is reset before queuing so that WaitOne below blocks until SendCommandCore
            // has run. SendCommandCore sets it in its finally block on success and on failure
            // alike.
            _sendEvent.Reset();
            var tcs = new TaskCompletionSource<Boolean>();
            CPSproSimulatorCommand cmd = new CPSproSimulatorCommand(code, tcs, this.Logger);


            System.Threading.ThreadPool.QueueUserWorkItem(this.SendCommandCore, cmd);

            // The caller waits for the work item to finish, so that a time-out flagged there is
            // seen in the block below. The wait is synchronous and blocks the calling thread.
            _sendEvent.WaitOne();


            lock (this.SynchRoot)
            {
                _synchLockInfo = "SendCommand - Part II";
                if (_isTimedout)
                {
                    this.Disconnect();
                }
                _synchLockInfo = "--";
            }

            // Completes when the command is disposed, which sets the result on tcs. For Collect
            // this happens only once collection finishes, so awaiting StartCollecting lasts for
            // the whole replay.
            await tcs.Task;
        }

        /// <summary>
        /// Sends the command core.
        /// </summary>
        /// <param name="state">The state.</param>
        private void SendCommandCore(Object state)
        {
            CPSproSimulatorCommand cmd = (CPSproSimulatorCommand)state;
            try
            {
                // _isTimedout is written from the thread pool without a lock. SendCommand reads it
                // only after _sendEvent is signalled.
                _isTimedout = false;
                cmd.Write();

                if (cmd.OutCode == CommandCode.Collect)
                {
                    if (_tmrSimulateReadData == null)
                    {
                        // A periodic 25 ms multimedia timer drives the replay, giving one packet
                        // per tick at about 40 Hz. The command is passed as state, so each tick
                        // calls Read on the same command. The null check keeps a repeated Collect
                        // from starting a second timer.
                        _collectCommand = cmd;
                        _tmrSimulateReadData = new MultiMediaTimer(25, DoDelayedRead, cmd);
                    }
                }
                else
                {
                    cmd.Read((Command) => { ReadCompleteCallback(Command); });
                }
            }
            catch (Exception ex)
            {
                this.Logger?.LogException(LogLevel.Error, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Error executing command {1}", _deviceGUID, cmd?.OutCode ?? CommandCode.NoOp), ex);
                // The flag keeps OnReceiveTimedout from firing twice for one failure. The command
                // is disposed so the awaiting SendCommand does not hang.
                if (_isTimedout == false)
                {
                    _isTimedout = true;
                    this.OnReceiveTimedout();
                }
                cmd?.Dispose();
            }
            finally
            {
                _sendEvent.Set();
            }
        }

        /// <summary>
        /// Does the delayed read.
        /// </summary>
        /// <param name="o">The o.</param>
        private  void DoDelayedRead(Object o)
        {
            var cmd = o as IPolygraphCommand;
            // A tick whose state is not a command stops the timer. Under SynchRoot it disposes the
            // timer and clears the field.
            if (cmd == null)
            {
                lock (this.SynchRoot)
                {
                    _synchLockInfo = "DoDelayedRead";
                    if (_tmrSimulateReadData != null)
                    {
                        _tmrSimulateReadData.Dispose();
                        _tmrSimulateReadData = null;
                    }
                    _synchLockInfo = "--";
                }
            }
            else
            {
                cmd.Read((Command) => { ReadCompleteCallback(Command); });
            }
        }

        /// <summary>
        /// Reads the complete callback.
        /// </summary>
        /// <param name="cmd">The command.</param>
        private void ReadCompleteCallback(IPolygraphCommand cmd)
        {
            TimeSpan ts = TimeSpan.FromSeconds(System.Diagnostics.Stopwatch.GetTimestamp() / (double)System.Diagnostics.Stopwatch.Frequency);
            CommandCode inpCode = cmd.InputCode;
            // The mode is set to Idle before the branch, so every command other than Collect
            // leaves the device Idle. Collect sets it back to Collecting inside the lock on each
            // tick.
            _operatingMode = PolygraphDeviceOperatingMode.Idle;

            try
            {
                if (cmd.OutCode != CommandCode.Collect)
                {
                    cmd.Dispose();
                    this.OnCommandCompleted(new CommandCompletedEventArgs(cmd));
                }
                else
                {
                    Boolean isCompletingCollection = false;
                    lock (this.SynchRoot)
                    {
                        _synchLockInfo = "ReadCompleteCallback";
                        _operatingMode = PolygraphDeviceOperatingMode.Collecting;
                        _totalReportsReceived++;

                        // Restart timing exactly when pre-roll ends, so the frequency is computed
                        // only over real reports. For example, 400 reports over 10000 ms gives 400
                        // * 1000 / 10000 = 40 Hz.
                        if (_totalReportsReceived == 0)
                        {
                            _deviceFrequencyStopwatch.Restart();
                        }

                        if (_totalReportsReceived > 0 && _requestedChannels != null)
                        {
                            ProcessInReportAndNotifyObservers(this._inputStream, _totalReportsReceived, ts.Ticks);
                        }

                        // Once a stop is requested, the tick that notices it disposes the timer
                        // and the command. Disposing the command completes the task awaited by the
                        // Collect SendCommand.
                        if (_stopCollecting == true)
                        {
                            try
                            {
                                if (_tmrSimulateReadData != null)
                                {
                                    _tmrSimulateReadData.Dispose();
                                    _tmrSimulateReadData = null;
                                }
                                isCompletingCollection = true;
                            }
                            catch
                            {
                            }
                            finally
                            {
                                try
                                {
                                    cmd?.Dispose();
                                }
                                catch
                                { }

                                

                                _stopCollecting = true;
                            }
                        }

                        _synchLockInfo = "--";
                    }

                    // On a normal tick observers get the running report count. During pre-roll
                    // that count is zero or negative, and no data was read for it.
                    if (_stopCollecting == false && _isTimedout == false)
                    {
                        OnDataReceived(new DataReceivedEventArgs(_totalReportsReceived, ts.Ticks));
                    }
                    else if (isCompletingCollection == true)
                    {
                        OnCommandCompleted(new CommandCompletedEventArgs(cmd));
                    }
                    else if (_isTimedout == false)
                    {
                        _isTimedout = true;
                        this.OnReceiveTimedout();
                    }
                }

                // InputCode equals OutCode for simulated commands, so a Status request is answered
                // with the fixed firmware info and zero values.
                if (inpCode == CommandCode.Status)
                {
                    OnStatusReceived(new MUSTREVIEW.StatusReceivedEventArgs(this.FirmwareInfo, 0, 0));
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Gets the digital value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="bit">The bit.</param>
        private Double GetDigitalValue(UInt32 value, Int32 bit)
        {
            if ((value & ((UInt32)0x01 << bit)) != 0)
            {
                return 1.0;
            }
            else
            {
                return 0.0;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device supports rewinding to the beginning of the data stream.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance [supports rewind]; otherwise, <c>false</c>.
        /// </value>
        public override Boolean SupportsRewind
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Attempts to rewind the device to the beginning of the source stream.
        /// </summary>
        /// <returns>
        /// <c>true</c> if rewind succeeds, otherwise <c>false</c>.
        /// </returns>
        public override Boolean Rewind()
        {
            this.Logger?.Log(LogLevel.Trace, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Rewinding..", _deviceGUID));
            lock (this.SynchRoot)
            {
                _synchLockInfo = "rewind";

                if (!this.IsConnected)
                {
                    // When not connected, Connect already opens the stream at the first packet, so
                    // nothing more needs resetting. Its Task result is ignored, which is fine only
                    // because it completes synchronously.
                    Connect();
                }
                else
                {
                    this.Logger?.Log(LogLevel.Debug, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Device was already connected --> resetting streams to rewind", _deviceGUID));
                    if (_inputStream != null)
                    {
                        try { _inputStream.Close(); }
                        catch { }
                    }
                    Int32 packetStartOffset = 0;
                    // This rereads the same header as Connect, so that the decompressor can be
                    // rebuilt from the start of the packet data; GZipStream cannot seek backwards.
                    // CHANNELS is not reparsed here, so _sourceChannelMap keeps the mapping from
                    // Connect.
                    using (_inputStream = File.Open(this.Source.Location, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(_inputStream))
                        {
                            String nextLine = String.Empty;
                            do
                            {
                                nextLine = sr.ReadLine();
                                if (nextLine.StartsWith("HEADER SIZE:", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!Int32.TryParse(nextLine.Substring("HEADER SIZE:".Length).Trim(), out packetStartOffset))
                                    {
                                        packetStartOffset = -1;
                                    }
                                }
                            }
                            while (nextLine != string.Empty);
                            sr.Close();
                        }
                    }

                    var gz = File.Open(this.Source.Location, FileMode.Open, FileAccess.Read, FileShare.Read);
                    gz.Seek((packetStartOffset != -1 ? packetStartOffset : 224), SeekOrigin.Begin);
                    Stream newStream = new GZipStream(gz, CompressionMode.Decompress);
                    _inputStream = newStream;

                    _isConnected = _inputStream != null;
                }

                this.Logger?.Log(LogLevel.Debug, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Device was successfully rewound", _deviceGUID));
                _synchLockInfo = "--";
                return _isConnected;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device supports seeking to an arbitrary location in the data stream.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance [supports seek]; otherwise, <c>false</c>.
        /// </value>
        public override Boolean SupportsSeek
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Attempts to seek the device to an arbitrary location in the source stream;
        /// the <paramref name="packetNumber"/> parameter indicates the destination location.
        /// </summary>
        /// <param name="packetNumber"> Packet number in the source stream to seek to (integer, greater-than or equal to zero).</param>
        /// <returns>
        /// <c>true</c> if seek succeeds, otherwise <c>false</c>.
        /// </returns>
        public override Boolean Seek(Int32 packetNumber)
        {
            this.Logger?.Log(LogLevel.Trace, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Seeking..", _deviceGUID));
            lock (this.SynchRoot)
            {
                _synchLockInfo = "rewind";

                if (!this.IsConnected)
                {
                    // If the device was not connected, it connects first and then seeks again on
                    // the open stream when packetNumber is past packet 0.
                    Connect();
                    if (_isConnected && packetNumber > 0)
                    {
                        return Seek(packetNumber);
                    }
                }
                else
                {
                    this.Logger?.Log(LogLevel.Debug, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Device was already connected --> resetting streams to begin seeking", _deviceGUID));
                    if (_inputStream != null)
                    {
                        try { _inputStream.Close(); }
                        catch { }
                    }
                    Int32 packetStartOffset = 0;
                    using (_inputStream = File.Open(this.Source.Location, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        using (StreamReader sr = new StreamReader(_inputStream))
                        {
                            String nextLine = String.Empty;
                            do
                            {
                                nextLine = sr.ReadLine();
                                if (nextLine.StartsWith("HEADER SIZE:", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!Int32.TryParse(nextLine.Substring("HEADER SIZE:".Length).Trim(), out packetStartOffset))
                                    {
                                        packetStartOffset = -1;
                                    }
                                }
                            }
                            while (nextLine != string.Empty);
                            sr.Close();
                        }
                    }

                    var gz = File.Open(this.Source.Location, FileMode.Open, FileAccess.Read, FileShare.Read);
                    gz.Seek((packetStartOffset != -1 ? packetStartOffset : 224), SeekOrigin.Begin);
                    Stream newStream = new GZipStream(gz, CompressionMode.Decompress);
                    _inputStream = newStream;

                    // A compressed stream cannot jump to a packet, so seeking decodes and discards
                    // packetNumber packets one at a time. The cost grows with the target position.
                    while (packetNumber > 0)
                    {
                        RawDataRecorder.DataPointPacket p = null;
                        try
                        {
                            p = RawDataRecorder.DataPointPacket.Deserialize(_inputStream, _sourceChannelMap.Count);
                        }
                        catch { p = null; }

                        packetNumber--;

                        // Running past the end of the data drops the stream and leaves the device
                        // disconnected. Seek then returns false and does not stay at the last
                        // packet.
                        if (p == null)
                        {
                            _inputStream.Close();
                            _inputStream = null;
                            this.Logger?.Log(LogLevel.Warning, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Attempted to seek past the end of file (prevented)", _deviceGUID));
                            break;
                        }
                    }
                    _isConnected = _inputStream != null;
                }

                if (_isConnected)
                {
                    this.Logger?.Log(LogLevel.Debug, "CPSproSimulator", string.Format("[CPSUsb] Simulator/{0}: Seek successfull", _deviceGUID));
                }
                _synchLockInfo = "--";
                return _isConnected;
            }
        }

        /// <summary>
        /// Processes the in report and notifies observers.
        /// </summary>
        /// <param name="stream">The source stream.</param>
        /// <param name="sampleIndex">Index of the sample.</param>
        /// <param name="timestamp">The timestamp.</param>
        private void ProcessInReportAndNotifyObservers(Stream stream, Int32 sampleIndex, Int64 timestamp)
        {
            if (_operatingMode != PolygraphDeviceOperatingMode.Collecting)
            {
                return;
            }

            if (_requestedChannels == null)
            {
                return;
            }

            RawDataRecorder.DataPointPacket p = null;
            try { p = RawDataRecorder.DataPointPacket.Deserialize(stream, _sourceChannelMap.Count); }
            catch { p = null; }

            // At the end of the recording the replay loops: it rewinds and reads the first packet
            // again. Collection stops and disconnects only if that second read fails too.
            if (p == null)
            {
                // Rewind takes SynchRoot again, which is allowed because the caller already holds
                // it and Monitor locks can be re-entered by the same thread.
                Rewind();
                try
                {
                    stream = this._inputStream;
                    p = RawDataRecorder.DataPointPacket.Deserialize(stream, _sourceChannelMap.Count);
                }
                catch { p = null; }
            }

            if (p != null)
            {
                RawDataRecorder.DataPointPacket packet = null;
                if (this.AttachedRawDataRecorder != null)
                {
                    // The recorder packet is built with the requested channels' order, so
                    // SetValue(i) uses the index in _requestedChannels, not the source column.
                    packet = this.AttachedRawDataRecorder.CreateDataPointPacket(this, _requestedChannels);
                }

                for (Int32 i = 0; i < _requestedChannels.Count; i++)
                {
                    PhysicalChannelSource src = _requestedChannels.ElementAt(i);
                    Double value = 0;
                    // Requested channels that are absent from the recording are filled with 0.0,
                    // so the recorder and every source still get exactly one value per tick.
                    if (_sourceChannelMap.ContainsKey(src.PhysicalType))
                    {
                        value = p.GetValue(_sourceChannelMap[src.PhysicalType]);
                    }
                    else
                    {
                        value = 0.0;
                    }

                    if (packet != null)
                    {
                        packet.SetValue(i, value);
                    }

                    src.ExternalAddDataPoint(value);
                }

                if (this.AttachedRawDataRecorder != null)
                {
                    this.AttachedRawDataRecorder.RecordDataPoint(packet);
                }
            }
            else
            {
                StopCollecting();
                Disconnect();
            }
        }

        /// <summary>
        /// Enumerates the available firmware versions.
        /// </summary>
        /// <returns></returns>
        static internal IEnumerable<Version> EnumerateAvailableFirmwareVersions(IFileSystem fileSystem, ILogger iLogger)
        {
            return new Version[0];
        }

        /// <summary>
        /// Enumerates the sources.
        /// </summary>
        /// <returns></returns>
        static internal IEnumerable<IPolygraphDeviceSource> EnumerateSources(ILogger iLogger)
        {
            // Recordings are the *.cpsraw files in this common application data folder.
            // Directory.EnumerateFiles throws if the folder does not exist.
            String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prinonia", "CPS", "devices", "CPSproSimulator", "sources");
            List<IPolygraphDeviceSource> list = new List<IPolygraphDeviceSource>();

            foreach (var item in Directory.EnumerateFiles(path, "*.cpsraw"))
            {
                String displayName = null;
                try
                {
                    using (var readr = new StreamReader(item))
                    {
                        while (!readr.EndOfStream)
                        {
                            String nextLine = readr.ReadLine();
                            // The display name is looked up only in the header, which ends at the
                            // first blank line. A file without NAME is listed as "Unnamed".
                            if (String.IsNullOrEmpty(nextLine.Trim()))
                            {
                                break;
                            }
                            else if (nextLine.StartsWith("NAME:", StringComparison.InvariantCultureIgnoreCase))
                            {
                                displayName = nextLine.Substring("NAME:".Length).Trim();
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    iLogger.Log(LogLevel.Warning, "CPSproSimulator", "An error occurred while reading the source raw file: " + item);
                }

                // Files whose header could not be read are still listed; their path serves as both
                // ID and location.
                list.Add(new SimulatorSource(item, displayName ?? "Unnamed", item));
            }

            return list.ToArray();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <seealso cref="System.IDisposable" />
        private class MultiMediaTimer : IDisposable
        {
            /// <summary>
            /// 
            /// </summary>
            private const uint TIME_CALLBACK_FUNCTION = (0x0000);

            /// <summary>
            /// defines callback is an event (SetEvent under win32)
            /// </summary>
            private const UInt32 TIME_CALLBACK_EVENT_SET = (0x0010);

            /// <summary>
            /// defines callback is an event (PulseEvent under win32)
            /// </summary>
            private const UInt32 TIME_CALLBACK_EVENT_PULSE = (0x0020);

            /// <summary>
            /// 
            /// </summary>
            private const UInt32 TIME_KILL_SYNCHRONOUS = (0x0100);

            /// <summary>
            /// program only once
            /// </summary>
            private const UInt32 TIME_ONESHOT = (0x0000);
            /// <summary>
            /// program continuously
            /// </summary>
            private const UInt32 TIME_PERIODIC = (0x0001);


            /// <summary>
            /// Timer Call back information to be passed to delegate
            /// </summary>
            /// <remarks>Call back function information</remarks>
            private UInt32 _context;

            /// <summary>
            /// Timer device ID
            /// </summary>
            private UInt32 _timerID;

            /// <summary>
            /// Timer event handler
            /// </summary>
            private TimerCallback _tickEvent;

            /// <summary>
            /// Timer event handler as delegate
            /// </summary>
            private Native.Multimedia.TimerEventHandler _timerDelegate;

            /// <summary>
            /// 
            /// </summary>
            private Object _synchObject = new object();

            /// <summary>
            /// 
            /// </summary>
            private Object _state;

            /// <summary>
            /// 
            /// </summary>
            private volatile bool _isDisposed = false;
            /// <summary>
            /// 
            /// </summary>
            /// <param name="msDelay"></param>
            /// <param name="msResolution"></param>
            /// <param name="handler"></param>
            /// <param name="userCtx"></param>
            /// <param name="eventType"></param>
            /// <returns></returns>
            private static uint timeSetEvent(uint msDelay, uint msResolution, Native.Multimedia.TimerEventHandler handler,
                                                     ref uint userCtx, uint eventType) => Native.Multimedia.TimeSetEvent(msDelay, msResolution, handler, ref userCtx, eventType);

            /// <summary>
            /// Remove timer function
            /// </summary>
            private static void timeKillEvent(uint uTimerID) => Native.Multimedia.TimeKillEvent(uTimerID);

            /// <summary>
            /// Constructs a new timer object and starts it
            /// </summary>
            /// <param name="msDelay">
            /// Event delay in Milliseconds
            /// </param>
            /// <param name="handler">
            /// Event handler called by windows 
            /// </param>
            public MultiMediaTimer(Int32 msDelay, TimerCallback handler, Object state)
            {
                _tickEvent = handler;
                _timerDelegate = new Native.Multimedia.TimerEventHandler(Tick);

                // Resolution 0 asks for the finest timing available. The delegate is held in a
                // field so that the garbage collector cannot collect it while native code still
                // calls it.
                _timerID = timeSetEvent((uint)msDelay, 0, _timerDelegate, ref _context, TIME_PERIODIC);

                this._state = state;
            }

            /// <summary>
            /// Internal win32 timer handler
            /// </summary>
            /// <param name="id"></param>
            /// <param name="msg"></param>
            /// <param name="userCtx"></param>
            /// <param name="rsv1"></param>
            /// <param name="rsv2"></param>
            private void Tick(uint id, uint msg, ref uint userCtx, uint rsv1, uint rsv2)
            {
                lock (_synchObject)
                {
                    // The id check drops callbacks from a timer that has already been killed. The
                    // lock serialises ticks with Dispose, so no tick runs after _tickEvent is
                    // cleared.
                    if ((id == _timerID) && (_tickEvent != null))
                    {
                        try
                        {
                            // Exceptions from the handler are swallowed, because an exception
                            // escaping a native winmm callback thread would end the process.
                            _tickEvent(this._state);
                        }
                        catch
                        { }
                    }
                }
            }

            /// <summary>
            /// 
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// 
            /// </summary>
            protected void Dispose(bool disposing)
            {
                // The finalizer path must not take the lock or touch managed handlers; it only
                // kills the native timer.
                if (!disposing)
                {
                    if (_timerID != 0)
                    {
                        timeKillEvent(_timerID);
                        _timerID = 0;
                    }
                    _isDisposed = true;
                    return;
                }

                lock (_synchObject)
                {
                    if (!_isDisposed)
                    {
                        //free managed resources
                        if (_timerID != 0)
                        {
                            timeKillEvent(_timerID);
                            _timerID = 0;
                        }
                        this._tickEvent = null;
                        _isDisposed = true;
                    }
                }
            }

            /// <summary>
            /// 
            /// </summary>
            ~MultiMediaTimer()
            {
                Dispose(false);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <seealso cref="Prinonia.Polygraph.IPolygraphDeviceSource" />
        private class SimulatorSource : IPolygraphDeviceSource
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="SimulatorSource"/> class.
            /// </summary>
            /// <param name="id">The identifier.</param>
            /// <param name="displayName">The display name.</param>
            /// <param name="location">The location.</param>
            public SimulatorSource(string id, string displayName, string location)
            {
                this.ID = id;
                this.DisplayName = displayName;
                this.Location = location;
            }

            /// <summary>
            /// Gets the ID.
            /// </summary>
            /// <value>
            /// The ID.
            /// </value>
            public String ID
            {
                get; private set;
            }

            /// <summary>
            /// Gets the display name.
            /// </summary>
            /// <value>
            /// The display name.
            /// </value>
            public String DisplayName
            {
                get; private set;
            }

            /// <summary>
            /// Gets the location.
            /// </summary>
            /// <value>
            /// The location.
            /// </value>
            public String Location
            {
                get; private set;
            }

            /// <summary>
            /// Returns a <see cref="System.String" /> that represents this instance.
            /// </summary>
            /// <returns>
            /// A <see cref="System.String" /> that represents this instance.
            /// </returns>
            public override String ToString()
            {
                return "{ID=" + this.ID + "; " + "Location=" + this.Location + "; " + "Display=" + this.DisplayName + "}";
            }
        }
    }

    /// <summary>
    /// A simulated command for the CPS simulator device.
    /// </summary>
    /// <seealso cref="Prinonia.Polygraph.IPolygraphCommand" />
    /// <seealso cref="System.IDisposable" />
    internal class CPSproSimulatorCommand : IPolygraphCommand, IDisposable
    {

        /// <summary>
        /// The logger
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// The task completion source signalled when the command is disposed
        /// </summary>
        private TaskCompletionSource<Boolean> _tcs;

        /// <summary>
        /// Initializes a new instance of the <see cref="CPSproSimulatorCommand"/> class.
        /// </summary>
        /// <param name="code">The code.</param>
        /// <param name="tcs">The TCS.</param>
        /// <param name="logger">The logger.</param>
        public CPSproSimulatorCommand(CommandCode code, TaskCompletionSource<Boolean> tcs, ILogger logger)
        {
            this._logger = logger;
            this.OutCode = code;
            _tcs = tcs;
        }

        /// <summary>
        /// Gets the outbound command code.
        /// </summary>
        /// <value>
        /// The out code.
        /// </value>
        public CommandCode OutCode { get; private set; }

        /// <summary>
        /// Gets the inbound command code.
        /// </summary>
        /// <value>
        /// The input code.
        /// </value>
        public CommandCode InputCode
        {
            get
            {
                return this.OutCode;
            }
        }

        /// <summary>
        /// Sends the command to the device.
        /// </summary>
        public void Write()
        {
        }

        /// <summary>
        /// Reads the response from the device; invokes the <paramref name="callback"/> when a response is received.
        /// </summary>
        /// <param name="callback">The callback.</param>
        public void Read(ICommandReadCallback callback)
        {

            // Simulated reads complete at once on the calling thread. For Collect, this means the
            // timer thread runs ReadCompleteCallback.
            callback(this);
        }

        /// <summary>
        /// 
        /// </summary>
        public void Dispose()
        {
            // TrySetResult is used because Collect commands may be disposed more than once.
            _tcs.TrySetResult(true);
        }
    }
}
