/*
 * Builds a printable probability-analysis report as a WPF FlowDocument from a ProbabilityScore and
 * the subject's details. GetDocument stacks the blocks in a fixed order, with a psXSectionBreak
 * resource after each one. The order is: header, subject info table, combined probability totals,
 * summary statistics, per-signal variable statistics, then one raw-score table per selected chart.
 * Every table and row is taken from named resources in the PSStyles.xaml dictionary given to the
 * base class, and GetResource fills them with formatted strings. A document can only be produced
 * when a score was passed to the constructor, because every builder method reads mScore.
 */
using CPSCore.CPS;
using CPSProUI.Providers;
using Prinonia.Polygraph.Analysis;
using System.Windows;
using System.Windows.Documents;
using System;
using System.Collections.Generic;
using CPSProUI.i18n;
using Chart = Prinonia.Polygraph.Analysis.Chart;
using Question = Prinonia.Polygraph.Analysis.Question;
using Channel = Prinonia.Polygraph.Analysis.Channel;
using Score = Prinonia.Polygraph.Analysis.Score;

namespace CPSProUI.Reporting.DataObjects
{
    public class ProbabilitiesScoreDataObject : BaseScoringDataObject
    {
        /// <summary>
        /// Source of the chart names, probabilities, totals chart and selected charts that all the
        /// table builders read.
        /// </summary>
        private ProbabilityScore mScore;
        private string mArg;
        private SubjectProvider mSubjectProvider;

        /// <summary>
        /// Leaves mScore unset, so an instance made this way makes GetDocument return null.
        /// </summary>
        public ProbabilitiesScoreDataObject(SubjectProvider subjectProvider, string arg)
            : base("Reporting\\PSStyles.xaml")
        {
            mSubjectProvider = subjectProvider;
            mArg = arg;
        }

        public ProbabilitiesScoreDataObject(SubjectProvider subjectProvider, ProbabilityScore score)
            : base("Reporting\\PSStyles.xaml")
        {
            mSubjectProvider = subjectProvider;
            mScore = score;
        }

