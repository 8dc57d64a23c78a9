/*
 * Holds the DirectShow objects for one video input: the source filter, its uncompressed and
 * compressed pins, the two transform filters, and the preview tee, renderer and window.
 * RemoveFromGraph releases the preview and transform objects. Dispose calls it first, then
 * releases the pins and the source filter and drops the property table.
 */
using System;
using System.Collections.Generic;
using Prinonia.Media.Presentation;
using Prinonia.Media.Util;
using Prinonia.Media.Filters;

namespace Prinonia.Media.Recording {
    public partial class VideoSource : IPreviewSource, IDisposable {

        private DSFilterManager _filterManager;

        /// <summary>Id of the video input source.</summary>
        private int _sourceId;

        /// <summary>Holds values for dynamic video properties.</summary>
        private Dictionary<VideoInputProperty, DynamicVideoProperty> _dynamicProperties;

       
        private PUnknown _videoIn;

        private PUnknown _pinUncompressed;

        private PUnknown _pinCompressed;

        private PUnknown _previewXFMFilter, _captureXFMFilter;

        private bool _lastPreviewFlip = false;

        private bool _lastCaptureFlip = false;

        #region Preview Support Members
        private PUnknown _tee;
        private PreviewWindow _win;
        private PUnknown _renderer;
        #endregion

       
        /// <summary>Returns true if this input source has at least one video encoder.</summary>
        private bool HasEncoder() {
            // A compressed output pin is what marks an encoder.
            return _pinCompressed != null;
        }


        public VideoSource(int sourceId, DSFilterManager filterManager) {
            _sourceId = sourceId;
            _filterManager = filterManager;
            _dynamicProperties = new Dictionary<VideoInputProperty, DynamicVideoProperty>();            
        }



        #region Preview Implementation

        public virtual void OnPreviewResized(PreviewWindow win, int width, int height) {
        }

        public virtual void OnPreviewDetached(PreviewWindow win) {
            // Only forgets the window; the renderer and tee stay until RemoveFromGraph.
            if (_win != null) { _win = null; }            
        }

        #endregion

        /// <summary>
        /// Deregisters with any clients and release COM resources
        /// </summary>
        internal void RemoveFromGraph() {

            // The window is detached before the renderer it draws from is disposed.
            if (_win != null) {
                _win.DetachFromRenderer();
            }

            // Each object is disposed and nulled, so calling this again skips it. The source
            // filter and pins are kept.
            if (_renderer != null) {
                _renderer.Dispose();
                _renderer = null;
            }

            if (_tee != null) {
                _tee.Dispose();
                _tee = null;
            }

            if (_previewXFMFilter != null) {
                _previewXFMFilter.Dispose();
                _previewXFMFilter = null;
            }

            if (_captureXFMFilter != null) {
                _captureXFMFilter.Dispose();
                _captureXFMFilter = null;
            }
        }



        #region IDisposable Members
        /// <summary>
        /// With disposing false nothing is released.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {

                // Preview and transform objects go first, then the pins, then the source filter
                // they belong to.
                RemoveFromGraph();

                if (_pinCompressed != null) {
                    _pinCompressed.Dispose();
                    _pinCompressed = null;
                }

                if (_pinUncompressed != null) {
                    _pinUncompressed.Dispose();
                    _pinUncompressed = null;
                }

                if (_videoIn != null) {
                    _videoIn.Dispose();
                    _videoIn = null;
                }

                _filterManager = null;

                if (_dynamicProperties != null) {
                    _dynamicProperties.Clear();
                    _dynamicProperties = null;
                }

            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Properties

        public PUnknown VideoIn {
            get { return _videoIn; }
            set {
                _videoIn = value;
                // Runs after the field is stored, so the check sees the new filter.
                checkForEncoder();
            }
        }


        public int Id {
            get { return this._sourceId; }
        }

 
        internal PUnknown Tee {
            get { return this._tee; }
            set{this._tee = value;}
        }

        internal PreviewWindow Win {
            get { return this._win; }
            set { this._win = value; }
        }

        internal PUnknown Renderer {
            get { return this._renderer; }
            set { this._renderer = value; }
        }

        internal PUnknown PreviewXFMFilter {
            get { return this._previewXFMFilter; }
            private set { this._previewXFMFilter = value; }
        }

        internal PUnknown CaptureXFMFilter {
            get { return this._captureXFMFilter; }
            private set { this._captureXFMFilter = value; }
        }


        #endregion
    }
}
