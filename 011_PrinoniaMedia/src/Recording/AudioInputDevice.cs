/*
 * Holds an audio capture format and applies it to a device filter only once a sample rate has been
 * set.
 */
using System;
using Prinonia.Media.Filters;

namespace Prinonia.Media.Recording {
    /// <summary>
    /// Value type: the Config getter returns a copy, so a caller must change that copy and assign
    /// it back for the change to take effect.
    /// </summary>
    public struct AudioConfiguration {

        private int _channels;
        private int _bitsPerSample;
        private int _samplesPerSecond;


        public int Channels {
            get { return this._channels; }
            set { this._channels = value; }
        }

        public int BitsPerSample {
            get { return this._bitsPerSample; }
            set { this._bitsPerSample = value; }
        }

        public int SamplesPerSecond {
            get { return this._samplesPerSecond; }
            set { this._samplesPerSecond = value; }
        }


        public override string ToString() {
            // Channels is not shown; 16 bits at 44100 Hz formats as "16 bits, 44100 Hz".
            return String.Format("{0} bits, {1} Hz", BitsPerSample, SamplesPerSecond);
        }
    }

    public class AudioInputDevice : AVInputDevice {

        private AudioConfiguration _config;


        #region Construction

        internal unsafe AudioInputDevice(IMoniker *obj) : base(obj) {
            _config.BitsPerSample = 0;
        }

        #endregion

        #region Initialization
        protected override unsafe void InitFilter(IBaseFilter* filter) {
            // The default configuration has SamplesPerSecond 0, so the filter keeps its own format
            // until a positive rate is set.
            if(_config.SamplesPerSecond > 0) {
                WDMFilters.ApplyConfig(filter, _config);
            }            
        }
        #endregion



        #region Properties

        public AudioConfiguration Config {
            get { return _config; }
            set { _config = value; }
        }

        #endregion

    }

}
