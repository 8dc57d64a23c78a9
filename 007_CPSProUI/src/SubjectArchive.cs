using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zip;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("CPSProUI.Tests")]

namespace CPSProUI
{
    /// <summary>
    /// Writes the subject archive (.cpz) that ExportDialog saves and Importer reads back: one
    /// folder per subject id holding the subject file and the chosen files, each at its path
    /// relative to the subject's directory (charts/, scores, videos/, attachments/, ...).
    /// </summary>
    public static class SubjectArchive
    {
        /// <summary>Creates an empty archive in the encoding every CPS archive uses.</summary>
        public static ZipFile Create()
        {
            var zip = new ZipFile(Encoding.UTF8);
            zip.AlternateEncoding = Encoding.UTF8;
            zip.AlternateEncodingUsage = ZipOption.AsNecessary;
            zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
            return zip;
        }

        /// <summary>
        /// Adds one subject: its folder, and each file (the subject file among them when chosen)
        /// under the folder its place in subjectDirectory gives it. Returns the bytes added.
        /// </summary>
        public static long AddSubject(ZipFile zip, string subjectId, string subjectDirectory, IEnumerable<string> files)
        {
            string parentPath = subjectId + "/";
            if (!zip.ContainsEntry(parentPath))
                zip.AddDirectoryByName(parentPath);

            string baseDir = Path.GetFullPath(subjectDirectory);
            long size = 0;
            foreach (var file in files)
            {
                string relativeDir = Path.GetDirectoryName(Path.GetRelativePath(baseDir, Path.GetFullPath(file)));
                string folder = parentPath + (string.IsNullOrEmpty(relativeDir) ? "" : relativeDir.Replace('\\', '/') + "/");
                if (zip.ContainsEntry(folder + Path.GetFileName(file)))
                    continue;
                zip.AddFile(file, folder);
                size += new FileInfo(file).Length;
            }
            return size;
        }
    }
}
