/*
 * Builds a printable WPF FlowDocument report for an OSS score. The report holds a header, subject
 * details, the overall score and decision, one score table per selected chart, totals by question,
 * chart and channel, and per-chart measurement and ratio tables. GetDocument drives the whole
 * build, and if no OssScore was supplied it first creates one from an empty scoresheet for the
 * subject. The per-chart score tables must be built before the totals sections, because
 * GetChartTable fills the three totals dictionaries that those sections read. Every table, row,
 * column and cell comes from a named style resource and is spliced in around rows the templates
 * already hold.
 */
using CPSProUI.i18n;
using CPSProUI.Providers;
using Prinonia.Polygraph.Analysis;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Windows.Documents;

namespace CPSProUI.Reporting.DataObjects
{
    public class OSSScoreDataObject: BaseScoringDataObject
    {
        private SubjectProvider mSubjectProvider;
        private string mArg;
        private Prinonia.Polygraph.Analysis.OssScore mScore;
        /// <summary>
        /// Keyed by question label, so questions with the same label in different charts share one
        /// entry. Slot 0 counts the channel scores added, slot 1 sums them across all charts, and
        /// slot 2 sums them only within the chart table currently being built.
        /// </summary>
        private Dictionary<string, int[]> mQuestionTotals = new Dictionary<string, int[]>();
        /// <summary>
        /// Per chart: slot 0 counts the channel scores added and slot 1 sums them.
        /// </summary>
        private Dictionary<Chart, int[]> mChartTotals = new Dictionary<Chart, int[]>();
        /// <summary>
        /// Keyed by the row name ("Respiration", "Electrodermal", "Cardiovascular"); an entry
        /// appears only once some chart actually has that channel. Slot 0 is a count and slot 1 a
        /// sum.
        /// </summary>
        private Dictionary<string, int[]> mChannelTotals = new Dictionary<string, int[]>();

        /// <summary>
        /// Leaves mScore null, so GetDocument will build an OssScore from an empty scoresheet for
        /// the provider's subject.
        /// </summary>
        public OSSScoreDataObject(SubjectProvider subjectProvider, string arg) : base("Reporting\\OSSStyles.xaml")
        {
            mSubjectProvider = subjectProvider;
            mArg = arg;
        }

        /// <summary>
        /// Reports the given score; GetDocument then skips creating one.
        /// </summary>
        public OSSScoreDataObject(SubjectProvider subjectProvider, OssScore ossscore) : base("Reporting\\OSSStyles.xaml")
        {
            mSubjectProvider = subjectProvider;
            mScore = ossscore;
        }

