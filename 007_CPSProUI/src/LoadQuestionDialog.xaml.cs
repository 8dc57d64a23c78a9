/*
 * Offers three choices: load from the current subject, load from a template, or cancel. Each
 * button raises its own bubbling routed event, so an ancestor element decides what to do with the
 * choice. The dialog performs no loading itself. Three boolean dependency properties named after
 * the options are exposed with a default of true, but none of this class's code reads them.
 */
using CPSProUI.DialogControls;
using Prinonia.Core;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for LoadQuestionDialog.xaml
    /// </summary>
    public partial class LoadQuestionDialog : UserControl, INavigationDialog
    {
        /// <summary>
        /// Instantiate an instance of <see cref="LoadQuestionDialog"/>.
        /// </summary>
        public LoadQuestionDialog()
        {
            InitializeComponent();
        }

        #region UI Events
        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region Public Properties

        /// <summary>
        /// All three flag properties default to true and register no change callback, so setting
        /// them only changes the stored value that bindings or styles can observe.
        /// </summary>
        public static DependencyProperty ShowLoadFromCurrentSubjectProperty = DependencyProperty.Register(nameof(ShowLoadFromCurrentSubject), typeof(bool), typeof(LoadQuestionDialog), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        public bool ShowLoadFromCurrentSubject
        {
            get { return (bool)GetValue(ShowLoadFromCurrentSubjectProperty); }
            set { SetValue(ShowLoadFromCurrentSubjectProperty, value); }
        }

        public static DependencyProperty ShowLoadFromTemplateProperty = DependencyProperty.Register(nameof(ShowLoadFromTemplate), typeof(bool), typeof(LoadQuestionDialog), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        public bool ShowLoadFromTemplate
        {
            get { return (bool)GetValue(ShowLoadFromTemplateProperty); }
            set { SetValue(ShowLoadFromTemplateProperty, value); }
        }

        public static DependencyProperty ShowCancelProperty = DependencyProperty.Register(nameof(ShowCancel), typeof(bool), typeof(LoadQuestionDialog), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        public bool ShowCancel
        {
            get { return (bool)GetValue(ShowCancelProperty); }
            set { SetValue(ShowCancelProperty, value); }
        }

        /// <summary>
        /// With Bubble routing, the event travels from the dialog up through its ancestors. A host
        /// can therefore attach one handler on a containing element without holding a reference to
        /// the dialog.
        /// </summary>
        public static readonly RoutedEvent CompleteLoadFromCurrentSubjectEvent =
EventManager.RegisterRoutedEvent(
    "CompleteLoadFromCurrentSubject",
    RoutingStrategy.Bubble,
    typeof(RoutedEventHandler),
    typeof(LoadQuestionDialog));

        // Provide CLR accessors for the event
        public event RoutedEventHandler CompleteLoadFromCurrentSubject
        {
            add { AddHandler(CompleteLoadFromCurrentSubjectEvent, value); }
            remove { RemoveHandler(CompleteLoadFromCurrentSubjectEvent, value); }
        }

        /// <summary>
        /// The args carry nothing beyond the routed event. RaiseEvent sets this dialog as the
        /// source, which is how a handler on an ancestor can tell which element raised it.
        /// </summary>
        private void RaiseCompleteLoadFromCurrentSubjectEvent()
        {
            RoutedEventArgs argz = new RoutedEventArgs(CompleteLoadFromCurrentSubjectEvent);
            RaiseEvent(argz);
        }
        /// <summary>
        /// Same pattern as the current-subject event, raised when the template option is chosen.
        /// </summary>
        public static readonly RoutedEvent CompleteLoadFromTemplateEvent =
EventManager.RegisterRoutedEvent(
    "CompleteLoadFromTemplate",
    RoutingStrategy.Bubble,
    typeof(RoutedEventHandler),
    typeof(LoadQuestionDialog));

        // Provide CLR accessors for the event
        public event RoutedEventHandler CompleteLoadFromTemplate
        {
            add { AddHandler(CompleteLoadFromTemplateEvent, value); }
            remove { RemoveHandler(CompleteLoadFromTemplateEvent, value); }
        }

        private void RaiseCompleteLoadFromTemplateEvent()
        {
            RoutedEventArgs argz = new RoutedEventArgs(CompleteLoadFromTemplateEvent);
            RaiseEvent(argz);
        }

        /// <summary>
        /// Raised by the cancel button. Like the other two events, it bubbles to ancestors and
        /// carries no extra data.
        /// </summary>
        public static readonly RoutedEvent CompleteCancelEvent =
            EventManager.RegisterRoutedEvent(
                "CompleteCancel",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(LoadQuestionDialog));

        // Provide CLR accessors for the event
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs argz = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(argz);
        }

        #endregion
        #region UI Events
        /// <summary>
        /// Each button maps one-to-one to an event and does nothing else, so closing or navigating
        /// away is left entirely to the event's handlers.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
        }

        private void btnLoadFromCurrentSubject_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteLoadFromCurrentSubjectEvent();
        }

        private void btnLoadFromTemplate_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteLoadFromTemplateEvent();
        }
        #endregion
        #region INavigationDialog
        /// <summary>
        /// The body is empty. The control keeps no state beyond its dependency properties.
        /// </summary>
        public void Destroy()
        {

        }
        #endregion
    }
}
