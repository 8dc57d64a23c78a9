/*
 * Represents a video capture device that holds a format request and H.264 encoder support. It
 * queries its pins when constructed and applies the format to its filter in InitFilter.
 */
using Prinonia.Media.Util;
using Prinonia.Media.Filters;

namespace Prinonia.Media.Recording {
    public partial class VideoInputDevice : AVInputDevice {

        private VideoConfiguration _config;

        private H264EncoderSupport _encoderSupport;


        internal unsafe VideoInputDevice(IMoniker *obj) : base(obj) {
            _config.Width = 0;

            QueryPins();
        }

        protected override unsafe void InitFilter(IBaseFilter* filter) {

            // Both dimensions must be positive. A configuration with Width 640 and Height 0 is
            // ignored.
            if(_config.Width > 0 && _config.Height > 0) {
                WDMFilters.ApplyVideoConfig(filter, _config);
            }
        }

        #region properties
        /// <summary>
        /// Struct property: change a copy and assign it back.
        /// </summary>
        public VideoConfiguration Configuration {
            get { return _config; }
            set { _config = value; }
        }        

        public H264EncoderSupport H264EncoderSupport {
            get { return _encoderSupport; }
            set { _encoderSupport = value; }
        }

        #endregion
    }
}
