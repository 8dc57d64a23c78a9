using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CPSProUI.Providers;
using CPSProUI.Reporting.DataObjects;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintUserMeasurementPlugin.xaml
    /// </summary>
    public partial class PrintUserMeasurementPlugin : PrintDialogPlugin
    {
        #region Fields

        private SubjectProvider _subjectProvider;

        #endregion //Fields

        #region Constructor

        /// <summary>
        /// Creates a new instance of the <see cref="PrintUserMeasurementPlugin" /> class.
        /// </summary>
        /// <param name="subjectProvider">The subject whose measurements are printed.</param>
        public PrintUserMeasurementPlugin(SubjectProvider subjectProvider)
        {
            InitializeComponent();

            _subjectProvider = subjectProvider;
            Header = CPSProUI.i18n.I18n.tr("cpsproi18n_print_usermeas_plugin_header");
            InterstitialMessage = CPSProUI.i18n.I18n.tr("cpsproi18n_print_usermeas_plugin_header_interstitial");
            this.Name = "usermeasurements";
            PreferenceKey = "printing.general";

            // This plugin prints the whole measurement report and offers no file choice, so the
            // listing stays hidden.
            _theList.Visibility = System.Windows.Visibility.Collapsed;
            CanPrint = true;
        }

        #endregion //Constructor

        #region Private Methods

        /// <summary>
        /// Generates a flow document with the subject's user measurements for printing.
        /// </summary>
        /// <param name="pageSize">The printer's page size.</param>
        /// <param name="pageMargin">The printer's page margin size.</param>
        /// <returns>Returns a paginator that represents the user measurements to print.</returns>
        private System.Windows.Documents.DocumentPaginator _PrintSingle(Size pageSize, Thickness pageMargin)
        {
            try
            {
                UserMeasurementsDataObject dataObject = new UserMeasurementsDataObject(_subjectProvider, null);

                FlowDocument doc = dataObject.GetDocument();
                // Page size and padding are set from the printer before the paginator is taken, so
                // the document lays out for this page.
                doc.PagePadding = pageMargin;
                doc.PageWidth = pageSize.Width;
                doc.PageHeight = pageSize.Height;
                // Column width is the printable width, so the text runs in one column across the
                // page. For example, a 816 wide page with 48 margins on each side gives 816 - 96 =
                // 720.
                doc.ColumnWidth = pageSize.Width - (pageMargin.Left + pageMargin.Right);

                DocumentPaginator paginator = ((IDocumentPaginatorSource)doc).DocumentPaginator;
                // The paginator gets the printer's full page size so that its pages match the
                // sheets the printer lays out.
                paginator.PageSize = pageSize;
                return paginator;
            }
            catch (Exception e)
            {
                throw;
            }
        }

        #endregion //Private Methods

        #region Public Methods

        /// <summary>
        /// Returns the requested flow document for printing.
        /// </summary>
        /// <param name="pageSize">The printer's page size.</param>
        /// <param name="pageMargin">The printer's page margin size.</param>
        /// <returns>The requested document for printing.</returns>
        public override System.Windows.Documents.DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            // Without a subject there is nothing to report, so null is returned and no document is
            // produced.
            if (_subjectProvider != null)
            {
                return _PrintSingle(pageSize, pageMargin);
            }
            else
            {
                return null;
            }
        }

        #endregion //Public Methods
    }
}
