/*
 * Draws a bar chart for the selected questions of a chart. SetChart clears the grids, builds the
 * y-axis lines and labels from MaxY and IntervalY, and adds one coloured rectangle and one x-axis
 * label per question, storing the magnitude in the rectangle's Tag. RecalculateBars then sizes
 * each rectangle from its Tag, MaxY and the content grid's current height. Unloaded empties the
 * grids but keeps lastChart, so Loaded can rebuild, and SizeChanged re-sizes. The MaxY, MinY and
 * IntervalY callbacks redraw nothing, so changes show on the next SetChart, load or resize.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CPSCore.CPS;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for NewBarChart.xaml
    /// </summary>
    public partial class NewBarChart : UserControl
    {
        //==========================================
        #region Dependency Property Declarations
        //==========================================
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(NewBarChart), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Defaults to 1.0. It sets the top of the axis and is the divisor for bar heights; a value
        /// of 0 stops bars from being added or sized.
        /// </summary>
        public static readonly DependencyProperty MaxYProperty = DependencyProperty.Register("MaxY", typeof(double), typeof(NewBarChart), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnMaxYChanged)));

        public static readonly DependencyProperty MinYProperty = DependencyProperty.Register("MinY", typeof(double), typeof(NewBarChart), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnMinYChanged)));

        /// <summary>
        /// Defaults to 0.2. It is the spacing between y-axis lines; a value of 0 produces no axis
        /// lines.
        /// </summary>
        public static readonly DependencyProperty IntervalYProperty = DependencyProperty.Register("IntervalY", typeof(double), typeof(NewBarChart), new FrameworkPropertyMetadata(0.2, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnIntervalYChanged)));
        //==========================================
        #endregion
        //==========================================

        #region Constructors
        //==========================================
        public NewBarChart()
            : base()
        {
            InitializeComponent();
        }
        //==========================================
        public void Destroy()
        {
            // Empties all three grids but leaves lastChart set, which is what lets
            // UserControl_Loaded redraw after the control is unloaded and loaded again.
            ClearBars();
            ClearYAxis();
        }
        //==========================================
        #endregion
        //==========================================

        #region Public Properties
        //==========================================
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        //==========================================
        public double MaxY
        {
            get { return (double)GetValue(MaxYProperty); }
            set { SetValue(MaxYProperty, value); }
        }
        //==========================================
        private static void OnMaxYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NewBarChart theChart = (NewBarChart)d;
        }
        //==========================================
        public double MinY
        {
            get { return (double)GetValue(MinYProperty); }
            set { SetValue(MinYProperty, value); }
        }
        //==========================================
        private static void OnMinYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NewBarChart theChart = (NewBarChart)d;
        }
        //==========================================
        public double IntervalY
        {
            get { return (double)GetValue(IntervalYProperty); }
            set { SetValue(IntervalYProperty, value); }
        }
        //==========================================
        private static void OnIntervalYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            NewBarChart theChart = (NewBarChart)d;
        }
        //==========================================
        #endregion
        //==========================================

        #region Public Methods
        //==========================================
        private Prinonia.Polygraph.Analysis.Chart lastChart;
        //==========================================
        public void SetChart(Prinonia.Polygraph.Analysis.Chart theChart)
        {
            // The chart is kept even when it is null, so a later Loaded does not restore an older
            // chart.
            lastChart = theChart;
            ClearBars();
            ClearYAxis();
            // A null chart leaves the control empty, with no axis.
            if (theChart == null) { return; }

            CreateYAxis();
            if (theChart.Questions != null)
            {
                foreach (Prinonia.Polygraph.Analysis.Question theQuestion in theChart.Questions)
                {
                    // Only questions marked Selected get a bar, placed left to right in the order
                    // of Questions.
                    if (theQuestion.Selected)
                    {
                        if (theQuestion.Type == QuestionType.Control)
                        {
                            // The fill colour depends on the question type. StartOfChart and
                            // EndOfChart are both black, and any type not listed falls through to
                            // grey.
                            AddBar(new SolidColorBrush(System.Windows.Media.Color.FromRgb(139, 197, 63)), theQuestion.Label, theQuestion.WeightedSum, theQuestion.Text);
                        }
                        else if (theQuestion.Type == QuestionType.Relevant)
                        {
                            AddBar(new SolidColorBrush(System.Windows.Media.Color.FromRgb(236,28,36)), theQuestion.Label, theQuestion.WeightedSum, theQuestion.Text);
                        }
                        else if (theQuestion.Type == QuestionType.EndOfChart)
                        {
                            AddBar(Brushes.Black, theQuestion.Label, theQuestion.WeightedSum, theQuestion.Text);
                        }
                        else if (theQuestion.Type == QuestionType.StartOfChart)
                        {
                            AddBar(Brushes.Black, theQuestion.Label, theQuestion.WeightedSum, theQuestion.Text);
                        }
                        else if (theQuestion.Type == QuestionType.SacrificeRelevant)
                        {
                            AddBar(new SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 108, 168)), theQuestion.Label, theQuestion.WeightedSum, theQuestion.Text);
                        }
                        else if (theQuestion.Type == QuestionType.Symptomatic)
                        {
                            AddBar(new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 217, 0)), theQuestion.Label, theQuestion.WeightedSum, theQuestion.Text);
                        }
                        else if (theQuestion.Type == QuestionType.Neutral)
                        {
                            AddBar(new SolidColorBrush(System.Windows.Media.Color.FromRgb(0, 173, 238)), theQuestion.Label, theQuestion.WeightedSum, theQuestion.Text);
                        }
                        else if (theQuestion.Type == QuestionType.Other)
                        {
                            AddBar(new SolidColorBrush(System.Windows.Media.Color.FromRgb(246, 146, 30)), theQuestion.Label, theQuestion.WeightedSum, theQuestion.Text);
                        }
                        else
                        {
                            AddBar(new SolidColorBrush(System.Windows.Media.Color.FromRgb(150, 150, 150)), theQuestion.Label, theQuestion.WeightedSum, theQuestion.Text);
                        }
                    }
                }
            }

            // Heights can only be set after all rectangles exist, because each uses the content
            // grid's laid-out height.
            RecalculateBars();
        }
        //==========================================
        #endregion
        //==========================================

        #region Private Methods
        //==========================================
        private void ClearBars()
        {
            // Columns are removed together with their children, so the next AddBar starts again at
            // column 0 and labels stay under their bars.
            theContentGrid.Children.Clear();
            theContentGrid.ColumnDefinitions.Clear();

            theXAxisGrid.Children.Clear();
            theXAxisGrid.ColumnDefinitions.Clear();
        }
        //==========================================
        private void ClearYAxis()
        {
            theYAxisGrid.Children.Clear();
            theYAxisGrid.ColumnDefinitions.Clear();
            theYAxisGrid.RowDefinitions.Clear();
        }
        //==========================================
        private void CreateYAxis()
        {
            ClearYAxis();

            // Returning here avoids dividing by zero in the next line.
            if (IntervalY == 0) { return; }
            // The count is truncated. MaxY 1.0 with IntervalY 0.25 gives 4 lines, while IntervalY
            // 0.4 gives 2.5, which becomes 2.
            int numIntervals = (int)(MaxY / IntervalY);

            // Counting down puts the largest value in the first row. With MaxY 1.0 and IntervalY
            // 0.25, the rows read 1, 0.75, 0.5 and 0.25 from top to bottom, and no row is added
            // for zero.
            for (int i = numIntervals; i > 0; i--)
            {//======PER LINE/LABEL
                RowDefinition rd = new System.Windows.Controls.RowDefinition();
                theYAxisGrid.RowDefinitions.Add(rd);

                StackPanel lineStackPanel = new StackPanel();
                lineStackPanel.Orientation = Orientation.Vertical;
                // The panel goes into the row just added, which is the last one.
                lineStackPanel.SetValue(Grid.RowProperty, theYAxisGrid.RowDefinitions.Count() - 1);
                lineStackPanel.SetValue(Grid.ColumnProperty, 0);

                Rectangle theRect = new Rectangle();
                theRect.Fill = Brushes.DarkGray;
                // A 1 px rule at the top of each row marks the value, and that value's label sits
                // just beneath it.
                theRect.Height = 1;
                theRect.SnapsToDevicePixels = true;
                lineStackPanel.Children.Add(theRect);

                Label lbl = new Label();
                lbl.Margin = new System.Windows.Thickness(0.0, 0.0, 0.0, 0.0);
                lbl.Padding = new System.Windows.Thickness(2.0, 0.0, 2.0, 0.0);
                lbl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                lbl.Content = (IntervalY * i).ToString();
                lbl.SnapsToDevicePixels = true;
                lineStackPanel.Children.Add(lbl);

                theYAxisGrid.Children.Add(lineStackPanel);
            }
        }
        //==========================================
        private void RecalculateBars()
        {
            // The same zero guard as AddBar, since MaxY is the divisor below.
            if (MaxY == 0) { return; }

            if (theContentGrid.Children != null && theContentGrid.Children.Count > 0)
            {
                // Forces a layout pass so ActualHeight matches the current size before the heights
                // are computed.
                this.UpdateLayout();
                foreach (object o in theContentGrid.Children)
                {
                    if (o is Rectangle)
                    {
                        // Height is the magnitude's share of MaxY; e.g. Tag 0.5, MaxY 1.0 and a
                        // 200 px grid give 100 px. Values above MaxY overflow the grid, and
                        // negative values are drawn with zero height.
                        double h = Math.Max(0.0, ((double)((Rectangle)o).Tag / MaxY) * (theContentGrid.ActualHeight));
                        ((Rectangle)o).MaxHeight = h;
                        ((Rectangle)o).MinHeight = h;
                        ((Rectangle)o).Height = h;
                    }
                }
                // A second layout pass applies the new heights at once rather than on the next
                // render.
                this.UpdateLayout();
            }
        }
        //==========================================
        private void AddBar(Brush color, string label, double magnitude, string tooltip)
        {
            // With MaxY 0 neither the label nor the bar is added, so the two grids stay the same
            // width.
            if (MaxY == 0) { return; }

            // Each bar adds one column to the x-axis grid and one to the content grid. Both use
            // the last column index, so a label lines up with its bar by position.
            ColumnDefinition cd = new ColumnDefinition();
            theXAxisGrid.ColumnDefinitions.Add(cd);

            Label lbl = new Label();
            lbl.Margin = new System.Windows.Thickness(2.0, 0.0, 2.0, 0.0);
            lbl.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            lbl.Padding = new System.Windows.Thickness(0.0, 0.0, 0.0, 0.0);
            lbl.Height = 25.0;
            lbl.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            lbl.SetValue(Grid.RowProperty, 0);
            lbl.SetValue(Grid.ColumnProperty, theXAxisGrid.ColumnDefinitions.Count() - 1);
            lbl.Content = label;
            lbl.SnapsToDevicePixels = true;
            theXAxisGrid.Children.Add(lbl);

            cd = new ColumnDefinition();
            theContentGrid.ColumnDefinitions.Add(cd);

            Rectangle rect = new Rectangle();
            rect.Fill = color;
            rect.Stroke = Brushes.Black;
            // The -1 bottom margin lets the bar extend 1 px below its cell, and bottom alignment
            // makes it grow upward.
            rect.Margin = new System.Windows.Thickness(5.0, 0.0, 5.0, -1.0);
            rect.VerticalAlignment = VerticalAlignment.Bottom;
            rect.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            rect.SetValue(Grid.RowProperty, 0);
            rect.SetValue(Grid.ColumnProperty, theContentGrid.ColumnDefinitions.Count() - 1);
            // The magnitude is stored as a boxed double. RecalculateBars casts Tag back to double,
            // so it must hold nothing else.
            rect.Tag = magnitude;
            rect.ToolTip = tooltip;
            rect.SnapsToDevicePixels = true;
            theContentGrid.Children.Add(rect);
        }
        //==========================================
        #endregion
        //==========================================

        #region Event Handlers
        //==========================================
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Empty grids with a stored chart mean the control was emptied by Destroy on unload,
            // so it is rebuilt in full. Otherwise only the bar heights are refreshed.
            if (lastChart != null && theContentGrid.Children.Count == 0 && theYAxisGrid.Children.Count == 0)
            {
                this.SetChart(lastChart);
                return;
            }
            this.RecalculateBars();
        }
        //==========================================
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clears the drawn elements; lastChart survives, so the chart can be rebuilt on the
            // next load.
            this.Destroy();
        }
        //==========================================
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Bar heights depend on ActualHeight, so each resize recomputes them.
            this.RecalculateBars();
        }
        //==========================================
        #endregion
        //==========================================
    }
}
