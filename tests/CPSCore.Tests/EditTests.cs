/*
 * Each test builds a fresh 10-second chart for a new subject in the constructor, adds a 30 Hz
 * channel through AddChannel, applies one or more edits, and then checks either the samples the
 * channel shows or its ignored flag. Setting the filter mask to Edits makes Data return the edited
 * view rather than the raw samples.
 */
using System;
using System.Linq;
using CPSCore.CPS;
using Xunit;

namespace CPSCore.Tests
{
    /// <summary>Edits as a chart's channel applies them to what it shows (filter mask with Edits, as a loaded chart has).</summary>
    public sealed class EditTests
    {
        private readonly Chart _chart;

        public EditTests()
        {
            var f = new Fixture();
            var start = new DateTime(2024, 5, 1, 10, 0, 0);
            _chart = Subject.CreateNewSubject(f.Serialization, f.Config, "s-4").CreateNewChart("chart-1", new ChartUpdateInfo { ExamStart = start, ExamEnd = start.AddSeconds(10) });
        }

        /// <summary>
        /// The channel is added to the chart before its filter mask is set, as on a loaded chart;
        /// with 30 as the rate, 300 samples fill the chart's 10 seconds.
        /// </summary>
        private Channel AddChannel(int legacySlot, double[] data)
        {
            var channel = new Channel(SignalDescriptor.FromLegacyIndex(legacySlot), data, 1, 0, 30);
            _chart.AddChannel(channel);
            channel.FilterMask = DataFilterType.Edits;
            return channel;
        }

        [Fact]
        public void CuffEditAt30HzRedrawsTheBeatsUpToTheEnd()
        {
            // 10 s of one beat a second at 30 Hz; the edit starts in the first beat and ends past the last trough.
            double[] pulse = Enumerable.Range(0, 300).Select(i => 1000 + Math.Round(100 * Math.Sin(2 * Math.PI * i / 30))).ToArray();
            Channel cuff = AddChannel(4, pulse);

            // Read as milliseconds, 100 to 9900 covers samples 3 to 297, so nearly every beat lies
            // inside the edit and the shown data must differ from the raw pulse.
            cuff.AddEdit(Edit.CreateInterpolateEdit(100, 9900));

            Assert.NotEqual(pulse, cuff.Data.ToArray());
        }

        [Fact]
        public void MoveFromTheStartFlattensTheSpanAndShiftsTheRest()
        {
            Channel pneumo = AddChannel(1, Enumerable.Range(0, 300).Select(i => (double)i).ToArray());

            // 0 to 1000 ms is the first 30 samples at 30 Hz: these must all read 0, and sample 30
            // reads 1 instead of the ramp's 30.
            pneumo.AddEdit(Edit.CreateMoveEdit(0, 1000));

            double[] shown = pneumo.Data.ToArray();
            Assert.All(shown.Take(30), v => Assert.Equal(0, v));
            Assert.Equal(1, shown[30]);
        }

        [Fact]
        public void AChannelNotYetInAChartShowsItsEditsAsInAChart()
        {
            double[] ramp = Enumerable.Range(0, 300).Select(i => (double)i).ToArray();
            var loose = new Channel(SignalDescriptor.FromLegacyIndex(1), ramp, 1, 0, 30) { FilterMask = DataFilterType.Edits };
            Channel inChart = AddChannel(1, ramp);

            // The loose channel was never added to a chart, yet the same edit must give it exactly
            // the data the chart's channel shows.
            loose.AddEdit(Edit.CreateMoveEdit(0, 1000));
            inChart.AddEdit(Edit.CreateMoveEdit(0, 1000));

            Assert.Equal(inChart.Data.ToArray(), loose.Data.ToArray());
        }

        [Fact]
        public void OnlyAnIgnoreEditIgnoresTheChannel()
        {
            Channel pneumo = AddChannel(1, new double[300]);

            // A clip edit at 0 leaves the channel not ignored; only the ignore-channel edit turns
            // IsIgnored on.
            pneumo.AddEdit(Edit.CreateClipEdit(0));
            Assert.False(pneumo.IsIgnored);

            pneumo.AddEdit(Edit.CreateIgnoreChannelEdit(0));
            Assert.True(pneumo.IsIgnored);
        }
    }
}
