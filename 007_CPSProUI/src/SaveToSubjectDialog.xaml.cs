/*
 * Lets the user pick a subject to receive a question list, and exposes the choice through
 * SelectedSubject. Choosing a subject in the subject list control stores it, raises CompleteAccept
 * and closes the dialog. The Accept and Cancel buttons raise their events and close it without
 * changing SelectedSubject. Both events bubble, so an enclosing element can read SelectedSubject
 * when acceptance arrives.
 */
using CPSProUI.i18n;
using CPSProUI.QuestionEditor.Model;
using System.Windows;
using System.Windows.Controls;
using CPSProUI.Providers;
using CPSProUI.DialogControls;

namespace CPSProUI
{
    /// <summary>
    /// Dialog for selecting a subject to save question lists to.
    /// </summary>
    public partial class SaveToSubjectDialog : UserControl, INavigationDialog
    {
        private QuestionListProvider _questions;

        /// <summary>
        /// Private, so every instance is built through the public constructor, which chains here to
        /// load the XAML before storing the questions.
        /// </summary>
        private SaveToSubjectDialog()
        {
            InitializeComponent();
        }

        public SaveToSubjectDialog(QuestionListProvider questions) : this()
        {
            // A null argument falls back to the active question list of the current UI context.
            _questions = questions;
            if (_questions == null)
            {
                _questions = UIContext.CurrentContext.ActiveQuestions;
            }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        /// <summary>
        /// The default title is translated once, when the class's static fields are initialized,
        /// and is shared by every instance.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(SaveToSubjectDialog), new FrameworkPropertyMetadata(I18n.tr("cpsproi18n_questioneditor__save_question_list"),
                FrameworkPropertyMetadataOptions.None));

        public event RoutedEventHandler CompleteAccept
        {
            add
            {
                this.AddHandler(CompleteAcceptEvent, value);
            }
            remove
            {
                this.RemoveHandler(CompleteAcceptEvent, value);
            }
        }

        public static readonly RoutedEvent CompleteAcceptEvent =
            EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SaveToSubjectDialog));

        private void RaiseCompleteAcceptEvent()
        {
            var e = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(e);
        }

        public event RoutedEventHandler CompleteCancel
        {
            add
            {
                this.AddHandler(CompleteCancelEvent, value);
            }
            remove
            {
                this.RemoveHandler(CompleteCancelEvent, value);
            }
        }

        public static readonly RoutedEvent CompleteCancelEvent =
            EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SaveToSubjectDialog));

        private void RaiseCompleteCancelEvent()
        {
            var e = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(e);
        }

        /// <summary>
        /// If no subject was chosen, SelectedSubject is still its null default when CompleteAccept
        /// is raised.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteAcceptEvent();
            NavigationManager.Navigate();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
            NavigationManager.Navigate();
        }

        private void SubjectListControl_SubjectSelected(object sender, PassThroughEventArgs e)
        {
            // The choice is stored before CompleteAccept is raised, so accept handlers can read
            // it. A pass-through value that is not a SubjectProvider makes this cast throw.
            SelectedSubject = (SubjectProvider)e.PassThroughValue;

            RaiseCompleteAcceptEvent();
            NavigationManager.Navigate();
        }

        public SubjectProvider SelectedSubject
        {
            get { return (SubjectProvider)GetValue(SelectedSubjectProperty); }
            set { SetValue(SelectedSubjectProperty, value); }
        }
        /// <summary>
        /// Defaults to null until a subject is chosen in the list.
        /// </summary>
        public static readonly DependencyProperty SelectedSubjectProperty =
            DependencyProperty.Register("SelectedSubject", typeof(SubjectProvider), typeof(SaveToSubjectDialog), new UIPropertyMetadata(null));

        public void Destroy()
        {
        }
    }
}
