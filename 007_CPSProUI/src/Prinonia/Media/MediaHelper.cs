using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using NAudio.WindowsMediaFormat;
using Prinonia.Media.Playback;
using Prinonia.Media.Filters;
using Prinonia.Controls;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography;
using CPSCore.CPS;
using CPSProUI;
using CPSProUI.ChartController;
using CPSProUI.PageControls;
using System.Text.RegularExpressions;
using Prinonia.IO;
using System.Windows;
using i18n = CPSProUI.i18n;
using Providers = CPSProUI.Providers;
using FileInfo = System.IO.FileInfo;

namespace Prinonia.Media
{
    /// <summary>
    /// Class that provides helper methods for various media and audio functionality
    /// </summary>
    public class MediaHelper
    {
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Matches dates like "2021-03-04 10h05m07s" or "2021-03-04 10;05;07", with an optional
        /// signed hour offset such as "+2" or "-5.5" after the seconds. Groups 1 to 6 are year,
        /// month, day, hour, minute and second, and group 7 is the offset.
        /// </summary>
        private static Regex rexDateTime = new Regex(@"(\d+)-(\d+)-(\d+)\s+(\d+)[h;](\d+)[m;](\d+)[s;]?([+-]\d+(\.\d+)?)?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Provide a filter manager to the VideoRecorder component if necessary.
        /// </summary>
        public static Filters.DSFilterManager FilterManager => _filterManager;
        private static DSFilterManager _filterManager;
        private static VideoIOHost videoIOHost;

        private static Action<string> videoIoSnapshotHandler;

        private static string _lastAutoRecordedVideoPath;

        /// <summary>
        /// Show the video camera view including video preview window. Note: by default, recording is not started.
        /// </summary>
        public static void ShowCameraView(bool directSnapshotMode)
        {
            if (videoIOHost == null)
            {
                // The per-user log folder includes the application's major version, for example
                // "...\Prinonia\CPS\Fusion\v5\".
                string logPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Prinonia\\CPS\\Fusion\\v" + typeof(App).Assembly.GetName().Version.Major + "\\");
                string profilePath = Global.UserProfileManager.CurrentProfile.ProfileDir;

                var currentLanguageCode = i18n.I18n.GetCurrentLanguageCode();

                var subjectDir = CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, SerializerKind.CPSpro2010, Global.UserProfileManager.CurrentProfile.Config);
                if (directSnapshotMode)
                {
                    // Snapshots need at least 100 MB free, and video recording needs at least 2 GB
                    // (line 77). Low space only shows a warning; the process is started anyway.
                    if (!Global.FileSystem.HasEnoughSpace(subjectDir, 100 * 1024 * 1024))
                    {
                        NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_notification_low_disk_space") + " " + i18n.I18n.tr("cpsproi18n_notification_snapshot_may_not_be_saved"), NotificationType.Warning, longToast: true);
                    }
                    videoIOHost = new VideoIOHost("video\\Prinonia.Video.exe", logPath, profilePath, StdIOHost.RuntimeMode.DirectSnapshots, currentLanguageCode);
                }
                else
                {
                    if (!Global.FileSystem.HasEnoughSpace(subjectDir, 2L * 1024 * 1024 * 1024))
                    {
                        NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_notification_low_disk_space") + " " + i18n.I18n.tr("cpsproi18n_notification_video_may_not_be_saved"), NotificationType.Warning, longToast: true);
                    }
                    videoIOHost = new VideoIOHost("video\\Prinonia.Video.exe", logPath, profilePath, StdIOHost.RuntimeMode.VideoAndAudioRecording, currentLanguageCode);
                }
                // Captures the host started by this call. The callbacks below then act on this
                // instance even if videoIOHost is later replaced or cleared.
                var startedVideoIoHost = videoIOHost;
                // Set by the output callback when the process reports ">running". The wait below
                // blocks on it for up to five seconds.
                var mres = new ManualResetEventSlim(false);
                startedVideoIoHost.Start((str, src) =>
                {
                    // Status lines are frequent, so they are not logged. Lines on STDERR are
                    // logged as errors and all other lines as info.
                    if (!str.StartsWith(">status") && !string.IsNullOrEmpty(str))
                    {
                        if (src == "STDOUT")
                        {
                            logger.Info("Prinonia.Video process [{0}]: {1}", startedVideoIoHost.ProcessID, str);
                        }
                        else
                        {
                            logger.Error("Prinonia.Video process [{0}]: {1}", startedVideoIoHost.ProcessID, str);
                        }
                    }

                    if (str == ">running")
                        mres.Set();

                    // The format is ">notify:<kind>|<text>". The kind "err" gives an error, "warn"
                    // a warning, anything else information, and "sys" shows no toast. A text
                    // starting with "i18n:" is a translation key without its "cpsproi18n_" prefix.
                    // For example, ">notify:warn|i18n:low_light" shows the translated
                    // "cpsproi18n_low_light" as a warning.
                    if (str.StartsWith(">notify:"))
                    {
                        var parts = str.Substring(">notify:".Length).Split('|');
                        // Lines without a '|' separator are ignored.
                        if (parts.Length > 1)
                        {
                            var type = parts[0] == "err" ? NotificationType.Error : parts[0] == "warn" ? NotificationType.Warning : NotificationType.Information;
                            if (parts[0] != "sys")
                                NavigationManager.ShowToast(parts[1].StartsWith("i18n:") ? i18n.I18n.tr("cpsproi18n_" + parts[1].Substring(5)) : parts[1], type, type == NotificationType.Error);
                        }
                    }
                }, CancellationToken.None).ContinueWith((Task<int> exitCode) =>
                {
                    Log.LogMessage($"Prinonia.Video process has exited with a status code of {exitCode}");
                    startedVideoIoHost.SnapshotSaved -= HandleVideoIOSnapshotSaved;
                    // Clears the shared state only if it still refers to the process that just
                    // exited. Without this check, a newer host started after this one would be
                    // cleared by mistake.
                    if (videoIOHost == startedVideoIoHost)
                    {
                        videoIOHost = null;
                        _lastAutoRecordedVideoPath = null;
                    }
                });

                // The caller is blocked for up to five seconds while the external process starts.
                if (!mres.Wait(TimeSpan.FromMilliseconds(5000)))
                {
                    logger.Error("Error starting Prinonia.Video process: timed out waiting for the process to be running.");
                    Log.LogMessage("Error: could not start Prinonia.Video -- timed out waiting for process to be running");
                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_camera__cannot_start_video_recording"), NotificationType.Error, longToast: true);
                    // Unsubscribing here is harmless even though the handler is only attached on
                    // success.
                    startedVideoIoHost.SnapshotSaved -= HandleVideoIOSnapshotSaved;
                    startedVideoIoHost.Dispose();
                    // Same guard as in the exit continuation: only the host this call created is
                    // cleared.
                    if (videoIOHost == startedVideoIoHost)
                    {
                        videoIOHost = null;
                        _lastAutoRecordedVideoPath = null;
                    }
                }
                else
                {
                    logger.Info("Prinonia.Video process has started" + (directSnapshotMode ? " (direct snapshot mode)" : ""));
                    Log.LogMessage("Prinonia.Video process has started" + (directSnapshotMode ? " (direct snapshot mode)" : ""));
                    // The snapshot handler is attached only after the process reports it is
                    // running.
                    videoIOHost.SnapshotSaved += HandleVideoIOSnapshotSaved;
                    // Sends the examiner, the subject and the output folders right away, so the
                    // first recording goes to the current subject.
                    UpdateExamInfo();
                }
            }
            else
            {
                logger.Warn("Requested to show the video recording window, but the Prinonia.Video process is already running");
                Log.LogMessage("Prinonia.Video process already running.. (PID: " + videoIOHost.ProcessID.ToString() + ")");
                videoIOHost.Focus();
                // Direct snapshot mode is not entered while a recording is in progress, so a
                // running recording is not interrupted.
                if (directSnapshotMode && !videoIOHost.IsRecording)
                {
                    logger.Info("Entering direct snapshot mode for an already running video process");
                    videoIOHost.EnterDirectSnapshotMode();
                }
            }
        }

