/*
 * Lets the user choose a name for saving a report template in the profile's templates folder,
 * either by typing it or by clicking an existing template. Typing keeps SelectedTemplate matched
 * to any existing template with the same name, ignoring case and extension. Save then asks for
 * confirmation before overwriting a match, or builds a new .ott path when there is none. After
 * DialogResult true, SelectedTemplate is the existing item to overwrite or a new TemplateListItem
 * for a new file.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using CPSProUI.ReportControls;
using System.IO;
using Prinonia.Core.Config;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for SaveReportTemplateWindow.xaml
    /// </summary>
    public partial class SaveReportTemplateWindow : Window
    {
        /// <summary>
        /// Stored so that Save can build the full path of a new template.
        /// </summary>
        private string _templatesFolder;

        public SaveReportTemplateWindow()
        {
            InitializeComponent();
            _templatesFolder = (string)Global.UserProfileManager.CurrentProfile.Config.GetValue("folders.templates", "");

            templatesList.TemplatesFolder = _templatesFolder;
            templatesList.TemplateItemSelected += new RoutedEventHandler(templatesList_TemplateItemSelected);
        }

        void templatesList_TemplateItemSelected(object sender, RoutedEventArgs e)
        {
            TemplateListItem item = e.OriginalSource as TemplateListItem;
            SelectedTemplate = item;

            // An empty selection leaves the typed name alone.
            if (item == null)
            {
                return;
            }

            // Setting Text raises TextChanged, which matches the name again and reselects this
            // item.
            txtTemplateName.Text = item.TemplateName;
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
            Close();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // If nothing is selected, Save looks again for an existing template with the typed
            // name, so that an overwrite is still confirmed.
            if (templatesList.SelectedTemplate == null)
            {
                foreach (TemplateListItem t in templatesList.Templates)
                {
                    if (string.Compare(t.TemplateName, System.IO.Path.GetFileNameWithoutExtension(txtTemplateName.Text), true) == 0)
                    {
                        templatesList.SelectedTemplate = t;
                        SelectedTemplate = t;
                        break;
                    }
                }
            }

            if (templatesList.SelectedTemplate == null)
            {
                //save new
                string fileName = System.IO.Path.GetFileNameWithoutExtension(txtTemplateName.Text) + ".ott";

                // A separator is added only when missing, so folder "T" gives "T\Summary.ott" and
                // "T\" gets no second backslash.
                if (!_templatesFolder.EndsWith("\\"))
                {
                    fileName = "\\" + fileName;
                }

                fileName = _templatesFolder + fileName;

                // Only the path and current time go into the item; nothing is written to disk
                // here.
                TemplateListItem sel = new TemplateListItem(fileName, DateTime.Now);
                SelectedTemplate = sel;
                this.DialogResult = true;
                Close();
            }
            else
            {
                //verify overwrite
                MessageBoxResult res = NavigationManager.ShowConfirmation(i18n.I18n.tr("cpsproi18n_report_template_confirm_overwrite"), i18n.I18n.tr("cpsproi18n_report_template_confirm_overwrite_title"));
                // Any answer other than Yes keeps the window open so the name can be changed.
                if (res == MessageBoxResult.Yes)
                {
                    this.DialogResult = true;
                    Close();
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        public TemplateListItem SelectedTemplate { get; set; }

        private void txtTemplateName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both selections are cleared first, so an edited name that no longer matches drops
            // the old selection.
            SelectedTemplate = null;
            templatesList.SelectedTemplate = null;

            foreach (TemplateListItem t in templatesList.Templates)
            {
                if (string.Compare(t.TemplateName, System.IO.Path.GetFileNameWithoutExtension(txtTemplateName.Text), true) == 0)
                {
                    templatesList.SelectedTemplate = t;
                    SelectedTemplate = t;
                    break;
                }
            }

            // A name made only of whitespace keeps Save disabled.
            btnSave.IsEnabled = txtTemplateName.Text.Trim().Length > 0;
        }
    }
}
