/*
 * Lets the user open a report template from the profile's templates folder, start a new one, or
 * delete the selected one. The list control reports each selection through TemplateItemSelected,
 * which stores the item in SelectedTemplate and enables the open and delete buttons. After
 * closing, DialogResult true with an item means open that template; true with null means create a
 * new one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CPSProUI.ReportControls;
using Prinonia.Core.Config;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for OpenReportTemplateWindow.xaml
    /// </summary>
    public partial class OpenReportTemplateWindow : Window
    {
        public OpenReportTemplateWindow()
        {
            InitializeComponent();

            // The setting defaults to an empty string when missing; the cast expects the stored
            // value to be a string.
            string folder = (string)Global.UserProfileManager.CurrentProfile.Config.GetValue("folders.templates", "");
            templatesList.TemplatesFolder = folder;
            templatesList.TemplateItemSelected += new RoutedEventHandler(templatesList_TemplateItemSelected);
        }

        void templatesList_TemplateItemSelected(object sender, RoutedEventArgs e)
        {
            TemplateListItem item = e.OriginalSource as TemplateListItem;
            SelectedTemplate = item;
            // A null item, meaning nothing is selected, disables both actions.
            btnOpen.IsEnabled = (item != null);
            btnDelete.IsEnabled = (item != null);
        }

        private void root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single press starts DragMove, so a double click does not begin a window drag.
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
            this.DialogResult = false;
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        public TemplateListItem SelectedTemplate { get; set; }

        private void btnNew_Click(object sender, RoutedEventArgs e)
        {
            // A null SelectedTemplate together with DialogResult true is the signal for a new
            // template.
            SelectedTemplate = null;
            this.DialogResult = true;
            Close();
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTemplate != null)
            {
                string errors = null;
                int result = FileOperations.DeleteItems(new string[]{ SelectedTemplate.FileName }, out errors);

                // A nonzero result counts as failure. The list is refreshed and the selection
                // cleared only when the result is zero.
                if (result != 0)
                {
                    // The error is shown only when errors differs from the empty string.
                    if (errors != string.Empty)
                    {
                        errors = string.Format(i18n.I18n.tr("cpsproi18n_error_deleting_template"), errors);
                        NavigationManager.ShowError(errors, string.Empty);
                    }
                }
                else
                {
                    templatesList.RefreshTemplates();
                    SelectedTemplate = null;
                }
            }
            else
            {
                // Clicking Delete with nothing selected just disables the button.
                btnDelete.IsEnabled = false;
            }
        }
    }
}
