/*
 * Adds a suggestion drop-down to a TextBox. On each text change made while the box has keyboard
 * focus, ItemsSource is filtered by case-insensitive prefix, and a popup list opens when anything
 * matches. Down moves focus into the list, and Enter or a mouse-up there calls Choose. Choose
 * writes the entry into Text under a guard flag, so that write does not refilter and reopen the
 * popup.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace CPSProUI.Controls
{
    /// <summary>
    /// A TextBox that, while typing, offers the ItemsSource entries starting with the typed text in
    /// a drop-down; Down/Enter or a click takes the selected entry.
    /// </summary>
    public class AutoCompleteTextBox : TextBox
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource",
            typeof(IEnumerable), typeof(AutoCompleteTextBox), new UIPropertyMetadata(null));

        private readonly Popup _popup;
        private readonly ListBox _list;
        /// <summary>
        /// True only while Choose assigns Text, so OnTextChanged skips that change.
        /// </summary>
        private bool _choosing;

        public AutoCompleteTextBox()
        {
            _list = new ListBox { MaxHeight = 150 };
            _list.PreviewMouseLeftButtonUp += (s, e) => Choose();
            _list.KeyDown += (s, e) => { if (e.Key == Key.Enter) Choose(); };
            _popup = new Popup { Child = _list, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            // The popup stays open when focus moved into the list itself; otherwise pressing Down
            // would close it before an entry could be picked.
            LostFocus += (s, e) => { if (!_list.IsKeyboardFocusWithin) _popup.IsOpen = false; };
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (_choosing || ItemsSource == null || !IsKeyboardFocusWithin)
                return;
            // Entries no longer than the typed text are dropped. Typing "ab" with items "ab" and
            // "Abc" offers only "Abc". Empty text gives no matches, which closes the popup.
            var matches = string.IsNullOrEmpty(Text) ? new string[0] :
                ItemsSource.Cast<object>().Select(o => o.ToString())
                    .Where(s => s.StartsWith(Text, StringComparison.CurrentCultureIgnoreCase) && s.Length > Text.Length).ToArray();
            _list.ItemsSource = matches;
            _popup.MinWidth = ActualWidth;
            _popup.IsOpen = matches.Length > 0;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (!_popup.IsOpen)
                return;
            if (e.Key == Key.Down)
            {
                // Selects and focuses the first entry, so Enter in the list chooses it; Escape
                // below only closes the popup and leaves Text as typed.
                _list.SelectedIndex = 0;
                (_list.ItemContainerGenerator.ContainerFromIndex(0) as UIElement)?.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                _popup.IsOpen = false;
            }
        }

        private void Choose()
        {
            if (_list.SelectedItem == null)
                return;
            _choosing = true;
            Text = _list.SelectedItem.ToString();
            _choosing = false;
            _popup.IsOpen = false;
            // Puts the caret after the chosen entry and returns focus to the box so typing can
            // continue.
            CaretIndex = Text.Length;
            Focus();
        }
    }
}
