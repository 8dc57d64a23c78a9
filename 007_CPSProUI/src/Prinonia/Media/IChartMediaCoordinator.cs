/*
 * Declares a coordinator for a chart and its media players, with question navigation; playback can
 * be driven from a player or from the chart's controls.
 */
using CPSProUI;

namespace Prinonia.Media
{
    public interface IMediaCoordinator
    {
        bool IsChartPlaying { get; }

        void StartReplay();

        void Play(ICoordinatedMediaPlayer originatingMediaPlayer);

        void Pause(ICoordinatedMediaPlayer originatingMediaPlayer);

        void ChangePosition(ICoordinatedMediaPlayer originatingMediaPlayer = null);

        void SyncMediaPosition(ICoordinatedMediaPlayer originatingMediaPlayer = null);

        void Play(ChartPlayerControls mediaPlayerControls);

        void Pause(ChartPlayerControls mediaPlayerControls);

        void ChangePosition(ChartPlayerControls mediaPlayerControls);

        void GotoNextQuestion();

        void GotoPreviousQuestion();
    }

    /// <summary>
    /// None is zero, so an unset value means no recording.
    /// </summary>
    public enum RecordingMode : int
    {
        None = 0,
        Manual,
        AudioAndVideo,
        AudioOnly,
        VideoOnly
    }
}
