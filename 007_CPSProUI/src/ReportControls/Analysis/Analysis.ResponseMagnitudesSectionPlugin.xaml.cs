/*
 * Renders a response magnitude score as a table of per-question counts and weighted sums in an
 * OpenOffice text document, as one report section. The score comes from files selected in
 * itemsListing, which are loaded only when content is generated, from a file picked in a separate
 * modal listing, or from a new scoresheet built through the chart and question dialog. The picker
 * and New dialog write the shared _score field at once and then call DetermineValidity, which sets
 * IsValid and the warning panel. GenerateContent reloads any selected files before inserting and
 * styling the table at the field's anchor.
 */
using CPSProUI.Controls;
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.Reporting;
using CPSProUI.Window_Controls;
using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using unoidl.com.sun.star.style;

namespace CPSProUI.ReportControls.Analysis
{
    /// <summary>
    /// Interaction logic for ResponseMagnitudeSectionPlugin.xaml
    /// </summary>
    [ReportSection("Analysis", "ResponseMagnitudes", IconSource = "Function", OrderIndex = 43)]
    public sealed partial class ResponseMagnitudesSectionPlugin : ReportSectionPluginBase
    {
        /// <summary>
        /// Score to render; nothing here resets it to null, so once a file is picked or a new score
        /// is created the section stays valid regardless of itemsListing.
        /// </summary>
        private ResponseMagnitudeScore _score;


        public ResponseMagnitudesSectionPlugin()
        {
            InitializeComponent();

            HasOptions = true;

            SetTitle("Response Magnitudes");
            SetShortTitle("Response Magnitudes");
            // Lists the subject's saved ResponseMagnitudeScore files; the selection drives
            // validity and which file GenerateContent loads.
            itemsListing.SetItems(SubjectInfo.Subject.GetObjectsFileInfo<ResponseMagnitudeScore>());

            // Total validity state
            DetermineValidity();
        }

        #region Validity Methods

        /// <summary>
        /// Valid with a selection, the allow-none box checked, or an existing score; the warning
        /// shows only when there is neither a selection nor a score.
        /// </summary>
        private void DetermineValidity()
        {
            var selectedItems = itemsListing.GetSelectedItems();

            // Show the warning panel as needed
            if (selectedItems.Count == 0 && _score is null)
                warningPanel.Visibility = Visibility.Visible;
            else
                warningPanel.Visibility = Visibility.Collapsed;

            IsValid = selectedItems.Count > 0 || chkAllowNoItemsSelected.IsChecked.Value || _score is not null;
        }

        private void chkAllowNoItemsSelected_CheckToggled(object sender, RoutedEventArgs e)
        {
            DetermineValidity();
        }

        #endregion

        /// <summary>
        /// Picks a score from a separate modal listing. Only the last selected item is kept.
        /// DetermineValidity is called afterwards, so the warning panel and IsValid reflect the
        /// chosen score.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A fresh listing of the same files, separate from itemsListing, so picking here
            // leaves itemsListing's selection unchanged.
            var sl = new SerializableObjectListing();
            sl.SetItems(SubjectInfo.Subject.GetObjectsFileInfo<ResponseMagnitudeScore>());

            var scoresheetsDialog = NavigationManager.ShowModalDialog(sl, new ModalDialogDelegate("Select Score Sheet", (acceptObject, ev) =>
            {
                // Files picked here are loaded at once, unlike itemsListing selections, which are
                // read only in GenerateContent.
                var selectedItems = sl.GetSelectedItems();
                var serialization = Global.Serialization;
                var serializer = serialization.GetSerializer<ResponseMagnitudeScore>();

                foreach (var item in selectedItems)
                {
                    var filePath = item.FileInfo.FullName;
                    _score = serializer.Deserialize(filePath);
                    _score.AssignToContainerObject(serialization, Config, SubjectInfo.Subject);
                    // The name shown here is trimmed of surrounding spaces, while
                    // itemsListing_SelectionChanged shows it untrimmed.
                    txtScoresheetName.Text = Path.GetFileNameWithoutExtension(filePath).Trim();
                }

                DetermineValidity();
            }, (cancelObject, ev) =>
            {

            }));
        }

        public override object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            var selectedItems = itemsListing.GetSelectedItems();
            // The current user profile's config is used here when attaching the score, not the
            // section's Config property.
            var config = Global.UserProfileManager.CurrentProfile.Config;
            var serialization = Global.Serialization;

            foreach (var item in selectedItems)
            {
                // Any selection in itemsListing overrides a score from the picker or New dialog,
                // since each file overwrites _score and the last one stays.
                var filePath = item.FileInfo.FullName;
                _score = serialization.GetSerializer<ResponseMagnitudeScore>().Deserialize(filePath);
                _score.AssignToContainerObject(serialization, config, SubjectInfo.Subject);
            }

