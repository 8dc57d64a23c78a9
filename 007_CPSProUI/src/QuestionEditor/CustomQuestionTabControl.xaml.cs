/*
 * Shows the question-list tabs held by a QuestionEditorViewModel. Assigning VM subscribes to the
 * view model's Tabs collection and mirrors each tab into TabGrid. Replacing or clearing VM deletes
 * the old tabs and unsubscribes. SelectedIndex and SelectedItem are two dependency properties kept
 * in step: whichever changes first sets the other, and the outer callback then shows the chosen
 * tab's contents, recomputes header widths and raises the bubbling SelectionChanged event.
 * ReadjustTabIndents lays out the headers and runs again after adds, removes, indent changes and
 * tab renames. Unloading the control clears VM, which tears all of this down.
 */
using CPSProUI.Providers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// Interaction logic for CustomQuestionTabControl.xaml
    /// </summary>
    public partial class CustomQuestionTabControl : UserControl
    {
        #region VM (Dependency Property)
        /// <summary>
        /// Changing VM runs OnVMPropertyChanged, which moves the tab subscription from the old view
        /// model to the new one.
        /// </summary>
        public static DependencyProperty VMProperty = DependencyProperty.Register("VM", typeof(QuestionEditorViewModel), typeof(CustomQuestionTabControl), new PropertyMetadata(null, OnVMPropertyChanged));
        

        private static void OnVMPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The as cast yields null for any other object type, and the callback then does
            // nothing.
            CustomQuestionTabControl tabControl = d as CustomQuestionTabControl;
            if (tabControl != null)
            {
                QuestionEditorViewModel old = e.OldValue as QuestionEditorViewModel;
                QuestionEditorViewModel n = e.NewValue as QuestionEditorViewModel;

                if (old != n)
                {
                    if (old != null)
                    {
                        //clean up our old VM
                        if (old.TheTabControl == tabControl)
                        {
                            //clean up our old tabs (using a reverse loop to remove from the top down since the ObservableCollection shifts up as we remove)
                            for (int tI = tabControl.TabGrid.Children.Count - 1; tI >= 0; tI--)
                            {
                                // Children are removed from the end so that the indices still to
                                // be visited stay valid as the grid shrinks.
                                old.DeleteTab((CustomQuestionTabItem)tabControl.TabGrid.Children[tI], false);
                            }
                            // Both selection properties are reset once the tabs are gone, so
                            // neither one refers to a removed tab.
                            tabControl.SelectedIndex = -1;
                            tabControl.SelectedItem = null;
                        }
                        // This sits outside the check above, so this control stops handling the
                        // old Tabs collection even when that view model pointed at another
                        // control.
                        old.Tabs.CollectionChanged -= tabControl.OnCollectionChanged;
                        old.TheTabControl = null;
                    }
                    if (n != null)
                    {
                        //init our new VM
                        n.TheTabControl = tabControl;
                        // The subscription comes before the initial loop, so later adds and
                        // removes go through OnCollectionChanged. The loop adds the existing tabs
                        // directly, without selecting any of them.
                        n.Tabs.CollectionChanged += tabControl.OnCollectionChanged;
                        
                        //init our tabs
                        for (int tI = 0; tI < n.Tabs.Count; tI++)
                        {
                            tabControl.OnTabAdded(n.Tabs[tI]);
                        }

                        // Setting SelectedItem runs OnSelectedItemChanged, which brings
                        // SelectedIndex in line with it. That callback runs only if the value
                        // actually changes.
                        tabControl.SelectedItem = n.SelectedItem;
                        tabControl.ReadjustTabIndents();
                    }
                }
            }
        }

        public QuestionEditorViewModel VM
        {
            get => GetValue(VMProperty) as QuestionEditorViewModel;
            set => SetValue(VMProperty, value);
        }
        #endregion



        #region SelectedIndex (Dependency Property)
        /// <summary>
        /// used since I had difficulty getting the built in selected item to work. See: http://stackoverflow.com/questions/3463609/tabcontrol-selectedindex-when-followed-by-selecteditem-of-an-observablecollecti
        /// </summary>
        public static DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(CustomQuestionTabControl), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.None, OnSelectedIndexChanged));
        /// <summary>
        /// Index -1 means no selection and maps to a null item. An out-of-range index also gives
        /// null from GetTabAtIndex.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            int newIndex = (int)e.NewValue;
            Log.Debug("Editor Loading", $"CustomQuestionTabControl OnSelectedIndexChanged");

            CustomQuestionTabControl tabControl = (CustomQuestionTabControl)d;
            CustomQuestionTabItem newItem = null;
            if (newIndex != -1)
            {
                newItem = tabControl.GetTabAtIndex((int)e.NewValue);
            }

            // When the item differs, setting it runs OnSelectedItemChanged nested inside this
            // callback. That inner call finds SelectedIndex already equal, so the two callbacks do
            // not ping-pong.
            if (tabControl.SelectedItem != newItem)
            {
                tabControl.SelectedItem = newItem;
            }

            // The layout and event steps are skipped when Global.IsMethodCallInStack reports
            // OnSelectedItemChanged within 10 frames. OnSelectedItemChanged performs the same
            // three steps itself, so they run once per selection change.
            if (!Global.IsMethodCallInStack("OnSelectedItemChanged", 10))
            {
                tabControl.BringTabToFront(newIndex);
                tabControl.ReadjustTabIndents();
                tabControl.RaiseSelectionChangedEvent();
            }
        }
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }
        #endregion

        #region SelectedItem (Dependency Property)
        /// <summary>
        /// used since I had difficulty getting the built in selected item to work. See: http://stackoverflow.com/questions/3463609/tabcontrol-selectedindex-when-followed-by-selecteditem-of-an-observablecollecti
        /// </summary>
        public static DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(CustomQuestionTabItem), typeof(CustomQuestionTabControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnSelectedItemChanged));
        /// <summary>
        /// Mirror of OnSelectedIndexChanged: it maps the item to its index, then does the layout
        /// and event steps only when OnSelectedIndexChanged is not reported in the stack.
        /// </summary>
        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Log.Debug("Editor Loading", $"CustomQuestionTabControl OnSelectedItemChanged");

            CustomQuestionTabControl tabControl = d as CustomQuestionTabControl;
            if (tabControl == null)
            {
                return;
            }

            // A null item maps to -1, and so does an item that is not in TabGrid, because
            // GetTabIndex returns -1 for it.
            CustomQuestionTabItem newItem = e.NewValue as CustomQuestionTabItem;
            int newIndex = -1;
            if (newItem != null)
            {
                newIndex = tabControl.GetTabIndex(newItem);
            }

            if (tabControl.SelectedIndex != newIndex)
            {
                tabControl.SelectedIndex = newIndex;
            }

            if (!Global.IsMethodCallInStack("OnSelectedIndexChanged", 10))
            {
                // SelectedIndex is read back here rather than using newIndex; after the sync above
                // the two hold the same value.
                tabControl.BringTabToFront(tabControl.SelectedIndex);
                tabControl.ReadjustTabIndents();
                tabControl.RaiseSelectionChangedEvent();
            }
            
        }
        public CustomQuestionTabItem SelectedItem
        {
            get => (CustomQuestionTabItem)GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }
        #endregion

        #region StartIndent (dependency property)
        /// <summary>
        /// StartIndent is where the first header begins, 35 units by default. Any change triggers a
        /// relayout.
        /// </summary>
        public static DependencyProperty StartIndentProperty = DependencyProperty.Register("StartIndent", typeof(double), typeof(CustomQuestionTabControl), new FrameworkPropertyMetadata(35.0, FrameworkPropertyMetadataOptions.None, OnStartIndentChanged));
        private static void OnStartIndentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CustomQuestionTabControl)d).ReadjustTabIndents();
        }
        public double StartIndent
        {
            get => (double)GetValue(StartIndentProperty);
            set => SetValue(StartIndentProperty, value);
        }
        #endregion

        #region EndIndent (dependency property)
        /// <summary>
        /// EndIndent, 30 units by default, is given to every tab as its RightIndent and is
        /// subtracted from the width available to headers.
        /// </summary>
        public static DependencyProperty EndIndentProperty = DependencyProperty.Register("EndIndent", typeof(double), typeof(CustomQuestionTabControl), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.None, OnEndIndentChanged));
        private static void OnEndIndentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CustomQuestionTabControl)d).ReadjustTabIndents();
        }
        public double EndIndent
        {
            get => (double)GetValue(EndIndentProperty);
            set => SetValue(EndIndentProperty, value);
        }
        #endregion

        #region Constructor
        public CustomQuestionTabControl()
        {
            InitializeComponent();

            // Teardown is tied to Unloaded. Destroy on its own only logs.
            Unloaded += CustomQuestionTabControl_Unloaded;

            Log.Debug("Editor Loading", $"CustomQuestionTabControl Constructor done");
            UpdateLayout();
        }

        #endregion

        /// <summary>
        /// Points the VM back at this control and lays out the headers using the current
        /// ActualWidth.
        /// </summary>
        private void TabControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (VM != null)
                VM.TheTabControl = this;
            ReadjustTabIndents();
        }

        private void CustomQuestionTabControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Setting VM to null runs OnVMPropertyChanged. That deletes this control's tabs
            // through the VM and unsubscribes from its Tabs collection before the active subject
            // refreshes its question lists.
            VM = null;
            SubjectProvider.ActiveSubject?.RefreshQuestionLists();
            Destroy();
        }

        #region Methods

        public void Destroy()
        {
            Log.Debug("CustomQuestionTabControl", $"CustomQuestionTabControl.Destroy");
        }

        /// <summary>
        /// called when a new tab is added.
        /// </summary>
        /// <param name="newTabItem"></param>
        private void OnTabAdded(CustomQuestionTabItem newTabItem)
        {
            // All three subscriptions made here are undone in OnTabDeleted, so the two methods
            // must stay in step.
            Log.Debug("CustomQuestionTabControl",$"CustomQuestionTabControl.OnTabAdded Called");
            TabGrid.Children.Add(newTabItem);
            newTabItem.HeaderLeftClicked += result_HeaderLeftClicked;

            newTabItem.EditorQuestionList.PropertyChanged += HandleTabQuestionListOnPropertyChanged;
            newTabItem.RemoveItemRequested += HandleRemoveQuestionList;
        }

        private void HandleTabQuestionListOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Name change triggers a relayout, because the relayout refits each header's
            // font to its width.
            if(e.PropertyName == "Name")
            {
                ReadjustTabIndents();
            }
        }

        /// <summary>
        /// Called when a tab is deleted.
        /// </summary>
        /// <param name="tabItem"></param>
        /// <param name="readjustLayout"></param>
        private void OnTabDeleted(CustomQuestionTabItem tabItem, bool readjustLayout)
        {
            //remove the tab
            TabGrid.Children.Remove(tabItem);

            // Handlers are detached before Destroy is called on the tab, so a tab being torn down
            // no longer reaches this control.
            tabItem.HeaderLeftClicked -= result_HeaderLeftClicked;

            tabItem.EditorQuestionList.PropertyChanged -= HandleTabQuestionListOnPropertyChanged;
            tabItem.RemoveItemRequested -= HandleRemoveQuestionList;

            tabItem.Destroy();

            // Callers that remove several tabs pass false and relayout once afterwards, as
            // OnCollectionChanged does.
            if (readjustLayout)
            {
                ReadjustTabIndents();
            }
        }

        /// <summary>
        /// Selects the tab specified
        /// </summary>
        /// <param name="theItem"></param>
        /// <returns></returns>
        public CustomQuestionTabItem SelectTabWithItem(CustomQuestionTabItem theItem)
        {
            // Returns the newly selected tab when theItem is one of TabGrid's children, otherwise
            // null. Any exception is logged and also gives null.
            try
            {
                if (this.TabGrid.Children.Count > 0)
                {
                    Log.Debug("Editor Loading", $"CustomQuestionTabControl SelectTabWithChart Called");
                    int index = 0;
                    foreach (CustomQuestionTabItem newItem in this.TabGrid.Children)
                    {
                        if (newItem == theItem)
                        {
                            // Assigning SelectedItem runs OnSelectedItemChanged, which syncs
                            // SelectedIndex, shows the tab and raises SelectionChanged.
                            this.SelectedItem = newItem;
                            return this.SelectedItem;
                        }
                        index++;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + e.Message + "\n\n" + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Compares by reference and returns the tab's position in TabGrid.Children, or -1 when it
        /// is not found or the grid is empty.
        /// </summary>
        public int GetTabIndex(CustomQuestionTabItem theTab)
        {
            if (this.TabGrid.Children.Count > 0)
            {
                int index = 0;
                foreach (CustomQuestionTabItem item in this.TabGrid.Children)
                {
                    if (item == theTab)
                    {
                        return index;
                    }
                    index++;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns null instead of throwing for a negative position, an out-of-range position, or a
        /// child that is not a tab.
        /// </summary>
        public CustomQuestionTabItem GetTabAtIndex(int theTabIndex)
        {
            if (theTabIndex >= 0 && this.TabGrid.Children.Count > theTabIndex && this.TabGrid.Children[theTabIndex] is CustomQuestionTabItem)
            {
                return this.TabGrid.Children[theTabIndex] as CustomQuestionTabItem;
            }
            return null;
        }

        /// <summary>
        /// Full header width, used for the selected tab and whenever all tabs fit side by side.
        /// </summary>
        const double TabSize = 200.0;
        
        /// <summary>
        /// Lays the headers out left to right, starting at StartIndent. If every tab fits at
        /// TabSize within the space between the indents, each one gets TabSize. Otherwise the
        /// selected tab keeps TabSize and the rest share what remains. Example: ActualWidth 800
        /// with indents 35 and 30 gives spaceBetween 735. Four tabs want 800, which does not fit,
        /// so smallSpace = (735 − 200) / 3 ≈ 178.3. With tab 1 selected, the left offsets are 35,
        /// 213.3, 413.3 and 591.7, ending at 770.
        /// </summary>
        private void ReadjustTabIndents()
        {
            if (TabGrid.Children.Count > 0)
            {
                double desiredWidth = TabSize;
                double desiredSpace = desiredWidth * TabGrid.Children.Count;
                double actualAvail = ActualWidth;
                double theStartIndent = StartIndent;
                double theEndIndent = EndIndent;
                double spaceBetween = actualAvail - (theStartIndent + theEndIndent);
                double smallSpace = TabSize;
                // With no VM, or a TabCount of one or less, smallSpace keeps TabSize.
                if (VM?.TabCount > 1)
                {
                    smallSpace = (spaceBetween - TabSize) / (TabGrid.Children.Count - 1);
                }

                double totalSpaceUsed = theStartIndent;
                for (int tIndex = 0; tIndex < TabGrid.Children.Count; tIndex++)
                {
                    if (TabGrid.Children[tIndex] is CustomQuestionTabItem customQuestionTabItem)
                    {
                        // Each header starts where the previous one ended, because totalSpaceUsed
                        // accumulates the widths already assigned.
                        customQuestionTabItem.LeftIndent = totalSpaceUsed;
                        customQuestionTabItem.RightIndent = theEndIndent;
                        if (tIndex == SelectedIndex || desiredSpace < spaceBetween) //if this is the selected tab or if we have enough room, use the default width
                        {
                            customQuestionTabItem.HeaderWidth = TabSize;
                        }
                        else
                        {
                            customQuestionTabItem.HeaderWidth = smallSpace;
                        }
                        totalSpaceUsed += customQuestionTabItem.HeaderWidth;
                        // The font is fitted only after HeaderWidth is set, since the fit depends
                        // on that width.
                        customQuestionTabItem.ReadjustHeaderFontSizeToFit();
                    }
                }
            }
        }

        
        /// <summary>
        /// Shows the contents of the tab at theTabIndex and hides the contents of every other tab.
        /// An invalid index, including -1 when nothing is selected, leaves every tab as it was.
        /// </summary>
        private void BringTabToFront(int theTabIndex)
        {
            if (theTabIndex >= 0 && TabGrid.Children.Count > theTabIndex && TabGrid.Children[theTabIndex] is CustomQuestionTabItem)
            {
                Log.Debug("Editor Loading", $"CustomQuestionTabControl BringTabToFront Called, theTabIndex=" + theTabIndex);
                for (int i = 0; i < TabGrid.Children.Count; i++)
                {
                    if (i == theTabIndex)
                    {
                        CustomQuestionTabItem newItem = TabGrid.Children[i] as CustomQuestionTabItem;
                        newItem.ContentVisible = true;
                        // Besides ContentVisible, the Contents element's own Visibility is set to
                        // Visible whenever it is anything else.
                        if (newItem.Contents != null && newItem.Contents.Visibility != Visibility.Visible)
                        {
                            newItem.Contents.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        ((CustomQuestionTabItem)TabGrid.Children[i]).ContentVisible = false;
                    }
                }
            }
        }

        private void btnPreviousTab_Click(object sender, RoutedEventArgs e)
        {
            // Navigation is left to the view model, and nothing happens when there is none.
            VM?.SelectPrevious();
        }

        private void btnNextTab_Click(object sender, RoutedEventArgs e)
        {
            VM?.SelectNext();
        }

        #endregion


        #region Custom Events

        /// <summary>
        /// Routed wrapper around SelectionChangedEvent. It is raised after a selection change has
        /// been shown and laid out.
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        private void RaiseSelectionChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(SelectionChangedEvent);
            RaiseEvent(newEventArgs);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Bubble routing lets ancestors of this control handle SelectionChanged.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomQuestionTabControl));


        /// <summary>
        /// A click on an unselected header selects it, first hiding the label editor of the
        /// previous selection. A click on the header that is already selected opens that tab's
        /// label editor instead.
        /// </summary>
        private void result_HeaderLeftClicked(object sender, RoutedEventArgs e)
        {
            if (SelectedItem == null)
            {
                CustomQuestionTabItem item = (CustomQuestionTabItem)sender;
                SelectedItem = item;
            }
            else if (SelectedItem != (CustomQuestionTabItem)sender)
            {
                SelectedItem.HideLabelEditor();
                CustomQuestionTabItem item = (CustomQuestionTabItem)sender;
                SelectedItem = item;
            }
            else
            {
                ((CustomQuestionTabItem)sender).ShowLabelEditor();
            }
        }

        /// <summary>
        /// this event is fired when the collection of tabs changes. When an item is added or removed, the tabs are updated.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove change TabGrid. Any other action, such as Reset or Replace, only
            // relays out the existing headers.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                CustomQuestionTabItem item = null;
                //update our Tabs collection with our new items
                foreach (object newItem in e.NewItems)
                {
                    if (newItem is CustomQuestionTabItem)
                    {
                        // When one notification adds several tabs, only the first one becomes
                        // selected.
                        if (item == null)
                        {
                            item = (CustomQuestionTabItem)newItem;
                        }

                        OnTabAdded((CustomQuestionTabItem)newItem);
                    }
                }

                //mark our new item active by setting the selectedtab to it.
                //this is not a window, so activation just means we select this item.
                if (item != null)
                {
                    SelectedItem = item;
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                // Removal clears the selection, deletes the tabs without a per-tab relayout, and
                // then reselects the old index clamped to the last remaining tab. Example: with
                // tab 3 of 4 selected and that tab removed, the Tabs count is 3, so Math.Min(3, 2)
                // selects index 2. If no tabs remain, or there is no VM, -1 is selected.
                int indexToSelect = SelectedIndex;
                // Resetting to -1 first makes the later assignment a real change, so the selection
                // callbacks run even when the index number stays the same.
                SelectedIndex = -1;
                foreach (object newItem in e.OldItems)
                {
                    if (newItem is CustomQuestionTabItem)
                    {
                        OnTabDeleted((CustomQuestionTabItem)newItem, false);
                    }
                }
                indexToSelect = Math.Min(indexToSelect, (VM?.Tabs.Count ?? 0) - 1);
                SelectedIndex = indexToSelect;
            }


            //readjust our layout for the new tabs.
            ReadjustTabIndents();
        }
        #endregion

        private void btn_NewTab(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a VM or when the command entry is null.
            VM?.ButtonCommands["loadEmpty"]?.Execute(null); //this code will handle loading the new tab for us.
        }

        private void HandleRemoveQuestionList(object sender, RoutedEventArgs e)
        {
            // Only requests whose original source is a tab are handled, and the deletion is passed
            // to the view model.
            if(e.OriginalSource is CustomQuestionTabItem item)
            {
                VM?.DeleteTab(item, false);
            }
        }
    }
}
