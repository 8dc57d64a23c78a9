/*
 * Exports the current profile's functionality check subject and its chart files to .cpz zip
 * archives, either as one archive holding every chart or as one archive per chart picked in a
 * modal list. The CreateOneArchivePerFunctionalityCheck property picks the mode, and with it the
 * browse dialog (folder or save file) and the meaning of the path box. Accept hands the path to
 * CreateFnCheckArchive, which sends it to the single or the multiple builder. Each archive is
 * saved on a background task, and thezipfile_SaveProgress marshals progress to the UI thread. In
 * multiple mode an OperationTracker collects one frame per chart, and its completion callback
 * reports errors, raises CompleteAccept and navigates away.
 */
using CPSCore.CPS;
using CPSProUI.Controls;
using CPSProUI.DialogControls;
using CPSProUI.Providers;
using Ionic.Zip;
using Prinonia.Controls;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using FileInfo = System.IO.FileInfo;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ExportFnCheckDialog.xaml
    /// </summary>
    public partial class ExportFnCheckDialog : UserControl, INavigationDialog
    {
        /// <summary>
        /// Each builder uses these two injected dependencies to look up the functionality check
        /// subject again, together with the current profile's config.
        /// </summary>
        private readonly ISerialization _serialization;
        private readonly UserProfileManager _profileManager;

        public ExportFnCheckDialog(UserProfileManager profileManager, ISerialization serialization)
        {
            this.InitializeComponent();
            _serialization = serialization;
            _profileManager = profileManager;
        }

        /// <summary>
        /// Defaults to false, which is single archive mode; the change callback rewrites the path
        /// box so it matches the new mode.
        /// </summary>
        public static readonly DependencyProperty CreateOneArchivePerFunctionalityCheckProperty = DependencyProperty.Register(
            nameof(CreateOneArchivePerFunctionalityCheck),
            typeof(bool),
            typeof(ExportFnCheckDialog),
            new PropertyMetadata(false, CreateOneArchivePerFunctionalityCheckPropertyChanged));

        public bool CreateOneArchivePerFunctionalityCheck
        {
            get
            {
                return (bool)this.GetValue(CreateOneArchivePerFunctionalityCheckProperty);
            }
            set
            {
                this.SetValue(CreateOneArchivePerFunctionalityCheckProperty, value);
            }
        }

        /// <summary>
        /// Switching on turns a chosen archive path into its folder, so "dir/x.cpz" becomes "dir".
        /// Switching off clears the box, because a folder is not a valid archive file name.
        /// </summary>
        private static void CreateOneArchivePerFunctionalityCheckPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ExportFnCheckDialog exportDialog)
            {
                if ((bool)e.NewValue)
                {
                    if (exportDialog.txtFilepath.Text.EndsWith(".cpz"))
                    {
                        exportDialog.txtFilepath.Text = Path.GetDirectoryName(exportDialog.txtFilepath.Text);
                    }
                }
                else
                {
                    exportDialog.txtFilepath.Text = "";
                }
            }
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            // In per-chart mode the path is a folder that receives one archive per chart;
            // otherwise it is a single .cpz file.
            if (CreateOneArchivePerFunctionalityCheck)
            {
                var browser = new FolderBrowserDialog()
                {
                    ShowNewFolderButton = true,
                    Description = i18n.I18n.tr("cpsproi18n_export_package_browse"),
                    SelectedPath = this.txtFilepath.Text
                };
                if (browser.ShowDialog(new Win32Window(Application.Current.MainWindow)) == System.Windows.Forms.DialogResult.OK)
                {
                    this.txtFilepath.Text = browser.SelectedPath;
                }
            }
            else
            {
                // Offers a date-stamped default name; a null result means the user cancelled, and
                // the current path is kept.
                string path = NavigationManager.ShowSaveFileDialog(null, null, i18n.I18n.tr("cpsproi18n_export_browse_filedialog"), "CPSpro Fusion Archive (*.cpz)|*.cpz", "FnCheck-" + DateTime.Now.ToString("yyyy-MM-dd") + ".cpz", "cpz");
                if (path != null)
                {
                    this.txtFilepath.Text = path;
                }
            }
        }

        /// <summary>
        /// Accept is usable only with a non-empty path, so clearing the path on a mode change
        /// disables it until the user browses again.
        /// </summary>
        private void txtFilepath_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.txtFilepath.Text != null && this.txtFilepath.Text != "")
            {
                this.btnAccept.IsEnabled = true;
            }
            else
            {
                this.btnAccept.IsEnabled = false;
            }
        }

        /// <summary>
        /// Clears the path so a file path from one mode is never reused as a folder in the other.
        /// </summary>
        private void chkSingleArchive_Toggled(object sender, RoutedEventArgs e)
        {
            this.txtFilepath.Text = string.Empty;
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Disables every input so a second export can't start while this one runs; nothing
                // here enables them again.
                this.btnAccept.IsEnabled = false;
                this.btnCancel.IsEnabled = false;
                this.btnBrowse.IsEnabled = false;
                this.txtFilepath.IsEnabled = false;

                CreateFnCheckArchive(this.txtFilepath.Text);
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Raises the bubbling cancel event for ancestors before leaving the dialog.
            this.RaiseCompleteCancelEvent();
            NavigationManager.Navigate();
        }

        /// <summary>
        /// To attach an event handler to the accept event, use this syntax:
        /// control.CompleteAccept += OnCompleteAccept;
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add
            {
                AddHandler(CompleteAcceptEvent, value);
            }
            remove
            {
                RemoveHandler(CompleteAcceptEvent, value);
            }
        }
        /// <summary>
        /// Bubbling routing lets any ancestor element handle completion. In the shown code this
        /// event is raised only by the per-chart completion callback.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportFnCheckDialog));
        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ExportFnCheckDialog.CompleteAcceptEvent);
            base.RaiseEvent(args);
        }

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportFnCheckDialog));
        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ExportFnCheckDialog.CompleteCancelEvent);
            base.RaiseEvent(args);
        }

        /// <summary>
        /// Lists every chart file of the subject in a modal selector and returns the ones the user
        /// selected.
        /// </summary>
        private List<FileInfo> GetChartsToExport()
        {
            var config = _profileManager.CurrentProfile.Config;
            FunctionalityCheckSubject subject = Subject.GetFunctionalityCheckSubject(_serialization, config) as FunctionalityCheckSubject;
            List<FileInfo> filesToExport = new List<FileInfo>();
            filesToExport = subject.GetObjectsFileInfo<Chart>();

            Controls.SerializableObjectListing chartsListing = new SerializableObjectListing();
            chartsListing.SetItems(filesToExport);

            List<FileInfo> ChartsToExport = new List<FileInfo>();
            // The returned list is filled only by the accept callback; the cancel callback adds
            // nothing, so a cancelled selection leaves it empty and no archive is created.
            NavigationManager.ShowModalDialog(chartsListing, new ModalDialogDelegate(i18n.I18n.tr("cpsproi18n_chart_selector_header_chartlib"),
                (object acceptObject, RoutedEventArgs e) =>
                {
                    foreach (SerializableObjectListingItemProvider p in chartsListing.GetSelectedItems())
                    {
                        ChartsToExport.Add(p.FileInfo);
                    }
                }, (object a, RoutedEventArgs b) =>
                {
                }));

            return ChartsToExport;
        }

        /// <summary>
        /// Chooses the builder by mode; the chart selection is asked for only in per-chart mode.
        /// </summary>
        private ZipFile CreateFnCheckArchive(string filepath)
        {
            ZipFile zipFile = null;

            if (CreateOneArchivePerFunctionalityCheck)
            {
                List<FileInfo> ChartsToExport = GetChartsToExport();
                CreateMultipleFnCheckArchives(filepath, ChartsToExport);
                return zipFile;
            }

            CreateSingleFnCheckArchive(filepath);

            return zipFile;
        }

        /// <summary>
        /// Builds one archive with the subject file in "&lt;id&gt;/" and every chart in
        /// "&lt;id&gt;/charts/", then saves it in the background.
        /// </summary>
        private void CreateSingleFnCheckArchive(string filepath)
        {
            ZipFile zipFile = null;

            //if file exists, we want to force a new file - erase the old file
            if (File.Exists(filepath))
                File.Delete(filepath);

            zipFile = new ZipFile(filepath);
            
            //encoding
            zipFile.AlternateEncoding = Encoding.UTF8;
            // Entry names are written as UTF-8 only when the default encoding cannot represent
            // them.
            zipFile.AlternateEncodingUsage = ZipOption.AsNecessary;

            try
            {
                var config = _profileManager.CurrentProfile.Config;
                FunctionalityCheckSubject subject = Subject.GetFunctionalityCheckSubject(_serialization, config) as FunctionalityCheckSubject;
                // The subject directory is joined to the file name with no separator added, so it
                // must already end in one.
                string subjectDir = FunctionalityCheckSubject.GetSubjectDirectory(_serialization);

                try
                {
                    //<id>
                    ZipEntry idDirectory = zipFile.AddDirectoryByName($"{subject.Id}");

                    // The second argument is the folder inside the archive, so the subject file
                    // sits inside the id directory.
                    zipFile.AddFile($"{subjectDir}{subject.GetFileName(SerializerKind.CPSpro2010)}", idDirectory.FileName);

                    //<charts>
                    List<FileInfo> filesToExport = new List<FileInfo>();
                    filesToExport = subject.GetObjectsFileInfo<Chart>();

                    foreach (FileInfo f in filesToExport)
                    {
                        string filename = f.Name;
                        // The charts folder path is built by appending "charts/" to the id
                        // directory entry's name, which puts each chart under that directory.
                        zipFile.AddFile(f.FullName, $"{idDirectory.FileName}charts/");
                    }
                }
                catch (Exception e)
                {
                    // Logs the subject file path with the error before rethrowing to the outer
                    // handler, which logs it again with the stack trace.
                    Log.Debug("Exception", $"Error Occured: \n\n{e.Message}" +
                    $"\n\nOn File: {subjectDir}{subject.GetFileName(SerializerKind.CPSpro2010)}");

                    throw;
                }

                //finish zip file
                zipFile.SaveProgress += thezipfile_SaveProgress;
                Action saveAction = zipFile.Save;
                // The save runs off the UI thread. The continuation is passed no tracker, so
                // OnSaveCompleted shows any failure itself.
                System.Threading.Tasks.Task.Run(saveAction).ContinueWith(t => OnSaveCompleted(t, null));

                // Navigation happens right after the save is started; it does not wait for the
                // save to finish.
                NavigationManager.Navigate();
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", $"Error Occured: \n\n{ex.Message}\n\n{ex.StackTrace}");

                throw;
            }
        }

        /// <summary>
        /// Builds one archive per selected chart in the given folder, each holding the subject file
        /// and that single chart, and reports the whole batch through one tracker.
        /// </summary>
        private void CreateMultipleFnCheckArchives(string filepath, List<FileInfo> chartsToExport)
        {
            //Create a seperate archive for each functionality check

            var config = _profileManager.CurrentProfile.Config;
            FunctionalityCheckSubject subject = Subject.GetFunctionalityCheckSubject(_serialization, config) as FunctionalityCheckSubject;
            var fileExt = ".cpz";
            string subjectDir = FunctionalityCheckSubject.GetSubjectDirectory(_serialization);
            // The subject and its paths are read once and shared by every archive in the loop.
            string subjectID = subject.Id;

            // This callback receives the exceptions collected from popped frames. It shows a count
            // and logs the flattened details, then shows the completion toast, raises
            // CompleteAccept and navigates, whether errors occurred or not.
            OperationTracker tracker = NavigationManager.StartLongOperation(TimeSpan.FromSeconds(2.0), exceptions =>
            {
                // check for exceptions
                if (exceptions != null && exceptions.InnerExceptions.Count > 0)
                {
                    NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_export_fnchk_num_errors_during_export",
                        exceptions.InnerExceptions.Count.ToString()), i18n.I18n.tr("cpsproi18n_export_ccq_overall_export_failed"));
                    // log exceptions
                    StringBuilder sb = new StringBuilder();
                    sb.Append($"There were {exceptions.InnerExceptions.Count} errors during Archive Operation\n");
                    sb.Append(exceptions.Flatten().ToString());
                    Log.LogMessage(sb.ToString());

                }
                NavigationManager.ShowToast("Functionality Check Download Complete", NotificationType.Info);

                RaiseCompleteAcceptEvent();
                NavigationManager.Navigate();
            });

            // An empty selection skips the loop, so only EndLongOperation is called.
            foreach(FileInfo chart in chartsToExport)
            {
                try
                {
                    // One frame per chart. It is popped either by the catch below if building the
                    // archive throws, or by OnSaveCompleted when the save task ends.
                    tracker.PushOperationFrame();

                    //chart name controls file names
                    string filename = $"{filepath}/{chart.Name}{fileExt}";

                    //if file exists, we want to force a new file - erase the old file
                    if (File.Exists(filename))
                        File.Delete(filename);

                    // FileInfo.Name keeps its extension, so a chart file named "X.ext" becomes
                    // "X.ext.cpz" in the chosen folder; charts with the same name overwrite each
                    // other's archives.
                    ZipFile zipFile = new ZipFile(filename);

                    //encoding
                    zipFile.AlternateEncoding = Encoding.UTF8;
                    // Same encoding rule as the single archive: UTF-8 names only where needed.
                    zipFile.AlternateEncodingUsage = ZipOption.AsNecessary;

                    //<id>
                    ZipEntry idDirectory = zipFile.AddDirectoryByName($"{subjectID}");

                    //functionality check xml
                    zipFile.AddFile($"{subjectDir}{subject.GetFileName(SerializerKind.CPSpro2010)}", idDirectory.FileName);

                    //<charts>
                    zipFile.AddFile(chart.FullName, $"{idDirectory.FileName}charts/");

                    //finish zip file
                    zipFile.SaveProgress += thezipfile_SaveProgress;
                    Action saveAction = zipFile.Save;
                    // The saves run at the same time, and every one reports to the same progress
                    // bar, so the bar shows whichever archive reported last.
                    System.Threading.Tasks.Task.Run(saveAction).ContinueWith(t => OnSaveCompleted(t, tracker));
                }
                catch(Exception ex)
                {
                    // A failure while building an archive ends its frame with the error, and the
                    // loop goes on with the remaining charts.
                    tracker.PopOperationFrame(ex);              
                }
            }
         
            //finish zip files
            tracker.EndLongOperation();
         
        }       

        /// <summary>
        /// The continuation runs whether the save succeeded or faulted; waiting on the finished
        /// task turns a fault into an exception here.
        /// </summary>
        private void OnSaveCompleted(System.Threading.Tasks.Task ar, OperationTracker tracker)
        {
            try
            {
                // Wait rethrows any exception raised while saving.
                ar.Wait();
                
                // Per-chart saves end their own frame, so the tracker can count completed and
                // failed archives.
                if (tracker != null)
                {
                    tracker.PopOperationFrame();
                }
            }
            catch (Exception ex)
            {
                if (tracker != null)
                {
                    // The failed frame carries the exception so the tracker callback can count and
                    // log it.
                    tracker.PopOperationFrame(ex);
                }
                else
                {
                    // A single archive has no tracker to report to, so its failure is shown here.
                    Log.LogError("Error saving the functionality check archive.", ex);
                    NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_export_fnchk_num_errors_during_export", "1"), i18n.I18n.tr("cpsproi18n_export_ccq_overall_export_failed"));
                }
            }
            
        }

        /// <summary>
        /// The zip library raises this event on the saving thread, so the bar is updated through
        /// the dispatcher.
        /// </summary>
        void thezipfile_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                double showPercent = 0.0;
                if (e.EntriesTotal > 0)
                {
                    // Converts to double to avoid integer division; for example, 3 of 4 entries
                    // saved gives 0.75, so the bar shows 75.
                    showPercent = Convert.ToDouble(e.EntriesSaved) / Convert.ToDouble(e.EntriesTotal);
                    showPercent = showPercent * 100;
                    // After the last entry the bar returns to 0 instead of staying full, so 4 of 4
                    // shows 0.
                    if (showPercent >= 100)
                    {
                        showPercent = 0;
                    }
                }
                // Invoke blocks the saving thread until the UI thread has set the value.
                Dispatcher.Invoke(new Action(() =>
                {
                    this.pbZipProgress.Value = showPercent;
                }), System.Windows.Threading.DispatcherPriority.Normal);
            }

            // Detaches the handler once the save is done, so the archive no longer holds a
            // reference to this dialog.
            if (e.EventType == ZipProgressEventType.Saving_Completed && sender is ZipFile zipFile)
                zipFile.SaveProgress -= thezipfile_SaveProgress;
        }

        /// <summary>
        /// Required by INavigationDialog; the dialog holds nothing to release here.
        /// </summary>
        public void Destroy()
        {
        }
    }
}
