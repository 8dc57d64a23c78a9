/*
 * Imports subject files, chart files, question templates and zipped archives into the subjects
 * workspace. The route is chosen by file extension and, for .cps files, by the type the serializer
 * detects. Single subject and chart imports ask the user through dialogs and finish in the dialog
 * handlers. ImportSubject and ImportChart therefore keep what they found in the instance fields,
 * and the handlers call ClearCachedObjects when they finish. An archive is extracted in one of
 * three ways: into a new folder, into a temporary workspace for viewing, or into a temporary
 * folder whose new subjects are then copied into the current workspace. Several paths switch the
 * subjects directory with SetSubjectsDirectoryOverride before reading subjects, so the order of
 * override, extraction and lookup matters.
 */
using CPSCore.CPS;
using CPSProUI.Commands;
using CPSProUI.i18n;
using CPSProUI.Providers;
using NLog;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.Media;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using static CPSProUI.Commands.Subjects.Subject;
using FileInfo = Prinonia.Core.IO.FileInfo;

namespace CPSProUI
{
	/// <summary>
	/// One instance holds the state of one pending dialog-driven import; starting another import
	/// before the first dialog closes overwrites the fields that the first dialog's handlers will
	/// read.
	/// </summary>
	public class Importer
	{
        #region "Members"
        /// <summary>
        /// Chart waiting for the user's answer in one of the chart import dialogs; set in
        /// ImportChart and read by the accept handlers.
        /// </summary>
        Chart m_ChartToLoad;
		/// <summary>
		/// Subject deserialized from the file being imported, or null if the file could not be read
		/// as a subject.
		/// </summary>
		Subject m_SubjectToImport;
        /// <summary>
        /// Subject with the same ID already in the workspace, or the existing subject a chart
        /// belongs to.
        /// </summary>
        Subject m_MatchingSubject;
		/// <summary>
		/// Folder to copy when the subject file sits in a folder of its own name; being static, it
		/// is shared by every Importer instance.
		/// </summary>
		static DirectoryInfo m_SubjectProfileFolder;
        /// <summary>
        /// The subject file given to ImportSubject, kept for the copy or move done after the dialog
        /// is accepted.
        /// </summary>
        FileInfo m_FileToImport;
        private readonly Serialization m_serialization;
        private readonly IReadOnlyConfig m_config;
        private readonly IFileSystem m_fileSystem;
        #endregion

        #region Private methods
        /// <summary>
        /// Returns the fixed folder CPSSUBJECT directly under the user temp path, for example
        /// ...\Temp\CPSSUBJECT, since GetTempPath ends with a separator. Any copy left there by an
        /// earlier import is deleted first, so each use starts from an empty location; the folder
        /// itself is not created here. On failure the error is logged and shown and null is
        /// returned, and every caller stops when it gets null.
        /// </summary>
        private string PrepareTemporarySubjectWorkspacePath()
        {
            string tempPath = string.Format("{0}{1}", Path.GetTempPath(), "CPSSUBJECT");
            try
            {
                if (Directory.Exists(tempPath))
                {
                    // Called before the recursive delete so restricted entries left by an earlier
                    // extraction do not make the delete fail.
                    m_fileSystem.SetFullAccess(tempPath);
                    Console.WriteLine("Deleting " + tempPath);
                    Directory.Delete(tempPath, true);
                }
            }
            catch (Exception ex)
            {
                Log.LogError("An error occured while trying to delete the temporary subject workspace folder.", ex);
                NavigationManager.ShowError(string.Format(I18n.tr("cpsproi18n_importarchive__error_temp_location"), tempPath), I18n.tr("cpsproi18n_importarchive__error_title"));
                // Null tells the caller to abort; the user has already seen the error at this
                // point.
                tempPath = null;
            }
            return tempPath;
        }

