using System;

namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Sends a notification that the signal source has gone high or low.
	/// Typically used with the LPAS Voice input. 
	/// </summary>
	public class VoiceDetector : InputSource
	{
		private bool _lastWasHigh;
		private int _sampleCount;
		private VoiceEventSource _eventsSource;

		public event EventHandler<VoiceEventArgs> VoiceEvent;

		/// <summary>
		/// Creates a TS2 Voice Simulation filter. 
		/// </summary>
		/// <param name="source">Source to use</param>
		/// <param name="label">Label to send with the event</param>
		/// <param name="eventsSource">Source (subject or examiner) reported with each event.</param>
		public VoiceDetector(InputSource source, string label, VoiceEventSource eventsSource)
			: base(source)
		{
			_lastWasHigh = false;
			_sampleCount = 0;
			_eventsSource = eventsSource;
		}


		/// <summary>
		/// Fires events asynchronously.
		/// </summary>
		protected virtual void TriggerVoiceEvent(VoiceEventArgs vea)
		{
			// Handlers run on a thread-pool thread, so they may run after later samples are
			// processed and in any order relative to each other.
			System.Threading.ThreadPool.QueueUserWorkItem((sender) =>
			{
				// The handler list is read on the worker thread, so a handler removed after
				// queuing may still not be called.
				if (VoiceEvent != null)
					VoiceEvent(this, vea);
			}, vea);
		}


		/// <summary>
		/// The sample count restarts, but the high or low state is kept, so no edge event fires
		/// merely because of a reset.
		/// </summary>
		protected override void OnReset()
		{
			_sampleCount = 0;
		}


		protected override double AddDataPoint(double originalData)
		{
			_sampleCount++;

			// Any exact non-zero value counts as high; only exactly 0 counts as low.
			if ((_lastWasHigh) && (originalData == 0))
			{
				_lastWasHigh = false;

				// The reported index is one-based: the first sample processed is index 1.
				TriggerVoiceEvent(new VoiceEventArgs(_sampleCount, VoiceEventTypes.VoiceOff, _eventsSource));
			}
			else if ((!_lastWasHigh) && (originalData != 0))
			{
				_lastWasHigh = true;

				TriggerVoiceEvent(new VoiceEventArgs(_sampleCount, VoiceEventTypes.VoiceOn, _eventsSource));
			}
			
			return originalData;
		}


	}
}
