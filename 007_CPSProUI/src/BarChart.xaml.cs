/*
 * Draws a bar chart for one chart of a scoresheet. On load it empties the grids, takes the header
 * text from the scoresheet, and adds one coloured bar and one x-axis label per question; it then
 * rebuilds the y axis and rescales the bars. A bar's height is the question's weighted sum divided
 * by MaxY, times the content grid's current height. The raw sum is kept in each rectangle's Tag so
 * that later changes to MaxY or IntervalY can rescale the bars without the questions. The x-axis
 * grid and the content grid gain one column per bar in step, so a label and its bar share a column
 * index.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Prinonia.Polygraph.Analysis;
using NLog;


namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for BarChart.xaml
    /// </summary>
    public partial class BarChart : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Source of the header text; it is read only in root_Loaded.
        /// </summary>
        private Scoresheet m_scoresheet = null;
        /// <summary>
        /// Supplies the questions to draw. Both fields are set once in the constructor and must be
        /// non-null before the control raises Loaded.
        /// </summary>
        private Chart m_chart = null;

        public BarChart(Scoresheet scoresheet,Chart chart)
        {
            InitializeComponent();
            m_chart = chart;
            this.m_scoresheet = scoresheet;
        }

        /// <summary>
        /// Runs on every Loaded event, so clearing first keeps bars from doubling if the control
        /// loads again. Bars are appended in the order of m_chart.Questions, which fixes their
        /// left-to-right order.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            ClearBars();
            Header = m_scoresheet.GetChartName(m_chart);
            foreach(var chart in m_chart.Questions)
            {
                // Picks the fill by question type. StartOfChart and EndOfChart share black, and
                // any type without its own branch falls through to the final brush.
                if (chart.Type == CPSCore.CPS.QuestionType.Control)
                {
                    AddBar(new SolidColorBrush(Color.FromRgb(0x8B, 0xC5, 0x3F)), chart);
                }
                else if (chart.Type == CPSCore.CPS.QuestionType.Relevant)
                {
                    AddBar(new SolidColorBrush(Color.FromRgb(0xEC, 0x1C, 0x24)), chart);
                }
                else if (chart.Type == CPSCore.CPS.QuestionType.EndOfChart)
                {
                    AddBar(Brushes.Black, chart);
                }
                else if (chart.Type == CPSCore.CPS.QuestionType.StartOfChart)
                {
                    AddBar(Brushes.Black, chart);
                }
                else if (chart.Type == CPSCore.CPS.QuestionType.SacrificeRelevant)
                {
                    AddBar(new SolidColorBrush(Color.FromRgb(0xEF, 0x6C, 0xA8)), chart);
                }
                else if (chart.Type == CPSCore.CPS.QuestionType.Symptomatic)
                {
                    AddBar(new SolidColorBrush(Color.FromRgb(0xFF, 0xD9, 0x00)), chart);
                }
                else if (chart.Type == CPSCore.CPS.QuestionType.Neutral)
                {
                    AddBar(new SolidColorBrush(Color.FromRgb(0x00, 0xAD, 0xEE)), chart);
                }
                else if (chart.Type == CPSCore.CPS.QuestionType.Other)
                {
                    AddBar(new SolidColorBrush(Color.FromRgb(0xF6, 0x92, 0x1E)), chart);
                }
                else
                {
                    AddBar(new SolidColorBrush(Color.FromRgb(0x96, 0x96, 0x96)), chart);
                }
            }
            // AddBar has already sized the bars; Refresh is what builds the y-axis rows during
            // loading.
            Refresh();
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Removes bars and x-axis labels only; the y-axis rows stay until the next CreateYAxis.
        /// </summary>
        public void Destroy()
        {
            ClearBars();
        }

        #region Header

        /// <summary>
        /// Title text, empty by default. Its change callback does nothing, so setting it never
        /// triggers a redraw.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(BarChart), new FrameworkPropertyMetadata("",FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnHeaderChanged)));

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion

        #region MaxY

        /// <summary>
        /// The value that maps to the full height of the content grid, 1 by default. Any change
        /// rebuilds the axis and rescales the bars. When it is 0, AddBar and RecalculateBars return
        /// early rather than divide by it.
        /// </summary>
        public static readonly DependencyProperty MaxYProperty = DependencyProperty.Register("MaxY", typeof(double), typeof(BarChart), new FrameworkPropertyMetadata(1D, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnMaxYChanged)));

        public double MaxY
        {
            get { return (double)GetValue(MaxYProperty); }
            set { SetValue(MaxYProperty, value); }
        }

        private static void OnMaxYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BarChart)d).Refresh();
        }

        #endregion

        #region MinY

        public static readonly DependencyProperty MinYProperty = DependencyProperty.Register("MinY", typeof(double), typeof(BarChart), new FrameworkPropertyMetadata(0D, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnMinYChanged)));

        public double MinY
        {
            get { return (double)GetValue(MinYProperty); }
            set { SetValue(MinYProperty, value); }
        }

        private static void OnMinYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BarChart)d).Refresh();
        }

        #endregion

        #region IntervalY

        /// <summary>
        /// Step between y-axis gridlines, 0.2 by default; with the default MaxY of 1 this gives
        /// five rows.
        /// </summary>
        public static readonly DependencyProperty IntervalYProperty = DependencyProperty.Register("IntervalY", typeof(double), typeof(BarChart), new FrameworkPropertyMetadata(0.2, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnIntervalYChanged)));

        public double IntervalY
        {
            get { return (double)GetValue(IntervalYProperty); }
            set { SetValue(IntervalYProperty, value); }
        }

        private static void OnIntervalYChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BarChart)d).Refresh();
        }

        #endregion

        /// <summary>
        /// Appends one bar at the right end. When MaxY is 0 it returns before creating either the
        /// label column or the bar column, so the two grids stay in step.
        /// </summary>
        public void AddBar(Brush color,Question ques)
        {
            if (MaxY == 0)
            {
                return;
            }

            {
                var column = new ColumnDefinition();
                theXAxisGrid.ColumnDefinitions.Add(column);

                var label = new Label();
                {
                    label.Margin = new Thickness(2, 0, 2, 0);
                    label.VerticalAlignment = VerticalAlignment.Top;
                    label.Padding = new Thickness(0, 0, 0, 0);
                    label.Height = 25;
                    label.HorizontalAlignment = HorizontalAlignment.Center;
                }

                label.SetValue(Grid.RowProperty, 0);
                // The column just added is the last one, so its index is Count - 1. The content
                // grid below uses the same rule, which keeps each label over its bar.
                label.SetValue(Grid.ColumnProperty, theXAxisGrid.ColumnDefinitions.Count() - 1);

                label.Content = ques.Label;

                theXAxisGrid.Children.Add(label);
            }

            {
                var column = new ColumnDefinition();
                theContentGrid.ColumnDefinitions.Add(column);

                var rect = new Rectangle();
                {
                    rect.Fill = color;
                    rect.Stroke = Brushes.Black;
                    // Insets each side by 5 px within the column. The -1 bottom margin pushes the
                    // bar's stroke one pixel past the grid's bottom edge.
                    rect.Margin = new Thickness(5, 0, 5, -1);
                    rect.VerticalAlignment = VerticalAlignment.Bottom;
                    rect.HorizontalAlignment = HorizontalAlignment.Stretch;
                }

                rect.SetValue(Grid.RowProperty, 0);
                rect.SetValue(Grid.ColumnProperty, theContentGrid.ColumnDefinitions.Count() - 1);
                // Raw weighted sum, kept for RecalculateBars, which unboxes it as a double to
                // recompute the height.
                rect.Tag = ques.WeightedSum;
                rect.ToolTip = ques.Text;

                // Example: a weighted sum of 0.5 with MaxY 1 and a 200 px grid gives a 100 px bar.
                // ActualHeight is read at this moment, so a grid that has not been laid out yet
                // gives 0-height bars until the next Refresh.
                double height = ques.WeightedSum / MaxY * theContentGrid.ActualHeight;
                // Setting min, max and height to the same value stops the layout from stretching
                // or shrinking the bottom-aligned rectangle.
                rect.MaxHeight = height;
                rect.MinHeight = height;
                rect.Height = height;
                theContentGrid.Children.Add(rect);
            }
        }

        /// <summary>
        /// Empties both column grids together so their column counts stay equal for the next
        /// AddBar.
        /// </summary>
        public void ClearBars()
        {
            theContentGrid.ColumnDefinitions.Clear();
            theContentGrid.Children.Clear();

            theXAxisGrid.ColumnDefinitions.Clear();
            theXAxisGrid.Children.Clear();
        }

        /// <summary>
        /// Rescales existing bars to the current MaxY and grid height without rebuilding them. Only
        /// Rectangle children are touched, each using the value stored in its Tag.
        /// </summary>
        public void RecalculateBars()
        {
            if (MaxY == 0)
            {
                return;
            }

            if (theContentGrid.Children != null && theContentGrid.Children.Count > 0)
            {
                foreach (var child in theContentGrid.Children)
                {
                    if (child is Rectangle == true)
                    {
                        double height = (double)((Rectangle)child).Tag / MaxY * theContentGrid.ActualHeight;
                        ((Rectangle)child).MaxHeight = height;
                        ((Rectangle)child).MinHeight = height;
                        ((Rectangle)child).Height = height;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the y axis from scratch. Rows are added from the top, and the first row carries
        /// the highest value. Example: MaxY 1 with IntervalY 0.2 gives (int)(1/0.2) = 5 rows,
        /// labelled IntervalY*5 down to IntervalY*1, with no row for zero. The cast truncates, so
        /// MaxY 1 with IntervalY 0.3 gives 3 rows. With IntervalY 0 the axis is left empty.
        /// </summary>
        public void CreateYAxis()
        {
            theYAxisGrid.RowDefinitions.Clear();
            theYAxisGrid.Children.Clear();

            if (IntervalY == 0)
            {
                return;
            }

            for(var i = (int)(MaxY/IntervalY); i > 0;i--)
            {
                var row = new RowDefinition();
                theYAxisGrid.RowDefinitions.Add(row);

                var stackPanel = new StackPanel();
                stackPanel.Orientation = Orientation.Vertical;
                stackPanel.SetValue(Grid.RowProperty, theYAxisGrid.RowDefinitions.Count() - 1);
                stackPanel.SetValue(Grid.ColumnProperty,0);

                // One-pixel line at the top of each row, drawn above that row's value label.
                var horz = new Rectangle();
                horz.Fill = Brushes.DarkGray;
                horz.Height = 1;
                stackPanel.Children.Add(horz);

                var label = new Label();
                label.Margin = new Thickness(0, 0, 0, 0);
                label.Padding = new Thickness(2, 0, 2, 0);
                label.VerticalAlignment = VerticalAlignment.Top;
                label.HorizontalAlignment = HorizontalAlignment.Right;

                label.Content = (IntervalY * i).ToString();
                stackPanel.Children.Add(label);

                theYAxisGrid.Children.Add(stackPanel);
            }
        }

        /// <summary>
        /// Called by the MaxY, MinY and IntervalY change callbacks and at the end of loading.
        /// </summary>
        public void Refresh()
        {
            CreateYAxis();
            RecalculateBars();
        }
    }
}
