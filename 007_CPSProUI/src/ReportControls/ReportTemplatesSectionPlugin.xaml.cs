/*
 * Lets the user pick, create or edit a report template. The constructor points the embedded
 * TemplatesList at the profile's "folders.templates" folder and subscribes to its selection event.
 * Each selection updates SelectedTemplate, the edit button and IsValid, so the section is valid
 * only while a template is selected. After a new template is created, the list is rescanned and
 * the new file is selected by name.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Prinonia.Core;
using Prinonia.Core.Config;
using CPSProUI.Providers;
using CPSProUI.Reporting;

namespace CPSProUI.ReportControls
{
    /// <summary>
    /// Interaction logic for ReportTemplatesSectionPlugin.xaml
    /// </summary>
    public sealed partial class ReportTemplatesSectionPlugin : ReportSectionPluginBase
    {
		private readonly UserProfileManager _profileManager;

        #region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="ReportTemplatesSectionPlugin" /> class.
		/// </summary>
		/// <param name="profileManager">The profile manager.</param>
        public ReportTemplatesSectionPlugin(UserProfileManager profileManager)
        {
			_profileManager = profileManager;
            
            InitializeComponent();

            this.HasOptions = true;

            SetTitle(i18n.I18n.tr("cpsproi18n_report_template_dialog_title"));
            SetShortTitle(i18n.I18n.tr("cpsproi18n_report_template_dialog_title_short"));

            // A missing setting yields "". That value clears the list and leaves it empty.
            var path = (string)((IConfigNode)_profileManager.CurrentProfile.Config).GetValue("folders.templates", "");

            this.templatesList.TemplatesFolder = path;
			this.templatesList.TemplateItemSelected += new RoutedEventHandler(templatesList_TemplateItemSelected);

            // The section starts invalid until the list reports a selection.
            this.IsValid = false;
        }

        void templatesList_TemplateItemSelected(object sender, RoutedEventArgs e)
        {
            // The list raises its event with the chosen item as the source. A cleared selection
            // yields no TemplateListItem, which disables editing and invalidates the section.
            this.SelectedTemplate = e.OriginalSource as TemplateListItem;

            this.btnEditTemplate.IsEnabled = this.SelectedTemplate != null;
            this.IsValid = this.SelectedTemplate != null;
        }

        #endregion

        #region Properties

		public TemplateListItem SelectedTemplate { get; set; }

		#endregion

		#region Event Handlers

		private void btnNewTemplate_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new TemplateEditor();
			dlg.TemplateFile = string.Empty;
			dlg.Owner = Application.Current.MainWindow;
			dlg.ShowDialog();

			// The editor may have saved a new file, so the folder is scanned again before
			// searching.
			templatesList.RefreshTemplates();

			foreach (var item in templatesList.Templates)
			{
				// Matching compares names without extensions and ignores case, so a saved
				// "C:\t\Invoice.ott" selects an item named "invoice". Setting the list's
				// SelectedTemplate also raises its selection event, which updates IsValid and the
				// edit button.
				if (string.Compare(item.TemplateName, Path.GetFileNameWithoutExtension(dlg.TemplateFile), true) == 0)
				{
					templatesList.SelectedTemplate = item;
					SelectedTemplate = item;
					break;
				}
			}
		}

		private void btnEditTemplate_Click(object sender, RoutedEventArgs e)
		{
            var fileName = string.Empty;

            if (this.SelectedTemplate != null)
            {
                fileName = this.SelectedTemplate.FileName;

                var dlg = new TemplateEditor() { TemplateFile = fileName, Owner = Application.Current.MainWindow };
                dlg.ShowDialog();
            }
		}

		/// <summary>
		/// The controls are swapped for the loading panel before leaving; the section then accepts
		/// navigation like the base.
		/// </summary>
		public override bool NotifyNavigateAway()
		{
			pnlControls.Visibility = Visibility.Collapsed;
			pnlLoading.Visibility = Visibility.Visible;

			return base.NotifyNavigateAway();
		}

		#endregion
	}
}
