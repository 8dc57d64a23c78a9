/*
 * Hosts a camera window that previews one video input and one audio input, records them to an MP4
 * file and captures still images for the active subject. Loading the window initializes the media
 * filter manager and calls ConnectToCameraDevice. That either auto-selects a device pair and calls
 * StartPreview, or shows a device list whose accept button does so. StartPreview builds a
 * RecordingSession; its before/after recording events switch the buttons and status, and the
 * after-stopped handler writes metadata into the file and rebuilds the preview. Audio buffers
 * arrive through OnAudio, which feeds the level meter and the timer label. The chosen devices are
 * kept in two dictionaries under the single key "A".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using System.Runtime.InteropServices;
using Prinonia.Media.Filters;
using Prinonia.Media;
using Prinonia.Media.Playback;
using CPSProUI.PageControls;
using Prinonia.Media.Presentation;
using Prinonia.Media.Recording;
using Prinonia.Media.Views;
using Prinonia.Controls;
using Screen = System.Windows.Forms.Screen;
using CPSProUI.Controls;
using CPSProUI.Providers;
using CPSProUI.i18n;
using CPSProUI.EventArguments;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for CameraWindow.xaml
    /// </summary>
    public partial class CameraWindow : Window, AudioDelegate
    {
        #region --- Private Fields ---

        /// <summary>
        /// Chosen video device per slot. Only the key "A" is ever written or read, so this holds at
        /// most one device; StartPreview and HandleAfterRecordingStarted read it back.
        /// </summary>
        private Dictionary<string, VideoInputDevice> _selectedVideoInputDevices = new Dictionary<string, VideoInputDevice>();
        /// <summary>
        /// Chosen audio device, keyed the same way as the video dictionary. OnAudio only measures
        /// levels when an entry under "A" exists and the source id is 0.
        /// </summary>
        private Dictionary<string, AudioInputDevice> _selectedAudioInputDevices = new Dictionary<string, AudioInputDevice>();

        /// <summary>
        /// Preview surface placed in videoHost by StartPreview and disposed by StopPreview; null
        /// whenever no video device is selected or no preview is running.
        /// </summary>
        private PreviewWindow _previewWindowA;

        /// <summary>
        /// Current capture graph. It is replaced every time StartPreview runs, including after each
        /// recording stops, so handlers must not keep a reference to an older session.
        /// </summary>
        private RecordingSession _recordingSession;

        /// <summary>
        /// Encoders picked by ConnectToCameraDevice from the registered DMO filters. They are
        /// passed to each new session and their friendly names are written into the recorded file's
        /// metadata; either may be null.
        /// </summary>
        private IDSFilterInfo _selectedVideoEncoder = null;
        private IDSFilterInfo _selectedAudioEncoder = null;

        /// <summary>
        /// Set when recording actually starts (AfterRecordingStarted) and stored as the
        /// "RecordingStartTime" metadata attribute once recording stops.
        /// </summary>
        private DateTimeOffset _recordingStartTime;
        #endregion --- Private Fields ---

        #region --- Public Constructors ---

        // ** constructor - CameraWindow **
        public CameraWindow()
        {
            // Devices are enumerated once, before InitializeComponent, so bindings in the XAML see
            // filled collections on their first read. The lists are not refreshed while the window
            // stays open.
            VideoInputDevicesList = new ObservableCollection<VideoInputDevice>(VideoInputDevice.EnumerateInputDevices());
            AudioInputDevicesList = new ObservableCollection<AudioInputDevice>(AudioInputDevice.EnumerateInputDevices());

            this.InitializeComponent();

            // Copies the main window's font so this separate top-level window renders text the
            // same way; this requires Application.Current.MainWindow to be set already.
            FontFamily = Application.Current.MainWindow.FontFamily;
            FontSize = Application.Current.MainWindow.FontSize;

            Closed += CameraWindow_Closed;
            // The window handle only exists after SourceInitialized, so the message hook that
            // keeps the window on screen is attached there, not in the constructor.
            SourceInitialized += CameraWindow_SourceInitialized;
        }

        #endregion --- Public Constructors ---

        /// <summary>
        /// Installs DragHook on this window's Win32 handle so every position change passes through
        /// it.
        /// </summary>
        private void CameraWindow_SourceInitialized(object sender, System.EventArgs e)
        {
            ((HwndSource)HwndSource.FromVisual((Window)sender)).AddHook(DragHook);
        }

        /// <summary>
        /// Clamps the window inside the primary screen's bounds with a 5-pixel margin by rewriting
        /// the proposed position in WM_WINDOWPOSCHANGING. Example: screen right edge 1920, window
        /// width 400, proposed x 1600; 1600 + 400 &gt; 1915, so x becomes 1915 - 400 = 1515. Right
        /// and bottom are checked before left and top, so a window larger than the screen ends up
        /// pinned to the left/top margin.
        /// </summary>
        private static IntPtr DragHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handeled)
        {
            const int WM_WINDOWPOSCHANGING = 0x0046;
            const int SWP_NOMOVE = 0x0002;

            if (msg == WM_WINDOWPOSCHANGING)
            {
                // lParam points to the native WINDOWPOS the system is about to apply; it is copied
                // into the managed struct so its fields can be tested and changed.
                WINDOWPOS wp = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                // With SWP_NOMOVE set the position fields are not used, so a pure resize is let
                // through unchanged.
                if ((wp.flags & SWP_NOMOVE) != 0) return IntPtr.Zero; // ignore size changes

                Window win = HwndSource.FromHwnd(hwnd).RootVisual as Window;
                if (win == null) return IntPtr.Zero;

                // Tracks whether any edge was corrected, so the struct is only written back and
                // the message only marked handled when something actually changed.
                bool adjusted = false;
                // ** check right side
                var screenRect = Screen.PrimaryScreen.Bounds;
                if (wp.x + wp.cx > screenRect.Right - 5)
                {
                    wp.x = screenRect.Right - 5 - wp.cx;
                    adjusted = true;
                }
                // ** check bottom side of screens
                if (wp.y + wp.cy > screenRect.Bottom - 5)
                {
                    wp.y = screenRect.Bottom - 5 - wp.cy;
                    adjusted = true;
                }
                // ** check left side of screen
                if (wp.x < screenRect.Left + 5)
                {
                    wp.x = screenRect.Left + 5;
                    adjusted = true;
                }

                // ** check top side of screens
                if (wp.y < screenRect.Top + 5)
                {
                    wp.y = screenRect.Top + 5;
                    adjusted = true;
                }


                if (!adjusted) return IntPtr.Zero;

                // Writes the corrected position back into the same native memory so the system
                // applies it. Passing true lets the marshaller release the old contents first,
                // which is harmless for this struct because it has only value fields.
                Marshal.StructureToPtr(wp, lParam, true);
                handeled = true;
            }

            return IntPtr.Zero;
        }

        #region --- Private Methods ---
        /// <summary>
        /// Any attempt to maximize is turned straight back into Normal, so the window never fills
        /// the screen; minimizing is left alone.
        /// </summary>
        protected override void OnStateChanged(System.EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                WindowState = WindowState.Normal;
            }
        }




        #endregion --- Private Methods ---

        #region --- Public Properties ---

        /// <summary>
        /// Mirrors the session's recording state as reported by the recording events; it is not
        /// read from the session itself.
        /// </summary>
        public bool IsRecording
        {
            get { return _isRecording; }
        }

        /// <summary>
        /// Path of the file passed to the last successful StartRecording; SetRecording resets it to
        /// null when starting fails.
        /// </summary>
        public String OutputFilePath
        {
            get { return m_OutputFilePath; }
        }
        #endregion --- Public Properties ---

        public ObservableCollection<VideoInputDevice> VideoInputDevicesList { get; private set;}

        public ObservableCollection<AudioInputDevice> AudioInputDevicesList { get; private set;}


        private bool _isRecording = false;
        private string m_OutputFilePath = null;

        #region --- Private Methods ---

        /// <summary>
        /// When true, a captured frame skips the snapshot preview and goes straight to the crop
        /// dialog, and the window closes once the crop is accepted.
        /// </summary>
        public bool CaptureImageBypassesSaveToProfile { get; set; }

        /// <summary>
        /// Shows the device selection panel, switching each device group between its list and its
        /// "none" label depending on whether any devices were enumerated. The first audio device is
        /// preselected, while the accept button stays disabled until a camera is selected.
        /// </summary>
        private void ShowDeviceList()
        {
            devicesSelectionPanel.Visibility = Visibility.Visible;

            if(VideoInputDevicesList.Count > 0)
            {
                theCameraDevicesStack.Visibility = Visibility.Visible;
                lblNoCameraDevices.Visibility = Visibility.Collapsed;
            }
            else
            {
                theCameraDevicesStack.Visibility = Visibility.Collapsed;
                lblNoCameraDevices.Visibility = Visibility.Visible;
            }

            if(AudioInputDevicesList.Count > 0)
            {
                theAudioDevicesStack.Visibility = Visibility.Visible;
                lblNoAudioDevices.Visibility = Visibility.Collapsed;
                lstAudioDevices.SelectedItem = AudioInputDevicesList[0];
            }
            else
            {
                theAudioDevicesStack.Visibility = Visibility.Collapsed;
                lblNoAudioDevices.Visibility = Visibility.Visible;
            }

            // Each call adds this handler, and only btnAccept_DeviceList_Click removes it, so the
            // accept button is wired to the device-list action only while the panel is in use.
            btnAccept.Click += btnAccept_DeviceList_Click;

            if (lstCameraDevices.SelectedItem != null)
            {
                btnAccept.IsEnabled = true;
            }
            else
            {
                btnAccept.IsEnabled = false;
            }
        }

        /// <summary>
        /// Shows a captured frame for confirmation. The accept/cancel handlers are attached here
        /// and removed by whichever of them runs, so each snapshot gets exactly one pair of
        /// subscriptions.
        /// </summary>
        private void ShowSnapshotDialog(ImageSource bitmapSource)
        {
            if (CaptureImageBypassesSaveToProfile)
            {
                SetSubjectProfileImage(bitmapSource, false);
                return;
            }
            
            videoHost.Visibility = Visibility.Collapsed;
            theSnapshotNotice.Visibility = Visibility.Visible;

            btnAcceptProfilePic.Click += btnAcceptProfilePic_Click;
            btnCancelProfilePic.Click += btnCancelProfilePic_Click;

            btnAcceptProfilePic.IsEnabled = true;
            btnCancelProfilePic.IsEnabled = true;
            // Clears the previous snapshot first, so a null capture leaves an empty preview;
            // btnAcceptProfilePic_Click then saves nothing.
            imgPreviewSnapshot.Source = null;
            if (bitmapSource != null)
            {
                imgPreviewSnapshot.Source = bitmapSource;
            }
        }

        /// <summary>
        /// Method - StopPreview
        /// Stops the video preview
        /// </summary>
        private void StopPreview()
        {
            // Tears down the session and preview surface; it does nothing for parts that are
            // already null, so it can be called repeatedly and is called at the start of
            // StartPreview and ConnectToCameraDevice.
            if (_recordingSession != null)
            {
                try
                {
                    // The handlers are detached before Close, so a session that is being discarded
                    // no longer updates this window's buttons or restarts the preview.
                    _recordingSession.BeforeRecordingStarted -= HandleBeforeRecordingStarted;
                    _recordingSession.AfterRecordingStarted -= HandleAfterRecordingStarted;
                    _recordingSession.AfterRecordingStopped -= HandleAfterRecordingStopped;

                    _recordingSession.Close();
                }
                catch(System.Exception e)
                {
                    Log.LogError("Error stopping video recording preview", e);
                }
                finally
                {
                    // Dispose runs even when Close throws, and the field is cleared afterwards so
                    // no later code touches a disposed session.
                    _recordingSession.Dispose();
                }

                _recordingSession = null;
            }

            // The preview surface is detached from the host before it is disposed, so the layout
            // never holds a disposed child.
            videoHost.Child = null;
            if (_previewWindowA != null)
            {
                _previewWindowA.Dispose();
                _previewWindowA = null;
            }
        }

        // ** method - StartPreview **
        /// <summary>
        /// Method - StartPreview
        /// Starts the preview of the selected web/camera source
        /// </summary>

        private void StartPreview()
        {
            // Always starts from a clean state: any existing session and preview window are
            // disposed before new ones are built.
            StopPreview();

            VideoInputDevice selectedVideoInputDevice = null;
            AudioInputDevice selectedAudioInputDevice = null;

            // Either device may be missing; a preview can run with audio only, video only or
            // neither, and only the video device sets the window title.
            if (_selectedAudioInputDevices.ContainsKey("A"))
            {
                selectedAudioInputDevice = _selectedAudioInputDevices["A"];
            }

            if (_selectedVideoInputDevices.ContainsKey("A"))
            {
                selectedVideoInputDevice = _selectedVideoInputDevices["A"];

                this.Title = selectedVideoInputDevice.FriendlyName;
            }

            try
            {
                Log.LogMessage("Video previw starting for (" + (selectedVideoInputDevice != null ? selectedVideoInputDevice.FriendlyName : "") + "; " + (selectedAudioInputDevice != null ? selectedAudioInputDevice.FriendlyName : "") + ")");

                // A new session is created every time, using the shared filter manager; encoders
                // are set before inputs are added, and a null encoder is passed through as it is.
                _recordingSession = new RecordingSession(MediaHelper.FilterManager, Log.GetMediaLogger());
                _recordingSession.AudioLatency = 100;

                _recordingSession.SetAudioEncoder(_selectedAudioEncoder);
                _recordingSession.SetVideoEncoder(_selectedVideoEncoder);


                // Add audio devices

                if (selectedAudioInputDevice != null)
                {
                    // This window is registered as the AudioDelegate, which is how buffers from
                    // this input reach OnAudio.
                    _recordingSession.AddAudioInput(selectedAudioInputDevice, this);
                }


                // Add video devices

                VideoSource firstVideoSource = null;

                if (selectedVideoInputDevice != null)
                {
                    // The preview is created at the host's current rendered size, so calling this
                    // before layout has run gives a surface sized from whatever
                    // ActualWidth/ActualHeight are at that moment.
                    _previewWindowA = new PreviewWindow((float)videoHost.ActualWidth, (float)videoHost.ActualHeight, "PW-A") ;
                    ((Border)videoHost).SnapsToDevicePixels = true;
                    videoHost.Child = _previewWindowA;
                    _previewWindowA.SnapsToDevicePixels = true;
                    firstVideoSource = _recordingSession.AddVideoInput(selectedVideoInputDevice, _previewWindowA);
                }

                // The recording events are hooked last, only after every input was added without
                // an exception; a failure leaves a session without these handlers and shows an
                // error toast.
                _recordingSession.BeforeRecordingStarted += HandleBeforeRecordingStarted;
                _recordingSession.AfterRecordingStarted += HandleAfterRecordingStarted;
                _recordingSession.AfterRecordingStopped += HandleAfterRecordingStopped;

            }
            catch (System.Exception err)
            {
                Log.LogError("Failed to start video preview.", err);
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_camerawin__failed_start_preview"), NotificationType.Error, true);
            }
        }

        /// <summary>
        /// HandleAfterRecordingStopped
        /// </summary>


        private void HandleAfterRecordingStopped(object sender, System.EventArgs e)
        {
            // Runs when a recording has finished: resets the button and indicator state, stamps
            // the file with metadata and then rebuilds the preview on a fresh session.
            _isRecording = false;
            btnRecord.Content = I18n.tr("cpsproi18n_camerawin__start_recording");
            btnRecord.IsEnabled = true;
            btnCameraDevice.IsEnabled = true;
            ellipseRecording.Visibility = Visibility.Collapsed;

            // Zero levels with recording off reset the meter after the recording ends.
            audioLevelIndicatorA.UpdateStatus(_isRecording, 0.0f, 0.0f, false);

            // Store metadata in file
            if (File.Exists(m_OutputFilePath))
            {
                try
                {
                    // The finished file is reopened as playable media; metadata is only written
                    // when that media object also implements IMetaDataEditor, and errors are
                    // logged without stopping the preview restart below.
                    using (var playableFile = PlayableMedia.FromFile(m_OutputFilePath, MediaHelper.FilterManager))
                    {
                        var fileEditor = playableFile as IMetaDataEditor;

                        if (fileEditor != null)
                        {
                            fileEditor.SetMetadataAttribute("RecordingStartTime", (object)_recordingStartTime);
                            fileEditor.SetMetadataAttribute("VideoEncoder", (object)(_selectedVideoEncoder != null ? _selectedVideoEncoder.FriendlyName : string.Empty));
                            fileEditor.SetMetadataAttribute("AudioEncoder", (object)(_selectedAudioEncoder != null ? _selectedAudioEncoder.FriendlyName : string.Empty));

                            fileEditor.CommitMetadataChanges();
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Log.LogError("An error prevent the metadata from being saved to the media file!", ex);
                }
            }

            // A new session is built after every recording, so the next recording starts from a
            // freshly created graph.
            StartPreview();
        }

        /// <summary>
        /// HandleBeforeRecordingStarted
        /// </summary>

        private void HandleBeforeRecordingStarted(object sender, System.EventArgs e)
        {
            // Disabled while the session prepares to record, so a second click cannot issue
            // another start; HandleAfterRecordingStarted enables it again.
            btnRecord.IsEnabled = false;
        }

        /// <summary>
        /// HandleAfterRecordingStarted
        /// </summary>

        private void HandleAfterRecordingStarted(object sender, System.EventArgs e)
        {
            btnRecord.Content = I18n.tr("cpsproi18n_camerawin__stop_recording");
            btnRecord.IsEnabled = true;
            // Changing devices during a recording is blocked. The button is enabled again in
            // HandleAfterRecordingStopped.
            btnCameraDevice.IsEnabled = false;

            _isRecording = true;

            // Taken after the session reports that recording has started, so the stored start time
            // follows the actual start, not the button click.
            _recordingStartTime = DateTimeOffset.Now;

            ellipseRecording.Visibility = Visibility.Visible;
            var videoSourceExists = _selectedVideoInputDevices.ContainsKey("A") && _selectedVideoInputDevices["A"] != null;
            // The meter shows recording state only when a video device is also selected; with
            // audio only, it keeps showing the idle state.
            audioLevelIndicatorA.UpdateStatus(_isRecording && videoSourceExists, 0.0f, 0.0f, false);
            recInfo.Content = "REC";
        }

        /// <summary>
        /// OnAudio
        /// </summary>

        public void OnAudio(AudioSource audioSource, byte[] buffer, long timestamp)
        {
            AudioInputDevice selectedAudioInputDevice = null;

            if (audioSource.Id == 0 && _selectedAudioInputDevices.ContainsKey("A"))
            {
                selectedAudioInputDevice = _selectedAudioInputDevices["A"];
            }

            if (selectedAudioInputDevice == null) return;

            int samplesMin = int.MaxValue;
            int samplesMax = int.MinValue;
            int samplesRms = 0;
            double samplesAccum = 0;

            // A device configured for 8 bits per sample is read as 2 bytes per frame (one byte per
            // channel); every other setting is read as 4 bytes per frame (two 16-bit channels).
            int bytesPerSample = selectedAudioInputDevice.Config.BitsPerSample == 8 ? 2 : 4;

            for (int i = 0, L = (buffer.Length / bytesPerSample); i < L; i += 10)
            {
                short v1 = 0;
                short v2 = 0;

                if (bytesPerSample == 2) // 8 bits per sample
                {
                    // Unsigned 8-bit samples centre on 128, so subtracting it gives a signed value
                    // in -128..127.
                    v1 = (short)(buffer[i * bytesPerSample + 0] - 128);
                    v2 = (short)(buffer[i * bytesPerSample + 1] - 128);
                }
                else // 16 bits per sample
                {
                    // Each 16-bit sample is little-endian: the high byte is at the odd offset, and
                    // the short cast restores the sign.
                    v1 = (short)((buffer[i * bytesPerSample + 1] << 8) | (buffer[i * bytesPerSample + 0] << 0));
                    v2 = (short)((buffer[i * bytesPerSample + 3] << 8) | (buffer[i * bytesPerSample + 2] << 0));
                }

                double v = (v1 + v2) / 2.0f;
                v /= (bytesPerSample == 2 ? 128.0 : 32767.0);

                samplesAccum += Math.Abs(v);
                samplesRms++;

                int s = (int)Math.Abs(v * 100);
                if (samplesMin > s) { samplesMin = s; }
                if (samplesMax < s) { samplesMax = s; }
            }
            // Until this line samplesRms counts the sampled frames; here it becomes the
            // accumulated absolute level times 100 divided by that count. Example: 100 frames with
            // a total of 25.0 give 25.
            samplesRms = (int)((samplesAccum * 100) / samplesRms);

            if (audioSource.Id == 0)
            {
                // Both values are capped at 100 before going to the meter; this call is made
                // directly from OnAudio, while the label below is updated through the dispatcher.
                audioLevelIndicatorA.UpdateStatus(_isRecording, Math.Min(samplesRms, 100), Math.Min(samplesMax, 100), samplesMax > 95);
            }

            // The label update is queued on the window's UI thread; any error, such as the session
            // having been replaced meanwhile, is only logged.
            this.Dispatcher.BeginInvoke(new Action(() =>
            { 
                try
                {
                    if (_isRecording)
                    {
                        // CurrentPosition is read as seconds and shown as hh:mm:ss; only the Hours
                        // component is shown, so spans of a day or more wrap.
                        var recordSpan = TimeSpan.FromSeconds(_recordingSession.CurrentPosition());
                        recInfo.Content = string.Format("{0:00}:{1:00}:{2:00}", recordSpan.Hours, recordSpan.Minutes, recordSpan.Seconds);
                    }
                    else
                    {
                        recInfo.Content = "READY";
                    }
                }
                catch (System.Exception ex)
                {
                    Log.LogError("Failed to update recording status label", ex);
                }
            }));
        }

        /// <summary>
        /// ConnectToCameraDevice
        /// </summary>

        private bool ConnectToCameraDevice()
        {
            try
            {
                StopPreview();
            }
            catch(System.Exception e)
            {
                Log.LogError("Error stopping camera preview: " + e.Message, e);
            }

            // Without a filter manager, for example when InitializeFilterManager failed in
            // Window_Loaded, nothing can be built; a failure notice is shown instead.
            if (MediaHelper.FilterManager == null)
            {
                Log.LogMessage("Could not initialize camera - the filter manager is not initialized!");
                theCameraFailureNotice.Visibility = Visibility.Visible;
                return false;
            }

            try
            {

                theCameraFailureNotice.Visibility = Visibility.Collapsed;
                var audioEncoders = new List<IDSFilterInfo>();
                var videoEncoders = new List<IDSFilterInfo>();

                foreach (var filter in MediaHelper.FilterManager.EnumerateRegisteredFilters())
                {
                    // Only DMO filters are considered; a filter flagged as an audio encoder is
                    // never also added as a video encoder.
                    if (!filter.FilterType.HasFlag(DSFilterType.DMO))
                    {
                        continue;
                    }

                    if (filter.FilterType.HasFlag(DSFilterType.DMOAudioEncode))
                    {
                        audioEncoders.Add(filter);
                    }
                    else if (filter.FilterType.HasFlag(DSFilterType.DMOVideoEncode))
                    {
                        videoEncoders.Add(filter);
                    }
                }

                // Audio takes the first DMO audio encoder; video takes the first video encoder
                // whose friendly name contains the given text, and null when none matches.
                _selectedAudioEncoder = audioEncoders.FirstOrDefault();
                _selectedVideoEncoder = videoEncoders.Where(ve => ve.FriendlyName.Contains("Intel")).FirstOrDefault();

               

                // Auto-Select a device if there is only one device!
                if (VideoInputDevicesList.Count == 1 && AudioInputDevicesList.Count == 1)
                {
                    var cameraDevice = VideoInputDevicesList[0];

                    // Only a 640x480 configuration at about 30 fps that is not H.264 is accepted;
                    // if the camera has none, no video device is stored and the device list is
                    // shown instead.
                    foreach (var configuration in cameraDevice.Configurations())
                    {
                        if (configuration.Width == 640 && configuration.Height == 480 && Math.Abs(configuration.Fps - 30.0f) < 0.1f && !configuration.Is_H264)
                        {
                            cameraDevice.Configuration = configuration;
                            if (_selectedVideoInputDevices.ContainsKey("A") == true)
                            {
                                _selectedVideoInputDevices["A"] = cameraDevice;
                            }
                            else
                            {
                                _selectedVideoInputDevices.Add("A", cameraDevice);
                            }
                            break;
                        }
                    }
                    
                    var audioDevice = AudioInputDevicesList[0];

                    // Among the 16-bit stereo configurations above 11500 samples per second, the
                    // loop keeps the lowest rate. Example: 44100, 22050, 48000 in that order give
                    // 44100, then 22050, and 48000 is skipped, so 22050 is chosen.
                    AudioConfiguration? goodConfiguration = null;
                    foreach (AudioConfiguration configuration in audioDevice.Configurations())
                    {
                        if (configuration.BitsPerSample == 16 && configuration.Channels == 2 && configuration.SamplesPerSecond > 11500)
                        {
                            if (goodConfiguration != null && goodConfiguration.Value.SamplesPerSecond <= configuration.SamplesPerSecond) continue;
                            goodConfiguration = configuration;
                        }
                    }

                    if (goodConfiguration != null)
                    {
                        audioDevice.Config = goodConfiguration.Value;
                        if (_selectedAudioInputDevices.ContainsKey("A"))
                        {
                            _selectedAudioInputDevices["A"] = audioDevice;
                        }
                        else
                        {
                            _selectedAudioInputDevices.Add("A", audioDevice);
                        }
                    }
                }

                // Both slots must be filled to preview directly; a missing or unsuitable device
                // falls back to manual selection.
                if (_selectedVideoInputDevices.ContainsKey("A") && _selectedAudioInputDevices.ContainsKey("A"))
                {
                    StartPreview();
                }
                else
                {
                    ShowDeviceList();
                }
            }
            catch (Exception e)
            {
                Log.LogError("Error starting preview: " + e.Message, e);
            }
            return false;
        }

        // ** method - SetRecording **
        /// <summary>
        /// Method - SetRecording
        /// Set the recording to a given source
        /// </summary>

        private bool SetRecording()
        {
            try
            {
                if (_recordingSession != null)
                {
                    String strVideoDestination = MediaHelper.GetSubjectVideosFolder();
                    if (!Directory.Exists(strVideoDestination))
                        Directory.CreateDirectory(strVideoDestination);

                    String strV = strVideoDestination + Global.DateString + ".mp4";

                    m_OutputFilePath = strV;
                    // The return value only says whether recording was requested; _isRecording is
                    // set later by HandleAfterRecordingStarted.
                    if (_recordingSession.StartRecording(m_OutputFilePath))
                    {
                        MediaHelper.StoreVideoPathOnChart(m_OutputFilePath);
                        return true;
                    }
                }
            }
            catch (System.Exception err)
            {
                Log.LogError("Error starting recording: " + err.Message, err);
            }

            m_OutputFilePath = null;

            return false;
        }

        // ** method - StartRecording **
        /// <summary>
        /// Method - StartRecording
        /// start the recording of the question
        /// </summary>
        /// <returns>The success of the operation is represented by a boolean.</returns>

        public bool StartRecording()
        {
            // Recording requires a loaded subject and is refused while already recording.
            if (UIContext.CurrentContext.HasSubject && !_isRecording)
			{
                if (!SetRecording())
                    return false;
				return true;

			}
			return false;
        }

        // ** method - StopRecording **
        /// <summary>
        /// Method - StopRecording
        /// stop the recording of the question
        /// </summary>
        /// <returns>The success of the operation is represented by a boolean.</returns>

        public bool StopRecording()
        {
            // Only stops when a subject is loaded and a recording is in progress. A true result
            // means the stop was requested; the UI reset and the preview restart happen in
            // HandleAfterRecordingStopped.
            if (UIContext.CurrentContext.HasSubject && _isRecording && _recordingSession != null)
			{
                try
                {
                    _recordingSession.StopRecording();
					return true;
				}
                catch (System.Exception se)
                {
                    Log.LogError("Cannot stop recording",se);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_camerawin__failed_stop_recording"), NotificationType.Error, false);
                }
			}
			return false;
        }


        #endregion --- Private Methods ---

        #region --- Public Events ---

        /// <summary>
        /// Applies the device list choice. The camera takes its 640x480 ~30 fps non-H.264
        /// configuration and the microphone its first 16-bit stereo configuration. The preview is
        /// restarted if a camera was chosen; otherwise the window closes.
        /// </summary>
        private void btnAccept_DeviceList_Click(object sender, RoutedEventArgs e)
        {
            devicesSelectionPanel.Visibility = Visibility.Collapsed;
            theCameraDevicesStack.Visibility = Visibility.Collapsed;
            lblNoCameraDevices.Visibility = Visibility.Collapsed;

            theAudioDevicesStack.Visibility = Visibility.Collapsed;
            lblNoAudioDevices.Visibility = Visibility.Collapsed;

            // Detached here, so the next ShowDeviceList call attaches it once more.
            btnAccept.Click -= btnAccept_DeviceList_Click;

            var selectedCameraDevice = lstCameraDevices.SelectedItem as VideoInputDevice;
            var selectedAudioDevice = lstAudioDevices.SelectedItem as AudioInputDevice;

            if (selectedCameraDevice != null)
            {
                // If the selected camera has no matching configuration, the slot keeps its
                // previous device, and StartPreview below still uses that previous device.
                foreach (var configuration in selectedCameraDevice.Configurations())
                {
                    if (configuration.Width == 640 && configuration.Height == 480 && Math.Abs(configuration.Fps - 30.0f) < 0.1f && !configuration.Is_H264)
                    {
                        selectedCameraDevice.Configuration = configuration;
                        if (_selectedVideoInputDevices.ContainsKey("A"))
                        {
                            _selectedVideoInputDevices["A"] = selectedCameraDevice;
                        }
                        else
                        {
                            _selectedVideoInputDevices["A"] = selectedCameraDevice;
                        }
                        break;
                    }
                }
            }

            if (selectedAudioDevice != null)
            {
                foreach (AudioConfiguration configuration in selectedAudioDevice.Configurations())
                {
                    // Unlike the automatic path, any sample rate is accepted here, and the first
                    // matching configuration wins.
                    if (configuration.BitsPerSample == 16 && configuration.Channels == 2)
                    {
                        selectedAudioDevice.Config = configuration;
                        if (_selectedAudioInputDevices.ContainsKey("A"))
                        {
                            _selectedAudioInputDevices["A"] = selectedAudioDevice;
                        }
                        else
                        {
                            _selectedAudioInputDevices["A"] = selectedAudioDevice;
                        }
                        break;
                    }
                }
            }

            if (selectedCameraDevice != null)
            {
                StartPreview();
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Discards the snapshot and returns to the live video, removing both dialog handlers so
        /// the next ShowSnapshotDialog starts without them.
        /// </summary>
        private void btnCancelProfilePic_Click(object sender, RoutedEventArgs e)
        {
            btnAcceptProfilePic.Click -= btnAcceptProfilePic_Click;
            btnCancelProfilePic.Click -= btnCancelProfilePic_Click;

            videoHost.Visibility = Visibility.Visible;
            theSnapshotNotice.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Saves the snapshot as a JPEG in the subject's images folder when that folder is known,
        /// and optionally passes it on to the crop dialog to become the profile picture.
        /// </summary>
        private void btnAcceptProfilePic_Click(object sender, RoutedEventArgs e)
        {
            btnAcceptProfilePic.Click -= btnAcceptProfilePic_Click;
            btnCancelProfilePic.Click -= btnCancelProfilePic_Click;

            theSnapshotNotice.Visibility = Visibility.Collapsed;
            videoHost.Visibility = Visibility.Visible;

            if (imgPreviewSnapshot.Source != null)
            {
                // Get current date time as file name
                var strCurrentDateTime = Global.DateString;
                
                //-- save the still image to the database
                var folder = MediaHelper.GetSubjectImagesFolder();

                if (folder != null)
                {

                    var filename = folder + strCurrentDateTime + ".jpg";

                    // FileMode.Create overwrites an existing file with the same date-based name.
                    using (var filestream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                    {
                        var encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder
                        {
                            Frames = { System.Windows.Media.Imaging.BitmapFrame.Create(imgPreviewSnapshot.Source as System.Windows.Media.Imaging.BitmapSource) }
                        };

                        encoder.Save(filestream);
                    }
                }
                if (chkUseAsSubjectImage.IsChecked.Value == true)
                {
                    SetSubjectProfileImage(imgPreviewSnapshot.Source, true);
                }
            }
        }

        /// <summary>
        /// Hides the camera window and opens a modal crop dialog for the active subject; it does
        /// nothing when no subject is loaded. Accepting saves the cropped image as "-profile.jpg",
        /// sets it on the subject, saves the model, refreshes the chart thumbnail if that page is
        /// showing, and then either shows this window again or closes it. Cancelling always shows
        /// it again.
        /// </summary>
        private void SetSubjectProfileImage(ImageSource imageSource, bool returnToCamera)
        {
            var subject = SubjectProvider.ActiveSubject;
            if(subject != null) // If no subject loaded, ignore this request.
            {
                var imageCropperControl = new ImageCropperControl()
                {
                    OriginalImage = imageSource as BitmapSource
                };
                Hide();
                var dialog = new ModalDialogDelegate(I18n.tr("cpsproi18n_image_preview_window_title"),
                (RoutedEventHandler)((s, rea) =>
                {
                    // Get current date time as file name
                    var strCurrentDateTime = Global.DateString;


                    //-- save the still image to the database
                    var folder = MediaHelper.GetSubjectImagesFolder();
                    var filename = folder + strCurrentDateTime + "-profile.jpg";

                    if (folder != null)
                    {   
                       using (var filestream = new FileStream(filename, FileMode.Create, FileAccess.Write))
                       {
                          var encoder = new System.Windows.Media.Imaging.JpegBitmapEncoder
                          {
                               Frames = { System.Windows.Media.Imaging.BitmapFrame.Create(imageCropperControl.CroppedImage) }
                          };
                          encoder.Save(filestream);
                       }
                    }

                    //-- Try to set the subject image
                    subject.SetProfileImage(imageCropperControl.CroppedImage, strCurrentDateTime, filename, DateTime.Now);
                    subject.SaveModel();

                    //-- update the displayed image on the Subject Chart Control
                    if (NavigationManager.CurrentContentIsSubjectProfile)
                    {
                        // The direct cast relies on CurrentContentIsSubjectProfile being true only
                        // when the current page is a SubjectChartControl.
                        var scc = (SubjectChartControl)NavigationManager.CurrentContentPage;
                        if (scc != null)
                        {
                            scc.imgSubjectThumbnail.Source = imageCropperControl.CroppedImage;
                        }
                    }
                    if (returnToCamera)
                    {
                        Show();
                    }
                    else
                    {
                        Close();
                    }
                }), (RoutedEventHandler)((a, b) =>
                {
                    Show();
                }));

                NavigationManager.ShowModalDialog(imageCropperControl, dialog);
            }
        }

       


        /// <summary>
        /// Toggles recording for the loaded subject. When a stop cannot be requested, the preview
        /// is rebuilt so the window is not left with a stuck session.
        /// </summary>
        private void btnRecord_Click(object sender, RoutedEventArgs e)
        {
            try{
                
                if (UIContext.CurrentContext.HasSubject && !_isRecording)
                {
                    StartRecording();
                    return;
                }   
                else if (UIContext.CurrentContext.HasSubject && _isRecording)
                {
                    if (!StopRecording())
                    {
                        StartPreview();
                    }
                }
                
            }
            catch (System.Exception err)
            {
                Log.Debug ("Exception", "Error Occured: \n\n" + err.Message + "\n\n" + err.StackTrace);
            }
        }

        private void btnScreenCap_Click(object sender, RoutedEventArgs e)
        {
            // Still capture is refused while the chart is being recorded, and a notification is
            // shown instead.
            if (Global.IsChartRecording)
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_image_capture_unavailable_chartrec"), NotificationType.Notification, true);
            }
            else
            {
                if (_recordingSession != null)
                {
                    // Capture happens in two steps: the session is told to prepare, and 500 ms
                    // later a one-shot timer (a period of -1 disables repeats) queues
                    // CompleteImageCapture on the UI thread.
                    _recordingSession.PrepareCaptureImage();
                    var timer = new Timer
                        (new TimerCallback
                        (delegate (object o)
                        {
                            Dispatcher.BeginInvoke(new Action(CompleteImageCapture), null);
                        }),
                         null, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(-1));


                }
            }
        }

        /// <summary>
        /// Inverts the preview flip of every video source in the current session; the new state
        /// lasts until StartPreview creates another session.
        /// </summary>
        private void btnFlipPreview_Click(object sender, RoutedEventArgs e)
        {
            if (_recordingSession != null)
                foreach (var videoSource in _recordingSession.EnumerateVideoSources())
                {
                    videoSource.SetFlipPreview(!videoSource.GetFlipPreview());
                }
        }

        /// <summary>
        /// This method finishes the image capture process which is initiated by the btnScreenCap_Click handler.
        /// </summary>
        private void CompleteImageCapture()
        {
            if (_recordingSession != null)
            {
                try
                {
                    var captureImage = _recordingSession.CaptureImage();

                    ShowSnapshotDialog(captureImage);

                }
                catch (Exception ex)
                {
                    Log.LogError("Image capture failed", ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_camerawin__image_capture_failed"), NotificationType.Error, true);
                }
            }
        }

        /// <summary>
        /// While recording, closing asks for confirmation: "No" keeps the window open, and any
        /// other answer requests a stop before closing. When not recording, the preview is torn
        /// down here.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_isRecording)
            {
                if (NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_confirm_close_recording_message"), I18n.tr("cpsproi18n_confirm_close_title")) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
                else
                {
                    StopRecording();
                }
            }
            else
            {
                StopPreview();
            }
        }

        /// <summary>
        /// Final cleanup after closing: unhooks the subject event, disposes the preview and, even
        /// if that fails, empties the device lists and selections and detaches the window from its
        /// owner.
        /// </summary>
        private void CameraWindow_Closed(object sender, System.EventArgs e)
        {
            SubjectProvider.ActiveSubjectChanged -= HandleActiveSubjectChanged;
            SourceInitialized -= CameraWindow_SourceInitialized;

            try
            {
                StopPreview();
            }
            finally
            {
                VideoInputDevicesList.Clear();
                AudioInputDevicesList.Clear();

                _selectedAudioEncoder = null;
                _selectedVideoEncoder = null;
                _selectedAudioInputDevices.Clear();
                _selectedVideoInputDevices.Clear();

                this.Topmost = false;
                this.Owner = null;
            }
        }

        /// <summary>
        /// Window_Loaded
        /// </summary>

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The record, capture and flip buttons are only enabled once a subject exists;
            // HandleActiveSubjectChanged enables them later if a subject is loaded after the
            // window opens.
            if (UIContext.CurrentContext.HasSubject)
            {
                btnRecord.IsEnabled = true;
                btnScreenCap.IsEnabled = true;
                btnFlipPreview.IsEnabled = true;
            }

            SubjectProvider.ActiveSubjectChanged += HandleActiveSubjectChanged;

            try
            {
                // A failed initialization is only reported here; ConnectToCameraDevice then finds
                // no filter manager and shows the camera failure notice.
                MediaHelper.InitializeFilterManager();
            }
            catch(System.Exception err)
            {
                Log.LogError("Failed to initialize media filter manager", err);
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_media__failed_init_filter_manager"), NotificationType.Error, true);
            }
            
            this.ConnectToCameraDevice();
        }

        /// <summary>
        /// Enables the subject-dependent buttons when a subject becomes available; nothing is
        /// disabled again when the subject goes away.
        /// </summary>
        private void HandleActiveSubjectChanged(object sender, MutationEventArgs e)
        {
            if (UIContext.CurrentContext.HasSubject)
            {
                btnRecord.IsEnabled = true;
                btnScreenCap.IsEnabled = true;
                btnFlipPreview.IsEnabled = true;
            }
        }
        #endregion --- Public Events ---
        #region --- API Calls ---

        /// <summary>
        /// Managed copy of the native WINDOWPOS structure used by DragHook; the field order and
        /// sequential layout must match the native one for PtrToStructure and StructureToPtr to
        /// read and write the right memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        /// <summary>
        /// The same message and flag values that DragHook uses as local constants.
        /// </summary>
        internal enum WM
        {
            WINDOWPOSCHANGING = 0x0046
        }

        internal enum SWP
        {
            NOMOVE = 0x0002
        }

        #endregion --- API Calls ---

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// State for the compact-mode toggle in btnMinimize_Click: whether the window is shrunk and
        /// the size to restore.
        /// </summary>
        bool isMinimized;
        double saveWidth;
        double saveHeight;

        /// <summary>
        /// Switches between a compact 250-wide strip and the saved size. Entering compact mode
        /// stores the current height and width; leaving it restores them together with the normal
        /// minimum size of 360 x 314.
        /// </summary>
        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            if(isMinimized)
            {
                Height = saveHeight;
                Width = saveWidth;
                MinWidth = 360.0;
                MinHeight = 314.0;
                isMinimized = false;
            }
            else
            {
                saveHeight = Height;
                // The difference between the window and theBorder gives the space taken outside
                // the border, which is added to the compact height of 66.
                double borderLeftMostXPosDelta = Width - theBorder.ActualWidth;
                double borderTopMostYPosDelta = Height - theBorder.ActualHeight;

                MinHeight = 66 + borderTopMostYPosDelta;
                Height = 66 + borderLeftMostXPosDelta;
                saveWidth = Width;
                MinWidth = 250;
                Width = 250;

                
                // This value only appears in the log line below and does not change the window's
                // position.
                var rightBoundryOfScreen = Math.Max(Screen.PrimaryScreen.Bounds.Right-500, 5);
                var screenCount = Screen.AllScreens.Count();
                Log.LogMessage($"The Primary screen bounds are {Screen.PrimaryScreen.Bounds.ToString()}. Camera window bounds are Left: {this.Left} Top: {this.Top} and old left bounds would have been {rightBoundryOfScreen}. There are {screenCount} Screens detected");

                isMinimized = true;
            }

           }

        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only single clicks start a drag, so a double click on the grid does not begin
            // DragMove.
            if(e.ClickCount == 1)
            { 
                this.DragMove();
            }
        }

        private void lstCameraDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (lstCameraDevices.SelectedItem is VideoInputDevice)
            {
                btnAccept.IsEnabled = true;
            }
            else
            {
                btnAccept.IsEnabled = false;
            }
        }

        /// <summary>
        /// A change in the audio selection alone never enables accepting; it depends only on
        /// whether a camera is selected.
        /// </summary>
        private void lstAudioDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnAccept.IsEnabled = lstCameraDevices.SelectedItem is VideoInputDevice;
        }

        private void btnCameraDevice_Click(object sender, RoutedEventArgs e)
        {
            this.ShowDeviceList();
        }

        /// <summary>
        /// Minimizes the camera window before opening the preferences dialog so the dialog is not
        /// covered by it.
        /// </summary>
        private void lnkCheckConfiguration_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
            NavigationManager.ShowPreferencesDialog();
        }
    }
}
