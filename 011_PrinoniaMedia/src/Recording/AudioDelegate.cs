using Prinonia.Media;

namespace Prinonia.Media.Recording {
	///<summary>
	/// Receives raw audio and timestamp information.
	///</summary>
	public interface AudioDelegate {
		/// <summary>
		/// Called on the audio thread when new PCM samples are available to preview.
		/// </summary>
		/// <param name="audioSource">The audio source that the data comes from.</param>
		/// <param name="buffer">A byte array containing the raw PCM samples.</param>
		/// <param name="timestamp">Current system timestamp.</param>
		void OnAudio(AudioSource audioSource,byte[] buffer,long timestamp);
	}
}
