/*
 * Provides a print-dialog entry for empirical score sheets in two modes. Built with a score, it
 * prints only that score and hides the file list. Built without one, it lists the score files in
 * the current subject's folder and prints the ones the user selects. OnPrint picks the mode based
 * on whether a score was given. Each score becomes a FlowDocument sized to the page, and several
 * of them are chained through a MultiplePaginatorContainer. CanPrintChanged switches between
 * showing the list and showing the empty-state label.
 */
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.Reporting.DataObjects;
using Prinonia.Polygraph.Analysis;
using System.Collections.Generic;
using System.IO;
using System.Printing;
using System.Windows;
using System.Windows.Documents;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintESSPlugin.xaml
    /// </summary>
    public partial class PrintESSPlugin : PrintDialogPlugin
    {
        /// <summary>
        /// Set only by the score-taking constructor; its presence makes OnPrint choose single-score
        /// printing.
        /// </summary>
        private Prinonia.Polygraph.Analysis.EssScore _essscore;
        private SubjectProvider _subjectProvider;
        public PrintESSPlugin(EssScore essscore)
            : base()
        {
            this.InitializeComponent();

            _essscore = essscore;
            // The active subject's provider is reused only when it belongs to the score's subject;
            // otherwise a provider is created for that subject.
            if (!UIContext.CurrentContext.HasSubject || SubjectProvider.ActiveSubject.Subject != essscore.Subject)
            {
                _subjectProvider = SubjectProvider.Create(essscore.Subject);
            }
            else
            {
                _subjectProvider = SubjectProvider.ActiveSubject;
            }

            Header = I18n.tr("cpsproi18n_printing_masterprintplugin__printempiricalscoresheet") + _essscore.FileNameWithoutExtension;

            InterstitialMessage = I18n.tr("cpsproi18n_printing_masterprintplugin__printingempiricalscoresheet") + _essscore.FileNameWithoutExtension;
            Name = "essscore";
            PreferenceKey = "printing.general";

            // There is nothing to choose in single-score mode, so the list is hidden.
            _theList.Visibility = Visibility.Collapsed;

            CanPrint = true;
        }

        public PrintESSPlugin()
            : base()
        {
            this.InitializeComponent();

            Header = I18n.tr("cpsproi18n_printing_masterprintplugin__printempiricalscoresheet");

            InterstitialMessage = I18n.tr("cpsproi18n_printing_masterprintplugin__printingempiricalscoresheet");
            Name = "essscore";
            PreferenceKey = "printing.general";

            _theList.ExpandAll();

            // Without a current subject the list stays empty, and CanPrint below evaluates to
            // false.
            if (UIContext.CurrentContext.HasSubject)
            {
                _subjectProvider = SubjectProvider.ActiveSubject;
                LoadItems();
            }

            // This runs after LoadItems, so printing is enabled only when at least one file was
            // listed.
            CanPrint = _theList?.Items != null && _theList.Items.Count > 0;
        }

        /// <summary>
        /// Adds one list item for each file with the serializer's extension in the subject's score
        /// folder; a missing folder adds nothing.
        /// </summary>
        private void LoadItems()
        {
            DirectoryInfo di = null;
            List<FileInfo> theFiles = new List<FileInfo>();
            Prinonia.Core.IO.Serializer<EssScore> s = Global.Serialization.GetSerializer<EssScore>();

            List<GeneralListingItem> theItems = new List<GeneralListingItem>();

            string theFolder = System.IO.Path.Combine(_subjectProvider.Subject.GetSubjectDirectory(), s.GetSerializationDirectoryName());

            if (Directory.Exists(theFolder))
            {
                di = new DirectoryInfo(theFolder);
                theFiles.AddRange(di.GetFiles(string.Format("*.{0}", s.GetFileExtension())));
            }


            for (int i = 0; i < theFiles.Count; i++)
            {
                FileInfo fi = theFiles[i];
                string theName = fi.Name;

                // Both the display text and the key are the file name, and the full path is kept
                // so the file can be deserialized when printed.
                GeneralListingItem theItem = new GeneralListingItem(theName, theName, fi.FullName);
                // The folder path is stored with a trailing backslash.
                theItem.ContainingFolderPath = fi.Directory.FullName + "\\";

                theItems.Add(theItem);
                _theList.Items.Add(theItem);
            }
        }

        private DocumentPaginator _PrintMultiple(Size pageSize, Thickness pageMargin)
        {
            List<Prinonia.Polygraph.Analysis.EssScore> ess = new List<Prinonia.Polygraph.Analysis.EssScore>();

            List<GeneralListingItem> selecteditems = _theList.GetSelectedItems();

            // Returns null when nothing is selected.
            if (selecteditems == null || selecteditems.Count <= 0)
            {
                return null;
            }

            Prinonia.Core.IO.Serializer<EssScore> s = Global.Serialization.GetSerializer<EssScore>();

            foreach (GeneralListingItem item in selecteditems)
            {
                // Files that deserialize to null are skipped, and the rest are still printed.
                Prinonia.Polygraph.Analysis.EssScore Ess = s.Deserialize(item.FilePath);
                if (Ess == null)
                {
                    continue;
                }

                ess.Add(Ess);
            }

            // If every selected file was skipped, there is nothing to print and null is returned.
            if (ess == null || ess.Count <= 0)
            {
                return null;
            }

            MultiplePaginatorContainer paginatorContainer = new MultiplePaginatorContainer(pageSize, pageMargin);

            foreach (Prinonia.Polygraph.Analysis.EssScore Ess in ess)
            {
                FlowDocument doc = new ESSScoreDataObject(_subjectProvider, Ess).GetDocument();

                doc.PagePadding = pageMargin;
                doc.PageWidth = pageSize.Width;
                doc.PageHeight = pageSize.Height;
                // The column spans the printable width; for example, an 816-wide page with margins
                // of 48 on each side gives 720.
                doc.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                // adjust the spacers
                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, doc);


                // Each document keeps its own paginator, and the container chains them page after
                // page.
                DocumentPaginator docPaginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;

                paginatorContainer.AddPaginator(docPaginator);
            }

            // Returns null instead of an empty container.
            return (paginatorContainer.PaginatorsCount > 0) ? paginatorContainer : null;
        }

        /// <summary>
        /// Builds the document the same way as the multiple-score path, but also sets the
        /// paginator's PageSize explicitly.
        /// </summary>
        private DocumentPaginator _PrintSingle(Size pageSize, Thickness pageMargin)
        {
            try
            {
                FlowDocument doc = new ESSScoreDataObject(_subjectProvider, _essscore).GetDocument();

                doc.PagePadding = pageMargin;
                doc.PageWidth = pageSize.Width;
                doc.PageHeight = pageSize.Height;
                doc.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                // adjust the spacers
                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, doc);

                DocumentPaginator docPaginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;

                docPaginator.PageSize = pageSize;


                return docPaginator;

            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A null result means there is nothing to print.
        /// </summary>
        public override DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            if (_essscore != null)
            {
                return _PrintSingle(pageSize, pageMargin);
            }

            return _PrintMultiple(pageSize, pageMargin);
        }

        /// <summary>
        /// Shows the list when printing is possible, and otherwise the label in its place.
        /// </summary>
        protected override void CanPrintChanged(bool newValue)
        {
            _theList.Visibility = (newValue) ? Visibility.Visible : Visibility.Collapsed;
            lblNoLabel.Visibility = (!newValue) ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
