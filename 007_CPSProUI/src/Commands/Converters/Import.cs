/*
 * Four import commands bring outside data into the application, and a Root placeholder throws if
 * it is ever executed. The legacy command converts a chosen folder into a new subject, saves
 * history metadata on it, and then opens the subject list. The CPSpro2010 command hands a single
 * picked file to an Importer. The DACA and question-set commands collect files from a chosen
 * folder, then process them on a background thread while reporting to an ImportDialog. Every
 * import command first refuses to run while video is recording, and each one's can-execute
 * delegate returns true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using CPSCore.CPS;
using CPSProUI.QuestionEditor.Model;
using static CPSProUI.NavigationManager;

namespace CPSProUI.Commands.Converters
{
    public class Import
    {
        /// <summary>
        /// Its can-execute delegate still returns true, so availability alone does not keep callers
        /// away from the throw.
        /// </summary>
        public static Command Root = new Command(
            (object parameter) =>
            {
                // This should never get called, so if it does, we need to know that something went horribly wrong.
                throw new NotImplementedException();
            }, (object parameter) =>
            {
                return true;
            });
        /// <summary>
        /// Imports a legacy subject and converts any CPSpro 2012 and earlier objects to Fusion objects
        /// </summary>
        public static Command CPSLegacy = new Command(
            (object parameter) =>
            {
                // Each import command starts with this guard, which shows an error and stops while
                // a video recording is active.
                if (Prinonia.Media.MediaHelper.IsVideoRecording)
                {
                    ShowError(i18n.I18n.tr("cpsproi18n_import__error_cannot_import_while_video_recording"), i18n.I18n.tr(""));
                    return;
                }
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                string importPath;

                // Set the initial directory to the subject directory
                Prinonia.Core.Config.IConfig config = Global.UserProfileManager.CurrentProfile.Config;
                // The browser opens in the subjects directory for the default serializer kind,
                // which may differ from the CPSpro2010 directory used as the destination below.
                importPath = Subject.GetSubjectsDirectory(Global.Serialization, default(Prinonia.Core.IO.SerializerKind), config);

                dialog.ShowNewFolderButton = false;
                dialog.Description = i18n.I18n.tr("");
                dialog.SelectedPath = importPath;

                // Nothing further happens unless the user confirms with OK. Cancelling leaves no
                // trace.
                if (dialog.ShowDialog(new Win32Window(System.Windows.Application.Current.MainWindow)) == DialogResult.OK)
                {
                    string subjectId = "";
                    try
                    {
                        // Check if a subject with the given name exists. CPS folder names cannot be have the same name due them to being unable to be case sensitive
                        subjectId = Path.GetFileName(dialog.SelectedPath);
                        string[] subjectIds = Subject.GetSubjectIds(Global.Serialization, config);
                        bool subjectIdIsValid = true;
                        foreach (string s in subjectIds)
                        {
                            // The comparison ignores case, so picking a folder named "smith" is
                            // rejected when a subject "Smith" already exists.
                            if (string.Compare(subjectId, s, true) == 0)
                            {
                                subjectIdIsValid = false;
                                break;
                            }
                        }

                        if (!subjectIdIsValid)
                        {
                            ShowError(i18n.I18n.tr("cpsproi18n_import__subject_with_id_exists"), i18n.I18n.tr(""));
                            return;
                        }

                        // Select the encoding of the legacy file
                        var imp = new Window_Controls.ImportSubject() { Path = dialog.SelectedPath, Owner = System.Windows.Application.Current.MainWindow };
                        var result = imp.ShowDialog();
                        // If the encoding dialog does not return true, the import ends without an
                        // error message.
                        if (!(bool)result)
                        {
                            return;
                        }

                        // The legacy files are read with the code page chosen in the ImportSubject
                        // window.
                        Encoding encoding = Encoding.GetEncoding(imp.SelectedEncodingInfo.CodePage);

                        string path;
                        string newSubjectDir;
                        newSubjectDir = Subject.GetSubjectsDirectory(Global.Serialization, Prinonia.Core.IO.SerializerKind.CPSpro2010, config);
                        // The format puts no separator between the directory and the id, so
                        // "D:\Subjects\" with "Smith" gives "D:\Subjects\Smith\".
                        path = string.Format("{0}{1}\\", newSubjectDir, subjectId);

                        Subject fusionSubject = null;

                        try
                        {
                            // The converter writes the new subject under path. When it returns
                            // null, the metadata and saving steps are skipped, but the subject
                            // list is still shown below.
                            fusionSubject = LegacyImporter.ConvertLegacySubject(dialog.SelectedPath, path, encoding, imp.IgnoreValidationErrors);
                            if (fusionSubject != null)
                            {
                                // One history string, such as "Fusion(<assembly version>),
                                // CPSLegacy, <local time>", is shared by the subject, its charts
                                // and its scores.
                                var historyMetadata = string.Format("Fusion({0}), CPSLegacy, {1}", typeof(App).Assembly.GetName().Version, DateTime.Now);
                                fusionSubject.SetMetadata(-1, historyMetadata);
                                fusionSubject.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);

                                // Charts flagged as requiring newer software are not saved. An
                                // error is shown for each such chart, and the loop goes on with
                                // the next one.
                                foreach (Chart chart in fusionSubject.GetObjects<Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010))
                                {
                                    chart.Metadata.Add(historyMetadata);

                                    if (!chart.RequiresNewerSoftware)
                                    {
                                        chart.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                                    }
                                    else
                                    {
                                        NavigationManager.ShowChartRequiresNewerVersionError(chart, i18n.I18n.tr("cpsproi18n_error_saving_chart_requires_newer_software"));
                                    }
                                }

                                // Add the history metadata to all calculated test results
                                foreach (Prinonia.Polygraph.Analysis.NumericalScore ts in fusionSubject.GetObjects<Prinonia.Polygraph.Analysis.NumericalScore>(Prinonia.Core.IO.SerializerKind.CPSpro2010))
                                {
                                    // Each numerical score gets the same history entry and is
                                    // saved back in CPSpro2010 format.
                                    ts.Metadata.Add(historyMetadata);
                                    ts.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                                }
                            }
                        }
                        finally
                        {
                            // The finally block deactivates the converted subject even when saving
                            // fails, before any catch below runs.
                            if (fusionSubject != null)
                            {
                                fusionSubject.Deactivate();
                            }
                        }
                        // This runs only if conversion and saving threw nothing, and it opens the
                        // subject list with the imported id.
                        CPSProUI.Commands.Subjects.Subject.ShowList.Execute(subjectId);
                    }
                    catch (Prinonia.Core.ValidationException manex)
                    {
                        Log.LogError("A validation error prevented a legacy subject to be imported", manex);
                        ShowError(i18n.I18n.tr("cpsproi18n_legacyimport__validationerrormessage",subjectId), i18n.I18n.tr("cpsproi18n_general_import_error_title"));
                    }
                    catch (Exception e)
                    {
                        // Any other failure is logged and its raw message is shown under the
                        // generic import-error title.
                        Log.LogError(null, e);
                        ShowError(e.Message, i18n.I18n.tr("cpsproi18n_general_import_error_title"));
                    }
                }
            },(object parameter) =>
            {
                return true;
            });

        /// <summary>
        /// Imports a CPSpro 2010 or later object
        /// </summary>
        public static Command CPSpro2010 = new Command(
            (object parameter) =>
            {
                if (Prinonia.Media.MediaHelper.IsVideoRecording)
                {
                    ShowError(i18n.I18n.tr("cpsproi18n_import__error_cannot_import_while_video_recording"), i18n.I18n.tr(""));
                    return;
                }

                string fileToImport = null;
                try
                {
                    // The picker starts in the user's Personal folder. A null result skips the
                    // import without any message.
                    fileToImport = NavigationManager.ShowOpenFileDialog(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                        i18n.I18n.tr(""),
                        "CPSpro Fusion Files or Archive|*.cps;*.cpz|CPSpro Fusion Data File (*.cps)|*.cps|CPSpro Fusion Archive (*.cpz)|*.cpz|All Files (*.*)|*.*");
                    if (fileToImport != null)
                    {
                        // The Importer is built from the current global serialization, profile
                        // config and file system, and it does all the work for the chosen file.
                        Importer importer = new Importer(Global.Serialization, Global.UserProfileManager.CurrentProfile.Config, Global.FileSystem);
                        importer.ImportObject(fileToImport);
                    }
                }
                catch (Exception exp)
                {
                    // fileToImport is still null here if the dialog itself threw, so the log line
                    // then ends with an empty name.
                    Log.LogError("An import error occured while attempting to import a CPSpro object. The file name was: " + fileToImport , exp);
                    // Only CRC data errors are turned into a message here. Every other exception
                    // is rethrown with its original stack to the caller of the command.
                    if (exp.Message.StartsWith("Data error (cyclic redundancy check)", StringComparison.OrdinalIgnoreCase))
                    {
                        NavigationManager.ShowError(i18n.I18n.tr(""), i18n.I18n.tr("cpsproi18n_global__general_error_title"));
                    }
                    else
                    {
                        throw;
                    }

                }
            },
            (object parameter) =>
            {
                return true;
            });

        /// <summary>
        /// Imports DACA files.
        /// </summary>
        public static Command DACA = new Command(
            (object parameter) =>
            {
                if (Prinonia.Media.MediaHelper.IsVideoRecording)
                {
                    ShowError(i18n.I18n.tr("cpsproi18n_import__error_cannot_import_while_video_recording"), i18n.I18n.tr(""));
                    return;
                }

                // Only a folder is chosen. The files inside it are found by extension pattern
                // below.
                FolderBrowserDialog folderDialog = new FolderBrowserDialog();

                folderDialog.ShowNewFolderButton = false;
                folderDialog.Description = i18n.I18n.tr("cpsproi18n_importdacadialog__select_folder");

                if (folderDialog.ShowDialog(new Win32Window(System.Windows.Application.Current.MainWindow)) == DialogResult.OK)
                {
                    // Set up the dialog
                    ImportDialog dlg = NavigationManager.ShowImportDialog();
                    dlg.Header = i18n.I18n.tr("cpsproi18n_importdacadialog__header");
                    dlg.OnProgress(i18n.I18n.tr("cpsproi18n_importdacadialog__reading_directory"), 0, 100);
                    System.Windows.Forms.Application.DoEvents();

                    // Collect files up for import
                    List<string> filesToImport = new List<string>();
                    string theDir = folderDialog.SelectedPath;
                    // Each index i from 0 to 15 yields a pattern with a two-digit number, such as
                    // "*.03A" for i = 3 or "*.15A" for i = 15. Files are gathered pattern by
                    // pattern in that order.
                    string extFormat = "*.{0:00}A";
                    for (int i = 0; i < 16; i++)
                    {
                        string spec = string.Format(extFormat, i);
                        foreach (string fileName in Directory.EnumerateFiles(theDir, spec, SearchOption.TopDirectoryOnly))
                        {
                            filesToImport.Add(fileName);
                        }
                    }
                    // Import
                    Thread importThread = new Thread(() =>
                    {
                        // imported counts only charts that were added successfully. It is reported
                        // at the end even if the outer loop fails midway.
                        int imported = 0;
                        try
                        {
                            // This list holds the names of subjects already confirmed or created
                            // in this run. For files "A.01A" and "A.02A" with an existing subject
                            // A, the user is asked once and, after Yes, the second file is added
                            // without asking again. After No, the question repeats for every
                            // further file of A.
                            List<string> subjectsCreated = new List<string>();
                            Prinonia.Core.Serialization ser = Global.Serialization;
                            Prinonia.Core.Config.IConfig config = Global.UserProfileManager.CurrentProfile.Config;

                            for (int i = 0; i < filesToImport.Count; i++)
                            {
                                string fileName = filesToImport[i];
                                dlg.OnProgress(i18n.I18n.tr("cpsproi18n_importdacadialog__importing", fileName), i, filesToImport.Count);

                                bool shouldAdd = true;
                                // The subject name is the file name without its extension, so
                                // "Smith.03A" maps to subject "Smith".
                                string subjectName = Path.GetFileNameWithoutExtension(fileName);
                                Subject subject = null;
                                if (Subject.Exists(Global.Serialization, config, subjectName))
                                {
                                    // If this subject was not created during this import, ask whether the chart should be added to it.
                                    shouldAdd = subjectsCreated.Contains(subjectName);

                                    // The existing subject is loaded before the user is asked, so
                                    // a Yes reuses it instead of creating a new one.
                                    subject = Subject.GetSubject(ser, config, subjectName);

                                    if (!shouldAdd)
                                    {
                                        if (NavigationManager.ShowConfirmation(i18n.I18n.tr("cpsproi18n_importdacadialog__subject_exists"),
                                            i18n.I18n.tr("cpsproi18n_importdacadialog__subject_exists_header")) == MessageBoxResult.Yes)
                                        {
                                            shouldAdd = true;
                                        }
                                    }
                                }

                                if (shouldAdd)
                                {
                                    // subject is null here only when no subject by that name
                                    // existed, so a new one is created, tagged with the app
                                    // version and saved before charts are added.
                                    if (subject == null)
                                    {
                                        subject = Subject.CreateNewSubject(ser, config, subjectName);
                                        subject.SetMetadata(-1, "imported-with=CPS Fusion v" + typeof(App).Assembly.GetName().Version.ToString());
                                        subject.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                                    }

                                    if (!subjectsCreated.Contains(subjectName))
                                    {
                                        subjectsCreated.Add(subjectName);
                                    }

                                    try
                                    {
                                        // The file is parsed with the DACA serializer. A chart
                                        // whose ChartId already exists for the subject is only
                                        // logged and is still added.
                                        Prinonia.Core.IO.Serializer<Chart> serializer = ser.GetSerializer<Chart>(Prinonia.Core.IO.SerializerKind.DACA);
                                        Chart chart = serializer.Deserialize(fileName, null);
                                        // Did this chart already exist?
                                        if (subject.GetObjects<Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010).FirstOrDefault(c => c.ChartId == chart.ChartId) != null)
                                        {
                                            Log.LogMessage("The DACA chart being imported (" + chart.ChartId + ") already exists for subject: " + subject.Id
                                                + ". This operation will silentyl overwrite the existing chart!");
                                        }
                                        subject.AddObject(chart);
                                        // The count rises only after AddObject returns, so failed
                                        // files are not counted.
                                        imported++;
                                    }
                                    catch (Exception x)
                                    {
                                        NavigationManager.ShowError(string.Format(i18n.I18n.tr("cpsproi18n_importdacadialog__import_file_error"), fileName),
                                            i18n.I18n.tr("cpsproi18n_importdacadialog__import_file_error_title"));
                                        Log.LogError("Error deserializing DACA", x);
                                    }
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            Log.LogError("Error importing DACA", x);
                            NavigationManager.ShowError(x.Message, i18n.I18n.tr("cpsproi18n_importdacadialog__import_file_error_title"));
                        }
                        // The final report sets progress to 1 of 1 with the number of charts
                        // imported.
                        dlg.OnProgress(string.Format(i18n.I18n.tr("cpsproi18n_importdacadialog__imported_0"), imported), 1, 1);
                    });
                    importThread.Start();
                }
            },
            (object parameter) =>
            {
                return true;
            });
        /// <summary>
        /// Imports question sets from various folders.
        /// </summary>
        public static Command QuestionSets = new Command(
            (object parameter) =>
            {
                if (Prinonia.Media.MediaHelper.IsVideoRecording)
                {
                    ShowError(i18n.I18n.tr("cpsproi18n_import__error_cannot_import_while_video_recording"), i18n.I18n.tr(""));
                    return;
                }

                FolderBrowserDialog folderDialog = new FolderBrowserDialog();
                folderDialog.ShowNewFolderButton = false;
                folderDialog.Description = i18n.I18n.tr("cpsproi18n_import_question_sets__select_folder");

                if (folderDialog.ShowDialog(new Win32Window(System.Windows.Application.Current.MainWindow)) == DialogResult.OK)
                {
                    string sourceFolder = folderDialog.SelectedPath;
                    var filesToImport = new List<string>();

                    try
                    {
                        // Collect relevant files for import
                        var fileExtensions = new[] { ".lxq", ".exam", ".qls", ".ques" };
                        foreach (var ext in fileExtensions)
                        {
                            filesToImport.AddRange(Directory.EnumerateFiles(sourceFolder, "*" + ext, SearchOption.TopDirectoryOnly));
                        }

                        // With no matching files, an error is shown and no destination is asked
                        // for.
                        if (filesToImport.Count == 0)
                        {
                            NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_import_question_sets__no_files_found"),
                                i18n.I18n.tr("cpsproi18n_import_question_sets__no_files_found_title"));
                            return;
                        }

                        // Select destination folder
                        var destFolderDialog = new FolderBrowserDialog();
                        destFolderDialog.ShowNewFolderButton = true;
                        destFolderDialog.Description = i18n.I18n.tr("cpsproi18n_import_question_sets__select_destination");

                        if (destFolderDialog.ShowDialog(new Win32Window(System.Windows.Application.Current.MainWindow)) != DialogResult.OK)
                        {
                            return;
                        }

                        string destinationFolder = destFolderDialog.SelectedPath;

                        // Setup import dialog
                        ImportDialog dlg = NavigationManager.ShowImportDialog();
                        dlg.Header = i18n.I18n.tr("cpsproi18n_import_question_sets__header");
                        dlg.OnProgress(i18n.I18n.tr("cpsproi18n_import_question_sets__reading_files"), 0, 100);
                        System.Windows.Forms.Application.DoEvents();

                        // Import files
                        Thread importThread = new Thread(() =>
                        {
                            try
                            {
                                int imported = 0;
                                int totalFiles = filesToImport.Count;

                                foreach (var filePath in filesToImport)
                                {
                                    string fileName = Path.GetFileName(filePath);
                                    // The extension is lowered so that ".QUES" or ".Lxq" match the
                                    // comparisons below.
                                    string fileExtension = Path.GetExtension(filePath).ToLower();

                                    // Progress uses the success count, not the loop position, so
                                    // with 2 failures among 5 files the bar shows 3 of 5 until the
                                    // final report.
                                    dlg.OnProgress(i18n.I18n.tr("cpsproi18n_import_question_sets__processing_file", fileName),
                                        imported, totalFiles);
                                    System.Windows.Forms.Application.DoEvents();

                                    try
                                    {
                                        // Build destination file path
                                        string destFilePath = Path.Combine(destinationFolder, fileName);

                                        if (fileExtension == ".ques")
                                        {
                                            // .ques files are direct copy
                                            File.Copy(filePath, destFilePath, true);
                                        }
                                        else if (fileExtension == ".lxq" || fileExtension == ".exam" || fileExtension == ".qls")
                                        {
                                            // Convert legacy files to .ques format
                                            var questionSet = QuestionListProvider.Load(filePath, true);
                                            if (questionSet != null)
                                            {
                                                // Change extension to .ques for output
                                                string outputFileName = Path.GetFileNameWithoutExtension(filePath) + ".ques";
                                                string outputFilePath = Path.Combine(destinationFolder, outputFileName);
                                                questionSet.SaveAsTemplate(outputFilePath, true);
                                            }
                                        }

                                        // Every file that reaches this line without throwing is
                                        // counted, whichever branch it took.
                                        imported++;
                                    }
                                    catch (Exception fileEx)
                                    {
                                        Log.LogError($"Error processing file: {fileName}", fileEx);
                                        NavigationManager.ShowError(
                                            i18n.I18n.tr("cpsproi18n_import_question_sets__file_error", fileName, fileEx.Message),
                                            i18n.I18n.tr("cpsproi18n_import_question_sets__error_title"));
                                    }
                                }

                                // The completion message reports imported and total counts as
                                // strings, and sets progress to full.
                                dlg.OnProgress(i18n.I18n.tr("cpsproi18n_import_question_sets__completed",
                                    imported.ToString(), totalFiles.ToString()), totalFiles, totalFiles);
                            }
                            catch (Exception ex)
                            {
                                Log.LogError("Error during question set import", ex);
                                NavigationManager.ShowError(ex.Message,
                                    i18n.I18n.tr("cpsproi18n_import_question_sets__error_title"));
                            }
                        });
                        // Once Start returns, the surrounding try no longer sees errors from the
                        // import itself.
                        importThread.Start();
                    }
                    catch (Exception ex)
                    {
                        Log.LogError("An error occurred during question set import", ex);
                        NavigationManager.ShowError(ex.Message,
                            i18n.I18n.tr("cpsproi18n_import_question_sets__error_title"));
                    }
                }
            },
            (object parameter) =>
            {
                return true;
            });


    }
}
