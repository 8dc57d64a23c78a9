/*
 * Runs the live chart-recording page. When it loads, it hides the main window's menus, subscribes
 * to the question stage manager's events and queues PrepareForRecording. That method shows a start
 * dialog, after which DoStartChart acquires and connects the active polygraph device and
 * StartChart builds a recorder that either calibrates or records. The recorder calls back through
 * the IChartRecordingProvider methods, often from another thread, and each callback re-queues
 * itself on the UI dispatcher. Stage events from keys, the state button, timers and speech
 * completion add question markers and patch their offset and answer sample indices, while a 500 ms
 * timer updates the elapsed-time label and renders the instrument's own screen. The end-of-chart
 * dialog calls back in to save through SaveChart, start another chart, resume or leave, and the
 * unload handler undoes the load-time subscriptions, bindings and device acquisition.
 */
using CPSCore.CPS;
using CPSProUI.ChartController;
using CPSProUI.ChartController.Wpf;
using CPSProUI.Commands.Users;
using CPSProUI.Controls;
using CPSProUI.DialogControls;
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.QuestionEditor;
using CPSProUI.SequenceManagement;
using CPSProUI.Services;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using Prinonia;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.Media;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Elite;
using Prinonia.Polygraph.Elite.UserInterface;
using Prinonia.Polygraph.UserInterface;
using Prinonia.TTS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using UEHandling;
using WpfChart;

namespace CPSProUI.PageControls
{
    /// <summary>
    /// Interaction logic for RunChart.xaml
    /// </summary>
    public partial class RunChart : UserControl, IChartRecordingProvider, EndChartCaptureOptions.IActionDelegate
    {
        #region Private Members
        readonly Prinonia.Core.ISerialization m_serialization;
        readonly Prinonia.Core.UserProfileManager m_profileManager;
        readonly IPolygraphDeviceService m_polygraphDeviceService;
        /// <summary>
        /// Set by DoStartChart from the device service's acquisition. Its DeviceType chooses the
        /// instrument type written into a saved chart and how raw blood pressure data is converted
        /// to mmHg.
        /// </summary>
        PolygraphDevice m_polygraphDevice = null;
        /// <summary>
        /// Obtained only by PrepareInstrumentDisplayUserInterface, so it stays null until the
        /// instrument display has been prepared; every use goes through a null-conditional
        /// IsConnected check.
        /// </summary>
        IPolygraphInstrumentDisplay m_polygraphDisplay = null;
        /// <summary>
        /// Screen model for the instrument's display. Sensor callbacks only change its element
        /// states and texts; HandleUiTimerTick and UpdateInstrumentDisplayWithRetry are what push
        /// it to the device.
        /// </summary>
        IPolygraphInstrumentUserInterface m_polygraphMainScreen = null;
        /// <summary>
        /// Wall-clock time at which the Begining stage was reached. StartChart resets it to
        /// DateTime.MinValue, and SaveChart writes it as the exam start.
        /// </summary>
        private DateTime m_examStartTime;
        /// <summary>
        /// Sample index at which the chart proper began, set by the Begining stage handler.
        /// SaveChart subtracts it from every channel, question and annotation position, so saved
        /// times count from zero at that point rather than from the start of recording.
        /// </summary>
        private int m_examStartOffset = 0;
        /// <summary>
        /// Replaced by each StartChart call. Most stage handlers and btnState_Click return at once
        /// while it is null, so nothing is marked before a recorder exists.
        /// </summary>
        private ChartRecorderBase m_recorder = null;
        private ChartRecorderOptions m_chartRecorderOptions;
        /// <summary>
        /// Polled by HandleUiTimerTick to gate the elapsed-time label and the automatic move to the
        /// Onset stage; switched on by the Begining stage handler and off by StartChart and
        /// unloading.
        /// </summary>
        private bool m_chartTimerEnabled = false;
        /// <summary>
        /// Polled by HandleUiTimerTick to decide whether to render the screen model to the device
        /// each tick; switched off while the display is toggled dark.
        /// </summary>
        private bool m_polygraphUiUpdateEnabled = false;
        private DispatcherTimer m_uiTimer;
        /// <summary>
        /// Holds the same sample index as m_examStartOffset; the elapsed-time label measures from
        /// it.
        /// </summary>
        private int m_StartOfChartMarker = 0;
        /// <summary>
        /// Display brightness read before the chart takes over the instrument display. It is
        /// restored on unload and used when the display is switched back on.
        /// </summary>
        private int m_brightnessBeforeRunChart = 0;
        /// <summary>
        /// Computed once per load. When true, the question form is shown and its media is changed
        /// at each Offset stage and cleared at each Wait stage.
        /// </summary>
        private bool m_hasMediaElements = false;
        /// <summary>
        /// Only the file-name part of the auto-recorded video path, as stored by SetChartVideoFile;
        /// SaveChart adds it to the new chart's video list.
        /// </summary>
        private string m_CachedVideoFilePath = null;
        private System.Windows.Window m_theAttachedWindow = null;

        /// <summary>
        /// Chosen in PrepareForRecording from the UI context. It switches the recorder type, the
        /// key-stepping behaviour, the calibration values used, which end-of-chart choices are
        /// offered and how SaveChart stores the result.
        /// </summary>
        private bool m_isFnCheckChart = false;
        /// <summary>
        /// The three fixed channel settings shown in the functionality-check start dialog;
        /// SaveChart joins their text into the result handed to the functionality check provider.
        /// </summary>
        List<Controls.FnCheckChannelSetting> m_fnCheckChannelSettings = null;

        /// <summary>
        /// Records every window InputBinding created for an annotation shortcut, so the unload
        /// handler removes exactly those from the window's bindings and no others.
        /// </summary>
        private readonly Dictionary<Providers.AnnotationCommand, InputBinding> _registeredAnnotationInputBindings = new Dictionary<Providers.AnnotationCommand, InputBinding>();

        private const int DELTA_MS = 0;

        /// <summary>
        /// Set when the recorder reports calibration start and cleared only after a calibration
        /// returns data. While it is set, a recording-stopped callback leaves the page.
        /// </summary>
        private bool _isCalibrating;
        #endregion

        /// <summary>
        /// Cycles 0, 1, 2, 3 on each 500 ms UI tick; only even values refresh the elapsed-time
        /// label, which is therefore updated about once a second.
        /// </summary>
        private int instrumentDisplayRenderDutyCycle;
        private TTSRenderer tts;
        /// <summary>
        /// Loaded by RefreshTTSSettings. When true, each Offset stage speaks the question text, key
        /// releases are ignored while speaking, and the saved chart is marked as TTS-presented with
        /// recording-environment metadata.
        /// </summary>
        private bool ttsEnabled;

        /// <summary>
        /// Stores the injected services and disables every recording control except Exit.
        /// OnRecordingStarted enables them once the recorder actually reports that recording has
        /// begun.
        /// </summary>
        public RunChart(Prinonia.Core.UserProfileManager profileManager, Prinonia.Core.ISerialization serialization, IPolygraphDeviceService polygraphDeviceService)
        {
            this.m_profileManager = profileManager;
            this.m_serialization = serialization;
            this.m_polygraphDeviceService = polygraphDeviceService;

            InitializeComponent();
            btnRecalibrate.IsEnabled = false;
            btnExit.IsEnabled = true;
            btnReset.IsEnabled = false;
            btnGridLines.IsEnabled = false;
            btnNoAnswer.IsEnabled = false;
            btnNoneAnswer.IsEnabled = false;
            btnState.IsEnabled = false;
            btnYesAnswer.IsEnabled = false;
        }

        /// <summary>
        /// Registered with FailWithException while the page is loaded, so an application crash
        /// triggers a forced save of the chart being recorded; the unload handler removes it again.
        /// </summary>
        private RunChart.MockFailHandler _saveChartFailHandler;

        /// <summary>
        /// Adapter for the failure handler interface that discards the title, message, contact and
        /// customer details and passes only the exception to the given action.
        /// </summary>
        private class MockFailHandler : UEHandling.IFailHandler
        {
            public MockFailHandler(Action<Exception> action)
            {
                Action = action;
            }

            public Action<Exception> Action { get; set; }

            public void Fail(string title, string message, string supportEmail, Exception e, object customerInfo)
            {
                Action?.Invoke(e);
            }
        }

        /// <summary>
        /// Prepares the page each time it is loaded. A media filter failure only produces a warning
        /// toast. The handler then starts the UI timer, hides the window's menus, subscribes to the
        /// stage manager, subject and chart events, and installs key handling, crash saving and
        /// speech. Destroy removes the same event subscriptions.
        /// </summary>
        private void theRunChart_Loaded(object sender, RoutedEventArgs e)
        {
            // Cached for the whole load; the stage handlers rely on this value rather than
            // checking the questions again.
            m_hasMediaElements = CPSProUI.UIContext.CurrentContext.ActiveQuestions.CheckForMediaElements();

            try
            {
                MediaHelper.InitializeFilterManager();
            }
            catch (Exception ex)
            {
                Log.LogError("Failed to initialize media filter manager", ex);
                NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_media__failed_init_filter_manager"), Prinonia.Controls.NotificationType.Warning, true);
            }

            // A 500 ms interval drives both the elapsed-time label (every other tick) and
            // rendering to the instrument screen (every tick).
            m_uiTimer = new DispatcherTimer();
            m_uiTimer.Interval = TimeSpan.FromMilliseconds(500);
            m_uiTimer.Tick += HandleUiTimerTick;
            m_uiTimer.Start();

            // The hidden menus, status bar and toolbar are shown again by the start dialogs'
            // cancel paths and by TryRestoreMenusAndNavigateToSubjectProfile.
            Global.MainForm.ShowMenu = false;
            Global.MainForm.ShowStatusBar = false;
            Global.MainForm.ShowToolbar = false;

            if (m_hasMediaElements)
            {
                Global.ShowQuestionForm();
            }

            QuestionStageManager manager = CPSProUI.UIContext.CurrentContext.QuestionStageManager;
            manager.StageNowFirstOnset += m_StageManager_StageNowFirstOnset;
            manager.StageNowBegining += m_StageManager_StageNowBegining;
            manager.StageChartEnded += m_StageManager_StageChartEnded;
            manager.StageExamEnded += m_StageManager_StageExamEnded;
            manager.StageNowOnset += m_StageManager_StageNowOnset;
            manager.StageNowOffset += m_StageManager_StageNowOffset;
            manager.StageNowAnswer += m_StageManager_StageNowAnswer;
            manager.StageNowWait += m_StageManager_StageNowWait;
            manager.StageReachedChartEnd += m_StageManager_StageReachedChartEnd;
            manager.StageReachedExamEnd += m_StageManager_StageReachedExamEnd;
            manager.StageAttemptedInvalidState += QuestionStageManager_StageAttemptedInvalidState;
            manager.StageChanged += QuestionStageManager_StageChanged;
            manager.CountdownTimerTicked += QuestionStageManager_CountdownTimerTicked;
            manager.CountdownTimerExpired += QuestionStageManager_CountdownTimerExpired;
            manager.AnswerTimerExpired += QuestionStageManager_AnswerTimerExpired;

            SubjectProvider.ActiveSubject.PropertyChanged += ActiveSubject_PropertyChanged;
            theChartControl.MouseLeftButtonUp += theChartControl_MouseLeftButtonUp;

            // Clears the chart control before any recording; OnRecordingStarted clears it again
            // once data starts to arrive.
            theChartControl.Reset();

            //subscribe to key events in the attached window
            m_theAttachedWindow = System.Windows.Window.GetWindow(this);

            // Each annotation command that has a keyboard shortcut becomes an InputBinding on the
            // hosting window, so the shortcut works wherever focus lies inside that window.
            // Commands without a shortcut are skipped.
            foreach (Providers.AnnotationCommand cmd in Providers.AnnotationCommandsProvider.Instance.AnnotationCommands)
            {
                if(cmd.Shortcut != null)
                {
                    System.Windows.Input.InputBinding i = new System.Windows.Input.InputBinding(cmd, cmd.Shortcut);
                    _registeredAnnotationInputBindings.Add(cmd, i);
                    m_theAttachedWindow.InputBindings.Add(i);
                }
            }
            Providers.AnnotationCommandsProvider.Instance.SuggestInvalidateAnnotationCommmands();

            this.GotFocus += RunChart_GotFocus;

            // The key handlers are hooked on the window rather than on this control, so stage keys
            // are seen whichever child element has focus; the unload handler detaches them.
            if (m_theAttachedWindow != null)
            {
                m_theAttachedWindow.KeyDown += RunChart_KeyDown;
                m_theAttachedWindow.KeyUp += RunChart_KeyUp;
            }

            // On a crash the handler saves with forced set to true, which labels the chart as an
            // automatic save and adds a recovery entry to its metadata.
            _saveChartFailHandler = new MockFailHandler((ex) => 
            {
                if (this.m_recorder.IsRecording)
                {
                //user couldn't save chart, at the least attempt this here upon experiencing crash
                SaveChart(true);
                }
            });

            // Subscribe to the custom fail handler for when the app crashes.
            UEHandling.FailWithException.AddFailHandler(_saveChartFailHandler);

            //TTS Initialization
            tts = new TTSRenderer();
            // Must follow the creation of tts above, because RefreshTTSSettings writes the volume,
            // rate and voice onto that instance.
            RefreshTTSSettings();

            // LastWordSpoken advances the stage once speaking ends. WordSpoken highlights each
            // spoken word on the onset stoplight.
            tts.LastWordSpoken += Tts_SpeechCompleted;
            tts.WordSpoken += Tts_OnWordSpoken;

            // The stoplight is told whether speech is on, using the flag just read from the
            // profile.
            theOnsetStoplight.IsTtsEnabled = ttsEnabled;

            // Queued on the dispatcher, so the start dialog and device acquisition run after this
            // Loaded handler has returned rather than inside it.
            Dispatcher.BeginInvoke((Action)(() =>
            {
                this.PrepareForRecording();
            }));
        }

        /// <summary>
        /// Copies the speech settings from the current profile into tts: the on/off flag, volume
        /// (default 90), rate (default 0) and voice name. A missing profile or config is logged and
        /// leaves ttsEnabled and tts as they were. Any other exception is only logged.
        /// </summary>
        private void RefreshTTSSettings()
        {
            try
            {
                // Check for null at each level of the hierarchy
                if (m_profileManager?.CurrentProfile?.Config == null)
                {
                    // Handle the error or return
                    Log.LogError("Profile manager or configuration is null.", new Exception("Profile manager or configuration is null."));
                    return;
                }

                ttsEnabled = m_profileManager.CurrentProfile.Config.GetBoolean("questions-sequences.tts.use-tts-for-questions");
                tts.SpeechVolume = m_profileManager.CurrentProfile.Config.GetInt("questions-sequences.tts.voice-volume", 90);
                tts.SpeechRate = m_profileManager.CurrentProfile.Config.GetInt("questions-sequences.tts.voice-rate", 0);
                // The voice list is refreshed before the configured voice name is assigned.
                tts.RefreshAvailableVoices();
                tts.Voice = m_profileManager.CurrentProfile.Config.GetString("questions-sequences.tts.voice-name");

                // The chart's speech icon follows the flag just read.
                SetTTSIconVisibility(ttsEnabled);
            }
            catch (Exception ex)
            {
                Log.LogError("An error occurred while refreshing TTS settings.", ex);
            }
        }

