/*
 * A WPF user control that shows printing progress. Its Header, Message, Details and ShowDetails
 * dependency properties let the XAML bind and display text, and the owner can set them at any
 * time. A click on the cancel button raises the bubbling CompleteCancel routed event, so a parent
 * element can react without holding a reference to the dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CPSProUI.DialogControls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for PrintingProgressDialog.xaml
    /// </summary>
    public partial class PrintingProgressDialog : UserControl, INavigationDialog
    {
        public PrintingProgressDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The default is an empty string, and every change of value runs OnHeaderChanged.
        /// </summary>
        public static DependencyProperty HeaderProperty = DependencyProperty.Register(
                                                "Header",
                                                typeof(String),
                                                typeof(PrintingProgressDialog),
                                                new FrameworkPropertyMetadata("",
                                                    FrameworkPropertyMetadataOptions.None,
                                                    new PropertyChangedCallback(OnHeaderChanged)));

        /// <summary>
        /// The body is empty, so a new Header value reaches the view only through bindings on the
        /// property.
        /// </summary>
        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// XAML bindings read and write HeaderProperty directly and bypass these accessors, so
        /// logic added here would not run for bound values.
        /// </summary>
        public String Header
        {
            get { return (String)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
                                                "Message",
                                                typeof(String),
                                                typeof(PrintingProgressDialog),
                                                new FrameworkPropertyMetadata("",
                                                    FrameworkPropertyMetadataOptions.None));

        public String Message
        {
            get { return (String)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly DependencyProperty DetailsProperty = DependencyProperty.Register(
                                                "Details",
                                                typeof(String),
                                                typeof(PrintingProgressDialog),
                                                new FrameworkPropertyMetadata("",
                                                    FrameworkPropertyMetadataOptions.None));

        public String Details
        {
            get { return (String)GetValue(DetailsProperty); }
            set { SetValue(DetailsProperty, value); }
        }

        /// <summary>
        /// The default is false, so the details stay hidden until the owner sets this to true.
        /// </summary>
        public static readonly DependencyProperty ShowDetailsProperty = DependencyProperty.Register(
                                                "ShowDetails",
                                                typeof(Boolean),
                                                typeof(PrintingProgressDialog),
                                                new FrameworkPropertyMetadata(false));

        public Boolean ShowDetails
        {
            get { return (Boolean)GetValue(ShowDetailsProperty); }
            set { SetValue(ShowDetailsProperty, value); }
        }

        /// <summary>
        /// Because the strategy is Bubble, the event travels from this control up through its
        /// ancestors until a handler marks it handled.
        /// </summary>
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent(
                                                  "CompleteCancel",
                                                  RoutingStrategy.Bubble,
                                                  typeof(RoutedEventHandler),
                                                  typeof(PrintingProgressDialog)
                                               );

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        /// <summary>
        /// RaiseEvent sets this control as the source, and the args carry CompleteCancelEvent so
        /// that the route reaches the handlers registered for it.
        /// </summary>
        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(PrintingProgressDialog.CompleteCancelEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// The value belongs to the caller and is never read in this class.
        /// </summary>
        public object UserState { get; set; }

        /// <summary>
        /// The cancel click is the only place here that raises CompleteCancel.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
        }

        public void Destroy()
        {
        }
    }
}
