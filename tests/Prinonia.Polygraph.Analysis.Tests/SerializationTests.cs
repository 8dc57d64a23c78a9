/*
 * Checks that each score type survives saving and reloading through its Kind serializer on the
 * in-memory file system. Reload saves a score, deserializes it from the same path and attaches the
 * copy to the subject. The Scores and Questions helpers flatten each sheet into strings, so one
 * array comparison checks order and every field. A separate test builds a fixed-width legacy file
 * by hand and reads it with the Legacy serializer.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CPSCore.CPS;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis.IO.EssScore.EssSpotScoreData;
using Xunit;

namespace Prinonia.Polygraph.Analysis.Tests
{
    public sealed class SerializationTests : IDisposable
    {
        private readonly Fixture _f = new Fixture();

        public void Dispose() => _f.Dispose();

        /// <summary>Saves with the score's XML serializer, reads the file back with it and attaches it to the subject.</summary>
        private T Reload<T>(T score) where T : class, ISerializableObject<T>
        {
            // Save writes to the path GetFullPath returns, which is the path that is read back
            // next.
            score.Save(Fixture.Kind);
            T loaded = _f.Serialization.GetSerializer<T>(Fixture.Kind).Deserialize(score.GetFullPath(Fixture.Kind));
            // A freshly deserialized object is only linked to the subject and config once it has
            // been assigned to them.
            loaded.AssignToContainerObject(_f.Serialization, _f.Profiles.CurrentProfile.Config, _f.Subject);
            return loaded;
        }

        /// <summary>
        /// The key is chart, channel and question id, followed by every value and the window
        /// bounds, so a change to any field fails the comparison.
        /// </summary>
        private static string[] Scores(Scoresheet sheet) =>
            sheet.Charts.SelectMany(c => c.Channels.SelectMany(ch => ch.Scores.Select(s =>
                $"{c.Id}/{ch.Id}/{s.Question.Id}: {s.Value} {s.Measurement} {s.RawMeasurement} {s.RelativeMeasurement} {s.ZScore} {s.Ratio} {s.StartTime}-{s.EndTime}"))).ToArray();

        private static string[] Questions(Chart chart) =>
            chart.Questions.Select(q => $"{q.Label} {q.Selected} {q.WeightedSum} {q.PriorProbability} {q.ProbabilityTruthful} {q.Count}").ToArray();

        [Fact]
        public void NumericalScoresheetRoundTrip()
        {
            NumericalScore sheet = ScoringManager.Manager.CreateNewNumericalScore(Fixture.Kind, _f.Subject);
            sheet.Score().Wait(TimeSpan.FromSeconds(30));
            // An edited value and a final call are set before saving, so edits have to survive the
            // round trip, not just computed scores.
            sheet.GetChartProvider(_f.Chart).Rows.Single(r => r.Label == "EDA").Scores[1].Value = 2;
            sheet.FinalCall = NSFinalCall.NDI;

            NumericalScore loaded = Reload(sheet);
            Assert.Equal(Scores(sheet), Scores(loaded));
            Assert.Equal(NSFinalCall.NDI, loaded.FinalCall);
            Assert.Equal(sheet.Name, loaded.Name);
        }

        [Fact]
        public void OssEssProbabilityAndResponseMagnitudeRoundTrip()
        {
            OssScore oss = ScoringManager.Manager.CreateOssScore(Fixture.Kind, _f.ScoredSheet());
            OssScore ossLoaded = Reload(oss);
            Assert.Equal(Scores(oss), Scores(ossLoaded));
            Assert.Equal((oss.Total, oss.Decision), (ossLoaded.Total, ossLoaded.Decision));

            // The examiner's dialog fills in spot scores, total and decision before saving.
            EssScore ess = ScoringManager.Manager.CreateEssScore(Fixture.Kind, _f.ScoredSheet());
            // Spot scores, the total and the decision are not produced by scoring, so they are
            // filled in here to be saved.
            ess.SpotScores = new SpotScoreContainer();
            foreach (Question q in ess.GetChart(0).Questions.Where(q => q.IsRelevantQuestion))
                ess.SpotScores.AddScore(q.Label, q.EssValue.Total);
            ess.EssTotalScore = ess.SpotScores.SpotScoreStores.Sum(s => s.Scores.Sum());
            ess.Decision = "Deceptive";
            EssScore essLoaded = Reload(ess);
            // Only questions with an ESS question label are compared.
            string Ess(EssScore e) => string.Join(";", e.GetChart(0).Questions.Where(q => !string.IsNullOrEmpty(q.EssValue.QuestionLabel)).Select(q => $"{q.EssValue.QuestionLabel} {q.EssValue.Eda} {q.EssValue.Cardio} {q.EssValue.Respiration}"));
            Assert.Equal(Ess(ess), Ess(essLoaded));
            Assert.Equal((ess.EssTotalScore, "Deceptive"), (essLoaded.EssTotalScore, essLoaded.Decision));

            ProbabilityScore prob = ScoringManager.Manager.CreateProbabilityScore(Fixture.Kind, _f.ScoredSheet());
            ProbabilityScore probLoaded = Reload(prob);
            Assert.Equal(Questions(prob.TotalsChart), Questions(probLoaded.TotalsChart));
            Assert.Equal((prob.PriorProbability, prob.CombinedProbabilityTruthful), (probLoaded.PriorProbability, probLoaded.CombinedProbabilityTruthful));

            ResponseMagnitudeScore rm = ScoringManager.Manager.CreateResponseMagnitudesScoresheet(Fixture.Kind, _f.ScoredSheet());
            ResponseMagnitudeScore rmLoaded = Reload(rm);
            Assert.Equal(Questions(rm.TotalsChart), Questions(rmLoaded.TotalsChart));
            Assert.Equal(Questions(rm.GetChart(0)), Questions(rmLoaded.GetChart(0)));
        }

        [Fact]
        public void UserMeasurementsRoundTrip()
        {
            _f.ScoredSheet();
            CPSCore.CPS.Channel cuff = _f.Chart.GetChannel(3);
            var builder = new UserMeasurementBuilder().SetChartInfo(_f.Chart.ChartId, 1, _f.Chart.Version)
                .SetChannelInfo(cuff.SignalDescriptor, cuff.RawData, cuff.Frequency);
            // The name "usermeasurements" names the collection. The collection initializer adds
            // two measurements. The first spans 25.5 to 31 s, which lies inside R3 (onset 25 s,
            // next question at 35 s).
            var collection = new UserMeasurementsCollection(_f.Serialization, _f.Profiles.CurrentProfile.Config, _f.Subject, "usermeasurements")
            {
                builder.CreateMeasurement(25.5, 31.0, 12, 3), builder.CreateMeasurement(36.0, 40.0, 8, 1)
            };

            UserMeasurementsCollection loaded = Reload(collection);
            // Compares every field of each measurement, in collection order.
            string Text(UserMeasurement m) => $"{m.ChartId} {m.ChannelDescriptor} {m.QuestionLabel} {m.Start} {m.Stop} {m.PeakAmplitude} {m.Length} {m.Level} {m.Rate} {m.Area} {m.Magnitude} {m.VerticalStart}";
            Assert.Equal(collection.Select(Text), loaded.Select(Text));
            Assert.Equal("R3", loaded.First().QuestionLabel);
        }

        [Fact]
        public void LegacyNumericalScoresheetIsRead()
        {
            // Fixed-width *.SS layout: header, saved-chart flags, 15 chart blocks, then 15 x 5 channel comments.
            var ss = new StringBuilder("Old sheet".PadRight(37) + "2024-05-01".PadRight(12) + "10:30:15\r\n");
            // Only the first of the 15 flags is " T", so only one chart is read back.
            for (int c = 0; c < 15; c++) ss.Append(c == 0 ? " T" : " F");
            ss.Append("\r\n");
            for (int c = 0; c < 15; c++)
            {
                for (int n = 1; n <= 6; n++) ss.Append(n.ToString().PadLeft(3));
                ss.Append("\r\n");
                // There are 60 label slots of 3 characters each; only the first three are used.
                for (int q = 0; q < 60; q++) ss.Append((q < 3 ? new[] { "R1", "C2", "R3" }[q] : "").PadRight(3));
                ss.Append(" \r\n21 5 8\r\n");
                for (int ch = 0; ch < 6; ch++)
                    for (int q = 0; q < 60; q++) ss.Append((q == 0 ? -1 : q == 2 ? ch - 2 : 0).ToString().PadLeft(3));
                ss.Append("\r\n\r\n");
                // Four rows of 15 flags each, with only the first row starting with T.
                for (int row = 0; row < 4; row++) ss.Append(' ').Append((row == 0 ? "T" : "F").PadRight(15, 'F')).Append("\r\n");
                ss.Append("  \r\n");
            }
            for (int c = 0; c < 15; c++)
                for (int line = 0; line < 5; line++) ss.Append(' ').Append((c == 0 ? "note " + line : "").PadRight(24)).Append("\r\n");
            string path = Path.Combine(_f.Subject.GetSubjectDirectory(), "OLD.SS1");
            _f.FileSystem.SetFileContents(path, Encoding.ASCII.GetBytes(ss.ToString()));

            // The path is read with the Legacy serializer, not the Kind one.
            NumericalScore sheet = _f.Serialization.GetSerializer<NumericalScore>(SerializerKind.Legacy).Deserialize(path);

            Chart chart = sheet.Charts.Single();
            // The single chart is id "1", selected because of its T flag, with the three labelled
            // questions and six channels.
            Assert.Equal(("1", true, 3, 6), (chart.Id, chart.Selected, chart.QuestionsCount, chart.ChannelsCount));
            Assert.Equal(new double[] { -1, 0, 1 }, chart.GetChannel(3).Scores.Select(s => s.Value));
            // The fifth comment line, "note 4", is read as channel 4's comment.
            Assert.Equal("note 4", chart.GetChannel(4).Comments);
            // The creation time comes from the header's date and time fields.
            Assert.Equal(new DateTime(2024, 5, 1, 10, 30, 15), sheet.Created);
        }
    }
}
