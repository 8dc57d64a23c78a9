/*
 * A tab strip of CustomChartTabItem children held in TabGrid, where each tab owns a Chart and only
 * the selected tab's content and chart are shown. SelectedIndex and SelectedItem are kept in step
 * by their change callbacks: whichever is set first updates the other, then sets the active chart
 * on UIContext, brings that tab to the front, relays out the headers, updates the previous and
 * next buttons and raises the bubbling SelectionChanged event. Add, remove and clear paths hook
 * and unhook each tab's header and label events, which this control re-raises as its own routed
 * events. A loading overlay driven by a DispatcherTimer and an animated collapse and expand of the
 * control's height share the same overlay and height state.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using CPSCore.CPS;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for CustomChartTabControl.xaml
    /// </summary>
    public partial class CustomChartTabControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Defaults to -1, which every path here treats as "no tab selected"; the callback keeps
        /// SelectedItem matching it.
        /// </summary>
        public static DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(CustomChartTabControl), new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.None, OnSelectedIndexChanged));

        /// <summary>
        /// Text for the overlay label; StartLoading, the timer tick, ShowNoCharts and StopLoading
        /// write it.
        /// </summary>
        public static DependencyProperty OverlayLabelValueProperty = DependencyProperty.Register("OverlayLabelValue", typeof(string), typeof(CustomChartTabControl), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None, OnOverlayLabelValueChanged));

        /// <summary>
        /// Kept in step with SelectedIndex; null means no selection and maps to index -1.
        /// </summary>
        public static DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(CustomChartTabItem), typeof(CustomChartTabControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, OnSelectedItemChanged));

        /// <summary>
        /// The TabCount CLR property below reads the live child count of TabGrid rather than this
        /// property's stored value.
        /// </summary>
        public static readonly DependencyProperty TabCountProperty = DependencyProperty.Register("TabCount", typeof(int), typeof(CustomChartTabControl), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Left margin in pixels before the first tab header; a change relays out every header
        /// through ReadjustTabIndents.
        /// </summary>
        public static DependencyProperty StartIndentProperty = DependencyProperty.Register("StartIndent", typeof(double), typeof(CustomChartTabControl), new FrameworkPropertyMetadata(35.0, FrameworkPropertyMetadataOptions.None, OnStartIndentChanged));

        /// <summary>
        /// Right margin in pixels, subtracted along with StartIndent from the control's width when
        /// sizing headers.
        /// </summary>
        public static DependencyProperty EndIndentProperty = DependencyProperty.Register("EndIndent", typeof(double), typeof(CustomChartTabControl), new FrameworkPropertyMetadata(30.0, FrameworkPropertyMetadataOptions.None, OnEndIndentChanged));

        /// <summary>
        /// Ticks once a second on the dispatcher at Background priority to grow the "loading" text;
        /// it is set to null by Destroy, so later loading calls skip it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_LoadingTimer;
        /// <summary>
        /// Guards StartLoading so a second call does not reset the text or restart the timer, and
        /// tells the tick handler whether to keep adding dots.
        /// </summary>
        private bool m_IsLoading = false;

        /// <summary>
        /// Set by CollapseTabs and cleared by ExpandTabs; it also changes what a left click on the
        /// already selected header does.
        /// </summary>
        private bool m_IsCollapsed = false;
        private DoubleAnimation m_ExpandCollapseAnimation;
        /// <summary>
        /// True only while an expand or collapse animation runs; a left click on the selected
        /// header does not open the label editor while it is set.
        /// </summary>
        private bool m_IsAnimating = false;
        
        public CustomChartTabControl()
        {
            // InitializeComponent must run first so that TabGrid, the buttons and the overlay grid
            // exist before anything below touches them.
            this.InitializeComponent();

            // Set loading timer (used to display "Loading..." animation)
            m_LoadingTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Background);
            m_LoadingTimer.Interval = TimeSpan.FromSeconds(1.0);
            m_LoadingTimer.Tick += new EventHandler(m_LoadingTimer_Tick);

            // Cleanup is tied to Unloaded, so removing the control from the visual tree destroys
            // all of its tabs.
            this.Unloaded += new RoutedEventHandler(CustomChartTabControl_Unloaded);

            Log.Debug("Chart Loading", "CustomChartTabControl Constructor done");
        }

        private void CustomChartTabControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Destroy();
        }

        /// <summary>
        /// Clean up all child controls that need to be destroyed before the root control is destroyed
        /// </summary>

        public void Destroy()
        {
            // The null check lets Destroy run more than once, as Unloaded can fire again; a second
            // call only clears the tab list, which is then already empty.
            if (m_LoadingTimer != null)
            {
                m_LoadingTimer.Stop();
                m_LoadingTimer.Tick -= new EventHandler(m_LoadingTimer_Tick);
                m_LoadingTimer = null;
            }

            // ClearTabs resets the selection and calls Destroy on each tab, so no tab keeps its
            // chart after the control is torn down.
            ClearTabs();

            Log.Debug("Chart Loading", "CustomChartTabControl Destroyed");
        }

        // =============================================

        [BindableAttribute(true), CategoryAttribute("Behavior")]
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new index can be -1 or out of range; GetTabAtIndex then yields null, and the
            // matching item becomes null.
            int theNewIndex = (int)e.NewValue;
            Log.Debug("Chart Loading", "CustomChartTabControl OnSelectedIndexChanged");

            CustomChartTabControl chartTabControl = (CustomChartTabControl)d;

            CustomChartTabItem chartTab = null;
            if (theNewIndex != -1)
            {
                chartTab = chartTabControl.GetTabAtIndex((int)e.NewValue);
            }

            // Assigning SelectedItem only when it differs avoids running its callback for nothing;
            // when it does run, that callback finds the same index and does not set SelectedIndex
            // back.
            if (chartTabControl.SelectedItem != chartTab)
            {
                chartTabControl.SelectedItem = chartTab;
            }

            // When this handler runs nested inside OnSelectedItemChanged, checked over the last 10
            // stack frames, the side effects below are left to that outer handler, so activation,
            // layout and the SelectionChanged event happen only once for each change.
            if (!Global.IsMethodCallInStack("OnSelectedItemChanged", 10))
            {
                // The UIContext active chart follows the selection, and is cleared to null when no
                // tab is selected.
                UIContext.CurrentContext.ActiveChart = (chartTab != null) ? chartTab.Chart : null;

                // BringTabToFront ignores -1 and out-of-range indexes, so deselecting leaves every
                // tab's content as it was.
                chartTabControl.BringTabToFront(theNewIndex);
                chartTabControl.ReadjustTabIndents();
                chartTabControl.ReadjustScrollButtons();

                chartTabControl.RaiseSelectionChangedEvent();
            }
        }

        // =============================================

        [BindableAttribute(true), CategoryAttribute("Behavior")]
        public string OverlayLabelValue
        {
            get { return (string)GetValue(OverlayLabelValueProperty); }
            set { SetValue(OverlayLabelValueProperty, value); }
        }

        /// <summary>
        /// The callback reads nothing from the change; the overlay text is expected to reach the UI
        /// through binding in the XAML.
        /// </summary>
        private static void OnOverlayLabelValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // no action
            CustomChartTabControl chartTabControl = (CustomChartTabControl)d;
        }

        // =============================================

        [BindableAttribute(true), CategoryAttribute("Behavior")]
        public CustomChartTabItem SelectedItem
        {
            get { return (CustomChartTabItem)GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Log.Debug("Chart Loading", "CustomChartTabControl OnSelectedItemChanged");
            CustomChartTabControl chartTabControl = d as CustomChartTabControl;
            // The cast above uses "as", and the rest of the method reads through chartTabControl.
            if(d == null)
            {
                return;
            }

            CustomChartTabItem chartTabItem = e.NewValue as CustomChartTabItem;
            // A null item maps to -1; a tab that is no longer a child of TabGrid also yields -1
            // from GetTabIndex.
            int index = -1;
            if(chartTabItem != null)
            {
                index = chartTabControl.GetTabIndex(chartTabItem);
            }

            //Keep SelectedIndex up to date
            if (chartTabControl.SelectedIndex != index)
            {
                chartTabControl.SelectedIndex = index;
            }

            // Mirror of the guard in OnSelectedIndexChanged: when that handler is already on the
            // stack it does this work itself, so here it is skipped.
            if (!Global.IsMethodCallInStack("OnSelectedIndexChanged", 10))
            {
                UIContext.CurrentContext.ActiveChart = (chartTabItem != null) ? chartTabItem.Chart : null;

                // Uses SelectedIndex rather than the local index because it has just been brought
                // into line with the new item.
                chartTabControl.BringTabToFront(chartTabControl.SelectedIndex);
                chartTabControl.ReadjustTabIndents();
                chartTabControl.ReadjustScrollButtons();

                chartTabControl.RaiseSelectionChangedEvent();
            }

        }

        // =============================================

        public int TabCount
        {
            // Counts TabGrid's children directly, so the value is right straight after AddTab or
            // RemoveTab without any property change; it gives 0 before the template parts exist.
            get
            {
                if(TabGrid != null && TabGrid.Children != null && TabGrid.Children.Count > 0)
                {
                    return TabGrid.Children.Count;
                }else
                {
                    return 0;
                }
            }
        }

        // =============================================

        [BindableAttribute(true), CategoryAttribute("Behavior")]
        public double StartIndent
        {
            get { return (double)GetValue(StartIndentProperty); }
            set { SetValue(StartIndentProperty, value); }
        }

        private static void OnStartIndentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomChartTabControl chartTabControl = (CustomChartTabControl)d;
            chartTabControl.ReadjustTabIndents();
        }

        // =============================================

        [BindableAttribute(true), CategoryAttribute("Behavior")]
        public double EndIndent
        {
            get { return (double)GetValue(EndIndentProperty); }
            set { SetValue(EndIndentProperty, value); }
        }

        private static void OnEndIndentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomChartTabControl chartTabControl = (CustomChartTabControl)d;
            chartTabControl.ReadjustTabIndents();
        }

        // =============================================

        public bool IsCollapsed
        {
            get { return m_IsCollapsed; }
        }

        // =============================================

        public CustomChartTabItem AddTab(string headertext, string smallheadertext, Chart theChart)
        {
            // A new tab is appended at the end of TabGrid and is not selected; callers pick it
            // through SelectedItem, SelectedIndex or SelectTabWithChart.
            Log.Debug("Chart Loading", "CustomChartTabControl AddTab Called");

            CustomChartTabItem NewTab = new CustomChartTabItem(this, theChart);
            NewTab.Header = headertext;
            NewTab.SmallHeader = smallheadertext;

            // Each handler hooked here is unhooked in every RemoveTab overload and in ClearTabs;
            // -= with a new delegate for the same method on this instance removes the matching
            // handler.
            NewTab.HeaderLeftClicked += new RoutedEventHandler(result_HeaderLeftClicked);
            NewTab.HeaderRightClicked += new RoutedEventHandler(result_HeaderRightClicked);
            NewTab.LabelTextChanged += new TextChangedEventHandler(result_LabelTextChanged);
            NewTab.LabelTextEditorShown += new RoutedEventHandler(result_LabelTextEditorShown);
            NewTab.LabelTextEditorHidden += new RoutedEventHandler(result_LabelTextEditorHidden);

            TabGrid.Children.Add(NewTab);

            // Headers are relaid out because adding a child changes the per-tab width; for
            // example, a fifth tab at 1000 pixels wide with the default indents shrinks every
            // unselected header to (935 - 200) / 4, which is 183.75.
            ReadjustTabIndents();
            ReadjustScrollButtons();

            return NewTab; 
        }

        public bool RemoveTab(CustomChartTabItem theTab)
        {
            // Every child of TabGrid is taken to be a CustomChartTabItem; the typed foreach cast
            // throws on any other child.
            if (TabGrid.Children != null && TabGrid.Children.Count > 0)
            {
                Log.Debug("Chart Loading", "CustomChartTabControl RemoveTab Called");
                foreach (CustomChartTabItem item in TabGrid.Children)
                {
                    if (item == theTab)
                    {
                        item.HeaderLeftClicked -= new RoutedEventHandler(result_HeaderLeftClicked);
                        item.HeaderRightClicked -= new RoutedEventHandler(result_HeaderRightClicked);
                        item.LabelTextChanged -= new TextChangedEventHandler(result_LabelTextChanged);
                        item.LabelTextEditorShown -= new RoutedEventHandler(result_LabelTextEditorShown);
                        item.LabelTextEditorHidden -= new RoutedEventHandler(result_LabelTextEditorHidden);
                        // The selection is cleared before the tab is destroyed, so the chart is
                        // deactivated and SelectionChanged is raised while the tab still exists.
                        if (item == SelectedItem)
                        {
                            SelectedItem = null;
                        }
                        item.Destroy();
                        // The return straight after this removal means the foreach never steps on
                        // after its collection has changed.
                        TabGrid.Children.Remove(item);
                        // Later tabs shift down by one, so the stored index of a remaining
                        // selection is refreshed; for example, with tab 3 selected and tab 1
                        // removed, SelectedIndex becomes 2, which also runs the selection side
                        // effects and raises SelectionChanged.
                        if (SelectedItem != null)
                        {
                            SelectedIndex = GetTabIndex(SelectedItem);
                        }

                        ReadjustTabIndents();
                        ReadjustScrollButtons();

                        // Returns true only when the tab was found among the children; a tab from
                        // another control, or null, gives false and changes nothing.
                        return true;
                    }
                }
            }
            return false;
        }

        public bool RemoveTab(int theTabIndex)
        {
            // Indexes below 0 or at or past the count are rejected with false before any state
            // changes.
            if (TabGrid.Children != null && TabGrid.Children.Count > 0 && theTabIndex >= 0 && TabGrid.Children.Count > theTabIndex)
            {
                Log.Debug("Chart Loading", "CustomChartTabControl RemoveTab Called");

                CustomChartTabItem item = (CustomChartTabItem)TabGrid.Children[theTabIndex];

                item.HeaderLeftClicked -= new RoutedEventHandler(result_HeaderLeftClicked);
                item.HeaderRightClicked -= new RoutedEventHandler(result_HeaderRightClicked);
                item.LabelTextChanged -= new TextChangedEventHandler(result_LabelTextChanged);
                item.LabelTextEditorShown -= new RoutedEventHandler(result_LabelTextEditorShown);
                item.LabelTextEditorHidden -= new RoutedEventHandler(result_LabelTextEditorHidden);
                if (item == SelectedItem)
                {
                    SelectedItem = null;
                }
                item.Destroy();
                // Removes by position, so the tab taken is the one read from theTabIndex above.
                TabGrid.Children.RemoveAt(theTabIndex);
                if (SelectedItem != null)
                {
                    SelectedIndex = GetTabIndex(SelectedItem);
                }

                ReadjustTabIndents();
                ReadjustScrollButtons();

                return true;
            }
            return false;
        }

        public bool RemoveTab(Chart chart)
        {
            if (TabGrid.Children != null && TabGrid.Children.Count > 0)
            {
                Log.Debug("Chart Loading", "CustomChartTabControl RemoveTab Called");
                // Matches the first tab whose Chart compares equal by == to the argument and hands
                // it to RemoveTab(CustomChartTabItem), which does the unhooking and reindexing.
                foreach (CustomChartTabItem item in TabGrid.Children)
                {
                    if (item.Chart == chart)
                    {
                        return RemoveTab(item);
                    }
                }
            }
            return false;
        }

        public int ClearTabs()
        {
            Log.Debug("Chart Loading", "CustomChartTabControl ClearTabs Called");
            // Resetting the selection first raises SelectionChanged and clears the active chart
            // once, before any tab is destroyed; if nothing was selected the properties do not
            // change and no callbacks run.
            SelectedIndex = -1;
            SelectedItem = null;

            int clearCount = 0;
            if (TabGrid.Children != null && TabGrid.Children.Count > 0)
            {
                // Always takes child 0 and removes by index, so the loop needs no enumerator and
                // ends when the collection is empty.
                while (TabGrid.Children.Count > 0)
                {
                    CustomChartTabItem item = (CustomChartTabItem)TabGrid.Children[0];

                    item.HeaderLeftClicked -= new RoutedEventHandler(result_HeaderLeftClicked);
                    item.HeaderRightClicked -= new RoutedEventHandler(result_HeaderRightClicked);
                    item.LabelTextChanged -= new TextChangedEventHandler(result_LabelTextChanged);
                    item.LabelTextEditorShown -= new RoutedEventHandler(result_LabelTextEditorShown);
                    item.LabelTextEditorHidden -= new RoutedEventHandler(result_LabelTextEditorHidden);
                    item.Destroy();
                    TabGrid.Children.RemoveAt(0);
                }
            }

            // Only the scroll buttons are refreshed; with no children ReadjustTabIndents would do
            // nothing anyway.
            ReadjustScrollButtons();

            return clearCount;
        }

        public void DeselectAllTabs()
        {
            // Clears both properties; the callbacks raise SelectionChanged and set the active
            // chart to null if anything was selected.
            SelectedIndex = -1;
            SelectedItem = null;

            ReadjustScrollButtons();
        }

        public CustomChartTabItem SelectFirst()
        {
            if (TabGrid.Children != null && TabGrid.Children.Count > 0)
            {
                Log.Debug("Chart Loading", "CustomChartTabControl SelectFirst Called");
                // Selecting by index runs the change callbacks, which set SelectedItem to the
                // first tab; nothing happens when tab 0 is already selected, as the value does not
                // change.
                SelectedIndex = 0;
            }

            return null;
        }
        public CustomChartTabItem SelectNext()
        {
            // With no selection (-1) and at least one tab, the check passes and the first tab is
            // selected; on the last tab nothing changes and the current item is returned.
            if (TabGrid.Children != null && TabGrid.Children.Count > 0 && TabGrid.Children.Count > SelectedIndex + 1)
            {
                Log.Debug("Chart Loading", "CustomChartTabControl SelectNext Called");
                SelectedIndex += 1;
            }
            return SelectedItem;
        }
        public CustomChartTabItem SelectPrevious()
        {
            // Nothing changes on the first tab or with no selection; the current item, possibly
            // null, is returned.
            if (TabGrid.Children != null && TabGrid.Children.Count > 0 && SelectedIndex > 0)
            {
                Log.Debug("Chart Loading", "CustomChartTabControl SelectPrevious Called");
                SelectedIndex -= 1;
            }
            return SelectedItem;
        }
        public CustomChartTabItem SelectLast()
        {
            if (TabGrid.Children != null && TabGrid.Children.Count > 0)
            {
                Log.Debug("Chart Loading", "CustomChartTabControl SelectLast Called");
                // For three tabs this sets SelectedIndex to 2.
                SelectedIndex = TabGrid.Children.Count - 1;
            }

            return null;
        }

        public CustomChartTabItem SelectTabWithChart(Chart theChart)
        {
            try
            {
                if (TabGrid.Children != null && TabGrid.Children.Count > 0)
                {
                    Log.Debug("Chart Loading", "CustomChartTabControl SelectTabWithChart Called");
                    int index = 0;
                    // Looks for the first tab whose Chart compares equal by == to theChart;
                    // setting SelectedItem runs the selection callbacks unless that tab is already
                    // selected.
                    foreach (CustomChartTabItem item in TabGrid.Children)
                    {
                        if (item.Chart == theChart)
                        {
                            SelectedItem = item;
                            return SelectedItem;
                        }
                        index++;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception during the search or the selection callbacks is logged and the
                // method returns null, the same as when no tab matches.
                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);
            }
            return null;
        }

        public int GetTabIndex(CustomChartTabItem theTab)
        {
            if (TabGrid.Children != null && TabGrid.Children.Count > 0)
            {
                int index = 0;
                // Compares by reference on the position within TabGrid's children, giving -1 when
                // the tab is not a child.
                foreach (object item in TabGrid.Children)
                {
                    if ((CustomChartTabItem)item == theTab)
                    {
                        return index;
                    }
                    index++;
                }
            }
            return -1;
        }

        public CustomChartTabItem GetTabAtIndex(int theTabIndex)
        {
            // Requires the exact type CustomChartTabItem, so a child of a derived type yields null
            // here, as does a null or out-of-range slot.
            if (TabGrid.Children != null && TabGrid.Children.Count > 0 && theTabIndex >= 0 && TabGrid.Children.Count > theTabIndex && TabGrid.Children[theTabIndex] != null && TabGrid.Children[theTabIndex].GetType() == typeof(CustomChartTabItem))
            {
                return TabGrid.Children[theTabIndex] as CustomChartTabItem;
            }
            return null;
        }

        // =============================================

        public void CollapseTabs(bool animate, double downToHeight, bool forceChartsInvisible)
        {
            Log.Debug("Chart Loading", "CustomChartTabControl CollapseTabs Called");

            // Negative heights are raised to 0 before use, both for the animation target and for a
            // direct assignment.
            if(downToHeight < 0)
            {
                downToHeight = 0;
            }

            // The controls row is hidden at once, before any animation starts.
            ControlsGrid.Visibility = Visibility.Collapsed;

            if(forceChartsInvisible)
            {
                if(SelectedItem != null)
                {
                    // Only the selected tab's chart is hidden; the others are already hidden by
                    // BringTabToFront.
                    SelectedItem.MakeChartInvisible();
                }
            }

            m_IsAnimating = false;
            // Clearing any running animation on Height first is needed because an active animation
            // overrides a local Height value, so the new target would otherwise not take effect.
            this.BeginAnimation(FrameworkElement.HeightProperty, null);

            if (animate)
            {
                m_ExpandCollapseAnimation = new DoubleAnimation();
                // Starts from the current rendered height, so a collapse that interrupts an expand
                // continues from where the control stands.
                m_ExpandCollapseAnimation.From = this.ActualHeight;
                m_ExpandCollapseAnimation.To = downToHeight;
                m_ExpandCollapseAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.2));
                m_ExpandCollapseAnimation.Completed += new EventHandler(m_ExpandCollapseAnimation_Completed);

                // The storyboard targets the element named "root" in the XAML, resolved against
                // this control when Begin(this) runs.
                Storyboard.SetTargetName(m_ExpandCollapseAnimation, "root");
                Storyboard.SetTargetProperty(m_ExpandCollapseAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                Storyboard storyboard = new Storyboard();
                storyboard.Children.Add(m_ExpandCollapseAnimation);
                storyboard.Begin(this);

                // Cleared by m_ExpandCollapseAnimation_Completed after the 0.2 second run, or by
                // the next collapse or expand call.
                m_IsAnimating = true;
            }
            else
            {
                this.Height = downToHeight;
            }

            // Set at once even while animating, so clicks during a collapse already see the
            // collapsed state.
            m_IsCollapsed = true;
        }
        public void ExpandTabs(bool animate, double upToHeight)
        {
            Log.Debug("Chart Loading", "CustomChartTabControl ExpandTabs Called");

            if (upToHeight < 0)
            {
                upToHeight = 0;
            }

            ControlsGrid.Visibility = Visibility.Visible;

            m_IsAnimating = false;
            this.BeginAnimation(FrameworkElement.HeightProperty, null);

            if (animate)
            {
                m_ExpandCollapseAnimation = new DoubleAnimation();
                // The expand always starts from 50 pixels, not from ActualHeight, so an expand
                // that cuts into a collapse first jumps to 50.
                m_ExpandCollapseAnimation.From = 50;
                m_ExpandCollapseAnimation.To = upToHeight;
                m_ExpandCollapseAnimation.Duration = new Duration(TimeSpan.FromSeconds(0.2));
                m_ExpandCollapseAnimation.Completed += new EventHandler(m_ExpandCollapseAnimation_Completed);

                Storyboard.SetTargetName(m_ExpandCollapseAnimation, "root");
                Storyboard.SetTargetProperty(m_ExpandCollapseAnimation, new PropertyPath(FrameworkElement.HeightProperty));
                Storyboard storyboard = new Storyboard();
                storyboard.Children.Add(m_ExpandCollapseAnimation);
                storyboard.Begin(this);

                m_IsAnimating = true;
            }
            else
            {
                this.Height = upToHeight;
            }

            // An expand on a control that is not collapsed only resizes it; the chart restoration
            // below runs only when leaving the collapsed state.
            if (!m_IsCollapsed)
            {
                return;
            }

            m_IsCollapsed = false;

            // Picks which chart to show in order: the selected tab, then the tab holding the
            // context's active chart, then the context's first chart.
            if (SelectedItem != null)
            {
                //Display the Chart for that tab
                BringTabToFront(SelectedIndex);
            }
            else if (UIContext.CurrentContext.ActiveChart != null)
            {
                // If no tab holds the active chart, SelectTabWithChart returns null and nothing is
                // selected.
                SelectTabWithChart(UIContext.CurrentContext.ActiveChart);
            }
            else
            {
                // select the first tab, if there is one
                UIContext.CurrentContext.SetFirstChartActive();
                // The call above is expected to set ActiveChart, which this then matches to a tab;
                // a null or unmatched chart leaves no selection.
                SelectTabWithChart(UIContext.CurrentContext.ActiveChart);
            }
        }

        // =============================================

        public void ShowNoCharts(bool show)
        {
            Log.Debug("Chart Loading", "CustomChartTabControl ShowNoCharts Called, value=" + show.ToString());
            // Shows the overlay with either a placeholder during a functionality check or the
            // translated "no chart" message; hiding uses Hidden, so the overlay keeps its layout
            // space.
            if (show)
            {
                if(UIContext.CurrentContext.IsFunctionaliltyCheck)
                {
                    OverlayLabelValue = " -- ";
                } else
                {
                    OverlayLabelValue = CPSProUI.i18n.I18n.tr("cpsproi18n_customtabcontrol__subject_has_no_chart");
                }
                    TopOverlayGrid.Visibility = Visibility.Visible;
            }
            else
            {
                TopOverlayGrid.Visibility = Visibility.Hidden;
            }
        }

        public void StartLoading()
        {
            Log.Debug("Chart Loading", "CustomChartTabControl StartLoading Called");
            // Only the first call while not loading sets the text and starts the timer; repeated
            // calls just log.
            if (!m_IsLoading)
            {
                OverlayLabelValue = CPSProUI.i18n.I18n.tr("cpsproi18n_customtabcontrol__loading");
                TopOverlayGrid.Visibility = Visibility.Visible;
                m_IsLoading = true;
                // After Destroy the timer is null, so the overlay text is shown but no dots are
                // added.
                if(m_LoadingTimer != null)
                {
                    m_LoadingTimer.Start();
                }

                // Pumps pending messages so the overlay can render before the caller goes on with
                // work on the UI thread.
                System.Windows.Forms.Application.DoEvents();
            }
        }

        public void StopLoading()
        {
            // Calls from another thread are queued to the control's dispatcher and return at once;
            // the overlay is hidden later, on the UI thread.
            if(!this.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(StopLoading), null);
                return;
            }
            Log.Debug("Chart Loading", "CustomChartTabControl StopLoading Called");
            m_IsLoading = false;
            if (m_LoadingTimer != null)
            {
                m_LoadingTimer.Stop();
            }
            // Clears the text, so a later StartLoading begins again from the base "loading"
            // string.
            OverlayLabelValue = "";
            TopOverlayGrid.Visibility = Visibility.Hidden;

            System.Windows.Forms.Application.DoEvents();
        }

        // =============================================

        public double ParentUsableWidth
        {
            get
            {
                // Reads the parent's ActualWidth through its dependency property and gives 0 when
                // the control has no parent.
                if (this.Parent != null && this.Parent.GetValue(FrameworkElement.ActualWidthProperty) != null)
                {
                    return (double)this.Parent.GetValue(FrameworkElement.ActualWidthProperty);
                }
                else
                {
                    return 0;
                }
            }
        }

        public double ParentUsableHeight
        {
            get
            {
                // Same as ParentUsableWidth but for the parent's ActualHeight.
                if (this.Parent != null && this.Parent.GetValue(FrameworkElement.ActualHeightProperty) != null)
                {
                    return (double)this.Parent.GetValue(FrameworkElement.ActualHeightProperty);
                }
                else
                {
                    return 0;
                }
            }
        }

        // =============================================

        private double GetTabsWidth()
        {
            // Sum of every tab's HeaderWidth, which ReadjustTabIndents sets; for headers of 200,
            // 147 and 147 this is 494.
            double tabsWidth = 0;
            if(TabGrid.Children != null && TabGrid.Children.Count > 0)
            {
                foreach(CustomChartTabItem tabItem in TabGrid.Children)
                {
                    tabsWidth += tabItem.HeaderWidth;
                }
            }
            return tabsWidth;
        }

        private double GetTabsWidth(int upToIndex)
        {
            double tabsWidth = 0;
            if (TabGrid.Children != null && TabGrid.Children.Count > 0)
            {
                // upToIndex is exclusive and must not exceed the child count, as the indexer is
                // read for each i; for headers of 200, 147 and 147 and upToIndex 2 this is 347.
                for(int i = 0; i < upToIndex; i++)
                {
                    CustomChartTabItem tabItem = TabGrid.Children[i] as CustomChartTabItem;
                    tabsWidth += tabItem.HeaderWidth;
                }
            }
            return tabsWidth;
        }

        private void ReadjustTabIndents()
        {
            if (TabGrid.Children != null && TabGrid.Children.Count > 0)
            {
                double startIndent = this.StartIndent;
                double endIndent = this.EndIndent;

                // Each header is 200 pixels when all of them fit; when they do not fit, the
                // selected header keeps 200 and the others share what is left of the width between
                // the indents.
                double minTabWidth = 200;
                double allMinTabWidth = minTabWidth * TabGrid.Children.Count;
                double actualWidth = this.ActualWidth;
                // The room for headers is the control's width minus both indents; for 1000 pixels
                // with the defaults 35 and 30 it is 935.
                double subjectWidth = actualWidth - (startIndent + endIndent);
                double tabWidth = minTabWidth;
                if (TabGrid.Children.Count > 1)
                {
                    // For example, 6 tabs in 935 pixels give (935 - 200) / 5 = 147 for each
                    // unselected header; with one tab the width stays at 200.
                    tabWidth = (subjectWidth - minTabWidth) / (TabGrid.Children.Count - 1);
                }

                // Six tabs need 1200 pixels, which is more than 935, so this branch runs: the
                // selected header gets 200 and the other five 147, filling 935 exactly; with no
                // selection all six get 147 and fill 882.
                if (allMinTabWidth > subjectWidth)
                {
                    double currentX = startIndent;
                    for (int i = 0; i < TabGrid.Children.Count; i++)
                    {
                        CustomChartTabItem tabItem = TabGrid.Children[i] as CustomChartTabItem;
                        // Each header starts where the one before it ended, beginning at
                        // StartIndent: 35, then 235 if tab 0 is 200 wide, then 382.
                        tabItem.LeftIndent = currentX;
                        tabItem.RightIndent = endIndent;
                        if(i == SelectedIndex)
                        {
                            tabItem.HeaderWidth = minTabWidth;
                        } else
                        {
                            tabItem.HeaderWidth = tabWidth;
                        }
                        currentX += tabItem.HeaderWidth;
                        // Font sizes are refitted after the width is set, as they depend on the
                        // new HeaderWidth.
                        tabItem.ReadjustHeaderFontSizeToFit();
                        tabItem.ReadjustSmallHeaderFontSizeToFit();
                    }

                }
                else
                {
                    // Everything fits, so each header is 200 wide; three tabs start at 35, 235 and
                    // 435.
                    double currentX = startIndent;
                    for (int i = 0; i < TabGrid.Children.Count; i++)
                    {
                        CustomChartTabItem tabItem = TabGrid.Children[i] as CustomChartTabItem;
                        tabItem.LeftIndent = currentX;
                        tabItem.RightIndent = endIndent;
                        tabItem.HeaderWidth = minTabWidth;
                        currentX += tabItem.HeaderWidth;
                        tabItem.ReadjustHeaderFontSizeToFit();
                        tabItem.ReadjustSmallHeaderFontSizeToFit();
                    }
                }
            }
        }

        private void BringTabToFront(int theTabIndex)
        {
            // Ignores -1 and out-of-range indexes, so with no selection the visibility of every
            // tab's content is left unchanged.
            if (TabGrid.Children != null && TabGrid.Children.Count > 0 && theTabIndex >= 0 && TabGrid.Children.Count > theTabIndex && TabGrid.Children[theTabIndex] != null && TabGrid.Children[theTabIndex].GetType() == typeof(CustomChartTabItem))
            {
                Log.Debug("Chart Loading", "CustomChartTabControl BringTabToFront Called, theTabIndex=" + theTabIndex.ToString());

                for (int i = 0; i < TabGrid.Children.Count; i++)
                {
                    if(i == theTabIndex)
                    {
                        CustomChartTabItem tabItem = TabGrid.Children[i] as CustomChartTabItem;
                        tabItem.ContentVisible = true;
                        // Only the front tab's chart is made visible; the others only have their
                        // content hidden.
                        tabItem.MakeChartVisible();
                    }else
                    {
                        CustomChartTabItem tabItem = TabGrid.Children[i] as CustomChartTabItem;
                        tabItem.ContentVisible = false;
                    }
                }
            }
        }

        private void ReadjustScrollButtons()
        {
            // The previous button is enabled only when a tab other than the first is selected;
            // disabled buttons are also dimmed to half opacity.
            if(SelectedIndex > 0)
            {
                btnPreviousTab.IsEnabled = true;
                btnPreviousTab.Opacity = 1.0;
            }else
            {
                btnPreviousTab.IsEnabled = false;
                btnPreviousTab.Opacity = 0.5;
            }

            // The next button is enabled only when some tab is selected and it is not the last;
            // for 3 tabs, index 2 disables it and index -1 disables both buttons.
            if (SelectedIndex > -1 && TabGrid.Children != null && SelectedIndex < TabGrid.Children.Count - 1)
            {
                btnNextTab.IsEnabled = true;
                btnNextTab.Opacity = 1.0;
            }
            else
            {
                btnNextTab.IsEnabled = false;
                btnNextTab.Opacity = 0.5;
            }
        }

        // =============================================

        private void m_ExpandCollapseAnimation_Completed(object sender, EventArgs e)
        {
            m_IsAnimating = false;
            // Unhooks from the animation that fired, so a finished animation object keeps no
            // reference to this handler.
            m_ExpandCollapseAnimation.Completed -= new EventHandler(m_ExpandCollapseAnimation_Completed);
        }

        // =============================================

        private void m_LoadingTimer_Tick(object sender, EventArgs e)
        {
            // Runs once a second; each tick adds a dot, and past 20 characters the text returns to
            // the base string, so a 10-character base string resets on the eleventh tick.
            if (m_IsLoading)
            {
                OverlayLabelValue += ".";
                if (OverlayLabelValue.Length > 20)
                {
                    OverlayLabelValue = CPSProUI.i18n.I18n.tr("cpsproi18n_customtabcontrol__loading");
                }
                // Start is called again on the timer, which is already running, to keep it
                // ticking.
                m_LoadingTimer.Start();
            }
        }

        // =============================================

        private void result_HeaderLeftClicked(object sender, RoutedEventArgs e)
        {
            // With nothing selected, the clicked tab becomes the selection.
            if (SelectedItem == null)
            {
                CustomChartTabItem origSender = (CustomChartTabItem)sender;
                SelectedItem = origSender;
            }
            else if (SelectedItem != (CustomChartTabItem)sender)
            {
                SelectedItem.HideLabelEditor();
                CustomChartTabItem origSender = (CustomChartTabItem)sender;
                SelectedItem = origSender;
            }
            else
            {
                // Clicking the already selected tab while collapsed re-assigns the same item; the
                // property does not change, so no selection callback runs.
                if (m_IsCollapsed)
                {
                    if (SelectedItem != null)
                    {
                        SelectedItem.HideLabelEditor();
                    }
                    CustomChartTabItem origSender = (CustomChartTabItem)sender;
                    SelectedItem = origSender;
                }
                else if(!m_IsAnimating)
                {
                    ((CustomChartTabItem)sender).ShowLabelEditor();
                }
            }
        }

        private void result_HeaderRightClicked(object sender, RoutedEventArgs e)
        {
            // A right click on another tab closes the selected tab's label editor; a right click
            // on the selected tab leaves it as it is.
            if (SelectedItem != null && SelectedItem != (CustomChartTabItem)sender)
            {
                SelectedItem.HideLabelEditor();
            }
        }

        private void btnPreviousTab_Click(object sender, RoutedEventArgs e)
        {
            SelectPrevious();
        }

        private void btnNextTab_Click(object sender, RoutedEventArgs e)
        {
            SelectNext();
        }

        private void root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Only width changes matter, as header widths are derived from ActualWidth; height
            // changes from collapse and expand animations do not relay out the tabs.
            if(e.WidthChanged)
            {
                ReadjustTabIndents();
            }
        }

        private void result_LabelTextChanged(object sender, TextChangedEventArgs e)
        {
            // Forwards a tab's label text change as this control's own routed event.
            RaiseTabLabelTextChangedEvent(e);
        }

        private void result_LabelTextEditorHidden(object sender, RoutedEventArgs e)
        {
            RaiseTabLabelTextEditorHiddenEvent();
        }

        private void result_LabelTextEditorShown(object sender, RoutedEventArgs e)
        {
            RaiseTabLabelTextEditorShownEvent();
        }

        // =============================================
        // EVENTS
        // =============================================

        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent("SelectionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomChartTabControl));
        /// <summary>
        /// Bubbles from this control after every selection change made through SelectedIndex or
        /// SelectedItem, including a change to no selection.
        /// </summary>
        public event RoutedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        private void RaiseSelectionChangedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CustomChartTabControl.SelectionChangedEvent);
            RaiseEvent(newEventArgs);
        }

        // =============================================

        public static readonly RoutedEvent TabLabelTextChangedEvent = EventManager.RegisterRoutedEvent("TabLabelTextChanged", RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(CustomChartTabControl));
        public event TextChangedEventHandler TabLabelTextChanged
        {
            add { AddHandler(TabLabelTextChangedEvent, value); }
            remove { RemoveHandler(TabLabelTextChangedEvent, value); }
        }

        private void RaiseTabLabelTextChangedEvent(TextChangedEventArgs e)
        {
            // The tab's undo action and change list are copied into new args carrying this
            // control's event, so handlers above see TabLabelTextChangedEvent as the routed event.
            TextChangedEventArgs newEventArgs = new TextChangedEventArgs(CustomChartTabControl.TabLabelTextChangedEvent, e.UndoAction, e.Changes);
            RaiseEvent(newEventArgs);
        }

        // =============================================

        public static readonly RoutedEvent TabLabelTextEditorShownEvent = EventManager.RegisterRoutedEvent("TabLabelTextEditorShown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomChartTabControl));
        /// <summary>
        /// Bubbles when any tab opens its label editor; the args do not say which tab.
        /// </summary>
        public event RoutedEventHandler TabLabelTextEditorShown
        {
            add { AddHandler(TabLabelTextEditorShownEvent, value); }
            remove { RemoveHandler(TabLabelTextEditorShownEvent, value); }
        }

        private void RaiseTabLabelTextEditorShownEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CustomChartTabControl.TabLabelTextEditorShownEvent);
            RaiseEvent(newEventArgs);
        }

        // =============================================

        public static readonly RoutedEvent TabLabelTextEditorHiddenEvent = EventManager.RegisterRoutedEvent("TabLabelTextEditorHidden", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomChartTabControl));
        /// <summary>
        /// Bubbles when any tab closes its label editor; the args do not say which tab.
        /// </summary>
        public event RoutedEventHandler TabLabelTextEditorHidden
        {
            add { AddHandler(TabLabelTextEditorHiddenEvent, value); }
            remove { RemoveHandler(TabLabelTextEditorHiddenEvent, value); }
        }

        private void RaiseTabLabelTextEditorHiddenEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CustomChartTabControl.TabLabelTextEditorHiddenEvent);
            RaiseEvent(newEventArgs);
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Only logs; layout of the headers happens on size changes and on tab or selection
            // changes.
            Log.Debug("Chart Loading", "CustomChartTabControl root_Loaded done");
        }
    }
}
