/*
 * Gathers the print jobs chosen in a print options control. The child plugins declared in its
 * markup are checked in a fixed order, and the enabled ones are grouped under one general-options
 * container, which is left out when empty. The charts plugin is added separately, only when it has
 * selected charts. User measurements join the group only if a subject was active at construction
 * and the checkbox is ticked. The Loaded handler enables that checkbox only when the active
 * subject has stored measurements.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;


using CPSProUI.i18n;
using Prinonia.Polygraph.Analysis;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintMasterPlugin.xaml
    /// </summary>
    public partial class PrintMasterPlugin : UserControl
    {
        /// <summary>
        /// Created only when a subject is active at construction, so it can be null.
        /// GetGeneralPrintingPlugin checks for that.
        /// </summary>
        private PrintUserMeasurementPlugin m_UserMeasurementsPlugin;

        public PrintMasterPlugin()
        {
            this.InitializeComponent();
            if (UIContext.CurrentContext.HasSubject)
            {
                this.m_UserMeasurementsPlugin = new PrintUserMeasurementPlugin(CPSProUI.Providers.SubjectProvider.ActiveSubject);
            }
        }

        /// <summary>
        /// The order of the AddPlugin calls below is the order of the general sections. Returns
        /// null rather than an empty container when nothing is enabled, so callers must check the
        /// result.
        /// </summary>
        private PrintDialogPlugin GetGeneralPrintingPlugin()
        {
            //General printing sections:
            MultiplePrintDialogPluginContainer plugins = new MultiplePrintDialogPluginContainer();
            plugins.SetHeader(I18n.tr("cpsproi18n_printing_masterprintplugin__printgeneralprintoptions"));
            plugins.SetInterstitialMessage(I18n.tr("cpsproi18n_printing_masterprintplugin__printingobjects"));

            //Subject profiles:
            if (theSubjectProfilesPlugin.IsEnabled)
            {
                plugins.AddPlugin(this.theSubjectProfilesPlugin);
            }

            //Question lists:
            if (theQuestionListPlugin.IsEnabled)
            {
                plugins.AddPlugin(this.theQuestionListPlugin);
            }

            //Numerical Scoresheets:
            if (theNumericalPlugin.IsEnabled)
            {
                plugins.AddPlugin(this.theNumericalPlugin);
            }

            //Response Magnitudes:
            if (theRespMagsPlugin.IsEnabled)
            {
                plugins.AddPlugin(this.theRespMagsPlugin);
            }

            //OSS:
            if (theOSSPlugin.IsEnabled)
            {
                plugins.AddPlugin(this.theOSSPlugin);
            }

            //ESS:
            if (theESSPlugin.IsEnabled)
            {
                plugins.AddPlugin(this.theESSPlugin);
            }

            //Probabilities:
            if (theProbabilitiesPlugin.IsEnabled)
            {
                plugins.AddPlugin(this.theProbabilitiesPlugin);
            }

            // IsChecked is a nullable bool, so comparing with true treats the indeterminate state
            // as unchecked.
            if (this.chkIncludeUserMeasurements.IsChecked == true && this.m_UserMeasurementsPlugin != null)
            {
                plugins.AddPlugin(this.m_UserMeasurementsPlugin);
            }

            if (plugins.Count > 0)
            {
                return plugins;
            }
            return null;
        }

        /// <summary>
        /// The result holds at most two entries, the general container and the charts plugin. It
        /// can be empty but is never null.
        /// </summary>
        public List<PrintDialogPlugin> GetPlugins()
        {
            //Collect our Print Dialog plugins in a List:
            List<PrintDialogPlugin> pluginList = new List<PrintDialogPlugin>();

            //Add the General Printing Plugins:
            PrintDialogPlugin generalPrintingPlugin = this.GetGeneralPrintingPlugin();
            if (generalPrintingPlugin != null)
            {
                pluginList.Add(generalPrintingPlugin);
            }

            //Add the Charts Print Plugin:
            if (this.theChartsPlugin.IsEnabled && this.theChartsPlugin.SelectedChartCount > 0)
            {
                pluginList.Add(this.theChartsPlugin);
            }

            return pluginList;
        }
        
        //Events
        private void PrintDialogPlugin_Loaded(object sender, RoutedEventArgs e)
        {
            // Without an active subject the checkbox is cleared and disabled, matching the
            // constructor leaving the user-measurements plugin unset.
            if (!UIContext.CurrentContext.HasSubject)
            {
                this.chkIncludeUserMeasurements.IsChecked = false;
                this.chkIncludeUserMeasurements.IsEnabled = false;
                return;
            }
            
            Prinonia.Core.IO.SerializableObjectList<UserMeasurementsCollection> userMeasurementCollections = CPSProUI.Providers.SubjectProvider.ActiveSubject.Subject.GetObjects<UserMeasurementsCollection>(Prinonia.Core.IO.SerializerKind.CPSpro2010);
            // Only the first stored collection is checked. The checkbox is enabled when that
            // collection has at least one entry, and its checked state is left as it was.
            if (userMeasurementCollections.Count > 0 && userMeasurementCollections[0].Count > 0)
            {
                this.chkIncludeUserMeasurements.IsEnabled = true;
            }
            else
            {
                this.chkIncludeUserMeasurements.IsChecked = false;
                this.chkIncludeUserMeasurements.IsEnabled = false;
            }
        }
    }
}
