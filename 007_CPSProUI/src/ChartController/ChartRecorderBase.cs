/*
 * Drives one polygraph instrument through a calibration pass and a recording pass, feeding a chart
 * view and reporting progress through the options' callbacks. Calibrate and Record follow the same
 * path: ConnectToDevice subscribes the device events and waits for a first status,
 * ProcessAndPrepareChannels turns the selected channel flags into physical sources, filter chains
 * and a digital port mask, and then the sampling rate and the mask are sent. Collecting starts
 * only when the device reports the channel command complete, and IsCalibrating decides whether
 * that start is reported as calibration or recording. A calibration pass ends in a sample-counter
 * callback that builds the CalibrationData that Record takes, while errors, timeouts and Stop all
 * end in DisconnectDevice, which removes the subscribed handlers.
 */
using CPSCore.CPS;
using CPSProUI.Providers;
using CPSProUI.Services;
using NLog;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Elite.Inputs;
using Prinonia.Polygraph.Inputs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Speech.Recognition;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using UEHandling;

namespace CPSProUI.ChartController
{
    public abstract class ChartRecorderBase : ChartController
    {
        protected IPolygraphDeviceService m_polygraphDeviceService;
        /// <summary>
        /// The constructor reads its DeviceType, so it must be non-null; the property getters below
        /// still guard against null.
        /// </summary>
        protected IPolygraphDevice m_polygraphDevice;

        /// <summary>
        /// Receives every lifecycle callback: connected, channel added, calibration and recording
        /// started, ended or stopped, and the live readings. It is replaced by a default with no
        /// channels when the constructor gets null.
        /// </summary>
        ChartRecorderOptions m_options;

        /// <summary>
        /// Created fresh by each Record call before the channels are prepared, and disposed and
        /// cleared by Stop; Calibrate does not create them, so only the recording branches of
        /// ProcessAndPrepareChannels use them.
        /// </summary>
        AutomaticMotionMarker m_autoMotionMarker;
        SubjectResponseMarking m_autoSubjectVoiceMarker;

        /// <summary>
        /// Positions recorded by AddWaypoint, which caps the list by clearing it.
        /// </summary>
        List<WayPoint> m_wayPoints = new List<WayPoint>();

        /// <summary>
        /// Sources the device samples, keyed by physical type; the values are handed to
        /// StartCollecting when the channel command completes. Each pass clears it, and a pass that
        /// ends up with no entries fails with NoChannelsConfiguredException. Pressure channels on
        /// CPSElite add a temperature source next to the pressure source, so the count can exceed
        /// the number of selected flags.
        /// </summary>
        Dictionary<PhysicalChannelType, PhysicalChannelSource> m_physicalChannels = new Dictionary<PhysicalChannelType, PhysicalChannelSource>();

        /// <summary>
        /// Copied from the calibration data's DeviceFrequency when recording starts.
        /// </summary>
        double m_observedDeviceFrequency;

        /// <summary>
        /// Reset by ConnectToDevice just before it requests status and set by every StatusReceived
        /// event; ConnectToDevice blocks on it to learn that the instrument answered.
        /// </summary>
        ManualResetEventSlim firstStatusReceivedEvent = new ManualResetEventSlim(false);

        /// <summary>
        /// Gate for PolygraphDevice_CommandCompleted: 0 means collection has not been started in
        /// this pass, 1 means it has. ConnectToDevice writes 0, and Interlocked.Exchange flips it
        /// to 1.
        /// </summary>
        int m_collectingStarted;

        /// <summary>
        /// Only clears the view and sets device-dependent view settings; nothing is sent to the
        /// instrument until Calibrate or Record connects.
        /// </summary>
        internal ChartRecorderBase(ChartRecorderOptions options, IViewChart view, IPolygraphDevice device, IPolygraphDeviceService polygraphSvc)
            : base(null, view)
        {
            // With these default options no channel flag is set, so a later Calibrate or Record
            // finds no physical channels and reports NoChannelsConfiguredException.
            if (options == null) options = new ChartRecorderOptions(CollectChannelTypes.None, null);

            m_options            = options;
            m_polygraphDevice    = device;
            PolygraphDeviceType  = m_polygraphDevice.DeviceType;
            m_polygraphDeviceService = polygraphSvc;

            // Zoom depends only on the device type: CPSElite gets 0.089, every other type gets
            // 0.8.
            View.ZoomLevel       = (PolygraphDeviceType == PolygraphDeviceType.CPSElite) ? 0.089 : 0.8;

            View.ClearAnnotations();
            View.ClearChannels();
            View.ClearQuestions();
            // The view is flagged as a simulation only for the CPSproSimulator device type.
            View.IsSimulation    = m_polygraphDevice.DeviceType == PolygraphDeviceType.CPSproSimulator;

            IsCalibrating = false;
        }

        /// <summary>
        /// Read live from the device, and 0 when there is none; at the end of calibration this
        /// value is stored into CalibrationData.
        /// </summary>
        public double DeviceFrequency => m_polygraphDevice?.DeviceFrequency ?? 0;

        /// <summary>
        /// Refreshed from the device on every status event, so these read null until the first
        /// status of a connect arrives.
        /// </summary>
        public string DeviceSerialNumber { 
            get;
            private set; 
        }

        public string DeviceFirmwareVersion {
            get; 
            private set;
        }

        /// <summary>
        /// Forwarded to the device; this class keeps no reference to the recorder.
        /// </summary>
        public void AttachRawDataRecorder(RawDataRecorder rawRecorder)
        {
            m_polygraphDevice.AttachRawDataRecorder(rawRecorder);
        }

        public string DetachRawDataRecorder()
        { 
            return m_polygraphDevice.DetachRawDataRecorder();
        }

