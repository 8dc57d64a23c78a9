/*
 * A bindable model for a crash dialog: dependency properties hold the dialog's texts and flags,
 * with defaults that show until a caller assigns its own values. Two commands act on this state.
 * The restart command launches a new copy of the running executable and then runs the
 * host-supplied RequestCloseCommand. The email command builds a mailto link from TechSupportEmail,
 * IssueID and ErrorDetails, and writes any launch failure to ErrorSendingMessage.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace UEHandling.Model
{
    public class CrashNotification : DependencyObject
    {

        /// <summary>
        /// Each instance keeps its own value; an unset property reads back the metadata default
        /// given here.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(CrashNotification), new PropertyMetadata("An unexpected error occured! Please restart the software."));
        public String Title { get { return (String)GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }

        public static readonly DependencyProperty IssueIDProperty = DependencyProperty.Register("IssueID", typeof(string), typeof(CrashNotification), new PropertyMetadata("Problem #429"));
        public String IssueID { get { return (String)GetValue(IssueIDProperty); } set { SetValue(IssueIDProperty, value); } }

        public static readonly DependencyProperty InfoTextProperty = DependencyProperty.Register("InfoText", typeof(string), typeof(CrashNotification), new PropertyMetadata("Notifying the developers about problems you encounter with the software will help our engineers develop fixes to common issues faster. When you contact our team please include as much information about what you were doing when you experienced the problem as you can."));
        public String InfoText { get { return (String)GetValue(InfoTextProperty); } set { SetValue(InfoTextProperty, value); } }

        public static readonly DependencyProperty ErrorDetailsProperty = DependencyProperty.Register("ErrorDetails", typeof(string), typeof(CrashNotification), new PropertyMetadata("error stack trace goes here"));
        public String ErrorDetails { get { return (String)GetValue(ErrorDetailsProperty); } set { SetValue(ErrorDetailsProperty, value); } }

        public static readonly DependencyProperty TechSupportEmailProperty = DependencyProperty.Register("TechSupportEmail", typeof(string), typeof(CrashNotification), new PropertyMetadata("tech@support.example"));
        public String TechSupportEmail { get { return (String)GetValue(TechSupportEmailProperty); } set { SetValue(TechSupportEmailProperty, value); } }

        /// <summary>
        /// Nothing in this class reads or writes IsSendingMessage or CanClose apart from their
        /// accessors.
        /// </summary>
        public static readonly DependencyProperty IsSendingMessageProperty = DependencyProperty.Register("IsSendingMessage", typeof(bool), typeof(CrashNotification), new PropertyMetadata(false));
        public bool IsSendingMessage { get { return (bool)GetValue(IsSendingMessageProperty); } set { SetValue(IsSendingMessageProperty, value); } }

        public static readonly DependencyProperty CanCloseProperty = DependencyProperty.Register("CanClose", typeof(bool), typeof(CrashNotification), new PropertyMetadata(false));
        public bool CanClose { get { return (bool)GetValue(CanCloseProperty); } set { SetValue(CanCloseProperty, value); } }

        /// <summary>
        /// Empty until EmailTechSupport catches an exception and stores its Message here.
        /// </summary>
        public static readonly DependencyProperty ErrorSendingMessageProperty = DependencyProperty.Register("ErrorSendingMessage", typeof(string), typeof(CrashNotification), new PropertyMetadata(""));
        public String ErrorSendingMessage { get { return (String)GetValue(ErrorSendingMessageProperty); } set { SetValue(ErrorSendingMessageProperty, value); } }


        /// <summary>
        /// Every read builds a new SimpleCommandHelper around RestartProcess, so two bindings get
        /// two separate command objects.
        /// </summary>
        public ICommand RestartProcessCommand { get { return new SimpleCommandHelper(RestartProcess); } }

        /// <summary>
        /// A plain CLR property with no change notification; the host must assign it before a
        /// restart for the dialog to close.
        /// </summary>
        public ICommand RequestCloseCommand { get; set; }

        public void RestartProcess(object param)
        {
            // The message box blocks until dismissed, so the new process starts only after the
            // user clicks through.
            MessageBox.Show("User requested to restart process");

            // Starts the current executable again with no arguments, then closes; if
            // RequestCloseCommand is null, the old window stays open alongside the new one.
            System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            if (RequestCloseCommand != null)
                RequestCloseCommand.Execute(param);
        }



        public ICommand EmailTechSupportCommand { get { return new SimpleCommandHelper(EmailTechSupport); } }

        /// <summary>
        /// The default command is created once at registration, so every instance that never sets
        /// ShowLogsCommand shares this same no-op.
        /// </summary>
        public static readonly DependencyProperty ShowLogsCommandProperty = DependencyProperty.Register("ShowLogsCommand", typeof(ICommand), typeof(CrashNotification), new PropertyMetadata(new SimpleCommandHelper(_ => { })));
        public ICommand ShowLogsCommand { get { return (ICommand)GetValue(ShowLogsCommandProperty); } set { SetValue(ShowLogsCommandProperty, value); } }

        /// <summary>
        /// Opens the user's mail program with a message to TechSupportEmail carrying the issue and its
        /// details; a failure is shown through ErrorSendingMessage.
        /// </summary>
        public void EmailTechSupport(object param)
        {
            try
            {
                // IssueID and ErrorDetails are escaped, so "A B" becomes "A%20B"; TechSupportEmail
                // goes in unescaped. A null IssueID or ErrorDetails makes EscapeDataString throw,
                // and the catch below handles it.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("mailto:" + TechSupportEmail + "?subject=" + Uri.EscapeDataString(IssueID) + "&body=" + Uri.EscapeDataString(ErrorDetails)) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                // Only the exception's message is kept; its type and stack trace are dropped.
                ErrorSendingMessage = e.Message;
            }
        }





        /// <summary>
        /// Turns a delegate into an ICommand that always reports itself executable; a null action
        /// makes Execute do nothing.
        /// </summary>
        internal class SimpleCommandHelper : ICommand
        {
            private Action<Object> _commandActionRef;

            public SimpleCommandHelper(Action<Object> commandAction)
            {
                _commandActionRef = commandAction;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// Never raised, because CanExecute never changes its answer.
            /// </summary>
            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                if (_commandActionRef != null)
                    _commandActionRef(parameter);
            }
        }


    }
}
