using Prinonia.Polygraph.Analysis;
using Prinonia.Polygraph;
using System;
using System.Linq;
using System.IO;
using System.Xml.Serialization;

namespace CPSProUI {
    class pREVIEW {
        public static bool ExeExists() {
            var apploc = System.IO.Path.GetDirectoryName(typeof(App).Assembly.Location);
            var fullpath = Path.Combine(apploc, "pREVIEW.exe");
            return File.Exists(fullpath);
        }

        /// <summary>
        /// Writes the chart where pREVIEW.exe reads it, blocks until that program exits, then
        /// removes the chart file.
        /// </summary>
        public static void Launch(CPSCore.CPS.Chart chart) {
            string subjectId = chart.SubjectId;
            string subjectStartupPath = Path.Combine(CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, Prinonia.Core.IO.SerializerKind.CPSpro2010, Global.UserProfileManager.CurrentProfile.Config), subjectId);

            //  validate the subject's existence
            if (!Directory.Exists(subjectStartupPath)) {
                throw new DirectoryNotFoundException(subjectStartupPath);
            }

            //  prepare the rapid opening directory
            var cpsChartSerializer = chart.GetSerializer(Prinonia.Core.IO.SerializerKind.Legacy);

            //  prepare the export path for the current chart
            string chartPath = string.Format("D#-{0}-X.{1}A", subjectId, chart.Index.ToString("00"));
            var previewLooksInDir = Path.Combine(subjectStartupPath, "pREVIEW");
            if (!Directory.Exists(previewLooksInDir)) {
                Directory.CreateDirectory(previewLooksInDir);
            }

            var path = Path.Combine(previewLooksInDir, chartPath);

            // Always write a file, in case it's somehow changed
            cpsChartSerializer.Serialize(chart, path, FileMode.Create);

            //  build the startup argument string
            var apploc = System.IO.Path.GetDirectoryName(typeof(App).Assembly.Location);
            var fullpath = Path.Combine(apploc, "pREVIEW.exe");
            string startupArg = string.Format("\"{0}\" \"{1}\"", path, previewLooksInDir);

            //  launch pREVIEW in single chart (rapid open) mode
            System.Diagnostics.Process.Start(fullpath, startupArg).WaitForExit();

            //  delete the chart from the rapid open directory
            File.Delete(path);

            //  clean up the rapid opening directory, or show what is left in it
            if (Directory.GetFileSystemEntries(previewLooksInDir).Length != 0) {
                System.Diagnostics.Process.Start("explorer.exe", previewLooksInDir);
            } else {
                Directory.Delete(previewLooksInDir, true);
            }
        }
    }
}
