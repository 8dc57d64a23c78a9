/*
 * Builds, for each kind of polygraph channel, the signal chain used while a chart is recorded and
 * the shorter chain used during calibration, picking different filters, gains and calibration for
 * CPS Elite and for other devices. ConfigureChannelForRecording returns a view channel whose
 * canvas reads the final filtered source. It also stores side taps on the blood pressure and
 * electrodermal chains in fields that the public getters read. Those fields stay null until the
 * matching channel is configured, so the getters return 0 or an empty array before then. Device
 * lifecycle and error hooks record named waypoints and show localized error dialogs.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows.Forms;
using CPSCore.CPS;
using CPSProUI.ChartController.Wpf;
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.Services;
using Prinonia.Polygraph;
using Prinonia.Polygraph.CpsPro.Inputs;
using Prinonia.Polygraph.Inputs;
using WpfChart;
using DataMonitor = Prinonia.Polygraph.Inputs.DataMonitor;
using Timer = System.Timers.Timer;
using HighPassFilter = Prinonia.Polygraph.Inputs.HighPassFilter;

#endregion

namespace CPSProUI.ChartController;

/// <summary>
/// Recorder that turns raw physical inputs into displayable chart channels. The base class calls
/// the overrides below, and the fields hold taps that live readouts read between samples.
/// </summary>
public class ChartRecorder : ChartRecorderBase
{
    /// <summary>
    /// Tap on the blood pressure chain, set by the BloodPressure or FingerCuff case; whichever of
    /// those is configured last replaces the earlier monitor.
    /// </summary>
    private DataMonitor m_OriginalBPData;
    /// <summary>
    /// Tap on the electrodermal chain, set by the SkinConductance or SkinResistance case; for skin
    /// resistance it taps the inverted signal before offset and gain.
    /// </summary>
    private DataMonitor m_OriginalEDAData;

    /// <summary>
    /// Shared by the BloodPressure and FingerCuff cases. It reads the cuff signal before the
    /// display gain stages and supplies pressure and pulse rate to the getters.
    /// </summary>
    private BloodPressureAndPulseCalculator m_bpCalculator;

    /// <summary>
    /// Options passed to the constructor, kept alongside the copy handed to the base class.
    /// </summary>
    private readonly ChartRecorderOptions m_options;

    /// <summary>
    /// Reads the conductance source of the SkinConductance chain, ahead of smoothing and gain, so
    /// the live value stays in converted units.
    /// </summary>
    private InstantValueProvider m_skinConductanceProvider;
    /// <summary>
    /// Reads the calibrated resistance before averaging and inversion, so the live value is not
    /// smoothed or sign-flipped.
    /// </summary>
    private InstantValueProvider m_skinResistanceProvider;

    /// <summary>
    /// Internal constructor, so only code in this assembly creates recorders; all wiring of device,
    /// view and service is done by the base class.
    /// </summary>
    internal ChartRecorder(
        ChartRecorderOptions options,
        IViewChart viewChart,
        IPolygraphDevice polygraphDevice,
        IPolygraphDeviceService polygraphSvc
    )
        : base(options, viewChart, polygraphDevice, polygraphSvc)
    {
        m_options = options;
    }

    /// <summary>
    /// ConfigureChannelForRecording casts this result to ViewChannelImpl, so the factory must
    /// return that type or the cast throws InvalidCastException.
    /// </summary>
    protected override IViewChannel ConstructChannel(SignalDescriptor sigDesc)
    {
        return WpfViewFactory.CreateChannel(sigDesc);
    }

    /// <summary>
    /// Calibration start and end, and each data arrival, need no extra work in this recorder; these
    /// three overrides do nothing.
    /// </summary>
    protected override void CalibrationStarting()
    {
    }

    protected override void CalibrationEnding(CalibrationData calibrationData)
    {
    }


    protected override void OnDeviceDataReceived()
    {
    }

    /// <summary>
    /// Returns 0 until a SkinResistance channel has been configured for recording; after that it
    /// returns the provider's latest value.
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
    /// Returns 0 until a SkinConductance channel has been configured for recording. On Elite the
    /// value is already limited to the 0.5 to 80 range.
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
    /// 0 means no BloodPressure or FingerCuff channel has been configured yet, not a measured
    /// pressure of zero.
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
    /// Uses the same calculator as the blood pressure getter, so both return 0 together until a
    /// cuff channel exists.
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
    /// Records a waypoint and logs first, then picks a dialog by exception type.
    /// NoChannelsConfiguredException and the three listed factory calibration problems get specific
    /// messages. Any other InstrumentFactoryCalibrationException problem type is only logged, and
    /// every other exception gets the generic "instrument not responding" dialog.
    /// </summary>
    protected override void OnDeviceError(CPSErrorEventArgs e)
    {
        AddWaypoint("DeviceError");

        // log the error
        Log.LogError("The following error occured during chart recording: " + e.Message, e.Exception);

        // check to see if the exception was a CpsInstrument exception and show some more context-sensitive error messages
        if (e.Exception is NoChannelsConfiguredException)
        {
            // The title is the active device's display name, or the generic error title when that
            // name is null.
            var activeDevice = m_polygraphDeviceService.GetActiveDevice();
            NavigationManager.ShowError(
                I18n.tr("cpsproi18n_runchart__no_configed_channels"),
                activeDevice.DisplayName ??
                I18n.tr("cpsproi18n_global__general_error_title")
            );
        }
        else if (e.Exception is InstrumentFactoryCalibrationException ifce)
        {
            // Each listed problem type gets its own message under one shared calibration error
            // title.
            if (ifce.ProblemType == InstrumentFactoryCalibrationException.CalibrationProblem.PressureCoefficientsOutOfRange)
            {
                NavigationManager.ShowError(
                    I18n.tr("cpsproi18n_general_error_instrument_factory_calibration_pressure_coefficients_oor"),
                    I18n.tr("cpsproi18n_general_error_instrument_factory_calibration_error")
                );
            }
            else if (ifce.ProblemType == InstrumentFactoryCalibrationException.CalibrationProblem.CalibrationMissing)
            {
                NavigationManager.ShowError(
                    I18n.tr("cpsproi18n_general_error_instrument_factory_calibration_missing"),
                    I18n.tr("cpsproi18n_general_error_instrument_factory_calibration_error")
                );
            }
            else if (ifce.ProblemType == InstrumentFactoryCalibrationException.CalibrationProblem.CalibrationIncomplete)
            {
                NavigationManager.ShowError(
                    I18n.tr("cpsproi18n_general_error_instrument_factory_calibration_incomplete"),
                    I18n.tr("cpsproi18n_general_error_instrument_factory_calibration_error")
                );
            }
        }
        else
        {
            NavigationManager.ShowError(I18n.tr("cpsproi18n_runchart_instrument_not_responding_error"),
                I18n.tr("cpsproi18n_general_error_instrument_lost_title"));
        }
    }

    /// <summary>
    /// A receive timeout gets its own waypoint, log entry and malfunction dialog, separate from
    /// OnDeviceError.
    /// </summary>
    protected override void OnDeviceReceiveTimeout()
    {
        AddWaypoint("Timedout");

        // log the error
        Log.LogError("The CPS Instrument timed out while the software was trying to communicate with it.", null);

        NavigationManager.ShowError(I18n.tr("cpsproi18n_runchart_instrument_not_responding_error2"),
            I18n.tr("cpsproi18n_general_error_instrument_malfunction_title"));
    }


    /// <summary>
    /// Each lifecycle hook records a waypoint named after the step before the base class carries it
    /// out. The labels are Connect, Disconnect, Record, Stop and Calibrate, plus
    /// ResetDeviceDataCount.
    /// </summary>
    protected override void OnDeviceDataCountReset()
    {
        AddWaypoint("ResetDeviceDataCount");
    }

    protected override void OnBeforeConnect()
    {
        AddWaypoint("Connect");
    }

    protected override void OnBeforeDisconnect()
    {
        AddWaypoint("Disconnect");
    }

    protected override void OnBeforeRecord(CalibrationData calibrationData)
    {
        AddWaypoint("Record");
    }

    protected override void OnBeforeStop()
    {
        AddWaypoint("Stop");
    }

    protected override void OnBeforeCalibrate()
    {
        AddWaypoint("Calibrate");
    }

    /// <summary>
    /// Returns a new empty array instead of null when no cuff channel exists, so callers can read
    /// Length without a null check.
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
    /// Same empty-array rule as the blood pressure data, for the electrodermal tap.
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
    /// Builds the recording chain for one channel type and attaches it to a new view channel. Each
    /// case sets filteredSource, the flat-line flag and the save-time detrend and formatting flags.
    /// A type that matches no case leaves filteredSource null, and the method then returns null.
    /// Several cases write Gain and Offset back into the CalibrationData they receive.
    /// </summary>
    protected override IViewChannel ConfigureChannelForRecording(
        InputSource phy,
        SignalDescriptor sigDescriptor,
        CollectChannelTypes collectType,
        CalibrationData data
    )
    {
        // Initial value false is what the multiplexed Aux2 branch keeps, since that branch never
        // assigns the flag.
        var isFlatLine = false;
        // Multiplier for smoothing window lengths: 27 * 6 = 162 and 3 * 6 = 18 for respiration, 5
        // * 6 = 30 for electrodermal averaging. With integer division 6 / 3 = 2, so 24 * 2 = 48
        // and 8 * 2 = 16.
        var BASE_SAMPLE_RATE = 6;
        InputSource filteredSource = null;
        var cfv =
            (ViewChannelImpl)ConstructChannel(sigDescriptor); // this returns the ViewChannel that the filter will use
        // Defaults for cases that set neither flag. ExaminerVoice and SubjectVoice override only
        // detrend, so they keep active formatting on save.
        cfv.DetrendOnSave = false;
        cfv.ActiveFormattingOnSave = true;
        var acp = ActiveConfigProvider.Instance;

        // Only logged here. The Elite pneumatic, cuff and electrodermal cases still read
        // EliteCalibrationData without a check, so they require it to be present.
        if (data.EliteCalibrationData != null)
        {
            Log.LogMessage("Using elite calibration data: version " + data.EliteCalibrationData.Version
                + ", last calibrated on " + data.EliteCalibrationData.CalibrationDate);
        }

        switch (collectType)
        {
            // Piezo respiration: low-pass and then rolling average (162 samples on Elite, 18
            // otherwise), followed by a calibration gain and, on Elite only, a final display gain.
            case CollectChannelTypes.AbdominalRespirationPiezo:
            {
                Log.LogMessage("ARz --> calibration data: " + data.AR?.Debug);

                InputSource bpLPF = null;
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var resp_lpf = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz5);
                    // The Elite window is nine times the other device's window: 162 against 18.
                    bpLPF = new RollingAverageSmoothingFilter(27 * BASE_SAMPLE_RATE, resp_lpf);
                }
                else
                {
                    var resp_lpf = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                    bpLPF = new RollingAverageSmoothingFilter(3 * BASE_SAMPLE_RATE, resp_lpf);
                }

                GainFilter bpGain = null;
                if (data.AR != null)
                {
                    // Abdominal offset is the negated calibration offset shifted by a further 10;
                    // for example, Offset 4 gives −14. Without AR data, the values 0 and 1 are
                    // used.
                    bpGain = new GainFilter(-data.AR.Offset - 10, data.AR.Gain, bpLPF);
                }
                else
                {
                    bpGain = new GainFilter(0, 1, bpLPF);
                }

                // Missing AR data always counts as flat. Otherwise it is flat when more than 15
                // zero crossings coincide with gain at least 2; for example, 20 crossings and gain
                // 3 mark it flat.
                isFlatLine = data.AR == null || (data.AR.ZeroCrossingCount > 15 && data.AR.Gain >= 2);

                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    // A flat line is scaled by −0.1 instead of −0.66, so its display amplitude is
                    // about 0.15 of the normal one.
                    filteredSource = new GainFilter(0, isFlatLine ? -0.1 : -0.66, bpGain);
                }
                else
                {
                    filteredSource = bpGain;
                    isFlatLine = false; // this shouldn't matter on the new device because we're using hi-resolution data
                }


                cfv.DetrendOnSave = acp.GetNode("channels_abdominal-respiration").GetBoolean("detrend-on-save");
                cfv.ActiveFormattingOnSave =
                    acp.GetNode("channels_abdominal-respiration").GetBoolean("activeformatting-on-save");
                break;
            }
            // Pneumatic respiration differs from piezo on Elite: the raw input first goes through
            // the AR regression coefficients and the psi-to-mmHg conversion before low-pass
            // filtering.
            case CollectChannelTypes.AbdominalRespirationPneumatic:
            {
                Log.LogMessage("ARp --> calibration data: " + data.AR?.Debug);

                InputSource bpLPF = null;
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var resp_lpf = new EliteLowPassFilter(
                        new PsiToMmhgConverter(new CalibratedInputSource(phy,
                            data.EliteCalibrationData.ARData.RegressionCoefficients)),
                        EliteLowPassFilter.Corner.Hz5
                    );
                    bpLPF = new RollingAverageSmoothingFilter(27 * BASE_SAMPLE_RATE, resp_lpf);
                }
                else
                {
                    var resp_lpf = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                    bpLPF = new RollingAverageSmoothingFilter(3 * BASE_SAMPLE_RATE, resp_lpf);
                }

                GainFilter bpGain = null;
                if (data.AR != null)
                {
                    bpGain = new GainFilter(-data.AR.Offset - 10, data.AR.Gain, bpLPF);
                }
                else
                {
                    bpGain = new GainFilter(0, 1, bpLPF);
                }

                // Adds two flat-line tests beyond the piezo one: more than 8 crossings with gain
                // over 200, or an absolute average under 3 with gain over 1000. For example,
                // Average −2 with Gain 1500 is flat even with no crossings.
                isFlatLine = data.AR == null ||
                             (data.AR.ZeroCrossingCount > 15 && data.AR.Gain >= 2 ||
                              data.AR.ZeroCrossingCount > 8 && data.AR.Gain > 200 ||
                              Math.Abs(data.AR.Average) < 3 && data.AR.Gain > 1000);

                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    filteredSource = new GainFilter(0, isFlatLine ? -0.1 : -0.66, bpGain);
                }
                else
                {
                    filteredSource = bpGain;
                    isFlatLine = false; // this shouldn't matter on the new device because we're using hi-resolution data
                }


                cfv.DetrendOnSave = acp.GetNode("channels_abdominal-respiration").GetBoolean("detrend-on-save");
                cfv.ActiveFormattingOnSave =
                    acp.GetNode("channels_abdominal-respiration").GetBoolean("activeformatting-on-save");
                break;
            }
            // Same chain as abdominal piezo, except the thoracic offset is only the negated
            // calibration offset, without the extra −10.
            case CollectChannelTypes.ThoracicRespirationPiezo:
            {
                Log.LogMessage("TRz --> calibration data: " + data.TR?.Debug);

                InputSource bpLPF = null;
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var resp_lpf = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz5);
                    bpLPF = new RollingAverageSmoothingFilter(27 * BASE_SAMPLE_RATE, resp_lpf);
                }
                else
                {
                    var resp_lpf = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                    bpLPF = new RollingAverageSmoothingFilter(3 * BASE_SAMPLE_RATE, resp_lpf);
                }

                GainFilter bpGain = null;
                if (data.TR != null)
                {
                    bpGain = new GainFilter(-data.TR.Offset, data.TR.Gain, bpLPF);
                }
                else
                {
                    bpGain = new GainFilter(0, 1, bpLPF);
                }

                isFlatLine = data.TR == null || (data.TR.ZeroCrossingCount > 15 && data.TR.Gain >= 2);

                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    filteredSource = new GainFilter(0, isFlatLine ? -0.1 : -0.66, bpGain);
                }
                else
                {
                    filteredSource = bpGain;
                    isFlatLine = false; // this shouldn't matter on the new device because we're using hi-resolution data
                }


                cfv.DetrendOnSave = acp.GetNode("channels_thoracic-respiration").GetBoolean("detrend-on-save");
                cfv.ActiveFormattingOnSave =
                    acp.GetNode("channels_thoracic-respiration").GetBoolean("activeformatting-on-save");
                break;
            }
            // Thoracic pneumatic mirrors the abdominal pneumatic case, using TR data, TR
            // regression coefficients and the thoracic config node.
            case CollectChannelTypes.ThoracicRespirationPneumatic:
            {
                Log.LogMessage("TRp --> calibration data: " + data.TR?.Debug);

                RollingAverageSmoothingFilter bpLPF = null;
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var resp_lpf = new EliteLowPassFilter(
                        new PsiToMmhgConverter(new CalibratedInputSource(phy,
                            data.EliteCalibrationData.TRData.RegressionCoefficients)),
                        EliteLowPassFilter.Corner.Hz5
                    );
                    bpLPF = new RollingAverageSmoothingFilter(27 * BASE_SAMPLE_RATE, resp_lpf);
                }
                else
                {
                    var resp_lpf = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                    bpLPF = new RollingAverageSmoothingFilter(3 * BASE_SAMPLE_RATE, resp_lpf);
                }

                GainFilter bpGain = null;
                if (data.TR != null)
                {
                    bpGain = new GainFilter(-data.TR.Offset, data.TR.Gain, bpLPF);
                }
                else
                {
                    bpGain = new GainFilter(0, 1, bpLPF);
                }

                isFlatLine = data.TR == null ||
                             (data.TR.ZeroCrossingCount > 15 && data.TR.Gain >= 2 ||
                              data.TR.ZeroCrossingCount > 8 && data.TR.Gain > 200 ||
                              Math.Abs(data.TR.Average) < 3 && data.TR.Gain > 1000);

                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    filteredSource = new GainFilter(0, isFlatLine ? -0.1 : -0.66, bpGain);
                }
                else
                {
                    filteredSource = bpGain;
                    isFlatLine = false; // this shouldn't matter on the new device because we're using hi-resolution data
                }


                cfv.DetrendOnSave = acp.GetNode("channels_thoracic-respiration").GetBoolean("detrend-on-save");
                cfv.ActiveFormattingOnSave =
                    acp.GetNode("channels_thoracic-respiration").GetBoolean("activeformatting-on-save");
                break;
            }
            // Activity chain: low-pass, 48 or 16 sample average, high-pass, then the AM
            // calibration gain. Elite adds a final gain of 10000. Both branches read data.AM
            // without a null check, so AM calibration must exist.
            case CollectChannelTypes.ActivityMonitor:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var activity_lp = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz5);
                    var activity_hp = new EliteHiPassFilter(
                        new RollingAverageSmoothingFilter(24 * (BASE_SAMPLE_RATE / 3), activity_lp),
                        EliteHiPassFilter.Corner.Hz2
                    );
                    // The AM values are passed unchanged here; the other cases negate their
                    // calibration offset.
                    var activityGain = new GainFilter(data.AM.Offset, data.AM.Gain, activity_hp);
                    isFlatLine = false;
                    filteredSource = new GainFilter(0, 10000, activityGain);
                }
                else
                {
                    var activity_lp = new LowPassFilter(LowPassFilter.Type.PassThru, phy);
                    var activity_smooth = new RollingAverageSmoothingFilter(8 * (BASE_SAMPLE_RATE / 3), activity_lp);
                    var activity_hp =
                        new HighPassFilter(HighPassFilter.Type.PassThru, activity_smooth, 0);
                    var activityGain = new GainFilter(data.AM.Offset, data.AM.Gain, activity_hp);
                    isFlatLine = false;
                    filteredSource = activityGain;
                }

                // Activity traces are never detrended on save, whatever the configuration says.
                cfv.DetrendOnSave = false;
                cfv.ActiveFormattingOnSave = acp.GetNode("channels_activity-monitor").GetBoolean("activeformatting-on-save");
                break;
            }
            // Aux1 scales by a tenth of the SP gain and subtracts the SP average at that scale.
            // For example, Gain 20 and Average 5 give gainZero 2 and an offset of −10.
            case CollectChannelTypes.Aux1:
            {
                var bm_lp = new LowPassFilter(LowPassFilter.Type.PassThru, phy);
                var bm_smooth = new RollingAverageSmoothingFilter(3, bm_lp);
                var gainZero = data.SP.Gain * .1;
                var bmGain = new GainFilter(-data.SP.Average * gainZero, gainZero, bm_smooth);
                isFlatLine = false;
                filteredSource = bmGain;
                cfv.DetrendOnSave = acp.GetNode("channels_aux").GetBoolean("detrend-on-save");
                // Software analog mode forces active formatting off for this channel; otherwise
                // the config node decides.
                if (!LocalApplicationSettingsProvider.Instance.SoftwareAnalogMode)
                {
                    cfv.ActiveFormattingOnSave = acp.GetNode("channels_aux").GetBoolean("activeformatting-on-save");
                }
                else
                {
                    cfv.ActiveFormattingOnSave = false;
                }
                break;
            }
            case CollectChannelTypes.Aux2_Undefined:
            case CollectChannelTypes.Aux2_SeatMotionSensor:
            case CollectChannelTypes.Aux2_FootMotionSensor:
            case CollectChannelTypes.Aux2_ArmMotionSensor:
            case CollectChannelTypes.Aux2_ActivityHub:
            {
                // A multiplexed source bypasses the filters and the AM2 calibration and only gets
                // a fixed gain of 200. Its source descriptions are attached to the view after the
                // switch.
                if (phy is SignalMultiplexer mplex)
                {
                    filteredSource = new GainFilter(0, 200, phy);
                }
                else
                {
                    var bm_lp = new LowPassFilter(LowPassFilter.Type.PassThru, phy);
                    var bm_smooth = new RollingAverageSmoothingFilter(8 * (BASE_SAMPLE_RATE / 3), bm_lp);
                    var bm_hp =
                        new HighPassFilter(HighPassFilter.Type.PassThru, bm_smooth, 0);
                    var bmGain = new GainFilter(data.AM2.Offset, data.AM2.Gain, bm_hp);
                    isFlatLine = false;
                    filteredSource = bmGain;
                }

                cfv.DetrendOnSave = false;
                cfv.ActiveFormattingOnSave = acp.GetNode("channels_activity-monitor2").GetBoolean("activeformatting-on-save");
                break;
            }
            // Two outputs come from one cuff chain: the calculator and the DataMonitor read an
            // intermediate source, while the view shows a separate high-passed branch.
            case CollectChannelTypes.BloodPressure:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    // Elite: a 36-sample average of the raw input, then the BP regression
                    // coefficients, a 10 Hz low-pass and psi-to-mmHg conversion, with readings
                    // limited to at least 3 and no upper bound.
                    var bpCalibrated = new CalibratedInputSource(
                        new RollingAverageSmoothingFilter(36, phy),
                        data.EliteCalibrationData.BPData.RegressionCoefficients
                    );
                    var bpLPF = new EliteLowPassFilter(bpCalibrated,
                        EliteLowPassFilter.Corner.Hz10);
                    var bpLimiter = new InputLimiter(3, double.MaxValue, new PsiToMmhgConverter(bpLPF));
                    m_OriginalBPData = new DataMonitor(bpLimiter);
                    m_bpCalculator = new BloodPressureAndPulseCalculator(
                        bpLimiter, // input
                        360,
                        1.45,
                        true
                    );
                    // GDX0 is copied from the calibration result after construction, so the
                    // calculator uses this session's value.
                    m_bpCalculator.GDX0 = data.BPGDX0;
                    isFlatLine = false;
                    // The display branch scales down by 0.01 before the 3.6 Hz high-pass and up by
                    // 20000 after it.
                    var bp_hp = new EliteHiPassFilter(new GainFilter(0, .01, bpLimiter), EliteHiPassFilter.Corner.Hz3_6);
                    filteredSource = new GainFilter(0, 20000, bp_hp);
                }
                else
                {
                    // On non-Elite devices the calculator and monitor read the smoothed signal
                    // before the fixed BloodPressureGainFilter constants and the 0.15 display
                    // gain.
                    var bpLPF = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                    var bpSmoothed = new RollingAverageSmoothingFilter(4, bpLPF);
                    m_OriginalBPData = new DataMonitor(bpSmoothed);
                    m_bpCalculator = new BloodPressureAndPulseCalculator(
                        bpSmoothed, // input
                        40,
                        2,
                        false
                    );
                    var mmHgConv = new BloodPressureGainFilter(-709530, 0.007801740000000001, 160, bpSmoothed);
                    var bpGain = new GainFilter(0, .15, mmHgConv);
                    m_bpCalculator.GDX0 = data.BPGDX0;
                    isFlatLine = false;
                    filteredSource = bpGain;
                }

                cfv.DetrendOnSave = acp.GetNode("channels_cuff-pressure").GetBoolean("detrend-on-save");
                cfv.ActiveFormattingOnSave = acp.GetNode("channels_cuff-pressure").GetBoolean("activeformatting-on-save");
                break;
            }
            case CollectChannelTypes.ExaminerVoice:
            {
                var extractGain = new GainFilter(0, 25, phy);
                isFlatLine = false;
                filteredSource = extractGain;

                cfv.DetrendOnSave = false;
                break;
            }
            // Finger cuff builds the same chains as BloodPressure. On Elite it has no
            // InputLimiter, so the calculator and monitor read the converted low-pass output
            // directly.
            case CollectChannelTypes.FingerCuff:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var bpCalibrated = new CalibratedInputSource(
                        new RollingAverageSmoothingFilter(36, phy),
                        data.EliteCalibrationData.BPData.RegressionCoefficients
                    );
                    var bpLPF = new PsiToMmhgConverter(
                        new EliteLowPassFilter(bpCalibrated,
                            EliteLowPassFilter.Corner.Hz10));
                    m_OriginalBPData = new DataMonitor(bpLPF);
                    m_bpCalculator = new BloodPressureAndPulseCalculator(
                        bpLPF,
                        360,
                        1.45,
                        true
                    );
                    m_bpCalculator.GDX0 = data.BPGDX0;
                    isFlatLine = false;
                    var bp_hp = new EliteHiPassFilter(new GainFilter(0, .01, bpLPF),
                        EliteHiPassFilter.Corner.Hz3_6);
                    filteredSource = new GainFilter(0, 20000, bp_hp);
                    isFlatLine = false;
                }
                else
                {
                    var bpLPF = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                    var bpSmoothed = new RollingAverageSmoothingFilter(4, bpLPF);
                    m_bpCalculator = new BloodPressureAndPulseCalculator(
                        bpSmoothed, // input
                        40,
                        2,
                        false
                    );
                    m_OriginalBPData = new DataMonitor(bpSmoothed);
                    var mmHgConv = new BloodPressureGainFilter(-709530, 0.007801740000000001, 160, bpSmoothed);
                    m_bpCalculator.GDX0 = data.BPGDX0;
                    filteredSource = new GainFilter(0, .15, mmHgConv);
                    isFlatLine = false;
                }

                cfv.DetrendOnSave = acp.GetNode("channels_cuff-pressure").GetBoolean("detrend-on-save");
                cfv.ActiveFormattingOnSave = acp.GetNode("channels_cuff-pressure").GetBoolean("activeformatting-on-save");
                break;
            }
            // On Elite the input gain drops 100-fold, from 0.0002 to 0.000002, when the standard
            // deviation is over 300 and there are more than 80 zero crossings.
            case CollectChannelTypes.Plethysmograph:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var preplethGain = new GainFilter(0, data.PL.StdDeviation > 300 && data.PL.ZeroCrossingCount > 80
                        ? .000002
                        : 0.0002, phy);

                    var _ = new RollingAverageSmoothingFilter(18, preplethGain);
                    // The high-pass reads preplethGain directly, and its output passes through a
                    // one-sample rolling average.
                    var plthyHp = new EliteHiPassFilter(preplethGain, EliteHiPassFilter.Corner.Hz2);
                    var plethysmographSmoothedFilter = new RollingAverageSmoothingFilter(1, plthyHp);

                    Log.LogMessage("PLE --> calibration data: " + data.PL.Debug);

                    // Flat-line uses a lower deviation threshold than the gain choice. A deviation
                    // of 280 with 90 crossings is marked flat but keeps the 0.0002 gain.
                    isFlatLine = (data.PL.StdDeviation > 250 && data.PL.ZeroCrossingCount > 80);
                    filteredSource = plethysmographSmoothedFilter;
                }
                else
                {
                    // Non-Elite: 1 Hz low-pass, PL calibration gain and offset, then a high-pass
                    // as the displayed source.
                    var plthyLp = new LowPassFilter(LowPassFilter.Type.TwoPole_1Hz, phy);
                    var pleth_gain = new GainFilter(data.PL.Offset, data.PL.Gain, plthyLp);
                    filteredSource = new HighPassFilter(HighPassFilter.Type.TwoPole_46Hz_1Fc, pleth_gain, 0);
                    isFlatLine = false;
                }

                cfv.DetrendOnSave = false;
                cfv.ActiveFormattingOnSave =
                    acp.GetNode("channels_plethysmograph").GetBoolean("activeformatting-on-save");
                break;
            }
            case CollectChannelTypes.SkinConductance:
            {
                // The sensitivity setting is read as a string and parsed with the current culture.
                // An unparsable value falls back to 1, and the gain becomes 100 times the
                // multiplier; for example, "1.5" gives 150.
                var sensitivity =
                    (string)ActiveConfigProvider.Instance.GetValue("channels.electrodermal.sensitivity");
                var sensitivityMultiplier = 1d;
                if (!double.TryParse(sensitivity, out sensitivityMultiplier))
                {
                    sensitivityMultiplier = 1d;
                }

                InputSource scSource = null;
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    // The first transform clamps the raw value to at least 1 before dividing by
                    // 100000, so raw 0 becomes 0.00001 and raw 250000 becomes 2.5. The other two
                    // transforms are 1000 / x, so 4 becomes 250.
                    var sc_calib = new KOhmMicroSiemensConverter(new CalibratedInputSource(
                        phy,
                        data.EliteCalibrationData.SCData,
                        x => Math.Max(1, x) / 100_000,
                        x => 1_000 / x,
                        x => 1_000 / x
                    ));

                    // Conductance is limited to between 0.5 and 80. This limited source feeds both
                    // the chart and the live conductance readout.
                    scSource = new InputLimiter(0.5, 80, sc_calib);

                    var sc_lp = new EliteLowPassFilter(scSource, EliteLowPassFilter.Corner.Hz1);
                    // The 90-sample average follows a 1 Hz low-pass; the DataMonitor reads the
                    // average before offset and gain.
                    var sc_avg = new RollingAverageSmoothingFilter(90, sc_lp);
                    m_OriginalEDAData = new DataMonitor(sc_avg);
                    data.EDA.Gain = 100 * sensitivityMultiplier;
                    // The offset is minus the calibrated average times the new gain; for example,
                    // Average 2 and Gain 150 give −300. Both values are written back into
                    // data.EDA.
                    data.EDA.Offset = -data.EDA.Average * data.EDA.Gain;
                    var edaGain = new GainFilter(data.EDA.Offset, data.EDA.Gain, sc_avg);
                    InputSource eda_hp = edaGain;
                    // The high-pass is added only when the electrodermal filter setting is on and
                    // software analog mode is off; otherwise the gain stage is shown directly.
                    if ((bool)ActiveConfigProvider.Instance.GetValue("channels.filter-electrodermal") &&
                        !LocalApplicationSettingsProvider.Instance.SoftwareAnalogMode)
                    {
                        eda_hp = new EliteHiPassFilter(edaGain, EliteHiPassFilter.Corner.Hz1);
                    }

                    // An average of 0.55 or less, close to the 0.5 limiter floor, marks the Elite
                    // channel flat.
                    isFlatLine = (data.EDA.Average <= 0.55);
                    filteredSource = eda_hp;
                }
                else
                {
                    // Here scSource holds the unlimited conversion; it still
                    // feeds the live conductance value below.
                    scSource = new MicroSiemensProvider(1.349634e+07, 1176, phy);

                    var sc_lp = new LowPassFilter(LowPassFilter.Type.PassThru, scSource);
                    var sc_avg = new RollingAverageSmoothingFilter(5 * BASE_SAMPLE_RATE, sc_lp);
                    m_OriginalEDAData = new DataMonitor(sc_avg);
                    data.EDA.Gain = 100 * sensitivityMultiplier;
                    data.EDA.Offset = -data.EDA.Average * data.EDA.Gain;
                    var edaGain = new GainFilter(data.EDA.Offset, data.EDA.Gain, sc_avg);
                    InputSource eda_hp = edaGain;
                    if ((bool)ActiveConfigProvider.Instance.GetValue("channels.filter-electrodermal") &&
                        !LocalApplicationSettingsProvider.Instance.SoftwareAnalogMode)
                    {
                        eda_hp = new HighPassFilter(HighPassFilter.Type.TwoPole_10Hz_016Fc, edaGain, 0);
                    }

                    filteredSource = eda_hp;

                    isFlatLine = false;
                }

                // Built after the branch, so it reads whichever scSource that branch chose.
                m_skinConductanceProvider = new InstantValueProvider(scSource);
                cfv.DetrendOnSave = acp.GetNode("channels_electrodermal").GetBoolean("detrend-on-save");
                if (!LocalApplicationSettingsProvider.Instance.SoftwareAnalogMode)
                {
                    cfv.ActiveFormattingOnSave = acp.GetNode("channels_electrodermal").GetBoolean("activeformatting-on-save");
                }
                else
                {
                    cfv.ActiveFormattingOnSave = false;
                }
                break;
            }
            case CollectChannelTypes.SkinResistance:
            {
                // Both branches leave skinResLPF set, because the shared averaging and inversion
                // after the branch read it.
                LowPassFilter skinResLPF = null;
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    // Elite: a 12-sample average, then the SR calibration. The first transform
                    // clamps at 0 and divides by 100000; the others multiply or divide by 100.
                    // Output is limited to 4 through 1600.
                    var sensor_calib = new CalibratedInputSource(
                        new RollingAverageSmoothingFilter(12, phy),
                        data.EliteCalibrationData.SRData,
                        x => Math.Max(0, x) / 100_000,
                        x => x * 100,
                        x => x / 100
                    );
                    var skinLimiter = new InputLimiter(4.0, 1_600, sensor_calib);
                    skinResLPF = new LowPassFilter(LowPassFilter.Type.PassThru, skinLimiter);
                    m_skinResistanceProvider = new InstantValueProvider(skinResLPF);
                    // The flat-line test reads EDA calibration data, not SR: flat when the average
                    // is below −1000 and there are more than 100 zero crossings.
                    isFlatLine = (data.EDA.Average < -1000 && data.EDA.ZeroCrossingCount > 100);
                }
                else
                {
                    // Non-Elite: a fixed linear calibration, which the live readout reads
                    // directly.
                    var resCalib = new GainFilter(-0.1141, 0.00011279098113389247, phy);
                    m_skinResistanceProvider = new InstantValueProvider(resCalib);
                    skinResLPF = new LowPassFilter(LowPassFilter.Type.PassThru, resCalib);
                    isFlatLine = false;
                }

                // Shared tail: a 30-sample average, then a gain of −1 to invert the trace, so
                // higher resistance plots lower.
                var sr_avg = new RollingAverageSmoothingFilter(5 * BASE_SAMPLE_RATE, skinResLPF);
                var sr_gain = new GainFilter(0, -1, sr_avg);
                // Gain is fixed at 2.5 and ignores the sensitivity setting. With Average 40 the
                // offset becomes −100, and both values are written back into data.EDA.
                data.EDA.Gain = 2.5;
                data.EDA.Offset = -data.EDA.Average * data.EDA.Gain;
                var skin_resistance_gain = new GainFilter(data.EDA.Offset, data.EDA.Gain, sr_gain);
                InputSource skin_resistance_hp = skin_resistance_gain;
                // This high-pass depends only on the electrodermal filter setting; software analog
                // mode is not checked here.
                if ((bool)ActiveConfigProvider.Instance.GetValue("channels.filter-electrodermal"))
                {
                    skin_resistance_hp = new HighPassFilter(HighPassFilter.Type.TwoPole_10Hz_016Fc,
                        skin_resistance_gain, 0);
                }

                m_OriginalEDAData = new DataMonitor(sr_gain);
                filteredSource = skin_resistance_hp;
                cfv.DetrendOnSave = acp.GetNode("channels_electrodermal").GetBoolean("detrend-on-save");
                if (!LocalApplicationSettingsProvider.Instance.SoftwareAnalogMode)
                {
                    cfv.ActiveFormattingOnSave = acp.GetNode("channels_electrodermal").GetBoolean("activeformatting-on-save");
                }
                else
                {
                    cfv.ActiveFormattingOnSave = false;
                }
                break;
            }
            case CollectChannelTypes.SubjectVoice:
            {
                // The cast requires phy to be a PhysicalChannelSource; any other InputSource type
                // throws InvalidCastException.
                filteredSource = ValueProviderForSubjectMicrophone((PhysicalChannelSource)phy);

                isFlatLine = false;
                cfv.DetrendOnSave = false;
                break;
            }
        }

        // A null filteredSource means no case matched, so no view channel is returned.
        if (filteredSource != null)
        {
            cfv.Visual.IsFlatline = isFlatLine;
            // The canvas reads filteredSource through this provider, with passthrough turned off.
            var dp = new InputSourceChannelCanvasDataProvider(filteredSource);
            dp.IsPassthrough = false;
            cfv.Visual.SetDataProvider(dp);
            // For multiplexed inputs the view gets the description of each source, in the
            // multiplexer's order.
            if (phy is SignalMultiplexer mplex2)
            {
                cfv.Visual.MultiplexedSignalDescriptors =
                    new List<string>(mplex2.Sources.Select(m => m.Description));
            }

            return cfv;
        }

        return null;
    }

    /// <summary>
    /// Builds the chain whose output is read while calibrating. It uses shorter smoothing windows
    /// than recording (27 instead of 162, 3 instead of 18) and no calibration gain. It returns null
    /// for non-Elite plethysmograph, voice channels and any unlisted type. The Elite pneumatic,
    /// cuff and electrodermal cases read EliteCalibrationData from the builder, so it must already
    /// be set.
    /// </summary>
    protected override InputSource ConfigureChannelForCalibration(
        PhysicalChannelSource phy,
        SignalDescriptor sigDescriptor,
        CollectChannelTypes collectType,
        CalibrationData.Builder calibrationDataBuilder
    )
    {
        InputSource ret = null;
        switch (collectType)
        {
            case CollectChannelTypes.AbdominalRespirationPiezo:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var resp_lpf = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz5);
                    // 27 samples here against 162 during recording, because this window is not
                    // multiplied by the sample-rate factor.
                    ret = new RollingAverageSmoothingFilter(27, resp_lpf);
                }
                else
                {
                    var resp_lpf = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                    ret = new RollingAverageSmoothingFilter(3, resp_lpf);
                }

                break;
            }
            case CollectChannelTypes.AbdominalRespirationPneumatic:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var resp_lpf = new EliteLowPassFilter(
                        new PsiToMmhgConverter(
                            new CalibratedInputSource(phy,
                                calibrationDataBuilder.EliteCalibrationData.ARData.RegressionCoefficients)),
                        EliteLowPassFilter.Corner.Hz5
                    );
                    ret = new RollingAverageSmoothingFilter(27, resp_lpf);
                }
                else
                {
                    var resp_lpf = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                    ret = new RollingAverageSmoothingFilter(3, resp_lpf);
                }

                break;
            }
            case CollectChannelTypes.ThoracicRespirationPiezo:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var resp_lpf = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz5);
                    ret = new RollingAverageSmoothingFilter(27, resp_lpf);
                }
                else
                {
                    var resp_lpf = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                    ret = new RollingAverageSmoothingFilter(3, resp_lpf);
                }

                break;
            }
            case CollectChannelTypes.ThoracicRespirationPneumatic:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var resp_lpf = new EliteLowPassFilter(
                        new PsiToMmhgConverter(
                            new CalibratedInputSource(phy,
                                calibrationDataBuilder.EliteCalibrationData.TRData.RegressionCoefficients)),
                        EliteLowPassFilter.Corner.Hz5
                    );
                    ret = new RollingAverageSmoothingFilter(27, resp_lpf);
                }
                else
                {
                    var resp_lpf = new TwoPoleBiquadFilter(TwoPoleBiquadFilter.Type.TwoPole_1Hz, phy);
                    ret = new RollingAverageSmoothingFilter(3, resp_lpf);
                }

                break;
            }
            // Elite calibration uses a 2 Hz low-pass and a 3.6 Hz high-pass, while recording uses
            // 5 Hz and 2 Hz. The non-Elite low-pass here is the 12 Hz type, not the passthrough
            // one.
            case CollectChannelTypes.ActivityMonitor:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var activity_lp = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz2);
                    ret = new EliteHiPassFilter(
                        new RollingAverageSmoothingFilter(24, activity_lp),
                        EliteHiPassFilter.Corner.Hz3_6
                    );
                }
                else
                {
                    var activity_lp = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                    var activity_smooth = new RollingAverageSmoothingFilter(8, activity_lp);
                    ret = new HighPassFilter(HighPassFilter.Type.PassThru, activity_smooth, 0);
                }

                break;
            }
            // Aux1 calibration matches the recording chain before the SP gain is applied.
            case CollectChannelTypes.Aux1:
            {
                var bm_lp = new LowPassFilter(LowPassFilter.Type.PassThru, phy);
                var bm_smooth = new RollingAverageSmoothingFilter(3, bm_lp);
                ret = bm_smooth;
                break;
            }
            case CollectChannelTypes.BloodPressure:
            {
                // Unlike recording, the psi-to-mmHg conversion and low-pass come before the
                // 36-sample average, and no lower limit of 3 is applied.
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var bpLpf = new EliteLowPassFilter(
                        new PsiToMmhgConverter(
                            new CalibratedInputSource(phy,
                                calibrationDataBuilder.EliteCalibrationData.BPData.RegressionCoefficients)),
                        EliteLowPassFilter.Corner.Hz10
                    );
                    ret = new RollingAverageSmoothingFilter(36, bpLpf);
                }
                else
                {
                    var bpLpf = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                    ret = new RollingAverageSmoothingFilter(4, bpLpf);
                }

                break;
            }
            case CollectChannelTypes.FingerCuff:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var bpLpf = new EliteLowPassFilter(
                        new PsiToMmhgConverter(
                            new CalibratedInputSource(phy,
                                calibrationDataBuilder.EliteCalibrationData.BPData.RegressionCoefficients)),
                        EliteLowPassFilter.Corner.Hz10
                    );
                    ret = new RollingAverageSmoothingFilter(36, bpLpf);
                }
                else
                {
                    var bpLpf = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                    ret = new RollingAverageSmoothingFilter(4, bpLpf);
                }

                break;
            }
            // Elite returns the limited conductance with the same transforms and 0.5 to 80 range
            // as recording; non-Elite returns the conversion through a passthrough low-pass.
            case CollectChannelTypes.SkinConductance:
            {
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    var scConv = new KOhmMicroSiemensConverter(new CalibratedInputSource(
                        phy,
                        calibrationDataBuilder.EliteCalibrationData.SCData,
                        x => Math.Max(1, x) / 100_000,
                        x => 1_000 / x,
                        x => 1_000 / x
                    ));
                    ret = new InputLimiter(0.5, 80, scConv);
                }
                else
                {
                    var scConv = new MicroSiemensProvider(1.349634e+07, 1176,
                        phy);
                    ret = new LowPassFilter(LowPassFilter.Type.PassThru, scConv);
                }

                break;
            }
            // Elite output is the limited calibration inverted by −1, without the 12-sample
            // pre-average used in recording. Non-Elite output is the same fixed linear
            // calibration, not inverted.
            case CollectChannelTypes.SkinResistance:
            {
                if (m_polygraphDevice.DeviceType == PolygraphDeviceType.CPSElite)
                {
                    var sensor_calib = new CalibratedInputSource(
                        phy,
                        calibrationDataBuilder.EliteCalibrationData.SRData,
                        x => Math.Max(0, x) / 100_000,
                        x => x * 100,
                        x => x / 100
                    );
                    var skinLimiter = new InputLimiter(4.0, 1_600, sensor_calib);
                    ret = new GainFilter(0, -1, skinLimiter);
                }
                else
                {
                    ret = new GainFilter(
                        -0.1141,
                        0.00011279098113389247,
                        phy
                    );
                }

                break;
            }
            case CollectChannelTypes.Aux2_Undefined:
            case CollectChannelTypes.Aux2_SeatMotionSensor:
            case CollectChannelTypes.Aux2_FootMotionSensor:
            case CollectChannelTypes.Aux2_ArmMotionSensor:
            case CollectChannelTypes.Aux2_ActivityHub:
            {
                // Elite returns the raw physical source unchanged for every Aux2 variant.
                if (PolygraphDeviceType == PolygraphDeviceType.CPSElite)
                {
                    ret = phy;
                }
                else
                {
                    var bm_lp = new LowPassFilter(LowPassFilter.Type.TwoPole_12Hz, phy);
                    var bm_smooth = new RollingAverageSmoothingFilter(8, bm_lp);
                    ret = new HighPassFilter(HighPassFilter.Type.PassThru, bm_smooth, 0);
                }

                break;
            }
            case CollectChannelTypes.Plethysmograph:
            {
                // Only Elite gets a calibration source, the raw input scaled by 0.0002; other
                // devices leave ret null.
                if (m_polygraphDevice.DeviceType == PolygraphDeviceType.CPSElite)
                {
                    ret = new GainFilter(0, 0.0002, phy);
                }

                break;
            }
            default:
            {
                ret = null;
                break;
            }
        }

        return ret;
    }
}