        /// <summary>
        /// Update the handler for manual snapshots captured by the user.
        /// </summary>
        /// <param name="handler"></param>
        public static void UpdateVideoIOSnapshotHandler(Action<string> handler)
        {
            videoIoSnapshotHandler = handler;
        }

        /// <summary>
        /// Forwards snapshot paths reported by the process to whichever handler was last set
        /// through UpdateVideoIOSnapshotHandler. If no handler is set, nothing happens.
        /// </summary>
        private static void HandleVideoIOSnapshotSaved(object sender, SnapshotSavedEventArgs e)
        {
            logger.Info("Handling snapshot notification from the Prinonia.Video process");
            videoIoSnapshotHandler?.Invoke(e.SnapshotPath);
        }

        /// <summary>
        /// Handle the case when a question is shown to the subject. In case a video image is available, send to the Prinonia.Video process.
        /// </summary>
        /// <param name="question">Question object is contained a question to be marked</param>
        public static void AskQuestion(CPSProUI.QuestionEditor.Model.Question question)
        {
            if (question != null)
            {
                // A question with no type is sent as QuestionType.Other; the editor's types are names.
                videoIOHost?.AskQuestion(question.Type == null ? QuestionType.Other : QuestionType.GetByName(question.Type), question.Label, question.Text);
            }
        }

        /// <summary>
        /// Handle the case when the question is done. 
        /// In case a video image is available, send to the Prinonia.Video process.
        /// </summary>
        public static void EndQuestion()
        {
            videoIOHost?.EndQuestion();
        }

        /// <summary>
        /// Handle the case when user stops the exam with the stop button.
        /// In case a video image is available, clear the question displayed in the Prinonia.Video process.
        /// </summary>
        public static void ClearQuestion()
        {
            videoIOHost?.ClearQuestion();
        }

        /// <summary>
        /// Set the chart info and set chart/test tag into the preroll portion of the video recording for later usage.
        /// </summary>
        /// <param name="chartLabel"></param>
        public static void SetChart(string chartLabel)
        {
            // The same label is tagged as "Preroll" here and as "Recording" in BeginChart, which
            // separates setup footage from data collection.
            videoIOHost?.SetChart(chartLabel, "Preroll");
        }

        /// <summary>
        /// Set the chart/test tag into the base portion of the video recording for later usage. 
        /// This is expected to be called when the exam/chart first enters data collection state.
        /// </summary>
        /// <param name="chartLabel"></param>
        public static void BeginChart(string chartLabel)
        {
            videoIOHost?.SetChart(chartLabel, "Recording");
        }

        /// <summary>
        /// Handle the case when exam is done, clear all question/chart info and remove chart/test tag displayed 
        /// in the video recording to the Prinonia.Video process.
        /// </summary>
        public static void ClearChart()
        {
            videoIOHost?.ClearChart();
        }
        
        /// <summary>
        /// Send session info to the Prinonia.Video process when the subject changes. 
        /// </summary>
        public static void UpdateExamInfo()
        {
            // Does nothing when the camera process is not running.
            if (videoIOHost != null)
            {
                var examinerName = Providers.ActiveConfigProvider.Instance.GetValue("account.examiner-name");
                videoIOHost.SetExaminer((string)examinerName);

                var currentSubject = Providers.SubjectProvider.ActiveSubject;
                // With no subject, the subject and session are cleared, but the video and snapshot
                // paths keep their previous values.
                if (currentSubject != null && currentSubject != Providers.SubjectProvider.Empty)
                {
                    videoIOHost.SetSubject(currentSubject.FullName);
                    videoIOHost.SetSessionID(currentSubject.ID);

                    var subjectVideoFolder = GetSubjectVideosFolder();
                    // The folder getter already tries to create this folder. This second attempt
                    // lets a failure throw here instead of being swallowed.
                    if (!Directory.Exists(subjectVideoFolder)) Directory.CreateDirectory(subjectVideoFolder);
                    videoIOHost.SetVideoPath(subjectVideoFolder);

                    var subjectImageFolder = GetSubjectImagesFolder();
                    if (!Directory.Exists(subjectImageFolder)) Directory.CreateDirectory(subjectImageFolder);
                    videoIOHost.SetSnapShotPath(subjectImageFolder);
                }
                else
                {
                    videoIOHost.SetSubject("");
                    videoIOHost.SetSessionID("");
                }
            }
        }