        /// <summary>
        /// Always reports data. Whether a document can actually be built is decided in GetDocument
        /// by its null check on mScore.
        /// </summary>
        public override bool HasData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds one chart's raw-score table: ten header columns, then one row per selected
        /// question with ten cells to match. The cells are position, label, type, four raw
        /// measurements and three z-score columns.
        /// </summary>
        private Table GetChartTable(Chart chart)
        {
            string chartName = mScore.GetChartName(chart, I18n.tr("cpsproi18n_universal__chart_space"));

            Table chartTable;
            // The resource receives the chart name and captions as arguments, and the Tag carries
            // the chart name on the finished table.
            chartTable = (Table)GetResource("psXChartTable", chartName, I18n.tr("cpsproi18n_psdia__print_raw_scores"), I18n.tr(""));
            chartTable.Tag = chartName;

            string[] chartTableHeaders = new string[] { I18n.tr("cpsproi18n_reporting_prob_charttable_header_pos"),
                                                    I18n.tr("cpsproi18n_reporting_prob_charttable_header_label"),
                                                    I18n.tr("cpsproi18n_reporting_prob_charttable_type_label"),
                                                    I18n.tr(""),
                                                    I18n.tr("cpsproi18n_psdia__print_channel_ar"),
                                                    I18n.tr(""),
                                                    I18n.tr(""),
                                                    I18n.tr(""),
                                                    I18n.tr(""),
                                                    I18n.tr("") };

            // Each header adds both a column and a header cell to the second row of the first row
            // group, so the psXChartTable resource must already hold at least two rows there.
            for (int i = 0; i < chartTableHeaders.Length; i++)
            {
                chartTable.Columns.Add((TableColumn)GetResource("psXChartTableColumn"));
                chartTable.RowGroups[0].Rows[1].Cells.Add((TableCell)GetResource("psXChartHeaderCellLabel", chartTableHeaders[i]));
            }

            // Channel selectors for the four raw-measurement columns, in column order: abdominal
            // respiration, thoracic respiration, skin electrodermal and pneumatic cardiovascular.
            // Entries 0 and 1 also feed the respiration average below.
            Enum[][] kinds = new Enum[][]{  new Enum[] { SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorArea.Abdominal },
                                            new Enum[] { SignalDescriptor.DescriptorType.Respiration, SignalDescriptor.DescriptorArea.Thoracic, },
                                            new Enum[] { SignalDescriptor.DescriptorType.Electrodermal, SignalDescriptor.DescriptorArea.Skin, },
                                            new Enum[] { SignalDescriptor.DescriptorType.Cardiovascular, SignalDescriptor.DescriptorMethod.Pneumatic, }
                                            };

            // The loop is 1-based so i prints as the question's position within the chart,
            // counting unselected questions too. For example, skipping question 2 shows rows
            // labelled 1 and 3.
            for (int i = 1; i <= chart.QuestionsCount; i++)
            {
                Question question = chart.GetQuestion(i - 1);
                if (question.Selected)
                {
                    TableRow row = (TableRow)GetResource("psXChartTableRow");
                    row.Cells.Add((TableCell)GetResource("psXChartCellLabel", i.ToString()));
                    row.Cells.Add((TableCell)GetResource("psXChartCell", question.Label));
                    row.Cells.Add((TableCell)GetResource("psXChartCell", question.Type.Value));

                    // Only the first matching channel is used. When the chart has none, the cell
                    // shows "0" and score stays null, which also leaves it out of the average.
                    Channel[] channel = chart.GetChannels(kinds[0]);
                    Score score = null;
                    if (channel.Length > 0)
                    {
                        score = channel[0].GetScore(question);

                        int rawValue;
                        // The base class's GetScore formats the raw measurement as display text.
                        string rawText = GetScore(score, ScoreValueType.RawMeasurement, out rawValue);
                        row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", rawText));
                    }
                    else
                        row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", "0"));

                    channel = chart.GetChannels(kinds[1]);
                    Score score1 = null;
                    if (channel.Length > 0)
                    {
                        score1 = channel[0].GetScore(question);
                        int rawValue;
                        string rawText = GetScore(score1, ScoreValueType.RawMeasurement, out rawValue);
                        row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", rawText));
                    }
                    else
                    {
                        row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", "0"));
                    }

                    channel = chart.GetChannels(kinds[2]);
                    Score thirdScore = null;
                    if (channel.Length > 0)
                    {
                        thirdScore = channel[0].GetScore(question);

                        int rawValue;
                        string rawText = GetScore(thirdScore, ScoreValueType.RawMeasurement, out rawValue);
                        row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", rawText));
                    }
                    else
                        row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", "0"));

                    channel = chart.GetChannels(kinds[3]);
                    Score fourthScore = null;
                    if (channel.Length > 0)
                    {
                        fourthScore = channel[0].GetScore(question);

                        int rawValue;
                        string rawText = GetScore(fourthScore, ScoreValueType.RawMeasurement, out rawValue);
                        row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", rawText));
                    }
                    else
                        row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", "0"));

                    // Averages the z-scores of the abdominal (score) and thoracic (score1)
                    // respiration channels, leaving out any that are null or marked ignored. For
                    // example, 1.2 and 0.8 give 1.00; if the thoracic one is ignored, the
                    // abdominal 1.2 alone gives 1.20. With both left out the average stays 0.
                    var averageZScore = 0.0;
                    var zScoreCount = 0;
                    var averageRespZScore = 0d;
                    if (score1 != null && !score1.IsIgnored)
                    {
                        averageZScore += score1.ZScore;
                        zScoreCount++;
                    }
                    if (score != null && !score.IsIgnored)
                    {
                        averageZScore += score.ZScore;
                        zScoreCount++;
                    }
                    if (zScoreCount > 0)
                        averageRespZScore = averageZScore / zScoreCount;


                    // The respiration cell depends on the thoracic score alone: without a thoracic
                    // channel it shows "0", even when an abdominal z-score was available.
                    row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", score1 != null ? averageRespZScore.ToString("0.00") : "0"));
                    row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", thirdScore != null ? thirdScore.ZScore.ToString("0.00") : "0"));
                    row.Cells.Add((TableCell)GetResource("psXChartCellNumeric", fourthScore != null ? fourthScore.ZScore.ToString("0.00") : "0"));
                    // Inserting at Rows.Count appends, so question rows follow the chart's
                    // question order after the header rows.
                    chartTable.RowGroups[0].Rows.Insert(chartTable.RowGroups[0].Rows.Count, row);
                }
            }
            return chartTable;
        }

