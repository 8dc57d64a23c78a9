/*
 * Shows a confirmation with a header visual and message text, and reports the user's choice in two
 * ways. Accept and Cancel each raise a bubbling routed event. When a TaskCompletionSource is
 * passed in, they also complete it with true or false, so an awaiting caller gets the answer. The
 * parameterless constructor passes null, and then only the events report the choice.
 */
using CPSProUI.DialogControls;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ConfirmationDialog.xaml
    /// </summary>
    public partial class ConfirmationDialog : UserControl, INavigationDialog
    {
        /// <summary>
        /// Header is typed as FrameworkElement, so the caller can supply any visual for the heading
        /// rather than plain text. It has no default metadata, so it starts as null.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
        "Header", typeof(FrameworkElement), typeof(ConfirmationDialog));
        /// <summary>
        /// Message defaults to an empty string, so the getter's cast returns "" rather than null
        /// when nothing is set.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
            "Message", typeof(string), typeof(ConfirmationDialog), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Stays null when the dialog is built through the parameterless constructor. Every use
        /// goes through ?. so that case skips completion.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;

        public ConfirmationDialog(TaskCompletionSource<bool> taskCompletionSource)
        {
            _taskCompletionSource = taskCompletionSource;
            InitializeComponent();
        }

        public ConfirmationDialog()
            : this(null)
        {
        }

        public FrameworkElement Header
        {
            get { return (FrameworkElement)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        #region | Routed Events |
        /// <summary>
        /// Bubble routing carries the event up from the dialog through its ancestors, so a host can
        /// catch it with a handler on any containing element.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent(
    "CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfirmationDialog));
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }
        void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ConfirmationDialog.CompleteAcceptEvent);
            RaiseEvent(args);
        }

        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent(
            "CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ConfirmationDialog));
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ConfirmationDialog.CompleteCancelEvent);
            RaiseEvent(args);
        }
        #endregion

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // The routed event is raised before the task is completed, so event handlers run
            // before the result is set.
            RaiseCompleteAcceptEvent();
            // Only the first click on either button sets the result; later clicks leave it as is.
            _taskCompletionSource?.TrySetResult(true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Raise an event to notify everyone the Cancel button was pressed
            RaiseCompleteCancelEvent();
            // TrySetResult returns false instead of throwing when the task is already complete,
            // for example after Accept was clicked first.
            _taskCompletionSource?.TrySetResult(false);
        }

        public void Destroy() { }
    }

}
