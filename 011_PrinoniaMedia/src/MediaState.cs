namespace Prinonia.Media {
	/// <summary>
	/// Valid states for playback media.
	/// </summary>
	public enum MediaState {
		/// <summary>
		/// Unknown is negative, so it cannot be mistaken for the real states 0 to 2.
		/// </summary>
		Unknown = -1,
		Stopped = 0,
		Paused = 1,
		Playing = 2
	}
}
