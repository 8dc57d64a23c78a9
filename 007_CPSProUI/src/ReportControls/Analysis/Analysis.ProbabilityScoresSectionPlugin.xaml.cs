/*
 * Renders a probability score as a formatted table in an OpenOffice text document, as one report
 * section. The score comes from score files selected in itemsListing, which are deserialized only
 * when content is generated, or from a new score built through the chart and question dialog. Both
 * paths write the shared _score field. Each change to the selection, the allow-none checkbox or
 * _score is followed by DetermineValidity, which keeps IsValid and the warning panel in step.
 * GenerateContent then inserts the table at the field's anchor and styles its title, header and
 * combined rows.
 */
using CPSProUI.Controls;
using CPSProUI.Providers;
using CPSProUI.Reporting;
using CPSProUI.Reporting.DataObjects;
using CPSProUI.Window_Controls;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using System.CodeDom.Compiler;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using unoidl.com.sun.star.style;

namespace CPSProUI.ReportControls.Analysis
{
    /// <summary>
    /// Interaction logic for ProbabilityScoresSectionPlugin.xaml
    /// </summary>
    [ReportSection("Analysis", "ProbabilityScores", IconSource = "Function", OrderIndex = 42)]
    public sealed partial class ProbabilityScoresSectionPlugin : ReportSectionPluginBase
    {
        /// <summary>
        /// Score to render, null until a file is deserialized or a new score is created; nothing
        /// here resets it to null, so once set it keeps the section valid even after the selection
        /// is emptied.
        /// </summary>
        private ProbabilityScore _score;

        public ProbabilityScoresSectionPlugin()
        {

            InitializeComponent();

            HasOptions = true;

            SetTitle("Probability Scores");
            SetShortTitle("Probability Scores");
            // Lists the subject's saved ProbabilityScore files; the selection decides validity and
            // which file GenerateContent loads.
            itemsListing.SetItems(SubjectInfo.Subject.GetObjectsFileInfo<ProbabilityScore>());


            // Total validity state
            DetermineValidity();
        }

        #region Validity Methods

        /// <summary>
        /// Valid when at least one item is selected, the allow-none box is checked, or a score
        /// exists; the warning shows only when there is neither a selection nor a score, so
        /// checking the box makes the section valid while the warning stays visible.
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

        public override object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            var selectedItems = itemsListing.GetSelectedItems();
            var serialization = Global.Serialization;
            var serializer = serialization.GetSerializer<ProbabilityScore>();

            // See if we are regenerating a previous section here
            foreach (var item in selectedItems)
            {
                // Each selected file is deserialized in turn into _score, so with several
                // selections only the last one is rendered, and any score built through the New
                // dialog is replaced.
                var filePath = item.FileInfo.FullName;
                _score = serializer.Deserialize(filePath);
                // Attaches the loaded score to the serializer, Config and the current subject
                // before its charts are read below.
                _score.AssignToContainerObject(serialization, Config, SubjectInfo.Subject);
            }

            // Nothing there to regenerate
            if (_score is null)
                return null;


            var scoreDataObject = new ProbabilitiesScoreDataObject(SubjectInfo, _score);

            // Generate the report content now
            var columnCount = 4;
            // With 5 questions the table has 8 rows: the title in row 1, headers in row 2,
            // questions in rows 3 to 7 and Combined in row 8.
            var rowCount = _score.TotalsChart.QuestionsCount + 3;   // accounts for the name of the score, the column headers, and the combined row

            var table = new OpenOfficeTable(ooContext, rowCount, columnCount);
            // Passing true as the last argument makes the table replace the content of the
            // anchor's range.
            field.getAnchor().getText().insertTextContent(field.getAnchor(), table.XTable, true);
            table.SetMargins(1000, 1000);
            table.SetBackgroundColor(Color.FromRgb(234, 234, 234));


