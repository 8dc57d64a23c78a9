/*
 * Builds a printable page as a WPF grid: an optional header block of title and value labels, then
 * content rows that each pair with a spacer row, laid over equal-share columns, and finally
 * renders the grid to a bitmap. Derived classes call LoadHeaderRow first, so its row is grid row
 * 0, then AddContentColumns and AddContentRows, then place items with AddContentItem at grid
 * indexes that count the header and spacer rows. ForceWidth later resizes the columns and content
 * rows recorded in RDCols and RDRows. GetRowSpacerHeightUpToIndex and GetBitmapSource read
 * ActualWidth and ActualHeight, so they give meaningful results only after layout has run.
 */
using CPSProUI.i18n;
using Prinonia.Polygraph.Analysis;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for BasePrintVisual.xaml
    /// </summary>
    public partial class BasePrintVisual : UserControl
    {
        // 96 is the default screen DPI presuming
        double dpix = 96;
        double dpiy = 96;

        public BasePrintVisual()
        {
            // Only the child elements are removed here; any row or column definitions stay in
            // place.
            InitializeComponent();
            
            // clear out all of the test stuff
            theContentsGrid.Children.Clear();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Set by LoadHeaderRow; stays null if no header was loaded.
        /// </summary>
        public RowDefinition HeaderRow { get; protected set; }
        /// <summary>
        /// RDRows and RDSpacers grow in step, one entry each per content row, so the same index in
        /// both refers to a content row and the spacer below it.
        /// </summary>
        public List<RowDefinition> RDSpacers { get; protected set; }
        public List<RowDefinition> RDRows { get; protected set; }
        public List<ColumnDefinition> RDCols { get; protected set; }


        /// <summary>
        /// Loads the header...
        /// </summary>
        /// <param name="title"></param><param name="subjectID"></param><param name="subjectName"></param><param name="dateOfExam"></param><param name="timeOfExam"></param><param name="dateOfAnalysis"></param><param name="timeOfAnalysis"></param><param name="examiner"></param>
        protected virtual void LoadHeaderRow(string title, string subjectID, string subjectName, string dateOfExam, string timeOfExam, string dateOfAnalysis, string timeOfAnalysis, string examiner)
        {
            // create a list of static titles
            List<string> headerTitlesList = new List<string>();
            // Titles pair with values by index; both lists hold eight entries, which matches the
            // loop bound below.
            headerTitlesList.AddRange(new string[] { I18n.tr("cpsproi18n_printing_header_labels_title"), I18n.tr("cpsproi18n_printing_header_labels_subjectid"), "Subject Name:",
                                                    "Date of Exam:", "Time of Exam:", "Date of Analysis:", "Time of Analysis:", "Examiner:" });

            // create a list of the values
            List<string> headerValuesList = new List<string>();
            headerValuesList.AddRange(new string[] { title, subjectID, subjectName, dateOfExam, timeOfExam, dateOfAnalysis, timeOfAnalysis, examiner});

            RowDefinition headerRow = new RowDefinition();
            // The header grid is placed at row 0, so this row holds it only when the grid had no
            // rows before; call this before AddContentRows.
            theContentsGrid.RowDefinitions.Add(headerRow);

            this.HeaderRow = headerRow;

            // create a grid for the header with black top and bottom
            Grid headerGrid = new Grid();
            headerGrid.SetValue(Grid.RowProperty, 0);
            headerGrid.SetValue(Grid.ColumnProperty, 0);
            // A span of 10 covers the content columns; WPF clamps a span to the columns that
            // actually exist.
            headerGrid.SetValue(Grid.ColumnSpanProperty, 10);

            theContentsGrid.Children.Add(headerGrid);

            ColumnDefinition cd = new ColumnDefinition();
            // The auto column sizes to the widest title, and the star column gives the values the
            // remaining width.
            cd.Width = new GridLength(0, GridUnitType.Auto);
            headerGrid.ColumnDefinitions.Add(cd);

            cd = new ColumnDefinition();
            cd.Width = new GridLength(1, GridUnitType.Star);
            headerGrid.ColumnDefinitions.Add(cd);

            // create the borders of the header grid
            Border topBorder = new Border();
            // Lines are drawn only at the top and bottom; a row span of 10 lets the border cover
            // every label row, clamped to the rows present.
            topBorder.BorderThickness = new Thickness(0, 2, 0, 2);
            topBorder.BorderBrush = Brushes.Black;
            topBorder.SetValue(Grid.RowProperty, 0);
            topBorder.SetValue(Grid.ColumnProperty, 0);
            topBorder.SetValue(Grid.RowSpanProperty, 10);
            topBorder.SetValue(Grid.ColumnSpanProperty, 10);

            headerGrid.Children.Add(topBorder);


            for (int i = 0; i < 8; ++i)
            {
                // get the title and the value
                string title2 = headerTitlesList[i];
                string value2 = headerValuesList[i];

                // if _NEITHER_ are null or blank then add the row stuff
                if (!(string.IsNullOrWhiteSpace(title2) || string.IsNullOrWhiteSpace(value2)))
                {
                    // add a row for these labels
                    headerGrid.RowDefinitions.Add(new RowDefinition());

                    // add both a title and the value in the appropriate columns
                    Label theLabel = new Label();
                    theLabel.Content = title2;
                    theLabel.Padding = new Thickness(0, 0, 0, 0);
                    theLabel.Margin = new Thickness(2);
                    // Count - 1 is the index of the row added just above.
                    theLabel.SetValue(Grid.RowProperty, headerGrid.RowDefinitions.Count - 1);
                    theLabel.SetValue(Grid.ColumnProperty, 0);

                    headerGrid.Children.Add(theLabel);

                    theLabel = new Label();
                    // WPF Label treats a single underscore as an access-key marker, so each one is
                    // doubled to display it literally.
                    theLabel.Content = value2.Replace("_", "__");
                    theLabel.Padding = new Thickness(0, 0, 0, 0);
                    theLabel.Margin = new Thickness(2);
                    theLabel.SetValue(Grid.RowProperty, headerGrid.RowDefinitions.Count - 1);
                    theLabel.SetValue(Grid.ColumnProperty, 1);
                    theLabel.HorizontalAlignment = HorizontalAlignment.Left;
                    theLabel.HorizontalContentAlignment = HorizontalAlignment.Left;

                    headerGrid.Children.Add(theLabel);

                }


            }
        }

        /// <summary>
        /// Sets the control width and splits it evenly across RDCols; for example, maxwidth 600
        /// with 3 columns gives 200 per column.
        /// </summary>
        public virtual void ForceWidth(double maxwidth)
        {
            this.Width = maxwidth;

            if (this.RDCols != null)
            {
                foreach (System.Windows.Controls.ColumnDefinition col in this.RDCols)
                {
                    col.Width = new System.Windows.GridLength(maxwidth / System.Convert.ToDouble(this.RDCols.Count));
                }
            }

            if (this.RDRows != null)
            {
                foreach (System.Windows.Controls.RowDefinition rd in this.RDRows)
                {
                    // Content rows get the same height as a column width, making square cells (200
                    // in the example); with no columns, each row takes the full maxwidth. Spacer
                    // rows are left unchanged.
                    rd.Height = new System.Windows.GridLength(maxwidth / System.Convert.ToDouble(this.RDCols != null ? this.RDCols.Count : 1));
                }
            }

        }

        public BitmapSource GetBitmapSource(double dpix, double dpiy)
        {
            // The bitmap size comes from the grid's laid-out size, truncated to whole pixels.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)this.theContentsGrid.ActualWidth, (int)this.theContentsGrid.ActualHeight,
                dpix, dpiy, PixelFormats.Default);
            rtb.Render(this.theContentsGrid);

            return rtb;
        }

        /// <summary>
        /// Uses the dpix and dpiy fields, which default to 96.
        /// </summary>
        public BitmapSource GetBitmapSource()
        {
            return GetBitmapSource(this.dpix, this.dpiy);
        }

        /// <summary>
        /// A null item is ignored. The row index counts every grid row, including the header and
        /// spacer rows.
        /// </summary>
        protected virtual void AddContentItem(UserControl theItem, int row, int col)
        {
            if (theItem == null)
            {
                return;
            }

            theItem.SetValue(Grid.RowProperty, row);
            theItem.SetValue(Grid.ColumnProperty, col);

            theContentsGrid.Children.Add(theItem);
        }

        protected virtual void AddContentItem(Chart theChart, int row, int col, Thickness margin)
        {
            if (theChart == null)
            {
                return;
            }

            // The chart is shown through a NewBarChart that stretches to fill its cell inside the
            // given margin.
            NewBarChart theBarChart = new NewBarChart();
            theBarChart.Margin = margin;
            theBarChart.VerticalAlignment = VerticalAlignment.Stretch;
            theBarChart.HorizontalAlignment = HorizontalAlignment.Stretch;
            theBarChart.SetValue(Grid.RowProperty, row);
            theBarChart.SetValue(Grid.ColumnProperty, col);

            theContentsGrid.Children.Add(theBarChart);
            // The chart is assigned only after the control has been added to the grid.
            theBarChart.SetChart(theChart);
        }

        protected virtual void AddContentColumns(int columnCount)
        {
            // Zero or a negative count adds nothing and leaves RDCols as it was.
            if (columnCount <= 0)
            { 
                return;
            }

            if (this.RDCols == null)
            {
                this.RDCols = new List<ColumnDefinition>();
            }

            for (int i = 0; i < columnCount; ++i)
            {
                ColumnDefinition cd = new ColumnDefinition();
                // New columns keep the default star width, so they share the width equally until
                // ForceWidth sets fixed widths.
                theContentsGrid.ColumnDefinitions.Add(cd);
                this.RDCols.Add(cd);
            }
        }

        protected virtual void AddContentRows(int rowCount)
        {
            for (int i = 0; i < rowCount; ++i)
            {
                if (this.RDRows == null)
                {
                    this.RDRows = new List<RowDefinition>();
                }


                if (this.RDSpacers == null)
                {
                    this.RDSpacers = new List<RowDefinition>();
                }

                // Each requested row adds two grid rows, a content row and then its spacer; with a
                // header at row 0, content row k sits at grid row 1 + 2k and its spacer at 2 + 2k.
                RowDefinition rd = new RowDefinition();
                theContentsGrid.RowDefinitions.Add(rd);
                this.RDRows.Add(rd);

                rd = new RowDefinition();
                theContentsGrid.RowDefinitions.Add(rd);
                this.RDSpacers.Add(rd);
            }
        }

        /// <summary>
        /// Sums the laid-out heights of the content rows before index together with their spacers;
        /// index 2 adds rows 0 and 1 and spacers 0 and 1. Index must not exceed RDRows.Count, and
        /// for any index above 0 rows must already have been added.
        /// </summary>
        public virtual double GetRowSpacerHeightUpToIndex(int index)
        {
            double height = 0;

            for (int i = 0; i < index; ++i)
            {
                height += this.RDRows[i].ActualHeight + this.RDSpacers[i].ActualHeight;
            }

            return height;
        }

        /// <summary>
        /// Both overrides only defer to the base behaviour.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }

        protected override void ParentLayoutInvalidated(UIElement child)
        {
            base.ParentLayoutInvalidated(child);
        }
    }
}
