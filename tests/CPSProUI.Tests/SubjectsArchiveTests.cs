using System;
using System.IO;
using System.Linq;
using System.Text;
using CPSCore.CPS;
using CPSProUI;
using Ionic.Zip;
using Prinonia.Core;
using Prinonia.Core.IO;
using Xunit;

namespace CPSProUI.Tests
{
    /// <summary>
    /// The .cpz export and import: subjects written by SubjectArchive (as ExportDialog writes them)
    /// and read back by Importer's extraction into a workspace, as the archive import does.
    /// </summary>
    [CollectionDefinition("Subjects workspace", DisableParallelization = true)]
    public sealed class SubjectsWorkspaceCollection { }

    // The subjects folder override is process-wide, so these run alone.
    [Collection("Subjects workspace")]
    public sealed class SubjectsArchiveTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "cpsproui-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Serialization _serialization;
        private readonly Prinonia.Core.Config.IConfig _config;

        public SubjectsArchiveTests()
        {
            // Set up as Global does: profile with the subjects folder, serialization over the common folder (it places the shipped schemas there).
            string common = Path.Combine(_dir, "common");
            string config = "<?xml version=\"1.0\" encoding=\"utf-8\"?><config version=\"1.0\">" +
                "<node name=\"ui-flags\"><node name=\"language\" type=\"String\">en</node></node>" +
                "<node name=\"folders\"><node name=\"subjects\"><node name=\"CPSpro2010\" type=\"Path\">" + Path.Combine(_dir, "subjects") + "</node></node></node>" +
                "<node name=\"infotypes\">" + InfoType("string") + InfoType("list", "list") + "</node></config>";
            var fileSystem = new DefaultFileSystem();
            var profiles = new UserProfileManager(fileSystem, Path.Combine(_dir, "profiles"), "en", () => new MemoryStream(Encoding.UTF8.GetBytes(config)), null);
            _config = profiles.CurrentProfile.Config;
            _serialization = new Serialization(common, profiles, fileSystem);
            _serialization.Register(typeof(Subject), SerializerKind.CPSpro2010, typeof(CPSCore.IO.Subject.XMLSerializer));
            _serialization.Register(typeof(Chart), SerializerKind.CPSpro2010, typeof(CPSCore.IO.Chart.XMLSerializer));
        }

        public void Dispose()
        {
            Subject.RestoreSubjectsDirectory();
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        private static string InfoType(string name, string baseType = "string") =>
            "<node name=\"" + name + "\"><node name=\"base\" type=\"String\">" + baseType + "</node><node name=\"none\"/></node>";

        private Subject CreateSubjectWithChart(string id)
        {
            Subject subject = Subject.CreateNewSubject(_serialization, _config, id);
            subject.GetInformationItemCreate("name.first", "string", "Ann", false);
            subject.Save(SerializerKind.CPSpro2010);
            var start = new DateTime(2024, 5, 1, 10, 0, 0);
            subject.CreateNewChart("chart-1", new ChartUpdateInfo { ExamStart = start, ExamEnd = start.AddSeconds(10), ExaminerName = "Examiner" })
                   .Save(SerializerKind.CPSpro2010);
            return subject;
        }

        private string Export(Subject subject, bool withProfile)
        {
            var files = subject.GetObjectsFileInfo<Chart>().Select(f => f.FullName).ToList();
            if (withProfile)
                files.Insert(0, subject.GetFullPath(SerializerKind.CPSpro2010));
            string cpz = Path.Combine(_dir, subject.Id + ".cpz");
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
            Subject.SetSubjectsDirectoryOverride(workspace);
            importer.EnsureAllChartFoldersHaveSubjectFiles(workspace);
            return Subject.GetSubject(_serialization, _config, id);
        }

        [Fact]
        public void ExportedSubjectImportsWithItsCharts()
        {
            string cpz = Export(CreateSubjectWithChart("exp-1"), withProfile: true);

            Subject imported = ImportIntoNewWorkspace(cpz, "exp-1");

            Assert.Equal("Ann", imported.GetInformationItemValue("name.first"));
            Chart chart = Assert.Single(imported.GetObjects<Chart>(SerializerKind.CPSpro2010));
            Assert.Equal("Examiner", chart.ExaminerName);
        }

        [Fact]
        public void ChartsExportedWithoutTheProfileGetANewSubjectOnImport()
        {
            string cpz = Export(CreateSubjectWithChart("exp-2"), withProfile: false);

            Subject imported = ImportIntoNewWorkspace(cpz, "exp-2");

            Assert.Equal("", imported.GetInformationItemValue("name.first"));
            Assert.Single(imported.GetObjects<Chart>(SerializerKind.CPSpro2010));
        }

        [Fact]
        public void ArchiveEntriesOutsideTheWorkspaceAreNotExtracted()
        {
            string cpz = Path.Combine(_dir, "evil.cpz");
            Directory.CreateDirectory(_dir);
            using (var zip = SubjectArchive.Create())
            {
                zip.AddEntry("ok/inside.txt", "inside");
                zip.AddEntry("../outside.txt", "outside");
                zip.Save(cpz);
            }

            new Importer(_serialization, _config, _serialization.FileSystem).ExtractZipFile(cpz, Path.Combine(_dir, "ws"));

            Assert.True(File.Exists(Path.Combine(_dir, "ws", "ok", "inside.txt")));
            Assert.False(File.Exists(Path.Combine(_dir, "outside.txt")));
        }
    }
}
