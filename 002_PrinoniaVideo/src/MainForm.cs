using System.Drawing.Imaging;
using Leadtools.Multimedia;
using Prinonia.IO;
using PrinoniaVideo.i18n;

namespace Prinonia.Video
{
    /// <summary>
    /// The recording window: the capture control with its overlays, and under it the record, snapshot and options
    /// buttons, the camera and microphone choice and the microphone meter. The parent's commands (Prinonia.IO) are
    /// carried out on the UI thread once the capture setup has completed; ">running" tells the parent it is ready.
    /// </summary>
    public class MainForm : CustomTitleBarForm
    {
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly Bitmap[] RecordingImages =
        {
            Properties.Resources.Video_Icon_Record_1_4, Properties.Resources.Video_Icon_Record_1_2,
            Properties.Resources.Video_Icon_Record_3_4, Properties.Resources.Video_Icon_Record_Full
        };
        private const string None = "None";
        private readonly CaptureCtrl captureCtrl = new CaptureCtrl { Dock = DockStyle.Fill };
        private readonly VideoIOClient videoIOClient = new VideoIOClient();
        private readonly ConfigurationWrapper config;
        private readonly Button recordButton;
        private readonly ComboBox cameraBox, microphoneBox;
        private readonly MicrophoneProgressBar microphoneBar;
        private readonly System.Windows.Forms.Timer meterTimer = new System.Windows.Forms.Timer { Interval = 100 };
        private CaptureCtrlWrapper wrapper;
        private bool ready, directSnapshots = Environment.GetEnvironmentVariable("RUNTIME_MODE") == "DirectSnapshots";
        private string videoPath, snapshotFolder, recordingFile;
        private int ticks;

        public MainForm(string languageCode)
        {
            I18n.SetLanguage(languageCode);
            Text = I18n.tr("main_title");
            Icon = Properties.Resources.Video_64x641;
            ClientSize = new Size(800, 500);
            BackColor = Color.Black;
            // The settings live in the user's profile folder when the parent gives one, else beside the program.
            string profilePath = Environment.GetEnvironmentVariable("PROFILE_PATH");
            config = new ConfigurationWrapper(string.IsNullOrEmpty(profilePath) ? null : Path.Combine(profilePath, "VideoCaptureSettings.config"));
            config.Load();
            TopMost = config.MakeTopMost;

            var bar = new CustomTableLayoutPanel { Dock = DockStyle.Bottom, Height = 34, ColumnCount = 6, BackColor = TitleBarColor };
            recordButton = AddButton(bar, I18n.tr("main_record"), Properties.Resources.Video_Icon_Record_Empty, () => { if (IsRecording) _ = StopRecording(); else StartRecording(); });
            AddButton(bar, I18n.tr("main_snapshot"), Properties.Resources.Camera_64x64, TakeSnapshot);
            AddButton(bar, I18n.tr("main_options"), Properties.Resources.Video_64x64, ShowOptions);
            cameraBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            microphoneBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Fill };
            microphoneBar = new MicrophoneProgressBar { Dock = DockStyle.Fill, Text = I18n.tr("main_microphone") };
            bar.Controls.AddRange(new Control[] { cameraBox, microphoneBox, microphoneBar });
            recordButton.Enabled = !directSnapshots;

            Controls.Add(captureCtrl);
            Controls.Add(bar);
            SetupCustomTitleBar();
            meterTimer.Tick += (s, e) => UpdateMeterAndStatus();
        }

        private bool IsRecording => wrapper?.TryGetCaptureState() == CaptureState.Capturing;

        private static Button AddButton(Control bar, string text, Image image, Action click)
        {
            var button = new Button { Text = text, Image = image, ImageAlign = ContentAlignment.MiddleLeft, Dock = DockStyle.Fill, ForeColor = Color.White, FlatStyle = FlatStyle.Flat };
            button.Click += (s, e) => click();
            bar.Controls.Add(button);
            return button;
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Created once the window exists: the wrapper sets the control up on this thread after a short delay.
            wrapper = new CaptureCtrlWrapper(captureCtrl, videoIOClient, config);
            wrapper.VideoSetupCompleted += (s, args) => OnVideoSetupCompleted();
        }