            // Nothing there to regenerate!
            if (_score is null)
                return null;

            // Generate the report content now
            var columnCount = 3;
            // With 4 questions the table has 6 rows: the title in row 1, headers in row 2 and
            // questions in rows 3 to 6; there is no totals row.
            var rowCount = _score.TotalsChart.QuestionsCount + 2;   // accounts for the name of the score and the column headers

            var table = new OpenOfficeTable(ooContext, rowCount, columnCount);
            // Passing true as the last argument makes the table replace the content of the
            // anchor's range.
            field.getAnchor().getText().insertTextContent(field.getAnchor(), table.XTable, true);
            table.SetMargins(1000, 1000);
            table.SetBackgroundColor(System.Windows.Media.Color.FromRgb(234, 234, 234));

            // Fill out the table contents
            table.SetCellText(1, 1, $"{"Sorted Relative Response Magnitudes"} - {_score.FileNameWithoutExtension}({_score.Created.ToShortDateString()})");
            // SetCellText takes the column first, then the row, both counted from 1; the title
            // above sits alone in row 1.
            table.SetCellText(1, 2, I18n.tr("cpsproi18n_report_respmags_totals_header_question"), ParagraphAdjust.CENTER);
            table.SetCellText(2, 2, "N", ParagraphAdjust.CENTER);
            table.SetCellText(3, 2, "Weighted Sum", ParagraphAdjust.CENTER);


            // Question rows start after the title and header rows; after the loop index is
            // rowCount + 1 and is not used.
            var index = 3;
            foreach (var question in _score.TotalsChart.Questions)
            {
                table.SetCellText(1, index, question.Label, ParagraphAdjust.CENTER);
                table.SetCellText(2, index, question.Count.ToString(), ParagraphAdjust.CENTER);
                // N is written as a plain integer and the weighted sum with four decimals, so 2.5
                // becomes 2.5000.
                table.SetCellText(3, index, question.WeightedSum.ToString("0.0000"), ParagraphAdjust.CENTER);

                index += 1;
            }

            // Customizations to the appearance of the table
            table.MergeCells(1, 1, 0, columnCount - 1);
            // UNO indices start at 0, so rows 0 and 1 get the darker background and range (0, 0,
            // columnCount - 1, 1) gets CharWeight 150, which is bold, on the title and header
            // rows; question rows keep the table background.
            var cr = table.XTable as unoidl.com.sun.star.table.XCellRange;
            var trows = table.XTable.getRows();
            var cells = trows as unoidl.com.sun.star.container.XIndexAccess;

            (cells.getByIndex(0).Value as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("BackColor", new uno.Any(0xb0b0b0));
            (cells.getByIndex(1).Value as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("BackColor", new uno.Any(0xb0b0b0));
            (cr.getCellRangeByPosition(0, 0, columnCount - 1, 1) as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("CharWeight", new uno.Any((float)150));


            // Returns null whether or not a table was inserted, since the output goes straight
            // into the document.
            return null;
        }

        #region Private methods

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            var host = new UserControlHost();

            // The empty scoresheet for the current subject is passed to the dialog and later used
            // to build the score once the dialog is accepted.
            var scoresheet = ScoringManager.Manager.CreateEmptyScoresheet(SerializerKind.CPSpro2010, SubjectInfo.Subject);
            var dlg = new ChartQuestionsSelectionDialog(scoresheet);
            dlg.Header = "Select Charts and Questions";
            dlg.IsServiceMode = true;
            dlg.ApplyBackgroundBorderStyle = false;

            dlg.CompleteAccept += delegate (object o, RoutedEventArgs ev)
            {
                host.Close();
                txtScoresheetName.Text = "<New Score Sheet>";

                // Score creation is queued on the dispatcher, so it runs after this accept handler
                // returns rather than inside the dialog's event.
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    _score = ScoringManager.Manager.CreateResponseMagnitudesScoresheet(SerializerKind.CPSpro2010, scoresheet);
                    DetermineValidity();
                }));

            };

            dlg.CompleteCancel += delegate (object o, RoutedEventArgs ev)
            {
                host.Close();
            };

            host.Content = dlg;
            host.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            // Blocks until the host window closes, normally from one of the two handlers above.
            host.ShowDialog();
        }

        private void itemsListing_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Shows the name of the last selected file; with no selection the text box keeps its
            // previous value, such as the new score sheet label.
            foreach (var item in itemsListing.GetSelectedItems())
            {
                var filePath = item.FileInfo.FullName;
                txtScoresheetName.Text = Path.GetFileNameWithoutExtension(filePath);
            }

            DetermineValidity();
        }

        #endregion
    }
}
