/*
 * Builds and runs the application's main navigation window: it positions and decorates the window
 * at construction, then on load wires configuration, language, native logging and notification
 * callbacks, device-stat events and an update check. A Win32 message hook, added once the window
 * handle exists, forwards device-change messages to the polygraph device service as USB hints.
 * Device stat updates arrive through the weak-event target interface and drive firmware-version
 * prompts and calibration invalidation. Closing asks for confirmation and, only if confirmed,
 * saves settings, shuts down content, camera and video, clears the active subject and removes the
 * hook.
 */
using CPSProUI;
using CPSProUI.Commands.Users;
using CPSProUI.Controls;
using CPSProUI.i18n;
using CPSProUI.PageControls;
using CPSProUI.Providers;
using CPSProUI.Services;
using DNQ.Events;
using Ionic.Zip;
using Newtonsoft.Json;
using NLog;
using Prinonia.Controls;
using Prinonia.Media;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Windows.Threading;
using UEHandling;
using ILogger = NLog.ILogger;
using Prinonia.Core;
namespace CPSProUI
{
    public partial class Window1 : NavigationWindow, IWeakEventTarget
    {
        private readonly static ILogger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Cache of NLog loggers keyed by the source name the native code reports, so each source
        /// gets its logger created once and reused by LogFortran.
        /// </summary>
        private static readonly Dictionary<string, ILogger> FORTRAN_LOGGERS = new Dictionary<string, ILogger>();

        private DispatcherTimer tmrCollectDeviceStats;
        private IPolygraphDeviceService m_polygraphDeviceService;
        /// <summary>
        /// Set when the user answers the firmware-too-old dialog either way; after that, later stat
        /// updates no longer show the dialog for the life of this window.
        /// </summary>
        private bool m_hasPromptedUserToUpdateFirmware;
        /// <summary>
        /// Kept from AddWin32MessageHook so RemoveWin32Hook can detach the same WndProc when the
        /// window closes.
        /// </summary>
        HwndSource _win32WindowSource;

        /// <summary>
        /// Driven by a one-way binding to the active configuration set up in WindowLoaded; a change
        /// switches the window's render mode in EnableHardwareAccelerationPropertyChanged.
        /// </summary>
        public DependencyProperty EnableHardwareAccelerationProperty = DependencyProperty.Register(
            nameof(EnableHardwareAcceleration),
            typeof(bool),
            typeof(NavigationWindow),
            new PropertyMetadata(true, EnableHardwareAccelerationPropertyChanged));

        public Window1()
        {
            // When startup was aborted the constructor returns before InitializeComponent, so no
            // content, positioning or event handlers are set up.
            if (Global.StartupAborted)
            {
                return;
            }

            this.InitializeComponent();

            //Window here
            CPSWindowing.PositionWindow(this);
            CPSWindowing.MakeTaskbarAware(this);
            CPSWindowing.DecorateSystemMenu(this);

            this.Title = I18n.tr("");

            // SourceInitialized is where the HWND first exists, so the Win32 hook is added there
            // rather than here.
            this.SourceInitialized += WindowSourceInitialized;
            this.Loaded += WindowLoaded;
            this.Closing += WindowClosing;
        }

