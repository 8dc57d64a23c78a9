/*
 * Window code-behind that passes user actions to an IEliteFirmwareBurnerViewModel kept in
 * DataContext. Building the window stores the view model and asks it to read the device's current
 * firmware versions. The select button opens a file picker and hands the chosen path to the view
 * model, showing a localized error box if loading throws. The burn button starts the burn.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;

using Prinonia.Polygraph;

using CPSProUI.WindowControls;

namespace elitefirmwareburner_ui
{
    /// <summary>
    /// Interaction logic for EliteFirmwareBurnerView.xaml
    /// </summary>
    public partial class EliteFirmwareBurnerView : FusionWindow
    {
        public EliteFirmwareBurnerView(IEliteFirmwareBurnerViewModel viewModel)
        {
            InitializeComponent();
            VM = viewModel;
            // Null-conditional, so the parameterless constructor, which passes null, still builds
            // a window with no view model.
            VM?.GetDeviceFirmwareInfo();
        }

        public EliteFirmwareBurnerView() : this(null)
        {
        }

        public IEliteFirmwareBurnerViewModel VM
        {
            get => DataContext as IEliteFirmwareBurnerViewModel;
            set
            {
                DataContext = value;
            }
        }

        private void SelectFirmware_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                DefaultExt = ".cpfw",
                Filter = "Elite Firmware Files (*.cpfw)|*.cpfw",
                InitialDirectory = CPSEliteInstrument.GetFirmwarePath()
            };

            var result = openFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool, so both cancel (false) and null skip loading.
            if (result == true)
            {
                try
                {
                    VM?.SelectFirmwareBundle(openFileDialog.FileName);
                }
                catch
                {
                    // Any exception from opening or parsing the file ends here; the view model may
                    // already hold partial state.
                    MessageBox.Show(this, CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_loading_file", openFileDialog.FileName),
                        CPSProUI.i18n.I18n.tr("cpsproi18n_global__general_error_title"), MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BurnFirmware_OnClick(object sender, RoutedEventArgs e)
        {
            VM?.BurnFirmware();
        }

        private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
