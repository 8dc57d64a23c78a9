/*
 * Writes the date of the earliest exam among the section's charts into a report text field, or a
 * localized not-available label when there are no charts. The constructor builds the control with
 * no options panel and fixed English titles, and GenerateContent scans Charts for the smallest
 * ExamStart before writing into the field's anchor.
 */
using NLog;
using System.Windows;
using CPSProUI.i18n;
using CPSProUI.Reporting;
using unoidl.com.sun.star.text;

namespace CPSProUI.ReportControls.ExamInfo
{
    [ReportSection("ExamInfo", "ExamDate", OrderIndex = 22, IconSource = "ExamInformation")]
    public sealed partial class ExamDateSectionPlugin : ReportSectionPluginBase
    {
        #region Constructor(s)

        public ExamDateSectionPlugin()
        {

            InitializeComponent();
            this.HasOptions = false;

            this.SetTitle("Exam Date");
            this.SetShortTitle("Exam Date");

        }

        #endregion

        #region Public Methods

        public override object GenerateContent(OpenOfficeContext ooContext, XTextField field)
        {

            // With no field or context nothing is written; every path returns null because the
            // output goes straight into the document.
            if (field == null || ooContext == null) return null;

            var range = field.getAnchor();

            if (range != null)
            {
                if (this.Charts.Count > 0)
                {
                    var firstExam = this.Charts[0].Item;
                    for (System.Int32 i = 0; i < this.Charts.Count; i++)
                    {
                        // The strict comparison keeps the earlier-listed chart when start times
                        // tie.
                        if (firstExam.ExamStart > this.Charts[i].Item.ExamStart) firstExam = this.Charts[i].Item;
                    }

                    range.setString(firstExam.ExamStart.Date.ToString("MMM, dd yyyy"));

                }
                else
                {
                    range.setString(I18n.tr("cpsproi18n_general_not_available_label"));
                }
            }
            return null;
        }

        #endregion

    }

}
