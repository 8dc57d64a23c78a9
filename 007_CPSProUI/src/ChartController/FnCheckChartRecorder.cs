/*
 * Builds the signal-processing chains that turn each physical polygraph input into a drawable
 * channel while recording, and a separate chain that is sampled while calibrating. Each chain
 * depends on the channel type and on whether the device is CPSElite or another model. Building a
 * recording chain also sets side outputs: a blood pressure and pulse calculator, instant skin
 * resistance and conductance providers, and monitors over the BP and EDA signals before display
 * scaling. The public getters read those side outputs and return 0 or an empty array until the
 * matching channel has been configured. The base-class lifecycle hooks add named waypoints, and
 * the error and timeout hooks log the problem and show a localized dialog.
 */
using System;
using CPSCore.CPS;
using CPSProUI.ChartController.Wpf;
using CPSProUI.i18n;
using CPSProUI.Providers;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Inputs;
using Prinonia.Polygraph.CpsPro.Inputs;
using HighPassFilter = Prinonia.Polygraph.Inputs.HighPassFilter;

namespace CPSProUI.ChartController
{
    /// <summary>
    /// Recorder whose per-channel chains differ from other ChartRecorderBase subclasses. Its
    /// side-output fields are written only by ConfigureChannelForRecording.
    /// </summary>
    public class FnCheckChartRecorder : ChartRecorderBase
    {
        /// <summary>
        /// Kept from the constructor; the same options object is also passed to the base
        /// constructor.
        /// </summary>
        private ChartRecorderOptions m_options;
        /// <summary>
        /// Monitor over the BP signal before the display gain stage. BloodPressure and FingerCuff
        /// configuration both assign it, so whichever of those channels is configured last owns it.
        /// GetOriginalBPData reads it.
        /// </summary>
        private DataMonitor m_OriginalBPData;
        /// <summary>
        /// Monitor over the smoothed EDA signal. SkinConductance and SkinResistance configuration
        /// both assign it, so the last one configured wins. GetOriginalEDAData reads it.
        /// </summary>
        private DataMonitor m_OriginalEDAData;
        /// <summary>
        /// Fed from the same source as m_OriginalBPData and replaced each time a BloodPressure or
        /// FingerCuff channel is configured for recording.
        /// </summary>
        private BloodPressureAndPulseCalculator m_bpCalculator;
        /// <summary>
        /// Reads the skin resistance chain ahead of the final rolling average, so it is not
        /// smoothed as much as the drawn trace.
        /// </summary>
        private InstantValueProvider m_skinResistanceProvider;
        /// <summary>
        /// Reads the skin conductance chain after the limiters but before any low-pass or rolling
        /// average.
        /// </summary>
        private InstantValueProvider m_skinConductanceProvider;

        /// <summary>
        /// The options are stored here and also passed to the base class, together with the view,
        /// the device and the device service.
        /// </summary>
        internal FnCheckChartRecorder(
            ChartRecorderOptions options,
            IViewChart viewChart,
            IPolygraphDevice polygraphDevice,
            Services.IPolygraphDeviceService polygraphSvc)
            : base(options, viewChart, polygraphDevice, polygraphSvc)
        {
            this.m_options = options;
        }

        protected override IViewChannel ConstructChannel(SignalDescriptor sigDesc)
        {
            // Every channel, in recording and in calibration alike, is created through the WPF
            // factory. ConfigureChannelForRecording casts the result to ViewChannelImpl.
            return WpfViewFactory.CreateChannelForFnCheck(sigDesc);
        }

        /// <summary>
        /// Empty overrides of the calibration hooks. This recorder keeps no state of its own
        /// between the start and end of calibration.
        /// </summary>
        protected override void CalibrationStarting()
        {
            // Nothing to do here
        }

        protected override void CalibrationEnding(CalibrationData calibrationData)
        {
            // Nothing to do here
        }

        protected override void OnDeviceDataReceived()
        {

        }

        /// <summary>
        /// Returns 0 until a SkinResistance channel has been configured for recording. Calibration
        /// setup never assigns the provider.
        /// </summary>
        public override double GetCurrentSkinResistanceValue()
        {
            if (m_skinResistanceProvider == null)
            {
                return 0;
            }

            return m_skinResistanceProvider.Value;
        }