        /// <summary>
        /// Whether video is still under recording
        /// </summary>
        public static bool IsVideoRecording
        {
            get {  return videoIOHost != null && videoIOHost.IsRecording; }
        }

        /// <summary>
        /// Check if camera view is open
        /// </summary>
        /// <returns></returns>
        public static bool IsCameraViewRunning()
        {
            return videoIOHost != null;
        }

        /// <summary>
        /// Initialize the filters used for video and audio recording
        /// </summary>
        public static void InitializeFilterManager()
        {
            if (_filterManager == null)
            {
                Log.LogMessage("MediaHelper - initializing filter manager..");

                // The filter DLLs below use relative paths, so the working directory is set to the
                // application folder first.
                Win32.SetCurrentDirectoryA(System.IO.Path.GetDirectoryName(typeof(App).Assembly.Location));

                var manager = new DSFilterManager();
                manager.RegisterFilter(@"lib\dshow\imfx_h264_enc.dll", new Guid("71183C45-F4FA-4B10-9E04-F9040CB19139"), DSFilterType.VideoEncoder, "Intel Media H264 Encoder");
                manager.RegisterFilter(@"lib\dshow\csir_vpp_h264_enc.dll", new Guid("28D61FDF-2646-422D-834C-EFFF45884A36"), DSFilterType.VideoEncoder, "CSiR VPP H264 Encoder");
                manager.RegisterFilter(@"lib\dshow\imfx_aac_enc.dll", new Guid("E51EF49D-DDB0-4874-A873-C5100171146F"), DSFilterType.AudioEncoder, "Intel AAC Encoder");

                var muxFilter = manager.RegisterFilter(@"lib\dshow\mp4mux.dll", new Guid("5FD85181-E542-4e52-8D9D-5D613C30131B"), DSFilterType.Muliplexor, "GDCL MP4 Multiplexor");
                // The aliases give fixed names that other code can use to look up a filter,
                // whichever implementation is registered under them.
                manager.RegisterFilterAlias("SML_MPLX_MP4", muxFilter);

                var demuxFilter = manager.RegisterFilter(@"lib\dshow\mp4demux.dll", new Guid("025BE2E4-1787-4da4-A585-C5B2B9EEB57C"), DSFilterType.Demultiplexor, "GDCL MP4 Demultiplexor");
                manager.RegisterFilterAlias("SML_DMPX_MP4", demuxFilter);

                var colorSpaceConverterFilter = manager.RegisterFilter(@"lib\dshow\GDCLYUVxfm.dll", new Guid("B179A682-641B-11D2-A4D9-0060080BA634"), DSFilterType.Transform, "GDCL YUV Transform");
                manager.RegisterFilterAlias("SML_YUVRGB_XFM", colorSpaceConverterFilter);

                var sampleGrabberFilter = manager.RegisterFilter(@"lib\dshow\qedit.dll", new Guid("C1F400A0-3F08-11D3-9F0B-006008039E37"), DSFilterType.Transform, "Sample Grabber");
                manager.RegisterFilterAlias("Sample Grabber", sampleGrabberFilter);

                var intelVideoDecoderFilter = manager.RegisterFilter(@"lib\dshow\imfx_h264_dec.dll", new Guid("CCCE52FD-02CB-482C-AC81-1E55EF1D61EE"), DSFilterType.VideoDecoder, "Intel Media H264 Decoder");
                
                // LAV is the preferred H.264 decoder. If registering it throws, the alias points
                // to the Intel decoder registered just above.
                try
                {
                    var lavDecoderFilter = manager.RegisterFilter(@"lib\dshow\LAVVideo.ax", new Guid("EE30215D-164F-4A92-A4EB-9D4C13390F9F"), DSFilterType.VideoDecoder, "LAV Decoder");
                    manager.RegisterFilterAlias("SML_VDEC_H264", lavDecoderFilter);
                }
                catch (Exception exc)
                {
                    Log.LogError("Error registering LAV decoder - falling back on Intel Media Fx H264 decoder. (" + exc.Message + ")", exc);
                    manager.RegisterFilterAlias("SML_VDEC_H264", intelVideoDecoderFilter);
                }

                // The Monogram encoders are optional. A failure is logged and registration
                // continues.
                try
                {
                    manager.RegisterFilter(@"lib\dshow\monogram_h264_enc.ax", new Guid("1FB0F046-623C-40A7-B439-41E4BFCB8BAB"), DSFilterType.VideoEncoder, "Monogram H264 Encoder");
                }
                catch (Exception exc)
                {
                    Log.LogError("Error registering Monogram H264 encoder: " + exc.Message, exc);
                }

                try
                {
                    manager.RegisterFilter(@"lib\dshow\monogram_aac_enc.ax", new Guid("88F36DB6-D898-40B5-B409-466A0EECC26A"), DSFilterType.AudioEncoder, "Monogram AAC Encoder");
                }
                catch (Exception exc)
                {
                    Log.LogError("Error registering Monogram AAC encoder: " + exc.Message, exc);
                }
                
                // Publishes the manager only if no other thread has set one meanwhile. A manager
                // built by a thread that loses the race is dropped.
                Interlocked.CompareExchange(ref _filterManager, manager, null);
            }
        }

        /// <summary>
        /// Method to return the full local path to the current subject's audio folder (where subject-specific captured audio
        /// recordings are stored).<para></para>
        /// </summary>
        /// <returns>Returns the path to the Subjects Audio folder if the active subject is not null, otherwise returns null.</returns>
        public static string GetSubjectAudioFolder()
        {
            // Returns null when there is no subject or the subject directory is empty. The
            // returned path ends with a backslash.
            if (UIContext.CurrentContext.HasSubject)
            {
                string subjAudio = Providers.SubjectProvider.ActiveSubject.Subject.GetSubjectDirectory();
                // Assumes the subject directory ends with a separator, because the subfolder name
                // is appended directly.
                if (subjAudio != null && subjAudio != "")
                {
                    subjAudio = subjAudio + @"audio\";
                    // A failure to create the folder is only logged, and the path is still
                    // returned. Callers check that the folder exists before using it.
                    try
                    {
                        if (!System.IO.Directory.Exists(subjAudio))
                        {
                            Directory.CreateDirectory(subjAudio);
                        }
                    }
                    catch (System.Exception ioEx)
                    {
                        Log.Debug("Exception", "Error Occured: \n\n" + ioEx.Message + "\n\n " + ioEx.StackTrace);
                    }
                    return subjAudio;
                }
            }
            return null;
        }

