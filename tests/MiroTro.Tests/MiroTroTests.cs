/*
 * Checks that Fusion1xMigrator.CheckMigrated reports true exactly when the .migrated marker exists
 * under the machine-wide Prinonia\CPS data folder; the test creates and then removes that marker
 * itself.
 */
using System;
using System.IO;
using MiroTro;
using Xunit;

namespace MiroTro.Tests {
    public class MiroTroTests {
        [Fact]
        public void CheckMigrated_IsTrueOnlyWithTheMarkerFile() {
            string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string prinonia = Path.Combine(common, "Prinonia");
            string marker = Path.Combine(prinonia, "CPS", ".migrated");
            // If the machine already has the marker, the first check would mean nothing, so the
            // test stops here.
            Assert.False(File.Exists(marker), "a real migration marker exists on this machine");
            // Remembered so that the finally block deletes the Prinonia folder only if this test
            // created it.
            bool createdFolder = !Directory.Exists(prinonia);
            var migrator = new Fusion1xMigrator();
            try {
                Assert.False(migrator.CheckMigrated());
                Directory.CreateDirectory(Path.GetDirectoryName(marker));
                File.WriteAllText(marker, "");
                Assert.True(migrator.CheckMigrated());
            } finally {
                File.Delete(marker);
                if (createdFolder && Directory.Exists(prinonia))
                    Directory.Delete(prinonia, true);
            }
        }
    }
}
