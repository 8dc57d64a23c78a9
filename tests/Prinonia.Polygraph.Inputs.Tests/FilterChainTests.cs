using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Prinonia.Polygraph.Inputs.Tests
{
    /// <summary>
    /// The chains the chart recorder builds on a physical channel (a RootInputSource), fed with
    /// signals made here and checked against values worked out by hand.
    /// </summary>
    public class FilterChainTests
    {
        private static List<double> Feed(RootInputSource root, InputSource tail, IEnumerable<double> input)
        {
            var output = new List<double>();
            tail.Tracer += (stage, valueIn, valueOut) => output.Add(valueOut);
            foreach (var x in input) root.ExternalAddDataPoint(x);
            return output;
        }

        private static void AssertClose(double[] expected, IList<double> actual, double tolerance = 1e-9)
        {
            Assert.Equal(expected.Length, actual.Count);
            for (var i = 0; i < expected.Length; i++) Assert.InRange(actual[i], expected[i] - tolerance, expected[i] + tolerance);
        }

        [Fact]
        public void Low_pass_step_response()
        {
            var phy = new RootInputSource();
            var lpf = new EliteLowPassFilter(phy, EliteLowPassFilter.Corner.Hz5);
            double g = 557.9732922, b0 = -0.8838983287, b1 = 1.8767295268;

            var y = Feed(phy, lpf, new double[] { 0, 0, 0, 1, 1, 1 });

            // y = (x0 + 2 x1 + x2) / g + b0 y0 + b1 y1; the first three samples pass through
            double y3 = 1 / g, y4 = 3 / g + b1 * y3, y5 = 4 / g + b0 * y3 + b1 * y4;
            AssertClose(new[] { 0, 0, 0, y3, y4, y5 }, y);
        }

        [Fact]
        public void High_pass_step_response_and_constant_rejection()
        {
            var phy = new RootInputSource();
            var hpf = new EliteHiPassFilter(phy, EliteHiPassFilter.Corner.Hz1);
            double g = 1.0124178130, b1 = 1.9753185472;

            var y = Feed(phy, hpf, new double[] { 0, 0, 0, 1, 1 });

            // y = (x0 - 2 x1 + x2) / g + b0 y0 + b1 y1
            AssertClose(new[] { 0, 0, 0, 1 / g, (1 - 2) / g + b1 * (1 / g) }, y);

            // the CPSpro high-pass: a level held from the first sample gives x/g - x, then decays
            var phy2 = new RootInputSource();
            var y2 = Feed(phy2, new HighPassFilter(HighPassFilter.Type.TwoPole_46Hz_1Fc, phy2, 0), new double[] { 5, 5 });
            double g2 = 1.101413674, c0 = -0.8243441859, c1 = 1.8073521457, first = 5 / g2 - 5;
            AssertClose(new[] { first, 5 - 10 / g2 + 5 / g2 + c1 * first }, y2);
        }

        [Fact]
        public void Gain_stages_of_the_pressure_display()
        {
            // GainFilter(0, .01) -> high-pass -> GainFilter(0, 20000): while the high-pass still
            // passes its first samples through, the display shows 200 x
            var phy = new RootInputSource();
            var display = new GainFilter(0, 20000, new EliteHiPassFilter(new GainFilter(0, .01, phy), EliteHiPassFilter.Corner.Hz1));
            AssertClose(new[] { 200.0, 400.0, -600.0 }, Feed(phy, display, new[] { 1.0, 2.0, -3.0 }), 1e-9);

            // the EDA gain: offset = -average * gain (average 2, gain 100)
            var phy2 = new RootInputSource();
            AssertClose(new[] { 0.0, 50.0 }, Feed(phy2, new GainFilter(-200, 100, phy2), new[] { 2.0, 2.5 }));
        }

        [Fact]
        public void Blood_pressure_and_pulse_of_a_75_bpm_cuff_signal()
        {
            // calibrated psi -> mmHg -> limiter (>= 3) -> calculator at 360 Hz, threshold 1.45
            var phy = new RootInputSource();
            var mmHg = new InputLimiter(3, double.MaxValue, new PsiToMmhgConverter(new CalibratedInputSource(phy, new RegressionCoefficients(0.1, 0.5))));
            var calculator = new BloodPressureAndPulseCalculator(mmHg, 360, 1.45, true);

            // one beat every 288 samples (0.8 s at 360 Hz = 75 bpm): 12 rising samples, then a slow fall
            // raw r -> 0.1 + 0.5 r psi -> 51.715 (0.1 + 0.5 r) mmHg; r = 3 gives 82.744 mmHg
            double Raw(int i) { var k = i % 288; return 3 + (k < 12 ? k / 12.0 : 1 - (k - 12) / 276.0); }
            var samples = Enumerable.Range(0, 360 * 8).Select(Raw).ToList();
            Feed(phy, mmHg, samples);

            Assert.Equal(75, calculator.PulseRate, 6);
            Assert.Equal(51.715 * (0.1 + 0.5 * samples.Last()), calculator.BloodPressure, 9);

            // below 5 mmHg the pulse is cleared
            phy.ExternalAddDataPoint(-1);
            Assert.Equal(3, calculator.BloodPressure);
            Assert.Equal(0, calculator.PulseRate);
        }

        [Fact]
        public void Skin_conductance_conversion()
        {
            // raw -> max(1, raw) / 1e5 -> regression -> 1000 / x kOhm -> 1000 / kOhm uS -> limiter 0.5..80
            var phy = new RootInputSource();
            var sc = new InputLimiter(0.5, 80, new KOhmMicroSiemensConverter(new CalibratedInputSource(phy,
                new RegressionCoefficients(), x => Math.Max(1, x) / 100_000, x => 1_000 / x, x => 1_000 / x)));

            // 200000 -> 2 -> 500 kOhm -> 2 uS; 0 -> 1e-5 -> 1e8 kOhm -> 0.01 uS -> 0.5;
            // 1e9 -> 1e4 -> 0.1 kOhm -> 10000 uS -> 80
            AssertClose(new[] { 2.0, 0.5, 80.0 }, Feed(phy, sc, new[] { 200_000.0, 0, 1e9 }));
        }

        [Fact]
        public void Downsampling_averages_the_filtered_signal()
        {
            // 300 Hz -> low-pass 5 Hz -> one mean of every 36 samples (8.33 Hz)
            var phy = new RootInputSource();
            var down = new Downsampler(phy, EliteLowPassFilter.Corner.Hz5);
            var output = new List<double>();
            down.Tracer += (stage, valueIn, valueOut) => output.Add(valueOut);

            foreach (var x in Enumerable.Repeat(2.0, 36 * 3 - 1)) phy.ExternalAddDataPoint(x);

            // a held level passes the unit-gain filter unchanged: 2 outputs from 107 samples
            AssertClose(new[] { 2.0, 2.0 }, output, 1e-6);
        }

        [Fact]
        public void Dynamic_low_pass_keeps_a_slow_tone_and_removes_a_fast_one()
        {
            // 5 Hz corner at 100 samples/s, 31 taps: the level of 1 Hz stays, 40 Hz is cut
            double Amplitude(double hz)
            {
                var phy = new RootInputSource();
                var y = Feed(phy, new DynamicLowPassFilter(phy, 5, 100, 30), Enumerable.Range(0, 400).Select(i => Math.Sin(2 * Math.PI * hz * i / 100)));
                return y.Skip(200).Max(Math.Abs);
            }
            Assert.InRange(Amplitude(1), 0.95, 1.05);
            Assert.InRange(Amplitude(40), 0, 0.01);
        }
    }
}
