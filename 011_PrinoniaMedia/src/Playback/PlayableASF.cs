using System;
using Prinonia.Media.Presentation;
using Prinonia.Media.Util;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using Prinonia.Media.Filters;

namespace Prinonia.Media.Playback {
    /// <summary>
    /// A DirectShow interface for meta-data editing and file playback of media files.
    /// </summary>
    public partial class PlayableASF : PlayableMedia, IMetaDataEditor {
        // Will point to the filter that splits the file into component files
        private PUnknown _demux = null;


        /// <summary>
        /// Releases any resources, frees ComObject for garbage collection.
        /// </summary>
        protected override void ReleaseDemuxOverride() {
            // Playback is stopped before the demux is released, so that the graph does not keep
            // pulling data from a filter that is being disposed.
            Stop();
            if (_demux != null) {
                _demux.Dispose();
                _demux = null;
            }
        }

        #region construction

        internal PlayableASF(String path, DSFilterManager filterManager)
            : base(path, filterManager) {
        }

        #endregion

        #region implementation

        /// <summary>
        /// Releases any resources, frees ComObject for garbage collection.
        /// </summary>
        private void DisposeInternal() {
            // The check prevents the demux from being released again once base disposal has
            // completed.
            if (!_disposed) {

                if (_demux != null) {
                    _demux.Dispose();
                    _demux = null;
                }

            }
        }

        /// <summary>
        /// ASF clips accept no metadata commits, so this deliberately does nothing.
        /// </summary>
        public virtual void CommitMetadataChanges() {
        }

        #endregion


        #region IDisposable Members

        /// <summary>
        /// Releases any resources, frees ComObject for garbage collection.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing) {
            if (disposing) {

                try {
                    // The finally guarantees that base disposal, which releases the graph,
                    // previews and timer, runs even if releasing the demux throws.
                    DisposeInternal();
                } finally {
                    base.Dispose(true);
                }

            } else {
                base.Dispose(false);
            }
        }

        #endregion
    }
}
