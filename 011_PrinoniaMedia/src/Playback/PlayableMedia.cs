using System;
using System.Collections.Generic;
using Prinonia.Media.Presentation;
using Prinonia.Media.Util;
using System.Threading;
using Prinonia.Media.Filters;
using Lock = Prinonia.Media.Util.Lock;

namespace Prinonia.Media.Playback {
    /// <summary>
    /// Abstract base class for playing media. Implementations include <b>PlayableASF</b> and <b>PlayableMP4</b>.
    /// The meta-data editing capability provided by the <see cref="IMetaDataEditor"/> interface is implemented on
    /// ASF and MP4 clips by <b>PlayableASF</b> and <b>PlayableMP4</b> respectively. You can always play the clip,
    /// even if the clip contained no editable meta-data.
    /// </summary>
    public abstract partial class PlayableMedia : IPlayableMedia, IPreviewSource {

        /// <summary>
        /// SourceFilter name of MP4 demultiplexor.
        /// </summary>
        public const string FILTER_DEMULTIPLEXOR = "SML_DMPX_MP4";

        /// <summary>
        /// SourceFilter name of H.264 video decoder
        /// </summary>
        public const string FILTER_H264_DECODER = "SML_VDEC_H264";

        /// <summary>Whether or not this object has been disposed already.</summary>
        protected bool _disposed = false;

        /// <summary>Object upon which to synchronize.</summary>
        protected object SynchRoot;

        /// <summary>Path to the file</summary>
        protected String _path;

        /// <summary>Duration of the clip</summary>
        protected TimeSpan _duration = TimeSpan.Zero;

        /// <summary>Last observed media state.</summary>
        protected MediaState _lastMediaState = MediaState.Stopped;

        /// <summary>Filter manager to utilize when creating filter graph</summary>
        protected DSFilterManager _filterManager = null;

        /// <summary>Dictionary of active video previews. Key is the track index. Created with the first
        /// preview, so media that is never shown does not load the WPF window types.</summary>
        protected Dictionary<int, PreviewWindow> _activeVideoPreviews;

        /// <summary>Timer used to poll the filter graph.</summary>
        protected Timer _tmrPollGraph = null;

        /// <summary>Collection of <see cref="VideoTrackInfo"/>, one for each video track.</summary>
        protected List<VideoTrackInfo> _videoTracks = null;

        /// <summary>Collection of <see cref="AudioTrackInfo"/>, one for each audio track.</summary>
        protected List<AudioTrackInfo> _audioTracks = null;

        /// <summary>DirectShow filter graph.</summary>
        protected PUnknown _graph;

        /// <summary>
        /// Returns the IBaseFilter demultiplexor filter that was instantiated
        /// for playback of this file, or null if failure.
        /// </summary>
        protected PUnknown GetDemux() {

            // Creating the demux and starting the poll timer happen under one lock, so a
            // concurrent ReleaseDemux cannot run between them.
            using (Lock l = new Lock(SynchRoot)) {

                // A null result means the subclass could not build a demultiplexor; no timer is
                // started in that case.
                PUnknown demux = GetDemuxOverride();

                if (demux != null) {
                    // The graph is polled every 50 ms, first tick after 50 ms. Each successful
                    // call creates a new timer without disposing the previous one, so callers
                    // should pair it with ReleaseDemux.
                    _tmrPollGraph = new Timer(new TimerCallback(PollGraphTimerTick), null, 50, 50);
                }

                return demux;
            }
        }

        /// <summary>
        /// Releases any resources, frees ComObject for garbage collection.
        /// </summary>
        protected void ReleaseDemux() {

            using (Lock l = new Lock(SynchRoot)) {

                // The timer is disposed before the subclass tears down the demux, so that the
                // teardown does not race a timer tick that is still being scheduled.
                if (_tmrPollGraph != null) {
                    _tmrPollGraph.Dispose();
                    _tmrPollGraph = null;
                }

                ReleaseDemuxOverride();
            }
        }


        /// <summary>Gets the IBaseFilter demuxing filter that has been instantiated for this file.</summary>
        protected abstract PUnknown GetDemuxOverride();

        /// <summary>
        /// Tears down the DirectShow object created when the demultiplexor was instantiated.
        /// </summary>
        protected abstract void ReleaseDemuxOverride();


