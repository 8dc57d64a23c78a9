/*
 * Window whose content can be dragged around by pressing the left mouse button on its root
 * element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CPSProUI.Window_Controls
{
    /// <summary>
    /// Interaction logic for UserControlHost.xaml
    /// </summary>
    public partial class UserControlHost : Window
    {
        public UserControlHost()
        {
            InitializeComponent();
        }

        private void root_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Double clicks are skipped; only a single press starts DragMove.
            if (e.ClickCount == 1)
            {
                Window.GetWindow(this).DragMove();
            }
        }
    }
}
