/*
 * Two static WPF commands step a TabControl's selection one tab back or forward and scroll the
 * newly selected tab into view. Both take the TabControl as the command parameter, and their
 * can-execute delegates always return true, so the checks inside each action decide whether
 * anything moves.
 */
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI.Commands.Controls
{
    public class Tab
    {

        /// <summary>
        /// The parameter must be a TabControl. Otherwise the command silently does nothing.
        /// </summary>
        public static Command PreviousIndexScroll = new Command((object parameter) =>
        {
            if (!(parameter is TabControl))
            {
                return;
            }

            var tabView = (TabControl)parameter;
            // Moves back only when the adjacent item is a visible TabItem. A hidden neighbour
            // blocks the step rather than being skipped, and at index 0 nothing happens.
            if ((tabView.SelectedIndex > 0) && (tabView.Items[tabView.SelectedIndex - 1]) is TabItem && ((TabItem)(tabView.Items[tabView.SelectedIndex - 1])).Visibility == Visibility.Visible)
            {
                tabView.SelectedIndex = tabView.SelectedIndex - 1;
                ((TabItem)(tabView.SelectedItem)).BringIntoView();
            }
        },
            (object parameter) =>
            {
                return true;
            });

        /// <summary>
        /// The forward counterpart of PreviousIndexScroll, with the same parameter and visibility
        /// rules.
        /// </summary>
        public static Command NextIndexScroll = new Command((object parameter) =>
        {
            if (!(parameter is TabControl))
            {
                return;
            }

            var tabView = (TabControl)parameter;
            // With no selection (index -1), the check looks at item 0, so the first tab is
            // selected if it is a visible TabItem.
            if ((tabView.SelectedIndex < (tabView.Items.Count - 1)) && (tabView.Items[tabView.SelectedIndex + 1]) is TabItem && ((TabItem)(tabView.Items[tabView.SelectedIndex + 1])).Visibility == Visibility.Visible)
            {
                tabView.SelectedIndex = tabView.SelectedIndex + 1;
                ((TabItem)(tabView.SelectedItem)).BringIntoView();
            }
        },
            (object parameter) =>
            {
                return true;
            });

        public Tab()
        {



        }
    }
}
