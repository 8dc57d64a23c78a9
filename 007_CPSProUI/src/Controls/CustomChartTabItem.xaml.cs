/*
 * A WPF user control for one tab of a chart tab strip. It has a header that switches between a
 * normal and a small label and fits its font to the header width, and a content area that shows a
 * loaded chart. When ContentVisible becomes true and a parent tab control is set and not
 * collapsed, it builds a chart view, player, media coordinator and collapsible score panel from
 * the stored chart model. It releases them when the tab is hidden, unloaded or destroyed, and a
 * null m_ChartView marks the "not loaded" state between those points. Header clicks and
 * label-editor activity are re-raised as bubbling routed events for ancestors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CPSProUI.i18n;
using Prinonia.Media;
using VASTRemote;

namespace CPSProUI.Controls
{
    /// <summary>
    /// This is the class for a single tab item that shows a chart.
    /// </summary>
    public partial class CustomChartTabItem : UserControl
    {
        #region Public Properties
        /// <summary>
        /// Changing the small header text re-runs the font fitting for the small header. The
        /// default is an empty string.
        /// </summary>
        public static DependencyProperty SmallHeaderProperty = DependencyProperty.Register("SmallHeader", typeof(string), typeof(CustomChartTabItem), new PropertyMetadata("", new PropertyChangedCallback(OnSmallHeaderChanged)));
        /// <summary>
        /// Changing the header text re-runs the font fitting for the normal header, so edits
        /// committed by HideLabelEditor are refitted automatically.
        /// </summary>
        public static DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(CustomChartTabItem), new PropertyMetadata("", new PropertyChangedCallback(OnHeaderChanged)));
        /// <summary>
        /// The value is not stored anywhere else. The callback copies it into
        /// HeaderBorder.Margin.Left.
        /// </summary>
        public static DependencyProperty LeftIndentProperty = DependencyProperty.Register("LeftIndent", typeof(double), typeof(CustomChartTabItem), new PropertyMetadata(0.0, new PropertyChangedCallback(OnLeftIndentChanged)));
        public static DependencyProperty RightIndentProperty = DependencyProperty.Register("RightIndent", typeof(double), typeof(CustomChartTabItem), new PropertyMetadata(0.0, new PropertyChangedCallback(OnRightIndentChanged)));
        /// <summary>
        /// The callback does not resize anything itself. It only refits both header fonts against
        /// the current HeaderBorder width.
        /// </summary>
        public static DependencyProperty HeaderWidthProperty = DependencyProperty.Register("HeaderWidth", typeof(double), typeof(CustomChartTabItem), new PropertyMetadata(200.0, new PropertyChangedCallback(OnHeaderWidthChanged)));
        /// <summary>
        /// Defaults to false, so a new tab starts as a small header with no chart built.
        /// </summary>
        public static DependencyProperty ContentVisibleProperty = DependencyProperty.Register("ContentVisible", typeof(bool), typeof(CustomChartTabItem), new PropertyMetadata(false, new PropertyChangedCallback(OnContentVisibleChanged)));
        /// <summary>
        /// Setting this routes the element into ContentBorder through OnContentsChanged. It holds
        /// the CollapsablePanel built by LoadChart, or null after UnloadChart.
        /// </summary>
        public static readonly DependencyProperty ContentsProperty = DependencyProperty.Register("Contents", typeof(FrameworkElement), typeof(CustomChartTabItem), new PropertyMetadata(null, new PropertyChangedCallback(OnContentsChanged)));

        /// <summary>
        /// Bubble routing lets an ancestor such as the tab control handle clicks from any of its
        /// tab items with one handler.
        /// </summary>
        public static readonly RoutedEvent HeaderLeftClickedEvent = EventManager.RegisterRoutedEvent("HeaderLeftClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomChartTabItem));
        public event RoutedEventHandler HeaderLeftClicked
        {
            add { AddHandler(HeaderLeftClickedEvent, value); }
            remove { RemoveHandler(HeaderLeftClickedEvent, value); }
        }

        public static readonly RoutedEvent HeaderRightClickedEvent = EventManager.RegisterRoutedEvent("HeaderRightClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomChartTabItem));
        public event RoutedEventHandler HeaderRightClicked
        {
            add { AddHandler(HeaderRightClickedEvent, value); }
            remove { RemoveHandler(HeaderRightClickedEvent, value); }
        }

        /// <summary>
        /// Declared with TextChangedEventHandler so the re-raised event can carry the textbox's
        /// undo action and change list.
        /// </summary>
        public static readonly RoutedEvent LabelTextChangedEvent = EventManager.RegisterRoutedEvent("LabelTextChanged", RoutingStrategy.Bubble, typeof(TextChangedEventHandler), typeof(CustomChartTabItem));
        public event TextChangedEventHandler LabelTextChanged
        {
            add { AddHandler(LabelTextChangedEvent, value); }
            remove { RemoveHandler(LabelTextChangedEvent, value); }
        }

        /// <summary>
        /// Raised only when the editor actually changes from not visible to visible, not on every
        /// ShowLabelEditor call.
        /// </summary>
        public static readonly RoutedEvent LabelTextEditorShownEvent = EventManager.RegisterRoutedEvent("LabelTextEditorShown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomChartTabItem));
        public event RoutedEventHandler LabelTextEditorShown
        {
            add { AddHandler(LabelTextEditorShownEvent, value); }
            remove { RemoveHandler(LabelTextEditorShownEvent, value); }
        }

        /// <summary>
        /// Raised only when the editor actually goes from not collapsed to collapsed, after any
        /// edited text has been committed.
        /// </summary>
        public static readonly RoutedEvent LabelTextEditorHiddenEvent = EventManager.RegisterRoutedEvent("LabelTextEditorHidden", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomChartTabItem));
        public event RoutedEventHandler LabelTextEditorHidden
        {
            add { AddHandler(LabelTextEditorHiddenEvent, value); }
            remove { RemoveHandler(LabelTextEditorHiddenEvent, value); }
        }
        #endregion

        #region Public Access
        /// <summary>
        /// The small header label.
        /// </summary>
        public string SmallHeader
        {
            get { return (string)GetValue(SmallHeaderProperty); }
            set { SetValue(SmallHeaderProperty, value); }
        }
        private static void OnSmallHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomChartTabItem thisItem = (CustomChartTabItem)d;
            thisItem.ReadjustSmallHeaderFontSizeToFit();
        }

        /// <summary>
        /// The normal header label.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        private static void OnHeaderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomChartTabItem thisItem = (CustomChartTabItem)d;
            thisItem.ReadjustHeaderFontSizeToFit();
        }

        /// <summary>
        /// How much to indent the tab header on the left side.
        /// </summary>
        public double LeftIndent
        {
            get { return (double)GetValue(LeftIndentProperty); }
            set { SetValue(LeftIndentProperty, value); }
        }
        /// <summary>
        /// Thickness is a struct, so the margin is copied, changed and assigned back. Changing only
        /// the local copy would leave the border unchanged.
        /// </summary>
        private static void OnLeftIndentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomChartTabItem thisItem = (CustomChartTabItem)d;
            var t = thisItem.HeaderBorder.Margin;
            t.Left = (double)e.NewValue;
            thisItem.HeaderBorder.Margin = t;
        }

        /// <summary>
        /// How much to indent the tab header on the right side.
        /// </summary>
        public double RightIndent
        {
            get { return (double)GetValue(RightIndentProperty); }
            set { SetValue(RightIndentProperty, value); }
        }
        /// <summary>
        /// Same copy, change and assign-back pattern as LeftIndent, applied to the right edge of
        /// the margin.
        /// </summary>
        private static void OnRightIndentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomChartTabItem thisItem = (CustomChartTabItem)d;
            var t = thisItem.HeaderBorder.Margin;
            t.Right = (double)e.NewValue;
            thisItem.HeaderBorder.Margin = t;
        }

        public double HeaderWidth
        {
            get { return (double)GetValue(HeaderWidthProperty); }
            set { SetValue(HeaderWidthProperty, value); }
        }
        /// <summary>
        /// A width change can make either label overflow or leave room to grow, so both fit loops
        /// are run.
        /// </summary>
        private static void OnHeaderWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomChartTabItem thisItem = (CustomChartTabItem)d;
            thisItem.ReadjustHeaderFontSizeToFit();
            thisItem.ReadjustSmallHeaderFontSizeToFit();
        }

        /// <summary>
        /// True if this is the currently visible tab, false if it is a tab that is in the carousel.
        /// </summary>
        public bool ContentVisible
        {
            get { return (bool)GetValue(ContentVisibleProperty); }
            set { SetValue(ContentVisibleProperty, value); }
        }
        /// <summary>
        /// Drives the switch between the active tab and a carousel tab. True selects the normal
        /// header and, if possible, loads the chart. False selects the small header and unloads the
        /// chart. In both cases the background is repainted to match.
        /// </summary>
        private static void OnContentVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomChartTabItem thisItem = (CustomChartTabItem)d;
            var newValue = (bool)e.NewValue;
            Log.Debug("Chart Loading", "CustomChartTabItem OnContentVisibleChanged Called, e.NewValue=" + newValue.ToString());
            var t = thisItem.HeaderBorder.Margin;
            // A bottom margin of -1 shifts the active header down by one pixel, and the value goes
            // back to 0 when the tab is no longer visible.
            t.Bottom = newValue ? -1.0 : 0;
            thisItem.HeaderBorder.Margin = t;
            if (newValue)
            {
                // Shows normal header on top of the collapsable contents.
                thisItem.UseNormalHeader();

                // Shows contents below the header.
                if (thisItem.mControl != null && thisItem.mControl.IsCollapsed == false)
                {
                    // LoadChart does nothing if a view already exists or a load is in progress, so
                    // repeated true values are harmless.
                    thisItem.LoadChart();
                }
            }
            else
            {
                // Shows small header on top of the small thumbnail contents.
                thisItem.UseSmallHeader();

                // The view, player and coordinator are discarded each time the tab leaves the
                // visible state. The chart model is kept, so a later visible state rebuilds
                // everything from m_ChartObject.
                thisItem.UnloadChart();
            }
            thisItem.PaintTabBackground();
        }

        /// <summary>
        /// Makes it easy to set our main content (NumericalScorePane and chart player).
        /// </summary>
        public FrameworkElement Contents
        {
            get { return (FrameworkElement)GetValue(ContentsProperty); }
            set { SetValue(ContentsProperty, value); }
        }
        /// <summary>
        /// A null new value clears the border's child. If ContentBorder is not yet available, the
        /// value stays in the property but is not placed into the visual tree by this callback.
        /// </summary>
        private static void OnContentsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CustomChartTabItem thisItem = (CustomChartTabItem)d;
            if (thisItem.ContentBorder != null)
            {
                if (e.NewValue != null)
                {
                    thisItem.ContentBorder.Child = (FrameworkElement)e.NewValue;
                }
                else
                {
                    thisItem.ContentBorder.Child = null;
                }
            }
        }

        public bool IsHeaderShrunk
        {
            // 16 is the ceiling the fit loop grows toward, so any smaller size means the header
            // text had to be shrunk to fit.
            get { return (HeaderTextblock.FontSize < 16.0); }
        }

        /// <summary>
        /// Reads ActualWidth from the logical Parent. It returns 0 when the tab has no parent.
        /// </summary>
        public double ParentUsableWidth
        {
            get
            {
                if (this.Parent != null)
                {
                    if (this.Parent.GetValue(FrameworkElement.ActualWidthProperty) != null)
                    {
                        return (double)this.Parent.GetValue(FrameworkElement.ActualWidthProperty);
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Reads ActualHeight from the logical Parent. It returns 0 when the tab has no parent.
        /// </summary>
        public double ParentUsableHeight
        {
            get
            {
                if (this.Parent != null)
                {
                    if (this.Parent.GetValue(FrameworkElement.ActualHeightProperty) != null)
                    {
                        return (double)this.Parent.GetValue(FrameworkElement.ActualHeightProperty);
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Null until LoadChart runs, and null again after UnloadChart or Destroy.
        /// </summary>
        public ChartController.Wpf.ChartsView ChartView
        {
            get { return m_ChartView; }
        }

        /// <summary>
        /// Created together with ChartView in LoadChart and released with it.
        /// </summary>
        public ChartController.ChartPlayer ChartPlayer
        {
            get { return m_ChartPlayer; }
        }

        /// <summary>
        /// Set by the chart constructor and kept across unload and reload cycles. It is cleared
        /// only by Destroy.
        /// </summary>
        public CPSCore.CPS.Chart Chart
        {
            get { return m_ChartObject; }
        }

        /// <summary>
        /// True if the player displayed the print editor and the text has changed since it was shown.
        /// Probably shouldn't be here as we're mixing model with view.
        /// </summary>
        public bool HasTextEditorChanged
        {
            // Set by txtLabelTextbox_TextChanged while the editor is visible. Nothing in this
            // class sets it back to false.
            get { return m_HasTextEditorChanged; }
        }
        #endregion

        #region Private Members
        // True if we are currently loading a chart.
        private bool m_IsLoadingChart;

        // True if the player displayed the print editor and the text has changed since it was shown. (Probably shouldn't be here as we're mixing model with view)
        private bool m_HasTextEditorChanged;

        // The player Model for this tab (created from the Model data).
        private ChartController.ChartPlayer m_ChartPlayer;

        /// <summary>
        /// Created per load. It is also handed to the global video form and audio player, so those
        /// follow whichever tab loaded its chart most recently.
        /// </summary>
        private ChartMediaCoordinator m_mediaCoordinator = null;

        // The chartt Model (from an xml file)
        private CPSCore.CPS.Chart m_ChartObject = null;

        // The chart view (holds the tracing view, numeric score, etc)
        private ChartController.Wpf.ChartsView m_ChartView = null;

        // A reference to the parent tabcontrol
        private CustomChartTabControl mControl = null;

        #endregion

        #region Constructor
        /// <summary>
        /// Wires the header mouse handler in code so that Destroy can detach it. mControl and the
        /// chart stay null here.
        /// </summary>
        public CustomChartTabItem()
        {
            InitializeComponent();
            HeaderBorder.MouseUp += HeaderBorder_MouseUp;
        }

        /// <summary>
        /// Edits are applied to the chart model once, at construction, unless the UI context is
        /// running a functionality check. Storing the parent control here is what allows
        /// ContentVisible to load the chart later.
        /// </summary>
        public CustomChartTabItem(CustomChartTabControl control, CPSCore.CPS.Chart theChart)
            : this()
        {
            m_ChartObject = theChart;
            if (m_ChartObject != null && !UIContext.CurrentContext.IsFunctionaliltyCheck)
            {
                m_ChartObject.ApplyEdits(true);
            }
            this.mControl = control;
        }
        #endregion

        #region Event Methods
        /// <summary>
        /// By load time the header border has a real ActualWidth, so the fonts are refitted here,
        /// along with the header choice and the background. Fits done earlier may have measured
        /// against a zero width.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            if (ContentVisible)
            {
                UseNormalHeader();
            }
            else
            {
                UseSmallHeader();
            }
            ReadjustHeaderFontSizeToFit();
            ReadjustSmallHeaderFontSizeToFit();
            PaintTabBackground();
            this.UpdateLayout();
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            // Being taken out of the visual tree releases the loaded view, player and their
            // handlers. A tab that is removed and added back again has to reload its chart.
            UnloadChart();
        }

        /// <summary>
        /// Tear-down order: the header handler is detached, the parent reference is dropped, the
        /// chart is unloaded, then the model and view references are cleared. Any exception is only
        /// logged at debug level, so a failure partway leaves the remaining steps undone.
        /// </summary>
        public void Destroy()
        {
            try
            {
                if (HeaderBorder != null)
                {
                    HeaderBorder.MouseUp -= HeaderBorder_MouseUp;
                }

                if (mControl != null)
                    mControl = null;

                UnloadChart();

                if (Contents != null)
                {
                    var collapsablePanel = Contents as CollapsablePanel;
                    if (collapsablePanel != null)
                        collapsablePanel.EnsureNumericalScorePanelCleared();
                    Contents = null;
                }

                m_ChartObject = null;
                m_ChartPlayer = null;
                m_ChartView = null;
            }
            catch (Exception ex)
            {
                Log.Debug("Exception", ex.Message.ToString());
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Only left and right buttons are mapped to routed events. Other buttons are ignored.
        /// </summary>
        private void HeaderBorder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                RaiseHeaderLeftClickedEvent();
            }
            if (e.ChangedButton == MouseButton.Right)
            {
                RaiseHeaderRightClickedEvent();
            }
        }

        private void RaiseHeaderLeftClickedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CustomChartTabItem.HeaderLeftClickedEvent);
            RaiseEvent(newEventArgs);
        }

        private void RaiseHeaderRightClickedEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CustomChartTabItem.HeaderRightClickedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Builds new args with this control's routed event so listeners see the tab item, rather
        /// than the inner textbox, as the source.
        /// </summary>
        private void RaiseLabelTextChangedEvent( TextChangedEventArgs e )
        {
            TextChangedEventArgs newEventArgs = new TextChangedEventArgs(
                CustomChartTabItem.LabelTextChangedEvent, e.UndoAction, e.Changes);
            RaiseEvent( newEventArgs );
        }

        private void RaiseLabelTextEditorShownEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CustomChartTabItem.LabelTextEditorShownEvent);
            RaiseEvent(newEventArgs);
        }

        private void RaiseLabelTextEditorHiddenEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CustomChartTabItem.LabelTextEditorHiddenEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Hidden rather than Collapsed keeps the unused label's layout space, so swapping labels
        /// does not change the header size.
        /// </summary>
        public void UseSmallHeader()
        {
            SmallHeaderLabel.Visibility = Visibility.Visible;
            HeaderLabel.Visibility = Visibility.Hidden;
        }

        public void UseNormalHeader()
        {
            SmallHeaderLabel.Visibility = Visibility.Hidden;
            HeaderLabel.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Focus is requested on every call, even when the editor is already visible, and the shown
        /// event is raised only on the transition.
        /// </summary>
        public void ShowLabelEditor()
        {
            // Show the label editor
            if (txtLabelTextbox.Visibility != Visibility.Visible)
            {
                txtLabelTextbox.Visibility = Visibility.Visible;

                // Inform our parent control that the label editor has been shown.
                RaiseLabelTextEditorShownEvent();
            }

            // Set the focus in the label editor
            txtLabelTextbox.Focus();
        }

        /// <summary>
        /// Both headers are set from the textbox only when the text differs from Header. That fires
        /// their change callbacks and refits the fonts. The Collapsed check makes repeated calls,
        /// such as a key press followed by lost focus, no-ops after the first.
        /// </summary>
        public void HideLabelEditor()
        {
            // Pop-down the label editor
            if (txtLabelTextbox.Visibility != Visibility.Collapsed)
            {
                if (Header != txtLabelTextbox.Text)
                {
                    this.Header = txtLabelTextbox.Text;
                    this.SmallHeader = txtLabelTextbox.Text;
                }
                txtLabelTextbox.Visibility = Visibility.Collapsed;

                // Inform our parent control that the label editor has been hidden.
                RaiseLabelTextEditorHiddenEvent();
            }
        }

        /// <summary>
        /// Starts a non-recursive pass, which may both shrink and grow the font.
        /// </summary>
        public double ReadjustHeaderFontSizeToFit()
        {
            return ReadjustHeaderFontSizeToFit(false);
        }
        /// <summary>
        /// Fits HeaderTextblock within HeaderBorder width minus 4, stepping the font one point at a
        /// time between 2 and 16. Example: at 16 the text measures 120 with a limit of 106, so it
        /// steps to 15; if it still overflows, it recurses with isRecurse true and steps again. A
        /// pass reached by shrinking never grows again, which stops shrink/grow oscillation. Before
        /// layout the border width is 0, so the limit is -4 and the font drops to 2.
        /// </summary>
        private double ReadjustHeaderFontSizeToFit(bool isRecurse)
        {
            var fontSize = HeaderTextblock.FontSize;

            // Forces a measure so ActualWidth reflects the current text and font size before
            // comparing.
            HeaderTextblock.UpdateLayout();
            if (HeaderTextblock.ActualWidth > HeaderBorder.ActualWidth - 4)
            {
                if (fontSize > 2)
                {
                    fontSize -= 1;
                    HeaderTextblock.FontSize = fontSize;
                    HeaderTextblock.UpdateLayout();
                    // Measures again after shrinking. It recurses only if the smaller font still
                    // overflows, otherwise it falls through and returns the new size.
                    if (HeaderTextblock.ActualWidth > HeaderBorder.ActualWidth - 4) // extra padding for lines on bottom
                    {
                        return ReadjustHeaderFontSizeToFit(true);
                    }
                }
            }
            else
            {
                // If we didn't need to shrink and we're recursing, that means this is the second time through and we shouldn't try it again, there's no fitting it.
                if (isRecurse == false)
                {
                    // Maybe this tab got bigger, try a larger font
                    if (fontSize < 16)
                    {
                        // Example: text fits at 14, so this steps to 15 and recurses with false.
                        // It keeps growing until 16, or until a pass overflows and shrinks back
                        // one step.
                        fontSize += 1;
                        HeaderTextblock.FontSize = fontSize;
                        return ReadjustHeaderFontSizeToFit(false);
                    }
                }
            }
            // Final layout pass so the returned size matches what is rendered.
            HeaderTextblock.UpdateLayout();
            return fontSize;
        }

        public double ReadjustSmallHeaderFontSizeToFit()
        {
            return ReadjustSmallHeaderFontSizeToFit(false);
        }
        /// <summary>
        /// Same stepping algorithm as the normal header, applied to SmallHeaderTextblock. It also
        /// measures against HeaderBorder width minus 4.
        /// </summary>
        private double ReadjustSmallHeaderFontSizeToFit(bool isRecurse)
        {
            var fontSize = SmallHeaderTextblock.FontSize;
            SmallHeaderTextblock.UpdateLayout();
            if (SmallHeaderTextblock.ActualWidth > HeaderBorder.ActualWidth - 4)
            {
                if (fontSize > 2)
                {
                    fontSize -= 1;
                    SmallHeaderTextblock.FontSize = fontSize;
                    SmallHeaderTextblock.UpdateLayout();
                    if (SmallHeaderTextblock.ActualWidth > HeaderBorder.ActualWidth - 4) // extra padding for lines on bottom
                    {
                        return ReadjustSmallHeaderFontSizeToFit(true);
                    }
                }
            }
            else
            {
                // If we didn't need to shrink and we're recursing, that means this is the second time through and we shouldn't try it again, there's no fitting it.
                if (isRecurse == false)
                {
                    // Maybe this tab got bigger, try a larger font
                    if (fontSize < 16)
                    {
                        fontSize += 1;
                        SmallHeaderTextblock.FontSize = fontSize;
                        return ReadjustSmallHeaderFontSizeToFit(false);
                    }
                }
            }
            SmallHeaderTextblock.UpdateLayout();
            return fontSize;
        }

        /// <summary>
        /// Uses Hidden, which keeps layout space, for the view, the player controls and the
        /// contents. The player controls are touched only if they are currently Visible, so a
        /// Collapsed state is left alone.
        /// </summary>
        public void MakeChartInvisible()
        {
            // Make the chart invisible
            if (m_ChartView != null && m_ChartView.Visibility != Visibility.Hidden)
            {
                Log.Debug("Chart Loading", "CustomChartTabItem MakeChartInvisible Called, m_ChartView != null");
                m_ChartView.Visibility = Visibility.Hidden;
            }
            else
            {
                Log.Debug("Chart Loading", "CustomChartTabItem MakeChartInvisible Called, m_ChartView == null");
            }

            // LoadChart leaves the player controls Collapsed, so this branch applies only after
            // something else has made them Visible.
            if (theChartPlayerControls.Visibility == Visibility.Visible)
            {
                theChartPlayerControls.Visibility = Visibility.Hidden;
            }

            if (Contents != null && Contents.Visibility != Visibility.Hidden)
            {
                Contents.Visibility = Visibility.Hidden;
            }
        }

        public void MakeChartVisible()
        {
            // Make the chart visible
            if (m_ChartView != null && m_ChartView.Visibility != Visibility.Visible)
            {
                Log.Debug("Chart Loading", "CustomChartTabItem MakeChartVisible Called, m_ChartView != null");
                m_ChartView.Visibility = Visibility.Visible;
            }

            // A Collapsed player control is deliberately left collapsed. Only a Hidden one is
            // turned back to Visible, so controls collapsed by LoadChart stay collapsed here.
            if (theChartPlayerControls.Visibility != Visibility.Collapsed)
            {
                theChartPlayerControls.Visibility = Visibility.Visible;
            }

            if (Contents != null && Contents.Visibility != Visibility.Visible)
            {
                Contents.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// If the IconColor1 resource cannot be found, nothing is repainted at all. Only
        /// HeaderLabel's foreground is changed; the small header label's foreground is left as it
        /// is.
        /// </summary>
        private void PaintTabBackground()
        {
            // Setup the brushes
            Brush selectedbackground = (Brush)TryFindResource("IconColor1");
            Brush normalbackground = (Brush)TryFindResource("DynamicToolbarBackgroundBrush");

            if (selectedbackground != null)
            {
                if (ContentVisible)
                {
                    // Use the hot pink/blue color as the background for normal tab item labels
                    HeaderBorder.Background = selectedbackground;
                    // Set the foreground color to white
                    HeaderLabel.Foreground = Brushes.White;
                }
                else
                {
                    // Use the toolbar background for a small tab item label
                    HeaderBorder.Background = normalbackground;
                    // Set the foreground color to black
                    HeaderLabel.Foreground = Brushes.Black;
                }
            }
        }

        /// <summary>
        /// This function will load a chart into the UI. 
        /// </summary>
        public void LoadChart()
        {
            // Guards against a second call arriving while a load is still building its objects,
            // for example through a nested ContentVisible change.
            if (m_IsLoadingChart)
            {
                Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart, m_IsLoadingChart already true");
                return;
            }
            
            // A non-null view means the chart is already loaded. In that case only the cursor
            // reset and flag clear below run.
            if (m_ChartView == null)
            {
                // make sure, that we don't load again
                m_IsLoadingChart = true;

                Mouse.SetCursor(Cursors.Wait);
                Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart Started (m_ChartView==null)");

                m_ChartView = new ChartController.Wpf.ChartsView();

                // The player is bound to the view's primary chart control, and its View is then
                // read back as the WPF ChartControl for the logging below.
                m_ChartPlayer = (ChartController.ChartPlayer)ChartController.ChartController.CreatePlayer(m_ChartObject, m_ChartView.PrimaryChartControl);

                var chartControl = m_ChartPlayer.View as ChartController.Wpf.ChartControl;
                // Forwards playback start and stop to the view. UnloadChart detaches both
                // handlers.
                m_ChartPlayer.PlaybackStarted += ChartPlayer_PlaybackStarted;
                m_ChartPlayer.PlaybackComplete += ChartPlayer_PlaybackComplete;

                Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart, m_ChartView set");

                // The header label is computed here only to be written to the debug log. It is not
                // assigned to Header.
                if (chartControl.Model != null)
                {
                    if (chartControl.Model.GetFileName(Prinonia.Core.IO.SerializerKind.CPSpro2010) != null)
                    {
                        String headerLabel = CPSProUI.Global.GetChartHeaderLabel(chartControl.Model);
                        Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart, chartname=" + chartControl.Model.GetFileName(Prinonia.Core.IO.SerializerKind.CPSpro2010) + " headerlabel=" + headerLabel);
                    }
                }

                // Preparing the media coordinator
                m_mediaCoordinator = new ChartMediaCoordinator();
                // The coordinator links the player to the on-tab player controls. The view, video
                // form and audio player all share this one instance.
                m_mediaCoordinator.Initialize(m_ChartPlayer, theChartPlayerControls);
                m_ChartView.MediaCoordinator = m_mediaCoordinator;
                m_ChartView.EnableChartReplay = true;

                if (Global.VideoForm != null)
                    Global.VideoForm.MediaCoordinator = m_mediaCoordinator;
                if (Global.AudioPlayer != null)
                    Global.AudioPlayer.MediaCoordinator = m_mediaCoordinator;

                // Preparing the chart player controls
                theChartPlayerControls.SetChartLength(TimeSpan.FromSeconds(m_ChartPlayer.MaxDataPoints / m_ChartPlayer.View.Frequency ));
                theChartPlayerControls.SetMinMaxCurrent(0, m_ChartPlayer.MaxDataPoints, m_ChartPlayer.MaxDataPoints);
                // The player controls start collapsed, and MakeChartVisible does not expand them.
                theChartPlayerControls.Visibility = Visibility.Collapsed;

                Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart, theChartPlayerControls set");

                m_ChartView.MouseLeftButtonUp += chartView_MouseLeftButtonUp;

				// Panel A is the numerical score panel and panel B is the chart view. Panel A is
				// 260 wide unless the context says it was left expanded, in which case the last
				// stored width is used.
				var cpanel = new CollapsablePanel();

                cpanel.Margin = new Thickness(0, 0, 0, 0);
                cpanel.PanelA = new NumericalScorePanel();

                double width = 260;

                var expanded = UIContext.CurrentContext.IsNumericalScorePanelExpanded;
                if (expanded)
                    width = UIContext.CurrentContext.LastNumericalScorePanelWidth;

                cpanel.PanelAWidth = width;

                cpanel.PanelB = m_ChartView;
                cpanel.IsExpanded = expanded;

                Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart, ChartDetailsPane set");
                // The expanded state and width are applied again once the panel has loaded.
                cpanel.Loaded += HandleCollapsiblePanelLoaded;

                // Goes through OnContentsChanged, which places the panel into ContentBorder.
                Contents = cpanel;

                Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart, Contents set");

                this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
                this.VerticalContentAlignment = VerticalAlignment.Stretch;

                // Because the chart is unloaded whenever the tab is hidden, this notice is shown
                // on every load, not just the first.
                if ( m_ChartObject.RequiresNewerSoftware == true)
                {
                    CPSProUI.NavigationManager.ShowChartRequiresNewerVersionError( m_ChartObject, I18n.tr("cpsproi18n_info_chart_requires_newer_software") );
                }

                Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart, Stretch set");
                Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart Finished");
            }
            else
            {
                Log.Debug("Chart Loading", "--- CustomChartTabItem LoadChart m_ChartView!=null");
            }
            Mouse.SetCursor(Cursors.Arrow);

            // Cleared on both paths, so a call that found the chart already loaded also leaves the
            // flag false.
            m_IsLoadingChart = false;

        }

        /// <summary>
        /// Both playback handlers dereference m_ChartView. UnloadChart removes them before the view
        /// is cleared.
        /// </summary>
        private void ChartPlayer_PlaybackComplete( object sender, EventArgs e )
        {
            m_ChartView.NotifyPlaybackStopeed();
        }

        private void ChartPlayer_PlaybackStarted( object sender, EventArgs e )
        {
            m_ChartView.NotifyPlaybackStarted();
        }


        /// <summary>
        /// A one-shot handler that unsubscribes itself. It re-reads the shared UI context at load
        /// time, which can differ from the values used when the panel was built.
        /// </summary>
        private void HandleCollapsiblePanelLoaded(object sender, RoutedEventArgs e)
        {
            CollapsablePanel panel = sender as CollapsablePanel;
            if (panel == null)
            {
                return;
            }

            panel.Loaded -= HandleCollapsiblePanelLoaded;

            if (UIContext.CurrentContext.IsNumericalScorePanelExpanded)
            {
                panel.IsExpanded = true;
                panel.PanelAWidth = UIContext.CurrentContext.LastNumericalScorePanelWidth;
            }
        }

        /// <summary>
        /// Each step is null-checked, so repeated calls are harmless. Order: the coordinator drops
        /// its references first, then the player's handlers are detached, then the view is
        /// disposed. Setting Contents to null finally empties ContentBorder, while m_ChartObject is
        /// kept so the chart can be loaded again.
        /// </summary>
        private void UnloadChart()
        {
            if (m_mediaCoordinator != null)
            {
                m_mediaCoordinator.ClearReferences();
                m_mediaCoordinator = null;
            }

            if (m_ChartPlayer != null)
            {
                m_ChartPlayer.PlaybackStarted -= ChartPlayer_PlaybackStarted;
                m_ChartPlayer.PlaybackComplete -= ChartPlayer_PlaybackComplete;
                m_ChartPlayer = null;
            }

            if (m_ChartView != null)
            {
                m_ChartView.MouseLeftButtonUp -= chartView_MouseLeftButtonUp;
                Log.Debug("Chart Loading", "CustomChartTabItem UnloadChart m_ChartView!=null");
                m_ChartView.Dispose();
                m_ChartView = null;
            }

            Contents = null;
        }
        #endregion

        #region Tab Header Textbox
        /// <summary>
        /// Changes made while the editor is not visible do not mark the text as changed and do not
        /// raise LabelTextChanged.
        /// </summary>
        private void txtLabelTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtLabelTextbox.Visibility == Visibility.Visible)
            {
                m_HasTextEditorChanged = true;
                RaiseLabelTextChangedEvent(e);
            }
        }

        private void txtLabelTextbox_LostFocus(object sender, RoutedEventArgs e)
        {
            HideLabelEditor();
        }

        /// <summary>
        /// Tab, Escape and Return all commit the edited text through HideLabelEditor. Escape does
        /// not discard the edit.
        /// </summary>
        private void txtLabelTextbox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab || e.Key == Key.Escape || e.Key == Key.Return)
            {
                HideLabelEditor();
            }
        }
        #endregion

        #region Event Handling

        // Allows adding multiple annotations on a single chart control
        private void chartView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a Ctrl plus left-click on the chart view opens the annotation picker. Other
            // clicks are ignored here.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                var chartsView = sender as ChartController.Wpf.ChartsView;
                if (chartsView == null) return;
                var chartControl = chartsView.PrimaryChartControl;
                // The mouse position is taken relative to the main window, converted to screen
                // coordinates, then mapped to a data point on the primary chart control.
                var mousePoint = Mouse.GetPosition(Application.Current.MainWindow);
                var playbackPoint = chartControl.ScreenPointToDataPoint(Application.Current.MainWindow.PointToScreen(mousePoint));
                // Converts X from a data-point index to milliseconds. For example, point 2500 at
                // 500 Hz becomes 2500 / 500 × 1000 = 5000 ms. Y is left unchanged.
                playbackPoint.X = (playbackPoint.X / chartControl.Frequency) * 1000;
                NavigationManager.ShowAnnotationPicker(chartControl, playbackPoint);
            }
        }
        #endregion
    }
}
