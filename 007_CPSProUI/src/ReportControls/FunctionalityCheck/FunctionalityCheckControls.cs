using CPSProUI.Controls;
using CPSProUI.Reporting;
using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Analysis;
using Prinonia.Polygraph.Inputs;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.ReportControls.FunctionalityCheck
{
    [ReportSection("FunctionalityCheck", ID, IconSource = "ExamInformation", OrderIndex = 22)]
    public sealed partial class LastSensorInfoSectionPlugin : ReportSectionPluginBase
    {
        /// <summary>
        /// Field identifier this section registers under; the three sections in this file share
        /// category, icon and OrderIndex 22 and differ by this ID, their title and the provider
        /// value they write.
        /// </summary>
        const string ID = "LastSensorInfo";

        public LastSensorInfoSectionPlugin()
        {
            InitializeComponent();
            // No options panel: the value always comes from the current instrument check, so there
            // is nothing to configure and the section is usable as soon as it is added.
            this.HasOptions = false;
            this.SetTitle("Sensor Info");
            this.SetShortTitle("Sensor Info");
        }
        
        /// <summary>
        /// Generates the contents of the report section plugin.
        /// </summary>
        /// <param name="ooContext">The active OpenOffice context.</param>
        /// <param name="field">The <see cref="unoidl.com.sun.star.text.XTextField"/> that should be replaced with content.</param>
        /// <returns>A T object to the written to the report after complete.</returns>
        public override object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            //Ensure there is a field to populate
            if (field is null || ooContext == null)
            {
                // A missing field or context writes nothing. The context itself is never used
                // below; it is only part of the precondition.
                return null;
            }

            // The anchor is the text range the field occupies; setString replaces that range, so
            // the field becomes plain text.
            var anchor = field.getAnchor();     //Get the text anchor for the field

            //Ensure the anchor isn't null
            if (anchor != null)
            {
                var provider = CPSProUI.Providers.FunctionalityCheckProvider.Instance;
                if (provider.CheckExists)
                {
                    // Only reached when a check exists; otherwise the shared localized "not
                    // available" label goes in, so the field is never left holding its
                    // placeholder.
                    anchor.setString(provider.LastCheckSensorInfo);
                }
                else
                {
                    anchor.setString(CPSProUI.i18n.I18n.tr("cpsproi18n_general_not_available_label"));
                }
            }
            
            // All content is written directly into the anchor, so nothing is handed back for the
            // caller to insert.
            return null;    //Nothing will be written at this time
        }
    }

    [ReportSection("FunctionalityCheck", ID, IconSource = "ExamInformation", OrderIndex = 22)]
    public sealed partial class LastExaminerSectionPlugin : ReportSectionPluginBase
    {
        const string ID = "LastExaminer";

        public LastExaminerSectionPlugin()
        {
            InitializeComponent();
            this.HasOptions = false;
            this.SetTitle("Examiner");
            this.SetShortTitle("Examiner");
        }

        /// <summary>
        /// Generates the contents of the report section plugin.
        /// </summary>
        /// <param name="ooContext">The active OpenOffice context.</param>
        /// <param name="field">The <see cref="unoidl.com.sun.star.text.XTextField"/> that should be replaced with content.</param>
        /// <returns>A T object to the written to the report after complete.</returns>
        public override object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            //Ensure there is a field to populate
            if (field is null || ooContext == null)
            {
                return null;
            }

            var anchor = field.getAnchor();     //Get the text anchor for the field

            //Ensure the anchor isn't null
            if (anchor != null)
            {
                var provider = CPSProUI.Providers.FunctionalityCheckProvider.Instance;
                if (provider.CheckExists)
                {
                    // Examiner from the most recent check, taken from the same shared provider
                    // instance as the other two sections.
                    anchor.setString(provider.LastCheckExaminer);
                }
                else
                {
                    anchor.setString(CPSProUI.i18n.I18n.tr("cpsproi18n_general_not_available_label"));
                }
            }

            return null;    //Nothing will be written at this time
        }
    }


    [ReportSection("FunctionalityCheck", ID, IconSource = "ExamInformation", OrderIndex = 22)]
    public sealed partial class LastDateSectionPlugin : ReportSectionPluginBase
    {
        const string ID = "LastDate";

        public LastDateSectionPlugin()
        {
            InitializeComponent();
            this.HasOptions = false;
            this.SetTitle("Exam Date");
            this.SetShortTitle("Exam Date");
        }

        /// <summary>
        /// Generates the contents of the report section plugin.
        /// </summary>
        /// <param name="ooContext">The active OpenOffice context.</param>
        /// <param name="field">The <see cref="unoidl.com.sun.star.text.XTextField"/> that should be replaced with content.</param>
        /// <returns>A T object to the written to the report after complete.</returns>
        public override object GenerateContent(OpenOfficeContext ooContext, unoidl.com.sun.star.text.XTextField field)
        {
            //Ensure there is a field to populate
            if (field is null || ooContext == null)
            {
                return null;
            }

            var anchor = field.getAnchor();     //Get the text anchor for the field

            //Ensure the anchor isn't null
            if (anchor != null)
            {
                var provider = Providers.FunctionalityCheckProvider.Instance;
                if (provider.CheckExists)
                {
                    // Format "MMM, dd yyyy" uses the current culture's month names, e.g. a check
                    // on 5 March gives "Mar, 05 yyyy" with the year filled in.
                    anchor.setString(provider.LastCheckDate.ToString("MMM, dd yyyy"));
                }
                else
                {
                    anchor.setString(CPSProUI.i18n.I18n.tr("cpsproi18n_general_not_available_label"));
                }
            }
            
            return null;    //Nothing will be written at this time
        }
    }
}
