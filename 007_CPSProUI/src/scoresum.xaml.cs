/*
 * Gives outside code the labels of a six-column score row plus a total label to fill in.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ScoreSum.xaml
    /// </summary>
    public partial class ScoreSum : UserControl
    {
        public ScoreSum()
        {
            InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public Label TotalValueLabel { get { return value_col7; } }
        /// <summary>
        /// Each read builds a new list in column order 1 to 6, so changing the list itself does not
        /// alter the control.
        /// </summary>
        public List<Label> HeaderLabels { get { return new List<Label>() { header_col1, header_col2, header_col3, header_col4, header_col5, header_col6 }; } }
        public List<Label> ValueLabels { get { return new List<Label>() { value_col1, value_col2, value_col3, value_col4, value_col5, value_col6 }; } }
    }
}
