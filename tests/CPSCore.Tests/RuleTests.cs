/*
 * Checks channel lookup by legacy slot and by descriptor, the CPSUtil parsers for unit-suffixed
 * text, and how CPSUtil labels and formats a channel's min and max. The constructor builds one
 * chart with channels on legacy slots 1 to 6 and 9, each holding the same three samples, and every
 * test reads from it.
 */
using System;
using System.Linq;
using CPSCore.CPS;
using Xunit;
using SD = CPSCore.CPS.SignalDescriptor;

namespace CPSCore.Tests
{
    public sealed class RuleTests
    {
        private readonly Fixture _f = new Fixture();
        private readonly Chart _chart;

        public RuleTests()
        {
            // Each test gets its own chart because xUnit builds a new instance per test.
            _chart = Subject.CreateNewSubject(_f.Serialization, _f.Config, "r-1").CreateNewChart("c1", new ChartUpdateInfo { ExamStart = DateTime.Now });
            // Slot 9 is added last and has no legacy index, so it shows as -1 at the end of the
            // order below.
            foreach (int slot in new[] { 1, 2, 3, 4, 5, 6, 9 })
                _chart.AddChannel(new Channel(SD.FromLegacyIndex(slot), new double[] { 100, 300, 200 }, 2, 1, 30));
        }

        [Fact]
        public void LegacyIndexFollowsTheLegacySlotOrder()
        {
            // Channels enumerate in insertion order, each LegacyIndex one below its slot.
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, -1 }, _chart.GetChannelsEnumerable().Select(c => c.LegacyIndex));
            for (int index = 1; index <= 6; index++)
                Assert.Equal(index - 1, _chart.GetChannelFromLegacyIndex(index).LegacyIndex);
            // Slot 7 was never added, so the lookup returns null instead of throwing.
            Assert.Null(_chart.GetChannelFromLegacyIndex(7));
        }

        [Fact]
        public void NoneMethodOrAreaMatchesAnyChannelOfTheType()
        {
            // With method None both cardiovascular channels match; naming Photoplethysmography
            // narrows it to the channel on slot 5.
            Assert.Equal(2, _chart.GetChannels(SD.DescriptorType.Cardiovascular, SD.DescriptorMethod.None).Count);
            Assert.Equal(4, _chart.GetChannels(SD.DescriptorType.Cardiovascular, SD.DescriptorMethod.Photoplethysmography).Single().LegacyIndex);
            Assert.Equal(1, _chart.GetFirstChannel(SD.DescriptorType.Respiration, SD.DescriptorMethod.None, SD.DescriptorArea.Abdominal).LegacyIndex);
        }

        [Fact]
        public void UnitTextsAreParsedWithZeroForBadValues()
        {
            // The suffix sets the unit, so "20s" becomes 20000 ms. A missing number or an unknown
            // suffix gives 0.
            Assert.Equal((250, 20000, 0, 0), (CPSUtil.GetTimeOffsetMS("250ms"), CPSUtil.GetTimeOffsetMS("20s"), CPSUtil.GetTimeOffsetMS("ms"), CPSUtil.GetTimeOffsetMS("12x")));
            Assert.Equal((60, 0), (CPSUtil.GetFrequencyHz("60hz"), CPSUtil.GetFrequencyHz("fast")));
            // An empty text falls back to the supplied default of 7.
            Assert.Equal((120, 7), (CPSUtil.GetMmHg("120mmHg"), CPSUtil.GetMmHg("", 7)));
        }

        [Fact]
        public void MinMaxShowsConductanceResistanceAndCuffInTheirUnits()
        {
            Channel resistance = new Channel(new SD(SD.DescriptorType.Electrodermal, SD.DescriptorMethod.Resistance, SD.DescriptorArea.Skin), new double[] { -100, -300 }, 1, 0, 30);
            _chart.AddChannel(resistance);

            CPSUtil.GetMinMaxProperties(_chart.GetChannel(2), out string min, out string max, out string label);
            Assert.Equal(("μS", "100.00", "300.00"), (label, min, max));   // a version 6+ chart stores calibrated values: gain and offset unused
            CPSUtil.GetMinMaxProperties(resistance, out min, out max, out label);
            // Resistance samples are stored negative but shown as positive kΩ without decimals.
            Assert.Equal(("kΩ", "100", "300"), (label, min, max));
            CPSUtil.GetMinMaxProperties(_chart.GetChannel(3), out min, out max, out label);
            // Samples 100 and 300 display as 1.00 and 3.00 mmHg.
            Assert.Equal(("mmHg", "1.00", "3.00"), (label, min, max));
        }
    }
}
