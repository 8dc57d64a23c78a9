/*
 * Final section of the report wizard: it sets localized titles and an empty description, and each
 * time it is navigated to it shows the report title taken from the wizard dialog.
 */
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.ReportControls
{
    /// <summary>
    /// Interaction logic for ReportFinishSectionPlugin.xaml
    /// </summary>
    public sealed partial class ReportFinishSectionPlugin : ReportSectionPluginBase
    {
        public ReportFinishSectionPlugin()
        {
            InitializeComponent();
            // Without HasOptions, PluginStack.Add would discard this section.
            HasOptions = true;
            this.SetTitle(CPSProUI.i18n.I18n.tr("cpsproi18n_report_finishsection_plugin_title"));
            this.SetShortTitle(CPSProUI.i18n.I18n.tr("cpsproi18n_report_finishsection_plugin_title_short"));
            this.SetUserDescription("");
        }
        public ReportWizardDialog WizardDialog { get; set; }
        public override void NotifyNavigate()
        {
            if (WizardDialog != null)
            {
                // Reads the title again on every visit, so edits made on earlier pages show up.
                lblReportTitle.Content = WizardDialog.GetReportTitle();
            }
        }
    }
}
