/*
 * Groups user-level UI commands as static Command fields, each pairing an execute lambda with a
 * can-execute lambda that returns true. The log viewer command keeps at most one window in a
 * static field that its Closed handler clears, so repeated invocations reuse the open window. The
 * firmware command reads the active device from the polygraph device service and dispatches by
 * device type to a private helper: one launches an external loader process, the other acquires the
 * device, preselects the highest-version firmware bundle found on disk and shows a burner dialog,
 * releasing the device afterwards. The legacy export writes the active subject and its charts into
 * a folder named after the subject id.
 */
using System;
using CPSCore.CPS;
using CPSProUI.i18n;
using Prinonia.Core.IO;
using System.Diagnostics;
using System.IO;
using Ionic.Zip;
using System.Windows;
using Prinonia.Polygraph;
using System.Windows.Forms;
using Prinonia.Polygraph.CPSpro;
using CPSProUI.Services;
using CPSProUI.Providers;

namespace CPSProUI.Commands.Users
{
  public class User
  {
    #region constructors & destructors
    /// <summary>
    /// Initializes a new instance of the <see cref="User"/> class.
    /// </summary>
    public User()
    {
    }
    #endregion

    #region public fields
    /// <summary>
    /// Base command
    /// </summary>
    public static Command Root = new Command(
        (dynamic parameter) =>
        {
        },
        (dynamic parameter) =>
        {
          return true;
        });
    
    /// <summary>
    /// Question Template Editor
    /// </summary>
    public static Command ShowQuestionEditor = new Command(
      (dynamic parameter) =>
      {
        // With a subject in context the question editor opens for it; otherwise the template
        // editor opens with a null argument.
        if (UIContext.CurrentContext.HasSubject)
        {
          NavigationManager.ShowQuestionEditor(false);
        }
        else
        {
          NavigationManager.ShowQuestionTemplateEditor(null);
        }
      },
      (dynamic parameter) =>
      {
        return true;
      });

    /// <summary>
    /// Error Log command, displays the log files in the log viewer
    /// </summary>    
    public static Command ShowErrorLog = new Command(
      (dynamic parameter) =>
      {
        try
        {
          // Any exception from reading the log list or showing the window lands in the catch
          // below, which shows an information message instead of letting the error escape the
          // command.
          string[] logFileList = Log.GetLogFiles(false);

          // The file list is passed only when a window is created, so invoking the command while
          // the viewer is open just brings back and focuses that window with the list it was built
          // with.
          if (_logWindowRef == null)
          {
            _logWindowRef = new LogViewer(logFileList);

            // Clearing the reference lets the next invocation build a fresh window, since a closed
            // WPF window cannot be shown again.
            _logWindowRef.Closed += delegate(object a, EventArgs b)
            {
              _logWindowRef = null;
            };
          }

          _logWindowRef.Show();
          _logWindowRef.Focus();
        }
        catch (Exception)
        {
          // The log files may not exist or could not be displayed
         NavigationManager.ShowInformation(
            I18n.tr("cpsproi18n_user_showerrorlog_notepad_missing_or_log_not_found"),
            I18n.tr("cpsproi18n_user_showerrorlog_could_not_display_error_log"));
        }
      },
      (dynamic parameter) =>
      {
        return true;
      });

    /// <summary>
    /// Update the firmware of the active device
    /// </summary>
    public static Command UpdateFirmware = new Command(
      (dynamic parameter) =>
      {
        // With no active device the name stays empty and support stays false, so the else branch
        // below logs and shows an error with an empty device name.
        string activeDeviceName = string.Empty;
        bool activeDeviceSupportsFWUpdate = false;
        var activePolygraphDevice = Global.PolygraphDeviceService.GetActiveDevice();
        if (activePolygraphDevice is object)
        {
            activeDeviceName = activePolygraphDevice.DisplayName;
            activeDeviceSupportsFWUpdate = activePolygraphDevice.SupportsFirmwareUpdate;
        }

        if (activeDeviceSupportsFWUpdate)
        {
            // A device that supports firmware updates but is neither of these two types matches no
            // branch, and the command does nothing.
            if (activePolygraphDevice.DeviceType == PolygraphDeviceType.CPSproDevice)
            {
               CPSProFirmwareUpdate(activeDeviceName, activePolygraphDevice);
             }
            else if (activePolygraphDevice.DeviceType == PolygraphDeviceType.CPSElite)
            {
                CPSEliteFirmwareUpdate(activePolygraphDevice);
            }
        }
        else
        {
            Log.LogMessage("Error starting firmware update process - firmware update is not supported by " + activeDeviceName);
            NavigationManager.ShowError(I18n.tr("cpsproi18n_updatefirmware__error_firmware_update_not_supported"), activeDeviceName);
        }
      },
      (dynamic parameter) =>
      {
        return true;
      });

