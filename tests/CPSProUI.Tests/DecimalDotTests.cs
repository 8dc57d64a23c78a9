using System.Globalization;
using System.IO;
using System.Text;
using CPSProUI.QuestionEditor.Model;
using Prinonia.AudioRecording;
using Xunit;

namespace CPSProUI.Tests
{
    /// <summary>Numbers written with a dot read the same on a machine whose culture uses the dot to group thousands.</summary>
    public sealed class DecimalDotTests
    {
        private static void InGerman(System.Action action)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try { action(); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        [Fact]
        public void CodecFormatRateAndChannelsParse() => InGerman(() =>
        {
            var codec = new AudioRecordingCodecInfo("Windows Media Audio 10 Professional", "44.1 kHz, 5.1 channel 24 bit VBR");

            Assert.Equal(44, codec.KHz);
            Assert.Equal(6, codec.Channels);
        });

        private static Stream QuestionList(string version) => new MemoryStream(Encoding.UTF8.GetBytes(
            "<QuestionsList Version=\"" + version + "\"><Name>Old</Name></QuestionsList>"));

        /// <summary>The writer puts the version in the current culture, so old lists carry "1.0" or "1,0" and new ones "1.2" or "1,2".</summary>
        [Theory]
        [InlineData("1.0", true)]
        [InlineData("1,0", true)]
        [InlineData("1.2", false)]
        [InlineData("1,2", false)]
        public void QuestionListVersionReads(string version, bool old) => InGerman(() =>
            Assert.Equal(old, QuestionListProvider.NeedsToBeUpdated(QuestionList(version))));
    }
}
