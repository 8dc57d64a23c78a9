/*
 * A small dialog holding two text values for a report placeholder, Description and SectionName.
 * Both are dependency properties so the window's XAML can bind to them, and the caller can set
 * them before showing the dialog and read them after DialogResult is true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ReportPlaceholderOptions.xaml
    /// </summary>
    public partial class ReportPlaceholderOptionsWindow : System.Windows.Window
    {
        /// <summary>
        /// Description starts as an empty string. Options are None, so a change does not affect
        /// layout.
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(ReportPlaceholderOptionsWindow), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// SectionName shows "Insert Section" until the caller sets another value.
        /// </summary>
        public static readonly DependencyProperty SectionNameProperty = DependencyProperty.Register("SectionName", typeof(string), typeof(ReportPlaceholderOptionsWindow), new FrameworkPropertyMetadata("Insert Section", FrameworkPropertyMetadataOptions.None));
 
        public ReportPlaceholderOptionsWindow()
        {
            InitializeComponent();
        }

        private void root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                Window.GetWindow(this).DragMove();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnMainMenuClose_Click(object sender, RoutedEventArgs e)
        {
            // Leaves DialogResult unset, so ShowDialog returns false, the same as Cancel.
            Close();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Close();
        }

        /// <summary>
        /// WPF bindings call GetValue and SetValue directly and skip this wrapper, so any logic
        /// added to these accessors would not run for bound changes.
        /// </summary>
        public string Description
        {
            get
            {
                return (string)GetValue(DescriptionProperty);
            }
            set
            {
                SetValue(DescriptionProperty, value);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Close();
        }

        public string SectionName
        {
            get
            {
                return (string)GetValue(SectionNameProperty);
            }
            set
            {
                SetValue(SectionNameProperty, value);
            }
        }
    }
}
