using CPSCore.CPS;
using CPSProUI.Reporting;
using CPSProUI.i18n;
using System;
using System.Windows.Controls;

namespace CPSProUI.ReportControls.ExamInfo
{
    /// <summary>
    /// A plugin that will generate the exam end time for the report.
    /// </summary>
    [ReportSection("ExamInfo", "ExamEndTime", IconSource = "ExamInformation", OrderIndex = 24)]
    public sealed partial class ExamEndTimeSectionPlugin : ReportSectionPluginBase
    {
        /// <summary>
        /// Creates a new plugin.
        /// </summary>
        public ExamEndTimeSectionPlugin()
        {
            InitializeComponent();
            this.HasOptions = false;
            this.SetTitle(I18n.tr("cpsproi18n_reporting_exam_endtime_plugin_title"));
            this.SetShortTitle(I18n.tr("cpsproi18n_reporting_exam_endtime_plugin_title_short"));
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
            var anchor = field.getAnchor();
            if (anchor != null)
            {
                //For legacy reports the examstart and examend may be off on different charts, find and use earliest exam start and latest exam end on report
                if (this.Charts.Count > 0)
                {
                    // Both trackers start at the first chart, so a single chart gives its own
                    // start and end; the loop compares index 0 with itself harmlessly.
                    Chart startZero = this.Charts[0].Item;
                    Chart lastChart = this.Charts[0].Item;
                    TimeSpan sum = new TimeSpan();
                    for (int i = 0; i < this.Charts.Count; i++)
                    {
                        if (startZero.ExamStart > this.Charts[i].Item.ExamStart)
                        {
                            startZero = this.Charts[i].Item;
                        }
                        // Only a strictly later ExamEnd replaces the tracked chart, so on ties the
                        // first chart in list order wins.
                        if (lastChart.ExamEnd < this.Charts[i].Item.ExamEnd)
                        {
                            lastChart = this.Charts[i].Item;
                        }
                        // TimeSpan is immutable and Add returns a new value, so this result is
                        // discarded and sum stays zero.
                        sum.Add(this.Charts[i].Item.ExamEnd - this.Charts[i].Item.ExamStart);
                    }
                    // Prints the latest end across all charts, not the last chart's end;
                    // ToShortTimeString drops the date, so ends on different days show only the
                    // clock time.
                    anchor.setString(lastChart.ExamEnd.ToShortTimeString());
                }
                else
                {
                    // An empty chart list still fills the field, with the localized "not
                    // available" text instead of being left blank.
                    anchor.setString(I18n.tr("cpsproi18n_general_not_available_label"));
                }
            }
            return null;
        }
    }
}
