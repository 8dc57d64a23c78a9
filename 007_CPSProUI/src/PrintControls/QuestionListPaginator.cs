/*
 * Builds a printable question list report as a FlowDocument. It has a header, optional subject
 * details and one table for each printed sequence of each given question list. Every block is
 * copied from a named template in QuestionListPrintStyles.xaml by saving it to XAML text,
 * replacing %n% placeholders with escaped values and loading the text back. Question text is then
 * put into the copy's rich text box. GenerateReport loads the style resources first, and every
 * template lookup depends on them.
 */
using System;
using System.Collections.Generic;
using System.Printing;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Markup;

using NLog;

using CPSProUI;
using CPSProUI.QuestionEditor.Model;
using CPSProUI.Providers;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Produces a FlowDocument through GetDocument; it has no paginator members of its own.
    /// </summary>
    public class QuestionListPaginator
    {

        /// <summary>
        /// Question list entries to print; when this is null or empty, the report holds only the
        /// header and subject details.
        /// </summary>
        private List<GeneralListingItem> m_QLFiles;
        /// <summary>
        /// Full page size; the margins are subtracted from it to get the document page size and the
        /// table width.
        /// </summary>
        protected Size m_PrintableArea;
        protected Thickness m_Margins = new Thickness(0);

        /// <summary>
        /// Holder for the style dictionary, set in GenerateReport; GetResource and the RTF helpers
        /// find their templates through it, so it must be set before they are called.
        /// </summary>
        protected FrameworkContentElement _resources;
        
        /// <summary>
        /// Counter appended to each copied rich text box name, so copies of one template get
        /// distinct names such as theRichTextBox0 and theRichTextBox1.
        /// </summary>
        protected int rtfnameindex = 0;
        /// <summary>
        /// When true, only sequence 0 of each list is printed.
        /// </summary>
        protected bool _onlyFirstSequence;

        private readonly TypeProvider _answerTypesProvider;
        private readonly TypeProvider _questionTypesProvider;

        /// <summary>
        /// Fills both type providers, which turn question and answer type names into localized
        /// labels for the table rows; the other constructor chains here, so they are filled there
        /// too.
        /// </summary>
        public QuestionListPaginator()
        {
            _answerTypesProvider = new AnswerTypesProvider();
            _answerTypesProvider.FillTypes();
            _questionTypesProvider = new QuestionTypesProvider();
            _questionTypesProvider.FillTypes();
        }

        public QuestionListPaginator( List<GeneralListingItem> QLFiles, Size printableArea, Thickness margins, bool onlyFirstSequence)
            :this()
        {
            m_QLFiles = QLFiles;
            m_PrintableArea = printableArea;
            m_Margins = margins;
            _onlyFirstSequence = onlyFirstSequence;
        }

        /// <summary>
        /// Returns a fresh copy of the named template with its placeholders filled: the resource is
        /// saved as XAML, each %n% marker is replaced by argument n, and the text is loaded back as
        /// new objects, leaving the shared resource untouched.
        /// </summary>
        protected FrameworkContentElement GetResource(string key, params object[] p)
        {
            System.Windows.FrameworkContentElement old = (System.Windows.FrameworkContentElement)_resources.FindResource(key);

            System.Windows.FrameworkContentElement elem = old;

            using (MemoryStream ms = new MemoryStream())
            {
                XamlWriter.Save(old, ms);
                ms.Flush();
                ms.SetLength(ms.Position);
                ms.Seek(0, SeekOrigin.Begin);
                // Only the written bytes are decoded, because GetBuffer can return an array longer
                // than the stream's length.
                string replacedContents = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);
                if (p != null)
                {
                    // Replace <!-- %number% --> with xml-escaped values
                    System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"<!-- %(\d+)% -->", System.Text.RegularExpressions.RegexOptions.Compiled);
                    replacedContents = r.Replace(replacedContents, (match) =>
                    {
                        int index = 0;
                        if (int.TryParse(match.Groups[1].Value, out index))
                        {
                            // An index past the arguments or a null argument gives an empty
                            // string: with p = {1, "Intro"}, %1% becomes Intro and %2% disappears;
                            // a call with no extra arguments passes an empty array, so every
                            // marker vanishes.
                            if (index >= p.Length || p[index] == null)
                                return string.Empty;
                            // Escaping keeps characters such as < and & from breaking the XAML
                            // when it is parsed again.
                            return System.Security.SecurityElement.Escape((p[index].ToString()));
                        }
                        return string.Empty;
                    });

                    // Replace %number% with xml-escaped values
                    System.Text.RegularExpressions.Regex r2 = new System.Text.RegularExpressions.Regex(@"%(\d+)%", System.Text.RegularExpressions.RegexOptions.Compiled);
                    replacedContents = r2.Replace(replacedContents, (match) =>
                    {
                        int index = 0;
                        // A digit run too large for int fails TryParse and is also replaced with
                        // an empty string.
                        if (int.TryParse(match.Groups[1].Value, out index))
                        {
                            if (index >= p.Length || p[index] == null)
                                return string.Empty;
                            return System.Security.SecurityElement.Escape((p[index].ToString()));
                        }
                        return string.Empty;
                    });
                }
                //Clear
                ms.Seek(0, SeekOrigin.Begin);
                using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
                {
                    sw.Write(replacedContents);
                    sw.Flush();
                    // Truncating drops leftover bytes when the replaced text is shorter than the
                    // original.
                    ms.SetLength(ms.Position);
                    ms.Seek(0, SeekOrigin.Begin);
                    elem = (System.Windows.FrameworkContentElement)XamlReader.Load(ms);
                }
            }
            return elem;
        }

        /// <summary>
        /// Like GetResource without placeholders, but it puts rtfvalue into the copy's
        /// theRichTextBox and gives the box white backgrounds and zero spacing.
        /// </summary>
        private FrameworkContentElement GetRtfResource(string key, string rtfvalue)
        {
            MemoryStream ms = new MemoryStream();
            XamlWriter.Save(_resources.FindResource(key), ms);
            ms.Flush();
            ms.SetLength(ms.Position);
            ms.Seek(0, SeekOrigin.Begin);
            string replacedContents = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);

            // These bytes are written from position 0 over identical content, so the reload yields
            // an unchanged, independent copy of the resource.
            byte[] bb = Encoding.UTF8.GetBytes(replacedContents);
            ms.Write(bb, 0, bb.Length);
            ms.Flush();
            ms.SetLength(ms.Position);
            ms.Seek(0, SeekOrigin.Begin);
            FrameworkContentElement elem = (FrameworkContentElement)XamlReader.Load(ms);

            //Replace the RTF element in here
            BindableRichTextBox rt = elem.FindName("theRichTextBox") as BindableRichTextBox;


            if (rt != null)
            {
                // The RTF is set on the copy only.
                rt.Rtf = rtfvalue;
            }

            var newName = string.Format("{0}{1}", rt.Name, rtfnameindex++);
            rt.Name = newName;

            rt.Document.Background = System.Windows.Media.Brushes.White;
            rt.Document.IsEnabled = true;
            rt.Document.PagePadding = new Thickness(0);
            rt.BorderThickness = new Thickness(0);
            rt.Background = System.Windows.Media.Brushes.White;

            rt.Padding = new Thickness(0);
            rt.Margin = new Thickness(0);
            rt.Document.OverridesDefaultStyle = true;

            ms.Close();
            ms.Dispose();
            return elem;
        }

        /// <summary>
        /// Performs the same copy-and-fill as GetRtfResource on an element already built by
        /// GetResource; transparent backgrounds keep the rich text box from covering the row
        /// background set afterwards.
        /// </summary>
        private FrameworkContentElement ReplaceRtfInResource(FrameworkContentElement element, string rtfvalue)
        {
            MemoryStream ms = new MemoryStream();
            XamlWriter.Save(element, ms);
            ms.Flush();
            ms.SetLength(ms.Position);
            ms.Seek(0, SeekOrigin.Begin);
            string replacedContents = Encoding.UTF8.GetString(ms.GetBuffer(), 0, (int)ms.Length);

            byte[] bb = Encoding.UTF8.GetBytes(replacedContents);
            ms.Write(bb, 0, bb.Length);
            ms.Flush();
            ms.SetLength(ms.Position);
            ms.Seek(0, SeekOrigin.Begin);
            element = (FrameworkContentElement)XamlReader.Load(ms);

            //Replace the RTF element in here
            BindableRichTextBox rt = element.FindName("theRichTextBox") as BindableRichTextBox;


            if (rt != null)
            {
                rt.Rtf = rtfvalue;
            }

            var newName = string.Format("{0}{1}", rt.Name, rtfnameindex++);
            rt.Name = newName;

            rt.Document.Background = System.Windows.Media.Brushes.Transparent;
            rt.Document.IsEnabled = true;
            rt.Document.PagePadding = new Thickness(0);
            rt.BorderThickness = new Thickness(0);
            rt.Background = System.Windows.Media.Brushes.Transparent;

            rt.Padding = new Thickness(0);
            rt.Margin = new Thickness(0);
            rt.Document.OverridesDefaultStyle = true;

            ms.Close();
            ms.Dispose();
            return element;
        }

        private Table GetQuestionListTable(string header, IEnumerable<Question> qc)
        {
            // A null question collection gives no table, which GenerateReport treats as nothing to
            // add.
            if (qc == null) return null;

            // The header text fills the template's placeholder 0.
            Table result = (System.Windows.Documents.Table)GetResource("qlXTable", header);

            // Width left for the columns: the page width minus both margins and a further 10
            // units.
            double avail = m_PrintableArea.Width - m_Margins.Left - m_Margins.Right - 10;

            // The first four columns keep the template width and the fifth takes what remains: for
            // example, avail 710 with 100-wide template columns leaves 710 - 400 = 310 for the
            // last column.
            for (int ci = 0; ci < 5; ci++)
            {
                TableColumn tc = (System.Windows.Documents.TableColumn)GetResource("qlXTableColumn");

                if (ci == 4)
                {
                    tc.Width = new GridLength(avail);
                }
                avail -= tc.Width.Value;

                result.Columns.Add(tc);
            }

            string[] arHeaders = new string[] {
                                            i18n.I18n.tr("cpsproi18n_printing_questionlist_pos_label"), 
                                            i18n.I18n.tr("cpsproi18n_printing_questionlist_header_label"),
                                            i18n.I18n.tr("cpsproi18n_printing_questionlist_type_label"),
                                            i18n.I18n.tr("cpsproi18n_printing_questionlist_header_answer"),
                                            i18n.I18n.tr("cpsproi18n_printing_questionlist_header_question")
                                        };
            //Add data
            for (int ci = 0; ci < arHeaders.Length; ci++)
            {
                // Header cells go into the second row of the template's first row group, so the
                // template must already have at least two rows there.
                result.RowGroups[0].Rows[1].Cells.Add(((System.Windows.Documents.TableCell)GetResource("qlXHeaderCell", arHeaders[ci])));
            }

            //Add Rows
            int newindex = 1;
            // Rows are numbered from 1; placeholders 0 to 3 receive the position, the label, and
            // the localized question and answer types.
            foreach (Question question in qc)
            {
                TableRow tr = (System.Windows.Documents.TableRow)GetResource("qlXTableRow", newindex, question.Label, _questionTypesProvider.GetI18n(question.Type), _answerTypesProvider.GetI18n(question.Answer));

                // The row is copied once more so its rich text box holds the question's RTF.
                tr = (System.Windows.Documents.TableRow)ReplaceRtfInResource(tr, question.Rtf);

                // Control and relevant questions get a translucent tint (alpha 33 of 255), a
                // different colour for each; other types keep the template background.
                if (CPSCore.CPS.QuestionType.GetByName(question.Type) == CPSCore.CPS.QuestionType.Control)
                {
                    tr.Background = new SolidColorBrush(Color.FromArgb(33, 139, 197, 63));
                }
                else
                if (CPSCore.CPS.QuestionType.GetByName(question.Type) == CPSCore.CPS.QuestionType.Relevant)
                {
                    tr.Background = new SolidColorBrush(Color.FromArgb(33, 236, 28, 36));
                }
                result.RowGroups[0].Rows.Add(tr);
                newindex++;
            }

            return result;
        }

        private Table GetSubjectInfoTable()
        {
            // Without an active subject the report has no subject section.
            if (!UIContext.CurrentContext.HasSubject) return null;

            Table result = (System.Windows.Documents.Table)GetResource("qlXSubjectInfoTable");
            SubjectProvider subj = SubjectProvider.ActiveSubject;
            string subjectId = subj.ID;
            string subjectName = subj.FullName;

            string[][] rows = new string[][] { 
                                                new string[]{ i18n.I18n.tr("cpsproi18n_printing_queslist_title_label"), i18n.I18n.tr("cpsproi18n_printing_queslist_subjectinfo_label") },
                                                new string[]{ i18n.I18n.tr("cpsproi18n_printing_queslist_subjectid_label"), subjectId },
                                                new string[]{ i18n.I18n.tr("cpsproi18n_printing_queslist_subject_label"), subjectName }                                                
                                            };


            foreach (string[] row in rows)
            {
                // Each row fills placeholders 0 and 1; the first row holds two localized labels,
                // and the others hold a label and the subject's ID or name.
                result.RowGroups[0].Rows.Add(((System.Windows.Documents.TableRow)GetResource("qlXSubjectInfoTableRow", row[0], row[1])));
            }

            return result;
        }

        /// <summary>
        /// Lays out the header, a section break, the optional subject table, then one table for
        /// each printed sequence of each list, each followed by its own break.
        /// </summary>
        private FlowDocument GenerateReport()
        {
            _resources = new FrameworkContentElement();
            _resources.Resources.Source = new Uri(@"PrintControls\QuestionListPrintStyles.xaml", UriKind.Relative);

            FlowDocument doc = new FlowDocument();
            doc.FontFamily = new System.Windows.Media.FontFamily("Arial");
            doc.FontSize = 11;
            doc.PagePadding = new Thickness(0);
            // The page size is the printable area minus the margins, with zero padding, so the
            // margins are not applied twice.
            doc.PageWidth = this.m_PrintableArea.Width - m_Margins.Left - m_Margins.Right;
            doc.PageHeight = this.m_PrintableArea.Height - m_Margins.Top - m_Margins.Bottom;
            int sectionIndex = 0;

            //Add a header
            System.Windows.Documents.Block hdr = (System.Windows.Documents.Block)GetResource("qlXHeader", i18n.I18n.tr("cpsproi18n_printing_queslist_report_header"));
            doc.Blocks.Add(hdr);

            Block r = (System.Windows.Documents.Block)GetResource("qlXSectionBreak");
            // Breaks are named sectionBreak0, sectionBreak1 and so on; sectionIndex keeps each
            // name distinct.
            r.Name = "sectionBreak" + sectionIndex.ToString();
            sectionIndex++;
            doc.Blocks.Add(r);

            Table subjectInfo = GetSubjectInfoTable();
            if (subjectInfo != null)
            {
                doc.Blocks.Add(subjectInfo);

                r = (System.Windows.Documents.Block)GetResource("qlXSectionBreak");
                r.Name = "sectionBreak" + sectionIndex.ToString();
                sectionIndex++;
                doc.Blocks.Add(r);
            }

            if (m_QLFiles != null && m_QLFiles.Count > 0)
            {
                foreach (GeneralListingItem gli in m_QLFiles)
                {
                    QuestionListProvider ql = null;
                    // This marker name prints the context's active question list instead of
                    // loading a file.
                    if (gli.FileName == "GLOBAL::ACTIVE_QUESTIONLIST")
                    {
                        ql = UIContext.CurrentContext.ActiveQuestions;
                    }
                    else
                    {
                        ql = QuestionListProvider.Load(gli.FilePath, false);
                    }

                    if (ql != null)
                    {
                        // Math.Min keeps a list with no sequences at zero tables, even in
                        // first-sequence mode.
                        int totalseqs = _onlyFirstSequence ? Math.Min(1, ql.Sequences.Count) : ql.Sequences.Count ;
                        for (int sequence = 0; sequence < totalseqs; sequence++)
                        {
                            IList<Question> q = ql.GetSequenceQuestions(sequence);

                            // The title gets the active-list label or the file name, plus a
                            // 1-based sequence number, so sequence index 0 prints as 1.
                            string question_list_name = string.Format(i18n.I18n.tr("cpsproi18n_printing_ques_seq_title"), gli.IsActive ? i18n.I18n.tr("cpsproi18n_printing_ques_seq_active_list") : gli.FileName, (sequence + 1).ToString());
                            Table t = GetQuestionListTable(question_list_name, q);
                            if (t != null)
                            {
                                doc.Blocks.Add(t);
                                r = (System.Windows.Documents.Block)GetResource("qlXSectionBreak");
                                r.Name = "sectionBreak" + sectionIndex.ToString();
                                sectionIndex++;
                                doc.Blocks.Add(r);
                            }
                        }
                    }
                }
            }
            return doc;
        }

        /// <summary>
        /// Builds a new document on each call, reloading the style resources and restarting section
        /// numbering, while rtfnameindex keeps counting.
        /// </summary>
        public FlowDocument GetDocument()
        {
            return GenerateReport();
        }
    }
}
