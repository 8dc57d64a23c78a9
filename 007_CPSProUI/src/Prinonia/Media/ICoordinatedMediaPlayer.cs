/*
 * Contract for a media player kept in step by a coordinator, exposing play state, position,
 * duration and recording time; Play and Pause take a flag for calling back to the coordinator.
 */
using System;

namespace Prinonia.Media
{
    public interface ICoordinatedMediaPlayer
    {
        bool CanPause();

        bool CanPlay();

        bool IsPlaying { get; }

        void Play(bool informCoordinator);

        void Pause(bool notifyCoordinator);

        bool HasMediaLoaded { get; }

        bool IsManuallyOpenedFile { get; }

        TimeSpan PlaybackPosition { get; set; }

        DateTimeOffset GetMediaRecordingTime();

        TimeSpan MediaDuration { get; }

        string MediaPlayerId { get; }

        IMediaCoordinator MediaCoordinator { get; }
    }

    /// <summary>
    /// Classifies a media run by whether it starts and ends before, within or after some range;
    /// Unknown is zero, so it is the default.
    /// </summary>
    public enum MediaRunType : int
    {
        Unknown = 0,
        CompletelyWithin,
        StartsBeforeEndsBefore,
        StartsBeforeEndsWithin,
        StartsBeforeEndsAfter,
        StartsAfterEndsAfter,
        StartsWithinEndsAfter
    }
}
