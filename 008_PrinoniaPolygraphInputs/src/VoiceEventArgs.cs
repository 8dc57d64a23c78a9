using System;

namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Event data representing a voice high/voice low event.
	/// </summary>
	public class VoiceEventArgs : EventArgs
	{
		/// <summary>
		/// Creates a single voice event
		/// </summary>
		/// <param name="sampleIndex">Sample index at which this event occurred</param>
		/// <param name="eventType">Indicates whether or not this is a high to low or low to high event</param>
		/// <param name="eventSource">Source for this event</param>
		public VoiceEventArgs(int sampleIndex, VoiceEventTypes eventType, VoiceEventSource eventSource)
		{		
			// The sample index is the detector's own count since construction or its last reset.
			SampleIndex = sampleIndex;
			VoiceEventType = eventType;
			VoiceEventSource = eventSource;
		}		

		/// <summary>
		/// Which sample index did this event occur in?
		/// </summary>
		public int SampleIndex { get; set; }


		/// <summary>
		/// Event Type (V+, V-)
		/// </summary>
		public VoiceEventTypes VoiceEventType { get; set; }


		/// <summary>
		/// Source for this voice event. (subject or examiner)
		/// </summary>
		public VoiceEventSource VoiceEventSource { get; set; }
	}


	/// <summary>
	/// Event source type
	/// </summary>
	public enum VoiceEventSource
	{
		Subject,
		Examiner,
	}
}