        /// <summary>
        /// Shows the speech icon on the primary chart, with a small left and bottom margin and a
        /// tooltip, when speech is on. Otherwise it sets the icon Hidden, which keeps its layout
        /// space, unlike Collapsed. Missing chart controls are logged instead of failing.
        /// </summary>
        private void SetTTSIconVisibility(bool ttsEnabled)
        {
            try
            {
                // Check for null at each level of the hierarchy
                if (theChartControl?.primaryChart?.ttsIcon != null)
                {
                    var img = this.theChartControl.primaryChart.ttsIconImage;

                    if (ttsEnabled)
                    {
                        theChartControl.primaryChart.ttsIcon.Visibility = Visibility.Visible;
                        theChartControl.primaryChart.ttsIcon.Margin = new Thickness(4, 0, 0, -6);

                        if (img != null) { img.ToolTip = i18n.I18n.tr("cpsproi18n_chart_control_stimulus_will_be_read_via_tts"); }
                    }
                    else
                    {
                        theChartControl.primaryChart.ttsIcon.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    Log.LogMessage("ttsIcon or its parent controls are null.");
                }
            }
            catch (Exception ex)
            {
                Log.LogError("An error occurred while setting the TTS icon visibility.", ex);
            }
        }

        /// <summary>
        /// Chooses between a functionality check and a regular chart, and decides whether a start
        /// dialog comes before DoStartChart. A functionality check always shows its dialog with
        /// three fixed channels. A regular chart skips its dialog only when the profile flag is
        /// set. Cancelling either dialog returns to the subject profile and shows the main window's
        /// menus again.
        /// </summary>
        private void PrepareForRecording()
        {
            if (CPSProUI.UIContext.CurrentContext.IsFunctionaliltyCheck)
            {
                m_isFnCheckChart = true;

                // The camera view is closed for a functionality check; StartChart also starts no
                // audio or video recording for one.
                MediaHelper.CloseCameraView();

                m_fnCheckChannelSettings = new List<FnCheckChannelSetting>();
                m_fnCheckChannelSettings.Add(new FnCheckChannelSetting("Respiration"));
                m_fnCheckChannelSettings.Add(new FnCheckChannelSetting("Electrodermal"));
                m_fnCheckChannelSettings.Add(new FnCheckChannelSetting("Blood Pressure"));

                // The dialog receives the same FnCheckChannelSetting objects that are in
                // m_fnCheckChannelSettings, so the options are built again from that list when the
                // dialog is accepted.
                m_chartRecorderOptions = new FnCheckChartRecorderOptionsProvider(m_fnCheckChannelSettings, this);
                var settings = new BeginFnCheckChartCaptureOptions();
                foreach (var d in m_fnCheckChannelSettings)
                {
                    settings.ChannelSettings.Add(d);
                }

                NavigationManager.ShowModalDialog(settings, new ModalDialogDelegate
                (
                    (object o, RoutedEventArgs a) => 
                    {  
                        m_chartRecorderOptions = new FnCheckChartRecorderOptionsProvider(m_fnCheckChannelSettings, this);
                        DoStartChart();
                    },
                    (object o, RoutedEventArgs a) => 
                    {  
                        NavigationManager.Navigate();
                        NavigationManager.ShowSubjectProfile(SubjectProvider.ActiveSubject, true);

                        Global.MainForm.ShowMenu = true;
                        Global.MainForm.ShowStatusBar = true;
                        Global.MainForm.ShowToolbar = true;
                    }
                ));
                // Returning here leaves DoStartChart to the dialog's accept callback.
                return;
            }
            else
            {
                m_isFnCheckChart = false;
                IConfig config = m_profileManager.CurrentProfile.Config;

                // The options read the profile config. They are built again after the dialog is
                // accepted, so the recorder uses the config as it stands when recording starts.
                m_chartRecorderOptions = new ChartRecorderOptionsProvider(config, this);

                if (!config.GetBoolean("ui-flags.dont-show-run-chart-instructions"))
                {
                    // Ask the subject to be sure they are ready
                    NavigationManager.ShowModalDialog(new BeginChartCaptureOptions(m_chartRecorderOptions), new ModalDialogDelegate
                    (
                        (object o, RoutedEventArgs a) => 
                        {
                            m_chartRecorderOptions = new ChartRecorderOptionsProvider(config, this);
                            DoStartChart();
                        },
                        (object o, RoutedEventArgs a) => 
                        {

                            NavigationManager.Navigate();
                            NavigationManager.ShowSubjectProfile(SubjectProvider.ActiveSubject, true);

                            Global.MainForm.ShowMenu = true;
                            Global.MainForm.ShowStatusBar = true;
                            Global.MainForm.ShowToolbar = true;
                        }    
                    ));
                    return;
                }
            }
            // Reached only by a regular chart whose start dialog is switched off in the profile.
            DoStartChart();
        }


        /// <summary>
        /// Acquires exclusive use of the active device under a key built from this control's hash
        /// code; the unload handler releases the same key. It then connects the device and, if the
        /// connection succeeds, compares the firmware with the newest available. StartChart runs
        /// only when the firmware is not outdated. Every exception, including one thrown by
        /// StartChart, shows an error naming the device and goes to HandleDeviceNotFound. As an
        /// async void method, its callers never wait for it.
        /// </summary>
        private async void DoStartChart()
        {
            Prinonia.Polygraph.InstrumentFirmwareInfo reportedDeviceFirmwareInfo = null;
            bool deviceTooOld = false;
            string activeDeviceName = string.Empty;

            try
            {
                //try to acquire exclusive mutex on the rec device
                var activeDevice = this.m_polygraphDeviceService.GetActiveDevice();
                // The display name is read before acquisition, so the error messages below can
                // name the device even when acquisition throws.
                activeDeviceName = activeDevice.DisplayName;

                var device = await this.m_polygraphDeviceService.AcquireActiveDevice(new AcquisitionInfo("RunChart-" + this.GetHashCode(), true, true));

                this.m_polygraphDevice = device;
                var recordingOk = await this.m_polygraphDeviceService.ConnectDevice();

                // If ConnectDevice returns false, no firmware check is made and StartChart is
                // still attempted.
                if (recordingOk)
                {
                    reportedDeviceFirmwareInfo = m_polygraphDevice.FirmwareInfo;
                    ApplicationRunningInformation.Instance.Set("Last Reported Device Firmware Info", reportedDeviceFirmwareInfo?.ToString());
                    Version mostRecentFirmwareInfo = activeDevice.MostRecentFirmwareVersionAvailable;

                    // Counted as outdated only when the device supports updates, reported its
                    // firmware, that firmware is not an engineering build, and its version is
                    // lower than the newest. For example, a reported 2.1 against a newest 2.3 is
                    // outdated, but an engineering build 2.1 is not.
                    if (activeDevice.SupportsFirmwareUpdate && reportedDeviceFirmwareInfo != null && !reportedDeviceFirmwareInfo.IsEngineeringBuild && reportedDeviceFirmwareInfo.Version < mostRecentFirmwareInfo)
                    {
                        deviceTooOld = true;
                    }
                }

                if (!deviceTooOld)
                {
                    await StartChart();
                }
            }
            catch (CPSProUI.Services.SourceNotFoundException)
            {
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_runchart__start_chart_no_source"), activeDeviceName);
                HandleDeviceNotFound();
                return;
            }
            catch (CPSProUI.ChartController.DeviceConnectionFailedException)
            {
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_runchart__no_device_found"), activeDeviceName);
                HandleDeviceNotFound();
                return;
            }
            catch (CPSProUI.ChartController.NoChannelsConfiguredException)
            {
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_runchart__no_configed_channels"), activeDeviceName);
                HandleDeviceNotFound();
                return;
            }
            catch (Exception)
            {
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_runchart__start_chart_generic_error"), activeDeviceName);
                HandleDeviceNotFound();
                return;
            }

            // Shows the outdated-firmware dialog. Accept leaves the page and then runs the
            // firmware update command; cancel only leaves. A failure while building the dialog is
            // swallowed, and no recording is started in either case.
            if (deviceTooOld)
            {
                string message = string.Format(i18n.I18n.tr("cpsproi18n_instrumnet_fw_ver_too_old_message"), reportedDeviceFirmwareInfo.Version);
                try
                {
                    ModalDialogErrorMessage ctrl = new ModalDialogErrorMessage();
                    ctrl.Message = message;

                    var modalDialogDelegate = new ModalDialogDelegate(i18n.I18n.tr("cpsproi18n_instrumnet_fw_ver_too_old_title"), DeviceTooOldDialog_CompleteAccept, DeviceTooOldDialog_CompleteCancel);

                    NavigationManager.ShowModalDialog(ctrl, modalDialogDelegate);
                }
                catch
                {
                }

                return;
            }
            
        }

        #region UI Handling
        /// <summary>
        /// Keeps the sequencing picker's question lists in step with the subject whenever its
        /// QuestionLists property changes.
        /// </summary>
        void ActiveSubject_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "QuestionLists")
            {
                theSequencingPicker.syncQuestionLists();
            }
        }

