/*
 * Produces a printable three-column question table (label, localized type, text) whose source is
 * chosen by the argument string. An argument starting with "chart" in any case takes a bracketed
 * chart index and lists that chart of the subject. Exactly "SubjectList" lists the active
 * question-list file. An argument starting with "Template" in any case lists the named template
 * file from the profile's templates folder. HasData makes the same three-way choice so content can
 * be tested before _getData builds it, and getIndexor extracts the bracketed part for both the
 * index and the template name.
 */
using CPSCore.CPS;
using CPSProUI.Providers;
using CPSProUI.QuestionEditor.Model;
using CPSProUI.i18n;
using Prinonia.Core.IO;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Question = CPSProUI.QuestionEditor.Model.Question;

namespace CPSProUI.Reporting.DataObjects
{
    public class QuestionListDataObject : TabledDataObject
    {
        private Subject mSubject = null;
        private string mArg = null;

        /// <summary>
        /// Filled once in the constructor so that GetI18n can translate question type names in
        /// every branch.
        /// </summary>
        private readonly QuestionTypesProvider m_questionTypesProvider;

        public QuestionListDataObject(Subject subject, string arg)
        {
            mSubject = subject;
            mArg = arg;

            this.m_questionTypesProvider = new QuestionTypesProvider();
            this.m_questionTypesProvider.FillTypes();
        }

