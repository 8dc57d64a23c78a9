using System;
using System.Collections.Generic;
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
    /// The preference panels label a visible node of the sections PreferencesDialog lists as "cpsproi18n_pref--"
    /// plus its path and a choice as that key plus "." and the choice in lower case (hidden nodes get no row); the confirmation dialog reads
    /// "cpsproi18n_pref_" plus the dialog's path plus ".dont-show-message". Built over the first profile (default
    /// config upgraded by 007's transformer), every such key stands in the strings I18n loads.
    /// </summary>
    public class PreferenceStringsTests
    {
        private static readonly string[] Sections =
        {
            "folders", "channels", "devices", "annotations", "scoring", "question-intervals", "questions-sequences",
            "user-measurements", "subject-information", "audio-video", "examiner", "email", "styling", "ui-flags",
            "printing", "account", "reporting"
        };

        [Fact]
        public void PreferenceKeysBuiltFromTheDefaultProfile_AreInTheStrings()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cps-profiles-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            try
            {
                var assembly = typeof(UserProfileConfigUpgradeTransformer).Assembly;
                var manager = new UserProfileManager(new DefaultFileSystem(), dir, "English",
                    () => assembly.GetManifestResourceStream("CPSProUI.Resources.default-config.xml"), new UserProfileConfigUpgradeTransformer());
                var strings = new ResourceManager("CPSProUI.i18n.strings", assembly);
                var root = (IConfigNode)manager.CurrentProfile.Config;
                var missing = new List<string>();
                void Check(string key)
                {
                    if (strings.GetString(key, CultureInfo.InvariantCulture) == null) missing.Add(key);
                }
                void Walk(IConfigNode node)
                {
                    Check("cpsproi18n_pref--" + node.GetNodePath());
                    for (int i = 0; i < node.ChoicesCount; i++)
                        Check("cpsproi18n_pref--" + node.GetNodePath() + "." + node.GetChoice(i).ToLower());
                    foreach (var child in node.Children)
                        if (child.Visible) Walk(child);
                }

                foreach (var section in Sections)
                {
                    var node = root.GetNode(section);
                    if (node != null) Walk(node);
                }
                foreach (var dialog in root.GetNode("confirmation-dialogs").Children)
                    Check("cpsproi18n_pref_" + dialog.GetNodePath() + ".dont-show-message");

                Assert.Empty(missing);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }
    }
}
