// Stand-in for LEADTOOLS Multimedia (Leadtools.Multimedia): the capture control, its device lists, compressors and
// licence calls, written from the members 002 Prinonia.Video calls. Devices are a test-pattern camera and a test-tone
// microphone mixed by a "LEAD Mixing Capture Source"; capturing keeps its own clock and writes the frames it shows to
// TargetFile as an MP4 (motion JPEG, see Mp4Writer.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LMH264EncoderLib;
using LMMixCapSrcLib;

namespace Leadtools.Multimedia
{
    public enum CaptureObject { MixedSource, VideoCompressorH264 }
    public enum CaptureState { Stopped, Previewing, Capturing }
    public enum CaptureMode { Video }
    public enum SizeMode { Zoom }
    public enum TargetFormatType { ISOMpeg4 }
    public enum LockType { RunTime }

    public static class MultimediaSupport
    {
        // The stand-in holds no licence: no key unlocks a module, so every unlock is refused and the caller's licence
        // error path runs. It models no locked features: capture runs as the program's code continues after the refusal.
        public static void UnlockModule(string key, LockType type, string tag)
        {
            throw new InvalidOperationException("The stand-in holds no licence: the unlock key is refused.");
        }

        public static void LockModules(LockType type, string tag)
        {
        }
    }

    public class Device
    {
        internal Device(string name, string friendlyName, DeviceList owner) { Name = name; FriendlyName = friendlyName; this.owner = owner; }
        private readonly DeviceList owner;
        public string Name { get; }
        public string FriendlyName { get; }
        public bool Selected { get => owner.Selection == this; set => owner.Selection = value ? this : (owner.Selection == this ? null : owner.Selection); }
    }

    public abstract class DeviceList : IEnumerable<Device>
    {
        protected readonly List<Device> Items = new List<Device>();
        internal Device Selection { get; set; }
        internal void Add(string name, string friendlyName) => Items.Add(new Device(name, friendlyName, this));
        public Device this[string friendlyName] => Items.FirstOrDefault(d => d.FriendlyName == friendlyName)
            ?? throw new ArgumentException("No device named " + friendlyName);
        public IEnumerator<Device> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class VideoDevices : DeviceList { }
    public class AudioDevices : DeviceList { }

    public class Compressor
    {
        private readonly CompressorList owner;
        internal Compressor(string name, CompressorList owner) { Name = name; this.owner = owner; }
        public string Name { get; }
        public bool Selected { get => owner.Selection == this; set => owner.Selection = value ? this : null; }
    }

    public abstract class CompressorList { internal Compressor Selection { get; set; } }

    public class VideoCompressors : CompressorList
    {
        public VideoCompressors() { H264 = new Compressor("LEAD H264 Encoder", this); }
        public Compressor H264 { get; }
    }

    public class AudioCompressors : CompressorList
    {
        public AudioCompressors() { AAC = new Compressor("LEAD AAC Encoder", this); MpegAudio = new Compressor("LEAD MPEG Audio Encoder", this); }
        public Compressor AAC { get; }
        public Compressor MpegAudio { get; }
    }

    public class AudioCaptureFormat
    {
        private readonly List<AudioCaptureFormat> owner;
        internal AudioCaptureFormat(int frequency, int channels, int bits, List<AudioCaptureFormat> owner)
        { SampleFrequency = frequency; Channels = channels; BitsPerSample = bits; this.owner = owner; }
        public int SampleFrequency { get; }
        public int Channels { get; }
        public int BitsPerSample { get; }
        private bool selected;
        public bool Selected
        {
            get => selected;
            set { if (value) owner.ForEach(f => f.selected = false); selected = value; }
        }
    }

    /// <summary>Capture control: shows the mixed source and, while capturing, writes it to TargetFile.</summary>
    public class CaptureCtrl : Control
    {
        internal const string MixerName = "LEAD Mixing Capture Source";
        private const int FrameWidth = 640, FrameHeight = 360;
        private readonly MixCapSrc mixer = new MixCapSrc();
        private readonly H264Encoder encoder = new H264Encoder();
        private readonly Timer frameTimer = new Timer { Interval = 100 };
        private readonly Stopwatch clock = new Stopwatch();
        private readonly List<AudioCaptureFormat> audioFormats = new List<AudioCaptureFormat>();
        private Mp4Writer writer;
        private bool preview, editing, capturing;

        public CaptureCtrl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            VideoDevices.Add("@device:sw:{LEAD-MIXING-CAPTURE}", MixerName);
            VideoDevices.Add(MixCapSrc.CameraName, MixCapSrc.CameraFriendlyName);
            AudioDevices.Add(MixCapSrc.MicrophoneName, MixCapSrc.MicrophoneFriendlyName);
            audioFormats.Add(new AudioCaptureFormat(44100, 1, 16, audioFormats));
            audioFormats.Add(new AudioCaptureFormat(48000, 2, 16, audioFormats));
            TargetFile = Path.Combine(Path.GetTempPath(), "capture.avi");
            frameTimer.Tick += (s, e) => NextFrame();
            frameTimer.Start();
        }

