/*
 * Declares the pointer-based callback through which raw audio buffers reach a recording session.
 */
using Prinonia.Media.Util;

namespace Prinonia.Media.Recording {
	/// <summary>
	/// RecordingSession wraps OnReceiveAudio in this type and holds it with a GCHandle.
	/// </summary>
	internal unsafe delegate void delegateReceiveAudio(IUnknown* pSink,void* pData,int cBytes,long ts);
}
