/*
 * Lets the user pick a saved report from the active subject's reports folder, which is filtered to
 * .odt files, or start a new one. The list's TemplateItemSelected event stores the item in
 * SelectedTemplate and enables the open button. After closing, DialogResult true with an item
 * means open it; true with null means new.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using CPSProUI.ReportControls;
using System.IO;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for OpenReportWindow.xaml
    /// </summary>
    public partial class OpenReportWindow : Window
    {
        public OpenReportWindow()
        {
            InitializeComponent();

            // Path.Combine adds a separator when needed, so a subject directory "S1" gives
            // "S1\reports".
            string folder = System.IO.Path.Combine(CPSProUI.Providers.SubjectProvider.ActiveSubject.Subject.GetSubjectDirectory(), "reports");
            // The wizard saves its reports as ".odt".
            templatesList.Extension = "*.odt";
            templatesList.TemplatesFolder = folder;
            templatesList.TemplateItemSelected += new RoutedEventHandler(templatesList_TemplateItemSelected);
        }

        void templatesList_TemplateItemSelected(object sender, RoutedEventArgs e)
        {
            TemplateListItem item = e.OriginalSource as TemplateListItem;
            SelectedTemplate = item;
            // A null item, meaning nothing is selected, disables opening.
            btnOpen.IsEnabled = (item != null);
        }

        private void root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                Window.GetWindow(this).DragMove();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnMainMenuClose_Click(object sender, RoutedEventArgs e)
        {
            // Leaves DialogResult unset, so ShowDialog returns false, the same as Cancel.
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        public TemplateListItem SelectedTemplate { get; set; }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // A null SelectedTemplate together with DialogResult true means create a new report.
            SelectedTemplate = null;
            this.DialogResult = true;
            Close();
        }
    }
}
