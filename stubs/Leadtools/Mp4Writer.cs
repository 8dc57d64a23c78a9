// Part of the LEADTOOLS Multimedia stand-in: writes the captured frames as an ISO base media (MP4) file with one
// motion-JPEG video track ('mp4v' sample entry, object type 0x6C). Frames go into 'mdat' as they come; 'moov' with
// the sample tables is written when capture stops. Times are milliseconds of the capture clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Leadtools.Multimedia
{
    internal class Mp4Writer
    {
        private readonly Stream file;
        private readonly int width, height;
        private readonly long mdatStart;
        private readonly List<long> offsets = new List<long>();
        private readonly List<int> sizes = new List<int>();
        private readonly List<long> times = new List<long>();

        public Mp4Writer(Stream file, int width, int height)
        {
            this.file = file; this.width = width; this.height = height;
            Write(Box("ftyp", Ascii("isom"), Be(512), Ascii("isom"), Ascii("iso2"), Ascii("mp41")));
            mdatStart = file.Position;
            Write(Be(1), Ascii("mdat"), Be64(16)); // 64-bit size, patched by Finish
        }

        public void AddFrame(byte[] jpeg, TimeSpan time)
        {
            offsets.Add(file.Position);
            sizes.Add(jpeg.Length);
            times.Add((long)time.TotalMilliseconds);
            Write(jpeg);
            file.Flush();
        }

        public void Finish(TimeSpan end)
        {
            long endPosition = file.Position;
            file.Position = mdatStart + 8;
            Write(Be64(endPosition - mdatStart));
            file.Position = endPosition;

            long total = Math.Max((long)end.TotalMilliseconds, times.Count == 0 ? 0 : times.Last() + 1);
            var durations = times.Select((t, i) => (i + 1 < times.Count ? times[i + 1] : total) - t).ToList();
            var stts = new List<byte[]>();
            for (int i = 0; i < durations.Count;)
            {
                int run = 1;
                while (i + run < durations.Count && durations[i + run] == durations[i]) run++;
                stts.Add(Cat(Be(run), Be((int)Math.Max(1, durations[i]))));
                i += run;
            }
            byte[] matrix = Cat(Be(0x10000), Be(0), Be(0), Be(0), Be(0x10000), Be(0), Be(0), Be(0), Be(0x40000000));
            byte[] esDescriptor = Cat(new byte[] { 3, 21, 0, 1, 0 }, new byte[] { 4, 13, 0x6C, 0x11, 0, 0, 0 }, Be(0), Be(0), new byte[] { 6, 1, 2 });
            byte[] sampleEntry = Box("mp4v", new byte[6], Be16(1), new byte[16], Be16(width), Be16(height), Be(0x480000), Be(0x480000),
                Be(0), Be16(1), new byte[32], Be16(0x18), Be16(-1), Box("esds", Be(0), esDescriptor));
            byte[] stbl = Box("stbl",
                Box("stsd", Be(0), Be(1), sampleEntry),
                Box("stts", Be(0), Be(stts.Count), Cat(stts.ToArray())),
                Box("stsc", Be(0), Be(1), Be(1), Be(1), Be(1)),
                Box("stsz", Be(0), Be(0), Be(sizes.Count), Cat(sizes.Select(Be).ToArray())),
                Box("co64", Be(0), Be(offsets.Count), Cat(offsets.Select(Be64).ToArray())));
            byte[] minf = Box("minf", Box("vmhd", Be(1), new byte[8]),
                Box("dinf", Box("dref", Be(0), Be(1), Box("url ", Be(1)))), stbl);
            byte[] mdia = Box("mdia", Box("mdhd", Be(0), Be(0), Be(0), Be(1000), Be((int)total), Be16(0x55C4), Be16(0)),
                Box("hdlr", Be(0), Be(0), Ascii("vide"), new byte[12], Ascii("VideoHandler\0")), minf);
            byte[] trak = Box("trak", Box("tkhd", Be(3), Be(0), Be(0), Be(1), Be(0), Be((int)total), new byte[8], Be16(0), Be16(0),
                Be16(0), Be16(0), matrix, Be(width << 16), Be(height << 16)), mdia);
            Write(Box("moov", Box("mvhd", Be(0), Be(0), Be(0), Be(1000), Be((int)total), Be(0x10000), Be16(0x100), new byte[10],
                matrix, new byte[24], Be(2)), trak));
            file.Dispose();
        }

        private void Write(params byte[][] parts) { foreach (var p in parts) file.Write(p, 0, p.Length); }
        private static byte[] Box(string type, params byte[][] parts) { var body = Cat(parts); return Cat(Be(body.Length + 8), Ascii(type), body); }
        private static byte[] Cat(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
        private static byte[] Ascii(string s) => Encoding.ASCII.GetBytes(s);
        private static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        private static byte[] Be16(int v) => new[] { (byte)(v >> 8), (byte)v };
        private static byte[] Be64(long v) => Cat(Be((int)(v >> 32)), Be((int)v));
    }
}
