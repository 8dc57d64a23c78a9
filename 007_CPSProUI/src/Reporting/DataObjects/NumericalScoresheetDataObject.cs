/*
 * Builds a printable numerical scoresheet report as a WPF FlowDocument for one NumericalScore
 * sheet of a subject. GetDocument stacks template blocks looked up by resource key: a header, a
 * subject info table, a charts summary, one score table per selected chart, and then question,
 * chart and channel totals sections. GetChartsSummaryTable fills the three totals lists as it
 * builds the summary, so it must run before the totals sections read them. Scores of 999 and -999
 * are special markers: both add nothing to sums, and only 999 is left out of observation counts.
 */
namespace CPSProUI.Reporting.DataObjects
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Documents;
    using Prinonia.Polygraph.Analysis;
    using CPSProUI.Providers;
    using CPSProUI.i18n;
    using NLog;

    public class NumericalScoresheetDataObject : BaseScoringDataObject
    {
        /// <summary>
        /// Running totals for one question label across all selected charts; Observations counts
        /// the scores taken in and Total is their sum.
        /// </summary>
        public class QuestionTotals
        {
            public string Label;
            public int Observations;
            public int Total;
        }

        /// <summary>
        /// Per-chart totals; Observations counts the chart's scores other than 999, and Total is
        /// copied from the chart provider's ChartTotalScore.
        /// </summary>
        public class ChartTotals
        {
            public Chart Chart;
            public int Observations;
            public int Total;
        }

        /// <summary>
        /// Per-channel totals keyed by row label; channel scores are counted whether or not their
        /// question is selected.
        /// </summary>
        public class ChannelTotals
        {
            public string Label;
            public int Observations;
            public int Total;
        }

        /// <summary>
        /// Picks the first of the subject's stored scoresheets whose name matches
        /// case-insensitively; if none match, mSheet stays null and GetDocument returns null.
        /// </summary>
        public NumericalScoresheetDataObject(SubjectProvider subjectProvider, string name)
            : base(@"Reporting\NSStyles.xaml")
        {
            this.mSubjectProvider = subjectProvider;

            var scoresheets = subjectProvider.Subject.GetObjects<NumericalScore>(Prinonia.Core.IO.SerializerKind.CPSpro2010);

            NumericalScore sheet = null;

            foreach (var scoresheet in scoresheets)
            {
                if (String.Compare(scoresheet.Name, name, true) == 0)
                {
                    sheet = scoresheet;
                    break;
                }
            }

            this.mSheet = sheet;
        }

        public NumericalScoresheetDataObject(SubjectProvider subjectProvider, NumericalScore scoresheet)
            : base(@"Reporting\NSStyles.xaml")
        {
            this.mSubjectProvider = subjectProvider;
            this.mSheet = scoresheet;
        }

        /// <summary>
        /// Reports data even when no sheet was found; a null document from GetDocument is what
        /// signals that case.
        /// </summary>
        public override bool HasData { get { return true; } }

        /// <summary>
        /// The sheet being reported; null only when the name lookup found nothing.
        /// </summary>
        NumericalScore mSheet;

        SubjectProvider mSubjectProvider;

        /// <summary>
        /// Totals keyed by label or chart, cleared at the start of each GetDocument and filled by
        /// GetChartsSummaryTable; they keep first-seen order, which becomes the row order of the
        /// totals tables.
        /// </summary>
        List<QuestionTotals> _questionTotals = new List<QuestionTotals>();
        List<ChartTotals> _chartTotals = new List<ChartTotals>();
        List<ChannelTotals> _channelTotals = new List<ChannelTotals>();

        /// <summary>
        /// Returns null without a sheet; otherwise each call rebuilds the whole document from the
        /// current sheet.
        /// </summary>
        public override FlowDocument GetDocument()
        {
            if (this.mSheet == null)
                return null;

            // Clearing first stops a second call from adding to totals left over from the previous
            // document.
            _questionTotals.Clear();
            _chartTotals.Clear();
            _channelTotals.Clear();

            var document = getDocument();            

            document.Blocks.Add((Block)GetResource("nsXHeader", I18n.tr("cpsproi18n_reporting_numerical_header"), I18n.tr("cpsproi18n_nsdia__header_company"), I18n.tr("cpsproi18n_nsdia__header_copyright")));
            document.Blocks.Add((Block)GetResource("nsXSectionBreak"));

            document.Blocks.Add((Block)GetSubjectInfoTable());
            document.Blocks.Add((Block)GetResource("nsXSectionBreak"));            

            // Must come before the totals sections below, because building the summary is what
            // fills the three totals lists.
            document.Blocks.Add((Block)GetChartsSummaryTable());
            document.Blocks.Add((Block)GetResource("nsXSectionBreak"));

            Table chartTable = null;

            // Unselected charts get no table and no trailing section break.
            for (int i = 0; i < mSheet.ChartsCount; i++)
            {
                chartTable = GetChartTable(i);
                if (chartTable != null)
                {
                    document.Blocks.Add((Block)chartTable);
                    document.Blocks.Add((Block)GetResource("nsXSectionBreak"));
                }
            }

            // question totals
            var sd = new Section();
            // The Tag labels the section in the document tree.
            sd.Tag = "Question Totals";
            sd.Blocks.Add((Block)GetResource("nsXChartsSummaryHeader", I18n.tr("cpsproi18n_nsdia__scores_for_questions")));
            chartTable = (Table)GetResource("nsXChartsTotalTable", I18n.tr("cpsproi18n_report_numerical_question_totals_header_question"), I18n.tr("cpsproi18n_nsdia__column_number"), I18n.tr(""));
            foreach (var qt in _questionTotals)
            {                
                chartTable.RowGroups[0].Rows.Add((TableRow)GetResource("nsXChartsTotalRow", qt.Label, qt.Observations, qt.Total));
            }
            sd.Blocks.Add((Block)chartTable);
            document.Blocks.Add((Block)sd);
            document.Blocks.Add((Block)GetResource("nsXSectionBreak"));

            // chart totals
            sd = new Section();
            sd.Tag = "Chart Totals";
            sd.Blocks.Add((Block)GetResource("nsXChartsSummaryHeader", I18n.tr("cpsproi18n_nsdia__scores_for_charts")));            
            chartTable = (Table)GetResource("nsXChartsTotalTable", I18n.tr(""), I18n.tr("cpsproi18n_nsdia__column_number"), I18n.tr(""));
            var sheetCharts = new List<Chart>(mSheet.Charts);
            for(int i = 0; i < _chartTotals.Count; i++)
            {                
                // The row label is the chart's 1-based position in the sheet written with two
                // digits, so the third chart shows "03".
                chartTable.RowGroups[0].Rows.Add((TableRow)GetResource("nsXChartsTotalRow", (sheetCharts.IndexOf(_chartTotals[i].Chart) + 1).ToString("00"), _chartTotals[i].Observations, _chartTotals[i].Total));
            }
            sd.Blocks.Add((Block)chartTable);
            document.Blocks.Add((Block)sd);
            document.Blocks.Add((Block)GetResource("nsXSectionBreak"));

            // channel totals
            sd = new Section();
            sd.Tag = "Channel Totals";
            sd.Blocks.Add((Block)GetResource("nsXChartsSummaryHeader", I18n.tr("cpsproi18n_nsdia__scores_for_channels")));            
            chartTable = (Table)GetResource("nsXChartsTotalTable", I18n.tr("cpsproi18n_nsdia__column_channel"), I18n.tr("cpsproi18n_nsdia__column_number"), I18n.tr(""));
            foreach (var ct in _channelTotals)
            {                
                chartTable.RowGroups[0].Rows.Add((TableRow)GetResource("nsXChartsTotalRow", ct.Label, ct.Observations, ct.Total));
            }
            sd.Blocks.Add((Block)chartTable);
            document.Blocks.Add((Block)sd);
            document.Blocks.Add((Block)GetResource("nsXSectionBreak"));

            return document;
        }
        
        /// <summary>
        /// Linear search ignoring case; null tells the caller to create and add a new entry.
        /// </summary>
        public QuestionTotals FindQuestionTotals(string label)
        {
            foreach (var qt in _questionTotals)
            {
                if (String.Compare(qt.Label, label, true) == 0)
                    return qt;
            }

            return null;
        }

        /// <summary>
        /// Matches by == on the chart objects rather than by name.
        /// </summary>
        public ChartTotals FindChartTotals(Chart chart)
        {
            foreach (var ct in _chartTotals)
            {
                if (ct.Chart == chart)
                    return ct;
            }

            return null;
        }

        public ChannelTotals FindChannelTotals(string label)
        {
            foreach (var ct in _channelTotals)
            {
                if (String.Compare(ct.Label, label, true) == 0)
                    return ct;
            }

            return null;
        }

        /// <summary>
        /// Fills the chart table template with one numeric column per question, one row per channel
        /// and a footer row of column sums; returns null for unselected charts.
        /// </summary>
        private Table GetChartTable(int index)
        {
            var table = (Table)GetResource("nsXChartTable", I18n.tr(""));
            var chart = mSheet.GetChart(index);

            if (!chart.Selected)
                return null;
            
            table.Tag = "nsXChartTable - " + mSheet.GetChartName(chart);
            
            var chartProvider = mSheet.GetChartProvider(chart);

            // Walking the columns backwards while inserting at a fixed position leaves them in
            // provider order: for A, B, C, first C is inserted at 0, then B gives B, C, then A
            // gives A, B, C.
            for (var i = chartProvider.Columns.Count - 1; i >= 0; i--)
            {                
                // Inserting at 1 keeps the template's first column, the label column, ahead of the
                // score columns.
                table.Columns.Insert(1, (TableColumn)GetResource("nsXChartTableColumn"));
                table.RowGroups[0].Rows[0].Cells.Insert(0, (TableCell)GetResource("nsXChartHeaderCellNumeric", chartProvider.Columns[i].Label));
            }

            // The default title is the translated prefix followed by the two-digit chart number.
            var str = String.Format(I18n.tr("") + " {0:00}", index + 1);
            if (chart.Model != null && chart.Model.Label != null)
            {
                var chartSpaceLabel = I18n.tr("cpsproi18n_universal__chart_space", (index + 1).ToString());
                var chartSpaceLabel2 = String.Format("Chart {0}", index + 1);
                var chartSpaceLabel3 = String.Format("Chart {0:00}", index + 1);

                // The model's label is appended in parentheses only if it differs, ignoring case,
                // from all four default title forms; for the first chart these include "Chart 1"
                // and "Chart 01", so a label of "chart 01" adds nothing.
                if ((string.Compare(chart.Model.Label, str, true) != 0)
                    && (string.Compare(chart.Model.Label, chartSpaceLabel, true) != 0)
                    && (string.Compare(chart.Model.Label, chartSpaceLabel2, true) != 0)
                    && (string.Compare(chart.Model.Label, chartSpaceLabel3, true) != 0))
                {
                    str = str + " (" + chart.Model.Label + ")";
                }
            }

            // Inserted at 0 after the column headers, so the title cell ends up before them.
            table.RowGroups[0].Rows[0].Cells.Insert(0, (TableCell)GetResource("nsXChartHeaderCell", str));

            foreach (var row in chartProvider.Rows)
            {
                var label = TranslateNSPLabel(row.Label);
                var tableRow = (TableRow)GetResource("nsXChartTableRow");
                tableRow.Cells.Add((TableCell)GetResource("nsXChartCellLabel", label));

                foreach (var score in row.Scores)
                {
                    var value = score.Value;
                    var displayValue = Math.Abs(value).ToString();

                    // 999 is shown as a blank cell and -999 as "Ø"; setting value to 0 in both
                    // cases keeps the sign prefix below empty.
                    if (value == 999)
                    {
                        value = 0;
                        displayValue = "";
                    }
                    else if (value == -999)
                    {
                        value = 0;
                        displayValue = "Ø";
                    }

                    // Positive values get "+" and negatives "-" before the absolute value, so 2
                    // shows "+2", -3 shows "-3" and 0 shows "0".
                    tableRow.Cells.Add((TableCell)GetResource("nsXChartCellNumeric", (value > 0 ? "+" : value < 0 ? "-" : "") + displayValue));
                }

                var comment = row.Comment ?? String.Empty;
                tableRow.Cells.Add((TableCell)GetResource("nsXChartCell", comment));

                // Inserting before the last row keeps the template's footer row at the bottom.
                table.RowGroups[0].Rows.Insert(table.RowGroups[0].Rows.Count - 1, tableRow);
            }

            // For each column, sums that column's score across all rows, leaving out 999 and -999;
            // each row must hold a score for every column index.
            for (var i = 0; i < chartProvider.Columns.Count; i++)
            {
                var collection = table.RowGroups[0].Rows[table.RowGroups[0].Rows.Count - 1].Cells;

                var sum = 0;
                foreach (var row in chartProvider.Rows)
                {
                    if ((row.Scores[i].Value != 999)
                        && (row.Scores[i].Value != -999))
                    {
                        sum += row.Scores[i].Value;
                    }
                }
                // Inserted before the footer's last cell, so the sums line up under the score
                // columns, in column order, and the final cell stays at the end.
                collection.Insert(collection.Count - 1, (TableCell)GetResource("nsXChartFooterCellNumeric", sum));
            }

            return table;
        }

        /// <summary>
        /// Returns the label unchanged; channel lookups and the labels of new channel entries both
        /// pass through it, so the two keep matching.
        /// </summary>
        public string TranslateNSPLabel(string label)
        {
            return label;
        }
        private Table GetSubjectInfoTable()
        {
            // MaxValue is the starting point for an earliest-date search; if no chart has a model,
            // that value is what gets printed.
            DateTime examDate = DateTime.MaxValue;
            string examinerName = string.Empty;

            CPSCore.CPS.Chart modelData;
            for (int i = 0; i < this.mSheet.ChartsCount; i++)
            {
                var chart = this.mSheet.GetChart(i);
                if (chart.Model != null)
                {
                    modelData = chart.Model;

                    // save the earliest exam datetime
                    if (modelData.ExamStart < examDate)
                        examDate = modelData.ExamStart;

                    // Any case-insensitive difference replaces the name, so the result is the
                    // examiner of the last chart with a model; with examiners "A", "a", "B" in
                    // that order the result is "B".
                    if (String.Compare(examinerName, modelData.ExaminerName, true) != 0)
                        examinerName = modelData.ExaminerName;
                }
            }          

            var infoTable = (Table)GetResource("nsXSubjectInfoTable");
            infoTable.Tag = "nsXSubjectInfoTable";
            
            // Six label/value rows, added to the info table in this order.
            var fieldNameValuePairs = new string[][]{
                new string[]{I18n.tr("cpsproi18n_printing_numerical_header_labels_title"), this.mSheet.Name},
                new string[]{I18n.tr("cpsproi18n_printing_numerical_header_labels_subjectid"), mSubjectProvider.ID},
                new string[]{I18n.tr("cpsproi18n_printing_usermeas_header_labels_date_of_exam"), examDate.ToShortDateString()},
                new string[]{I18n.tr("cpsproi18n_printing_numerical_header_labels_subject"), mSubjectProvider.FullNameOrIDBasedOnConfig},
                new string[]{I18n.tr("cpsproi18n_nsdia__date_of_analysis"), this.mSheet.Created.ToShortDateString()},
                new string[]{I18n.tr("cpsproi18n_printing_usermeas_header_labels_examiner"), examinerName},
            };

            foreach (var namePair in fieldNameValuePairs)
                infoTable.RowGroups[0].Rows.Add((TableRow)GetResource("nsXSubjectInfoTableRow", namePair[0], namePair[1]));                        

            return infoTable;
        }

        /// <summary>
        /// Fills the chart, channel and question totals for every selected chart, adds up the grand
        /// total and observation count, and returns the summary table holding them with the sheet's
        /// final call.
        /// </summary>
        private Table GetChartsSummaryTable()
        {
            var total = 0;
            var observations = 0;
            var finalCall = "";

            NumericalScoreChartProvider chartProvider;
            Question question;
            ChartTotals chartTotals;
            QuestionTotals questionTotals;
            ChannelTotals channelTotals;

            // Unselected charts add nothing to any total, though question entries already made
            // still appear in later tables.
            foreach (var chart in this.mSheet.Charts)
            {
                if (!chart.Selected)
                    continue;
                
                chartTotals = FindChartTotals(chart);
                if (chartTotals == null)
                {
                    chartTotals = new ChartTotals();
                    chartTotals.Chart = chart;

                    _chartTotals.Add(chartTotals);
                }

                // A new provider is made per chart; its rows are channels and its columns are
                // questions.
                chartProvider = new NumericalScoreChartProvider(this.mSheet, chart);

                // channel totals
                foreach (var row in chartProvider.Rows)
                {
                    channelTotals = FindChannelTotals(TranslateNSPLabel(row.Label));
                    if (channelTotals == null)
                    {
                        channelTotals = new ChannelTotals();
                        channelTotals.Label = TranslateNSPLabel(row.Label);
                    
                        _channelTotals.Add(channelTotals);
                    }

                    foreach (var score in row.Scores)
                    {
                        // 999 scores are not counted at all, while -999 scores count as
                        // observations but add nothing to the total.
                        if (score.Value != 999)        // 999 == '-'
                        {
                            observations++;
                            chartTotals.Observations++;
                            channelTotals.Observations++;

                            if (score.Value != -999)
                            {                            
                                channelTotals.Total += score.Value;
                            }
                        }
                    }
                }

                // question totals
                foreach (var row in chartProvider.Columns)
                {                    
                    questionTotals = FindQuestionTotals(row.Label);
                    if (questionTotals == null)
                    {
                        questionTotals = new QuestionTotals();
                        questionTotals.Label = row.Label;

                        _questionTotals.Add(questionTotals);
                    }
                }

                // Walks every question entry seen so far, including those from earlier charts, but
                // only over this chart's scores, so each score is counted at most once.
                foreach (var qt in _questionTotals)
                {                    
                    foreach (var row in chartProvider.Rows)
                    {
                        foreach (var score in row.Scores)
                        {
                            question = score.CorrespondingQuestion;
                            // A score counts toward an entry only if its question's label equals
                            // the entry's label exactly, and the question is selected and
                            // relevant.
                            if (question.Label != qt.Label)
                                continue;

                            if(!question.Selected)
                                continue;

                            if (!question.IsRelevantQuestion)
                                continue;

                            if (score.Value == 999)        // 999 == '-'
                                continue;

                            qt.Observations++;

                            if (score.Value != -999)
                            {
                                qt.Total += score.Value;
                            }
                        }
                    }
                }
                                

                // The grand total is the sum of each selected chart's ChartTotalScore, while
                // observations come from counting scores above.
                total += chartProvider.ChartTotalScore;
                chartTotals.Total = chartProvider.ChartTotalScore;
            }


            // Five verdicts are shown as fixed abbreviations, three as translated text, and any
            // other value as its enum name.
            switch (this.mSheet.FinalCall)
            {
                case NSFinalCall.DI:
                    finalCall = "DI";
                    break;
                case NSFinalCall.NDI:
                    finalCall = "NDI";
                    break;
                case NSFinalCall.SR:
                    finalCall = "SR";
                    break;
                case NSFinalCall.NSR:
                    finalCall = "NSR";
                    break;
                case NSFinalCall.CM:
                    finalCall = "CM";
                    break;
                case NSFinalCall.Inconclusive:
                    finalCall = I18n.tr("cpsproi18n_nsdia__conclusion_inconclusive");
                    break;
                case NSFinalCall.NoOpinion:
                    finalCall = I18n.tr("cpsproi18n_nsdia__conclusion_no_opinion");
                    break;
                case NSFinalCall.NotScored:
                    finalCall = I18n.tr("cpsproi18n_nsdia__conclusion_not_scored");
                    break;
                default:
                    finalCall = mSheet.FinalCall.ToString();
                    break;
            }
                

            // The total gets the same sign prefix as the chart cells, so -7 shows "-7" and 5 shows
            // "+5".
            var summaryTable = (Table)GetResource("nsXChartsSummary",
                I18n.tr("cpsproi18n_nsdia__total_numerical_score"), (total > 0 ? "+" : total < 0 ? "-" : "") + Math.Abs(total).ToString(),
                I18n.tr("cpsproi18n_nsdia__number_of_observations"), observations,
                I18n.tr("cpsproIi18n_nsnalysis_finalcles_label_final_call"), finalCall);
            summaryTable.Tag = "nsXChartsSummary";

            return summaryTable;
        }
    }
}
