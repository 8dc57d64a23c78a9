/*
 * Mutable set of descriptive tags and a duration for an audio recording, filled through public
 * setters after parameterless construction.
 */
using System;

namespace Prinonia.AudioRecording
{
    public class AudioRecordingInfo
    {
        public AudioRecordingInfo()
        {
        }



        public string Title { get; set; }
        public string SubTitle { get; set; }
        public string Author { get; set; }
        public string Album { get; set; }
        public string Comment { get; set; }
        public DateTimeOffset DateEncoded { get; set; }
        public string EncodedBy { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
