using Prinonia.Media.Presentation;
using System;
using System.Collections.Generic;

namespace Prinonia.Media.Playback {
	/// <summary>
	/// An interface that describes playable media.
	/// </summary>
	public interface IPlayableMedia : IDisposable {

		/// <summary>
		/// Event raised when the media is disposed.
		/// </summary>
		event EventHandler<EventArgs> Disposed;

		/// <summary>
		/// Event raised when the media's state changes.
		/// </summary>
		event EventHandler<EventArgs> StateChanged;

		/// <summary>
		/// Gets the duration of this media object, if the media supports it.
		/// </summary>
		/// <returns>A TimeSpan containing the total duration of the stream, or a zero length timespan if not available.</returns>
		/// <exception cref="System.NotSupportedException">Method will raise an exception if the derived class 
		/// does not support it.</exception>
		TimeSpan GetDuration();

		/// <summary>
		/// Gets a collection of available video tracks for this media.
		/// </summary>
		/// <returns>A collection of the available tracks, or null if the media doesn't contain any video.</returns>
		ICollection<VideoTrackInfo> GetVideoTracks();

		/// <summary>
		/// Gets the information for the particular video track.
		/// </summary>
		/// <param name="videoTrackIndex">The video track index.</param>
		/// <returns>A VideoTrackInfo structure containing the availiable information, or null if the track does not exist or cannot be opened.</returns>
		VideoTrackInfo GetVideoTrackInfo(int videoTrackIndex);

		/// <summary>
		/// Gets a collection of available audio tracks for this media.
		/// </summary>
		/// <returns>A collection of the available tracks, or null if the media doesn't contain any audio.</returns>
		ICollection<AudioTrackInfo> GetAudioTracks();

		/// <summary>
		/// Gets the information for the particular audio track.
		/// </summary>
		/// <param name="audioTrackIndex">The audio track index.</param>
		/// <returns>An AudioTrackInfo structure containing the availiable information, or null if the track does not exist or cannot be opened.</returns>
		AudioTrackInfo GetAudioTrackInfo(int audioTrackIndex);

		/// <summary>
		/// Renders a video track of the media.
		/// </summary>
		/// <param name="trackIndex">Index of the track to play.</param>
		/// <param name="win">A PreviewWindow to display the video.</param>
		void RenderVideo(int trackIndex, PreviewWindow win);

		/// <summary>
		/// Renders a audio track of the media.
		/// </summary>
		/// <param name="trackIndex">Index of the track to play.</param>
		void RenderAudio(int trackIndex);

		/// <summary>
		/// Plays the media.
		/// </summary>
		void Play();

		/// <summary>
		/// Pauses media playback.
		/// </summary>
		void Pause();

		/// <summary>
		/// Stops media playback.
		/// </summary>
		void Stop();

		/// <summary>
		/// Seeks to a given position in the media.
		/// </summary>
		/// <param name="position">The position in the media to seek to.</param>
		void SeekTo(TimeSpan position);

		/// <summary>
		/// Gets the current position of the media playback.
		/// </summary>
		/// <returns>The current position relative to the duration of the media stream.
		/// If the stream information is not availiable, it returns a zero length timespan.</returns>
		TimeSpan GetCurrentPosition();

		/// <summary>
		/// Gets the source path of this media, if it is known.S
		/// </summary>
		String SourcePath {
			// May have no value when the media's source is not known, so callers should allow for
			// a missing path before using it.
			get;
		}

		/// <summary>
		/// Gets or sets the current volume level of this media playback, if the media supports it.
		/// </summary>
		/// <exception cref="NotSupportedException">Method will raise an exception if the derived class 
		/// does not support it.</exception>
		int Volume { get; set; }

		/// <summary>
		/// Gets or sets the audio balance, if the media supports it.
		/// </summary>
		/// <exception cref="NotSupportedException">Method will raise an exception if the derived class 
		/// does not support it.</exception>
		int Balance { get; set; }

		/// <summary>
		/// Gets the media's current operating state.
		/// </summary>
		MediaState State { get; }


	}
}
