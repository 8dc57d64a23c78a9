/*
 * Checks how a chart is saved, reloaded and exported. The constructor builds one subject holding
 * one chart: six 30 Hz channels of 300 samples, two questions, an annotation and an interpolate
 * edit. Each test then writes that chart through a serializer and compares what comes back,
 * reading files through the fixture. xUnit creates a new instance for each test, so every test
 * starts from a freshly built fixture and chart.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CPSCore.CPS;
using CPSCore.IO.Chart;
using Prinonia.Core.IO;
using Xunit;

namespace CPSCore.Tests
{
    public sealed class ChartTests
    {
        /// <summary>
        /// Supplies the serialization, config, file system and directory that all tests share
        /// through this instance.
        /// </summary>
        private readonly Fixture _f = new Fixture();
        private readonly Subject _subject;
        private readonly Chart _chart;

        public ChartTests()
        {
            _subject = Subject.CreateNewSubject(_f.Serialization, _f.Config, "s-2");
            _subject.Save(SerializerKind.CPSpro2010);
            var start = new DateTime(2024, 5, 1, 10, 0, 0);
            // A 10 s exam matches the 300 samples per channel at 30 Hz, and the cuff pressures 60
            // and 55 are checked after loading.
            _chart = _subject.CreateNewChart("chart-1", new ChartUpdateInfo { ExamStart = start, ExamEnd = start.AddSeconds(10), ExaminerName = "Ann", BeginCuffPressure = 60, EndCuffPressure = 55 });
            // The six legacy slots (thoracic, abdominal, skin conductance, cuff, plethysmograph, activity), 10 s at 30 Hz.
            for (int slot = 1; slot <= 6; slot++)
            {
                // Each slot is offset by slot times 10 around a rounded sine of amplitude 100. For
                // example, slot 1 at i = 0 gives 1010, and at i = 16 gives 1000 + 10 + 100 = 1110.
                double[] data = Enumerable.Range(0, 300).Select(i => 1000 + slot * 10 + Math.Round(100 * Math.Sin(i / 10.0))).ToArray();
                // The last argument is the rate that is read back as Frequency 30. Slots 1 to 6
                // come back as legacy indices 0 to 5.
                _chart.AddChannel(new Channel(SignalDescriptor.FromLegacyIndex(slot), data, 1, 0, 30));
            }
            // The third time, 4 s, is the one read back as TimeAnswer.
            _chart.Questions.Add(new Question(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(4), TimeSpan.FromSeconds(20), Answer.No, "R5", QuestionType.Relevant, "Did you take the money?", null));
            _chart.Questions.Add(new Question(TimeSpan.FromSeconds(6), TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(9), TimeSpan.FromSeconds(20), Answer.Yes, "C4", QuestionType.Control, "Did you ever lie?", null));
            _chart.Annotations.Add(new Annotation(5000, 0, "CO", _chart.Version, "cough"));
            // This edit on channel 0 must come back as Interpolate from 30 to 60.
            _chart.GetChannel(0).AddEdit(Edit.CreateInterpolateEdit(30, 60));
        }

        private string ReadText(string path)
        {
            using (var reader = new StreamReader(_f.FileSystem.OpenFile(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Copies the samples into an array so Assert.Equal compares them element by element.
        /// </summary>
        private static double[] Samples(Channel c)
        {
            var data = new double[c.RawData.Count];
            c.RawData.CopyTo(data);
            return data;
        }

        [Fact]
        public void ChartIsSavedAndLoadedInXmlWithItsDigest()
        {
            _chart.GetChannel(3).SetAttribute("site", "left arm");   // written after the cuff's two pressures
            _subject.AddObject(_chart);
            // Single also requires exactly one digest-v1 entry after AddObject has stored the
            // chart.
            string digest = _chart.Metadata.Single(m => m.StartsWith("digest-v1="));

            Chart loaded = _subject.GetObjects<Chart>(SerializerKind.CPSpro2010).Single();
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, loaded.GetChannelsEnumerable().Select(c => c.LegacyIndex));
            Assert.Equal(Samples(_chart.GetChannel(2)), Samples(loaded.GetChannel(2)));
            Assert.Equal(30, loaded.GetChannel(2).Frequency);
            Assert.Equal(new[] { "R5", "C4" }, loaded.Questions.Select(q => q.Label));
            Assert.Equal("No", loaded.Questions[0].Answer.Name);
            Assert.Equal(TimeSpan.FromSeconds(4), loaded.Questions[0].TimeAnswer);
            Assert.Equal("cough", loaded.Annotations.Single().Text);
            Edit edit = loaded.GetChannel(0).GetEditsEnumerable().Single();
            Assert.Equal((EditType.Interpolate, 30, 60), (edit.Type, edit.Onset, edit.Offset));
            Assert.Equal((60, 55), (loaded.BeginCuffPressure, loaded.EndCuffPressure));

            // The stored digest is the one the loaded content gives again when written.
            Assert.Contains(digest, loaded.Metadata);
            // Writing the loaded chart again recomputes the digest, which must equal the stored
            // one.
            _f.Serialization.GetSerializer<Chart>(SerializerKind.CPSpro2010).Serialize(loaded, Path.Combine(_f.Dir, "copy.cps"));
            Assert.Equal(digest, loaded.Metadata.Single(m => m.StartsWith("digest-v1=")));
        }

        [Fact]
        public void AnAnnotationWithRichTextOnlyKeepsItThroughLoadAndSave()
        {
            const string rtf = @"{\rtf1\ansi {\b cough} twice}";
            // The annotation has rich text but null plain text. It goes through two saves,
            // AddObject and then copy.cps, while the plain CO annotation must keep its text.
            _chart.Annotations.Add(new Annotation(7000, 0, "XX", _chart.Version, null, rtf));
            _subject.AddObject(_chart);

            Chart loaded = _subject.GetObjects<Chart>(SerializerKind.CPSpro2010).Single();
            var serializer = _f.Serialization.GetSerializer<Chart>(SerializerKind.CPSpro2010);
            serializer.Serialize(loaded, Path.Combine(_f.Dir, "copy.cps"));
            Chart reloaded = serializer.Deserialize(Path.Combine(_f.Dir, "copy.cps"));

            Assert.Equal(rtf, reloaded.Annotations.Single(a => a.Label == "XX").Rtf);
            Assert.Equal("cough", reloaded.Annotations.Single(a => a.Label == "CO").Text);
        }

        [Fact]
        public void DacaExportWritesEveryChannelAndEventAndReadsBack()
        {
            string path = Path.Combine(_f.Dir, "export", "D#-s-2-X.01A");
            // The answer mark nearest the start is a yes; a question answered with neither yes nor no has no mark of its own.
            _chart.Questions.Insert(1, new Question(TimeSpan.FromSeconds(3.2), TimeSpan.FromSeconds(3.5), TimeSpan.FromSeconds(3.7), TimeSpan.FromSeconds(20), Answer.Yes, "C2", QuestionType.Control, "Is it Monday?", null));
            _chart.Questions.Add(new Question(TimeSpan.FromSeconds(9.2), TimeSpan.FromSeconds(9.6), TimeSpan.FromSeconds(9.8), TimeSpan.FromSeconds(20), Answer.None, "R7", QuestionType.Relevant, "Did you?", null));
            _chart.Annotations.Add(new Annotation(7000, 0, "XX", _chart.Version, ""));
            _f.Serialization.GetSerializer<Chart>(SerializerKind.DACA).Serialize(_chart, path);

            string[] lines = ReadText(path).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The export has 600 rows for the 10 s chart, twice the 300 samples each channel
            // holds.
            Assert.Contains("Number of samples: 600", lines);
            Assert.Contains("Sample     Time    Label    UPneumo    LPneumo       EDA1    Cardio1      Move1       PPG1", lines);
            Assert.Contains(lines, l => l.StartsWith("01") && l.Contains("R_R5") && l.Contains("Did you take the money?"));
            string[] rows = lines.SkipWhile(l => !l.StartsWith("Sample     Time")).Skip(1).Where(l => l.Length > 0).ToArray();
            Assert.Equal(600, rows.Length);
            Assert.DoesNotContain(rows, r => r.Contains("-9.0"));   // -9.9 fills a column with no channel

            Chart imported = _f.Serialization.GetSerializer<Chart>(SerializerKind.DACA).Deserialize(path);
            // The header lists Move1 before PPG1, so activity (index 5) is imported ahead of the
            // plethysmograph (index 4).
            Assert.Equal(new[] { 0, 1, 2, 3, 5, 4 }, imported.GetChannelsEnumerable().Select(c => c.LegacyIndex));   // in column order
            // R7, whose answer is None, is read back as Relevant/No.
            Assert.Equal(new[] { "Relevant/No", "Control/Yes", "Control/Yes", "Relevant/No" }, imported.Questions.Select(q => q.Type.Name + "/" + q.Answer.Name));
            // XX has empty text but is still exported and read back.
            Assert.Equal(new[] { "CO", "XX" }, imported.Annotations.Select(a => a.Label));
            // 10 s at 10 Hz gives 100 intervals, and counting both ends gives 101 samples.
            Assert.Equal(101, imported.GetChannel(0).RawData.Count);   // 10 s at 10 Hz, both ends included
        }

        [Fact]
        public void LlmExportWritesTheChartAsText()
        {
            var stream = new MemoryStream();
            // Writes to memory only, so no file is involved.
            new LlmSerializer(_f.Serialization, _f.Config).SerializeToStream(_chart, stream);

            // UTF8.GetString keeps a leading byte order mark as a character, so it is trimmed
            // before the first line is compared.
            string[] lines = Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Assert.Equal("Instrument: Prinonia CPS", lines[0]);
            Assert.Contains("Number of channels: 6", lines);
            // The channels were recorded at 30 Hz, yet PPG1 is reported at 60 Hz, which fits the
            // 600 rows over 10 s checked below.
            Assert.Contains("Sample Rate (Hz)- PPG1: 60", lines);
            Assert.Contains(lines, l => l.Contains("C_C4") && l.Contains("Did you ever lie?"));
            string[] rows = lines.SkipWhile(l => !l.StartsWith("Sample     Time")).Skip(1).Where(l => l.Length > 0).ToArray();
            Assert.Equal(600, rows.Length);
            Assert.DoesNotContain(rows, r => r.Contains("-9.0"));
        }
    }
}