        //reset focus on the sequencing picker
        private void RunChart_KeyUp(object sender, KeyEventArgs e)
        {
            // Key releases while a TextBox has focus are left to the text box. During a
            // functionality check, only the stage manager's stage-change key is handled here. A
            // regular chart passes the key event itself to the stage manager.
            var inputFocus = FocusManager.GetFocusedElement(this);

            if (inputFocus != null && (inputFocus is TextBox))
            {
                return;
            }

            if (m_isFnCheckChart)
            {
                if (e.Key == UIContext.CurrentContext.QuestionStageManager.StageChangeKey)
                {
                    // In Onset or FirstOnset, one press of the stage key steps the stage
                    // immediately and then twice more from a short timer, so a functionality check
                    // moves through three stages about 20 ms apart on a single key press.
                    if (UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == CPSProUI.SequenceManagement.QuestionStage.Onset || UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == CPSProUI.SequenceManagement.QuestionStage.FirstOnset)
                    {
                        // A second press while the auto-step timer is still running cancels the
                        // remaining steps and makes just one stage change.
                        if (m_fnCheckKeyTimer != null)
                        {
                            m_fnCheckKeyTimer.Stop();
                            m_fnCheckKeyTimer = null;

                            UIContext.CurrentContext.QuestionStageManager.ChangeStage(CalculateCurrentEventMS("RunChart_KeyUp"));
                        }
                        else
                        {
                            UIContext.CurrentContext.QuestionStageManager.ChangeStage(CalculateCurrentEventMS("RunChart_KeyUp"));
                            m_fnCheckKeyTimerCount = 0;
                            // This DispatcherTimer constructor starts the timer immediately. The
                            // lambda counts ticks in m_fnCheckKeyTimerCount and stops the timer on
                            // the second tick, after which the timer field is null again. Each
                            // tick changes the stage once, with a timestamp taken at that tick.
                            m_fnCheckKeyTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, (s, ev) =>
                            {
                                m_fnCheckKeyTimerCount++;

                                if (m_fnCheckKeyTimerCount == 2)
                                {
                                    m_fnCheckKeyTimer.Stop();
                                    m_fnCheckKeyTimer = null;
                                }
                                UIContext.CurrentContext.QuestionStageManager.ChangeStage(CalculateCurrentEventMS("RunChart_KeyUp-delegated"));
                            }, this.Dispatcher);
                        }
                    }
                    else
                    {
                        // In any other stage a pending auto-step timer is cancelled first, so only
                        // this single stage change happens.
                        if (m_fnCheckKeyTimer != null)
                        {
                            m_fnCheckKeyTimer.Stop();
                            m_fnCheckKeyTimer = null;
                        }

                        UIContext.CurrentContext.QuestionStageManager.ChangeStage(CalculateCurrentEventMS("RunChart_KeyUp"));
                    }
                }
            }
            else
            {
                // In a regular chart, key releases are ignored while speech is still reading the
                // question, so the stage cannot be advanced over the spoken text.
                if (tts == null || !tts.IsSpeaking)
                    UIContext.CurrentContext.QuestionStageManager.ChangeStage(e, CalculateCurrentEventMS("RunChart_KeyUp"));
            }
        }

        //reset focus using a "dummy button" which is hidden @the protected space
        private void RunChart_KeyDown(object sender, KeyEventArgs e)
        {
            // Writes the key and a high-resolution timestamp in seconds (Stopwatch ticks divided
            // by Stopwatch.Frequency) to the console, for timing diagnostics.
            System.Console.WriteLine("A keydown event was trapped in RunChart: " + e.Key.ToString() + " Timestamp: " + ((System.Diagnostics.Stopwatch.GetTimestamp() * 1.0) / System.Diagnostics.Stopwatch.Frequency).ToString());

            var inputFocus = FocusManager.GetFocusedElement(this);

            if (inputFocus != null && (inputFocus is TextBox))
            {
                return;
            }

            // The event time is taken before the mode check. A regular chart passes both the
            // key-down event and this time to the stage manager; a functionality check steps only
            // on key-up.
            int currEventMs = CalculateCurrentEventMS("RunChart_KeyDn");

            if (!m_isFnCheckChart)
            {
                UIContext.CurrentContext.QuestionStageManager.ChangeStage(e, currEventMs);
                return;
            }
        }
        #endregion
        /// <summary>
        /// Undoes what loading and recording set up. It stops the timers and drops the crash-save
        /// handler, restores the instrument display's earlier brightness, and releases the device
        /// under the key DoStartChart used. It then unhooks the window's key handlers and
        /// annotation bindings, saves the questions' asked state, and calls Destroy for the
        /// remaining event subscriptions.
        /// </summary>
        private async void theRunChart_Unloaded(object sender, RoutedEventArgs e)
        {
            DisableChartTimer();
            this.m_uiTimer.Stop();

            MediaHelper.ClearChart();

            // Unsubscribe from the custom fail handler for when the app crashes.
            UEHandling.FailWithException.RemoveFailHandler(_saveChartFailHandler);

            // Brightness is restored only while the display is connected. A failure is logged and
            // unloading continues.
            if (m_polygraphDisplay?.IsConnected ?? false)
            {
                try
                {
                    await m_polygraphDisplay.SetBrightness(m_polygraphDevice, m_brightnessBeforeRunChart);
                }
                catch (Exception ex)
                {
                    // We don't care if this throws deal with it. Device might have got removed
                    Log.LogError("Failed to set display brightness. display might be disconnected", ex);
                }
            }

            // The key must match the one passed to AcquireActiveDevice in DoStartChart, or the
            // acquisition would not be released.
            await this.m_polygraphDeviceService.ReleaseActiveDevice("RunChart-" + this.GetHashCode());

            if (m_theAttachedWindow != null)
            {
                //unhook key event handling off the attached window
                m_theAttachedWindow.KeyDown -= RunChart_KeyDown;
                m_theAttachedWindow.KeyUp -= RunChart_KeyUp;
            }
            
            //hide question text form
            Global.HideQuestionForm();

            //save asked state
            if(CPSProUI.UIContext.CurrentContext.ActiveQuestions != null)
            {
                CPSProUI.UIContext.CurrentContext.ActiveQuestions.Save();
            }

            // Removes exactly the bindings added at load, then empties the map so a later load
            // starts with none recorded.
            if (_registeredAnnotationInputBindings != null && _registeredAnnotationInputBindings.Count > 0)
            {
                foreach (KeyValuePair<Providers.AnnotationCommand, System.Windows.Input.InputBinding> entry in _registeredAnnotationInputBindings)
                {
                    m_theAttachedWindow.InputBindings.Remove(entry.Value);
                }
                _registeredAnnotationInputBindings.Clear();
            }

            // Destroy runs last, after the device has been released and the state saved.
            this.Destroy();
        }
        /// <summary>
        /// Removes every subscription the Loaded handler made on the stage manager, the active
        /// subject and the chart control, and clears the UI timer's tick handler. It is public, so
        /// it can also be called on its own. Any failure is written to the debug log rather than
        /// thrown.
        /// </summary>
        public void Destroy()
        {
            try
            {
                DisableChartTimer();
                m_uiTimer.Tick -= HandleUiTimerTick;

                this.GotFocus -= RunChart_GotFocus;

                QuestionStageManager manager = CPSProUI.UIContext.CurrentContext.QuestionStageManager;
                manager.StageNowFirstOnset -= m_StageManager_StageNowFirstOnset;
                manager.StageNowBegining -= m_StageManager_StageNowBegining;
                manager.StageChartEnded -= m_StageManager_StageChartEnded;
                manager.StageExamEnded -= m_StageManager_StageExamEnded;
                manager.StageNowOnset -= m_StageManager_StageNowOnset;
                manager.StageNowOffset -= m_StageManager_StageNowOffset;
                manager.StageNowAnswer -= m_StageManager_StageNowAnswer;
                manager.StageNowWait -= m_StageManager_StageNowWait;
                manager.StageReachedChartEnd -= m_StageManager_StageReachedChartEnd;
                manager.StageReachedExamEnd -= m_StageManager_StageReachedExamEnd;
                manager.StageAttemptedInvalidState -= QuestionStageManager_StageAttemptedInvalidState;
                manager.StageChanged -= QuestionStageManager_StageChanged;
                manager.CountdownTimerTicked -= QuestionStageManager_CountdownTimerTicked;
                manager.CountdownTimerExpired -= QuestionStageManager_CountdownTimerExpired;
                manager.AnswerTimerExpired -= QuestionStageManager_AnswerTimerExpired;

                SubjectProvider.ActiveSubject.PropertyChanged -= ActiveSubject_PropertyChanged;
                if (theChartControl != null)
                    theChartControl.MouseLeftButtonUp -= theChartControl_MouseLeftButtonUp;
            }
            catch (Exception e)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + e.Message + "\n\n" + e.StackTrace);
            }
        }
        /// <summary>
        /// Raised by the stage manager when a stage change is requested with no question selected;
        /// the user is told to add or pick a question.
        /// </summary>
        private void QuestionStageManager_StageAttemptedInvalidState(object sender, StageEventArgs e)
        {
            NavigationManager.ShowInformation("You don't have a question selected. Please add a question to the sequence, or select a different question.", "No Question");
        }
        /// <summary>
        /// Stops the recorder if one exists and clears the IsAsked flag on every active question,
        /// so an abandoned chart leaves no question marked as asked. It then shows the menus again
        /// and returns to the subject profile. A failure in the first part is logged, and the
        /// navigation still runs.
        /// </summary>
        private void Exit()
        {
            try
            {
                m_recorder?.Stop();

                foreach (QuestionEditor.Model.Question q in CPSProUI.UIContext.CurrentContext.ActiveQuestions.Questions)
                {
                    q.IsAsked = false;
                }
            }
            catch (Exception e)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + e.Message + "\n\n" + e.StackTrace);
            }

            TryRestoreMenusAndNavigateToSubjectProfile();
        }

        /// <summary>
        /// Besides showing the menus and the subject profile again, this resets the stage manager,
        /// so the next chart starts from its initial stage. Errors are logged rather than thrown.
        /// </summary>
        private void TryRestoreMenusAndNavigateToSubjectProfile()
        {
            try
            {
                Global.MainForm.ShowMenu = true;
                Global.MainForm.ShowStatusBar = true;
                Global.MainForm.ShowToolbar = true;

                CPSProUI.UIContext.CurrentContext.QuestionStageManager.Reset();
                NavigationManager.ShowSubjectProfile(SubjectProvider.ActiveSubject, true);
            }
            catch (Exception e)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + e.Message + "\n\n" + e.StackTrace);
            }
        }

        /// <summary>
        /// Builds key/value pairs describing the machine, the signed-in user, the operating system,
        /// the runtime, the culture and the default speaker. SaveChart adds them to the chart
        /// metadata only for charts presented by speech. The user-details value joins machine name,
        /// user name, domain, Windows account SID and profile folder with a vertical bar.
        /// </summary>
        private static Dictionary<string,string> GetRecordingEnvironmentInfo()
        {
            Dictionary<string, string> recordingEnvInfo = new Dictionary<string, string>();

            recordingEnvInfo["recording-env-user-details"] = Environment.MachineName + "|" + Environment.UserName + "|" + Environment.UserDomainName + "|" + System.Security.Principal.WindowsIdentity.GetCurrent().User?.Value + "|" + Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            recordingEnvInfo["recording-env-os-ver"] = Environment.OSVersion.ToString();
            recordingEnvInfo["recording-env-os-64-bit"] = Environment.Is64BitOperatingSystem.ToString();
            recordingEnvInfo["recording-env-dotnet-version"] = Environment.Version.ToString();
            recordingEnvInfo["recording-env-current-culture"] = System.Globalization.CultureInfo.CurrentCulture.Name;

            try
            {
                // https://learn.microsoft.com/en-us/windows/win32/coreaudio/device-properties
                Type enumCreatorType = Type.GetTypeFromProgID("MMDeviceEnumerator");
                if (enumCreatorType != null) {
                    dynamic enumerator = Activator.CreateInstance(enumCreatorType);
                    var device = enumerator.GetDefaultAudioEndpoint(0/*eRender*/, 1/*eConsole*/);

                    recordingEnvInfo["recording-env-speaker-output-name"] = device.FriendlyName;
                    recordingEnvInfo["recording-env-speaker-volume-level"] = (device.AudioEndpointVolume.MasterVolumeLevelScalar * 100.0).ToString("F0") + "%";
                } else {
                    recordingEnvInfo["recording-env-speaker-output-name"] = "Unavailable";
                    recordingEnvInfo["recording-env-speaker-volume-level"] = "Unavailable";
                }
            }
            catch
            {
                // Something went wrong trying to get the audio device info, that's okay normal exception
                recordingEnvInfo["recording-env-speaker-output-name"] = "Unavailable";
                recordingEnvInfo["recording-env-speaker-volume-level"] = "Unavailable";
            }

            return recordingEnvInfo;
        }

        /// <summary>
        /// Turns what is shown on the chart control into a stored Chart. It stops the recorder and
        /// creates a chart on the active subject with exam, examiner and instrument details. It
        /// then converts each channel, normal question marker and annotation into chart data,
        /// measuring positions from m_examStartOffset. Each step is guarded separately, so a
        /// failure is collected in partialSaveErrors while the rest still saves, and a summary of
        /// the failed parts is shown at the end. forced marks a crash-time save.
        /// </summary>
        private void SaveChart(bool forced)
        {
            Log.LogMessage("Preparing to save a newly recorded chart for subject: " + (SubjectProvider.ActiveSubject != null ? SubjectProvider.ActiveSubject.ID : "--") + "; this was " + (forced ? "A FORCED" : "NOT A FORCED") + " save request.");
            Dictionary<string, Exception> partialSaveErrors = new Dictionary<string, Exception>();

            // Nothing is saved when no question marker is on the chart or no recorder was ever
            // created.
            try
            {
                /// Confirm that we need to save this chart
                if (theChartControl.Questions.Count == 0)
                {
                    return;
                }

                if (m_recorder == null)
                {
                    return;
                }

                /// Tell em we are saving the chart
                m_recorder.AddWaypoint("Save");

                /// Stop da machine
                TimeSpan qinterval = CPSCore.CPS.Question.GetDefaultInterval(m_profileManager.CurrentProfile.Config);

                // Capture rate used when the recorder reports 0 or cannot be read.
                double captureRate = 40;

                var examEnd = DateTime.Now;
                try
                {
                    captureRate = m_recorder.DeviceFrequency;
                    if (captureRate == 0)
                    {
                        captureRate = 40;
                    }

                    // A failing stop is recorded as a partial error, and saving continues with the
                    // data the chart control already holds.
                    m_recorder.Stop();
                }
                catch (Exception e)
                {
                    Log.LogError("An error occurred while attempting to stop chart recording. ", e);
                    partialSaveErrors.Add("Stopping/Disconnecting Instrument", e);
                }

                /// Create a new chart
                ChartUpdateInfo updateInfo = new ChartUpdateInfo();
                updateInfo.ExamStart = m_examStartTime;
                updateInfo.ExamEnd = examEnd;
                // An empty or blank examiner name falls back to the Windows user name, as the
                // comment below requires.
                string pc_user = (string)CPSProUI.Providers.ActiveConfigProvider.Instance.GetValue("account.examiner-name");
                if (string.IsNullOrWhiteSpace(pc_user))
                {
                    pc_user = System.Environment.UserName; //current user name as logged into the PC (activity monitor requires this)
                }
                updateInfo.ExaminerName = pc_user;
                updateInfo.ExaminerEmail = (string)CPSProUI.Providers.ActiveConfigProvider.Instance.GetValue("account.examiner-email");
                updateInfo.ExaminerPhone = (string)CPSProUI.Providers.ActiveConfigProvider.Instance.GetValue("account.examiner-phone");
                updateInfo.ExaminerOrganization = (string)CPSProUI.Providers.ActiveConfigProvider.Instance.GetValue("account.examiner-organization");
                // Only the three known device types map to an instrument type. Any other type
                // throws, which the outer catch reports as a general save failure; partial errors
                // gathered so far are still summarised after it.
                switch (m_polygraphDevice.DeviceType)
                {
                    case PolygraphDeviceType.CPSproDevice:
                        {
                            updateInfo.Instrument = InstrumentType.CPSPro;
                            break;
                        }
                    case PolygraphDeviceType.CPSproSimulator:
                        {
                            updateInfo.Instrument = InstrumentType.CPSproSimulator;
                            break;
                        }
                    case PolygraphDeviceType.CPSElite:
                        {
                            updateInfo.Instrument = InstrumentType.CPSElite;
                            break;
                        }
                    default:
                        {
                            throw new InvalidOperationException("This recording device is not supported!");
                        }
                }
                updateInfo.InstrumentSerialNumber = m_recorder.DeviceSerialNumber;
                updateInfo.InstrumentFirmware = m_recorder.DeviceFirmwareVersion;
                // The presentation mode follows the speech flag as read when the page loaded.
                updateInfo.StimulusPresentationMode =  ttsEnabled ? StimulusPresentationMode.Tts : StimulusPresentationMode.Manual;

                // The chart id is the stop time formatted to whole seconds.
                string chartId = examEnd.ToString("yyyyMMdd-HHmmss");

                Chart chart = SubjectProvider.ActiveSubject.Subject.CreateNewChart(chartId, updateInfo);

                // The label uses the translated chart text with a number one higher than the
                // subject's current chart count; with 3 charts, the new one is numbered 4. A
                // forced save adds an Auto-Save suffix and a recovery metadata entry.
                if (forced)
                {
                    chart.Label = i18n.I18n.tr("cpsproi18n_universal__chart_space", (SubjectProvider.ActiveSubject.ChartCount + 1).ToString()) + " [Auto-Save]";
                    chart.Metadata.Add("auto-save=Chart Automatically Recovered Before Application Crash");
                }
                else
                {
                    chart.Label = i18n.I18n.tr("cpsproi18n_universal__chart_space", (SubjectProvider.ActiveSubject.ChartCount + 1).ToString());
                }

                var versionOfCPS = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                chart.Metadata.Add($"created-with=CPS Fusion v{versionOfCPS.ToString()}");

                //I have to do this to keep from modifying the core code.. ugh
                chart.CaptureRate = captureRate;

                // Environment, voice, volume and rate are recorded only when the chart was
                // presented by speech.
                if (ttsEnabled)
                {
                    foreach(KeyValuePair<string, string> md in GetRecordingEnvironmentInfo())
                    {
                        chart.Metadata.Add("" + md.Key + "=" + md.Value);
                    }
                    chart.Metadata.Add("recording-env-tts-voice=" + tts.Voice);
                    chart.Metadata.Add("recording-env-tts-volume=" + tts.SpeechVolume);
                    chart.Metadata.Add("recording-env-tts-rate=" + tts.SpeechRate);
                }

                ///
                /// Create a new channel for this shiznit
                ///
                for (int i = 0; i < theChartControl.Channels.Count; i++)
                {
                    try
                    {
                        // Each view channel is converted on its own. Its visual holds the
                        // displayed samples that are resampled below.
                        IViewChannel ch = theChartControl.Channels[i];
                        var opt = ((IViewElement<WpfChart.ChannelCanvas, CPSCore.CPS.Channel>)ch).Visual; //polygraph channel options

                        SignalDescriptor d = null; // channel.Info
                        int oldSample = 40; // Original sampling rate of the channel
                        double oldCalibGain = 1; // the old calibration's gain for this channel
                        double oldCalibOffset = 0; // the old calibration's offset for this channel
                        var calibration = SubjectProvider.ActiveSubject.CalibrationData;

                        //grab the signal info from the control
                        d = SignalDescriptor.FromString(ch.SignalDescriptor);

                        // Each signal type sets the rate the channel is stored at and, where
                        // calibration provides them, its gain and offset. Movement uses 60 with AM
                        // calibration; cardiovascular uses 60 with gain 1 and offset 0.
                        // Electrodermal uses 10 with EDA calibration if present, and respiration
                        // uses 10 with AR or TR calibration chosen by area. Any other type keeps
                        // 40, 1 and 0.
                        switch (d.Type)
                        {
                            case CPSCore.CPS.SignalDescriptor.DescriptorType.Movement:
                                oldCalibGain = calibration.AM.Gain;
                                oldCalibOffset = calibration.AM.Offset;
                                oldSample = 60;
                                break;
                            case CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular:
                                oldSample = 60;
                                break;
                            case CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal:
                                oldSample = 10;
                                if (calibration.EDA != null)
                                {
                                    oldCalibGain = calibration.EDA.Gain;
                                    oldCalibOffset = calibration.EDA.Offset;
                                }
                                break;
                            case CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration:
                                if (d.Area == CPSCore.CPS.SignalDescriptor.DescriptorArea.Abdominal)
                                {
                                    oldCalibGain = calibration.AR.Gain;
                                    oldCalibOffset = calibration.AR.Offset;
                                }
                                else if (d.Area == CPSCore.CPS.SignalDescriptor.DescriptorArea.Thoracic)
                                {
                                    oldCalibGain = calibration.TR.Gain;
                                    oldCalibOffset = calibration.TR.Offset;
                                }
                                oldSample = 10;
                                break;
                        }

                        if (d != null)
                        {
                            // count is the number of displayed samples after the chart start, and
                            // the array is sized for that span resampled to the storage rate. For
                            // example, 2400 samples shown at 40 Hz and stored at 10 Hz give 2400 *
                            // 10 / 40 + 1 = 601 values. With count 0 the array holds a single zero
                            // and nothing is copied.
                            int count = opt.Count - m_examStartOffset;
                            double[] values = new double[(int)(count * oldSample / theChartControl.Frequency) + 1]; // new method

                            if (count > 0)
                            {
                                opt.CopyInterpolatedDataToArray(values, 0, m_examStartOffset, count, oldSample);
                            }

                            // If we are recording Blood Pressure we need to do this stuff!
                            if (d.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular && d.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Pneumatic)
                            {
                                // For pneumatic blood pressure, the displayed trace is replaced by
                                // the recorder's original BP data. That data is converted to mmHg
                                // in place, by a factor of 100 on the Elite device or otherwise
                                // through Trans2Mmhg with the subject's calibration. It is then
                                // interpolated to the storage rate over the same span, which
                                // replaces values.
                                double[] rawdata = m_recorder.GetOriginalBPData();

                                if (m_polygraphDevice.DeviceType == PolygraphDeviceType.CPSElite)
                                {
                                    // New 'mmHg' calculation
                                    for (int x = 0; x < rawdata.Length; x++)
                                    {
                                        rawdata[x] = rawdata[x] * 100;
                                    }
                                }
                                else
                                {
                                    // Translate the optData into BP_mmHg data using the finished calibration data
                                    CPSCore.CPSUtil.Trans2Mmhg(rawdata, SubjectProvider.ActiveSubject.CalibrationData.BPGDX0);
                                }

                                CPSCore.CPSUtil.InterpolateData(rawdata, theChartControl.Frequency, m_examStartOffset, count, out values, oldSample);
                            }

                            // Replace the original EDA data files with the raw EDA data we recorded
                            if (d.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal)
                            {
                                // Conductance and resistance EDA likewise store the recorder's
                                // original EDA data, interpolated over the same span, instead of
                                // the displayed trace.
                                if (d.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Conductance ||
                                    d.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Resistance)
                                {
                                    CPSCore.CPSUtil.InterpolateData(m_recorder.GetOriginalEDAData(), theChartControl.Frequency, m_examStartOffset, count, out values, oldSample);
                                }
                            }

                            // The stored channel carries the resampled values together with the
                            // gain, offset and rate chosen by signal type above.
                            Channel cpsChannel = new Channel(d, values, oldCalibGain, oldCalibOffset, oldSample);
                            // Detrending is only flagged in the filter mask; the stored values
                            // themselves are not changed here.
                            if(ch.DetrendOnSave)
                            {
                                cpsChannel.FilterMask |= DataFilterType.Detrend;
                            }
                            
                            // By default the whole channel is the active region; the block below
                            // may narrow it.
                            cpsChannel.ActiveTimeRegion = Prinonia.Core.TimeRange.Whole;

                            // With more than one question, the active region runs from the first
                            // question's onset to the last question's offset, in seconds from the
                            // chart start. For example, onset 800 and offset 6400 with a start of
                            // 400 at 40 Hz give 10 s to 150 s. If that end is not later than the
                            // start, the last question's onset is tried instead. If that fails
                            // too, the region stays Whole.
                            if (ch.ActiveFormattingOnSave && theChartControl.Questions.Count > 1)
                            {
                                TimeSpan startingTime = TimeSpan.FromSeconds((theChartControl.Questions[0].TimeOnset-m_examStartOffset) / this.theChartControl.Frequency);
                                TimeSpan endingTime = TimeSpan.FromSeconds((theChartControl.Questions[theChartControl.Questions.Count-1].TimeOffset - m_examStartOffset) / this.theChartControl.Frequency);
                                Prinonia.Core.TimeOffset startOffset = Prinonia.Core.TimeOffset.FromBeggining(startingTime);
                                Prinonia.Core.TimeOffset endOffset = Prinonia.Core.TimeOffset.FromBeggining(endingTime);
                                                                    
                                if (endingTime > startingTime)
                                {
                                    endOffset = Prinonia.Core.TimeOffset.FromBeggining(endingTime);
                                    cpsChannel.ActiveTimeRegion = new Prinonia.Core.TimeRange(startOffset, endOffset);
                                }
                                else
                                {
                                    endingTime = TimeSpan.FromSeconds((theChartControl.Questions[theChartControl.Questions.Count - 1].TimeOnset - m_examStartOffset) / this.theChartControl.Frequency);
                                    if (endingTime > startingTime)
                                    {
                                        endOffset = Prinonia.Core.TimeOffset.FromBeggining(endingTime);
                                        cpsChannel.ActiveTimeRegion = new Prinonia.Core.TimeRange(startOffset, endOffset);
                                    }
                                }

                            }

                            // Multiplexed descriptors are joined with a semicolon and a space; for
                            // example, descriptors a and b become "a; b".
                            if (opt.MultiplexedSignalDescriptors != null)
                            {
                                string attributeValue = "";
                                foreach (string descriptor in opt.MultiplexedSignalDescriptors)
                                {
                                    if (attributeValue != "")
                                    {
                                        attributeValue += "; ";
                                    }
                                    attributeValue += descriptor;
                                }

                                cpsChannel.SetAttribute("multiplexed-signals", attributeValue);
                            }

                            // A channel whose conversion threw never reaches this line, so the
                            // chart simply lacks it and the failure appears in the summary.
                            chart.AddChannel(cpsChannel);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.LogError("An error occurred while attempting to save channel #" + i.ToString() + " when saving recorded chart. ", e);
                        partialSaveErrors.Add("Saving Channel #" + i.ToString(), e);
                    }
                }

                /// Save and clear the questions
                for (int i = 0; i < theChartControl.Questions.Count; i++)
                {
                    try
                    {
                        // Only normal question markers are saved. Each time is a sample index
                        // taken relative to the chart start, converted to seconds, plus 150 ms; an
                        // onset index of 2000 with a start of 400 at 40 Hz gives 40.15 s.
                        QuestionVisual m_visual = ((IViewElement<QuestionVisual, CPSCore.CPS.Question>)theChartControl.Questions[i]).Visual;
                        var cpsArtifact = ((IViewElement<QuestionVisual, CPSCore.CPS.Question>)theChartControl.Questions[i]).Model;
                        if (m_visual.MarkerType == QuestionVisual.MarkerTypes.NormalQuestionMarker)
                        {
                            TimeSpan toffset = TimeSpan.FromSeconds((m_visual.Offset-m_examStartOffset) / theChartControl.Frequency).Add(TimeSpan.FromMilliseconds(150));
                            TimeSpan tonset = TimeSpan.FromSeconds((m_visual.Onset-m_examStartOffset) / theChartControl.Frequency).Add(TimeSpan.FromMilliseconds(150));
                            TimeSpan tanswer = toffset;
                            // Without an answer mark, the answer time stays equal to the offset.
                            if (m_visual.HasAnswer)
                                tanswer = TimeSpan.FromSeconds((m_visual.Answer-m_examStartOffset) / theChartControl.Frequency).Add(TimeSpan.FromMilliseconds(150));

                            // A question with a zero interval takes the profile's default question
                            // interval.
                            TimeSpan tinterval = cpsArtifact.TimeInterval == TimeSpan.Zero ? qinterval : cpsArtifact.TimeInterval;
                            CPSCore.CPS.Question nq = new CPSCore.CPS.Question(tonset, toffset, tanswer, tinterval, CPSCore.CPS.Answer.FromInt(m_visual.AnswerType), cpsArtifact.Label, cpsArtifact.Type, cpsArtifact.Text, cpsArtifact.Rtf);
                            chart.Questions.Add(nq);
                        }
                    }
                    catch (Exception e)
                    {
                        Log.LogError("An error occurred while attempting to save information for question #" + i.ToString() + ", when saving recorded chart. ", e);
                        partialSaveErrors.Add("Saving Question #" + i.ToString(), e);
                    }
                }

                /// Save and clear annotations
                for (int i = 0; i < theChartControl.Annotations.Count; i++)
                {
                    try
                    {
                        // The horizontal position is converted from a sample index to milliseconds
                        // from the chart start; X = 1200 with a start of 400 at 40 Hz gives 20000
                        // ms. The vertical position, note, source, linked channel and text are
                        // copied unchanged.
                        var m_visual = ((IViewElement<AnnotationVisual, CPSCore.CPS.Annotation>)theChartControl.Annotations[i]).Visual;
                        var m_model = ((IViewElement<AnnotationVisual, CPSCore.CPS.Annotation>)theChartControl.Annotations[i]).Model;
                        CPSCore.CPS.Annotation newAnnotation = new CPSCore.CPS.Annotation((int)((m_visual.Location.X - (double)m_examStartOffset) / this.theChartControl.Frequency * 1000), m_visual.Location.Y, m_visual.Annotation, CPSCore.CPS.Chart.LatestChartVersion, m_visual.Note)
                                                                {
                                                                    Source = m_model.Source,
                                                                    LinkedChannel = m_model.LinkedChannel,
                                                                    LinkedChannelOffset = m_model.LinkedChannelOffset,
                                                                    Rtf = m_model.Rtf
                                                                };
                        chart.Annotations.Add(newAnnotation);
                    }
                    catch (Exception e)
                    {
                        Log.LogError("An error occurred while attempting to save information for chart annotation #" + i.ToString() + ", when saving recorded chart. ", e);
                        partialSaveErrors.Add("Saving Annotation #" + i.ToString(), e);
                    }
                }

                try
                {
                    // The cached video file name is added only when the chart has no video files
                    // yet and the name is not blank.
                    if (chart.VideoFiles != null && chart.VideoFiles.Count == 0 && !string.IsNullOrWhiteSpace(m_CachedVideoFilePath) && !chart.VideoFiles.Contains(m_CachedVideoFilePath))
                    {
                        chart.VideoFiles.Add(m_CachedVideoFilePath);
                    }
                }
                catch (Exception e)
                {
                    Log.LogError("An error occurred while attempting to save information about recorded video files when saving recorded chart. ", e);
                    partialSaveErrors.Add("Saving Video Recording Information", e);
                }

                ///
                /// Save the chart
                ///
                
                if (m_isFnCheckChart)
                {
                    //Remove the excess number of fnchecks from the subject
                    int fnCheckCount = 0;
                    // Deletes the saved files of the subject's oldest charts, in order of
                    // creation, while the counter is 9 or more, so the counter ends at 8. For
                    // example, a count of 11 deletes three files.
                    if (SubjectProvider.ActiveSubject.Charts != null)
                    {
                        fnCheckCount = SubjectProvider.ActiveSubject.ChartCount;
                        foreach (Chart c in SubjectProvider.ActiveSubject.Charts.OrderBy(c => c.Created))
                        {
                            if (fnCheckCount < 9)
                            {
                                break;
                            }

                            File.Delete(c.GetFullPath(SerializerKind.CPSpro2010));
                            fnCheckCount--;
                        }
                    }

                    //clear the fncheck label and save the fncheck data
                    chart.Label = chart.Created.ToString("yyyy MMM dd - HH:mm");
                    // The creation-time label, in the form yyyy MMM dd - HH:mm, replaces the
                    // numbered label before the chart is written.
                    chart.Save(SerializerKind.CPSpro2010);

                    //process the fncheck results
                    string settings = string.Empty;
                    // The channel settings are joined with commas, the trailing comma is removed,
                    // and the text is handed with the chart to the functionality check provider.
                    foreach (var s in m_fnCheckChannelSettings)
                    {
                        settings += s.ToString() + ",";
                    }

                    //Remove last ","
                    if (settings.EndsWith(","))
                    {
                        settings = settings.Substring(0, settings.Length - 1);
                    }

                    FunctionalityCheckProvider.Instance.UpdateFunctionalityCheckInformation(chart, settings);
                }
                else
                {
                    // Write out chart
                    chart.Save(SerializerKind.CPSpro2010);

                    // Load chart to validate write
                    string chartFileName = chart.GetFullPath(SerializerKind.CPSpro2010);
                    string chartFileFriendlyName = chart.GetFileName(SerializerKind.CPSpro2010);
                    string chartDigest = chart.Metadata.FirstOrDefault(md => md.StartsWith("digest-v1="));
                    Log.LogMessage($"A new chart ({chartFileFriendlyName} started at {chart.ExamStart} and stopped at {chart.ExamEnd}) was saved successfully at: {chartFileName} ({chartDigest})");

                    try
                    {
                        // The save is checked by reading the file back with a new serializer and
                        // comparing the digest-v1 metadata entries of the written and the loaded
                        // chart. A mismatch is only logged, and a failed read shows a warning
                        // toast; either way the chart stays saved.
                        var verificationSerializer = this.m_serialization.GetSerializer<Chart>(SerializerKind.CPSpro2010, true);
                        Chart tester = verificationSerializer.Deserialize(chartFileName);
                        string loadedChartDigest = tester.Metadata.FirstOrDefault(md => md.StartsWith("digest-v1="));
                        string loadedChartFileName = tester.GetFullPath(SerializerKind.CPSpro2010);
                        string loadedChartFileFriendlyName = tester.GetFileName(SerializerKind.CPSpro2010);
                        if (loadedChartDigest == chartDigest)
                        {
                            Log.LogMessage($"The chart {loadedChartFileFriendlyName} ({loadedChartDigest}) recorded at {loadedChartFileName} was successfully validated!");
                        }
                        else
                        {
                            Log.LogMessage($"WARNING: The chart {loadedChartFileFriendlyName} ({loadedChartDigest}) recorded at {loadedChartFileName} was loaded successfully but the digest-v1 values don't match!!");
                        }
                    }
                    catch (Exception chartVerificationException)
                    {
                        Log.LogError($"Failed to validate recently saved chart {chartFileFriendlyName}", chartVerificationException);
                        NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_saved_chart_could_not_be_validated"), Prinonia.Controls.NotificationType.Warning, true);
                    }
                }
            }
            catch (Exception e)
            {
                Log.LogError("An unexpected error occured while attempting to save a newly recorded chart. ", e);
                NavigationManager.ShowError("An error occurred while saving the recorded chart.\r\n\r\nPlease inspect the saved chart data (if available) and notify Example Instruments Co. if this problem persists!", i18n.I18n.tr("cpsproi18n_general_error_dialog_title"));
            }

            // Errors are grouped by the prefix of their key. The instrument stop failure, whose
            // key starts with "Stopping", falls under other errors. The combined message is shown
            // after any general error dialog from the outer catch.
            if (partialSaveErrors.Count > 0)
            {
                bool hadChannelSaveErrors = false;
                bool hadQuestionSaveErrors = false;
                bool hadAnnotationSaveErrors = false;
                bool hadVideoSaveErrors = false;
                bool hadOtherSaveErrors = false;
                foreach (string key in partialSaveErrors.Keys)
                {
                    if (key.StartsWith("Saving Channel"))
                    {
                        hadChannelSaveErrors = true;
                    }
                    else if (key.StartsWith("Saving Question"))
                    {
                        hadQuestionSaveErrors = true;
                    }
                    else if (key.StartsWith("Saving Annotation"))
                    {
                        hadAnnotationSaveErrors = true;
                    }
                    else if (key.StartsWith("Saving Video"))
                    {
                        hadVideoSaveErrors = true;
                    }
                    else
                    {
                        hadOtherSaveErrors = true;
                    }
                }

                string errorsAsBulletList = "";
                if (hadChannelSaveErrors)
                {
                    errorsAsBulletList += "* one or more CHANNELS could NOT be saved\r\n";
                }
                if (hadQuestionSaveErrors)
                {
                    errorsAsBulletList += "* one or more QUESTIONS could NOT be saved\r\n";
                }
                if (hadAnnotationSaveErrors)
                {
                    errorsAsBulletList += "* one or more ANNOTATIONS could NOT be saved\r\n";
                }
                if (hadVideoSaveErrors)
                {
                    errorsAsBulletList += "* errors occured while saving recorded video information\r\n";
                }
                if (hadOtherSaveErrors)
                {
                    errorsAsBulletList += "* other errors occured while saving the chart\r\n";
                }

                NavigationManager.ShowError("Some errors occurred while saving the recorded chart.\r\n\r\n" + errorsAsBulletList + "\r\nPlease inspect the saved chart data and notify Example Instruments Co. if this problem persists!", i18n.I18n.tr("cpsproi18n_general_error_dialog_title"));
            }
        }

        #region Start/Stop Code
        /// <summary>
        /// Resets the chart start markers, creates the recorder, and then either calibrates or
        /// records. A regular chart also starts automatic audio and video recording, caches the
        /// video file name, and gives MediaHelper the new chart's label. With invalid calibration,
        /// the method prepares the instrument display and starts calibration; OnCalibrationEnded
        /// later calls StartChart again, which then records. It is called from DoStartChart,
        /// OnCalibrationEnded and OnProceedToNextChart.
        /// </summary>
        private async Task StartChart()
        {
            // Reset Chart
            m_StartOfChartMarker = 0;
            // Both start markers go back to 0 until the next Begining stage, so event times taken
            // before then are measured from the start of recording.
            m_examStartOffset = 0;
            m_examStartTime = DateTime.MinValue;
            theChartControl.ResetSpinners();

            // Create CHART RECORDER!!!
            CPSProUI.Providers.SubjectProvider chartSubject = SubjectProvider.ActiveSubject;

            // Both recorder kinds receive the same options, device, service and primary chart
            // control; they differ only by the factory method used.
            if (m_isFnCheckChart) //functionality check?
            {
                this.m_recorder = ChartController.ChartController.CreateFnCheckRecorder(this.m_chartRecorderOptions, this.m_polygraphDevice, this.m_polygraphDeviceService, this.theChartControl.PrimaryChartControl);
                SetChartVideoFile(null);
            }
            else //regular chart
            {
                this.m_recorder = ChartController.ChartController.CreateRecorder(this.m_chartRecorderOptions, this.m_polygraphDevice, this.m_polygraphDeviceService, this.theChartControl.PrimaryChartControl);
                MediaHelper.AttemptToAutoRecordAudio();

                //get the auto-recorded video file and attempt to save it with this chart...
                string currentVideoFileName = MediaHelper.AttemptToAutoRecordVideo();
                this.SetChartVideoFile(currentVideoFileName);

                MediaHelper.SetChart(i18n.I18n.tr("cpsproi18n_universal__chart_space", (SubjectProvider.ActiveSubject.ChartCount + 1).ToString()));
            }
            
            // The elapsed-time label is stopped and blanked until the Begining stage starts it
            // again.
            DisableChartTimer();

            ResetChartTimer();

            // Without valid calibration, only the instrument display is prepared and calibration
            // is started; recording itself waits for OnCalibrationEnded.
            if (!chartSubject.CalibrationDataIsValid)
            {
                // Needs Calibration
                await PrepareInstrumentDisplayUserInterface();
                m_recorder.Calibrate();
            }
            else
            {
                // Chart can start
                CalibrationData calibrationData = chartSubject.CalibrationData;

                if (calibrationData == null)
                {
                    // Without calibration data, the chart falls back to 40 Hz.
                    theChartControl.Frequency = 40;
                }
                else
                {
                    theChartControl.Frequency = Math.Round(calibrationData.DeviceFrequency); // Some instruments will return an irregular frequency (e.g. 49.8) that we need to clean up a bit
                    // The integer sampling rate follows the already rounded Frequency, so the two
                    // agree; 49.8 gives 50 for both.
                    theChartControl.SamplingRate = (int)theChartControl.Frequency;
                }

                // A functionality check disables the answer buttons and the question-list,
                // sequence and sequence-change selection. It also writes fixed respiration
                // calibration values (range 100 to 16384, average 8192, gain 0.026, offset 300)
                // and an EDA average of 0 before recording. The instrument display is not prepared
                // on this path.
                if (m_isFnCheckChart)
                {
                    this.theSequencingPicker.EnableQuestionListSelection = false;
                    this.theSequencingPicker.EnableSequenceSelection = false;
                    this.theSequencingPicker.EnableSequenceChanges = false;

                    btnYesAnswer.IsEnabled = false;
                    btnNoAnswer.IsEnabled = false;
                    btnNoneAnswer.IsEnabled = false;

                    calibrationData.AR.Min = 100;
                    calibrationData.AR.Max = 16384;
                    calibrationData.AR.Average = 8192;
                    calibrationData.AR.Gain = 0.026;
                    calibrationData.AR.Offset = 300;

                    calibrationData.TR.Min = 100;
                    calibrationData.TR.Max = 16384;
                    calibrationData.TR.Average = 8192;
                    calibrationData.TR.Gain = 0.026;
                    calibrationData.TR.Offset = 300;

                    calibrationData.EDA.Average = 0;
                }
                else
                {
                    await PrepareInstrumentDisplayUserInterface();
                }

                // Recording starts with the calibration data as adjusted above.
                m_recorder.Record(calibrationData);
            }

            ResetFocus();
            btnState.Content = i18n.I18n.tr("");
            // The stage manager is reset for every new chart, so sequencing starts from its
            // initial stage.
            UIContext.CurrentContext.QuestionStageManager.Reset();
            Providers.AnnotationCommandsProvider.Instance.SuggestInvalidateAnnotationCommmands();
            this.theSequencingPicker.EnableQuestionListSelection = true;
            this.theSequencingPicker.EnableSequenceSelection = true;
        }

        /// <summary>
        /// Gets the device display, reads its status and remembers its brightness so it can be
        /// restored on unload. It then builds a main screen with placeholder texts and the spinner
        /// and heart icon off, renders it with retries, sends the display to it, and enables
        /// rendering on each tick. Any failure is logged, and this call does not enable rendering.
        /// </summary>
        private async Task PrepareInstrumentDisplayUserInterface()
        {
            this.m_polygraphDisplay = m_polygraphDeviceService.GetInstrumentDisplay();

            try
            {
                await m_polygraphDisplay.RefreshStatus(m_polygraphDevice);
                this.m_brightnessBeforeRunChart = m_polygraphDisplay.Brightness;
                this.m_polygraphMainScreen = new MainScreen();
                this.m_polygraphMainScreen?.SetElementText(MainScreen.MainScreenTextElements.SensorCardioText, "--")
                                          .SetElementText(MainScreen.MainScreenTextElements.SensorEdaText, "--")
                                          .SetElementText(MainScreen.MainScreenTextElements.HeartRateText, "--")
                                          .SetElementState(MainScreen.MainScreenGraphicalElements.PleaseWaitSpinner, GraphicalElementState.Disabled)
                                          .SetElementState(MainScreen.MainScreenGraphicalElements.HeartBeatIcon, GraphicalElementState.Disabled);

                await UpdateInstrumentDisplayWithRetry();

                await m_polygraphDisplay.Navigate(m_polygraphDevice, m_polygraphMainScreen);
                this.EnableInstrumentScreenUpdates();
            }
            catch (Exception ex)
            {
                Log.LogError("Error preparing polygraph display context for chart recording: ", ex);
            }
        }

        /// <summary>
        /// Tries the render up to three times while the screen exists and the display stays
        /// connected. After each retryable failure it waits 50, 100 and then 150 ms. A
        /// non-retryable display error is rethrown to PrepareInstrumentDisplayUserInterface; after
        /// the third retryable failure the loop simply ends without throwing.
        /// </summary>
        private async Task UpdateInstrumentDisplayWithRetry()
        {
            // Sometimes when we update the device display it gives us a random timeout error.. I think that's a bug in the .net framework.. but 
            // Add some resiliency to these calls
            var maxTries = 0;
            while (maxTries < 3 && this.m_polygraphMainScreen != null && (m_polygraphDisplay?.IsConnected ?? false))
            {
                try
                {
                    await m_polygraphDisplay.Render(m_polygraphDevice, m_polygraphMainScreen);
                    break;
                }
                catch (PolygraphInstrumentDisplayException ex)
                {
                    if (!ex.CanRetry)
                    {
                        throw;
                    }

                    maxTries++;
                    await Task.Delay(50 * maxTries);
                }
            }
        }

        public void ResetFocus()
        {
        }

        /// <summary>
        /// Caches only the file-name part of the given path and returns true when the cache was
        /// set. A blank name, or no recorder yet, returns false and leaves the cache unchanged.
        /// StartChart calls it right after creating the recorder, so the recorder check passes
        /// there.
        /// </summary>
        public bool SetChartVideoFile(string videofilename)
        {
            if (!String.IsNullOrWhiteSpace(videofilename) && this.m_recorder != null)
            {
                if (m_CachedVideoFilePath == null || m_CachedVideoFilePath != videofilename)
                {
                    this.m_CachedVideoFilePath = Path.GetFileName(videofilename);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// These switches only set flags that HandleUiTimerTick polls; they never start or stop a
        /// timer.
        /// </summary>
        private void EnableChartTimer()
        {
            m_chartTimerEnabled = true;
        }

        private void DisableChartTimer()
        {
            m_chartTimerEnabled = false;
        }

        private void EnableInstrumentScreenUpdates()
        {
            m_polygraphUiUpdateEnabled = true;
        }

        private void DisableInstrumentScreenUpdates()
        {
            m_polygraphUiUpdateEnabled = false;
        }

        /// <summary>
        /// Blanks the elapsed-time label until the next timer tick after the Begining stage writes
        /// it again.
        /// </summary>
        private void ResetChartTimer()
        {
            lblChartTime.Content = "";
        }
        #endregion

        #region On Screen Event Handlers

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// On Tab, writes the newly focused element to the console, to trace focus movement.
        /// </summary>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);

            if (e.Key == Key.Tab)
            {
                IInputElement focusedControl = FocusManager.GetFocusedElement(this);
                System.Console.WriteLine("FocusedElement: " + focusedControl);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Toggles the instrument display between dark and lit, using its brightness as the state.
        /// At 0 it restores the brightness saved before the chart, or 64 if that was also 0, and
        /// resumes rendering each tick. Otherwise it sets the brightness to 0 and stops rendering.
        /// Nothing happens while no display is connected.
        /// </summary>
        private async void btnToggleInstrumentDisplay_Click(object sender, RoutedEventArgs e)
        {
            if (m_polygraphDisplay?.IsConnected ?? false)
            {
                if (m_polygraphDisplay.Brightness == 0)
                {
                    if (m_brightnessBeforeRunChart == 0)
                    {
                        m_brightnessBeforeRunChart = 64;
                    }
                    this.EnableInstrumentScreenUpdates();
                    await m_polygraphDisplay.SetBrightness(m_polygraphDevice, m_brightnessBeforeRunChart);
                    btnToggleInstrumentDisplay.Content = i18n.I18n.tr("cpsproi18n_runchart__display_off");
                }
                else
                {
                    await m_polygraphDisplay.SetBrightness(m_polygraphDevice, 0);
                    this.DisableInstrumentScreenUpdates();
                    btnToggleInstrumentDisplay.Content = i18n.I18n.tr("cpsproi18n_runchart__display_on");
                }
            }
        }

        private void btnGridLines_Click(object sender, RoutedEventArgs e)
        {
            theChartControl.IsGridVisible = !theChartControl.IsGridVisible;
        }

        /// <summary>
        /// Opens the end-of-chart options with this control as the action delegate; the Can methods
        /// at the end decide which choices the dialog offers.
        /// </summary>
        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            string confirmmsg = i18n.I18n.tr("cpsproi18n_runchart__exiting_chart");
            NavigationManager.ShowModalDialog(new EndChartCaptureOptions() { ActionDelegate = this }, null);
        }

        /// <summary>
        /// A left click with Ctrl held opens the annotation picker at the clicked point. The mouse
        /// position, taken relative to the main window, is turned into screen coordinates and then
        /// into a data point whose X is a sample index.
        /// </summary>
        private void theChartControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                ChartsView chartsControl = sender as ChartsView;
                if (chartsControl == null)
                {
                    return;
                }

                ChartControl chartControl = chartsControl.PrimaryChartControl;
                Point mousePosition = Mouse.GetPosition(Application.Current.MainWindow);
                Point dataPoint = chartControl.ScreenPointToDataPoint(Application.Current.MainWindow.PointToScreen(mousePosition));
                // The sample index becomes milliseconds; index 800 at 40 Hz becomes 20000 ms.
                dataPoint.X = dataPoint.X / chartControl.Frequency * 1000; // data point should be frequency adjusted and sample point relative
                NavigationManager.ShowAnnotationPicker(chartControl, dataPoint);
            }
        }

        #endregion

        #region Chart Information Events
        /// <summary>
        /// The answer is written to the active question only when the stage manager accepts the
        /// forced Yes; the No and None buttons below follow the same rule.
        /// </summary>
        private void btnYesAnswer_Click(object sender, RoutedEventArgs e)
        {
            if (CPSProUI.UIContext.CurrentContext.QuestionStageManager.ForceYes(CalculateCurrentEventMS("btnYesAnswer_Click")))
            {
                theChartControl.ActiveQuestion.Answer = CPSCore.CPS.Answer.Yes.Value;
            }
        }

        private void btnNoAnswer_Click(object sender, RoutedEventArgs e)
        {
            if (CPSProUI.UIContext.CurrentContext.QuestionStageManager.ForceNo(CalculateCurrentEventMS("btnNoAnswer_Click")))
            {
                theChartControl.ActiveQuestion.Answer = CPSCore.CPS.Answer.No.Value;
            }
        }

        private void btnNoneAnswer_Click(object sender, RoutedEventArgs e)
        {
            if (CPSProUI.UIContext.CurrentContext.QuestionStageManager.ForceNone(CalculateCurrentEventMS("btnNoneAnswer_Click")))
            {
                theChartControl.ActiveQuestion.Answer = CPSCore.CPS.Answer.None.Value;

                // Forced None Answer also pauses voice marker.
                // We don't want to count 20 seconds of nothing in the activity monitor.
                m_recorder.SetSubjectVoiceMarkerPaused(true);
            }
        }
        #endregion

        /// <summary>
        /// Detaches both handlers from the confirmation dialog so it cannot call back again,
        /// navigates, and stays on the chart.
        /// </summary>
        private void wanttoexitdialog_CompleteCancel(object sender, RoutedEventArgs e)
        {
            var ctrl = ((ConfirmationDialog)sender);
            ctrl.CompleteAccept -= wanttoexitdialog_CompleteAccept;
            ctrl.CompleteCancel -= wanttoexitdialog_CompleteCancel;

            NavigationManager.Navigate();
            ResetFocus();
        }

        /// <summary>
        /// Stops the recorder if one exists, detaches both dialog handlers, navigates, and then
        /// leaves through Exit, which also clears the questions' asked flags.
        /// </summary>
        private void wanttoexitdialog_CompleteAccept(object sender, RoutedEventArgs e)
        {
            if (m_recorder != null)
            {
                m_recorder.Stop();
            }

            var ctrl = ((ConfirmationDialog)sender);
            ctrl.CompleteAccept -= wanttoexitdialog_CompleteAccept;
            ctrl.CompleteCancel -= wanttoexitdialog_CompleteCancel;

            NavigationManager.Navigate();

            Exit();
        }

        /// <summary>
        /// When the profile flag is set, the page stays open after a device error with Exit
        /// enabled; otherwise the page is left at once through Exit.
        /// </summary>
        private void HandleDeviceNotFound()
        {
            var settings = m_profileManager.CurrentProfile.Config;

            if (settings.GetBoolean("ui-flags.donot-exit-run_chart-on-no-device"))
            {
                btnExit.IsEnabled = true;
            }
            else
            {
                this.Exit();
            }
        }

        /// <summary>
        /// Detaches itself, leaves the page first, and then runs the firmware update command.
        /// </summary>
        private void DeviceTooOldDialog_CompleteAccept(object sender, RoutedEventArgs e)
        {
            ((ModalDialog)sender).CompleteAccept -= DeviceTooOldDialog_CompleteAccept;
            NavigationManager.Navigate();
            TryRestoreMenusAndNavigateToSubjectProfile();

            User.UpdateFirmware.Execute(null);
        }

        /// <summary>
        /// Leaves the page without updating the firmware.
        /// </summary>
        private void DeviceTooOldDialog_CompleteCancel(object sender, RoutedEventArgs e)
        {
            ((ModalDialog)sender).CompleteAccept -= DeviceTooOldDialog_CompleteCancel;
            NavigationManager.Navigate();
            TryRestoreMenusAndNavigateToSubjectProfile();
        }

        /// <summary>
        /// Records a waypoint and, when the wait follows a real answer, stores the event time as
        /// the active question's answer sample index. A timeout, a forced None, or a None or Silent
        /// answer on the old question leaves the answer time alone. The picker then moves to the
        /// next unasked question, and any question media is cleared.
        /// </summary>
        void m_StageManager_StageNowWait(object sender, StageEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }
            m_recorder.AddWaypoint("StageNowWait");

            Log.Debug("Sequences", "m_StageManager_StageNowWait");

            if (e.CausedByTimeout)
            {
                Log.Debug("Sequences", "m_StageManager_StageNowWait Timeout or none answer");
            }
            else if (e.ForcedAnswerType == StageChangeForcedAnswerType.None)
            {
                Log.Debug("Sequences", "m_StageManager_StageNowWait Timeout or none answer");
            }
            else if (e.OldQuestion != null && e.ForcedAnswerType == StageChangeForcedAnswerType.Empty)
            {
                CPSCore.CPS.Answer answer = CPSCore.CPS.Answer.FromString(e.OldQuestion.Answer);
                if (answer == CPSCore.CPS.Answer.None || answer == CPSCore.CPS.Answer.Silent)
                {
                    Log.Debug("Sequences", "m_StageManager_StageNowWait Timeout or none answer");
                }
                else
                {
                    // The event time becomes a sample index; for example, 100000 ms at 40 Hz
                    // becomes sample 4000.
                    int timeOffset = UnpackEventMSToSampleIndex(e.EventOffsetMS);

                    // Patch the Answer Time of the previous question
                    theChartControl.ActiveQuestion.TimeAnswer = timeOffset;
                }
            }


            btnState.Content = i18n.I18n.tr("");

            // Yes and No stay enabled only after an Answer stage that did not end by timeout; None
            // is disabled in both cases.
            if (e.OldValue == QuestionStage.Answer && !e.CausedByTimeout)
            {
                btnYesAnswer.IsEnabled = true;
                btnNoAnswer.IsEnabled = true;
                btnNoneAnswer.IsEnabled = false;
            }
            else
            {
                btnYesAnswer.IsEnabled = false;
                btnNoAnswer.IsEnabled = false;
                btnNoneAnswer.IsEnabled = false;
            }

            theSequencingPicker.SelectedSequenceItemIndex = CPSProUI.UIContext.CurrentContext.QuestionStageManager.GetNextUnaskedQuestionIndex();

            if (m_hasMediaElements)
            {
                Global.QuestionForm.ClearMedia();
            }
        }

        /// <summary>
        /// Marks the end of the question: the event time becomes the active question's offset
        /// sample index, and all three answer buttons are enabled for the answer stage.
        /// </summary>
        void m_StageManager_StageNowAnswer(object sender, StageEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }
            m_recorder.AddWaypoint("StageNowAnswer");

            Log.Debug("Sequences", "m_StageManager_StageNowAnswer");

            // The event milliseconds become a sample index; 50000 ms at 40 Hz gives offset index
            // 2000.
            int timeOffset = UnpackEventMSToSampleIndex(e.EventOffsetMS);
            theChartControl.ActiveQuestion.TimeOffset = timeOffset;

            btnState.Content = i18n.I18n.tr("");
            btnYesAnswer.IsEnabled = true;
            btnNoAnswer.IsEnabled = true;
            btnNoneAnswer.IsEnabled = true;
        }

        /// <summary>
        /// Adds a new question marker to the chart, built from the active question's label, type,
        /// text and expected answer. Its onset is the event time in milliseconds, and its offset
        /// and answer start at zero; the Answer and later stage handlers fill those in as sample
        /// indices. The answer buttons are disabled while the question is asked, and its media is
        /// loaded when the questions have media.
        /// </summary>
        void m_StageManager_StageNowOffset(object sender, StageEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }
            m_recorder.AddWaypoint("StageNowOffset");

            Log.Debug("Sequences", "m_StageManager_StageNowOffset");

            QuestionEditor.Model.Question quest = CPSProUI.UIContext.CurrentContext.ActiveQuestions.ActiveQuestion;
            CPSCore.CPS.Question question = new CPSCore.CPS.Question(TimeSpan.FromMilliseconds(e.EventOffsetMS), TimeSpan.Zero, TimeSpan.Zero, UIContext.CurrentContext.QuestionStageManager.QuestionInterval, CPSCore.CPS.Answer.FromString(quest.Answer), quest.Label, CPSCore.CPS.QuestionType.GetByName(quest.Type), quest.Text, quest.Rtf);
            theChartControl.AddQuestion(question);

            btnState.Content = i18n.I18n.tr("");
            btnYesAnswer.IsEnabled = false;
            btnNoAnswer.IsEnabled = false;
            btnNoneAnswer.IsEnabled = false;

            // Prepare the media
            if (m_hasMediaElements)
            {
                QuestionEditor.Model.Question activeQuestion = CPSProUI.UIContext.CurrentContext.ActiveQuestions.ActiveQuestion;
                Global.QuestionForm.ChangeMedia(activeQuestion.Media);
            }
        }

        /// <summary>
        /// The first onset only records a waypoint and disables the answer buttons; no marker is
        /// added until the Offset stage.
        /// </summary>
        void m_StageManager_StageNowFirstOnset(object sender, StageEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }
            m_recorder.AddWaypoint("StageNowFirstOnset");

            Log.Debug("Sequences", "m_StageManager_StageNowFirstOnset");

            btnState.Content = i18n.I18n.tr("");
            btnYesAnswer.IsEnabled = false;
            btnNoAnswer.IsEnabled = false;
            btnNoneAnswer.IsEnabled = false;
        }

        /// <summary>
        /// After an Answer stage, the answer time is filled in only when it is still 0, so a value
        /// already set by an earlier handler is kept. Timeouts, forced None answers and None or
        /// Silent answers leave it unset.
        /// </summary>
        void m_StageManager_StageNowOnset(object sender, StageEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }
            m_recorder.AddWaypoint("StageNowOnset");

            if (e.OldValue == QuestionStage.Answer)
            {
                if (e.CausedByTimeout)
                {
                    Log.Debug("Sequences", "m_StageManager_StageNowOnset Timeout or none answer");
                }
                else if (e.ForcedAnswerType == StageChangeForcedAnswerType.None)
                {
                    Log.Debug("Sequences", "m_StageManager_StageNowOnset Timeout or none answer");
                }
                else if (e.OldQuestion != null && e.ForcedAnswerType == StageChangeForcedAnswerType.Empty)
                {
                    // Some other answer
                    CPSCore.CPS.Answer answer = CPSCore.CPS.Answer.FromString(e.OldQuestion.Answer);
                    if (answer == CPSCore.CPS.Answer.None || answer == CPSCore.CPS.Answer.Silent)
                    {
                        Log.Debug("Sequences", "m_StageManager_StageNowOnset Timeout or none answer");
                    }
                    else if (theChartControl.ActiveQuestion != null && theChartControl.ActiveQuestion.TimeAnswer == 0)
                    {
                        int timeOffset = UnpackEventMSToSampleIndex(e.EventOffsetMS);
                        theChartControl.ActiveQuestion.TimeAnswer = timeOffset;
                    }
                }
            }

            Log.Debug("Sequences", "m_StageManager_StageNowOnset");
        }

        /// <summary>
        /// When all charts of the exam are done, the end-of-chart options are shown and
        /// question-list and sequence selection are enabled again.
        /// </summary>
        void m_StageManager_StageExamEnded(object sender, StageEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }

            Log.Debug("Sequences", "m_StageManager_StageExamEnded");

            string confirmation = i18n.I18n.tr("cpsproi18n_runchart__finished_all_chart_s");

            NavigationManager.ShowModalDialog(new EndChartCaptureOptions() { ActionDelegate = this}, null);

            theSequencingPicker.EnableQuestionListSelection = true;
            theSequencingPicker.EnableSequenceSelection = true;
        }

        /// <summary>
        /// Logs even when no recorder exists, then shows the end-of-chart options if recording was
        /// set up.
        /// </summary>
        void m_StageManager_StageChartEnded(object sender, StageEventArgs e)
        {
            Log.Debug("Sequences", "m_StageManager_StageChartEnded");

            if (m_recorder == null)
            {
                return;
            }

            NavigationManager.ShowModalDialog(new EndChartCaptureOptions() { ActionDelegate = this }, null);
        }

        /// <summary>
        /// As in the Onset handler, a still-zero answer time is filled in when the stage was left
        /// from Answer without a timeout. Yes and No remain enabled after an Answer or Wait stage,
        /// so an answer can still be forced at the exam's end.
        /// </summary>
        void m_StageManager_StageReachedExamEnd(object sender, StageEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }

            m_recorder.AddWaypoint("StageReachedExamEnd");

            if (e.CausedByTimeout == false && e.OldValue == QuestionStage.Answer && theChartControl.ActiveQuestion != null && theChartControl.ActiveQuestion.TimeAnswer == 0)
            {
                int timeOffset = UnpackEventMSToSampleIndex(e.EventOffsetMS);
                theChartControl.ActiveQuestion.TimeAnswer = timeOffset;
            }
            else
            {
                Log.Debug("Sequences", "m_StageManager_StageReachedExamEnd Timeout or none answer");
            }

            Log.Debug("Sequences", "m_StageManager_StageReachedExamEnd");

            btnState.Content = i18n.I18n.tr("");

            if (e.OldValue == QuestionStage.Answer)
            {
                btnYesAnswer.IsEnabled = true;
                btnNoAnswer.IsEnabled = true;
                btnNoneAnswer.IsEnabled = false;
            }
            else if (e.OldValue == QuestionStage.Wait)
            {
                btnYesAnswer.IsEnabled = true;
                btnNoAnswer.IsEnabled = true;
                btnNoneAnswer.IsEnabled = false;
            }
            else
            {
                btnYesAnswer.IsEnabled = false;
                btnNoAnswer.IsEnabled = false;
                btnNoneAnswer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Same handling as the exam-end handler, for the end of one chart.
        /// </summary>
        private void m_StageManager_StageReachedChartEnd(object sender, StageEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }

            m_recorder.AddWaypoint("StageReachedChartEnd");

            if (e.CausedByTimeout == false && e.OldValue == QuestionStage.Answer && theChartControl.ActiveQuestion != null && theChartControl.ActiveQuestion.TimeAnswer == 0)
            {
                int timeOffset = UnpackEventMSToSampleIndex(e.EventOffsetMS);
                theChartControl.ActiveQuestion.TimeAnswer = timeOffset;
            }
            else
            {
                Log.Debug("Sequences", "m_StageManager_StageReachedChartEnd Timeout or none answer");
            }

            Log.Debug("Sequences", "m_StageManager_StageReachedChartEnd");

            btnState.Content = i18n.I18n.tr("");

            if (e.OldValue == QuestionStage.Answer)
            {
                btnYesAnswer.IsEnabled = true;
                btnNoAnswer.IsEnabled = true;
                btnNoneAnswer.IsEnabled = false;
            }
            else if (e.OldValue == QuestionStage.Wait)
            {
                btnYesAnswer.IsEnabled = true;
                btnNoAnswer.IsEnabled = true;
                btnNoneAnswer.IsEnabled = false;
            }
            else
            {
                btnYesAnswer.IsEnabled = false;
                btnNoAnswer.IsEnabled = false;
                btnNoneAnswer.IsEnabled = false;
            }
        }

        /// <summary>
        /// Fixes the chart start. The event time is turned into a sample index, which becomes both
        /// m_StartOfChartMarker and m_examStartOffset and is passed to the chart control; the
        /// wall-clock time becomes the exam start. The elapsed-time label is enabled, and
        /// question-list and sequence selection, the answer buttons and Recalibrate are disabled.
        /// </summary>
        private async void m_StageManager_StageNowBegining(object sender, StageEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }
            m_recorder.AddWaypoint("StageNowBegining");
            

            Log.Debug("Sequences", "m_StageManager_StageNowBegining");

            m_examStartTime = System.DateTime.Now;

            // t1 and the recorder's sample count are only printed to the console, for timing
            // diagnostics.
            double t1 = (System.Diagnostics.Stopwatch.GetTimestamp() * 1.0) / System.Diagnostics.Stopwatch.Frequency;
            int ilen = UnpackEventMSToSampleIndex(e.EventOffsetMS);
            System.Console.WriteLine("Marking beginning of chart timestamp: {0} (sample_idx = {1}, unpacked index = {2})", t1, m_recorder.DeviceDataCount, ilen);

            // The chart control, the label timer and SaveChart all use this same index as the
            // chart's zero point.
            theChartControl.SetStartOfChartRecording(ilen);
            m_StartOfChartMarker = ilen;
            m_examStartOffset = m_StartOfChartMarker;

            btnState.Content = i18n.I18n.tr("cpsproi18n_runchart__beginning");
            EnableChartTimer();

            theSequencingPicker.EnableQuestionListSelection = false;
            theSequencingPicker.EnableSequenceSelection = false;

            btnYesAnswer.IsEnabled = false;
            btnNoAnswer.IsEnabled = false;
            btnNoneAnswer.IsEnabled = false;
            btnRecalibrate.IsEnabled = false;
        }

        /// <summary>
        /// Each countdown tick refreshes the stoplight's countdown label.
        /// </summary>
        private void QuestionStageManager_CountdownTimerTicked(object sender, EventArgs e)
        {
            UpdateOnsetStoplightLabels();
        }

        /// <summary>
        /// An expired answer timer moves the stage on its own, timed at the moment of expiry.
        /// </summary>
        private void QuestionStageManager_AnswerTimerExpired(object sender, EventArgs e)
        {
            UIContext.CurrentContext.QuestionStageManager.ChangeStage(true, CalculateCurrentEventMS("QuestionStageManager_AnswerTimerExpired"));
        }

        /// <summary>
        /// An expired countdown moves the stage on its own, then puts focus on the state button.
        /// </summary>
        private void QuestionStageManager_CountdownTimerExpired(object sender, EventArgs e)
        {
            UIContext.CurrentContext.QuestionStageManager.ChangeStage(true, CalculateCurrentEventMS("QuestionStageManager_CountdownTimerExpired"));

            // This is to make focus jump away from whatever may be selected in the UI; which otherwise eats the spacebar-keypress that is supposed to StopTheChart(TM) and instead selects any selected control...
            // ... which is a pretty horrible experience, easiest to press the space bar to give the UI back a little time when this happens ...
            FocusManager.SetFocusedElement(FocusManager.GetFocusScope(btnState), btnState);
            btnState.Focus();
        }

        /// <summary>
        /// The end of speech advances the stage, clears the word highlighting, and enables the
        /// state button again, which was disabled when speaking started.
        /// </summary>
        private void Tts_SpeechCompleted(object sender, EventArgs e)
        {
            UIContext.CurrentContext.QuestionStageManager.ChangeStage(false, CalculateCurrentEventMS("Tts_SpeechCompleted"));
            theOnsetStoplight.UndoAllActions();
            btnState.IsEnabled = true;
        }

        /// <summary>
        /// Highlights the spoken word by its character index and length, in bold on a light yellow
        /// background.
        /// </summary>
        private void Tts_OnWordSpoken(object sender, (string word, int wordIndex) e)
        {
            theOnsetStoplight.HighlightText(e.wordIndex, e.word.Length, Brushes.LightYellow, FontWeights.Bold, 3);
        }
        /// <summary>
        /// Drives media, speech, the voice marker and the stoplight from the new stage. Offset
        /// reads the question aloud when speech is on and always hands the question to MediaHelper.
        /// Answer ends the question and resumes the subject voice marker, and every other stage
        /// clears the question. The stoplight index is 0 for None, FirstOnset and Onset, 1 for
        /// Offset, 2 for Answer, and 3 for Wait and Begining.
        /// </summary>
        void QuestionStageManager_StageChanged(object sender, StageEventArgs e)
        {
            //temp workaround until StageChanged is dispatched from the interface thread. QuestionStageManager_StageChanged, QuestionStageManager_CountdownTimerTicked, MediaHelper.AskQuestion()/EndQuestion()/BeginChart()
            //needs to be dispatched from the interface thread
            if (e.NewValue == QuestionStage.Offset)
            {
                if (ttsEnabled)
                {
                    if(theOnsetStoplight != null)
                    {
                        theOnsetStoplight.CommitAndClearUndo();
                    }

                    // Speech needs both the speech renderer and an active question; otherwise only
                    // an error is logged and the stage continues without speech.
                    if (tts != null && CPSProUI.UIContext.CurrentContext?.ActiveQuestions?.ActiveQuestion != null)
                    {
                        // Some TTS providers such as Microsoft's native one takes upwards of 200ms to report speaking.
                        // As such we pause the speech marker before we speak.
                        m_recorder.SetSubjectVoiceMarkerPaused(true);

                        tts.SpeakAsync(CPSProUI.UIContext.CurrentContext.ActiveQuestions.ActiveQuestion.Text);
                        // The state button stays disabled until Tts_SpeechCompleted enables it, so
                        // the question cannot be stepped past while it is spoken.
                        btnState.IsEnabled = false;
                    }
                    else
                    {
                        Log.LogError("TTS or ActiveQuestion is null.", new Exception("TTS or ActiveQuestion is null."));
                    }
                }
                // MediaHelper receives the question at every Offset stage, whether or not speech
                // is on.
                MediaHelper.AskQuestion(CPSProUI.UIContext.CurrentContext.ActiveQuestions.ActiveQuestion);
            }
            else if (e.NewValue == QuestionStage.Answer)
            {
                MediaHelper.EndQuestion();

                // Resume the Voice Marker Subject.
                // Note...
                // Resuming a marker which was paused due to a negative answer, will count time voice marker on subject not present, however,
                // we have to start it again since it will have been paused from the answer and also to avoid a many things paused error'ing
                m_recorder.SetSubjectVoiceMarkerPaused(false);
            }
            else
            {
                MediaHelper.ClearQuestion();
            }

            // The Begining stage announces the new chart with a number sign; with 3 saved charts,
            // the label uses #4.
            if (e.NewValue == QuestionStage.Begining)
            {
                MediaHelper.BeginChart(i18n.I18n.tr("cpsproi18n_universal__chart_space", "#" + (SubjectProvider.ActiveSubject.ChartCount + 1)));
            }

            if (theOnsetStoplight != null)
            {
                theOnsetStoplight.CommitChanges();

                //calculate countdown label
                UpdateOnsetStoplightLabels();

                if (UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.None ||
                    UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.FirstOnset ||
                    UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.Onset)
                {
                    theOnsetStoplight.StageIndex = 0;

                    // Coming from ChartEnded, the state button keeps its current content.
                    if (e.OldValue != QuestionStage.ChartEnded)
                    {
                        btnState.Content = i18n.I18n.tr("");
                    }

                    // Yes and No are enabled when the stage was left from Answer or Wait, so the
                    // previous answer can still be forced; None stays disabled.
                    if (e.OldValue == QuestionStage.Answer)
                    {
                        btnYesAnswer.IsEnabled = true;
                        btnNoAnswer.IsEnabled = true;
                        btnNoneAnswer.IsEnabled = false;
                    }
                    else if (e.OldValue == QuestionStage.Wait)
                    {
                        btnYesAnswer.IsEnabled = true;
                        btnNoAnswer.IsEnabled = true;
                        btnNoneAnswer.IsEnabled = false;
                    }
                    else
                    {
                        btnYesAnswer.IsEnabled = false;
                        btnNoAnswer.IsEnabled = false;
                        btnNoneAnswer.IsEnabled = false;
                    }
                }
                else if (UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.Offset)
                {
                    theOnsetStoplight.StageIndex = 1;
                }
                else if (UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.Answer)
                {
                    theOnsetStoplight.StageIndex = 2;
                }
                else if (UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.Wait || UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.Begining)
                {
                    theOnsetStoplight.StageIndex = 3;
                }
                else
                {
                    theOnsetStoplight.StageIndex = 0;
                }
            }

            Providers.AnnotationCommandsProvider.Instance.SuggestInvalidateAnnotationCommmands();
        }

        /// <summary>
        /// Recorder callbacks may arrive on another thread; each one re-queues itself on the
        /// dispatcher and returns. Calibration start turns on the instrument's spinner, sets
        /// _isCalibrating, shows a wait notification, and hides every channel until
        /// OnRecordingStarted shows them again.
        /// </summary>
        public void OnCalibrationStarted()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.OnCalibrationStarted));
                return;
            }

            this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.PleaseWaitSpinner, GraphicalElementState.Enabled);
            this.m_polygraphDeviceService.UpdateActiveDeviceStatus();
            _isCalibrating = true;

            NavigationManager.ShowNotificationDialog(i18n.I18n.tr("cpsproi18n_runchart__wait_calibrating_device"), false, true);

            //hide all channels on screen
            foreach (IViewChannel channel in theChartControl.Channels)
            {
                ((IViewElement<WpfChart.ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Stores the calibration result on the subject; it counts as valid only when it is not
        /// null. On success, the method clears _isCalibrating, navigates, turns the spinner off and
        /// calls StartChart again, which now takes the recording path. A null result keeps
        /// _isCalibrating set and only enables Recalibrate.
        /// </summary>
        public async void OnCalibrationEnded(CalibrationData data)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<CalibrationData>(this.OnCalibrationEnded), data);
                return;
            }

            SubjectProvider.ActiveSubject.CalibrationData = data;
            SubjectProvider.ActiveSubject.CalibrationDataIsValid = data != null;
            this.m_polygraphDeviceService.UpdateActiveDeviceStatus();

            if (data != null)
            {
                // The reported sampling rate is kept in the running information as it is, before
                // StartChart rounds it for the chart.
                ApplicationRunningInformation.Instance.Set("Last Reported Instrument Sampling Rate", data.DeviceFrequency.ToString() ); // Log reported sampling rate 

                _isCalibrating = false;
                NavigationManager.Navigate();

                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.PleaseWaitSpinner, GraphicalElementState.Disabled);

                await this.StartChart();
            }
            else
            {
                this.btnRecalibrate.IsEnabled = true;
            }
        }

        public void OnDeviceConnected()
        {
            // This is a don't care for us..
            // Since the device is already acquired before its used here
        }

        public void OnDeviceDisconnected()
        {
            // This is a don't care for us..
            // Since the device is already acquired before its used here and its pointless to let go
        }

        /// <summary>
        /// Handles the start of recording. It enables the controls the constructor disabled, clears
        /// the chart, and rebuilds the sensor states on the instrument screen. Every sensor is
        /// first set off. Then each channel is made visible and its sensor is set to Error if the
        /// trace is flat; otherwise it gets a state matching its method, or Enabled. The chart
        /// control starts recording last.
        /// </summary>
        public void OnRecordingStarted()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.OnRecordingStarted));
                return;
            }

            m_polygraphDeviceService.UpdateActiveDeviceStatus();

            Log.LogMessage("Recording started on a new chart for subject: " + (SubjectProvider.ActiveSubject != null ? SubjectProvider.ActiveSubject.ID : "--"));

            Global.NotifyChartRecordingStarted(this, new EventArgs());

            btnExit.IsEnabled = true;
            btnGridLines.IsEnabled = true;
            btnRecalibrate.IsEnabled = true;
            btnReset.IsEnabled = true;
            btnState.IsEnabled = true;

            theChartControl.Reset();

            // The sensor elements all start Disabled, so a sensor with no matching channel stays
            // off.
            this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Disabled)
                                      .SetElementState(MainScreen.MainScreenGraphicalElements.SensorPLE, GraphicalElementState.Disabled)
                                      .SetElementState(MainScreen.MainScreenGraphicalElements.SensorTR, GraphicalElementState.Disabled)
                                      .SetElementState(MainScreen.MainScreenGraphicalElements.SensorAR, GraphicalElementState.Disabled)
                                      .SetElementState(MainScreen.MainScreenGraphicalElements.SensorBP, GraphicalElementState.Disabled)
                                      .SetElementState(MainScreen.MainScreenGraphicalElements.SensorAMSeat, GraphicalElementState.Disabled);

            //show relevant channels based on calib data
            foreach (IViewElement<WpfChart.ChannelCanvas, CPSCore.CPS.Channel> channel in theChartControl.Channels)
            {
                if (channel?.Visual != null)
                {
                    channel.Visual.Visibility = Visibility.Visible;
                    CPSCore.CPS.SignalDescriptor signalDescriptor = CPSCore.CPS.SignalDescriptor.FromString(channel.Visual.SignalDescriptor);

                    if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Movement)
                    {
                        if (signalDescriptor.Area == CPSCore.CPS.SignalDescriptor.DescriptorArea.Seat)
                        {
                            if (channel.Visual.IsFlatline)
                            {
                                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAMSeat, GraphicalElementState.Error);
                            }
                            else
                            {
                                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAMSeat, GraphicalElementState.Enabled);
                            }
                        }
                    }
                    else if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal)
                    {
                        if (channel.Visual.IsFlatline)
                        {
                            this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Error);
                        }
                        else if (signalDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Conductance)
                        {
                            this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Conductance);
                        }
                        else if (signalDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Resistance)
                        {
                            this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Resistance);
                        }
                    }
                    else if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular)
                    {
                        if (signalDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Photoplethysmography)
                        {
                            if (channel.Visual.IsFlatline)
                            {
                                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorPLE, GraphicalElementState.Error);
                            }
                            else
                            {
                                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorPLE, GraphicalElementState.Enabled);
                            }
                        }
                        else
                        {
                            // Every cardiovascular channel that is not photoplethysmography is
                            // shown as the blood pressure sensor.
                            if (channel.Visual.IsFlatline)
                            {
                                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorBP, GraphicalElementState.Error);
                            }
                            else
                            {
                                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorBP, GraphicalElementState.Enabled);
                            }
                        }
                    }
                    else if (signalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration)
                    {
                        if (signalDescriptor.Area == CPSCore.CPS.SignalDescriptor.DescriptorArea.Abdominal)
                        {
                            if (channel.Visual.IsFlatline)
                            {
                                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAR, GraphicalElementState.Error);
                            }
                            else
                            {
                                // Respiration shows Mechanical for pneumatic sensors and
                                // Electronic for any other method; the abdominal and thoracic
                                // areas are checked separately.
                                if (signalDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Pneumatic)
                                {
                                    this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAR, GraphicalElementState.Mechanical);
                                }
                                else
                                {
                                    this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAR, GraphicalElementState.Electronic);
                                }
                            }
                        }

                        if (signalDescriptor.Area == CPSCore.CPS.SignalDescriptor.DescriptorArea.Thoracic)
                        {
                            if (channel.Visual.IsFlatline)
                            {
                                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorTR, GraphicalElementState.Error);
                            }
                            else
                            {
                                if (signalDescriptor.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Pneumatic)
                                {
                                    this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorTR, GraphicalElementState.Mechanical);
                                }
                                else
                                {
                                    this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorTR, GraphicalElementState.Electronic);
                                }
                            }
                        }
                    }
                }
            }

            theChartControl.StartRecording();
        }

        /// <summary>
        /// Handles the end of recording. The running information marks that recording has stopped,
        /// moves the running sample count into the last chart's count, and resets the running count
        /// to "--". If the stop arrives while calibrating, the page is left.
        /// </summary>
        public async void OnRecordingStopped(bool aborted)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<bool>(this.OnRecordingStopped), aborted);
                return;
            }

            m_polygraphDeviceService.UpdateActiveDeviceStatus();

            ApplicationRunningInformation.Instance.Set("Is Recording Now", "False");
            ApplicationRunningInformation.Instance.Set("Number Of Data Samples Recorded On Last Chart", ApplicationRunningInformation.Instance.Get("Number Of Data Samples Recorded So Far"));
            ApplicationRunningInformation.Instance.Set("Number Of Data Samples Recorded So Far", "--");

            theChartControl.StopRecording();

            Global.NotifyChartRecordingStopped(this, new EventArgs());

            if (this._isCalibrating)
            {
                this.Exit();
                return;
            }
        }

        /// <summary>
        /// Adds the channel to the chart. For a standard channel, when calibration exists, it
        /// applies the calibration's user gain for that signal. Any later SignalVisualGain change
        /// is written back into the same calibration data, so the gain the user adjusts is kept
        /// there.
        /// </summary>
        public void OnChannelAdded(IViewChannel channel)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<IViewChannel>(OnChannelAdded), channel);
                return;
            }
            theChartControl.Channels.Add(channel);

            // Channels of other view types, or any channel added before calibration data exists,
            // are only added and get no gain handling.
            if (!(channel is IViewElement<ChannelCanvas, CPSCore.CPS.Channel> standardChannel) || SubjectProvider.ActiveSubject.CalibrationData == null)
            {
                return;
            }

            var channelCalibrationData = SubjectProvider.ActiveSubject.CalibrationData;
            var channelDescriptor = CPSCore.CPS.SignalDescriptor.FromString(channel.SignalDescriptor);

            standardChannel.Visual.SignalVisualGain = channelCalibrationData.GetUserGain(channelDescriptor);
            standardChannel.Visual.PropertyChanged += (sender, e) =>
            {
                ChannelCanvas thisCanvas = sender as ChannelCanvas;
                if (e.PropertyName == "SignalVisualGain")
                {
                    channelCalibrationData.SetUserGain(channelDescriptor, thisCanvas.SignalVisualGain);
                }
            };

        }
        /// <summary>
        /// Shows the pressure on the chart and on the instrument screen. Values below 20 show "--";
        /// others show the whole number, so 87.6 shows 87.
        /// </summary>
        public void OnPressureUpdate(double pressure)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<double>(OnPressureUpdate), pressure);
                return;
            }

            theChartControl.UpdatePressure(pressure);
            this.m_polygraphMainScreen?.SetElementText(MainScreen.MainScreenTextElements.SensorCardioText, pressure < 20 ? "--" : ((int)pressure).ToString());
        }

        /// <summary>
        /// Shows the pulse rate truncated to a whole number, replaced by "--" above 180. The heart
        /// beat icon is set to Disabled in every branch.
        /// </summary>
        public void OnPulseRateUpdate(double pulse)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<double>(OnPulseRateUpdate), pulse);
                return;
            }

            theChartControl.UpdatePulseRate(pulse);


            if (this.m_polygraphMainScreen != null)
            {
                this.m_polygraphMainScreen.SetElementText(MainScreen.MainScreenTextElements.HeartRateText, ((int)pulse).ToString());

                if (pulse > 180)
                {
                    this.m_polygraphMainScreen.SetElementText(MainScreen.MainScreenTextElements.HeartRateText, "--");
                    this.m_polygraphMainScreen.SetElementState(MainScreen.MainScreenGraphicalElements.HeartBeatIcon, GraphicalElementState.Disabled);
                }
                else if (pulse > 0)
                {
                    this.m_polygraphMainScreen.SetElementState(MainScreen.MainScreenGraphicalElements.HeartBeatIcon, GraphicalElementState.Disabled); // Check Pulse: Changed Enabled to Disabled to fix heart beat spam
                }
                else
                {
                    this.m_polygraphMainScreen.SetElementState(MainScreen.MainScreenGraphicalElements.HeartBeatIcon, GraphicalElementState.Disabled);
                }
            }
        }

        /// <summary>
        /// Shows EDA resistance with no decimals. At the upper cutoff the text becomes INF and the
        /// sensor shows Error. At 4 or below the text becomes MIN and the sensor state is left
        /// unchanged; otherwise the sensor shows Resistance.
        /// </summary>
        public void OnEDAUpdateResistance(double resistanceValue)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<double>(OnEDAUpdateResistance), resistanceValue);
                return;
            }

            theChartControl.UpdateEDAResistance(resistanceValue);
            string s = resistanceValue.ToString("0");

            if(resistanceValue >= 1600) // 1600 kOhm is the legacy cut off for when we detect EDA is disconnected
            {
                s = "INF";
                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Error); // 0.55uS is the legacy cut off for the other condition
            }
            else if (resistanceValue <= 4.0) // 4 kOhm is the hardware cut off
            {
                s = "MIN";
            }
            else
            {
                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Resistance);
            }
             
            this.m_polygraphMainScreen?.SetElementText(MainScreen.MainScreenTextElements.SensorEdaText, s);
        }

        /// <summary>
        /// Shows EDA conductance with two decimals; 12.3 shows 12.30 with the Conductance state. At
        /// 80 or above the text is INF and the sensor state is left unchanged. At 0.55 or below the
        /// text is MIN and the sensor shows Error.
        /// </summary>
        public void OnEDAUpdateConductance(double conductanceValue)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action<double>(OnEDAUpdateConductance), conductanceValue);
                return;
            }
            


            theChartControl.UpdateEDAConductance(conductanceValue);

            string s = conductanceValue.ToString("0.00");

            if(conductanceValue >= 80.0) // 80 uS is the hardware cut off
            {
                s = "INF";
            }
            else if (conductanceValue <= 0.55)
            {
                s = "MIN";
                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Error);
            }
            else
            {
                this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Conductance);
            }

            this.m_polygraphMainScreen?.SetElementText(MainScreen.MainScreenTextElements.SensorEdaText, s);
        }

        /// <summary>
        /// Places an annotation at the current event time, halfway down the primary chart's height.
        /// </summary>
        internal void PutAnnotation(string annotationLabel, string annotationText)
        {
            CPSCore.CPS.Annotation m_annotation = new CPSCore.CPS.Annotation(CalculateCurrentEventMS("PutAnnotation"), this.theChartControl.primaryChart.ActualHeight / 2, annotationLabel, CPSCore.CPS.Chart.LatestChartVersion, annotationText);
            this.theChartControl.AddAnnotation(m_annotation);
        }

        #region Private Helpers

        /// <summary>
        /// State for the functionality check's three-step auto-advance, shared by key-up handling
        /// and the state button; the timer is null whenever no auto-advance is pending.
        /// </summary>
        private int m_fnCheckKeyTimerCount = 0;
        private DispatcherTimer m_fnCheckKeyTimer = null;

        #region UI Handling

        void RunChart_GotFocus(object sender, RoutedEventArgs e)
        {
            CPSProUI.Log.Debug("OnsetStoplight", "RunChart Got Focus");
        }

        /// <summary>
        /// Performs the same stepping as RunChart_KeyUp, from the on-screen state button. It needs
        /// a recorder and records a waypoint first. In a regular chart it does not check whether
        /// speech is playing, because the button is disabled while speaking.
        /// </summary>
        private void btnState_Click(object sender, RoutedEventArgs e)
        {
            if (m_recorder == null)
            {
                return;
            }
            m_recorder.AddWaypoint("btnState_Click");

            if (m_isFnCheckChart)
            {
                if (UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.Onset || UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.FirstOnset)
                {
                    if (m_fnCheckKeyTimer != null)
                    {
                        m_fnCheckKeyTimer.Stop();
                        m_fnCheckKeyTimer = null;

                        UIContext.CurrentContext.QuestionStageManager.ChangeStage(CalculateCurrentEventMS("btnState_Click"));
                    }
                    else
                    {
                        UIContext.CurrentContext.QuestionStageManager.ChangeStage(CalculateCurrentEventMS("btnState_Click"));
                        m_fnCheckKeyTimerCount = 0;
                        m_fnCheckKeyTimer = new DispatcherTimer(new TimeSpan(0, 0, 0, 0, 10), DispatcherPriority.Normal, (s, ev) =>
                        {
                            m_fnCheckKeyTimerCount++;

                            if (m_fnCheckKeyTimerCount == 2)
                            {
                                m_fnCheckKeyTimer.Stop();
                                m_fnCheckKeyTimer = null;
                            }
                            UIContext.CurrentContext.QuestionStageManager.ChangeStage(CalculateCurrentEventMS("btnState_Click-delegated"));
                        }, this.Dispatcher);
                    }
                }
                else
                {
                    if (m_fnCheckKeyTimer != null)
                    {
                        m_fnCheckKeyTimer.Stop();
                        m_fnCheckKeyTimer = null;
                    }

                    UIContext.CurrentContext.QuestionStageManager.ChangeStage(CalculateCurrentEventMS("btnState_Click"));
                }
            }
            else
            {
                UIContext.CurrentContext.QuestionStageManager.ChangeStage(e, CalculateCurrentEventMS("btnState_Click"));
            }
        }

        /// <summary>
        /// Copies the question interval and countdown state to the stoplight. The label is blank
        /// when the countdown is full and not running, or during FirstOnset; otherwise it shows the
        /// seconds remaining. With a 20 s interval, 20 remaining and no countdown running shows
        /// nothing, while 12 remaining shows 12.
        /// </summary>
        private void UpdateOnsetStoplightLabels()
        {
            if (theOnsetStoplight != null)
            {
                var current = UIContext.CurrentContext.QuestionStageManager;
                int totalSeconds = (int)current.QuestionInterval.TotalSeconds;
                theOnsetStoplight.Delay = totalSeconds;
                theOnsetStoplight.CurrentCountdownTick = current.CountdownTick;

                if (current.CountdownRemaining == totalSeconds && !current.CountdownIsRunning)
                {
                    theOnsetStoplight.CurrentCountdownLabel = "";
                }
                else if (current.CurrentQuestionStage == QuestionStage.FirstOnset)
                {
                    theOnsetStoplight.CurrentCountdownLabel = "";
                }
                else if (current.CurrentQuestionStage == QuestionStage.Begining)
                {
                    theOnsetStoplight.CurrentCountdownLabel = current.CountdownRemaining.ToString();
                }
                else
                {
                    theOnsetStoplight.CurrentCountdownLabel = current.CountdownRemaining.ToString();
                }
            }
        }

        #endregion

        /// <summary>
        /// Returns the recorder's total sample count converted to milliseconds at the displayed
        /// frequency, so event times count from the start of recording, not from the chart start;
        /// 4000 samples at 40 Hz give 100000 ms. It returns 0 when there is no recorder or chart,
        /// or when the frequency is below 0.1.
        /// </summary>
        private int CalculateCurrentEventMS(string sourceLbl)
        {
            if (m_recorder == null || theChartControl == null || theChartControl.PrimaryChartControl == null || theChartControl.PrimaryChartControl.Frequency < 0.1)
                return 0;

            TimeSpan examLen = TimeSpan.Zero;
            if (m_recorder.DeviceFrequency != 0)
                examLen = TimeSpan.FromSeconds((m_recorder.DeviceDataCount - m_StartOfChartMarker) / m_recorder.DeviceFrequency);
            double displayedIntrumentDataSamplingRate = this.theChartControl.PrimaryChartControl.Frequency;
            double t1 = (System.Diagnostics.Stopwatch.GetTimestamp() * 1.0) / System.Diagnostics.Stopwatch.Frequency;
            int devcideOffsetMs = (int)(examLen.TotalMilliseconds);
            devcideOffsetMs = (int)((m_recorder.DeviceDataCount / displayedIntrumentDataSamplingRate) * 1000.0);
            return devcideOffsetMs;
        }

        /// <summary>
        /// Reverses CalculateCurrentEventMS at the same frequency, turning milliseconds into a
        /// truncated sample index; 100000 ms at 40 Hz gives 4000, and 12 ms gives 0. It returns 0
        /// under the same conditions as CalculateCurrentEventMS.
        /// </summary>
        private int UnpackEventMSToSampleIndex(int eventOffsetMS)
        {
            if (m_recorder == null || theChartControl == null || theChartControl.PrimaryChartControl == null || theChartControl.PrimaryChartControl.Frequency < 0.1)
                return 0;

            double displayedIntrumentDataSamplingRate = this.theChartControl.PrimaryChartControl.Frequency;
            int sampleIdx = (int)((eventOffsetMS / 1000.0) * displayedIntrumentDataSamplingRate);

            return sampleIdx;
        }

        #endregion

        #region Main Timer Handler

        /// <summary>
        /// Runs every 500 ms. On alternate ticks, while the chart timer is on, it shows the elapsed
        /// time since the chart start in minutes and seconds. When display updates are on, it
        /// renders the screen to the connected device on every tick and ignores render failures.
        /// </summary>
        private async void HandleUiTimerTick(object sender, EventArgs e)
        {
            this.instrumentDisplayRenderDutyCycle = (this.instrumentDisplayRenderDutyCycle + 1) % 4; // We don't need to update the display as fast as we do... but sometimes its not bad to test it frequently so keep going at full speed at the Dispatcher level...

            // Update UI
            if (m_chartTimerEnabled && m_recorder != null && this.instrumentDisplayRenderDutyCycle % 2 == 0)
            {
                // Elapsed time is (device samples minus the chart start marker) divided by the
                // device frequency; 5000 samples with marker 0 at 40 Hz make 125 s, shown as 2:05.
                TimeSpan examLen = TimeSpan.Zero;
                if (m_recorder.DeviceFrequency > 0)
                {
                    examLen = TimeSpan.FromSeconds((m_recorder.DeviceDataCount - m_StartOfChartMarker) / m_recorder.DeviceFrequency);
                }

                int minutes = (int)Math.Floor(examLen.TotalMinutes);
                int seconds = examLen.Seconds;
                lblChartTime.Content = String.Format("{0}:{1:00}", minutes, seconds);

                // While a question is active and the stage is None, ChartEnded or ExamEnded, the
                // stage is moved to Onset, so the next chart is ready to start.
                if (UIContext.CurrentContext.ActiveQuestions != null && UIContext.CurrentContext.ActiveQuestions.ActiveQuestionIndex != -1)
                {
                    if (UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.None || UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.ChartEnded || UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.ExamEnded)
                    {
                        UIContext.CurrentContext.QuestionStageManager.SetStage(QuestionStage.Onset, CalculateCurrentEventMS("m_ChartTimer_Tick"));
                        btnState.Content = i18n.I18n.tr("");
                    }
                }
            }

            if (m_polygraphUiUpdateEnabled)
            {
                try
                {
                    if (this.m_polygraphMainScreen != null)
                    {
                        if (m_polygraphDisplay?.IsConnected ?? false)
                        {
                            await m_polygraphDisplay.Render(m_polygraphDevice, m_polygraphMainScreen);
                        }
                    }

                }
                catch
                {
                    // Do nothing about it
                }
            }
        }
        #endregion

        /// <summary>
        /// Only a connected recorder is stopped and calibrated again, which brings the calibration
        /// callbacks back. If the recorder is not connected, an instrument error is shown; an
        /// exception is only logged.
        /// </summary>
        private void btnRecalibrate_Click(object sender, RoutedEventArgs e)
        {
            Log.LogMessage("An instrument recalibration was requested during chart recording.");
            try
            {
                if (m_recorder.IsConnected)
                {
                    m_recorder.Stop();
                    m_recorder.Calibrate();
                }
                else
                {
                    string msg = i18n.I18n.tr("cpsproi18n_runchart_instrument_not_responding_error");
                    string title = i18n.I18n.tr("cpsproi18n_general_error_instrument_malfunction_title");
                    NavigationManager.ShowError(msg, title);
                }
            }
            catch (Exception ex)
            {
                //m_recorder is disconnected without being marked as such
                Log.LogError("m_recorder is disconnected without being marked as such", ex);
            }
        }

        /// <summary>
        /// Resets every channel on the primary chart control.
        /// </summary>
        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            foreach (IViewChannel channel in theChartControl.PrimaryChartControl.Channels)
            {
                channel.Reset();
            }
        }
                
        /// <summary>
        /// Skipping the countdown is possible only in a regular chart while a countdown is running;
        /// the stage manager's result is only printed to the console.
        /// </summary>
        private void theOnsetStoplight_UserRequestedCancelQuestion(object sender, RoutedEventArgs e)
        {
            if (!m_isFnCheckChart && UIContext.CurrentContext.QuestionStageManager.CountdownIsRunning)
            {
                System.Console.WriteLine("RUNCHART: The user requested to skip waiting for the delay timer.. {0} ticks remaining (stage: {1})", UIContext.CurrentContext.QuestionStageManager.CountdownRemaining, UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage);
                bool b = UIContext.CurrentContext.QuestionStageManager.UserRequestedCancelQuestion(CalculateCurrentEventMS("theOnsetStoplight_UserRequestedCancelQuestion"));
                System.Console.WriteLine("RUNCHART: Result was {0}", b);
            }
        }

        /// <summary>
        /// The channel id activity-monitor2 is shown as Activity Monitor 2. Only NoAreaEnabled
        /// produces a toast; other errors are ignored here.
        /// </summary>
        public void OnChannelConfigurationError(string channel, ChannelConfigError configError)
        {
            String channelDesc = (channel == "activity-monitor2") ? "Activity Monitor 2" : channel;

            if (configError == ChannelConfigError.NoAreaEnabled)
            {
                NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_incompatible_channel_config_no_selected_ares_to_record", channelDesc), Prinonia.Controls.NotificationType.Error, true);
            }
        }

        /// <summary>
        /// Overriden from IChartRecordingProvider interface
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="areasSelected"></param>
        /// <param name="areasAllowed"></param>
        public void OnIncompatibleChannelAreas(string channel, ISet<string> areasSelected, ISet<string> areasAllowed)
        {
            // Handled only for activity-monitor2. If the instrument allows nothing but the hub,
            // the profile's area is set to Hub and two toasts explain this. Otherwise a single
            // selected hub area gets its own warning, and any other selection gets a general
            // incompatibility warning.
            if (channel == "activity-monitor2")
            {
                if(areasAllowed.Count == 1 && areasAllowed.Contains("hub"))
                {
                    var settings = this.m_profileManager.CurrentProfile.Config;
                    settings.SetValue("channels.activity-monitor2.area", "Hub");
                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_incompatible_channel_config_instrument_only_supports_activity_hub"), Prinonia.Controls.NotificationType.Error, true);
                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_incompatible_channel_config_am2_area_automatically_set_to_collect"), Prinonia.Controls.NotificationType.Info, false);
                    return;
                }
                else 
                {
                    if(areasSelected.Count == 1)
                    {
                        if(areasSelected.Contains("hub") || areasSelected.Contains("Hub"))
                        {
                            NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_incompatible_channel_config_activity_hub_not_compatible"), Prinonia.Controls.NotificationType.Warning, true);
                            return;
                        }
                    }
                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_incompatible_channel_config_selected_ares_incompatible_with_activity_hub"), Prinonia.Controls.NotificationType.Warning, true);
                }
            }
        }

        #region EndChartCaptureOptions.IActionDelegate
        /// <summary>
        /// Logs whether any question had been asked yet, then opens the question editor; nothing
        /// here stops the recorder.
        /// </summary>
        public void OnReviseQuestions(EndChartCaptureOptions sender, Window window)
        {
            if (this.theChartControl == null || this.theChartControl.Questions == null || this.theChartControl.Questions.Count <= 0)
            {
                Log.LogMessage("The \"Revise Questions\" action was requested during chart recording. No questions were asked yet!");
            }
            else
            {
                Log.LogMessage("The \"Revise Questions\" action was requested during chart recording, some questions were already asked!");
            }

            NavigationManager.ShowQuestionEditor(true);
        }

        /// <summary>
        /// Revising questions and going on to the next chart are offered only for regular charts.
        /// </summary>
        public bool CanReviseQuestions()
        {
            if (m_isFnCheckChart)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the options window. When questions were asked, it saves the chart, moves to the
        /// next sequence and resyncs the picker. In either case it then starts again with a new
        /// recorder through StartChart.
        /// </summary>
        public async Task OnProceedToNextChart(EndChartCaptureOptions sender, Window window)
        {
            window.Close();

            if (this.theChartControl != null && this.theChartControl.Questions != null && this.theChartControl.Questions.Count > 0)
            {
                Log.LogMessage("The \"ProceedToNextChart\" action was requested during chart recording. The current chart needs to be saved!");
              
                this.SaveChart(false);

                UIContext.CurrentContext.QuestionStageManager.NextSequence();
                this.theSequencingPicker.syncQuestionLists();
            }
            else
            {
                Log.LogMessage("The \"ProceedToNextChart\" action was requested during chart recording. The current chart DOES NOT need to be saved because no questions were asked!");
            }

            await this.StartChart();
            this.ResetFocus();
        }

        public bool CanProceedToNextChart()
        {
            if (m_isFnCheckChart)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the options window and goes on recording without saving; the state button's
        /// content is reset only when a question is active and the stage is None.
        /// </summary>
        public void OnResume(EndChartCaptureOptions sender, Window window)
        {
            Log.LogMessage("The \"Resume\" action was requested during chart recording. The current chart DOES NOT need to be saved!");
            window.Close();
            ResetFocus();
            // Pretty sure this is unnecessary - since UI is already updated - even when dialog box was open... it seems, leaving for later checks on this rather than brutal removal
            if (UIContext.CurrentContext.ActiveQuestions != null && UIContext.CurrentContext.ActiveQuestions.ActiveQuestionIndex != -1 &&
                    UIContext.CurrentContext.QuestionStageManager.CurrentQuestionStage == QuestionStage.None)
            {
                btnState.Content = i18n.I18n.tr("");
            }
        }

        /// <summary>
        /// Resume is offered only while a recorder exists and is still recording.
        /// </summary>
        public bool CanResume()
        {
            return (m_recorder != null && m_recorder.IsRecording);
        }

        /// <summary>
        /// Saves the chart, moves the stage manager to the next sequence, and leaves the page
        /// through Exit.
        /// </summary>
        public void OnCloseAndSave(EndChartCaptureOptions sender, Window window)
        {
            Log.LogMessage("The \"CloseAndSave\" action was requested during chart recording. The current chart needs to be saved!");
            window.Close();
            SaveChart(false);
            UIContext.CurrentContext.QuestionStageManager.NextSequence();
            Exit();
        }

        public bool CanCloseAndSave()
        {
            // Only if we have asked a question have we asked a question
            return theChartControl.Questions.Count > 0;
        }

        /// <summary>
        /// Closes the options window and leaves the page through Exit without saving, which clears
        /// the questions' asked flags.
        /// </summary>
        public void OnCloseWithoutSaving(EndChartCaptureOptions sender, Window window)
        {
            Log.LogMessage("The \"CloseWithoutSaving\" action was requested during chart recording. The current chart DOES NOT need to be saved!");
            window.Close();
            Exit();
        }

        /// <summary>
        /// Together with CanCloseAndSave, this gives a regular chart exactly one way to close: save
        /// when questions exist, discard when none do. A functionality check can always close
        /// without saving.
        /// </summary>
        public bool CanCloseWithoutSaving()
        {
            if (m_isFnCheckChart)
            {
                return true;
            }

            // Only if we have asked a question have we asked a question
            return theChartControl.Questions.Count == 0;
        }
        #endregion
    }
}
