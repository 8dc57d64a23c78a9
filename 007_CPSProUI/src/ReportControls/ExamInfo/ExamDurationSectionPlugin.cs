/*
 * Writes the summed duration of all the section's charts into a report text field, or a localized
 * not-available label when there are no charts. GenerateContent adds up each chart's
 * end-minus-start span and then picks either an hours template or a minutes-only localized
 * template for the total.
 */
using NLog;
using System.Windows;
using System.Drawing.Imaging;
using CPSProUI.i18n;
using CPSProUI.Reporting;
using unoidl.com.sun.star.text;

namespace CPSProUI.ReportControls.ExamInfo
{
    [ReportSection("ExamInfo", "ExamDuration", OrderIndex=25, IconSource="ExamInformation")]
    public sealed partial class ExamDurationSectionPlugin : ReportSectionPluginBase
    {
        #region Constructor(s)

        public ExamDurationSectionPlugin()
        {

            InitializeComponent();
            this.HasOptions = false;

            this.SetTitle(I18n.tr("cpsproi18n_reporting_exam_duration_plugin_title"));
            this.SetShortTitle(I18n.tr("cpsproi18n_reporting_exam_duration_plugin_title_short"));

        }

        #endregion

        #region Public Methods

        public override object GenerateContent(OpenOfficeContext ooContext, XTextField field)
        {

            if (field == null || ooContext == null) return null;

            var range = field.getAnchor();

            if (range != null)
            {
                if (this.Charts.Count > 0)
                {
                    // The total starts at zero, and each chart adds only its own ExamEnd minus
                    // ExamStart, so time between charts is not counted.
                    var totalExamTime = new System.TimeSpan();
                    for (System.Int32 i = 0; i < this.Charts.Count; i++)
                    {
                        totalExamTime = totalExamTime.Add(this.Charts[i].Item.ExamEnd - this.Charts[i].Item.ExamStart);
                    }

                    var durnToReport = string.Empty;
                    // Hours is the hours component of the sum, from 0 to 23. For a 1 h 5 min 9 s
                    // total the hours template gets 1, 5 and 9; for 12 min 30 s it is 0, so the
                    // other template gets 12 and 30.
                    if (totalExamTime.Hours > 0)
                    {
                        durnToReport = string.Format(I18n.tr("cpsproi18n_reporting_chart_durn_with_hours"), totalExamTime.Hours.ToString(), totalExamTime.Minutes.ToString(), totalExamTime.Seconds.ToString());
                    }
                    else
                    {
                        durnToReport = string.Format(I18n.tr("cpsproi18n_reporting_chart_durn"), totalExamTime.Minutes.ToString(), totalExamTime.Seconds.ToString());
                    }

                    range.setString(durnToReport);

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
