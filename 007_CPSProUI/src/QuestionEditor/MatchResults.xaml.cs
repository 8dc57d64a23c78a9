/*
 * Shows a popup list of matching Question items and reports the user's pick through the bubbling
 * MatchSelected event. A pick can come from the mouse, which is handled here, or from keys the
 * owner forwards to HandleKeyDown, because keyboard focus stays in the owner's window. The list
 * control's selection is mirrored into SelectedQuestion, which handlers read when MatchSelected
 * fires. Each row has a delete button that removes the question from QuestionLibrary and from the
 * list's source, and the popup closes after a pick or Escape.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using System.Collections;
using CPSProUI.QuestionEditor.Model;

namespace CPSProUI.QuestionEditor
{
    public partial class MatchResults : Popup
    {
        #region Routed Event

        /// <summary>
        /// Registered as bubbling, so elements above the popup can handle it; handlers read
        /// SelectedQuestion to get the chosen item.
        /// </summary>
        public static readonly RoutedEvent MatchSelectedEvent = EventManager.RegisterRoutedEvent(
            "MatchSelected",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(MatchResults));

        /// <summary>
        /// Fired when the user picks a match, by mouse or with the Enter key.
        /// </summary>
        public event RoutedEventHandler MatchSelected
        {
            add { AddHandler(MatchSelectedEvent, value); }
            remove { RemoveHandler(MatchSelectedEvent, value); }
        }

        private void RaiseMatchSelectedEvent()
        {
            // The popup itself is given as the event source.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MatchSelectedEvent, this);
            RaiseEvent(newEventArgs);
        }

        #endregion

        public MatchResults()
        {
            InitializeComponent();
        }

        #region ItemsSource

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(MatchResults), 
            new UIPropertyMetadata( null, OnItemsSourcePropertyChanged));

        private static void OnItemsSourcePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MatchResults ctrl = sender as MatchResults;
            if (ctrl == null)
            {
                return;
            }
            // A new item source resets the list's selection to its first row.
            ctrl.theItems.SelectedIndex = 0;
        }

        #endregion

        /// <summary>
        /// Sizes each rich-text box to its row: it walks up the visual tree to the enclosing
        /// ListBoxItem and copies that item's current ActualWidth; if no ListBoxItem is found, the
        /// width is left alone.
        /// </summary>
        private void RtbBase_Loaded(object sender, RoutedEventArgs e)
        {
            RtbBase rtb = sender as RtbBase;
            FrameworkElement parent = rtb;
            while (parent != null && !(parent is ListBoxItem))
            {
                parent = VisualTreeHelper.GetParent(parent) as FrameworkElement;
            }
            if (parent != null)
            {
                rtb.Width = parent.ActualWidth;
            }
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            //re-init selected index, and pressing enter after the popup opens should select the first result
            theItems.SelectedIndex = 0;
        }

        //
        // handling of keyboard events - they are delegated from the owner of this popup.
        // this is to allow keyboard handling to occur in this popup.
        // Why not just attach an input handler to this popup?  the popup is probably placed on a
        // different window so the keyboard focus is different.
        //
        public void HandleKeyDown(KeyEventArgs e)
        {
            // While closed, the popup ignores keys and leaves e.Handled unset, so the owner's own
            // handling of the key goes on.
            if (!IsOpen)
            {
                return;
            }

            switch (e.Key)
            {
                // Up and Down move the selection one row and clamp at the ends; keys not listed
                // here are left unhandled.
                case Key.Up:
                    // Clamped at 0: from row 0 it stays 0, and from no selection (-1) it lands on
                    // 0.
                    theItems.SelectedIndex = Math.Max(theItems.SelectedIndex - 1, 0);
                    e.Handled = true;
                    break;

                case Key.Down:
                    // Clamped at the last row: with 3 rows and index 2, Min(2, 3) keeps 2. With an
                    // empty list the result is -1, meaning no selection.
                    theItems.SelectedIndex = Math.Min(theItems.Items.Count - 1, theItems.SelectedIndex + 1);
                    e.Handled = true;
                    break;

                case Key.Return:
                    // Raised before closing, while SelectedQuestion still holds the highlighted
                    // row kept by theItems_SelectionChanged.
                    RaiseMatchSelectedEvent();
                    e.Handled = true;
                    IsOpen = false;
                    break;

                // Escape closes without raising MatchSelected.
                case Key.Escape:
                    e.Handled = true;
                    IsOpen = false;
                    break;
            }
        }

        public Question SelectedQuestion
        {
            get
            {
                return (Question)GetValue(SelectedQuestionProperty);
            }
            set
            {
                SetValue(SelectedQuestionProperty, value);
            }
        }

        public static readonly DependencyProperty SelectedQuestionProperty =
            DependencyProperty.Register("SelectedQuestion", typeof(Question), typeof(MatchResults),
            new UIPropertyMetadata(
                null, 
                null));

        /// <summary>
        /// Runs in the preview phase, before the list handles the press. It finds the row under the
        /// mouse by checking each item's generated container; rows whose container is not generated
        /// give null and are skipped.
        /// </summary>
        private void theItems_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            foreach (object item in theItems.Items)
            {
                FrameworkElement container = theItems.ItemContainerGenerator.ContainerFromItem(item) as FrameworkElement;
                if (container != null && container.IsMouseOver)
                {
                    // The delete button is looked up by name in the content template of the row's
                    // first ContentPresenter.
                    ContentPresenter ctrl = FindVisualChild<ContentPresenter>(container);
                    FrameworkElement btnDelete = ctrl.ContentTemplate.FindName("btnDelete", ctrl) as FrameworkElement;
                    // A press on the delete button stops the search without selecting, so the
                    // button's own Click, btnDelete_Click, deals with it.
                    if (btnDelete.IsMouseOver)
                    {
                        break;
                    }
                    // A press anywhere else on the row picks that item, reports it and closes the
                    // popup; the return ends the loop once the row under the mouse is found.
                    SelectedQuestion = item as Question;
                    RaiseMatchSelectedEvent();
                    IsOpen = false;
                    return;
                }
            }
        }

        private void theItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Keeps SelectedQuestion equal to the highlighted row; a non-Question item or no
            // selection sets it to null.
            SelectedQuestion = theItems.SelectedItem as Question;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
            {
                return;
            }
            // The button's Tag carries the row's Question; without one, nothing is deleted.
            Question question = btn.Tag as Question;
            if (question == null)
            {
                return;
            }
            // Deleted from the stored library first, then from the list shown here.
            QuestionLibrary.DeleteQuestion(question.ID);

            //refresh the list
            IList<Question> questions = theItems.ItemsSource as IList<Question>;
            Question toDelete = null;
            // IDs are compared ignoring case, and only the first match is removed from the source
            // list.
            foreach (Question q in questions)
            {
                if (String.Compare(q.ID, question.ID, true) == 0)
                {
                    toDelete = q;
                    break;
                }
            }
            if (toDelete != null)
            {
                questions.Remove(toDelete);
            }
            // Refresh rebuilds the list's view from its source, so the removed row disappears.
            theItems.Items.Refresh();
        }

        /// <summary>
        /// Pre-order search: it checks each child before that child's own children, returns the
        /// first descendant of the given type, or returns null when there is none.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            // Depth-first search of the visual tree
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);

                    if (childOfChild != null)
                        return childOfChild;
                }
            }

            return null;
        }
    }
}
