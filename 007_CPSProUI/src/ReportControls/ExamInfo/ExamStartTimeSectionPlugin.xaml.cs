using CPSCore.CPS;
using CPSProUI.Reporting;
using CPSProUI.i18n;
using System;
using System.Windows.Controls;

namespace CPSProUI.ReportControls.ExamInfo
{
    /// <summary>
    /// A plugin that will generate the exam start time for the report.
    /// </summary>
    [ReportSection("ExamInfo", "ExamStartTime", IconSource = "ExamInformation", OrderIndex = 23)]
    public sealed partial class ExamStartTimeSectionPlugin : ReportSectionPluginBase
    {
        /// <summary>
        /// Creates a new plugin.
        /// </summary>
        public ExamStartTimeSectionPlugin()
        {
            InitializeComponent();
            this.HasOptions = false;
            this.SetTitle(I18n.tr("cpsproi18n_reporting_exam_starttime_plugin_title"));
            this.SetShortTitle(I18n.tr("cpsproi18n_reporting_exam_starttime_plugin_title_short"));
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
                    for (int i=0; i< this.Charts.Count; i++)
                    {
                        // Only a strictly earlier ExamStart replaces the tracked chart, so on ties
                        // the first chart in list order wins.
                        if(startZero.ExamStart > this.Charts[i].Item.ExamStart)
                        {
                            startZero = this.Charts[i].Item;
                        }
                        if (lastChart.ExamEnd < this.Charts[i].Item.ExamEnd)
                        {
                            lastChart = this.Charts[i].Item;
                        }
                        // TimeSpan is immutable and Add returns a new value, so this result is
                        // discarded and sum stays zero.
                        sum.Add(this.Charts[i].Item.ExamEnd - this.Charts[i].Item.ExamStart);
                    }
                    // Prints the earliest start across all charts; ToShortTimeString drops the
                    // date, so only the clock time appears.
                    anchor.setString(startZero.ExamStart.ToShortTimeString());
                }
                else
                {
                    anchor.setString(I18n.tr("cpsproi18n_general_not_available_label"));
                }
            }
            return null;
        }
    }
}
