using CPSProUI.Controls;
using CPSProUI.Providers;
using CPSProUI.Reporting;
using CPSProUI.Window_Controls;
using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Analysis;
using System;
using System.IO;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CPSProUI.ReportControls.Analysis
{
    [ReportSection("Analysis", ID, IconSource = "Function", OrderIndex = 44)]
    public sealed partial class OSS2SectionPlugin : ReportSectionPluginBase
    {
        const string ID = "OSS2";
        /// <summary>
        /// Set either by loading a selected file in GenerateContent or by the New button;
        /// DetermineValidity counts either one as a valid choice.
        /// </summary>
        OssScore _score;

        public OSS2SectionPlugin()
        {
            InitializeComponent();
            this.HasOptions = true;
            this.SetTitle("Objective Scoring System 2");
            this.SetShortTitle("OSS 2 Scores");
            itemsListing.SetItems(this.SubjectInfo.Subject.GetObjectsFileInfo<OssScore>());
            DetermineValidity();   //Determine validity
        }

        private void DetermineValidity()
        {
            var selections = itemsListing.GetSelectedItems();
            
            // If no item is selected, show the warning panel
            if (selections.Count == 0 && _score == null)
            {
                warningPanel.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                warningPanel.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Only mark as valid if all information is provided
            this.IsValid = (selections.Count > 0 || chkAllowNoItemsSelected.IsChecked.Value == true) || (_score != null);
        }

        private void chkAllowNoItemsSelected_CheckToggled(object sender, RoutedEventArgs e)
        {
            DetermineValidity();
        }

        /// <summary>
        /// Generates the contents of the report section plugin.
        /// </summary>
        /// <param name="ooContext">The active OpenOffice context.</param>
        /// <param name="field">The <see cref="unoidl.com.sun.star.text.XTextField"/> that should be replaced with content.</param>
        /// <returns>A T object to the written to the report after complete.</returns>
        public override object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            // Get the items that are selected in the listing
            var selections = itemsListing.GetSelectedItems();

            // Get the serializer manager
            var serializationManager = CPSProUI.Global.Serialization;     //Get the manager
            var serializer = serializationManager.GetSerializer<OssScore>();     //Get the serializer

            // Deserialize the items
            foreach (var item in selections)
            {
                // Get the filename
                var filename = item.FileInfo.FullName;

                // Deserialize with the appropriate manager
                _score = serializer.Deserialize(filename);

                // Assign to member values, like the cvt which is required
                _score.AssignToContainerObject(serializationManager, this.Config, this.SubjectInfo.Subject);
            }

            // Ensure the score was deserialized
            if (_score == null)
            {
                return null;
            }

            // Layout is a 2-column by 4-row table: a merged header row, then label/value rows for
            // total, observations and conclusion. SetCellText takes (column, row).
            int rows = 4;     //Get the number of rows
            int columns = 2;   //Number of columns
            var tabler = new OpenOfficeTable(ooContext, rows, columns); //Create the table reference
            var fieldContentRange = field.getAnchor();

            // Passing true absorbs the field's anchor range, so the table takes the field's place
            // instead of being added next to it.
            fieldContentRange.getText().insertTextContent(fieldContentRange, tabler.XTable, true);

            // Set the width
            tabler.SetColumnPercentage(1, 0.66);

            // Set the top/bottom margins
            tabler.SetMargins(1000, 1000);

            // Make the background light gray
            tabler.SetBackgroundColor(Color.FromRgb(234, 234, 234));

            tabler.SetCellText(1, 1, String.Format("{0} ({1})", _score.FileNameWithoutExtension, _score.Created.ToShortDateString()));
            tabler.SetCellText(1, 2, "TOTAL OBJECTIVE SCORE:");
            // Adds an explicit "+" for positive totals; zero shows as "0" and negatives keep their
            // own "-" sign.
            tabler.SetCellText(2, 2, (_score.Total > 0 ? "+" : "") + _score.Total.ToString());
            tabler.SetCellText(1, 3, "Number of Observations:");
            tabler.SetCellText(2, 3, _score.NumberOfObservations.ToString());
            tabler.SetCellText(1, 4, "Conclusion:");
            tabler.SetCellText(2, 4, _score.Decision);

            // Spans the header cell across both columns so the score name and date fit on a single
            // row.
            tabler.MergeCells(1, 1, 0, 1);
            ((tabler.XTable.getRows().getByIndex(0).Value as unoidl.com.sun.star.beans.XPropertySet)).setPropertyValue("BackColor", new uno.Any(0x00B0B0B0));

            // Header formatting is applied after the merge so the cursor targets the merged cell.
            var headerCursor = tabler.GetCellTextCursor(1, 1);
            OpenOfficeContext.ModifyTextCursor(headerCursor, "Arial", 14);                                                          //Modify the font
            OpenOfficeContext.ModifyTextCursor(headerCursor, System.Windows.Media.Colors.Black, true, true);                         //Modify the colors
            OpenOfficeContext.ModifyTextCursorAlignment(headerCursor, unoidl.com.sun.star.style.ParagraphAdjust.LEFT);   //Set the view

            // Unlike the other sections, the result comes from the base implementation instead of
            // a plain null.
            return base.GenerateContent(ooContext, field);
        }
        
        // Show the selection form in service mode to generate a new Score Sheet
        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            var host = new UserControlHost();
            // The empty score sheet is created here, before the dialog opens, so that the dialog
            // can edit it in place.
            var scoresheet = ScoringManager.Manager.CreateEmptyScoresheet(SerializerKind.CPSpro2010, SubjectInfo.Subject);

            var selectionDialog = new ChartQuestionsSelectionDialog(scoresheet);
            selectionDialog.Header = "Select Charts and Questions";
            selectionDialog.IsServiceMode = true;
            selectionDialog.ApplyBackgroundBorderStyle = false;

            //Hook the selection
            selectionDialog.CompleteAccept += (o, ev) =>
            {
                host.Close();   //Close the host

                txtScoresheetName.Text = "<New Score Sheet>";

                // Building the score is queued on the dispatcher, so it runs after the dialog host
                // has closed and this handler has returned.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The new score is kept only in memory; it replaces any loaded score and
                    // leaves the file list selection untouched.
                    _score = ScoringManager.Manager.CreateOssScore(SerializerKind.CPSpro2010, scoresheet);
                    DetermineValidity();
                }));
            };

            selectionDialog.CompleteCancel += (o, ev) =>
            {
                host.Close();
            };

            // Set the content of the user control host
            host.Content = selectionDialog;
            host.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            // Show the user control host as a dialog
            host.ShowDialog();
        }

        private void itemsListing_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // Get the items that are selected in the listing
            var selections = itemsListing.GetSelectedItems();

            // Show the name of the selected items
            foreach (var item in selections)
            {
                // Get the filename without the extension
                var filenameNoExt = Path.GetFileNameWithoutExtension(item.FileInfo.FullName);
                txtScoresheetName.Text = filenameNoExt;
            }

            //Determine if the plugin is valid
            DetermineValidity();
        }
    }
}
