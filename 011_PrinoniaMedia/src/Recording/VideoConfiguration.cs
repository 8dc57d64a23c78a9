/*
 * Holds a requested capture width, height, frame rate and H.264 flag as a plain value type.
 */
namespace Prinonia.Media.Recording {
    /// <summary>
    /// VideoInputDevice applies it only when Width and Height are both positive, so the default of
    /// zeros leaves the device's own format in place.
    /// </summary>
    public struct VideoConfiguration {

        private int _width;
        private int _height;
        private double _fps;
        private bool _is_h264;


        public int Width {
            get { return this._width; }
            set { this._width = value; }
        }

        public int Height {
            get { return this._height; }
            set { this._height = value; }
        }

        public double Fps {
            get { return this._fps; }
            set { this._fps = value; }
        }

        public bool Is_H264 {
            get { return this._is_h264; }
            set { this._is_h264 = value; }
        }

    }

}
