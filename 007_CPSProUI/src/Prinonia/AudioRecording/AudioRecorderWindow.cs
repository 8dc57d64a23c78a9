/*
 * Builds the recorder window in code around one AudioRecorderViewModel, bound as its DataContext.
 * It offers a device list, a level meter, Record and Stop, and the elapsed time. On creation the
 * preferred device and codec are applied and a file name is prepared. The view model's start and
 * stop events prepare a fresh name each time, so every recording is named after when it began.
 * Errors are reported on the UI thread. Closing the window stops any recording and clears the
 * global reference to it.
 */
using CPSProUI.i18n;
using CPSProUI.Providers;
using Prinonia.AudioRecording;
using Prinonia.Media;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CPSProUI
{
    /// <summary>
    /// The examiner's audio recorder (Tools, or started with a chart in automatic mode): records
    /// the chosen microphone with the codec set in the preferences to a .wma file in the active
    /// subject's audio folder, named after the time it started.
    /// </summary>
    public class AudioRecorderWindow : Window
    {
        /// <summary>
        /// GetAudioRecorder hands out this same instance to other callers.
        /// </summary>
        private readonly AudioRecorderViewModel m_recorder = new AudioRecorderViewModel();

        public AudioRecorderWindow()
        {
            Title = I18n.tr("cpsproi18n_audiorecording_audiorecwindowtitle");
            Width = 360;
            SizeToContent = SizeToContent.Height;
            DataContext = m_recorder;

            var devices = new ComboBox { Margin = new Thickness(4), ItemsSource = m_recorder.AvailableDevices };
            devices.SetBinding(ComboBox.SelectedItemProperty, new Binding(nameof(AudioRecorderViewModel.SelectedDevice)));
            // The device cannot be changed unless the view model reports it is ready.
            devices.SetBinding(UIElement.IsEnabledProperty, new Binding(nameof(AudioRecorderViewModel.IsReady)));
            var level = new ProgressBar { Height = 12, Margin = new Thickness(4), Minimum = 0, Maximum = 1 };
            level.SetBinding(ProgressBar.ValueProperty, new Binding(nameof(AudioRecorderViewModel.PeakLevel)));
            var duration = new TextBlock { Margin = new Thickness(4) };
            // Duration is shown as hours:minutes:seconds.
            duration.SetBinding(TextBlock.TextProperty, new Binding(nameof(AudioRecorderViewModel.Duration)) { StringFormat = "hh\\:mm\\:ss" });
            var record = new Button { Content = I18n.tr("cpsproi18n_audiorecording_record"), ToolTip = I18n.tr("cpsproi18n_audiorecording_record_tooltip"), Margin = new Thickness(4), Command = m_recorder.StartRecordingCommand };
            var stop = new Button { Content = I18n.tr("cpsproi18n_audiorecording_stop"), ToolTip = I18n.tr("cpsproi18n_audiorecording_stop_tooltip"), Margin = new Thickness(4), Command = m_recorder.StopRecordingCommand };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(record);
            buttons.Children.Add(stop);
            buttons.Children.Add(duration);
            var root = new StackPanel();
            root.Children.Add(devices);
            root.Children.Add(level);
            root.Children.Add(buttons);
            Content = root;

            // Preferences come first so a device and codec are set, then a file name is prepared
            // before Record is first pressed.
            ApplyPreferences();
            PrepareNextRecording();
            // The name is set again just before each start, so it carries the start time rather
            // than the time of the previous stop.
            m_recorder.BeforeRecordingStarted += (s, e) => PrepareNextRecording();
            m_recorder.RecordingStopped += (s, e) => PrepareNextRecording();
            // The error is shown through BeginInvoke, since the event may come from a thread other
            // than the window's.
            m_recorder.RecordingError += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                Log.LogError("Audio recording failed", e.Exception);
                NavigationManager.ShowToast(e.Exception.Message, Prinonia.Controls.NotificationType.Error, true);
            }));
            // Global.AudioRecordingWindow is cleared only if it still points to this window.
            Closed += (s, e) =>
            {
                if (m_recorder.IsRecording) m_recorder.StopRecording();
                if (Global.AudioRecordingWindow == this) Global.AudioRecordingWindow = null;
            };
        }

        public AudioRecorderViewModel GetAudioRecorder()
        {
            return m_recorder;
        }

        /// <summary>Device and codec chosen in the audio/video preferences.</summary>
        private void ApplyPreferences()
        {
            string device = ActiveConfigProvider.Instance.GetValue("audio-video.audio-recording-device") as string;
            // Devices are matched by name. With no match, the view model's own default device
            // stays selected.
            var match = m_recorder.AvailableDevices.FirstOrDefault(d => d.DeviceName == device);
            if (match != null) m_recorder.SelectedDevice = match;

            string codec = ActiveConfigProvider.Instance.GetValue("audio-video.audio-recording-codec") as string;
            try
            {
                // A preference value FromString cannot read is logged and ignored.
                if (!string.IsNullOrWhiteSpace(codec)) m_recorder.SelectedCodec = AudioRecordingCodecInfo.FromString(codec);
            }
            catch (ArgumentException e)
            {
                Log.LogError("The audio recording codec in the preferences cannot be read: " + codec, e);
            }
            // Falls back to the first available codec. It stays null when none is available.
            if (m_recorder.SelectedCodec == null)
                m_recorder.SelectedCodec = AudioRecordingCodecInfo.GetAvailableCodecs().FirstOrDefault();
        }

        private void PrepareNextRecording()
        {
            string folder = MediaHelper.GetSubjectAudioFolder();
            // Without an audio folder, FileName and RecordingInfo keep their previous values.
            if (folder == null) return;
            // Example: a recording started at 14:05:09 gets the name "Audio <yyyy-MM-dd>
            // 14h05m09s.wma" in the subject's audio folder.
            m_recorder.FileName = Path.Combine(folder, "Audio " + DateTime.Now.ToString("yyyy-MM-dd HH'h'mm'm'ss's'") + ".wma");
            m_recorder.RecordingInfo = new AudioRecordingInfo
            {
                Title = SubjectProvider.ActiveSubject?.Subject?.ToString(),
                SubTitle = Path.GetFileNameWithoutExtension(m_recorder.FileName),
            };
        }
    }
}
