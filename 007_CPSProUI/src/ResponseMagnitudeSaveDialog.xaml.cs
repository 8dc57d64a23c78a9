/*
 * A save dialog whose state lives in dependency properties, so its XAML can bind to them: a header
 * text, a file name and three false-by-default flags. Typing in txtFileName copies the text into
 * FileName and enables Accept only when that text is non-empty. Accept and Cancel each raise their
 * bubbling routed event first and then call NavigationManager.Navigate(), so handlers can still
 * read FileName and the flags before navigation. Destroy does nothing.
 */
using System.Windows;
using CPSProUI.DialogControls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ResponseMagnitudeSaveDialog.xaml
    /// </summary>
    public partial class ResponseMagnitudeSaveDialog : System.Windows.Controls.UserControl, INavigationDialog
    {
        #region Construction

        public ResponseMagnitudeSaveDialog()
        {
            InitializeComponent();
        }
        #endregion // Construction

        #region Fields

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(ResponseMagnitudeSaveDialog), new FrameworkPropertyMetadata("SAVE RESPONSE MAGNITUDES", FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// Registered without metadata, so FileName is null until text is typed.
        /// </summary>
        public static DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(ResponseMagnitudeSaveDialog));
        public static readonly DependencyProperty MeanResponseMagnitudesProperty = DependencyProperty.Register("MeanResponseMagnitudes", typeof(bool), typeof(ResponseMagnitudeSaveDialog), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty IndividualMeasurementsProperty = DependencyProperty.Register("IndividualMeasurements", typeof(bool), typeof(ResponseMagnitudeSaveDialog), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty BarGraphsProperty = DependencyProperty.Register("BarGraphs", typeof(bool), typeof(ResponseMagnitudeSaveDialog), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        #endregion // Fields

        #region Public Events

        /// <summary>
        /// Both events bubble, so a parent element can react to the dialog's outcome.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent(
            "CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ResponseMagnitudeSaveDialog));

        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent(
            "CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ResponseMagnitudeSaveDialog));

        /// <summary>
        /// Raised when the "accept" is completed
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }
        /// <summary>
        /// A helper method used to raise the Complete event.
        /// </summary>
        void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ResponseMagnitudeSaveDialog.CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Raised when the "cancel" is completed
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        /// <summary>
        /// A helper method used to raise the Complete event.
        /// </summary>
        void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ResponseMagnitudeSaveDialog.CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }
        #endregion // Public Events

        #region Properties

        /// <summary>
        /// Defaults to "SAVE RESPONSE MAGNITUDES" from its registered metadata.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string FileName
        {
            get { return (string)GetValue(FileNameProperty); }
            set { SetValue(FileNameProperty, value); }
        }

        /// <summary>
        /// Each of the three flags defaults to false and is only changed through bindings or
        /// setters.
        /// </summary>
        public bool MeanResponseMagnitudes
        {
            get { return (bool)GetValue(MeanResponseMagnitudesProperty); }
            set { SetValue(MeanResponseMagnitudesProperty, value); }
        }

        public bool IndividualMeasurements
        {
            get { return (bool)GetValue(IndividualMeasurementsProperty); }
            set { SetValue(IndividualMeasurementsProperty, value); }
        }

        public bool BarGraphs
        {
            get { return (bool)GetValue(BarGraphsProperty); }
            set { SetValue(BarGraphsProperty, value); }
        }

        #endregion // Properties

        #region Event Handling

         /// <summary>
         /// The event is raised before navigating, so CompleteAccept handlers run while this
         /// dialog's values are still in place.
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

        private void txtFileName_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
       {
           FileName = txtFileName.Text;
           // btnAccept may still be null if this runs while the XAML is loading, before that field
           // is set.
           if (btnAccept != null)
           {
               // Example: text "" disables Accept and "run1" enables it; whitespace such as " "
               // counts as non-empty.
               if ((txtFileName.Text == null) || (txtFileName.Text == ""))
               {
                   btnAccept.IsEnabled = false;
               }
               else
               {
                   btnAccept.IsEnabled = true;
               }
           }
       }

        #endregion // Event Handling

        #region Public Methods

        /// <summary>
        /// Required by INavigationDialog; nothing is released here.
        /// </summary>
        public void Destroy()
        {
            //Do nothing
        }

        #endregion // Public Methods
    }
}