        /// <summary>
        /// Returns 0 until a SkinConductance channel has been configured for recording.
        /// </summary>
        public override double GetCurrentSkinConductanceValue()
        {
            if (m_skinConductanceProvider == null)
            {
                return 0;
            }

            return m_skinConductanceProvider.Value;
        }

        /// <summary>
        /// Returns 0 until a BloodPressure or FingerCuff recording chain has created the
        /// calculator.
        /// </summary>
        public override double GetCurrentBloodPressureValue()
        {
            if (m_bpCalculator == null)
            {
                return 0;
            }

            return m_bpCalculator.BloodPressure;
        }

        /// <summary>
        /// Shares its calculator with GetCurrentBloodPressureValue, so both values come from the
        /// same source signal.
        /// </summary>
        public override double GetCurrentPulseRateValue()
        {
            if (m_bpCalculator == null)
            {
                return 0;
            }

            return m_bpCalculator.PulseRate;
        }

        /// <summary>
        /// Logs the device message and shows a localized error dialog. Unlike the timeout hook, it
        /// adds no waypoint.
        /// </summary>
        protected override void OnDeviceError(CPSErrorEventArgs e)
        {
            Log.LogError("The following CPS Instrument error was detected while tring to communicate with the hardware: " + e.Message, null);

            NavigationManager.ShowError(I18n.tr("cpsproi18n_runchart_instrument_not_responding_error"), I18n.tr("cpsproi18n_general_error_instrument_lost_title"));
        }

        protected override void OnDeviceReceiveTimeout()
        {
            // The waypoint is added first, so the chart is marked before the log entry is written
            // and the dialog is shown.
            this.AddWaypoint("Timedout");

            Log.LogError("The CPS Instrument timed out while the software was trying to communicate with it.", null);

            NavigationManager.ShowError(I18n.tr("cpsproi18n_runchart_instrument_not_responding_error2"), I18n.tr("cpsproi18n_general_error_instrument_malfunction_title"));
        }

        protected override void OnDeviceDataCountReset()
        {
            // This hook and the following On* hooks each add one named waypoint, so the matching
            // device event is marked on the chart.
            this.AddWaypoint("ResetDeviceDataCount");
        }

        protected override void OnBeforeConnect()
        {
            this.AddWaypoint("Connect");
        }

        protected override void OnBeforeDisconnect()
        {
            this.AddWaypoint("Disconnect");
        }

        protected override void OnBeforeRecord(CalibrationData calibrationData)
        {
            this.AddWaypoint("Record");
        }

        protected override void OnBeforeStop()
        {
            this.AddWaypoint("Stop");
        }

        protected override void OnBeforeCalibrate()
        {
            this.AddWaypoint("Calibrate");
        }

        /// <summary>
        /// Returns a new empty array rather than null when no BP channel has been configured, so
        /// callers can read its length without a null check.
        /// </summary>
        public override double[] GetOriginalBPData()
        {
            if (m_OriginalBPData == null)
            {
                return new double[0];
            }

            return m_OriginalBPData.Data;
        }

        /// <summary>
        /// Returns an empty array when neither EDA channel has been configured for recording.
        /// </summary>
        public override double[] GetOriginalEDAData()
        {
            if (m_OriginalEDAData == null)
            {
                return new double[0];
            }

            return m_OriginalEDAData.Data;
        }

        /// <summary>
        /// Chooses a chain by collectType and device type, leaving its final stage in source, and
        /// then attaches that chain to a newly constructed channel. Any channel type with no case
        /// here leaves source null, so the method returns null and drops the channel it
        /// constructed. The BP and EDA cases also replace the recorder's side-output fields.
        /// </summary>
        protected override IViewChannel ConfigureChannelForRecording(InputSource phy, SignalDescriptor sigDescriptor, CollectChannelTypes collectType, CalibrationData data)
        {
            // Starts as false, so a case that never assigns it, such as
            // AbdominalRespirationPneumatic, is drawn as a normal trace.
            bool isFlatline = false;
            // Base factor for the window sizes. It gives 6*27 = 162 samples on Elite respiration,
            // 6*3 = 18 on other respiration, 5*6 = 30 on EDA, and 8*(6/3) = 16 on motion channels,
            // where 6/3 is integer division.
            int newScaleX200 = 6;
            InputSource source = null;
            // The channel is built before the switch, even for types that end up returning null.
            // The cast throws if the factory returns any other IViewChannel type.
            ViewChannelImpl channel = (ViewChannelImpl)this.ConstructChannel(sigDescriptor);

            switch (collectType)
            {
                case CollectChannelTypes.AbdominalRespirationPiezo:
                    // Elite: a fixed 20 Hz low-pass, a 162-sample average, and a gain stage with
                    // the constants 200 and -0.4. No stored calibration values are used.
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        EliteLowPassFilter filter = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz20);

                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(newScaleX200 * 27, filter);

                        source = new GainFilter(200, -0.4, smoothingFilter);
                    }
                    else
                    {
                        // Other devices: a 1 Hz biquad and an 18-sample average, then the stored
                        // AR offset (negated) and gain. Without AR calibration the gain stage gets
                        // 0 and 1.
                        TwoPoleBiquadFilter filter = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);

                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(newScaleX200 * 3, filter);

