/*
 * Displays and edits the numerical scores for the active chart of a scoresheet. On load the panel
 * finds or creates the active numerical scoresheet, and SetScoresheet then builds the whole view
 * from a NumericalScoreChartProvider: it rewires the event subscriptions, creates a new
 * NumericalScoreGrid, shows either the scores or a problem panel, fills the per-group totals and
 * lists the charts that are not scored. Choosing a grid row loads that row's comment, builds a
 * ratios table for its channel and selects the matching channels in the focused chart. Selecting a
 * chart channel moves the grid row back the other way, and two flags stop these two paths from
 * echoing into each other. Changes to the configuration, to chart selection or to the active
 * scoresheet rebuild a fresh provider through SetScoresheet, which first detaches everything the
 * previous provider was wired to.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CPSProUI.ChartController;
using CPSProUI.ChartController.Wpf;
using static CPSProUI.Commands.Analysis.NumericalScoring;
using Prinonia.Polygraph.Analysis;
using CPSProUI.i18n;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for NumericalScorePanel.xaml
    /// </summary>
    public partial class NumericalScorePanel
    {
        /// <summary>
        /// Sequence number taken from the shared counter when the panel is constructed; it only
        /// appears in the console trace in SetScoresheet.
        /// </summary>
        private int _numericalScorePanelId;
        /// <summary>
        /// Shared by every panel instance and only ever incremented, so the first panel gets id 1,
        /// the second id 2, and so on.
        /// </summary>
        private static int _numericalScorePanels = 0;

        /// <summary>
        /// Delays the ratio popup: it is started when the mouse enters a ratio cell and stopped
        /// when it leaves, so quickly sweeping across cells does not open the popup.
        /// </summary>
        private DispatcherTimer _tmrShowRatiosPopup;

        /// <summary>
        /// Provider that the grid, totals, comments and ratios are built from; it becomes null
        /// after EnsureClean or unload, and most handlers dereference it directly.
        /// </summary>
        private NumericalScoreChartProvider mProvider;

        /// <summary>
        /// When true, grid_SelectionRowChanged returns at once without touching comments, ratios or
        /// the chart selection.
        /// </summary>
        private bool _ignoreGridSelectionChangedEvent;
        /// <summary>
        /// Raised by SetChartSelection while it pushes a selection into the chart, so
        /// HandleChartSelectionChanged ignores the resulting event instead of moving the grid row
        /// back.
        /// </summary>
        private bool _ignoreChartSelectionChangedEvent;

        /// <summary>
        /// Every change of ScoreGrid passes through OnScoreGridChanged, which moves the row and
        /// column selection handlers from the old grid to the new one.
        /// </summary>
        public static DependencyProperty ScoreGridProperty = DependencyProperty.Register("ScoreGrid", typeof(NumericalScoreGrid), typeof(NumericalScorePanel), new PropertyMetadata(OnScoreGridChanged));
        /// <summary>
        /// Defaults to Inconclusive; OnFinalCallChanged copies each changed value into the current
        /// provider.
        /// </summary>
        public static DependencyProperty FinalCallProperty = DependencyProperty.Register("FinalCall", typeof(NSFinalCall), typeof(NumericalScorePanel), new PropertyMetadata(NSFinalCall.Inconclusive, OnFinalCallChanged));

        #region Constructor

        /// <summary>
        /// Creates the panel with a stopped popup timer and the debug grid hidden; nothing is shown
        /// until SetScoresheet gets a provider, normally from root_Loaded.
        /// </summary>
        public NumericalScorePanel()
        {
            // Pre-increment, so ids start at 1 rather than 0.
            _numericalScorePanelId = ++_numericalScorePanels;
            InitializeComponent();

            // The timer starts stopped; only l_IsMouseDirectlyOverChanged starts it, and its tick
            // opens the ratio popup 500 ms later.
            _tmrShowRatiosPopup = new DispatcherTimer();
            _tmrShowRatiosPopup.Interval = TimeSpan.FromMilliseconds(500);
            _tmrShowRatiosPopup.Tick += TimerShowRatiosPopup_Tick;
            _tmrShowRatiosPopup.Stop();

            debugInfoGrid.Visibility = Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// Detaches the panel from its provider, grid and events by running SetScoresheet with
        /// null.
        /// </summary>
        internal void EnsureClean()
        {
            SetScoresheet(null);
        }

        /// <summary>
        /// Rebuilds the panel for a provider. Old subscriptions are removed first, while mProvider
        /// still points at the old scoresheet, then the new provider is stored; with null the
        /// method stops there, leaving a cleared panel. Otherwise it sets the header and name,
        /// subscribes again, creates a new grid, chooses between the scores and the problem panel,
        /// and fills the totals, the unscored-chart list and the width.
        /// </summary>
        private void SetScoresheet(NumericalScoreChartProvider provider)
        {
            // Removed before being added again further down, so repeated calls leave one
            // subscription from this method instead of piling up handlers.
            UIContext.CurrentContext.ChartSelectionChanged -= HandleChartSelectionChanged;

            if (mProvider != null && mProvider.Scoresheet != null)
            {
                // Each chart of the old scoresheet is unhooked here; once mProvider is replaced,
                // those charts can no longer be reached.
                for (int i = 0; i < mProvider.Scoresheet.ChartsCount; i++)
                {
                    mProvider.Scoresheet.GetChart(i).SelectionChanged -= sc_SelectionChanged;
                }
                mProvider.Scoresheet.ConfigurationChanged -= Scoresheet_ConfigurationChanged;
            }

            // The comment handler is detached before the text is cleared, so clearing does not
            // write an empty comment into the selected row.
            txtComments.TextChanged -= txtComments_TextChanged;
            txtComments.Text = string.Empty;

            if (ScoreGrid != null)
            {
                // Handlers removed explicitly; assigning null below also runs OnScoreGridChanged,
                // which clears and disables the comment box.
                ScoreGrid.SelectionColumnChanged -= grid_SelectionColumnChanged;
                ScoreGrid.SelectionRowChanged -= grid_SelectionRowChanged;
                ScoreGrid = null;
            }

            // Stored even when null, so after a clean-up every handler that checks mProvider sees
            // null.
            mProvider = provider;
            if (provider == null) return;

            // Chart indexes are zero-based and the header is one-based: Index 0 is shown as chart
            // 1.
            theChartDetails.Header = I18n.tr("cpsproi18n_numericalscoring_chart_nbr_scores", (provider.Chart.Index+1).ToString());
            txtScoresheetName.Text = provider.Scoresheet.Name;
            Console.WriteLine(">>>>>>>>>>>>> SETTING PROVIDER FOR NUMERICAL SCORE PANEL {0} >>>>>>>>", _numericalScorePanelId);

            UIContext.CurrentContext.ChartSelectionChanged += HandleChartSelectionChanged;

            // Takes the call from the provider; OnFinalCallChanged then finds equal values and
            // does not write back.
            FinalCall = mProvider.FinalCall;
            // A new grid per provider; assigning it attaches the row and column handlers through
            // OnScoreGridChanged.
            NumericalScoreGrid theScoreGrid = new NumericalScoreGrid(mProvider);
            ScoreGrid = theScoreGrid;

            if (mProvider.Scoresheet != null)
                mProvider.Scoresheet.ConfigurationChanged += Scoresheet_ConfigurationChanged;

            // Subscribe to chart selection events
            for (int i = 0; i < mProvider.Scoresheet.ChartsCount; i++)
            {
                // Every chart of the sheet is subscribed, not only the active one, so toggling the
                // selection of any chart rebuilds the panel through sc_SelectionChanged.
                mProvider.Scoresheet.GetChart(i).SelectionChanged += sc_SelectionChanged; 
            }

            // The sheet's chart for the active chart; if none is found, both panels keep whatever
            // visibility they already had.
            Chart theModelChart = mProvider.Scoresheet.GetChart(UIContext.CurrentContext.ActiveChart);
            if (theModelChart != null)
            {
                // An unselected chart hides the scores and shows the problem panel;
                // lnkEnableChart_Click marks such a chart as selected.
                if(theModelChart.Selected == false)
                {
                    pnlChartScores.Visibility = Visibility.Collapsed;
                    txtChartScoringProblemCorrectiveAction.Text = I18n.tr("cpsproi18n_numscorepanel_enablechartlink");
                    txtChartScoringProblemDescription.Text = I18n.tr("cpsproi18n_numscorepanel_chartnotselectedtext");
                    pnlChartScoringProblem.Visibility = Visibility.Visible;
                }
                else
                {
                    // check to see if there are any selected questions, if not show error panel
                    bool anyQuestionsSelected = false;
                    // Only questions that are both relevant and selected count, so a chart whose
                    // selected questions are all non-relevant still shows the problem panel.
                    foreach(var q in theModelChart.Questions)
                    {
                        if(q.IsRelevantQuestion && q.Selected)
                        {
                            anyQuestionsSelected = true;
                            break;
                        }
                    }
                    if(anyQuestionsSelected)
                    {
                        // For an already selected chart, lnkEnableChart_Click opens the question
                        // selection dialog, which is the corrective action for the no-questions
                        // case below.
                        pnlChartScores.Visibility = Visibility.Visible;
                        pnlChartScoringProblem.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        pnlChartScores.Visibility = Visibility.Collapsed;
                        txtChartScoringProblemCorrectiveAction.Text = I18n.tr("cpsproi18n_numscorepanel_selectquestionslink");
                        txtChartScoringProblemDescription.Text = I18n.tr("cpsproi18n_numscorepanel_noquestionsselected");
                        pnlChartScoringProblem.Visibility = Visibility.Visible;
                    }
                }
            }

            // Runs after mProvider is set, since the totals are built from its scoring groups.
            SetupTotalsGrid();


            // Collects the one-based numbers of unselected charts with a leading separator: charts
            // at indexes 1 and 3 give ", 2, 4", which is trimmed to "2, 4".
            string notScoredCharts = "";

            foreach (var c in provider.Scoresheet.Charts)
            {
                if (c.Selected == false)
                {
                    notScoredCharts += ", " + (c.Model.Index + 1).ToString();
                }
            }

            // Removes the leading ", "; any non-empty list has at least three characters, so only
            // the empty string is left alone.
            if (notScoredCharts.Length > 1)
                notScoredCharts = notScoredCharts.Substring(2);

            txtChartsNotScored.Text = I18n.tr("cpsproi18n_numericalscoring_charts_notscored", notScoredCharts);

            // An empty list hides the message, so nothing is shown when every chart is scored.
            if (notScoredCharts == "")
                txtChartsNotScored.Visibility = Visibility.Collapsed;
            else
                txtChartsNotScored.Visibility = Visibility.Visible;


            // reset the width of the panel...
            var p = VisualTreeHelper.GetParent(this);
            // Walks up the visual tree to the nearest CollapsablePanel ancestor; the loop has no
            // body, and p ends as null if there is none.
            for (; p != null && p is CollapsablePanel == false; p = VisualTreeHelper.GetParent(p)) ;
            // The width is only adjusted when the panel is visible and still exactly 260, so a
            // width set to anything else is kept.
            if (this.Visibility != Visibility.Collapsed && null != p)
                if (((CollapsablePanel) p).PanelAWidth == 260)
                {
                    // 40 per grid column plus one, clamped to 230–360, then 30 added: 5 columns
                    // give 240 and a width of 270, 3 columns give 160 → 230 → 260, and 10 columns
                    // give 440 → 360 → 390.
                    var width = Math.Max(230, Math.Min((mProvider.Columns.Count + 1) * 40, 360));
                    ((CollapsablePanel) p).PanelAWidth = width + 30;
                }

            this.InvalidateVisual();
        }

        /// <summary>
        /// On a configuration change the sheet is saved in the CPSpro2010 format if it is dirty,
        /// and then a new provider for the active chart is built from the same sheet.
        /// </summary>
        private void Scoresheet_ConfigurationChanged(object sender, System.EventArgs e)
        {
            if (mProvider == null || mProvider.Scoresheet == null)
                return;

            var scoresheet = mProvider.Scoresheet;
            if(scoresheet.IsDirty)
                scoresheet.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);

            var updatedProvider = NumericalScoreChartProvider.FromModelChart(scoresheet, UIContext.CurrentContext.ActiveChart);
            SetScoresheet(updatedProvider);
        }

        /// <summary>
        /// Any chart's selection change rebuilds the provider for the active chart; multi-entity
        /// changes only add a console trace of the count.
        /// </summary>
        private void sc_SelectionChanged(object sender, ScorableEntitySelectionChangedEventArgs e)
        {
            if (e.IsMultiEntity)
                Console.Write("{0} entities changed..", e.EntityCount);

            // Relies on mProvider being set; SetScoresheet removes this handler from every chart
            // before mProvider can become null.
            NumericalScoreChartProvider updatedProvider = NumericalScoreChartProvider.FromModelChart(mProvider.Scoresheet, UIContext.CurrentContext.ActiveChart);
            SetScoresheet(updatedProvider);
        }  


        /// <summary>
        /// Fills totalsPanel with one bordered box per scoring group: a chart-number label above a
        /// two-row grid with a column per channel (label, signed value) and a last column for the
        /// group total. The group containing the active chart gets a bold label and a 2 px border.
        /// </summary>
        private void SetupTotalsGrid()
        {
            // Cleared because every SetScoresheet call rebuilds the totals from scratch.
            totalsPanel.Children.Clear();

            foreach (var group in mProvider.ScoringGroups)
            {
                var label = new TextBlock();
                label.Foreground = Brushes.DimGray;
                label.Margin = new Thickness(10, 2, 0, 0);
                totalsPanel.Children.Add(label);

                var brdr = new Border();
                brdr.BorderBrush = Brushes.Gray;
                brdr.BorderThickness = new Thickness(1);
                brdr.Background = Brushes.White;
                brdr.SnapsToDevicePixels = true;
                brdr.CornerRadius = new CornerRadius(2);
                brdr.Margin = new Thickness(9, 1, 7, 3);
                
                // A single-chart group shows its one-based chart number and is highlighted when it
                // is the active chart.
                if (group.ChartsCount == 1)
                {
                    label.Text = I18n.tr("cpsproi18n_numericalscoring_chart_nbr", (group.FirstChartIndex + 1).ToString());
                    if (mProvider.Chart.Index == group.FirstChartIndex)
                    {
                        label.FontWeight = FontWeights.Bold;
                        brdr.BorderThickness = new Thickness(2);
                    }

                }
                else
                {
                    // For several charts the list starts with FirstChartIndex and then adds the
                    // others in ChartsIndexes order: indexes 0 and 2 give "1, 3". The highlight
                    // applies when the active chart's index is in ChartsIndexes.
                    string s = (group.FirstChartIndex + 1).ToString();
                    foreach (var i in group.ChartsIndexes)
                    {
                        if (i != group.FirstChartIndex)
                            s += ", " + (i + 1).ToString();


                        if (mProvider.Chart.Index == i)
                        {
                            label.FontWeight = FontWeights.Bold;
                            brdr.BorderThickness = new Thickness(2);
                        }

                    }
                    label.Text = I18n.tr("cpsproi18n_numericalscoring_charts_nbr", s);
                }

                var totalPanel = new Grid();

                // Header/title row
                totalPanel.RowDefinitions.Add(new RowDefinition());
                // Totals row
                totalPanel.RowDefinitions.Add(new RowDefinition());


                // Grid column of the current channel; after the loop it equals the number of
                // channel columns, which is the column index of the total.
                int i0 = 0;
                foreach (var channelLabel in group.Labels)
                {
                    // Add a column for each channel/total in the group (initialize left-to-right, so last column is total, see below)
                    totalPanel.ColumnDefinitions.Add(new ColumnDefinition());
                    // The set for this channel label supplies both the header text and the bound
                    // score.
                    var set = group.Get(channelLabel);


                    var elementBorder = new Border();
                    elementBorder.SetValue(Grid.RowProperty, 0);
                    elementBorder.SetValue(Grid.ColumnProperty, i0);
                    elementBorder.BorderBrush = Brushes.LightGray;
                    elementBorder.BorderThickness = new Thickness(0,0,1,0);
                    var elementLabel = new TextBlock();
                    elementLabel.Margin = new Thickness(3, 1, 3, 1);
                    elementLabel.HorizontalAlignment = HorizontalAlignment.Center;
                    // The channel label is bound OneTime because it is read once, whereas the
                    // value below is bound OneWay so the cell follows later changes to Value.
                    BindingOperations.SetBinding(elementLabel, TextBlock.TextProperty, new Binding {Source = set, Mode = BindingMode.OneTime, Path = new PropertyPath("Label")});
                    elementBorder.Child = elementLabel;
                    totalPanel.Children.Add(elementBorder);

                    elementBorder = new Border();
                    elementBorder.SetValue(Grid.RowProperty, 1);
                    elementBorder.SetValue(Grid.ColumnProperty, i0);
                    elementBorder.BorderBrush = Brushes.LightGray;
                    elementBorder.BorderThickness = new Thickness(0, 1, 1, 0);
                    elementLabel = new TextBlock();
                    elementLabel.Margin = new Thickness(3, 1, 3, 1);
                    elementLabel.HorizontalAlignment = HorizontalAlignment.Center;
                    BindingOperations.SetBinding(elementLabel, TextBlock.TextProperty, new Binding
                    {
                        Source = set,
                        Mode = BindingMode.OneWay,
                        Path = new PropertyPath("Value"),
                        StringFormat = "+#;-#;0"
                    });
                    elementBorder.Child = elementLabel;
                    totalPanel.Children.Add(elementBorder);

                    i0++;
                }

                // The explicit 1* width matches the default width of the channel columns, so all
                // columns share the box equally.
                var totalColumn = new ColumnDefinition();
                totalColumn.Width = new GridLength(1, GridUnitType.Star);
                totalPanel.ColumnDefinitions.Add(totalColumn);
                // Now add the total as the last column of the group
                {
                    var elementBorder = new Border();
                    elementBorder.SetValue(Grid.RowProperty, 0);
                    elementBorder.SetValue(Grid.ColumnProperty, i0);
                    elementBorder.BorderBrush = Brushes.LightGray;
                    elementBorder.BorderThickness = new Thickness(0, 0, 0, 0);
                    {
                        var elementLabel = new TextBlock();
                        elementLabel.Margin = new Thickness(3, 1, 3, 1);
                        elementLabel.HorizontalAlignment = HorizontalAlignment.Center;
                        elementLabel.Text = I18n.tr("cpsproi18n_numscorepanel__total");
                        elementBorder.Child = elementLabel;
                        totalPanel.Children.Add(elementBorder);

                        elementBorder = new Border();
                        elementBorder.SetValue(Grid.RowProperty, 1);
                        elementBorder.SetValue(Grid.ColumnProperty, i0);
                        elementBorder.BorderBrush = Brushes.LightGray;
                        elementBorder.BorderThickness = new Thickness(0, 1, 0, 0);
                        elementLabel = new TextBlock();
                        elementLabel.Margin = new Thickness(3, 1, 3, 1);
                        elementLabel.HorizontalAlignment = HorizontalAlignment.Center;
                        elementLabel.FontWeight = FontWeights.Bold;
                        // Bound to the group's Total, so the bold total follows score changes in
                        // the same way as the channel cells.
                        BindingOperations.SetBinding(elementLabel, TextBlock.TextProperty, new Binding
                        {
                            Source = group,
                            Mode = BindingMode.OneWay,
                            Path = new PropertyPath("Total"),
                            StringFormat = "+#;-#;0"
                        });
                        elementBorder.Child = elementLabel;
                        totalPanel.Children.Add(elementBorder);

                        // The box goes into totalsPanel only once its grid is complete.
                        brdr.Child = totalPanel;
                        totalsPanel.Children.Add(brdr);
                    }
                }
            }
        }

        #region ScoreGrid

        /// <summary>
        /// CLR wrapper over ScoreGridProperty; setting it runs OnScoreGridChanged.
        /// </summary>
        public NumericalScoreGrid ScoreGrid
        {
            get
            {
                return ((NumericalScoreGrid)
                        GetValue(ScoreGridProperty));
            }
            set
            {
                SetValue(ScoreGridProperty, value);
            }
        }

        /// <summary>
        /// Moves the selection handlers from the old grid to the new one, so only the current grid
        /// drives the panel, then clears the comment box and disables it.
        /// </summary>
        public static void OnScoreGridChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            NumericalScorePanel NumericalScorePanel = o as NumericalScorePanel;
            if (NumericalScorePanel == null) return;
           
            NumericalScoreGrid grid = e.OldValue as NumericalScoreGrid;
            if (grid != null)
            {
                grid.SelectionColumnChanged -= NumericalScorePanel.grid_SelectionColumnChanged;
                grid.SelectionRowChanged -= NumericalScorePanel.grid_SelectionRowChanged;
            }

            grid = e.NewValue as NumericalScoreGrid;
            if (grid != null)
            {
                grid.SelectionColumnChanged += NumericalScorePanel.grid_SelectionColumnChanged;
                grid.SelectionRowChanged += NumericalScorePanel.grid_SelectionRowChanged;
            }

            // Ensure that comments are disabled by default until a row is selected
            NumericalScorePanel.txtComments.Text = string.Empty;
            NumericalScorePanel.txtComments.IsEnabled = false;
        }

        /// <summary>
        /// CLR wrapper over FinalCallProperty, which may be bound from XAML.
        /// </summary>
        public NSFinalCall FinalCall
        {
            get { return (NSFinalCall)GetValue(FinalCallProperty); }
            set { SetValue(FinalCallProperty, value); }
        }

        /// <summary>
        /// Writes the new call into the current provider only when it differs, which avoids an
        /// extra write when SetScoresheet copies the call from the provider.
        /// </summary>
        private static void OnFinalCallChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var self = obj as NumericalScorePanel;

            if (self.mProvider.FinalCall != ((NSFinalCall)e.NewValue))
            {
                self.mProvider.FinalCall = (NSFinalCall)e.NewValue;
            }
        }

        /// <summary>
        /// Handles a new grid row: enables the comment box and loads that row's comment, then shows
        /// the ratios for the row's channel and selects that channel in the focused chart. The
        /// comment handler is detached while the text is loaded, so loading does not count as an
        /// edit.
        /// </summary>
        private void grid_SelectionRowChanged(object sender, RoutedEventArgs e)
        {
            if (_ignoreGridSelectionChangedEvent)
                return;

            if (!(sender is NumericalScoreGrid))
                return;

            txtComments.TextChanged -= txtComments_TextChanged;
            txtComments.IsEnabled = true;

            NumericalScoreChartProvider.RowDescriptor selectedRowDescriptor = null;
            int rowIndex = 0;
            // Rows are walked with a counter to reach the position given by Selection.Row, which
            // matches the indexing used in txtComments_TextChanged.
            foreach (var rowDescriptor in mProvider.Rows)
            {
                if (rowIndex == ScoreGrid.Selection.Row)
                {
                    selectedRowDescriptor = rowDescriptor;
                    break;
                }
                rowIndex++;
            }

            lblComments.Text = string.Format("{0}{1}", selectedRowDescriptor.Label, I18n.tr("cpsproi18n_numscorepanel__comments"));
            txtComments.Text = selectedRowDescriptor.Comment;

            txtComments.TextChanged += txtComments_TextChanged;

            // Looks up the chart in the context's active numerical scoresheet; if the chart or the
            // channel is not found, the ratios and the chart selection are left as they were.
            var modelChart = UIContext.CurrentContext.NumericalScoresheet.GetChart(mProvider.Chart);
            if (modelChart != null)
            {
                var modelChannel = modelChart.GetChannel(selectedRowDescriptor.ChannelDescriptor);
                if (modelChannel != null)
                {
                    // The ratios follow the sheet's setting for scoring respiration channels
                    // separately.
                    var ratios = new ChannelRatios(modelChart, modelChannel, mProvider.Scoresheet.ScoreRespirationChannelsSeparately);
                    DoRatiosGrid(selectedRowDescriptor.Label, ratios);
                    // Runs after the ratios are built and highlights the same channel in the
                    // chart.
                    SetChartSelection(selectedRowDescriptor.ChannelDescriptor);
                }
            }

        }

        /// <summary>
        /// Copies the comment text into the row at the grid's selected index on every keystroke; it
        /// does nothing when there is no grid, selection or provider.
        /// </summary>
        private void txtComments_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ScoreGrid == null || ScoreGrid.Selection == null || mProvider == null)
                return;

            int rowIndex = 0;
            foreach (var rowDescriptor in mProvider.Rows)
            {
                if (rowIndex == ScoreGrid.Selection.Row)
                    rowDescriptor.Comment = txtComments.Text;
                rowIndex++;
            }
        }

        /// <summary>
        /// Selects in the focused ChartControl the channel for a grid row and does nothing if the
        /// focused element is not a chart. When respiration channels are not scored separately, the
        /// single respiration row selects every respiration channel of the chart together.
        /// </summary>
        private void SetChartSelection(CPSCore.CPS.SignalDescriptor descriptor)
        {
            var theChart = Global.FocusedElement as ChartControl;

            if (theChart == null)
                return;

            // Set before SetSelection and cleared after it, so the chart event raised by this call
            // is ignored by HandleChartSelectionChanged.
            _ignoreChartSelectionChangedEvent = true;

            if (descriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration)
            {
                // Reads the setting from the active configuration provider, whereas
                // grid_SelectionRowChanged builds the ratios from the scoresheet's own setting.
                if ((bool) Providers.ActiveConfigProvider.Instance.GetValue("scoring_score-respiration-channels-separately") == false)
                {
                    var respChanDescriptors = new List<CPSCore.CPS.SignalDescriptor>();
                    foreach (var respChan in theChart.Channels)
                    {
                        // Each channel view is cast to its IViewElement form to reach the model
                        // channel and its signal descriptor.
                        var respModel = (respChan as ChartController.IViewElement<WpfChart.ChannelCanvas, CPSCore.CPS.Channel>).Model;
                        if (respModel.SignalDescriptor.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration)
                            respChanDescriptors.Add(respModel.SignalDescriptor);
                    }
                    theChart.SetSelection(respChanDescriptors);
                }
                else
                {
                    // scoring both channels separately but only one row per type
                    theChart.SetSelection(descriptor);
                }
            }
            else
                theChart.SetSelection(descriptor);

            _ignoreChartSelectionChangedEvent = false;
        }

        /// <summary>
        /// Fires a SelectionRowChanged event in the numeric grid
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        private void SetGridSelection(int row, int col)
        {
            if (ScoreGrid == null) 
                return;

            ScoreGrid.Selection.Row = row;
            _ignoreGridSelectionChangedEvent = false;
        }

        #region Ratios

        /// <summary>
        /// Rebuilds grdRatios for one channel. Row 0 holds column headers over an empty corner
        /// cell, column 0 holds row headers, and the ratio for row r and column i sits at grid
        /// position (r+1, i). Right and bottom lines are left off the last column and last row.
        /// </summary>
        private void DoRatiosGrid(string label, ChannelRatios ratios)
        {
            hdrRatios.Text = string.Format("{0}{1}", label, I18n.tr("cpsproi18n_numscorepanel__ratios"));

            // Definitions and cells are cleared first, so nothing is left over from the previous
            // channel.
            grdRatios.RowDefinitions.Clear();
            grdRatios.ColumnDefinitions.Clear();
            grdRatios.Children.Clear();

            // Show the ratio box (border) only if there are some results to display
            if (ratios.Columns.Count > 0 || ratios.Rows.Count > 0)
                bdrRatios.Visibility = Visibility.Visible;
            else
            {
                bdrRatios.Visibility = Visibility.Collapsed;
                return;
            }

            // Columns header

            if (ratios.Columns.Count > 0)
            {
                grdRatios.RowDefinitions.Add(new RowDefinition());

                // Runs Columns.Count+1 times: i = 0 is the empty corner above the row labels, and
                // i = k shows Columns[k-1]; the last cell has no right border.
                for (int i = 0; i <= ratios.Columns.Count; i++)
                {
                    var border = new Border();
                    border.BorderBrush = Brushes.LightGray;
                    if (i == ratios.Columns.Count)
                        border.BorderThickness = new Thickness(0, 0, 0, 1);
                    else
                        border.BorderThickness = new Thickness(0, 0, 1, 1);

                    border.SetValue(Grid.RowProperty, 0);
                    border.SetValue(Grid.ColumnProperty, i);

                    var l = new TextBlock();
                    l.Margin = new Thickness(8, 2, 5, 2);

                    if (i > 0)
                    {
                        var theColumn = ratios.Columns[i - 1];
                        l.Text = theColumn.Label;
                    }
                    
                    border.Child = l;
                    grdRatios.Children.Add(border);
                }
            }

            // The header column is added only when there are rows; row labels occupy grid rows 1
            // to Rows.Count.
            if (ratios.Rows.Count > 0)
            {

                // Rows header

                grdRatios.ColumnDefinitions.Add(new ColumnDefinition());

                for (int i = 1; i <= ratios.Rows.Count; i++)
                {
                    var border = new Border();
                    border.BorderBrush = Brushes.LightGray;
                    if (i == ratios.Rows.Count)
                        border.BorderThickness = new Thickness(0, 0, 1, 0);
                    else
                        border.BorderThickness = new Thickness(0, 0, 1, 1);

                    border.SetValue(Grid.RowProperty, i);
                    border.SetValue(Grid.ColumnProperty, 0);
                    var theRow = ratios.Rows[i - 1];

                    var l = new TextBlock();
                    l.Margin = new Thickness(8, 2, 5, 2);
                    l.Text = theRow.Label;

                    border.Child = l;
                    grdRatios.Children.Add(border);
                }
            }

            // Body Columns

            foreach (var col in ratios.Columns)
            {
                // Adds one column per ratio column, which together with the header column gives
                // Columns.Count+1 columns.
                grdRatios.ColumnDefinitions.Add(new ColumnDefinition());
            }

            foreach (var row in ratios.Rows)
            {
                grdRatios.RowDefinitions.Add(new RowDefinition());
            }

            // Body Results
            for (int r = 0; r < ratios.Rows.Count; r++)
            {
                // The cells come from the row's Ratios array and use one-based grid columns, so
                // cols[0] sits in column 1 next to the row label.
                var cols = ratios.Rows[r].Ratios;
                for (int i = 1; i <= cols.Length; i++)
                {
                    var border = new Border();

                    border.BorderBrush = Brushes.LightGray;
                    if (i == cols.Length && r == ratios.Rows.Count - 1)
                        border.BorderThickness = new Thickness(0, 0, 0, 0);
                    else if (r == ratios.Rows.Count - 1)
                        border.BorderThickness = new Thickness(0, 0, 1, 0);
                    else if (i == cols.Length)
                        border.BorderThickness = new Thickness(0, 0, 0, 1);
                    else
                        border.BorderThickness = new Thickness(0, 0, 1, 1);

                    border.SetValue(Grid.RowProperty, r + 1);
                    border.SetValue(Grid.ColumnProperty, i);

                    var l = new TextBlock();
                    l.Margin = new Thickness(8, 2, 5, 2);

                    var theRatios = cols[i - 1];
                    // When both scores are below 10 the text gets a trailing "*" and a lighter
                    // colour. Otherwise: equal scores show "1.00" in gray, a higher relevant score
                    // shows RTCValue in red, and a higher comparison score shows CTRValue in
                    // green. An infinite ratio shows "--", so relevant 4 and comparison 2 gives
                    // RTCValue with "*" in light salmon.
                    if (theRatios.RelevantScore < 10 && theRatios.ComparisonScore < 10)
                    {
                        if (theRatios.HasEqualScores)
                        {
                            l.Text = string.Format("1.00*");
                            l.Foreground = Brushes.LightGray;
                        }
                        else if (theRatios.RelevantScore > theRatios.ComparisonScore)
                        {
                            l.Text = string.Format("{0}*", double.IsInfinity(theRatios.RTCValue) ? "--" : theRatios.RTCValue.ToString("0.00"));
                            l.Foreground = Brushes.LightSalmon;
                        }
                        else
                        {
                            l.Text = string.Format("{0}*", double.IsInfinity(theRatios.CTRValue) ? "--" : theRatios.CTRValue.ToString("0.00"));
                            l.Foreground = Brushes.LightGreen;
                        }
                    }
                    else
                    {
                        if (theRatios.HasEqualScores)
                        {
                            l.Text = string.Format("1.00");
                            l.Foreground = Brushes.Gray;
                        }
                        else if (theRatios.RelevantScore > theRatios.ComparisonScore)
                        {
                            l.Text = double.IsInfinity(theRatios.RTCValue) ? "--" : theRatios.RTCValue.ToString("0.00");
                            l.Foreground = Brushes.Red;
                        }
                        else
                        {
                            l.Text = double.IsInfinity(theRatios.CTRValue) ? "--" : theRatios.CTRValue.ToString("0.00");
                            l.Foreground = Brushes.Green;
                        }
                    }

                    // The ratio is stored in Tag for the hover handler; the handler is attached to
                    // each new cell, and the old cells are discarded by Children.Clear on the next
                    // rebuild.
                    l.Tag = theRatios;
                    l.IsMouseDirectlyOverChanged += l_IsMouseDirectlyOverChanged;
                    border.Child = l;
                    grdRatios.Children.Add(border);

                }
            }



        }

        /// <summary>
        /// Leaving a cell stops the timer and closes the popup. Entering a cell points the popup at
        /// it, gives it the cell's ratio as data and starts the timer, then picks the legend text
        /// and colour by the same comparison used to colour the cell.
        /// </summary>
        void l_IsMouseDirectlyOverChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if((bool)e.NewValue == false)
            {
                _tmrShowRatiosPopup.Stop();
                ratioInfoPopup.IsOpen = false;
                return;
            }

            var hostControl = sender as FrameworkElement;
            // The ratio comes from the Tag that DoRatiosGrid set on each cell.
            var ratio = hostControl.Tag as NumericalScoringRatio;

            ratioInfoPopup.DataContext = ratio;
            _tmrShowRatiosPopup.Start();
            ratioInfoPopup.PlacementTarget = hostControl;
            
            if(ratio.HasEqualScores)
            {
                ratioInfoPopupText.Text = I18n.tr("cpsproi18n_numerical_scoring_ratios_legend_relevant_equals_comparison");
                ratioInfoPopupText.Foreground = Brushes.Gray;
            }
            else if(ratio.RelevantScore > ratio.ComparisonScore)
            {
                ratioInfoPopupText.Text = I18n.tr("cpsproi18n_numerical_scoring_ratios_legend_relevant_dominates");
                ratioInfoPopupText.Foreground = Brushes.DarkRed;
            }
            else
            {
                ratioInfoPopupText.Text = I18n.tr("cpsproi18n_numerical_scoring_ratios_legend_comparison_dominates");
                ratioInfoPopupText.Foreground = Brushes.DarkGreen;
            }

        }
        /// <summary>
        /// Opens the popup on the first tick after the mouse enters a cell; the timer is not
        /// stopped here, so it keeps ticking until the mouse leaves.
        /// </summary>
        private void TimerShowRatiosPopup_Tick(object sender, System.EventArgs e)
        {
            ratioInfoPopup.IsOpen = true;
        }

        #endregion

        /// <summary>
        /// Shows the label and question text of the grid's selected column, taken from
        /// mProvider.Columns at the same index.
        /// </summary>
        private void grid_SelectionColumnChanged(object sender, RoutedEventArgs e)
        {
            var questionLabel = 
                mProvider.Columns[ScoreGrid.Selection.Column].Label;
            var questionText= 
                mProvider.Columns[ScoreGrid.Selection.Column].QuestionText;

            lblQuestionText.Text = string.Format("{0}{1}", I18n.tr("cpsproi18n_numscorepanel__question_dash"), questionLabel);
            txtQuestionText.Text = questionText;
        }

        #endregion



        /// <summary>
        /// Skips all scoresheet loading during a functionality check. Otherwise it uses the
        /// context's numerical scoresheet, or else tries the subject's last used one, or else runs
        /// New. If a sheet now exists the panel is built for the active chart; if not,
        /// ShowNumericalScoringControl is executed with false. The context events are subscribed in
        /// every case.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            UIHelpers.ApplyScrollbarStyle(theScrollViewer, theScrollViewer);

            if(UIContext.CurrentContext.IsFunctionaliltyCheck == false)
            {
                var currentSubject = Providers.SubjectProvider.ActiveSubject;

                if(UIContext.CurrentContext.NumericalScoresheet == null)
                {
                    // Attempt to load the last numerical score-sheet on this subject...
                    var currentScoresheetName = Providers.SubjectProvider.ActiveSubject.GetActiveNumericalScoresheetName();

                    // TryLoadNumericalScoresheet may return null, in which case New is executed
                    // instead of selecting a sheet.
                    var selectedNumerical = UIContext.CurrentContext.TryLoadNumericalScoresheet(currentScoresheetName);
                    if (selectedNumerical != null)
                    {
                        UIContext.CurrentContext.SelectNumericalScoresheet(selectedNumerical);
                        // After this point, the "_NumericalScoresheet" should be set
                    }
                    else
                    {
                        // There is no scoresheet on this subject, so let's create a new one
                        New.Execute(null);
                    }
                }

                // Checked again because New may or may not leave a sheet in the context.
                if (UIContext.CurrentContext.NumericalScoresheet != null)
                {
                    var provider = UIContext.CurrentContext.NumericalScoresheet.GetChartProvider(UIContext.CurrentContext.ActiveChart);
                    SetScoresheet(provider);
                }
                else
                {
                    // It could be the case that no numerical score-sheet was available...
                    CPSProUI.Commands.Analysis.NumericalScoring.ShowNumericalScoringControl.Execute(false);
                }
            }

            // Also subscribed by SetScoresheet, so the panel responds to chart selection changes
            // even when no provider was built.
            UIContext.CurrentContext.ChartSelectionChanged += HandleChartSelectionChanged;
            UIContext.CurrentContext.ActiveNumericalScoresheetChanged += HandleActiveNumericalScoresheetChanged;
        }

        /// <summary>
        /// Rebuilds the panel only when the new value is a NumericalScore and there is an active
        /// chart. Exceptions are logged and not passed back to whatever raised the event.
        /// </summary>
        private void HandleActiveNumericalScoresheetChanged(object sender, EventArguments.MutationEventArgs e)
        {
            try
            {
                if (e.NewValue is NumericalScore theNewSheet)
                {
                    CPSCore.CPS.Chart updatedActiveChart = UIContext.CurrentContext.ActiveChart;
                    if (updatedActiveChart != null)
                    {
                        NumericalScoreChartProvider updatedProvider = NumericalScoreChartProvider.FromModelChart(theNewSheet, updatedActiveChart);
                        SetScoresheet(updatedProvider);
                    }
                }
            }
            catch (Exception exc)
            {
                Log.LogError("Numerical Score Panel - An error occured while attempting to change the score-sheet provider (the Active Scoresheet Changed)", exc);
            }
        }

        /// <summary>
        /// Removes both context handlers, then SetScoresheet with null releases the per-chart,
        /// configuration and grid handlers.
        /// </summary>
        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            UIContext.CurrentContext.ChartSelectionChanged -= HandleChartSelectionChanged;
            UIContext.CurrentContext.ActiveNumericalScoresheetChanged -= HandleActiveNumericalScoresheetChanged;
            SetScoresheet(null);
        }

        /// <summary>
        /// Moves the grid row to match the chart channel that was just selected, using the two
        /// scoring settings. Respiration goes to row 0, or to rows 0 and 1 for thoracic and other
        /// channels when scored separately. Electrodermal goes to row 1 or 2. Pneumatic cardio goes
        /// to row 2 or 3, and photoplethysmography goes to row 3 or 4, but only when that channel
        /// is scored. Other channel types leave the row unchanged.
        /// </summary>
        private void HandleChartSelectionChanged(object sender, System.EventArgs e)
        {
            if (ScoreGrid == null) return;
            if (_ignoreChartSelectionChangedEvent)
                return;

            // Get the selected channel
            var selection = (sender as IViewChart).Selection;
            if (selection == null) return;
            var channel = selection.Channel;
            if (channel == null) return;

            // The channel's descriptor is kept as a string and parsed here to reach its type, area
            // and method.
            var sigDesc = CPSCore.CPS.SignalDescriptor.FromString(channel.SignalDescriptor);

            bool respChanSep = (bool)Providers.ActiveConfigProvider.Instance.GetValue("scoring_score-respiration-channels-separately");
            bool scorePlethChan = (bool)Providers.ActiveConfigProvider.Instance.GetValue("scoring_score-plethysmograph-channel");

            // Ensure the selected grid row is consistent with the selected chart channel.
            if (sigDesc.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Respiration)
            {
                if (respChanSep == false)
                {
                    SetGridSelection(0, 0);
                    return;
                }

                if (sigDesc.Area == CPSCore.CPS.SignalDescriptor.DescriptorArea.Thoracic)
                {
                    SetGridSelection(0, 0);
                }
                else
                {
                    SetGridSelection(1, 0);
                }
                return;
            }

            if (sigDesc.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Cardiovascular)
            {
                if (sigDesc.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Photoplethysmography)
                {
                    if (scorePlethChan && respChanSep)
                        SetGridSelection(4, 0);
                    else if (scorePlethChan && !respChanSep)
                        SetGridSelection(3, 0);
                }
                else if (sigDesc.Method == CPSCore.CPS.SignalDescriptor.DescriptorMethod.Pneumatic)
                {
                    if (respChanSep)
                    {
                        SetGridSelection(3, 0);
                    }
                    else
                    {
                        SetGridSelection(2, 0);
                    }
                }

                return;
            }

            if (sigDesc.Type == CPSCore.CPS.SignalDescriptor.DescriptorType.Electrodermal)
            {
                if (respChanSep)
                {
                    SetGridSelection(2, 0);
                }
                else
                {
                    SetGridSelection(1, 0);
                }
            }

        }

        /// <summary>
        /// Caps the scroll panel at the control's own width, so content wider than the panel
        /// scrolls instead of stretching it.
        /// </summary>
        private void root_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            theSrollViewerPanel.MaxWidth = e.NewSize.Width;
        }

        /// <summary>
        /// Runs the corrective action for the problem panel: an unselected chart is marked as
        /// selected, and an already selected chart opens the question selection dialog for the
        /// sheet.
        /// </summary>
        private void lnkEnableChart_Click(object sender, RoutedEventArgs e)
        {
            var chart = mProvider.Scoresheet.GetChart(UIContext.CurrentContext.ActiveChart);
            if (chart != null)
            {
                if (chart.Selected)
                {
                    // Show the questions selection view...
                    NavigationManager.ShowChartQuestionsSelectionDialog(mProvider.Scoresheet);
                }
                else
                {
                    chart.Selected = true;
                }
            }
        }

        /// <summary>
        /// Opens the print dialog for the numerical scoresheet.
        /// </summary>
        private void onBtnPrint_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.ShowPrintNumericalScoresheetDialog();
        }

        /// <summary>
        /// Enter renames the active scoresheet and Escape restores the name from the provider;
        /// other keys return at once. After either key, focus moves to the next element in tab
        /// order so the box loses focus.
        /// </summary>
        private void HandleScoresheetNameKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                UIContext.CurrentContext.RenameActiveScoresheet(txtScoresheetName.Text);
            else if (e.Key == Key.Escape)
                txtScoresheetName.Text = mProvider.Scoresheet.Name;
            else
                return;

            // The focused element of this panel's focus scope is moved forward; if there is no
            // scope or focused element, focus stays where it is.
            var focusScope = FocusManager.GetFocusScope(this);
            if (focusScope != null)
            {
                var nextControlInTabOrder = FocusManager.GetFocusedElement(focusScope) as FrameworkElement;
                if (nextControlInTabOrder != null)
                {
                    nextControlInTabOrder.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
    }
}
