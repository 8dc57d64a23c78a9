// Stand-in for LEADTOOLS Multimedia (Leadtools.Multimedia): the capture control, its device lists, compressors and
// licence calls, written from the members 002 Prinonia.Video calls. Devices are a test-pattern camera and a test-tone
// microphone mixed by a "LEAD Mixing Capture Source". The stand-in holds no licence, so the capture-to-file module
// stays locked: the control previews, and StartCapture is refused as the toolkit refuses a locked module.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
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
        // The stand-in holds no licence: no key unlocks a module, so every unlock is refused, the caller's licence
        // error path runs and the locked modules stay locked (CaptureCtrl.StartCapture).
        public static void UnlockModule(string key, LockType type, string tag)
        {
            throw new InvalidOperationException("The stand-in holds no licence: the unlock key is refused.");
        }

        /// <summary>
        /// The body is empty in this stub, so nothing is locked, whereas in LEADTOOLS this call
        /// locks the modules again. Here no module was ever unlocked anyway, because UnlockModule
        /// always throws.
        /// </summary>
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

    /// <summary>Capture control: shows the mixed source; capture into TargetFile is a locked module.</summary>
    public class CaptureCtrl : Control
    {
        internal const string MixerName = "LEAD Mixing Capture Source";
        private const int FrameWidth = 640, FrameHeight = 360;
        private readonly MixCapSrc mixer = new MixCapSrc();
        private readonly H264Encoder encoder = new H264Encoder();
        private readonly Timer frameTimer = new Timer { Interval = 100 };
        private readonly List<AudioCaptureFormat> audioFormats = new List<AudioCaptureFormat>();
        private bool preview, editing;

        public CaptureCtrl()
        {
            SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            VideoDevices.Add("@device:sw:{LEAD-MIXING-CAPTURE}", MixerName);
            VideoDevices.Add(MixCapSrc.CameraName, MixCapSrc.CameraFriendlyName);
            AudioDevices.Add(MixCapSrc.MicrophoneName, MixCapSrc.MicrophoneFriendlyName);
            audioFormats.Add(new AudioCaptureFormat(44100, 1, 16, audioFormats));
            audioFormats.Add(new AudioCaptureFormat(48000, 2, 16, audioFormats));
            TargetFile = Path.Combine(Path.GetTempPath(), "capture.avi");
            frameTimer.Tick += (s, e) => { if (preview && PreviewVisible) Invalidate(); };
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
        /// <summary>
        /// CaptureTime and DeliveredFrames are fixed at 0 in this stub, unlike LEADTOOLS, which
        /// reports the elapsed time and frame count of a running capture. OnPaint passes
        /// CaptureTime to the mixer, so a label holding mm:ss.ff always shows 00:00.00.
        /// </summary>
        public double CaptureTime => 0;
        public int DeliveredFrames => 0;

        public CaptureState State => preview && !editing && VideoDevices.Selection != null ? CaptureState.Previewing : CaptureState.Stopped;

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

        /// <summary>No key unlocked the module that captures into a file, so the toolkit refuses it: nothing is written.</summary>
        public void StartCapture(CaptureMode mode)
        {
            throw new InvalidOperationException("Capture into a file is locked: no key unlocked its module.");
        }

        /// <summary>
        /// The body is empty in this stub, whereas in LEADTOOLS this call ends a running capture.
        /// Here no capture can be running, because StartCapture always throws.
        /// </summary>
        public void StopCapture()
        {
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
            if (disposing) frameTimer.Dispose();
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
