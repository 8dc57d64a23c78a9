/*
 * Represents the functionality-check subject, which has a fixed Id and lives in one shared
 * per-machine directory. That directory sits under CommonApplicationData in ExampleVendor/CPS,
 * with a "vN" folder added when the entry assembly's major version is above 2. Exists only probes
 * for the directory and file. GetSubject deserializes from that location, and LoadFromArchive
 * loads from a caller-given folder and repoints the instance's storage there. GetSubjectDirectory
 * builds the path once, creating the directory if needed and granting full access, then caches it.
 * Chart.ConfigureSerialization checks for this Id and stores charts in that cached directory.
 */
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using System;
using System.IO;
using System.Reflection;

namespace CPSCore.CPS
{
    public class FunctionalityCheckSubject : Subject
    {

        /// <summary>
        /// Set on the first GetSubjectDirectory call and never reset. Directory creation and the
        /// permission change therefore happen at most once per process.
        /// </summary>
        private static string m_fnCheckSubjectDirectory;


        public static string FunctionalityCheckSubjectId
        {
            get { return ".fn-check"; }
        }
        public string ArchivePath { get; private set; }
        public bool IsArchive { get; private set; }

        // mostly internal since we need to avoid creating meta-files.
        internal FunctionalityCheckSubject(ISerialization serialization, IReadOnlyConfig config)
            : base(serialization, config, FunctionalityCheckSubjectId)
        {
        }

        public static bool Exists(ISerialization serialization)
        {
            string directory = string.Empty;

            // For an entry assembly at version 3.x the result is
            // CommonApplicationData/ExampleVendor/CPS/v3/.fn-check/ with a trailing separator. For
            // 2.x there is no "v" folder.
            string rootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine("ExampleVendor", "CPS"));
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly.GetName().Version.Major > 2)
            {
                rootDir = Path.Combine(rootDir, "v" + assembly.GetName().Version.Major.ToString());
            }
            directory = Path.Combine(rootDir, ".fn-check") + Path.DirectorySeparatorChar;
            // See if the directory exists
            if (serialization.FileSystem.DirectoryExists(directory))
            {
                // Now check for a file
                string filename = Path.Combine(directory, FunctionalityCheckSubjectId + ".cps");
                // Returns true only when both the directory and the ".fn-check.cps" file are
                // present. Nothing is created.
                if (serialization.FileSystem.FileExists(filename))
                {
                    return true;
                }
            }
            return false;
        }

        public static FunctionalityCheckSubject GetSubject(ISerialization serialization)
        {
            string directory = string.Empty;

            string rootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine("ExampleVendor", "CPS"));
            Assembly assembly = Assembly.GetEntryAssembly();
            if (assembly.GetName().Version.Major > 2)
            {
                rootDir = Path.Combine(rootDir, "v" + assembly.GetName().Version.Major.ToString());
            }

            directory = Path.Combine(rootDir, ".fn-check") + Path.DirectorySeparatorChar;

            // Make sure that the directory exists
            if (serialization.FileSystem.DirectoryExists(directory) == false)
            {
                // Unlike GetSubjectDirectory, a missing directory is not created here; the method
                // returns null instead.
                return null;
            }

            Serializer<Subject> returnValue;
            Subject subject = null;
            returnValue = serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010);
            string filename = Path.Combine(directory, FunctionalityCheckSubjectId + ".cps");
            // Attempt to open the Subject
            try
            {
                // Any exception from deserialization is swallowed and yields null.
                subject = returnValue.Deserialize(filename);
            }
            catch
            {
                // Something has happened, probably the file got corrupted
                subject = null;
            }
            // The "as" cast also returns null when the file deserializes to a Subject that is not
            // a FunctionalityCheckSubject.
            return subject as FunctionalityCheckSubject;
        }

        public static FunctionalityCheckSubject LoadFromArchive(ISerialization serialization, string archiveFilepath)
        {
            Serializer<Subject> returnValue = serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010);
            FunctionalityCheckSubject subject = null;
            try
            {
                // The archive path is treated as the folder that directly contains
                // ".fn-check.cps".
                string filename = Path.Combine(archiveFilepath, $"{FunctionalityCheckSubjectId}.cps");

                // archived exams might only support FnCheck, so we'll try to open it as such, but could fail if the 
                // file(s) being opened don't have the expected Id
                subject = returnValue.Deserialize(filename) as FunctionalityCheckSubject;
                if (subject != null)
                {
                    subject.IsArchive = true;
                    subject.ArchivePath = archiveFilepath;
                    // Swaps in a serialization object rooted at the archive folder, passing the
                    // old one along. Paths derived from it then point into the archive rather than
                    // the shared directory.
                    subject.m_serializable = new Subject.SerializableObjectImpl(serialization, subject.m_serializable, subject, archiveFilepath, subject.FileNameWithoutExtension);
                }
            }
            catch
            {
                subject = null;
            }
            return subject;
        }
        
        public static string GetSubjectDirectory(ISerialization serialization)
        {
            if (m_fnCheckSubjectDirectory == null)
            {
                string rootDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine("ExampleVendor", "CPS"));
                Assembly assembly = Assembly.GetEntryAssembly();
                if (assembly.GetName().Version.Major > 2)
                {
                    rootDir = Path.Combine(rootDir, "v" + assembly.GetName().Version.Major.ToString());
                }
                string directory = Path.Combine(rootDir, ".fn-check") + Path.DirectorySeparatorChar;

                // Make sure that the directory exists
                if (serialization.FileSystem.DirectoryExists(directory) == false)
                {
                    serialization.FileSystem.CreateDirectory(directory);
                }
                // Fix the permissions on the directory
                serialization.FileSystem.SetFullAccess(directory);
                m_fnCheckSubjectDirectory = directory;
            }
            return m_fnCheckSubjectDirectory;
        }

        public override string GetSubjectDirectory(SerializerKind kind)
        {
            // Archives use their own folder; every other instance uses the shared cached
            // directory. The same directory is returned for every SerializerKind.
            var retVal = (this.IsArchive ? this.ArchivePath : GetSubjectDirectory(m_serialization));

            if (retVal.EndsWith(Path.DirectorySeparatorChar) == false)
            {
                // The shared path already ends in a separator, but ArchivePath may not. For
                // example, "archive" becomes "archive" plus the separator.
                retVal += Path.DirectorySeparatorChar;
            }

            return retVal;
        }
    }
}
