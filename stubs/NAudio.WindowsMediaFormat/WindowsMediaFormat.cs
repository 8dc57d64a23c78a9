// Stand-in for NAudio.WindowsMediaFormat, the wrapper around the Windows Media Format SDK that
// writes and reads .wma audio. It has only the members the program calls. It does not encode WMA:
// it writes PCM in a RIFF/WAVE file that also carries the Windows Media attributes (a "wmat" chunk
// of name/value lines), and it reads those files back (attributes, duration) and edits their
// attributes in place.
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace NAudio.WindowsMediaFormat
{
    public enum WMT_ATTR_DATATYPE
    {
        WMT_TYPE_STRING = 1,
    }

    public class WM_Attr
    {
        public WM_Attr(string name, WMT_ATTR_DATATYPE dataType, object value)
        {
            Name = name;
            DataType = dataType;
            Value = value;
        }

        public string Name { get; }
        public WMT_ATTR_DATATYPE DataType { get; }
        public object Value { get; }
    }

    public static class MediaTypes
    {
        public static readonly Guid WMMEDIATYPE_Audio = new Guid("73647561-0000-0010-8000-00AA00389B71");
    }

    public interface IWMProfile
    {
    }

    public interface IWMHeaderInfo
    {
    }

    public interface IWMMetadataEditor
    {
        void Open(string fileName);
        void Flush();
        void Close();
    }

    /// <summary>The one codec of this stand-in: 16-bit PCM.</summary>
    public class Codec
    {
        private Codec(string name) { Name = name; }

        public string Name { get; }

        /// <summary>
        /// Always the single PCM codec for audio and none for other types, where NAudio lists the
        /// codecs installed for that media type.
        /// </summary>
        public static Codec[] GetCodecs(Guid mediaType)
        {
            return mediaType == MediaTypes.WMMEDIATYPE_Audio ? new[] { new Codec("PCM") } : new Codec[0];
        }
    }

    /// <summary>A sample rate of the PCM codec, described as the Windows Media SDK does.</summary>
    public class CodecFormat
    {
        private static readonly int[] Rates = { 8000, 11025, 16000, 22050, 44100 };

        private CodecFormat(int sampleRate)
        {
            SampleRate = sampleRate;
            Description = string.Format("{0} kHz, {1} kbps, mono CBR", sampleRate / 1000, sampleRate * 16 / 1000);
        }

        public int SampleRate { get; }
        public string Description { get; }

        /// <summary>
        /// The codec argument is ignored: every codec gives the same five rates, where NAudio asks
        /// for the formats of the given codec.
        /// </summary>
        public static CodecFormat[] GetMediaFormats(Codec codec)
        {
            return Rates.Select(r => new CodecFormat(r)).ToArray();
        }

        public IWMProfile GetProfile()
        {
            return new Profile(this);
        }

        private class Profile : IWMProfile
        {
            public Profile(CodecFormat format) { Format = format; }
            public CodecFormat Format { get; }
        }
    }

    /// <summary>RIFF layout shared by the writer, the reader and the editor.</summary>
    internal static class WmaFile
    {
        internal static void WriteAttributes(BinaryWriter w, IDictionary<string, string> attributes)
        {
            var text = Encoding.UTF8.GetBytes(string.Concat(attributes.Select(a => a.Key + "\t" + (a.Value ?? "").Replace("\n", " ") + "\n")));
            w.Write(Encoding.ASCII.GetBytes("wmat"));
            w.Write(text.Length);
            w.Write(text);
            if (text.Length % 2 == 1) w.Write((byte)0);
        }

        internal static void WriteFormat(BinaryWriter w, WaveFormat f)
        {
            w.Write(Encoding.ASCII.GetBytes("fmt "));
            w.Write(16);
            w.Write((short)WaveFormatEncoding.Pcm);
            w.Write((short)f.Channels);
            w.Write(f.SampleRate);
            w.Write(f.AverageBytesPerSecond);
            w.Write((short)f.BlockAlign);
            w.Write((short)f.BitsPerSample);
        }

        /// <summary>Reads the chunks: attributes, the byte rate and the PCM data.</summary>
        internal static void Read(string fileName, out Dictionary<string, string> attributes, out byte[] format, out byte[] data)
        {
            attributes = new Dictionary<string, string>();
            format = null;
            data = new byte[0];
            using (var r = new BinaryReader(File.OpenRead(fileName)))
            {
                if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "RIFF") throw new InvalidDataException(fileName + " is not a recording of this program");
                r.ReadInt32();
                r.ReadBytes(4);
                while (r.BaseStream.Position + 8 <= r.BaseStream.Length)
                {
                    string id = Encoding.ASCII.GetString(r.ReadBytes(4));
                    int size = r.ReadInt32();
                    byte[] body = r.ReadBytes(size);
                    if (size % 2 == 1 && r.BaseStream.Position < r.BaseStream.Length) r.ReadByte();
                    if (id == "fmt ") format = body;
                    else if (id == "data") data = body;
                    else if (id == "wmat")
                        foreach (var line in Encoding.UTF8.GetString(body).Split('\n').Where(l => l.Contains('\t')))
                            attributes[line.Substring(0, line.IndexOf('\t'))] = line.Substring(line.IndexOf('\t') + 1);
                }
            }
        }
    }

    /// <summary>Writes captured audio with its attributes; the sizes are completed on Dispose.</summary>
    public class WmaWriter : IDisposable
    {
        private readonly Stream m_stream;
        private readonly BinaryWriter m_writer;
        private readonly long m_dataSizePosition;
        private int m_dataLength;

        public WmaWriter(Stream output, WaveFormat inputFormat, IWMProfile profile, WM_Attr[] attributes)
        {
            m_stream = output;
            m_writer = new BinaryWriter(output, Encoding.ASCII, true);
            m_writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            m_writer.Write(0);
            m_writer.Write(Encoding.ASCII.GetBytes("WAVE"));
            WmaFile.WriteFormat(m_writer, inputFormat);
            var attrs = new Dictionary<string, string>();
            foreach (var a in attributes ?? new WM_Attr[0]) attrs[a.Name] = Convert.ToString(a.Value);
            WmaFile.WriteAttributes(m_writer, attrs);
            m_writer.Write(Encoding.ASCII.GetBytes("data"));
            m_dataSizePosition = output.Position;
            m_writer.Write(0);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            m_writer.Write(buffer, offset, count);
            m_dataLength += count;
        }

        public void Dispose()
        {
            if (m_dataLength % 2 == 1) m_writer.Write((byte)0);
            long end = m_stream.Position;
            m_stream.Position = m_dataSizePosition;
            m_writer.Write(m_dataLength);
            m_stream.Position = 4;
            m_writer.Write((int)(end - 8));
            m_stream.Position = end;
            m_writer.Flush();
            m_writer.Dispose();
        }
    }

    /// <summary>Reads a recording's attributes and length.</summary>
    public class WmaStream : IDisposable
    {
        private readonly Dictionary<string, string> m_attributes;

        public WmaStream(string fileName)
        {
            WmaFile.Read(fileName, out m_attributes, out byte[] format, out byte[] data);
            int bytesPerSecond = format != null && format.Length >= 12 ? BitConverter.ToInt32(format, 8) : 0;
            Duration = bytesPerSecond > 0 ? TimeSpan.FromSeconds((double)data.Length / bytesPerSecond) : TimeSpan.Zero;
        }

        public string this[string attributeName] => m_attributes.TryGetValue(attributeName, out string v) ? v : null;

        public TimeSpan Duration { get; }

        /// <summary>
        /// Empty body: the constructor already read the whole file and closed it.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public static class WM
    {
        public static IWMMetadataEditor CreateEditor()
        {
            return new MetadataEditor();
        }
    }

    /// <summary>Changes the attributes of a recording; Flush writes the file again.</summary>
    public class WMHeaderInfo
    {
        private readonly MetadataEditor m_editor;

        public WMHeaderInfo(IWMHeaderInfo headerInfo)
        {
            // Only an editor from WM.CreateEditor works here; any other header object throws
            // InvalidCastException.
            m_editor = (MetadataEditor)headerInfo;
        }

        public void SetAttribute(WM_Attr attribute)
        {
            m_editor.Attributes[attribute.Name] = Convert.ToString(attribute.Value);
        }
    }

    internal class MetadataEditor : IWMMetadataEditor, IWMHeaderInfo
    {
        private string m_fileName;
        private byte[] m_format;
        private byte[] m_data;

        internal Dictionary<string, string> Attributes { get; private set; }

        public void Open(string fileName)
        {
            WmaFile.Read(fileName, out Dictionary<string, string> attributes, out m_format, out m_data);
            Attributes = attributes;
            m_fileName = fileName;
        }

        public void Flush()
        {
            if (m_fileName == null) return;
            using (var w = new BinaryWriter(File.Create(m_fileName)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF"));
                w.Write(0);
                w.Write(Encoding.ASCII.GetBytes("WAVE"));
                w.Write(Encoding.ASCII.GetBytes("fmt "));
                w.Write(m_format.Length);
                w.Write(m_format);
                WmaFile.WriteAttributes(w, Attributes);
                w.Write(Encoding.ASCII.GetBytes("data"));
                w.Write(m_data.Length);
                w.Write(m_data);
                if (m_data.Length % 2 == 1) w.Write((byte)0);
                w.Seek(4, SeekOrigin.Begin);
                w.Write((int)(w.BaseStream.Length - 8));
            }
        }

        public void Close()
        {
            m_fileName = null;
        }
    }
}
