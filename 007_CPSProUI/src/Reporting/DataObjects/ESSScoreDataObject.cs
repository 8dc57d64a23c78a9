/*
 * Builds a printable FlowDocument for an ESS score: a header, a subject information table, a
 * cut-off and decision summary, one table per selected chart and, when spot scores exist, a spot
 * score table. Each table starts from a named template fetched through GetResource and is filled
 * by inserting rows, columns and cells at positions relative to the template's first and last rows
 * and cells. The score is either passed to the constructor or created empty in GetDocument.
 * GetDocument therefore has to run before the private table builders, since they all read mScore.
 */
namespace CPSProUI.Reporting.DataObjects
{
    using CPSProUI.Providers;
    using Prinonia.Polygraph.Analysis;
    using Prinonia.Polygraph.Analysis.IO.EssScore;
    using System.Windows.Documents;
    using CPSProUI.i18n;
    using System.Linq;
    using System;
    using System.Collections.Generic;

    public class ESSScoreDataObject : BaseScoringDataObject
    {
        /// <summary>
        /// Supplies the subject ID, display name, charts and Subject object for the report.
        /// </summary>
        private SubjectProvider mSubjectProvider;

        private string mArg;

        /// <summary>
        /// Score being printed; it stays null after the string constructor until GetDocument
        /// creates an empty one.
        /// </summary>
        private EssScore mScore;

        /// <summary>
        /// Maps the three known decision codes to localized text; any other value, null included,
        /// is returned unchanged.
        /// </summary>
        private string TranslateESSDecision(string decision) {
            switch (decision) {
                case "NDI/NSR": return I18n.tr("cpsproi18n_essdia__print_decision_ndi");
                case "DI/SR": return I18n.tr("cpsproi18n_essdia__print_decision_di");
                case "NO": return I18n.tr("cpsproi18n_essdia__print_decision_no");
                default: return decision;
            }
        }

        /// <summary>
        /// Leaves mScore null, so GetDocument will build an empty score for the subject.
        /// </summary>
        public ESSScoreDataObject(SubjectProvider subjectProvider, string arg) :
            base("Reporting\\ESSStyles.xaml")
        {
            this.mSubjectProvider = subjectProvider;
            this.mArg = arg;
        }

        public ESSScoreDataObject(SubjectProvider subjectProvider, EssScore essscore) :
            base("Reporting\\ESSStyles.xaml")
        {
            this.mSubjectProvider = subjectProvider;
            this.mScore = essscore;
        }

