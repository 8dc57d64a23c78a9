using System;
using Prinonia.Media;
using Prinonia.Media.Util;

namespace Prinonia.Media.Recording {
	/// <summary>
	/// Represents an audio source contained within a recording session.
	/// </summary>
	public partial class AudioSource : IDisposable {
		/// <summary>
		/// Assigned by the session from its source count at the moment of adding, so the first
		/// source gets 0.
		/// </summary>
		private int _sourceId;
		private PUnknown m_audioIn;
		private PUnknown m_teePin;
		private AudioDelegate m_delegate;
		private PUnknown m_pcmPreview;
		private AudioConfiguration m_config;
		
		/// <summary>
		/// Gets or sets the audio input source.
		/// </summary>
		/// <value>
		/// The audio in.
		/// </value>
		public PUnknown AudioIn {
			get { return m_audioIn; }
			set { m_audioIn = value; }
		}

		/// <summary>
		/// Gets the unique identifier of this AudioSource.
		/// </summary>
		/// <value>
		/// The unique identifier
		/// </value>
		public int Id {
			get { return _sourceId; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioSource"/> class.
		/// </summary>
		/// <param name="sourceId">The unique identifier to be assigned to this object.</param>
		internal AudioSource(int sourceId) {
			_sourceId = sourceId;
		}

		#region IDisposable

		/// <summary>
		/// Removes the source from the graph before disposing its input, so the graph no longer
		/// holds the input when it is released.
		/// </summary>
		private void InternalDispose() {
			RemoveFromGraph();
			if(m_audioIn!=null) {
				m_audioIn.Dispose();
				m_audioIn = null;
			}
			// The delegate was supplied by the caller, so it is only dropped here, never disposed.
			if(m_delegate!=null) {
				m_delegate = null;
			}
		}

		#endregion

		internal PUnknown Tee {
			get { return m_teePin; }
			set { m_teePin = value; }
		}

		internal AudioDelegate Delegate {
			get { return m_delegate; }
			set { m_delegate = value; }
		}

		internal PUnknown PcmPreview {
			get { return m_pcmPreview; }
			set { m_pcmPreview = value; }
		}

		internal AudioConfiguration Config{
			get{return m_config;}
			set{m_config = value;}
		}

		#region IDisposable Members

		/// <summary>
		/// When called with false, nothing is released.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if(disposing)
				InternalDispose();
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

	}
}