        /// <summary>
        /// Returns null whenever the chosen source is missing: an index outside the chart list, a
        /// file that does not exist, or a list that fails to load.
        /// </summary>
        protected override object _getData(string format)
        {
            // Compares only the first five characters, case-insensitively, so "Chart[0]" and
            // "chart[0]" both match. "SubjectList" fails here and falls through to the exact check
            // below.
            if (string.Compare(this.mArg.Substring(0, 5), "chart", true) == 0)
            {
                int index = getIndexor<int>();
                if (index == -1)
                    return null;
                // Charts are read with the CPSpro2010 serializer kind, and the index is zero-based
                // into that list.
                SerializableObjectList<Chart> charts = mSubject.GetObjects<Chart>(SerializerKind.CPSpro2010);

                if ((index < 0) || (index >= charts.Count))
                    return null;

                Chart chart = charts[index];
                Table table = this.GetColumnedTable(3, 50);
                // The last column, which holds the question text, is fixed at 620
                // device-independent pixels.
                table.Columns[table.Columns.Count - 1].Width = new GridLength(620);

                TableRowGroup rowGroup = new TableRowGroup();

                TableRow row = new TableRow();
                // The title shows the index as a one-based two-digit number. For example,
                // "chart[0]" gives "Chart 01" and index 11 gives "Chart 12".
                var Header = GetContentCell(string.Format("Chart {0}", (index + 1).ToString("00")), TextAlignment.Left);
                // Spanning all columns places the title above the three header cells.
                Header.ColumnSpan = table.Columns.Count;
                row.Cells.Add(Header);
                rowGroup.Rows.Add(row);

                row = new TableRow();
                row.Cells.Add(GetHeaderCell(I18n.tr("cpsproi18n_reporting_queslist_header_label")));
                row.Cells.Add(GetHeaderCell(I18n.tr("cpsproi18n_reporting_queslist_type_label")));
                row.Cells.Add(GetHeaderCell(I18n.tr("cpsproi18n_reporting_queslist_text_label")));
                rowGroup.Rows.Add(row);

                foreach (CPSCore.CPS.Question question in chart.Questions)
                {
                    row = new TableRow();
                    row.Cells.Add(GetContentCell(question.Label, TextAlignment.Center));
                    // Chart questions pass their type's Name for translation, whereas the
                    // question-list branches below pass the type value itself.
                    row.Cells.Add(GetContentCell(this.m_questionTypesProvider.GetI18n(question.Type.Name), TextAlignment.Center));
                    row.Cells.Add(GetContentCell(question.Text, TextAlignment.Left));
                    rowGroup.Rows.Add(row);
                }
                table.RowGroups.Add(rowGroup);
                table.CellSpacing = 0;

                table.Columns[table.Columns.Count - 1].Width = new GridLength(620);
                return getDocument(format, table);
            }
            else if (mArg == "SubjectList")
            {
                // Uses the path of the currently active question list. A missing file or a failed
                // load ends at the final return null.
                string file = UIContext.CurrentContext.GetActiveQuestionListPath();
                if (File.Exists(file))
                {
                    QuestionListProvider list = QuestionListProvider.Load(file, false);
                    if (list != null)
                    {
                        Table table = this.GetColumnedTable(3, 50);
                        table.Columns[table.Columns.Count - 1].Width = new GridLength(620);

                        TableRowGroup rowGroup = new TableRowGroup();

                        TableRow row = new TableRow();
                        var title = GetContentCell(I18n.tr("cpsproi18n_reporting_queslist_title"), TextAlignment.Left);
                        title.ColumnSpan = table.Columns.Count;
                        row.Cells.Add(title);
                        rowGroup.Rows.Add(row);

                        row = new TableRow();
                        row.Cells.Add(GetHeaderCell(I18n.tr("cpsproi18n_reporting_queslist_header_label")));
                        row.Cells.Add(GetHeaderCell(I18n.tr("cpsproi18n_reporting_queslist_type_label")));
                        row.Cells.Add(GetHeaderCell(I18n.tr("cpsproi18n_reporting_queslist_text_label")));
                        rowGroup.Rows.Add(row);

                        foreach (Question question in list.Questions)
                        {
                            row = new TableRow();
                            row.Cells.Add(GetContentCell(question.Label, TextAlignment.Center));
                            row.Cells.Add(GetContentCell(this.m_questionTypesProvider.GetI18n(question.Type), TextAlignment.Center));
                            row.Cells.Add(GetContentCell(question.Text, TextAlignment.Left));
                            rowGroup.Rows.Add(row);
                        }
                        table.RowGroups.Add(rowGroup);
                        table.CellSpacing = 0;

                        table.Columns[table.Columns.Count - 1].Width = new GridLength(620);
                        return getDocument(format, table);
                    }
                }
            }
            else if (string.Compare(this.mArg.Substring(0, 8), "Template", true) == 0)
            {
                var templateName = getIndexor<string>();

                // The template file is "<templates folder>\<name>.ques". For example,
                // "Template[Std]" looks for Std.ques in the profile's templates folder.
                string file = string.Format("{0}\\{1}.ques", Global.UserProfileManager.CurrentProfile.Config.GetPath("folders.templates"), templateName);
                if (File.Exists(file))
                {
                    QuestionListProvider list = QuestionListProvider.Load(file, false);
                    if (list != null)
                    {
                        Table table = this.GetColumnedTable(3, 50);
                        table.Columns[table.Columns.Count - 1].Width = new GridLength(620);

                        TableRowGroup rowGroup = new TableRowGroup();

                        TableRow row = new TableRow();
                        var Header = GetContentCell(templateName, TextAlignment.Left);
                        Header.ColumnSpan = table.Columns.Count;
                        row.Cells.Add(Header);
                        rowGroup.Rows.Add(row);

                        row = new TableRow();
                        row.Cells.Add(GetHeaderCell(I18n.tr("cpsproi18n_reporting_queslist_header_label")));
                        row.Cells.Add(GetHeaderCell(I18n.tr("cpsproi18n_reporting_queslist_type_label")));
                        row.Cells.Add(GetHeaderCell(I18n.tr("cpsproi18n_reporting_queslist_text_label")));
                        rowGroup.Rows.Add(row);

                        foreach (Question question in list.Questions)
                        {
                            row = new TableRow();
                            row.Cells.Add(GetContentCell(question.Label, TextAlignment.Center));
                            row.Cells.Add(GetContentCell(this.m_questionTypesProvider.GetI18n(question.Type), TextAlignment.Center));
                            row.Cells.Add(GetContentCell(question.Text, TextAlignment.Left));
                            rowGroup.Rows.Add(row);
                        }
                        table.RowGroups.Add(rowGroup);
                        table.CellSpacing = 0;

                        table.Columns[table.Columns.Count - 1].Width = new GridLength(620);
                        return getDocument(format, table);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Makes the same branch choice as _getData without building anything. For charts it only
        /// checks that the bracketed index lies within the subject's chart count.
        /// </summary>
        public override bool HasData
        {
            get
            {
                if (string.Compare(this.mArg.Substring(0, 5), "chart", true) == 0)
                {
                    int index = getIndexor<int>();
                    int count = mSubject.GetObjects<Chart>(SerializerKind.CPSpro2010).Count();
                    if ((index >= 0) && (index < count))
                        return true;
                    else
                        return false;
                }
                else if (mArg == "SubjectList")
                {
                    return (File.Exists(UIContext.CurrentContext.GetActiveQuestionListPath()));
                }
                else if (string.Compare(this.mArg.Substring(0, 8), "Template", true) == 0)
                {
                    var templateName = getIndexor<string>();
                    string file = string.Format("{0}\\{1}.ques", Global.UserProfileManager.CurrentProfile.Config.GetPath("folders.templates"), templateName);
                    return File.Exists(file);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Converts the text between the first "[" and the "]" to T. For example, "chart[12]" has
        /// "[" at 5 and "]" at 8, giving Substring(6, 2) = "12" and the int 12. Math.Max keeps the
        /// end position no earlier than the start.
        /// </summary>
        private T getIndexor<T>()
        {
            int index1 = this.mArg.IndexOf("[");
            var index2 = Math.Max(index1, this.mArg.IndexOf("]"));

            return (T)Convert.ChangeType(this.mArg.Substring(index1 + 1, index2 - index1 - 1), typeof(T));
        }
    }
}
