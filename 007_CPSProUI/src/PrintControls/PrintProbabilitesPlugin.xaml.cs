/*
 * Builds print output for probability scores in one of two modes. When it is given a score, it
 * prints only that score and hides the file list. When it is built without a score, it lists the
 * score files in the active subject's folder and prints the ones the user selects. OnPrint picks
 * the mode by whether a score was supplied. Both paths turn a ProbabilitiesScoreDataObject into a
 * FlowDocument, size it to the printer page and hand back its paginator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.Reporting.DataObjects;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using FileInfo = System.IO.FileInfo;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintProbabilitesPlugin.xaml
    /// </summary>
    public partial class PrintProbabilitesPlugin : PrintDialogPlugin
    {
        #region Fields

        /// <summary>
        /// Set only by the score constructor; when this is not null, OnPrint prints this single
        /// score instead of the list selection.
        /// </summary>
        private ProbabilityScore _score;
        /// <summary>
        /// Supplies the subject whose folder and data are printed; the parameterless constructor
        /// leaves it null when no subject is open.
        /// </summary>
        private SubjectProvider _subjectProvider;

        #endregion //Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="PrintProbabilitesPlugin"/> class.
        /// </summary>
        /// <param name="score">The original score.</param>
        public PrintProbabilitesPlugin(ProbabilityScore score)
        {
            InitializeComponent();

            _score = score;

            // Reuses the active provider only when a subject is open and it is the score's own
            // subject; otherwise it creates a provider for the score's subject, so a score from
            // another subject prints with that subject's data. The score must also be a
            // Scoresheet, or the cast throws.
            if (UIContext.CurrentContext.HasSubject == false || SubjectProvider.ActiveSubject.Subject != ((Scoresheet)score).Subject)
            {
                _subjectProvider = SubjectProvider.Create(((Scoresheet)score).Subject);
            }
            else
            {
                _subjectProvider = SubjectProvider.ActiveSubject;
            }

            // The translated text is followed directly by the score's file name without its
            // extension, so the header and the interstitial message name the file being printed.
            Header = CPSProUI.i18n.I18n.tr("cpsproi18n_printing_masterprintplugin__printprobabilities") + _score.FileNameWithoutExtension;
            InterstitialMessage = CPSProUI.i18n.I18n.tr("cpsproi18n_printing_masterprintplugin__printingprobabilities") + _score.FileNameWithoutExtension;
            this.Name = "probabilityscore";
            PreferenceKey = "printing.general";

            // In single-score mode there is nothing to choose, so the list is hidden and printing
            // is enabled at once.
            _theList.Visibility = System.Windows.Visibility.Collapsed;
            CanPrint = true;
        }

        public PrintProbabilitesPlugin()
        {
            InitializeComponent();

            Header = CPSProUI.i18n.I18n.tr("cpsproi18n_printing_masterprintplugin__printprobabilities");
            InterstitialMessage = CPSProUI.i18n.I18n.tr("cpsproi18n_printing_masterprintplugin__printingprobabilities");
            this.Name = "probabilityscore";
            PreferenceKey = "printing.general";

            // Expands the list before any items are added to it.
            _theList.ExpandAll();

            // With no open subject, no files are loaded and _subjectProvider stays null, so the
            // list remains empty.
            if (UIContext.CurrentContext.HasSubject)
            {
                _subjectProvider = SubjectProvider.ActiveSubject;
                LoadItems();
            }
            // Printing is enabled only when at least one score file was listed; an empty folder or
            // no subject leaves CanPrint false.
            CanPrint = _theList != null && _theList.Items != null && _theList.Items.Count != 0;
        }

        #endregion //Constructor

        /// <summary>
        /// Load items in the listing
        /// </summary>
        private void LoadItems()
        {
            DirectoryInfo di = null;
            List<FileInfo> finalFileList = new List<FileInfo>();
            // Uses the same serializer kind that _PrintMultiple reads with, so the listed files
            // use that serializer's file extension.
            Serializer<ProbabilityScore> serializer = Global.Serialization.GetSerializer<ProbabilityScore>(SerializerKind.CPSpro2010);

            List<GeneralListingItem> gl_files = new List<GeneralListingItem>();

            // The folder is the subject's directory joined with the serializer's own directory
            // name.
            string directoryPath = System.IO.Path.Combine(_subjectProvider.Subject.GetSubjectDirectory(), serializer.GetSerializationDirectoryName());

            // If the folder does not exist, the list simply stays empty and no exception is
            // raised.
            if (System.IO.Directory.Exists(directoryPath))
            {
                di = new DirectoryInfo(directoryPath);

                //set the filter as we designate
                finalFileList.AddRange(di.GetFiles(string.Format("*.{0}", serializer.GetFileExtension())));
            }

            for (int i = 0; i < finalFileList.Count; i++)
            {
                FileInfo fi = finalFileList[i];
                string fileName = fi.Name;
                // Uses the file name as both the display text and the key; the full path is kept
                // so _PrintMultiple can deserialize the file later.
                GeneralListingItem item = new GeneralListingItem(fileName, fileName, fi.FullName)
                {
                    ContainingFolderPath = fi.Directory.FullName + "\\",
                };
                gl_files.Add(item);
                _theList.Items.Add(item);
            }
        }

        /// <summary>
        /// Generates a paginator with the selected probability scores for printing.
        /// </summary>
        /// <param name="pageSize">The printer's page size.</param>
        /// <param name="pageMargin">The printer's page margin size.</param>
        /// <returns>Returns a paginator for the selected scores, or null if none can be printed.</returns>
        private DocumentPaginator _PrintMultiple(Size pageSize, Thickness pageMargin)
        {
            List<ProbabilityScore> scores = new List<ProbabilityScore>();
            var items = _theList.GetSelectedItems();
            // Returns null when nothing is selected.
            if (items == null || items.Count <= 0)
            {
                return null;
            }

            Serialization serialization = Global.Serialization;
            IReadOnlyConfig config = Global.UserProfileManager.CurrentProfile.Config;
            Serializer<ProbabilityScore> serializer = serialization.GetSerializer<ProbabilityScore>(SerializerKind.CPSpro2010);

            foreach (GeneralListingItem item in items)
            {
                ProbabilityScore score = serializer.Deserialize(item.FilePath);
                // Files that deserialize to null are skipped without notice, so a selection can
                // produce no scores at all.
                if (score != null)
                {
                    // Attaches each loaded score to the serialization, user config and current
                    // subject before it is rendered.
                    score.AssignToContainerObject(serialization, config, _subjectProvider.Subject);
                    scores.Add(score);
                }
            }
            // Returns null when none of the selected files could be loaded.
            if (scores == null || scores.Count <= 0)
            {
                return null;
            }
            // Collects one paginator per score, in selection order, so that all of them print as
            // one job.
            MultiplePaginatorContainer multiContainer = new MultiplePaginatorContainer(pageSize, pageMargin);
            foreach (var score in scores)
            {
                ProbabilitiesScoreDataObject dataObject = new ProbabilitiesScoreDataObject(_subjectProvider, score);
                score.AssignToContainerObject(serialization, config, _subjectProvider.Subject);

                FlowDocument doc = dataObject.GetDocument();
                doc.PagePadding = pageMargin;
                doc.PageWidth = pageSize.Width;
                doc.PageHeight = pageSize.Height;
                // The column spans the page width minus the left and right margins, so the text
                // flows in a single column; for example, a width of 816 with margins of 48 each
                // gives 720.
                doc.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);
                // Adjusts the document's spacer elements for this page size and margin.
                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, doc);
                DocumentPaginator paginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;
                multiContainer.AddPaginator(paginator);
            }
            if (multiContainer.PaginatorsCount > 0)
            {
                return multiContainer;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Generates a flow document with a single probability score for printing.
        /// </summary>
        /// <param name="pageSize">The printer's page size.</param>
        /// <param name="pageMargin">The printer's page margin size.</param>
        /// <returns>Returns a flow document that represents the score to print.</returns>
        private System.Windows.Documents.DocumentPaginator _PrintSingle(Size pageSize, Thickness pageMargin)
        {
            try
            {
                ProbabilitiesScoreDataObject dataObject = new ProbabilitiesScoreDataObject(_subjectProvider, _score);

                FlowDocument doc = dataObject.GetDocument();
                doc.PagePadding = pageMargin;
                doc.PageWidth = pageSize.Width;
                doc.PageHeight = pageSize.Height;
                doc.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);
                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, doc);

                DocumentPaginator paginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;
                // Only the single-score path sets PageSize on the paginator itself; the multiple
                // path passes the page size to the container instead.
                paginator.PageSize = pageSize;
                return paginator;
            }
            catch (Exception e)
            {
                // A bare throw rethrows the exception with its original stack trace.
                throw;
            }
        }

        #region Public Methods

        /// <summary>
        /// <see cref="PrintDialogPlugin.OnPrint(Size, Thickness)" />
        /// </summary>
        public override System.Windows.Documents.DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            // A score given at construction takes priority over any list selection.
            if (_score != null)
            {
                return _PrintSingle(pageSize, pageMargin);
            }
            else
            {
                return _PrintMultiple(pageSize, pageMargin);
            }
        }

        /// <summary>
        /// Can Print has changed
        /// </summary>
        /// <param name="newValue">The new value</param>
        protected override void CanPrintChanged(bool newValue)
        {
            // Shows the list when printing is possible and otherwise shows the label in its place,
            // so only one of the two is visible at a time.
            this._theList.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
            this.lblNoLabel.Visibility = newValue ? Visibility.Collapsed : Visibility.Visible;
        }

        #endregion //Public Methods
    }
}
