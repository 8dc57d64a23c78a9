/*
 * Shows a confirmation panel with a text box and accept and cancel buttons. The typed text and the
 * display strings are exposed as dependency properties so XAML can bind them. Each button click
 * raises its own bubbling routed event, CompleteAccept or CompleteCancel, which an ancestor
 * handles to act on the result. Every text change copies the box content into TextValue and
 * enables Accept only while that text is non-empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Description: Public DialogBox for Full Text Box dialog for confirmation
    /// </summary>
    public partial class TextConfirmationDialog : UserControl, DialogControls.INavigationDialog
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(TextConfirmationDialog));

        public static DependencyProperty TextValueProperty =
            DependencyProperty.Register("TextValue", typeof(string), typeof(TextConfirmationDialog));

        /// <summary>
        /// Defaults to an empty string, while Header and TextValue have no default and start as
        /// null.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
          DependencyProperty.Register("Message",
          typeof(string), typeof(TextConfirmationDialog), new FrameworkPropertyMetadata(""));


        public TextConfirmationDialog()
        {
            InitializeComponent();
        }
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string TextValue
        {
            get { return (string)GetValue(TextValueProperty); }
            set { SetValue(TextValueProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        #region Confirmation
            /// <summary>
            /// Bubble routing lets any ancestor element subscribe without holding a reference to
            /// this control. The args carry no value, so handlers read TextValue from the sender or
            /// source.
            /// </summary>
            public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextConfirmationDialog));

            public event RoutedEventHandler CompleteAccept
            {
                add { AddHandler(CompleteAcceptEvent, value); }
                remove { RemoveHandler(CompleteAcceptEvent, value); }
            }

            private void RaiseCompleteAcceptEvent()
            {
                var args = new RoutedEventArgs(CompleteAcceptEvent);
                RaiseEvent(args);
            }

            public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextConfirmationDialog));

            public event RoutedEventHandler CompleteCancel
            {
                add { AddHandler(CompleteCancelEvent, value); }
                remove { RemoveHandler(CompleteCancelEvent, value); }
            }

            private void RaiseCompleteCancelEvent()
            {
                var args = new RoutedEventArgs(CompleteCancelEvent);
                RaiseEvent(args);
            }
        #endregion
        /// <summary>
        /// The click handlers only translate button clicks into this control's own routed events.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteAcceptEvent();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
        }

        /// <summary>
        /// update change logic on key up instead of on focus lost
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // TextValue is updated before the button state so an accept handler sees the latest
            // text.
            TextValue = txtTextValue.Text;

            // btnAccept can still be null if this handler runs while InitializeComponent is
            // loading the XAML, before the button field is connected.
            if (btnAccept != null)
            {
                // Only an empty or null string disables Accept. Whitespace counts as text, so a
                // single space enables it.
                if (txtTextValue.Text == null || txtTextValue.Text == "")
                {
                    btnAccept.IsEnabled = false;
                }
                else
                {
                    btnAccept.IsEnabled = true;
                }
            }


        }
        /// <summary>
        /// The body is empty and exists to meet the INavigationDialog contract.
        /// </summary>
        public void Destroy()
        {

        }
    }
}
