using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;

namespace CPSCore.IO.Chart
{
    using Chart = CPSCore.CPS.Chart;

    /// <summary>
    /// Legacy chart files (&lt;subject id&gt;.Cnn beside the .BIO file), fixed-width fields like the legacy
    /// subject record: version (5) and a separator byte, exam start "yyyy/MM/dd HH:mm:ss" (19), channel
    /// count (5), question count (5), CR LF; per channel its legacy label (5, e.g. "TR"), frequency in Hz
    /// (10), sample count (10), CR LF and the samples as little-endian Int32; per question onset, offset
    /// and answer time in ms (10 each), answer (5, 1 = Yes), type code (5), label (10), text (256), CR LF.
    /// Only channels with a legacy slot 1 to 6 are written.
    /// </summary>
    public class LegacySerializer : Serializer<Chart>
    {
        public LegacySerializer(ISerialization serialization, IReadOnlyConfig config) : base(serialization, config)
        {
        }

        /// <summary>
        /// Always false, as for the other legacy serializers: legacy files are never picked by sniffing.
        /// </summary>
        public override bool CanDeserialize(byte[] evidence)
        {
            return false;
        }

        protected override Chart Deserialize(Stream inputStream, Encoding encoding)
        {
            using (BinaryReader re = new BinaryReader(inputStream))
            {
                Func<int, string> field = n => encoding.GetString(re.ReadBytes(n)).Trim();
                decimal version = decimal.Parse(field(5), CultureInfo.InvariantCulture);
                re.ReadByte();
                DateTime examStart = DateTime.ParseExact(field(19), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                int channels = int.Parse(field(5));
                int questions = int.Parse(field(5));
                re.ReadBytes(2);

                Chart chart = new Chart(new ChartUpdateInfo { ExamStart = examStart, ExamEnd = examStart, Instrument = InstrumentType.Unknown });
                chart.Version = version;
                // The file is named after its subject ("<subject id>.Cnn"), as the chart's container.
                chart.ConfigureSerialization(GetSerialization(), Config, Path.GetFileNameWithoutExtension(FilePath));
                chart.SetCreated(examStart);
                for (int i = 0; i < channels; i++)
                {
                    SignalDescriptor descriptor = SignalDescriptor.FromLegacyLabel(field(5));
                    double frequency = double.Parse(field(10), CultureInfo.InvariantCulture);
                    double[] data = new double[int.Parse(field(10))];
                    re.ReadBytes(2);
                    for (int j = 0; j < data.Length; j++)
                        data[j] = re.ReadInt32();
                    re.ReadBytes(2);
                    Channel channel = new Channel(descriptor, frequency);
                    channel.SetData(data, frequency);
                    chart.AddChannel(channel);
                }
                for (int i = 0; i < questions; i++)
                {
                    TimeSpan onset = TimeSpan.FromMilliseconds(int.Parse(field(10)));
                    TimeSpan offset = TimeSpan.FromMilliseconds(int.Parse(field(10)));
                    TimeSpan answered = TimeSpan.FromMilliseconds(int.Parse(field(10)));
                    Answer answer = Answer.FromLegacyInt(int.Parse(field(5)));
                    QuestionType type = QuestionType.FromString(field(5));
                    string label = field(10);
                    string text = field(256);
                    re.ReadBytes(2);
                    chart.Questions.Add(new Question(onset, offset, answered, Question.GetDefaultInterval(Config), answer, label, type, text, null));
                }
                return chart;
            }
        }

        protected override void Serialize(Chart chart, Stream stream)
        {
            List<Channel> channels = new List<Channel>();
            foreach (Channel c in chart.GetChannelsEnumerable())
                if (SignalDescriptor.HasCPSMoniker(c.SignalDescriptor) && c.SignalDescriptor.HasLegacyIndex() && c.SignalDescriptor.ToLegacyIndex() <= 6)
                    channels.Add(c);

            BinaryWriter wr = new BinaryWriter(stream, Encoding.UTF8);
            // Each text field is padded and cut to its width in bytes, as in the legacy subject record.
            Action<object, int> field = (value, n) => wr.Write(Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture).PadRight(n)), 0, n);
            byte[] newline = new byte[] { 0x0D, 0x0A };
            field(chart.Version.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(5), 5);
            wr.Write((byte)0x20);
            field(chart.ExamStart.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture), 19);
            field(channels.Count, 5);
            field(chart.Questions.Count, 5);
            wr.Write(newline);
            foreach (Channel c in channels)
            {
                double[] data = new double[c.RawData.Count];
                c.RawData.CopyTo(data);
                field(c.SignalDescriptor.ToLegacyLabel(), 5);
                field(c.Frequency, 10);
                field(data.Length, 10);
                wr.Write(newline);
                foreach (double value in data)
                    wr.Write((int)Math.Round(value));
                wr.Write(newline);
            }
            foreach (Question q in chart.Questions)
            {
                field((int)q.TimeOnset.TotalMilliseconds, 10);
                field((int)q.TimeOffset.TotalMilliseconds, 10);
                field((int)q.TimeAnswer.TotalMilliseconds, 10);
                field(q.Answer == Answer.Yes ? 1 : 0, 5);
                field(q.Type.Value, 5);
                field(q.Label, 10);
                field((q.Text ?? string.Empty).Replace("\r", " ").Replace("\n", " "), 256);
                wr.Write(newline);
            }
            wr.Flush();
        }

        /// <summary>
        /// "." means the files lie straight in the subject folder, as the legacy subject files do.
        /// </summary>
        public override string GetSerializationDirectoryName()
        {
            return ".";
        }

        public override string GetFileExtension()
        {
            return "C01";
        }
    }
}
