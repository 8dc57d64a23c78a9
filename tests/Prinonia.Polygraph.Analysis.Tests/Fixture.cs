/*
 * Builds the shared setting every analysis test runs against, with the profile, config and file
 * system all held in memory. The constructor goes in a fixed order: it builds the config XML, then
 * the profile manager that reads it, then the serializers registered per type and kind, and then
 * the static ScoringManager. Only after those does it create and save the subject and add its
 * first chart. AddChart can be called again for more charts. ScoredSheet runs the scoring engine
 * over every chart added so far. Dispose clears the manager's scoresheets so the next test starts
 * from a fresh manager state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Prinonia.Polygraph.Analysis.Tests
{
    /// <summary>
    /// Sets up profile, config and serializers as the program's Global does (files in memory; the shipped
    /// schemas in the test folder, which is the common working directory), initializes the scoring manager
    /// and builds a subject with one chart of five questions (R1 C2 R3 C4 R5) on the six scored channels,
    /// each answering the relevant questions with larger swings than the comparison ones.
    /// </summary>
    public sealed class Fixture : IDisposable
    {
        public const SerializerKind Kind = SerializerKind.CPSpro2010;
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "analysis-tests");
        public readonly MemoryFileSystem FileSystem = new MemoryFileSystem();
        public readonly Serialization Serialization;
        public readonly UserProfileManager Profiles;
        public readonly Subject Subject;
        public readonly CPSCore.CPS.Chart Chart;
        /// <summary>
        /// Relevant swings (300, 250, 200) all exceed the comparison swings (100, 120), which is
        /// what the scoring tests expect to see as stronger reactions on the relevant questions.
        /// </summary>
        public static readonly (string Label, QuestionType Type, double Swing)[] Questions =
        {
            ("R1", QuestionType.Relevant, 300), ("C2", QuestionType.Control, 100), ("R3", QuestionType.Relevant, 250),
            ("C4", QuestionType.Control, 120), ("R5", QuestionType.Relevant, 200)
        };

        public Fixture()
        {
            string common = AppContext.BaseDirectory;

            // Each scoring window runs from 500 ms to 8000 ms after question onset, so R1 at 5 s
            // gives 5500 to 13000 ms.
            string window = "<node name=\"window\"><node name=\"begin\">" + Offset("onset", 500) + "</node><node name=\"end\">" + Offset("onset", 8000) + "</node></node>";
            // Respiration channels are scored separately and the plethysmograph is scored.
            // Electrodermal filtering is off, so scores come from the generated samples as they
            // are. Subjects are saved under the temporary Dir.
            string config = "<?xml version=\"1.0\" encoding=\"utf-8\"?><config version=\"1.0\">" +
                "<node name=\"ui-flags\"><node name=\"language\" type=\"String\">en</node></node>" +
                "<node name=\"folders\"><node name=\"subjects\"><node name=\"CPSpro2010\" type=\"Path\">" + Path.Combine(Dir, "subjects") + "</node></node></node>" +
                "<node name=\"infotypes\">" + InfoType("string") + InfoType("list", "list") + InfoType("ssnType") + InfoType("date") + InfoType("sexType") + "</node>" +
                "<node name=\"scoring\"><node name=\"score-respiration-channels-separately\" type=\"Boolean\">true</node>" +
                "<node name=\"score-plethysmograph-channel\" type=\"Boolean\">true</node></node>" +
                "<node name=\"channels\"><node name=\"filter-electrodermal\" type=\"Boolean\">false</node></node>" +
                "<node name=\"user-measurements\"><node name=\"respiration\"><node name=\"combined\" type=\"Boolean\">false</node>" + window + "</node>" +
                "<node name=\"skin-conductance\">" + window + "</node><node name=\"cardiograph\">" + window + "</node></node>" +
                "</config>";
            // The config is handed over as a stream factory, so every read gets a fresh stream
            // over the same UTF-8 bytes.
            Profiles = new UserProfileManager(FileSystem, Path.Combine(Dir, "profiles"), "en",
                () => new MemoryStream(Encoding.UTF8.GetBytes(config)), null);

            Serialization = new Serialization(common, Profiles, FileSystem);
            // Each score type has to be registered here before Save or GetSerializer can find it;
            // NumericalScore gets both a Legacy and a Kind serializer.
            Serialization.Register(typeof(Subject), Kind, typeof(CPSCore.IO.Subject.XMLSerializer));
            Serialization.Register(typeof(CPSCore.CPS.Chart), Kind, typeof(CPSCore.IO.Chart.XMLSerializer));
            Serialization.Register(typeof(NumericalScore), SerializerKind.Legacy, typeof(NumericalScoresheetSerialization.LegacySerializer));
            Serialization.Register(typeof(NumericalScore), Kind, typeof(NumericalScoresheetSerialization.XMLSerializer));
            Serialization.Register(typeof(OssScore), Kind, typeof(OssScoreSerialization.XMLSerializer));
            Serialization.Register(typeof(EssScore), Kind, typeof(EssScoreSerialization.XMLSerializer));
            Serialization.Register(typeof(ProbabilityScore), Kind, typeof(ProbabilityScoreSerialization.XMLSerializer));
            Serialization.Register(typeof(ResponseMagnitudeScore), Kind, typeof(ResponseMagnitudeScoreSerialization.XMLSerializer));
            Serialization.Register(typeof(UserMeasurementsCollection), Kind, typeof(UserMeasurementsSerialization.XMLSerializer));
            // Manager is one static instance, so each fixture initializes it again; with test
            // parallelization off for the assembly, two fixtures never share it at once.
            ScoringManager.Manager.Initialize(Profiles, Serialization);

            Subject = Subject.CreateNewSubject(Serialization, Profiles.CurrentProfile.Config, "s-1");
            // The subject is saved before any chart exists, so its directory is in place for later
            // saves.
            Subject.Save(Kind);
            Chart = AddChart("1");
        }

        /// <summary>Adds a chart of the five questions and six channels below to the subject.</summary>
        public CPSCore.CPS.Chart AddChart(string id)
        {
            // A fixed start time keeps the charts repeatable; ExamEnd is 60 s later, matching 1800
            // samples at 30 Hz.
            var start = new DateTime(2024, 5, 1, 10, 0, 0);
            var chart = Subject.CreateNewChart(id, new ChartUpdateInfo { ExamStart = start, ExamEnd = start.AddSeconds(60), ExaminerName = "Ann" });
            for (int q = 0; q < Questions.Length; q++)
            {
                // Onsets fall at 5, 15, 25, 35 and 45 s. The second and third times are 2 and 3 s
                // after onset, so R3's answer time is 28 s.
                var onset = TimeSpan.FromSeconds(5 + 10 * q);
                chart.Questions.Add(new CPSCore.CPS.Question(onset, onset.Add(TimeSpan.FromSeconds(2)), onset.Add(TimeSpan.FromSeconds(3)), TimeSpan.FromSeconds(10),
                    Answer.No, Questions[q].Label, Questions[q].Type, "question " + Questions[q].Label, null));
            }
            // 60 s at 30 Hz: a 0.3 Hz wave whose swing follows the question under way (50 before the first).
            for (int slot = 1; slot <= 6; slot++)
            {
                // Each of the six slots gets 1800 samples, which is 60 s at 30 Hz.
                double[] data = Enumerable.Range(0, 1800).Select(i =>
                {
                    // This is the whole seconds elapsed minus 5, divided by 10. For example, i =
                    // 449 is second 14, giving 9 / 10 = 0 (R1), and i = 450 is second 15, giving q
                    // = 1. Integer division truncates toward zero, so seconds 0 to 4 also give 0,
                    // which is why the next line checks i < 150 separately.
                    int q = (i / 30 - 5) / 10;
                    double swing = i < 150 || q >= Questions.Length ? 50 : Questions[q].Swing;
                    // The baseline is 5000 + 1000 × slot, so slot 3 sits at 8000 and the channels
                    // never overlap. Samples are rounded to whole values.
                    return Math.Round(5000 + slot * 1000 + swing * Math.Sin(2 * Math.PI * 0.3 * i / 30.0));
                }).ToArray();
                chart.AddChannel(new CPSCore.CPS.Channel(SignalDescriptor.FromLegacyIndex(slot), data, 1, 0, 30));
            }
            // The chart only takes part in scoring once it has been added to the subject.
            Subject.AddObject(chart);
            return chart;
        }

        /// <summary>
        /// Every window bound is given in milliseconds relative to the named point.
        /// </summary>
        private static string Offset(string relativeTo, int ms) =>
            "<node name=\"relative-to\" type=\"String\">" + relativeTo + "</node><node name=\"offset\" type=\"Number\">" + ms +
            "</node><node name=\"unit\" type=\"String\">ms</node>";

        /// <summary>
        /// baseType defaults to "string", and every info type gets an empty "none" node.
        /// </summary>
        private static string InfoType(string name, string baseType = "string") =>
            "<node name=\"" + name + "\"><node name=\"base\" type=\"String\">" + baseType + "</node><node name=\"none\"/></node>";

        /// <summary>An empty scoresheet of the subject, scored as the program scores it.</summary>
        public Scoresheet ScoredSheet()
        {
            var sheet = ScoringManager.Manager.CreateEmptyScoresheet(Kind, Subject);
            // Waits up to 30 s for the engine to finish scoring all charts added so far.
            sheet.Score().Wait(TimeSpan.FromSeconds(30));
            return sheet;
        }

        public void Dispose()
        {
            // The manager outlives the fixture, so the sheets this test made are dropped here.
            ScoringManager.Manager.DisposeAllScoresheets();
            Subject.RestoreSubjectsDirectory();
        }
    }
}
