/*
 * Builds the response-magnitude report as a WPF FlowDocument from a ResponseMagnitudeScore, and
 * takes subject identity and exam dates from the subject provider. GetDocument drives the build.
 * It stacks a header, the subject info table, a table of totals per question and one table per
 * selected chart, and puts a named section break after each part. Every block template comes from
 * the RMStyles.xaml resource file named in both constructors and is filled through GetResource
 * with an argument array. All table builders read mScore, so a document exists only after the
 * score overload has supplied one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Documents;
using Prinonia.Polygraph.Analysis;
using SignalDescriptor = CPSCore.CPS.SignalDescriptor;
using System.Windows;
using CPSProUI.i18n;

namespace CPSProUI.Reporting.DataObjects
{
    public class RespMagScoreDataObject : BaseScoringDataObject
    {
        /// <summary>
        /// Supplies the charts whose exam start and examiner are summarised, plus the subject ID
        /// and display name shown in the subject info table.
        /// </summary>
        private CPSProUI.Providers.SubjectProvider mSubjectProvider = null;

        private string mArg = null;

        /// <summary>
        /// Source of the file name, analysis date, totals chart and selected charts read by every
        /// section of the report.
        /// </summary>
        private ResponseMagnitudeScore mScore = null;

        /// <summary>
        /// This overload leaves mScore null, so GetDocument returns no document and the table
        /// builders, which all read mScore, can only be used with the score overload.
        /// </summary>
        public RespMagScoreDataObject(CPSProUI.Providers.SubjectProvider subjectProvider, string arg)
            : base("Reporting\\RMStyles.xaml")
        {
            mSubjectProvider = subjectProvider;
            mArg = arg;
        }
        /// <summary>
        /// The overload that makes GetDocument produce content; the score reference is kept and
        /// read each time a document is built.
        /// </summary>
        public RespMagScoreDataObject(CPSProUI.Providers.SubjectProvider subjectProvider, ResponseMagnitudeScore score)
            : base("Reporting\\RMStyles.xaml")
        {
            mSubjectProvider = subjectProvider;
            mScore = score;
        }

        public override bool HasData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds one chart's table. Row index 2 of the template's first row group must already
        /// exist, because it receives the eleven header cells. Each selected question then appends
        /// a row of eleven cells in the same order: three label cells, four raw scores, three
        /// relative scores and the weighted sum.
        /// </summary>
        private Table GetChartTable(Chart chart)
        {
            Table table = (Table)this.GetResource("rmXChartTable", new object[] { 
                mScore.GetChartName(chart, I18n.tr("cpsproi18n_resp_magnitudes__chart_label")), 
                I18n.tr("cpsproi18n_report_respmags_chart_header_question"), 
                "Raw Scores", "Relative Magnitude" }
            );
            string[] strArray = { I18n.tr("cpsproi18n_respmag_chart_table_header_pos"), 
                                I18n.tr("cpsproi18n_respmag_chart_table_header_label"), 
                                I18n.tr("cpsproi18n_respmag_chart_table_header_type"), 
                                "TR", "AR", "SC", "BP", "RL", "SC", "BP", 
                                "Wt Sum" };
            // One column is added per header label, so the loop adds as many columns as there are
            // headers.
            for (int i = 0; i < strArray.Length; i++)
            {
                table.Columns.Add((TableColumn)this.GetResource("rmXChartTableColumn", new object[0]));
                table.RowGroups[0].Rows[2].Cells.Add((TableCell)this.GetResource("rmXChartHeaderCellLabel", new object[] { strArray[i] }));
            }
            // Signal selectors in raw-score column order: thoracic respiration, abdominal
            // respiration, skin electrodermal, pneumatic cardiovascular. Only the first channel
            // that matches each selector is scored.
            Enum[][] enumArray = new Enum[][] { 
        new Enum[] { 
          SignalDescriptor.DescriptorType.Respiration, 
          SignalDescriptor.DescriptorArea.Thoracic }
        , new Enum[] { 
          SignalDescriptor.DescriptorType.Respiration, 
          SignalDescriptor.DescriptorArea.Abdominal }
        , new Enum[] { 
          SignalDescriptor.DescriptorType.Electrodermal, 
          SignalDescriptor.DescriptorArea.Skin }
        , new Enum[] { 
          SignalDescriptor.DescriptorType.Cardiovascular, 
          SignalDescriptor.DescriptorMethod.Pneumatic }
      }
            ;
            // j is the 1-based position among all questions, including unselected ones, so the Pos
            // column can skip numbers; with question 2 unselected the rows read 1, 3, 4.
            for (int j = 1; j <= chart.QuestionsCount; j++)
            {
                Question question = chart.GetQuestion(j - 1);
                if (question.Selected)
                {
                    TableRow row = (TableRow)this.GetResource("rmXChartTableRow", new object[0]);
                    row.Cells.Add((TableCell)this.GetResource("rmXChartCellLabel", new object[] { j.ToString() }));
                    row.Cells.Add((TableCell)this.GetResource("rmXChartCell", new object[] { question.Label }));
                    row.Cells.Add((TableCell)this.GetResource("rmXChartCell", new object[] { question.Type.Value }));
                    // When no channel matches, the raw cell shows "0" and the score stays null for
                    // the relative columns further down.
                    Channel[] channels = chart.GetChannels(enumArray[0]);
                    Score score = null;
                    if (channels.Length > 0)
                    {
                        score = channels[0].GetScore(question);
                        int num2 = 0;
                        row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { this.GetScore(score, ScoreValueType.RawMeasurement, out num2) }));
                    }
                    else
                    {
                        row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { "0" }));
                    }
                    channels = chart.GetChannels(enumArray[1]);
                    Score score2 = null;
                    if (channels.Length > 0)
                    {
                        score2 = channels[0].GetScore(question);
                        int num3 = 0;
                        row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { this.GetScore(score2, ScoreValueType.RawMeasurement, out num3) }));
                    }
                    else
                    {
                        row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { "0" }));
                    }
                    channels = chart.GetChannels(enumArray[2]);
                    Score score3 = null;
                    if (channels.Length > 0)
                    {
                        score3 = channels[0].GetScore(question);
                        int num4 = 0;
                        row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { this.GetScore(score3, ScoreValueType.RawMeasurement, out num4) }));
                    }
                    else
                    {
                        row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { "0" }));
                    }
                    channels = chart.GetChannels(enumArray[3]);
                    Score score4 = null;
                    if (channels.Length > 0)
                    {
                        score4 = channels[0].GetScore(question);
                        int num5 = 0;
                        row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { this.GetScore(score4, ScoreValueType.RawMeasurement, out num5) }));
                    }
                    else
                    {
                        row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { "0" }));
                    }
                    // Relative columns come from the abdominal, skin and pneumatic scores only;
                    // thoracic has no relative column. A null score prints "0", any other prints
                    // two decimals, e.g. 0.4567 gives "0.46".
                    row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { (score2 != null) ? score2.RelativeMeasurement.ToString("0.00") : "0" }));
                    row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { (score3 != null) ? score3.RelativeMeasurement.ToString("0.00") : "0" }));
                    row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { (score4 != null) ? score4.RelativeMeasurement.ToString("0.00") : "0" }));
                    row.Cells.Add((TableCell)this.GetResource("rmXChartCellNumeric", new object[] { question.WeightedSum.ToString("0.00") }));
                    // Inserting at Count appends the row after the template's existing rows,
                    // header row included.
                    table.RowGroups[0].Rows.Insert(table.RowGroups[0].Rows.Count, row);
                }
            }
            return table;
        }

        /// <summary>
        /// The exam date is the earliest ExamStart over all charts; with no charts it stays
        /// DateTime.MaxValue, and that date is printed.
        /// </summary>
        private Table GetSubjectInfoTable()
        {
            IEnumerable<CPSCore.CPS.Chart> charts = mSubjectProvider.Charts;
            DateTime minValue = DateTime.MaxValue;
            string examinerName = String.Empty;
            foreach (CPSCore.CPS.Chart c in charts)
            {
                if (c.ExamStart < minValue)
                    minValue = c.ExamStart;
                // The name is replaced only when it differs ignoring case. The result is therefore
                // the last chart's examiner, with the earlier spelling kept when only letter case
                // differs, and String.Empty when there are no charts.
                if (String.Compare(examinerName, c.ExaminerName, true) != 0)
                    examinerName = c.ExaminerName;
            }

            Table table = (Table)this.GetResource("rmXSubjectInfoTable");
            // Each pair is a label and a value passed to the row template, giving six rows in this
            // order.
            foreach (string[] values in new string[][]{new string[]{ I18n.tr("cpsproi18n_printing_respmags_header_labels_title"), 
                mScore.FileNameWithoutExtension}, 
            new string[]{ I18n.tr("cpsproi18n_printing_respmags_header_labels_subjectid"), 
                mSubjectProvider.ID}, new string[]{ "Date of Exam:", minValue.ToShortDateString()}, 
            new string[]{ I18n.tr("cpsproi18n_printing_respmags_header_labels_subject"), 
                mSubjectProvider.FullNameOrIDBasedOnConfig}, new string[]{ "Date of Analysis:", 
                mScore.Created.ToShortDateString()}, new string[]{ "Examiner:", examinerName}})
            {
                table.RowGroups[0].Rows.Add((TableRow)this.GetResource("rmXSubjectInfoTableRow", values));
            }
            return table;
        }

        private Table GetChartsSummaryTable()
        {
            Table t = (Table)this.GetResource("rmXChartsSummary", new object[] { 
                "TOTAL OBJECTIVE SCORE:", "+3", 
                "Number of Observations:", "15", 
                "Decision:", "NDI" }
            );
            return t;
        }

        public override FlowDocument GetDocument()
        {
            if (mScore == null)
                return null;

            // Section-break names count up from sectionBreak0, so each break gets its own name.
            // With two selected charts the breaks run from sectionBreak0 to sectionBreak4: three
            // fixed ones plus one after each chart.
            FlowDocument document = base.getDocument();
            int count = 0;
            document.Blocks.Add((Block)GetResource("rmXHeader", new object[] { "Response Magnitudes"}));
            Block b = (Block)this.GetResource("rmXSectionBreak");
            b.Name = "sectionBreak" + count.ToString();
            count++;
            document.Blocks.Add(b);
            document.Blocks.Add((Block)this.GetSubjectInfoTable());
            b = (Block)this.GetResource("rmXSectionBreak");
            b.Name = "sectionBreak" + count.ToString();
            count++;
            document.Blocks.Add(b);

            document.Blocks.Add((Block)GetResource("rmXChartsSummaryHeader", new object[]{ "Sorted Relative Response Magnitudes"}));
            Table totalChart = (Table)this.GetResource("rmXChartsTotalTable", new object[]
            { I18n.tr("cpsproi18n_report_respmags_charttotal_header_question"), "N", "Weighted Sum" });

            // One row per question of the combined totals chart, showing its count and a weighted
            // sum to four decimals, unlike the two decimals in the per-chart tables.
            foreach (Question q in mScore.TotalsChart.Questions)
            {
                totalChart.RowGroups[0].Rows.Add((TableRow)GetResource("rmXChartsTotalRow", new object[]
                { q.Label, q.Count, q.WeightedSum.ToString("0.0000")}));
            }
            document.Blocks.Add(totalChart);

            b = (Block)this.GetResource("rmXSectionBreak");
            b.Name = "sectionBreak" + count.ToString();
            count++;
            document.Blocks.Add(b);

            document.Blocks.Add((Block)GetResource("rmXChartsSummaryHeader", new object[]{ "Response Magnitudes for Charts" }));
            // Charts appear in SelectedCharts order, and each is followed by its own section
            // break.
            foreach (Chart chart in mScore.SelectedCharts)
            {
                document.Blocks.Add((Block)GetChartTable(chart));
                b = (Block)this.GetResource("rmXSectionBreak");
                b.Name = "sectionBreak" + count.ToString();
                count++;
                document.Blocks.Add(b);
            }
            return document;
        }

    }
}