        /// <summary>
        /// Always true, so a report is produced even when the score holds no charts.
        /// </summary>
        public override bool HasData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds one chart's table. The header row gets one label per scorable question, and each
        /// of the three channel rows gets a value per question. The footer carries the subtotal
        /// under the first question column. Example: with three selected relevant questions the
        /// header reads chart name, L1, L2, L3, then the template's last cell. Each channel row
        /// reads label, three values, then an empty cell, and the footer gets the subtotal, then
        /// two empty cells, before its last cell.
        /// </summary>
        private Table GetChartTable(Chart chart)
        {
            Table chartTable = (Table)GetResource("essXChartTable", new object[1]
            {
                ""
            });
            chartTable.Tag = "ChartTable - " + mScore.GetChartName(chart);
            List<Question> scorableAbsoluteQuestions = new List<Question>();
            foreach (Question question in chart.Questions)
            {
                // Only selected questions of type Relevant or Unknown get a column; the list keeps
                // chart order and drives every later row.
                if (question.Type == CPSCore.CPS.QuestionType.Relevant || question.Type == CPSCore.CPS.QuestionType.Unknown)
                {
                    if (question.Selected)
                    {
                        scorableAbsoluteQuestions.Add(question);
                        chartTable.Columns.Insert(1, (TableColumn)GetResource("essXChartTableColumn", new object[0] { }));
                        int num2 = chartTable.RowGroups[0].Rows[0].Cells.Count;
                        // Inserting before the header row's last cell keeps the labels in chart
                        // order and leaves the template's trailing cell at the end.
                        chartTable.RowGroups[0].Rows[0].Cells.Insert(num2 - 1, (TableCell)GetResource("essXChartHeaderCellNumeric", new object[1] { question.EssValue.QuestionLabel }));
                    }
                }
            }
            // Added after the loop at index 0, so the chart name heads the label column.
            chartTable.RowGroups[0].Rows[0].Cells.Insert(0, (TableCell)GetResource("essXChartHeaderCell", new object[1] { mScore.GetChartName(chart, I18n.tr("cpsproi18n_universal__chart_space")) }));
            foreach (string label in new string[3]
            {
                "Respiration",
                "Electrodermal",
                "Cardiovascular"
            })
            {
                // The English name selects the values below, while the translated text is what is
                // printed.
                string text = label;
                switch (label)
                {
                    case "Respiration":
                        text = I18n.tr("cpsproi18n_essdia__print_respiration");
                        break;
                    case "Electrodermal":
                        text = I18n.tr("cpsproi18n_essdia__print_electrodermal");
                        break;
                    case "Cardiovascular":
                        text = I18n.tr("cpsproi18n_essdia__print_cardiovascular");
                        break;
                }
                TableRow tableRow = (TableRow)GetResource("essXChartTableRow", new object[0] { });
                tableRow.Cells.Add((TableCell)GetResource("essXChartCellLabel", new object[1] { text }));
                switch (label)
                {
                    case "Respiration":
                        foreach (Question item in scorableAbsoluteQuestions)
                        {
                            // A failure reading one question's respiration value is written to the
                            // console, and that value's cell is left out of the row.
                            try
                            {
                                tableRow.Cells.Add((TableCell)GetResource("essXChartCellNumeric", new object[1] { item.EssValue.Respiration.ToString() }));
                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                            }
                        }
                        break;
                    case "Electrodermal":
                        foreach (Question item2 in scorableAbsoluteQuestions)
                        {
                            tableRow.Cells.Add((TableCell)GetResource("essXChartCellNumeric", new object[1] { item2.EssValue.Eda.ToString() }));
                        }
                        break;
                    case "Cardiovascular":
                        foreach (Question item3 in scorableAbsoluteQuestions)
                        {
                            tableRow.Cells.Add((TableCell)GetResource("essXChartCellNumeric", new object[1] { item3.EssValue.Cardio.ToString() }));
                        }
                        break;
                }
                // The empty trailing cell lines the row up with the header's trailing cell.
                tableRow.Cells.Add((TableCell)GetResource("essXChartCell", new object[1] { string.Empty }));
                // Inserting before the last row keeps the template's footer row at the bottom.
                chartTable.RowGroups[0].Rows.Insert(chartTable.RowGroups[0].Rows.Count - 1, tableRow);
            }
            // Only the first question column gets the subtotal text; the rest get empty cells, so
            // the footer spans as many cells as the header. With no scorable questions, no
            // subtotal is shown.
            bool flag = true;
            foreach (Question item4 in scorableAbsoluteQuestions)
            {
                if (flag)
                {
                    int essChartSubtotal = chart.EssChartSubtotal;
                    string value3 = $"{I18n.tr("cpsproi18n_essdia__print_sub_total")}{essChartSubtotal}";
                    chartTable.RowGroups[0].Rows[chartTable.RowGroups[0].Rows.Count - 1].Cells.Insert(chartTable.RowGroups[0].Rows[chartTable.RowGroups[0].Rows.Count - 1].Cells.Count - 1, (TableCell)GetResource("essXChartFooterCellNumeric", new object[1] { value3 }));
                    flag = false;
                }
                else
                {
                    string value4 = string.Format("{0}", "");
                    chartTable.RowGroups[0].Rows[chartTable.RowGroups[0].Rows.Count - 1].Cells.Insert(chartTable.RowGroups[0].Rows[chartTable.RowGroups[0].Rows.Count - 1].Cells.Count - 1, (TableCell)GetResource("essXChartFooterCellNumeric", new object[1] { value4 }));
                }
            }
            return chartTable;
        }

        /// <summary>
        /// Builds six label and value rows. The exam date is the earliest ExamStart among the
        /// subject's charts. With no charts it stays DateTime.MaxValue, and the examiner stays
        /// empty.
        /// </summary>
        private Table GetSubjectInfoTable()
        {
            IEnumerable<CPSCore.CPS.Chart> charts = mSubjectProvider.Charts;
            DateTime dateTime = DateTime.MaxValue;
            string text = string.Empty;
            foreach (CPSCore.CPS.Chart item in charts)
            {
                if (item.ExamStart < dateTime)
                    dateTime = item.ExamStart;
                // This ends up holding the last chart's examiner name, except that a name
                // differing only in case keeps the spelling seen earlier.
                if (string.Compare(text, item.ExaminerName, ignoreCase: true) != 0)
                    text = item.ExaminerName;
            }
            Table subjectInfoTable = (Table)GetResource("essXSubjectInfoTable", new object[0] { });
            string[][] text2 = new string[6][]
            {
                new string[2]
                {
                    I18n.tr("cpsproi18n_printing_ess_header_labels_title"),
                    mScore.FileNameWithoutExtension
                },
                new string[2]
                {
                    I18n.tr("cpsproi18n_printing_ess_header_labels_subjectid"),
                    mSubjectProvider.ID
                },
                new string[2]
                {
                    I18n.tr("cpsproi18n_printing_usermeas_header_labels_date_of_exam"),
                    dateTime.ToShortDateString()
                },
                new string[2]
                {
                    I18n.tr("cpsproi18n_printing_ess_header_labels_subject"),
                    mSubjectProvider.FullNameOrIDBasedOnConfig
                },
                new string[2]
                {
                    I18n.tr("cpsproi18n_nsdia__date_of_analysis"),
                    mScore.Created.ToShortDateString()
                },
                new string[2]
                {
                    I18n.tr("cpsproi18n_printing_usermeas_header_labels_examiner"),
                    text
                }
            };
            // Each pair fills one row from the template, with the label first and the value
            // second.
            foreach (string[] text3 in text2)
            {
                subjectInfoTable.RowGroups[0].Rows.Add((TableRow)GetResource("essXSubjectInfoTableRow", new object[2]
                {
                    text3[0],
                    text3[1]
                }));
            }
            subjectInfoTable.Tag = "SubjectInfoTable";
            return subjectInfoTable;
        }