    /// <summary>
    /// Displays the dialog for exporting the current data in DACA record format
    /// </summary>
    public static Command ExportDACA = new Command(
      (dynamic parameter) =>
      {
        NavigationManager.ShowExportDACADialog();
      },
      (dynamic parameter) =>
      {
        return true;
      });

    public static Command ExportChatGPT = new Command(
      (dynamic parameter) =>
      {
        NavigationManager.ShowExportChatGPTDialog();
      },
      (dynamic parameter) =>
      {
        return true;
      });

    /// <summary>
    /// Exports the currently selected subject and its charts in the legacy file format
    /// </summary>
    public static Command ExportLegacy = new Command(
      (dynamic parameter) =>
      {
        // Without a subject in context the export ends silently.
        if (!UIContext.CurrentContext.HasSubject)
          return;

        CPSCore.CPS.Subject subject = SubjectProvider.ActiveSubject.Subject;
        string subjectid = subject.Id;

        FolderBrowserDialog folderDlg = new FolderBrowserDialog();
            // The folder dialog starts at a fixed legacy data folder, and the subject gets its own
            // subfolder beneath whatever is chosen.
            folderDlg.SelectedPath = @"C:\CPS-PRO\DATA";
        if (folderDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
          // the subject's sub folder
          string destFolder = Path.Combine(folderDlg.SelectedPath, subjectid);

          // An existing subject folder is deleted with all its contents only after the user
          // confirms; answering No ends the export with nothing written.
          if (Directory.Exists(destFolder))
          {
            if (System.Windows.MessageBox.Show(I18n.tr("cpsproi18n_user_exportlegacy_subject_exists_overwrite"), "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
              Directory.Delete(destFolder, true);
            }
            else
            {
              return;
            }
          }
               
          // save the subject
          subject.GetSerializer(SerializerKind.Legacy).Serialize(subject, string.Format("{0}\\{1}.BIO", destFolder, subjectid));

          // save the charts
          Prinonia.Core.IO.Serializer<Chart> serializer = Global.Serialization.GetSerializer<Chart>(SerializerKind.Legacy);
          // Charts are read through the CPSpro2010 serializer but written through the legacy
          // serializer fetched above.
          foreach (Chart chart in subject.GetObjects<Chart>(SerializerKind.CPSpro2010))
          {
            // The extension is C plus the one-based chart index padded to two digits; for subject
            // id A1, chart index 0 gives A1.C01 and index 11 gives A1.C12.
            var chartFile = string.Format("{0}.C{1:00}", subjectid, chart.Index + 1);
            serializer.Serialize(chart, string.Format("{0}\\{1}", destFolder, chartFile));
          }
        }
      },
      (dynamic parameter) =>
      {
        return true;
      });
    #endregion

    #region private fields
    /// <summary>
    /// Reference to the Log Viewer window, if it is showing, or null if not
    /// </summary>
    private static LogViewer _logWindowRef = null;
    #endregion

    #region private methods

    /// <summary>
    /// Firmware update for the CPS-PRO device
    /// </summary>
    private static void CPSProFirmwareUpdate(string activeDeviceName, RecordingDevice activePolygraphDevice)
    {
        // The loader is expected as loader.exe inside the device's firmware folder, and the file
        // dialog opens in that same folder.
        var firmwarePath = CPSproDevice.GetFirmwarePath();
        string exePath = System.IO.Path.Combine(firmwarePath, "loader.exe");
        if (File.Exists(exePath))
        {
          try
          {
            // use the file dialog to select a firmware image
            string firmware = NavigationManager.ShowOpenFileDialog(
              Path.GetDirectoryName(exePath),
              "Select Firmware",
              "Firmware Image (*.dld)|*.dld");

            // start the loader
            if (firmware != null)
            {
              // Runs only when the dialog returned a path; the process is started and not waited
              // on, so the command returns while the loader keeps running.
              ProcessStartInfo startInfo = new ProcessStartInfo(exePath);
              string currentLanguageCode = I18n.GetCurrentLanguageCode();
              // The image path and language code are joined with slashes; for image C:\fw\a.dld
              // and language code en the arguments become /C:\fw\a.dld/en.
              startInfo.Arguments = string.Format("/{0}/{1}", firmware, currentLanguageCode);
              Process myProcess = new System.Diagnostics.Process();
              myProcess.StartInfo = startInfo ;
              myProcess.Start() ;
            }
          }
          catch (Exception err)
          {
            // Failures from the file dialog or from starting the process are logged and shown to
            // the user; nothing is rethrown.
            Log.LogError("Error starting firmware update process", err);
            NavigationManager.ShowError(I18n.tr("cpsproi18n_updatefirmware__error_starting_process"), activeDeviceName + " - " + I18n.tr("cpsproi18n_updatefirmware__error_starting_process_title"));
          }
        }
        else
        {
          // The full expected loader path is logged so the missing file can be located.
          Log.LogMessage("Error starting firmware update process - the loader executable was not found at (" + exePath + ")");
          NavigationManager.ShowError(I18n.tr("cpsproi18n_updatefirmware__error_loader_missing"), activeDeviceName + " - " + I18n.tr("cpsproi18n_updatefirmware__error_loader_missing_title"));
        }
    }

    /// <summary>
    /// Firmware update for the CPS-Elite device
    /// </summary>   
    #pragma warning disable VSTHRD100
    private static async void CPSEliteFirmwareUpdate(RecordingDevice activePolygraphDevice)
    #pragma warning restore VSTHRD100
    {
        elitefirmwareburner_ui.UILogger uilogger = new elitefirmwareburner_ui.UILogger();
        // The same acquirer id is passed to the release in the finally block, pairing the release
        // with this acquisition.
        string acquirerId = nameof(User) + "." + nameof(CPSEliteFirmwareUpdate);
        bool deviceAcquired = false;
        try
        {
            PolygraphDevice polygraphDevice = await Global.PolygraphDeviceService.AcquireActiveDevice(new AcquisitionInfo(acquirerId, true, false));
            // Set only after the await returns, so if acquisition throws, the finally block skips
            // the release.
            deviceAcquired = true;

            // The connection is checked after acquiring, so a disconnected device is still
            // released by the finally block.
            if (polygraphDevice is object && polygraphDevice.IsConnected)
            {
                elitefirmwareburner_ui.EliteFirmwareBurnerViewModel viewModel = new elitefirmwareburner_ui.EliteFirmwareBurnerViewModel(polygraphDevice as Prinonia.Polygraph.ICPSEliteInstrument, uilogger);
                elitefirmwareburner_ui.EliteFirmwareBurnerView fwBurnerView = new elitefirmwareburner_ui.EliteFirmwareBurnerView(viewModel);

                //See if there are any firmware updates available and set the latest
                //one in FirmwareBurnerViewModel
                var firmwarePath = CPSEliteInstrument.GetFirmwarePath();
                // If the firmware folder does not exist, the burner dialog still opens, just
                // without a preselected bundle.
                if (Directory.Exists(firmwarePath))
                {
                    var files = Global.FileSystem.EnumerateFiles(firmwarePath, "*.cpfw");
                    Prinonia.Core.Firmware.FirmwareBundle latestBundle = null;
                    string latestPath = null;
                    foreach (var file in files)
                    {
                        // Each .cpfw file is loaded on its own; one that fails to open or parse is
                        // logged to the burner's logger and skipped, leaving the others in the
                        // comparison.
                        try
                        {
                            using (var fileStream = Global.FileSystem.OpenFile(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                var bundle = Prinonia.Core.Firmware.FirmwareBundle.Load(fileStream);

                                // The strict comparison keeps the first file seen among equal
                                // versions; for files at versions 1.2, 1.5 and 1.5 in enumeration
                                // order, the first 1.5 file is chosen.
                                if (latestBundle == null || latestBundle.Metadata.Version < bundle.Metadata.Version)
                                {
                                    latestBundle = bundle;
                                    latestPath = file;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            uilogger.Log(LogLevel.Error, "Commands.Users.User.CPSEliteFirmwareUpdate", "An error occurred while reading firmware information: " + ex.Message);
                        }
                    }

                    // Stays null when no file loaded successfully, and then nothing is
                    // preselected.
                    if (latestBundle is object)
                    {
                        viewModel.SelectFirmwareBundle(latestBundle, latestPath);
                    }
                }

                // ShowDialog blocks until the burner window closes, so the device stays acquired
                // for the whole burn.
                fwBurnerView.ShowDialog();
            }
            else
            {
                Log.LogMessage("Error starting firmware update process: " + activePolygraphDevice.DisplayName + " instrument is not connected");
                NavigationManager.ShowError(I18n.tr("cpsproi18n_err_cannot_update_firmware_instrument_disconnected"), activePolygraphDevice.DisplayName);
            }
        }
        catch(DeviceAcquisitionFailedException)
        {
            // Acquisition failed, so deviceAcquired is still false and the finally block does not
            // release anything.
            Log.LogMessage("Error starting firmware update process: " + activePolygraphDevice.DisplayName + " instrument is already in use, exclusively");
            NavigationManager.ShowError(I18n.tr("cpsproi18n_err_cannot_update_firmware_instrument_in_use"), activePolygraphDevice.DisplayName);
        }
        catch (SourceNotFoundException)
        {
            // The device service reports an instrument that is not plugged in this way.
            Log.LogMessage("Error starting firmware update process: " + activePolygraphDevice.DisplayName + " instrument is not connected");
            NavigationManager.ShowError(I18n.tr("cpsproi18n_err_cannot_update_firmware_instrument_disconnected"), activePolygraphDevice.DisplayName);
        }
        finally
        {
            if (deviceAcquired)
            {
                // Awaited inside finally, so the release also runs after either of the handled
                // errors once the device had been acquired.
                await Global.PolygraphDeviceService.ReleaseActiveDevice(acquirerId);
            }
        }
    }
    #endregion
  }
}