        /// <summary>
        /// Returns true regardless of whether a score exists or has content.
        /// </summary>
        public override bool HasData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds the score table for one chart and, as a side effect, adds every shown value into
        /// the three totals dictionaries. The template is expected to hold a header row first and a
        /// footer row last, and each cell list to end with a trailing cell that new cells go in
        /// front of. Only questions of type Relevant get columns.
        /// </summary>
        private Table GetChartTable(Chart chart)
        {
            if (!mChartTotals.ContainsKey(chart))
            {
                // Created before any row is built, so a chart with no matching channels still
                // shows up in the chart totals with a count of 0.
                mChartTotals.Add(chart, new int[2]);
            }
            Table table = (Table)GetResource("ossXChartTable", I18n.tr("cpsproi18n_ossdia__print_combined"));
            table.Tag = $"ChartTable - {mScore.GetChartName(chart)}";
            List<Question> questions = new List<Question>();
            foreach (Question question in chart.Questions)
            {
                if (question.Type == CPSCore.CPS.QuestionType.Relevant)
                {
                    questions.Add(question);
                    table.Columns.Insert(1, (TableColumn)GetResource("ossXChartTableColumn"));
                    // Inserting at Count - 1 keeps the template's trailing header cell last and
                    // places question labels left to right in chart order. Columns inserted at
                    // index 1 are identical resources, so their reversed order does not matter.
                    int column = table.RowGroups[0].Rows[0].Cells.Count;
                    table.RowGroups[0].Rows[0].Cells.Insert(column - 1, (TableCell)GetResource("ossXChartHeaderCellNumeric", question.Label));
                    if (!mQuestionTotals.ContainsKey(question.Label))
                    {
                        mQuestionTotals.Add(question.Label, new int[3]);
                    }
                    // Slot 2 is restarted for every chart, so the footer shows only this chart's
                    // sum. Slot 1 keeps accumulating across charts.
                    mQuestionTotals[question.Label][2] = 0;
                }
            }
            // The chart name goes in front of the question headers, above the channel label
            // column.
            table.RowGroups[0].Rows[0].Cells.Insert(0, (TableCell)GetResource("ossXChartHeaderCell", mScore.GetChartName(chart, I18n.tr("cpsproi18n_universal__chart_space"))));

            // Each of the three rows is added even when its channel is missing; such a row then
            // holds only its label and the trailing empty cell.
            foreach (string channel in new string[] { "Respiration", "Electrodermal", "Cardiovascular" })
            {
                var tableRow = (TableRow)GetResource("ossXChartTableRow");

                //add chart name
                tableRow.Cells.Add((TableCell)GetResource("ossXChartCellLabel", channel));

                switch (channel)
                {
                    case "Respiration":
                        // Only the first matching abdominal respiration channel is scored.
                        Prinonia.Polygraph.Analysis.Channel[] respChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration, CPSCore.CPS.SignalDescriptor.DescriptorArea.Abdominal });

                        //make sure they exist
                        if (respChannels.Length == 0)
                            break;

                        // Created on first use here, so the channel totals list only channels that
                        // some chart really has.
                        if (!mChannelTotals.ContainsKey(channel))
                            mChannelTotals.Add(channel, new int[2]);

                        foreach (Question question in questions)
                        {
                            try
                            {
                                int value = 0;
                                // GetScore returns the text to print and sets value to the number
                                // that is added into the totals.
                                string scoreVal = GetScore(respChannels[0].GetScore(question), ScoreValueType.Value, out value);

                                // When the abdominal score comes back as "Ø", the first thoracic
                                // channel's score is used instead, provided one exists and it is
                                // not ignored. Otherwise the "Ø" text and the value GetScore
                                // returned stay. For example, a thoracic Value of 2 prints "+2",
                                // -1 prints "-1" and 0 prints "0".
                                if (scoreVal == "Ø")
                                {
                                    Prinonia.Polygraph.Analysis.Channel[] thoracicChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration, CPSCore.CPS.SignalDescriptor.DescriptorArea.Thoracic });
                                    if (thoracicChannels.Length != 0 && !thoracicChannels[0].GetScore(question).IsIgnored)
                                    {
                                        // The (int) cast drops any fraction of Value, so that
                                        // number is the one printed and totalled.
                                        value = (int)thoracicChannels[0].GetScore(question).Value;
                                        scoreVal = (value > 0 ? "+" : "") + value;
                                    }
                                }

                                tableRow.Cells.Add((TableCell)GetResource("ossXChartCellNumeric", scoreVal));

                                // The same value is added in seven places: a count and a running
                                // sum for the question across charts, the question's sum for this
                                // chart, and a count and sum each for the chart and the channel.
                                mQuestionTotals[question.Label][0]++;
                                mQuestionTotals[question.Label][1] += value;
                                mQuestionTotals[question.Label][2] += value;
                                mChartTotals[chart][0]++;
                                mChartTotals[chart][1] += value;
                                mChannelTotals[channel][0]++;
                                mChannelTotals[channel][1] += value;
                            }
                            catch (Exception exception)
                            {
                                Console.WriteLine(exception.ToString());
                            }
                        }
                        break;
                    case "Electrodermal":
                        Prinonia.Polygraph.Analysis.Channel[] edaChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal, CPSCore.CPS.SignalDescriptor.DescriptorArea.Skin });

                        //make sure they exist
                        if (edaChannels.Length == 0)
                            break;

                        if (!mChannelTotals.ContainsKey(channel))
                            mChannelTotals.Add(channel, new int[2]);

                        foreach (Question question in questions)
                        {
                            int value = 0;
                            string scoreVal = GetScore(edaChannels[0].GetScore(question), ScoreValueType.Value, out value);
                            tableRow.Cells.Add((TableCell)GetResource("ossXChartCellNumeric", scoreVal));

                            mQuestionTotals[question.Label][0]++;
                            mQuestionTotals[question.Label][1] += value;
                            mQuestionTotals[question.Label][2] += value;
                            mChartTotals[chart][0]++;
                            mChartTotals[chart][1] += value;
                            mChannelTotals[channel][0]++;
                            mChannelTotals[channel][1] += value;
                        }

                        break;
                    case "Cardiovascular":
                        // Cardiovascular channels are matched by their pneumatic method rather
                        // than by an area.
                        Prinonia.Polygraph.Analysis.Channel[] cardioChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular, CPSCore.CPS.SignalDescriptor.DescriptorMethod.Pneumatic });

                        // Electrodermal and cardiovascular values skip the "Ø" fallback and are
                        // not wrapped in a try block, so an exception from them leaves this
                        // method.
                        if (cardioChannels.Length != 0)
                        {
                            if (!mChannelTotals.ContainsKey(channel))
                                mChannelTotals.Add(channel, new int[2]);

                            foreach (Question question in questions)
                            {
                                int value = 0;
                                string scoreVal = GetScore(cardioChannels[0].GetScore(question), ScoreValueType.Value, out value);
                                tableRow.Cells.Add((TableCell)GetResource("ossXChartCellNumeric", scoreVal));

                                mQuestionTotals[question.Label][0]++;
                                mQuestionTotals[question.Label][1] += value;
                                mQuestionTotals[question.Label][2] += value;
                                mChartTotals[chart][0]++;
                                mChartTotals[chart][1] += value;
                                mChannelTotals[channel][0]++;
                                mChannelTotals[channel][1] += value;
                            }
                        }
                        break;
                }
                // The trailing cell closes the row, matching the trailing cell in the header.
                tableRow.Cells.Add((TableCell)GetResource("ossXChartCell", string.Empty));
                // Inserting at Count - 1 keeps the template's footer row last, so the channel rows
                // end up between the header and the footer.
                table.RowGroups[0].Rows.Insert(table.RowGroups[0].Rows.Count - 1, tableRow);
            }

            //totals
            foreach (Question question in questions)
            {
                // For example, values of +1, -2 and 0 for one question across the three channels
                // give -1, printed "-1". A total of 2 prints "+2".
                int total = mQuestionTotals[question.Label][2];
                // Each total goes before the footer's last cell, so totals line up under their
                // question columns in the same order.
                table.RowGroups[0].Rows[table.RowGroups[0].Rows.Count - 1].Cells.Insert(table.RowGroups[0].Rows[table.RowGroups[0].Rows.Count - 1].Cells.Count - 1, 
(TableCell)GetResource("ossXChartFooterCellNumeric", $"{ (total > 0 ? "+" : "")}{ total}"));
            }

            return table;
        }

        /// <summary>
        /// Builds the six label/value rows of subject details from the provider's charts and the
        /// score.
        /// </summary>
        private Table GetSubjectInfoTable()
        {
            IEnumerable<CPSCore.CPS.Chart> charts = mSubjectProvider.Charts;
            // Starts at DateTime.MaxValue so the first chart's start replaces it; with no charts,
            // MaxValue's date is what gets printed.
            DateTime examStart = DateTime.MaxValue;
            string examiner = string.Empty;
            Table table;
            foreach (CPSCore.CPS.Chart chart in charts)
            {
                if (chart.ExamStart < examStart)
                {
                    examStart = chart.ExamStart;
                }
                // The comparison ignores case. The examiner ends as the last chart's examiner
                // name, but a name differing from the current one only in case does not replace
                // it. With no charts the value stays empty.
                if (string.Compare(examiner, chart.ExaminerName, true) != 0)
                {
                    examiner = chart.ExaminerName;
                }
            }

            table = (Table)GetResource("ossXSubjectInfoTable");
            foreach (string[] labelValuePair in new string[][] {
                new string[] { I18n.tr("cpsproi18n_printing_oss_header_labels_title"), mScore.FileNameWithoutExtension },
                new string[] { I18n.tr("cpsproi18n_printing_oss_header_labels_subjectid"), mSubjectProvider.ID },
                new string[] { I18n.tr("cpsproi18n_printing_usermeas_header_labels_date_of_exam"), examStart.ToShortDateString() },
                new string[] { I18n.tr("cpsproi18n_printing_oss_header_labels_subject"), mSubjectProvider.FullNameOrIDBasedOnConfig },
                new string[] { I18n.tr("cpsproi18n_nsdia__date_of_analysis"), mScore.Created.ToShortDateString() },
                new string[] { I18n.tr("cpsproi18n_printing_usermeas_header_labels_examiner"), examiner }
            })
            {
                table.RowGroups[0].Rows.Add((TableRow)GetResource("ossXSubjectInfoTableRow", labelValuePair[0], labelValuePair[1]));
            }
            table.Tag = "SubjectInfoTable";
            return table;
        }

        private Table GetChartsSummaryTable()
        {
            // The total gets a "+" when positive, like the other totals; the observation count and
            // decision come straight from the score.
            var table = (Table)GetResource("ossXChartsSummary", I18n.tr("cpsproi18n_ossdia__print_total_score"), $"{ (mScore.Total > 0 ? "+" : "") }{ mScore.Total}", I18n.tr("cpsproi18n_nsdia__number_of_observations"), 
mScore.NumberOfObservations, I18n.tr(""), mScore.Decision);
            table.Tag = "ossXChartsSummary";
            return table;
        }

        /// <summary>
        /// Builds one chart's measurements table with four parts: measurement rows for each present
        /// channel, then a ratio header row, then ratio rows from AddRatiosToMeasurementsTable.
        /// </summary>
        private Table GetMeasurementsChartTable(Chart chart)
        {
            var measurementsTable = (Table)GetResource("ossXMeasurementsChartTable");
            measurementsTable.Tag = $"MeasurementsTable - {mScore.GetChartName(chart)}";
            measurementsTable.RowGroups[0].Rows[0].Cells.Insert(0, 
(TableCell)GetResource("ossXChartHeaderCell", 
I18n.tr("cpsproi18n_ossreport_style_meas_header_measurements")));

            List<Question> questions = new List<Question>();
            foreach (Question question in chart.Questions)
            {
                // Unlike the score table, every selected question gets a column here, relevant or
                // not.
                if (question.Selected)
                {
                    questions.Add(question);

                    //add measurement columns
                    measurementsTable.Columns.Insert(1, (TableColumn)GetResource("ossXChartTableColumn"));
                    // Inserting before the last header cell keeps the question labels in chart
                    // order ahead of the template's trailing cell.
                    measurementsTable.RowGroups[0].Rows[0].Cells.Insert(measurementsTable.RowGroups[0].Rows[0].Cells.Count - 1, 
(TableCell)GetResource("ossXChartHeaderCellNumeric", question.Label));
                }
            }

            //create rows based on the channel
            foreach (string channel in new string[] { "Thoracic Resp", "Abdominal Resp", "Electrodermal", "Cardiovascular" })
            {
                // Stays null when the chart lacks the channel, and then the whole row is dropped.
                // The score table keeps such a row instead.
                Prinonia.Polygraph.Analysis.Channel scoreChannel = null;
                var tableRow = (TableRow)GetResource("ossXChartTableRow");

                //add chart name
                tableRow.Cells.Add((TableCell)GetResource("ossXChartCellLabel", channel));

                switch (channel)
                {
                    case "Thoracic Resp":
                        var respChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration, CPSCore.CPS.SignalDescriptor.DescriptorArea.Thoracic });

                        //make sure they exist
                        if (respChannels.Length == 0)
                            break;

                        scoreChannel = respChannels[0];
                        break;
                    case "Abdominal Resp":
                        var pneumoChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration, CPSCore.CPS.SignalDescriptor.DescriptorArea.Abdominal });

                        //make sure they exist
                        if (pneumoChannels.Length == 0)
                            break;

                        scoreChannel = pneumoChannels[0];
                        break;
                    case "Electrodermal":
                        var edaChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal, CPSCore.CPS.SignalDescriptor.DescriptorArea.Skin });

                        //make sure they exist
                        if (edaChannels.Length == 0)
                            break;

                        scoreChannel = edaChannels[0];
                        break;
                    case "Cardiovascular":
                        var cardioChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular, CPSCore.CPS.SignalDescriptor.DescriptorMethod.Pneumatic });

                        //make sure they exist
                        if (cardioChannels.Length == 0)
                            break;
                        scoreChannel = cardioChannels[0];
                        break;
                }

                if (scoreChannel != null)
                {
                    foreach (Question question in questions)
                    {
                        int measurement = 0;
                        // The measurement is read with ScoreValueType.Measurement; only the
                        // returned text is shown, and the out value is not totalled.
                        string score = GetScore(scoreChannel.GetScore(question), ScoreValueType.Measurement, out measurement);
                        tableRow.Cells.Add((TableCell)GetResource("ossXChartCellNumeric", score));
                    }

                    tableRow.Cells.Add((TableCell)GetResource("ossXChartCell"));
                    // Inserting at Count appends, so the rows follow the fixed channel order below
                    // the header row.
                    measurementsTable.RowGroups[0].Rows.Insert(measurementsTable.RowGroups[0].Rows.Count, tableRow);
                }
            }

            //add ratio headers
            var headerRow = (TableRow)GetResource("ossXChartTableRow");
            headerRow.Cells.Insert(0, 
(TableCell)GetResource("ossXChartHeaderCell", 
I18n.tr("cpsproi18n_reporting_oss_meas_header_ratios")));
            foreach (Question question in questions)
            {
                if (question.IsRelevantQuestion)
                {
                    headerRow.Cells.Insert(headerRow.Cells.Count, (TableCell)GetResource("ossXChartHeaderCellNumeric", question.Label));
                }
                else
                {
                    headerRow.Cells.Insert(headerRow.Cells.Count, (TableCell)GetResource("ossXChartHeaderCell"));
                }
            }
            headerRow.Cells.Insert(headerRow.Cells.Count, (TableCell)GetResource("ossXChartHeaderCell"));

            measurementsTable.RowGroups[0].Rows.Insert(measurementsTable.RowGroups[0].Rows.Count, headerRow);

            //add ratios
            AddRatiosToMeasurementsTable(measurementsTable, chart, questions);

            return measurementsTable;
        }

        /// <summary>
        /// Appends one ratio row for each channel present in the chart. It uses the same four-way
        /// channel selection as GetMeasurementsChartTable, so both halves of the table show the
        /// same channels in the same order.
        /// </summary>
        private void AddRatiosToMeasurementsTable(Table measurementsTable, Chart chart, List<Question> questions)
        {
            foreach (string channel in new string[] { "Thoracic Resp", "Abdominal Resp", "Electrodermal", "Cardiovascular" })
            {
                Prinonia.Polygraph.Analysis.Channel scoreChannel = null;
                var tableRow = (TableRow)GetResource("ossXChartTableRow");
                tableRow.Cells.Add((TableCell)GetResource("ossXChartCellLabel", channel));

                switch (channel)
                {
                    case "Thoracic Resp":
                        var respChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration, CPSCore.CPS.SignalDescriptor.DescriptorArea.Thoracic });

                        //make sure they exist
                        if (respChannels.Length == 0)
                            break;

                        scoreChannel = respChannels[0];
                        break;
                    case "Abdominal Resp":
                        var pneumoChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration, CPSCore.CPS.SignalDescriptor.DescriptorArea.Abdominal });

                        //make sure they exist
                        if (pneumoChannels.Length == 0)
                            break;

                        scoreChannel = pneumoChannels[0];
                        break;
                    case "Electrodermal":
                        var edaChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal, CPSCore.CPS.SignalDescriptor.DescriptorArea.Skin });

                        //make sure they exist
                        if (edaChannels.Length == 0)
                            break;

                        scoreChannel = edaChannels[0];
                        break;
                    case "Cardiovascular":
                        var cardioChannels = chart.GetChannels(new Enum[] { CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular, CPSCore.CPS.SignalDescriptor.DescriptorMethod.Pneumatic });

                        //make sure they exist
                        if (cardioChannels.Length == 0)
                            break;
                        scoreChannel = cardioChannels[0];
                        break;
                }

                if (scoreChannel != null)
                {
                    foreach (Question question in questions)
                    {
                        //can only have ratios for the relevant questions, all others are blanked out
                        if (question.IsRelevantQuestion)
                        {
                            double ratio = 0;
                            // This overload of GetScore reports the ratio as a double; only the
                            // returned text is shown.
                            string ratioString = GetScore(scoreChannel.GetScore(question), ScoreValueType.Ratio, out ratio);
                            tableRow.Cells.Add((TableCell)GetResource("ossXChartCellNumeric", ratioString));
                        }
                        else
                        {
                            // The blank cell keeps the column count equal to the header's, so
                            // later cells stay under their labels.
                            tableRow.Cells.Add((TableCell)GetResource("ossXChartCell"));
                        }
                    }

                    tableRow.Cells.Add((TableCell)GetResource("ossXChartCell"));
                    measurementsTable.RowGroups[0].Rows.Insert(measurementsTable.RowGroups[0].Rows.Count, tableRow);
                }
            }
        }

        /// <summary>
        /// Adds one section table per selected chart. The template is expected to have a first row
        /// for the chart-name header and a second row whose first cell receives the nested
        /// measurements table.
        /// </summary>
        private void DoMeasurementsSection(FlowDocument doc)
        {
            foreach (Chart chart in mScore.SelectedCharts)
            {
                var measurementSectionTable = (Table)GetResource("ossXMeasurementsSectionTable");
                measurementSectionTable.Tag = $"MeasurementSectionTable - {mScore.GetChartName(chart)}";

                Table measurementsChartTable = GetMeasurementsChartTable(chart);

                TableCell cell = (TableCell)GetResource("ossXMeasurementsSectionChartHeaderCell", mScore.GetChartName(chart, I18n.tr("cpsproi18n_universal__chart_space")));
                measurementSectionTable.RowGroups[0].Rows[0].Cells.Add(cell);
                // The measurements table is nested inside the section table's cell rather than
                // added to the document directly.
                measurementSectionTable.RowGroups[0].Rows[1].Cells[0].Blocks.Add(measurementsChartTable);
                doc.Blocks.Add(measurementSectionTable);
            }
        }

        /// <summary>
        /// Assembles the full report. This method must be called to build the report, and it runs
        /// the chart tables before the totals sections that depend on them.
        /// </summary>
        public override FlowDocument GetDocument()
        {
            if (mScore == null)
            {
                // With no score supplied, an empty scoresheet for the provider's subject is
                // created, and a fresh OssScore is made from it.
                Prinonia.Polygraph.Analysis.Scoresheet scoresheet = Prinonia.Polygraph.Analysis.ScoringManager.Manager.CreateEmptyScoresheet(Prinonia.Core.IO.SerializerKind.CPSpro2010, mSubjectProvider.Subject);
                mScore = Prinonia.Polygraph.Analysis.ScoringManager.Manager.CreateOssScore(Prinonia.Core.IO.SerializerKind.CPSpro2010, scoresheet);
            }
            // Clearing makes each call start from zero, so calling GetDocument twice does not
            // double the totals.
            mQuestionTotals.Clear();
            mChartTotals.Clear();
            mChannelTotals.Clear();

            var doc = getDocument();

            doc.Blocks.Add((Block)GetResource("ossXHeader", I18n.tr("cpsproi18n_ossdia__print_header"), I18n.tr("cpsproi18n_nsdia__header_company"), I18n.tr("cpsproi18n_nsdia__header_copyright")));
            doc.Blocks.Add((Block)GetResource("ossXSectionBreak"));

            //subject info table
            doc.Blocks.Add(GetSubjectInfoTable());
            doc.Blocks.Add((Block)GetResource("ossXSectionBreak"));

            //chart summary table
            doc.Blocks.Add(GetChartsSummaryTable());
            doc.Blocks.Add((Block)GetResource("ossXSectionBreak"));

            //do charts table
            foreach (Chart chart in mScore.SelectedCharts)
            {
                doc.Blocks.Add(GetChartTable(chart));
                doc.Blocks.Add((Block)GetResource("ossXSectionBreak"));
            }

            Section section = new Section();
            section.Tag = "Question Totals";
            section.Blocks.Add((Block)GetResource("ossXChartsSummaryHeader", I18n.tr("cpsproi18n_ossdia__print_scores_for_questions")));
            var questionTotalTable = (Table)GetResource("ossXChartsTotalTable", I18n.tr("cpsproi18n_report_oss_total_header_question"), I18n.tr("cpsproi18n_nsdia__column_number"), I18n.tr("cpsproi18n_ossdia__print_column_total"));
            foreach (string question in mQuestionTotals.Keys)
            {
                string value = $"{ (mQuestionTotals[question][1] > 0 ? "+" : "") }{ mQuestionTotals[question][1]}";
                // The count column is 3 times the number of selected charts, one for each channel
                // row per chart, rather than the tally kept in slot 0. The sum is slot 1,
                // accumulated over all charts.
                questionTotalTable.RowGroups[0].Rows.Add((TableRow)GetResource("ossXChartsTotalRow", question, 3 * mScore.SelectedChartsCount, value));
            }
            section.Blocks.Add(questionTotalTable);
            doc.Blocks.Add(section);
            doc.Blocks.Add((Block)GetResource("ossXSectionBreak"));

            section = new Section();
            section.Tag = "Chart Totals";
            section.Blocks.Add((Block)GetResource("ossXChartsSummaryHeader", I18n.tr("cpsproi18n_ossdia__print_scores_for_charts")));
            var chartTotalTable = (Table)GetResource("ossXChartsTotalTable", I18n.tr(""), I18n.tr("cpsproi18n_nsdia__column_number"), I18n.tr("cpsproi18n_ossdia__print_column_total"));
            foreach (var chart in mChartTotals.Keys)
            {
                string value = $"{ (mChartTotals[chart][1] > 0 ? "+" : "") }{ mChartTotals[chart][1]}";
                // The chart sections use the tallies from slot 0, which count only the scores
                // actually added. For example, a chart with two relevant questions and all three
                // channels shows 6.
                chartTotalTable.RowGroups[0].Rows.Add((TableRow)GetResource("ossXChartsTotalRow", mScore.GetChartName(chart, 
I18n.tr("cpsproi18n_universal__chart_space")), mChartTotals[chart][0], value));
            }
            section.Blocks.Add(chartTotalTable);
            doc.Blocks.Add(section);
            doc.Blocks.Add((Block)GetResource("ossXSectionBreak"));

            section = new Section();
            section.Tag = "Channel Totals";
            section.Blocks.Add((Block)GetResource("ossXChartsSummaryHeader", I18n.tr("cpsproi18n_ossdia__print_scores_for_channels")));
            var channelTotalTable = (Table)GetResource("ossXChartsTotalTable", I18n.tr("cpsproi18n_nsdia__column_channel"), I18n.tr("cpsproi18n_nsdia__column_number"), I18n.tr("cpsproi18n_ossdia__print_column_total"));
            foreach (string channel in mChannelTotals.Keys)
            {
                string value = $"{ (mChannelTotals[channel][1] > 0 ? "+" : "") }{ mChannelTotals[channel][1]}";
                // Only channels found in at least one chart appear. The count is the number of
                // scores added for that channel across all charts.
                channelTotalTable.RowGroups[0].Rows.Add((TableRow)GetResource("ossXChartsTotalRow", channel, mChannelTotals[channel][0], value));
            }
            section.Blocks.Add(channelTotalTable);
            doc.Blocks.Add(section);
            doc.Blocks.Add((Block)GetResource("ossXSectionBreak"));

            // The measurements section comes last and reads the score directly; it does not use
            // the totals.
            DoMeasurementsSection(doc);
            doc.Blocks.Add((Block)GetResource("ossXSectionBreak"));

            return doc;
        }
    }
}
