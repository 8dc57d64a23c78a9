/*
 * Drives a firmware update as a loop of states: it connects to the remote, then for each firmware
 * that is set it enters boot mode, writes the firmware and exits boot mode, and it finally loads
 * screen assets. Each state comes from StateProvider and is awaited, and its result picks the next
 * state. A StateFailed result runs the same state again until the retry count runs out. When both
 * firmwares are set, main firmware is written before display firmware. Progress reported by each
 * state is scaled into one 0–100 value and raised through ExecuteFinishedEvent, while a timer
 * polls the device connection during each pass.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinonia.Core.Firmware;
using VASTRemote.Communication;
using System.Timers;

namespace Prinonia.Polygraph.States
{
    public class StateMachine : IStateMachine
    {
        /// <summary>
        /// Counts consecutive StateFailed results for the current state; every success case resets
        /// it to 0 and it is compared against MAXATTEMPTS.
        /// </summary>
        private int _attempts;
        /// <summary>
        /// Set to 3 at the start of each run, so a failing state is re-run three times and the
        /// fourth consecutive failure ends the run.
        /// </summary>
        private int MAXATTEMPTS;
        /// <summary>
        /// Raised for every progress update, not only at the end; it carries the clamped percentage
        /// and the current step text.
        /// </summary>
        public event EventHandler<ExecuteFinishedEventArgs> ExecuteFinishedEvent;

        public string ConnectingText { get; set; } = "Connecting";
        public string EnteringBootloaderText { get; set; } = "Entering Bootloader";
        public string UpdatingDisplayFirmwareText { get; set; } = "Updating Display Firmware";
        public string UpdatingMainFirmwareText { get; set; } = "Updating Main Firmware";
        public string UpdatingUIText { get; set; } = "Updating UI";
        public string PleaseWaitText { get; set; } = "Please wait..";
        public string FirmwareUpdateFailedText { get; set; } = "Firmware Update Failed";
        public string FirmwareUpdateFinishedText { get; set; } = "Firmware Update Finished";
        public string DeviceDisconnectedMessage { get; set; } = "Device is Disconnected: Please restart the software and begin the burning process again";

        public int StateIndex { get; set; }
        public ILogger Logger { get; set; }
        public IStateProvider StateProvider { get; set; }

        public FirmwareFile MainFirmware { get; set; }
        public FirmwareFile DisplayFirmware { get; set; }
        public List<ScreenAssetFile> ScreenAssets { get; set; }

        private CommandTarget _currentTarget;
        private IState _currentState;
        /// <summary>
        /// Set when retries run out or when the disconnect timer sees the device gone; it ends the
        /// loop and becomes the return value.
        /// </summary>
        private bool _hasFailed = false;

        private int _finishedSteps = 0;
        /// <summary>
        /// Number of requested work items (display firmware, main firmware, screen assets), from 0
        /// to 3, used as the divisor for overall progress.
        /// </summary>
        private int _maxSteps = 0;
        /// <summary>
        /// One-based index of the step in progress, raised when a firmware write or asset load
        /// begins; it stays 0 while connecting and entering boot mode.
        /// </summary>
        private int _currentStep = 0;
        /// <summary>
        /// Last reported percentage, together with _currentStepName, kept so the one-argument
        /// OnProgress overloads can resend the other half.
        /// </summary>
        private double _progressValue = 0;
        private string _currentStepName;
        private System.Timers.Timer _detectDisconnects;

        /// <summary>
        /// Resets all run state first, so it can be called again on the same instance; it returns
        /// only after the final 100% progress event.
        /// </summary>
        public async Task<bool> StartMachine()
        {
            // initialize the state 
            StateIndex = 0;
            _attempts = 0;
            MAXATTEMPTS = 3;
            _hasFailed = false;
            _maxSteps = 0;
            _currentStep = 0;

            // Display is chosen first and is overwritten by Remote when main firmware exists, so
            // the remote is updated first and the display second.
            if (DisplayFirmware != null)
            {
                _maxSteps++;

                _currentTarget = CommandTarget.Display;
            }

            if (MainFirmware != null)
            {
                _maxSteps++;

                _currentTarget = CommandTarget.Remote;
            }

            // A non-null asset list counts as a step even if it is empty.
            if (ScreenAssets != null)
            {
                _maxSteps++;
            }

            var writeFinished = false;
            if (_maxSteps > 0)
            {
                Logger.Log(LogLevel.Debug, "StateMachine", "Starting Connecting...");
               
                OnProgress(5, ConnectingText);
                // The connection always targets the remote, whichever firmware is selected.
                _currentState = StateProvider.GetConnectToDeviceState(CommandTarget.Remote);
            }
            else
            {
                // There's nothing to do
                writeFinished = true;
            }

            // while loop for the state machine
            while (!writeFinished && !_hasFailed)
            {
                // create detect disconnects timer
                // this time looks for disconnects on the burnable device
                _detectDisconnects = new System.Timers.Timer();
                // A fresh 5-second auto-repeating timer is made for each pass and disposed at the
                // end of it. It fires on a thread-pool thread while the state executes.
                _detectDisconnects.Elapsed += DetectDisconnects_Elapsed;
                _detectDisconnects.Interval = 5000;
                _detectDisconnects.AutoReset = true;
                _detectDisconnects.Start();

                // The handler is attached only for this Execute call and removed in finally, so a
                // state object re-run after a failure never collects duplicate handlers, even when
                // Execute throws.
                _currentState.StateProgressEvent +=  StateProgressEvent;
                StateExecuteResultEnum currentStateResult;
                try
                {
                    currentStateResult = await _currentState.Execute();
                }
                finally
                {
                    _currentState.StateProgressEvent -= StateProgressEvent;
                }
               
                // A result with no case here leaves _currentState unchanged, so the same state
                // runs again on the next pass.
                switch (currentStateResult)
                {
                    case StateExecuteResultEnum.ConnectSuccess:
                        _attempts = 0;
                        Logger.Log(LogLevel.Debug, "StateMachine", "Connection Success!");
                       
                        // With no firmware set, the run goes straight from connecting to asset
                        // loading, and _currentStep becomes 1.
                        if (MainFirmware != null || DisplayFirmware != null)
                        {
                            //staet to boot leader
                            Logger.Log(LogLevel.Debug, "StateMachine", "Get Enter Boot Mode State");
                            OnProgress($"Updating {((_currentTarget == CommandTarget.Display) ? UpdatingDisplayFirmwareText : UpdatingMainFirmwareText)}");

                            _currentState = StateProvider.GetEnterBootModeState(_currentTarget);
                        }
                        else
                        {
                            //set to load the assets.
                            Logger.Log(LogLevel.Debug, "StateMachine", "Get Load Assets State");

                            _currentStep++;
                            OnProgress($"Updating UI");

                            _currentState = StateProvider.GetLoadAssetsState(_currentTarget, ScreenAssets);
                        }

                        break;
                    case StateExecuteResultEnum.EnterBootloaderSuccess:
                        //set to load image state
                        Logger.Log(LogLevel.Debug, "StateMachine", "Enter Boot loader Success");
                        _attempts = 0;
                       
                        // Picks the firmware that matches the target. When both firmwares are set,
                        // _currentStep becomes 1 for the first write and 2 for the second.
                        if (_currentTarget == CommandTarget.Display)
                        {
                            _currentStep++;
                            OnProgress(UpdatingDisplayFirmwareText);
                            _currentState = StateProvider.GetWriteFirmwareState(_currentTarget, DisplayFirmware);
                        }
                        else if (_currentTarget == CommandTarget.Remote)
                        {
                            _currentStep++;
                            OnProgress(UpdatingMainFirmwareText);
                            _currentState = StateProvider.GetWriteFirmwareState(_currentTarget, MainFirmware);
                        }

                        break;
                    case StateExecuteResultEnum.ExitBootLoaderSuccess:
                        //set to send an update needed command to the device
                        Logger.Log(LogLevel.Debug, "StateMachine", "Exit Boot Loader Success");
                        _attempts = 0;
                        if (_hasFailed)
                        {
                            Logger.Log(LogLevel.Debug, "StateMachine", "State machine has failed. Aborting..");
                            writeFinished = true;
                        }
                        else
                        {
                            // After main firmware, the target switches to the display if display
                            // firmware is set. Otherwise both remote-only and display-only runs
                            // end in asset loading on the current target.
                            if (_currentTarget == CommandTarget.Remote && DisplayFirmware != null)
                            {
                                _currentTarget = CommandTarget.Display;
                                Logger.Log(LogLevel.Debug, "StateMachine", "Get Enter Boot Mode State for Display");

                                OnProgress("Updating Display Firmware");
                                _currentState = StateProvider.GetEnterBootModeState(_currentTarget);
                            }
                            else
                            {
                                Logger.Log(LogLevel.Debug, "StateMachine", "Get Load Assets State");

                                _currentStep++;
                                OnProgress(UpdatingUIText);
                                _currentState = StateProvider.GetLoadAssetsState(_currentTarget, ScreenAssets);
                            }
                        }

                        break;
                    case StateExecuteResultEnum.WriteFirmwareSuccess:
                        //set to exit bootloader
                        Logger.Log(LogLevel.Debug, "StateMachine", "Write Firmware Success");
                        _attempts = 0;
                        OnProgress(PleaseWaitText);
                        // Each successful write is followed by leaving boot mode on the same
                        // target.
                        _currentState = StateProvider.GetExitBootModeState(_currentTarget);

                        break;
                    case StateExecuteResultEnum.LoadAssetsSuccess:
                        //set to cleanup
                        Logger.Log(LogLevel.Debug, "StateMachine", "Load Assets Success");
                        writeFinished = true;

                        break;
                    case StateExecuteResultEnum.StateFailed:
                        Logger.Log(LogLevel.Debug, "StateMachine", "State Failed...");
                        // If a failure was already flagged, the state is replaced with leaving
                        // boot mode on the current target before the retry count is checked.
                        if (_hasFailed)
                        {
                            _currentState = StateProvider.GetExitBootModeState(_currentTarget);
                        }

                        // stop
                        _attempts++;
                        // Counts 1 to 3 keep retrying the same state object; count 4 stops the
                        // loop and marks the run as failed.
                        if (_attempts > MAXATTEMPTS)
                        {
                            // break the attempt loop
                            writeFinished = true;
                            _hasFailed = true;
                        }
                        
                        break;
                }

                // The handler is detached before Dispose, so the next pass's timer is the only one
                // subscribed.
                _detectDisconnects.Elapsed -= DetectDisconnects_Elapsed;
                _detectDisconnects.Dispose();
            }

            // The return value is true on failure, not on success. It is false when there was
            // nothing to do, and true when the run ended because attempts ran out.
            OnProgress(100, _hasFailed ? FirmwareUpdateFailedText : FirmwareUpdateFinishedText);

            return _hasFailed;
        }

        /// <summary>
        /// Runs on a timer thread. If the current state's device reports a disconnect and no
        /// failure is recorded yet, it shows a blocking message box and then sets the flag. The
        /// main loop sees the flag only after the running state returns.
        /// </summary>
        private void DetectDisconnects_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!_currentState.BurnableDevice.IsConnected && !_hasFailed)
            {
                MessageBox.Show(DeviceDisconnectedMessage);
                _hasFailed = true;
                return;
            }
        }

        private void StateProgressEvent(object sender, StateProgressEventArgs e)
        {
            // The state's fraction is clamped to 0–1 and placed inside the current step's slice.
            // For example, with three steps, writing main firmware (_currentStep 1) at 0.5 gives
            // (1 + 0.5 − 1) / 3 ≈ 0.167, reported as 5 + 95 × 0.167 ≈ 20.8%.
            var progressPerStep = Math.Max(0.0, Math.Min(1.0, e.Progress));
            var finalVal = ((this._currentStep + progressPerStep - 1.0) / _maxSteps);

            // the state could have multiple steps within it.. for example,
            // when updating the the device it will attempt to load the firmware
            // which will have the validation AND reboot process as steps, as well

            // Note: we have the 5 because we do 5% starting off. Then, we calculate
            // how much progress we have total by adding the initial 5% then multiply
            // the results of the steps by 95%.
            if (e.StateProgressInfo != null)
            {
                OnProgress(5 + 95 * (finalVal), e.StateProgressInfo);
            }
            else
            {
                OnProgress(5 + 95 * (finalVal));
            }
        }

        /// <summary>
        /// Stores the value and text, then raises ExecuteFinishedEvent with the value clamped to
        /// 0–100, so any result of the step formula below 0 or above 100 is reported as 0 or 100.
        /// </summary>
        private void OnProgress(double progressValue, string stepName)
        {
            this._progressValue = progressValue;
            this._currentStepName = stepName;

            this.ExecuteFinishedEvent?.Invoke(this, new ExecuteFinishedEventArgs()
            {
                FinishedValue = Math.Max(0.0, Math.Min(100, _progressValue)),
                StepInfo = _currentStepName
            });
        }

        /// <summary>
        /// Keeps the last step text and changes only the percentage.
        /// </summary>
        private void OnProgress(double progressValue)
        {
            OnProgress(progressValue, this._currentStepName);
        }

        /// <summary>
        /// Keeps the last percentage and changes only the step text.
        /// </summary>
        private void OnProgress(string stepName)
        {
            OnProgress(this._progressValue, stepName);
        }
    }
}
