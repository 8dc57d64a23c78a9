/*
 * Print option for the active subject's profile. The constructor sets the header, progress
 * message, name and preference key. OnPrint builds a one-subject profile report as a flow
 * document, adjusts its spacers to the page, and returns that document's paginator.
 */
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;


using System.Windows.Documents;
using CPSProUI.i18n;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintSubjectProfilesPlugin.xaml
    /// </summary>
    public partial class PrintSubjectProfilesPlugin : PrintDialogPlugin
    {
        public PrintSubjectProfilesPlugin()
            : base()
        {
            this.InitializeComponent();
            this.Header = I18n.tr("cpsproi18n_printing_masterprintplugin__printsubjectprofiles");
            this.InterstitialMessage = I18n.tr("cpsproi18n_printing_masterprintplugin__printingsubjectprofiles");
            this.Name = "general";
            this.PreferenceKey = "printing.general";
            this.CanPrint = true;
        }

        //Methods
        public override System.Windows.Documents.DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            List<CPSProUI.Providers.SubjectProvider> subjects = new List<CPSProUI.Providers.SubjectProvider>();
            if (UIContext.CurrentContext.HasSubject)
            {
                subjects.Add(CPSProUI.Providers.SubjectProvider.ActiveSubject);
                SubjectProfilePaginator paginator = new SubjectProfilePaginator(subjects, pageSize, pageMargin);
                System.Windows.Documents.FlowDocument doc = paginator.GenerateReport();
                BaseVisualPaginator.AdjustSpacers(pageSize, pageMargin, doc);
                return ((System.Windows.Documents.IDocumentPaginatorSource)doc).DocumentPaginator;
            }
            return null;
        }

        //Events
        private void PrintDialogPlugin_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
