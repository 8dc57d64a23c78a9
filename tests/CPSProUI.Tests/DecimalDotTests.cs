using System.Globalization;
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
    }
}
