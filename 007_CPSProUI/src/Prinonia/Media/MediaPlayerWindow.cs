using CPSProUI;
using CPSProUI.i18n;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace Prinonia.Media
{
    /// <summary>
    /// A replay window for one media file (video or audio) that keeps in step with the chart
    /// through its media coordinator: play, pause and seeks made here are passed on to it, and the
    /// coordinator drives the window the same way.
    /// </summary>
    public abstract class MediaPlayerWindow : Window, ICoordinatedMediaPlayer
    {
        protected readonly MediaElement Player = new MediaElement { LoadedBehavior = System.Windows.Controls.MediaState.Manual, UnloadedBehavior = System.Windows.Controls.MediaState.Manual };
        private readonly Slider m_position = new Slider { Minimum = 0, Margin = new Thickness(4) };
        private readonly Button m_playPause = new Button { Content = "\u25B6", Width = 32, Margin = new Thickness(4) };
        private readonly DispatcherTimer m_timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250) };
        private bool m_updatingSlider;

        protected MediaPlayerWindow(string title, double height)
        {
            Title = title;
            Width = 480;
            Height = height;
            var controls = new DockPanel();
            DockPanel.SetDock(m_playPause, Dock.Left);
            controls.Children.Add(m_playPause);
            controls.Children.Add(m_position);
            var root = new DockPanel();
            DockPanel.SetDock(controls, Dock.Bottom);
            root.Children.Add(controls);
            root.Children.Add(Player);
            Content = root;

            m_playPause.Click += (s, e) => { if (IsPlaying) Pause(true); else Play(true); };
            m_position.ValueChanged += Position_ValueChanged;
            Player.MediaOpened += (s, e) => m_position.Maximum = MediaDuration.TotalSeconds;
            Player.MediaEnded += (s, e) => Pause(true);
            m_timer.Tick += (s, e) => UpdateSlider();
            Closed += (s, e) => { m_timer.Stop(); Player.Close(); };
        }

        public string MediaFile { get; private set; }

        public bool IsPlaying { get; private set; }

        public bool HasMediaLoaded => MediaFile != null;

        public bool IsManuallyOpenedFile { get; private set; }

        public IMediaCoordinator MediaCoordinator { get; set; }

        public abstract string MediaPlayerId { get; }

        public TimeSpan MediaDuration => Player.NaturalDuration.HasTimeSpan ? Player.NaturalDuration.TimeSpan : TimeSpan.Zero;

        public TimeSpan PlaybackPosition
        {
            get => Player.Position;
            set { Player.Position = value; UpdateSlider(); }
        }

        public bool CanPlay() => HasMediaLoaded && !IsPlaying;

        public bool CanPause() => HasMediaLoaded && IsPlaying;

        public void Play(bool informCoordinator)
        {
            if (!HasMediaLoaded) return;
            Player.Play();
            IsPlaying = true;
            m_playPause.Content = "\u275A\u275A";
            m_timer.Start();
            if (informCoordinator) MediaCoordinator?.Play(this);
        }

        public void Pause(bool notifyCoordinator)
        {
            Player.Pause();
            IsPlaying = false;
            m_playPause.Content = "\u25B6";
            m_timer.Stop();
            if (notifyCoordinator) MediaCoordinator?.Pause(this);
        }

        /// <summary>When the recording began: read from the file, else from its name or times.</summary>
        public abstract DateTimeOffset GetMediaRecordingTime();

        /// <summary>
        /// Opens a file; isManuallyOpenedFile marks one the examiner chose, which the coordinator
        /// does not align to the chart.
        /// </summary>
        protected void LoadMedia(string fileName, bool isManuallyOpenedFile)
        {
            Pause(false);
            MediaFile = fileName;
            IsManuallyOpenedFile = isManuallyOpenedFile;
            Title = Title.Split(new[] { " - " }, StringSplitOptions.None)[0] + " - " + Path.GetFileName(fileName);
            Player.Source = new Uri(fileName, UriKind.Absolute);
            Player.Position = TimeSpan.Zero;
        }

        /// <summary>Lets the examiner pick a recording of the active subject.</summary>
        protected void OpenFromFolder(string folder, string filter)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = filter, InitialDirectory = folder ?? "" };
            if (dlg.ShowDialog(this) == true)
            {
                LoadMedia(dlg.FileName, true);
                Play(false);
            }
        }

        private void UpdateSlider()
        {
            m_updatingSlider = true;
            m_position.Value = Player.Position.TotalSeconds;
            m_updatingSlider = false;
        }

        private void Position_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_updatingSlider || !HasMediaLoaded) return;
            Player.Position = TimeSpan.FromSeconds(e.NewValue);
            MediaCoordinator?.ChangePosition(this);
        }
    }
}

namespace CPSProUI
{
    using Prinonia.Media;

    /// <summary>Replays a subject's video recordings (Tools, and with the chart).</summary>
    public class VideoWindow : MediaPlayerWindow
    {
        public VideoWindow() : base(I18n.tr("cpsproi18n_main__open_video_replay"), 400)
        {
            Closed += (s, e) => { if (Global.VideoForm == this) Global.VideoForm = null; };
        }

        public override string MediaPlayerId => "VideoPlayer";

        public void LoadVideo()
        {
            OpenFromFolder(MediaHelper.GetSubjectVideosFolder(), "Video (*.mp4;*.wmv)|*.mp4;*.wmv");
        }

        public void LoadAndPlayVideo(string fileName, bool isManuallyOpenedFile)
        {
            LoadMedia(fileName, isManuallyOpenedFile);
            Play(false);
        }

        public override DateTimeOffset GetMediaRecordingTime()
        {
            MediaHelper.GetVideoRecordingStartTimeAndDuration(MediaFile, out DateTimeOffset start, out TimeSpan duration);
            return start;
        }
    }

    /// <summary>Replays a subject's audio recordings (Tools, and with the chart).</summary>
    public class AudioPlayerWindow : MediaPlayerWindow
    {
        public AudioPlayerWindow() : base(I18n.tr("cpsproi18n_audioplayback_audioplayerwindowtitle"), 110)
        {
            Loaded += (s, e) => { if (!HasMediaLoaded) OpenFromFolder(MediaHelper.GetSubjectAudioFolder(), "Audio (*.wma)|*.wma"); };
            Closed += (s, e) => { if (Global.AudioPlayer == this) Global.AudioPlayer = null; };
        }

        public override string MediaPlayerId => "AudioPlayer";

        public void LoadAndPlayMedia(string fileName, bool isManuallyOpenedFile)
        {
            LoadMedia(fileName, isManuallyOpenedFile);
            Play(false);
        }

        public override DateTimeOffset GetMediaRecordingTime()
        {
            using (var wma = new NAudio.WindowsMediaFormat.WmaStream(MediaFile))
            {
                if (DateTimeOffset.TryParse(wma["DateEncoded"], out DateTimeOffset start)) return start;
            }
            var fromName = MediaHelper.ParseDateString(MediaFile);
            return fromName != DateTimeOffset.MinValue ? fromName : MediaHelper.TryGetFileTime(MediaFile);
        }
    }
}