        /// <summary>
        /// Gathers exam facts across all of the subject's charts for the info table: the earliest
        /// exam start and an examiner name.
        /// </summary>
        private Table GetSubjectInfoTable()
        {
            IEnumerable<CPSCore.CPS.Chart> charts = mSubjectProvider.Charts;
            DateTime earliestStartDate = DateTime.MaxValue;
            string chartsExaminerName = String.Empty;

            // With no charts the date stays DateTime.MaxValue and the examiner name stays empty.
            foreach(CPSCore.CPS.Chart chart in charts)
            {
                if (chart.ExamStart < earliestStartDate)
                {
                    earliestStartDate = chart.ExamStart;
                }
                // The name is replaced whenever it differs ignoring case. The result is therefore
                // the last chart's examiner, keeping an earlier spelling only when the later one
                // matches it case-insensitively. For example, names "A", "B", "b" end as "B".
                if (String.Compare(chartsExaminerName, chart.ExaminerName, true) != 0)
                {
                    chartsExaminerName = chart.ExaminerName;
                }
            }

            Table infoTable = (Table)GetResource("psXSubjectInfoTable");
            infoTable.Tag = "psXSubjectInfoTable";

            // Each pair is a localized caption and its value, and each pair becomes one row in
            // this order.
            string[][] values = new string[][]{
                new string[] { I18n.tr("cpsproi18n_printing_prob_header_labels_title"), mScore.FileNameWithoutExtension },
                new string[] { I18n.tr("cpsproi18n_printing_prob_header_labels_subjectid"), mSubjectProvider.ID },
                new string[] { I18n.tr("cpsproi18n_printing_usermeas_header_labels_date_of_exam"), earliestStartDate.ToShortDateString() },
                new string[] { I18n.tr("cpsproi18n_printing_prob_header_labels_subject"), mSubjectProvider.FullNameOrIDBasedOnConfig },
                new string[] { I18n.tr("cpsproi18n_nsdia__date_of_analysis"), mScore.Created.ToShortDateString() },
                new string[] { I18n.tr("cpsproi18n_printing_usermeas_header_labels_examiner"), chartsExaminerName },
            };

            foreach (string[] pair in values)
                infoTable.RowGroups[0].Rows.Add((TableRow)GetResource("psXSubjectInfoTableRow", pair[0], pair[1]));

            return infoTable;
        }

        private Table GetChartsSummaryTable()
        {
            return (Table)GetResource("psXChartsSummary",
                new string[] { I18n.tr("cpsproi18n_ossdia__print_total_score"), "+3", I18n.tr("cpsproi18n_nsdia__number_of_observations"), "15", I18n.tr(""), "NDI" }
                );
        }

