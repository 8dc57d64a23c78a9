/*
 * Exercises each scoresheet type the ScoringManager creates, using the fixture's single chart:
 * numerical, ESS, OSS, probability, response magnitude and composite. It also covers user
 * measurements built by UserMeasurementBuilder. xUnit creates a new ScoringTests instance for each
 * test, so every test gets its own Fixture and disposes it afterwards. Most tests first score an
 * empty scoresheet. Other sheets are then derived from that scored sheet, and their values follow
 * from the fixture's swings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CPSCore.CPS;
using Xunit;

namespace Prinonia.Polygraph.Analysis.Tests
{
    public sealed class ScoringTests : IDisposable
    {
        private readonly Fixture _f = new Fixture();
        /// <summary>
        /// Legacy index 3 is the fixture's slot 3, the third channel added, with a baseline of
        /// 8000.
        /// </summary>
        private static readonly SignalDescriptor Eda = SignalDescriptor.FromLegacyIndex(3);

        public void Dispose() => _f.Dispose();


        [Fact]
        public async Task NumericalScoresheetIsMeasuredEditedTotalledAndCalled()
        {
            NumericalScore sheet = ScoringManager.Manager.CreateNewNumericalScore(Fixture.Kind, _f.Subject);
            await sheet.Score().WaitAsync(TimeSpan.FromSeconds(30));
            Assert.True(sheet.IsScored);

            // Automatic measurements: each relevant question outreacts the comparison after it.
            Chart chart = sheet.GetChart(0);
            Channel eda = chart.FindChannel(Eda);
            // Score 0 is R1 (swing 300) and score 1 is C2 (swing 100), so the relevant measurement
            // must be larger.
            Assert.True(eda.GetScore(0).Measurement > eda.GetScore(1).Measurement);
            Assert.True(new ChannelRatios(chart, eda, true).Ratios[0][0].RTCValue > 1);

            NumericalScoreChartProvider provider = sheet.GetChartProvider(_f.Chart);
            // Columns list only the relevant questions, in chart order.
            Assert.Equal(new[] { "R1", "R3", "R5" }, provider.Columns.Select(c => c.Label));
            // Labels are sorted before comparing, so the row order itself is not checked.
            Assert.Equal(new[] { "AR", "BP", "EDA", "PLE", "TR" }, provider.Rows.Select(r => r.Label).OrderBy(l => l));

            // The examiner enters scores; the group totals follow and give the call.
            provider.Rows.Single(r => r.Label == "EDA").Scores[0].Value = -2;
            provider.Rows.Single(r => r.Label == "BP").Scores[0].Value = -1;
            provider.Rows.Single(r => r.Label == "TR").Scores[2].Value = 1;
            NumericalScoresheetTotals totals = provider.ScoringGroups.Single();
            // R1 adds up −2 + −1 = −3, R3 stays 0 and R5 gets +1, for a total of −2.
            Assert.Equal((-3, 0, 1, -2), (totals.Get("R1").Value, totals.Get("R3").Value, totals.Get("R5").Value, totals.Total));
            Assert.Equal(-2, provider.ChartTotalScore);
            // With these cut-offs, the total of −2 falls between −3 and 3, so the call is
            // Inconclusive. Setting it on the provider is expected to show up on the sheet.
            provider.FinalCall = totals.Total <= -3 ? NSFinalCall.DI : totals.Total >= 3 ? NSFinalCall.NDI : NSFinalCall.Inconclusive;
            Assert.Equal(NSFinalCall.Inconclusive, sheet.FinalCall);
            Assert.True(sheet.IsDirty);
        }

        [Fact]
        public void EssSpotScoresFollowTheComparisonRule()
        {
            EssScore ess = ScoringManager.Manager.CreateEssScore(Fixture.Kind, _f.ScoredSheet());

            // R1 on EDA is measured above 1.1 times the larger neighbouring comparison: deceptive, doubled.
            Question r1 = ess.GetChart(0).GetQuestion(0);
            // R1 gets −2 on EDA and −1 on both cardio and respiration.
            Assert.Equal((-2, -1, -1), (r1.EssValue.Eda, r1.EssValue.Cardio, r1.EssValue.Respiration));
            Assert.Equal(3, ess.ReleventQuestionCount);
            Assert.True(ess.GetChart(0).FindChannel(Eda).GetScore(0).RelativeMeasurement > 1);
        }

        [Fact]
        public void OssTotalGivesTheDecision()
        {
            OssScore oss = ScoringManager.Manager.CreateOssScore(Fixture.Kind, _f.ScoredSheet());

            Score r1 = oss.GetChart(0).FindChannel(Eda).GetScore(0);
            Assert.Equal(-2, r1.Value);
            // The ratio is checked above 1.1 alongside the −2 score.
            Assert.True(r1.Ratio > 1.1);
            // The total is checked to be the plain sum of every score value over all charts and
            // channels.
            Assert.Equal(oss.Charts.SelectMany(c => c.Channels).SelectMany(c => c.Scores).Sum(s => s.Value), oss.Total);
            Assert.True(oss.Total <= -8);
            Assert.Equal("DI", oss.Decision);
        }

        [Fact]
        public void ProbabilitiesAreRecalculatedWithAnotherPrior()
        {
            ProbabilityScore prob = ScoringManager.Manager.CreateProbabilityScore(Fixture.Kind, _f.ScoredSheet());

            Assert.Equal(new[] { "R1", "R3", "R5" }, prob.TotalsChart.Questions.Select(q => q.Label));
            // Relevant questions outreact the comparisons: the data lower the chance of truthfulness below the prior.
            Assert.True(prob.CombinedProbabilityTruthful < prob.PriorProbability);

            // The posterior under a prior of 0.2 is kept so it can be compared with the one under
            // 0.9.
            prob.Recalculate(0.2);
            double low = prob.CombinedProbabilityTruthful;
            prob.Recalculate(0.9);
            Assert.Equal(0.9, prob.PriorProbability, 5);
            // A higher prior gives a higher posterior, but the deceptive-leaning data keep it
            // below the prior itself.
            Assert.True(prob.CombinedProbabilityTruthful > low && prob.CombinedProbabilityTruthful < 0.9);
            // Recalculate is expected to pass the new prior down to every question of the totals
            // chart.
            Assert.All(prob.TotalsChart.Questions, q => Assert.Equal(0.9, q.PriorProbability, 5));
        }

        [Fact]
        public void ResponseMagnitudesWeighEachRelevantQuestion()
        {
            ResponseMagnitudeScore rm = ScoringManager.Manager.CreateResponseMagnitudesScoresheet(Fixture.Kind, _f.ScoredSheet());

            // The totals chart lists the relevant labels, strongest mean magnitude first.
            Assert.Equal(new[] { "R1", "R3", "R5" }, rm.TotalsChart.Questions.Select(q => q.Label));
            Assert.True(rm.TotalsChart.Questions.First().WeightedSum > 1);
            Chart chart = rm.GetChart(0);
            // R1 (swing 300) outweighs R5 (swing 200).
            Assert.True(chart.GetQuestion(0).WeightedSum > chart.GetQuestion(4).WeightedSum);
            // Question 1 is the comparison C2, which is expected to get a weighted sum of 0.
            Assert.Equal(0, chart.GetQuestion(1).WeightedSum);
        }

        [Fact]
        public async Task CompositeScoresheetWeighsZScores()
        {
            // Both creating and scoring the composite sheet are asynchronous, and each step is
            // given 30 s.
            CompositeScoresheet composite = await Scoresheet.CreateCompositeScoresheet(_f.Subject, new[] { _f.Chart }, ScoringManager.Manager)
                .WaitAsync(TimeSpan.FromSeconds(30));
            await composite.Score().WaitAsync(TimeSpan.FromSeconds(30));

            // R1 has the highest z-scores of the chart, C2 the lowest.
            var sums = composite.GetChart(0).Questions.Select(q => q.WeightedSum).ToArray();
            // The weighted sums are checked on a 0 to 99 scale, with R1 at the top and C2 at the
            // bottom.
            Assert.Equal(99, sums[0], 5);
            Assert.Equal(0, sums[1], 5);
            Assert.All(sums, s => Assert.InRange(s, 0, 99));
        }

        [Fact]
        public void UserMeasurementOfASpan()
        {
            // The sheet is scored for its side effect only: a measurement on a chart the engine
            // has not read is an error, as the test further down shows.
            _f.ScoredSheet();
            CPSCore.CPS.Channel eda = _f.Chart.GetChannel(2);
            // The span runs from 6 s to 12 s, inside R1, which starts at 5 s and is followed by C2
            // at 15 s.
            UserMeasurement m = new UserMeasurementBuilder()
                .SetChartInfo(_f.Chart.ChartId, 1, _f.Chart.Version)
                .SetChannelInfo(eda.SignalDescriptor, eda.RawData, eda.Frequency)
                .CreateMeasurement(6.0, 12.0, 10, 0);

            Assert.False(m.HasError, m.GetError());
            Assert.Equal("R1", m.QuestionLabel);
            Assert.Equal(6.0, m.Duration);
            Assert.InRange(m.Level, 7900, 8100);     // a swing of 300 around 8000
            // Peak amplitude is about twice the swing of 300, which is about 600.
            Assert.InRange(m.PeakAmplitude, 500, 610);
            Assert.Equal(20, m.Rate, 3);             // two peaks of the 0.3 Hz wave in 6 s
            Assert.True(m.Length > 0 && m.Area > 0);
        }

        [Fact]
        public void WindowsFollowTheSettingsAndAnIgnoredQuestionGetsTheDefaultWindow()
        {
            Scoresheet sheet = ScoringManager.Manager.CreateEmptyScoresheet(Fixture.Kind, _f.Subject);
            // Puts an ignore edit for question 2 (R3) on the third channel before scoring, so the
            // engine sees it.
            sheet.GetChart(0).Model.GetChannel(2).AddEdit(CPSCore.CPS.Edit.CreateIgnoreQuestionEdit(2));
            sheet.Score().Wait(TimeSpan.FromSeconds(30));

            Channel eda = sheet.GetChart(0).FindChannel(Eda);
            // Configured window: onset + 500 ms to onset + 8000 ms.
            Assert.Equal((0, 5500, 13000), (eda.GetScore(0).ScoringError, eda.GetScore(0).StartTime, eda.GetScore(0).EndTime));
            // R3 (onset 25 s, answer 28 s) is ignored: 5 s from 500 ms after the answer.
            Score r3 = eda.GetScore(2);
            Assert.True(r3.ScoringError < 0);
            // R3's answer time is 28 s. The window starts 500 ms later at 28500 ms and runs 5 s to
            // 33500 ms.
            Assert.Equal((28500, 33500), (r3.StartTime, r3.EndTime));
        }

        [Fact]
        public void ASheetOfSixteenChartsIsScored()
        {
            // Ids 2 to 16 join chart 1, for 16 charts in all.
            for (int id = 2; id <= 16; id++) _f.AddChart(id.ToString());
            Scoresheet sheet = ScoringManager.Manager.CreateEmptyScoresheet(Fixture.Kind, _f.Subject);

            Assert.True(sheet.Score().Wait(TimeSpan.FromSeconds(30)) && sheet.IsScored);
            // Index 14 is the fifteenth chart, id "15".
            Assert.Equal(0, sheet.GetChart(14).FindChannel(Eda).GetScore(0).ScoringError);
        }

        [Fact]
        public void UserMeasurementOfAChartTheEngineHasNotReadIsAnError()
        {
            _f.ScoredSheet();
            // This chart is added after scoring, so the engine has never read it.
            CPSCore.CPS.Chart second = _f.AddChart("2");
            CPSCore.CPS.Channel eda = second.GetChannel(2);
            UserMeasurement m = new UserMeasurementBuilder().SetChartInfo(second.ChartId, 2, second.Version)
                .SetChannelInfo(eda.SignalDescriptor, eda.RawData, eda.Frequency).CreateMeasurement(6.0, 12.0, 10, 0);

            Assert.True(m.HasError);
        }

        [Fact]
        public void UserMeasurementOfAnActivityChannelIsUnavailable()
        {
            // Slot 6 is the last channel the fixture adds; the measurement is rejected with the
            // exact text checked below.
            CPSCore.CPS.Channel activity = _f.Chart.GetChannel(5);
            UserMeasurement m = new UserMeasurementBuilder().SetChartInfo(_f.Chart.ChartId, 1, _f.Chart.Version)
                .SetChannelInfo(activity.SignalDescriptor, activity.RawData, activity.Frequency).CreateMeasurement(6.0, 12.0, 10, 0);

            Assert.True(m.HasError);
            Assert.Equal("Unavailable (Channel Not Supported)", m.GetError());
        }
    }
}
