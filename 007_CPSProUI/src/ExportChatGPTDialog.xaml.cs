/*
 * Lets the user pick one subject and its charts, then writes them as one Markdown text file,
 * optionally wrapped in a zip archive, to a path chosen through a save dialog. On load, the
 * subject tree is filled and the active subject is pre-checked. Every change to the tree's
 * included items runs UpdateSelection, which keeps selectedListing, the size and name labels, the
 * target path and the button states in step. Accept locks the controls and runs Export. Export
 * writes an explanatory preamble and then each checked chart through LlmSerializer. It zips and
 * deletes the temporary file when the archive box is checked, and either reports the error and
 * unlocks the controls or raises CompleteAccept and navigates away.
 */
using CPSCore.CPS;
using CPSCore.IO.Chart;
using CPSProUI.EventArguments;
using CPSProUI.i18n;
using CPSProUI.Properties;
using CPSProUI.Providers;
using Ionic.Zip;
using Prinonia;
using Prinonia.Converters;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Provides a dialog to export the charts of a subject for ChatGPT to a file.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="CPSProUI.DialogControls.INavigationDialog" />
    public partial class ExportChatGPTDialog : UserControl, DialogControls.INavigationDialog
    {
        private readonly UserProfileManager _profileManager;
        private readonly IFileSystem _fileSystem;
        private readonly ISerialization _serialization;
        /// <summary>
        /// Null when no subject provider was passed; SelectSubject then checks no tree item and
        /// clears the tree selection.
        /// </summary>
        private readonly Subject _activeSubject;

        /// <summary>
        /// The single checked subject item, kept only while it has at least one selected item;
        /// otherwise null. It gates both the browse and accept buttons and supplies the subject id
        /// used for file names.
        /// </summary>
        private ListingItem selectedListing = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportChatGPTDialog"/> class.
        /// </summary>
        public ExportChatGPTDialog(UserProfileManager profileManager, IFileSystem fileSystem, ISerialization serialization, SubjectProvider activeSubjectProvider)
        {
            _profileManager = profileManager;
            _serialization = serialization;
            _activeSubject = activeSubjectProvider?.Subject;
            _fileSystem = fileSystem;
            InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            Subject[] subjects = new Subject[0];

            // Any failure while loading subjects is swallowed, so the dialog still opens with an
            // empty tree.
            try
            {
                subjects = Subject.GetSubjects(_serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010), _profileManager.CurrentProfile.Config);
            }
            catch (Exception)
            {
            }

            btnBrowse.IsEnabled = false;
            // The path box is read-only, so a path can only come from the save dialog in
            // btnBrowse_Click or be rewritten by UpdateSelection and chkCreateArchive_Checked.
            txtFilepath.IsReadOnly = true;

            ObservableCollection<Subject> collection = new ObservableCollection<Subject>();

            foreach (Subject subject in subjects)
            {
                collection.Add(subject);
            }

            theSubjectTree.ShowChartOptions = false;
            theSubjectTree.ShowSubjectProfileOptions = true;
            theSubjectTree.ShowSubjectProfileOptionsRoot = false;

            theSubjectTree.ShowScoringRoot = false;

            theSubjectTree.ShowVideos = false;
            theSubjectTree.ShowAudios = false;
            theSubjectTree.ShowQuestionLists = false;
            theSubjectTree.ShowAttachments = false;
            // Single selection keeps UpdateSelection's first-checked-item rule meaningful, since
            // at most one subject is expected to be checked.
            theSubjectTree.MultiSelectEnabled = false;
            theSubjectTree.Subjects = collection;
            theSubjectTree.IncludedItemsChanged += (a, b) =>
            {
                UpdateSelection();
            };

            // Runs after the tree is populated and the handler is attached, because SelectSubject
            // searches theSubjectTree.Items.
            SelectSubject(_activeSubject);
        }

        private void UpdateSelection()
        {
            long size = 0;
            int items = 0;

            // Only the first checked item is used, and the loop stops there. The count becomes 0
            // or 1 and records whether that subject has any selected charts.
            foreach (SubjectListingItem item in theSubjectTree.Items)
            {
                if (item.IsChecked)
                {
                    item.IsSelected = true;
                    item.ExpandDownward();
                    item.BringIntoView();
                    selectedListing = item;
                    size = item.SizeOfSelectedItems;
                    items = item.NumberOfSelectedItems > 0 ? 1 : 0;
                    break;
                }
            }

            // A subject that is checked but has no selected items counts as no selection, which
            // disables browsing and accepting and clears the path.
            if (items == 0)
            {
                selectedListing = null;
            }

            // ZeroSizePlaceholder is set to an empty string for a size of 0.
            var converter = new FileSizeConverter() { ZeroSizePlaceholder = string.Empty };
            lblSelectionTotalSize.Text = (string)converter.Convert(size, typeof(string), null, System.Globalization.CultureInfo.CurrentUICulture);

            if (selectedListing != null)
            {
                lblSelectedItems.Text = FormatSubjectId((selectedListing.Contents as Subject).Id);

                // An existing path keeps its folder while its file name is replaced to match the
                // newly selected subject. An empty path stays empty until the user browses.
                if (!string.IsNullOrEmpty(txtFilepath.Text))
                {
                    var subject = selectedListing.Contents as Subject;
                    txtFilepath.Text = Path.Combine(Path.GetDirectoryName(txtFilepath.Text), FormatSubjectId(subject.Id));
                }
            }
            else
            {
                lblSelectedItems.Text = "";
                txtFilepath.Text = "";
            }

            // Accept needs both a selection and a path. The same rule is repeated in
            // txtFilepath_TextChanged.
            btnBrowse.IsEnabled = selectedListing != null;
            btnAccept.IsEnabled = selectedListing != null && !string.IsNullOrEmpty(txtFilepath.Text);
        }

        private string FormatSubjectId(string subjectId)
        {
            // With no subject, the save dialog gets an empty default name.
            if (subjectId == null)
                return string.Empty;

            // Appends " chatgpt" to the id, turns each run of the listed punctuation characters
            // into a space, turns each run of whitespace into one hyphen, and collapses repeated
            // hyphens. The extension follows the archive checkbox. For example, "AB 12/3" becomes
            // "AB 12/3 chatgpt", then "AB 12 3 chatgpt", then "AB-12-3-chatgpt", giving
            // "AB-12-3-chatgpt.md" when the box is unchecked.
            return System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(subjectId + " chatgpt", @"[&^*+#@~`""'?/\,;:.]+", " "), @"\s+", "-"), "-+", "-") + (chkCreateArchive.IsChecked.Value ? ".zip" : ".md");
        }


        /// <summary>
        /// Backing property for the <see cref="Header"/> property.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ExportChatGPTDialog), new FrameworkPropertyMetadata(I18n.tr("cpsproi18n_main__exportchatgpt_header"), FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// Sets the header of the dialog.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        private void SelectSubject(Subject subject)
        {
            foreach (var item in theSubjectTree.Items)
            {
                if (item is ListingItem listingItem)
                {
                    if (listingItem.Contents is Subject subjectSearch)
                    {
                        // Matches on Id rather than on object identity, because the tree holds the
                        // subjects freshly loaded in root_Loaded.
                        if (subjectSearch.Id == subject?.Id)
                        {
                            listingItem.IsChecked = true;
                            UpdateSelection();
                            return;
                        }
                    }
                }
            }

            // Reached when no item's subject has a matching id, for example when the active
            // subject is absent from the loaded list.
            theSubjectTree.UnselectAll();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var subject = selectedListing?.Contents as Subject;

            // Opens in the user's personal documents folder. The filter, default extension and
            // suggested name all follow the archive checkbox at click time.
            string path = NavigationManager.ShowSaveFileDialog(null, Environment.GetFolderPath(Environment.SpecialFolder.Personal), I18n.tr("cpsproi18n_main__exportchatgpt_header"), chkCreateArchive.IsChecked.Value ? "Zip File (*.zip)|*.zip" : "Markdown Format (*.md)|*.md", FormatSubjectId(subject?.Id), chkCreateArchive.IsChecked.Value ? "zip" : "md");

            // A null path means the dialog was dismissed, so the previous path is kept.
            if (path != null)
                txtFilepath.Text = path;
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // All inputs are locked so the selection and path cannot change, and the export cannot
            // be started twice, while Export runs. Export unlocks them again only on failure.
            btnAccept.IsEnabled = btnCancel.IsEnabled = btnBrowse.IsEnabled = theSubjectTree.IsEnabled = false;
             
            Export(txtFilepath.Text);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is raised before navigating away, so listeners see it while the dialog is
            // still current.
            RaiseCompleteCancelEvent();

            NavigationManager.Navigate();
        }

        #region Events

        /// <summary>
        /// Backing routed event for the <see cref="CompleteAccept"/> event.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportChatGPTDialog));
        /// <summary>
        /// Raised when the user clicks the accept button.
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }
        private void RaiseCompleteAcceptEvent()
        {
            var args = new RoutedEventArgs(CompleteAcceptEvent);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Backing routed event for the <see cref="CompleteCancel"/> event.
        /// </summary>
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExportChatGPTDialog));
        /// <summary>
        /// Raised when the user clicks the cancel button.
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        private void RaiseCompleteCancelEvent()
        {
            var args = new RoutedEventArgs(CompleteCancelEvent);
            this.RaiseEvent(args);
        }

        #endregion Events

        private void txtFilepath_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnAccept.IsEnabled = selectedListing != null && !string.IsNullOrEmpty(txtFilepath.Text);
        }

        #region INavigationDialog Members

        private void Export(string filepath)
        {
            try
            {
                // Without an archive, this ".md" path next to the chosen file is itself the final
                // output.
                string tempFile = Path.Combine(Path.GetDirectoryName(filepath), Path.GetFileNameWithoutExtension(filepath) + ".md");

                if (chkCreateArchive.IsChecked.Value)
                {
                    // With an archive, the Markdown is written to the system temp folder. The
                    // target is forced to a ".zip" extension regardless of what was typed.
                    tempFile = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(filepath) + ".md");
                    filepath = Path.Combine(Path.GetDirectoryName(filepath), Path.GetFileNameWithoutExtension(filepath) + ".zip");
                }

                if (!_fileSystem.DirectoryExists(Path.GetDirectoryName(filepath)))
                {
                    _fileSystem.CreateDirectory(Path.GetDirectoryName(filepath));
                }

                using (Stream fs = _fileSystem.CreateFile(tempFile))
                {
                    // The writer wraps the same stream that LlmSerializer later writes to
                    // directly.
                    using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                    {
                        sw.WriteLine("This file contains multiple polygraph charts.");
                        sw.WriteLine();
                        sw.WriteLine("Each chart is separated by a separator line indicating the beginning of the chart information.");
                        sw.WriteLine("Each chart begins with a section describing the polygraph instrument used to record the chart, the date when the chart was recorded and the sampling rate (number of samples recorded per second).");
                        sw.WriteLine("Each chart contains signals recorded from multiple sensors.");
                        sw.WriteLine();

                        // Flushing pushes the buffered preamble into the stream before any chart
                        // bytes are written, so the text lands ahead of the serialized data.
                        sw.Flush();

                        // Numbers charts consecutively across all checked subjects, starting at 1.
                        int count = 0;

                        var exporter = new LlmSerializer(_serialization, _profileManager.CurrentProfile.Config);

                        foreach (SubjectListingItem item in theSubjectTree.Items)
                        {
                            if (item.IsChecked)
                            {
                                Subject subject = (Subject)item.Contents;
                                var charts = item.IncludedCharts;
                                // The file paths of the checked charts in the tree, used to pick
                                // the matching stored charts below.
                                HashSet<string> chartFilepaths = new HashSet<string>();

                                foreach (var chart in charts)
                                {
                                    if (chart.IsChecked)
                                    {
                                        chartFilepaths.Add(chart.FilePath);
                                    }
                                }

                                foreach (Chart dbChart in subject.GetObjects<Chart>(SerializerKind.CPSpro2010))
                                {
                                    // A stored chart is exported only when its full path equals
                                    // the path of a checked tree chart. Charts that are checked
                                    // but have no stored match are silently skipped.
                                    if (chartFilepaths.Contains(dbChart.GetFullPath(SerializerKind.CPSpro2010)))
                                    {
                                        Chart chart = dbChart;
                                        count++;

                                        sw.WriteLine("--------------------------------------------------");
                                        sw.WriteLine("BEGINNING OF CHART " + count);
                                        sw.WriteLine();
                                        // Flushed for the same reason as above, so each separator
                                        // precedes its chart's serialized data.
                                        sw.Flush();

                                        exporter.SerializeToStream(chart, fs);
                                    }
                                }
                            }
                        }
                    }
                }

                if (chkCreateArchive.IsChecked.Value)
                {
                    try
                    {
                        using (var zip = new ZipFile(Encoding.UTF8))
                        {
                            zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                            zip.AlternateEncoding = Encoding.UTF8;
                            zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.Always;
                            zip.CompressionLevel = Ionic.Zlib.CompressionLevel.BestCompression;
                            // An empty directory path places the Markdown file at the root of the
                            // archive.
                            zip.AddFile(tempFile, "");
                            zip.Save(filepath);
                        }
                    }
                    finally
                    {
                        // The temporary Markdown file is deleted even when saving the zip throws.
                        // The exception still propagates to the outer catch.
                        _fileSystem.DeleteFile(tempFile);
                    }
                }

                // Launching Explorer sits inside the try, so a failure here is reported as an
                // export error even though the file has already been written.
                System.Diagnostics.Process.Start("explorer.exe", Path.GetDirectoryName(filepath));
            }
            catch (Exception ex)
            {
                // Shows the target path and the full exception text, then unlocks the controls so
                // the user can adjust the selection or path and try again without the dialog
                // closing.
                NavigationManager.ShowError($"{string.Format(I18n.tr("cpsproi18n_exportchatgpt__error_creating_directory", filepath))}.\r\n\r\n{ex}", I18n.tr("cpsproi18n_exportchatgpt__error_title"));

                btnAccept.IsEnabled = btnCancel.IsEnabled = btnBrowse.IsEnabled = theSubjectTree.IsEnabled = true;
                return;
            }

            // Close dialog
            RaiseCompleteAcceptEvent();
            NavigationManager.Navigate();
        }

        /// <summary>
        /// Destroies the dialog.
        /// </summary>
        public void Destroy()
        {

        }

        #endregion INavigationDialog Members

        /// <summary>
        /// Re-applies FormatSubjectId so the extension in the path and label follows the checkbox's
        /// new state. It does nothing while no subject is selected.
        /// </summary>
        private void chkCreateArchive_Checked(object sender, RoutedEventArgs e)
        {
            var subject = selectedListing?.Contents as Subject;

            if (subject != null)
            {
                if (!string.IsNullOrEmpty(txtFilepath.Text))
                {
                    txtFilepath.Text = Path.Combine(Path.GetDirectoryName(txtFilepath.Text), FormatSubjectId(subject.Id));
                }

                lblSelectedItems.Text = FormatSubjectId(subject.Id);
            }
        }
    }
}
