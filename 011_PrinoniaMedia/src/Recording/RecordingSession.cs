using System;
using System.Collections.Generic;
using Prinonia.Media;
using Prinonia.Media.Util;
using Prinonia.Media.Filters;
using Prinonia.Media.Presentation;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace Prinonia.Media.Recording {
    /// <summary>
    /// Controls a recording session, which consists of a list of video
    /// sources and a list of audio sources.
    /// </summary>
    public partial class RecordingSession : IDisposable {

        private ILogger _logger;
        private DSFilterManager _filterManager;
        private PUnknown _graph;
        private UInt32 _graphROTRegistration;
        private IDSFilterInfo _videoEncoder;
        private IDSFilterInfo _audioEncoder;
        private IList<VideoSource> _videoSources;
        private IList<AudioSource> _audioSources;
        private long _recordingStart;
        private bool _isRecording;
        private bool _audioPreviewEnabled;
        private delegateReceiveAudio _fnAudioDelegate;
        private GCHandle _gchAudioDelegate;
        private int m_audioLatency;

        public event EventHandler<EventArgs> BeforeRecordingStarted;
        public event EventHandler<EventArgs> AfterRecordingStarted;
        public event EventHandler<EventArgs> BeforeRecordingStopped;
        public event EventHandler<EventArgs> AfterRecordingStopped;

        public const String FILTER_MULTIPLEXOR = "FENBETO_MPLX_MP4";
        public const String FILTER_YUVRGB_XFM = "FENBETO_YUVRGB_XFM";

        private void RemoveSources() {
            if(_videoSources!=null) {
                foreach(VideoSource src in _videoSources)
                    src.RemoveFromGraph();
            }
            if(_audioSources!=null) {
                foreach(AudioSource src in _audioSources)
                    src.RemoveFromGraph();
            }
        }

        private unsafe void EnableAudioPreview() {
            // Guarded so repeated calls do not allocate a second handle that would never be freed.
            if(!_audioPreviewEnabled) {
                _fnAudioDelegate = new delegateReceiveAudio(OnReceiveAudio);
                // The handle keeps the delegate reachable while native code may still call it. It
                // is freed in InternalDispose.
                _gchAudioDelegate = GCHandle.Alloc(_fnAudioDelegate);
                _audioPreviewEnabled = true;
            }
        }

        #region Construction and destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordingSession"/> class.
        /// </summary>
        /// <param name="fiterManager">The fiter manager.</param>
        /// <param name="logger">The logger.</param>
        public RecordingSession(DSFilterManager fiterManager, ILogger logger) {
            _logger = logger;
            if(fiterManager==null)
                throw new ArgumentNullException("A recording session requires a filter manager!");
            _filterManager = fiterManager;
            _graph = null;
            _graphROTRegistration = 0;
            _videoSources = new List<VideoSource>();
            _videoEncoder = null;
            _audioEncoder = null;
            _audioSources = new List<AudioSource>();
            // Default audio latency. Callers can change it through AudioLatency.
            m_audioLatency = 200;
            if(_logger!=null)
                _logger.Log(4,"FENBETO::RecordingSession::.ctor","A new recording session was created");

            // Runs after every field is set, so the check sees a fully initialised session.
            CheckMediaFramework();
        }

        private void InternalDispose() {
            //when this object is disposed, we should dispose
            //of anything we created, but not anything we were
            //provided
            // An active recording is closed while its sources and graph still exist, and its keep-awake request cleared.
            if(_isRecording) {
                Close();
                NativeMethods.SetThreadExecutionState(0x80000000u);
            }
            if(_audioSources!=null) {
                // Walking backwards keeps RemoveAt from shifting the entries still to be visited.
                for(int i = _audioSources.Count - 1; i >= 0; --i) {
                    AudioSource s = _audioSources[i];
                    _audioSources.RemoveAt(i);
                    if(s!=null)
                        s.Dispose();
                }
                _audioSources = null;
            }
            if(_videoSources!=null) {
                for(int i = _videoSources.Count - 1; i >= 0; --i) {
                    VideoSource vs = _videoSources[i];
                    _videoSources.RemoveAt(i);
                    if(vs!=null)
                        vs.Dispose();
                }
                _videoSources = null;
            }
            // The graph is released after the sources that were built into it.
            if(_graph!=null) {
                _graph.Dispose();
                _graph = null;
            }
            // The handle exists only if audio preview was enabled, so it must be checked before
            // freeing.
            if(_gchAudioDelegate.IsAllocated)
                _gchAudioDelegate.Free();
            if(_fnAudioDelegate!=null) {
                _fnAudioDelegate = null;
            }
            if(_logger!=null)
                _logger.Log(4,"FENBETO::RecordingSession::.dtor","A recording session was disposed");
        }

        #endregion

        /// <summary>
        /// Sets the video encoder to use for all video streams in
        /// this recording session.
        /// </summary>
        /// <param name="enc"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetVideoEncoder(IDSFilterInfo enc) {
            _videoEncoder = enc;
            return true;
        }

        /// <summary>
        /// Sets the audio encoder to use for all audio streams in
        /// this recording session.
        /// </summary>
        /// <param name="enc"></param>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool SetAudioEncoder(IDSFilterInfo enc) {
            _audioEncoder = enc;
            return true;
        }

        /// <summary>
        /// Adds a video input source to this recording session.
        /// </summary>
        /// <param name="inputDevice"></param>
        /// <param name="win"></param>
        /// <returns></returns>
        public VideoSource AddVideoInput(VideoInputDevice inputDevice,PreviewWindow win) {
            // The Id is the list position at add time, so the first source gets 0, the next 1, and
            // so on.
            VideoSource vi = new VideoSource(_videoSources.Count,_filterManager);
            vi.VideoIn = inputDevice.Create();
            vi.Tee = null;
            vi.Win = win;
            _videoSources.Add(vi);

            // Previews are rebuilt each time a source is added, so the new source appears at once.
            RenderPreviews();
            return vi;
        }

        /// <summary>
        /// Adds an audio input source to this recording session.
        /// </summary>
        /// <param name="inputDevice"></param>
        /// <param name="d"></param>
        /// <returns></returns>
        public AudioSource AddAudioInput(AudioInputDevice inputDevice,AudioDelegate d) {
            // The Id is the list position at add time, as with video sources.
            AudioSource ai = new AudioSource(_audioSources.Count);
            ai.AudioIn = inputDevice.Create();
            ai.Delegate = d;
            ai.Tee = null;
            ai.Config = inputDevice.Config;
            _audioSources.Add(ai);

            RenderPreviews();
            return ai;
        }

        /// <summary>
        /// Stops any recording that is in progress.
        /// 
        /// This method does nothing if no recording is in progress.
        /// </summary>
        /// <returns></returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool StopRecording() {
            if(_logger!=null)
                _logger.Log(4,"FENBETO::RecordingSession::StopRecording","Preparing to stop recording for this session.");
            // Returns false instead of throwing, so callers may call this when nothing is
            // recording.
            if(_graph==null) {
                if(_logger!=null)
                    _logger.Log(1,"FENBETO::RecordingSession::StopRecording","Cannot stop recording - no capture graph exists");
                return false;
            }
            if(!_isRecording) {
                if(_logger!=null)
                    _logger.Log(1,"FENBETO::RecordingSession::StopRecording","Cannot stop recording - no recording is in progress.");
                return false;
            }
            EventArgs args = EventArgs.Empty;
            // Copying the event to a local stops a handler that unsubscribes after the null check
            // from causing a null call.
            EventHandler<EventArgs> rbs = BeforeRecordingStopped;
            if(rbs!=null)
                rbs(this,args);
            // Before-handlers run while the recording is still open. After-handlers run only once
            // it is closed and previews are restarted.
            Close();
            // ES_CONTINUOUS alone clears any earlier request to keep the system or display awake.
            NativeMethods.SetThreadExecutionState(0x80000000u);
            RenderPreviews();
            if(_logger!=null)
                _logger.Log(3,"FENBETO::RecordingSession::StopRecording","Recording stopped. Restarting previews..");
            args = EventArgs.Empty;
            EventHandler<EventArgs> ras = AfterRecordingStopped;
            if(ras!=null)
                ras(this,args);
            return true;
        }

        #region Capture methods

        /// <summary>
        /// Prepares a capture image of video at its current state.
        /// </summary>
        public void PrepareCaptureImage() {
            if(_logger!=null)
                _logger.Log(5,"FENBETO::RecordingSession::PrepareCaptureImage","Preparing to capture image");
            if(_graph==null) {
                throw new InvalidOperationException("Cannot capture image in this state. Please start preview.");
            }
        }
        #endregion Capture methods
        #region Enumerator methods
        /// <summary>
        /// Enumerates the video sources.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<VideoSource> EnumerateVideoSources() {
            // Returns the live list, not a copy. After disposal it is null.
            return _videoSources;
        }

        /// <summary>
        /// Enumerates the audio sources.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<AudioSource> EnumerateAudioSources() {
            return _audioSources;
        }
        #endregion Enumerator methods
        #region Valid properties

        public int AudioLatency {
            get { return m_audioLatency; }
            set { m_audioLatency = value; }
        }

        /// <summary>
        /// Gets a value indicating whether this [is recording].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [is recording]; otherwise, <c>false</c>.
        /// </value>
        public bool IsRecording {
            // Marshals the bool as a single byte for native callers.
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _isRecording; }
        }
        #endregion Valid Properties

        #region IDisposable Members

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
