using Leadtools.Multimedia;
using LMH264EncoderLib;
using LMMixCapSrcLib;
using LMScrCapLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Prinonia.IO;
using Label = LMMixCapSrcLib.ILMMixCapSrcLabel;
 
namespace Prinonia.Video;
 
/// <summary>
/// Wraps the LEADTOOLS capture control and provides video/audio assignment and mixing helpers.
/// </summary>
public class CaptureCtrlWrapper
{
    private readonly CaptureCtrl CaptureControl;
    private ILMMixCapSrc MixedCapture;
    private string lastTargetFile = "";
    private readonly Prinonia.IO.VideoIOClient videoIOClient;
    private readonly ConfigurationWrapper config;
    private bool isVideoInitialized;
    private int AudioInputStream = -1;
    private DateTime? recordingStartTime;
    private readonly List<VideoBookmark> videoBookmarks = new();
    private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
    private bool isRecordingLocked;
    private int _isVideoSetupCompleted;
    
    // Cached H264 encoder to avoid repeated COM interface queries
    private ILMH264Encoder cachedVideoEncoder;
 
    /// <summary>
    /// Gets or sets a value indicating whether the video setup has been completed.
    /// Uses Interlocked operations for thread-safe access.
    /// </summary>
    public bool isVideoSetupCompleted
    {
        // CompareExchange with 0 for both values changes nothing and returns the current value
        // atomically, so this works as a thread-safe read of the flag.
        get => Interlocked.CompareExchange(ref _isVideoSetupCompleted, 0, 0) != 0;
        private set => Interlocked.Exchange(ref _isVideoSetupCompleted, value ? 1 : 0);
    }
 
    /// <summary>
    /// Event raised when the video setup has been completed.
    /// </summary>
    public event EventHandler VideoSetupCompleted;

    /// <summary>
    /// Timeout in seconds for video capture setup
    /// </summary>
    private const int SETUP_TIMEOUT_SECONDS = 30;
    private System.Windows.Forms.Timer bookmarkNotificationTimer;
    private const int BOOKMARK_NOTIFICATION_LABEL_INDEX = 5;
 
    /// <summary>
    /// Initializes a new instance of the <see cref="CaptureCtrlWrapper"/> class.
    /// </summary>
    /// <param name="parentCaptureControl">The LEADTOOLS capture control instance.</param>
    /// <param name="parentVideoIOClient">The video IO client used for host notifications.</param>
    /// <param name="parentConfig">The configuration wrapper containing video settings.</param>
    public CaptureCtrlWrapper(CaptureCtrl parentCaptureControl, Prinonia.IO.IVideoIOClient parentVideoIOClient, ConfigurationWrapper parentConfig)
    {
        try
        {
            Logger.Info("Starting CaptureControlWrapper, SynchronizationContext: {0}",
                System.Threading.SynchronizationContext.Current);

            if (parentVideoIOClient == null)
            {
                Logger.Error("Video IO Client is null");
                throw new ArgumentNullException(nameof(parentVideoIOClient));
            }

            videoIOClient = (VideoIOClient)parentVideoIOClient;

            if (parentConfig == null)
            {
                Logger.Error("Configuration is null");
                throw new ArgumentNullException(nameof(parentConfig));
            }

            config = parentConfig;

            if (parentCaptureControl == null)
            {
                Logger.Error("Capture control is null");
                throw new ArgumentNullException(nameof(parentCaptureControl));
            }

            CaptureControl = parentCaptureControl;
            SetupCaptureControlAsync();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error initializing CaptureCtrlWrapper");
        }
    }
 