        /// <summary>
        /// Runs one calibration pass. As an async void method it cannot be awaited: success shows
        /// up later through CalibrationStarting, the DataSampleCounter callback and
        /// m_options.OnCalibrationEnded. Any failure up to sending the channel mask is caught below
        /// and turned into OnDeviceError plus an OnCalibrationEnded(null) call.
        /// </summary>
        public async void Calibrate()
        {
            try
            {
                OnBeforeCalibrate();

                // Set before connecting so that PolygraphDevice_CommandCompleted reports this pass
                // as calibration rather than recording.
                IsCalibrating = true;

                await ConnectToDevice();
                // ConnectToDevice throws when no status reply arrives; this extra check catches a
                // device that answered but still reports itself as not connected.
                if (!m_polygraphDevice.IsConnected)
                {
                    throw new DeviceConnectionFailedException();
                }

                m_physicalChannels.Clear();
                CalibrationData.Builder calibrationDataBuilder = new CalibrationData.Builder();

                // Only instruments that implement ICPSEliteInstrument load factory calibration.
                // The coefficients must be in the builder before ProcessAndPrepareChannels runs,
                // because its CPSElite pressure branches read them from
                // builder.EliteCalibrationData.
                if (m_polygraphDevice is ICPSEliteInstrument elite)
                {
                    Log.LogMessage("Loading calibration data");
                    // Any read or parse failure becomes CalibrationMissing, with the original
                    // exception kept as the inner one; a load that returns data with uncalibrated
                    // sensors is reported as CalibrationIncomplete below.
                    try { calibrationDataBuilder.SetEliteCalibrationData(await elite.LoadCalibration()); }
                    catch (Exception exx) { throw new InstrumentFactoryCalibrationException("Unable to read, or parse instrument factory calibration data", InstrumentFactoryCalibrationException.CalibrationProblem.CalibrationMissing, exx); }

                    if (calibrationDataBuilder.EliteCalibrationData == null || !calibrationDataBuilder.EliteCalibrationData.AllSensorsCalibrated)
                    {
                        throw new InstrumentFactoryCalibrationException("This instrument requires factory calibration.", InstrumentFactoryCalibrationException.CalibrationProblem.CalibrationIncomplete);
                    }
                    elite.VerifyPressureCoefficients(calibrationDataBuilder.EliteCalibrationData, true);
                    Log.LogMessage("Calibration data loaded and verified: version " + calibrationDataBuilder.EliteCalibrationData.CurrentVersion + ", last calibrated: " + calibrationDataBuilder.EliteCalibrationData.CalibrationDate);
                }

                // Null calibration data selects calibration mode. Each source goes into
                // m_physicalChannels and gets an aggregator on the builder, and a sample counter
                // is set up to finish the pass.
                byte channelConfig = ProcessAndPrepareChannels(null, calibrationDataBuilder);
                if (m_physicalChannels.Count == 0)
                {
                    throw new NoChannelsConfiguredException();
                }

                // The sampling rate goes first and the channel mask second; collection begins only
                // when the ConfigureChannels command is reported complete.
                await m_polygraphDevice.ConfigureSamplingRate(0);
                await m_polygraphDevice.ConfigureChannels(channelConfig);
            }
            catch (Exception exx)
            {
                string ex_msg = exx.Message;
                // A connection failure with an empty message is given a readable text before it is
                // reported.
                if (exx is DeviceConnectionFailedException && ex_msg == "") ex_msg = "Device not connected";

                OnDeviceError(new CPSErrorEventArgs(ex_msg, exx));
                // As on a failed Record, the device events that ConnectToDevice subscribed are
                // removed again, so the next connect does not subscribe them a second time.
                DisconnectDevice();
                CalibrationEnding(null);
                m_options.OnCalibrationEnded(null);
            }
        }

        public bool IsCalibrating { get; private set; }

        /// <summary>
        /// Reads the device's operating mode on each call, so it is true while a calibration pass
        /// collects as well as while recording.
        /// </summary>
        public bool IsRecording
        {
            get
            {
                return m_polygraphDevice != null && m_polygraphDevice.OperatingMode == PolygraphDeviceOperatingMode.Collecting;
            }
        }

        public bool IsConnected
        {
            get
            {
                return m_polygraphDevice != null && m_polygraphDevice.IsConnected;
            }
        }

        public PolygraphDeviceType PolygraphDeviceType { get; private set; }

        /// <summary>
        /// Tears down in order: the voice filter handler is removed and both markers are disposed,
        /// then a collecting device is stopped and the device is disconnected. Each step is skipped
        /// when its object is already null.
        /// </summary>
        public void Stop()
        {
            OnBeforeStop();

            if (_subjectVoiceBinaryFilter != null)
            {
                // Once the handler is removed, a filter still held elsewhere can no longer reach
                // SubjectVoiceBinaryFilter_TrueValueDetected.
                _subjectVoiceBinaryFilter.TrueValueDetected -= SubjectVoiceBinaryFilter_TrueValueDetected;
                _subjectVoiceBinaryFilter = null;
            }
            if (m_autoMotionMarker != null)
            {
                m_autoMotionMarker.Dispose();
                m_autoMotionMarker = null;
            }
            if (m_autoSubjectVoiceMarker != null)
            {
                m_autoSubjectVoiceMarker.Dispose();
                m_autoSubjectVoiceMarker = null;
            }

            if (m_polygraphDevice != null)
            {
                if (m_polygraphDevice.OperatingMode == PolygraphDeviceOperatingMode.Collecting)
                {
                    m_polygraphDevice.StopCollecting();
                    // Stop passes false here, while the error and timeout handlers pass true.
                    m_options.OnRecordingStopped(false);
                }
                // Runs even when the device was not collecting, so Stop also ends a connected but
                // idle pass and removes its handlers.
                DisconnectDevice();
            }
        }

        /// <summary>
        /// Only runs the subclass hook; the device's own SampleCount, which DeviceDataCount reads,
        /// is not reset here.
        /// </summary>
        public void ResetDeviceDataCount()
        {
            OnDeviceDataCountReset();
        }

        /// <summary>
        /// The sample count reported by the device, or 0 when there is no device; AddWaypoint uses
        /// it as a waypoint's position.
        /// </summary>
        public int DeviceDataCount
        {
            get
            {
                if (m_polygraphDevice != null)
                {
                    return m_polygraphDevice.SampleCount;
                }
                return 0;
            }
        }

        public bool OptimizationEnabled { get { return View.OptimizationEnabled; } }

        /// <summary>
        /// Walks the selected collect flags and, for each one, builds a signal descriptor and a
        /// physical source for the current device type. With calibration data (recording) it asks
        /// the subclass for a chart channel and reports it through OnChannelAdded. With a builder
        /// (calibration) it registers an aggregator instead and sets up the counter that ends
        /// calibration. It returns the digital port mask that is sent with ConfigureChannels.
        /// </summary>
        private byte ProcessAndPrepareChannels(CalibrationData calibrationData, CalibrationData.Builder calibrationDataBuilder)
        {
            // In recording mode the builder is null, so calibrationData must then be non-null;
            // only the CPSElite pressure branches use sig_source.
            var sig_source = calibrationDataBuilder != null ? calibrationDataBuilder.EliteCalibrationData : calibrationData.EliteCalibrationData;
            m_physicalChannels.Clear();
            // Bits for the selected inputs: abdominal pneumatic 1, thoracic pneumatic 2, skin
            // resistance 4, Aux1 8, finger cuff 16, any Aux2 variant 32. Selecting abdominal
            // pneumatic, skin resistance and Aux1 gives 1 | 4 | 8 = 13.
            byte digitalPortMask = 0;
            int numberOfChannelsToBeAdded = 0;

            PhysicalChannelSource physicalSource = null;
            SignalDescriptor signalDescriptor = null;

            // Tests one bit per step, from 1 << 30 down to 1: that is 31 steps, highest flag
            // first. Each step masks the options with that bit, so configuredType is either None,
            // which is skipped, or exactly that single flag.
            for (CollectChannelTypes collType = (CollectChannelTypes)(1U << 30); collType > 0; collType = (CollectChannelTypes)((int)collType >> 1))
            {
                CollectChannelTypes configuredType = m_options.Channels & collType;
                if (configuredType == CollectChannelTypes.None) continue;

                switch (configuredType)
                {
                    case CollectChannelTypes.AbdominalRespirationPiezo:
                        {
                            signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Abdominal); // piezo
                            if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                            {
                                physicalSource = new PhysicalChannelSource(PhysicalChannelType.ARz);
                            }
                            else
                            {
                                physicalSource = new PhysicalChannelSource(PhysicalChannelType.AR);
                            }
                            numberOfChannelsToBeAdded++;
                            break;
                        }
                    case CollectChannelTypes.AbdominalRespirationPneumatic:
                        {
                            digitalPortMask |= 0b0001;
                            signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Abdominal); // pneumatic
                            if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                            {
                                // On CPSElite each pneumatic input registers a temperature source
                                // built from that sensor's factory coefficients, then samples
                                // pressure through a TemperatureCorrectedPressureProvider built on
                                // it. The pressure source itself is registered later in this same
                                // step.
                                var press_phy = new PressureSensorTemperatureSource(PhysicalChannelType.ARTemperature, sig_source.ARData.Coefficients);
                                m_physicalChannels.Add(press_phy.PhysicalType, press_phy);
                                physicalSource = new TemperatureCorrectedPressureProvider(PhysicalChannelType.AR, press_phy);
                            }
                            else
                            {
                                physicalSource = new PhysicalChannelSource(PhysicalChannelType.AR);
                            }
                            numberOfChannelsToBeAdded++;
                            break;
                        }
                    case CollectChannelTypes.ThoracicRespirationPiezo:
                        // piezo
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Thoracic);
                        if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                        {
                            physicalSource = new PhysicalChannelSource(PhysicalChannelType.TRz);
                        }
                        else
                        {
                            physicalSource = new PhysicalChannelSource(PhysicalChannelType.TR);
                        }
                        numberOfChannelsToBeAdded++;
                        break;
                    case CollectChannelTypes.ThoracicRespirationPneumatic:
                        digitalPortMask |= 0b0010;
                        // pneumatic
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Thoracic);
                        if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                        {
                            var press_phy = new PressureSensorTemperatureSource(PhysicalChannelType.TRTemperature, sig_source.TRData.Coefficients);
                            m_physicalChannels.Add(press_phy.PhysicalType, press_phy);
                            physicalSource = new TemperatureCorrectedPressureProvider(PhysicalChannelType.TR, press_phy);
                        }
                        else
                        {
                            physicalSource = new PhysicalChannelSource(PhysicalChannelType.TR);
                        }
                        numberOfChannelsToBeAdded++;