        /// <summary>
        /// Builds the whole report in a fixed block order, and returns null when no score object
        /// was supplied.
        /// </summary>
        public override FlowDocument GetDocument()
        {
            if (mScore == null)
                return null;

            var document = getDocument();
            document.Blocks.Add((Block)GetResource("psXHeader", I18n.tr(""), I18n.tr("cpsproi18n_nsdia__header_company"), I18n.tr("cpsproi18n_nsdia__header_copyright")));
            document.Blocks.Add((Block)GetResource("psXSectionBreak"));
            document.Blocks.Add(GetSubjectInfoTable());
            document.Blocks.Add((Block)GetResource("psXSectionBreak"));

            // The resource takes five captions followed by the prior, combined truthful and
            // combined deceptive probabilities, each printed with four decimals.
            var ttTotalTable = (Table)GetResource("psXChartsTotalTable", I18n.tr("cpsproi18n_report_prob_total_header_question"), I18n.tr("cpsproi18n_psdia__print_prior_probability"), I18n.tr("cpsproi18n_psdia__print_probability_truthful"), I18n.tr("cpsproi18n_psdia__print_probability_deceptive"), I18n.tr("cpsproi18n_psdia__print_combined"), mScore.PriorProbability.ToString("0.0000"), mScore.CombinedProbabilityTruthful.ToString("0.0000"), mScore.CombinedProbabilityDeceptive.ToString("0.0000"));
            ttTotalTable.Tag = "psXChartsTotalTable";

            // Adds one row per question of the totals chart, showing that question's own prior,
            // truthful and deceptive probabilities.
            foreach (Question question in mScore.TotalsChart.Questions)
            {
                ttTotalTable.RowGroups[0].Rows.Add((TableRow)GetResource("psXChartsTotalRow", question.Label, question.PriorProbability.ToString("0.0000"), question.ProbabilityTruthful.ToString("0.0000"), question.ProbabilityDeceptive.ToString("0.0000")));
            }
            document.Blocks.Add(ttTotalTable);
            document.Blocks.Add((Block)GetResource("psXSectionBreak"));



            Section block = new Section();
            block.Tag = "psXSummaryStatisticsTable";
            block.Blocks.Add((Block)GetResource("psXChartsSummaryHeader",
                new string[] { I18n.tr("cpsproi18n_psdia__print_summary_statistics") }));
            Table table = (Table)GetResource("psXSummaryStatisticsTable",
                new string[] { I18n.tr(""), I18n.tr("cpsproi18n_psdia__print_mean_score") });

            // The first rows give the number of selected charts and the control-question count of
            // the totals chart.
            table.RowGroups[0].Rows.Add((TableRow)GetResource("psXSummaryStatisticsRow",
                new object[] { I18n.tr(""), mScore.SelectedChartsCount, "" }));
            table.RowGroups[0].Rows.Add((TableRow)GetResource("psXSummaryStatisticsHeaderRow",
                new object[] { I18n.tr("cpsproi18n_psdia__print_control_questions"), mScore.TotalsChart.ControlQuestionsCount, "" }));

            // Channels here are selected by signal type alone, so one type can match several
            // channels of the totals chart. The per-chart table, by contrast, also names an area
            // or method.
            Enum[][] kinds = new Enum[][]{  new Enum[] { SignalDescriptor.DescriptorType.Respiration },
                                            new Enum[] { SignalDescriptor.DescriptorType.Electrodermal },
                                            new Enum[] { SignalDescriptor.DescriptorType.Cardiovascular } };
            foreach (Enum[] kind in kinds)
            {
                Channel[] channels = mScore.TotalsChart.GetChannels(kind);
                int nControlQuestionsCount = 0;

                // The count shown is the largest control-question count among that type's
                // channels, while the mean z-score comes from the first channel only. A type with
                // no channels produces no row.
                foreach(var channel in channels)
                    nControlQuestionsCount = Math.Max(nControlQuestionsCount, channel.ControlQuestionsCount);

                if (channels.Length > 0)
                {
                    table.RowGroups[0].Rows.Add((TableRow)GetResource("psXSummaryStatisticsContentRow",
                        new object[] { kind[0].ToString(), nControlQuestionsCount, channels[0].ControlMeanZScore.ToString("0.0000") }));
                }
            }
            // Counts relevant questions only, because RelevantMeanZScores is indexed by
            // relevant-question ordinal, not by position. For example, questions ordered other,
            // relevant, other, relevant read entries 0 and 1. Each channel's list must hold one
            // entry per relevant question.
            int index = 0;

            foreach (Question question in mScore.TotalsChart.Questions)
            {
                if (question.Type == QuestionType.Relevant)
                {
                    table.RowGroups[0].Rows.Add((TableRow)GetResource("psXSummaryStatisticsHeaderRow",
                        new string[] { I18n.tr("cpsproi18n_psdia__print_relevant_question", new string[] { question.Label }), "", "" }));
                    foreach (Enum[] kind in kinds)
                    {
                        Channel[] channels = mScore.TotalsChart.GetChannels(kind);
                        if (channels.Length > 0)
                        {
                            table.RowGroups[0].Rows.Add((TableRow)GetResource("psXSummaryStatisticsContentRow",
                                new object[] { kind[0].ToString(), channels[0].RelevantMeanZScores[index].Count, channels[0].RelevantMeanZScores[index].Value.ToString("0.0000") }));
                        }
                    }
                    index++;
                }
            }

            block.Blocks.Add(table);
            document.Blocks.Add(block);
            document.Blocks.Add((Block)GetResource("psXSectionBreak"));


            // Adds one row per signal type that has channels, showing the first channel's mean
            // z-score difference.
            Table ttVariableTable = (Table)GetResource("psXVariableStatisticsTable", I18n.tr("cpsproi18n_psdia__print_variable"), I18n.tr(""));
            ttVariableTable.Tag = "Variable Table";
            foreach (Enum[] kind in kinds)
            {
                Channel[] channels = mScore.TotalsChart.GetChannels(kind);
                if (channels.Length > 0)
                {
                    ttVariableTable.RowGroups[0].Rows.Add((TableRow)GetResource("psXVariableStatisticsRow",
                        new string[] { kind[0].ToString(), channels[0].MeanZScoreDiff.ToString("0.0000") }));
                }
            }
            document.Blocks.Add(ttVariableTable);
            document.Blocks.Add((Block)GetResource("psXSectionBreak"));

            // Each selected chart gets its own raw-score table, followed by a section break.
            foreach (Chart chart in mScore.SelectedCharts)
            {
                document.Blocks.Add(GetChartTable(chart));
                document.Blocks.Add((Block)GetResource("psXSectionBreak"));
            }

            return document;
        }
    }

}