        /// <summary>
        /// Return an array of FileInfo objects that represent all of the avialable audio recordings for the current subject.
        /// </summary>
        /// <returns></returns>
        public static System.IO.FileInfo[] GetActiveSubjectAudioRecordings()
        {
            string subjAudio = GetSubjectAudioFolder();
            if (subjAudio != null && System.IO.Directory.Exists(subjAudio))
            {
                DirectoryInfo diSubject = new DirectoryInfo(subjAudio);
                // Only .wma files count as audio recordings.
                return diSubject.GetFiles("*.wma"); //gather this subject's audio files
            }
            // Returns null rather than an empty array when there is no folder. The paired list
            // method below returns an empty list in that case.
            return null;
        }

        /// <summary>
        /// Return a List of Key/Value Pairs that associate the FileInfo object with their respective MediaRunType
        /// for the provided segment (Chart) of the active subject's exam.
        /// </summary>
        /// <returns></returns>
        public static List<KeyValuePair<System.IO.FileInfo, MediaRunType>> GetActiveSubjectAudioRecordingsAndRunTypes(Chart theChart)
        {
            List<KeyValuePair<System.IO.FileInfo, MediaRunType>> result = new List<KeyValuePair<System.IO.FileInfo, MediaRunType>>();
            FileInfo[] subjAudios = GetActiveSubjectAudioRecordings();
            if (subjAudios != null)
            {
                foreach (FileInfo fi in subjAudios)
                {
                    MediaRunType type = GetMediaRunType(fi.FullName, theChart);
                    KeyValuePair<System.IO.FileInfo, MediaRunType> info = new KeyValuePair<System.IO.FileInfo, MediaRunType>(fi, type);
                    result.Add(info);
                }
            }
            return result;
        }

        /// <summary>
        /// Method to return the full local path to the current subject's video folder (where subject-specific captured video
        /// recordings are stored).<para></para>
        /// </summary>
        /// <returns>Returns the path to the Subjects Video folder if the active subject is not null, otherwise returns null.</returns>
        public static string GetSubjectVideosFolder()
        {
            // Same rules as the audio folder: null without a subject, and a trailing backslash on
            // the result.
            if (UIContext.CurrentContext.HasSubject)
            {
                string subjVideo = Providers.SubjectProvider.ActiveSubject.Subject.GetSubjectDirectory();
                if (subjVideo != null && subjVideo != "")
                {
                    subjVideo = subjVideo + @"videos\";
                    try
                    {
                        if (!System.IO.Directory.Exists(subjVideo))
                        {
                            Directory.CreateDirectory(subjVideo);
                        }
                    }
                    catch (System.Exception ioEx)
                    {
                        Log.Debug("Exception", "Error Occured: \n\n" + ioEx.Message + "\n\n " + ioEx.StackTrace);
                    }
                    return subjVideo;
                }
            }
            return null;
        }

        /// <summary>
        /// Method to return the full local path to the current subject's image folder (where subject-specific captured things
        /// such as question frames, icons, and images are stored).<para></para>
        /// </summary>
        /// <returns>Returns the path to the Subjects Images folder if the active subject is not null, otherwise returns null.</returns>
        public static string GetSubjectImagesFolder()
        {
            // Same rules as the audio folder: null without a subject, and a trailing backslash on
            // the result.
            if (UIContext.CurrentContext.HasSubject)
            {
                string subjImage = Providers.SubjectProvider.ActiveSubject.Subject.GetSubjectDirectory();
                if (subjImage != null && subjImage != "")
                {
                    subjImage = subjImage + @"images\";
                    try
                    {
                        if (!System.IO.Directory.Exists(subjImage))
                        {
                            Directory.CreateDirectory(subjImage);
                        }
                    }
                    catch (System.Exception ioEx)
                    {
                        Log.Debug("Exception", "Error Occured: \n\n" + ioEx.Message + "\n\n " + ioEx.StackTrace);
                    }
                    return subjImage;
                }
            }
            return null;
        }

        /// <summary>
        /// Return an array of FileInfo objects that represent all of the avialable video recordings for the current subject.
        /// </summary>
        /// <returns></returns>
        public static System.IO.FileInfo[] GetActiveSubjectVideoRecordings()
        {
            string subjSettings = GetSubjectVideosFolder();
            if (subjSettings != null && System.IO.Directory.Exists(subjSettings))
            {
                DirectoryInfo diSubject = new DirectoryInfo(subjSettings);
                // Lists all .wmv files first, then all .mp4 files.
                return diSubject.GetFiles("*.wmv").Concat(diSubject.GetFiles("*.mp4")).ToArray(); //gather this subject's wmv/mp4 files
            }
            return null;
        }

        /// <summary>
        /// Return a List of Key/Value Pairs that associate the FileInfo object with their respective MediaRunType
        /// for the provided segment (Chart) of the active subject's exam.
        /// </summary>
        /// <returns></returns>
        public static List<KeyValuePair<System.IO.FileInfo, MediaRunType>> GetActiveSubjectVideoRecordingsAndRunTypes(Chart theChart)
        {
            List<KeyValuePair<System.IO.FileInfo, MediaRunType>> result = new List<KeyValuePair<System.IO.FileInfo, MediaRunType>>();
            string subjSettings = GetSubjectVideosFolder();
            if (subjSettings != null && System.IO.Directory.Exists(subjSettings))
            {
                DirectoryInfo diSubject = new DirectoryInfo(subjSettings);
                FileInfo[] diSubjectXMLList = diSubject.GetFiles("*.*"); //gather this subject's files
                if (diSubjectXMLList != null && diSubjectXMLList.Length > 0)
                {
                    foreach (FileInfo fi in diSubjectXMLList)
                    {
                        // The match is on the end of the extension, so for example ".WMV" in upper
                        // case is not included.
                        if (fi.Extension.EndsWith("wmv") || fi.Extension.EndsWith("mp4")) //skip anything that is not a wmv or mp4
                        {
                            MediaRunType type = GetMediaRunType(fi.FullName, theChart);
                            KeyValuePair<System.IO.FileInfo, MediaRunType> info = new KeyValuePair<System.IO.FileInfo, MediaRunType>(fi, type);
                            result.Add(info);
                        }
                    }
                }
            }
            return result;
        }

