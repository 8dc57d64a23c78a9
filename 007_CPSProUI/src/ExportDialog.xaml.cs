/*
 * Lists the workspace's subjects in a tree, lets the user tick what to export under each and pick
 * a target, then writes the Zip archives on a background task. root_Loaded fills the tree and
 * ticks the active subject. Every tick change, select-all and path edit goes through UpdateStatus,
 * which refreshes the count and whether Accept is enabled. btnAccept_Click checks the choice and
 * builds a map from archive path to subjects and their files. It then checks disk space and runs
 * the zipping on a worker. The worker shares its done/total counters with Progress and hands its
 * list of failures to Finished on the UI thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CPSCore.CPS;
using CPSProUI.DialogControls;
using CPSProUI.EventArguments;
using CPSProUI.i18n;
using CPSProUI.Providers;
using Ionic.Zip;
using Prinonia.Controls;
using Prinonia.Core;
using Prinonia.Core.IO;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using FileInfo = System.IO.FileInfo;

namespace CPSProUI
{
    /// <summary>
    /// Exports the chosen subjects, with the charts, scores, question lists, media and attachments
    /// ticked under each, to a CPSpro Fusion archive (.cpz), or to one archive per subject in a
    /// folder. Optionally deletes the exported subjects from the workspace afterwards.
    /// </summary>
    public partial class ExportDialog : UserControl, INavigationDialog
    {
        /// <summary>
        /// The default header is translated once, when the property is registered, not each time a
        /// dialog is created.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ExportDialog),
            new FrameworkPropertyMetadata(I18n.tr("cpsproi18n_exportdia__export_cpspro_")));

        /// <summary>
        /// Switching between one archive and one archive per subject empties the path. The same
        /// text box holds a .cpz file path in one mode and a folder in the other, so an old value
        /// is never carried into the wrong mode.
        /// </summary>
        public static readonly DependencyProperty CreateOneArchivePerSubjectProperty = DependencyProperty.Register(nameof(CreateOneArchivePerSubject),
            typeof(bool), typeof(ExportDialog), new PropertyMetadata(false, (d, e) => ((ExportDialog)d).txtFilepath.Text = string.Empty));

        /// <summary>
        /// Bubbling event raised by Finished after an export run, whether or not any archive
        /// failed.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportDialog));

        /// <summary>
        /// Bubbling event raised only by the Cancel button.
        /// </summary>
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportDialog));

        private readonly UserProfileManager _profileManager;
        private readonly ISerialization _serialization;

        /// <summary>
        /// Both services are stored before InitializeComponent. Captions are translated in code
        /// after the XAML elements exist.
        /// </summary>
        public ExportDialog(UserProfileManager profileManager, ISerialization serialization)
        {
            _profileManager = profileManager;
            _serialization = serialization;
            InitializeComponent();
            btnSelectAll.Content = I18n.tr("cpsproi18n_exportdia__select_all");
            btnUnselectAll.Content = I18n.tr("cpsproi18n_exportdia__unselect_all");
            lblFilepath.Content = I18n.tr("cpsproi18n_exportdia__file_path");
            btnBrowse.Content = I18n.tr("cpsproi18n_exportdia__browse");
            chkOneArchivePerSubject.Content = I18n.tr("cpsproi18n_export_create_one_archive_per_subject");
            chkExportAndDelete.Content = I18n.tr("cpsproi18n_export_and_delete");
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public bool CreateOneArchivePerSubject
        {
            get { return (bool)GetValue(CreateOneArchivePerSubjectProperty); }
            set { SetValue(CreateOneArchivePerSubjectProperty, value); }
        }

        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            var subjects = new ObservableCollection<Subject>();
            try
            {
                // Subjects are read with the CPSpro2010 serializer from the current profile's
                // configuration.
                foreach (Subject subject in Subject.GetSubjects(_serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010), _profileManager.CurrentProfile.Config))
                {
                    // Subjects whose Id contains a '.' are not offered for export.
                    if (subject.Id.IndexOf('.') == -1)
                        subjects.Add(subject);
                }
            }
            catch (Exception ex)
            {
                // A failure part way through is only logged. The tree still shows the subjects
                // collected before it.
                Log.LogError("ExportDialog: error getting the subjects", ex);
            }

            // The tree is cleared before the change handler is attached, so that clearing does not
            // call UpdateStatus. The explicit call at the end does that once.
            theSubjectTree.ShowChartOptions = false;
            theSubjectTree.ShowSubjectProfileOptions = false;
            theSubjectTree.Subjects = subjects;
            theSubjectTree.UnselectAll();
            theSubjectTree.IncludedItemsChanged += theSubjectTree_IncludedItemsChanged;

            // the subject being worked on is ticked to start with
            if (SubjectProvider.ActiveSubject != null)
            {
                // Only the first item whose SubjectId equals the active subject's ID is ticked,
                // selected and scrolled into view.
                foreach (SubjectListingItem item in theSubjectTree.Items)
                {
                    if (item.SubjectId == SubjectProvider.ActiveSubject.ID)
                    {
                        item.IsChecked = true;
                        item.IsSelected = true;
                        item.BringIntoView();
                        break;
                    }
                }
            }
            UpdateStatus();
        }

        /// <summary>
        /// Detaches the handler that root_Loaded attached to the tree.
        /// </summary>
        public void Destroy()
        {
            theSubjectTree.IncludedItemsChanged -= theSubjectTree_IncludedItemsChanged;
        }

        private void theSubjectTree_IncludedItemsChanged(object sender, RoutedItemsChangedEventArgs e)
        {
            UpdateStatus();
        }

        /// <summary>
        /// A subject counts as selected when anything under it is ticked, not only when its own box
        /// is checked.
        /// </summary>
        private List<SubjectListingItem> SelectedSubjects()
        {
            return theSubjectTree.Items.OfType<SubjectListingItem>().Where(i => i.HasAnythingToInclude).ToList();
        }

        /// <summary>
        /// Accept depends only on a non-empty path. An empty selection is caught later, in
        /// btnAccept_Click.
        /// </summary>
        private void UpdateStatus()
        {
            lblSubjectsSelected.Text = I18n.tr("cpsproi18n_export_nbr_subjects_selected", SelectedSubjects().Count.ToString());
            btnAccept.IsEnabled = !string.IsNullOrEmpty(txtFilepath.Text);
        }

        /// <summary>The files ticked under a subject: its profile and every checked listing item.</summary>
        private static List<string> FilesOf(SubjectListingItem item)
        {
            // Contents is cast to Subject. A listing item holding anything else would throw here.
            var subject = (Subject)item.Contents;
            var files = new List<string>();
            if (item.ShouldIncludeSubjectProfile)
                files.Add(subject.GetFullPath(SerializerKind.CPSpro2010));
            // All nine lists are walked, and null lists are skipped. Only checked items whose file
            // still exists are taken, so a ticked item with a missing file is left out silently.
            IEnumerable[] lists = { item.Charts, item.QuestionLists, item.NumericalScoring, item.ResponseMags, item.OSS,
                                    item.Probabilities, item.Videos, item.Audios, item.Attachments };
            foreach (IEnumerable list in lists.Where(l => l != null))
            {
                foreach (ListingItem listItem in list)
                {
                    if (listItem.IsChecked && File.Exists(listItem.FilePath))
                        files.Add(listItem.FilePath);
                }
            }
            return files;
        }

        /// <summary>
        /// SelectAll and UnselectAll are followed by an explicit UpdateStatus so the count and
        /// button state refresh at once.
        /// </summary>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            theSubjectTree.SelectAll();
            UpdateStatus();
        }

        private void btnUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            theSubjectTree.UnselectAll();
            UpdateStatus();
        }

        private void txtFilepath_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateStatus();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // In per-subject mode the target is a folder. Otherwise it is a single .cpz file.
            if (CreateOneArchivePerSubject)
            {
                var browser = new FolderBrowserDialog
                {
                    ShowNewFolderButton = true,
                    Description = I18n.tr("cpsproi18n_export_package_browse"),
                    SelectedPath = txtFilepath.Text
                };
                // The main window is wrapped as the owner so the WinForms dialog stays in front of
                // it.
                if (browser.ShowDialog(new Win32Window(Application.Current.MainWindow)) == System.Windows.Forms.DialogResult.OK)
                    txtFilepath.Text = browser.SelectedPath;
            }
            else
            {
                // The suggested name is "Subjects-" followed by today's date as yyyy-MM-dd and
                // ".cpz". A null result (cancelled) keeps the current path.
                string path = NavigationManager.ShowSaveFileDialog(null, null, I18n.tr("cpsproi18n_export_browse_filedialog"),
                    "CPSpro Fusion Archive (*.cpz)|*.cpz", "Subjects-" + DateTime.Now.ToString("yyyy-MM-dd") + ".cpz", "cpz");
                if (path != null)
                    txtFilepath.Text = path;
            }
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            var selected = SelectedSubjects();
            // An empty selection stops here with an error and changes nothing.
            if (selected.Count == 0)
            {
                NavigationManager.ShowError(I18n.tr("cpsproi18n_export_no_subjects_error_body"), I18n.tr("cpsproi18n_export_no_subjects_error_header"));
                return;
            }
            bool deleteAfter = chkExportAndDelete.IsChecked == true;
            // When deletion is requested, any answer but Yes ends the export before anything is
            // written.
            if (deleteAfter && NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_export_archive_and_delete_warning"),
                    I18n.tr("cpsproi18n_export_archive_and_delete_warning_header")) != MessageBoxResult.Yes)
            {
                return;
            }

            // one archive (path -> subjects) per subject, or a single one for all of them
            string target = txtFilepath.Text;
            // Example: folder C:\Export with subjects A and B gives C:\Export\A.cpz holding A and
            // C:\Export\B.cpz holding B. In single mode there is one entry, keyed by the chosen
            // file, holding every selected subject.
            var archives = CreateOneArchivePerSubject
                ? selected.ToDictionary(s => Path.Combine(target, s.SubjectId + ".cpz"), s => new List<SubjectListingItem> { s })
                : new Dictionary<string, List<SubjectListingItem>> { { target, selected } };
            // File lists are built here on the UI thread, where the tree items can be read. The
            // worker then uses only this map.
            var contents = archives.ToDictionary(a => a.Key, a => a.Value.Select(s => new { s.SubjectId, Subject = (Subject)s.Contents, Files = FilesOf(s) }).ToList());

            // The uncompressed size of every file of every archive is compared with the free space
            // of the target's drive. Too little space ends the export.
            if (!HasEnoughSpace(target, contents.Values.SelectMany(l => l).SelectMany(s => s.Files)))
                return;

            // a subject that is open is closed before its folder goes
            if (deleteAfter && SubjectProvider.ActiveSubject != null && selected.Any(s => s.SubjectId == SubjectProvider.ActiveSubject.ID))
            {
                // The active subject is cleared and its content closed before the worker can
                // delete that subject's folder.
                SubjectProvider.ActiveSubject = null;
                NavigationManager.CloseOutAllContent();
            }

            // Finished does not turn the controls back on; it navigates away instead.
            EnableControls(false);
            // total is the number of archives. done counts archives finished (saved or failed) and
            // is read by Progress.
            int total = contents.Count, done = 0;
            var failures = new List<string>();
            // Each archive has its own try, so one failure is logged and recorded and the loop
            // goes on. Subjects are deleted only after their own archive has saved. If deletion
            // throws, the archive is counted as failed even though it was written. Finished runs
            // through the Dispatcher once the loop ends.
            Task.Run(() =>
            {
                foreach (var archive in contents)
                {
                    try
                    {
                        using (ZipFile zip = SubjectArchive.Create())
                        {
                            foreach (var s in archive.Value)
                                SubjectArchive.AddSubject(zip, s.SubjectId, s.Subject.GetSubjectDirectory(), s.Files);
                            // The lambda captures done, so progress reports use the number of
                            // archives finished at the time each entry is written.
                            zip.SaveProgress += (o, pe) => Progress(done, total, pe);
                            // An existing file at the target is removed first, so Save writes a
                            // new archive.
                            if (File.Exists(archive.Key))
                                File.Delete(archive.Key);
                            zip.Save(archive.Key);
                        }
                        if (deleteAfter)
                        {
                            foreach (var s in archive.Value)
                                Subject.DeleteSubject(_serialization, s.SubjectId, _profileManager.CurrentProfile.Config);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.LogError("Error exporting archive " + archive.Key, ex);
                        failures.Add(archive.Key);
                    }
                    // Counted whether the archive succeeded or not, so the progress bar keeps
                    // moving after a failure.
                    done++;
                }
            }).ContinueWith(t => Dispatcher.Invoke(() => Finished(total, failures, deleteAfter)));
        }

        /// <summary>
        /// Only after-write events with entries are used, which also avoids dividing by zero.
        /// Example: done = 1, total = 4, 30 of 60 entries saved gives (1 + 0.5) × 100 / 4 = 37.5%.
        /// The bar is set through BeginInvoke because the event fires on the worker.
        /// </summary>
        private void Progress(int done, int total, SaveProgressEventArgs e)
        {
            if (e.EventType != ZipProgressEventType.Saving_AfterWriteEntry || e.EntriesTotal <= 0)
                return;
            double percent = (done + (double)e.EntriesSaved / e.EntriesTotal) * 100.0 / total;
            Dispatcher.BeginInvoke(new Action(() => pbZipProgress.Value = percent));
        }

        /// <summary>
        /// Example: 4 archives with 1 failure show a success toast for 3 and an error toast for 1.
        /// CompleteAccept is raised even if every archive failed. The subject list is refreshed
        /// whenever deletion was requested, even if some archives failed.
        /// </summary>
        private void Finished(int total, List<string> failures, bool deleted)
        {
            if (total - failures.Count > 0)
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_export_toast_nbr_archives_successful", (total - failures.Count).ToString()), NotificationType.Success);
            if (failures.Count > 0)
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_export_toast_nbr_archives_failed", failures.Count.ToString()), NotificationType.Error);
            RaiseEvent(new RoutedEventArgs(CompleteAcceptEvent));
            NavigationManager.Navigate();
            if (deleted)
            {
                SubjectProvider.ClearCache();
                NavigationManager.ShowSubjectList(null);
            }
        }

        /// <summary>Warns and stops when the drive of the target lacks room for the files being archived.</summary>
        private bool HasEnoughSpace(string target, IEnumerable<string> files)
        {
            // If a size or drive cannot be read, it is logged and a warning toast is shown, but
            // true is returned so the export still goes ahead.
            try
            {
                long needed = files.Sum(f => new FileInfo(f).Length);
                // The path is made absolute first, so a relative target still yields a drive root.
                var drive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(target)));
                if (drive.AvailableFreeSpace < needed)
                {
                    NavigationManager.ShowError(I18n.tr("cpsproi18n_export_not_enough_disk_space_available"), I18n.tr("cpsproi18n_export_disk_space_warning"));
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Export: cannot determine the free disk space", ex);
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_export_cannot_determine_disk_space_available"), NotificationType.Warning);
            }
            return true;
        }

        /// <summary>
        /// One switch covers every input, so the user cannot change the selection or target while
        /// the worker runs.
        /// </summary>
        private void EnableControls(bool enable)
        {
            btnAccept.IsEnabled = btnCancel.IsEnabled = btnBrowse.IsEnabled = txtFilepath.IsEnabled = enable;
            btnSelectAll.IsEnabled = btnUnselectAll.IsEnabled = theSubjectTree.IsEnabled = enable;
            chkOneArchivePerSubject.IsEnabled = chkExportAndDelete.IsEnabled = enable;
        }

        /// <summary>
        /// Raises CompleteCancel and leaves the dialog without exporting anything.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CompleteCancelEvent));
            NavigationManager.Navigate();
        }
    }
}
