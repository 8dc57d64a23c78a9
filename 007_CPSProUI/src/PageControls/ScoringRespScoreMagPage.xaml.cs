/*
 * Shows a response-magnitude score sheet as a grid of bar charts and lets the user save it or go
 * back to the subject profile. The constructor stores the score and fills the header labels. The
 * Loaded handler checks for an active subject and then builds the grid through FillChartPages,
 * which places each chart with AddBarChart. The Unloaded handler destroys the charts and empties
 * the grid, so the next load starts from nothing. Saving runs from btnSave_Click through a modal
 * dialog into HandleSave.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using CPSProUI.i18n;
using CPSProUI.Controls;
using CPSProUI.Providers;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using FileInfo = System.IO.FileInfo;

namespace CPSProUI.PageControls
{
    /// <summary>
    /// Interaction logic for ResponseMagnitudes.xaml
    /// </summary>
    public partial class ResponseMagnitudes : UserControl
    {
        #region Private Members

        /// <summary>
        /// The response magnitudes scoresheet for this control
        /// </summary>
        private ResponseMagnitudeScore m_responseScores;

        #endregion // end Private Members
        #region Constructor and Destructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="respScore">Response to display</param>
        public ResponseMagnitudes(ResponseMagnitudeScore respScore)
        {
            InitializeComponent();

            m_responseScores = respScore;
            lblDateOfExam.Content = m_responseScores.GetDateTimeOfExam().ToString("yyyy/MM/dd");
            // The format puts a dot between minutes and seconds, so 2:05:30 PM shows as
            // "14:05.30".
            lblTimeOfExam.Content = m_responseScores.GetDateTimeOfExam().ToString("HH:mm.ss");
            lblExaminerName.Content = m_responseScores.GetExaminerName();
            lblSubjectId.Content = SubjectProvider.ActiveSubject.FullNameOrID;

            Loaded += ResponseMagnitudesPage_Loaded;
            Unloaded += ResponseMagnitudesPage_Unloaded;
        }
        /// <summary>
        ///  When the form is loaded
        /// </summary>
        /// <param name="sender">The object that triggered this event</param>
        /// <param name="e">Event arguments data</param>
        private void ResponseMagnitudesPage_Loaded(object sender, RoutedEventArgs e)
        {
            // With no subject, the notification is shown and the method returns before any chart
            // is built, so the grid stays empty.
            if(UIContext.CurrentContext.HasSubject == false)
            {
                NavigationManager.ShowNavAwayNotificationDialog(I18n.tr("cpsproi18n_respmags__no_subject_select") + I18n.tr("cpsproi18n_respmags__select_subject_view_scoresheets"));
                return;
            }

            if (theBorder != null)
            {
                theBorder.CornerRadius = new CornerRadius(Global.PreferedDesktopMatCorner);
            }
            // FillChartPages only adds columns, rows and children to the grid; it relies on the
            // Unloaded handler having cleared them.
            FillChartPages();


            // Update the scroll viewer to have the desired appearance
            UIHelpers.ApplyScrollbarStyle(theScrollViewer, this);


        }//eof ResponseMagnitudesPage_Loaded

        /// <summary>
        /// When the form is unloaded
        /// </summary>
        /// <param name="sender">The object that triggered this event</param>
        /// <param name="e">Event arguments data</param>
        private void ResponseMagnitudesPage_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every child here was added by AddBarChart as a NewBarChart, which is what makes
                // the cast in the loop hold. Each chart gets Destroy before the children and
                // definitions are cleared.
                if (theBarChartsPages != null && theBarChartsPages.Children != null && theBarChartsPages.Children.Count > 0)
                {
                    foreach (var chart in theBarChartsPages.Children)
                    {
                        ((NewBarChart)chart).Destroy();
                    }
                    theBarChartsPages.Children.Clear();
                    theBarChartsPages.ColumnDefinitions.Clear();
                    theBarChartsPages.RowDefinitions.Clear();
                }
            }
            catch (Exception theException)
            {
                // Any failure during teardown is only logged, so unloading the page never throws.
                Log.Debug("Exception", "Error Occured: \n\n" + theException.Message + "\n\n" + theException.StackTrace);
            }

        }//eof ResponseMagnitudesPage_Unloaded

    
        #endregion // end Constructor and Destructor

        #region Public Methods / Member Functions

        /// <summary>
        /// Create the charts and fill the layout
        /// </summary>
        public void FillChartPages()
        {
            // Without charts, no grid is built and only the layout update at the end runs.
            if(m_responseScores != null && m_responseScores.Charts != null && m_responseScores.ChartsCount > 0)
            {
                string examiner = m_responseScores.GetExaminerName();

                // An empty examiner name is replaced with a localized placeholder, which overrides
                // the label set in the constructor.
                if(examiner != "")
                {
                    lblExaminerName.Content = examiner;
                }
                else
                {
                    lblExaminerName.Content = I18n.tr("cpsproi18n_respmags__none_specified");
                }

                // The layout is sized from the selected charts, not from all charts.
                int chartCount = m_responseScores.SelectedChartsCount;
                // A single chart gets one full-width column. Any other count gets two columns,
                // including zero.
                if (chartCount == 1)
                {
                    ColumnDefinition col = new ColumnDefinition();
                    theBarChartsPages.ColumnDefinitions.Add(col);
                }
                else
                {
                    ColumnDefinition col = new ColumnDefinition();
                    theBarChartsPages.ColumnDefinitions.Add(col);
                    col = new ColumnDefinition();
                    theBarChartsPages.ColumnDefinitions.Add(col);
                }

                // Rows start at half the chart count rounded down, with a minimum of one. The loop
                // below may move into one more row, which the totals block adds. For example, 5
                // charts give 2 rows, charts land at (0,0), (0,1), (1,0), (1,1), (2,0), and the
                // totals chart takes the third row at (2,1).
                int rows = chartCount / 2;   // round down
                if (rows < 1)
                {
                    rows = 1;
                }

                for (int row = 0; row < rows; row++)
                {
                    RowDefinition theR = new RowDefinition();
                    theBarChartsPages.RowDefinitions.Add(theR);
                    // The minimum height keeps each chart row from collapsing when space is short.
                    theR.MinHeight = 200;
                }

                int outerRow = 0;
                int innerCol = 0;
                int chartCnt = 0;
                foreach (var theChart in m_responseScores.SelectedCharts)
                {
                    // The localized label is passed to GetChartName, which builds each chart's
                    // header from it.
                    string header = m_responseScores.GetChartName(theChart, I18n.tr("cpsproi18n_resp_magnitudes__chart_label"));
                    chartCnt++;
                    AddBarChart(theChart, outerRow, innerCol, header);

                    innerCol++;
                    // Charts fill the row left to right and wrap to the next row after two
                    // columns.
                    if(innerCol >= 2)
                    {
                        innerCol = 0;
                        outerRow++;
                    }
                }

                // The totals chart appears only when more than one chart is selected. It takes the
                // next free cell after the loop, in a newly added row. For example, with 4 charts
                // the loop ends at row 2, column 0, and the totals chart goes there.
                if (chartCount > 1)
                {
                    RowDefinition theR = new RowDefinition();
                    theBarChartsPages.RowDefinitions.Add(theR);
                    theR.MinHeight = 200;
                    // If TotalsChart is null, AddBarChart returns without adding anything, but the
                    // extra row has already been added.
                    AddBarChart(m_responseScores.TotalsChart, outerRow, innerCol, I18n.tr("cpsproi18n_resp_magnitudes_sorted_totals"));
                }

            }


            // Forces a layout pass so the new grid is measured and arranged at once.
            UpdateLayout();
        }

        #endregion // end Public Methods / Member Functions/


      

        #region BarChart Operations

        /// <summary>
        /// Add a new bar chart to the UI
        /// </summary>
        /// <param name="theChart">The chart data</param>
        /// <param name="row">The row the chart is to be added</param>
        /// <param name="col">The column the chart is to be added</param>
        /// <param name="header">The header for the chart</param>
        public void AddBarChart(Chart theChart, int row, int col, string header)
        {
            // A null chart is skipped, leaving its grid cell empty.
            if (theChart == null)
            {
                return;
            }
            NewBarChart barChart = new NewBarChart();

            barChart.Margin = new Thickness(5, 5, 5, 5);
            barChart.VerticalAlignment = VerticalAlignment.Stretch;
            barChart.HorizontalAlignment = HorizontalAlignment.Stretch;
            // The Grid row and column are set as attached properties before the chart is added to
            // the grid.
            barChart.SetValue(Grid.RowProperty, row);
            barChart.SetValue(Grid.ColumnProperty, col);
            barChart.SetChart(theChart);
            barChart.Header = header;
            theBarChartsPages.Children.Add(barChart);


        }//eof AddBarChart

        #endregion // end BarChart Operations
        #region Event Callbacks

        /// <summary>
        /// Save the scoresheet
        /// </summary>
        /// <param name="sender">The object that triggered this event</param>
        /// <param name="e">Event arguments data</param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The file info of this subject's saved response-magnitude score sheets is handed to
            // the dialog below.
            List<FileInfo> takenNames = SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<ResponseMagnitudeScore>();

            var newObjectPage = new NewSerializableObject(this.m_responseScores); 
            newObjectPage.SetItems(takenNames); 
            // The suggested file name comes from the score itself, for the CPSpro2010 format.
            newObjectPage.FileName = m_responseScores.GetNewName(SerializerKind.CPSpro2010); 
            // HandleSave is passed as the first handler. The second handler is an empty lambda, so
            // that path does nothing.
            ModalDialogDelegate dialog = new ModalDialogDelegate(I18n.tr("Save Response Magnitudes Score Sheet"), new RoutedEventHandler(HandleSave), (o, args) => { }); 
            NavigationManager.ShowModalDialog(newObjectPage, dialog);

        }//eof btnSave_Click

        /// <summary>
        /// Handle saving the scoresheet
        /// </summary>
        /// <param name="modalDialog">The object that triggered this event</param>
        /// <param name="ev">Event arguments data</param>
        private void HandleSave(object modalDialog, RoutedEventArgs ev)
        {
            // The sender is the ModalDialog whose Control is the NewSerializableObject built in
            // btnSave_Click, which carries the score and the name the user chose.
            var listBox = ((ModalDialog)modalDialog).Control as NewSerializableObject;
            ISerializableObject theScoreSheet = listBox.SerializableObject;
            string fileName = listBox.FileName;
            // The name has to be set before GetFullPath, so that the existence check and the save
            // use the chosen name.
            theScoreSheet.SetFileNameWithoutExtension(fileName);

            // An existing file is overwritten only after confirmation; answering No returns
            // without saving.
            if (File.Exists(theScoreSheet.GetFullPath(SerializerKind.CPSpro2010)))
            {
                if (NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_respmag_scoring_confirm_existing_ss"), I18n.tr("cpsproi18n_overwrite_existing_scoresheet_error_dialog_title")) == MessageBoxResult.No)
                {
                    return;
                }
            }
            // A failed save is logged and reported in an error dialog; the exception does not
            // leave this handler.
            try
            {
                theScoreSheet.Save(SerializerKind.CPSpro2010);
            }
            catch (Exception ex)
            {
                Log.LogError(string.Empty, ex);
                NavigationManager.ShowError(I18n.tr("cpsproi18n_respmags__error_saving_scores"), "");
            }

        }//eof HandleSave

        /// <summary>
        /// Accept and return to subject profile
        /// </summary>
        /// <param name="sender">The object that triggered this event</param>
        /// <param name="e">Event arguments data</param>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Accepting navigates to the active subject's profile without saving the score sheet.
            NavigationManager.ShowSubjectProfile(SubjectProvider.ActiveSubject, true);

        }//eof btnAccept_Click

        #endregion // end Event Callbacks


        #region Public Methods and Properties


        /// <summary>
        /// Get the score marked on this page
        /// </summary>
        public ResponseMagnitudeScore Score
        {
            // Returns the same score instance that was passed to the constructor.
            get
            {
                return m_responseScores;
            }
        }
        #endregion // end Public Methods and Properties

    }//eof ResponseMagnitudes
}//eof CPSProUI.PageControls