        private void OnVideoSetupCompleted()
        {
            // The wrapper's watchdog can raise the event a second time.
            if (ready) return;
            ready = true;
            FillDeviceChoices();
            if (directSnapshots) wrapper.SetSingleCameraLayout(true);
            meterTimer.Start();
            videoIOClient.CommandReceived += (command, fields) =>
            {
                // A command (or the end of stdin) can still arrive while the window is closing.
                try { BeginInvoke(new Action(() => HandleCommand(command, fields))); }
                catch (InvalidOperationException) { }
            };
            if (videoIOClient.HasHost) videoIOClient.Start();
            videoIOClient.Running();
            videoIOClient.Notify(NotificationType.Information, "i18n:prinonia_video_process_started");
            if (config.MicrophoneName == None)
                videoIOClient.Notify(NotificationType.Warning, "i18n:prinonia_video_process_microphone_unavailable");
        }

        private void HandleCommand(string command, string[] fields)
        {
            string Field(int i) => i < fields.Length ? fields[i] : string.Empty;
            try
            {
                switch (command)
                {
                    case VideoIOProtocol.Examiner:
                    case VideoIOProtocol.Subject:
                    case VideoIOProtocol.Session: wrapper.UpdateVideoControlBiometrics(); break;
                    case VideoIOProtocol.VideoPath: videoPath = Field(0); break;
                    case VideoIOProtocol.SnapshotPath: snapshotFolder = Field(0); break;
                    case VideoIOProtocol.Question: AskQuestion(Field(0), Field(1), Field(2)); break;
                    case VideoIOProtocol.EndQuestion: wrapper.UpdateVideoControlBackgroundColour(Color.Black); break;
                    case VideoIOProtocol.ClearQuestion: ClearQuestion(); break;
                    case VideoIOProtocol.Chart: SetChart(Field(0), Field(1)); break;
                    case VideoIOProtocol.ClearChart: SetChart(null, null); ClearQuestion(); break;
                    case VideoIOProtocol.StartRecording: StartRecording(); break;
                    case VideoIOProtocol.StopRecording: _ = StopRecording(); break;
                    case VideoIOProtocol.DirectSnapshotMode:
                        directSnapshots = true;
                        recordButton.Enabled = false;
                        wrapper.SetSingleCameraLayout(true);
                        break;
                    case VideoIOProtocol.Focus:
                        if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
                        Activate();
                        break;
                    case VideoIOProtocol.Exit: Close(); break;
                    default: Logger.Warn("Unknown command from the parent: {0}", command); break;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error carrying out the command {0}", command);
            }
        }

        private void AskQuestion(string type, string label, string text)
        {
            string shown = string.Join(": ", new[] { config.ShowQTag ? label : null, config.ShowQText ? text : null }.Where(p => !string.IsNullOrEmpty(p)));
            wrapper.UpdateVideoControlQTagNText(shown, shown.Length > 0);
            if (config.ShowColourSyncQs) wrapper.UpdateVideoControlBackgroundColour(QuestionColour(type));
            if (config.AllowAutomaticQuestionBookmarks) wrapper.AddBookmark(text, "Question", label);
        }

        private void ClearQuestion()
        {
            wrapper.UpdateVideoControlQTagNText(string.Empty, false);
            wrapper.UpdateVideoControlBackgroundColour(Color.Black);
        }

        /// <summary>The colours the main program gives question types (by their names).</summary>
        private static Color QuestionColour(string type) => type switch
        {
            "Control" => Color.FromArgb(0x8B, 0xC5, 0x3F),
            "Relevant" => Color.FromArgb(0xEC, 0x1C, 0x24),
            "SacrificeRelevant" => Color.FromArgb(0xEF, 0x6C, 0xA8),
            "Symptomatic" => Color.FromArgb(0xFF, 0xD9, 0x00),
            "Neutral" => Color.FromArgb(0x00, 0xAD, 0xEE),
            "Other" => Color.FromArgb(0xF6, 0x92, 0x1E),
            "StartOfChart" or "EndOfChart" => Color.Black,
            _ => Color.FromArgb(0x96, 0x96, 0x96)
        };

        /// <summary>Shows the chart in the running-time label and, while recording, tags the stage as a bookmark.</summary>
        private void SetChart(string chartLabel, string stage)
        {
            wrapper.GetMixedCaptureLabel(4).Text = config.ShowChartInfo && !string.IsNullOrEmpty(chartLabel) ? $"{chartLabel} ({stage}) mm:ss.ff" : "mm:ss.ff";
            if (!string.IsNullOrEmpty(chartLabel)) wrapper.AddBookmark(chartLabel, stage);
        }

        private void StartRecording()
        {
            if (IsRecording) return;
            // A folder gets a file named by date and time, as the main program's video references expect.
            string file = string.IsNullOrEmpty(videoPath) || videoPath.EndsWith(".mp4", StringComparison.OrdinalIgnoreCase) ? videoPath
                : Path.Combine(videoPath, DateTime.Now.ToString("yyyy-MM-dd HH'h'mm'm'ss's'") + ".mp4");
            try
            {
                wrapper.SetTargetFile(file);
                recordingFile = wrapper.GetTargetFile();
                if (string.IsNullOrEmpty(recordingFile)) throw new IOException("No video path to record into");
                if (!wrapper.ReadyRecording())
                {
                    videoIOClient.Notify(NotificationType.Error, "i18n:prinonia_video_process_cannot_record_no_video_input");
                    return;
                }
                wrapper.StartRecording();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is NotSupportedException || e is ArgumentException)
            {
                Logger.Error(e, "Cannot record into {0}", file);
                videoIOClient.Notify(NotificationType.Error, "i18n:prinonia_video_process_cannot_record_dir_error");
                return;
            }
            catch (InvalidOperationException e)
            {
                // The toolkit refuses to capture into a file while its licence leaves the module locked.
                Logger.Error(e, "Recording refused");
                videoIOClient.Notify(NotificationType.Error, "i18n:prinonia_video_process_license_error");
                return;
            }
            recordButton.Text = I18n.tr("main_stop");
            Icon = Properties.Resources.Video_Icon_Record_Full1;
            SendStatus();
            videoIOClient.Notify(NotificationType.Information, "i18n:prinonia_video_recording_started");
            if (config.MicrophoneName == None)
                videoIOClient.Notify(NotificationType.Warning, "i18n:prinonia_video_process_recording_with_no_audio");
        }

        /// <summary>Stops, then writes the bookmarks beside the video and embeds them as chapters (needs ffmpeg).</summary>
        private async Task StopRecording()
        {
            if (!IsRecording) return;
            wrapper.StopRecording();
            recordButton.Text = I18n.tr("main_record");
            recordButton.Image = Properties.Resources.Video_Icon_Record_Empty;
            Icon = Properties.Resources.Video_64x641;
            SendStatus();
            videoIOClient.Notify(NotificationType.Information, "i18n:prinonia_video_recording_stopped");
            await wrapper.SaveBookmarksToFileAsync(recordingFile);
            string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ffmpeg", "ffmpeg.exe");
            await wrapper.AddChaptersToVideoAsync(recordingFile, File.Exists(shipped) ? shipped : "ffmpeg");
        }

        private void TakeSnapshot()
        {
            if (string.IsNullOrEmpty(snapshotFolder))
            {
                Logger.Warn("No snapshot folder has been given");
                return;
            }
            Directory.CreateDirectory(snapshotFolder);
            string path = Path.Combine(snapshotFolder, DateTime.Now.ToString("yyyy-MM-dd HH'h'mm'm'ss's'") + ".jpg");
            using (var image = new Bitmap(captureCtrl.Width, captureCtrl.Height))
            {
                captureCtrl.DrawToBitmap(image, new Rectangle(Point.Empty, image.Size));
                image.Save(path, ImageFormat.Jpeg);
            }
            videoIOClient.SnapshotSaved(path);
        }

        private void ShowOptions()
        {
            using (var dialog = new OptionsDialog(config))
            {
                dialog.ShowDialog(this);
                if (!dialog.UserConfirmed) return;
            }
            config.Save();
            TopMost = config.MakeTopMost;
            wrapper.SetVideoQuality(config.VideoQuality);
            wrapper.ConfigureCameraLayout();
            wrapper.SetupVideoOverlayOptions();
            if (config.Camera1Name != None) wrapper.UpdateTextOnMixedCaptureDeviceStream(config.TextCam1Label, config.Camera1StreamIndex);
            if (config.Camera2Name != None) wrapper.UpdateTextOnMixedCaptureDeviceStream(config.TextCam2Label, config.Camera2StreamIndex);
            if (config.Camera3Name != None) wrapper.UpdateTextOnMixedCaptureDeviceStream(config.TextCam3Label, config.Camera3StreamIndex);
        }

        /// <summary>Camera 1 and the microphone can be chosen from the devices the capture control lists.</summary>
        private void FillDeviceChoices()
        {
            cameraBox.Items.Add(None);
            cameraBox.Items.AddRange(wrapper.GetVideoDevices().Where(d => !d.FriendlyName.Contains("LEAD")).Select(d => (object)d.FriendlyName).ToArray());
            microphoneBox.Items.Add(None);
            microphoneBox.Items.AddRange(wrapper.GetAudioDevices().TakeWhile(d => !d.FriendlyName.Contains("LEAD")).Select(d => (object)d.FriendlyName).ToArray());
            cameraBox.SelectedItem = config.Camera1Name;
            microphoneBox.SelectedItem = config.MicrophoneName;
            cameraBox.SelectedIndexChanged += (s, e) => ChooseDevice(true);
            microphoneBox.SelectedIndexChanged += (s, e) => ChooseDevice(false);
        }

        private void ChooseDevice(bool video)
        {
            IEnumerable<Device> devices = video ? wrapper.GetVideoDevices() : wrapper.GetAudioDevices();
            Device device = devices.FirstOrDefault(d => d.FriendlyName == (string)(video ? cameraBox : microphoneBox).SelectedItem);
            if (video)
            {
                if (device == null) wrapper.RemoveDeviceFromStream(config.Camera1StreamIndex);
                config.Camera1Name = device?.FriendlyName ?? None;
                config.Camera1GUID = device?.Name ?? None;
            }
            else
            {
                if (device == null) wrapper.RemoveDeviceFromStream(config.MicrophoneStreamIndex, false);
                config.MicrophoneName = device?.FriendlyName ?? None;
                config.MicrophoneGUID = device?.Name ?? None;
            }
            config.Save();
            wrapper.UpdateVideoPreview();
        }

        private void UpdateMeterAndStatus()
        {
            ticks++;
            if (config.MicrophoneName != None) microphoneBar.CurrentValue = Math.Max(0, wrapper.GetAudioMicLevel());
            if (IsRecording) recordButton.Image = RecordingImages[ticks / 5 % RecordingImages.Length];
            if (ticks % 10 == 0) SendStatus();
        }

        private void SendStatus() =>
            videoIOClient.Status((wrapper.TryGetCaptureState() ?? CaptureState.Stopped).ToString(), wrapper.GetCaptureTime());

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            Keys hotkey = config.BookmarkHotkey == "Period" ? Keys.OemPeriod : Enum.TryParse(config.BookmarkHotkey, out Keys key) ? key : Keys.B;
            if (keyData == hotkey && config.AllowExaminerBookmarks && wrapper != null && !(ActiveControl is TextBoxBase)
                && wrapper.AddBookmark(I18n.tr("main_examiner_bookmark"), "Examiner Bookmark"))
            {
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override async void OnFormClosing(FormClosingEventArgs e)
        {
            if (IsRecording)
            {
                // The bookmarks of a recording still running are saved before the window goes.
                e.Cancel = true;
                await StopRecording();
                Close();
                return;
            }
            base.OnFormClosing(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            meterTimer.Stop();
            wrapper?.DisposeCaptureControl();
            base.OnFormClosed(e);
        }
    }
}
