using System.Windows;
using System.Windows.Controls;
using CPSProUI.Providers;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Edits the chart watermark settings (styling.chart-watermark.*) of the active profile: type,
    /// text, text size and colour, image and its scaling, and opacity. The chart binds the same
    /// settings, so a change shows on open charts at once.
    /// </summary>
    public partial class WatermarkSetupControl : UserControl
    {
        public WatermarkSetupControl()
        {
            InitializeComponent();
        }

        private void btnBrowseImage_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "Images (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All Files (*.*)|*.*",
                FileName = txtImagePath.Text
            };
            if (dlg.ShowDialog() == true)
            {
                ActiveConfigProvider.Instance.SetValue("styling.chart-watermark.image.path", dlg.FileName);
            }
        }
    }
}
