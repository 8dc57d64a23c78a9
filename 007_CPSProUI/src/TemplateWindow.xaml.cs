/*
 * A window owned by another window that closes from its close button and can be dragged with a
 * single left click on its root element; its Closing and Loaded handlers are empty.
 */
using System.Windows;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for TemplateWindow.xaml
    /// </summary>
    public partial class TemplateWindow : Window
    {
        #region Construction
        public TemplateWindow(Window owner)
        {
            InitializeComponent();
            // As an owned window it stays above its owner and is minimized and closed along with
            // it.
            this.Owner = owner;
        }
       
        #endregion // Construction

        #region Event Handling

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnMainMenuClose_Click(object sender, RoutedEventArgs e)
        {
                this.Close();
        }

        #endregion // Event Handling

        private void root_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a single click starts DragMove, so a double click does not begin a drag;
            // DragMove needs the left button held down, which is true inside this handler.
            if(e.ClickCount == 1)
                Window.GetWindow(this).DragMove();
        }
    }

}
