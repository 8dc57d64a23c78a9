/*
 * Prints saved response magnitude scores in one of two modes. With no score given, it fills
 * _theList from the score files in the active subject's serialization folder, and OnPrint
 * deserializes the selected entries. With a score given, it hides the list and OnPrint prints only
 * that score. In both modes the checked radio button chooses text reports, bar charts or both. The
 * pages are gathered into a MultiplePaginatorContainer, and the result is null when there is
 * nothing to print.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using NLog;

using CPSCore;
using CPSProUI.Providers;

using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using CPSProUI.Reporting.DataObjects;
using FileInfo = System.IO.FileInfo;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintResponseMagsPlugin.xaml
    /// </summary>
    public partial class PrintResponseMagsPlugin : PrintDialogPlugin
    {
        /// <summary>
        /// When non-null, OnPrint prints only this score and ignores the file list; only the
        /// score-taking constructor sets it.
        /// </summary>
        private ResponseMagnitudeScore m_Score = null;
        /// <summary>
        /// Supplies the subject whose folder is scanned and whose data fills the printed text:
        /// either the active subject's provider or one built for a score's own subject.
        /// </summary>
        private SubjectProvider _subjectProvider;

        /// <summary>
        /// List mode: the user picks saved scores from _theList, which is filled only when the
        /// current context has a subject.
        /// </summary>
        public PrintResponseMagsPlugin()
        {
            InitializeComponent();
            this.Header = i18n.I18n.tr("cpsproi18n_printing_masterprintplugin__printresponsemagnitudes");
            this.InterstitialMessage = i18n.I18n.tr("cpsproi18n_printing_masterprintplugin__printingresponsemagnitudes");
            this.Name = "responsemagnitudes";
            this.PreferenceKey = "printing.general";

            _theList.ExpandAll();

            if (UIContext.CurrentContext.HasSubject)
            {
                _subjectProvider = SubjectProvider.ActiveSubject;
                LoadItems();
            }

            // With no subject, or no saved score files, the list is empty and printing is
            // disabled; CanPrintChanged with false swaps the options and list for lblNoLabel.
            this.CanPrint = _theList != null && _theList.Items != null && _theList.Items.Count > 0;
        }

        /// <summary>
        /// Single-score mode: the list is hidden and printing is enabled outright, because the
        /// score to print is already known.
        /// </summary>
        public PrintResponseMagsPlugin(ResponseMagnitudeScore score)
        {
            InitializeComponent();
            m_Score = score;

            // Reuses the active subject's provider only when the score belongs to the active
            // subject; otherwise a provider is created for the score's own subject, so the printed
            // details come from that subject.
            if(UIContext.CurrentContext.HasSubject && SubjectProvider.ActiveSubject.Subject == m_Score.Subject)
            {
                // Current context
                _subjectProvider = SubjectProvider.ActiveSubject;
            }else
            {
                // Not-Current context. override this temporarily
                _subjectProvider = SubjectProvider.Create(m_Score.Subject);
            }

            _theList.Visibility = System.Windows.Visibility.Hidden;
            this.CanPrint = true;
            this.Header = i18n.I18n.tr("cpsproi18n_printing_masterprintplugin__printresponsemagnitudes");
            this.InterstitialMessage = i18n.I18n.tr("cpsproi18n_printing_masterprintplugin__printingresponsemagnitudes");
            this.Name = "general";
            this.PreferenceKey = "printing.general";
        }

        /// <summary>
        /// Fills the list from every file with the serializer's extension in the subject's
        /// serialization folder for ResponseMagnitudeScore; a missing folder leaves the list empty.
        /// </summary>
        private void LoadItems()
        {
            DirectoryInfo magDir = null;
            List<FileInfo> magFiles = new List<FileInfo>();
            Serializer<ResponseMagnitudeScore> serializer = Global.Serialization.GetSerializer<ResponseMagnitudeScore>(SerializerKind.CPSpro2010);
            List<GeneralListingItem> magFilesInfos = new List<GeneralListingItem>();
            string serDir = Path.Combine(_subjectProvider.Subject.GetSubjectDirectory(), serializer.GetSerializationDirectoryName());
            if (Directory.Exists(serDir))
            {
                magDir = new DirectoryInfo(serDir);
                // string.Format turns an extension ext into the pattern *.ext; only that one
                // folder is searched.
                magFiles.AddRange(magDir.GetFiles(string.Format("*.{0}", serializer.GetFileExtension())));
            }

            for (int i = 0; i < magFiles.Count; i++)
            {
                FileInfo fi = magFiles[i];
                string filename = fi.Name;
                // The bare file name is used for both text fields; the full path is what
                // _PrintMultipleRMs later deserializes.
                GeneralListingItem item = new GeneralListingItem(filename, filename, fi.FullName);
                // The folder path is stored with a trailing backslash.
                item.ContainingFolderPath = fi.Directory.FullName + "\\";
                magFilesInfos.Add(item);
                _theList.Items.Add(item);
            }
        }

        /// <summary>
        /// Deserializes every selected file, then builds one container of paginators according to
        /// the checked radio button; it returns null when nothing is selected, nothing loads, or no
        /// option is checked.
        /// </summary>
        private DocumentPaginator _PrintMultipleRMs(Size pageSize, Thickness pageMargin)
        {
            List<ResponseMagnitudeScore> lstRms = new List<ResponseMagnitudeScore>();
            List<GeneralListingItem> magFilesInfos = _theList.GetSelectedItems();

            if (magFilesInfos == null || magFilesInfos.Count <= 0) return null;

            var serialization = Global.Serialization;
            var config = Global.UserProfileManager.CurrentProfile.Config;
            Serializer<ResponseMagnitudeScore> serializer = serialization.GetSerializer<ResponseMagnitudeScore>(SerializerKind.CPSpro2010);

            //Deserialize all selected RMs
            foreach (GeneralListingItem item in magFilesInfos)
            {
                // A file that yields null is skipped instead of stopping the print; each loaded
                // score is attached to the serialization, profile config and subject before it is
                // kept.
                ResponseMagnitudeScore oScore = serializer.Deserialize(item.FilePath);
                oScore?.AssignToContainerObject(serialization, config, _subjectProvider.Subject);
                if (oScore != null) lstRms.Add(oScore);
            }

            if (lstRms == null || lstRms.Count <= 0) return null;

            // Both: each score's text report is followed by its bar chart, so the pages alternate
            // score by score.
            if (this.radPrintBoth.IsChecked == true)
            {
                MultiplePaginatorContainer pc = new MultiplePaginatorContainer(pageSize, pageMargin);
                foreach (ResponseMagnitudeScore oScore in lstRms)
                {
                    var rmScoreDataObject = new RespMagScoreDataObject(_subjectProvider, oScore);

                    oScore.AssignToContainerObject(serialization, config, _subjectProvider.Subject);

                    FlowDocument doc = rmScoreDataObject.GetDocument();

                    //Assign values from container
                    doc.PagePadding = pageMargin;
                    doc.PageWidth = pageSize.Width;
                    doc.PageHeight = pageSize.Height;
                    // A single column spans the printable width: for example, a page width of 816
                    // with left and right margins of 48 gives 816 - 96 = 720.
                    doc.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                    DocumentPaginator rmInfoPag;
                    // Spacers are adjusted before the paginator is taken, so pagination sees the
                    // final layout.
                    BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, doc);

                    rmInfoPag = ((IDocumentPaginatorSource)doc).DocumentPaginator;

                    //Add RMInfo
                    pc.AddPaginator(rmInfoPag);

                    DocumentPaginator rmGraphPaginator = null;
                    rmGraphPaginator = new RespMagsGraphicalPaginator(new RespMagsVisual(oScore), pageSize, pageMargin);

                    pc.AddPaginator(rmGraphPaginator);
                }
                // Null tells the caller there is nothing to print.
                if (pc.PaginatorsCount > 0)
                    return pc;
                else
                    return null;
            }else if (this.radPrintBarCharts.IsChecked == true)
            {
                // Bar charts only: one graphical paginator per score, with no text pages.
                MultiplePaginatorContainer pc = new MultiplePaginatorContainer(pageSize, pageMargin);
                foreach (ResponseMagnitudeScore oScore in lstRms)
                {
                    DocumentPaginator rmGraphPaginator = null;
                    rmGraphPaginator = new RespMagsGraphicalPaginator(new RespMagsVisual(oScore), pageSize, pageMargin);
                    pc.AddPaginator(rmGraphPaginator);
                }
                if (pc.PaginatorsCount > 0)
                    return pc;
                else
                    return null;
            }else if (this.radPrintText.IsChecked == true)
            {
                // Text only: the same document setup as the combined case, without charts.
                MultiplePaginatorContainer pc = new MultiplePaginatorContainer(pageSize, pageMargin);
                foreach (ResponseMagnitudeScore oScore in lstRms)
                {
                    RespMagScoreDataObject rmInfo = new RespMagScoreDataObject(_subjectProvider, oScore);

                    oScore.AssignToContainerObject(serialization, config, _subjectProvider.Subject);

                    FlowDocument doc = rmInfo.GetDocument();

                    //Assign values from container
                    doc.PagePadding = pageMargin;
                    doc.PageWidth = pageSize.Width;
                    doc.PageHeight = pageSize.Height;
                    doc.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                    DocumentPaginator rmInfoPag;
                    BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, doc);

                    IDocumentPaginatorSource idpSource = doc;
                    rmInfoPag = idpSource.DocumentPaginator;

                    //Add RMInfo
                    pc.AddPaginator(rmInfoPag);
                }
                if (pc.PaginatorsCount > 0)
                    return pc;
                else
                    return null;
            }
            // Reached when no print option is checked.
            return null;
        }

        /// <summary>
        /// Offers the same three modes as _PrintMultipleRMs, applied to m_Score alone; the score is
        /// neither deserialized nor re-attached here.
        /// </summary>
        private DocumentPaginator _PrintSingleRM(Size pageSize, Thickness pageMargin)
        {
            if (this.radPrintBoth.IsChecked == true)
            {
                MultiplePaginatorContainer pc = new MultiplePaginatorContainer(pageSize, pageMargin);
                // The text pages come first, then the chart for the same score.
                FlowDocument doc = new RespMagScoreDataObject(_subjectProvider, m_Score).GetDocument();

                //Assign values from container
                doc.PagePadding = pageMargin;
                doc.PageWidth = pageSize.Width;
                doc.PageHeight = pageSize.Height;
                doc.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                DocumentPaginator rmInfoPag;

                IDocumentPaginatorSource idpSource = doc;
                rmInfoPag = idpSource.DocumentPaginator;

                //Add RMInfo
                pc.AddPaginator(rmInfoPag);

                DocumentPaginator rmGraphPaginator = null;
                rmGraphPaginator = new RespMagsGraphicalPaginator(new RespMagsVisual(m_Score), pageSize, pageMargin);
                
                pc.AddPaginator(rmGraphPaginator);
                if (pc.PaginatorsCount > 0)
                    return pc;
                else
                    return null;
            }else if(this.radPrintBarCharts.IsChecked == true)
            {
                MultiplePaginatorContainer pc = new MultiplePaginatorContainer(pageSize, pageMargin);

                DocumentPaginator rmGraphPaginator = null;
                rmGraphPaginator = new RespMagsGraphicalPaginator(new RespMagsVisual(m_Score), pageSize, pageMargin);

                pc.AddPaginator(rmGraphPaginator);
                if (pc.PaginatorsCount > 0)
                    return pc;
                else
                    return null;
            }else if(this.radPrintText.IsChecked == true)
            {
                //Print Rm info only
                MultiplePaginatorContainer pc = new MultiplePaginatorContainer(pageSize, pageMargin);
                FlowDocument doc = new RespMagScoreDataObject(_subjectProvider, m_Score).GetDocument();

                //Assign values from container
                doc.PagePadding = pageMargin;
                doc.PageWidth = pageSize.Width;
                doc.PageHeight = pageSize.Height;
                doc.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                DocumentPaginator rmInfoPag;
                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, doc);

                IDocumentPaginatorSource idpSource = doc;
                rmInfoPag = idpSource.DocumentPaginator;

                //Add RMInfo
                pc.AddPaginator(rmInfoPag);
                if (pc.PaginatorsCount > 0)
                    return pc;
                else
                    return null;
            }
            return null;
        }

        /// <summary>
        /// Single mode is chosen whenever a score was passed to the constructor; otherwise the
        /// selected list entries are printed.
        /// </summary>
        public override DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            if(m_Score != null)
                return _PrintSingleRM(pageSize, pageMargin);
            else
                return _PrintMultipleRMs(pageSize, pageMargin);
        }

        /// <summary>
        /// When printing is possible the options group and list are shown; otherwise only
        /// lblNoLabel is visible, and the others are collapsed so they take no space.
        /// </summary>
        protected override void CanPrintChanged(bool newValue)
        {
            grpPrintWhatContents.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
            _theList.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
            lblNoLabel.Visibility = newValue ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
