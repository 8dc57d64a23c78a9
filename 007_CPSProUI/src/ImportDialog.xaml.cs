/*
 * Shows the progress of an import as a message and a progress bar. OnProgress turns a completed
 * count and a total into a percentage capped at 100 and applies it on the control's UI thread, so
 * it can be called from another thread. Once the bar reaches 100 while the control is visible, it
 * pauses for one second and then calls NavigationManager.Navigate.
 */
using CPSProUI.DialogControls;
using CPSProUI.i18n;
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ImportDialog.xaml
    /// </summary>
    public partial class ImportDialog : UserControl, INavigationDialog
    {
        /// <summary>
        /// Instantiate an instance of <see cref="ImportDialog"/>.
        /// </summary>
        public ImportDialog()
        {
            InitializeComponent();
        }

        #region UI Events
        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// The default header is looked up through I18n.tr once, when the dependency property is
        /// registered during static initialization, so it keeps the translation in effect at that
        /// moment.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(ImportDialog), new FrameworkPropertyMetadata(I18n.tr("cpsproi18n_importdialog__header"), FrameworkPropertyMetadataOptions.None));
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        #endregion
        #region Public Methods

        /// <summary>
        ///  Set the current progress of the import.
        /// </summary>
        /// <param name="message">Message to show, or null to keep the current one</param>
        /// <param name="count">Number of items completed</param>
        /// <param name="total">Total number of items.</param>
        public void OnProgress(string message, int count, int total)
        {
            // The percentage stays 0 when total is zero or negative, which avoids dividing by
            // zero. For example, count 3 of total 4 gives 75, and count 5 of total 4 gives 125,
            // which is capped at 100.
            double percent = 0;
            if (total > 0)
            {
                percent = Convert.ToDouble(count) / Convert.ToDouble(total);
                percent = percent * 100;
                if (percent > 100)
                    percent = 100;
            }
            // Dispatcher.Invoke runs the update synchronously on the control's thread, so a
            // worker-thread caller blocks until the message and bar are set.
            Dispatcher.Invoke(new Action(() =>
            {
                if (message != null)
                    lblMessage.Content = message;
                pbZipProgress.Value = percent;
                // Processes pending window messages so the new bar value can be drawn before the
                // pause below.
                System.Windows.Forms.Application.DoEvents();
                // Navigation happens only at full progress and only while the control is shown, so
                // late or repeated 100% reports on a hidden dialog do nothing beyond setting the
                // bar.
                if (percent >= 100 && IsVisible)
                {
                    System.Threading.Thread.Sleep(1000);
                    NavigationManager.Navigate();
                }
            }), DispatcherPriority.Normal, (object[])null);
        }
        #endregion

        #region INavigationDialog
        public void Destroy()
        {

        }
        #endregion        
    }
}
