using System.Windows;
using System.Windows.Controls;
using Prinonia.Core;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ReportIncludeChartRow.xaml
    /// </summary>
    public partial class ReportIncludeChartRow : UserControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ReportIncludeChartRow()
        {
            InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Clean all the things
        /// </summary>
        public void Destroy()
        {
        }

        /// <summary>
        /// Chart name
        /// </summary>
		public string ChartName
		{
			// Bound TwoWay from lblChartName in the XAML; the default is an empty string, so an
			// unset row shows a blank label.
			get { return (string)GetValue(ChartNameProperty); }
			set { SetValue(ChartNameProperty, value); }
		}

        /// <summary>
        /// The DependencyProperty for the ChartName property.
        /// </summary>
		public static readonly DependencyProperty ChartNameProperty = DependencyProperty.Register("ChartName", typeof(string), typeof(ReportIncludeChartRow), new FrameworkPropertyMetadata(@"", FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Include the chart in the report or not
        /// </summary>
		public bool IncludeChart
		{
			// Defaults to true, so a new row includes its chart until the user clears the
			// checkbox; the checkbox writes back here through its TwoWay binding.
			get { return (bool)GetValue(IncludeChartProperty); }
			set { SetValue(IncludeChartProperty, value); }
		}

        /// <summary>
        /// The DependencyProperty for the IncludeChart property. 
        /// </summary>
		public static readonly DependencyProperty IncludeChartProperty = DependencyProperty.Register("IncludeChart", typeof(bool), typeof(ReportIncludeChartRow), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Include the question list in the report or not
        /// </summary>
		public bool IncludeQuestions
		{
			// Defaults to true like IncludeChart; the two flags are independent, so a report may
			// take a question list without its chart.
			get { return (bool)GetValue(IncludeQuestionsProperty); }
			set { SetValue(IncludeQuestionsProperty, value); }
		}

        /// <summary>
        /// The DependencyProperty for the IncludeQuestions property. 
        /// </summary>
		public static readonly DependencyProperty IncludeQuestionsProperty = DependencyProperty.Register("IncludeQuestions", typeof(bool), typeof(ReportIncludeChartRow), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
    }
}
