/*
 * Print dialog plugin that turns objective scoresheets into a paginator for printing. Built with a
 * score, it prints only that score and hides the selection list. Built without one, it lists the
 * score files in the current subject's folder and prints the files the user selects. Each score
 * becomes a FlowDocument sized to the page through OSSScoreDataObject, and several documents are
 * chained in a MultiplePaginatorContainer.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;

using CPSProUI.i18n;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintOSSPlugin.xaml
    /// </summary>
    public partial class PrintOSSPlugin : PrintDialogPlugin
    {
        /// <summary>
        /// Set only by the single-score constructor; OnPrint treats a non-null value as single
        /// mode.
        /// </summary>
        private Prinonia.Polygraph.Analysis.OssScore _ossscore;
        private CPSProUI.Providers.SubjectProvider _subjectProvider;

        /// <summary>
        /// Creates a new plugin instance, which allows the user to print a single OSS score, which is provided.
        /// </summary>
        public PrintOSSPlugin(Prinonia.Polygraph.Analysis.OssScore ossscore)
        {
            InitializeComponent();

            _ossscore = ossscore;
            // Reuses the active provider only when a subject is open and it is the score's own
            // subject; the || short-circuits, so ActiveSubject is not read when no subject is
            // open. Otherwise a new provider is created for the score's subject.
            if (!UIContext.CurrentContext.HasSubject || CPSProUI.Providers.SubjectProvider.ActiveSubject.Subject != ossscore.Subject)
            {
                _subjectProvider = CPSProUI.Providers.SubjectProvider.Create(ossscore.Subject);
            }
            else
            {
                _subjectProvider = CPSProUI.Providers.SubjectProvider.ActiveSubject;
            }

            this.Header = I18n.tr("cpsproi18n_printing_masterprintplugin__printobjectivescoresheet") + _ossscore.FileNameWithoutExtension;
            this.InterstitialMessage = I18n.tr("cpsproi18n_printing_masterprintplugin__printingobjectivescoresheet") + _ossscore.FileNameWithoutExtension;
            this.Name = "ossscore";
            this.PreferenceKey = "printing.general";
            // Single mode needs no selection list, so the list is collapsed and printing is
            // enabled directly.
            _theList.Visibility = Visibility.Collapsed;
            this.CanPrint = true;
        }

        /// <summary>
        /// Creates a new instance of the OSS print plugin. In this scenario, the plugin will allow the user to select which objective scoresheets
        /// they wish to print.
        /// </summary>
        public PrintOSSPlugin()
        {
            InitializeComponent();

            this.Header = I18n.tr("cpsproi18n_printing_masterprintplugin__printobjectivescoresheet");
            this.InterstitialMessage = I18n.tr("cpsproi18n_printing_masterprintplugin__printingobjectivescoresheet");
            this.Name = "ossscore";
            this.PreferenceKey = "printing.general";
            this._theList.ExpandAll();

            // With no open subject, _subjectProvider stays null and LoadItems is skipped, which
            // leaves the list empty and CanPrint false.
            if (UIContext.CurrentContext.HasSubject)
            {
                this._subjectProvider = CPSProUI.Providers.SubjectProvider.ActiveSubject;
                LoadItems();
            }

            this.CanPrint = this._theList != null && this._theList.Items != null && this._theList.Items.Count != 0;
        }

        private void LoadItems()
        {
            System.IO.DirectoryInfo diObjective = null;
            List<System.IO.FileInfo> list = new List<System.IO.FileInfo>();

            Prinonia.Core.IO.Serializer<Prinonia.Polygraph.Analysis.OssScore> ossSerializer =
                Global.Serialization.GetSerializer<Prinonia.Polygraph.Analysis.OssScore>(Prinonia.Core.IO.SerializerKind.CPSpro2010);

            List<GeneralListingItem> gli = new List<GeneralListingItem>();

            // Score files are looked for in a folder under the subject directory, named by the
            // serializer; if that folder does not exist, nothing is listed.
            string path = System.IO.Path.Combine(_subjectProvider.Subject.GetSubjectDirectory(),
                ossSerializer.GetSerializationDirectoryName());

            if (System.IO.Directory.Exists(path))
            {
                diObjective = new System.IO.DirectoryInfo(path);
                list.AddRange(diObjective.GetFiles(string.Format("*.{0}", ossSerializer.GetFileExtension())));
            }

            for (int i = 0; i < list.Count; i++)
            {
                System.IO.FileInfo fi_objective = list[i];
                string name = fi_objective.Name;

                GeneralListingItem g = new GeneralListingItem(name, name, fi_objective.FullName);
                // The folder path is stored with a trailing backslash.
                g.ContainingFolderPath = fi_objective.Directory.FullName + '\\';

                gli.Add(g);

                _theList.Items.Add(g);
            }
        }

        private DocumentPaginator _PrintMultiple(Size pageSize, Thickness pageMargin)
        {
            List<Prinonia.Polygraph.Analysis.OssScore> ossScores = new List<Prinonia.Polygraph.Analysis.OssScore>();
            List<GeneralListingItem> selectedItems = _theList.GetSelectedItems();

            // Returns null, giving nothing to print, when no item is selected.
            if (selectedItems == null || selectedItems.Count <= 0)
            {
                return null;
            }

            var s = Global.Serialization;
            var relevantConfig = Global.UserProfileManager.CurrentProfile.Config;
            Prinonia.Core.IO.Serializer<Prinonia.Polygraph.Analysis.OssScore> ossSerializer =
                s.GetSerializer<Prinonia.Polygraph.Analysis.OssScore>(Prinonia.Core.IO.SerializerKind.CPSpro2010);

            foreach (GeneralListingItem gi in selectedItems)
            {
                // Files that deserialize to null are skipped; if none remain, the method returns
                // null below.
                Prinonia.Polygraph.Analysis.OssScore p = ossSerializer.Deserialize(gi.FilePath);

                if (p != null)
                {
                    p.AssignToContainerObject(s, relevantConfig, _subjectProvider.Subject);

                    ossScores.Add(p);
                }
            }

            if (ossScores == null || ossScores.Count <= 0)
            {
                return null;
            }

            var pmp = new MultiplePaginatorContainer(pageSize, pageMargin);

            foreach (Prinonia.Polygraph.Analysis.OssScore p in ossScores)
            {
                CPSProUI.Reporting.DataObjects.OSSScoreDataObject rdo = new Reporting.DataObjects.OSSScoreDataObject(_subjectProvider, p);
                p.AssignToContainerObject(s, relevantConfig, _subjectProvider.Subject);

                FlowDocument fd = rdo.GetDocument();

                fd.PagePadding = pageMargin;
                fd.PageWidth = pageSize.Width;
                fd.PageHeight = pageSize.Height;
                // Setting ColumnWidth to the printable width keeps the FlowDocument in a single
                // column instead of splitting the page into several columns.
                fd.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);
                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, fd);

                DocumentPaginator dp = ((IDocumentPaginatorSource)fd).DocumentPaginator;

                // Documents are appended in the order GetSelectedItems returned them, so they
                // print one after another.
                pmp.AddPaginator(dp);
            }

            if (pmp.PaginatorsCount > 0)
            {
                return pmp;
            }

            return null;
        }

        private DocumentPaginator _PrintSingle(Size pageSize, Thickness pageMargin)
        {
            try
            {
                // Any exception while building the document reaches OnPrint's caller unchanged.
                CPSProUI.Reporting.DataObjects.OSSScoreDataObject rdo =
                    new Reporting.DataObjects.OSSScoreDataObject(_subjectProvider, _ossscore);

                FlowDocument fd = rdo.GetDocument();

                fd.PagePadding = pageMargin;
                fd.PageWidth = pageSize.Width;
                fd.PageHeight = pageSize.Height;
                fd.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);
                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, fd);

                DocumentPaginator dp = ((IDocumentPaginatorSource)fd).DocumentPaginator;

                // The single paginator is given the page size directly, which the multiple-score
                // path does not do per document.
                dp.PageSize = pageSize;
                return dp;
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public override DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            // A score supplied at construction selects single mode; otherwise the user's selection
            // from the list is printed.
            if (_ossscore != null)
            {
                return _PrintSingle(pageSize, pageMargin);
            }
            else
            {
                return _PrintMultiple(pageSize, pageMargin);
            }
        }

        protected override void CanPrintChanged(bool newValue)
        {
            // The list and the no-items label are never visible at the same time: the list shows
            // when printing is possible, the label otherwise.
            _theList.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
            lblNoLabel.Visibility = newValue ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