    /// <summary>
    /// Sets up the capture control asynchronously on the UI thread with a 30-second timeout.
    /// The LEADTOOLS video encoder can hang indefinitely on certain COM calls (e.g., EnableDriftCorrector).
    /// If setup doesn't complete in time, the error is reported and setup is marked as completed
    /// so that callers waiting on it can proceed.
    /// </summary>
    private async Task SetupCaptureControlAsync()
    {
        // Setup runs only after this delay, so the constructor returns before the capture control
        // is configured. Callers must wait for VideoSetupCompleted or poll isVideoSetupCompleted
        // before using the mixed source.
        await Task.Run(() => Thread.Sleep(500));

        var setupTimeoutCts = new CancellationTokenSource();
        // Watchdog: unless setup cancels the token within SETUP_TIMEOUT_SECONDS (30 s), this
        // reports a timeout and releases anyone waiting on the completion flag or event.
        _ = Task.Run(async () =>
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(SETUP_TIMEOUT_SECONDS), setupTimeoutCts.Token);
                // Timeout fired before setup completed — the COM thread is likely hung
                Logger.Error("Capture control setup timed out after {0} seconds. " +
                    "The video encoder may be hung on a COM call. " +
                    "This typically indicates a codec or DirectShow filter issue on this machine.",
                    SETUP_TIMEOUT_SECONDS);
                if (videoIOClient?.HasHost == true)
                {
                    videoIOClient.Notify(NotificationType.Error, "i18n:prinonia_video_setup_timeout");
                }
                // Setup's own finally block also sets the flag and raises the event. This check
                // stops the watchdog from raising the event a second time when setup has finished
                // but the cancellation has not arrived yet.
                if (!isVideoSetupCompleted)
                {
                    isVideoSetupCompleted = true;
                    var ctrl = CaptureControl;
                    // The control reference can be null here, and BeginInvoke needs a live control
                    // to marshal onto the UI thread.
                    if (ctrl == null) return;
                    // The event is raised on the UI thread so that handlers can touch the control
                    // directly.
                    ctrl.BeginInvoke(new Action(() =>
                        VideoSetupCompleted?.Invoke(this, EventArgs.Empty)));
                }
            }
            catch (TaskCanceledException)
            {
                // Setup completed before timeout - expected path
            }
            finally
            {
                // The source is disposed as soon as the watchdog ends. The cancellation below can
                // then arrive after disposal, which is why the UI-thread path catches
                // ObjectDisposedException.
                setupTimeoutCts.Dispose();
            }
        });

        // LEADTOOLS capture and COM calls must run on the thread that owns the control, so setup
        // is queued there when this method runs on another thread.
        if (CaptureControl != null && CaptureControl.InvokeRequired)
        {
            Logger.Info("Invoking capture control setup on UI thread");
            CaptureControl.BeginInvoke(new Action(() =>
            {
                SetupCaptureControl();
                // This line is reached only if SetupCaptureControl did not throw. After a failed
                // setup the watchdog therefore still fires after 30 s and notifies the host.
                try { setupTimeoutCts.Cancel(); } catch (ObjectDisposedException) { }
            }));
        }
        else
        {
            SetupCaptureControl();
            // If setup throws here, this cancel is skipped and the exception surfaces on the
            // returned task, so the watchdog timeout still runs.
            setupTimeoutCts.Cancel();
        }
    }
    
    private void SetupCaptureControl()
    {
        try
        {
            Logger.Info("Unlocking Leadtools");
            UnlockLicense();
            Logger.Info("Setting up video control mix source");
            SetupVideoControlMixSource();
            Logger.Info("Getting MixedCapture sub-object");
            // This must come after SetupVideoControlMixSource. The mixed sub-object exists only
            // once the "LEAD Mixing Capture Source" device has been selected.
            MixedCapture = CaptureControl?.GetSubObject(CaptureObject.MixedSource) as ILMMixCapSrc;
 
            if (MixedCapture == null)
            {
                Logger.Error("Error setting up CaptureControl: MixedCapture control is null");
                throw new InvalidOperationException("Mixed Capture control is null");
            }
 
            Logger.Info("MixedCapture sub-object obtained, initializing capture control");
            // The order matters: compressors, format and overlays come before StartVideoPreview,
            // which enters edit mode and assigns devices to streams.
            InitializeCaptureControl();
            Logger.Info("Starting video preview");
            StartVideoPreview();
            Logger.Info("Capture control setup completed successfully");
 
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error during Capture Control Setup.");
            // The finally block below still runs, so completion is signalled even when the
            // exception propagates.
            throw; // Re-throw so async method knows setup failed
        }
        finally
        {
            // Always mark setup as completed, even if it failed
            // Callers need to know setup is done (success or failure) to proceed
            isVideoSetupCompleted = true;
            // This is raised on the thread that ran setup, which is normally the UI thread.
            VideoSetupCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
    
    /// <summary>
    /// Removes a capture device from the specified mixed capture stream.
    /// Does nothing if recording is in progress to prevent LEADTOOLS from locking up.
    /// </summary>
    /// <param name="index">The stream index. Use <c>-1</c> are these are hardcoded.</param>
    /// <param name="isVideo">Indicates whether the device is the video component (true) or the audio component (false).</param>
    public void RemoveDeviceFromStream(int index = -1, bool isVideo = true)
    {
        if (isRecordingLocked)
        {
            Logger.Warn("Cannot remove device from stream - recording is in progress and control is locked");
            return;
        }
        
        if (MixedCapture == null || MixedCapture.StreamCount <= index)
        {
            Logger.Error("MixedCapture is not initialized or the stream index is out of range.");
            return;
        }
 
        ILMMixCapSrcStream stream = MixedCapture.GetStream(index);
 
        if (isVideo)
        {
            if (stream.VideoDevices.Selection != -1)
            {
                // A selection of -1 means the stream has no device; the check skips the write and
                // the log when the stream is already empty.
                stream.VideoDevices.Selection = -1;
                Logger.Info($"Removing video device from stream '{index}'");
            }
        }
        else
        {
            if (stream.AudioDevices.Selection != -1)
            {
                stream.AudioDevices.Selection = -1;
                Logger.Info($"Removing audio device from stream '{index}'");
            }
        }
 
    }
    
    /// <summary>
    /// Assigns the specified text to the most recently added label on the specified MixedCaptureDeviceStream
    /// Does nothing if recording is in progress to prevent LEADTOOLS from locking up.
    /// </summary>
    /// <param name="labelText">Text to setup</param>
    /// <param name="cameraIndex">Stream to setup</param>
    public void UpdateTextOnMixedCaptureDeviceStream(string labelText = null, int cameraIndex = -1)
    {
        if (isRecordingLocked)
        {
            Logger.Warn("Cannot update text on device stream - recording is in progress and control is locked");
            return;
        }

        Logger.Info("Updating text on mixed capture device stream");
        if (MixedCapture == null || MixedCapture.StreamCount <= cameraIndex || labelText == null)
        {
            Logger.Error("MixedCapture is not initialized, the stream index is out of range, or labelText is null.");
            return;
        }
        
        try
        {
            ILMMixCapSrcStream stream = MixedCapture.GetStream(cameraIndex);
            if (stream.Labels.Count > 0)
            {
                // Only the last label on the stream is changed, which is the one AddLabelToStream
                // most recently appended. Streams with no labels are left untouched.
                stream.Labels.GetLabel(stream.Labels.Count - 1).Text = labelText;
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error updating text on mixed capture device stream");
            if (videoIOClient == null)
            {
                Logger.Error("Video IO Client is null");
                return;
            }
            if (videoIOClient.HasHost)
            {
                videoIOClient.Notify(NotificationType.Error, "i18n:prinonia_video_process_cannot_add_device_to_stream");
            }
        }

    }
 
    /// <summary>
    /// Assigns a video (and optional audio) device to a mixed capture stream by name or friendly name.
    /// </summary>
    /// <param name="videoName">The video device name or friendly name.</param>
    /// <param name="audioName">The audio device name or friendly name (may be <c>null</c>).</param>
    /// <param name="useFriendlyName">If <c>true</c>, the provided names are treated as friendly names.</param>
    /// <param name="labelText">Optional label text to apply to the device stream.</param>
    private void AssignDeviceToStream(string videoName, string audioName = null, bool useFriendlyName = false, string labelText = null, int cameraIndex = -1)
    {
        if (MixedCapture == null)
        {
            Logger.Error("MixedCapture is not initialized.");
            return;
        }
 
        Logger.Info("Assigning device to stream");
        try
        {
            int streamCount = MixedCapture.StreamCount;
            // Validate cameraIndex
            if (cameraIndex >= streamCount || cameraIndex < 0)
            {
                Logger.Error($"Invalid cameraIndex: {cameraIndex}. Stream count: {streamCount}.");
                return;
            }
 
            ILMMixCapSrcStream stream = MixedCapture.GetStream(cameraIndex);
            if (stream == null)
            {
                Logger.Error($"Failed to get stream for cameraIndex: {cameraIndex}.");
                return;
            }
 
            if (!string.IsNullOrEmpty(videoName))
            {
                AssignVideoToDeviceStream(stream, videoName, useFriendlyName, labelText);
            }
 
            if (!string.IsNullOrEmpty(audioName))
            {
                // The stream that receives the audio device becomes the source for
                // GetAudioMicLevel. The last successful assignment wins.
                AudioInputStream = cameraIndex;
                AssignAudioToDeviceStream(stream, audioName, useFriendlyName);
            }
 
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error assigning device to stream");
            NotifyVideoIOClientError();
        }
    }
 
    private void AssignVideoToDeviceStream(ILMMixCapSrcStream stream, string videoName, bool useFriendlyName, string labelText)
    {
        ILMMixCapSrcDevices videoDevices = stream.VideoDevices;
        Logger.Info("Assigning video device ('{3}' GUID:{0}) to stream '{2}' with label text of '{1}'",
            videoName, labelText, stream, FindDeviceFriendlyName(videoDevices, videoName));
 
        if (useFriendlyName)
        {
            // When the friendly name is not found this becomes an empty string, and Find is called
            // with that.
            videoName = FindDeviceName(videoDevices, videoName);
        }
 
        // The Find result goes straight into Selection; a not-found result leaves the stream in
        // whatever selection state that value means.
        int selection = videoDevices.Find(videoName);
        videoDevices.Selection = selection;
 
        ConfigureScreenCaptureDevice(stream, videoName);
        AddLabelToStream(stream, labelText);
    }
 
    private void ConfigureScreenCaptureDevice(ILMMixCapSrcStream stream, string videoName)
    {
        // Both the resolved friendly name and the raw name are checked, so a screen-capture device
        // is matched whether it was given by GUID or by display name.
        if (FindDeviceFriendlyName(stream.VideoDevices, videoName).Contains("Screen Capture") ||
            videoName.Contains("Screen Capture"))
        {
            // Sub-object properties may only be changed between EnterSubObjectEdit and
            // LeaveSubObjectEdit.
            stream.EnterSubObjectEdit();
            if (stream.GetSubObject(LMMixCapSrcStreamObj.LMMixCapSrcStreamObj_VideoDevice) is ILMScrCap subObject)
                subObject.CaptureSource = CaptureSourceConstants.CAPTURE_FULLSCREEN;
            stream.LeaveSubObjectEdit();
        }
    }
 
    private void AddLabelToStream(ILMMixCapSrcStream stream, string labelText)
    {
        if (labelText != null)
        {
            // A stream gets one label, added the first time; later calls reuse it, so updating the
            // preview replaces the text rather than stacking another label over it.
            if (stream.Labels.Count == 0) stream.Labels.AddLabel();
            Label label = stream.Labels.GetLabel(stream.Labels.Count - 1);
            label.Text = labelText;
            stdole.IFontDisp labelFont = label.Font;
            labelFont.Name = "Verdana";
            labelFont.Bold = true;
            labelFont.Size = ComputeFontSize(8);
            label.Font = labelFont;
            // ColorTranslator.ToOle returns an OLE (BGR-ordered) int; the cast to uint fits the
            // label's colour property.
            label.Color = (uint)ColorTranslator.ToOle(Color.White);
            label.BackgroundColor = (uint)ColorTranslator.ToOle(Color.Black);
            label.LeftMargin = label.RightMargin = label.TopMargin = label.BottomMargin = 0;
        }
    }
 
    private void AssignAudioToDeviceStream(ILMMixCapSrcStream stream, string audioName, bool useFriendlyName)
    {
        if (audioName != null && audioName != "")
        {
            ILMMixCapSrcDevices audioDevices = stream.AudioDevices;
            Logger.Info("Assigning audio device ('{3}' GUID:{0}) to stream '{2}' with label text of '{1}'",
                audioName, null, stream, FindDeviceFriendlyName(audioDevices, audioName));
 
            if (useFriendlyName)
            {
                audioName = FindDeviceName(audioDevices, audioName);
            }
 
            int selection = audioDevices.Find(audioName);
            audioDevices.Selection = selection;
        }
    }
 
    private void NotifyVideoIOClientError()
    {
        if (videoIOClient == null)
        {
            Logger.Error("Video IO Client is null");
            return;
        }
        if (videoIOClient.HasHost)
        {
            videoIOClient.Notify(NotificationType.Error, "i18n:prinonia_video_process_cannot_add_device_to_stream");
        }
    }
 
    /// <summary>
    /// Returns the friendly name for a device GUID, or an empty string if not found.
    /// </summary>
    /// <param name="devices">Collection of available devices.</param>
    /// <param name="name">Device GUID to resolve.</param>
    /// <returns>The device friendly name, or an empty string if not resolved.</returns>
    private static string FindDeviceFriendlyName(ILMMixCapSrcDevices devices, string name)
    {
        for (var i = 0; i < devices.Count; i++)
        {
            var device = devices.Item(i);
            if (device != null && string.Equals(device.Name, name, StringComparison.OrdinalIgnoreCase))
            {
                return device.FriendlyName;
            }
        }
 
        // An empty result means no device name matched, comparing case-insensitively.
        return string.Empty;
    }
    
    /// <summary>
    /// Resolves a friendly name to the corresponding device GUID.
    /// </summary>
    /// <param name="devices">Collection of available devices.</param>
    /// <param name="name">Friendly device name to resolve.</param>
    /// <returns>The device GUID string that maps to the friendly name or an empty string if the friendly name is not found.</returns>
    private static string FindDeviceName(ILMMixCapSrcDevices devices, string name)
    {
        for (var i = 0; i < devices.Count; i++)
        {
            var device = devices.Item(i);
            if (device != null && string.Equals(device.FriendlyName, name, StringComparison.OrdinalIgnoreCase))
            {
                return device.Name;
            }
        }
 
        // An empty result means no friendly name matched; callers then pass the empty string to
        // Find.
        return string.Empty;
    }
    
    /// <summary>
    /// Retrieves the video devices from the capture control.
    /// </summary>
    /// <returns>The video devices instance.</returns>
    public VideoDevices GetVideoDevices()
    {
        if (CaptureControl == null)
        {
            Logger.Error("Capture control is null");
            throw new InvalidOperationException("CaptureControl is not initialized.");
        }
 
        return CaptureControl.VideoDevices;
    }
 
    /// <summary>
    /// Retrieves the audio devices from the capture control.
    /// </summary>
    /// <returns>The audio devices instance.</returns>
    public AudioDevices GetAudioDevices()
    {
        if (CaptureControl == null)
        {
            Logger.Error("Capture control is null");
            throw new InvalidOperationException("CaptureControl is not initialized.");
        }
 
        return CaptureControl.AudioDevices;
    }
 
    /// <summary>
    /// Gets the current capture time in seconds.
    /// </summary>
    /// <returns>Number of seconds since capture started, or -1 if not available.</returns>
    public double GetCaptureTime()
    {
        if (CaptureControl == null)
        {
            Logger.Error("CaptureControl is not initialized.");
            return -1;
        }
 
        return CaptureControl.CaptureTime;
    }
 
    /// <summary>
    /// Gets the number of frames delivered by the capture control.
    /// </summary>
    /// <returns>Number of delivered frames.</returns>
    public int GetDeliveredFrames()
    {
        if (CaptureControl == null)
        {
            Logger.Error("Capture control is null");
            throw new InvalidOperationException("CaptureControl is not initialized.");
        }
        return CaptureControl.DeliveredFrames;
    }
 
    /// <summary>
    /// Gets the current capture state.
    /// </summary>
    /// <returns>The current <see cref="CaptureState"/>.</returns>
    public CaptureState GetCaptureState()
    {
        if (CaptureControl == null)
        {
            Logger.Error("Capture control is null");
            throw new InvalidOperationException("CaptureControl is not initialized.");
        }
 
        return CaptureControl.State;
    }

    /// <summary>
    /// Attempts to get the current capture state without throwing exceptions.
    /// Useful for polling scenarios where recording may have stopped unexpectedly.
    /// </summary>
    /// <returns>The current <see cref="CaptureState"/>, or null if unavailable.</returns>
    public CaptureState? TryGetCaptureState()
    {
        try
        {
            return CaptureControl?.State;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed to retrieve capture state");
            return null;
        }
    }
 
    /// <summary>
    /// Retrieves a label from the mixed capture control by index.
    /// </summary>
    /// <param name="index">Index of the label to retrieve.</param>
    /// <returns>The requested label instance.</returns>
    public Label GetMixedCaptureLabel(int index)
    {
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            throw new InvalidOperationException("MixedCapture is not initialized.");
        }
 
        return MixedCapture.Labels.GetLabel(index);
    }
 
    /// <summary>
    /// Retrieves a stream from the mixed capture control by index.
    /// </summary>
    /// <param name="index">The stream index to retrieve.</param>
    /// <returns>The requested <see cref="ILMMixCapSrcStream"/>.</returns>
    public ILMMixCapSrcStream GetMixedCaptureStream(int index)
    {
        Logger.Info("Getting mixed capture stream");
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            throw new InvalidOperationException("MixedCapture is not initialized.");
        }
 
        return MixedCapture.GetStream(index);
    }
 
    /// <summary>
    /// Gets the background color of the mixed capture control as an OLE color value.
    /// </summary>
    /// <returns>OLE color representation of the background color.</returns>
    public uint GetMixedCaptureBackgroundColor()
    {
        Logger.Info("Getting mixed capture background color");
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            throw new InvalidOperationException("MixedCapture is not initialized.");
        }
 
        return MixedCapture.BackgroundColor;
    }
 
    /// <summary>
    /// Sets the background color of the mixed capture control using an OLE color value.
    /// </summary>
    /// <param name="color">OLE color representation of the desired background color.</param>
    public void SetMixedCaptureBackgroundColor(uint color)
    {
        Logger.Info("Setting mixed capture background color");
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            throw new InvalidOperationException("MixedCapture is not initialized.");
        }
 
        MixedCapture.BackgroundColor = color;
    }
 
    /// <summary>
    /// Sets the target file for recording.
    /// If file exists, it increments the file name.
    /// e.g.
    /// file1.mp4
    /// file1(1).mp4
    /// file1(2).mp4
    /// </summary>
    /// <param name="filePath">Path to the desired recording file.</param>
    /// <returns>The actual file path set (may be incremented if file exists) or empty string on error.</returns>
    public string SetTargetFile(string filePath)
    {
        //Ensure the filepath isn't empty and not the same as the last one
        if (string.IsNullOrEmpty(filePath))
        {
            Logger.Warn("Attempted to set null or empty filepath");
            return string.Empty;
        }
        // A repeat of the previous path returns an empty string and leaves TargetFile unchanged while
        // nothing has been written to it yet; once it has, the name is incremented below.
        if (lastTargetFile == filePath && !File.Exists(CaptureControl?.TargetFile))
        {
            Logger.Info("Attempted to set filepath to the same path");
            return string.Empty;
        }

        // Store the last target file
        lastTargetFile = filePath;
 
        if (CaptureControl == null)
        {
            Logger.Error("CaptureControl is not initialized.");
            return string.Empty;
        }
 
        string directory = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }
 
        string baseName = Path.GetFileNameWithoutExtension(filePath);
        string extension = Path.GetExtension(filePath);
        int counter = 1;
 
        // Existing files are never overwritten. For example, if file1.mp4 and file1(1).mp4 exist,
        // the counter moves on and the target becomes file1(2).mp4.
        while (File.Exists(filePath))
        {
            // The suffix always derives from the original base name, so a name never collects a
            // chain of suffixes such as file1(1)(2).
            filePath = Path.Combine(directory, $"{baseName}({counter++}){extension}");
        }
 
        Logger.Info("Filepath set to {0}", filePath);
        CaptureControl.TargetFile = filePath;
 
        return filePath;
    }
 
    /// <summary>
    /// Gets the current audio microphone level for the configured audio input stream.
    /// </summary>
    /// <returns>Microphone level as a percentage (0-100), or -1 if not available.</returns>
    public int GetAudioMicLevel()
    {
        if (AudioInputStream == -1)
        {
            Logger.Error("Audio input stream is not set");
            return -1;
        }
        if (CaptureControl == null)
        {
            Logger.Error("Capture control is null");
            return -1;
        }
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            return -1;
        }
        int streamCount = MixedCapture.StreamCount;
 
        if (AudioInputStream >= MixedCapture.StreamCount || AudioInputStream < 0)
        {
            Logger.Error($"Invalid microphone Index: {AudioInputStream}. Stream count: {streamCount}.");
            return -1;
        }
 
        // Only the peak value is used; the second output is discarded.
        MixedCapture.GetStream(AudioInputStream).GetAudioLevel(out double peak, out _);
        // The peak is scaled by 1000 and clamped to 0..100. For example, a peak of 0.05 gives 50,
        // and 0.2 gives 200, which is clamped to 100.
        peak *= 1000;
 
        if (peak > 100)
        {
            peak = 100;
        }
        else if (peak < 0)
        {
            peak = 0;
        }
        return (int)peak;
 
    }
 
    /// <summary>
    /// Gets the current target recording file path.
    /// </summary>
    /// <returns>The current target file path.</returns>
    public string GetTargetFile()
    {
        Logger.Info("Getting target file");
        if (CaptureControl == null)
        {
            Logger.Error("CaptureControl is not initialized.");
            throw new InvalidOperationException("CaptureControl is not initialized.");
        }
 
        // "capture.avi" is the default target file name from Leadtools
        if (Path.GetFileName(CaptureControl.TargetFile).Contains("capture.avi"))
        {
            return string.Empty;
        }
 
        return CaptureControl.TargetFile;
    }
 
    /// <summary>
    /// Sets whether the preview should be visible on the capture control.
    /// </summary>
    /// <param name="isVisible">True to show the preview; false to hide it.</param>
    public void SetPreviewVisible(bool isVisible)
    {
        Logger.Info("Setting preview visible to {0}", isVisible);
        if (CaptureControl == null)
        {
            Logger.Error("Capture control is null");
            throw new InvalidOperationException("CaptureControl is not initialized.");
        }
 
        CaptureControl.PreviewVisible = isVisible;
    }
 
    /// <summary>
    /// Mutes or unmutes the capture control.
    /// </summary>
    /// <param name="isMuted">True to mute; false to unmute.</param>
    public void SetMute(bool isMuted)
    {
        Logger.Info("Setting mute to {0}", isMuted);
        if (CaptureControl == null)
        {
            Logger.Error("Capture control is null");
            throw new InvalidOperationException("CaptureControl is not initialized.");
        }
 
        CaptureControl.Mute = isMuted;
    }

    /// <summary>
    /// Prepares the capture control for recording by setting preview mode and calling ReadyCapture().
    /// Should be called just before triggering the recording event.
    /// </summary>
    /// <returns>True if ReadyCapture was successfully called; false if already recording or if the control is not in the correct state.</returns>
    public bool ReadyRecording()
    {
        Logger.Info("Preparing CaptureControl for recording");
 
        if (CaptureControl == null)
        {
            Logger.Error("CaptureControl is not initialized.");
            return false;
        }
 
        // ReadyCapture is not called while capturing; the caller gets false instead.
        if (CaptureControl.State == CaptureState.Capturing)
        {
            Logger.Warn("CaptureControl attempted to ReadyCapture while already recording.");
            return false;
        }
 
        try
        {
            // Preview must be in the state of the consumable data returned by the capture device
            // otherwise it will throw an "InvalidOperationException"
            if (string.IsNullOrEmpty(GetTargetFile()))
            {
                Logger.Warn("CaptureControl attempted to ReadyCapture with null or empty target file.");
                return false;
            }
            // ReadyCapture is attempted only from the Previewing state; any other state returns
            // false without touching the control.
            if (CaptureControl.State != CaptureState.Previewing)
            {
                Logger.Warn($"CaptureControl attempted to ReadyCapture while not in preview state.");
                return false;
            }
            CaptureControl.Preview = true;
            // This prepares the graph so that the later StartCapture with the same mode can begin
            // quickly.
            CaptureControl.ReadyCapture(CaptureMode.Video);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error preparing CaptureControl for recording.");
            return false;
        }
    }
 
    /// <summary>
    /// Starts recording.
    /// </summary>
    public void StartRecording()
    {
        Logger.Info("Starting recording");
 
        if (CaptureControl == null)
        {
            Logger.Error("CaptureControl is not initialized.");
            throw new InvalidOperationException("CaptureControl is not initialized.");
        }

        // ClearBookmarks resets recordingStartTime to null, so it must run before the start time
        // is set.
        ClearBookmarks();
        recordingStartTime = DateTime.Now;
        Logger.Info("Recording start time set: {0}", recordingStartTime);

        // Lock the capture control to prevent runtime modifications while recording
        // The LEADTOOLS ActiveX control can lock up if properties are changed during recording
        CaptureControl.StartCapture(CaptureMode.Video);
        // The lock is set only after StartCapture returns. If StartCapture throws, the control
        // stays unlocked.
        isRecordingLocked = true;
        Logger.Info("Recording lock enabled - LEADTOOLS control is now read-only");
    }
 
    /// <summary>
    /// Stops recording.
    /// Unlocks the capture control after recording stops to allow property modifications again.
    /// </summary>
    public void StopRecording()
    {
        Logger.Info("Stopping recording");
 
        if (CaptureControl == null)
        {
            Logger.Error("CaptureControl is not initialized.");
            throw new InvalidOperationException("CaptureControl is not initialized.");
        }
 
        try
        {
            // StopCapture is called only while capturing. The finally block below clears the lock
            // even if the stop fails, so configuration calls work again afterwards.
            if (GetCaptureState() == CaptureState.Capturing)
            {
                CaptureControl.StopCapture();
            }
        }
        finally
        {
            // Unlock the capture control after recording stops
            // This allows us to change properties between recordings
            isRecordingLocked = false;
            Logger.Info("Recording lock disabled - LEADTOOLS control is now writable");
        }
    }
    
    /// <summary>
    /// Configures the LEADTOOLS mixed source capture control with default layout and devices.
    /// Adds required streams and default labels used for overlays.
    /// </summary>
    private void SetupVideoControlMixSource()
    {
        Logger.Info("Setting up mixed source capture");
        try
        {
            if (CaptureControl == null)
            {
                Logger.Error("Capture control null during setup");
                return;
            }
     
            // Zoom keeps the mixed frame's aspect ratio inside the window.
            CaptureControl.VideoWindowSizeMode = SizeMode.Zoom;
            CaptureControl.Preview = true;
            // The mixed source sub-object is available only while this device is the selected
            // video device.
            CaptureControl.VideoDevices["LEAD Mixing Capture Source"].Selected = true;
     
            if (CaptureControl.GetSubObject(CaptureObject.MixedSource) is not ILMMixCapSrc mixedSource) return;

            // Resetting first makes the five AddStream calls give exactly streams 0 to 4. The
            // configured CameraNStreamIndex values must fall in that range.
            mixedSource.ResetToDefaults();
            for (int i = 0; i < 5; i++)
            {
                mixedSource.AddStream();
            }
            
            // This runs before MixedCapture is assigned, and ConfigureCameraLayout fetches the
            // sub-object itself for that reason.
            ConfigureCameraLayout();
        
            // Add labels
            for (int i = 0; i < 5; i++)
            {
                mixedSource.Labels.AddLabel();
                var label = mixedSource.Labels.GetLabel(i);
                if (label != null)
                {
                    // Only label 3, the question text, goes to the bottom centre; the others keep
                    // their current alignment until their Setup/Update methods run.
                    label.VerticalAlignment = i == 3
                        ? LMMixCapSrcLabelVAlign.LMMixCapSrcLabelVAlign_Bottom
                        : label.VerticalAlignment;
                    label.HorizontalAlignment = i == 3
                        ? LMMixCapSrcLabelHAlign.LMMixCapSrcLabelHAlign_Center
                        : label.HorizontalAlignment;
     
                    // Setup Label font
                    stdole.IFontDisp font = label.Font;
                    font.Name = "Verdana";
                    font.Bold = true;
                    // The question label is one point smaller before DPI scaling: 8 instead of 9.
                    font.Size = ComputeFontSize(i == 3 ? 8 : 9);
                    label.Font = font;
                    label.BackgroundVisible = true;
                    label.BackgroundColor = (uint)ColorTranslator.ToOle(Color.Black);
                    label.BackgroundOpacity = 0.6;
                    label.Color = (uint)ColorTranslator.ToOle(Color.White);
     
                    // Setup Label Margins
                    label.RightMargin = label.LeftMargin = label.TopMargin = label.BottomMargin = 0;
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error setting up mixed source capture");
        }
    }
    
    /// <summary>
    /// Configures the mixed source capture layout based on the application config settings.
    /// Used to setup the single video display or the mixed source display.
    /// </summary>
    public void ConfigureCameraLayout()
    {
        // Block layout changes during recording to prevent crashes
        if (isRecordingLocked)
        {
            Logger.Warn("Cannot configure camera layout - recording is in progress and control is locked");
            return;
        }
        
        if (CaptureControl == null)
        {
            Logger.Error("Capture control null during setup");
            return;
        }
        if (CaptureControl.GetSubObject(CaptureObject.MixedSource) is not ILMMixCapSrc mixedSource) return;
        if (config == null)
        {
            Logger.Warn("Configuration is null. Cannot set camera layout.");
            return;
        }
        // 0 Auto, 1 Horizontal, 2 Vertical
        switch (config.CameraLayout)
        {
            case 0:
                Logger.Info("Setting camera layout to Auto");
                mixedSource.Alignment = LMMixCapSrcAlignment.LMMixCapSrcAlignment_Auto;
                break;
            case 1:
                Logger.Info("Setting camera layout to Horizontal");
                mixedSource.Alignment = LMMixCapSrcAlignment.LMMixCapSrcAlignment_Horizontal;
                break;
            case 2:
                Logger.Info("Setting camera layout to Vertical");
                mixedSource.Alignment = LMMixCapSrcAlignment.LMMixCapSrcAlignment_Vertical;
                break;
            default:
                Logger.Warn("Camera Layout Value invalid - Setting camera layout to Auto");
                mixedSource.Alignment = LMMixCapSrcAlignment.LMMixCapSrcAlignment_Auto;
                break;
        }
        // Zero padding and margins let the streams fill the frame edge to edge.
        mixedSource.HorizontalPadding = mixedSource.VerticalPadding = 0;
        mixedSource.RightMargin = mixedSource.LeftMargin = mixedSource.TopMargin = mixedSource.BottomMargin = 0;
    }
    
    private void ShowAudioInputSourceInVideo(bool showInputSource = true)
    {
        Logger.Info("Showing audio input source in video: {0}", showInputSource);
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            return;
        }
     
        // When enabled, a white 5-pixel border marks a stream whose audio level passes the 0.01
        // threshold.
        MixedCapture.AudioDetectEnable = showInputSource;
        MixedCapture.AudioDetectBorderWidth = 5;
        MixedCapture.AudioDetectThreshold = 0.01;
        MixedCapture.AudioDetectBorderColor = (uint)ColorTranslator.ToOle(Color.White);
    }
    
    /// <summary>
    /// Updates the biometrics text label in the video overlay based on the current exam information and the configuration.
    /// Displays the session ID, examinee, and examiner information according to the configure settings.
    /// </summary>
    public void UpdateVideoControlBiometrics()
    {
        Logger.Info("Updating video control biometrics");
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            return;
        }
 
        if (videoIOClient == null)
        {
            Logger.Error("Video IO Client is null");
            return;
        }
 
        ExamInformation exam = videoIOClient.ExamInfo;
        var parts = new List<string>();
 
        if (config == null)
        {
            Logger.Error("Configuration is null");
            return;
        }
        // Each part is added only when its flag is on and its value is non-empty.
        if (config.ShowSessionID && !string.IsNullOrEmpty(exam.SessionID))
        {
            parts.Add("[" + exam.SessionID + "]");
        }
        if (config.ShowExaminee && !string.IsNullOrEmpty(exam.Subject))
        {
            parts.Add(exam.Subject);
        }
        if (config.ShowExaminer && !string.IsNullOrEmpty(exam.Examiner))
        {
            parts.Add(exam.Examiner);
        }
 
        // For example, session 123 with examinee A and examiner B gives "[123] - A - B". Missing
        // parts drop out without leaving empty separators.
        string labelText = string.Join(" - ", parts);
        ILMMixCapSrcLabel biometricLabel = MixedCapture.Labels.GetLabel(1);
        // The label is blanked only when all three flags are off; with a flag on but its value
        // empty, the joined text can still be empty.
        if (config.ShowSessionID || config.ShowExaminee || config.ShowExaminer)
        {
            biometricLabel.Text = labelText;
            Logger.Info("Video biometrics updated to: {0}", labelText);
            biometricLabel.VerticalAlignment = LMMixCapSrcLabelVAlign.LMMixCapSrcLabelVAlign_Top;
            biometricLabel.HorizontalAlignment = LMMixCapSrcLabelHAlign.LMMixCapSrcLabelHAlign_Left;
        }
        else
        {
            biometricLabel.Text = string.Empty;
            Logger.Info("Video biometrics updated to: [BLANK]");
        }
 
    }
    
    /// <summary>
    /// Updates the date and time text label in the video overlay to the format given in the configuration.
    /// Displays the date and time according to the configure settings.
    /// </summary>
    public void SetupVideoControlDateNTime()
    {
        Logger.Info("Setting up video control date and time");
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            return;
        }
 
        string dateNTimeText = string.Empty;
 
        if (config == null)
        {
            Logger.Error("Configuration is null");
            return;
        }
        if (config.ShowDate)
        {
            // These are %-style placeholders that the label expands itself. With both flags on,
            // the text is "%Y-%m-%d %H:%M:%S".
            dateNTimeText += "%Y-%m-%d "; //This Must Be The Format for the Label to Display the Date Correctly
        }
        if (config.ShowTime)
        {
            dateNTimeText += "%H:%M:%S";
        }
        ILMMixCapSrcLabel dateNTimeLabel = MixedCapture.Labels.GetLabel(2);
        // With both flags off the text is empty, which hides the label.
        dateNTimeLabel.Text = dateNTimeText;
        dateNTimeLabel.VerticalAlignment = LMMixCapSrcLabelVAlign.LMMixCapSrcLabelVAlign_Top;
        dateNTimeLabel.HorizontalAlignment = LMMixCapSrcLabelHAlign.LMMixCapSrcLabelHAlign_Right;
    }
 
    /// <summary>
    /// Updates the chart information text label in the video overlay.
    /// Displays the current chart information according to the configure settings.
    /// </summary>
    public void SetupVideoControlChartInfo()
    {
        Logger.Info("Setting up video control chart information");
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            return;
        }
 
        ILMMixCapSrcLabel chartInfoLabel = MixedCapture.Labels.GetLabel(4);
        // Setup Label font
        stdole.IFontDisp font = chartInfoLabel.Font;
        font.Bold = false;
        font.Size = ComputeFontSize(7);
        chartInfoLabel.Font = font;
        // The label expands this placeholder itself, as with the date label.
        chartInfoLabel.Text = "mm:ss.ff";
        chartInfoLabel.VerticalAlignment = LMMixCapSrcLabelVAlign.LMMixCapSrcLabelVAlign_Top;
        chartInfoLabel.HorizontalAlignment = LMMixCapSrcLabelHAlign.LMMixCapSrcLabelHAlign_Right;
        chartInfoLabel.RightMargin = 10;
        // When config is null the label keeps its top margin, so it can overlap the date label on
        // the same top-right corner.
        if (config == null)
        {
            Logger.Error("Configuration is null");
            return;
        }
        if (config.ShowTime || config.ShowDate)
        {
            // 30 pixels moves this label below the date and time label, which shares the top-right
            // corner.
            chartInfoLabel.TopMargin = 30; // To be lower than the Time and Date Label
        }
    }

    /// <summary>
    /// Checks whether the mixed capture control has been initialized.
    /// </summary>
    /// <returns><c>true</c> if initialized; otherwise <c>false</c>.</returns>
    public bool IsMixedCaptureInitialized()
    {
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Checks whether the main capture control has been initialized.
    /// </summary>
    /// <returns><c>true</c> if initialized; otherwise <c>false</c>.</returns>
    public bool IsCaptureInitialized()
    {
        if (CaptureControl == null)
        {
            Logger.Error("Capture control is null");
            return false;
        }
        return true;
    }
 
    /// <summary>
    /// Initializes the capture control compressors and capture format based on configuration.
    /// Selects H.264 video compression and AAC (or MPEG audio) compression.
    /// Applying explicit compressor selection prevents codec switching between sessions (which can desync audio).
    /// </summary>
    private void InitializeCaptureControl()
    {
        Logger.Info("Initializing capture control");
        // isVideoInitialized is set only at the end of a fully successful run. An early return or
        // an exception leaves it false, so a later call tries again.
        if (CaptureControl == null || isVideoInitialized)
        {
            Logger.Warn("Capture control is null or video is already initialized");
            return;
        }

        if (config == null)
        {
            Logger.Error("Configuration is null");
            return;
        }

        try
        {
            Logger.Info("Entered try");

            // Select H.264 video compressor - provides good quality/compression balance
            Logger.Info("Selecting H.264 video compressor...");
            CaptureControl.VideoCompressors.H264.Selected = true;
            Logger.Info("H.264 video compressor selected");

            // Select AAC audio compressor - lossy compression for reasonable file sizes
            Logger.Info("Selecting audio compressor...");
            // Without an audio compressor the method stops here, skipping the container format,
            // the encoder settings and the overlays.
            if (!SelectAudioCompressor()) return;

            // Set target format to ISO (MP4) for wide compatibility
            Logger.Info("Setting target format to ISO (MP4)...");
            CaptureControl.TargetFormat = TargetFormatType.ISOMpeg4;
            Logger.Info("Target format set");

            // Configure video encoder with quality and bitrate settings
            Logger.Info("Configuring video encoder...");
            if (!ConfigureVideoEncoder(config.VideoQuality)) return;

            // Configure audio capture format (16-bit PCM at a preferred sample rate for consistent sync)
            Logger.Info("Configuring audio capture format...");
            ConfigureAudioCaptureFormat();
            Logger.Info("Audio capture format configured");

            Logger.Info("Configuring audio input source display...");
            ShowAudioInputSourceInVideo();

            Logger.Info("Setting up video overlay options...");
            SetupVideoOverlayOptions();

            isVideoInitialized = true;
            Logger.Info("Capture control initialization complete");
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error initializing video control");
        }
    }

    private bool SelectAudioCompressor()
    {
        if (CaptureControl == null)
        {
            Logger.Error("CaptureControl is null");
            return false;
        }

        // AAC is preferred and MPEG Audio is the fallback; when neither exists the caller aborts
        // initialization.
        if (CaptureControl.AudioCompressors.AAC != null)
        {
            CaptureControl.AudioCompressors.AAC.Selected = true;
            Logger.Info("AAC audio compressor selected");
            return true;
        }

        Logger.Warn("AAC audio compressor not available, using MPEG Audio fallback");
        if (CaptureControl.AudioCompressors.MpegAudio != null)
        {
            CaptureControl.AudioCompressors.MpegAudio.Selected = true;
            Logger.Info("MPEG Audio compressor selected as fallback");
            return true;
        }

        Logger.Error("No suitable audio compressor available");
        return false;
    }

    private bool ConfigureVideoEncoder(int qualityLevel)
    {
        if (CaptureControl == null)
        {
            Logger.Error("CaptureControl is null");
            return false;
        }

        (int qualityFactor, int bitRate) = GetCompressionSettings(qualityLevel);

        Logger.Info("Getting H.264 encoder sub-object...");
        ILMH264Encoder videoEncoder = null;
        try
        {
            // Reuse cached encoder instead of querying H.264 encoder sub-object every time
            if (cachedVideoEncoder != null)
            {
                videoEncoder = cachedVideoEncoder;
                Logger.Info("Using cached H.264 encoder sub-object");
            }
            else
            {
                videoEncoder = CaptureControl.GetSubObject(CaptureObject.VideoCompressorH264) as ILMH264Encoder;
                // Once obtained, the encoder stays cached for the life of the wrapper, and
                // SetVideoQuality reuses it.
                cachedVideoEncoder = videoEncoder;  // Cache the encoder for future use
            }
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Exception getting H.264 encoder sub-object");
            return false;
        }

        if (videoEncoder == null)
        {
            Logger.Error("H.264 Encoder is null - unable to configure video compression");
            return false;
        }
        Logger.Info("H.264 encoder sub-object obtained");

        // Set encoder to auto-detect output format
        try
        {
            Logger.Info("Setting encoder output format...");
            videoEncoder.OutputFormat = eH264OUTPUTFORMAT.H264FORMAT_AUTO;
            Logger.Info("Encoder output format set");
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Could not set OutputFormat, using encoder default");
        }

        // Enable drift correction for stable frame pacing
        try
        {
            Logger.Info("Enabling drift corrector...");
            videoEncoder.EnableDriftCorrector = true;
            Logger.Info("Drift corrector enabled");
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Could not enable drift corrector, using encoder default");
        }

        try
        {
            Logger.Info("Setting bitrate to {0}...", bitRate);
            videoEncoder.BitRate = bitRate;
            Logger.Info("Bitrate set");
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Could not set BitRate, using encoder default");
        }

        try
        {
            Logger.Info("Setting quality factor to {0}...", qualityFactor);
            videoEncoder.QualityFactor = qualityFactor;
            Logger.Info("Quality factor set");
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Could not set QualityFactor, using encoder default");
        }

        // Configure keyframe interval for seeking
        ConfigureKeyframeInterval(videoEncoder);

        Logger.Info("Video encoder configured: QualityFactor={0}; BitRate={1}", qualityFactor, bitRate);
        return true;
    }

    private static (int qualityFactor, int bitRate) GetCompressionSettings(int qualityLevel)
    {
        // Unknown levels map to the Normal settings, the same as level 1.
        return qualityLevel switch
        {
            0 => (35, 500_000),     // Low Quality - 500 Kbps
            1 => (25, 1_500_000),   // Normal Quality - 1.5 Mbps
            2 => (10, 4_000_000),   // High Quality - 4 Mbps
            _ => (25, 1_500_000)
        };
    }

    private static void ConfigureKeyframeInterval(ILMH264Encoder encoder)
    {
        try
        {
            // IFrameInterval defines keyframe interval in frames
            // At 30 FPS: 1 keyframe per 2 seconds (60 frames)
            // Lower values = more keyframes = larger files but faster seeking
            // Higher values = fewer keyframes = smaller files but slower seeking
            encoder.IFrameInterval = 60; //60 works for 30fps
            Logger.Info("I-frame interval set to 60 frames");
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Could not set I-frame interval, using encoder default");
        }
    }

    private void ConfigureAudioCaptureFormat()
    {
        if (CaptureControl == null) return;

        // Try formats in priority order - simplest/most reliable first
        var formatsToTry = new[]
        {
            // CD-quality mono (44.1kHz, 1 channel, 16-bit PCM) - ideal
            (SampleFrequency: 44100, Channels: 1, BitsPerSample: 16, Description: "44.1kHz mono 16-bit"),
            // Broadcast mono (48kHz, 1 channel, 16-bit PCM)
            (SampleFrequency: 48000, Channels: 1, BitsPerSample: 16, Description: "48kHz mono 16-bit"),
            // CD-quality stereo (fallback)
            (SampleFrequency: 44100, Channels: 2, BitsPerSample: 16, Description: "44.1kHz stereo 16-bit"),
            // Broadcast stereo (fallback)
            (SampleFrequency: 48000, Channels: 2, BitsPerSample: 16, Description: "48kHz stereo 16-bit"),
        };

        // The first format the device offers wins. Mono 44.1 kHz is tried first, and stereo
        // formats only when no mono match exists.
        foreach (var format in formatsToTry)
        {
            if (TrySelectAudioFormat(format.SampleFrequency, format.Channels, format.BitsPerSample, format.Description))
                return;
        }

        Logger.Warn("Preferred audio format not found, using device default. Audio sync issues may occur.");
    }

    private bool TrySelectAudioFormat(int sampleFrequency, int channels, int bitsPerSample, string description)
    {
        if (CaptureControl == null) return false;

        // Elements are read dynamically, and any element whose properties throw is skipped rather
        // than ending the search.
        foreach (dynamic format in CaptureControl.AudioCaptureFormats)
        {
            try
            {
                if (format.SampleFrequency == sampleFrequency &&
                    format.Channels == channels &&
                    format.BitsPerSample == bitsPerSample)
                {
                    // Selecting a format returns at once, so later matching formats are never
                    // examined.
                    format.Selected = true;
                    Logger.Info("Audio capture format configured: {0}", description);
                    return true;
                }
            }
            catch { /* Skip format if property access fails */ }
        }

        return false;
    }

    /// <summary>
    /// Sets the video quality level for the capture control.
    /// Valid levels: 0 = Low Quality (~500 Kbps), 1 = Normal Quality (~1.5 Mbps), 2 = High Quality (~4 Mbps)
    /// Updates both quality factor and bitrate simultaneously for optimal file size and quality balance.
    /// </summary>
    /// <param name="quality">Quality level (0-2).</param>
    public void SetVideoQuality(int quality)
    {
        // Block quality changes during recording to prevent crashes
        if (isRecordingLocked)
        {
            Logger.Warn("Cannot change video quality - recording is in progress and control is locked");
            return;
        }

        Logger.Info("Setting video quality to level {0}", quality);
        (int qualityFactor, int bitrate) = GetCompressionSettings(quality);

        try
        {
            if (CaptureControl == null) return;

            // Reuse cached encoder instead of querying capture control again
            ILMH264Encoder videoEncoder = cachedVideoEncoder ?? 
                CaptureControl.GetSubObject(CaptureObject.VideoCompressorH264) as ILMH264Encoder;

            if (videoEncoder == null) return;

            // Cache if not already cached
            if (cachedVideoEncoder == null)
                cachedVideoEncoder = videoEncoder;

            // If setting QualityFactor throws, BitRate is left unchanged; the catch logs only the
            // quality factor.
            videoEncoder.QualityFactor = qualityFactor;
            videoEncoder.BitRate = bitrate;
            Logger.Info("Video quality updated: QualityFactor={0}; BitRate={1}",
                qualityFactor, bitrate);
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error updating video quality. Attempted to set QualityFactor={0}",
                qualityFactor);
        }
    }
 
    /// <summary>
    /// Starts the video preview by assigning configured devices to the mixed capture streams.
    /// </summary>
    private void StartVideoPreview()
    {
        Logger.Info("Starting video preview");
        bool micConfigured = false;
        try
        {
            if (CaptureControl == null || MixedCapture == null)
            {
                Logger.Error("Capture control or Mixed Capture control is null");
                return;
            }

            if (config == null)
            {
                Logger.Error("Configuration is null");
                return;
            }

            // Device changes are made inside an EnterEdit/LeaveEdit pair; LeaveEdit is the last
            // step below.
            CaptureControl.EnterEdit();

            // "None" is the configuration's value for an unused slot. When all three cameras are
            // "None", a default camera is picked and written back into config.
            if (config.Camera1Name == "None" && config.Camera2Name == "None" && config.Camera3Name == "None")
            {
                // This takes the last video device whose friendly name does not contain "LEAD",
                // which skips the LEAD mixing source itself.
                var device = CaptureControl?.VideoDevices?.Where(d => !d.FriendlyName.Contains("LEAD")).LastOrDefault();
                if (device != null)
                {
                    config.Camera1Name = device.FriendlyName;
                    config.Camera1GUID = device.Name;
                }
                Logger.Info("No camera selected assiging a default");
                AssignDeviceToStream(config.Camera1GUID, null, false, config.TextCam1Label, config.Camera1StreamIndex);
                if (config.MicrophoneName == "None")
                {
                    IEnumerable<Device> devices = CaptureControl?.AudioDevices;
                    // Use the last audio device listed before the first LEAD device
                    foreach (Device audioDevice in devices ?? Enumerable.Empty<Device>())
                    {
                        if(audioDevice.FriendlyName.Contains("LEAD")) break;
                        config.MicrophoneName = audioDevice.FriendlyName;
                        config.MicrophoneGUID = audioDevice.Name;
                    }
                    Logger.Info("No microphone selected assiging a default");
                    // The default microphone shares camera 1's stream, and micConfigured is not
                    // set on this path.
                    AssignDeviceToStream("", config.MicrophoneGUID, false, "Mic", config.Camera1StreamIndex);
                }
            }
            else
            {
                if (config.Camera1Name != "None")
                {
                    AssignDeviceToStream(config.Camera1GUID, null, false, config.TextCam1Label, config.Camera1StreamIndex);
                    // Names are compared, not GUIDs. A camera whose name equals the microphone
                    // name carries the microphone audio on its own stream.
                    if (config.Camera1Name == config.MicrophoneName)
                    {
                        AssignDeviceToStream("", config.MicrophoneGUID, false, "Mic", config.Camera1StreamIndex);
                        micConfigured = true;
                    }
                    else
                    {
                        // Any audio left on a camera stream that is not the microphone is cleared,
                        // so only one stream supplies sound.
                        RemoveDeviceFromStream(config.Camera1StreamIndex, false);
                    }
                }
                if (config.Camera2Name != "None")
                {
                    AssignDeviceToStream(config.Camera2GUID, null, false, config.TextCam2Label, config.Camera2StreamIndex);
                    if (config.Camera2Name == config.MicrophoneName)
                    {
                        AssignDeviceToStream("", config.MicrophoneGUID, false, "Mic", config.Camera2StreamIndex);
                        micConfigured = true;
                    }
                    else
                    {
                        RemoveDeviceFromStream(config.Camera2StreamIndex, false);
                    }
                }
                if (config.Camera3Name != "None")
                {
                    AssignDeviceToStream(config.Camera3GUID, null, false, config.TextCam3Label, config.Camera3StreamIndex);
                    if (config.Camera3Name == config.MicrophoneName)
                    {
                        AssignDeviceToStream("", config.MicrophoneGUID, false, "Mic", config.Camera3StreamIndex);
                        micConfigured = true;
                    }
                    else
                    {
                        RemoveDeviceFromStream(config.Camera3StreamIndex, false);
                    }
                }
            }

            // If no camera carried the microphone, it gets its own stream at
            // MicrophoneStreamIndex.
            if (config.MicrophoneName != "None")
            {
                if (!micConfigured)
                {
                    AssignDeviceToStream("", config.MicrophoneGUID, false, "Mic", config.MicrophoneStreamIndex);
                }
            }
            if (CaptureControl == null)
            {
                return;
            }
            CaptureControl.LeaveEdit();
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error starting video preview");
        }
    }
    
    /// <summary>
    /// Updates the current video preview streams based on the most recent configuration streams.
    /// </summary>
    public void UpdateVideoPreview()
    {
        // Block preview updates during recording to prevent crashes
        if (isRecordingLocked)
        {
            Logger.Warn("Cannot update video preview - recording is in progress and control is locked");
            return;
        }
        
        Logger.Info("Updating video preview");
        if (CaptureControl == null)
        {
            Logger.Error("Capture control is null");
            return;
        }

        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            return;
        }

        if (config == null)
        {
            Logger.Error("Configuration is null");
            return;
        }

        CaptureControl.EnterEdit();

        // AddLabelToStream reuses the stream's label, so the text replaces what was there.
        if (config.Camera1Name != "None")
        {
            ILMMixCapSrcStream stream = MixedCapture.GetStream(config.Camera1StreamIndex);
            ILMMixCapSrcDevices videoDevices = stream.VideoDevices;
            videoDevices.Selection = videoDevices.Find(config.Camera1GUID);
            ConfigureScreenCaptureDevice(stream, config.Camera1GUID);
            AddLabelToStream(stream, config.TextCam1Label);
        }

        if (config.Camera2Name != "None")
        {
            ILMMixCapSrcStream stream = MixedCapture.GetStream(config.Camera2StreamIndex);
            ILMMixCapSrcDevices videoDevices = stream.VideoDevices;
            videoDevices.Selection = videoDevices.Find(config.Camera2GUID);
            ConfigureScreenCaptureDevice(stream, config.Camera2GUID);
            AddLabelToStream(stream, config.TextCam2Label);
        }

        if (config.Camera3Name != "None")
        {
            ILMMixCapSrcStream stream = MixedCapture.GetStream(config.Camera3StreamIndex);
            ILMMixCapSrcDevices videoDevices = stream.VideoDevices;
            videoDevices.Selection = videoDevices.Find(config.Camera3GUID);
            ConfigureScreenCaptureDevice(stream, config.Camera3GUID);
            AddLabelToStream(stream, config.TextCam3Label);
        }

        if (config.MicrophoneName != "None")
        {
            // StartVideoPreview reassigns every configured device and the microphone, and it opens
            // its own EnterEdit/LeaveEdit pair inside this one.
            StartVideoPreview();
        }
        CaptureControl.LeaveEdit();
    }
    
    /// <summary>
    /// Unlocks the Leadtools modules required for capture and exam-related features.
    /// </summary>
    private void UnlockLicense()
    {
        try
        {
            // A failed unlock is reported but does not stop setup; the calls that follow then run
            // against whatever modules were unlocked.
            Logger.Info("Applying license for LEADTools");
            MultimediaSupport.UnlockModule("LEADTOOLS-UNLOCK-KEY-1", LockType.RunTime,
                "CPS Elite (new users)"); //Leadtools: MultimediaSDK Video Capture File
            MultimediaSupport.UnlockModule("LEADTOOLS-UNLOCK-KEY-2", LockType.RunTime,
                "CPS Elite (new users)"); //Leadtools: MultimediaSDK Media Mixing Engine
            MultimediaSupport.UnlockModule("LEADTOOLS-UNLOCK-KEY-3", LockType.RunTime,
                "CPS Elite (new users)"); //Leadtools: MultimediaSDK General
            MultimediaSupport.UnlockModule("LEADTOOLS-UNLOCK-KEY-4", LockType.RunTime,
                "CPS Elite (new users)"); //MPEG-4 ISO Media Base File Format
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error unlocking Leadtools");
            if (videoIOClient == null)
            {
                Logger.Error("Video IO Client is null");
                return;
            }
            if (videoIOClient.HasHost)
            {
                videoIOClient.Notify(NotificationType.Error, "i18n:prinonia_video_process_license_error");
            }
            else
            {
                // Without a host there is no notification channel, so the error is shown in a
                // message box.
                MessageBox.Show(@"Error unlocking Leadtools: " + e.Message);
            }
        }
    }
 
    /// <summary>
    /// Locks the Leadtools modules after use to release licensing.
    /// </summary>
    private void LockLicense()
    {
        try
        {
            Logger.Info("Locking license for LEADTools");
            // This locks the run-time modules unlocked in UnlockLicense, using the same tag
            // string.
            MultimediaSupport.LockModules(LockType.RunTime, "CPS Elite (new users)");
        }
        catch (Exception e)
        {
            Logger.Error(e);
        }
    } 
    
    /// <summary>
    /// Adds a "Prinonia Video" overlay label to the top center of the video feed.
    /// Used for watermarking or generic overlay text.
    /// </summary>
    private void AddPrinoniaVideoOverlay()
    {
        if (MixedCapture == null) return;
        
        ILMMixCapSrcLabel label = MixedCapture.Labels.GetLabel(0);
        // This uses label 0, which is reserved for the overlay title in
        // SetupVideoControlMixSource.
        label.Text = "Prinonia Video";
        label.VerticalAlignment = LMMixCapSrcLabelVAlign.LMMixCapSrcLabelVAlign_Top; //To Be Top Most Label
        label.HorizontalAlignment = LMMixCapSrcLabelHAlign.LMMixCapSrcLabelHAlign_Center;
    }
    
    /// <summary>
    /// Configures the mixed source capture control for snapshot mode by disabling video
    /// on all streams except the first stream.
    /// </summary>
    /// <param name="enabled">When <c>true</c> enables snapshot mode layout.</param>
    public void SetSingleCameraLayout(bool enabled)
    {
        Logger.Info("Updating video control for snapshot layout");
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            return;
        }
        if (videoIOClient == null)
        {
            Logger.Error("Video IO Client is null");
            return;
        }
 
        if (config == null)
        {
            Logger.Error("Configuration is null");
            return;
        }
 
        // Stream 0 stays on, and enabling hides streams 1 and up. This applies to every stream the
        // mixer has, not only configured cameras.
        for (int i = 1; i < MixedCapture.StreamCount; i++) //Stream 0 is the main stream
        {
            MixedCapture.GetStream(i).VideoEnable = !enabled;
        }
    }
    
    
    /// <summary>
    /// Configures the video overlay elements including background color, date/time,
    /// biometrics information, and chart info.
    /// </summary>
    public void SetupVideoOverlayOptions()
    {
        Logger.Info("Setting up video overlays");
        // Label text depends on config flags read at this moment, so changing a flag later needs
        // these methods to run again.
        UpdateVideoControlBackgroundColour(Color.Black);
        SetupVideoControlDateNTime();
        UpdateVideoControlBiometrics();
        SetupVideoControlChartInfo();
        Logger.Info("Video overlays updated");
    }
    
    /// <summary>
    /// Updates the video overlay Question Tag and Text information or removes it from view
    /// </summary>
    /// <param name="textQTagNText">Text of Question Tag and Text</param>
    /// <param name="showQTagNText">True to display the text; false to clear it</param>
    public void UpdateVideoControlQTagNText(string textQTagNText, bool showQTagNText = true)
    {
        if (MixedCapture == null) return;
        ILMMixCapSrcLabel QTagorTextLabel = MixedCapture.Labels.GetLabel(3);
        // Label 3 is the bottom-centre question label; an empty text hides it.
        QTagorTextLabel.Text = showQTagNText ? textQTagNText : string.Empty;
        Logger.Info("Question Tag and/or Text Updated to: {0}", showQTagNText ? textQTagNText : "Don't Show");
    }
    
    /// <summary>
    /// Updates the background color of the active video control wrapper.
    /// </summary>
    /// <param name="newColour">The new color for the background.</param>
    public void UpdateVideoControlBackgroundColour(Color newColour)
    {
        if (MixedCapture == null)
        {
            Logger.Error("MixedCapture is not initialized.");
            return;
        }
        MixedCapture.BackgroundColor = (uint)ColorTranslator.ToOle(newColour);
        Logger.Info("Background color updated to: {0}", newColour);
    }
 
    /// <summary>
    /// Stops recording and releases resources associated with the capture control.
    /// </summary>
    public void DisposeCaptureControl()
    {
        if (CaptureControl == null)
        {
            return;
        }
 
        try
        {
            // Recording is stopped before the license is locked and the control is disposed; a
            // failed stop is logged and disposal continues.
            var state = GetCaptureState();
            if (state == CaptureState.Capturing)
            {
                StopRecording();
            }
        }
        catch (Exception e)
        {
            Logger.Error(e, "Error stopping recording during dispose");
        }
        LockLicense();
        CaptureControl?.Dispose();
    }
 
    /// <summary>
    /// Computes an adjusted font size based on the device DPI settings.
    /// </summary>
    /// <param name="fontSize">Base font size to compute from.</param>
    /// <returns>Computed font size considering device DPI.</returns>
    private int ComputeFontSize(int fontSize)
    {
        // DPI picks a scale factor. For a base size of 8: at 96 DPI the result is 12, at 144 DPI
        // it stays 8, and at 240 DPI it becomes 6. A null control also takes the 0.75 branch,
        // because a lifted comparison with null is false.
        if (CaptureControl?.DeviceDpi <= 100)
        {
            return (int)(fontSize * 1.5);
        }
        if (CaptureControl?.DeviceDpi <= 196)
        {
            return fontSize;
        }
        return (int)(fontSize * 0.75);
    }
    
    /// <summary>
    /// Displays a temporary notification in the video overlay when a bookmark is added.
    /// The notification appears at the top center of the video for 1 second.
    /// </summary>
    public void ShowBookmarkNotification()
    {
        if (MixedCapture == null)
        {
            Logger.Error("Mixed Capture control is null");
            return;
        }

        try
        {
            // Ensure there are enough labels by adding blank ones up to index 5
            while (MixedCapture.Labels.Count <= BOOKMARK_NOTIFICATION_LABEL_INDEX)
            {
                MixedCapture.Labels.AddLabel();
            }

            ILMMixCapSrcLabel notificationLabel = MixedCapture.Labels.GetLabel(BOOKMARK_NOTIFICATION_LABEL_INDEX);
            notificationLabel.Text = "Bookmark Added";
            notificationLabel.VerticalAlignment = LMMixCapSrcLabelVAlign.LMMixCapSrcLabelVAlign_Top;
            notificationLabel.HorizontalAlignment = LMMixCapSrcLabelHAlign.LMMixCapSrcLabelHAlign_Center;

            // Setup label font and appearance
            stdole.IFontDisp font = notificationLabel.Font;
            font.Name = "Verdana";
            font.Bold = true;
            font.Size = ComputeFontSize(12);
            notificationLabel.Font = font;
            notificationLabel.BackgroundVisible = true;
            notificationLabel.BackgroundColor = (uint)ColorTranslator.ToOle(Color.FromArgb(200, 0, 0, 0)); // 200 alpha for semi-transparency
            notificationLabel.BackgroundOpacity = 0.8;
            notificationLabel.Color = (uint)ColorTranslator.ToOle(Color.LightGreen);

            // Set label margins
            notificationLabel.TopMargin = 150;
            notificationLabel.RightMargin = notificationLabel.LeftMargin = notificationLabel.TopMargin = notificationLabel.BottomMargin = 10;

            // Clear any existing timer
            if (bookmarkNotificationTimer != null)
            {
                bookmarkNotificationTimer.Stop();
                bookmarkNotificationTimer.Dispose();
            }

            // Create a timer to hide the notification after 1 second
            bookmarkNotificationTimer = new System.Windows.Forms.Timer();
            bookmarkNotificationTimer.Interval = 1000; // 1 second
            bookmarkNotificationTimer.Tick += (s, e) =>
            {
                try
                {
                    if (MixedCapture != null && MixedCapture.Labels.Count > BOOKMARK_NOTIFICATION_LABEL_INDEX)
                    {
                        MixedCapture.Labels.GetLabel(BOOKMARK_NOTIFICATION_LABEL_INDEX).Text = string.Empty;
                    }
                    // The timer is only stopped here; the next ShowBookmarkNotification call
                    // disposes it.
                    bookmarkNotificationTimer?.Stop();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "Error hiding bookmark notification");
                }
            };
            bookmarkNotificationTimer.Start();
            Logger.Info("Bookmark notification displayed");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error showing bookmark notification");
        }
    }

    /// <summary>
    /// Adds a bookmark at the current recording position.
    /// </summary>
    /// <param name="text">Descriptive text for the bookmark.</param>
    /// <param name="category">Category of the bookmark (e.g., "QuestionStart", "Observation", "Event").</param>
    /// <param name="questionLabel">Optional friendly label for the question (e.g., "Question 1", "Q2 - Stop Sign").</param>
    /// <returns>True if the bookmark was added successfully; false if not recording or error occurred.</returns>
    public bool AddBookmark(string text, string category = "General", string questionLabel = null)
    {
        // Bookmarks are accepted only while the state is Capturing, so their times always refer to
        // the current recording.
        if (CaptureControl == null || GetCaptureState() != CaptureState.Capturing)
        {
            Logger.Warn("Cannot add bookmark - not currently recording");
            return false;
        }

        if (string.IsNullOrWhiteSpace(text))
        {
            Logger.Warn("Cannot add bookmark with empty text");
            return false;
        }

        try
        {
            double capturTimeSeconds = GetCaptureTime();
            // The timestamp is the control's capture time, measured from the start of recording,
            // not wall-clock time. For example, 75.5 seconds becomes 00:01:15.5.
            TimeSpan videoTimestamp = TimeSpan.FromSeconds(capturTimeSeconds);
            DateTime systemTimestamp = DateTime.Now;

            var bookmark = new VideoBookmark(videoTimestamp, systemTimestamp, text, category, questionLabel);
            videoBookmarks.Add(bookmark);

            Logger.Info("Bookmark added: {0}", bookmark.ToString());
            ShowBookmarkNotification();
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error adding bookmark");
            return false;
        }
    }

    /// <summary>
    /// Retrieves all bookmarks recorded in the current session.
    /// </summary>
    /// <returns>A read-only list of recorded bookmarks.</returns>
    public IReadOnlyList<VideoBookmark> GetBookmarks()
    {
        // This is a read-only view over the live list, so later additions and ClearBookmarks show
        // through it.
        return videoBookmarks.AsReadOnly();
    }

    /// <summary>
    /// Clears all recorded bookmarks for the current session.
    /// </summary>
    public void ClearBookmarks()
    {
        videoBookmarks.Clear();
        recordingStartTime = null;
        Logger.Info("Bookmarks cleared");
    }

    /// <summary>
    /// Gets the count of bookmarks recorded in the current session.
    /// </summary>
    /// <returns>The number of bookmarks recorded.</returns>
    public int GetBookmarkCount()
    {
        return videoBookmarks.Count;
    }

    /// <summary>
    /// Exports recorded bookmarks to JSON format for associating with a video file.
    /// Can be used to create video chapters/markers in a separate post-processing step.
    /// </summary>
    /// <returns>JSON string representation of the bookmarks, or empty string if no bookmarks exist.</returns>
    public string ExportBookmarksToJson()
    {
        if (videoBookmarks.Count == 0)
        {
            // An empty string is returned instead of "[]" when there are no bookmarks.
            return string.Empty;
        }

        try
        {
            string json = JsonSerializer.Serialize(videoBookmarks, new JsonSerializerOptions { WriteIndented = true });
            Logger.Info("Exported {0} bookmarks to JSON", videoBookmarks.Count);
            return json;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Error exporting bookmarks to JSON");
            return string.Empty;
        }
    }

    /// <summary>
    /// Saves bookmarks to a sidecar file alongside the video recording.
    /// </summary>
    /// <param name="videoFilePath">Path to the video file. Bookmarks file will use same directory and base name.</param>
    /// <returns>True if the file was saved successfully; otherwise false.</returns>
    public async Task<bool> SaveBookmarksToFileAsync(string videoFilePath)
    {
        // The live bookmark list is passed along, so a bookmark added while the save runs may or
        // may not be included.
        return await VideoChapterProcessor.SaveBookmarksToSidecarFileAsync(videoFilePath, videoBookmarks, null);
    }

    /// <summary>
    /// Adds chapters (from bookmarks) to a video file using FFmpeg.
    /// Requires FFmpeg to be installed and accessible via the specified executable path.
    /// </summary>
    /// <param name="videoFilePath">Path to the video file to add chapters to.</param>
    /// <param name="ffmpegPath">Path to ffmpeg.exe (can be empty string to use system PATH).</param>
    /// <returns>True if chapters were successfully embedded; false if FFmpeg not found or processing failed.</returns>
    public async Task<bool> AddChaptersToVideoAsync(string videoFilePath, string ffmpegPath)
    {
        return await VideoChapterProcessor.AddChaptersToVideoAsync(videoFilePath, videoBookmarks, ffmpegPath);
    }
}
