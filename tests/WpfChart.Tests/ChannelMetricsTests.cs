/*
 * Tests ChannelMetrics.FromChannelData on a descending ramp and on inputs too short or too flat to
 * spread.
 */
using WpfChart;
using Xunit;

namespace WpfChart.Tests
{
    public class ChannelMetricsTests
    {
        [Fact]
        public void FromChannelDataDampsFivePercentOutliersAtEachEnd()
        {
            var data = new double[100];
            // Values run 99 down to 0. 5% of 100 values is 5 at each end, giving damped bounds 5
            // and 94. Offset 49.5 is the midpoint of 0 and 99.
            for (int i = 0; i < data.Length; i++) data[i] = 99 - i;

            var m = ChannelMetrics.FromChannelData(data);

            Assert.Equal(0, m.Min);
            Assert.Equal(99, m.Max);
            Assert.Equal(5, m.DampMin);
            Assert.Equal(94, m.DampMax);
            Assert.Equal(49.5, m.Offset, 6);
            // The input array must not be sorted in place.
            Assert.Equal(99, data[0]);
        }

        [Fact]
        public void TooLittleOrFlatDataGivesAZeroOrCentredMetric()
        {
            // A single value gives Range 0 and Offset 0. Three equal values are centred on the
            // value itself.
            var empty = ChannelMetrics.FromChannelData(new[] { 7.0 });
            Assert.Equal(0, empty.Range);
            Assert.Equal(0, empty.Offset);

            var flat = ChannelMetrics.FromChannelData(new[] { 3.0, 3.0, 3.0 });
            Assert.Equal(3.0, flat.Offset, 6);
        }
    }
}