        private async void WindowLoaded(object sender, RoutedEventArgs e)
        {
            m_polygraphDeviceService = Global.PolygraphDeviceService;
            // The service is handed this window's dispatcher before any device event is attached
            // below.
            m_polygraphDeviceService.Initialize(this.Dispatcher);

            // Set up the binding for Hardware Acceleration
            var accelerationBinding = new Binding("ui-flags_use-hardware-acceleration");
            accelerationBinding.Source = ActiveConfigProvider.Instance;
            accelerationBinding.Mode = BindingMode.OneWay;
            // Binding is attached on Loaded, when the window has a presentation source, because
            // the change callback reads the source's composition target.
            BindingOperations.SetBinding(this, EnableHardwareAccelerationProperty, accelerationBinding);

            //set our global language stuffs
            Global.SetLanguageFromConfig();
            // Language must be set from configuration first, because the font check below reads
            // the current language code.
            Global.SetFontSizeFromConfig();

            //set our global unicode font
            if (I18n.GetCurrentLanguageCode().Equals("ko") || I18n.GetCurrentLanguageCode().Equals("he") || I18n.GetCurrentLanguageCode().Equals("th"))
                Global.ChangeToUnicodeFont();
            Log.DebugTypes.Add("Exception");
            Log.DebugTypes.Add("AudioVideo");

            var fortranLog = new Prinonia.Core.Win32.LoggerCallback(LogFortran);
            Prinonia.Core.Win32.SetFortranLogCallback(fortranLog);
            var fortranNotif = new Prinonia.Core.Win32.NotificationCallback(HandleFortranNotif);
            Prinonia.Core.Win32.SetFortranNotificationCallback(fortranNotif);

            // Navigation is initialised before any ShowInformation call below, since those dialogs
            // go through NavigationManager.
            NavigationManager.InitNavigation(this);

            // Only checked on OS major version 6 or later; on older versions neither warning is
            // logged.
            if (Environment.OSVersion.Version.Major >= 6 && !Win32.DwmIsCompositionEnabled())
            {
                Log.LogMessage("WARNING! Windows Desktop Composition is disabled - some CPS features might not work correctly");
            }
            if (Environment.OSVersion.Version.Major >= 6 && Win32.IsAppThemed() == 0)
            {
                Log.LogMessage("WARNING! Visual Themes are disabled - some CPS features might not work correctly");
            }

            var currentCPSProVersion = typeof(App).Assembly.GetName().Version;

            bool alreadyPromptedAboutVersion = false;

            // A run of a newer build than the one last recorded counts as a version prompt, which
            // also suppresses the new-version notice further down on this launch.
            if (LocalApplicationSettingsProvider.Instance.LastRunVersion < currentCPSProVersion)
            {
                alreadyPromptedAboutVersion = true;
                NavigationManager.ShowInformation(I18n.tr("cpsproi18n_notification_first_run_message") + "\r\n\r\n" + I18n.tr("cpsproi18n_notification_first_run_message_activityhub"), I18n.tr("cpsproi18n_notification_first_run_title"));
            }

            DNQ.Events.Helper.TryAttachEvent(
                m_polygraphDeviceService.EventNotifier,
                PolygraphDeviceService.DeviceStatsUpdatedEvent,
                this);


            // The device-stats event is attached above before this hint, so a stats event raised
            // in response to it can reach this window.
            m_polygraphDeviceService.HintUSBEvent();

            UEHandling.Telemetry.Event AppStartTelem = UEHandling.Telemetry.Event.FromApp("App.Start");
            AppStartTelem.Params.Add("Language", I18n.GetCurrentLanguageCode());
            // IsAppThemed returning 0 is reported as "No"; any other value as "Yes".
            AppStartTelem.Params.Add("OSThemesEnabled", Win32.IsAppThemed() == 0 ? "No" : "Yes");
            AppStartTelem.Params.Add("OSDesktopCompositionEnabled", Win32.DwmIsCompositionEnabled() == false ? "No" : "Yes");
            AppStartTelem.Params.Add("HardwareAccelerationEnabled", EnableHardwareAcceleration ? "Yes" : "No");
            UEHandling.Telemetry AppStartTelemetry = new Telemetry();
            AppStartTelemetry.Record(AppStartTelem).Publish();

            try
            {
                // A new-version notice shown within the last three days suppresses another one.
                // Example: notified on day 10, a launch on day 12 gives day 13 > day 12, so no
                // notice; a launch on day 14 shows it again and stores the new time.
                if (LocalApplicationSettingsProvider.Instance.MostRecentNewVersionNotification.AddDays(3) > DateTime.Now)
                {
                    alreadyPromptedAboutVersion = true;
                }
                // Awaited on the UI thread; any failure here, including the lookup, is logged and
                // does not stop the window from loading.
                var latestVersion = await AppStartTelemetry.GetLatestVersion(@"cps-v3");
                if (currentCPSProVersion < latestVersion)
                {
                    if (alreadyPromptedAboutVersion)
                    {
                        Log.LogMessage("A newer version of Fusion software (" + latestVersion + ") is available to download.\nCustomer was notified on " + LocalApplicationSettingsProvider.Instance.MostRecentNewVersionNotification.ToString() + ": will not notify this time");
                    }
                    else
                    {
                        LocalApplicationSettingsProvider.Instance.MostRecentNewVersionNotification = DateTime.Now;
                        NavigationManager.ShowInformation(I18n.tr("cpsproi18n_more_recent_version_available", latestVersion.ToString()) + "\r\n\r\n" + I18n.tr("cpsproi18n_more_recent_version_available_instructions"), I18n.tr("cpsproi18n_more_recent_version_title"));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Failed to retrieve information about most recent version of CPS software", ex);
            }
        }
        /// <summary>
        /// Receives log lines from native code: source and message are cut to the lengths passed
        /// alongside them, the source name selects a cached logger, and the numeric level is mapped
        /// to an NLog level.
        /// </summary>
        private static void LogFortran(short level, String source, String message, short srcLength, short length)
        {
            String src = source.Substring(0, srcLength);
            if (!FORTRAN_LOGGERS.ContainsKey(src))
            {
                FORTRAN_LOGGERS.Add(src, LogManager.GetLogger(src));
            }

            NLog.LogLevel l;
            // Levels 0 to 4 map from Fatal down to Debug; 5 and any unrecognised value fall
            // through to Trace.
            switch (level)
            {

                case 0: //LOG_FATAL
                    l = NLog.LogLevel.Fatal;
                    break;
                case 1: // LOG_ERROR
                    l = NLog.LogLevel.Error;
                    break;
                case 2: // LOG_WARNING
                    l = NLog.LogLevel.Warn;
                    break;
                case 3: // LOG_INFO
                    l = NLog.LogLevel.Info;
                    break;
                case 4: // LOG_DEBUG
                    l = NLog.LogLevel.Debug;
                    break;
                case 5: // LOG_TRACE
                default:
                    l = NLog.LogLevel.Trace;
                    break;
            }
            FORTRAN_LOGGERS[src].Log(l, message.Substring(0, length));
        }
        /// <summary>
        /// Shows a native notification as a toast of "title: message", with each string cut to the
        /// length given for it; the type is chosen from the title text, defaulting to Information.
        /// </summary>
        private static void HandleFortranNotif(short messageType, String message, String title, short messageLength, short titleLen)
        {
            NotificationType type = NotificationType.Information;
            if (title == "Error") { type = NotificationType.Error; }
            else if (title.StartsWith("Warn")) { type = NotificationType.Warning; }

            NavigationManager.ShowToast(title.Substring(0, titleLen) + ": " + message.Substring(0, messageLength), type, true);
        }

        /// <summary>
        /// Closing is cancelled unless the confirmation dialog returns Yes; only a confirmed close
        /// runs the shutdown steps in the else branch.
        /// </summary>
        private void WindowClosing(object sender, CancelEventArgs e)
        {
            var closeMessageName = @"confirmation-dialogs.close-application";
            // A different confirmation message is used when a RunChart has focus.
            if (Global.FocusedElement is RunChart)
            {
                closeMessageName = @"confirmation-dialogs.close-application-rc";
            }
            if (NavigationManager.ShowConfirmation(closeMessageName) != ModalDialogConfirmationMessage.Result.Yes)
            {
                e.Cancel = true;
            }
            else
            {
                // Settings are saved first, before content and media are torn down.
                LocalApplicationSettingsProvider.Instance.Save();

                NavigationManager.CloseOutAllContent();

                //Close the camera if open
                MediaHelper.CloseCameraView();
                //Close the video window if open

                if (Global.VideoForm != null)
                {
                    Global.VideoForm.Close();
                }
                try
                {
                    //first attempt to save the file so we don't lose anything
                    SubjectProvider.ActiveSubject = null;
                }
                catch (Exception ex)
                {
                    Log.LogError("Error while closing main window", ex);
                }
                // The hook is removed last and only on a confirmed close; a cancelled close keeps
                // USB hints flowing.
                RemoveWin32Hook();
            }
        }

        void WindowSourceInitialized(Object sender, EventArgs e)
        {
            AddWin32MessageHook();
        }

        /// <summary>
        /// Handles startup or forwarded arguments: while a run chart or signals chart is showing it
        /// only plays a warning sound; otherwise the first argument is imported as a file if it
        /// exists, and with no arguments the landing page is shown.
        /// </summary>
        public void ProcessApplicationArguments(string[] args)
        {
            try
            {
                if (NavigationManager.CurrentContentIsRunChart || NavigationManager.CurrentContentIsSignalsChart)
                {
                    SystemSounds.Exclamation.Play();
                }
                else
                {
                    if (args.Length > 0)
                    {
                        // Only the first argument is used; any further arguments are ignored.
                        string fileName = args[0];
                        if (File.Exists(fileName))
                        {
                            Importer i = new Importer(Global.Serialization, Global.UserProfileManager.CurrentProfile.Config, Global.FileSystem);
                            i.ImportObject(fileName);
                        }
                        else
                        {
                            NavigationManager.ShowError(I18n.tr("cpsproi18n_window__could_not_open") + fileName, I18n.tr(""), MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        NavigationManager.ShowLandingPage();
                    }
                }
                
            }
            catch (Exception ex)
            {
                // Any exception from the import or navigation is shown to the user with its
                // message rather than propagated.
                NavigationManager.ShowError(I18n.tr("cpsproi18n_window__error_opening_file") + ex.Message, I18n.tr(""), MessageBoxImage.Error);
            }
        }

        public bool EnableHardwareAcceleration
        {
            get
            {
                return (bool)GetValue(EnableHardwareAccelerationProperty);
            }
            set
            {
                SetValue(EnableHardwareAccelerationProperty, value);
            }
        }

        /// <summary>
        /// Switches the window's render target between default rendering and software-only
        /// rendering; it relies on the window already having a presentation source with an
        /// HwndTarget.
        /// </summary>
        private static void EnableHardwareAccelerationPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PresentationSource source = PresentationSource.FromDependencyObject(o);
            HwndTarget hwndTarget = source.CompositionTarget as HwndTarget;
            hwndTarget.RenderMode = ((bool)e.NewValue) ? RenderMode.Default : RenderMode.SoftwareOnly;
        }

        private void NavigationWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Tracks whether the left button is down anywhere in the window, using preview events
            // so the flag is set before child controls handle the press.
            Global.IsWindowLeftMouseDown = true;
        }

        private void NavigationWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Global.IsWindowLeftMouseDown = false;
        }

        /// <summary>
        /// Records the device's last reported firmware info and serial number under keys built from
        /// its device type, using an empty string and "--" when they are missing, then acts only if
        /// the device is the active one.
        /// </summary>
        private void HandleDeviceStatsUpdated(RecordingDevice device)
        {
            string versionInfo = device.ReportedFirmwareInfo?.ToString() ?? "";
            string serialNumber = device.ReportedSerialNumber ?? "--";
            ApplicationRunningInformation.Instance.Set($"Last Reported {device.DeviceType} Firmware Info", versionInfo);
            ApplicationRunningInformation.Instance.Set($"Last Reported {device.DeviceType} S/N", serialNumber);

            if(device.IsActiveDevice)
            {
                if(device.IsAvailable)
                {
                    // The too-old prompt needs every check below to pass: the device supports
                    // updates, reports firmware info, is not an engineering build, reports a
                    // version older than the latest available, and the user has not yet answered
                    // the prompt.
                    var mostRecentFirmwareVersion = device.MostRecentFirmwareVersionAvailable;
                    if (device.SupportsFirmwareUpdate)
                    {
                        if (device.ReportedFirmwareInfo != null)
                        {
                            if (!device.ReportedFirmwareInfo.IsEngineeringBuild)
                            {
                                if (device.ReportedFirmwareInfo.Version < mostRecentFirmwareVersion)
                                {
                                    if (!m_hasPromptedUserToUpdateFirmware)
                                    {
                                        ShowInstrumentTooOldWarning(device.ReportedFirmwareInfo);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // An active device that is not available makes the active subject's
                    // calibration data invalid; any exception from this is swallowed.
                    try
                    {
                        if (SubjectProvider.ActiveSubject != null)
                        {
                            SubjectProvider.ActiveSubject.CalibrationDataIsValid = false;
                        }
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Builds an error-style modal with the reported version formatted into the localised
        /// message and routes its accept and cancel results to the handlers below; any exception
        /// while showing it is swallowed.
        /// </summary>
        private void ShowInstrumentTooOldWarning(Prinonia.Polygraph.InstrumentFirmwareInfo instrumentFirmwareInfo)
        {
            try
            {
                var message = String.Format(I18n.tr("cpsproi18n_instrumnet_fw_ver_too_old_message"), instrumentFirmwareInfo.Version);
                var modalContent = new ModalDialogErrorMessage();
                modalContent.Message = message;

                var mDelegate = new ModalDialogDelegate(
                    I18n.tr("cpsproi18n_instrumnet_fw_ver_too_old_title"),
                    DeviceTooOldDialog_CompleteAccept,
                    DeviceTooOldDialog_CompleteCancel
                );

                NavigationManager.ShowModalDialog(modalContent, mDelegate);
            }
            catch { }
        }

        private void DeviceTooOldDialog_CompleteAccept(object sender, RoutedEventArgs e)
        {
            ((ModalDialog)sender).CompleteAccept -= DeviceTooOldDialog_CompleteAccept;
            // Accepting marks the prompt as answered and then runs the user command to update
            // firmware.
            m_hasPromptedUserToUpdateFirmware = true;
            CPSProUI.Commands.Users.User.UpdateFirmware.Execute(null);
        }

        private void DeviceTooOldDialog_CompleteCancel(object sender, RoutedEventArgs e)
        {
            ((ModalDialog)sender).CompleteAccept -= DeviceTooOldDialog_CompleteCancel;
            m_hasPromptedUserToUpdateFirmware = true;
        }


        public IComparable TargetFriendlyID
        {
            get
            {
                // Fixed identifier this window reports as a weak-event target.
                return @"TheCPSWindow";
            }
        }

        /// <summary>
        /// Only the device-stats event is handled, and only when its real source is a
        /// RecordingDevice; other events or sources are ignored.
        /// </summary>
        public void WeakEventNotification(
            IWeakEventSource weakSource,
            string eventName,
            DNQ.Events.WeakEventArgs args)
        {
            if (eventName == PolygraphDeviceService.DeviceStatsUpdatedEvent)
            {
                var device = args.RealSource as RecordingDevice;
                if (device != null)
                {
                    HandleDeviceStatsUpdated(device);
                }
            }
        }

        private void AddWin32MessageHook()
        {
            // Needs the HWND, which is why this is called from SourceInitialized; if no HwndSource
            // is found the hook is skipped and only a log message is written.
            var handle = new WindowInteropHelper(this).Handle;
            _win32WindowSource = HwndSource.FromHwnd(handle);
            if (_win32WindowSource != null)
            {
                _win32WindowSource.AddHook(WndProc);
            }
            else
            {
                Log.LogMessage("Unable to add a Win32 hook for USB events to the application window because no HWND handle was available for the application window.");
            }
        }

        /// <summary>
        /// Any device-change message whose wParam is the device-nodes-changed code triggers a USB
        /// hint; returning zero without setting handled lets every message continue to normal
        /// processing.
        /// </summary>
        static IntPtr WndProc(IntPtr hWnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DEVICECHANGE && (int)wParam == DBT_DEVNODESCHANGED)
            {
                Global.PolygraphDeviceService.HintUSBEvent();
            }
            return IntPtr.Zero;
        }

        private void RemoveWin32Hook()
        {
            try
            {
                if (_win32WindowSource != null)
                {
                    // Errors while removing the hook are logged and not rethrown, so they cannot
                    // stop the close.
                    _win32WindowSource.RemoveHook(WndProc);
                }
            }
            catch (Exception ex)
            {
                Log.LogError("An error occured while trying to remove the Win32 hook for USB events from the application window", ex);
            }
        }

        #region USB events

        // https://support.microsoft.com/en-us/kb/319947
        static int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// Device-change message and event codes compared by WndProc.
        /// </summary>
        static int DBT_DEVNODESCHANGED = 0x0007;

        #endregion USB events


    }
}
