using System;
using System.IO;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;

namespace MiroTro
{
    public class Fusion1xMigrator
    {
        /// <summary>
        /// Relative folder fragment; Path.Combine joins it with the platform's separator.
        /// </summary>
        private static readonly string  prinoniaCPS = Path.Combine("Prinonia", "CPS");
        private readonly string         prinoniaCommonPath;

        public Fusion1xMigrator()
        {
            // Rooted in the machine-wide application data folder, so all users on a machine
            // resolve the same path.
            prinoniaCommonPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                prinoniaCPS);
        }

        /// <summary>
        /// True only when a ".migrated" marker file exists there; a missing folder also gives
        /// false.
        /// </summary>
        public bool CheckMigrated()
        {
            if (File.Exists(Path.Combine(prinoniaCommonPath, ".migrated")))
            {
                return true;
            }
            return false;
        }

        public void MigrateCommonAppData()
        {
        }

        public void MigrateLocalAppSettings()
        {
        }

        public void MigrateUserProfiles()
        {
        }
    }
}
