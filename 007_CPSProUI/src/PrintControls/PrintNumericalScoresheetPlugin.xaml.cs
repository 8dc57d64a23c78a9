using Prinonia.Polygraph.Analysis;
using Prinonia.Core;
using Prinonia.Core.IO;
using System.Collections.Generic;
using System.Windows.Documents;
using System.Windows;
using CPSCore.CPS;
using CPSProUI.Reporting;
using CPSProUI.Reporting.DataObjects;
using CPSProUI.Providers;
using CPSProUI.i18n;
using System;

using System.IO;
using FileInfo = System.IO.FileInfo;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintNumericalScoresheetPlugin.xaml
    /// </summary>
    public partial class PrintNumericalScoresheetPlugin : PrintDialogPlugin
    {
        /// <summary>
        /// NumericalScore to print might be null if printing every single one in the UI way
        /// </summary>
        private NumericalScore _scoresheet = null;

        SubjectProvider _subjectProvider;

        /// <summary>
        /// Constructor for Printing one given scoresheet
        /// </summary>
        public PrintNumericalScoresheetPlugin(NumericalScore scoresheet)
        {
            // required
            InitializeComponent();

            _scoresheet = scoresheet;

            // trigger a save to be sure it is displayed properly in the print view
            if (_scoresheet != null && _scoresheet.IsDirty)
            {
                _scoresheet.Save(SerializerKind.CPSpro2010);
            }

            _subjectProvider = SubjectProvider.Create(scoresheet.Subject);

            Header = I18n.tr("cpsproi18n_printing_masterprintplugin__printnumericalscoresheet") + scoresheet.Name;
            InterstitialMessage = I18n.tr("cpsproi18n_printing_masterprintplugin__printingnumericalscoresheet") + scoresheet.Name;
            Name = "numericalscoresheets";
            PreferenceKey = "printing.general";

            _theList.Visibility = Visibility.Collapsed;
            CanPrint = true;
        }

        /// <summary>
        /// Constructor for Printing from the list
        /// </summary>
        public PrintNumericalScoresheetPlugin()
        {
            InitializeComponent();

            Header = I18n.tr("cpsproi18n_printing_masterprintplugin__printnumericalscoresheet");
            InterstitialMessage = I18n.tr("cpsproi18n_printing_masterprintplugin__printingnumericalscoresheet");
            Name = "numericalscoresheets";
            PreferenceKey = "printing.general";

            _theList.ExpandAll();

            if (UIContext.CurrentContext.HasSubject)
            {
                this._subjectProvider = SubjectProvider.ActiveSubject;

                // Save the scoresheet in case it has dirty data ... no "DIRTY" states in the UI.

                if (UIContext.CurrentContext.NumericalScoresheet != null && UIContext.CurrentContext.NumericalScoresheet.IsDirty)
                {
                    UIContext.CurrentContext.NumericalScoresheet.Save(SerializerKind.CPSpro2010);
                }

                LoadItems();
            }

            // can print if the list has any items
            CanPrint = (_theList != null && _theList.Items != null && _theList.Items.Count != 0);



        }

        /// <summary>
        /// Loads the items into the General List.
        /// </summary>
        private void LoadItems()
        {
            DirectoryInfo di = null;

            List<FileInfo> listFiles = new List<FileInfo>();

            Serializer<Prinonia.Polygraph.Analysis.NumericalScore> serializer = Global.Serialization.GetSerializer<Prinonia.Polygraph.Analysis.NumericalScore>();

            string dirPath = System.IO.Path.Combine(this._subjectProvider.Subject.GetSubjectDirectory(), serializer.GetSerializationDirectoryName());

            if (Directory.Exists(dirPath))
            {
                di = new DirectoryInfo(dirPath);

                listFiles.AddRange(di.GetFiles(string.Format("*.{0}", serializer.GetFileExtension())));
            }


            for (int i = 0; i < listFiles.Count; i++)
            {

                FileInfo fileInfo = listFiles[i];

                // Important for when you click an item in the list - this serves as the unique msg string

                string fileNameNoExt = fileInfo.Name;

                GeneralListingItem newItem = new GeneralListingItem(fileNameNoExt, fileNameNoExt, fileInfo.FullName);

                newItem.ContainingFolderPath = fileInfo.Directory.FullName + "\\";

                _theList.Items.Add(newItem);
            }

        }

        /// <summary>
        /// Determines what is printed from the selected items; if it's not one item, it's multiple items.
        /// </summary>
        /// <param name="pageSize">Size of the page</param>
        /// <param name="pageMargin">Margin of the page</param>
        /// <returns>A Document Paginator of the printables</returns>
        private DocumentPaginator _PrintMultiple(Size pageSize, Thickness pageMargin)
        {
            List<NumericalScore> chartItemsToPrint = new List<NumericalScore>();

            List<GeneralListingItem> selectedItems = _theList.GetSelectedItems();

            if (selectedItems == null || selectedItems.Count <= 0)
            {
                return null;
            }

            Serialization serialization = Global.Serialization;

            Prinonia.Core.Config.IConfig config = Global.UserProfileManager.CurrentProfile.Config;

            Serializer<NumericalScore> serializer = serialization.GetSerializer<NumericalScore>();

            foreach (GeneralListingItem agi in selectedItems)
            {
                NumericalScore newItem = serializer.Deserialize(agi.FilePath);

                if (newItem != null)
                {
                    newItem.AssignToContainerObject(serialization, config, this._subjectProvider.Subject);

                    chartItemsToPrint.Add(newItem);
                }
            }

            if (chartItemsToPrint == null || chartItemsToPrint.Count <= 0)
            {
                return null;
            }

            MultiplePaginatorContainer paginatorContainer = new MultiplePaginatorContainer(pageSize, pageMargin);

            foreach (NumericalScore numscoresheet in chartItemsToPrint)
            {
                NumericalScoresheetDataObject dataObject = new NumericalScoresheetDataObject(this._subjectProvider, numscoresheet);

                numscoresheet.AssignToContainerObject(serialization, config, this._subjectProvider.Subject);

                FlowDocument document = dataObject.GetDocument();

                document.PagePadding = pageMargin;
                document.PageWidth = pageSize.Width;
                document.PageHeight = pageSize.Height;
                document.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, document);

                DocumentPaginator paginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                paginatorContainer.AddPaginator(paginator);
            }

            if (paginatorContainer.PaginatorsCount > 0)
            {
                return paginatorContainer;
            }

            return null;
        }

        /// <summary>
        /// Prints the currently assigned Scoresheet
        /// </summary>
        /// <param name="pageSize">THe size of the page</param>
        /// <param name="pageMargin">The margins of the page</param>
        /// <returns>The Document Paginator of the printed score sheet</returns>
        private DocumentPaginator _PrintSingle(Size pageSize, Thickness pageMargin)
        {
            try
            {
                NumericalScoresheetDataObject dataObject = new NumericalScoresheetDataObject(this._subjectProvider, this._scoresheet);

                FlowDocument document = dataObject.GetDocument();

                document.PagePadding = pageMargin;
                document.PageWidth = pageSize.Width;
                document.PageHeight = pageSize.Height;
                document.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, document);

                DocumentPaginator dPaginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                dPaginator.PageSize = pageSize;

                return dPaginator;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Handles the The Required'ish Print method to produce a DocumentPaginator, ONLY VALID WHEN CREATED THROUGH CPSPROUI's UIUTILITIES!
        /// </summary>
        /// <param name="pageSize">The size of the page</param>
        /// <param name="pageMargin">The margin of the page</param>
        /// <returns>A DocumentPaginator to be printed (null if not)</returns>
        public override DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            if (_scoresheet != null)
            {
                return _PrintSingle(pageSize, pageMargin);
            }


            return _PrintMultiple(pageSize, pageMargin);
        }

        /// <summary>
        /// Shows the list when printing is possible, otherwise the no-items label
        /// </summary>
        /// <param name="newValue"></param>
        protected override void CanPrintChanged(bool newValue)
        {
            if (_theList != null)
                _theList.Visibility = (newValue) ? Visibility.Visible : Visibility.Collapsed;

            if (lblNoLabel != null)
                lblNoLabel.Visibility = (newValue) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
