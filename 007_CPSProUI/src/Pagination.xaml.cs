/*
 * Code-behind for a user control whose constructor runs the XAML initialisation; its Loaded and
 * Unloaded handlers have empty bodies.
 */
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for Pagination.xaml
    /// </summary>
    public partial class Pagination : UserControl
    {
        public Pagination()
        {
            InitializeComponent();
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
