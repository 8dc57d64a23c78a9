/*
 * Notification panel whose header, message, optional embedded control, optional option text with
 * its boolean value, spinner flag and accept-button flag are all dependency properties for XAML
 * binding. Every flag defaults to false except ShowAcceptButton, which defaults to true. The only
 * user action handled is the accept click. It raises a bubbling CompleteAccept event, and then
 * calls NavigationManager.Navigate only when CloseOnAccept is true.
 */
namespace CPSProUI
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using CPSProUI.DialogControls;
    
    using Prinonia.Controls;


    /// <summary>
    /// Interaction logic for NotificationDialog.xaml
    /// </summary>
    public partial class NotificationDialog : UserControl, INavigationDialog
    {
        #region Dependency Properties
        
        /// <summary>
        /// Independent of Control: setting one does not change the other anywhere in this code.
        /// </summary>
        public static readonly DependencyProperty ShowControlProperty =
            DependencyProperty.Register("ShowControl", typeof(Boolean), typeof(NotificationDialog),
            new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty ControlProperty =
            DependencyProperty.Register("Control", typeof(FrameworkElement), typeof(NotificationDialog),
            new FrameworkPropertyMetadata(null));

        /// <summary>
        /// ShowOptionA and OptionA are separate properties: setting the option text does not turn
        /// the flag on.
        /// </summary>
        public static readonly DependencyProperty ShowOptionAProperty =
            DependencyProperty.Register("ShowOptionA", typeof(Boolean), typeof(NotificationDialog),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Starts false and changes only when a caller or binding sets it. Accept handlers can read
        /// it when CompleteAccept fires.
        /// </summary>
        public static readonly DependencyProperty OptionAValueProperty =
            DependencyProperty.Register("OptionAValue", typeof(Boolean), typeof(NotificationDialog),
             new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(NotificationDialog), 
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None, OnHeaderChanged));

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Defaults to an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(NotificationDialog),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty OptionAProperty =
            DependencyProperty.Register("OptionA", typeof(string), typeof(NotificationDialog),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// This is the only flag here that defaults to true, so the accept button is shown unless a
        /// caller turns it off.
        /// </summary>
        public static readonly DependencyProperty ShowAcceptButtonProperty =
            DependencyProperty.Register("ShowAcceptButton", typeof(Boolean), typeof(NotificationDialog),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ShowSpinnerProperty =
            DependencyProperty.Register("ShowSpinner", typeof(bool), typeof(NotificationDialog),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// With the default of false, accepting raises the event but leaves the current navigation
        /// in place.
        /// </summary>
        public static readonly DependencyProperty CloseOnAcceptProperty =
            DependencyProperty.Register("CloseOnAccept", typeof(bool), typeof(NotificationDialog),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        public Boolean ShowControl
        {
            get { return (Boolean)GetValue(ShowControlProperty); }
            set { SetValue(ShowControlProperty, value); }
        }

        public FrameworkElement Control
        {
            get { return (FrameworkElement)GetValue(ControlProperty); }
            set { SetValue(ControlProperty, value); }
        }

        public Boolean ShowOptionA
        {
            get { return (Boolean)GetValue(ShowOptionAProperty); }
            set { SetValue(ShowOptionAProperty, value); }
        }

        public Boolean OptionAValue
        {
            get { return (Boolean)GetValue(OptionAValueProperty); }
            set { SetValue(OptionAValueProperty, value); }
        }

        public string Header
        {
            get
            {
                return (string)GetValue(HeaderProperty);
            }
            set
            {
                SetValue(HeaderProperty, value);
            }
        }

        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        public string OptionA
        {
            get
            {
                return (string)GetValue(OptionAProperty);
            }
            set
            {
                SetValue(OptionAProperty, value);
            }
        }

        public Boolean ShowAcceptButton
        {
            get
            {
                return (Boolean)GetValue(ShowAcceptButtonProperty);
            }
            set
            {
                SetValue(ShowAcceptButtonProperty, value);
            }
        }

        public bool ShowSpinner
        {
            get
            {
                return (bool)GetValue(ShowSpinnerProperty);
            }
            set
            {
                SetValue(ShowSpinnerProperty, value);
            }
        }

        public bool CloseOnAccept
        {
            get
            {
                return (bool)GetValue(CloseOnAcceptProperty);
            }
            set
            {
                SetValue(CloseOnAcceptProperty, value);
            }
        }
        #endregion

        #region Routed Events

        public static readonly RoutedEvent CompleteAcceptEvent =
            EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(NotificationDialog));

        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        /// <summary>
        /// Private, so CompleteAccept can only come from the accept button click.
        /// </summary>
        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs =
                new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion

        #region Constructors
        public NotificationDialog()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The event is raised first, so its handlers run synchronously and can read OptionAValue
        /// and other state before navigation happens. When CloseOnAccept is false the panel stays
        /// up and another click raises the event again.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteAcceptEvent();
            if(CloseOnAccept)
                NavigationManager.Navigate();
        }
        #endregion

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
        }


        public void Destroy()
        {

        }
    }
}
