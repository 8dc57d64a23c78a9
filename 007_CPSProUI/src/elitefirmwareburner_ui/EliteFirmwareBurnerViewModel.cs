/*
 * View model for the firmware burner window, with a simple text logger. GetDeviceFirmwareInfo
 * fills the current-version properties from the device, and SelectFirmwareBundle loads a bundle
 * file and fills the new-version properties. BurnFirmware needs both a device and a loaded bundle.
 * It builds a fresh StateMachine wired to ExecuteHasFinished, runs it, and then unhooks the
 * handler; progress events update ProgressValue and StepInfo for binding. Every property setter
 * raises PropertyChanged. UILogger gathers every logged line into one growing string that the
 * window can bind to.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Prinonia.Core.Firmware;
using Prinonia.Polygraph;
using Prinonia.Polygraph.States;

using CPSProUI.i18n;

namespace elitefirmwareburner_ui
{
    public class EliteFirmwareBurnerViewModel : IEliteFirmwareBurnerViewModel, INotifyPropertyChanged
    {
        private StateMachine m_stateMachine;
        
        /// <summary>
        /// Null until SelectFirmwareBundle runs; BurnFirmware only logs a message while it is null.
        /// </summary>
        private FirmwareBundle m_firmwareBundle;

        private string _selectedFileName;
        private string _currentFirmwareVersion;
        private Version _currentMainVersion;
        private Version _currentDisplayVersion;
        private string _newFirmwareVersion;
        private Version _newMainVersion;
        private Version _newDisplayVersion;
        private double _progressValue;
        private ILogger _logger;
        private string _stepInfo;

        /// <summary>
        /// SelectedDevice can only be set here, so the device is fixed for the life of the view
        /// model.
        /// </summary>
        public EliteFirmwareBurnerViewModel(ICPSEliteInstrument polygraphDevice, ILogger logger)
        {
            SelectedDevice = polygraphDevice;
            Logger = logger;
        }

        public void SelectFirmwareBundle(string firmwareBundleFile)
        {
            // Exceptions from OpenRead or Load propagate to the caller, and in that case the
            // version properties are left unchanged.
            using (var fileStream = File.OpenRead(firmwareBundleFile))
            {
                var firmwareBundle = FirmwareBundle.Load(fileStream);
                SelectFirmwareBundle(firmwareBundle, firmwareBundleFile);
            }
        }

        public void SelectFirmwareBundle(FirmwareBundle firmwareBundle, string firmwareBundleFile)
        {
            Logger.Log(LogLevel.Info, "EliteFirmwareBurnerViewModel", $"Selected File Path={firmwareBundleFile}");

            SelectedFileName = firmwareBundleFile;

            m_firmwareBundle = firmwareBundle;

            // A bundle major version of zero or less is shown as an engineering build tagged with
            // its UTC date in the current culture's short form, for example 0.0.0 gives
            // "engineering-build-" plus the date. Version 2.1.3 is shown as "2.1.3".
            NewFirmwareVersion = m_firmwareBundle.Metadata.Version.Major <= 0
                ? $"engineering-build-{m_firmwareBundle.Metadata.Date.UtcDateTime.Date.ToShortDateString()}"
                : m_firmwareBundle.Metadata.Version.ToString();
            // A bundle without main or display firmware shows a null version rather than throwing.
            NewMainVersion = m_firmwareBundle.MainFirmware == null
                ? null
                : m_firmwareBundle.MainFirmware.Metadata.Version;

            NewDisplayVersion = m_firmwareBundle.DisplayFirmware == null
                ? null
                : m_firmwareBundle.DisplayFirmware.Metadata.Version;
        }

        /// <summary>
        /// Only the display query sits inside the try; a failure in the main query is not caught in
        /// this method.
        /// </summary>
        public async void GetDeviceFirmwareInfo()
        {
            // Devices that do not implement ICanBurnFirmware leave every current-version property
            // unset.
            if (SelectedDevice is ICanBurnFirmware eliteDevice)
            {
                var mainFirmware = await eliteDevice.GetFirmwareInfo(VASTRemote.Communication.CommandTarget.Remote);

                CurrentMainVersion = mainFirmware.Version;
                // Unlike NewFirmwareVersion, the engineering text here has no date.
                CurrentFirmwareVersion = mainFirmware.BundleVersion.Major > 0 ? mainFirmware.BundleVersion.ToString() : "engineering-build";

                try
                {
                    // If the delay or the display query fails, CurrentDisplayVersion keeps its old
                    // value while the main values are already set.
                    await Task.Delay(TimeSpan.FromMilliseconds(50));

                    var displayFirmware = await eliteDevice.GetFirmwareInfo(VASTRemote.Communication.CommandTarget.Display);

                    CurrentDisplayVersion = displayFirmware.Version;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Any exception, including from StartMachine, is caught and logged at Info level, so
        /// callers never see a failure.
        /// </summary>
        public async void BurnFirmware()
        {
            try
            {
                if (SelectedDevice != null && m_firmwareBundle != null)
                {
                    Logger.Log(LogLevel.Info, "EliteFirmwareBurnerModel", "Setting up Firmware Burning Process...");
                    // A new machine is built on each call, and it subscribes ExecuteHasFinished.
                    m_stateMachine = SetUpStateMachine(m_firmwareBundle);

                    Logger.Log(LogLevel.Info, "EliteFirmwareBurnerModel", "Starting Firmware Burning Process...");
                    await m_stateMachine.StartMachine();
                    // Runs only after StartMachine completes, pairing with the subscription in
                    // SetUpStateMachine so the finished machine no longer calls into this view
                    // model.
                    m_stateMachine.ExecuteFinishedEvent -= ExecuteHasFinished;
                }
                else if (SelectedDevice == null)
                {
                    Logger.Log(LogLevel.Info, "EliteFirmwareBurnerModel", "Failed to find Elite Device, please contact support...");
                }
                else
                {
                    Logger.Log(LogLevel.Info, "EliteFirmwareBurnerModel", "No firmware bundle selected");
                }
                
                // Logged in all three branches, including those that never started a burn.
                Logger.Log(LogLevel.Info, "EliteFirmwareBurnerModel", "Stopping Firmware Burning Process...");
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Info, "EliteFirmwareBurnerViewModel", "Critical Failure Burning Software!");
                Logger.Log(LogLevel.Info, "EliteFirmwareBurnerViewModel", ex.Message);
            }
        }

        /// <summary>
        /// Progress handler from the state machine. The value passes through an int cast before
        /// being stored in the double ProgressValue, so it only ever holds whole numbers.
        /// </summary>
        public void ExecuteHasFinished(object sender, ExecuteFinishedEventArgs e)
        {
            ProgressValue = (int)e.FinishedValue;
            StepInfo = e.StepInfo;
            Logger.Log(LogLevel.Info, "EliteFirmwareBurnerModel", $"ProgressValue = {ProgressValue}");
        }

        /// <summary>
        /// This and the following setters raise PropertyChanged on every assignment, even when the
        /// value is unchanged.
        /// </summary>
        public string SelectedFileName
        {
            get => _selectedFileName;
            set
            {
                _selectedFileName = value;
                NotifyPropertyChanged("SelectedFileName");
            }
        }

        public string CurrentFirmwareVersion
        {
            get => _currentFirmwareVersion;
            set
            {
                _currentFirmwareVersion = value;
                NotifyPropertyChanged("CurrentFirmwareVersion");
            }
        }

        public Version CurrentMainVersion
        {
            get => _currentMainVersion;
            set
            {
                _currentMainVersion = value;
                NotifyPropertyChanged("CurrentMainVersion");
            }
        }

        public Version CurrentDisplayVersion
        {
            get => _currentDisplayVersion;
            set
            {
                _currentDisplayVersion = value;
                NotifyPropertyChanged("CurrentDisplayVersion");
            }
        }

        public string NewFirmwareVersion
        {
            get => _newFirmwareVersion;
            set
            {
                _newFirmwareVersion = value;
                NotifyPropertyChanged("NewFirmwareVersion");
            }
        }

        public Version NewMainVersion
        {
            get => _newMainVersion;
            set
            {
                _newMainVersion = value;
                NotifyPropertyChanged("NewMainVersion");
            }
        }

        public Version NewDisplayVersion
        {
            get => _newDisplayVersion;
            set
            {
                _newDisplayVersion = value;
                NotifyPropertyChanged("NewDisplayVersion");
            }
        }

        public double ProgressValue
        {
            get => _progressValue;
            set
            {
                _progressValue = value;
                NotifyPropertyChanged("ProgressValue");
            }
        }

        public ICPSEliteInstrument SelectedDevice { get; private set; }

        /// <summary>
        /// Used by every method here without a null check, so it must be set before selecting or
        /// burning.
        /// </summary>
        public ILogger Logger
        {
            get => _logger;
            set
            {
                _logger = value;
                NotifyPropertyChanged("Logger");
            }
        }

        public string StepInfo
        {
            get => _stepInfo;
            set
            {
                _stepInfo = value;
                NotifyPropertyChanged("StepInfo");
            }
        }

        /// <summary>
        /// Builds a machine from the bundle's parts and the selected device, resolving every
        /// localized status text at this moment. ScreenAssets is copied into a new list, so later
        /// changes to the bundle's collection do not affect this machine. If SelectedDevice does
        /// not implement ICanBurnFirmware, BurnableDevice is null.
        /// </summary>
        private StateMachine SetUpStateMachine(FirmwareBundle firmwareBundle)
        {
            var stateMachine = new StateMachine
            {
                Logger = Logger,
                DisplayFirmware = firmwareBundle.DisplayFirmware,
                MainFirmware = firmwareBundle.MainFirmware,
                ScreenAssets = firmwareBundle.ScreenAssets != null ? new System.Collections.Generic.List<ScreenAssetFile>(firmwareBundle.ScreenAssets) : null,
                StateProvider = new StateProvider
                {
                    BurnableDevice = SelectedDevice as ICanBurnFirmware,
                    Logger = Logger
                },
                ConnectingText = I18n.tr("cpsproi18n_statemachine__connecting"),
                EnteringBootloaderText = I18n.tr("cpsproi18n_statemachine__entering_bootloader"),
                UpdatingDisplayFirmwareText = I18n.tr("cpsproi18n_statemachine__updating_display_firmware"),
                UpdatingMainFirmwareText = I18n.tr("cpsproi18n_statemachine__updating_main_firmware"),
                UpdatingUIText = I18n.tr("cpsproi18n_statemachine__updating_ui"),
                PleaseWaitText = I18n.tr("cpsproi18n_statemachine__please_wait"),
                FirmwareUpdateFailedText = I18n.tr("cpsproi18n_statemachine__firmware_update_failed"),
                FirmwareUpdateFinishedText = I18n.tr("cpsproi18n_statemachine__firmware_update_finished"),
                DeviceDisconnectedMessage = I18n.tr("cpsproi18n_statemachine__device_disconnected")
            };

            stateMachine.ExecuteFinishedEvent += ExecuteHasFinished;

            return stateMachine;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }

    /// <summary>
    /// Logger that ignores levels and appends each message as "source: message" plus CRLF into one
    /// text exposed as LogString.
    /// </summary>
    public class UILogger : ILogger, INotifyPropertyChanged
    {
        private StringBuilder _logBuilder = new StringBuilder();
        private NLog.ILogger logger = null;
        private string _logString;

        public UILogger()
        {
        }

        public bool CanDebug()
        {
            // Always true, so debug messages are never filtered.
            return true;
        }

        public void Debug(string source, string message)
        {
            _logBuilder.Append($"{source}: {message}\r\n");
            // Rebuilds the whole string on every call, so LogString always holds every line logged
            // so far and grows without limit.
            LogString = _logBuilder.ToString();
        }

        public void Log(int level, string source, string message)
        {
            _logBuilder.Append($"{source}: {message}\r\n");
            LogString = _logBuilder.ToString();
        }

        public void LogException(int level, string source, string message, Exception exception)
        {
            // Only source and message are written; the level and the exception object are not
            // added to the text.
            _logBuilder.Append($"{source}: {message}\r\n");
            LogString = _logBuilder.ToString();
        }

        public string LogString
        {
            get => _logString;
            set
            {
                _logString = value;
                NotifyPropertyChanged("LogString");
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        
        private void NotifyPropertyChanged(String property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
