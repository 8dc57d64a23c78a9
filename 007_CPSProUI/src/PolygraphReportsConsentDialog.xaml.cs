using CPSProUI.EventArguments;
using Prinonia;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Provides a dialog to display the polygraph reports consent options to the user.
    /// </summary>
    /// <seealso cref="System.Windows.Controls.UserControl" />
    /// <seealso cref="CPSProUI.DialogControls.INavigationDialog" />
    public partial class PolygraphReportsConsentDialog : UserControl, DialogControls.INavigationDialog
    {
        /// <summary>
        /// Completed exactly once by OK or Cancel; a second completion of the same source would
        /// throw.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        /// <summary>
        /// Initializes a new instance of the <see cref="PolygraphReportsConsentDialog"/> class.
        /// </summary>
        public PolygraphReportsConsentDialog(TaskCompletionSource<bool> tcs)
        {
            InitializeComponent();

            _taskCompletionSource = tcs;
        }

        #region Events

        /// <summary>
        /// Backing routed event for the <see cref="CompleteAccept"/> event.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PolygraphReportsConsentDialog));
        /// <summary>
        /// Raised when the user clicks the accept button.
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }
        private void RaiseCompleteAcceptEvent()
        {
            var args = new RoutedEventArgs(CompleteAcceptEvent);
            this.RaiseEvent(args);
        }

        /// <summary>
        /// Backing routed event for the <see cref="CompleteCancel"/> event.
        /// </summary>
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PolygraphReportsConsentDialog));
        /// <summary>
        /// Raised when the user clicks the cancel button.
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        private void RaiseCompleteCancelEvent()
        {
            var args = new RoutedEventArgs(CompleteCancelEvent);
            this.RaiseEvent(args);
        }

        #endregion Events

        #region Events
        /// <summary>
        /// The dialog is closed before the result is set, so code waiting on the task resumes only
        /// after navigation has happened.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteAcceptEvent();

            // Close dialog
            NavigationManager.Navigate();

            // OK is reachable only while IsAllowedToProceed is true, because the button's
            // IsEnabled is bound to it; a true result therefore means both boxes were ticked.
            _taskCompletionSource.SetResult(true);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();

            // Close dialog
            NavigationManager.Navigate();
            // Cancel cancels the task rather than returning false, so anyone awaiting it gets a
            // TaskCanceledException and must handle it.
            _taskCompletionSource.SetCanceled();
        }
        #endregion Events

        #region Properties
        /// <summary>
        /// Backing value for the <see cref="HasConsented"/> property.
        /// </summary>
        public static readonly DependencyProperty HasConsentedProperty = DependencyProperty.Register("HasConsented", typeof(bool), typeof(PolygraphReportsConsentDialog), new PropertyMetadata(false, HandleHasConsentedPropertyChanged));

        /// <summary>
        /// Gets or sets a value indicating that the user has consented to sharing polygraph reports.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the user has consented to sharing polygraph reports; otherwise, <c>false</c>.
        /// </value>
        public bool HasConsented
        {
            get { return (bool)GetValue(HasConsentedProperty); }
            set { SetValue(HasConsentedProperty, value); }
        }

        /// <summary>
        /// Backing value for the <see cref="HasAgreed"/> property.
        /// </summary>
        public static readonly DependencyProperty HasAgreedProperty = DependencyProperty.Register("HasAgreed", typeof(bool), typeof(PolygraphReportsConsentDialog), new PropertyMetadata(false, HandleHasAgreedPropertyChanged));

        /// <summary>
        /// Gets or sets a value indicating that the user has agreed to sharing polygraph reports.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the user has agreed to sharing polygraph reports; otherwise, <c>false</c>.
        /// </value>
        public bool HasAgreed
        {
            get { return (bool)GetValue(HasAgreedProperty); }
            set { SetValue(HasAgreedProperty, value); }
        }

        /// <summary>
        /// IsAllowedToProceed is recomputed from both flags whenever either changes, and stays true
        /// only while both are true. Each handler reads the changing value from e.NewValue and the
        /// other flag from the property.
        /// </summary>
        private static void HandleHasAgreedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PolygraphReportsConsentDialog dialog)
            {
                dialog.IsAllowedToProceed = ((bool)e.NewValue) && dialog.HasConsented;
            }
        }

        /// <summary>
        /// Read-only from outside: only the two change handlers set it, through the private key.
        /// </summary>
        private static readonly DependencyPropertyKey IsAllowedToProceedPropertyKey = DependencyProperty.RegisterReadOnly("IsAllowedToProceed", typeof(bool), typeof(PolygraphReportsConsentDialog), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// Backing value for the <see cref="IsAllowedToProceed"/> property.
        /// </summary>
        public static readonly DependencyProperty IsAllowedToProceedProperty = IsAllowedToProceedPropertyKey.DependencyProperty;

        private static void HandleHasConsentedPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is PolygraphReportsConsentDialog dialog)
            {
                dialog.IsAllowedToProceed = dialog.HasAgreed && ((bool)e.NewValue);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is allowed to proceed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is allowed to proceed; otherwise, <c>false</c>.
        /// </value>
        public bool IsAllowedToProceed
        {
            get { return (bool)GetValue(IsAllowedToProceedProperty); }
            private set { SetValue(IsAllowedToProceedPropertyKey, value); }
        }

        #endregion

        /// <summary>
        /// Opens the link through the shell so the default browser handles it, and marks the event
        /// handled so nothing else acts on the same click.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        #region INavigationDialog Members

        /// <summary>
        /// Destroies the dialog.
        /// </summary>
        public void Destroy()
        {

        }

        #endregion INavigationDialog Members
    }
}