        /// <summary>
        /// The three dependencies are stored once and shared by every import path; none of them is
        /// checked for null.
        /// </summary>
        public Importer(Serialization serialization, IReadOnlyConfig config, IFileSystem fileSystem)
        {
            m_serialization = serialization;
            m_config = config;
            m_fileSystem = fileSystem;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Imports the given object.
        /// </summary>
        /// <param name="filepath"></param>
        public void ImportObject(string filepath)
        {
            //Can't import while recording or we'll mess things up
            if (MediaHelper.IsVideoRecording)
            {
                // Only an info toast is shown; nothing is read or changed while a recording runs.
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_import__error_cannot_import_while_video_recording"), Prinonia.Controls.NotificationType.Info);
                return;
            }

            //Check the file extension, as this will help in deciding what type of object it is
            String ext = Path.GetExtension(filepath);
            // Lowercased so .CPS or .Cpz still match the case labels. An extension without a case,
            // including no extension at all, falls out of the switch and nothing happens.
            ext = ext.ToLower();

            switch (ext)
            {
                case ".cps"://A subject or a chart
                {
                    // The .cps extension is shared by subjects, charts and measurement
                    // collections, so the file content decides. A null result means the file could
                    // not be classified, and the import stops with an error.
                    var serFileInfo = m_serialization.DetermineFileType(filepath);
                    if (serFileInfo == null)
                    {
                        NavigationManager.ShowError(I18n.tr("cpsproi18n_error_determining_filetype_import"), I18n.tr("cpsproi18n_importer__import_error"));
                        return;
                    }
                    //Ok, we've determined the file type
                    if (serFileInfo.Type == typeof(Subject))
                    {
                        // While a temporary workspace override is active, such as the one set by a
                        // view-only archive import, the user must confirm. Accepting restores the
                        // normal workspace first, so the subject lands in the regular subjects
                        // directory. The method returns at once and the import runs later inside
                        // the accept handler.
                        if (CPSCore.CPS.Subject.IsSubjectsDirectoryOverride)
                        {
                            ConfirmationDialog confDialog = NavigationManager.ShowConfirmationDialog(I18n.tr("cpsproi18n_import_temporaryworkspace_warning_message"));
                            confDialog.CompleteAccept += (sender, e) =>
                            {
                                Commands.Subjects.Subject.RestoreSubjectsWorkspace.Execute(null);
                                ImportSubject(serFileInfo);
                            };
                            confDialog.CompleteCancel += (sender, e) =>
                            {
                                // Cancelling imports nothing and leaves the override in place.
                                NavigationManager.Navigate();
                            };
                            return;
                        }
                        else
                        {
                            ImportSubject(serFileInfo);
                            return;
                        }
                        
                    }
                    else if (serFileInfo.Type == typeof(Chart))
                    {
                        // Same confirmation as for subjects, so a chart is never imported while
                        // the temporary workspace is active unless the user agrees to leave it.
                        if (CPSCore.CPS.Subject.IsSubjectsDirectoryOverride)
                        {
                            ConfirmationDialog confDialog = NavigationManager.ShowConfirmationDialog(I18n.tr("cpsproi18n_import_temporaryworkspace_warning_message"));
                            confDialog.CompleteAccept += (sender, e) =>
                            {
                                Commands.Subjects.Subject.RestoreSubjectsWorkspace.Execute(null);
                                ImportChart(serFileInfo);
                            };
                            confDialog.CompleteCancel += (sender, e) =>
                            {
                                NavigationManager.Navigate();
                            };
                            return;
                        }
                        else
                        {
                            ImportChart(serFileInfo);
                            return;
                        }
                    }
                    else if (serFileInfo.Type == typeof(Prinonia.Polygraph.Analysis.UserMeasurementsCollection))
                    {
                        // Measurement collections are recognised but refused, with their own
                        // message rather than the generic unsupported-type error below.
                        NavigationManager.ShowError(I18n.tr("cpsproi18n_error_usermeasurements_import_notsupported"), I18n.tr("cpsproi18n_importer__import_error"));
                        return;
                    }
                    else
                    {
                        NavigationManager.ShowError(I18n.tr("cpsproi18n_error_filetype_import_notsupported"), I18n.tr("cpsproi18n_importer__import_error"));
                        return;
                    }
				}
				case ".cpz"://An archive file
				{
                    // Created before the dialog so the save lambda below reads the user's choices
                    // from this same control instance after the dialog closes.
                    var options = new Controls.ArchiveImportOptions();

                    // Functionality-check archives skip the options dialog entirely; true means
                    // the archive has already been opened.
                    if (CheckAndHandleFnCheckArchive(filepath))
                        return;

                    ModalDialogDelegate dialogDelegate = new ModalDialogDelegate(I18n.tr("cpsproi18n_archiveimpopt__archive_import_optio"),
                        (object sender, RoutedEventArgs e) => // User Saves options
                        {
                            // At most one of the three options is acted on, tested in this order;
                            // if none is set, saving does nothing.
                            if (options.OptionNewWorkspace)
                            {
                                System.Windows.Forms.FolderBrowserDialog folderBrowseDialog;
                                string myDocuments;
                                string zipFileNameNoExt;
                                // Loops until the user picks a location where no folder named
                                // after the archive exists yet; cancelling the browser returns
                                // without importing. Example: archive D:\exports\Case7.cpz with
                                // chosen folder C:\Work is extracted into C:\Work\Case7.
                                while (true)
                                {
                                    folderBrowseDialog = new System.Windows.Forms.FolderBrowserDialog();
                                    myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                                    zipFileNameNoExt = System.IO.Path.GetFileNameWithoutExtension(filepath);

                                    folderBrowseDialog.ShowNewFolderButton = true;
                                    folderBrowseDialog.Description = string.Format("Select the location for the new subjects directory. \r\n A new folder named, '{0}' will be created in the chosen location.", zipFileNameNoExt);
                                    folderBrowseDialog.SelectedPath = myDocuments;
                                    // The WinForms browser is given the WPF main window as its
                                    // owner.
                                    if (folderBrowseDialog.ShowDialog(new Win32Window(Application.Current.MainWindow)) != System.Windows.Forms.DialogResult.OK)
                                        return;

                                    var extractPath = string.Format(@"{0}\{1}", folderBrowseDialog.SelectedPath, zipFileNameNoExt);
                                    if (Directory.Exists(extractPath))
                                    {
                                        NavigationManager.ShowError(I18n.tr("cpsproi18n_importer__subject_directory_already_exists_choose"),
                                        I18n.tr("cpsproi18n_importer__archive_extraction_error"), MessageBoxImage.Error);

                                        // Asks again instead of extracting over an existing
                                        // folder.
                                        continue;
                                    }

                                    ExtractZipFile(filepath, extractPath);

                                    // Both the new workspace and the regular subjects directory
                                    // are recorded, the latter read before the override below is
                                    // set.
                                    Global.AddPathToRUF(extractPath);
                                    Global.AddPathToRUF(Subject.GetSubjectsDirectory(m_serialization, SerializerKind.CPSpro2010, m_config));

                                    // From here on subject lookups resolve against the extracted
                                    // folder, and the repair call below depends on that.
                                    Subject.SetSubjectsDirectoryOverride(extractPath);

                                    //Ensure that every chart folder that was extracted has a subject file somewhere in the folder set.
                                    EnsureAllChartFoldersHaveSubjectFiles(extractPath);

                                    //new subjects workspace and not readonly.
                                    CommandBroadcaster.WorkspaceNotReadonly.RefreshCommands();
                                    // Null shows the list without preselecting a subject.
                                    NavigationManager.ShowSubjectList(null);

                                    break;
                                }
                            }
                            else if (options.OptionViewOnly)
                            {
                                //Clear the subject stuffs
                                if (UIContext.CurrentContext.HasSubject)
                                {
                                    // The active subject is released before the temporary folder
                                    // is wiped and refilled.
                                    SubjectProvider.ActiveSubject = null;
                                }

                                // View-only reuses the shared temporary folder, so whatever an
                                // earlier view-only or fn-check extraction left there is
                                // discarded.
                                string extractPath = PrepareTemporarySubjectWorkspacePath();
                                if (extractPath == null)
                                    return;

                                ExtractZipFile(filepath, extractPath);

                                //Switch the working path
                                Subject.SetSubjectsDirectoryOverride(extractPath);

                                //Secure a list of all the extracted subject ids and create subject files for any that are missing.
                                string[] subjectIDsInExtractPath = Subject.GetSubjectIds(m_serialization, m_config);

                                // Same repair as EnsureAllChartFoldersHaveSubjectFiles but without
                                // the notice data section. Readable subjects get file and folder
                                // names aligned with their ID, and IDs without a readable subject
                                // file get a new subject saved.
                                for (int i = 0; i < subjectIDsInExtractPath.Length; i++)
                                {
                                    string subjectId = subjectIDsInExtractPath[i];
                                    var subject = Subject.GetSubject(m_serialization, m_config, subjectId);

                                    if (subject != null)
                                    {
                                        EnsureSubjectDirectoryNameMatchesSubjectID(subject, System.IO.Path.Combine(extractPath, subjectId));
                                    }
                                    else
                                    {
                                        subject = Subject.CreateNewSubject(m_serialization, m_config, subjectId, true);
                                        subject.Save(SerializerKind.CPSpro2010);
                                    }
                                }

                                CommandBroadcaster.WorkspaceNotReadonly.RefreshCommands();

                                // A single-subject archive opens with that subject preselected;
                                // any other count opens the list with none selected.
                                if (subjectIDsInExtractPath.Length == 1)
                                    NavigationManager.ShowSubjectList(subjectIDsInExtractPath[0]);
                                else
                                    NavigationManager.ShowSubjectList(null);
                            }
                            else if (options.OptionCurrentWorkspace)
                            {
                                //Extract to a temporary location, then copy over the subjects that do not exist yet in the current workspace.
                                CPSProUI.Providers.SubjectProvider.ClearCache();
                                // Extraction goes to the temporary folder first, so the archive
                                // never writes directly into the current workspace.
                                string extractPath = PrepareTemporarySubjectWorkspacePath();
                                if (extractPath == null)
                                    return;

                                // The wait cursor and the notification cover the extraction, which
                                // runs inside this dialog handler before the cursor is reset.
                                Application.Current.MainWindow.Cursor = Cursors.Wait;
                                NavigationManager.ShowNotificationDialog(I18n.tr("cpsproi18n_main__extractingsubjects"), false, true);
                                ExtractZipFile(filepath, extractPath);
                                NavigationManager.Navigate();
                                Application.Current.MainWindow.Cursor = Cursors.Arrow;

                                // Current IDs must be read before the override below, while
                                // lookups still point at the current workspace; afterwards they
                                // would list the archive instead.
                                var currentSubjectDir = Subject.GetSubjectsDirectory(m_serialization, m_config);
                                var currentSubjectIDsInWorkspace = new List<string>();

                                var subjectsSerializer = m_serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010);

                                foreach (var currentLocalSubject in Subject.GetSubjects(subjectsSerializer, m_config))
                                {
                                    currentSubjectIDsInWorkspace.Add(currentLocalSubject.Id);
                                }

                                // Switches lookups to the extracted archive so the repair and
                                // enumeration that follow see only archive subjects.
                                Subject.SetSubjectsDirectoryOverride(extractPath);

                                var subjectIdsInArchive = new List<string>();
                                var duplicateSubjects = new List<string>();
                                var failedSubjects = new List<string>();

                                EnsureAllChartFoldersHaveSubjectFiles(extractPath);

                                //For the counter... and move to this separate location
                                foreach (var subject in Subject.GetSubjects(subjectsSerializer, m_config))
                                {
                                    // Archive IDs are collected while the override is active; the
                                    // copy loop below runs after it has been lifted.
                                    subjectIdsInArchive.Add(subject.Id);

                                    //mark it as needing review. but if newer software retain that until it can be opened by newer software.
                                    if (!subject.RequiresNewerSoftware)
                                    {
                                        // The review flag is saved into the extracted copy, so it
                                        // travels with the folder copied below. Subjects that need
                                        // newer software are neither flagged nor re-saved.
                                        subject.RequiresReview = true;
                                        subject.Save(SerializerKind.CPSpro2010);
                                    }
                                }

                                // Lifts the override so that the copies below go into the current
                                // workspace rather than back into the temporary folder.
                                Subject.RestoreSubjectsDirectory();
                                Application.Current.MainWindow.Cursor = Cursors.Wait;
                                NavigationManager.ShowNotificationDialog(I18n.tr("cpsproi18n_main__importingsubjects"), false, true);
                                for (int i = 0; i < subjectIdsInArchive.Count; i++)
                                {
                                    var importSubjectID = subjectIdsInArchive[i];
                                    // Only IDs missing from the workspace are copied; existing
                                    // ones are never overwritten and are reported as duplicates.
                                    // The source is extractPath\ID, the folder name enforced by
                                    // the repair step. removeOriginal deletes each temporary
                                    // folder once its copy reads back, and a null result marks the
                                    // subject as failed.
                                    if (!currentSubjectIDsInWorkspace.Contains(importSubjectID))
                                    {
                                        //should work, just copies the folder right over.
                                        if (CopySubjectFolder(importSubjectID, new System.IO.DirectoryInfo(extractPath + @"\" + importSubjectID), true) == null)
                                        {
                                            failedSubjects.Add(importSubjectID);
                                        }
                                    }
                                    else
                                    {
                                        duplicateSubjects.Add(importSubjectID);
                                    }
                                }

                                NavigationManager.Navigate();

                                Application.Current.MainWindow.Cursor = Cursors.Arrow;
                                CommandBroadcaster.WorkspaceNotReadonly.RefreshCommands();

                                // Example: 10 subjects in the archive, 3 already present and 1
                                // failed copy give importCount 10 - 3 - 1 = 6 and the header 6/10
                                // Subjects Imported, with the four skipped IDs listed one per
                                // line.
                                if (duplicateSubjects.Count > 0 || failedSubjects.Count > 0)
                                {
                                    int subjectCount = subjectIdsInArchive.Count;
                                    int duplicateCount = duplicateSubjects.Count;
                                    int importCount = subjectCount - duplicateCount - failedSubjects.Count;
                                    string subjectsToString = "";
                                    // Builds a newline-separated list, duplicates first and then
                                    // failures, with no leading newline.
                                    foreach (string subjID in duplicateSubjects.Concat(failedSubjects))
                                    {
                                        if (subjectsToString != "")
                                            subjectsToString = subjectsToString + "\n" + subjID;
                                        else
                                            subjectsToString += subjID;
                                    }

                                    var unableDialog = NavigationManager.ShowNotificationDialog("Some subjects already exist or could not be copied, and were not imported. The subjects were:");
                                    unableDialog.Header = importCount.ToString() + "/" + subjectCount.ToString() + " Subjects Imported";
                                    var unableTextBox = new TextBox();
                                    unableTextBox.Margin = new Thickness(5, 2, 5, 2);
									// Capped at 50 units high with scrolling, so a long list does
									// not stretch the dialog.
									unableTextBox.MaxHeight = 50;
                                    unableTextBox.Text = subjectsToString;
                                    unableTextBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                                    unableDialog.Control = unableTextBox;
                                    unableDialog.ShowControl = true;
                                    unableDialog.ShowAcceptButton = true;
                                    // The dialog stays open on accept; unableDialog_CompleteAccept
                                    // then moves on to the subject list.
                                    unableDialog.CloseOnAccept = false;
                                    unableDialog.CompleteAccept += unableDialog_CompleteAccept;
                                }
                                else
                                {
                                    //All moved, let's go.
                                    NavigationManager.ShowSubjectList(null);
                                }
                            }
                        },
                        (object sender, RoutedEventArgs e) =>
                        {
                            // Cancelling the options dialog imports nothing.
                            return;
                        }
                    );
                    NavigationManager.ShowModalDialog(options, dialogDelegate);

                    return;
                }
                case ".ques":
                {
					// Question templates are opened directly in the editor and are not copied
					// anywhere.
					NavigationManager.ShowQuestionTemplateEditor(filepath);
					return;
                }
            }
        }

        /// <summary>
        /// Extracts each entry of the archive under extractPath, overwriting files of the same
        /// name. Entry names are first cleaned, then checked with IsEntryInsideFolder, and entries
        /// that would resolve outside extractPath are skipped without notice. One warning toast
        /// follows the extraction if any name had to be changed.
        /// </summary>
        internal void ExtractZipFile(string zipFilePath, string extractPath)
        {
            var anyFileRenamed = false;
            using (StringWriter zipOpenLogStringWriter = new StringWriter())
            {
                using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(zipFilePath, zipOpenLogStringWriter, System.Text.Encoding.UTF8))
                {
                    //Make sure UTF-8 encoding of ZIP members not marked as encoded is used (pre 1.9.8 CPS)
                    zip.AlternateEncoding = System.Text.Encoding.UTF8;
                    // Always makes the library use UTF-8 for entry names, unlike the AsNecessary
                    // setting used when only probing entries in CheckAndHandleFnCheckArchive.
                    zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.Always;

                    char[] invalidFilenameChars = Path.GetInvalidFileNameChars();
                    // ToArray takes a snapshot because entry names are changed inside the loop.
                    foreach (var e in zip.Entries.ToArray())
                    {
                        string originalName = e.FileName;
                        foreach (var invalidChar in invalidFilenameChars)
                        {
                            // '/' is kept because it separates folders inside the zip. Every other
                            // invalid file name character, including ':' and '\' on Windows,
                            // becomes '_'. Example: 123/charts/a:b.cps becomes 123/charts/a_b.cps.
                            if (invalidChar == '/') continue;
                            e.FileName = e.FileName.Replace(invalidChar, '_');
                        }
                        if (originalName != e.FileName) anyFileRenamed = true;
                        if (!IsEntryInsideFolder(extractPath, e.FileName)) continue;
                        e.Extract(extractPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                    }
                }
            }

            if (anyFileRenamed)
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_toast_import_filesrenamed_due_to_invalid_names"),
                    Prinonia.Controls.NotificationType.Warning);
            }
        }

        /// <summary>
        /// Resolves the entry against the folder and tests, ignoring case, that the full path stays
        /// below it. Leading slashes are trimmed so a rooted name like /123/a.cps is treated as
        /// relative. The separator appended to the base keeps C:\tmp\CPSSUBJECT2\x from matching
        /// the base C:\tmp\CPSSUBJECT. Example: entry ../x.cps under C:\tmp\CPSSUBJECT resolves to
        /// C:\tmp\x.cps and gives false.
        /// </summary>
        private static bool IsEntryInsideFolder(string folder, string entryName)
        {
            string baseFull = System.IO.Path.GetFullPath(folder).TrimEnd('\\', '/') + System.IO.Path.DirectorySeparatorChar;
            string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder, entryName.TrimStart('/')));
            return target.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Import must confirm that a subject that is stored in a directory "Subject Id (n)"
        /// is assuredly seen as that subject. If the subject file has been renamed... enforce renaming the subject file.
        /// </summary>
        /// <param name="subject"></param>
        private void EnsureSubjectDirectoryNameMatchesSubjectID(Subject subject, string path)
        {
            // A trailing separator is removed first; otherwise GetFileName would return an empty
            // folder name and GetDirectoryName the folder itself.
            if (path.EndsWith(@"\"))
                path = path.Substring(0, path.Length - 1);

            string directoryPath = System.IO.Path.GetDirectoryName(path);    // "c:/CPS/Subjects"
            string folder = System.IO.Path.GetFileName(path);      // "Subject Folder Name"

            //naming verification happens here as well
            if (String.Compare(subject.FileNameWithoutExtension, subject.Id) != 0)
            {
                // The file is renamed before the folder, while path still names the old folder.
                // Example: path C:\CPS\Subjects\123 (2) with file old.cps and ID 123 moves the
                // file to C:\CPS\Subjects\123 (2)\123 plus the CPSpro2010 extension.
                string newSubjectFullFilePath = string.Format(@"{0}\{1}.{2}", folder, subject.Id, subject.GetFileNameExtension(SerializerKind.CPSpro2010));
                newSubjectFullFilePath = System.IO.Path.Combine(directoryPath, newSubjectFullFilePath);
                System.IO.File.Move(System.IO.Path.Combine(path, subject.GetFileName(SerializerKind.CPSpro2010)), newSubjectFullFilePath);
            }

            // Then the folder, for example 123 (2), is renamed to the ID, 123. If a folder with
            // that name already exists, nothing is merged and InvalidOperationException reaches
            // the caller, and the file rename above stays in effect.
            if (String.Compare(subject.Id, folder) != 0)
            {
                string newSubjectPath = System.IO.Path.Combine(directoryPath, subject.Id);
                
                if (! Directory.Exists(newSubjectPath))
                {
                    System.IO.Directory.Move(path, newSubjectPath);
                }
                else
                {
                    //A folder for this subject id already exists.
                    throw new InvalidOperationException("The subject needs to be merged with an already existing subject");
                }
            }
        }

        /// <summary>
        /// Goes over every subject ID found by GetSubjectIds, which callers run right after
        /// pointing the subjects directory at extractPath. Readable subjects are normalised by
        /// EnsureSubjectDirectoryNameMatchesSubjectID, whose exception is not caught here. An ID
        /// without a readable subject gets a new subject with an import notice, which is then
        /// saved.
        /// </summary>
        internal void EnsureAllChartFoldersHaveSubjectFiles(string extractPath)
        {
            //Get ALL of the subjects and add a valid subject file in any directories that are missing one.
            //This DOES mean orphaned charts will come back under the new subject id as a newly created subject.
            var subjectIds = Subject.GetSubjectIds(m_serialization, m_config);

            foreach (string subjectId in subjectIds)
            {
                //new subject is there
                var subject = Subject.GetSubject(m_serialization, m_config, subjectId);
                if (subject != null)
                {
                    EnsureSubjectDirectoryNameMatchesSubjectID(subject, System.IO.Path.Combine(extractPath, subjectId));
                }
                else
                {
                    subject = Subject.CreateNewSubject(m_serialization, m_config, subjectId, true);

                    // The notice is stamped with the current time and stored as an RTF item in its
                    // own data section, so it shows as formatted text with the subject.
                    subject.AddDataSection("importInfo", "Import Information").
                        AddItem(DateTime.Now, "application/rtf", "{\\rtf1\\ansi\\ansicpg1252\\uc1\\htmautsp\\deff2{\\fonttbl{\\f0\\fcharset0 Times New Roman;}{\\f2\\fcharset0 Arial;}{\\f3\\fcharset0 Tahoma;}}{\\colortbl\\red0\\green0\\blue0;\\red255\\green255\\blue255;\\red255\\green0\\blue0;\\red128\\green0\\blue0;}\\loch\\hich\\dbch\\pard\\plain\\ltrpar\\itap0{\\lang1033\\fs24\\f3\\cf0 \\cf0\\ql{\\f3 {\\b\\cf2\\ltrch NOTICE}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}{\\f3 {\\i\\cf3\\ltrch This subject file was automatically created when importing charts from an archive without subject information!}\\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}}}");

                    subject.Save(SerializerKind.CPSpro2010);
                }
            }
        }

        /// <summary>
        /// Recognises a functionality-check archive only when both the .fn-check/ folder entry and
        /// the .fn-check.cps file inside it are present. Such an archive is extracted to the
        /// temporary folder and opened directly as the functionality-check subject. True means that
        /// was done. False means the caller continues with the normal archive dialog, including
        /// when the temporary folder could not be prepared.
        /// </summary>
        bool CheckAndHandleFnCheckArchive(string filepath)
        {
            bool isFnCz = false;
            // Opened only to look at entry names and disposed before ExtractZipFile opens the file
            // again.
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(filepath, System.Text.Encoding.UTF8))
            {
                //Make sure UTF-8 encoding of ZIP members not marked as encoded is used (pre 1.9.8 CPS)
                zip.AlternateEncoding = System.Text.Encoding.UTF8;
                zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.AsNecessary;

                if (zip.ContainsEntry(@".fn-check/") && zip.ContainsEntry(@".fn-check/.fn-check.cps"))
                    isFnCz = true;
            }

            if (isFnCz)
            {
                var extractPath = PrepareTemporarySubjectWorkspacePath();
                // The error has already been shown, and false sends the caller on to the normal
                // archive options dialog.
                if (extractPath == null)
                    return false;

                ExtractZipFile(filepath, extractPath);

                var fnCheckPath = System.IO.Path.Combine(extractPath, FunctionalityCheckSubject.FunctionalityCheckSubjectId);
                // The subject folder is handed to LoadFromArchive with a trailing backslash.
                if (!fnCheckPath.EndsWith(@"\"))
                    fnCheckPath += String.Format(@"{0}", @"\");

                //Load the subject and show
                var subject = SubjectProvider.Create(FunctionalityCheckSubject.LoadFromArchive(m_serialization, fnCheckPath));

                // Any active subject is released before the functionality-check subject is shown.
                SubjectProvider.ActiveSubject = null;
                NavigationManager.Navigate();

                NavigationManager.ShowSubjectProfile(subject, true);
                return true;
            }
            return false;
        }

		/// <summary>
		/// Entry point for a subject file. A subject already stored where it belongs is just
		/// opened. Otherwise the file, its deserialized subject and its profile folder are stored
		/// in fields and an options dialog is shown. ImportSubjectProfileFolder_CompleteAccept then
		/// does the copy, and both dialog handlers clear the fields.
		/// </summary>
		void ImportSubject(FileInfo fi)
        {
			//this method checks just for whether the subject exists at the path.
			var existingSubject = SubjectExistsAtCorrectPath(m_serialization, fi);
			if (existingSubject != null)
			{
				NavigationManager.ShowSubjectProfile(SubjectProvider.Create(existingSubject), true);
				return;
			}

            //this import handler doesn't use the cache
            SubjectProvider.ClearCache();

            // A functionality-check subject file is opened from its own folder instead of being
            // copied; the test matches the file name ID.cps at the end of the path.
            if (fi.FilePath.EndsWith(String.Format("{0}.cps", FunctionalityCheckSubject.FunctionalityCheckSubjectId)))
            {
                //Let's be safe (and we must be) this isn't getting merged as fn-check is .fn-check
                var subjectsDirectory = System.IO.Path.GetDirectoryName(fi.FilePath);
                if (!subjectsDirectory.EndsWith(@"\"))
                    subjectsDirectory += String.Format(@"{0}", @"\");

                var subject = SubjectProvider.Create(FunctionalityCheckSubject.LoadFromArchive(m_serialization, subjectsDirectory));

                SubjectProvider.ActiveSubject = null;
                NavigationManager.Navigate();

                NavigationManager.ShowSubjectProfile(subject, true);
                return;
            }

            // The dialog handlers read these fields, so they must be set before any dialog below
            // is shown.
            m_FileToImport = fi;
            m_SubjectToImport = TryLoadSourceSubject(m_serialization, m_FileToImport);
            m_SubjectProfileFolder = IsSubjectInAProfileFolder(m_FileToImport);

            // Folder is present when the subject file has the same name as the folder it is in.
            // 123-folder123/123-folder123.cps => yes
            // 123-folder123/folder123.cps => no
            // 123.cps => no
            // orphan.cps => no
            bool subjectProfileFolderPresent = m_SubjectProfileFolder != null;

            // Looked up by ID in the current subjects directory; null when the source could not be
            // read or has no ID.
            m_MatchingSubject = TryLoadMatchingSubject(m_SubjectToImport);
            //a subject with the same id already exists in the subjects directory
            if (m_MatchingSubject != null)
            {
                //if they were in folder copy the entire folder otherwise just the subject id
                Controls.ImportSubjectOptions options = new Controls.ImportSubjectOptions(subjectProfileFolderPresent, true, m_MatchingSubject.Id);
                // The second argument is true here and false below, matching whether a subject
                // with this ID already exists. Both copy paths overwrite that subject when the
                // dialog is accepted.
                ModalDialogDelegate delegates = new ModalDialogDelegate(I18n.tr("cpsproi18n_importsubject_dialogtitle"), ImportSubjectProfileFolder_CompleteAccept, ImportSubjectDialog_CompleteCancel);
                NavigationManager.ShowModalDialog(options, delegates);
            }
            //source subject present but not matching something in the subjects directory
            else if( m_SubjectToImport != null)
            {
                //if they were in folder copy the entire folder otherwise just the subject id
                Controls.ImportSubjectOptions options = new Controls.ImportSubjectOptions(subjectProfileFolderPresent, false, m_SubjectToImport.Id);
                ModalDialogDelegate delegates = new ModalDialogDelegate(I18n.tr("cpsproi18n_importsubject_dialogtitle"), ImportSubjectProfileFolder_CompleteAccept, ImportSubjectDialog_CompleteCancel);
                NavigationManager.ShowModalDialog(options, delegates);
            }
            else
            {
                // Reached when the file could not be read as a subject at all.
                NavigationManager.ShowError(I18n.tr("cpsproi18n_importer__could_not_locate_matching_subject"), I18n.tr("cpsproi18n_importer__import_error"));
            }
		}

		/// <summary>
		/// Entry point for a chart file; each helper below deserializes the file on its own. Charts
		/// of the functionality-check subject are refused first. Charts already in their subject's
		/// charts folder are shown, and charts needing newer software are refused. The rest go to
		/// one of three confirmations, depending on whether the chart's subject exists, only its ID
		/// is known, or it has no ID.
		/// </summary>
		void ImportChart(FileInfo fi)
		{
			// Null when the file cannot be read as a chart; each later branch tests for that.
			Chart chartToLoad = ChartExists(m_serialization, fi);
            //should never happen... but..
            if (chartToLoad != null && chartToLoad.SubjectId == FunctionalityCheckSubject.FunctionalityCheckSubjectId)
            {
                NavigationManager.ShowInformation(I18n.tr("cpsproi18n_warning_fn_check_cant_import_chart"), I18n.tr("cpsproi18n_warning_fn_check_cant_import_chart_title"));
                return;
            }


            //and it's under the subjects correct directory / therefore has a subject already in it....
            if ((ChartExistsUnderSubjectPath(m_serialization, fi)) != null)
			{
				//Just show the chart
				NavigationManager.ShowChart(chartToLoad);
				return;
			}

            //Show newer software error if thats the case.
            if (chartToLoad != null && chartToLoad.RequiresNewerSoftware)
            {
                // Refused before any cache clearing or dialog.
                NavigationManager.ShowChartRequiresNewerVersionError(chartToLoad, I18n.tr("cpsproi18n_error_chart_requires_newer_software_cannot_import"));
                return;
            }

			SubjectProvider.ClearCache();
			// Finds the chart's subject in the current workspace even though the chart file itself
			// lies elsewhere.
			m_MatchingSubject = ChartExistsHasSubjectButNotUnder(m_serialization, fi);
			if (m_MatchingSubject != null)
			{
				//subject exists put chart in there
                var subjectProvider = SubjectProvider.Create(m_MatchingSubject);
                // Kept for the accept handler, which writes this chart into that subject's charts
                // folder.
                m_ChartToLoad = chartToLoad;
				ConfirmationDialog messageBox = NavigationManager.ShowConfirmationDialog(I18n.tr("cpsproi18n_importer__found_the_matching_subject") + "\r\n" + subjectProvider.FullNameOrID + "\r\n" + I18n.tr("cpsproi18n_importer__chart_will_be_copied") + I18n.tr("cpsproi18n_importer__is_this_correct"));
				messageBox.CompleteAccept += ImportChartIntoFoundSubject_CompleteAccept;
				messageBox.CompleteCancel += ImportChartIntoFoundSubject_CompleteCancel;
			}
			else if (chartToLoad != null && !String.IsNullOrWhiteSpace(chartToLoad.SubjectId))
			{ // chart has a subject id, but that subject doesn't exist. confirm creating a subject and going forth to move the chart.
				// Accepting creates the subject if it is still missing and then writes the chart
				// into it.
				m_ChartToLoad = chartToLoad;
				ConfirmationDialog messageBox = NavigationManager.ShowConfirmationDialog(
                    string.Format(I18n.tr("cpsproi18n_importer__subject_id"), chartToLoad.SubjectId));
				messageBox.CompleteAccept += ImportChartIntoCreatedSubject_CompleteAccept;
				messageBox.CompleteCancel += ImportChartIntoCreatedSubject_CompleteCancel;
			}
			else if (chartToLoad != null)
			{ // chart has no subject id
				m_ChartToLoad = chartToLoad;
                // The ID the user types is read back from this dialog in
                // ImportChartIntoNewSubject_CompleteAccept.
                TextConfirmationDialog dialog = NavigationManager.ShowTextConfirmationDialog(
                    I18n.tr("cpsproi18n_importer__no_subject_id_found_on_chart") + I18n.tr("cpsproi18n_importer__enter_a_subject_id"));
				dialog.CompleteAccept += ImportChartIntoNewSubject_CompleteAccept;
				dialog.CompleteCancel += ImportChartIntoNewSubject_CompleteCancel;
			}
			else
			{ // the chart could not be deserialized
				// Nothing is shown for an unreadable chart; only the fields are reset.
				ClearCachedObjects();
			}
		}
        #endregion

        #region Event Handlers
        /// <summary>
        /// Closes the summary of skipped archive subjects by showing the subject list.
        /// </summary>
        void unableDialog_CompleteAccept(object sender, RoutedEventArgs e)
        {
            NavigationManager.ShowSubjectList(null);
        }

        /// <summary>
        /// Runs when the subject options dialog is accepted and relies on the fields set by
        /// ImportSubject. View-only, or a subject that needs newer software, first switches to the
        /// temporary workspace so the copy lands there and not in the regular directory. The whole
        /// folder is copied when the file sat in a folder named like itself, otherwise only the
        /// subject file. OptionMove removes the source afterwards. A copied subject is flagged for
        /// review, saved and opened.
        /// </summary>
        void ImportSubjectProfileFolder_CompleteAccept(object sender, RoutedEventArgs e)
        {
            try
            {
                //if they were in folder copy the entire folder otherwise just the subject id
                if (sender is ModalDialog && ((ModalDialog)sender).Control != null)
                {
                    Controls.ImportSubjectOptions opts = ((ModalDialog)sender).Control as Controls.ImportSubjectOptions;
                    if (opts != null)
                    {
                        Subject subj = null;

                        if (opts.OptionViewOnly || m_SubjectToImport.RequiresNewerSoftware)
                        {
                            //have to close out everything incase it's a temporary workspace.
                            NavigationManager.CloseOutAllContent();
                            SubjectProvider.ActiveSubject = null;

                            // If the temporary folder cannot be prepared, the fields are reset and
                            // nothing is copied.
                            var extractPath = PrepareTemporarySubjectWorkspacePath();
                            if (extractPath == null)
                            {
                                ClearCachedObjects();
                                return;
                            }
                            Subject.SetSubjectsDirectoryOverride(extractPath);
                        }

                        if (opts.HasFolder)
                        {
                            subj = CopySubjectFolder(m_SubjectToImport, m_SubjectProfileFolder, opts.OptionMove);
                        }
                        else
                        {
                            subj = CopySubject(m_SubjectToImport, m_FileToImport, opts.OptionMove);
                        }

                        ClearCachedObjects();

                        CommandBroadcaster.WorkspaceNotReadonly.RefreshCommands();
                        // Null from either copy method means nothing readable arrived in the
                        // subjects directory.
                        if (subj != null)
                        {
                            subj.RequiresReview = true;
                            subj.Save(SerializerKind.CPSpro2010);

                            SubjectProvider.ClearCache();
                            NavigationManager.ShowSubjectProfile(SubjectProvider.Create(subj), true);
                        }
                        else
                        {
                            NavigationManager.ShowError("The subject could not be imported.", I18n.tr("cpsproi18n_importer__import_error"));
                            NavigationManager.ShowLandingPage();
                        }
                    }
                }
            }
            catch (ActionNotAllowedException ae)
            {
                // Clearing or changing the active subject can be refused, for example during a
                // video recording. This is turned into a toast instead of an error, and the reset
                // after the catch still runs.
                Log.LogError("Cannot change active subject", ae);

                if (ae.Action == "CHANGE_ACTIVE_SUBJECT")
                {
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_err_cannot_change_subject_while_video_recording"),
                     Prinonia.Controls.NotificationType.Info);
                }
                else
                {
                    NavigationManager.ShowToast(ae.Message,Prinonia.Controls.NotificationType.Info);
                }
            }
            
            // Runs after both a normal finish and the handled exception, so the fields do not
            // outlive the dialog in those cases.
            ClearCachedObjects();
        }

        void ImportSubjectDialog_CompleteCancel(object sender, RoutedEventArgs e)
        {
            // Cancelling only resets the fields; no file is touched.
            ClearCachedObjects();
        }

        void ImportChartIntoNewSubject_CompleteAccept(object sender, RoutedEventArgs e)
        {
			// The cast requires the sender to be the TextConfirmationDialog shown by ImportChart.
			string subjectId = ((TextConfirmationDialog)sender).TextValue;
            NavigationManager.Navigate();
            Subject subj = null;

            try
            {
                // The overload with an ID creates the subject when none exists yet; any exception
                // is logged and shown and leaves subj null.
                subj = CopyChartToSubject(m_ChartToLoad, subjectId);
            }
            catch (Exception exc)
            {
                Log.LogError("Error importing a chart to created subject!", exc);
                NavigationManager.ShowError(I18n.tr("cpsproi18n_importer_error_importing_chart"), I18n.tr("cpsproi18n_importer__import_error"));
            }

            if (subj != null)
            {
                ClearCachedObjects();
                NavigationManager.ShowChart(m_ChartToLoad);
                return;
            }
            else
            {
                ClearCachedObjects();
                NavigationManager.ShowLandingPage();
            }
        }

        void ImportChartIntoNewSubject_CompleteCancel(object sender, RoutedEventArgs e)
        {
            // Cancelling resets the fields and returns to the landing page; no file is written.
            ClearCachedObjects();
            NavigationManager.Navigate();
            NavigationManager.ShowLandingPage();
        }

        /// <summary>
        /// Same flow as the new-subject handler, but the ID comes from the chart itself, which had
        /// no matching subject when the dialog was shown.
        /// </summary>
        void ImportChartIntoCreatedSubject_CompleteAccept(object sender, RoutedEventArgs e)
        {
            NavigationManager.Navigate();
            Subject subj = null;

            try
            {
                subj = CopyChartToSubject(m_ChartToLoad, m_ChartToLoad.SubjectId);
            }
            catch (Exception exc)
            {
                Log.LogError("Error importing a chart to created subject!", exc);
                NavigationManager.ShowError(I18n.tr("cpsproi18n_importer_error_importing_chart"), I18n.tr("cpsproi18n_importer__import_error"));
            }

            if (subj != null)
            {
                ClearCachedObjects();
                NavigationManager.ShowChart(m_ChartToLoad);
                return;
            }
            else
            {
                ClearCachedObjects();
                NavigationManager.ShowLandingPage();
            }
        }

        void ImportChartIntoCreatedSubject_CompleteCancel(object sender, RoutedEventArgs e)
        {
            // Declining to create the subject writes nothing and returns to the landing page.
            ClearCachedObjects();
            NavigationManager.Navigate();
            NavigationManager.ShowLandingPage();
        }

        void ImportChartIntoFoundSubject_CompleteCancel(object sender, RoutedEventArgs e)
        {
            // Declining leaves both the chart file and the found subject unchanged.
            ClearCachedObjects();
            NavigationManager.Navigate();
            NavigationManager.ShowLandingPage();
        }

        /// <summary>
        /// Writes the chart into the charts folder of its existing subject; unlike the other two
        /// accept handlers, exceptions here are not caught.
        /// </summary>
        void ImportChartIntoFoundSubject_CompleteAccept(object sender, RoutedEventArgs e)
        {
            NavigationManager.Navigate();
            Subject subj = CopyChartToSubject(m_ChartToLoad);
            if (subj != null)
            {
                ClearCachedObjects();
                NavigationManager.ShowChart(m_ChartToLoad);
                return;
            }
            else
            {
                ClearCachedObjects();
                NavigationManager.ShowLandingPage();
            }
        }
        #endregion

        /// <summary>
        /// Resets all pending-import state. The profile folder field is static, so this clears it
        /// for every instance.
        /// </summary>
        void ClearCachedObjects()
        {
            m_ChartToLoad = null;
            m_SubjectToImport = null;
            m_MatchingSubject = null;
            m_SubjectProfileFolder = null;
            m_FileToImport = null;
        }

        /// <summary>
        /// Any deserialization exception is swallowed and returned as null, so an unreadable
        /// subject file reaches the could-not-locate error in ImportSubject.
        /// </summary>
        Subject TryLoadSourceSubject(Serialization serialization, FileInfo fi)
        {
            try
            {
                var subject = serialization.GetSerializer<Subject>(fi.SerializerKind).Deserialize(fi.FilePath);
                if (subject != null)
                {
                    return subject;
                }
            }
            catch { }
            return null;
        }

        Subject TryLoadMatchingSubject(Subject subjectToImport)
        {
            // A null source subject or an empty or null ID never matches anything.
            if (subjectToImport == null) return null;

            if (subjectToImport.Id != null && subjectToImport.Id != "")
            {
                var subject = Subject.GetSubject(m_serialization, m_config, subjectToImport.Id);
                if (subject != null)
                {
                    return subject;
                }
            }

            return null;
        }

        /// <summary>
        /// Checks whether the subject file already is at the path it needs to be at.
        /// </summary>
        /// <param name="serialization">Desired serializer</param>
        /// <param name="fi">FileInfo object for the subject file</param>
        /// <returns></returns>
        Subject SubjectExistsAtCorrectPath(Serialization serialization, FileInfo fi)
        {
            // An exact, case-sensitive string comparison of FilePath with RootDirectoryPath
            // followed by the file name; a different case or separator style counts as not in
            // place. Deserialization exceptions are not caught here.
            string filename = Path.GetFileName(fi.FilePath);// 123.cps
            var deserializedSubject = serialization.GetSerializer<Subject>(fi.SerializerKind).Deserialize(fi.FilePath);
            if (deserializedSubject != null && fi.FilePath == deserializedSubject.RootDirectoryPath + filename)
            {
                return deserializedSubject;
            }
            return null;
        }

		/// <summary>
		/// Returns the subject named by the chart's SubjectId when it exists in the current
		/// workspace, wherever the chart file itself lies.
		/// </summary>
		Subject ChartExistsHasSubjectButNotUnder(Serialization serialization, FileInfo fi)
		{
			Chart deserializedChart = serialization.GetSerializer<Chart>(fi.SerializerKind).Deserialize(fi.FilePath);
			if (deserializedChart != null && !String.IsNullOrEmpty(deserializedChart.SubjectId))
			{
                return Subject.GetSubject(serialization, m_config, deserializedChart.SubjectId);
            }
            return null;
        }

        Chart ChartExists(Serialization serialization, FileInfo fi)
        {
            Chart deserializedChart = serialization.GetSerializer<Chart>(fi.SerializerKind).Deserialize(fi.FilePath);
            if (deserializedChart != null)
            {
                return deserializedChart;
            }
            return null;
        }

        /// <summary>
        /// A chart counts as in place only when its path equals the subject's RootDirectoryPath +
        /// charts\ + file name exactly, for example C:\CPS\Subjects\123\charts\c1.cps. Returns the
        /// owning subject, or null otherwise.
        /// </summary>
        Subject ChartExistsUnderSubjectPath(Serialization serialization, FileInfo fi)
		{
			string filename = Path.GetFileName(fi.FilePath);// 123.cps
			Chart deserializedChart = serialization.GetSerializer<Chart>(fi.SerializerKind).Deserialize(fi.FilePath);

			if (deserializedChart != null && deserializedChart.SubjectId != null && deserializedChart.SubjectId != "")
			{ //chart has subject id
                var subject = Subject.GetSubject(serialization, m_config, deserializedChart.SubjectId);
                if (subject != null)
				{ //subject exists
					if (fi.FilePath == subject.RootDirectoryPath + @"charts\" + filename)
					{ //the file exists in the correct place
						return subject;
					}
				}
			}

            return null;
        }

        /// <summary>
        /// Returns the containing folder only when the file sits in a folder with its own base
        /// name. Example: C:\in\123-A\123-A.cps ends with \123-A\123-A.cps, and removing the file
        /// name gives C:\in\123-A\. C:\in\123-A\A.cps returns null.
        /// </summary>
        DirectoryInfo IsSubjectInAProfileFolder(FileInfo fi)
        {
            if(fi != null)
            { 
                string dir = fi.FilePath;
                string filename = System.IO.Path.GetFileName(fi.FilePath);
                string filenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fi.FilePath);

                if (dir.EndsWith(@"\" + filenameWithoutExtension + @"\" + filename)) //in this case we have folder123/folder123.cps
                {
                    dir = dir.Replace(filename, "");
                    return new DirectoryInfo(dir);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the subject to the subjects directory + ID + \ + file name, replacing any file
        /// there, then reads it back by ID. The original is deleted only when removeOriginal is set
        /// and the read-back succeeded; a failed delete is only logged. Returns null for a subject
        /// without an ID.
        /// </summary>
        Subject CopySubject(Subject theSubject, FileInfo originalFile, bool removeOriginal)
        {
            if (theSubject != null && theSubject.Id != null && theSubject.Id != "") //recent subject
            { //overwrites existing
                Serializer<Subject> serializer = m_serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010);
                serializer.Serialize(theSubject, Subject.GetSubjectsDirectory(m_serialization, SerializerKind.CPSpro2010, m_config) + theSubject.Id + @"\" + theSubject.GetFileName(SerializerKind.CPSpro2010));
                Subject fromFile = Subject.GetSubject(m_serialization, m_config, theSubject.Id);
                if (fromFile != null && removeOriginal) //delete original
                {
                    try
                    {
                        System.IO.File.Delete(originalFile.FilePath);
                    }
                    catch (Exception e)
                    {
                        Log.LogError("Could not remove the original subject file.", e);
                    }
                }
                return fromFile;
            }
            return null;
        }

        Subject CopySubjectFolder(Subject theSubject, DirectoryInfo dirToCopy, bool removeOriginal)
        {
            if (theSubject != null)//recent subject
            {
                // A null subject gives null; otherwise the ID overload does all the work.
                return CopySubjectFolder(theSubject.Id, dirToCopy, removeOriginal);
            }
            return null;
        }

        /// <summary>
        /// Replaces the subject's folder in the current subjects directory with a recursive copy of
        /// dirToCopy. The old folder is deleted first, so its contents are replaced, not merged.
        /// Any exception in this block is logged and yields null.
        /// </summary>
        Subject CopySubjectFolder(string theSubjectId, DirectoryInfo dirToCopy, bool removeOriginal)
        {
            if (dirToCopy != null && !String.IsNullOrEmpty(theSubjectId))
            { //overwrites existing
                string destDirectory = System.IO.Path.Combine(Subject.GetSubjectsDirectory(m_serialization, SerializerKind.CPSpro2010, m_config), theSubjectId);
                try
                {
                    //Unload active subject cause there maybe a file lock somewhere
                    if(UIContext.CurrentContext.HasSubject)
                    {
                        // With a subject open, content is closed, the list shown, the active
                        // subject dropped and the file monitor purged before the destination
                        // folder is deleted.
                        NavigationManager.CloseOutAllContent();
                        NavigationManager.ShowSubjectList(null);
                        SubjectProvider.ActiveSubject = null;

                        m_fileSystem.FileSystemMonitor.Purge();
                    }

                    if (System.IO.Directory.Exists(destDirectory))
                    {
                        System.IO.Directory.Delete(destDirectory, true);
                    }

                    CopyDirectory(dirToCopy, destDirectory);
                    // Processes pending window messages once before the copied subject is read
                    // back.
                    System.Windows.Forms.Application.DoEvents();
                    CPSCore.CPS.Subject subj = Subject.GetSubject(m_serialization, m_config, theSubjectId);

                    //Retry a few times in case the copied subject is not readable yet.
                    if (subj == null)
                    {
                        // Up to ten more reads, each followed by a 500 ms sleep, so the calling
                        // thread can block about five seconds before null is returned.
                        var n = 0;
                        while (n < 10 && subj == null)
                        {
                            ++n;
                            subj = Subject.GetSubject(m_serialization, m_config, theSubjectId);
                            System.Threading.Thread.Sleep(500);
                        }
                    }

                    // The source folder is removed only when the copy reads back, so a failed copy
                    // leaves the original in place.
                    if (subj != null && removeOriginal)
                    {
                        try
                        {
                            dirToCopy.Delete(true);
                        }
                        catch (Exception e)
                        {
                            Log.LogError("Import Subject Warning: Could not remove the source subject profile folder.", e);
                        }
                    }
                    return subj;
                }
                catch (Exception e)
                {
                    Log.LogError("Import Subject Error: Could not remove the destination subject profile folder. Restart the software and try importing the subject again!", e);
                }
            }
            return null;
        }

        /// <summary>
        /// Writes the chart into the charts folder of the subject named by its own SubjectId; that
        /// subject is looked up, never created.
        /// </summary>
        Subject CopyChartToSubject(Chart theChart)
        {
            if (theChart != null && !String.IsNullOrEmpty(theChart.SubjectId))
            {
                Serializer<Chart> serializer = m_serialization.GetSerializer<Chart>(SerializerKind.CPSpro2010);
                Subject subject = Subject.GetSubject(m_serialization, m_config, theChart.SubjectId);
                serializer.Serialize(theChart, subject.GetSubjectDirectory() + @"charts\" + theChart.GetFileName(SerializerKind.CPSpro2010));
                return subject;
            }
            return null;
        }

        /// <summary>
        /// Writes into an existing subject with that ID, or first creates and saves a new subject
        /// so its folder exists, then writes the chart into the subject folder + charts\. Returns
        /// null for a null chart or ID, or when creation yields no subject.
        /// </summary>
        Subject CopyChartToSubject(Chart theChart, string subjectID)
        {
            //create new subject if the subject doesn't exist,
            if (theChart != null && subjectID != null)
            {
                Serializer<Chart> serializer = m_serialization.GetSerializer<Chart>(SerializerKind.CPSpro2010);
                Subject subject = Subject.GetSubject(m_serialization, m_config, subjectID);
                if (subject != null)
                {
                    serializer.Serialize(theChart, subject.GetSubjectDirectory() + @"charts\" + theChart.GetFileName(SerializerKind.CPSpro2010));
                    return subject;
                }
                else //create brand new subject
                {
                    subject = SubjectProvider.CreateNewSubject(subjectID, true).Subject;

                    if (subject != null)
                    {
                        subject.Save(SerializerKind.CPSpro2010);
                        serializer.Serialize(theChart, subject.GetSubjectDirectory() + @"charts\" + theChart.GetFileName(SerializerKind.CPSpro2010));
                        return subject;
                    }
                }
            }
            return null;
        }

		/// <summary>
		/// Recursively copies a directory into another directory, overwriting existing files.
		/// </summary>
		/// <param name="sourceDirectory">The directory to copy from.</param>
		/// <param name="targetDirectory">The directory to copy to. Created if it does not exist.</param>
		void CopyDirectory(DirectoryInfo sourceDirectory, string targetDirectory)
		{
			DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);
			// A missing source returns without creating the target.
			if (!sourceDirectory.Exists) return;
			if (!diTarget.Exists)
			{
				diTarget.Create();
			}

			System.IO.FileInfo[] sourceFileInfos = sourceDirectory.GetFiles();
			for (int i = 0; i < sourceFileInfos.Length; i++)
			{
				// Same-named files are overwritten; files that exist only in the target are left
				// in place.
				System.IO.File.Copy(sourceFileInfos[i].FullName, diTarget.FullName + @"\" + sourceFileInfos[i].Name, true);
			}

			var subDirs = sourceDirectory.GetDirectories();
			for (int j = 0; j < subDirs.Length; j++)
			{
				// Recurses depth-first, giving each subfolder the same name under the target.
				CopyDirectory(subDirs[j], diTarget.FullName + @"\" + subDirs[j].Name);
			}
		}

        /// <summary>
        /// Recursively copies a directory into another directory, overwriting existing files.
        /// </summary>
        /// <param name="sourceDirectory">The full directory name to copy from.</param>
        /// <param name="targetDirectory">The full directory name to copy to. Created if it does not exist.</param>
        void CopyDirectory(string sourceDirectory, string targetDirectory)
        {
            // Wraps the path in a DirectoryInfo and defers to the overload above.
            DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
            CopyDirectory(diSource, targetDirectory);
        }
	}
}
