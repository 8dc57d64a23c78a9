using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// All print handling UI (anything that has an associated sub-dialog on the print dialog) 
    /// need to inherit from this plug-in class.
    /// </summary>
    public class PrintDialogPlugin : UserControl
    {
        /// <summary>
        /// CanPrint DependencyProperty
        /// </summary>
        public static readonly DependencyProperty CanPrintProperty = DependencyProperty.Register("CanPrint", typeof(bool), typeof(PrintDialogPlugin),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
            new PropertyChangedCallback(CanPrintPropertyChanged)));

        /// <summary>
        /// Default constructor
        /// </summary>
        public PrintDialogPlugin() { }


        /// <summary>
        /// The header text to be displayed
        /// </summary>
        public virtual string Header
        {
            get { return _header; }
            protected set { _header = value; }
        }

        /// <summary>
        /// The interstitial message to be displayed while the data is generated and before printing
        /// </summary>
        public virtual string InterstitialMessage
        {
            get { return _interstitialMessage; }
            protected set { _interstitialMessage = value; }
        }

        /// <summary>
        /// The key used for the individual list item's preferences
        /// </summary>
        public virtual string PreferenceKey
        {
            get { return _preferenceKey; }
            protected set { _preferenceKey = value; }
        }

        /// <summary>
        /// The file name of the print settings
        /// </summary>
        public virtual string SettingsFilename
        {
            get { return _settingsFilename; }
            protected set { _settingsFilename = value; }
        }

        /// <summary>
        /// (OPTIONAL) Returns the print dialog's advanced options for the underlying 
        /// UserForm's Preferences / Print Settings
        /// </summary>
        /// <returns></returns>
        public virtual FrameworkElement GetAdvancedOptions()
        {
            return null;
        }

        /// <summary>
        /// Indicates whether the PrintDialogPlugin derivative is able to print
        /// </summary>
        public bool CanPrint
        {
            get { return (bool)GetValue(CanPrintProperty); }
            set { this.SetValue(CanPrintProperty, value); }
        }

        /// <summary>
        /// CanPrint notification handler
        /// </summary>
        /// <param name="o"></param>
        /// <param name="dpcea"></param>
        private static void CanPrintPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs dpcea)
        {
            if (o is PrintDialogPlugin)
            {
                (o as PrintDialogPlugin).CanPrintChanged((bool)(dpcea.NewValue));
            }
        }

        /// <summary>
        /// Notification handler for when the CanPrint value is changed for the current plug-in
        /// </summary>
        /// <param name="newValue"></param>
        protected virtual void CanPrintChanged(bool newValue)
        {
           
        }


        /// <summary>
        /// The header text to be displayed
        /// </summary>
        private string _header = string.Empty;

        /// <summary>
        /// The interstitial message to be displayed while the data is generated and before printing
        /// </summary>
        private string _interstitialMessage = string.Empty;


        /// <summary>
        /// The key used for the individual list item's preferences
        /// </summary>
        private string _preferenceKey = "printing";

        /// <summary>
        /// The file name of the print settings
        /// </summary>
        private string _settingsFilename = "general-print-settings.xml";

        /// <summary>
        /// (OPTIONAL) Handles print cancel events from the print dialog
        /// </summary>
        /// <remarks>Does not function like the plugin chain, THIS WILL NOT BE STOPPED IF IT'S DOING THE PRINTING</remarks>
        public virtual void OnCancel() { }

        /// <summary>
        /// (OPTIONAL) Handles print error events from the print dialog
        /// </summary>
        /// <remarks>Does not function like the plugin chain, THIS WILL NOT BE STOPPED IF IT'S DOING THE PRINTING</remarks>
        public virtual void OnError(Exception reason) { }

        /// <summary>
        /// (OPTIONAL) Handles the print complete event from the print dialog
        /// </summary>
        /// <remarks>Does not function like the plugin chain, THIS WILL NOT BE STOPPED IF IT'S DOING THE PRINTING</remarks>
        public virtual void OnComplete() { }

        /// <summary>
        /// (ONLY VALID WHEN CREATED THROUGH CPSPROUI's UIUTILITIES!)
        /// The Required'ish Print method to produce a DocumentPaginator
        /// </summary>
        /// <returns>A DocumentPaginator to be printed (null if not)</returns>
        /// <param name="pageSize">The size of the page</param>
        /// <param name="pageMargin">The margin of the page</param>
        public virtual DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin) { return null; }
    }
}