        private static TimeSpan GetVideoRecordingDuration(IPlayableMedia videoMedia)
        {
            var mediaDuration = TimeSpan.Zero;
            if (videoMedia != null)
            {
                mediaDuration = videoMedia.GetDuration();
            }
            return mediaDuration;
        }

        /// <summary>
        /// Parse a date value from a string.
        /// </summary>
        public static DateTimeOffset ParseDateString(string theDateString)
        {
            // Returns DateTimeOffset.MinValue for null, empty, non-matching or out-of-range input.
            // Callers test for MinValue to mean "not found".
            if (theDateString == null || theDateString == "")
            {
                return DateTimeOffset.MinValue;
            }
            try
            {
                // Only the first match in the string is used, so a full path containing a date in
                // its file name works as well.
                Match m = rexDateTime.Match(theDateString);
                if (m.Success)
                {
                    int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
                    if (m.Groups[1].Success && m.Groups[2].Success && m.Groups[3].Success)
                    {
                        year = Convert.ToInt32(m.Groups[1].Value);
                        month = Convert.ToInt32(m.Groups[2].Value);
                        day = Convert.ToInt32(m.Groups[3].Value);
                    }
                    if (m.Groups[4].Success && m.Groups[5].Success && m.Groups[6].Success)
                    {
                        hour = Convert.ToInt32(m.Groups[4].Value);
                        minute = Convert.ToInt32(m.Groups[5].Value);
                        second = Convert.ToInt32(m.Groups[6].Value);
                    }

                    // optional offset from UTC in hours
                    decimal hourOffsetFromUtc = -1;
                    if (m.Groups[7].Success)
                    {
                        decimal.TryParse(m.Groups[7].Value, out hourOffsetFromUtc);
                    }
                    // With no offset the local offset at the time of parsing is used. For example,
                    // "2021-03-04 10h05m07s+2" gives 10:05:07 at +02:00.
                    if (hourOffsetFromUtc == -1)
                    {
                        // no offset given: use the local offset
                        return new DateTimeOffset(year, month, day, hour, minute, second, DateTimeOffset.Now.Offset);
                    }
                    else
                    {
                        // Fractional offsets are allowed, for example "+5.5" gives +05:30. Values
                        // that DateTimeOffset rejects fall through to the catch and give MinValue.
                        return new DateTimeOffset(year, month, day, hour, minute, second, 0, TimeSpan.FromHours((double)hourOffsetFromUtc));
                    }
                }
            }
            catch (Exception)
            {
            }
            return DateTimeOffset.MinValue;
        }

        /// <summary>
        /// Attempt to get a non MinValue start time from the file change date.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static DateTimeOffset TryGetFileTime(string filename)
        {
            // Returns the earlier of the last-write time and the creation time. A copied file can
            // have a creation time later than its last-write time. On error the result stays
            // MinValue.
            DateTimeOffset dt = DateTimeOffset.MinValue;
            try
            {
                FileInfo fi = new FileInfo(filename);
                if (fi != null)
                {
                    DateTime fileTime = fi.LastWriteTime;
                    dt = fileTime;
                }
                if (fi != null)
                {
                    DateTime creationTime = fi.CreationTime;
                    if (creationTime < dt)
                    {
                        dt = creationTime;
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exc.Message + "\n\n " + exc.StackTrace);
            }
            return dt;
        }

        /// <summary>
        /// Try to find the datetime that the recording was started and the total duration of the recording, using the provided filename.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="mediaDuration"></param>
        /// <param name="mediaStartTime"></param>
        public static void GetVideoRecordingStartTimeAndDuration(string filename, out DateTimeOffset mediaStartTime, out TimeSpan mediaDuration)
        {
            // Start time sources, in order: the RecordingStartTime metadata, then a date in the
            // file name, then the file system times. When metadata did not supply the time, the
            // value found is written back into the file's metadata, so later calls read it
            // directly.
            mediaDuration = TimeSpan.Zero;
            mediaStartTime = DateTimeOffset.MinValue;
            bool metaDataValid = false;
            try
            {
                // If opening the file throws, both outputs keep their defaults of zero duration
                // and MinValue.
                IPlayableMedia media = PlayableMedia.FromFile(filename, FilterManager);
                IMetaDataEditor mediaEditor = media as IMetaDataEditor;
                if (media != null)
                {
                    mediaDuration = media.GetDuration();
                }
                if (mediaEditor != null)
                {
                    // attempt to load the media start time saved in the metadata
                    object metaData = mediaEditor.GetMetadataAttribute("RecordingStartTime");
                    if (metaData is DateTimeOffset)
                    {
                        mediaStartTime = (DateTimeOffset)metaData;
                        metaDataValid = true;
                    }
                    else if (metaData is DateTime)
                    {
                        mediaStartTime = (DateTime)metaData;
                        metaDataValid = true;
                    }
                    else if (metaData != null && DateTimeOffset.TryParse(metaData.ToString(), out mediaStartTime))
                    {
                        metaDataValid = true;
                    }

                    // start times stored on .wmv recordings with a metadata version older than 1.5.5 are not trusted
                    if (metaDataValid && filename.EndsWith("wmv"))
                    {
                        Version metaDataVersion = null;
                        metaData = mediaEditor.GetMetadataAttribute("RecordingMetaDataVersion");
                        if (metaData is string)
                        {
                            Version.TryParse((string)metaData, out metaDataVersion);
                        }
                        else if (metaData is Version)
                        {
                            metaDataVersion = (Version)metaData;
                        }
                        if (metaDataVersion == null
                            || metaDataVersion < new Version(1, 5, 5))
                        {
                            // The time is replaced by the fallbacks below, so its value is not
                            // used.
                            mediaStartTime = DateTimeOffset.MinValue;
                            metaDataValid = false;
                        }
                    }
                }

                if (!metaDataValid)
                {
                    // loading metadata from media file did not provide a valid date / was not available. 
                    // Attempt to parse start time from filename.
                    mediaStartTime = ParseDateString(filename);
                    if (mediaStartTime != DateTimeOffset.MinValue)
                    {
                        metaDataValid = true;
                    }
                    // if the above fails, try to fetch the file properties from the file system.
                    if (!metaDataValid)
                    {
                        mediaStartTime = TryGetFileTime(filename);
                    }
                    // save the closest available timestamp to the media files metadata
                    if (mediaEditor != null)
                    {
                        // Writes back even a file-system time, or MinValue if every lookup failed,
                        // and stamps it with this application's version. A .wmv stamped with
                        // version 1.5.5 or later is then trusted on the next read.
                        mediaEditor.SetMetadataAttribute("RecordingStartTime", mediaStartTime);
                        mediaEditor.SetMetadataAttribute("RecordingMetaDataVersion", typeof(App).Assembly.GetName().Version);
                        mediaEditor.CommitMetadataChanges();
                    }
                }
            }
            catch (Exception exc)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exc.Message + "\n\n " + exc.StackTrace);
            }
        }
        
