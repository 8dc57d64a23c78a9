/*
 * Keeps a chart replay player in step with the shared video and audio player windows during
 * synchronized replay. The configured replay mode decides which window follows the chart.
 * Initialize attaches a ChartPlayer and its controls and subscribes to the chart's position and
 * completion events. Play starts the chart, and when the chart id has changed it first searches
 * for the chart's media on background tasks, then loads the first relevant file on the UI thread.
 * Play, pause and seek requests from the chart controls or from a media window pass through here.
 * They are forwarded to the other side, and SyncMediaPosition maps chart time to media time using
 * the recording offset from MediaHelper.
 */
using CPSCore.CPS;
using CPSProUI;
using CPSProUI.ChartController;
using CPSProUI.i18n;
using Prinonia.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Prinonia.Media
{
    /// <summary>
    /// Serves as the coordinator for both the chart controls and the media windows, which receive
    /// this instance through their MediaCoordinator properties.
    /// </summary>
    public class ChartMediaCoordinator : IMediaCoordinator
    {
        /// <summary>
        /// Id of the chart whose media was last searched. Play compares it with the current chart's
        /// id to decide between a fresh search and the cached lists.
        /// </summary>
        private string m_cachedChartId;
        /// <summary>
        /// Chart controls that mirror the chart position and question text and receive forwarded
        /// play/pause calls.
        /// </summary>
        private ChartPlayerControls m_cachedChartPlayerControl;
        /// <summary>
        /// Chart player whose PositionChanged and PlaybackComplete events are subscribed while it
        /// is held. ClearReferences unsubscribes them.
        /// </summary>
        private ChartPlayer m_cachedChartPlayer;
        /// <summary>
        /// Every video file found by a folder scan, paired with its MediaRunType. It stays null
        /// when the chart already lists its own video references.
        /// </summary>
        private List<KeyValuePair<FileInfo, MediaRunType>> m_cachedChartVideoFiles;
        /// <summary>
        /// Paths chosen for playback. Only the first entry is ever loaded into the video window.
        /// </summary>
        private List<String> m_cachedRelevantChartVideoFiles;
        /// <summary>
        /// Every .wma file found by a folder scan, paired with its MediaRunType. It stays null when
        /// the chart lists its own audio references.
        /// </summary>
        private List<KeyValuePair<FileInfo, MediaRunType>> m_cachedChartAudioFiles;
        /// <summary>
        /// Audio paths chosen for playback. Only the first entry is loaded into the audio window.
        /// </summary>
        private List<String> m_cachedRelevantChartAudioFiles;
        /// <summary>
        /// Counts chart position events so that a full media sync runs only on every eleventh one.
        /// </summary>
        private int m_positionChangedCounter;
        /// <summary>
        /// Copies of the replay-mode preference, refreshed by Initialize, both Play overloads and
        /// both Pause overloads. ChangePosition and the position event use whatever was read last.
        /// </summary>
        private bool m_prefSyncVideoReplay;
        private bool m_prefSyncAudioReplay;

        /// <summary>
        /// Returns the shared video window as it is, possibly null, without creating or showing it.
        /// </summary>
        private ICoordinatedMediaPlayer GetCoordinatedVideoPlayer()
        {
            return Global.VideoForm;
        }

        /// <summary>
        /// Reuses the shared video window or creates one owned by the main window, and makes sure
        /// it is shown.
        /// </summary>
        private ICoordinatedMediaPlayer ShowCoordinatedVideoPlayer()
        {
            if (Global.VideoForm != null)
            {
                Global.VideoForm.Show();
            }
            else
            {
                Global.VideoForm = new VideoWindow();
                Global.VideoForm.Show();
                Global.VideoForm.Owner = App.Current.MainWindow;
            }

            // Points the window back at this coordinator, so its own play, pause and seek actions
            // reach the ICoordinatedMediaPlayer overloads below.
            Global.VideoForm.MediaCoordinator = this;
            return Global.VideoForm;
        }

        /// <summary>
        /// Returns the shared audio window as it is, possibly null, without creating or showing it.
        /// </summary>
        private ICoordinatedMediaPlayer GetCoordinatedAudioPlayer()
        {
            return Global.AudioPlayer;
        }

        /// <summary>
        /// Reuses or creates the shared audio window, owned by the main window, and registers this
        /// coordinator on it, as for the video window.
        /// </summary>
        private ICoordinatedMediaPlayer ShowCoordinatedAudioPlayer()
        {
            if (Global.AudioPlayer != null)
            {
                Global.AudioPlayer.Show();
            }
            else
            {
                Global.AudioPlayer = new AudioPlayerWindow();
                Global.AudioPlayer.Show();
                Global.AudioPlayer.Owner = App.Current.MainWindow;
            }

            Global.AudioPlayer.MediaCoordinator = this;
            return Global.AudioPlayer;
        }

        public bool HasChartPlayer
        {
            get
            {
                if (this.m_cachedChartPlayer != null)
                    return true;
                else
                    return false;
            }
        }

        public bool HasChartPlayerControl
        {
            get
            {
                if (this.m_cachedChartPlayerControl != null)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Reads the single replay-mode setting and compares it with "audio", ignoring case. Any
        /// exception, such as a missing value whose ToString fails, yields false.
        /// </summary>
        public bool GetSyncChartAudioReplayPreference()
        {
            try
            {
                String syncMode = CPSProUI.Providers.ActiveConfigProvider.Instance.GetValue("audio-video.chart-synchronized-replay-mode").ToString();
                if (String.Compare(syncMode, "audio", true) == 0)
                    return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Same setting compared with "video". Because both methods read one value, a given mode
        /// string can enable at most one of the two sync paths.
        /// </summary>
        public bool GetSyncChartVideoReplayPreference()
        {
            try
            {
                String syncMode = CPSProUI.Providers.ActiveConfigProvider.Instance.GetValue("audio-video.chart-synchronized-replay-mode").ToString();
                if (String.Compare(syncMode, "video", true) == 0)
                    return true;
            }
            catch { }

            return false;
        }

        /// <summary>
        /// False when no chart player is attached, otherwise the player's own IsPlaying.
        /// </summary>
        public bool IsChartPlaying
        {
            get
            {
                if (this.m_cachedChartPlayer != null && this.m_cachedChartPlayer.IsPlaying == true)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Compares the given player with the attached one using ==, so that callers can tell
        /// whether a player is already coordinated.
        /// </summary>
        public bool IsChartPlayerReferenceEqualTo(ChartPlayer thePlayer)
        {
            if (thePlayer == this.m_cachedChartPlayer)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Pauses and detaches the current chart player and controls, and unhooks the events so the
        /// old player can no longer call back here. The cached media lists, the chart id and the
        /// sync counter are reset too.
        /// </summary>
        public void ClearReferences()
        {
            if (this.m_cachedChartPlayer != null)
            {
                this.m_cachedChartPlayer.Pause();
                this.m_cachedChartPlayer.PositionChanged -= this.ChartPlayerPositionChanged;
                this.m_cachedChartPlayer.PlaybackComplete -= this.ChartPlayerPlaybackComplete;
                this.m_cachedChartPlayer = null;
            }

            if (this.m_cachedChartPlayerControl != null)
            {
                this.m_cachedChartPlayerControl.Pause(false);
                this.m_cachedChartPlayerControl = null;
            }

            // With the lists and the chart id gone, the next synchronized Play starts a new media
            // search.
            this.m_cachedChartVideoFiles = null;
            this.m_cachedRelevantChartVideoFiles = null;
            this.m_cachedChartAudioFiles = null;
            this.m_cachedRelevantChartAudioFiles = null;
            this.m_positionChangedCounter = 0;
            this.m_cachedChartId = null;
        }

        /// <summary>
        /// Attaches a chart player only if it differs from the one already held. It returns true
        /// after attaching and false when the same player was passed again, leaving everything
        /// untouched.
        /// </summary>
        public bool Initialize(ChartPlayer theChartPlayer, ChartPlayerControls theChartPlayerControls)
        {
            if (this.m_cachedChartPlayer != theChartPlayer)
            {
                // The preferences are read before ClearReferences, which resets caches but not
                // these flags.
                this.m_prefSyncVideoReplay = GetSyncChartVideoReplayPreference();
                this.m_prefSyncAudioReplay = GetSyncChartAudioReplayPreference();

                // Clear references if we already are holding a Player...
                this.ClearReferences();
                // A filter manager failure is logged and shown as a toast, but the player is still
                // attached, so chart replay works without media.
                try
                {
                    MediaHelper.InitializeFilterManager();
                }
                catch (Exception e)
                {
                    Log.LogError("Failed to initialize media filter manager", e);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_media__failed_init_filter_manager"), NotificationType.Error, true);
                }

                // The events are wired after the old player was unhooked in ClearReferences, so
                // only one player at a time calls ChartPlayerPositionChanged.
                this.m_cachedChartPlayer = theChartPlayer;
                this.m_cachedChartPlayer.PositionChanged += ChartPlayerPositionChanged;
                this.m_cachedChartPlayer.PlaybackComplete += ChartPlayerPlaybackComplete;

                this.m_cachedChartPlayerControl = theChartPlayerControls;
                this.m_cachedChartPlayerControl.MediaCoordinator = this;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Starts replay without controls. Play then uses the cached controls and returns early if
        /// no chart player is attached.
        /// </summary>
        public void StartReplay()
        {
            this.Play((ChartPlayerControls)null);
        }

        /// <summary>
        /// Starts chart replay and, in a synchronized mode, the matching media window. The chart
        /// starts at once when no search is needed. Otherwise it starts after the searches finish.
        /// </summary>
        public void Play(ChartPlayerControls playercontrols)
        {
            Log.Debug("AudioVideo", "CMC - Play request recieved from ChartPlayerControl");

            if (this.m_cachedChartPlayer == null && playercontrols == null)
                return;

            this.m_prefSyncVideoReplay = GetSyncChartVideoReplayPreference();
            this.m_prefSyncAudioReplay = GetSyncChartAudioReplayPreference();

            // Controls passed by the caller replace the cached ones, so later position events
            // update whichever controls last asked to play.
            if (this.m_cachedChartPlayerControl != playercontrols && playercontrols != null)
                this.m_cachedChartPlayerControl = playercontrols;

            // Captures the caller's synchronization context. Play must run on a thread that has
            // one, such as the UI thread, so that the continuation below can touch windows.
            var taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // One token is shared by both searches, so accepting the searching dialog cancels
            // whichever search is running.
            var cancellationSource = new CancellationTokenSource();
            List<Task> tasks = new List<Task>();
            // asynchronic searching

            if (m_prefSyncVideoReplay)
            {
                Log.LogMessage("ChartMediaCoordination - playback request (chart sync enabled);");

                // A different chart id means the cached lists belong to another chart. They are
                // cleared so the search task's guard, which requires both lists to be null, lets
                // it run.
                if (this.m_cachedChartPlayer.Model != null && this.m_cachedChartPlayer.Model.ChartId != null && m_cachedChartId != this.m_cachedChartPlayer.Model.ChartId)
                {
                    this.m_cachedChartVideoFiles = null;
                    this.m_cachedRelevantChartVideoFiles = null;
                    tasks.Add(Task.Factory.StartNew(() => this.SearchVideoFilesBackgroundTask(cancellationSource.Token), cancellationSource.Token));
                }
                else if (this.m_cachedRelevantChartVideoFiles != null && this.m_cachedRelevantChartVideoFiles.Count > 0)
                {
                    this.ShowCoordinatedVideoPlayer();

                    if (this.GetCoordinatedVideoPlayer() != null)
                    {
                        try
                        {
                            Log.Debug("AudioVideo", "CMC - Sending Play to VideoWindow");
                            // The first relevant path wins. Any further matches are ignored.
                            Global.VideoForm.LoadAndPlayVideo(this.m_cachedRelevantChartVideoFiles[0], false);
                        }
                        catch (System.Exception e)
                        {
                            Log.Debug("Exception", ("Error Occured: \n\n" + e.Message + "\n\n " + e.StackTrace));
                        }   
                    }
                }
            }

            if (m_prefSyncAudioReplay)
            {
                // Audio follows the same rule as video: search on a chart change, otherwise replay
                // from the cache.
                if (this.m_cachedChartPlayer.Model != null && this.m_cachedChartPlayer.Model.ChartId != null && m_cachedChartId != this.m_cachedChartPlayer.Model.ChartId)
                {
                    this.m_cachedChartAudioFiles = null;
                    this.m_cachedRelevantChartAudioFiles = null;
                    tasks.Add(Task.Factory.StartNew(() => this.SearchAudioFilesBackgroundTask(cancellationSource.Token), cancellationSource.Token));
                }
                else if (this.m_prefSyncAudioReplay && this.m_cachedRelevantChartAudioFiles != null && this.m_cachedRelevantChartAudioFiles.Count > 0)
                {
                    this.ShowCoordinatedAudioPlayer();

                    if (this.GetCoordinatedAudioPlayer() != null)
                    {
                        try
                        {
                            Log.Debug("AudioVideo", "CMC - Sending Play to AudioPlayerWindow");
                            Global.AudioPlayer.LoadAndPlayMedia(this.m_cachedRelevantChartAudioFiles[0], false);
                        }
                        catch (Exception e)
                        {
                            Log.Debug("Exception", ("Error Occured: \n\n" + e.Message + "\n\n " + e.StackTrace));
                        }
                    }
                }
            }

            // Without pending searches the chart starts immediately. Otherwise it starts in the
            // continuation, after media is loaded.
            if (tasks.Count == 0)
                this.m_cachedChartPlayer.Play();
            else
            {
                // The notification dialog stays up while searching. Its CompleteAccept handler
                // cancels the token, and the search loops then reset their caches and the chart
                // id.
                this.m_searchingForMediaDialog = NavigationManager.ShowNotificationDialog(I18n.tr("cpsproi18n_syncchartreplay__searching_for_media"), true, false);
                if (this.m_searchingForMediaDialog != null)
                    this.m_searchingForMediaDialog.CompleteAccept += (a, b) => cancellationSource.Cancel();

                // Runs on the captured UI scheduler once all search tasks have ended, whether they
                // completed or were cancelled. CancellationToken.None keeps the continuation
                // itself from being cancelled.
                Task.Factory.ContinueWhenAll(tasks.ToArray(), (complateAction) =>
                {
                    // close searching for media dialog
                    if (this.m_searchingForMediaDialog != null && NavigationManager.CurrentDialogIsNotificationDialog)
                    {
                        NavigationManager.Navigate();
                        this.m_searchingForMediaDialog = null;
                    }

                    // After a cancelled search the relevant list is null, so no window opens and
                    // only the chart starts.
                    if (this.m_prefSyncVideoReplay && this.m_cachedRelevantChartVideoFiles != null && this.m_cachedRelevantChartVideoFiles.Count > 0)
                    {
                        if (this.ShowCoordinatedVideoPlayer() != null)
                        {
                            try
                            {
                                Log.Debug("AudioVideo", "CMC - searching for media asynk tasks complete - Sending Play to VideoPlayer");
                                Global.VideoForm.LoadAndPlayVideo(this.m_cachedRelevantChartVideoFiles[0], false);
                            }
                            catch (System.Exception e)
                            {
                                Log.Debug("Exception", ("Error Occured: \n\n" + e.Message + "\n\n " + e.StackTrace));
                            }
                        }
                    }

                    if (this.m_prefSyncAudioReplay && this.m_cachedRelevantChartAudioFiles != null && this.m_cachedRelevantChartAudioFiles.Count > 0)
                    {
                        if (this.ShowCoordinatedAudioPlayer() != null)
                        {
                            try
                            {
                                Log.Debug("AudioVideo", "CMC - searching for media asynk tasks complete - Sending Play to AudioPlayer");
                                Global.AudioPlayer.LoadAndPlayMedia(this.m_cachedRelevantChartAudioFiles[0], false);
                            }
                            catch (Exception e)
                            {
                                Log.Debug("Exception", ("Error Occured: \n\n" + e.Message + "\n\n " + e.StackTrace));
                            }
                        }
                    }

                    // The chart starts after the media windows were sent their play calls, so both
                    // begin close together.
                    this.m_cachedChartPlayer.Play();

                }, CancellationToken.None, TaskContinuationOptions.None, taskScheduler);
                
            }
            
            // Runs right away, before any search has finished, so the controls show the playing
            // state while the chart itself is still waiting.
            this.m_cachedChartPlayerControl.Play(false);
            this.m_cachedChartPlayerControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles a pause pressed on the chart controls. The media window of the active sync mode
        /// is paused first if it can be, then the chart.
        /// </summary>
        public void Pause(ChartPlayerControls playercontrols)
        {
            Log.Debug("AudioVideo", "CMC - Pause request recieved from ChartPlayerControl");

            // Both the chart player and the calling controls are required. A null controls
            // argument makes this a no-op.
            if (this.m_cachedChartPlayer == null || playercontrols == null)
                return;

            this.m_prefSyncVideoReplay = GetSyncChartVideoReplayPreference();
            this.m_prefSyncAudioReplay = GetSyncChartAudioReplayPreference();

            if (m_prefSyncVideoReplay)
            {
                var player = this.GetCoordinatedVideoPlayer();
                if (player != null && player.CanPause())
                { 
                    Log.Debug("AudioVideo", "CMC - Sending Pause to VideoWindow");
                    player.Pause(false);
                }
            }

            if (m_prefSyncAudioReplay)
            {
                var player = this.GetCoordinatedAudioPlayer();
                if (player != null && player.CanPause())
                {
                    Log.Debug("AudioVideo", "CMC - Sending Pause to AudioPlayerWindow");
                    player.Pause(false);
                }
            }

            this.m_cachedChartPlayer.Pause();
        }

        /// <summary>
        /// Seeks the chart to the controls' scrollbar value, truncated to an int data point. It
        /// then moves the synchronized media windows to match without re-reading the preferences.
        /// </summary>
        public void ChangePosition(ChartPlayerControls playercontrols)
        {
            if (this.m_cachedChartPlayer == null || playercontrols == null)
                return;
            this.m_cachedChartPlayer.Position = (int)playercontrols.theScrollbar.Value;

            if (this.m_prefSyncVideoReplay || this.m_prefSyncAudioReplay)
                SyncMediaPosition();
        }

        /// <summary>
        /// Seeks the chart to match a media window that was scrubbed. The media position minus the
        /// recording offset gives chart seconds, which are then scaled to data points. Manually
        /// opened files never move the chart.
        /// </summary>
        public void ChangePosition(ICoordinatedMediaPlayer coordinatedMediaPlayer)
        {
            if (this.m_cachedChartPlayer == null || coordinatedMediaPlayer == null)
                return;

            if (!coordinatedMediaPlayer.IsManuallyOpenedFile)
            {
                System.TimeSpan playerPosition = coordinatedMediaPlayer.PlaybackPosition;
                // The offset is the time from the media's recording start to the chart start. It
                // is negative when the media began later than the chart.
                TimeSpan offsetTimeSpan = MediaHelper.GetTimeFromMediaStartToChartStart(coordinatedMediaPlayer.GetMediaRecordingTime(), this.m_cachedChartPlayer.Model);

                double chartPos = playerPosition.TotalSeconds;
                double offsetSeconds = offsetTimeSpan.TotalSeconds;

                // Chart positions are data points at a fixed 60 per second here. For example,
                // media at 10 s with a 2 s offset gives (10 - 2) * 60 = 480.
                int chartPointsPerSecond = 60;
                if (offsetSeconds >= 0)
                {
                    // otherwise offset by the amount
                    this.m_cachedChartPlayer.Position = (int)((chartPos - offsetSeconds) * chartPointsPerSecond);
                }
                else
                {
                    // exam running before data collection was recording
                    // offset is negative as in -2 seconds
                    offsetSeconds *= -1;
                    // With an offset of -2 s, media at 10 s gives (10 + 2) * 60 = 720, the same
                    // formula as chartPos - offset written with the sign removed.
                    this.m_cachedChartPlayer.Position = (int)((chartPos + offsetSeconds) * chartPointsPerSecond);
                }

                // The originating window is passed along so SyncMediaPosition does not seek it
                // back against itself.
                SyncMediaPosition(coordinatedMediaPlayer);
            }
        }

        /// <summary>
        /// Handles play pressed in a media window. For files tied to the chart, it starts the chart
        /// controls and the chart player.
        /// </summary>
        public void Play(ICoordinatedMediaPlayer caller)
        {
            Log.Debug("AudioVideo", "CMC - Play request recieved from: " + caller.MediaPlayerId);

            if (this.m_cachedChartPlayer == null || caller == null)
                return;

            this.m_prefSyncVideoReplay = GetSyncChartVideoReplayPreference();
            this.m_prefSyncAudioReplay = GetSyncChartAudioReplayPreference();

            if (!caller.IsManuallyOpenedFile)
            {
                // Only the video sync mode checks the controls here. In audio mode, the
                // unconditional Play on the controls below still runs.
                if (this.m_prefSyncVideoReplay && this.m_cachedChartPlayerControl != null && this.m_cachedChartPlayerControl.CanPlay())
                {
                    Log.Debug("AudioVideo", "CMC - Sending Play to ChartPlayerControl");
                    this.m_cachedChartPlayerControl.Play(false);
                }

                this.m_cachedChartPlayer.Play();
            }

            // Runs even for manually opened files, so the controls show the playing state although
            // the chart was not started.
            this.m_cachedChartPlayerControl.Play(false);
            this.m_cachedChartPlayerControl.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Handles pause pressed in a media window. Manually opened files leave the chart running.
        /// </summary>
        public void Pause(ICoordinatedMediaPlayer caller)
        {
            Log.Debug("AudioVideo", "CMC - Pause request recieved from: " + caller.MediaPlayerId);

            if (this.m_cachedChartPlayer == null || caller == null)
                return;

            this.m_prefSyncVideoReplay = GetSyncChartVideoReplayPreference();
            this.m_prefSyncAudioReplay = GetSyncChartAudioReplayPreference();

            if (!caller.IsManuallyOpenedFile)
            {
                if (this.m_prefSyncVideoReplay && this.m_cachedChartPlayerControl != null && this.m_cachedChartPlayerControl.CanPause())
                {
                    Log.Debug("AudioVideo", "CMC - Sending Pause to ChartPlayerControl");
                    this.m_cachedChartPlayerControl.Pause(false);
                }

                this.m_cachedChartPlayer.Pause();
            }
        }

        /// <summary>
        /// Logs chart length, position, media offsets and a percentage-based position for
        /// diagnosis. It returns null on every path.
        /// </summary>
        private String WriteDebugReadout()
        {
            var videoPlayer = this.GetCoordinatedVideoPlayer();
            var audioPlayer = this.GetCoordinatedAudioPlayer();

            if (this.m_prefSyncVideoReplay || this.m_prefSyncAudioReplay)
            {
                if (this.m_cachedChartPlayer != null)
                {
                    if (videoPlayer != null || audioPlayer != null)
                    {
                        TimeSpan chartPosition = MediaHelper.GetChartPosition(this.m_cachedChartPlayer);

                        TimeSpan cachedVideoPlayerVideoOffsetTimeSpan = TimeSpan.Zero;
                        if (videoPlayer != null && videoPlayer.HasMediaLoaded)
                        {
                            cachedVideoPlayerVideoOffsetTimeSpan = MediaHelper.GetTimeFromMediaStartToChartStart(videoPlayer.GetMediaRecordingTime(), this.m_cachedChartPlayer.Model);
                        }

                        TimeSpan cachedAudioPlayerVideoOffsetTimeSpan = TimeSpan.Zero;
                        if (audioPlayer != null && audioPlayer.HasMediaLoaded)
                        {
                            cachedAudioPlayerVideoOffsetTimeSpan = MediaHelper.GetTimeFromMediaStartToChartStart(audioPlayer.GetMediaRecordingTime(), this.m_cachedChartPlayer.Model);
                        }
                        
                        // Fraction of the chart played. Multiplying the chart duration in seconds,
                        // MaxDataPoints divided by the view frequency, by this fraction gives the
                        // position in seconds.
                        double positionFraction = ((double)this.m_cachedChartPlayer.Position) / ((double)this.m_cachedChartPlayer.MaxDataPoints);
                        double positionInSecondsByPercent = this.m_cachedChartPlayer.MaxDataPoints / this.m_cachedChartPlayer.View.Frequency * positionFraction;

                        String sync = "SyncVideoPosition:\n" +
                            "ExamStartEndDiff=" + (this.m_cachedChartPlayer.Model.ExamEnd - this.m_cachedChartPlayer.Model.ExamStart).ToString() + "\n" +
                            "ChartMaxPointDivideBy60=" + (this.m_cachedChartPlayer.MaxDataPoints / this.m_cachedChartPlayer.View.Frequency).ToString() + "\n" +
                            "ChartPointDivideBy60=" + (this.m_cachedChartPlayer.Position / this.m_cachedChartPlayer.View.Frequency).ToString() + "\n" +
                            "chartPosition=" + chartPosition.ToString() + "\n" +
                            "videoOffsetTimespan=" + cachedVideoPlayerVideoOffsetTimeSpan.ToString() + "\n" +
                            "audioOffsetTimespan=" + cachedAudioPlayerVideoOffsetTimeSpan.ToString() + "\n" +
                            "positionInSecondsByPercent=" + positionInSecondsByPercent.ToString();
                        Log.Debug("AudioVideo", sync);

                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Seeks a media player only when it is more than 250 ms from the target. Smaller drifts
        /// are logged and left alone, so frequent syncs do not make playback stutter.
        /// </summary>
        private void SetPlaybackPosition(ICoordinatedMediaPlayer coordinatedPlayer, System.TimeSpan newPosition)
        {
            TimeSpan playerPosition = coordinatedPlayer.PlaybackPosition;

            // Example: player at 10.1 s and target at 10.3 s gives a 200 ms delta, which is
            // ignored. A target of 10.5 s gives 400 ms and seeks.
            if (Math.Abs((playerPosition - newPosition).TotalMilliseconds) > 250)
            {
                coordinatedPlayer.PlaybackPosition = newPosition;
                Log.Debug("AudioVideo", "CMC - forwarding set PlaybackPosition request to " + coordinatedPlayer.MediaPlayerId + "; new position is " + newPosition.ToString() + "; current position at " + playerPosition.ToString() + "; delta = " + (newPosition - playerPosition).ToString());
                
            }
            else
            {
                Log.Debug("AudioVideo", "CMC - ignoring set PlaybackPosition request to to " + coordinatedPlayer.MediaPlayerId + "; new position is " + newPosition.ToString() + "; current position at " + playerPosition.ToString() + "; delta = " + (newPosition - playerPosition).ToString());
            }
        }

        /// <summary>
        /// Maps the chart position to a media position using the media's recording offset, and
        /// aligns the player's play/pause state with the chart.
        /// </summary>
        private void SyncCoordinatedPlayerPosition(ICoordinatedMediaPlayer coordinatedPlayer)
        {
            TimeSpan chartPosition = MediaHelper.GetChartPosition(this.m_cachedChartPlayer);
            TimeSpan mediaOffsetTimeSpan = MediaHelper.GetTimeFromMediaStartToChartStart(coordinatedPlayer.GetMediaRecordingTime(), this.m_cachedChartPlayer.Model);

            // Media recorded before the chart started: the media time is offset plus chart time.
            // For example, offset 2 s and chart at 5 s give media at 7 s.
            if (mediaOffsetTimeSpan >= TimeSpan.Zero)
            {
                // At or past the chart's last data point the media is paused, though its position
                // is still set below.
                if (this.m_cachedChartPlayer.Position >= this.m_cachedChartPlayer.MaxDataPoints)
                {
                    Log.Debug("AudioVideo", "CMC - SyncCoordinatedPlayerPosition(): Telling Player to Pause, offsetSeconds is positive.");
                    coordinatedPlayer.Pause(false);
                }
                else if (this.m_cachedChartPlayer.IsPlaying && !coordinatedPlayer.IsPlaying)
                {
                    Log.Debug("AudioVideo", "CMC - SyncCoordinatedPlayerPosition(): Telling Player to Play, offsetSeconds is positive.");
                    coordinatedPlayer.Play(false);
                }

                TimeSpan newPosition = mediaOffsetTimeSpan.Add(chartPosition);
                this.SetPlaybackPosition(coordinatedPlayer, newPosition);
            }
            else
            {
                // restore the absolute value into a time span
                mediaOffsetTimeSpan = TimeSpan.FromSeconds(mediaOffsetTimeSpan.TotalSeconds * -1);

                // The chart is still inside the span before the media began, so there is nothing
                // to play yet.
                if (chartPosition < mediaOffsetTimeSpan)
                {
                    // offset equals -2 seconds, and chart position is at 0:00:01
                    // pause player, and set media position to 0
                    Log.Debug("AudioVideo", "CMC - SyncCoordinatedPlayerPosition(): Telling Player to Pause, offsetSeconds is negative.");
                    coordinatedPlayer.Pause(false);
                    coordinatedPlayer.PlaybackPosition = TimeSpan.Zero;
                }
                else 
                {
                    if (this.m_cachedChartPlayer.IsPlaying && !coordinatedPlayer.IsPlaying)
                    {
                        Log.Debug("AudioVideo", "CMC - SyncCoordinatedPlayerPosition(): Telling Player to Play, offsetSeconds is negative.");
                        coordinatedPlayer.Play(false);
                    }

                    // Example: offset -2 s and chart at 5 s give media at 3 s. This is the inverse
                    // of the formula in ChangePosition.
                    TimeSpan newPosition = chartPosition.Subtract(mediaOffsetTimeSpan);
                    this.SetPlaybackPosition(coordinatedPlayer, newPosition);
                }
            }
        }

        /// <summary>
        /// Aligns each media window with the chart when its sync mode is on, it has media loaded,
        /// it was not opened manually, and it is not the window that caused the change.
        /// </summary>
        public void SyncMediaPosition(ICoordinatedMediaPlayer originatingMediaPlayer = null)
        {
            var videoPlayer = this.GetCoordinatedVideoPlayer();
            var audioPlayer = this.GetCoordinatedAudioPlayer();

            if (this.m_cachedChartPlayer != null)
            {
                if (this.m_prefSyncVideoReplay && videoPlayer != null && videoPlayer.HasMediaLoaded && !videoPlayer.IsManuallyOpenedFile && originatingMediaPlayer != videoPlayer)
                {
                    SyncCoordinatedPlayerPosition(videoPlayer);
                }

                if (this.m_prefSyncAudioReplay && audioPlayer != null && audioPlayer.HasMediaLoaded && !audioPlayer.IsManuallyOpenedFile && originatingMediaPlayer != audioPlayer)
                {
                    SyncCoordinatedPlayerPosition(audioPlayer);
                }
            }
        }

        /// <summary>
        /// Jumps to the next question onset, or to the end of the chart when there is none, then
        /// moves the media to match.
        /// </summary>
        public void GotoNextQuestion()
        {
            if (this.m_cachedChartPlayer == null)
                return;

            // goto next question
            if (this.m_cachedChartPlayer.ScrollToNextQuestion() == null)
                this.m_cachedChartPlayer.ScrollToEnd();

            // sync position
            SyncMediaPosition();
        }

        /// <summary>
        /// Steps back to a question onset and then syncs the media.
        /// </summary>
        public void GotoPreviousQuestion()
        {
            if (this.m_cachedChartPlayer == null)
                return;

            // A result of -1 is excluded from the check below, so it always takes the single-step
            // path.
            int secondPositions = this.m_cachedChartPlayer.GetTimeFromPreviousQuestionOnset();

            // if we fall shortly after a previous question, then goto previous question before that
            if (secondPositions > -1 && secondPositions <= 200)
            {
                this.m_cachedChartPlayer.ScrollToPreviousQuestion();

                // goto previous question
                if (this.m_cachedChartPlayer.ScrollToPreviousQuestion() == null)
                    this.m_cachedChartPlayer.ScrollToStart();
            }
            else
            {
                // goto previous question
                if (this.m_cachedChartPlayer.ScrollToPreviousQuestion() == null)
                    this.m_cachedChartPlayer.ScrollToStart();
            }

            // sync position
            SyncMediaPosition();
        }

        /// <summary>
        /// Runs on each chart position change. It mirrors the position and question text into the
        /// controls and performs the throttled and boundary syncs.
        /// </summary>
        private void ChartPlayerPositionChanged(object o, EventArgs e)
        {
            if (this.m_cachedChartPlayer == null)
                return;

            if (this.m_cachedChartPlayerControl == null)
                return;

            this.m_cachedChartPlayerControl.SetCurrent(this.m_cachedChartPlayer.Position);

            // The active question's text is preferred, then the upcoming question's. An empty or
            // null text falls through, so the label is cleared when neither has text.
            if (this.m_cachedChartPlayer.ActiveQuestion != null && this.m_cachedChartPlayer.ActiveQuestion.Text != null && this.m_cachedChartPlayer.ActiveQuestion.Text != "")
            {
                this.m_cachedChartPlayerControl.QuestionText = this.m_cachedChartPlayer.ActiveQuestion.Text;
            }
            else if (this.m_cachedChartPlayer.UpcomingQuestion != null && this.m_cachedChartPlayer.UpcomingQuestion.Text != null && this.m_cachedChartPlayer.UpcomingQuestion.Text != "")
            {
                this.m_cachedChartPlayerControl.QuestionText = this.m_cachedChartPlayer.UpcomingQuestion.Text;
            }
            else
            {
                this.m_cachedChartPlayerControl.QuestionText = "";
            }

            // cheap
            this.m_positionChangedCounter++;
            // The counter runs 1 to 11. On the eleventh event it syncs and restarts, which spares
            // a media sync on every chart tick.
            if (this.m_positionChangedCounter > 10)
            {
                SyncMediaPosition();
                this.m_positionChangedCounter = 0;
            }

            // At the end of the chart, the media is synced, which also pauses media whose offset
            // is non-negative. The controls are paused, and the video window is paused directly in
            // video mode.
            if (this.m_cachedChartPlayer.Position >= this.m_cachedChartPlayer.MaxDataPoints)
            {
                SyncMediaPosition();
                this.m_cachedChartPlayerControl.Pause(false);

                if (this.m_prefSyncVideoReplay && Global.VideoForm != null && Global.VideoForm.HasMediaLoaded && !Global.VideoForm.IsManuallyOpenedFile)
                {
                    Global.VideoForm.Pause(false);
                }
            } 
            else if (this.m_cachedChartPlayer.Position == 0)
            {
                SyncMediaPosition();
            }
        }
        
        /// <summary>
        /// Hides the controls when the chart player reports that playback is complete.
        /// </summary>
        private void ChartPlayerPlaybackComplete(object sender, EventArgs e)
        {
            m_cachedChartPlayerControl.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Dialog shown while the media search runs. The continuation in Play closes it and clears
        /// it.
        /// </summary>
        private NotificationDialog m_searchingForMediaDialog;

        /// <summary>
        /// Runs on a pool thread and fills the video caches for the current chart. Play reads the
        /// results only after this task ends.
        /// </summary>
        private void SearchVideoFilesBackgroundTask(CancellationToken ct)
        {
            Log.LogMessage("ChartMediaCoordination - search video files background task started..");

            // search for media files, if we didn't do so already on the current chart
            if (this.m_cachedChartPlayer != null && this.m_cachedChartPlayer.Model != null && this.m_cachedChartVideoFiles == null && this.m_cachedRelevantChartVideoFiles == null)
            {
                // The chart id is recorded before searching, so a later Play for the same chart
                // reuses the result rather than searching again.
                this.m_cachedChartId = this.m_cachedChartPlayer.Model.ChartId;

                // now search for media files
                this.m_cachedChartVideoFiles = null;

                List<string> videoReferences = new List<string>();
                // References stored with the chart take precedence. The subject folder is scanned
                // only when there are none.
                videoReferences = MediaHelper.GetChartVideoReferences(this.m_cachedChartPlayer.Model, false);
                if (videoReferences == null || videoReferences.Count <= 0)
                {
                    // reset empty list
                    videoReferences = new List<string>();

                    // success, now search timestamps in file names for media file for now...
                    this.m_cachedChartVideoFiles = new List<KeyValuePair<FileInfo, MediaRunType>>();
                    var videoFilesFolder = MediaHelper.GetSubjectVideosFolder();
                    if (videoFilesFolder != null && Directory.Exists(videoFilesFolder))
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(videoFilesFolder);
                        FileInfo[] files = directoryInfo.GetFiles("*.*");
                        if (files != null && files.Length > 0)
                        {
                            foreach (FileInfo file in files)
                            {
                                // The extension test is case-sensitive, so only lower-case wmv and
                                // mp4 files are collected.
                                if (file.Extension.EndsWith("wmv") || file.Extension.EndsWith("mp4"))
                                {
                                    // On cancellation, both lists and the chart id are reset, so
                                    // the next Play starts a full search instead of using a
                                    // partial list.
                                    if (ct.IsCancellationRequested)
                                    {
                                        this.m_cachedChartVideoFiles = null;
                                        this.m_cachedRelevantChartVideoFiles = null;
                                        this.m_cachedChartId = null;
                                        return;
                                    }

                                    // Each file is classified against the chart model.
                                    // SelectRelevantChartMedia then picks the paths to play from
                                    // these pairs.
                                    MediaRunType runType = MediaHelper.GetMediaRunType(file.FullName, this.m_cachedChartPlayer.Model);
                                    KeyValuePair<FileInfo, MediaRunType> fileInfo = new KeyValuePair<FileInfo, MediaRunType>(file, runType);
                                    this.m_cachedChartVideoFiles.Add(fileInfo);
                                }
                            }
                        }
                    }

                    videoReferences = MediaHelper.SelectRelevantChartMedia(this.m_cachedChartVideoFiles);
                }
                // else we have a list of files associated with this chart "devices inputs"

                if (videoReferences != null || videoReferences.Count > 0)
                {
                    this.m_cachedRelevantChartVideoFiles = videoReferences;
                }
            }
        }

        /// <summary>
        /// Audio counterpart of the video search, run on a pool thread. It looks for .wma files in
        /// the subject audio folder when the chart has no stored audio references.
        /// </summary>
        private void SearchAudioFilesBackgroundTask(CancellationToken ct)
        {
            // search for media files, if we didn't do so already on the current chart
            if (this.m_cachedChartPlayer != null && this.m_cachedChartPlayer.Model != null && this.m_cachedChartAudioFiles == null && this.m_cachedRelevantChartAudioFiles == null)
            {
                // Recording the chart id up front means a same-chart Play skips the search even
                // when no audio is found.
                this.m_cachedChartId = this.m_cachedChartPlayer.Model.ChartId;

                // now search for media files
                this.m_cachedChartAudioFiles = null;

                List<string> audioReferences = new List<string>();
                audioReferences = MediaHelper.GetChartAudiosReferences(this.m_cachedChartPlayer.Model, false);
                if (audioReferences == null || audioReferences.Count <= 0)
                {
                    // reset empty list
                    audioReferences = new List<string>();

                    // success, now search timestamps in file names for media file for now...
                    this.m_cachedChartAudioFiles = new List<KeyValuePair<FileInfo, MediaRunType>>();
                    var audioFilesFolder = MediaHelper.GetSubjectAudioFolder();
                    if (audioFilesFolder != null && Directory.Exists(audioFilesFolder))
                    {
                        DirectoryInfo directoryInfo = new DirectoryInfo(audioFilesFolder);
                        // The file pattern does the filtering here, so unlike the video scan no
                        // extension check is needed in the loop.
                        FileInfo[] files = directoryInfo.GetFiles("*.wma");
                        if (files != null && files.Length > 0)
                        {
                            foreach (FileInfo file in files)
                            {
                                // Cancelling clears the partial results and the chart id, so the
                                // search runs again on the next Play.
                                if (ct.IsCancellationRequested)
                                {
                                    this.m_cachedChartAudioFiles = null;
                                    this.m_cachedRelevantChartAudioFiles = null;
                                    this.m_cachedChartId = null;
                                    return;
                                }

                                MediaRunType runType = MediaHelper.GetMediaRunType(file.FullName, this.m_cachedChartPlayer.Model);
                                KeyValuePair<FileInfo, MediaRunType> fileInfo = new KeyValuePair<FileInfo, MediaRunType>(file, runType);
                                this.m_cachedChartAudioFiles.Add(fileInfo);
                            }
                        }
                    }

                    // The relevant subset chosen from the scanned files becomes the list handed to
                    // the audio window.
                    audioReferences = MediaHelper.SelectRelevantChartMedia(this.m_cachedChartAudioFiles);
                }
                // else we have a list of files associated with this chart "devices inputs"

                if (audioReferences != null || audioReferences.Count > 0)
                {
                    this.m_cachedRelevantChartAudioFiles = audioReferences;
                }
            }
        }
    }
}
