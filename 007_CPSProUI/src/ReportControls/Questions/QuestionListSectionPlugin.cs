/*
 * Provides a report section that lets the user tick question list files of the active subject and
 * writes their questions into the report document. The constructor loads every .ques file from the
 * subject's questionlists folder into QuestionLists. It then subscribes to each item's
 * PropertyChanged and to later collection changes, so selection changes rerun DetermineValidity,
 * which updates the warning panel and IsValid. GenerateContent loads each selected file, filters
 * its first sequence by question type and inserts one paragraph per question at the field's
 * position.
 */
using System.Collections.Generic;
using System.IO;
using System.Collections.ObjectModel;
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
    [ReportSection("Questions", "QuestionList", OrderIndex = 31, IconSource = "QuestionList")]
    public sealed partial class QuestionListSectionPlugin : ReportSectionPluginBase
    {

        /// <summary>
        /// Kept in one field so that the same delegate instance can be attached to and detached
        /// from each list item.
        /// </summary>
        private readonly PropertyChangedEventHandler _selectableItemPropertyChangedEventHandler;

        public QuestionListSectionPlugin()
        {

            this.QuestionLists = new ObservableCollection<SelectableItem<FileInfo>>();
            // Loading happens before the CollectionChanged subscription, so the items added here
            // get their PropertyChanged handler from the loop below rather than from
            // QuestionLists_CollectionChanged.
            this.LoadQuestionListsForActiveSubject();

            InitializeComponent();
            this.HasOptions = true;

            this.SetTitle(I18n.tr("cpsproi18n_reporting_queslistsection_title"));
            this.SetShortTitle(I18n.tr("cpsproi18n_reporting_queslistsection_title_short"));

            // Create our event handlers

            this._selectableItemPropertyChangedEventHandler = new PropertyChangedEventHandler(this.SelectableItem_PropertyChanged);

            // Hook into the available Question Lists
            this.QuestionLists.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(this.QuestionLists_CollectionChanged);

            for (int i = 0; i < this.QuestionLists.Count; i++)
            {
                // Hook into each of the question lists
                this.QuestionLists[i].PropertyChanged += this._selectableItemPropertyChangedEventHandler;
            }

            // Runs once after the wiring so that the warning panel and IsValid match the loaded
            // lists' initial selection.
            this.DetermineValidity();
        }

        private void LoadQuestionListsForActiveSubject()
        {

            // SubjectInfo.Subject must already be available when this constructor runs; the folder
            // name is appended with a backslash separator.
            string dirQues = this.SubjectInfo.Subject.GetSubjectDirectory() + "\\questionlists";

            // A missing folder leaves QuestionLists empty, so DetermineValidity shows the warning.
            if (System.IO.Directory.Exists(dirQues))
            {

                System.IO.DirectoryInfo quesInfos = new System.IO.DirectoryInfo(dirQues);
                List<System.IO.FileInfo> fileInfos = new List<System.IO.FileInfo>();

                fileInfos.AddRange(quesInfos.GetFiles("*.ques"));

                if ((fileInfos != null) && (fileInfos.Count > 0))
                {
                    for (int i = 0; i < fileInfos.Count; i++)
                    {

                        FileInfo sFile = fileInfos[i];

                        this.QuestionLists.Add(
                            new SelectableItem<FileInfo>(sFile));

                    }
                }

            }

        }


        public ObservableCollection<SelectableItem<FileInfo>> QuestionLists { get; private set; }

        private void DetermineValidity()
        {

            bool hasSelection = false;
            for (int i = 0; i < this.QuestionLists.Count; i++)
            {
                if (this.QuestionLists[i].IsSelected)
                {
                    hasSelection = true;
                    break;
                }
            }

            if (!hasSelection)
            {
                this.warningPanel.Visibility = Visibility.Visible;
            }
            else
            {
                this.warningPanel.Visibility = Visibility.Hidden;
            }

            // The section is valid when at least one list is selected or the allow-none box is
            // checked; reading IsChecked.Value requires the box to be checked or unchecked, not
            // indeterminate.
            this.IsValid = (hasSelection || this.chkAllowNoQuestionLists.IsChecked.Value);

        }

        private void SelectableItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Compares by reference against the shared event-args instance, so only IsSelected
            // notifications raised with that exact object trigger revalidation.
            if (e == SelectableItem<FileInfo>.IsSelectedPropertyChangedEventArgs)
            {
                this.DetermineValidity();
            }
        }

        /// <summary>
        /// Keeps subscriptions in step with the collection: removed items are detached and added
        /// items attached, so a removed item no longer revalidates this section.
        /// </summary>
        private void QuestionLists_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {

            // Must be an add or a delete since we don't support replace or clear
            if (e.OldItems != null)
            {
                foreach (SelectableItem<FileInfo> item in e.OldItems)
                {
                    item.PropertyChanged -= this._selectableItemPropertyChangedEventHandler;
                }
            }

            if (e.NewItems != null)
            {
                foreach (SelectableItem<FileInfo> item in e.NewItems)
                {
                    item.PropertyChanged += this._selectableItemPropertyChangedEventHandler;
                }
            }

        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {

            for (int i = 0; i < this.QuestionLists.Count; i++)
            {
                this.QuestionLists[i].IsSelected = true;
            }
            // Set after the loop so it has the last word: it is true only when at least one list
            // exists, regardless of the allow-none box.
            this.IsValid = (this.QuestionLists.Count > 0);

        }

        private void btnSelectNone_Click(object sender, RoutedEventArgs e)
        {

            for (int i = 0; i < this.QuestionLists.Count; i++)
            {
                this.QuestionLists[i].IsSelected = false;
            }
            // With everything cleared, validity rests on the allow-none box alone.
            this.IsValid = this.chkAllowNoQuestionLists.IsChecked.Value;

        }

        private void chkAllowNoQuestionLists_CheckToggled(object sender, RoutedEventArgs e)
        {
            this.DetermineValidity();
        }


        public override object GenerateContent(OpenOfficeContext ooContext, XTextField field)
        {

            // The cursor is placed at the end of the field's anchor and the anchor text is then
            // cleared, so all generated paragraphs are inserted where the field stood.
            XTextCursor txtCrs = field.getAnchor().getText().createTextCursor();
            XText txt = field.getAnchor().getText();

            txtCrs.gotoRange(field.getAnchor().getEnd(), false);
            field.getAnchor().setString("");
            // The relevant-only box is read once up front; the include-answers box is read again
            // for every question.
            var onlyRelevantQuestions = this.chkOnlyRelevantQuestions.IsChecked.Value;

            var questions = new List<QuestionEditor.Model.Question>();
            foreach (var questionList in this.QuestionLists)
            {
                if (questionList.IsSelected == false)
                {
                    continue;
                }

                var quesList = QuestionEditor.Model.QuestionListProvider.Load(questionList.Item.FullName, false);
                // Unselected lists, files for which Load returns null and lists with no sequences
                // are skipped and write nothing.
                if (quesList == null || quesList.Sequences.Count == 0)
                {
                    continue;
                }

                // Only the first sequence's questions are reported, and questions is cleared so
                // each file's output is filtered afresh.
                var quesByInclusion = quesList.GetSequenceQuestions(0);
                questions.Clear();

                for (int j = 0; j < quesByInclusion.Count; j++)
                {
                    // Types are compared against the Name strings of the question types. Relevant
                    // and sacrifice-relevant questions are always kept, and any other type is kept
                    // only when the relevant-only box is unchecked. For example, a list with two
                    // relevant and three other questions yields 2 or 5 questions.
                    if ((quesByInclusion[j].Type == CPSPro.QuestionType.Relevant.Name) ||
                        (quesByInclusion[j].Type == CPSPro.QuestionType.SacrificeRelevant.Name))
                    {
                        questions.Add(quesByInclusion[j]);
                    }
                    else if (onlyRelevantQuestions == false)
                    {
                        questions.Add(quesByInclusion[j]);
                    }
                }

                // Starts each list on a fresh paragraph if the cursor sits mid-paragraph; the cast
                // assumes the text cursor also supports XParagraphCursor.
                if ((txtCrs as XParagraphCursor).isStartOfParagraph() == false)
                {
                    txt.insertControlCharacter(txtCrs, ControlCharacter.PARAGRAPH_BREAK, false);
                }

                if (questions.Count > 0)
                {
                    for (int i = 0; i < questions.Count; i++)
                    {
                        OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, true);
                        // Each question is one paragraph: the label between tab characters with
                        // the formatting flag set to true, then the text with it set to false.
                        txt.insertString(txtCrs, "\t" + questions[i].Label + "\t", false);

                        OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, false);
                        txt.insertString(txtCrs, questions[i].Text, false);

                        txt.insertControlCharacter(txtCrs, ControlCharacter.HARD_SPACE, false);
                        if (this.chkIncludeAnswers.IsChecked.Value)
                        {
                            // Answers are matched by Name string, and anything other than Yes or
                            // No gets the localized none label.
                            if (questions[i].Answer == CPSPro.Answer.Yes.Name)
                            {
                                OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, boldText: false, italicText: true);
                                txt.insertString(txtCrs, string.Format(I18n.tr("cpsproi18n_reporting_queslistsection_answer_label"), I18n.tr("cpsproi18n_questioneditor__yes")), false);
                            }
                            else if (questions[i].Answer == CPSPro.Answer.No.Name)
                            {
                                OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, boldText: false, italicText: true);
                                txt.insertString(txtCrs, string.Format(I18n.tr("cpsproi18n_reporting_queslistsection_answer_label"), I18n.tr("cpsproi18n_questioneditor__no")), false);
                            }
                            else
                            {
                                OpenOfficeContext.ModifyTextCursor(txtCrs, System.Windows.Media.Colors.Black, boldText: false, italicText: true);
                                txt.insertString(txtCrs, string.Format(I18n.tr("cpsproi18n_reporting_queslistsection_answer_label"), I18n.tr("cpsproi18n_questioneditor__none")), false);
                            }
                        }
                        txt.insertControlCharacter(txtCrs, ControlCharacter.PARAGRAPH_BREAK, false);
                    }
                }
                else
                {

                    OpenOfficeContext.ModifyTextCursorAlignment(txtCrs, ParagraphAdjust.CENTER);
                    // When no question survives the filter, a centered message tells apart a list
                    // whose questions were all filtered out from a list whose first sequence is
                    // empty.
                    if (quesByInclusion.Count > 0)
                    {
                        txt.insertString(txtCrs, I18n.tr("cpsproi18n_reporting_queslistsection_no_relevant_questions"), false);
                    }
                    else
                    {
                        txt.insertString(txtCrs, I18n.tr("cpsproi18n_reporting_queslistsection_question_list_empty"), false);
                    }
                    txt.insertControlCharacter(txtCrs, ControlCharacter.PARAGRAPH_BREAK, false);

                }

            }

            return null;
        }

    }

}
