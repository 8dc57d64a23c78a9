// Stand-in for the LEAD Mixing Capture Source (COM library LMMixCapSrcLib): streams with their own device lists,
// labels and layout, drawn into one frame. The only camera is a test pattern and the only microphone a test tone.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LMMixCapSrcLib
{
    public enum LMMixCapSrcLabelVAlign { LMMixCapSrcLabelVAlign_Top, LMMixCapSrcLabelVAlign_Bottom }
    public enum LMMixCapSrcLabelHAlign { LMMixCapSrcLabelHAlign_Left, LMMixCapSrcLabelHAlign_Center, LMMixCapSrcLabelHAlign_Right }
    public enum LMMixCapSrcAlignment { LMMixCapSrcAlignment_Auto, LMMixCapSrcAlignment_Horizontal, LMMixCapSrcAlignment_Vertical }
    public enum LMMixCapSrcStreamObj { LMMixCapSrcStreamObj_VideoDevice }

    public interface ILMMixCapSrcDevice { string Name { get; } string FriendlyName { get; } }

    public interface ILMMixCapSrcDevices
    {
        int Count { get; }
        int Selection { get; set; }
        int Find(string name);
        ILMMixCapSrcDevice Item(int index);
    }

    public interface ILMMixCapSrcLabel
    {
        string Text { get; set; }
        stdole.IFontDisp Font { get; set; }
        uint Color { get; set; }
        uint BackgroundColor { get; set; }
        bool BackgroundVisible { get; set; }
        double BackgroundOpacity { get; set; }
        int LeftMargin { get; set; }
        int RightMargin { get; set; }
        int TopMargin { get; set; }
        int BottomMargin { get; set; }
        LMMixCapSrcLabelVAlign VerticalAlignment { get; set; }
        LMMixCapSrcLabelHAlign HorizontalAlignment { get; set; }
    }

    public interface ILMMixCapSrcLabels { int Count { get; } void AddLabel(); ILMMixCapSrcLabel GetLabel(int index); }

    public interface ILMMixCapSrcStream
    {
        ILMMixCapSrcDevices VideoDevices { get; }
        ILMMixCapSrcDevices AudioDevices { get; }
        ILMMixCapSrcLabels Labels { get; }
        bool VideoEnable { get; set; }
        void EnterSubObjectEdit();
        void LeaveSubObjectEdit();
        object GetSubObject(LMMixCapSrcStreamObj subObject);
        void GetAudioLevel(out double peak, out double rms);
    }

    public interface ILMMixCapSrc
    {
        int StreamCount { get; }
        ILMMixCapSrcStream GetStream(int index);
        void AddStream();
        void ResetToDefaults();
        ILMMixCapSrcLabels Labels { get; }
        uint BackgroundColor { get; set; }
        LMMixCapSrcAlignment Alignment { get; set; }
        int HorizontalPadding { get; set; }
        int VerticalPadding { get; set; }
        int LeftMargin { get; set; }
        int RightMargin { get; set; }
        int TopMargin { get; set; }
        int BottomMargin { get; set; }
        bool AudioDetectEnable { get; set; }
        int AudioDetectBorderWidth { get; set; }
        double AudioDetectThreshold { get; set; }
        uint AudioDetectBorderColor { get; set; }
    }

    internal class FontDisp : stdole.IFontDisp
    {
        public string Name { get; set; } = "Arial";
        public bool Bold { get; set; }
        public decimal Size { get; set; } = 9;
    }

    internal class MixDevice : ILMMixCapSrcDevice
    {
        public MixDevice(string name, string friendlyName) { Name = name; FriendlyName = friendlyName; }
        public string Name { get; }
        public string FriendlyName { get; }
    }

    internal class MixDevices : ILMMixCapSrcDevices
    {
        private readonly List<MixDevice> devices;
        public MixDevices(params MixDevice[] devices) { this.devices = devices.ToList(); }
        public int Count => devices.Count;
        public int Selection { get; set; } = -1;
        public int Find(string name) => devices.FindIndex(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        public ILMMixCapSrcDevice Item(int index) => devices[index];
        internal ILMMixCapSrcDevice Selected => Selection >= 0 && Selection < devices.Count ? devices[Selection] : null;
    }

    internal class MixLabel : ILMMixCapSrcLabel
    {
        public string Text { get; set; } = string.Empty;
        public stdole.IFontDisp Font { get; set; } = new FontDisp();
        public uint Color { get; set; } = 0xFFFFFF;
        public uint BackgroundColor { get; set; }
        public bool BackgroundVisible { get; set; }
        public double BackgroundOpacity { get; set; } = 1;
        public int LeftMargin { get; set; }
        public int RightMargin { get; set; }
        public int TopMargin { get; set; }
        public int BottomMargin { get; set; }
        public LMMixCapSrcLabelVAlign VerticalAlignment { get; set; }
        public LMMixCapSrcLabelHAlign HorizontalAlignment { get; set; }

        /// <summary>Expands the placeholders: %Y %m %d %H %M %S (clock) and mm:ss.ff (capture time).</summary>
        internal string Expand(double captureSeconds)
        {
            var now = DateTime.Now;
            var time = TimeSpan.FromSeconds(captureSeconds);
            return Text.Replace("%Y", now.ToString("yyyy")).Replace("%m", now.ToString("MM")).Replace("%d", now.ToString("dd"))
                .Replace("%H", now.ToString("HH")).Replace("%M", now.ToString("mm")).Replace("%S", now.ToString("ss"))
                .Replace("mm:ss.ff", $"{(int)time.TotalMinutes:00}:{time.Seconds:00}.{time.Milliseconds / 10:00}");
        }

        internal void Draw(Graphics g, Rectangle area, double captureSeconds)
        {
            string text = Expand(captureSeconds);
            if (string.IsNullOrEmpty(text)) return;
            using (var font = new System.Drawing.Font(Font.Name, (float)Font.Size, Font.Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Point))
            {
                SizeF size = g.MeasureString(text, font);
                float x = HorizontalAlignment == LMMixCapSrcLabelHAlign.LMMixCapSrcLabelHAlign_Left ? area.Left + LeftMargin
                    : HorizontalAlignment == LMMixCapSrcLabelHAlign.LMMixCapSrcLabelHAlign_Right ? area.Right - RightMargin - size.Width
                    : area.Left + (area.Width - size.Width) / 2;
                float y = VerticalAlignment == LMMixCapSrcLabelVAlign.LMMixCapSrcLabelVAlign_Top ? area.Top + TopMargin : area.Bottom - BottomMargin - size.Height;
                if (BackgroundVisible)
                    using (var back = new SolidBrush(System.Drawing.Color.FromArgb((int)(255 * BackgroundOpacity), ColorTranslator.FromOle((int)BackgroundColor))))
                        g.FillRectangle(back, x, y, size.Width, size.Height);
                using (var brush = new SolidBrush(ColorTranslator.FromOle((int)Color)))
                    g.DrawString(text, font, brush, x, y);
            }
        }
    }

    internal class MixLabels : ILMMixCapSrcLabels
    {
        internal readonly List<MixLabel> Items = new List<MixLabel>();
        public int Count => Items.Count;
        public void AddLabel() => Items.Add(new MixLabel());
        public ILMMixCapSrcLabel GetLabel(int index) => Items[index];
    }

    internal class MixStream : ILMMixCapSrcStream
    {
        private readonly MixDevices video = new MixDevices(new MixDevice(MixCapSrc.CameraName, MixCapSrc.CameraFriendlyName));
        private readonly MixDevices audio = new MixDevices(new MixDevice(MixCapSrc.MicrophoneName, MixCapSrc.MicrophoneFriendlyName));
        private readonly MixLabels labels = new MixLabels();
        public ILMMixCapSrcDevices VideoDevices => video;
        public ILMMixCapSrcDevices AudioDevices => audio;
        public ILMMixCapSrcLabels Labels => labels;
        public bool VideoEnable { get; set; } = true;
        public void EnterSubObjectEdit() { }
        public void LeaveSubObjectEdit() { }
        /// <summary>
        /// This stub always returns null, so a caller that casts the result to a device interface
        /// such as ILMScrCap gets null, while the LEADTOOLS mixer hands back an object for the
        /// stream's selected device.
        /// </summary>
        public object GetSubObject(LMMixCapSrcStreamObj subObject) => null;
        internal bool ShowsVideo => VideoEnable && video.Selected != null;

        /// <summary>The test tone: a low level that rises and falls once a second.</summary>
        public void GetAudioLevel(out double peak, out double rms)
        {
            peak = audio.Selected == null ? 0 : 0.05 + 0.04 * Math.Sin(Environment.TickCount / 1000.0 * 2 * Math.PI);
            rms = peak * 0.7;
        }

        internal void Draw(Graphics g, Rectangle tile, double captureSeconds, MixCapSrc mixer)
        {
            // Test pattern: colour bars with a bar sweeping across once every two seconds.
            Color[] bars = { Color.White, Color.Yellow, Color.Cyan, Color.Lime, Color.Magenta, Color.Red, Color.Blue };
            for (int i = 0; i < bars.Length; i++)
                using (var brush = new SolidBrush(bars[i]))
                    g.FillRectangle(brush, tile.Left + tile.Width * i / bars.Length, tile.Top, tile.Width / bars.Length + 1, tile.Height);
            int sweep = (int)(Environment.TickCount / 2000.0 % 1 * tile.Width);
            g.FillRectangle(Brushes.Black, tile.Left + sweep, tile.Top, Math.Max(2, tile.Width / 40), tile.Height);
            GetAudioLevel(out double peak, out _);
            if (mixer.AudioDetectEnable && peak > mixer.AudioDetectThreshold)
                using (var pen = new Pen(ColorTranslator.FromOle((int)mixer.AudioDetectBorderColor), mixer.AudioDetectBorderWidth))
                    g.DrawRectangle(pen, tile.Left + 2, tile.Top + 2, tile.Width - 5, tile.Height - 5);
            foreach (var label in labels.Items) label.Draw(g, tile, captureSeconds);
        }
    }

    internal class MixCapSrc : ILMMixCapSrc
    {
        internal const string CameraName = "{6B1E3C57-5A9D-4C1E-9D4A-2F7D1C0A0001}", CameraFriendlyName = "Test Pattern Camera";
        internal const string MicrophoneName = "{6B1E3C57-5A9D-4C1E-9D4A-2F7D1C0A0002}", MicrophoneFriendlyName = "Test Tone Microphone";
        private readonly List<MixStream> streams = new List<MixStream>();
        private MixLabels labels = new MixLabels();
        public int StreamCount => streams.Count;
        public ILMMixCapSrcStream GetStream(int index) => streams[index];
        public void AddStream() => streams.Add(new MixStream());
        /// <summary>
        /// This stub only drops the streams and the frame labels. Background colour, alignment,
        /// padding, margins and the audio-detect settings keep their current values instead of
        /// returning to their defaults as the LEADTOOLS reset does.
        /// </summary>
        public void ResetToDefaults() { streams.Clear(); labels = new MixLabels(); }
        public ILMMixCapSrcLabels Labels => labels;
        public uint BackgroundColor { get; set; }
        public LMMixCapSrcAlignment Alignment { get; set; }
        public int HorizontalPadding { get; set; }
        public int VerticalPadding { get; set; }
        public int LeftMargin { get; set; }
        public int RightMargin { get; set; }
        public int TopMargin { get; set; }
        public int BottomMargin { get; set; }
        public bool AudioDetectEnable { get; set; }
        public int AudioDetectBorderWidth { get; set; }
        public double AudioDetectThreshold { get; set; }
        public uint AudioDetectBorderColor { get; set; }

        /// <summary>Draws the streams that show video side by side, stacked or in a grid, then the frame labels.</summary>
        internal void Render(Graphics g, Rectangle frame, double captureSeconds)
        {
            using (var back = new SolidBrush(ColorTranslator.FromOle((int)BackgroundColor))) g.FillRectangle(back, frame);
            var area = Rectangle.FromLTRB(frame.Left + LeftMargin, frame.Top + TopMargin, frame.Right - RightMargin, frame.Bottom - BottomMargin);
            var shown = streams.Where(s => s.ShowsVideo).ToList();
            int n = shown.Count;
            int columns = Alignment == LMMixCapSrcAlignment.LMMixCapSrcAlignment_Horizontal ? n
                : Alignment == LMMixCapSrcAlignment.LMMixCapSrcAlignment_Vertical ? 1 : (int)Math.Ceiling(Math.Sqrt(n));
            int rows = n == 0 ? 0 : (n + columns - 1) / columns;
            for (int i = 0; i < n; i++)
            {
                int w = (area.Width - (columns - 1) * HorizontalPadding) / columns, h = (area.Height - (rows - 1) * VerticalPadding) / rows;
                var tile = new Rectangle(area.Left + i % columns * (w + HorizontalPadding), area.Top + i / columns * (h + VerticalPadding), w, h);
                shown[i].Draw(g, tile, captureSeconds, this);
            }
            foreach (var label in labels.Items) label.Draw(g, frame, captureSeconds);
        }
    }
}