        /// <summary>Mono's WinForms has no Control.DeviceDpi; the stand-in draws at 96 DPI.</summary>
        public new int DeviceDpi => 96;

        public SizeMode VideoWindowSizeMode { get; set; }
        public bool Preview { get => preview; set => preview = value; }
        public bool PreviewVisible { get; set; } = true;
        public bool Mute { get; set; }
        public VideoDevices VideoDevices { get; } = new VideoDevices();
        public AudioDevices AudioDevices { get; } = new AudioDevices();
        public VideoCompressors VideoCompressors { get; } = new VideoCompressors();
        public AudioCompressors AudioCompressors { get; } = new AudioCompressors();
        public IEnumerable AudioCaptureFormats => audioFormats;
        public TargetFormatType TargetFormat { get; set; }
        public string TargetFile { get; set; }
        public double CaptureTime => clock.Elapsed.TotalSeconds;
        public int DeliveredFrames { get; private set; }

        public CaptureState State => capturing ? CaptureState.Capturing
            : preview && !editing && VideoDevices.Selection != null ? CaptureState.Previewing : CaptureState.Stopped;

        public object GetSubObject(CaptureObject subObject)
        {
            switch (subObject)
            {
                case CaptureObject.MixedSource: return VideoDevices.Selection?.FriendlyName == MixerName ? mixer : null;
                case CaptureObject.VideoCompressorH264: return VideoCompressors.H264.Selected ? encoder : null;
                default: return null;
            }
        }

        public void EnterEdit() => editing = true;
        public void LeaveEdit() => editing = false;

        public void ReadyCapture(CaptureMode mode)
        {
            if (State != CaptureState.Previewing) throw new InvalidOperationException("The control is not previewing.");
            if (string.IsNullOrEmpty(TargetFile)) throw new InvalidOperationException("No target file.");
        }

        public void StartCapture(CaptureMode mode)
        {
            if (State != CaptureState.Previewing) throw new InvalidOperationException("The control is not previewing.");
            writer = new Mp4Writer(new FileStream(TargetFile, FileMode.Create, FileAccess.ReadWrite), FrameWidth, FrameHeight);
            DeliveredFrames = 0;
            clock.Restart();
            capturing = true;
            NextFrame();
        }

        public void StopCapture()
        {
            if (!capturing) return;
            NextFrame();
            capturing = false;
            clock.Stop();
            writer.Finish(clock.Elapsed);
            writer = null;
        }

        private void NextFrame()
        {
            if (capturing)
            {
                using (var frame = new Bitmap(FrameWidth, FrameHeight))
                using (var jpeg = new MemoryStream())
                {
                    using (var g = Graphics.FromImage(frame)) mixer.Render(g, new Rectangle(0, 0, FrameWidth, FrameHeight), CaptureTime);
                    var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                    var parameters = new EncoderParameters(1);
                    parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)encoder.JpegQuality);
                    frame.Save(jpeg, codec, parameters);
                    writer.AddFrame(jpeg.ToArray(), clock.Elapsed);
                    DeliveredFrames++;
                }
            }
            if (preview && PreviewVisible) Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(Color.Black);
            if (!(preview && PreviewVisible) || VideoDevices.Selection == null) return;
            // Zoom: the 16:9 frame keeps its aspect ratio inside the control.
            float scale = Math.Min((float)Width / FrameWidth, (float)Height / FrameHeight);
            var area = new Rectangle((int)(Width - FrameWidth * scale) / 2, (int)(Height - FrameHeight * scale) / 2,
                (int)(FrameWidth * scale), (int)(FrameHeight * scale));
            mixer.Render(e.Graphics, area, CaptureTime);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) { frameTimer.Dispose(); if (capturing) StopCapture(); }
            base.Dispose(disposing);
        }
    }
}

namespace LMH264EncoderLib
{
    public enum eH264OUTPUTFORMAT { H264FORMAT_AUTO }

    public interface ILMH264Encoder
    {
        int QualityFactor { get; set; }
        int IFrameInterval { get; set; }
        int BitRate { get; set; }
        eH264OUTPUTFORMAT OutputFormat { get; set; }
        bool EnableDriftCorrector { get; set; }
    }

    internal class H264Encoder : ILMH264Encoder
    {
        public int QualityFactor { get; set; } = 25;
        public int IFrameInterval { get; set; } = 60;
        public int BitRate { get; set; } = 1_500_000;
        public eH264OUTPUTFORMAT OutputFormat { get; set; }
        public bool EnableDriftCorrector { get; set; }
        /// <summary>The frames are JPEG: a lower quality factor (better video) gives a higher JPEG quality.</summary>
        internal int JpegQuality => Math.Max(10, Math.Min(95, 100 - 2 * QualityFactor));
    }
}

namespace LMScrCapLib
{
    public enum CaptureSourceConstants { CAPTURE_FULLSCREEN }
    public interface ILMScrCap { CaptureSourceConstants CaptureSource { get; set; } }
}

namespace stdole
{
    public interface IFontDisp
    {
        string Name { get; set; }
        bool Bold { get; set; }
        decimal Size { get; set; }
    }
}