        /// <summary>
        /// Get the actual ExamStart time for the provided exam (or minimum date value if the exam is null)
        /// </summary>
        /// <param name="theChart"></param>
        /// <returns></returns>
        private static DateTimeOffset GetChartStartTime(Chart theChart)
        {
            // A DateTime with an unspecified kind becomes a DateTimeOffset at the local offset.
            DateTime chartStartTime = DateTime.MinValue;
            if (theChart != null)
            {
                chartStartTime = theChart.ExamStart;
            }
            return chartStartTime;
        }

        /// <summary>
        /// Get the actual TestEnd time for the provided exam (or minimum date value if the exam is null)
        /// </summary>
        /// <param name="theChart"></param>
        /// <returns></returns>
        private static DateTimeOffset GetChartEndTime(Chart theChart)
        {
            DateTime chartEndTime = DateTime.MinValue;
            if (theChart != null)
            {
                chartEndTime = theChart.ExamEnd;
            }
            return chartEndTime;
        }

        /// <summary>
        /// Get the position in the provided exam.
        /// </summary>
        public static TimeSpan GetChartPosition(ChartPlayer theChart)
        {
            // Position is in samples, so dividing by the sample frequency gives seconds. For
            // example, position 3000 at 30 Hz gives 100 s.
            return TimeSpan.FromSeconds(theChart.Position / theChart.View.Frequency);
        }