            // Fill out the table contents
            table.SetCellText(1, 1, $"{_score.FileNameWithoutExtension} ({_score.Created.ToShortDateString()})");
            // SetCellText takes the column first, then the row, both counted from 1; row 1 holds
            // only the title.
            table.SetCellText(1, 2, i18n.I18n.tr("cpsproi18n_report_prob_totals_header_question"), ParagraphAdjust.CENTER);
            table.SetCellText(2, 2, "Prior Probability", ParagraphAdjust.CENTER);
            table.SetCellText(3, 2, "Probability Truthful", ParagraphAdjust.CENTER);
            table.SetCellText(4, 2, "Probability Deceptive", ParagraphAdjust.CENTER);

            // Question rows start at 3; after the loop index equals QuestionsCount + 3, which is
            // rowCount, so the Combined totals land in the last row.
            var index = 3;
            foreach (var question in _score.TotalsChart.Questions)
            {
                table.SetCellText(1, index, question.Label, ParagraphAdjust.CENTER);
                // Values use four decimal places, so 0.5 is written as 0.5000.
                table.SetCellText(2, index, question.PriorProbability.ToString("0.0000"), ParagraphAdjust.CENTER);
                table.SetCellText(3, index, question.ProbabilityTruthful.ToString("0.0000"), ParagraphAdjust.CENTER);
                table.SetCellText(4, index, question.ProbabilityDeceptive.ToString("0.0000"), ParagraphAdjust.CENTER);

                index += 1;
            }

            table.SetCellText(1, index, "Combined", ParagraphAdjust.CENTER);
            table.SetCellText(2, index, _score.PriorProbability.ToString("0.0000"), ParagraphAdjust.CENTER);
            table.SetCellText(3, index, _score.CombinedProbabilityTruthful.ToString("0.0000"), ParagraphAdjust.CENTER);
            table.SetCellText(4, index, _score.CombinedProbabilityDeceptive.ToString("0.0000"), ParagraphAdjust.CENTER);


            // Merges cells of the title row starting at (1, 1), with columnCount - 1 as the
            // extent, so the title is not split into the four column cells.
            table.MergeCells(1, 1, 0, columnCount - 1);


            // Customizations to the appearance of the table
            var cr = table.XTable as unoidl.com.sun.star.table.XCellRange;

            // UNO indices start at 0, so rows 0 and 1 are the title and header rows, range (0, 0,
            // 3, 1) covers all four columns of those rows, and rowCount - 1 is the Combined row;
            // each gets the darker background and CharWeight 150, which is bold.
            var trows = table.XTable.getRows();
            var cells = trows as unoidl.com.sun.star.container.XIndexAccess;
            (cells.getByIndex(0).Value as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("BackColor", new uno.Any(0xb0b0b0));
            (cells.getByIndex(1).Value as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("BackColor", new uno.Any(0xb0b0b0));
            (cr.getCellRangeByPosition(0, 0, 3, 1) as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("CharWeight", new uno.Any((float)150));

            (cells.getByIndex(rowCount - 1).Value as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("BackColor", new uno.Any(0xb0b0b0));
            (cr.getCellRangeByPosition(0, rowCount - 1, 3, rowCount - 1) as unoidl.com.sun.star.beans.XPropertySet).setPropertyValue("CharWeight", new uno.Any((float)150));


            // Finally, make the title of this table bigger
            var cursor = table.GetCellTextCursor(1, 1);
            // The cursor covers only the title cell, so it is restyled apart from the centered
            // cells: Arial 14, black and left aligned.
            OpenOfficeContext.ModifyTextCursor(cursor, "Arial", 14);
            OpenOfficeContext.ModifyTextCursor(cursor, System.Windows.Media.Colors.Black, true, true);
            OpenOfficeContext.ModifyTextCursorAlignment(cursor, ParagraphAdjust.LEFT);

            // The table is already in the document, so null is returned here just as when no score
            // exists.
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
                    _score = ScoringManager.Manager.CreateProbabilityScore(SerializerKind.CPSpro2010, scoresheet);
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
