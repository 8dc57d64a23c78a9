using CPSProUI.Reporting;
using System;
using System.Windows.Controls;

namespace CPSProUI.ReportControls.ExamInfo
{
    /// <summary>
    /// A plugin that will generate the name of the examiner for the report.
    /// </summary>
    [ReportSection("ExamInfo", "ExaminerName", IconSource = "ExamInformation", OrderIndex = 21)]
    public sealed partial class ExaminerNameSectionPlugin : ReportSectionPluginBase
    {
        /// <summary>
        /// Creates a new plugin.
        /// </summary>
        public ExaminerNameSectionPlugin()
        {
            InitializeComponent();
            this.HasOptions = false;
            this.SetTitle("Exminer Name");
            this.SetShortTitle("Examiner Name");
        }

        /// <summary>
        /// Generates the text for this plugin.
        /// </summary>
        /// <param name="ooContext"></param>
        /// <param name="field"></param>
        /// <returns></returns>
        public override object GenerateContent(Reporting.OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            if (field == null || ooContext == null)
                return null;
            // An empty or whitespace-only configured name falls back to the Windows account name,
            // so the field is never left blank.
            String name = Global.UserProfileManager.CurrentProfile.Config.GetString("account.examiner-name");
            if (String.IsNullOrWhiteSpace(name))
            {
                name = System.Environment.UserName;
            }

            var anchor = field.getAnchor();
            // This call runs before the null check below, so a null anchor throws here rather than
            // being skipped.
            anchor.getString();
            if (anchor != null)
            {
                // Replaces the field's placeholder text in the document with the name.
                anchor.setString(name);
            }
            anchor.getString();
            return null;
        }
    }
}