                        if (data.AR != null)
                        {
                            source = new GainFilter(-data.AR.Offset, data.AR.Gain, smoothingFilter);
                        }
                        else
                        {
                            source = new GainFilter(0, 1, smoothingFilter);
                        }
                    }

                    isFlatline = false;

                    break;

                case CollectChannelTypes.AbdominalRespirationPneumatic:
                    // Elite pneumatic: the AR regression coefficients are applied first, then the
                    // value is converted from psi to mmHg, low-passed, averaged over 162 samples
                    // and scaled by -0.66. This needs data.EliteCalibrationData with ARData.
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        var stage1 = new CalibratedInputSource(phy, data.EliteCalibrationData.ARData.RegressionCoefficients);
                        var stage2 = new PsiToMmhgConverter(stage1);
                        var filter = new EliteLowPassFilter(stage2, EliteLowPassFilter.Corner.Hz20);
                        var smoothingFilter = new RollingAverageSmoothingFilter(newScaleX200 * 27, filter);

                        source = new GainFilter(0, -0.66, smoothingFilter);
                    }
                    else
                    {
                        TwoPoleBiquadFilter filter = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(newScaleX200 * 3, filter);

                        if (data.AR != null)
                        {
                            // The same as the piezo chain except that the offset is lowered by a
                            // further 10. For example, AR.Offset 3 gives -13.
                            source = new GainFilter(-data.AR.Offset - 10, data.AR.Gain, smoothingFilter);
                        }
                        else
                        {
                            source = new GainFilter(0, 1, smoothingFilter);
                        }
                    }

                    break;

                case CollectChannelTypes.ThoracicRespirationPiezo:
                    // Same chains as abdominal piezo, but the non-Elite branch reads the TR
                    // calibration.
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        EliteLowPassFilter filter = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz20);

                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(newScaleX200 * 27, filter);

                        source = new GainFilter(200, -0.4, smoothingFilter);
                    }
                    else
                    {
                        TwoPoleBiquadFilter filter = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);

                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(newScaleX200 * 3, filter);

                        if (data.TR != null)
                        {
                            source = new GainFilter(-data.TR.Offset, data.TR.Gain, smoothingFilter);
                        }
                        else
                        {
                            source = new GainFilter(0, 1, smoothingFilter);
                        }
                    }

                    break;

                case CollectChannelTypes.ThoracicRespirationPneumatic:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Same as the abdominal pneumatic chain, but it uses the TR regression
                        // coefficients.
                        var stage1 = new CalibratedInputSource(phy, data.EliteCalibrationData.TRData.RegressionCoefficients);
                        var stage2 = new PsiToMmhgConverter(stage1);
                        var filter = new EliteLowPassFilter(stage2, EliteLowPassFilter.Corner.Hz20);
                        var smoothingFilter = new RollingAverageSmoothingFilter(newScaleX200 * 27, filter);

                        source = new GainFilter(0, -0.66, smoothingFilter);

                    }
                    else
                    {
                        TwoPoleBiquadFilter filter = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);

                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(newScaleX200 * 3, filter);

                        if (data.TR != null)
                        {
                            // As with the abdominal pneumatic chain, the negated TR offset is
                            // lowered by 10.
                            source = new GainFilter(-data.TR.Offset - 10, data.TR.Gain, smoothingFilter);
                        }
                        else
                        {
                            source = new GainFilter(0, 1, smoothingFilter);
                        }
                    }

                    isFlatline = false;

                    break;

                case CollectChannelTypes.ActivityMonitor:
                    // Set before the device branch, so this channel is drawn as a flatline on
                    // every device.
                    isFlatline = true;
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Elite: a Hz2 low-pass, a 24-sample average and a Hz2 high-pass, with no
                        // gain stage.
                        var eliteLowPass = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz2);
                        var smoothingFilter = new RollingAverageSmoothingFilter(24, eliteLowPass);
                        source = new EliteHiPassFilter(smoothingFilter, EliteHiPassFilter.Corner.Hz2);
                    }
                    else
                    {
                        // Other devices: a 12 Hz low-pass, a 16-sample average, a high-pass, and
                        // then the AM offset and gain. Here the offset is used as stored, not
                        // negated as in the respiration cases.
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(8 * (newScaleX200 / 3), filter);
                        HighPassFilter highPassFilter = new HighPassFilter(HighPassFilter.Type.TwoPole_46Hz_1Fc, smoothingFilter, 0);

                        source = new GainFilter(data.AM.Offset, data.AM.Gain, highPassFilter);
                    }
                    break;

                case CollectChannelTypes.Aux1:
                    {
                        // The same chain is used on every device: a 12 Hz low-pass and a 3-sample
                        // average.
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                        RollingAverageSmoothingFilter rAvg = new RollingAverageSmoothingFilter(3, filter);
                        // yGain is one tenth of SP.Gain, and the offset is minus SP.Average times
                        // yGain. For example, SP.Gain 20 and SP.Average 3 give yGain 2 and offset
                        // -6.
                        var yOffset = data.SP.Gain * 0.10;
                        var yGain = yOffset;
                        source = new GainFilter(-data.SP.Average * yGain, yGain, rAvg);
                        isFlatline = false;
                    }
                    break;

                case CollectChannelTypes.Aux2_Undefined:
                case CollectChannelTypes.Aux2_SeatMotionSensor:
                case CollectChannelTypes.Aux2_FootMotionSensor:
                case CollectChannelTypes.Aux2_ArmMotionSensor:
                case CollectChannelTypes.Aux2_ActivityHub:
                    // Elite applies only a gain of 500 to the raw input. Other devices reuse the
                    // ActivityMonitor chain with the AM2 calibration in place of AM.
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        source = new GainFilter(0, 500, phy);
                    }
                    else
                    {
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(8 * (newScaleX200 / 3), filter);
                        HighPassFilter highPassFilter = new HighPassFilter(HighPassFilter.Type.TwoPole_46Hz_1Fc, smoothingFilter, 0);

                        source = new GainFilter(data.AM2.Offset, data.AM2.Gain, highPassFilter);
                    }

                    isFlatline = true;
                    break;

                case CollectChannelTypes.BloodPressure:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Elite: the raw input is averaged over 36 samples before the BP
                        // regression coefficients and the psi-to-mmHg conversion. That mmHg source
                        // feeds three consumers: the original-data monitor, the calculator (given
                        // 360 and 2 from these locals), and the display gain stage with -45 and
                        // 1.5.
                        int secondsToCalculateOver = 2;
                        int dataRate = 360;

                        var calibratedSource = new CalibratedInputSource(new RollingAverageSmoothingFilter(36, phy), data.EliteCalibrationData.BPData.RegressionCoefficients);
                        var psiToMmHgSource = new PsiToMmhgConverter(calibratedSource);
                        m_OriginalBPData = new DataMonitor(psiToMmHgSource);
                        m_bpCalculator = new Prinonia.Polygraph.Inputs.BloodPressureAndPulseCalculator(psiToMmHgSource, dataRate, secondsToCalculateOver, true);
                        // The calculator gets BPGDX0 from the calibration data on both device
                        // branches.
                        m_bpCalculator.GDX0 = data.BPGDX0;
                        isFlatline = false;
                        source = new GainFilter(-45, 1.5, psiToMmHgSource);
                    }
                    else
                    {
                        // Other devices: the monitor and the calculator read the smoothed signal
                        // before the display gain stage, so GetOriginalBPData returns values
                        // without that stage's scaling.
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_1Hz, phy);
                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(4, filter);
                        m_OriginalBPData = new DataMonitor(smoothingFilter);
                        m_bpCalculator = new Prinonia.Polygraph.Inputs.BloodPressureAndPulseCalculator(smoothingFilter);

                        double yGain = 0.4;
                        // The gain is 0.000013342*0.4 = 0.0000053368, and the offset is -(5.1E6 -
                        // BPGDX0) times that gain. For example, BPGDX0 equal to 5.1E6 gives an
                        // offset of 0.
                        var gainFilter = new GainFilter(-(5.1E6 - data.BPGDX0) * 0.000013342 * yGain, 0.000013342 * yGain, smoothingFilter);
                        m_bpCalculator.GDX0 = data.BPGDX0;

                        isFlatline = false;
                        source = gainFilter;
                    }

                    break;

                case CollectChannelTypes.ExaminerVoice:
                    // Fixed gain of 25 with no filtering, drawn as a flatline. SubjectVoice uses
                    // -25 instead.
                    GainFilter examinerGain = new GainFilter(0, 25, phy);
                    isFlatline = true;
                    source = examinerGain;
                    break;

                case CollectChannelTypes.FingerCuff:
                    // The Elite branch is the same as BloodPressure and overwrites the same BP
                    // fields.
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        int secondsToCalculateOver = 2;
                        int dataRate = 360;

                        var calibratedSource = new CalibratedInputSource(new RollingAverageSmoothingFilter(36, phy), data.EliteCalibrationData.BPData.RegressionCoefficients);
                        var psiToMmHgSource = new PsiToMmhgConverter(calibratedSource);
                        m_OriginalBPData = new DataMonitor(psiToMmHgSource);
                        m_bpCalculator = new Prinonia.Polygraph.Inputs.BloodPressureAndPulseCalculator(psiToMmHgSource, dataRate, secondsToCalculateOver, true);
                        m_bpCalculator.GDX0 = data.BPGDX0;
                        isFlatline = false;
                        source = new GainFilter(-45, 1.5, psiToMmHgSource);
                    }
                    else
                    {
                        // Other devices: the calculator and monitor use the same smoothed source
                        // as BloodPressure. The display instead goes through
                        // BloodPressureGainFilter with fixed constants, then a further 0.15 gain,
                        // and BPGDX0 affects only the calculator.
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_1Hz, phy);
                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(4, filter);
                        m_OriginalBPData = new DataMonitor(smoothingFilter);
                        m_bpCalculator = new Prinonia.Polygraph.Inputs.BloodPressureAndPulseCalculator(smoothingFilter);

                        var bpFilter = new BloodPressureGainFilter(-709530, 0.007801740000000001, 160, smoothingFilter);
                        m_bpCalculator.GDX0 = data.BPGDX0;

                        isFlatline = false;
                        source = new GainFilter(0, 0.15, bpFilter);
                    }

                    break;

                case CollectChannelTypes.Plethysmograph:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Elite: a gain of 0.000002 before a Hz66 high-pass, drawn as a normal
                        // trace. Other devices: a pass-through low-pass, the PL calibration gain
                        // and a high-pass, drawn as a flatline.
                        source = new EliteHiPassFilter(new GainFilter(0, 0.000002, phy), EliteHiPassFilter.Corner.Hz66);
                        isFlatline = false;
                    }
                    else
                    {
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.PassThru, phy);
                        GainFilter gain = new GainFilter(data.PL.Offset, data.PL.Gain, filter);
                        HighPassFilter highPassFilter = new HighPassFilter(HighPassFilter.Type.TwoPole_56Hz_016Fc, gain, 0);

                        isFlatline = true;
                        source = highPassFilter;
                    }

                    break;

                case CollectChannelTypes.SkinConductance:
                    {
                        // This ratio is used only by the non-Elite branch.
                        double ratio3Vto7Buffer = 0.042;
                        InputSource stage1Source = null;

                        // Elite: raw ohms are clamped to 1..8,000,000 and calibrated with SCData.
                        // The result is converted to microsiemens and hard-capped to 0.5..80, then
                        // low-passed at Hz1 and averaged over 90 samples.
                        if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                        {
                            // more or less our buffer is linear 1-8,000,000 Ohms
                            var calibratedInputSource = new CalibratedInputSource(new InputLimiter(1, 8000000, phy), data.EliteCalibrationData.SCData, x => x / 100000D, x => 1000D / x, x => 1000D / x);

                            stage1Source = new KOhmMicroSiemensConverter(calibratedInputSource);

                            var hardCapSource = new InputLimiter(0.5, 80, stage1Source);
                            m_skinConductanceProvider = new InstantValueProvider(hardCapSource);
                            var smoothingFilter2 = new EliteLowPassFilter(hardCapSource, EliteLowPassFilter.Corner.Hz1);

                            var smoothingFilter = new RollingAverageSmoothingFilter(90, smoothingFilter2);
                            m_OriginalEDAData = new DataMonitor(smoothingFilter);
                            // The stored EDA gain is overwritten with 0.5 and the offset is
                            // derived from it. For example, EDA.Average 10 gives Offset -5.
                            data.EDA.Gain = 0.5;
                            data.EDA.Offset = -data.EDA.Average * data.EDA.Gain;
                            source = new GainFilter(data.EDA.Offset, data.EDA.Gain, smoothingFilter);
                        }
                        else
                        {
                            ratio3Vto7Buffer = 0.042;
                            // Other devices: input is clamped to 0..7,000,000, then converted by
                            // MicroSiemensProvider with fixed constants, low-passed at 12 Hz and
                            // averaged over 30 samples.
                            var inputLimit = new InputLimiter(0, 7000000, phy);
                            stage1Source = new MicroSiemensProvider(13496340, 1176, inputLimit);
                            m_skinConductanceProvider = new InstantValueProvider(stage1Source);
                            var smoothingFilter2 = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, stage1Source);
                            var smoothingFilter = new RollingAverageSmoothingFilter(5 * newScaleX200, smoothingFilter2);
                            m_OriginalEDAData = new DataMonitor(smoothingFilter);

                            var yGain = 1.0;

                            // The gain becomes 100 and the offset is -Average*100.
                            data.EDA.Gain = 100.0 * yGain;
                            data.EDA.Offset = -data.EDA.Average * data.EDA.Gain;

                            // Both are scaled by 0.042, and the offset is also lowered by 36. For
                            // example, Average 0.5 gives Offset -50, a display offset of
                            // -50*0.042-36 = -38.1, and a display gain of 4.2.
                            source = new GainFilter(data.EDA.Offset * ratio3Vto7Buffer - 36, data.EDA.Gain * ratio3Vto7Buffer, smoothingFilter);
                        }

                        isFlatline = false;
                        break;
                    }

                case CollectChannelTypes.SkinResistance:
                    {
                        // Elite: input is clamped to 0..8,000,000, averaged over 180 samples,
                        // calibrated with SRData, clamped to 4..1800 and low-passed. The instant
                        // provider reads that low-pass output before the 30-sample average.
                        if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                        {
                            var inputLimit = new InputLimiter(0, 8000000, phy);
                            var calibratedSource = new CalibratedInputSource(new RollingAverageSmoothingFilter(180, inputLimit), data.EliteCalibrationData.SRData, x => x / 100000D, x => x * 100D, x => x / 100D);
                            var outputLimit = new InputLimiter(4, 1800, calibratedSource);
                            var filter = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, outputLimit);

                            m_skinResistanceProvider = new InstantValueProvider(filter);

                            var smoothingFilter = new RollingAverageSmoothingFilter(5 * newScaleX200, filter);

                            m_OriginalEDAData = new DataMonitor(smoothingFilter);

                            // The gain is negative, so for EDA.Average 100 the derived offset is
                            // +2.2.
                            data.EDA.Gain = -0.022;
                            data.EDA.Offset = -data.EDA.Average * data.EDA.Gain;

                            source = new GainFilter(data.EDA.Offset, data.EDA.Gain, smoothingFilter);
                        }
                        else
                        {
                            // Other devices: there is a lower clamp of 700,000 and no upper bound,
                            // followed by a fixed linear conversion.
                            var stage1Inputlimiter = new InputLimiter(700000, double.PositiveInfinity, phy);
                            var filter = new GainFilter(-0.1141, 0.00011279098113389247, stage1Inputlimiter);

                            m_skinResistanceProvider = new InstantValueProvider(filter);

                            var stage2OutputFilter = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, filter);
                            var ratioToSC = 0.014;
                            var smoothingFilter = new RollingAverageSmoothingFilter(5 * newScaleX200, stage2OutputFilter);

                            // The signal is inverted before the monitor, so on these devices
                            // GetOriginalEDAData returns negated values, which the Elite branch
                            // does not do.
                            var invertedSource = new GainFilter(0, -1, smoothingFilter);

                            m_OriginalEDAData = new DataMonitor(invertedSource);

                            // Gain 2.5 and offset -Average*2.5. For example, Average 2 gives
                            // Offset -5.
                            data.EDA.Gain = 2.5;
                            data.EDA.Offset = -data.EDA.Average * data.EDA.Gain;

                            // With ratio 0.014 that yields a display offset of -5*0.014+35 = 34.93
                            // and a display gain of 0.035.
                            source = new GainFilter(data.EDA.Offset * ratioToSC + 35, data.EDA.Gain * ratioToSC, invertedSource);
                        }

                        isFlatline = false;
                        break;
                    }

                case CollectChannelTypes.SubjectVoice:
                    var subjectGain = new GainFilter(0, -25, phy);
                    isFlatline = true;
                    source = subjectGain;
                    break;
            }

            // The flatline flag and the data provider are set only when a case built a chain.
            if (source != null)
            {
                channel.Visual.IsFlatline = isFlatline;
                var dataProvider = new InputSourceChannelCanvasDataProvider(source);
                dataProvider.IsPassthrough = false;
                channel.Visual.SetDataProvider(dataProvider);

                return channel;
            }

            return null;
        }

        /// <summary>
        /// Builds the chain that is sampled during calibration. Its rolling-average windows are not
        /// multiplied by newScaleX200, and it uses none of the stored gains and offsets that the
        /// recording chains read from CalibrationData. The Elite pneumatic, BP and SC chains read
        /// coefficients from the builder, so those must already be present. Voice channels,
        /// non-Elite plethysmograph and any unlisted type return null.
        /// </summary>
        protected override InputSource ConfigureChannelForCalibration(PhysicalChannelSource phy, SignalDescriptor sigDescriptor, CollectChannelTypes collectType, CalibrationData.Builder calibrationDataBuilder)
        {
            InputSource source = null;
            switch (collectType)
            {
                case CollectChannelTypes.AbdominalRespirationPiezo:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        var filter = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz20);
                        // A window of 27 here, against 162 when recording.
                        source = new RollingAverageSmoothingFilter(27, filter);
                    }
                    else
                    {
                        TwoPoleBiquadFilter filter = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                        source = new RollingAverageSmoothingFilter(3, filter);
                    }

                    break;

                case CollectChannelTypes.AbdominalRespirationPneumatic:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // The -0.66 gain is applied before the 27-sample average here, whereas the
                        // recording chain applies it after a 162-sample average.
                        var stage1 = new CalibratedInputSource(phy, calibrationDataBuilder.EliteCalibrationData.ARData.RegressionCoefficients);
                        var stage2 = new PsiToMmhgConverter(stage1);
                        var filter = new EliteLowPassFilter(stage2, EliteLowPassFilter.Corner.Hz20);
                        var gain = new GainFilter(0, -0.66, filter);
                        source = new RollingAverageSmoothingFilter(27, gain);
                    }
                    else
                    {
                        TwoPoleBiquadFilter filter = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                        source = new RollingAverageSmoothingFilter(3, filter);
                    }

                    break;

                // Same chains as abdominal piezo.
                case CollectChannelTypes.ThoracicRespirationPiezo:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        var filter = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz20);
                        source = new RollingAverageSmoothingFilter(27, filter);
                    }
                    else
                    {
                        TwoPoleBiquadFilter filter = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                        source = new RollingAverageSmoothingFilter(3, filter);
                    }

                    break;

                case CollectChannelTypes.ThoracicRespirationPneumatic:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Same as the abdominal pneumatic chain, with the TR coefficients.
                        var stage1 = new CalibratedInputSource(phy, calibrationDataBuilder.EliteCalibrationData.TRData.RegressionCoefficients);
                        var stage2 = new PsiToMmhgConverter(stage1);
                        var filter = new EliteLowPassFilter(stage2, EliteLowPassFilter.Corner.Hz20);
                        var gain = new GainFilter(0, -0.66, filter);
                        source = new RollingAverageSmoothingFilter(27, gain);
                    }
                    else
                    {
                        TwoPoleBiquadFilter filter = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                        source = new RollingAverageSmoothingFilter(3, filter);
                    }

                    break;

                case CollectChannelTypes.ActivityMonitor:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Elite is the same as its recording chain.
                        var eliteLowpass = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz2);
                        var smoothingFilter = new RollingAverageSmoothingFilter(24, eliteLowpass);
                        source = new EliteHiPassFilter(smoothingFilter, EliteHiPassFilter.Corner.Hz2);
                    }
                    else
                    {
                        // Other devices use a 2 Hz low-pass and an 8-sample average here, where
                        // the recording chain uses 12 Hz and 16 samples.
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_2Hz, phy);
                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(8, filter);
                        source = new HighPassFilter(HighPassFilter.Type.TwoPole_46Hz_1Fc, smoothingFilter, 0);
                    }

                    break;

                case CollectChannelTypes.Aux1:
                    {
                        // Same filtering as the Aux1 recording chain, but without the SP-based
                        // gain.
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                        source = new RollingAverageSmoothingFilter(3, filter);
                        break;
                    }

                case CollectChannelTypes.BloodPressure:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Here the calibration and psi-to-mmHg conversion come before a Hz5
                        // low-pass and a 36-sample average. The recording chain averages before
                        // calibrating and has no low-pass.
                        var filter = new EliteLowPassFilter(new PsiToMmhgConverter(new CalibratedInputSource(phy, calibrationDataBuilder.EliteCalibrationData.BPData.RegressionCoefficients)), EliteLowPassFilter.Corner.Hz5);
                        source = new RollingAverageSmoothingFilter(36, filter);
                    }
                    else
                    {
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_1Hz, phy);
                        source = new RollingAverageSmoothingFilter(4, filter);
                    }

                    break;

                case CollectChannelTypes.FingerCuff:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Identical to the BloodPressure calibration chain.
                        var filter = new EliteLowPassFilter(new PsiToMmhgConverter(new CalibratedInputSource(phy, calibrationDataBuilder.EliteCalibrationData.BPData.RegressionCoefficients)), EliteLowPassFilter.Corner.Hz5);
                        source = new RollingAverageSmoothingFilter(36, filter);
                    }
                    else
                    {
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_1Hz, phy);
                        source = new RollingAverageSmoothingFilter(4, filter);
                    }

                    break;

                case CollectChannelTypes.SkinConductance:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // more or less our buffer is linear 1-8,000,000 Ohms
                        var calibratedSource = new CalibratedInputSource(new InputLimiter(1, 8000000, phy),
                            calibrationDataBuilder.EliteCalibrationData.SCData,
                            x => x / 100000D,
                            x => x > 0 ? 1000D / x : 0,
                            x => x > 0 ? 1000D / x : 0);

                        source = new KOhmMicroSiemensConverter(new InputLimiter(5, 10000, calibratedSource));
                    }
                    else
                    {
                        // The same front end as the non-Elite recording chain, without smoothing.
                        var inputLimit = new InputLimiter(0, 7000000, phy);
                        source = new MicroSiemensProvider(13496340, 1176, inputLimit);
                    }

                    break;

                case CollectChannelTypes.SkinResistance:
                    if (this.m_polygraphDevice.DeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Negative raw values are raised to 0 before scaling. There is no
                        // 180-sample average here, and the clamped result is inverted.
                        var calibratedSource = new CalibratedInputSource(phy, calibrationDataBuilder.EliteCalibrationData.SRData, x => Math.Max(0, x) / 100000D, x => x * 100D, x => x / 100D);

                        var inputLimit = new InputLimiter(4, 1800, calibratedSource);

                        source = new GainFilter(0, -1, inputLimit);
                    }
                    else
                    {
                        // The same fixed conversion as in recording, without the low-pass or the
                        // average.
                        var stage1Inputlimiter = new InputLimiter(700000, double.PositiveInfinity, phy);
                        source = new GainFilter(-0.1141, 0.00011279098113389247, stage1Inputlimiter);
                    }
                    break;

                case CollectChannelTypes.Aux2_Undefined:
                case CollectChannelTypes.Aux2_SeatMotionSensor:
                case CollectChannelTypes.Aux2_FootMotionSensor:
                case CollectChannelTypes.Aux2_ArmMotionSensor:
                case CollectChannelTypes.Aux2_ActivityHub:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Elite returns the physical source unchanged.
                        source = phy;
                    }
                    else
                    {
                        LowPassFilter filter = new LowPassFilter(LowPassFilter.Type.TwoPole_2Hz, phy);

                        RollingAverageSmoothingFilter smoothingFilter = new RollingAverageSmoothingFilter(8, filter);

                        source = new HighPassFilter(HighPassFilter.Type.TwoPole_46Hz_1Fc, smoothingFilter, 0);
                    }

                    break;

                case CollectChannelTypes.Plethysmograph:
                    if (this.PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                    {
                        // Only Elite gets a source. On other devices, source stays null.
                        source = new GainFilter(0, 0.000002, phy);
                    }

                    break;

                default:
                    source = null;
                    break;
            }

            // Can be null for the types listed above.
            return source;
        }
    }
}
