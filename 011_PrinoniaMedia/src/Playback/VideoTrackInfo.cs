/*
 * Immutable value holding a video track's pixel width, height and frame rate.
 */
using System;

namespace Prinonia.Media.Playback
{
    public struct VideoTrackInfo
    {
        private int _width;
        private int _height;
        private double _fps;
        
        public VideoTrackInfo(int width, int height, double fps)
        {
            _width = width;
            _height = height;
            _fps = fps;
        }

        public int Width
        {
            get
            {
                return _width;
            }
        }

        public int Height
        {
            get
            {
                return _height;
            }
        }

        public double Fps
        {
            get
            {
                return _fps;
            }
        }
        
        /// <summary>
        /// For example, 1920, 1080 and 25 format as "1920x1080 25fps", and a default instance reads
        /// "0x0 0fps".
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0}x{1} {2}fps", _width, _height, _fps);
        }

    }
}
