/*
 * Lets the user tick subjects and charts in a tree and writes each ticked chart into a chosen
 * folder with the DACA serializer. root_Loaded fills the tree from the current profile's subjects,
 * and the path box decides whether the accept button is enabled. Accept locks every control and
 * calls Export, which creates the folder on the UI thread, groups the ticked charts by subject,
 * opens the folder in Explorer and then writes the files on a background thread that reports
 * progress through the dispatcher. When the worker finishes it raises CompleteAccept and navigates
 * away on the UI thread, while cancel raises CompleteCancel and navigates away at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CPSCore.CPS;
using CPSProUI.i18n;
using Ionic.Zip;
using Microsoft.Win32;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;

namespace CPSProUI {
    /// <summary>
    /// Interaction logic for ExportDACADialog.xaml
    /// </summary>
    public partial class ExportDACADialog : UserControl, DialogControls.INavigationDialog {
        #region Variables (Constants/Readonly)
        /// <summary>
        /// Backs the Header property, with "EXPORT DATA" as its default when nothing sets it.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(ExportDACADialog), new FrameworkPropertyMetadata("EXPORT DATA", FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Both events bubble, so a host further up the visual tree can handle the end of the
        /// dialog without holding a reference to it.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportDACADialog));
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportDACADialog));
        #endregion

        private readonly UserProfileManager _profileManager;
        private readonly ISerialization _serialization;

        #region Constructors
        public ExportDACADialog(UserProfileManager profileManager, ISerialization serialization) {
            _profileManager = profileManager;
            _serialization = serialization;
            this.InitializeComponent();      
        }
        #endregion

        #region Events
        public event RoutedEventHandler CompleteAccept {
            add { this.AddHandler(CompleteAcceptEvent, value); }
            remove { this.RemoveHandler(CompleteAcceptEvent, value); }
        }
        public event RoutedEventHandler CompleteCancel {
            add { this.AddHandler(CompleteCancelEvent, value); }
            remove { this.RemoveHandler(CompleteCancelEvent, value); }
        }
        #endregion
        #region Properties
        public string Header {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        #endregion

        #region Events
        /// <summary>
        /// If subjects cannot be read, the exception is dropped and subs stays an empty array, so
        /// the tree simply shows no subjects.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e) {
            //Create a collection of subjects from the subject data of the current profile
            var subs  = new Subject[0]; 
            try {
                subs = Subject.GetSubjects(_serialization.GetSerializer<Subject>(Prinonia.Core.IO.SerializerKind.CPSpro2010),
                    _profileManager.CurrentProfile.Config);
            } catch (Exception ex) { }

            var items = new ObservableCollection<Subject>();
            foreach (var sub in subs) {
                items.Add(sub);
            }

            // The tree is set to show only subjects and their charts, because charts are the only
            // items Export reads from the selection.
            theSubjectTree.ShowChartOptions = false; //do not show chart options, just subjects and charts to export
            theSubjectTree.ShowSubjectProfileOptions = false;
            theSubjectTree.ShowSubjectProfileOptionsRoot = false;
            theSubjectTree.ShowScoringRoot = false;
            theSubjectTree.ShowVideos = false;
            theSubjectTree.ShowAudios = false;
            theSubjectTree.ShowQuestionLists = false;
            theSubjectTree.ShowAttachments = false;
            theSubjectTree.Subjects = items;   
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e) {
            theSubjectTree.SelectAll();
        }

        private void btnUnselectAll_Click(object sender, RoutedEventArgs e) {
            theSubjectTree.UnselectAll();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e) {
            //Prompt for a folder to export the chart files to
            //Use .NET dialogs
            var thedialog = new System.Windows.Forms.FolderBrowserDialog();
            thedialog.ShowNewFolderButton = true;
            // The WinForms dialog is given the WPF main window as its owner so that it opens
            // modally over the application.
            var result = thedialog.ShowDialog(new Win32Window(Application.Current.MainWindow));
            if (result == System.Windows.Forms.DialogResult.OK) {
                txtFilepath.Text = thedialog.SelectedPath;
            }
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e) {
            // Every control stays disabled for the whole export. Export enables them again only
            // when the target folder cannot be created; otherwise the dialog navigates away when
            // the worker ends.
            btnAccept.IsEnabled = false;
            btnCancel.IsEnabled = false;
            btnBrowse.IsEnabled = false;
            btnSelectAll.IsEnabled = false;
            btnUnselectAll.IsEnabled = false;
            theSubjectTree.IsEnabled = false;
            txtFilepath.IsEnabled = false;

            //Export the selected charts into the chosen folder
            Export(txtFilepath.Text);
        }

        /// <summary>
        /// Raises the event before navigating, so handlers run while the dialog is still the
        /// current page.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e) {
            RaiseCompleteCancelEvent();

            //navigate away
            NavigationManager.Navigate();
        }
        #endregion

        #region State Control
        private void RaiseCompleteAcceptEvent() {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ExportDACADialog.CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }

        private void RaiseCompleteCancelEvent() {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ExportDACADialog.CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        #region Private Methods
        private void txtFilepath_TextChanged(object sender, TextChangedEventArgs e) {
            // Any non-empty text enables accept, including whitespace; the path itself is only
            // checked when Export tries to create the folder.
            if (txtFilepath.Text != null && txtFilepath.Text != "") {
                btnAccept.IsEnabled = true;
                return;
            }
            btnAccept.IsEnabled = false;
        }

        /// <summary>
        /// Write the selected charts into one folder per subject, always overwriting existing files
        /// </summary>
        /// <param name="filepath"></param>
        private void Export(string filepath) {

            // Create the folder if it does not exist
            try {
                // The folder is created on the UI thread first so a bad path is reported before
                // the worker starts. On failure the controls are enabled again and the function
                // returns.
                if (!Directory.Exists(filepath)) {
                    Directory.CreateDirectory(filepath);
                }
            } catch (Exception ex) {
                NavigationManager.ShowError($"{string.Format(I18n.tr("cpsproi18n_exportdaca__error_creating_directory",filepath))}.\r\n\r\n{ex.ToString()}",
                I18n.tr("cpsproi18n_exportdaca__error_title"));
                btnAccept.IsEnabled = true;
                btnCancel.IsEnabled = true;
                btnBrowse.IsEnabled = true;
                btnSelectAll.IsEnabled = true;
                btnUnselectAll.IsEnabled = true;
                theSubjectTree.IsEnabled = true;
                txtFilepath.IsEnabled = true;
                return;
            }

            // Loop through the selected items and get a list of Subjects and associated Charts, so we don't have to load
            // Subject(s) more than once if more than one Chart is selected
            Dictionary<Subject, List<Chart>> charts = new Dictionary<Subject, List<Chart>>();
            int total = 0;
            // A subject with something to include gets one dictionary entry. Each of its ticked
            // charts is matched against the subject's loaded charts by a case-insensitive
            // comparison of full paths, and only the first match is kept. A ticked chart with no
            // match is skipped and is not counted in total.
            foreach (var item in theSubjectTree.Items) {
                var subItem = (SubjectListingItem)item;
                if (subItem.HasAnythingToInclude) {
                    var subject = (Subject)(subItem.Contents);
                    charts.Add(subject, new List<Chart>());
                    foreach (var chartItem in subItem.IncludedCharts) {
                        if (chartItem.IsChecked) {
                            // Load Chart
                            var allCharts = subject.GetObjects<Chart>(Prinonia.Core.IO.SerializerKind.CPSpro2010);
                            foreach (var sujChart in allCharts) {
                                var chartChart = chartItem.FilePath;
                                if (String.Compare(sujChart.GetFullPath(Prinonia.Core.IO.SerializerKind.CPSpro2010), chartChart, true) == 0) {
                                    var chart = sujChart;

                                    // Add the item to be exported
                                    charts[subject].Add(chart);
                                    total++;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // Explorer is opened on the folder before any file is written, so files appear in it
            // as the worker writes them.
            Process.Start("explorer.exe", filepath);

            // The checkbox is read here because WPF controls can only be read on their own thread;
            // the worker uses this copy.
            bool applyEdits = chkApplyEdits.IsChecked.Value;
            var myThread = new Thread(() => {
                int count = 0;
                foreach (Subject subject in charts.Keys) {
                    //Generate the root folder
                    var rootFolder = Path.Combine(filepath, $"D#-{subject.Id}-X");

                    // Generate the folder
                    try {
                        if (!Directory.Exists(rootFolder)) {
                            Directory.CreateDirectory(rootFolder);
                        }

                        //Add in the files
                        foreach (var chart in charts[subject]) {

                            chart.ApplyEdits(applyEdits);

                            //Serialize as binary
                            var serializerCPS = chart.GetSerializer(SerializerKind.DACA);
                            // Chart indexes are padded to two digits. In the example above, chart
                            // index 3 is written as "D#-12-X.03A", and an index above 99 keeps all
                            // its digits. FileMode.Create replaces any file with the same name.
                            var chartCPSFull = $"D#-{subject.Id}-X.{chart.Index.ToString("00")}A";
                            serializerCPS.Serialize(chart, System.IO.Path.Combine(rootFolder, chartCPSFull), FileMode.Create);

                            //Show progress
                            thezipfile_SaveProgress(null, count, total);

                            //The tick does not have to correspond to the total
                            count++;
                        }
                    }catch (Exception ex) {
                        NavigationManager.ShowError($"{string.Format(I18n.tr("cpsproi18n_exportdaca__error_exporting_charts"),subject.Id)}\r\n\r\n{ex.ToString()}",
                            I18n.tr("cpsproi18n_exportdaca__error_title"));
                    }
                }

                //on the main thread, close
                Dispatcher.Invoke(() => {
                    RaiseCompleteAcceptEvent();

                    //navigate away
                    NavigationManager.Navigate();
                });
            });
            myThread.Start();
        }

        /// <summary>
        /// Turns count out of total into a percentage and sets the progress bar on the UI thread.
        /// Because count runs from 0 to total - 1, a total of 4 gives 0, 25, 50 and 75. A value
        /// that reaches 100 is reset to 0, and a total of 0 leaves the bar at 0.
        /// </summary>
        private void thezipfile_SaveProgress(object sender, int count, int total) {
            double percent = 0;
            if (total > 0) {
                percent = Convert.ToDouble(count)/ Convert.ToDouble(total);
                percent *= 100.0;

                if (percent >= 100.0) {
                    percent = 0.0;
                }
            }

            // Invoke blocks the worker until the bar has been updated, so progress updates cannot
            // pile up ahead of the writes.
            this.Dispatcher.Invoke(()=> { 
                pbZipProgress.Value = percent;
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }
        #endregion

        #region INavigationDialog
        /// <summary>
        /// Does nothing when called; the export thread is not stored here, so it is neither stopped
        /// nor awaited.
        /// </summary>
        public void Destroy() {

        }
        #endregion
    }
}