        private Table GetChartsSummaryTable()
        {
            // The cut-offs are joined as "upper,lower", so an upper of 3 and a lower of -3 print
            // as "3,-3".
            Table result = (Table)GetResource("essXChartsSummary", new object[3]
            {
                I18n.tr("cpsproi18n_essdia__print_cut_off_scores"),
                $"{mScore.UpperCutoffScore},{mScore.LowerCutoffScore}",
                TranslateESSDecision(mScore.Decision)
            });
            result.Tag = "essXChartsSummary";
            return result;
        }

        /// <summary>
        /// Builds a two-column list with a title row followed by one row per spot, each showing the
        /// spot label and the total of its scores.
        /// </summary>
        private Table GetSpotScoresTable()
        {
            Table spotsScoreTable = (Table)GetResource("essXSpotsTable", new object[1]
            {
                ""
            });
            spotsScoreTable.Tag = "Spots Table";
            int num = 0;
            spotsScoreTable.Columns.Insert(num, (TableColumn)GetResource("essXChartTableColumn", new object[1]
            {
                ""
            }));
            num++;
            TableRow element = (TableRow)GetResource("essXChartTableRow", new object[0] { });
            element.Cells.Add((TableCell)GetResource("essXMeasurementsSectionChartHeaderCell", new object[1]
            {
                I18n.tr("cpsproi18n_essdia__print_header_spot_scores")
            }));
            element.Cells.Add((TableCell)GetResource("essXBlankChartCell", new object[1]
            {
                ""
            }));
            // A blank row is placed first, and the title row then goes before the template's last
            // row.
            spotsScoreTable.RowGroups[0].Rows.Insert(0, (TableRow)GetResource("essXChartTableRow", new object[0] { }));
            spotsScoreTable.RowGroups[0].Rows.Insert(spotsScoreTable.RowGroups[0].Rows.Count - 1, element);
            foreach (Prinonia.Polygraph.Analysis.IO.EssScore.EssSpotScoreData.SpotScores spotScoreStore in mScore.SpotScores.SpotScoreStores)
            {
                spotsScoreTable.Columns.Insert(num, (TableColumn)GetResource("essXChartTableColumn", new object[1]
                {
                    ""
                }));
                num++;
                TableRow element2 = (TableRow)GetResource("essXChartTableRow", new object[0] { });
                element2.Cells.Add((TableCell)GetResource("essXChartCellNumeric", new object[1]
                {
                    spotScoreStore.Label
                }));
                element2.Cells.Add((TableCell)GetResource("essXChartCellNumeric", new object[1]
                {
                    spotScoreStore.Scores.Sum().ToString()
                }));
                // Each spot row goes before the last row, so the spots keep the store's order.
                spotsScoreTable.RowGroups[0].Rows.Insert(spotsScoreTable.RowGroups[0].Rows.Count - 1, element2);
            }
            return spotsScoreTable;
        }

        public override FlowDocument GetDocument()
        {
            if (mScore == null)
            {
                // With no score given, an empty CPSpro2010 scoresheet for the subject yields an
                // empty ESS score, so the tables below still have a score to read.
                Scoresheet scoresheet = ScoringManager.Manager.CreateEmptyScoresheet(Prinonia.Core.IO.SerializerKind.CPSpro2010, mSubjectProvider.Subject);
                mScore = ScoringManager.Manager.CreateEssScore(Prinonia.Core.IO.SerializerKind.CPSpro2010, scoresheet);
            }
            FlowDocument document = getDocument();
            document.Blocks.Add((Block)GetResource("essXHeader", new object[3]
            {
                I18n.tr("cpsproi18n_essdia__print_header_name"),
                I18n.tr("cpsproi18n_nsdia__header_company"),
                I18n.tr("cpsproi18n_nsdia__header_copyright")
            }));
            document.Blocks.Add((Block)GetResource("essXSectionBreak", new object[0] { }));
            document.Blocks.Add(GetSubjectInfoTable());
            document.Blocks.Add((Block)GetResource("essXSectionBreak", new object[0] { }));
            document.Blocks.Add(GetChartsSummaryTable());
            document.Blocks.Add((Block)GetResource("essXSectionBreak", new object[0] { }));
            // Chart tables follow the summary without section breaks between them.
            foreach (Chart selectedChart in mScore.SelectedCharts)
            {
                document.Blocks.Add(GetChartTable(selectedChart));
            }
            // The spot score section, with its break, is added only when the score carries spot
            // data.
            if (mScore.SpotScores != null)
            {
                document.Blocks.Add((Block)GetResource("essXSectionBreak", new object[0] { }));
                document.Blocks.Add(GetSpotScoresTable());
            }
            return document;
        }
    }
}
