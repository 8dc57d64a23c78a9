/*
 * Round-trips subjects through .cpz archives, a legacy .BIO/.C?? folder and the biography
 * provider, each test on its own temporary workspace. The constructor loads the default profile,
 * points its subjects folder into the temp directory and registers Legacy and CPSpro2010
 * serializers for Subject and Chart. Helpers create a subject with one chart, export it with or
 * without its profile file, and import it into a separate "imported" workspace through a
 * process-wide subjects-directory override. Dispose restores that override and deletes the temp
 * tree, which is why the collection turns off parallel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CPSCore.CPS;
using CPSProUI;
using CPSProUI.Providers;
using Ionic.Zip;
using Prinonia.Core;
using Prinonia.Core.IO;
using Xunit;

namespace CPSProUI.Tests
{
    /// <summary>
    /// The .cpz export and import: subjects written by SubjectArchive (as ExportDialog writes them)
    /// and read back by Importer's extraction into a workspace, as the archive import does; the legacy
    /// folder export and import; the biography editor's subject side. On the program's default profile.
    /// </summary>
    [CollectionDefinition("Subjects workspace", DisableParallelization = true)]
    public sealed class SubjectsWorkspaceCollection { }

    // The subjects folder override is process-wide, so these run alone.
    [Collection("Subjects workspace")]
    public sealed class SubjectsArchiveTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder and no files
        /// are shared between tests.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cpsproui-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Serialization _serialization;
        private readonly Prinonia.Core.Config.IConfig _config;

        public SubjectsArchiveTests()
        {
            // Set up as Global does: the default profile with the subjects folder, serialization over the common folder (it places the shipped schemas there).
            string common = Path.Combine(_dir, "common");
            var fileSystem = new DefaultFileSystem();
            // Same manager as the start path, but with "English" given as the language instead of
            // null; the profile comes from the embedded default config and is upgraded by the
            // transformer.
            var profiles = new UserProfileManager(fileSystem, Path.Combine(_dir, "profiles"), "English", StartupProfileTests.DefaultConfig, new UserProfileConfigUpgradeTransformer());
            _config = profiles.CurrentProfile.Config;
            ((Prinonia.Core.Config.IConfigNode)_config).GetNode("folders.subjects").SetPath("CPSpro2010", Path.Combine(_dir, "subjects"));
            _serialization = new Serialization(common, profiles, fileSystem);
            // Both formats are registered for both types: the legacy test writes and reads Legacy
            // files, while the other tests use CPSpro2010 only.
            _serialization.Register(typeof(Subject), SerializerKind.Legacy, typeof(CPSCore.IO.Subject.LegacySerializer));
            _serialization.Register(typeof(Subject), SerializerKind.CPSpro2010, typeof(CPSCore.IO.Subject.XMLSerializer));
            _serialization.Register(typeof(Chart), SerializerKind.Legacy, typeof(CPSCore.IO.Chart.LegacySerializer));
            _serialization.Register(typeof(Chart), SerializerKind.CPSpro2010, typeof(CPSCore.IO.Chart.XMLSerializer));
        }

        public void Dispose()
        {
            // Undoes SetSubjectsDirectoryOverride from the import tests; the override is
            // process-wide and would otherwise carry into the next test in the collection.
            Subject.RestoreSubjectsDirectory();
            // A cleanup failure is swallowed, so a file still held open does not turn a passing
            // test into a failure.
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private Subject CreateSubjectWithChart(string id)
        {
            Subject subject = Subject.CreateNewSubject(_serialization, _config, id);
            // The first name "Ann" is what the full import test expects back, and the chart's
            // examiner name is the other value it checks.
            subject.GetInformationItemCreate("name.first", "string", "Ann", false);
            subject.Save(SerializerKind.CPSpro2010);
            var start = new DateTime(2024, 5, 1, 10, 0, 0);
            subject.CreateNewChart("chart-1", new ChartUpdateInfo { ExamStart = start, ExamEnd = start.AddSeconds(10), ExaminerName = "Examiner" })
                   .Save(SerializerKind.CPSpro2010);
            return subject;
        }

        private string Export(Subject subject, bool withProfile)
        {
            // Lists the files of every saved chart. With withProfile, the subject's own .cps file
            // is put first; without it the archive holds chart files alone, the case the second
            // import test relies on.
            var files = subject.GetObjectsFileInfo<Chart>().Select(f => f.FullName).ToList();
            if (withProfile)
                files.Insert(0, subject.GetFullPath(SerializerKind.CPSpro2010));
            string cpz = Path.Combine(_dir, subject.Id + ".cpz");
            // The using block disposes the ZipFile only after Save has written the archive to cpz.
            using (ZipFile zip = SubjectArchive.Create())
            {
                SubjectArchive.AddSubject(zip, subject.Id, subject.GetSubjectDirectory(), files);
                zip.Save(cpz);
            }
            return cpz;
        }

        private Subject ImportIntoNewWorkspace(string cpz, string id)
        {
            var importer = new Importer(_serialization, _config, _serialization.FileSystem);
            string workspace = Path.Combine(_dir, "imported");
            importer.ExtractZipFile(cpz, workspace);
            // The override must come after extraction and before GetSubject. A subject with the
            // same id still exists in the profile's subjects folder, so without the override the
            // lookup would find that copy and never read the import.
            Subject.SetSubjectsDirectoryOverride(workspace);
            // For an archive exported without the profile, the chart folder has no subject file;
            // this step gives it one, so GetSubject finds a subject at all.
            importer.EnsureAllChartFoldersHaveSubjectFiles(workspace);
            return Subject.GetSubject(_serialization, _config, id);
        }

        [Fact]
        public void ExportedSubjectImportsWithItsCharts()
        {
            string cpz = Export(CreateSubjectWithChart("exp-1"), withProfile: true);

            Subject imported = ImportIntoNewWorkspace(cpz, "exp-1");

            Assert.Equal("Ann", imported.GetInformationItemValue("name.first"));
            // Assert.Single fails unless exactly one chart comes back, so a lost or duplicated
            // chart is caught.
            Chart chart = Assert.Single(imported.GetObjects<Chart>(SerializerKind.CPSpro2010));
            Assert.Equal("Examiner", chart.ExaminerName);
        }

        [Fact]
        public void ChartsExportedWithoutTheProfileGetANewSubjectOnImport()
        {
            string cpz = Export(CreateSubjectWithChart("exp-2"), withProfile: false);

            Subject imported = ImportIntoNewWorkspace(cpz, "exp-2");

            // The subject created on import carries none of the exported information, so
            // name.first reads back as the empty string.
            Assert.Equal("", imported.GetInformationItemValue("name.first"));
            Assert.Single(imported.GetObjects<Chart>(SerializerKind.CPSpro2010));
        }

        [Fact]
        public void ArchiveEntriesOutsideTheWorkspaceAreNotExtracted()
        {
            // Built by hand: one entry under ok/, and one whose "../" would resolve to _dir
            // itself, one level above the ws workspace.
            string cpz = Path.Combine(_dir, "evil.cpz");
            // The archive is saved in _dir, so the folder must exist before Save.
            Directory.CreateDirectory(_dir);
            using (var zip = SubjectArchive.Create())
            {
                zip.AddEntry("ok/inside.txt", "inside");
                zip.AddEntry("../outside.txt", "outside");
                zip.Save(cpz);
            }

            new Importer(_serialization, _config, _serialization.FileSystem).ExtractZipFile(cpz, Path.Combine(_dir, "ws"));

            // The normal entry proves that extraction ran; the other entry must not appear in
            // _dir.
            Assert.True(File.Exists(Path.Combine(_dir, "ws", "ok", "inside.txt")));
            Assert.False(File.Exists(Path.Combine(_dir, "outside.txt")));
        }

        // LegacyImporter.ConvertLegacySubject's steps into the workspace (it takes its serializers from Global, whose start needs WPF).
        private void ImportLegacy(string folder, string id)
        {
            // GetSubjectsDirectory already returns the imported workspace, because the caller sets
            // the override before importing.
            string dest = Path.Combine(Subject.GetSubjectsDirectory(_serialization, SerializerKind.CPSpro2010, _config), id);
            var legacySubject = _serialization.GetSerializer<Subject>(SerializerKind.Legacy);
            legacySubject.IgnoreValidationErrors = false;
            Subject subject = legacySubject.Deserialize(Path.Combine(folder, id + ".BIO"), Encoding.UTF8);
            _serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010).Serialize(subject, Path.Combine(dest, subject.Id + ".cps"));
            var legacyChart = _serialization.GetSerializer<Chart>(SerializerKind.Legacy);
            var cpsChart = _serialization.GetSerializer<Chart>(SerializerKind.CPSpro2010);
            foreach (string file in Directory.GetFiles(folder, id + ".C??"))
            {
                Chart chart = legacyChart.Deserialize(file, Encoding.UTF8);
                // The chart number comes from the last two characters of the legacy name:
                // "leg-1.C02" gives "02", then 2, then "leg-1_02.cps" in the chart serializer's
                // folder.
                string chartPath = Path.Combine(dest, cpsChart.GetSerializationDirectoryName(), string.Format("{0}_{1:00}.cps", id, int.Parse(file.Substring(file.Length - 2))));
                cpsChart.Serialize(chart, chartPath);
                // Reads the written chart back and passes it with the legacy chart to
                // CompareCharts, so each file's conversion is checked as a round trip.
                CPSCore.CPSUtil.CompareCharts(cpsChart.Deserialize(chartPath, Encoding.UTF8), chart);
            }
        }

        [Fact]
        public void SubjectsExportedToALegacyFolderImportWithTheirCharts()
        {
            string legacy = Path.Combine(_dir, "legacy");
            var ids = new[] { "leg-1", "leg-2" };
            foreach (string id in ids)
            {
                Subject subject = Subject.CreateNewSubject(_serialization, _config, id);
                subject.GetInformationItemCreate("firstname", "string", "Ann", false);
                subject.Save(SerializerKind.CPSpro2010);
                for (int n = 1; n <= 2; n++)
                {
                    var start = new DateTime(2024, 5, n, 10, 0, 0);
                    Chart chart = subject.CreateNewChart("chart-" + n, new ChartUpdateInfo { ExamStart = start, ExamEnd = start.AddSeconds(10) });
                    // The first sample is n, so each chart's data differs and the final check can
                    // tell the charts apart.
                    chart.AddChannel(new Channel(SignalDescriptor.FromLegacyIndex(1), new double[] { n, -20, 30, 30 }, 1, 0, 30));
                    chart.Questions.Add(new Question(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(20), Answer.Yes, "R" + n, QuestionType.Relevant, "Did you?", null));
                    chart.Save(SerializerKind.CPSpro2010);
                }

                // As User.ExportLegacy: <folder>\<id>\<id>.BIO and <id>.C01, .C02 by chart index.
                string folder = Path.Combine(legacy, id);
                subject.GetSerializer(SerializerKind.Legacy).Serialize(subject, Path.Combine(folder, id + ".BIO"));
                foreach (Chart chart in subject.GetObjects<Chart>(SerializerKind.CPSpro2010))
                    _serialization.GetSerializer<Chart>(SerializerKind.Legacy).Serialize(chart, Path.Combine(folder, string.Format("{0}.C{1:00}", id, chart.Index + 1)));
            }

            // Set only after the export, so the source subjects stay in the profile folder while
            // the imports land in "imported".
            Subject.SetSubjectsDirectoryOverride(Path.Combine(_dir, "imported"));
            foreach (string id in ids)
                ImportLegacy(Path.Combine(legacy, id), id);

            foreach (string id in ids)
            {
                Subject imported = Subject.GetSubject(_serialization, _config, id);
                Assert.Equal("Ann", imported.GetInformationItemValue("firstname"));
                // The charts are sorted by ExamStart, and the starts differ by n days, so
                // charts[0] is the chart made with n = 1.
                var charts = imported.GetObjects<Chart>(SerializerKind.CPSpro2010).OrderBy(c => c.ExamStart).ToList();
                Assert.Equal(2, charts.Count);
                for (int n = 1; n <= 2; n++)
                {
                    Assert.Equal(new[] { n, -20.0, 30, 30 }, charts[n - 1].GetChannelsEnumerable().Single().RawData.ToArray());
                    Question q = charts[n - 1].Questions.Single();
                    // The expected 3.0 is the third TimeSpan passed to the Question constructor
                    // when the chart was built.
                    Assert.Equal(("R" + n, "Did you?", 3.0), (q.Label, q.Text, q.TimeAnswer.TotalSeconds));
                }
            }
        }

        [Fact]
        public void BiographyEditKeepsSexMaritalStatusEducationAndEthnicity()
        {
            Subject subject = CreateSubjectWithChart("bio-1");
            SubjectProvider provider = SubjectProvider.Create(subject);
            provider.Sex = "Female";
            provider.MaritalStatus = "CivilUnion";
            provider.Educations = new List<string> { "Some college" };
            provider.Ethnicities = new List<string> { "Asian" };

            // BioEditorWindow.AcceptSubject hands back what SetSubject showed: the Sex and Marital combos' provider
            // values, the text of the editable Education and Ethnicity combos.
            provider.FirstName = "Beth";
            // Assigning each property its own value copies what the editor showed back into the
            // subject, as AcceptSubject does; the test checks that nothing is lost on that trip.
            provider.Sex = provider.Sex;
            provider.MaritalStatus = provider.MaritalStatus;
            // Only the first education and the first ethnicity are handed back, matching the
            // single-text combos; with one entry each, the lists survive unchanged.
            provider.Educations = new List<string> { provider.FirstEducation };
            provider.Ethnicities = new List<string> { provider.FirstEthnicity };
            subject.Save(SerializerKind.CPSpro2010);

            Subject reread = Subject.GetSubject(_serialization, _config, "bio-1");
            // The provider's FirstName writes the firstname item, which is separate from the
            // name.first item set when the subject was created.
            Assert.Equal(("Beth", "Female", "CivilUnion"), (reread.GetInformationItemValue("firstname"), reread.GetInformationItemValue("sex"), reread.GetInformationItemValue("maritalstatus")));
            Assert.Equal(("Some college", "Asian"), (reread.GetInformationItemValue("educations.education"), reread.GetInformationItemValue("ethnicities.ethnicity")));
        }
    }
}