        /// <summary>
        /// Disposes resources used.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            
            // Only an explicit Dispose tears anything down. The finalizer path (disposing false)
            // touches no managed state, because other objects may already be collected.
            if (disposing) {

                System.Console.WriteLine("Playable media --> request to dispose..");

                try {
                    // Monitor.Enter is used rather than the Lock helper so that OnDisposed can be
                    // raised after the lock is released, outside the finally block.
                    Monitor.Enter(SynchRoot);

                    // may have been released internally, but check anyway
                    if (_disposed) {
                        // A second Dispose call returns here. Because the return happens inside
                        // the try, the finally still releases the monitor, and Disposed is not
                        // raised twice.
                        return;
                    }

                    System.Console.WriteLine("Playable media --> disposing managed resources");
                    if (_tmrPollGraph != null) {
                        Timer tmr = _tmrPollGraph;
                        {
                            tmr.Dispose();
                            _tmrPollGraph = null;
                        }
                    }


                    if (_activeVideoPreviews != null) {

                        // The previews are copied to an array first because DetachFromRenderer may
                        // call back into OnPreviewDetached, which removes entries from the
                        // dictionary. Enumerating the live dictionary would then throw.
                        PreviewWindow[] previews = new PreviewWindow[_activeVideoPreviews.Count];
                        _activeVideoPreviews.Values.CopyTo(previews, 0);

                        foreach (PreviewWindow win in previews) {
                            win.DetachFromRenderer();
                        }

                        // Clear also removes any entries that the detach callbacks did not remove.
                        _activeVideoPreviews.Clear();

                    }

                    if (_graph != null) {
                        // as per COM semantics, stop the graph before we delete it
                        this.Stop();

                        // The graph is disposed only after Stop has run, and the field is nulled
                        // so later calls do not see a disposed graph.
                        IDisposable graph = _graph;
                        {
                            if (graph != null) {
                                graph.Dispose();
                            }
                            _graph = null;
                        }
                    }

                    // The flag is set while the lock is still held, so a concurrent Dispose sees
                    // it and returns early.
                    _disposed = true;

                } finally {

                    Monitor.Exit(SynchRoot);
                }

                // Disposed is raised outside the lock so that handlers can call back into this
                // object without deadlocking.
                OnDisposed(EventArgs.Empty);
            }
        }




        /// <summary>Occurs when this object has been disposed.</summary>
        public virtual event EventHandler<EventArgs> Disposed;

