using CPSCore.CPS;
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using CPSProUI.Reporting;
using CPSProUI.Providers;
using CPSProUI.i18n;
using Prinonia.Core;



namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintQuestionListPlugin.xaml
    /// </summary>
    public partial class PrintQuestionListPlugin : PrintDialogPlugin
    {
        /// <summary>
        /// OOTB Constructor, prints all question lists and honors all connected sequences
        /// </summary>
        public PrintQuestionListPlugin()
        {
            InitializeComponent();

            // max items before scrolling starts (ignored when using it's own constructor)
            _theList.Height = 100;
            _theList.ExpandAll();

            if (!UIContext.CurrentContext.HasSubject)
            {
                LoadItems(null);
            }
            else
            {
                LoadItems(SubjectProvider.ActiveSubject.Subject);
            }

            Header = I18n.tr("cpsproi18n_printing__printing_questions");
            InterstitialMessage = I18n.tr("cpsproi18n_printing__printing_questions");
            Name = "questions";
            PreferenceKey = "printing.general";
        }

        /// <summary>
        /// Loads the list items from the passed in Subject, or the "GLOBAL::ACTIVE_QUESTIONLIST" when null
        /// </summary>
        /// <remarks>This is the default code from QuestionListPlugin, just added the IsActive flag set to active list</remarks>
        private void LoadItems(Subject theSubject)
        {
            if (theSubject != null)
            {
                DirectoryInfo di = new DirectoryInfo(theSubject.GetSubjectDirectory());

                if (Directory.Exists(theSubject.GetSubjectDirectory() + "\\questionlists"))
                {
                    di = new DirectoryInfo(theSubject.GetSubjectDirectory() + "\\questionlists");

                    List<FileInfo> fileInfos = new List<FileInfo>();

                    fileInfos.AddRange(di.GetFiles("*.ques"));

                    if (fileInfos != null && fileInfos.Count > 0)
                    {

                        for (int i = 0; i < fileInfos.Count; i++)
                        {

                            FileInfo fileInfo = fileInfos[i];

                            // Important for when you click an item in the list - this serves as the unique msg string
                            string fileNameNoExt = fileInfo.Name.Replace(fileInfo.Extension, "");
                            GeneralListingItem agi = new GeneralListingItem(fileInfo.Name, fileNameNoExt, fileInfo.FullName);
                            agi.FileName = fileNameNoExt;
                            agi.ContainingFolderPath = di.FullName + "\\";
                            _theList.Items.Add(agi);
                        }

                    }
                }
            }
            else
            {
                string path = "GLOBAL::ACTIVE_QUESTIONLIST";
                // Indicate the "Active Questionlist" item in the list has the Name=Path, but the header reads "Active Questionlist", better'ish for unique list items
                GeneralListingItem agi = new GeneralListingItem(I18n.tr("cpsproi18n_subjectlistitem__active_question_list"), I18n.tr("cpsproi18n_subjectlistitem__active_question_list"), path);
                agi.IsActive = true;
                agi.FileName = path;
                agi.ContainingFolderPath = "";
                _theList.Items.Add(agi);
            }

            // can print if the list has any items
            CanPrint = (_theList != null && _theList.Items != null && _theList.Items.Count != 0);
        }

        /// <summary>
        /// Shows the panel when printing is possible, otherwise the no-items label
        /// </summary>
        /// <param name="newValue"></param>
        protected override void CanPrintChanged(bool newValue)
        {
            if (thePanel != null)
                thePanel.Visibility = (newValue) ? Visibility.Visible : Visibility.Collapsed;

            if (lblNoLabel != null)
                lblNoLabel.Visibility = (newValue) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Handles the The Required'ish Print method to produce a DocumentPaginator, ONLY VALID WHEN CREATED THROUGH CPSPROUI's UIUTILITIES!
        /// </summary>
        /// <param name="pageSize">The size of the page</param>
        /// <param name="pageMargin">The margin of the page</param>
        /// <returns>A DocumentPaginator to be printed (null if not)</returns>
        public override DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            // Order matters when the questions are a subset of another lxt list or for matching questions word for word when 
            // in sequences that share questions (Master)
            List<GeneralListingItem> selectedItems = _theList.GetSelectedItems();

            if (selectedItems != null && selectedItems.Count == 1)
            {
                try
                {

                    QuestionListPaginator questionListPaginator = new QuestionListPaginator(selectedItems, pageSize, pageMargin, !(bool)chkPrintAllSequences.IsChecked);

                    FlowDocument document = questionListPaginator.GetDocument();

                    document.PagePadding = pageMargin;
                    document.PageWidth = pageSize.Width;
                    document.PageHeight = pageSize.Height;
                    document.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                    BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, document);

                    DocumentPaginator dPaginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                    dPaginator.PageSize = pageSize;

                    return dPaginator;
                }
                catch (System.Exception)
                {
                    throw;
                }
            }
            else if (selectedItems != null && selectedItems.Count > 1)
            {
                MultiplePaginatorContainer paginator = new MultiplePaginatorContainer(pageSize, pageMargin);

                QuestionListPaginator questionListPaginator = new QuestionListPaginator(selectedItems, pageSize, pageMargin, !(bool)chkPrintAllSequences.IsChecked);

                FlowDocument document = questionListPaginator.GetDocument();

                document.PagePadding = pageMargin;
                document.PageWidth = pageSize.Width;
                document.PageHeight = pageSize.Height;
                document.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, document);

                DocumentPaginator dPaginator = ((IDocumentPaginatorSource)document).DocumentPaginator;
                dPaginator.PageSize = pageSize;

                paginator.AddPaginator(dPaginator);

                if (paginator.PaginatorsCount > 0)
                {
                    return paginator;
                }

                return null;
            }

            return null;
        }
    }
}
