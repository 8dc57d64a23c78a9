/*
 * Sets up a questions template report section with an options panel and fixed English titles; it
 * overrides no base member and carries no ReportSection attribute.
 */
using NLog;
using CPSPro = CPSCore.CPS;

using unoidl.com.sun.star.text;
using CPSProUI.Reporting;

namespace CPSProUI.ReportControls.Questions
{
    public sealed partial class QuestionTemplateSectionPlugin : ReportSectionPluginBase
    {

        public QuestionTemplateSectionPlugin()
        {

            InitializeComponent();
            this.HasOptions = true;

            this.SetTitle("Questions Template");
            this.SetShortTitle("Questions Template");

        }

    }

}
