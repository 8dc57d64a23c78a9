/*
 * Immutable value describing an audio track by its sample rate. ToString renders a rate of 44100
 * as "44100 Hz".
 */
using System;

namespace Prinonia.Media.Playback
{
    public struct AudioTrackInfo
    {
        private int _sampleRate;
        
        public AudioTrackInfo(int sampleRate)
        {
            _sampleRate = sampleRate;
        }
        
        public int SampleRate
        {
            get
            {
                return _sampleRate;
            }
        }
        
        public override string ToString()
        {
            return String.Format("{0} Hz", _sampleRate);
        }
    }
}
