/*
 * Navigation dialog control that shows a header, a collection of subject strings and an
 * OptionDontLoadNextTime flag, all read or set by callers and XAML through its properties. The
 * Accept and Cancel buttons both call NavigationManager.Navigate and raise bubbling CompleteAccept
 * or CompleteCancel routed events, so a containing element can react to how the dialog ended.
 * Accept navigates before raising its event, while Cancel raises its event first.
 */
using System.Windows;
using System.Windows.Controls;
using Prinonia;

using System.Collections.ObjectModel;
using CPSProUI.DialogControls;

namespace CPSProUI
{
    //#####################################################################################
    /// <summary> Error Dialog when there is and issue logging a subject into the system </summary> 
    //#####################################################################################

    public partial class SubjectLoadErrorsDialog : UserControl, INavigationDialog
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string),
            typeof(SubjectLoadErrorsDialog), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty OptionDontLoadNextTimeProperty =
            DependencyProperty.Register("OptionDontLoadNextTime", typeof(bool),
            typeof(SubjectLoadErrorsDialog), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        public SubjectLoadErrorsDialog()
        {
            // Created before InitializeComponent, so anything the XAML binds to Subjects already
            // sees a collection.
            Subjects = new ObservableCollection<string>();
            InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Empty body that satisfies INavigationDialog; the dialog holds nothing it must release.
        /// </summary>
        public void Destroy()
        {
            
        }
        /// <summary>
        /// Header
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        /// <summary>
        /// OptionDontLoadNextTime
        /// </summary>
        public bool OptionDontLoadNextTime
        {
            get { return (bool)GetValue(OptionDontLoadNextTimeProperty); }
            set { SetValue(OptionDontLoadNextTimeProperty, value); }
        }

        /// <summary>
        /// The private setter keeps the instance fixed; callers add or remove subjects in it, and
        /// ObservableCollection reports those changes.
        /// </summary>
        public ObservableCollection<string> Subjects { get; private set; }

        #region Complete Accept Handling
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }
        /// <summary>
        /// Bubble routing sends the event from this control up through its ancestors, so any parent
        /// can attach a handler.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubjectLoadErrorsDialog));
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SubjectLoadErrorsDialog));
        #endregion

        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SubjectLoadErrorsDialog.CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// Navigation runs first here, so CompleteAccept handlers run after it.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.Navigate();//Go back to previous page
            RaiseCompleteAcceptEvent();
        }
        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SubjectLoadErrorsDialog.CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }
        /// <summary>
        /// The reverse of Accept: CompleteCancel handlers run before navigation.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
            NavigationManager.Navigate();//Go back to previous page
        }
    }
}
