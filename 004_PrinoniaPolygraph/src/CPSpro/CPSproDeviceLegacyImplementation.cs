/*
 * Drives a USB HID polygraph unit. Connect opens the unit by vendor and product ID. Start, stop,
 * status and configuration requests are each written as one output report with a command code in
 * byte 1. Incoming reports are read by a chain of asynchronous reads: a thread-pool item issues
 * the first BeginRead, and ReadCompleteCallback acts on each report by its code in byte 1, then
 * issues the next read while collection continues. The manual-reset event _canStartCollection is
 * reset while a command or read chain is outstanding and set once the stream is closed, and
 * StartCollecting waits on it. A one-shot timer and a SimpleWatchDog end collection and raise the
 * timeout event when reports stop arriving.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Timers;
using Prinonia.Polygraph.CPS;
using Usb;
using System.Diagnostics;
using Timer = System.Timers.Timer;

namespace Prinonia.Polygraph.CPSpro
{
    public class CPSproDeviceLegacyImplementation : PolygraphDevice
    {
        private const bool ALLOW_STATUS_REQUEST_DURING_COLLECTION = false;
        /// <summary>
        /// Product and vendor IDs that Connect passes to Usb.Hid.CreateFromID to find the unit.
        /// </summary>
        private const short PRODUCT_ID = 1985;
        private const short VENDOR_ID = 4526;
        private Usb.Hid _device;
        /// <summary>
        /// Set by StartCollecting and cleared by StopCollecting, either watchdog, a stop
        /// acknowledge or a read failure. While it is true, ReadCompleteCallback keeps issuing
        /// reads and the configuration and status calls throw.
        /// </summary>
        private bool _isCollectingData;
        /// <summary>
        /// Set by StopCollecting so that a stop acknowledge (code 2) is expected. It also lets
        /// ProcessInReportAndNotifyObservers keep delivering samples between the stop request and
        /// its acknowledge.
        /// </summary>
        private bool _isWaitingToStop;
        /// <summary>
        /// Copy of the channels from the last StartCollecting call that passed a non-null list. A
        /// null argument keeps the previous list. While this is null, reports are counted but no
        /// samples are delivered.
        /// </summary>
        private List<PhysicalChannelSource> _requestedChannels;
        /// <summary>
        /// One-shot timer that is rebuilt by StartWatchdog and restarted by every KickWatchdog.
        /// </summary>
        private Timer _tmrReadWatchDog;
        private SimpleWatchDog _simpleWatchDog;
        private Stopwatch _deviceFrequencyStopwatch;
        /// <summary>
        /// Reset to -100 at start and incremented per data report, so it passes zero only after 100
        /// reports. SampleCount reports 0 until then.
        /// </summary>
        private int _totalReportsReceived;
        /// <summary>
        /// Counts the reports dropped after a start, up to PreRollSampleCount. For example, with
        /// 40: the first report takes the counter to -99 and is dropped. The 40th takes it to -60
        /// and is the last dropped. The 41st is delivered with sample index -59.
        /// </summary>
        private int _skippedReports;
        /// <summary>
        /// Last channel map from ConfigureChannels. ConfigureSamplingRate resends it, because
        /// command 4 carries the map and the rate together.
        /// </summary>
        private byte _channelMap;
        /// <summary>
        /// Base timeout in milliseconds. With 2000, the timer and the StartCollecting wait use 4000
        /// ms and the SimpleWatchDog uses 5000 ms.
        /// </summary>
        private int _receiveTimeout = 2000;
        /// <summary>
        /// Starts set, so the first StartCollecting does not wait.
        /// </summary>
        private ManualResetEvent _canStartCollection = new ManualResetEvent(true);
        /// <summary>
        /// Sampling-rate flag sent in byte 3 of command 4. It stays 1 until ConfigureSamplingRate
        /// changes it.
        /// </summary>
        private byte _samplingFreq = 1;

        internal CPSproDeviceLegacyImplementation(IPolygraphDeviceSource source, ILogger logger)
            : base(source, logger)
        {
            // Number of data reports discarded at the start of each collection before samples
            // reach observers.
            PreRollSampleCount = 40;
            _totalReportsReceived = 0;
            _skippedReports = 0;
            _deviceFrequencyStopwatch = new Stopwatch();
        }

        #region PolygraphDevice Members

        public override bool IsConnected
        {
            get { return _device != null; }
        }

        public override bool IsCollectingData
        {
            get { return _isCollectingData; }
        }

        /// <summary>
        /// Reports per second since the stopwatch was last restarted. For example, 500 reports in
        /// 2000 ms gives 250. It is positive infinity until more than PreRollSampleCount reports
        /// are counted or while no time has elapsed.
        /// </summary>
        public override double DeviceFrequency
        {
            get
            {
                lock (SynchRoot)
                {
                    double sw = _deviceFrequencyStopwatch.ElapsedMilliseconds;
                    if (_totalReportsReceived > PreRollSampleCount && sw > 0)
                    {
                        return ((_totalReportsReceived * 1000d) / (sw));
                    }
                    else
                    {
                        return Double.PositiveInfinity;
                    }
                }
            }
        }

        public override int SampleCount
        {
            // Clamps the negative pre-roll counter to 0.
            get { lock (SynchRoot) { return (_totalReportsReceived > 0) ? _totalReportsReceived : 0; } }
        }

        /// <summary>
        /// Does nothing if a device is already open. If CreateFromID throws, _device stays null and
        /// the method returns false.
        /// </summary>
        public override bool Connect()
        {
            if (_device == null)
            {
                _simpleWatchDog = new SimpleWatchDog(Logger);
                // 2000 * 2 + 1000 = 5000 ms without a kick.
                _simpleWatchDog.TriggerInterval = TimeSpan.FromMilliseconds((_receiveTimeout * 2) + 1000);
                _simpleWatchDog.Triggered += new EventHandler(_simpleWatchDog_Triggered);

                try
                {
                    _device = Usb.Hid.CreateFromID(VENDOR_ID, PRODUCT_ID);
                }
                catch (Exception e)
                {
                }
            }

            return _device != null;
        }

        public override void Disconnect()
        {
            // Watchdogs are stopped and released before the device is closed and cleared, which
            // leaves IsConnected false.
            StopWatchdog();

            if (_simpleWatchDog != null)
            {
                _simpleWatchDog.Dispose();
                _simpleWatchDog = null;
            }

            try
            {
                _isCollectingData = false;
                if (_device != null)
                {
                    _device.Close();
                }
            }catch {}

            _device = null;
        }

        /// <summary>
        /// Throws if a collection is already running. It then waits up to twice the receive timeout
        /// for any outstanding command or read chain to finish. If the wait fails, it closes the
        /// stream and sets the event so the new collection can proceed.
        /// </summary>
        public override void StartCollecting(IEnumerable<PhysicalChannelSource> requestedChannels)
        {
            if (_isCollectingData)
            {
                throw new InvalidOperationException("Can not start data collection while another data collection is in progress");
            }

            if (!_canStartCollection.WaitOne((_receiveTimeout * 2), false))
            {
                try
                {
                    _device.IOStream.Close();
                }
                catch {}

                _canStartCollection.Set();
            }

            // Input already buffered from earlier traffic is discarded, so the first read sees
            // only reports sent after the start command.
            _device.FlushInputBuffers();

            // The flag is set before the start command is written, so the read chain started below
            // keeps re-reading from its first report.
            _isCollectingData = true;
            _isWaitingToStop = false;
            byte[] buffer = new byte[_device.Capabilities.OutputReportByteLength];
            // Command 1 (start) goes in byte 1; the other bytes stay zero.
            buffer[1] = 1;
            _device.IOStream.Write(buffer, 0, _device.Capabilities.OutputReportByteLength);
            // Marks a read chain as outstanding. Only the end path of ReadCompleteCallback sets
            // the event again.
            _canStartCollection.Reset();

            if (requestedChannels != null)
            {
                _requestedChannels = new List<PhysicalChannelSource>(requestedChannels);
            }

            StartWatchdog();

            // The counter restarts before the first read is queued, so the callback never sees the
            // count from an earlier collection.
            _totalReportsReceived = -100;
            _skippedReports = 0;
            _deviceFrequencyStopwatch.Restart();
            // Only the first read is issued here. Each later read is issued by
            // ReadCompleteCallback.
            ThreadPool.QueueUserWorkItem((e) =>
            {
                byte[] inputBuffer = new byte[_device.Capabilities.InputReportByteLength];
                try
                {
                    _device.IOStream.BeginRead(inputBuffer, 0, inputBuffer.Length, new AsyncCallback(ReadCompleteCallback), new Usb.Hid.IOStreamAndBuffer(_device.IOStream, inputBuffer));
                }catch {}
            });
        }

        /// <summary>
        /// Runs when no report arrived for twice the receive timeout. It clears both collection
        /// flags, stops timing, closes the stream under the outstanding read and raises the timeout
        /// event.
        /// </summary>
        private void _tmrReadWatchDog_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopWatchdog();
            _isCollectingData = false;
            _isWaitingToStop = false;
            _deviceFrequencyStopwatch.Stop();

            try
            {
                _device.IOStream.Close();
            }
            catch (Exception err)
            {
            }

            OnReceiveTimedout();
        }

        /// <summary>
        /// Same shutdown as the timer path, triggered by SimpleWatchDog after its longer interval.
        /// </summary>
        private void _simpleWatchDog_Triggered(object sender, EventArgs e)
        {
            StopWatchdog();
            _isCollectingData = false;
            _isWaitingToStop = false;
            _deviceFrequencyStopwatch.Stop();

            try
            {
                _device.IOStream.Close();
            }
            catch (Exception ex)
            {
            }

            OnReceiveTimedout();
        }

        /// <summary>
        /// Called after each report while collecting. Stop followed by Start makes the one-shot
        /// timer count its full interval again from now.
        /// </summary>
        private void KickWatchdog()
        {
            if (_simpleWatchDog != null)
            {
                _simpleWatchDog.Kick();
            }

            if (_tmrReadWatchDog != null)
            {
                _tmrReadWatchDog.Stop();
                _tmrReadWatchDog.Start();
            }
        }

        /// <summary>
        /// Recomputes the SimpleWatchDog interval and starts it. A fresh one-shot timer replaces
        /// and disposes any previous one, so only one Elapsed handler is armed at a time.
        /// </summary>
        private void StartWatchdog()
        {
            if (_simpleWatchDog != null)
            {
                _simpleWatchDog.TriggerInterval = TimeSpan.FromMilliseconds((_receiveTimeout * 2) + 1000);
                _simpleWatchDog.Start();
            }

            try
            {
                if (_tmrReadWatchDog != null)
                {
                    _tmrReadWatchDog.Dispose();
                }

                _tmrReadWatchDog = new Timer();
                _tmrReadWatchDog.AutoReset = false;
                _tmrReadWatchDog.Interval = (_receiveTimeout * 2);
                _tmrReadWatchDog.Elapsed += new ElapsedEventHandler(_tmrReadWatchDog_Elapsed);
                _tmrReadWatchDog.Start();
            }
            catch (Exception e)
            {
            }

        }

        /// <summary>
        /// Can be called repeatedly. It stops the SimpleWatchDog and disposes and clears the timer,
        /// so KickWatchdog then only kicks the SimpleWatchDog.
        /// </summary>
        private void StopWatchdog()
        {
            if (_simpleWatchDog != null)
            {
                _simpleWatchDog.Stop();
            }

            try
            {
                if (_tmrReadWatchDog != null)
                {
                    _tmrReadWatchDog.Dispose();
                }
                _tmrReadWatchDog = null;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Sets the waiting flag before writing command 2, so ReadCompleteCallback treats the
        /// acknowledge as expected. It then waits up to 2500 ms for the callback to end the chain
        /// and set the event. The collecting flag is cleared whether or not that wait succeeds.
        /// </summary>
        public override void StopCollecting()
        {
            _isWaitingToStop = true;
            _deviceFrequencyStopwatch.Stop();

            if (_device != null)
            {
                byte[] buffer = new byte[_device.Capabilities.OutputReportByteLength];
                buffer[1] = 2;
                _device.IOStream.Write(buffer, 0, _device.Capabilities.OutputReportByteLength);
                try
                {
                    _device.IOStream.Flush();
                }
                catch { }
                _canStartCollection.WaitOne(2500);
            }

            _isCollectingData = false;
        }

        /// <summary>
        /// Raw HID device; null while disconnected.
        /// </summary>
        public Usb.Hid Hid
        {
            get { return _device; }
        }

        /// <summary>
        /// Throws unless Connect has opened the device.
        /// </summary>
        public override int DeviceVersion
        {
            get
            {
                if (!IsConnected)
                {
                    throw new InvalidOperationException("Device version is available only when the deivce is connected.");
                }
                return _device.DeviceVersionNumber; 
            }
        }

        public override string SerialNumber
        {
            // No serial number is reported; the value is always an empty string.
            get { return ""; }
        }

        /// <summary>
        /// Sends command 3 and starts a one-read chain. The callback raises OnStatusReceived for
        /// the code 3 reply, then closes the stream and sets the event. Throws while collecting.
        /// </summary>
        public override void RequestStatus()
        {
            if (_isCollectingData)
            {
                throw new InvalidOperationException("Requesting Status during data collection is not allowed.  See the ALLOW_STATUS_REQUEST_DURING_COLLECTION flag in CPSUsb.cs");
            }

            byte[] buffer = new byte[_device.Capabilities.OutputReportByteLength];
            buffer[1] = 3;
            _device.IOStream.Write(buffer, 0, _device.Capabilities.OutputReportByteLength);

            if (_isCollectingData)
            {
                return;
            }

            // Reset so that a StartCollecting call waits for the status reply or a watchdog.
            _canStartCollection.Reset();
            StartWatchdog();

            ThreadPool.QueueUserWorkItem((e) =>
            {
                byte[] inputBuffer = new byte[_device.Capabilities.InputReportByteLength];
                try
                {
                    _device.IOStream.BeginRead(inputBuffer, 0, inputBuffer.Length, new AsyncCallback(ReadCompleteCallback), new Usb.Hid.IOStreamAndBuffer(_device.IOStream, inputBuffer));
                }catch {}
            });
        }

        /// <summary>
        /// Sends command 5 with the output value in byte 2. No reply is read: the stream is closed
        /// and the event set right after the write.
        /// </summary>
        public override void ConfigureDigitalOut(byte digitalOut)
        {
            if (_isCollectingData)
            {
                throw new InvalidOperationException("Device configuration is not allowed while data collection is in progress.");
            }
            _canStartCollection.Reset();

            byte[] buffer = new byte[_device.Capabilities.OutputReportByteLength];
            buffer[1] = 5;
            buffer[2] = digitalOut;
            _device.IOStream.Write(buffer, 0, _device.Capabilities.OutputReportByteLength);
            try
            {
                _device.IOStream.Close();
            }
            catch {}

            _canStartCollection.Set();
        }

        /// <summary>
        /// Sends command 4 with the map in byte 2 and the current rate flag in byte 3. For example,
        /// map 0x0F with the default rate gives bytes 0, 4, 0x0F, 1. The map is kept for
        /// ConfigureSamplingRate.
        /// </summary>
        public override void ConfigureChannels(byte channelMap)
        {
            if (_isCollectingData)
            {
                throw new InvalidOperationException("Device configuration is not allowed while data collection is in progress.");
            }
            _canStartCollection.Reset();

            byte[] buffer = new byte[_device.Capabilities.OutputReportByteLength];
            buffer[1] = 4;
            _channelMap = channelMap;
            buffer[2] = _channelMap;
            buffer[3] = _samplingFreq;

            _device.IOStream.Write(buffer, 0, _device.Capabilities.OutputReportByteLength);
            try
            {
                _device.IOStream.Close();
            }
            catch { }

            _canStartCollection.Set();
        }

        /// <summary>
        /// Sends the same command 4 as ConfigureChannels with the remembered map, which is 0 until
        /// ConfigureChannels has been called, and stores the new rate flag.
        /// </summary>
        public override void ConfigureSamplingRate(byte samplingRateFlag)
        {
            if (_isCollectingData)
            {
                throw new InvalidOperationException("Device configuration is not allowed while data collection is in progress.");
            }
            _canStartCollection.Reset();

            byte[] buffer = new byte[_device.Capabilities.OutputReportByteLength];
            buffer[1] = 4;
            buffer[2] = _channelMap;
            _samplingFreq = samplingRateFlag;
            buffer[3] = _samplingFreq;

            _device.IOStream.Write(buffer, 0, _device.Capabilities.OutputReportByteLength);
            try
            {
                _device.IOStream.Close();
            }
            catch { }

            _canStartCollection.Set();
        }

        /// <summary>
        /// Outside collection, a status report answers RequestStatus, so its watchdogs are stopped
        /// before the base handler runs.
        /// </summary>
        protected override void OnStatusReceived(MUSTREVIEW.StatusReceivedEventArgs eventArgs)
        {
            if (!_isCollectingData)
            {
                StopWatchdog();
            }
            base.OnStatusReceived(eventArgs);
        }

        protected override void OnReceiveTimedout()
        {
            var st = new StackTrace(true);
            base.OnReceiveTimedout();
        }

        /// <summary>
        /// Handles one completed read. It acts on the report code in byte 1, then either issues the
        /// next read or ends the chain.
        /// </summary>
        private void ReadCompleteCallback(IAsyncResult ar)
        {
            // High-resolution counter converted to TimeSpan ticks of 100 ns. For example, 12.5 s
            // gives 125,000,000 ticks. It is taken before any processing, so it marks when the
            // report arrived.
            TimeSpan ts = TimeSpan.FromSeconds((double)Stopwatch.GetTimestamp() / Stopwatch.Frequency);

            // If the state is not an IOStreamAndBuffer, nothing is done and no further read is
            // issued.
            Usb.Hid.IOStreamAndBuffer chunk = ar.AsyncState as Usb.Hid.IOStreamAndBuffer;
            bool continueProcessing = true;

            if (chunk != null)
            {
                byte[] inputBuffer = chunk.Buffer;
                try
                {
                    // A failed EndRead reports an error and ends the chain through the end path
                    // below.
                    chunk.IOStream.EndRead(ar);
                }
                catch (Exception err)
                {
                    continueProcessing = false;
                    OnErrorOccured("Error completing call to EndRead: " + err.Message);
                }

                if (continueProcessing)
                {
                    // Code 1 is a data report.
                    if (inputBuffer[1] == 1)
                    {
                        _totalReportsReceived++;

                        // Reached on the 100th report after a start. Timing restarts here, so
                        // DeviceFrequency excludes those first reports.
                        if (_totalReportsReceived == 0)
                        {
                            _deviceFrequencyStopwatch.Restart();
                        }

                        if (_skippedReports < PreRollSampleCount)
                        {
                            _skippedReports++;
                        }
                        else
                        {
                            // Samples go to the channel sources before the DataReceived event, so
                            // observers see that the channels already hold this report.
                            ProcessInReportAndNotifyObservers(inputBuffer, _totalReportsReceived, ts.Ticks);
                            OnDataReceived(new DataReceivedEventArgs(_totalReportsReceived, ts.Ticks));
                        }
                    }
                    else if (inputBuffer[1] == 2)
                    {
                        // Code 2 acknowledges stop. Collection ends and the chain closes. The
                        // error is raised only if StopCollecting did not request it.
                        if (!_isWaitingToStop)
                        {
                            OnErrorOccured("Device Acknowledged Stop Collection But Wasn't Waiting To Stop");
                        }
                        _isCollectingData = false;
                        continueProcessing = false;
                    }
                    else if (inputBuffer[1] == 3)
                    {
                        // Status reply: firmware version in byte 2, subject unit in byte 3,
                        // examiner unit in byte 4.
                        int firmwareVersion = chunk.Buffer[2];
                        byte subjectUnitID = chunk.Buffer[3];
                        byte examinerUnitID = chunk.Buffer[4];
                        OnStatusReceived(new MUSTREVIEW.StatusReceivedEventArgs(firmwareVersion, subjectUnitID, examinerUnitID));

                        // Outside collection, the status reply ends the one-read chain started by
                        // RequestStatus and releases waiting callers. During collection the chain
                        // keeps running.
                        if (!_isCollectingData)
                        {
                            try
                            {
                                _device.IOStream.Close();
                            }
                            catch { }

                            _canStartCollection.Set();
                        }
                    }

                    // The next read reuses the same buffer and is issued only while collecting,
                    // after the watchdogs are kicked so the timeout counts from this report.
                    if (_isCollectingData)
                    {
                        KickWatchdog();
                        try
                        {
                            _device.IOStream.BeginRead(inputBuffer, 0, inputBuffer.Length, new AsyncCallback(ReadCompleteCallback), new Usb.Hid.IOStreamAndBuffer(_device.IOStream, inputBuffer));
                        }
                        catch (Exception err)
                        {
                            continueProcessing = false;
                            OnErrorOccured("Error restarting data collection. Call to BeginRead failed (" + err.Message + ")");
                        }
                    }
                }

                // End of chain: stops watchdogs and timing, closes the stream and sets the event
                // that StartCollecting and StopCollecting wait on.
                if (!continueProcessing)
                {
                    StopWatchdog();
                    _deviceFrequencyStopwatch.Stop();
                    try
                    {
                        _isCollectingData = false;
                        _device.IOStream.Close();
                    }
                    catch { }

                    _canStartCollection.Set();
                }
            }
        }

        #endregion

        #region Locking Members

        /// <summary>
        /// Guards sample delivery in ProcessInReportAndNotifyObservers. Lock and Unlock let outside
        /// callers hold it to keep samples from being added while they work.
        /// </summary>
        private object _synchObject = new object();

        /// <summary>
        /// Must be paired with Unlock on the same thread, as Monitor requires.
        /// </summary>
        public void Lock()
        {
            System.Threading.Monitor.Enter(_synchObject);
        }

        public void Unlock()
        {
            System.Threading.Monitor.Exit(_synchObject);
        }

        #endregion

        /// <summary>
        /// Returns 1.0 when the given bit is set, else 0. For example, value 2 gives 1 for bit 1
        /// and 0 for bit 0.
        /// </summary>
        private double GetDigitalValue(uint value, int bit)
        {
            if ((value & (1 << bit)) != 0)
            {
                return 1;
            }
            return 0;
        }

        #region MUSTREVIEW Members

        /// <summary>
        /// A live unit cannot rewind or seek, so these always report false.
        /// </summary>
        public override bool SupportsRewind
        {
            get { return false; }
        }

        public override bool Rewind()
        {
            return false;
        }

        public override bool SupportsSeek
        {
            get { return false; }
        }

        public override bool Seek(int packetNumber)
        {
            return false;
        }

        #endregion

        /// <summary>
        /// Adds one decoded value from the report at offset 0 to each requested channel, under
        /// _synchObject. The report is dropped only when neither collecting nor waiting to stop, so
        /// reports that arrive before the stop acknowledge are still delivered. Channel types not
        /// listed receive nothing.
        /// </summary>
        private void ProcessInReportAndNotifyObservers(byte[] inputBuffer, int sampleindex, long timestamp)
        {
            lock (_synchObject)
            {
                if (!_isCollectingData && !_isWaitingToStop)
                {
                    return;
                }

                if (_requestedChannels == null)
                {
                    return;
                }

                foreach (PhysicalChannelSource source in _requestedChannels)
                {
                    switch (source.PhysicalType)
                    {
                        case PhysicalChannelType.AR:
                            source.ExternalAddDataPoint(CPSInReport.ARFromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.TR:
                            source.ExternalAddDataPoint(CPSInReport.TRFromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.AM:
                            source.ExternalAddDataPoint(CPSInReport.AMFromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.BP:
                            source.ExternalAddDataPoint(CPSInReport.BPFromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.FC:
                            source.ExternalAddDataPoint(CPSInReport.FCFromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.PL:
                            source.ExternalAddDataPoint(CPSInReport.PLFromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.SC:
                            source.ExternalAddDataPoint(CPSInReport.SCFromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.SR:
                            source.ExternalAddDataPoint(CPSInReport.SRFromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.AUX1:
                            source.ExternalAddDataPoint(CPSInReport.AUX1FromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.AUX2:
                            source.ExternalAddDataPoint(CPSInReport.AUX2FromBytes(inputBuffer, 0));
                            break;
                        case PhysicalChannelType.SubjectVoice:
                            // Both voice channels read the same field: bit 1 is the subject, bit 0
                            // is the examiner. Each delivers 0 or 1.
                            source.ExternalAddDataPoint((GetDigitalValue(CPSInReport.VoiceFromBytes(inputBuffer, 0), 1)));
                            break;
                        case PhysicalChannelType.ExaminerVoice:
                            source.ExternalAddDataPoint((GetDigitalValue(CPSInReport.VoiceFromBytes(inputBuffer, 0), 0)));
                            break;
                    }
                }
            }
        }
    }
}
