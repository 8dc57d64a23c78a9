using System.Windows;
using System.Diagnostics;
using CPSProUI.i18n;

namespace CPSProUI.Commands
{
    public static class Reporting
    {
        /// <summary>
        /// Command to Generate a new report for the active subject.
        /// 
        /// <remarks>
        /// The Active Subject is meant to reference the current subject CPSpro is showing,
        /// not the subject telemetry is attached to. Therefore there has to be an active
        /// subject, even if it is just a blank one that the examiner typed in the 'active' name
        /// </remarks>
        /// </summary>
        public static Command ReportCommand = new Command
        (
            (parameter) =>
            {
                // Without an active subject the command does nothing and gives no message.
                if (!UIContext.CurrentContext.HasSubject) //0004868: active subject needs to be verified
                    return;

                NavigationManager.ShowPolygraphReportsWizard();
            },
            // Broadcasting the 'Active' subject because the control is refrencing active subject, it can be 
            // a new subject and not the Actual subject.
            CommandBroadcaster.ActiveSubject
        );

        /// <summary>
        /// View Existing Reports
        /// 
        /// 0004971: Treatment - Suppress Automatically loading default report.
        /// </summary>
        public static Command ViewReports = new Command
        (
            (parameter) =>
            {
                if (!UIContext.CurrentContext.HasSubject) //0004868: active subject needs to be verified
                    return;

                // The wizard opens only when the dialog is accepted with no template chosen. A
                // chosen template's file opens with its associated program.
                var o = new OpenReportWindow();
                // .Value assumes ShowDialog returns a value, which WPF does once the window
                // closes.
                if (o.ShowDialog().Value)
                {
                    var chosenTemplate = o.SelectedTemplate;
                    if (chosenTemplate == null)
                    {
                        // Open Generate Report Wizard
                        NavigationManager.ShowReportWizardDialog();
                    }
                    else
                    {
                        Process.Start(new ProcessStartInfo(chosenTemplate.FileName) { UseShellExecute = true });
                    }
                    
                }
            },
            // Broadcasting the 'Active' subject because the control is refrencing active subject, it can be 
            // a new subject and not the Actual subject.
            CommandBroadcaster.ActiveSubject
        );
    }
}
