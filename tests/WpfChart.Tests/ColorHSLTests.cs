/*
 * Tests that ColorHSL hue rotation wraps and that lightness changes are clamped.
 */
using Prinonia.Converters;
using Xunit;

namespace WpfChart.Tests
{
    public class ColorHSLTests
    {
        [Fact]
        public void HueRotationWrapsAndLightnessIsClamped()
        {
            var c = new ColorHSL(0.9, 0.5, 0.8);

            // Hue is in turns: 0.9 + 90/360 = 1.15, which wraps to 0.15.
            Assert.Equal(0.15, ColorHSL.RotateHue(c, 90).H, 6);
            // -390° is -1.0833 turns, and 0.9 - 1.0833 wraps to 0.8167, which is 0.9 - 30/360.
            Assert.Equal(0.9 - 30 / 360.0, ColorHSL.RotateHue(c, -390).H, 6);
            // 0.8 + 0.5 is clamped to 1.
            Assert.Equal(1.0, ColorHSL.Brighten(c, 0.5).L, 6);
            Assert.Equal(0.0, ColorHSL.Darken(c, 2).L, 6);
            // Equality compares the components.
            Assert.Equal(new ColorHSL(0.15, 0.5, 0.8), ColorHSL.RotateHue(c, 90));
        }
    }
}
