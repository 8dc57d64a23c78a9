/*
 * Migrates one legacy subject folder into the newer layout. The .bio subject file, the chart files
 * ending in two digits and the score files ending in a digit are each read with the Legacy
 * serializer and written with the CPSpro2010 serializer under the destination folder. Referenced
 * videos and loose .wmv files are copied into a videos folder. Before a chart is written, some of
 * its edits are shifted by one onset unit and its video links are redirected or dropped, and each
 * written chart is read back and compared. PreviewConvertLegacySubject only reads the subject
 * record and writes nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using CPSCore;
using CPSCore.CPS;
using Prinonia.Polygraph.Analysis;
using Chart = CPSCore.CPS.Chart;

namespace CPSProUI {
    class LegacyImporter {
        /// <summary>
        /// Converts one legacy subject folder into destSubjectPath and returns the subject, or null
        /// when no .bio file is found; a null encoding falls back to the system ANSI code page.
        /// </summary>
        public static Subject ConvertLegacySubject(string srcSubjectPath, string destSubjectPath, Encoding encoding, bool ignoreValidationErrors) {
            // Registering CodePagesEncodingProvider makes code-page encodings available on .NET
            // Core, where GetEncoding(0) then yields the system ANSI code page; the registration
            // must come before that call.
            if (encoding == null) {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                encoding = Encoding.GetEncoding(0);
            }

            if (!Directory.Exists(srcSubjectPath)) {
                throw new DirectoryNotFoundException(srcSubjectPath);
            }

            Subject convertedSubject = null;

            var replacedVideoFiles = new List<string>();

            var legacySubjectSerializer = Global.Serialization.GetSerializer<Subject>(Prinonia.Core.IO.SerializerKind.Legacy);
            // The flag is set only on the legacy subject reader; the chart and score readers
            // fetched later do not get it.
            legacySubjectSerializer.IgnoreValidationErrors = ignoreValidationErrors;

            var cpsSubjectSerializer = Global.Serialization.GetSerializer<Subject>(Prinonia.Core.IO.SerializerKind.CPSpro2010);

            // Every destination path below is built by plain string concatenation, so the folder
            // string must end in a backslash.
            if (!destSubjectPath.EndsWith("\\")) {
                destSubjectPath = destSubjectPath + "\\";
            }

            // The subject id is the last folder name. "C:\old\1234" splits to [..., "1234"]. With
            // a trailing backslash, "C:\old\1234\" ends in an empty element, so the one before it
            // is taken. The .bio file must be named after that folder, for example
            // "C:\old\1234\1234.bio".
            string[] subjectPath = srcSubjectPath.Split(Path.DirectorySeparatorChar);
            string subjectId = null;

            if (!srcSubjectPath.EndsWith("\\")) {
                subjectId = subjectPath[subjectPath.Length - 1];
                srcSubjectPath = srcSubjectPath + "\\";
            } else {
                subjectId = subjectPath[subjectPath.Length - 2];
            }

            try {
                var bioFilePath = string.Format("{0}{1}.bio", srcSubjectPath, subjectId);
                // Without the .bio file nothing is created and the method returns null.
                if (File.Exists(bioFilePath)) {
                    //  create the directory
                    if (!Directory.Exists(destSubjectPath)) {
                        Directory.CreateDirectory(destSubjectPath);
                    }

                    //  deserialize the subject
                    convertedSubject = legacySubjectSerializer.Deserialize(bioFilePath, encoding);

                    //  serialize the subject with CPS 3 serializer
                    string subjectPath2 = string.Format("{0}{1}.cps", destSubjectPath, convertedSubject.Id);
                    // The videos folder is built from the subject's RootDirectoryPath rather than
                    // from destSubjectPath.
                    string videoDir = string.Format("{0}videos\\", convertedSubject.RootDirectoryPath);
                    // Any existing target is deleted first, so the serializer writes a fresh file.
                    if (File.Exists(subjectPath2)) {
                        File.Delete(subjectPath2);
                    }

                    cpsSubjectSerializer.Serialize(convertedSubject, subjectPath2);

                    //  deserialize each chart
                    var charts = new List<Chart>();
                    var dir = new DirectoryInfo(srcSubjectPath);
                    FileInfo[] chartFiles = dir.GetFiles(convertedSubject.Id + ".c*", SearchOption.TopDirectoryOnly);
                    var legacyChartSerializer = Global.Serialization.GetSerializer<Chart>(Prinonia.Core.IO.SerializerKind.Legacy);
                    var cpsChartSerializer = Global.Serialization.GetSerializer<Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                    foreach (FileInfo chartFile in chartFiles) {
                        //  make sure we're not dealing with any other file containing the 
                        //  subject ID followed by the .c character
                        if (!Char.IsDigit(chartFile.Name[chartFile.Name.Length - 1]) || !Char.IsDigit(chartFile.Name[chartFile.Name.Length - 2])) {
                            continue;
                        }

                        Chart chart = legacyChartSerializer.Deserialize(chartFile.FullName, encoding);

                        //  create the "Other" directory if it doesn't exist
                        var serializationSubDir = cpsChartSerializer.GetSerializationDirectoryName();
                        string chartPath = string.Format("{0}{1}\\{2}_{3:00}.cps", destSubjectPath, serializationSubDir, subjectId, int.Parse(chartFile.Name.Substring(chartFile.Name.Length - 2)));

                        if (!Directory.Exists(Path.GetDirectoryName(chartPath))) {
                            Directory.CreateDirectory(Path.GetDirectoryName(chartPath));
                        }

                        //  delete the file
                        if (File.Exists(chartPath)) {
                            File.Delete(chartPath);
                        }

                        //  moved edits related to issues with Global.UnDisturbed (0 value) colliding
                        foreach (var channel in chart.GetChannelsEnumerable()) {
                            //  copy off the edits to surrogate list
                            var edits = channel.GetEditsEnumerable().ToArray();
                            foreach (var edit in edits) {
                                //  check for pre-existing 0 Onset edits
                                if (edit.IsQuestionIgnore()) {
                                    channel.RemoveEdit(edit);

                                    //  double-post the edit with a positive Onset
                                    var newEdit = new Edit(edit.Type, edit.Onset + 1, Math.Abs(edit.Onset + 1));
                                    channel.AddEdit(newEdit);
                                } else if (edit.IsSegmentIgnore()) {
                                    channel.RemoveEdit(edit);

                                    var newEdit = new Edit(edit.Type, edit.Onset - 1, Math.Abs(edit.Onset - 1));
                                    channel.AddEdit(newEdit);
                                }
                            }
                        }

                        // Move / rename video and remove erroneous video links from the Chart
                        if (chart.VideoFiles.Count > 0) {
                            // The loop walks a copy because it removes and adds entries in
                            // chart.VideoFiles.
                            var videoFilesToRemove = new List<string>(chart.VideoFiles);
                            foreach (var legacyVideoFilePath in videoFilesToRemove) {
                                // Track moved videos in list so we don't duplicate file
                                replacedVideoFiles.Add(legacyVideoFilePath);

                                if (File.Exists(legacyVideoFilePath)) {
                                    // Move video file
                                    if (!Directory.Exists(videoDir)) {
                                        Directory.CreateDirectory(videoDir);
                                    }

                                    var legacyVideoFileName = Path.GetFileName(legacyVideoFilePath);
                                    // The value returned by CopyFileUnconditionally replaces the
                                    // old path in chart.VideoFiles. References to missing files
                                    // are simply removed.
                                    legacyVideoFileName = Global.FileSystem.CopyFileUnconditionally(legacyVideoFilePath, string.Format("{0}{1}", videoDir, legacyVideoFileName));

                                    // Update reference
                                    chart.VideoFiles.Remove(legacyVideoFilePath);
                                    chart.VideoFiles.Add(legacyVideoFileName);
                                } else {
                                    // Remove reference to missing video file, it is invalid anyway
                                    chart.VideoFiles.Remove(legacyVideoFilePath);
                                }
                            }
                        }

                        //  serialize the chart with CPS 3 serializer
                        cpsChartSerializer.Serialize(chart, chartPath);

                        // We're done mangling this chart, store in subject so it gets serialized later.
                        charts.Add(chart);

                        //  test deserialize for validation
                        var deserChart = cpsChartSerializer.Deserialize(chartPath, encoding);
                        CPSUtil.CompareCharts(deserChart, chart);
                    }

                    //  deserialize numerical scores
                    var dir2 = new DirectoryInfo(srcSubjectPath);
                    FileInfo[] scoreFiles2 = dir2.GetFiles("*.ss*", SearchOption.TopDirectoryOnly);

                    var legacyScoreSerializer = Global.Serialization.GetSerializer<NumericalScore>(Prinonia.Core.IO.SerializerKind.Legacy);
                    var cpsScoreSerializer = Global.Serialization.GetSerializer<NumericalScore>(Prinonia.Core.IO.SerializerKind.CPSpro2010);

                    //  serialize numerical scores with CPS 3 serializer
                    foreach (FileInfo scoreFile in scoreFiles2) {
                        // skip other files starting and/or ending in ss
                        if (!Char.IsDigit(scoreFile.Name[scoreFile.Name.Length - 1])) {
                            continue;
                        }

                        var score = legacyScoreSerializer.Deserialize(scoreFile.FullName, encoding);

                        //  serialize the score with CPS 3 serializer
                        var newSerializationDir = cpsScoreSerializer.GetSerializationDirectoryName();
                        string scorePath = string.Format("{0}{1}\\{2}.cps", destSubjectPath, newSerializationDir, score.Name);

                        if (!Directory.Exists(Path.GetDirectoryName(scorePath))) {
                            Directory.CreateDirectory(Path.GetDirectoryName(scorePath));
                        }

                        //  delete the file
                        if (File.Exists(scorePath)) {
                            File.Delete(scorePath);
                        }

                        // The score is tied to the converted subject and the current profile
                        // config before it is serialized, which relies on the subject having been
                        // read earlier in this call.
                        score.AssignToContainerObject(Global.Serialization, Global.UserProfileManager.CurrentProfile.Config, convertedSubject);
                        cpsScoreSerializer.Serialize(score, scorePath);
                    }

                    // Copy every video file we haven't already handled.
                    var directories = Directory.GetFiles(srcSubjectPath, "*.wmv");
                    // Any .wmv file in the top level of the source folder is copied unless its
                    // full path matches, ignoring case, a path already recorded from a chart.
                    foreach (var directoryName in directories) {
                        var videoFileName = Path.GetFullPath(directoryName);
                        var removing = false;
                        foreach (var uh in replacedVideoFiles) {
                            var uhFileName = Path.GetFullPath(uh);
                            if (string.Compare(videoFileName, uhFileName, true) == 0) {
                                removing = true;
                                break;
                            }
                        }
                        if (removing) {
                            continue;
                        }

                        Global.FileSystem.CopyFileUnconditionally(directoryName, string.Format("{0}{1}", videoDir, Path.GetFileName(directoryName)));
                    }
                }
            } catch (Exception ex) {
                // On any failure the whole destination folder is removed recursively, including
                // content that was there before this call. The exception is then rethrown with its
                // original stack.
                if (Directory.Exists(destSubjectPath)) {
                    Directory.Delete(destSubjectPath, true);
                }

                throw;
            }

            return convertedSubject;
        }

        /// <summary>
        /// Reads only the subject record, using the same encoding default and subject id rules as
        /// ConvertLegacySubject, and touches no destination. Returns null when the .bio file is
        /// absent.
        /// </summary>
        public static Subject PreviewConvertLegacySubject(string srcSubjectPath, Encoding encoding, bool ignoreValidationErrors) {
            if (encoding == null) {
                Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                encoding = Encoding.GetEncoding(0);
            }

            if (!Directory.Exists(srcSubjectPath)) {
                throw new DirectoryNotFoundException(srcSubjectPath);
            }

            Subject convertedSubject = null;

            var legacySubjectSerializer = Global.Serialization.GetSerializer<Subject>(Prinonia.Core.IO.SerializerKind.Legacy);
            legacySubjectSerializer.IgnoreValidationErrors = ignoreValidationErrors;

            string[] subjectPath = srcSubjectPath.Split(Path.DirectorySeparatorChar);
            string subjectId = null;

            if (!srcSubjectPath.EndsWith("\\")) {
                subjectId = subjectPath[subjectPath.Length - 1];
                srcSubjectPath = srcSubjectPath + "\\";
            } else {
                subjectId = subjectPath[subjectPath.Length - 2];
            }

            try {
                var bioFilePath = string.Format("{0}{1}.bio", srcSubjectPath, subjectId);
                if (File.Exists(bioFilePath)) {
                    //  deserialize the subject
                    convertedSubject = legacySubjectSerializer.Deserialize(bioFilePath, encoding);
                }
            } catch (Exception ex) {
                throw;
            }

            return convertedSubject;
        }
    }
}
