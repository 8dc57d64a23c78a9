/*
 * Builds every tool command once, in the static constructor. The functionality check opens a
 * preconfigured subject profile, and it is enabled only while no chart is recording; chart
 * recording start and stop events make it re-check that state. The recorder and replay commands
 * open, or reuse, single windows kept on Global. Another command runs EPMConfig.exe from the entry
 * assembly's folder while a named pipe server collects its output. Every window command except the
 * video recorder returns early during a functionality check.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using Log = CPSProUI.Log;


namespace CPSProUI.Commands
{
    public static class Tools
    {
        /// <summary>
        /// Functionality Check (preconfigured check)
        /// </summary>
        public static Command FunctionalityCheckCommand;

        public static Command ShowVideoRecorder;

        public static Command ShowAudioRecorder;

        public static Command ShowVideoReplay;

        public static Command ShowAudioReplay;

        public static Command FixUSBDeviceSettingsCommand;

        /// <summary>
        /// Runs once, before Tools is first used; the event subscriptions at the end depend on
        /// FunctionalityCheckCommand being assigned above them.
        /// </summary>
        static Tools()
        {
            FunctionalityCheckCommand = new Command(a =>
            {
                NavigationManager.Navigate();
                // The subject comes from FunctionalityCheckProvider, not from the active subject,
                // and is wrapped by SubjectProvider.Create before the profile is shown.
                NavigationManager.ShowSubjectProfile(Providers.SubjectProvider.Create(Providers.FunctionalityCheckProvider.Instance.Subject), true);
            },
            a => !Global.IsChartRecording);

            ShowVideoRecorder = new Command
            (
                (parameter) =>
                {
                    Global.ShowCameraView(false);
                },
                CommandBroadcaster.ActiveSubject | CommandBroadcaster.WorkspaceNotReadonly
            );

            ShowAudioRecorder = new Command
            (
                (parameter) =>
                {
                    if (UIContext.CurrentContext.IsFunctionaliltyCheck)
                        return;

                    // A subject flagged as needing newer software gets an error dialog naming it,
                    // and no recorder window is opened.
                    if (Providers.SubjectProvider.ActiveSubject.Subject.RequiresNewerSoftware)
                    {
                        NavigationManager.ShowSubjectRequiresNewerVersionError(Providers.SubjectProvider.ActiveSubject.Subject,
                                i18n.I18n.tr("cpsproi18n_info_subject_requires_newer_software_cannot_record_audio"));
                        return;
                    }

                    // Only one recorder window exists: it is created on first use, owned by the
                    // main window and stored back in Global, so later calls reuse it.
                    var m_AudioRecordingWindow = Global.AudioRecordingWindow;
                    if (m_AudioRecordingWindow == null)
                    {
                        m_AudioRecordingWindow = new AudioRecorderWindow();
                        // set ownership
                        m_AudioRecordingWindow.Owner = Application.Current.MainWindow;
                        Global.AudioRecordingWindow = m_AudioRecordingWindow;
                    }

                    // set the visible
                    m_AudioRecordingWindow.Show();
                    // Setting Normal after Show restores a minimized window, so repeating the
                    // command brings it back.
                    m_AudioRecordingWindow.WindowState = System.Windows.WindowState.Normal;
                    
                },
                CommandBroadcaster.ActiveSubject | CommandBroadcaster.WorkspaceNotReadonly
            );

            ShowVideoReplay = new Command
            (
                (parameter) =>
                {
                    if (UIContext.CurrentContext.IsFunctionaliltyCheck)
                        return;

                    // Open Video Form up here 
                    if (Global.VideoForm == null)
                    {
                        Global.VideoForm = new VideoWindow();
                        Global.VideoForm.Owner = Application.Current.MainWindow;
                    }

                    Global.VideoForm.Show();
                    Global.VideoForm.WindowState = System.Windows.WindowState.Normal;

                    // LoadVideo runs only while the window has no media, so reopening an already
                    // loaded window keeps its video.
                    if (!Global.VideoForm.HasMediaLoaded)
                        Global.VideoForm.LoadVideo();
                },
                CommandBroadcaster.ActiveSubject | CommandBroadcaster.WorkspaceNotReadonly
            );

            ShowAudioReplay = new Command
            (
                (parameter) =>
                {
                    if (UIContext.CurrentContext.IsFunctionaliltyCheck)
                        return;

                    // Same single-window pattern as the recorder: created once, owned by the main
                    // window, kept in Global.AudioPlayer.
                    var m_AudioPlayer = Global.AudioPlayer;
                    if (m_AudioPlayer == null)
                    {
                        m_AudioPlayer = new AudioPlayerWindow();
                        // set ownership
                        m_AudioPlayer.Owner = Application.Current.MainWindow;
                        Global.AudioPlayer = m_AudioPlayer;
                    }

                    // set the visible
                    m_AudioPlayer.Show();
                    m_AudioPlayer.WindowState = System.Windows.WindowState.Normal;
                },
                CommandBroadcaster.ActiveSubject | CommandBroadcaster.WorkspaceNotReadonly
            );

            FixUSBDeviceSettingsCommand = new Command(a =>
            {
                Log.LogMessage("Starting EPMConfiguration to update CPSpro devices power management configuration..");
                // The pipe server is created before EPMConfig starts, so it is already waiting
                // when the tool connects; its name matches the pipe path passed as an argument.
                ProcessExecutor executor = new ProcessExecutor("CPSproUI.EPMPipe");
                executor.OnClientDisconnected += (i, b) =>
                {
                    // OnClientDisconnected fires when a pipe read returns 0 bytes; by then
                    // GetAllMessageLog holds every complete message received, one per line.
                    string log = executor.GetAllMessageLog();
                    Log.LogMessage(log);

                    // Success depends only on this exact text in the log; an empty or differently
                    // worded log shows the error toast.
                    if (!log.Contains("Instances with errors: 0"))
                    {
                        NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_devices_fixpowermanagementsettings_notification_errorsmessage"), Prinonia.Controls.NotificationType.Error, true);
                    }
                    else
                    {
                        NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_devices_fixpowermanagementsettings_notification_successmessage"), Prinonia.Controls.NotificationType.Success, false);
                    }
                };
                executor.OnMesssageReceived += (o, mea) =>
                {
                    // Each complete message is also echoed to the console as it arrives.
                    Console.WriteLine(mea.Message);
                };

                string exePath = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetEntryAssembly().Location),
                    "EPMConfig.exe"
                    );

                try
                {
                    // Passes a fixed first argument, then the full path of the pipe created above.
                    var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(exePath, @"VID_11AE&PID_07C1 \\.\pipe\CPSproUI.EPMPipe"));
                    // Blocks the command until EPMConfig exits; Start can return null when no new
                    // process is started, hence the null-conditional.
                    process?.WaitForExit();
                }
                catch (Exception ex)
                {
                    // A missing or unstartable exe ends up here: the path is logged and an error
                    // toast is shown.
                    Log.LogError("Could not start EPM to check and update CPS devices power management settings. (" + exePath + ")", ex);
                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_devices_fixpowermanagementsettings_epmnotfound"), Prinonia.Controls.NotificationType.Error, true);
                }
                finally
                {
                    // The pipe is closed after the process exits or fails to start, so no server
                    // is left waiting.
                    executor?.Close();
                }

            }, a =>
            {
                // This command is always enabled.
                return true;
            });

            // The static handlers stay subscribed for the life of the application.
            Global.ChartRecordingStarted += HandleGlobalChartRecordingStateChanged;
            Global.ChartRecordingStopped += HandleGlobalChartRecordingStateChanged;
        }

        private static void HandleGlobalChartRecordingStateChanged(object sender, EventArgs e)
        {
            // Makes bound controls re-evaluate the !Global.IsChartRecording predicate.
            FunctionalityCheckCommand.RaiseCanExecuteChanged();
        }
    }
}
