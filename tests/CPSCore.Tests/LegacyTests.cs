/*
 * Exercises the legacy serializers for subjects and charts through the fixture's file system. One
 * test writes a fixed-width .BIO record by hand and reads it back. The others write with the
 * legacy Chart or Subject serializer and read the result back. Each test builds its own subject
 * and file under the fixture directory, so no test depends on another. The chart tests also show
 * which channels survive the legacy format and how an older version number changes clip behaviour.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CPSCore.CPS;
using Prinonia.Core.IO;
using Xunit;

namespace CPSCore.Tests
{
    public sealed class LegacyTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, so every test starts from a fresh fixture.
        /// </summary>
        private readonly Fixture _f = new Fixture();

        /// <summary>
        /// Left-aligns a value in a fixed-width field. PadRight never cuts a longer value, so each
        /// test value must fit its width or every later field shifts.
        /// </summary>
        private static string Field(string value, int width) => value.PadRight(width);

        [Fact]
        public void LegacyBioFileIsReadIntoASubject()
        {
            // The fixed-width .BIO record, field by field in the order the legacy serializer reads it.
            string newline = "\r\n";
            // The record mixes fixed-width text fields, six 256-wide text blocks each on its own
            // line, and right-aligned 5-wide numbers; one width error moves every field after it.
            var bio = new StringBuilder();
            // " 3.05" is read as major 3 and minor 5, which the Version assertion checks; the id
            // field follows after one space.
            bio.Append(" 3.05").Append(' ').Append(Field("L-7", 32));
            bio.Append(Field("SMITH", 14)).Append(Field("JOHN", 14)).Append(Field("", 14));
            bio.Append(Field("High school", 24)).Append(Field("", 24)).Append(Field("US", 24));
            // The nine digits and the slash-separated date come back reformatted with dashes, as
            // the SSN and birth date assertions show.
            bio.Append(Field("123456789", 14)).Append(Field("1975/03/09", 14));
            // Only the first block is filled. Blank blocks produce no data section, which is why
            // drugs is null while health holds a single item.
            foreach (string text in new[] { "Asthma", "", "", "", "", "" })
                bio.Append(newline).Append(Field(text, 256));
            bio.Append(newline).Append("   49").Append("    1").Append(Field("", 15));
            // Six 5-wide numbers, year first down to seconds, become the Created timestamp.
            foreach (int part in new[] { 2003, 6, 15, 9, 30, 0 })
                bio.Append(part.ToString().PadLeft(5));
            bio.Append(Field("1 Main Street", 256)).Append(newline).Append(Field("Referred by court", 256)).Append(newline);
            string path = Path.Combine(_f.Dir, "legacy", "L-7", "L-7.BIO");
            _f.FileSystem.CreateDirectory(Path.GetDirectoryName(path));
            // Written as ASCII to match the encoding passed to Deserialize.
            _f.FileSystem.SetFileContents(path, Encoding.ASCII.GetBytes(bio.ToString()));

            Subject subject = _f.Serialization.GetSerializer<Subject>(SerializerKind.Legacy).Deserialize(path, Encoding.ASCII);

            Assert.Equal("L-7", subject.Id);
            Assert.Equal(new Version(3, 5), subject.Version);
            Assert.Equal("SMITH", subject.GetInformationItemValue("lastname"));
            Assert.Equal("High school", subject.GetInformationItemValue("educations.education"));
            Assert.Equal("123-45-6789", subject.GetInformationItemValue("ssn"));
            Assert.Equal("1975-03-09", subject.GetInformationItemValue("dateofbirth"));
            Assert.Equal("Male", subject.GetInformationItemValue("sex"));
            Assert.Equal(new DateTime(2003, 6, 15, 9, 30, 0), subject.Created);
            Assert.Equal("Asthma", subject.GetDataSection("health").Items.Single().TextItems.Single().Value);
            Assert.Equal("Referred by court", subject.GetDataSection("other").Items.Single().TextItems.Single().Value);
            Assert.Null(subject.GetDataSection("drugs"));
        }

        [Fact]
        public void LegacyChartKeepsItsSlotsAndQuestions()
        {
            Subject subject = Subject.CreateNewSubject(_f.Serialization, _f.Config, "l-8");
            Chart chart = subject.CreateNewChart("c1", new ChartUpdateInfo { ExamStart = new DateTime(2003, 6, 15, 9, 30, 0) });
            // The first channel has legacy slot 4. The second has no legacy slot, so only one
            // channel comes back from the file.
            chart.AddChannel(new Channel(SignalDescriptor.FromLegacyIndex(4), new double[] { 10, -20, 30 }, 1, 0, 30));
            chart.AddChannel(new Channel(SignalDescriptor.FromLegacyIndex(9), new double[] { 1, 2, 3 }, 1, 0, 30));
            // The answer time is the third span, 3 s, which the tuple assertion reads back.
            chart.Questions.Add(new Question(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(20), Answer.Yes, "R5", QuestionType.Relevant, "Did you?", null));
            string path = Path.Combine(_f.Dir, "legacy", "L-8.C01");
            var legacy = _f.Serialization.GetSerializer<Chart>(SerializerKind.Legacy);

            legacy.Serialize(chart, path);
            Chart read = legacy.Deserialize(path, Encoding.ASCII);

            Channel cuff = read.GetChannelsEnumerable().Single();   // the voice channel has no legacy slot
            // Legacy slots are one-based while LegacyIndex is zero-based, so slot 4 reads back as
            // 3.
            Assert.Equal(3, cuff.LegacyIndex);
            Assert.Equal(new[] { 10.0, -20, 30 }, cuff.RawData.ToArray());
            Question q = read.Questions.Single();
            // Type and answer are compared by name because the read question holds newly built
            // instances.
            Assert.Equal(("R5", "Relevant", "Yes", "Did you?", 3.0), (q.Label, q.Type.Name, q.Answer.Name, q.Text, q.TimeAnswer.TotalSeconds));
            Assert.Equal(chart.ExamStart, read.ExamStart);
        }

        [Fact]
        public void ClipOnAnOldChartCapsOnlyThePeaks()
        {
            Subject subject = Subject.CreateNewSubject(_f.Serialization, _f.Config, "l-9");
            Chart chart = subject.CreateNewChart("c1", new ChartUpdateInfo { ExamStart = new DateTime(2003, 6, 15, 9, 30, 0) });
            chart.AddChannel(new Channel(SignalDescriptor.FromLegacyIndex(1), new double[] { 10, -20, 30 }, 1, 0, 30));
            string path = Path.Combine(_f.Dir, "legacy", "L-9.C01");
            var legacy = _f.Serialization.GetSerializer<Chart>(SerializerKind.Legacy);
            // A current-version chart is written first; its header is then overwritten in place.
            legacy.Serialize(chart, path);
            // A chart written before version 6 keeps clip levels in data units.
            using (Stream file = _f.FileSystem.OpenFile(path, FileMode.Open, FileAccess.Write, FileShare.None))
                file.Write(Encoding.ASCII.GetBytes(" 5.00"), 0, 5);
            // With " 5.00" over the first five bytes and the data untouched, the file now reads as
            // a chart from before version 6.
            Channel channel = legacy.Deserialize(path, Encoding.ASCII).GetChannelsEnumerable().Single();

            // A clip level of 15 in data units caps 30 to 15 and leaves -20, since only values
            // above the level are cut.
            channel.AddEdit(Edit.CreateClipEdit(15));
            // Data reflects the clip only once the Edits filter is selected.
            channel.FilterMask = DataFilterType.Edits;

            Assert.Equal(new[] { 10.0, -20, 15 }, channel.Data.ToArray());
        }

        [Fact]
        public void LegacyBioKeepsTheBirthDateInADotCulture()
        {
            Subject subject = Subject.CreateNewSubject(_f.Serialization, _f.Config, "l-10");
            subject.CreateInformationItem("dateofbirth", "date", "1975-03-09", false);
            string path = Path.Combine(_f.Dir, "legacy", "l-10", "l-10.BIO");
            var legacy = _f.Serialization.GetSerializer<Subject>(SerializerKind.Legacy);
            // The culture is saved and restored in finally, so a failing write cannot leave German
            // formatting on the test thread.
            var culture = CultureInfo.CurrentCulture;
            // de-DE formats dates and numbers unlike the invariant culture, so a write that
            // followed the current culture would not read back the same date.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { legacy.Serialize(subject, path); }
            finally { CultureInfo.CurrentCulture = culture; }

            // Read after the culture is restored; the stored date must round-trip unchanged.
            Assert.Equal("1975-03-09", legacy.Deserialize(path, Encoding.ASCII).GetInformationItemValue("dateofbirth"));
        }
    }
}
