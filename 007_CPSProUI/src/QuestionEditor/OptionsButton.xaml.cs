/*
 * Opens this button's context menu below it when clicked. It rebuilds the menu from the menu's own
 * OptionButtonItem entries, leaving out the one whose Id is "fromCurrentSubject". Each remaining
 * entry gets its header and, where the editor's ButtonCommands dictionary has a command under that
 * entry's Id, that command. The click handler reads the bound QuestionEditor view model, so it
 * relies on that property being set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Linq;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// Interaction logic for OptionsButton.xaml
    /// </summary>
    public partial class OptionsButton : Button
    {
        public OptionsButton()
        {
            InitializeComponent();
        }

        public QuestionEditorViewModel QuestionEditor
        {
            get { return (QuestionEditorViewModel)GetValue(QuestionEditorProperty); }
            set { SetValue(QuestionEditorProperty, value); }
        }

        public OptionButtonItems MenuItems
        {
            get { return (OptionButtonItems)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }

        private void OptionsButtonDropDown_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button == null)
                return;
            
            button.ContextMenu.IsEnabled = true;
            button.ContextMenu.PlacementTarget = sender as Button;
            button.ContextMenu.Placement = PlacementMode.Bottom;
            button.ContextMenu.IsOpen = true;

            // Cast is lazy and throws InvalidCastException during the filtering below if any menu
            // entry is not an OptionButtonItem.
            var menuItems = button.ContextMenu.Items.Cast<OptionButtonItem>();

            // ToList makes the filtered sequence a fixed list, so the loop and ItemsSource below
            // share the same item instances.
            menuItems = menuItems.Where(i => i.Id != "fromCurrentSubject").ToList();

            foreach (object item in menuItems)
            {
                if (item is MenuItem menuItem)
                {
                    var itemId = ((OptionButtonItem)item).Id;
                    menuItem.Header = ((OptionButtonItem)item).Header;

                    // Ids with no entry in ButtonCommands keep whatever Command the item already
                    // had.
                    if (QuestionEditor.ButtonCommands.TryGetValue(itemId, out var command))
                    {
                        menuItem.Command = command;
                    }
                    menuItem.IsEnabled = true;
                }
            }

            // The filtered list replaces the menu's items, so the excluded entry disappears from
            // the open menu.
            button.ContextMenu.ItemsSource = menuItems;
        }

        /// <summary>
        /// Both properties default to null until bound.
        /// </summary>
        public static readonly DependencyProperty QuestionEditorProperty = DependencyProperty.Register("QuestionEditor", typeof(QuestionEditorViewModel), typeof(OptionsButton), new UIPropertyMetadata(null));

        public static readonly DependencyProperty MenuItemsProperty = DependencyProperty.Register("MenuItems", typeof(OptionButtonItems), typeof(OptionsButton), new UIPropertyMetadata(null));
    }
}