        /// <summary>
        /// Get the video file reference for the provided exam if one exists
        /// </summary>
        /// <param name="theChart"></param>
        /// <returns></returns>
        public static List<string> GetChartVideoReferences(Chart theChart, bool includeInvalidReferences)
        {
            List<string> result = new List<string>();
            if (theChart != null && theChart.VideoFiles != null && theChart.VideoFiles.Count > 0)
            {
                foreach (String s in theChart.VideoFiles)
                {
                    try
                    {
                        string chartVideoFull = System.IO.Path.Combine(GetSubjectVideosFolder(), Path.GetFileName(s));
                        if (includeInvalidReferences || File.Exists(chartVideoFull))
                        {
                            result.Add(chartVideoFull);
                        }
                    }
                    catch (System.Exception exc)
                    {
                        Log.Debug("Exception", "Error Occured: \n\n" + exc.Message + "\n\n " + exc.StackTrace);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Get the audio file reference(s) for the provided exam if one exists
        /// </summary>
        /// <param name="theChart"></param>
        /// <returns></returns>
        public static List<string> GetChartAudiosReferences(Chart theChart, bool includeInvalidReferences)
        {
            List<string> result = new List<string>();
            return result;
        }

        /// <summary>
        /// Get the well-defined media for the run type in a list of media run types
        /// </summary>
        /// <param name="listOfMediaFilesToCheck"></param>
        /// <returns></returns>
        public static List<string> SelectRelevantChartMedia(List<KeyValuePair<System.IO.FileInfo, MediaRunType>> listOfMediaFilesToCheck)
        {
            List<string> result = new List<string>();
            if (listOfMediaFilesToCheck != null && listOfMediaFilesToCheck.Count > 0)
            {
                foreach (KeyValuePair<System.IO.FileInfo, MediaRunType> kvp in listOfMediaFilesToCheck)
                {
                    MediaRunType rType = kvp.Value;
                    // Keeps media that overlaps the chart: media that ends before the chart,
                    // starts after it, or is Unknown is left out.
                    if (rType == MediaRunType.StartsBeforeEndsWithin
                        || rType == MediaRunType.StartsBeforeEndsAfter
                        || rType == MediaRunType.CompletelyWithin
                        || rType == MediaRunType.StartsWithinEndsAfter)
                        result.Add(kvp.Key.FullName);
                }
            }
            return result;
        }

        /// <summary>
        /// Get the time that a media recording started, in relation to the provided exam start time.
        /// </summary>
        public static TimeSpan GetTimeFromMediaStartToChartStart(DateTimeOffset mediaStartTime, Chart theChart)
        {
            DateTimeOffset chartStartTime = GetChartStartTime(theChart);
            // The result is positive when the media started before the chart. For example, media
            // at 10:00:00 and a chart at 10:00:30 give 30 s into the media.
            return chartStartTime - mediaStartTime;
        }

        /// <summary>
        /// Check the relationship between the provided exam, and the provided media file.
        /// A media file may start within a chart/exam session, end within, or both, or neither.
        /// </summary>
        /// <param name="mediaFileName"></param>
        /// <param name="theChart"></param>
        /// <returns></returns>
        public static MediaRunType GetMediaRunType(string mediaFileName, Chart theChart)
        {
            // Returns Unknown for an empty name, a null chart or an unrecognised extension. A
            // video with no start time also gives Unknown.
            if (!string.IsNullOrWhiteSpace(mediaFileName) && theChart != null)
            {
                DateTimeOffset chartStart = GetChartStartTime(theChart);
                DateTimeOffset chartEnd = GetChartEndTime(theChart);
                // for wmv/mp4 files, check the recording's start time and duration
                if (mediaFileName.EndsWith("wmv") || mediaFileName.EndsWith("mp4"))
                {
                    TimeSpan mediaDuration = TimeSpan.Zero;
                    DateTimeOffset mediaStart = DateTimeOffset.MinValue;
                    GetVideoRecordingStartTimeAndDuration(mediaFileName, out mediaStart, out mediaDuration);

                    if (mediaStart != DateTimeOffset.MinValue)
                    {
                        return GetMediaRunType(mediaStart, mediaDuration, chartStart, chartEnd);
                    }
                }
                else if (mediaFileName.EndsWith("wma"))
                {
                    DateTimeOffset audioStart = DateTimeOffset.MinValue;
                    TimeSpan     audioDuration = TimeSpan.Zero;

                    // For .wma files the encoded date is used first, then a date in the file name,
                    // then the file system times. Unlike video files, nothing is written back.
                    using (var wma = new NAudio.WindowsMediaFormat.WmaStream(mediaFileName))
                    {
                        string recStart = wma["DateEncoded"];
                        if (!DateTimeOffset.TryParse(recStart, out audioStart))
                        {
                            audioStart = ParseDateString(mediaFileName);
                            if (audioStart == DateTimeOffset.MinValue)
                            {
                                audioStart = TryGetFileTime(mediaFileName);
                            }
                        }
                        audioDuration = wma.Duration;
                    }
                    return GetMediaRunType(audioStart, audioDuration, chartStart, chartEnd);
                }

            }
            return MediaRunType.Unknown;
        }

        /// <summary>
        /// Check how the provided media start and duration fit within the provided exam start and end times.
        /// Useful for seeing if media runs before, within, and/or after an exam.
        /// </summary>
        /// <param name="mediaStart"></param>
        /// <param name="mediaDuration"></param>
        /// <param name="chartStart"></param>
        /// <param name="chartEnd"></param>
        /// <returns></returns>
        public static MediaRunType GetMediaRunType(DateTimeOffset mediaStart, TimeSpan mediaDuration, DateTimeOffset chartStart, DateTimeOffset chartEnd)
        {
            // Stays Unknown only in cases none of the branches cover.
            MediaRunType runType = MediaRunType.Unknown;

            DateTimeOffset mediaEnd = mediaStart.Add(mediaDuration);

            // media start
            if (mediaStart >= chartStart && mediaStart <= chartEnd)
            {
                //  start in-between or equal chart start and chart end
                if (mediaEnd <= chartEnd)
                {
                    //  start and end in-between or equal chart start and chart end
                    runType = MediaRunType.CompletelyWithin;
                }
                else
                {
                    //  end after chart end
                    runType = MediaRunType.StartsWithinEndsAfter;
                }
            }
            else if (mediaStart < chartStart)
            {
                //  start before chart start
                if (mediaEnd <= chartStart)
                {
                    //  end before or equal chart start
                    runType = MediaRunType.StartsBeforeEndsBefore;
                }
                else if (mediaEnd < chartEnd)
                {
                    //  end in-between chart start and chart end
                    runType = MediaRunType.StartsBeforeEndsWithin;
                }
                else
                {
                    //  end after chart end
                    runType = MediaRunType.StartsBeforeEndsAfter;
                }
            }
            else if (mediaStart > chartEnd)
            {
                runType = MediaRunType.StartsAfterEndsAfter;
            }
            return runType;
        }

        /// <summary>
        /// Method to return the user preference AudioVideoRecordingMode for captured Audio and Video recordings.
        /// </summary>
        /// <returns></returns>
        public static RecordingMode GetAudioVideoRecordingMode()
        {
            try
            {
                // Config values other than the four recognised ones, or a lookup that throws, give
                // RecordingMode.None.
                string audioVideoRecordingMode = Providers.ActiveConfigProvider.Instance.GetValue("audio-video.automatic-recording-mode").ToString(); ;
                if (audioVideoRecordingMode != null && audioVideoRecordingMode != "")
                {
                    switch (audioVideoRecordingMode)
                    {
                        case "none":
                            return RecordingMode.None;
                        case "manual":
                            return RecordingMode.Manual;
                        case "video":
                            return RecordingMode.VideoOnly;
                        case "audio":
                            return RecordingMode.AudioOnly;
                    }
                }
            }
            catch (Exception)
            {
            }
            return RecordingMode.None;
        }

        /// <summary>
        /// Method to store the video path file name on the Chart topic node.
        /// </summary>
        /// <param name="videofilename">the full path of the video to be stored on the chart</param>
        public static bool StoreVideoPathOnChart(string videofilename)
        {
            if (NavigationManager.CurrentContentIsRunChart)
            {
                RunChart rc = NavigationManager.CurrentContentPage as RunChart;
                if (rc.SetChartVideoFile(videofilename))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null unless the process is recording. The path it finds is cached until the
        /// process exits or the camera view is closed.
        /// </summary>
        private static string TryResolveCurrentRecordingPath()
        {
            if (videoIOHost == null || !videoIOHost.IsRecording)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(_lastAutoRecordedVideoPath))
            {
                return _lastAutoRecordedVideoPath;
            }

            try
            {
                var subjectVideoFolder = GetSubjectVideosFolder();
                if (!Directory.Exists(subjectVideoFolder))
                {
                    return null;
                }

                // When the cache is empty, the most recently written .mp4 in the subject's video
                // folder is taken as the active recording.
                var latestRecording = new DirectoryInfo(subjectVideoFolder)
                    .GetFiles("*.mp4")
                    .OrderByDescending(file => file.LastWriteTimeUtc)
                    .FirstOrDefault();

                if (latestRecording != null)
                {
                    _lastAutoRecordedVideoPath = latestRecording.FullName;
                }
            }
            catch (Exception exc)
            {
                Log.LogError("Error while attempting to resolve the active recording path", exc);
            }

            return _lastAutoRecordedVideoPath;
        }

        /// <summary>
        /// Method to attempt to auto-record video on the client system if the recording mode includes video and
        /// recording can be started through the Prinonia.Video process.
        /// </summary>
        public static string AttemptToAutoRecordVideo()
        {
            RecordingMode audioVideoRecordingMode = GetAudioVideoRecordingMode();
            if (audioVideoRecordingMode == RecordingMode.VideoOnly || audioVideoRecordingMode == RecordingMode.AudioAndVideo)
            {
                Log.LogMessage("MediaHelper - recording mode = " + audioVideoRecordingMode + "; Attempting to auto-record video via Prinonia.Video");

                // Starting the camera view can block for up to five seconds. It leaves videoIOHost
                // null on failure, which the next check handles.
                if (videoIOHost == null)
                {
                    ShowCameraView(false);
                }

                if (videoIOHost == null)
                {
                    Log.LogMessage("MediaHelper - could not start Prinonia.Video process to auto-record video");
                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_camera__cannot_start_video_recording"), NotificationType.Error, longToast: true);
                    return null;
                }

                if (!videoIOHost.IsRecording)
                {
                    try
                    {
                        var subjectVideoFolder = GetSubjectVideosFolder();
                        if (!Directory.Exists(subjectVideoFolder))
                        {
                            Directory.CreateDirectory(subjectVideoFolder);
                        }

                        // The file name is built from Global.DateString. It is appended without a
                        // separator, because the folder path already ends with a backslash.
                        var recordingPath = subjectVideoFolder + Global.DateString + ".mp4";
                        videoIOHost.SetVideoPath(recordingPath);
                        videoIOHost.StartRecording();
                        // Cached so that later calls during the same recording return this path
                        // without scanning the folder.
                        _lastAutoRecordedVideoPath = recordingPath;

                        StoreVideoPathOnChart(recordingPath);
                        return recordingPath;
                    }
                    catch (Exception exc)
                    {
                        Log.LogError("Error auto-starting video recording via Prinonia.Video process", exc);
                        return null;
                    }
                }
                else
                {
                    // A recording is already running, so its path is reported to the chart rather
                    // than starting a new recording.
                    var recordingPath = TryResolveCurrentRecordingPath();
                    if (!string.IsNullOrEmpty(recordingPath))
                    {
                        StoreVideoPathOnChart(recordingPath);
                    }
                    return recordingPath;
                }
            }
            else if (audioVideoRecordingMode == RecordingMode.Manual)
            {
                Log.LogMessage("MediaHelper - recording mode = " + audioVideoRecordingMode + "; Will not attempt to auto-record video");
                // In manual mode nothing is started, but the path of a recording the user started
                // is still returned.
                if (videoIOHost != null && videoIOHost.IsRecording)
                {
                    return TryResolveCurrentRecordingPath();
                }
            }
            return null;
        }

        /// <summary>
        /// Method to stop any running recording and close the Prinonia.Video process.
        /// </summary>
        public static void CloseCameraView()
        {
            // A local copy is used, so the cleanup below acts on one instance even if the field
            // changes meanwhile.
            var host = videoIOHost;
            if (host == null)
            {
                return;
            }

            try
            {
                if (host.IsRecording)
                {
                    host.StopRecording();
                }
            }
            catch (Exception exc)
            {
                Log.LogError("Error stopping Prinonia.Video recording while closing the camera view", exc);
            }

            try
            {
                host.Dispose();
            }
            catch (Exception exc)
            {
                Log.LogError("Error disposing Prinonia.Video host", exc);
            }
            finally
            {
                // Clears the shared state only if no other host was started meanwhile. This runs
                // even if Dispose throws.
                if (videoIOHost == host)
                {
                    videoIOHost = null;
                    _lastAutoRecordedVideoPath = null;
                }
            }
        }

        /// <summary>
        /// Method to attempt to auto-record audio on the client system if the recording mode includes audio.
        /// </summary>
        public static string AttemptToAutoRecordAudio()
        {
            RecordingMode audioVideoRecordingMode = GetAudioVideoRecordingMode();
            if (audioVideoRecordingMode == RecordingMode.AudioOnly || audioVideoRecordingMode == RecordingMode.AudioAndVideo)
            {
                Log.LogMessage("MediaHelper - recording mode = " + audioVideoRecordingMode + "; Attempting to auto-record audio");
                
                // Show the audio recording window if it is not already showing
                if (Global.AudioRecordingWindow != null)
                {
                    try
                    {
                        // Errors from a closed window are ignored. Such a window is not recreated,
                        // and the recorder is then used as is.
                        if (!Global.AudioRecordingWindow.IsVisible || Global.AudioRecordingWindow.WindowState == System.Windows.WindowState.Minimized)
                            Global.AudioRecordingWindow.Show();
                    }
                    catch
                    {
                        // do nothing -- window just may not be visible - or may have been closed and the reference not set to null - but no problem
                    }
                }
                else
                {
                    Global.AudioRecordingWindow = new AudioRecorderWindow();
                    Global.AudioRecordingWindow.Show();
                    // The owner is set after Show so the recorder window stays above the main
                    // window.
                    Global.AudioRecordingWindow.Owner = System.Windows.Application.Current.MainWindow;
                }

                if (Global.AudioRecordingWindow != null)
                {
                    var recorder = Global.AudioRecordingWindow.GetAudioRecorder();
                    if (!recorder.IsRecording)
                    {
                        recorder.StartRecording();
                    }
                    // Returns the file name only when a recording is actually running; otherwise
                    // it returns null.
                    if (recorder.IsRecording && !string.IsNullOrWhiteSpace(recorder.FileName))
                    {
                        return recorder.FileName;
                    }
                }
            }
            else if (audioVideoRecordingMode == RecordingMode.Manual)
            {
                Log.LogMessage("MediaHelper - recording mode = " + audioVideoRecordingMode + "; Will not attempt to auto-record audio");
                if (Global.AudioRecordingWindow != null)
                {
                    var recorder = Global.AudioRecordingWindow.GetAudioRecorder();
                    if (recorder != null && recorder.IsRecording && !string.IsNullOrWhiteSpace(recorder.FileName))
                    {
                        return recorder.FileName;
                    }
                }
            }
            return null;
        }
    }
}