                        break;
                    case CollectChannelTypes.ActivityMonitor:
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Seat);
                        // The AM entry is shared: if the Aux2 hub's seat component registered it
                        // first, this channel reuses the same source object, and the seat branch
                        // below does the same when the order is reversed.
                        if (!m_physicalChannels.ContainsKey(PhysicalChannelType.AM))
                        {
                            m_physicalChannels[PhysicalChannelType.AM] = new PhysicalChannelSource(PhysicalChannelType.AM);
                        }
                        physicalSource = m_physicalChannels[PhysicalChannelType.AM];
                        numberOfChannelsToBeAdded++;

                        break;
                    case CollectChannelTypes.Aux1:
                        digitalPortMask |= 0b1000;
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Electrodermal, SignalDescriptor.DescriptorMethod.Potential, SignalDescriptor.DescriptorArea.Skin);
                        physicalSource = new PhysicalChannelSource(PhysicalChannelType.AUX1);
                        numberOfChannelsToBeAdded++;

                        break;
                    // On CPSElite every Aux2 variant becomes the multiplexed activity hub keyed on
                    // LeftArmMovement. On other devices it is the single AUX2 input, with its area
                    // taken from the variant; Undefined and ActivityHub get an all-None
                    // descriptor.
                    case CollectChannelTypes.Aux2_Undefined:
                    case CollectChannelTypes.Aux2_SeatMotionSensor:
                    case CollectChannelTypes.Aux2_FootMotionSensor:
                    case CollectChannelTypes.Aux2_ArmMotionSensor:
                    case CollectChannelTypes.Aux2_ActivityHub:
                        digitalPortMask |= 0b0000100000;
                        if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                        {
                            physicalSource = new PhysicalChannelSource(PhysicalChannelType.LeftArmMovement);
                            signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Multiplexed);
                        }
                        else
                        {
                            if (configuredType == CollectChannelTypes.Aux2_SeatMotionSensor)
                            {
                                signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Seat);
                            }
                            else if (configuredType == CollectChannelTypes.Aux2_FootMotionSensor)
                            {
                                signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Foot);
                            }
                            else if (configuredType == CollectChannelTypes.Aux2_ArmMotionSensor)
                            {
                                signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Arm);
                            }
                            else
                            {
                                signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.None, SignalDescriptor.DescriptorMethod.None, SignalDescriptor.DescriptorArea.None);
                            }
                            // external sensor 2 (digital port)

                            physicalSource = new PhysicalChannelSource(PhysicalChannelType.AUX2);
                        }
                        numberOfChannelsToBeAdded++;
                        break;
                    case CollectChannelTypes.BloodPressure:
                        // blood pressure
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Arm); // pneumatic
                        if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                        {
                            var press_phy = new PressureSensorTemperatureSource(PhysicalChannelType.BPTemperature, sig_source.BPData.Coefficients);
                            m_physicalChannels.Add(press_phy.PhysicalType, press_phy);
                            physicalSource = new TemperatureCorrectedPressureProvider(PhysicalChannelType.BP, press_phy); // cardiovascular
                        }
                        else
                        {
                            physicalSource = new PhysicalChannelSource(PhysicalChannelType.BP); // cardiovascular
                        }
                        numberOfChannelsToBeAdded++;

                        break;
                    case CollectChannelTypes.ExaminerVoice:
                        // examiner voice
                        if (PolygraphDeviceType != PolygraphDeviceType.CPSElite)
                        {
                            signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Audio, SignalDescriptor.DescriptorMethod.Microphone, SignalDescriptor.DescriptorArea.Examiner);
                            physicalSource = new PhysicalChannelSource(PhysicalChannelType.ExaminerVoice);
                            numberOfChannelsToBeAdded++;
                        }
                        else
                        {
                            // ELITEpro has no examiner voice channel: skip the flag, so the
                            // previous flag's source is not configured again below.
                            continue;
                        }

                        break;
                    case CollectChannelTypes.FingerCuff:
                        digitalPortMask |= 0b00010000;
                        // finger cuff pressure
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Pneumatic, SignalDescriptor.DescriptorArea.Finger); // pneumatic
                        if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                        {
                            var press_phy = new PressureSensorTemperatureSource(PhysicalChannelType.BPTemperature, sig_source.BPData.Coefficients);
                            m_physicalChannels.Add(press_phy.PhysicalType, press_phy);
                            physicalSource = new TemperatureCorrectedPressureProvider(PhysicalChannelType.FC, press_phy);
                        }
                        else
                        {
                            physicalSource = new PhysicalChannelSource(PhysicalChannelType.FC);
                        }
                        numberOfChannelsToBeAdded++;

                        break;
                    case CollectChannelTypes.Plethysmograph:
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Photoplethysmography, SignalDescriptor.DescriptorArea.Finger);
                        physicalSource = new PhysicalChannelSource(PhysicalChannelType.PL);
                        numberOfChannelsToBeAdded++;

                        break;
                    case CollectChannelTypes.SkinConductance:
                        // skin conductance
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Electrodermal, SignalDescriptor.DescriptorMethod.Conductance, SignalDescriptor.DescriptorArea.Skin);
                        physicalSource = new PhysicalChannelSource(PhysicalChannelType.SC);
                        numberOfChannelsToBeAdded++;

                        break;
                    case CollectChannelTypes.SkinResistance:
                        digitalPortMask |= 0b0100;
                        // skin resistance
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Electrodermal, SignalDescriptor.DescriptorMethod.Resistance, SignalDescriptor.DescriptorArea.Skin);
                        physicalSource = new PhysicalChannelSource(PhysicalChannelType.SR);
                        numberOfChannelsToBeAdded++;
                        break;
                    case CollectChannelTypes.SubjectVoice:
                        // subject voice
                        signalDescriptor = new SignalDescriptor(SignalDescriptor.DescriptorType.Audio, SignalDescriptor.DescriptorMethod.Microphone, SignalDescriptor.DescriptorArea.Subject);
                        physicalSource = new PhysicalChannelSource(PhysicalChannelType.SubjectVoice);
                        // Registered at once because the CPSElite microphone branch below looks
                        // the source up by this key.
                        m_physicalChannels[physicalSource.PhysicalType] = physicalSource;
                        numberOfChannelsToBeAdded++;
                        break;
                }

                // Sources whose physical type is not a defined enum value are skipped here,
                // although they still count toward numberOfChannelsToBeAdded.
                if (Enum.IsDefined(typeof(PhysicalChannelType), physicalSource.PhysicalType))
                {
                    if (calibrationData != null)
                    {
                        IViewChannel chart_channel;
                        // Only the Aux2 case on CPSElite produces a Multiplexed descriptor, so
                        // this branch handles exactly the activity hub.
                        if (PolygraphDeviceType == PolygraphDeviceType.CPSElite && signalDescriptor.Type == SignalDescriptor.DescriptorType.Movement && signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Piezoelectric && signalDescriptor.Area == SignalDescriptor.DescriptorArea.Multiplexed) // Aux2 hub
                        {
                            var source_collection = new Dictionary<string, InputSource>();

                            // Each enabled hub component follows the same steps: register its
                            // physical source, build its filter chain, add it to the multiplexer's
                            // inputs under its body-area descriptor string, and have the motion
                            // marker observe it with a two-letter label and the hub descriptor.
                            // The left arm reuses physicalSource, so LeftArmMovement is registered
                            // only when that component is enabled.
                            if (IsHubComponentEnabled("left-arm"))
                            {
                                m_physicalChannels.Add(physicalSource.PhysicalType, physicalSource);
                                var hub_input = ValueProviderForActivitySensor(physicalSource, "left-arm");
                                source_collection.Add(new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.LeftArm).ToString(), hub_input);
                                m_autoMotionMarker.Observe(hub_input, "LA", signalDescriptor);
                            }
                            if (IsHubComponentEnabled("right-arm"))
                            {
                                var arightarm = new PhysicalChannelSource(PhysicalChannelType.RightArmMovement);
                                m_physicalChannels.Add(arightarm.PhysicalType, arightarm);
                                var hub_input = ValueProviderForActivitySensor(arightarm, "right-arm");
                                source_collection.Add(new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.RightArm).ToString(), hub_input);
                                m_autoMotionMarker.Observe(hub_input, "RA", signalDescriptor);
                            }
                            if (IsHubComponentEnabled("left-foot"))
                            {
                                var alefts = new PhysicalChannelSource(PhysicalChannelType.LeftFootMovement);
                                m_physicalChannels.Add(alefts.PhysicalType, alefts);
                                var hub_input = ValueProviderForActivitySensor(alefts, "left-foot");
                                source_collection.Add(new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.LeftFoot).ToString(), hub_input);
                                m_autoMotionMarker.Observe(hub_input, "LF", signalDescriptor);
                            }
                            if (IsHubComponentEnabled("right-foot"))
                            {
                                var arights = new PhysicalChannelSource(PhysicalChannelType.RightFootMovement);
                                m_physicalChannels.Add(arights.PhysicalType, arights);
                                var hub_input = ValueProviderForActivitySensor(arights, "right-foot");
                                source_collection.Add(new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.RightFoot).ToString(), hub_input);
                                m_autoMotionMarker.Observe(hub_input, "RF", signalDescriptor);
                            }
                            if (IsHubComponentEnabled("headset"))
                            {
                                var ahead = new PhysicalChannelSource(PhysicalChannelType.HeadMovement);
                                m_physicalChannels.Add(ahead.PhysicalType, ahead);
                                var hub_input = ValueProviderForActivitySensor(ahead, "headset");
                                source_collection.Add(new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Head).ToString(), hub_input);
                                m_autoMotionMarker.Observe(hub_input, "HE", signalDescriptor);
                            }
                            if (IsHubComponentEnabled("seat"))
                            {
                                // ContainsKey keeps Add from throwing when the ActivityMonitor
                                // flag already registered AM; the two then share one source.
                                if (!m_physicalChannels.ContainsKey(PhysicalChannelType.AM)) m_physicalChannels.Add(PhysicalChannelType.AM, new PhysicalChannelSource(PhysicalChannelType.AM));
                                var aseat = m_physicalChannels[PhysicalChannelType.AM];
                                var hub_input = ValueProviderForActivitySensor(aseat, "seat");
                                source_collection.Add(new SignalDescriptor(SignalDescriptor.DescriptorType.Movement, SignalDescriptor.DescriptorMethod.Piezoelectric, SignalDescriptor.DescriptorArea.Seat).ToString(), hub_input);
                                m_autoMotionMarker.Observe(hub_input, "SE", signalDescriptor);
                            }
                            // With no components enabled, the multiplexer gets an empty input set
                            // and the log reports 0 component(s).
                            Log.LogMessage("Adding multiplexed input source for activity hub with " + source_collection.Count + " component(s) enabled for recording");
                            var hub_source = new SignalMultiplexer(source_collection, SignalMultiplexer.Maximum);
                            chart_channel = ConfigureChannelForRecording(hub_source, signalDescriptor, configuredType, calibrationData);
                        }
                        else if (PolygraphDeviceType == PolygraphDeviceType.CPSElite && signalDescriptor.Type == SignalDescriptor.DescriptorType.Audio && signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Microphone && signalDescriptor.Area == SignalDescriptor.DescriptorArea.Subject) // mic
                        {
                            // ValueProviderForSubjectMicrophone is called for its hookup: it sets
                            // whether the voice marker is enabled and subscribes the binary filter
                            // that places marks. The chart channel itself is given mic_phy
                            // directly. Setting _subjectVoiceLinkedChannelDescriptor is what lets
                            // those marks be placed.
                            var mic_phy = m_physicalChannels[PhysicalChannelType.SubjectVoice];
                            ValueProviderForSubjectMicrophone(mic_phy);
                            m_physicalChannels[mic_phy.PhysicalType] = mic_phy;
                            chart_channel = ConfigureChannelForRecording(mic_phy, signalDescriptor, configuredType, calibrationData);
                            _subjectVoiceLinkedChannelDescriptor = signalDescriptor;

                        }
                        else
                        {
                            // Every other channel is registered under its own type and handed to
                            // the subclass as is.
                            m_physicalChannels[physicalSource.PhysicalType] = physicalSource;
                            chart_channel = ConfigureChannelForRecording(physicalSource, signalDescriptor, configuredType, calibrationData);
                        }
                        // Each handled flag reports one recording channel, and the hub counts as a
                        // single channel.
                        m_options.OnChannelAdded(chart_channel);
                    }
                    else
                    {
                        // In calibration mode the source is registered and an aggregator for its
                        // flag is attached to the builder.
                        m_physicalChannels[physicalSource.PhysicalType] = physicalSource;
                        ConfigureChannelForCalibrationInternal(physicalSource, signalDescriptor, configuredType, calibrationDataBuilder);
                    }
                }
            }
            // The count is per handled flag: an activity hub with three enabled components counts
            // as one, and the examiner voice flag skipped on CPSElite is not counted.
            ApplicationRunningInformation.Instance.Set("Number Of Channels To Record", numberOfChannelsToBeAdded.ToString());

            // Runs in calibration only, and only when some flag produced a source. The counter is
            // given the last source the loop produced.
            if (physicalSource != null && calibrationData == null)
            {
                // The block size given to the counter is 320 samples, or 320 * 9 = 2880 on
                // CPSElite.
                int blockSize = 320;
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite) blockSize *= 9;

                // The callback ends the pass. It reads DeviceFrequency before stopping and
                // disconnecting, then builds CalibrationData from the builder with that frequency
                // and reports it. DisconnectDevice runs while IsCalibrating is still true, so
                // CalibrationEnding is first called with null and then again with the built data;
                // overrides have to expect both calls.
                new DataSampleCounter(blockSize, false, () =>
                {
                    var frequency = m_polygraphDevice.DeviceFrequency;
                    m_polygraphDevice.StopCollecting();
                    DisconnectDevice();
                    ResetDeviceDataCount();

                    calibrationDataBuilder.SetDeviceFrequency(frequency);
                    calibrationData = calibrationDataBuilder.Build();

                    CalibrationEnding(calibrationData);
                    m_options.OnCalibrationEnded(calibrationData);
                    IsCalibrating = false;
                }, physicalSource);
            }
            // Calibrate and Record pass it unchanged to ConfigureChannels.
            return digitalPortMask;
        }

        /// <summary>
        /// The config value must be a boxed Boolean. A missing or non-Boolean value makes the cast
        /// throw, which ends the Record pass through its catch.
        /// </summary>
        private bool IsHubComponentEnabled(string channelPreferencesLabel)
        {
            return (Boolean)ActiveConfigProvider.Instance.GetValue("channels.activity-hub." + channelPreferencesLabel + ".collect");
        }
        /// <summary>
        /// Builds the chain for one hub component. The sensitivity text is parsed with the current
        /// culture, and unparseable or missing text leaves the gain at 0. The seat gain is
        /// multiplied by 4, so a setting of "1.5" gives 6 for the seat and 1.5 for the other
        /// components.
        /// </summary>
        private InputSource ValueProviderForActivitySensor(PhysicalChannelSource phy, string channelPreferencesLabel)
        {
            string hs_slider_value = (String)ActiveConfigProvider.Instance.GetValue("channels.activity-hub." + channelPreferencesLabel + ".sensitivity");
            double myGain;
            double.TryParse(hs_slider_value, out myGain);
            myGain = (channelPreferencesLabel == "seat") ? myGain * 4 : myGain; // Normalize all values

            // Built inside out: a GainFilter on the raw source, a 20 Hz low-pass,
            // SignalPowerFilter with 9, then PeakEnvelopeTransformer with 36. The returned
            // GainFilter applies the user's gain on top.
            var activity_monitor = new PeakEnvelopeTransformer(new SignalPowerFilter(new EliteLowPassFilter(new GainFilter(-0.5, 1.0 / 1024.0, phy), EliteLowPassFilter.Corner.Hz20), 9), 36);
            Log.LogMessage("Adding activity hub component for " + channelPreferencesLabel + " with sensitivity set to " + myGain.ToString() + " (config was " + hs_slider_value + ")");
            return new GainFilter(0, myGain, activity_monitor);
        }
        /// <summary>
        /// Create the gain and filter methods particular to the subject microphone and voice response channels.
        /// </summary>
        /// <param name="phy">Physical channel source for the previously chosen subject microphone</param>
        public InputSource ValueProviderForSubjectMicrophone(PhysicalChannelSource phy)
        {
            // Requires m_autoSubjectVoiceMarker to exist, because its EnabledByUser is set here;
            // Record creates it before preparing channels. The microphone goes through a
            // GainFilter and a high-pass stage before the binary filter.
            var mic_filter_high_pass = new EliteHiPassFilter(new GainFilter(-650, 1, phy), EliteHiPassFilter.Corner.Hz66);
            m_autoSubjectVoiceMarker.EnabledByUser = (bool)ActiveConfigProvider.Instance.GetValue("channels.voice.response-automark.use-response-automark");
            String marktype = (String)ActiveConfigProvider.Instance.GetValue("channels.voice.response-automark.automark-sensitivity");
            // Sensitivity names map to thresholds: Low 0.4, Medium 0.3, High 0.2, Extra High 0.1.
            // Any other value, including a missing one, keeps 1.0.
            double threshold = 1.0;
            if (marktype == "Low")
            {
                threshold = 0.4;
            }
            else if (marktype == "Medium")
            {
                threshold = 0.3;
            }
            else if (marktype == "High")
            {
                threshold = 0.2;
            }
            else if (marktype == "Extra High")
            {
                threshold = 0.1;
            }
            // The last two arguments come from the view's sample rate, truncated to int: at 30 Hz
            // they are 60 and 30.
            var _tmpBinaryFilter = new BinaryFilter(mic_filter_high_pass, threshold, (int)(View.Frequency * 2), (int)View.Frequency);
            _tmpBinaryFilter.TrueValueDetected += SubjectVoiceBinaryFilter_TrueValueDetected;
            // Kept in a field so that Stop can remove the handler.
            _subjectVoiceBinaryFilter = _tmpBinaryFilter;
            return new GainFilter(0, 20, _tmpBinaryFilter);
        }

        /// <summary>
        /// Places a subject-response mark only when the marker exists, a CPSElite microphone
        /// channel has set the linked descriptor, and the user has enabled auto-marking.
        /// </summary>
        void SubjectVoiceBinaryFilter_TrueValueDetected(object sender, BinaryFilter.TrueValueEventArgs e)
        {
            if (m_autoSubjectVoiceMarker != null && _subjectVoiceLinkedChannelDescriptor != null && m_autoSubjectVoiceMarker.EnabledByUser)
            {
                m_autoSubjectVoiceMarker.MarkSubjectResponse(_subjectVoiceLinkedChannelDescriptor);
            }
        }

        /// <summary>
        /// Has no effect when no marker exists or the user has disabled auto-marking; Record starts
        /// the marker paused.
        /// </summary>
        public void SetSubjectVoiceMarkerPaused(bool paused)
        {
            if (m_autoSubjectVoiceMarker != null && m_autoSubjectVoiceMarker.EnabledByUser)
                m_autoSubjectVoiceMarker.IsPaused = paused;
        }

        /// <summary>
        /// Maps the motion setting to a threshold: Low 0.35, Medium 0.25, High 0.15, anything else
        /// 1. m_autoMotionMarker must already exist.
        /// </summary>
        void GetUserMotionAutomarkPreferences()
        {
            String marktype = (String)ActiveConfigProvider.Instance.GetValue("channels.activity-monitor2.automark");
            if (marktype == "Low")
            {
                m_autoMotionMarker.SetMotionThreshold(.35);
            }
            else if (marktype == "Medium")
            {

                m_autoMotionMarker.SetMotionThreshold(.25);
            }
            else if (marktype == "High")
            {
                m_autoMotionMarker.SetMotionThreshold(.15);
            }
            else
            {
                m_autoMotionMarker.SetMotionThreshold(1);
            }

        }

        /// <summary>
        /// Runs one recording pass with data from an earlier calibration, which must be non-null
        /// because its DeviceFrequency is read. Like Calibrate it is async void, so results arrive
        /// through OnChannelAdded, OnRecordingStarted and the error path.
        /// </summary>
        public async void Record(CalibrationData calibrationData)
        {
            Console.WriteLine("ChartRecorderBase --> Record()..");
            
            // Outside the try, so an exception here skips the disconnect and error reporting
            // below.
            OnBeforeRecord(calibrationData);
            
            try
            {
                await ConnectToDevice();

                m_physicalChannels.Clear();
                // Both markers are created before ProcessAndPrepareChannels, which feeds hub
                // inputs to the motion marker and sets the voice marker's EnabledByUser.
                m_autoMotionMarker = new AutomaticMotionMarker(View, this);
                GetUserMotionAutomarkPreferences();
                m_autoSubjectVoiceMarker = new SubjectResponseMarking(View, this, UIContext.CurrentContext.QuestionStageManager);
                m_autoSubjectVoiceMarker.IsPaused = true; // initialize the marker in a "Paused" state, so that our "Record" state is not accidentally marked.

                // Non-null calibration data selects recording mode, so each flag yields a chart
                // channel.
                byte channelConfig = ProcessAndPrepareChannels(calibrationData, null);
                if (m_physicalChannels.Count == 0)
                {
                    Log.LogMessage("Could not start " + (calibrationData != null ? "recording" : "calibrating") + " because no physical input sensors were enabled for recording. At least one channel must be enabled in the Channel Preferences to record a chart.");
                    throw new NoChannelsConfiguredException();
                }

                ApplicationRunningInformation.Instance.Set("Is Recording Now", "True");
                ApplicationRunningInformation.Instance.Set("Number Of Data Samples Recorded So Far", "0");

                // The frequency measured during calibration is stored for this pass.
                m_observedDeviceFrequency = calibrationData.DeviceFrequency;

                // Sampling rate and channel byte are sent after the channels are prepared.
                // Collection itself starts in PolygraphDevice_CommandCompleted, once the
                // ConfigureChannels command completes.
                await m_polygraphDevice.ConfigureSamplingRate(0);
                await m_polygraphDevice.ConfigureChannels(channelConfig);

                // Runs once both commands have been sent, regardless of when CommandCompleted
                // starts collection.
                OnRecordStarting(calibrationData);
                Console.WriteLine("ChartRecorderBase --> Record()..   S/N = " + DeviceSerialNumber);
                Log.LogMessage("Chart recording starting with " + PolygraphDeviceType.ToString() + ", reported firmware " + DeviceFirmwareVersion + ", reported serial number " + DeviceSerialNumber);
            }
            catch (Exception exx)
            {
                string ex_msg = exx.Message;
                if (exx is DeviceConnectionFailedException && ex_msg == "") ex_msg = "Device not connected";

                // Failures go through the same handler as device errors: the device is stopped and
                // disconnected, OnRecordingStopped(true) is queued, and OnDeviceError runs.
                PolygraphDevice_ErrorOccured(null, new CPSErrorEventArgs(ex_msg, exx));
            }
        }

        /// <summary>
        /// Asks the subclass for the calibration input of one flag, then registers an aggregator
        /// for that flag on the builder. Piezo and pneumatic respiration share the AR or TR
        /// aggregator, blood pressure and finger cuff share the BloodPressureGDXCalculator, and the
        /// voice flags get none.
        /// </summary>
        private void ConfigureChannelForCalibrationInternal(PhysicalChannelSource phy, SignalDescriptor sigDescriptor, CollectChannelTypes collectType, CalibrationData.Builder calibrationDataBuilder)
        {
            var raw_source = ConfigureChannelForCalibration(phy, sigDescriptor, collectType, calibrationDataBuilder);

            switch (collectType)
            {
                case CollectChannelTypes.AbdominalRespirationPiezo:
                case CollectChannelTypes.AbdominalRespirationPneumatic:
                    calibrationDataBuilder.SetARAggregator(new GainAggregate(0.05, 0.05, 1, 100.0, 100.0, raw_source));
                    break;
                case CollectChannelTypes.ThoracicRespirationPiezo:
                case CollectChannelTypes.ThoracicRespirationPneumatic:
                    calibrationDataBuilder.SetTRAggregator(new GainAggregate(0.05, 0.05, 1, 100.0, 100.0, raw_source));
                    break;
                case CollectChannelTypes.ActivityMonitor:
                    calibrationDataBuilder.SetAMAggregator(new GainAggregate(0.05, 0.5, 1, 1000, 100, raw_source));
                    break;
                case CollectChannelTypes.Aux1:
                    calibrationDataBuilder.SetSPAggregator(new GainAggregate(0.05, 0.05, 0.6, 200, 100, raw_source));
                    break;
                case CollectChannelTypes.BloodPressure:
                case CollectChannelTypes.FingerCuff:
                    calibrationDataBuilder.SetBPGDX0Calculator(new BloodPressureGDXCalculator(raw_source));
                    break;
                case CollectChannelTypes.SkinConductance:
                case CollectChannelTypes.SkinResistance:
                    calibrationDataBuilder.SetEDAAggregator(new GainAggregate(0.05, 0.05, 1, 100.0, 100.0, raw_source));
                    break;
                case CollectChannelTypes.Aux2_Undefined:
                case CollectChannelTypes.Aux2_SeatMotionSensor:
                case CollectChannelTypes.Aux2_FootMotionSensor:
                case CollectChannelTypes.Aux2_ArmMotionSensor:
                case CollectChannelTypes.Aux2_ActivityHub:
                    calibrationDataBuilder.SetAM2Aggregator(new GainAggregate(0.05, 0.5, 1, 1000, 100, raw_source)); // Aux2
                    break;
                case CollectChannelTypes.Plethysmograph:
                    // Plethysmograph aggregation is added only on CPSElite; on other devices the
                    // subclass still configures the input, but no aggregator is set.
                    if (m_polygraphDevice.DeviceType == PolygraphDeviceType.CPSElite)
                    {
                        calibrationDataBuilder.SetPLEAggregator(new GainAggregate(0.1, 0.1, 1, 100.0, 100.0, raw_source));
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens a pass: it subscribes the five device handlers, resets the per-pass state,
        /// requests status and waits for the first reply. The returned device is m_polygraphDevice
        /// itself.
        /// </summary>
        private async Task<IPolygraphDevice> ConnectToDevice()
        {
            OnBeforeConnect();

            // DisconnectDevice removes exactly these five handlers. Every pass that reaches this
            // point has to end in DisconnectDevice, or the next pass receives each event twice.
            m_polygraphDevice.DataReceived += PolygraphDevice_DataReceived;
            m_polygraphDevice.StatusReceived += PolygraphDevice_StatusReceived;
            m_polygraphDevice.ErrorOccured += PolygraphDevice_ErrorOccured;
            m_polygraphDevice.ReceiveTimedout += PolygraphDevice_ReceiveTimedout;
            m_polygraphDevice.CommandCompleted += PolygraphDevice_CommandCompleted;

            // Both are reset before RequestStatus, so a status from an earlier pass cannot release
            // the wait and CommandCompleted can start collection again.
            firstStatusReceivedEvent.Reset();
            m_collectingStarted = 0;
            await m_polygraphDevice.RequestStatus();

            // Wait blocks the calling thread for up to 1750 ms. The event is set by
            // PolygraphDevice_StatusReceived, which has to run on another thread while this one
            // waits.
            if (!firstStatusReceivedEvent.Wait(TimeSpan.FromMilliseconds(1750)))
            {
                // On timeout the handlers stay subscribed; the callers' catch blocks reach
                // DisconnectDevice to remove them.
                throw new TimeoutException("The polygraph instrument connection failed. The instrument is not responding to status requests!");
            }

            ApplicationRunningInformation.Instance.Set("Last Reported Device Type", PolygraphDeviceType.ToString());
            ApplicationRunningInformation.Instance.Set("Last Reported Device State", "Connected");

            m_options.OnDeviceConnected();
            return m_polygraphDevice;
        }

        /// <summary>
        /// Ends a pass: it stops collection if running, removes the handlers ConnectToDevice added,
        /// and closes any open calibration with CalibrationEnding(null). Exceptions are logged and
        /// reported through OnDeviceError rather than thrown, so the steps after a failure are
        /// skipped.
        /// </summary>
        private void DisconnectDevice()
        {
            try
            {
                OnBeforeDisconnect();

                if (m_polygraphDevice.OperatingMode == PolygraphDeviceOperatingMode.Collecting)
                {
                    m_polygraphDevice.StopCollecting();
                }

                m_polygraphDevice.ErrorOccured -= PolygraphDevice_ErrorOccured;
                m_polygraphDevice.ReceiveTimedout -= PolygraphDevice_ReceiveTimedout;
                m_polygraphDevice.DataReceived -= PolygraphDevice_DataReceived;
                m_polygraphDevice.StatusReceived -= PolygraphDevice_StatusReceived;
                m_polygraphDevice.CommandCompleted -= PolygraphDevice_CommandCompleted;
                m_options.OnDeviceDisconnected();

                ApplicationRunningInformation.Instance.Set("Last Reported Device Type", PolygraphDeviceType.ToString());
                ApplicationRunningInformation.Instance.Set("Last Reported Device State", "Disconnected");

                // A calibration still running at disconnect ends without data.
                if (IsCalibrating)
                {
                    CalibrationEnding(null);
                }
                IsCalibrating = false;
            }
            catch (Exception exx)
            {
                Log.LogError("An error occured while trying to disconnect the polygraph instrument: " + exx.Message + ".", exx);
                Log.Debug("Exception", "Error Occured: \n\n" + exx.Message + "\n\n" + exx.StackTrace);
                OnDeviceError(new CPSErrorEventArgs(exx.ToString()));
            }
        }

        /// <summary>
        /// Handles a device receive timeout: it stops and disconnects, swallowing any failure, then
        /// queues OnRecordingStopped(true) on the WPF dispatcher and calls the subclass hook.
        /// </summary>
        void PolygraphDevice_ReceiveTimedout(object sender, EventArgs e)
        {
            try
            {
                if (m_polygraphDevice != null)
                {
                    if (m_polygraphDevice.OperatingMode == PolygraphDeviceOperatingMode.Collecting)
                    {
                        m_polygraphDevice.StopCollecting();
                    }
                    DisconnectDevice();
                }
            }
            catch
            {
            }

            // BeginInvoke only queues the callback, so OnDeviceReceiveTimeout below can run before
            // OnRecordingStopped.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    m_options.OnRecordingStopped(true);
                }
                catch { }
            }));

            OnDeviceReceiveTimeout();
        }

        /// <summary>
        /// Stores the serial number and firmware text (null when the device has no firmware info)
        /// on every status, then releases ConnectToDevice's wait.
        /// </summary>
        private void PolygraphDevice_StatusReceived(object sender, Prinonia.Polygraph.MUSTREVIEW.StatusReceivedEventArgs e)
        {
            DeviceSerialNumber = m_polygraphDevice.SerialNumber;
            DeviceFirmwareVersion = m_polygraphDevice.FirmwareInfo?.ToString();
            Log.LogMessage("Chart recording, polygraph device status received:  S/N = " + DeviceSerialNumber + ", FW = " + DeviceFirmwareVersion + " (from device " + sender.GetHashCode() + "/" + m_polygraphDevice.GetHashCode() + ")");
            firstStatusReceivedEvent.Set();
        }

        /// <summary>
        /// Same shutdown as the timeout path, but it ends in OnDeviceError; Record also calls it
        /// directly with a null sender.
        /// </summary>
        private void PolygraphDevice_ErrorOccured(object sender, CPSErrorEventArgs e)
        {
            try
            {
                if (m_polygraphDevice != null)
                {
                    if (m_polygraphDevice.OperatingMode == PolygraphDeviceOperatingMode.Collecting)
                    {
                        m_polygraphDevice.StopCollecting();
                    }
                    DisconnectDevice();
                }
            }
            catch
            {
            }

            // Queued, as on the timeout path, so OnDeviceError below may run first.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    m_options.OnRecordingStopped(true);
                }
                catch { }
            }));

            OnDeviceError(e);
        }

        /// <summary>
        /// Interlocked.Exchange writes 1 and returns the old value. The first matching completion
        /// of a pass reads 0 and starts collecting; every later one reads 1 and is ignored until
        /// ConnectToDevice writes 0.
        /// </summary>
        private void PolygraphDevice_CommandCompleted(object sender, CommandCompletedEventArgs e)
        {
            // Only completion of the channel configuration starts collecting, once per pass (the
            // CPSpro and the simulator answer ConfigureSamplingRate as a ConfigureChannels command
            // too), using whatever physical channels are registered at that moment.
            if (e.Command.OutCode == Prinonia.Polygraph.CommandCode.ConfigureChannels && Interlocked.Exchange(ref m_collectingStarted, 1) == 0)
            {
                // Whatever is in m_physicalChannels at this moment is collected, including the
                // CPSElite temperature sources.
                m_polygraphDevice.StartCollecting(m_physicalChannels.Values);

                // IsCalibrating decides which start is reported.
                if (IsCalibrating)
                {
                    CalibrationStarting();
                    m_options.OnCalibrationStarted();
                }
                else
                {
                    m_options.OnRecordingStarted();
                }
            }
        }

        /// <summary>
        /// Runs for every sample event; the live readouts are polled at a lower rate and forwarded
        /// only when they change.
        /// </summary>
        private void PolygraphDevice_DataReceived(object sender, DataReceivedEventArgs e)
        {
            // SampleIndex 0, 20, 40 and so on trigger a poll of the four abstract getters.
            if (m_options != null && e.SampleIndex % 20 == 0)
            {
                // Blood pressure, pulse rate and skin resistance are compared as truncated ints.
                // The last values start at 0, so a first reading that truncates to 0 is never
                // sent.
                int bp = (int)GetCurrentBloodPressureValue();
                if (m_lastBloodPressure != bp)
                {
                    m_options.OnPressureUpdate(bp);
                    m_lastBloodPressure = bp;
                }
                int pr = (int)GetCurrentPulseRateValue();
                if (m_lastPulseRate != pr)
                {
                    m_options.OnPulseRateUpdate(pr);
                    m_lastPulseRate = pr;
                }
                int sr = (int)GetCurrentSkinResistanceValue();
                if (m_lastSkinResistance != sr)
                {
                    m_options.OnEDAUpdateResistance(sr);
                    m_lastSkinResistance = sr;
                }
                // Conductance is compared in hundredths but the raw value is forwarded. After
                // 4.561 has been sent (456), a later 4.569 also gives 456 and sends nothing, while
                // 4.571 gives 457 and sends 4.571.
                double sc = GetCurrentSkinConductanceValue();
                if (m_lastSkinConductance != (int)(sc * 100))
                {
                    m_options.OnEDAUpdateConductance(sc);
                    m_lastSkinConductance = (int)(sc * 100);
                }
            }

            // Every 256th sample index (0, 256, 512 and so on) refreshes the running-information
            // entry.
            if ((e.SampleIndex & 255) == 0)
            {
                ApplicationRunningInformation.Instance.Set("Number Of Data Samples Recorded So Far", e.SampleIndex.ToString());
            }

            // Runs after the readout updates, on every sample event.
            OnDeviceDataReceived();
        }
        /// <summary>
        /// Subclass hooks with empty defaults; CalibrationStarting runs right after collection
        /// starts in a calibration pass.
        /// </summary>
        protected virtual void CalibrationStarting() { }

        /// <summary>
        /// Null means the calibration ended without data, either from an error in Calibrate or from
        /// a disconnect while calibrating; the sample-counter callback passes the built data.
        /// </summary>
        protected virtual void CalibrationEnding(CalibrationData calibrationData) { }

        protected virtual void OnDeviceDataReceived() { }

        /// <summary>
        /// Called only from ResetDeviceDataCount, including at the end of calibration.
        /// </summary>
        protected virtual void OnDeviceDataCountReset() { }

        /// <summary>
        /// Runs before the device handlers are subscribed.
        /// </summary>
        protected virtual void OnBeforeConnect() { }

        /// <summary>
        /// Runs before collection is stopped and the handlers are removed.
        /// </summary>
        protected virtual void OnBeforeDisconnect() { }

        /// <summary>
        /// Receives the same calibration data that Record was given, before any connect.
        /// </summary>
        protected virtual void OnBeforeRecord(CalibrationData calibrationData) { }

        /// <summary>
        /// Runs after the sampling rate and channel mask have been sent.
        /// </summary>
        protected virtual void OnRecordStarting(CalibrationData calibrationData) { }

        /// <summary>
        /// Runs before the markers and the voice filter are released.
        /// </summary>
        protected virtual void OnBeforeStop() { }

        /// <summary>
        /// Runs inside Calibrate's try, so its exceptions take the calibration error path.
        /// </summary>
        protected virtual void OnBeforeCalibrate() { }

        /// <summary>
        /// Maps a physical type to its preferences key fragment. Types without one, such as
        /// Digital, return null.
        /// </summary>
        protected string GetChannelNomenclatureInConfig(PhysicalChannelType type)
        {
            // Pairs share one key: AUX1 and AUX2 give "aux", BP and FC give "cuff-pressure", SC
            // and SR give "electrodermal". CPSElite-only types such as ARz, TRz, the temperature
            // sources and the hub movement types fall to the default and return null.
            switch (type)
            {
                case PhysicalChannelType.AM: return "activity-monitor";

                case PhysicalChannelType.AR: return "abdominal-respiration";
                case PhysicalChannelType.AUX1:
                case PhysicalChannelType.AUX2: return "aux";
                case PhysicalChannelType.BP:
                case PhysicalChannelType.FC: return "cuff-pressure";
                case PhysicalChannelType.Digital: return null;
                case PhysicalChannelType.ExaminerVoice: return "examiner-voice";
                case PhysicalChannelType.PL: return "plethysmograph";
                case PhysicalChannelType.SC:
                case PhysicalChannelType.SR: return "electrodermal";
                case PhysicalChannelType.SubjectVoice: return "voice";
                case PhysicalChannelType.TR: return "thoracic-respiration";
                default: return null;
            }
        }

        /// <summary>
        /// Stamps the waypoint with the current device sample count.
        /// </summary>
        public WayPoint AddWaypoint(string type)
        {
            var pt = new WayPoint(type, DeviceDataCount);
            // Once the list holds 301 entries, the next call clears it first, so it then holds
            // only the new waypoint.
            if (m_wayPoints.Count > 300) m_wayPoints.Clear();
            m_wayPoints.Add(pt);
            return pt;
        }

        /// <summary>
        /// Builds one line per waypoint, each ending in a newline; an empty list gives "".
        /// </summary>
        public string GetWayPointString()
        {
            string result = "";
            foreach (WayPoint pt in m_wayPoints)
            {
                result += pt + "\n";
            }
            return result;
        }

        /// <summary>
        /// Polled by PolygraphDevice_DataReceived every 20th sample for the live readouts.
        /// </summary>
        public abstract double GetCurrentSkinResistanceValue();
        public abstract double GetCurrentSkinConductanceValue();
        public abstract double GetCurrentBloodPressureValue();
        public abstract double GetCurrentPulseRateValue();

        /// <summary>
        /// OnDeviceError is called from Calibrate's catch, from the device error handler and from a
        /// failing DisconnectDevice; OnDeviceReceiveTimeout is called only from the timeout
        /// handler.
        /// </summary>
        protected abstract void OnDeviceError(CPSErrorEventArgs e);
        protected abstract void OnDeviceReceiveTimeout();

        protected abstract IViewChannel ConstructChannel(SignalDescriptor sigDesc);
        /// <summary>
        /// Returns the view channel that ProcessAndPrepareChannels reports through OnChannelAdded;
        /// the source may be a raw physical channel or the hub multiplexer.
        /// </summary>
        protected abstract IViewChannel ConfigureChannelForRecording(InputSource signalSource, SignalDescriptor sigDescriptor, CollectChannelTypes collectType, CalibrationData calibrationData);
        /// <summary>
        /// Returns the input that ConfigureChannelForCalibrationInternal wraps in the aggregator
        /// for the flag.
        /// </summary>
        protected abstract InputSource ConfigureChannelForCalibration(PhysicalChannelSource phy, SignalDescriptor sigDescriptor, CollectChannelTypes collectType, CalibrationData.Builder calibrationDataBuilder);
        /// <summary>
        /// Last forwarded readouts, used for change detection; conductance is kept in hundredths.
        /// </summary>
        private int m_lastBloodPressure;
        private int m_lastPulseRate;
        private int m_lastSkinResistance;
        private int m_lastSkinConductance;


        /// <summary>
        /// Set only by the CPSElite microphone branch; without it, voice detections place no marks.
        /// </summary>
        private SignalDescriptor _subjectVoiceLinkedChannelDescriptor = null;
        private string _subjectVoiceSourceLabel = null;

        public abstract double[] GetOriginalBPData();
        public abstract double[] GetOriginalEDAData();

        bool _isTimedout = false;
        /// <summary>
        /// Held so that Stop can unsubscribe it and drop it.
        /// </summary>
        private BinaryFilter _subjectVoiceBinaryFilter = null;
    }
}
