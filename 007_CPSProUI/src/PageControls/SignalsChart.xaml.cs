/*
 * Runs a live polygraph chart session inside the main window. On load it shows the raw-recording
 * and zoom tools only when a config flag allows them, and hides the menu, status bar and toolbar.
 * It then either asks for function-check channel settings in a modal dialog or starts at once.
 * Starting acquires and connects the active device, checks its firmware, creates a recorder once
 * and calibrates it. The public On… callbacks marshal onto the UI thread and update both the
 * on-screen chart and a screen model, which a 333 ms timer renders to the instrument's own
 * display. Unload stops that timer, sends the display to a splash screen, releases the device
 * under the same key used to acquire it, and unhooks handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Elite.UserInterface;
using Prinonia.Polygraph.UserInterface;
using UEHandling;
using CPSProUI.ChartController;
using WpfChart;
using Log = CPSProUI.Log;
using CPSCore.CPS;
using CPSProUI.Providers;
using CPSProUI.Commands;
using CPSProUI.Controls;
using CPSProUI.Commands.Users;
using CPSProUI.DialogControls;
using CPSProUI.ChartController.Wpf;
using CPSProUI.i18n;
using Prinonia.Controls;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using CPSProUI.Services;
using System.Threading;

namespace CPSProUI.PageControls
{
	/// <summary>
	/// Interaction logic for SignalsChart.xaml
	/// </summary>
	public partial class SignalsChart : UserControl, IChartRecordingProvider
	{
		/// <summary>
		/// Supplies the current profile's Config. It is read for normal recorder options and the
		/// no-device exit flag, and written when the activity monitor area is reset.
		/// </summary>
		private readonly UserProfileManager _profileManager;
		private readonly IPolygraphDeviceService _polygraphDeviceService;
		/// <summary>
		/// Starts at 40 and is replaced by the DeviceFrequency from calibration data. It is the
		/// rate handed to a raw data recorder when one is attached.
		/// </summary>
		private double m_observedDeviceFrequency = 40;

		/// <summary>
		/// Stamped with local time each time recording starts.
		/// </summary>
		private DateTime m_examStartTime;
		/// <summary>
		/// Created on the first StartChart and reused afterwards. The stop, raw-recording and
		/// calibration-ended handlers call it directly.
		/// </summary>
		private ChartRecorderBase m_recorder;
		/// <summary>
		/// Last selection reported by the primary chart, or null. It is passed to the channel
		/// debugger when that window opens.
		/// </summary>
		private ChartSelection m_currentSelection;
		/// <summary>
		/// Chosen on load from the UI context. It picks the recorder factory and forces fixed
		/// respiration and EDA values when calibration ends.
		/// </summary>
		private bool m_isFnCheckChart = false;
		private List<FnCheckChannelSetting> m_fnCheckChannelSettings;
		private PolygraphDevice m_polygraphDevice;
		private IPolygraphInstrumentDisplay m_polygraphInstrumentDisplay;
		private IPolygraphInstrumentUserInterface m_polygraphMainScreen;
		/// <summary>
		/// Null whenever stopped, so StopInstrumentDisplayRenderTimer can be called any number of
		/// times.
		/// </summary>
		private DispatcherTimer m_instrumentDisplayRenderTimer;
		/// <summary>
		/// Cached by GetTheAttachedWindow after the first non-null lookup.
		/// </summary>
		private Window m_theAttachedWindow;
		private ChartRecorderOptions m_chartRecorderOptions;
		/// <summary>
		/// Null until Ctrl+D opens the window. The window's Closed handler resets it to null.
		/// </summary>
		private ChannelDebuggerWindow _channelDebuggerInstance;
		/// <summary>
		/// Non-null while a raw recorder is attached. The attach button uses it to refuse a second
		/// attach.
		/// </summary>
		private RawDataRecorder m_rawChartDataRecorder;

		/// <summary>
		/// Constructor
		/// </summary>
		public SignalsChart(UserProfileManager profileManager, IPolygraphDeviceService polygraphDeviceService)
		{
			this._profileManager = profileManager;
			this._polygraphDeviceService = polygraphDeviceService;
			this.InitializeComponent();
			this.m_currentSelection = null;

			// Subscribed after InitializeComponent, because theChartControl only exists once the
			// XAML has been built.
			this.theChartControl.PrimaryChartControl.SelectionChanged += PrimaryChartControl_SelectionChanged;
		}

		/// <summary>
		/// The sender is taken as the selection, or null if it is not a ChartSelection. The
		/// debugger is only synced when open: a live selection shows its channel, while a Disposed
		/// change or other event args clears both the field and the debugger. With no debugger
		/// open, the sender is stored as-is.
		/// </summary>
		private void PrimaryChartControl_SelectionChanged(object sender, EventArgs e)
		{
			this.m_currentSelection = sender as ChartSelection;


			var selectionArgs = e as WpfChart.ChartSelectionEventArgs;
			if (this._channelDebuggerInstance != null)
			{
				if (this.m_currentSelection != null && selectionArgs != null && selectionArgs.ChangeType != WpfChart.ChartSelectionChangeType.Disposed)
				{
					this._channelDebuggerInstance.SetChannelCanvas(this.m_currentSelection.Channel);
				}
				else
				{
					this.m_currentSelection = null;
					this._channelDebuggerInstance.SetChannelCanvas(null);
				}
			}

		}
		/// <summary>
		/// Returns the cached window or looks it up. Before the control is placed in a window the
		/// lookup yields null, nothing is cached, and the next call tries again.
		/// </summary>
		public Window GetTheAttachedWindow()
		{
			if (m_theAttachedWindow == null)
			{
				m_theAttachedWindow = Window.GetWindow(this);
			}
			return m_theAttachedWindow;
		}

		private void theSignalsChart_Loaded(object sender, RoutedEventArgs e)
		{
			// Everything starts hidden, so the raw-recording and zoom controls only appear when
			// the flag below is true.
			this.btnStopRecording.Visibility = Visibility.Hidden;
			this.btnAttachRecorder.Visibility = Visibility.Hidden;
			this.btnDetachRecorder.Visibility = Visibility.Hidden;
			this.txtChartZoomLevel.Visibility = Visibility.Hidden;
			this.btnSetChartZoom.Visibility = Visibility.Hidden;

			try
			{
				// The node value is cast straight to bool. A missing node leaves the tools hidden.
				// A non-bool value throws, is logged, and also leaves them hidden.
				var allowRawRecording = ActiveConfigProvider.Instance.GetNode("ui-flags.allow-raw-data-recording");
				if (allowRawRecording != null && (bool)allowRawRecording.Value)
				{
					this.btnAttachRecorder.Visibility = Visibility.Visible;
					this.btnDetachRecorder.Visibility = Visibility.Visible;
					this.txtChartZoomLevel.Visibility = Visibility.Visible;
					this.btnSetChartZoom.Visibility = Visibility.Visible;
				}
			}
			catch (Exception ex)
			{
				Log.LogError("Error reading configuration options for \"allow-raw-data-recording\".. ", ex);
			}

			// Disable the menu/status/toolbar while on the signals chart
			Global.MainForm.ShowMenu = false;
			Global.MainForm.ShowStatusBar = false;
			Global.MainForm.ShowToolbar = false;

			// Listens for Ctrl+D on the whole window. Unloaded removes this handler from the same
			// cached window.
			GetTheAttachedWindow().PreviewKeyUp += ProcessWindowKeyUp;

			System.Console.WriteLine(" ------------------ SignalsChart loaded -------------------------------- ");
			// A function check charts three fixed channels. Accepting the dialog starts the chart.
			// Cancelling returns to the active subject's profile and restores the window chrome
			// hidden above.
			if (UIContext.CurrentContext.IsFunctionaliltyCheck)
			{
				m_isFnCheckChart = true;
				m_fnCheckChannelSettings = new List<FnCheckChannelSetting>();
				m_fnCheckChannelSettings.Add(new FnCheckChannelSetting("Respiration"));
				m_fnCheckChannelSettings.Add(new FnCheckChannelSetting("Electrodermal"));
				m_fnCheckChannelSettings.Add(new FnCheckChannelSetting("Blood Pressure"));
				var chartOptions = new BeginFnCheckChartCaptureOptions();


				foreach (var setting in m_fnCheckChannelSettings)
				{
					chartOptions.ChannelSettings.Add(setting);
				}

				// The same settings list is handed to the recorder options provider that
				// StartChart later passes to the function-check recorder factory.
				m_chartRecorderOptions = new FnCheckChartRecorderOptionsProvider(m_fnCheckChannelSettings, this);

				NavigationManager.ShowModalDialog(chartOptions, new ModalDialogDelegate(
										   (object o, RoutedEventArgs a) =>
										   {
											   DoStartChart();
										   },
										   (object o, RoutedEventArgs a) =>
										   {
											   NavigationManager.ShowSubjectProfile(SubjectProvider.ActiveSubject, true);
															// restore the menu/status/toolbar when exiting chart
															Global.MainForm.ShowMenu = true;
											   Global.MainForm.ShowStatusBar = true;
											   Global.MainForm.ShowToolbar = true;
										   }));
			}
			else
			{
				m_isFnCheckChart = false;
				// A normal chart builds its options from the current profile's Config and starts
				// without a dialog.
				m_chartRecorderOptions = new ChartRecorderOptionsProvider(this._profileManager.CurrentProfile.Config, this);
				DoStartChart();
			}
		}

		/// <summary>
		/// Declared async void, so every failure must be handled here. Each catch shows a localized
		/// error naming the device and then hands off to HandleDeviceNotFound. A device whose
		/// firmware is too old is not charted. The firmware dialog is shown after the try block,
		/// once no exception has occurred.
		/// </summary>
		private async void DoStartChart()
		{
			InstrumentFirmwareInfo reportedDeviceFirmwareInfo = null;
			bool deviceTooOld = false;
			// Stays empty when GetActiveDevice itself throws, so the error text then carries an
			// empty device name.
			string activeDeviceName = string.Empty;
			try
			{
				System.Console.WriteLine("SignalsChart:  DoStartChart() acquiring active device");
				var activePolygraphDevice = this._polygraphDeviceService.GetActiveDevice();
				activeDeviceName = activePolygraphDevice.DisplayName;
				// The acquisition key is "SignalsChart-" plus this control's hash code. Unloaded
				// releases with the same expression, so the two strings must match.
				this.m_polygraphDevice = await this._polygraphDeviceService.AcquireActiveDevice(new AcquisitionInfo("SignalsChart-" + this.GetHashCode(), true, true));
				System.Console.WriteLine("SignalsChart:  DoStartChart() active device = {0} (connected = {1})", this.m_polygraphDevice.SerialNumber, this.m_polygraphDevice.IsConnected);
				// Firmware is only checked when ConnectDevice reports true. A false result falls
				// through to the IsConnected test below.
				if (await this._polygraphDeviceService.ConnectDevice())
				{
					System.Console.WriteLine("SignalsChart:  DoStartChart(), device connected -- getting info and checking for fw version");
					reportedDeviceFirmwareInfo = m_polygraphDevice.FirmwareInfo;
					var mostRecentFirmwareVersion = activePolygraphDevice.MostRecentFirmwareVersionAvailable;

					// A device counts as too old only if it supports updates, reported firmware
					// info, and is not an engineering build older than the newest available
					// version. An engineering build is never flagged, whatever its version.
					if (activePolygraphDevice.SupportsFirmwareUpdate 
						&& reportedDeviceFirmwareInfo != null
						&& !reportedDeviceFirmwareInfo.IsEngineeringBuild 
						&& reportedDeviceFirmwareInfo.Version < mostRecentFirmwareVersion)
					{
						deviceTooOld = true;
					}
				}
				if (!deviceTooOld)
				{
					System.Console.WriteLine("SignalsChart:  DoStartChart(), device fw version is good, starting chart");
					// A device that is still not connected is routed into the "no device found"
					// catch below.
					if (!this.m_polygraphDevice.IsConnected)
					{
						throw new DeviceConnectionFailedException();
					}
					StartChart();
				}
			}
			catch (SourceNotFoundException)
			{
				NavigationManager.ShowError(I18n.tr("cpsproi18n_runchart__start_chart_no_source"), activeDeviceName);
				this.HandleDeviceNotFound();
			}
			catch (DeviceConnectionFailedException)
			{
				NavigationManager.ShowError(I18n.tr("cpsproi18n_runchart__no_device_found"), activeDeviceName);
				this.HandleDeviceNotFound();
			}
			catch (NoChannelsConfiguredException)
			{
				NavigationManager.ShowError(I18n.tr("cpsproi18n_runchart__no_configed_channels"), activeDeviceName);
				this.HandleDeviceNotFound();
			}
			catch (Exception)
			{
				NavigationManager.ShowError(I18n.tr("cpsproi18n_runchart__start_chart_generic_error"), activeDeviceName);
				this.HandleDeviceNotFound();
			}

			// Accepting runs the firmware update command and cancelling only navigates away. Any
			// failure while building or showing the dialog is swallowed.
			if (deviceTooOld)
			{
				var message = string.Format(I18n.tr("cpsproi18n_instrumnet_fw_ver_too_old_message")
												, reportedDeviceFirmwareInfo.Version);
				try
				{
					ModalDialogErrorMessage deviceTooOldDialog = new ModalDialogErrorMessage()
					{
						Message = message
					};
					ModalDialogDelegate delegateFn = new ModalDialogDelegate(
									I18n.tr("cpsproi18n_instrumnet_fw_ver_too_old_title"),
									this.DeviceTooOldDialog_CompleteAccept, this.DeviceTooOldDialog_CompleteCancel);

					NavigationManager.ShowModalDialog(deviceTooOldDialog, delegateFn);
				}
				catch { }
			}
		}

		/// <summary>
		/// Each cleanup step sits in its own try, so one failure does not skip the steps after it.
		/// The render timer stops first, so no timed render runs while the display is being sent to
		/// the splash screen.
		/// </summary>
		private async void theSignalsChart_Unloaded(object sender, RoutedEventArgs e)
		{
			System.Console.WriteLine("SignalsChart: preparing to unload; releasing active device");

			this.StopInstrumentDisplayRenderTimer();

			try
			{
				// The splash screen is only sent when a display was prepared and is still
				// connected.
				if (this.m_polygraphInstrumentDisplay?.IsConnected ?? false)
				{
					await this.m_polygraphInstrumentDisplay.Navigate(this.m_polygraphDevice, new Prinonia.Polygraph.Elite.UserInterface.SplashScreen());
				}
			}
			catch (Exception ex)
			{
				Log.Debug("Exception", "Error Occured: " + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace);
			}

			// Uses the same key string as AcquireActiveDevice in DoStartChart.
			await this._polygraphDeviceService.ReleaseActiveDevice("SignalsChart-" + this.GetHashCode());

			try
			{
				if (this._channelDebuggerInstance != null)
				{
					this._channelDebuggerInstance.Close();
				}
			}
			catch (Exception ex)
			{
				Log.Debug("Exception", "Error Occured: " + Environment.NewLine + ex.Message + Environment.NewLine + Environment.NewLine + ex.StackTrace);
			}

			try
			{
				// Clears questions and resets the chart so no channels or data remain in the
				// control.
				if (this.theChartControl != null)
				{
					this.theChartControl.ClearQuestions();
					this.theChartControl.Reset();
				}
			}
			catch (Exception ex) { Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace); }

			try
			{
				var theAttachedWindow = this.GetTheAttachedWindow();
				if (theAttachedWindow != null)
				{
					theAttachedWindow.PreviewKeyUp -= ProcessWindowKeyUp;
				}
			}
			catch (Exception ex) { Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace); }

			try
			{
				// Clearing Delegate before dropping the options stops them from calling back into
				// whatever they referenced.
				if (m_chartRecorderOptions != null)
				{
					m_chartRecorderOptions.Delegate = null;
				}
				m_chartRecorderOptions = null;
			}
			catch (Exception ex)
			{
				Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
			}

			Console.WriteLine(" ------------------ SignalsChart unloaded -------------------------------- ");
		}

		/// <summary>
		/// The recorder is built only once. The function-check factory or the normal factory is
		/// chosen by m_isFnCheckChart, and both draw into the primary chart control.
		/// </summary>
		private async void StartChart()
		{
			if (this.m_recorder == null)
			{
				if (m_isFnCheckChart)
				{
					m_recorder = ChartController.ChartController.CreateFnCheckRecorder(m_chartRecorderOptions, m_polygraphDevice, _polygraphDeviceService, this.theChartControl.PrimaryChartControl);
				}
				else
				{
					m_recorder = ChartController.ChartController.CreateRecorder(m_chartRecorderOptions, m_polygraphDevice, _polygraphDeviceService, this.theChartControl.PrimaryChartControl);
				}
			}

			this.chkToggleOptimization.IsChecked = this.m_recorder.OptimizationEnabled;

			// The display is prepared before calibration, so the main screen model exists when
			// OnCalibrationStarted enables the spinner. Display errors are logged inside and do
			// not prevent calibration.
			await this.PreparePolygraphInstrumentDisplay();
			Console.WriteLine("SignalsChart:  StartChart() - created recorder: now starting calibration!");
			this.m_recorder.Calibrate();
		}

		/// <summary>
		/// Fetches the instrument display, reads its status and makes sure its brightness is
		/// nonzero. It builds the main screen with placeholder values, renders it with retries,
		/// navigates to it, and then starts the periodic render timer.
		/// </summary>
		private async Task PreparePolygraphInstrumentDisplay()
		{
			this.m_polygraphInstrumentDisplay = _polygraphDeviceService.GetInstrumentDisplay();
			try
			{
				await this.m_polygraphInstrumentDisplay.RefreshStatus(this.m_polygraphDevice);
				// Only a brightness of zero is raised to 64. Any other value is left as the device
				// reports it.
				if (this.m_polygraphInstrumentDisplay.Brightness == 0)
				{
					await this.m_polygraphInstrumentDisplay.SetBrightness(this.m_polygraphDevice, 64);
				}

				// Readings show "--" and the spinner and heart icon stay off until calibration and
				// sensor callbacks change them.
				this.m_polygraphMainScreen = new MainScreen();
				this.m_polygraphMainScreen
					?.SetElementText(MainScreen.MainScreenTextElements.SensorCardioText, "--")
					.SetElementText(MainScreen.MainScreenTextElements.SensorEdaText, "--")
					.SetElementText(MainScreen.MainScreenTextElements.HeartRateText, "--")
					.SetElementState(MainScreen.MainScreenGraphicalElements.PleaseWaitSpinner, GraphicalElementState.Disabled)
					.SetElementState(MainScreen.MainScreenGraphicalElements.HeartBeatIcon, GraphicalElementState.Disabled)
					;

				await this.UpdateInstrumentDisplayWithRetry();
				await this.m_polygraphInstrumentDisplay.Navigate(this.m_polygraphDevice, this.m_polygraphMainScreen);

				// Stops any earlier timer, so repeated preparation never leaves two timers
				// rendering.
				this.StopInstrumentDisplayRenderTimer();
				this.m_instrumentDisplayRenderTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal);
				// At 333 ms the screen is re-rendered about three times a second. Callbacks change
				// only the screen model, so their changes reach the device on the next tick.
				this.m_instrumentDisplayRenderTimer.Interval = TimeSpan.FromMilliseconds(333);
				this.m_instrumentDisplayRenderTimer.Start();
				// The Tick handler is attached after Start on the same dispatcher thread. The
				// first tick is dispatched later, so none is missed.
				this.m_instrumentDisplayRenderTimer.Tick += InstrumentDisplayRenderTimer_Tick;
			}
			catch (Exception ex)
			{
				Log.LogError("Error preparing polygraph display context for chart recording: ", ex);
			}
		}

		/// <summary>
		/// Detaches, stops and nulls the timer. It does nothing when no timer exists.
		/// </summary>
		private void StopInstrumentDisplayRenderTimer()
		{
			if (this.m_instrumentDisplayRenderTimer != null)
			{
				this.m_instrumentDisplayRenderTimer.Tick -= InstrumentDisplayRenderTimer_Tick;
				this.m_instrumentDisplayRenderTimer.Stop();
				this.m_instrumentDisplayRenderTimer = null;
			}
		}


		/// <summary>
		/// Makes up to three render attempts, waiting 50, 100 and 150 ms after the first, second
		/// and third retryable failures. After three retryable failures it returns without an
		/// exception. A non-retryable error is rethrown. It also ends quietly when the screen is
		/// missing or the device or display is disconnected.
		/// </summary>
		private async Task UpdateInstrumentDisplayWithRetry()
		{
			int tries = 0;
			while (tries < 3
				&& this.m_polygraphMainScreen != null
				&& this.m_polygraphDevice.IsConnected
				&& (this.m_polygraphInstrumentDisplay?.IsConnected ?? false))
			{
				try
				{
					await this.m_polygraphInstrumentDisplay.Render(m_polygraphDevice, this.m_polygraphMainScreen);
					break;
				}
				catch (PolygraphInstrumentDisplayException ex)
				{
					if (!ex.CanRetry)
					{
						throw;
					}

					tries++;
					await Task.Delay(50 * tries);
				}
			}
		}

		/// <summary>
		/// Declared async void, so errors are logged here and the timer keeps ticking. A tick
		/// renders only when the screen exists and both the device and the display are connected.
		/// </summary>
		private async void InstrumentDisplayRenderTimer_Tick(object sender, EventArgs e)
		{
			try
			{
				if (this.m_polygraphMainScreen != null && this.m_polygraphDevice.IsConnected)
				{
					if (this.m_polygraphInstrumentDisplay?.IsConnected ?? false)
					{
						await this.m_polygraphInstrumentDisplay.Render(m_polygraphDevice, this.m_polygraphMainScreen);
					}
				}
			}
			catch (Exception ex)
			{
				Log.LogError("Error updating display context", ex);
			}
		}

		/// <summary>
		/// Stops the timer and the recorder (if one was created) and restores the window chrome. It
		/// does not release the device; that happens in Unloaded.
		/// </summary>
		private void Exit()
		{
			this.StopInstrumentDisplayRenderTimer();
			try
			{
				this.m_recorder?.Stop();
			}
			catch (Exception ex) { Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace); }
			this.TryRestoreMenusAndNavigate();
		}
		private void TryRestoreMenusAndNavigate()
		{
			try
			{
				// restore the menu/status/toolbar when exiting chart
				Global.MainForm.ShowMenu = true;
				Global.MainForm.ShowStatusBar = true;
				Global.MainForm.ShowToolbar = true;
				NavigationManager.Navigate();
			}
			catch (Exception ex) { Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace); }
		}

		private void btnGridLines_Click(object sender, RoutedEventArgs e)
		{
			this.theChartControl.IsGridVisible = !this.theChartControl.IsGridVisible;
		}

		private void btnStopRecording_Click(object sender, RoutedEventArgs e)
		{
			this.m_recorder.Stop();
		}

		private void btnExit_Click(object sender, RoutedEventArgs e)
		{
			this.Exit();
		}

		/// <summary>
		/// Applies "balanced" when the box is checked and "none" otherwise, to every channel in the
		/// recorder's view. It does nothing before a recorder exists.
		/// </summary>
		private void chkToggleOptimization_Toggled(object sender, RoutedEventArgs e)
		{
			if (this.m_recorder != null)
			{
				foreach (var channel in this.m_recorder.View.Channels)
				{
					channel.OptimizationMode = this.chkToggleOptimization.IsChecked.Value ? "balanced" : "none";
				}
			}
		}

		/// <summary>
		/// When the profile flag is set, the user stays on the page with Exit enabled to read the
		/// error. Otherwise the chart exits at once.
		/// </summary>
		private void HandleDeviceNotFound()
		{
			if (this._profileManager.CurrentProfile.Config.GetBoolean("ui-flags.donot-exit-run_chart-on-no-device"))
			{
				this.btnExit.IsEnabled = true;
			}
			else
			{
				this.Exit();
			}
		}

		/// <summary>
		/// Unsubscribes itself, navigates, restores the chrome, then launches the firmware update
		/// command.
		/// </summary>
		private void DeviceTooOldDialog_CompleteAccept(object sender, RoutedEventArgs e)
		{
			var dialog = sender as ModalDialog;
			dialog.CompleteAccept -= DeviceTooOldDialog_CompleteAccept;

			NavigationManager.Navigate();
			this.TryRestoreMenusAndNavigate();
			User.UpdateFirmware.Execute(null);
		}

		private void DeviceTooOldDialog_CompleteCancel(object sender, RoutedEventArgs e)
		{
			var dialog = sender as ModalDialog;
			dialog.CompleteAccept -= DeviceTooOldDialog_CompleteCancel;

			NavigationManager.Navigate();
			this.TryRestoreMenusAndNavigate();
		}

		/// <summary>
		/// Invoke re-enters this method synchronously on the UI thread, so the caller waits until
		/// the UI has been updated. Channels stay hidden during calibration, and OnRecordingStarted
		/// makes them visible again.
		/// </summary>
		public void OnCalibrationStarted()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(OnCalibrationStarted);
				return;
			}

			this.m_polygraphMainScreen
				?.SetElementState(MainScreen.MainScreenGraphicalElements.PleaseWaitSpinner, GraphicalElementState.Enabled);

			this._polygraphDeviceService.UpdateActiveDeviceStatus();

			NavigationManager.ShowNotificationDialog(I18n.tr("cpsproi18n_runchart__wait_calibrating_device"), false, true);

			foreach (IViewChannel channel in this.theChartControl.Channels)
			{
				((IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.Visibility = Visibility.Hidden;
			}
		}

		/// <summary>
		/// Null data ends the session: recording stops and the chart exits. Otherwise the chart
		/// frequency is rounded, for example 39.6 becomes 40. The unrounded value is kept for raw
		/// data recording, and the recorder starts with the (possibly adjusted) calibration data.
		/// </summary>
		public async void OnCalibrationEnded(CalibrationData data)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action<CalibrationData>(OnCalibrationEnded), data);
				return;
			}

			if (this.m_polygraphInstrumentDisplay != null)
			{
				this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.PleaseWaitSpinner, GraphicalElementState.Disabled);
			}

			this._polygraphDeviceService.UpdateActiveDeviceStatus();

			if (data != null)
			{
				ApplicationRunningInformation.Instance.Set("Last Reported Instrument Sampling Rate", data.DeviceFrequency.ToString());
				this.theChartControl.Frequency = Math.Round(data.DeviceFrequency);
				// chart start -- hard code the respiration baseline values for 200 Series
				var ar = data.AR;
				// For a function check, fixed abdominal and thoracic respiration values and an EDA
				// average of zero overwrite the measured ones. This happens before Record, so the
				// recorder uses them.
				if (m_isFnCheckChart)
				{
					data.AR.Min = 100;
					data.AR.Max = 16384;
					data.AR.Average = 8192;
					data.AR.Gain = 0.026;
					data.AR.Offset = 300;
					data.TR.Min = 100;
					data.TR.Max = 16384;
					data.TR.Average = 8192;
					data.TR.Gain = 0.026;
					data.TR.Offset = 300;
					data.EDA.Average = 0;
				}
				// chart end
				this.m_observedDeviceFrequency = data.DeviceFrequency;
				NavigationManager.Navigate();
				this.m_recorder.Record(data);
			}
			else
			{
				this.theChartControl.StopRecording();
				this.Exit();
			}
		}

		public void OnDeviceConnected()
		{
		}

		public void OnDeviceDisconnected()
		{
		}

		/// <summary>
		/// Resets the chart and then disables every sensor icon. Each channel is made visible and
		/// sets its own icon from its signal descriptor and flatline state, so a sensor with no
		/// matching channel keeps a disabled icon. Chart recording starts only after all channels
		/// are visible.
		/// </summary>
		public void OnRecordingStarted()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(OnRecordingStarted);
				return;
			}

			this._polygraphDeviceService.UpdateActiveDeviceStatus();

			this.m_examStartTime = DateTime.Now;
			this.theChartControl.Reset();


			this.m_polygraphMainScreen
				?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Disabled)
				.SetElementState(MainScreen.MainScreenGraphicalElements.SensorPLE, GraphicalElementState.Disabled)
				.SetElementState(MainScreen.MainScreenGraphicalElements.SensorTR, GraphicalElementState.Disabled)
				.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAR, GraphicalElementState.Disabled)
				.SetElementState(MainScreen.MainScreenGraphicalElements.SensorBP, GraphicalElementState.Disabled)
				.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAMSeat, GraphicalElementState.Disabled)
				;

			foreach (IViewChannel channel in this.theChartControl.Channels)
			{
				((IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.Visibility = Visibility.Visible;
				var signalDescriptor = SignalDescriptor.FromString(((IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.SignalDescriptor);
				// Only a seat-area movement channel drives the AMSeat icon. Other movement areas
				// leave every icon unchanged.
				if (signalDescriptor.Type == SignalDescriptor.DescriptorType.Movement)
				{
					if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Seat)
					{
						if (((IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.IsFlatline)
						{
							this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAMSeat, GraphicalElementState.Error);
						}
						else
						{
							this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAMSeat, GraphicalElementState.Enabled);
						}
					}
				}
				else if (signalDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal)
				{
					if (((IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.IsFlatline)
					{
						this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Error);
					}
					else if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Resistance)
					{
						this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Resistance);
					}
					else if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Conductance)
					{
						this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Conductance);
					}
				}
				else if (signalDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular)
				{
					// Photoplethysmography drives the PLE icon. Any other cardiovascular method is
					// shown on the blood pressure icon.
					if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Photoplethysmography)
					{
						if (((IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.IsFlatline)
						{
							this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorPLE, GraphicalElementState.Error);
						}
						else
						{
							this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorPLE, GraphicalElementState.Enabled);
						}
					}
					else if (((IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.IsFlatline)
					{
						this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorBP, GraphicalElementState.Error);
					}
					else
					{
						this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorBP, GraphicalElementState.Enabled);
					}
				}
				else if (signalDescriptor.Type == SignalDescriptor.DescriptorType.Respiration)
				{
					// Abdominal maps to the AR icon and thoracic to TR. A pneumatic method shows
					// Mechanical, and any other non-flatline method shows Electronic.
					if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Abdominal)
					{
						if (((IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.IsFlatline)
						{
							this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAR, GraphicalElementState.Error);
						}
						else if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Pneumatic)
						{
							this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAR, GraphicalElementState.Mechanical);
						}
						else
						{
							this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorAR, GraphicalElementState.Electronic);
						}
					}
					if (signalDescriptor.Area == SignalDescriptor.DescriptorArea.Thoracic)
					{
						if (((IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)channel).Visual.IsFlatline)
						{
							this.m_polygraphMainScreen?.SetElementState(MainScreen.MainScreenGraphicalElements.SensorTR, GraphicalElementState.Error);
						}
						else if (signalDescriptor.Method == SignalDescriptor.DescriptorMethod.Pneumatic)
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

			this.theChartControl.StartRecording();
		}

		public void OnRecordingStopped(bool aborted)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action<bool>(OnRecordingStopped), aborted);
				return;
			}

			this._polygraphDeviceService.UpdateActiveDeviceStatus();

			this.theChartControl.StopRecording();
		}

		/// <summary>
		/// Channels are added on the UI thread because the chart's channel collection belongs to
		/// the UI.
		/// </summary>
		public void OnChannelAdded(IViewChannel channel)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action<IViewChannel>(OnChannelAdded), channel);
				return;
			}

			this.theChartControl.Channels.Add(channel);
		}

		public void OnPressureUpdate(double pressure)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action<double>(OnPressureUpdate), pressure);
				return;
			}

			// The display shows the pressure truncated to an integer, for example 119.8 becomes
			// "119". The chart receives the unrounded value.
			this.m_polygraphMainScreen?.SetElementText(MainScreen.MainScreenTextElements.SensorCardioText, ((int)pressure).ToString());

			this.theChartControl.UpdatePressure(pressure);
		}

		/// <summary>
		/// The display shows the pulse truncated. Above 180 (e.g. 200) it shows "--" with the heart
		/// icon off. From just above 0 up to 180 it shows the number with the icon on; 0.5 shows
		/// "0" with the icon on. Zero or below shows "0" with the icon off. The chart always gets
		/// the raw value.
		/// </summary>
		public void OnPulseRateUpdate(double pulse)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(new Action<double>(OnPulseRateUpdate), pulse);
				return;
			}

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
					this.m_polygraphMainScreen.SetElementState(MainScreen.MainScreenGraphicalElements.HeartBeatIcon, GraphicalElementState.Enabled);
				}
				else
				{
					this.m_polygraphMainScreen.SetElementState(MainScreen.MainScreenGraphicalElements.HeartBeatIcon, GraphicalElementState.Disabled);
				}
			}

			this.theChartControl.UpdatePulseRate(pulse);
		}

		public void OnEDAUpdateResistance(double resistanceValue)
		{
			if (!Dispatcher.CheckAccess())
			{
				// BeginInvoke queues the update and returns at once, unlike the synchronous Invoke
				// used by the other callbacks.
				Dispatcher.BeginInvoke(new Action<double>(OnEDAUpdateResistance), resistanceValue);
				return;
			}

			if (this.m_polygraphMainScreen != null)
			{
				// 1600 or more shows "INF" with an Error icon. 4 or less shows "MIN" and leaves
				// the icon unchanged. Anything between is shown as a whole number, for example
				// 250.4 becomes "250", with the Resistance icon.
				var text = resistanceValue.ToString("0");
				if (resistanceValue >= 1600)
				{
					text = "INF";
					this.m_polygraphMainScreen.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Error);
				}
				else if (resistanceValue <= 4)
				{
					text = "MIN";
				}
				else
				{
					this.m_polygraphMainScreen.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Resistance);
				}

				this.m_polygraphMainScreen.SetElementText(MainScreen.MainScreenTextElements.SensorEdaText, text);
			}

			this.theChartControl.UpdateEDAResistance(resistanceValue);
		}

		public void OnEDAUpdateConductance(double conductanceValue)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action<double>(OnEDAUpdateConductance), conductanceValue);
				return;
			}

			if (this.m_polygraphMainScreen != null)
			{
				// 80 or more shows "INF" and leaves the icon unchanged. 0.55 or less shows "MIN"
				// with an Error icon. Anything between is shown with two decimals, for example
				// 3.456 becomes "3.46", with the Conductance icon.
				var text = conductanceValue.ToString("0.00");
				if (conductanceValue >= 80)
				{
					text = "INF";
				}
				else if (conductanceValue <= 0.55)
				{
					text = "MIN";
					this.m_polygraphMainScreen.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Error);
				}
				else
				{
					this.m_polygraphMainScreen.SetElementState(MainScreen.MainScreenGraphicalElements.SensorEDA, GraphicalElementState.Conductance);
				}

				this.m_polygraphMainScreen.SetElementText(MainScreen.MainScreenTextElements.SensorEdaText, text);
			}

			this.theChartControl.UpdateEDAConductance(conductanceValue);
		}

		public void OnIncompatibleChannelAreas(string channel, ISet<string> areasSelected, ISet<string> areasAllowed)
		{
			// Only the activity-monitor2 channel is handled; conflicts on other channels are
			// ignored. If the instrument allows only the hub, the profile's area is rewritten to
			// "Hub" and two toasts explain it. A selection of only the hub, or any other mismatch,
			// just shows an error toast.
			if (channel == "activity-monitor2")
			{
				if (areasAllowed.Count == 1 && areasAllowed.Contains("hub"))
				{
					// resets the area to 'Hub' if in collect mode
					var cfg = _profileManager.CurrentProfile.Config;
					cfg.SetValue("channels.activity-monitor2.area", "Hub");
					NavigationManager.ShowToast(I18n.tr("cpsproi18n_incompatible_channel_config_instrument_only_supports_activity_hub")
						, NotificationType.Attention, true);
					NavigationManager.ShowToast(I18n.tr("cpsproi18n_incompatible_channel_config_am2_area_automatically_set_to_collect")
						, NotificationType.Information, false);
				}
				else if (areasSelected.Count == 1 && areasSelected.Contains("hub"))
				{
					NavigationManager.ShowToast(I18n.tr("cpsproi18n_incompatible_channel_config_activity_hub_not_compatible")
						, NotificationType.Error, true);
				}
				else
				{
					NavigationManager.ShowToast(I18n.tr("cpsproi18n_incompatible_channel_config_selected_ares_incompatible_with_activity_hub")
							, NotificationType.Error, true);
				}
				return;
			}
		}

		public void OnChannelConfigurationError(string channel, ChannelConfigError configError)
		{
			// Only activity-monitor2 is given a display name. Every other channel is shown by its
			// raw identifier.
			var formattedChannelName = channel == "activity-monitor2" ? "Activity Monitor 2" : channel;

			if (configError == ChannelConfigError.NoAreaEnabled)
			{
				NavigationManager.ShowToast(I18n.tr("cpsproi18n_incompatible_channel_config_no_selected_ares_to_record", formattedChannelName)
												, NotificationType.Attention, true);
			}
		}

		private void ProcessWindowKeyUp(object sender, KeyEventArgs e)
		{
			// The key is handled on the release of D, while either Ctrl key is still held down.
			if ((e.Key == Key.D) && (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
			{
				ShowChannelDebugger();
			}
		}

		private void ShowChannelDebugger()
		{
			// One debugger window is reused. Its Closed handler nulls the field, so the next
			// Ctrl+D creates a fresh one.
			if (this._channelDebuggerInstance == null)
			{
				this._channelDebuggerInstance = new ChannelDebuggerWindow();
				this._channelDebuggerInstance.Closed += (a, b) => { this._channelDebuggerInstance = null; };
			}
			// Restoring the Normal state brings back a minimized window before it is shown and
			// focused.
			this._channelDebuggerInstance.WindowState = WindowState.Normal;
			this._channelDebuggerInstance.Show();
			this._channelDebuggerInstance.Focus();
			if (this.m_currentSelection != null)
			{
				this._channelDebuggerInstance.SetChannelCanvas(this.m_currentSelection.Channel);
			}
			else
			{
				this._channelDebuggerInstance.SetChannelCanvas(null);
			}
		}

		private void btnAttachRecorder_Click(object sender, RoutedEventArgs e)
		{
			// Add the report naming dialog...
			if (this.m_rawChartDataRecorder == null)
			{
				// Raw data is written under the common application data folder at the last
				// observed device frequency.
				var observedDevicePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					 "Prinonia\\CPS\\devices\\CPSproSimulator\\sources");
				m_rawChartDataRecorder = new RawDataRecorder(m_observedDeviceFrequency, observedDevicePath);

				// The recorder is attached before the naming dialog opens, so data may already be
				// captured while it is open. Cancelling detaches it and deletes the file;
				// accepting only sets the name.
				m_recorder.AttachRawDataRecorder(m_rawChartDataRecorder);

				this.btnAttachRecorder.IsEnabled = false;
				this.btnDetachRecorder.IsEnabled = true;

				RawDataRecordingOptions dlgControl = new RawDataRecordingOptions();
				ModalDialogDelegate del = new ModalDialogDelegate(
					AttachRawRecorderAccept,
					AttachRawRecorderCancel);
				NavigationManager.ShowModalDialog(dlgControl, del);
			}
		}

		/// <summary>
		/// The recording name is taken from the dialog's RawDataRecordingOptions control. It does
		/// nothing when the sender or control is of another type.
		/// </summary>
		private void AttachRawRecorderAccept(object sender, RoutedEventArgs args)
		{
			var dlg = sender as ModalDialog;
			if (dlg == null)
			{
				return;
			}
			var ctl = dlg.Control as RawDataRecordingOptions;
			if (ctl != null)
			{
				m_rawChartDataRecorder.Name = ctl.RecordingName;
			}
		}

		private void AttachRawRecorderCancel(object sender, RoutedEventArgs args)
		{
			if (this.m_rawChartDataRecorder != null)
			{
				// DetachRawDataRecorder returns the file written so far. It is deleted when a
				// cancelled recording produced one.
				var fileName = this.m_recorder.DetachRawDataRecorder();
				this.m_rawChartDataRecorder = null;
				this.btnAttachRecorder.IsEnabled = true;
				this.btnDetachRecorder.IsEnabled = false;

				if (fileName != null)
				{
					File.Delete(fileName);
				}
			}
		}

		private void btnDetachRecorder_Click(object sender, RoutedEventArgs e)
		{
			if (this.m_rawChartDataRecorder != null)
			{
				// Unlike cancelling the naming dialog, a normal detach keeps the recorded file.
				m_recorder.DetachRawDataRecorder();
				this.m_rawChartDataRecorder = null;
				this.btnAttachRecorder.IsEnabled = true;
				this.btnDetachRecorder.IsEnabled = false;
			}
		}

		private void btnChartZoomLevel_Click(object sender, RoutedEventArgs e)
		{
			// Text that cannot be parsed (TryParse uses the current culture) leaves NaN, and NaN
			// fails the range test below. Only values from 1 to 3 are applied: "2.5" sets the
			// zoom, while "4" or "abc" change nothing.
			double zoomLevel = double.NaN;
			if (!double.TryParse(txtChartZoomLevel.Text, out zoomLevel))
			{
				zoomLevel = double.NaN;
			}

			if (zoomLevel != double.NaN && zoomLevel > 0.999 && zoomLevel < 3.001)
			{
				theChartControl.PrimaryChartControl.ZoomLevel = zoomLevel;
			}

		}
	}
}
