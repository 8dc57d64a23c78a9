/*
 * Code-behind for the question editor screen that forwards user actions to a
 * QuestionEditorViewModel. The constructor that takes a view model stores it and makes it the
 * DataContext after InitializeComponent. The parameterless constructor sets neither. The Loaded
 * handler calls the view model's OnViewLoaded, and the template and delete buttons call straight
 * into the view model.
 */
using System.Windows;
using System.Windows.Controls;
using CPSProUI.QuestionEditor.Model;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// QuestionEditorViewModel is what the view is bound to. 
    /// </summary>
    public partial class QuestionEditorView
    {
        public readonly QuestionEditorViewModel VM;

        public QuestionEditorView()
        {
            InitializeComponent();
        }

        public QuestionEditorView(QuestionEditorViewModel vm)
        {
            this.VM = vm;
            InitializeComponent();

            this.DataContext = VM;
        }

        public void Destroy()
        {
        }

        private void QuestionEditorView_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void QuestionEditorView_Loaded(object sender, RoutedEventArgs e)
        {
            VM.OnViewLoaded();
        }

        private void QuestionTab_SelectionChanged(object sender, RoutedEventArgs e)
        {
        }

        private void btnReviewQuestions_Click(object sender, RoutedEventArgs e)
        {
            // Each ?. turns a missing selection, list or collection into a null int?, and null > 0
            // is false, so review opens only when at least one question exists.
            if (VM.SelectedItem?.EditorQuestionList?.Questions?.Count > 0)
            {
                NavigationManager.ShowQuestionReview(new QuestionReviewViewModel(VM.SelectedItem.EditorQuestionList.Questions));
            }
        }

        private void BtnOpenTemplate_OnClick(object sender, RoutedEventArgs e)
        {
            VM.OpenTemplate();
        }

        private void BtnTemplateSaveAs_OnClick(object sender, RoutedEventArgs e)
        {
            VM.SaveTemplate();
        }

        private void BtnDeleteQuestionListPermanently_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing is deleted when no tab is selected.
            var question = VM.SelectedItem;
            if (question != null)
            {
                VM.DeleteTab(question, true);
            }
        }
    }
}
