/*
 * A dialog for choosing one subject from a list box. The list and the choice are dependency
 * properties, and the choice is stored when the user confirms.
 */
using System.Collections.Generic;
using System.Windows;

namespace CPSProUI.Reporting {
    public partial class SelectSubject : Window {
        public static readonly DependencyProperty SubjectsProperty =
            DependencyProperty.Register("Subjects", typeof(List<string>), typeof(SelectSubject), new UIPropertyMetadata(null));
        public static readonly DependencyProperty SelectedSubjectProperty =
            DependencyProperty.Register("SelectedSubject", typeof(string), typeof(SelectSubject), new UIPropertyMetadata(null));

        public SelectSubject() {
            InitializeComponent();
        }

        public List<string> Subjects {
            get { return (List<string>)GetValue(SubjectsProperty); }
            set { SetValue(SubjectsProperty, value); }
        }

        public string SelectedSubject {
            get { return (string)GetValue(SelectedSubjectProperty); }
            set { SetValue(SelectedSubjectProperty, value); }
        }

        /// <summary>
        /// DialogResult is set only when a string item is selected, which closes the window.
        /// Otherwise the dialog stays open.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e) {
            SelectedSubject = listBox1.SelectedItem as string;
            if (SelectedSubject != null) {
                this.DialogResult = true;
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// A double-click goes through the same path as the confirm button.
        /// </summary>
        private void listBox1_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e) {
            button1_Click(sender, new RoutedEventArgs());
        }
    }
}
