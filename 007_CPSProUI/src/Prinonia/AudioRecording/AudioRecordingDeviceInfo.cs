/*
 * Read-only record of a recording device's name, channel count and default flag, all set once
 * through the constructor.
 */
namespace Prinonia.AudioRecording
{
    public class AudioRecordingDeviceInfo
    {
        /// <summary>
        /// The isDefault argument is stored in IsDefault.
        /// </summary>
        public AudioRecordingDeviceInfo(string deviceName, int numChannels, bool isDefault)
        {
            this.DeviceName = deviceName;
            this.Channels = numChannels;
            this.IsDefault = isDefault;
        }

        public string DeviceName { get; private set; }

        public int Channels { get; private set; }

        public bool IsDefault { get; private set; }

        public override string ToString()
        {
            // Returns the default object text, which is the type name, not DeviceName.
            return base.ToString();
        }
    }
}
