/*
 * Names the adjustable video and camera-control settings as fixed shared instances. Each instance
 * has a numeric code and a flag telling the two groups apart. The codes restart at 0 in each
 * group, so a code is only meaningful together with IsVideo.
 */
using System;
using Prinonia.Media.Util;
using System.Runtime.CompilerServices;

namespace Prinonia.Media.Recording {
    public class VideoInputProperty {

        /// <summary>
        /// Private, so the static fields below are the only instances. Because Equals is not
        /// overridden, two instances compare equal only when they are the same object.
        /// </summary>
        private VideoInputProperty(int code, String name, bool isVideo) {
            _code = code;
            _name = name;
            _isVideo = isVideo ? 1 : 0;
        }

        /// <summary>
        /// Video properties use codes 0 to 13.
        /// </summary>
        public static VideoInputProperty Brightness = new VideoInputProperty(0, "Brightness", true);
        public static VideoInputProperty Contrast = new VideoInputProperty(1, "Contrast", true);
        public static VideoInputProperty Hue = new VideoInputProperty(2, "Hue", true);
        public static VideoInputProperty Saturation = new VideoInputProperty(3, "Saturation", true);
        public static VideoInputProperty Sharpness = new VideoInputProperty(4, "Sharpness", true);
        public static VideoInputProperty Gamma = new VideoInputProperty(5, "Gamma", true);
        public static VideoInputProperty ColorEnable = new VideoInputProperty(6, "ColorEnable", true);
        public static VideoInputProperty WhiteBalance = new VideoInputProperty(7, "WhiteBalance", true);
        public static VideoInputProperty BacklightCompensation = new VideoInputProperty(8, "BacklightCompensation", true);
        public static VideoInputProperty Gain = new VideoInputProperty(9, "Gain", true);
        public static VideoInputProperty DigitalMultiplier = new VideoInputProperty(10, "DigitalMultiplier", true);
        public static VideoInputProperty DigitalMultiplierLimit = new VideoInputProperty(11, "DigitalMultiplierLimit", true);
        public static VideoInputProperty WhitebalanceComponent = new VideoInputProperty(12, "WhitebalanceComponent", true);
        public static VideoInputProperty PowerlineFrequency = new VideoInputProperty(13, "PowerlineFrequency", true);
        
        /// <summary>
        /// Pan has code 0 like Brightness, but IsVideo is false, which keeps them distinct.
        /// </summary>
        public static VideoInputProperty Pan = new VideoInputProperty(0, "Pan", false);
        public static VideoInputProperty Tilt = new VideoInputProperty(1, "Tilt", false);
        public static VideoInputProperty Roll = new VideoInputProperty(2, "Roll", false);
        public static VideoInputProperty Zoom = new VideoInputProperty(3, "Zoom", false);
        public static VideoInputProperty Exposure = new VideoInputProperty(4, "Exposure", false);
        /// <summary>
        /// Iris and FocusBrightness are camera control properties, and they share the
        /// code range that Pan to Exposure use.
        /// </summary>
        public static VideoInputProperty Iris = new VideoInputProperty(5, "Iris", false);
        public static VideoInputProperty FocusBrightness = new VideoInputProperty(6, "FocusBrightness", false);

        
        #region Support Members
        /// <summary>
        /// Stored as 1 or 0 and turned back into a bool by IsVideo.
        /// </summary>
        private Int32 _isVideo;
        private Int32 _code;
        private String _name;
        #endregion

        #region Properties
        public Boolean IsVideo { get { return _isVideo == 0 ? false : true; } }

        /// <summary>
        /// The setter changes the shared static instance, so every holder of, say, Brightness sees
        /// the new code.
        /// </summary>
        public Int32 Code {
            get { return _code; }
            set { _code = value; }
        }

        public String Name {
            get { return _name; }
            set { _name = value; }
        }
        #endregion

        #region ToString Override
        public override string ToString() {
            return _name;
        }
        #endregion

    }

}
