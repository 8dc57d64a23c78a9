using System;
using System.Globalization;
using System.IO;
using System.Resources;
using CPSCore.CPS;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Xunit;

namespace CPSProUI.Tests
{
    /// <summary>
    /// The start path's non-UI half: the first profile is built from the embedded default config and
    /// upgraded by 007's transformer, and the serializers are set up over the common folder, as Global's
    /// static constructor joins them; the i18n strings are embedded under the name I18n's ResourceManager loads.
    /// </summary>
    // The subjects folder override is process-wide (SubjectsArchiveTests), so this runs alone.
    [Collection("Subjects workspace")]
    public class StartupProfileTests
    {
        internal static Stream DefaultConfig()
        {
            return typeof(UserProfileConfigUpgradeTransformer).Assembly.GetManifestResourceStream("CPSProUI.Resources.default-config.xml");
        }

        [Fact]
        public void FirstStart_OnAnEmptyAppDataFolderWithNoInstallerFile_ListsASavedSubject()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cps-start-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Global's start: no .installer file gives no language; the profile comes from the default config.
                var fileSystem = new DefaultFileSystem();
                var manager = new UserProfileManager(fileSystem, Path.Combine(dir, "profiles") + Path.DirectorySeparatorChar, null, DefaultConfig, new UserProfileConfigUpgradeTransformer());
                var config = manager.CurrentProfile.Config;
                var node = (IConfigNode)config;

                Assert.True(config.UpgradeExceptions == null || config.UpgradeExceptions.Count == 0);
                Assert.Equal(new UserProfileConfigUpgradeTransformer().MostRecentVersion, config.FileVersion);
                Assert.Equal("English", node.GetString("ui-flags.language"));
                // Nodes the transformer adds on top of the default config (the question editor's option lists among them).
                Assert.NotNull(node.GetNode("devices.device-list.CPSproSimulator.source"));
                Assert.NotNull(node.GetNode("questioneditor.saveactivelistaction"));
                Assert.NotNull(node.GetNode("annotations.annotation-memo"));
                Assert.True(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length > 0);

                // InitSerializers: serialization over the (empty) common app-data folder; a subject saved there is listed as the subject list lists it.
                var serialization = new Serialization(Path.Combine(dir, "common"), manager, fileSystem);
                serialization.Register(typeof(Subject), SerializerKind.CPSpro2010, typeof(CPSCore.IO.Subject.XMLSerializer));
                node.SetValue("folders.subjects.CPSpro2010", Path.Combine(dir, "subjects"));
                Subject.CreateNewSubject(serialization, config, "s-1").Save(SerializerKind.CPSpro2010);

                var subjects = Subject.GetSubjects(serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010), config, (id, path, e) => throw e);
                Assert.Equal("s-1", Assert.Single(subjects).Id);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void I18nStrings_LoadUnderTheResourceNameI18nUses()
        {
            var manager = new ResourceManager("CPSProUI.i18n.strings", typeof(UserProfileConfigUpgradeTransformer).Assembly);

            Assert.Equal("Chart {0}", manager.GetString("cpsproi18n_universal__chart_space", CultureInfo.InvariantCulture));
            Assert.Null(manager.GetString("no-such-key", CultureInfo.InvariantCulture));
        }
    }
}
