using System;
using System.Globalization;
using System.IO;
using System.Resources;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Xunit;

namespace CPSProUI.Tests
{
    /// <summary>
    /// The start path's non-UI half: the first profile is built from the embedded default config and
    /// upgraded by 007's transformer, as Global's static constructor joins them; the i18n strings are
    /// embedded under the name I18n's ResourceManager loads.
    /// </summary>
    public class StartupProfileTests
    {
        internal static Stream DefaultConfig()
        {
            return typeof(UserProfileConfigUpgradeTransformer).Assembly.GetManifestResourceStream("CPSProUI.Resources.default-config.xml");
        }

        [Fact]
        public void FirstStart_CreatesTheProfileFromTheDefaultConfigAndUpgradesIt()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cps-profiles-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            try
            {
                var manager = new UserProfileManager(new DefaultFileSystem(), dir, "English", DefaultConfig, new UserProfileConfigUpgradeTransformer());
                var config = manager.CurrentProfile.Config;
                var node = (IConfigNode)config;

                Assert.True(config.UpgradeExceptions == null || config.UpgradeExceptions.Count == 0);
                Assert.Equal(new UserProfileConfigUpgradeTransformer().MostRecentVersion, config.FileVersion);
                Assert.Equal("English", node.GetString("ui-flags.language"));
                // Nodes the transformer adds on top of the default config.
                Assert.NotNull(node.GetNode("devices.device-list.CPSproSimulator.source"));
                Assert.NotNull(node.GetNode("annotations.annotation-memo"));
                Assert.True(Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Length > 0);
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