        /// <summary>Raises the Disposed event.</summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnDisposed(EventArgs e) {
            // The null check and the invoke read the field twice, so a handler removed between the
            // two reads on another thread could leave it null.
            if (Disposed != null) {
                Disposed(this, e);
            }
        }

        /// <summary>Occurs when the state of the underlying graph has changed.</summary>
        public virtual event EventHandler<EventArgs> StateChanged;

        /// <summary>Raises the StateChanged event.</summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnStateChanged(EventArgs e) {
            if (StateChanged != null) {
                StateChanged(this, e);
            }
        }

        #region api
        /// <summary>
        /// Factory method creates a playable instance for a specific file. Paths ending with
        /// "wmv", "wma" or "asf" are opened as ASF, all others as MP4.
        /// </summary>
        public static IPlayableMedia FromFile(String path, DSFilterManager filterManager) {
            // The match ignores case and has no dot, so any name
            // ending in "asf" counts as ASF. Everything unrecognised, including an empty path,
            // goes to PlayableMP4. A null path throws NullReferenceException.
            if (path.EndsWith("wmv", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith("wma", StringComparison.OrdinalIgnoreCase) ||
                path.EndsWith("asf", StringComparison.OrdinalIgnoreCase)) {

                return new PlayableASF(path, filterManager);
            }

            return new PlayableMP4(path, filterManager);
        }

        /// <summary>
        /// Gets the duration of the clip that was loaded by this class
        /// </summary>
        /// <value>TimeSpan</value>
        public virtual TimeSpan GetDuration() {
            using (Lock l = new Lock(SynchRoot)) {
                return _duration;
            }
        }


        /// <summary>
        /// Gets the collection of <see cref="VideoTrackInfo"/> about available video tracks in this file.
        /// </summary>
        public virtual ICollection<VideoTrackInfo> GetVideoTracks() {
            using (Lock l = new Lock(SynchRoot)) {
                // This returns the live list, not a copy, so the lock protects only the read of
                // the field. It can be null until a subclass fills it.
                return _videoTracks;
            }
        }

        /// <summary>
        /// Gets the <see cref="VideoTrackInfo"/> for the nth video track.
        /// </summary>
        public virtual VideoTrackInfo GetVideoTrackInfo(int videoTrackIndex) {
            using (Lock l = new Lock(SynchRoot)) {
                // An index outside the range throws ArgumentOutOfRangeException, and a null list
                // throws NullReferenceException.
                return _videoTracks[videoTrackIndex];
            }
        }

 
        /// <summary>
        /// Gets the collection of <see cref="AudioTrackInfo"/> about available audio tracks in this file.
        /// </summary>
        public virtual ICollection<AudioTrackInfo> GetAudioTracks() {
            using (Lock l = new Lock(SynchRoot)) {
                return _audioTracks;
            }
        }

        /// <summary>
        /// Gets the <see cref="AudioTrackInfo"/> for the Nth audio track.
        /// </summary>
        public virtual AudioTrackInfo GetAudioTrackInfo(int audioTrackIndex) {
            using (Lock l = new Lock(SynchRoot)) {
                return _audioTracks[audioTrackIndex];
            }
        }


        /// <summary>
        /// Renders the video track contained in an instance of this class to a PreviewWindow instance.
        /// </summary>
        /// <param name="trackIndex">The index of video track to render</param>
        /// <param name="win"> the PreviewWindow instance that will receive the rendered video.</param>
        public void RenderVideo(int trackIndex, PreviewWindow win) {

            try {
                Monitor.Enter(SynchRoot);

                if (_activeVideoPreviews == null) {
                    _activeVideoPreviews = new Dictionary<int, PreviewWindow>();
                }
                // Each track can have only one preview. A second call for the same track is
                // silently ignored, even with a different window.
                if (!_activeVideoPreviews.ContainsKey(trackIndex)) {
                    // The window is rendered before it is recorded. If RenderVideoOverride throws,
                    // nothing is added, so the track can be tried again.
                    RenderVideoOverride(trackIndex, win);
                    _activeVideoPreviews.Add(trackIndex, win);
                }

            } finally {
                Monitor.Exit(SynchRoot);
            }
        }

        /// <summary>
        /// Renders the audio track in this instance to its default renderer.
        /// </summary>
        /// <param name="trackIndex">The audio track number to render</param>
        public void RenderAudio(int trackIndex) {

            try {
                Monitor.Enter(SynchRoot);
                // Audio tracks are not recorded here, so repeated calls reach the override every
                // time.
                RenderAudioOverride(trackIndex);               

            } finally {
                Monitor.Exit(SynchRoot);
            }
        }

        #endregion

        #region Render Implementations
        /// <summary>
        /// Implements rendering of a video track to a preview window.
        /// </summary>
        protected abstract void RenderVideoOverride(int trackIndex, PreviewWindow win);

        /// <summary>
        /// Implements rendering of an audio track.
        /// </summary>
        protected abstract void RenderAudioOverride(int trackIndex);
        #endregion

        #region notifications

        /// <summary>
        /// Called by previews if they are resized.
        /// </summary>
        public virtual void OnPreviewResized(PreviewWindow wnd, int width, int height) {
        }

        /// <summary>
        /// Called by previews if they are disconnected
        /// </summary>
        public virtual void OnPreviewDetached(PreviewWindow wnd) {
            using (Lock l = new Lock(SynchRoot)) {
                if (_activeVideoPreviews == null) {
                    return;
                }
                foreach (KeyValuePair<int, PreviewWindow> pr in _activeVideoPreviews) {

                    // Windows are compared by reference, and only the first matching track is
                    // removed.
                    if (pr.Value == wnd) {
                        int idx = pr.Key;
                        if (idx != -1) {
                            // The loop breaks immediately after Remove, because the dictionary is
                            // being enumerated and continuing would throw.
                            _activeVideoPreviews.Remove(idx);
                        }
                        break;
                    }
                }
            }
        }
        #endregion

        #region properties
        public virtual string SourcePath {
            get { return _path; }
        }
        #endregion

        #region IDisposable Members

        public void Dispose() {
            // GC.SuppressFinalize runs after a successful Dispose(true). If Dispose throws, a
            // finalizer (if any) still runs.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
