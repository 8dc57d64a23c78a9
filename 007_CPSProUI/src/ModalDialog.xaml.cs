/*
 * Shows a hosted FrameworkElement in a window with optional accept and cancel buttons. When
 * Control changes, the old control is detached and the new one is given this dialog as its modal
 * host, if it implements IModalAwareControl. A click on either button closes the window, then
 * calls the matching ModalDialogDelegate callback, then raises a bubbling routed event with the
 * same args. ModalDialogDelegate holds a header and two optional handlers, and the constructor
 * that takes one uses its Has checks to collapse the buttons that have no handler.
 */
namespace CPSProUI
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;

    using Prinonia.Controls;


    /// <summary>
    /// Interaction logic for ModalDialog.xaml
    /// </summary>
    /// 
    /// <summary>
    /// Modal Dialog box for full-window hover controls.  USE ONLY FOR MODAL-AWARE CONTROLS!
    /// </summary>
    public partial class ModalDialog : WindowControls.FusionWindow, IModalControl
    {

        #region Dependency Properties

        /// <summary>
        /// Attached flag with a default of true, read and written through GetCanAccept and
        /// SetCanAccept on any FrameworkElement; a change triggers a re-render.
        /// </summary>
        public static readonly DependencyProperty CanAcceptProperty =
            DependencyProperty.RegisterAttached("CanAccept", typeof(Boolean), typeof(ModalDialog),
            new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(String), typeof(ModalDialog));

        /// <summary>
        /// Every change to Control goes through ControlPropertyChanged, which keeps the host links
        /// in step with the hosted element.
        /// </summary>
        public static readonly DependencyProperty ControlProperty =
            DependencyProperty.Register("Control", typeof(FrameworkElement), typeof(ModalDialog),
            new FrameworkPropertyMetadata(ControlPropertyChanged));

        public static void SetCanAccept(FrameworkElement element, Boolean value)
        {
            element.SetValue(CanAcceptProperty, value);
        }

        public static Boolean GetCanAccept(FrameworkElement element)
        {
            return (Boolean)element.GetValue(CanAcceptProperty);
        }

        public String Header
        {
            get { return (String)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public FrameworkElement Control
        {
            get { return (FrameworkElement)GetValue(ControlProperty); }
            set { SetValue(ControlProperty, value); }
        }

        /// <summary>
        /// The old control is detached before the new one is attached, so a control never stays
        /// linked to this dialog once it is replaced. A null new value only detaches. Elements that
        /// are not IModalAwareControl are hosted without being told. The sender is the dialog whose
        /// property changed and implements IModalControl, so the host cast succeeds here.
        /// </summary>
        private static void ControlPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            IModalAwareControl oldControl = e.OldValue as IModalAwareControl;
            IModalAwareControl newControl = e.NewValue as IModalAwareControl;

            if (oldControl != null)
                oldControl.SetModalHostControl(null);

            if (newControl != null)
            {
                IModalControl host = sender as IModalControl;

                if (host != null)
                    newControl.SetModalHostControl(host);
            }
        }


        #endregion

        #region Routed Events

        public static readonly RoutedEvent CompleteAcceptEvent =
            EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ModalDialog));

        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        /// <summary>
        /// Order is close, then delegate, then routed event, so every callback runs after the
        /// window has closed. The delegate and the routed handlers share one args object, so if the
        /// delegate sets e.Handled, handlers added without handledEventsToo are skipped.
        /// </summary>
        public void RaiseCompleteAcceptEvent()
        {
            Close();

            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteAcceptEvent);

            if (mDelegate != null)
                mDelegate.HandleAccept(this, newEventArgs);

            RaiseEvent(newEventArgs);
        }
        #endregion

        #region Routed Events

        public static readonly RoutedEvent CompleteCancelEvent =
            EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(ModalDialog));

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        /// <summary>
        /// Same order as the accept path: close, then the cancel callback, then the bubbling
        /// CompleteCancel event.
        /// </summary>
        public void RaiseCompleteCancelEvent()
        {
            Close();

            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteCancelEvent);

            if (mDelegate != null)
                mDelegate.HandleCancel(this, newEventArgs);

            RaiseEvent(newEventArgs);
        }
        #endregion


        #region Constructors

        public ModalDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor, so InitializeComponent has run before Control
        /// is set and attaches the host.
        /// </summary>
        public ModalDialog(FrameworkElement control)
            : this()
        {
            Control = control;
        }

        /// <summary>
        /// A null delegate collapses both buttons and leaves Header empty. Example: a delegate
        /// built with (accept, null) keeps Accept visible and collapses Cancel.
        /// </summary>
        public ModalDialog(FrameworkElement control, ModalDialogDelegate acceptCancelDelegate)
            : this(control)
        {
            mDelegate = acceptCancelDelegate;
            if (mDelegate == null || !mDelegate.HasAccept)
                btnAccept.Visibility = Visibility.Collapsed;

            if (mDelegate == null || !mDelegate.HasCancel)
                btnCancel.Visibility = Visibility.Collapsed;
            
            Header = mDelegate != null ? mDelegate.Header : string.Empty;
        }
        #endregion

        #region Event Handlers

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteAcceptEvent();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
        }

        #endregion

        #region Delegates / Members
        /// <summary>
        /// Stays null when either of the first two constructors is used, so the Raise methods then
        /// only close and raise routed events.
        /// </summary>
        private ModalDialogDelegate mDelegate;
        #endregion
        private void root_Closing(object sender, CancelEventArgs e)
        {
            
        }
        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Only a single click starts a window drag. A double click has ClickCount 2 and is
        /// ignored.
        /// </summary>
        private void root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
                Window.GetWindow(this).DragMove();
        }
    }

    /// <summary>
    /// Bundles a header and optional accept and cancel handlers for ModalDialog. A null handler
    /// means no button for that action.
    /// </summary>
    public class ModalDialogDelegate
    {
        #region Constructors
        public ModalDialogDelegate(RoutedEventHandler accept, RoutedEventHandler cancel)
        {
            mAccept = accept;
            mCancel = cancel;
            Header = string.Empty;
        }

        /// <summary>
        /// A null header is stored as an empty string, so Header is never null.
        /// </summary>
        public ModalDialogDelegate(string header, RoutedEventHandler accept, RoutedEventHandler cancel)
            :this(accept,cancel)
        {
            Header = header != null ? header : string.Empty;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Does nothing when no accept handler was given, so callers need no null check.
        /// </summary>
        public void HandleAccept(object sender, RoutedEventArgs e)
        {
            if (mAccept != null)
                mAccept(sender, e);
        }

        public void HandleCancel(object sender, RoutedEventArgs e)
        {
            if (mCancel != null)
                mCancel(sender, e);
        }
        #endregion

        #region Public data accessing members
        /// <summary>
        /// Read by the ModalDialog constructor to decide whether the accept button is visible.
        /// </summary>
        public Boolean HasAccept
        {
            get { return mAccept != null; }
        }

        public Boolean HasCancel
        {
            get { return mCancel != null; }
        }

        public String Header { get; private set; }
        #endregion

        #region Members
        private RoutedEventHandler mAccept;
        private RoutedEventHandler mCancel;
        #endregion
    }
}
