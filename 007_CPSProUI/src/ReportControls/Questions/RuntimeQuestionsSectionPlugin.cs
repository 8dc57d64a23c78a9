/*
 * Provides a report section that lets the user tick exam charts and writes each selected chart's
 * question list into the report document. The constructor subscribes to the base Charts collection
 * and to each chart item, so selection changes rerun DetermineValidity, which updates the warning
 * panel and IsValid. GenerateContent delegates to GenerateContentUsingParagraphs. That method
 * writes a bold heading per chart, then one paragraph per question after type filtering, with
 * English answer notes.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

using System.ComponentModel;
using System.Windows.Controls;
using System.Windows;

using NLog;
using CPSPro = CPSCore.CPS;
using CPSProUI.i18n;

using unoidl.com.sun.star.text;
using unoidl.com.sun.star.style;
using CPSProUI.Reporting;

namespace CPSProUI.ReportControls.Questions
{
    [ReportSection("Questions", "RuntimeQuestions", OrderIndex = 32, IconSource = "QuestionList")]
    public sealed partial class RuntimeQuestionsSectionPlugin : ReportSectionPluginBase
    {

        /// <summary>
        /// One shared delegate instance is used so it can be detached from the same items it was
        /// attached to.
        /// </summary>
        private PropertyChangedEventHandler chartItemPropertyChangedEventHandler;

        public RuntimeQuestionsSectionPlugin() {

            InitializeComponent();
            this.HasOptions = true;

            this.SetTitle("Chart Runtime Questions List");
            this.SetShortTitle("Runtime Questions");

            this.chartItemPropertyChangedEventHandler =
                new PropertyChangedEventHandler(this.SelectableChartItem_PropertyChanged);

            // Hook into the available charts
            this.Charts.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(this.Charts_CollectionChanged);

            // Items present at this point are not reported by CollectionChanged, so they are
            // hooked here.
            for (int i = 0; i < this.Charts.Count; i++) {
                // Hook into each of the charts
                this.Charts[i].PropertyChanged += this.chartItemPropertyChangedEventHandler;
            }

            this.DetermineValidity();

        }

        private void DetermineValidity() {

            bool hasSelection = false;
            for (int i = 0; i < this.Charts.Count; i++) {
                if (this.Charts[i].IsSelected) {
                    hasSelection = true;
                    break;
                }
            }

            if (!hasSelection) {
                this.warningPanel.Visibility = Visibility.Visible;
            }
            else {
                this.warningPanel.Visibility = Visibility.Hidden;
            }

            // The section is valid when a chart is selected or the allow-no-charts box is checked.
            this.IsValid = (hasSelection || this.chkAllowNoCharts.IsChecked.Value);

        }

        private void SelectableChartItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // A reference comparison with the shared IsSelected event-args instance filters out
            // other property notifications.
            if (e == SelectableItem<CPSPro.Chart>.IsSelectedPropertyChangedEventArgs) {
                this.DetermineValidity();
            }
        }

        /// <summary>
        /// Detaching removed charts and attaching added ones keeps the handler in step with the
        /// collection's contents.
        /// </summary>
        private void Charts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {

            // Must be an add or a delete since we don't support replace or clear
            if (e.OldItems != null) {
                foreach (SelectableItem<CPSPro.Chart> item in e.OldItems) {
                    item.PropertyChanged -= this.chartItemPropertyChangedEventHandler;
                }
            }

            if (e.NewItems != null) {
                foreach (SelectableItem<CPSPro.Chart> item in e.NewItems) {
                    item.PropertyChanged += this.chartItemPropertyChangedEventHandler;
                }
            }

        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e) {

            for (int i = 0; i < this.Charts.Count; i++) {
                this.Charts[i].IsSelected = true;
            }
            // Assigned after the loop, overriding any revalidation the loop triggered: it is true
            // only if there is at least one chart.
            this.IsValid = (this.Charts.Count > 0);

        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e) {

            for (int i = 0; i < this.Charts.Count; i++) {
                this.Charts[i].IsSelected = false;
            }
            // With no chart selected, the allow-no-charts box alone decides validity.
            this.IsValid = this.chkAllowNoCharts.IsChecked.Value;

        }


        public override object GenerateContent(OpenOfficeContext ooContext, XTextField field)
        {
            // Output is produced entirely by inserting paragraphs at the field, and the return
            // value is always null.
            return this.GenerateContentUsingParagraphs(ooContext, field);
        }

        public object GenerateContentUsingParagraphs(OpenOfficeContext ooContext, XTextField field)
        {

            XTextCursor txtCrs = field.getAnchor().getText().createTextCursor();
            XText txt = field.getAnchor().getText();

            // The cursor moves to the end of the field's anchor and the anchor text is then
            // cleared, so the chart sections replace the field in place.
            txtCrs.gotoRange(field.getAnchor().getEnd(), false);
            field.getAnchor().setString("");
            var onlyRelevantQuestions = this.chkOnlyRelevantQuestions.IsChecked.Value;
            var questions = new List<CPSPro.Question>();
            // Tracks whether a chart has already been written, so a blank separator paragraph
            // precedes every selected chart except the first.
            bool isFirstChart = true;
            foreach (var chart in this.Charts)
            {
                if (chart.IsSelected == false)
                {
                    continue;
                }

                // Reused for each chart and cleared so each chart's filter starts empty.
                questions.Clear();

                for (int j = 0; j < chart.Item.Questions.Count; j++)
                {
                    // Types are compared as values here, not by Name. Relevant and
                    // sacrifice-relevant questions are always kept, and others only when the
                    // relevant-only box is unchecked.
                    if ((chart.Item.Questions[j].Type == CPSPro.QuestionType.Relevant) ||
                        (chart.Item.Questions[j].Type == CPSPro.QuestionType.SacrificeRelevant))
                    {
                        questions.Add(chart.Item.Questions[j]);
                    }
                    else if (onlyRelevantQuestions == false)
                    {
                        questions.Add(chart.Item.Questions[j]);
                    }
                }

                // Ensures the heading starts on a new paragraph; the cast assumes the cursor also
                // implements XParagraphCursor.
                if ((txtCrs as XParagraphCursor).isStartOfParagraph() == false)
                {
                    txt.insertControlCharacter(txtCrs, ControlCharacter.PARAGRAPH_BREAK, false);
                }

                if (isFirstChart == false)
                {
                    txt.insertControlCharacter(txtCrs, ControlCharacter.PARAGRAPH_BREAK, false);
                }

                // Left alignment is set before each heading because an earlier chart's empty-list
                // message switches the cursor to centered.
                Reporting.OpenOfficeContext.ModifyTextCursorAlignment(txtCrs, ParagraphAdjust.LEFT);
                Reporting.OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, true);
                if (onlyRelevantQuestions)
                {
                    // Index is shown one-based: a chart with Index 0 is headed Chart 1, with a
                    // suffix when only relevant questions are listed.
                    txt.insertString(txtCrs, string.Format("Chart {0} - Questions (Relevant Only)", (chart.Item.Index + 1).ToString()), false);
                }
                else
                {
                    txt.insertString(txtCrs, string.Format("Chart {0} - Questions", (chart.Item.Index + 1).ToString()), false);
                }

                if (questions.Count > 0)
                {
                    for (int i = 0; i < questions.Count; i++)
                    {
                        Reporting.OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, true);
                        // The label goes between tab characters with the formatting flag true and
                        // the question text with it false; a hard space then precedes the optional
                        // italic answer note.
                        txt.insertString(txtCrs, "\t" + questions[i].Label + "\t", false);

                        Reporting.OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, false);
                        txt.insertString(txtCrs, questions[i].Text, false);

                        txt.insertControlCharacter(txtCrs, ControlCharacter.HARD_SPACE, false);
                        // Checked for each question: Yes, No and Silent each get their own note,
                        // and any other answer value reads No Answer Expected.
                        if (this.chkIncludeAnswers.IsChecked.Value)
                        {
                            if (questions[i].Answer == CPSPro.Answer.Yes)
                            {
                                OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, boldText: false, italicText: true);
                                txt.insertString(txtCrs, "Expected Answer: YES", false);
                            }
                            else if (questions[i].Answer == CPSPro.Answer.No)
                            {
                                OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, boldText: false, italicText: true);
                                txt.insertString(txtCrs, "Expected Answer: NO", false);
                            }
                            else if (questions[i].Answer == CPSPro.Answer.Silent)
                            {
                                OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, boldText: false, italicText: true);
                                txt.insertString(txtCrs, "Expected Answer: SILENT", false);
                            }
                            else
                            {
                                OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, boldText: false, italicText: true);
                                txt.insertString(txtCrs, "No Answer Expected", false);
                            }
                        }
                        txt.insertControlCharacter(txtCrs, ControlCharacter.PARAGRAPH_BREAK, false);
                    }
                }
                else
                {

                    OpenOfficeContext.ModifyTextCursorAlignment(txtCrs, ParagraphAdjust.CENTER);
                    // When no question is left after filtering, the centered message distinguishes
                    // a chart whose questions were all filtered out from one with no questions.
                    if (chart.Item.Questions.Count > 0)
                    {
                        txt.insertString(txtCrs, "No Relevant Questions", false);
                    }
                    else
                    {
                        txt.insertString(txtCrs, "Question List Is Empty", false);
                    }
                    txt.insertControlCharacter(txtCrs, ControlCharacter.PARAGRAPH_BREAK, false);

                }

                // Set only after a selected chart is written, since unselected charts skip ahead
                // with continue before this point.
                isFirstChart = false;

            }

            return null;
        }

        private void chkAllowNoCharts_CheckToggled(object sender, RoutedEventArgs e) {
            // Toggling allow-no-charts changes IsValid, while the warning panel still follows
            // selection only.
            this.DetermineValidity();
        }

    }

}
