/*
 * Shows a primary chart control plus any extra charts the user picks in a selector, stacking them
 * as equal star-sized rows of a grid, and keeps one composite scoresheet shared by all of them. On
 * load it fills the selector with one item per chart of the active subject. Each item's
 * viewing-flag change comes back through OnChartSelectorChanged, which adds or removes a chart
 * control, its grid row and its m_charts entry together, then rebuilds the composite. Edits or
 * data changes in the primary chart, and a change of the numerical-scores setting, rebuild the
 * composite with a rescore. Most chart members forward to the primary control. Dispose, run on
 * unload, detaches both handlers and removes the added charts, and root_Loaded attaches the
 * handlers again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using CPSCore.CPS;
using CPSProUI.i18n;
using CPSProUI.Providers;
using Prinonia.Controls;
using Prinonia.Media;
using Prinonia.Polygraph.Analysis;
using Question = CPSCore.CPS.Question;
using Channel = CPSCore.CPS.Channel;

namespace CPSProUI.ChartController.Wpf
{
    /// <summary>
    /// Interaction logic for ChartsView.xaml.
    /// </summary>
    public partial class ChartsView : UserControl, IDisposable
    {
        /// <summary>
        /// Subscribes to configuration changes already at construction. root_Loaded removes and
        /// re-adds the same handler, so the view holds a single subscription even though both run.
        /// </summary>
        public ChartsView()
        {
            InitializeComponent();

            if (primaryChart != null)
            {
                // Copies the function-check mode to the primary chart; root_Loaded and every chart
                // change set it again.
                primaryChart.IsFnCheckChart = UIContext.CurrentContext.IsFunctionaliltyCheck;
            }

            ActiveConfigProvider.Instance.PropertyChanged += ActiveConfiguration_PropertyChanged;
        }

        /// <summary>
        /// This method will handle scznario where we need to update charts in caase
        /// numerical/fix channels are hide/show when Scoring Numeric config is changed
        /// </summary>
        private async void ActiveConfiguration_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is matched ignoring case (the true argument). The rebuild rescores all
            // charts before the view is redrawn.
            if (string.Compare(e.PropertyName, "scoring_show-numerical-scores-on-chart", true) == 0
              && Global.FocusedElement is ChartControl) // also check focused elemnt is chart
            {
                await SetCompositeScoresheet(true);
                this.InvalidateVisual();
            }
        }

        /// <summary>
        /// Builds a list with the primary chart's model first, followed by every added chart's
        /// model. With two added charts the list has three entries; with none it holds only the
        /// primary. The resulting composite is handed to every control before the optional rescore.
        /// A failure is logged with the added-chart count, the subject ID and the working
        /// directory, and is shown as an error toast instead of being thrown.
        /// </summary>
        private async Task SetCompositeScoresheet(bool rescore)
        {
            // In Function Check mode, don't generate a composite scoresheet
            if (UIContext.CurrentContext.IsFunctionaliltyCheck)
            {
                return;
            }
            {
                List<CPSCore.CPS.Chart> charts = new List<CPSCore.CPS.Chart>();
                charts.Add(PrimaryChartControl.Model);
                foreach (ChartControl chart in m_charts)
                {
                    charts.Add(chart.Model);
                }

                try
                {
                    // If this throws, none of the assignments below run and control goes straight
                    // to the catch.
                    CompositeScoresheet composite = await Scoresheet.CreateCompositeScoresheet(SubjectProvider.ActiveSubject.Subject, charts, ScoringManager.Manager);
                    PrimaryChartControl.SetCompositeScoresheet(composite, false);
                    foreach (ChartControl chart in m_charts)
                    {
                        chart.SetCompositeScoresheet(composite, false);
                    }

                    // Don't use the CompositeScoresheet.Rescore method, as we need to rescore all the objects in charts other than the primary chart,
                    // and those won't neccessarily have been included in the composite charts when we called CreateCompositeScoresheet()
                    if (rescore)
                    {
                        ((Scoresheet)composite).Rescore();
                    }
                }
                catch (Exception e)
                {
                    Log.LogError(String.Format("Failed to set composite scoresheet for {0} charts of subject {1}. The current directory is: {2}."
                        , m_charts.Count, SubjectProvider.ActiveSubject.ID, System.IO.Directory.GetCurrentDirectory()), e);

                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_analysis_error_failed_compositescoresheet"), NotificationType.Error, true);
                }
            }
        }

        /// <summary>
        /// Runs from each item's viewing-flag change. chartAdded tells whether an added control
        /// already shows this chart, and together with the new flag it picks a branch. A chart that
        /// is shown and now deselected is removed; a chart that is not shown and now selected is
        /// added. Any other combination leaves the grid alone. The primary chart returns early and
        /// skips the rebuild. Every other call ends by rebuilding the composite without a rescore.
        /// </summary>
        private async void OnChartSelectorChanged(ChartSelectorItem item)
        {
            // First, determine if the new selection adds the primary chart or goes back to it. 
            // If it does, then we don't need to make any modifications to the grid.
            //
            bool chartAdded = false;
            foreach (var c2 in m_charts)
            {
                if(c2.Model == item.Chart)
                {
                    chartAdded = true;
                    break;
                }
            }

            // The primary chart is never put in m_charts. Its flag changes, such as the one
            // root_Loaded makes, therefore leave both the grid and the scoresheet untouched.
            if (item.Chart == primaryChart.Model)
            {
                return;
            }

            // If the selection represents a chart that should no longer be displayed,
            // find the corresponding control in theChartsGrid
            //
            else if (chartAdded && !item.IsSelectedForViewing)
            {
                // Searches the grid's visual descendants rather than m_charts, matching by
                // reference against the control the item recorded when it was added.
                IEnumerable<ChartControl> selectedCharts = UIHelpers.FindVisualChildren<ChartControl>(theChartsGrid);
                foreach (ChartControl control in selectedCharts)
                {
                    if (control == item.Control)
                    {
                        // Remove the control from the grid and from our list of displayed charts
                        //
                        theChartsGrid.Children.Remove(control);
                        // Drops the last row rather than this chart's own row. The renumbering
                        // below closes the gap, so the number of rows stays equal to the number of
                        // chart controls.
                        theChartsGrid.RowDefinitions.RemoveAt(theChartsGrid.RowDefinitions.Count - 1);
                        item.Control = null;
                        break;
                    }
                }

                // Update the row index of each displayed chart
                int row = 0;
                // Rows are reassigned from 0 in the order of the children collection. With two
                // chart controls left, the first gets row 0 and the second row 1, whatever rows
                // they held before.
                foreach (object child in theChartsGrid.Children)
                {
                    ChartControl chartControl = child as ChartControl;
                    if (chartControl != null)
                    {
                        chartControl.SetValue(Grid.RowProperty, row++);
                    }
                }

                // Removes the first control showing this chart's model. The break right after the
                // removal keeps the foreach from continuing over a list it has just changed, which
                // would throw.
                foreach (var c2 in m_charts)
                {
                    if (c2.Model == item.Chart)
                    {
                        m_charts.Remove(c2);
                        break;
                    }
                }

                theChartsGrid.InvalidateMeasure();
                theChartsGrid.InvalidateArrange();
            }

            // The new selection to be displayed. Add it to our display
            else if (!chartAdded && item.IsSelectedForViewing)
            {
                // A fresh control is built each time the chart is shown again, because the earlier
                // one was dropped when the item was deselected.
                item.Control = WpfViewFactory.CreateChart(item.Chart);
                
                // Count is read before the Add at the end of this branch. With two charts already
                // added, the new one takes row 3.
                item.Control.SetValue(Grid.RowProperty, m_charts.Count + 1);
                item.Control.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                item.Control.SetValue(VerticalAlignmentProperty, VerticalAlignment.Stretch);

                RowDefinition row = new RowDefinition();
                // Every row is one star wide in height, so all shown charts share the grid's
                // height equally.
                row.SetValue(RowDefinition.HeightProperty, new GridLength(1, GridUnitType.Star));
                theChartsGrid.RowDefinitions.Add(row);

                theChartsGrid.Children.Add(item.Control);

                theChartsGrid.InvalidateMeasure();
                theChartsGrid.InvalidateArrange();

                // The list is updated here, before the composite rebuild below reads it.
                m_charts.Add(item.Control);
            }

            // Need to set a composite scoresheet for these charts
            await SetCompositeScoresheet(false);
        }

        /// <summary>
        /// Re-attaches the handlers that Dispose removed on unload, then fills the selector.
        /// Marking the primary item as selected for viewing triggers OnChartSelectorChanged. That
        /// call returns at once for the primary chart, which is why Control can be assigned
        /// afterwards.
        /// </summary>
        private async void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Removing first leaves exactly one subscription, whether or not the constructor's or
            // a previous load's is still attached.
            ActiveConfigProvider.Instance.PropertyChanged -= ActiveConfiguration_PropertyChanged;
            ActiveConfigProvider.Instance.PropertyChanged += ActiveConfiguration_PropertyChanged;

            // Return if we have no subject
            //
            if (!UIContext.CurrentContext.HasSubject || PrimaryChartControl == null)
            {
                return;
            }

            PrimaryChartControl.IsFnCheckChart = UIContext.CurrentContext.IsFunctionaliltyCheck;

            // Populate the chart selector
            //
            PrimaryChartControl.ChartChanged += PrimaryChartControl_ChartChanged;
            // Clearing first drops the items of a previous load, so each chart appears only once.
            theChartSelector.Items.Clear();
            foreach (CPSCore.CPS.Chart chart in CPSProUI.Providers.SubjectProvider.ActiveSubject.Charts)
            {
                ChartSelectorItem item = new ChartSelectorItem(chart, OnChartSelectorChanged);

                theChartSelector.Items.Add(item);
                if (chart == primaryChart.Model)
                {
                    item.IsSelectedForViewing = true;
                    item.Control = primaryChart;
                    // IsSelected makes the primary item the combo box's current item;
                    // IsPrimaryChart only marks it.
                    item.IsSelected = true;
                    item.IsPrimaryChart = true;
                }
            }

            if (PrimaryChartControl.Model != null)
            {
                // Only create the composite scoresheet if we have primary chart. Otherwise, the singleton composite scoresheet was already created
                await SetCompositeScoresheet(false);
            }
        }


        /// <summary>
        /// Refreshes the function-check flag on every chart change, but rebuilds and rescores the
        /// composite only for edit or data changes. The rebuild is started without await, so this
        /// handler returns before it finishes. Errors are handled inside SetCompositeScoresheet.
        /// </summary>
        private void PrimaryChartControl_ChartChanged(object sender, ChartDataChangedEventArgs e)
        {
            PrimaryChartControl.IsFnCheckChart = UIContext.CurrentContext.IsFunctionaliltyCheck;

            if (e.ChannelDataChangeEventArgs.IsEditsChange || e.ChannelDataChangeEventArgs.IsDataChange)
            {
                SetCompositeScoresheet(true);
            }
        }

        /// <summary>
        /// Unloading disposes the view; a reload after an unload subscribes to the config again
        /// in root_Loaded.
        /// </summary>
        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispose();
        }

        #region *** Dependency Properties ***

        /// <summary>
        /// Defaults to true. Its change callback does nothing, so a change has no effect in this
        /// class's code.
        /// </summary>
        public static DependencyProperty ShowChartSelectorProperty = DependencyProperty.Register(
                "ShowChartSelector",
                typeof(bool),
                typeof(ChartsView),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,new PropertyChangedCallback(OnShowChartSelectorChanged)));

        public bool ShowChartSelector
        {
            get { return (bool)base.GetValue(ShowChartSelectorProperty); }
            set { base.SetValue(ShowChartSelectorProperty, value); }
        }

        private static void OnShowChartSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion // *** Dependency Properties ***

        #region *** Public Properties ***

        /// <summary>
        /// Returns the element named primaryChart; every forwarding member below calls through this
        /// property.
        /// </summary>
        public ChartControl PrimaryChartControl
        {
            get { return (this.primaryChart); }
        }
        #endregion // *** Public Properties ***

        #region *** Data Members ***

        /// <summary>
        /// Holds only the added chart controls, in the order they were added. The primary is never
        /// in it, so Count is the number of extra charts on display.
        /// </summary>
        List<ChartControl> m_charts = new List<ChartControl>();

        #endregion // *** Data Members ***

        #region *** IDisposable Members ***

        /// <summary>
        /// Detaches both event handlers and disposes the added charts. The primary chart is not
        /// disposed here; the added charts are removed from the grid and m_charts is cleared.
        /// </summary>
        public void Dispose()
        {
            if (PrimaryChartControl != null)
            {
                PrimaryChartControl.ChartChanged -= PrimaryChartControl_ChartChanged;
            }
            ActiveConfigProvider.Instance.PropertyChanged -= ActiveConfiguration_PropertyChanged;

            // Clean up the created charts
            foreach (ChartControl control in m_charts)
            {
                // Each control is disposed and taken out of the grid, and the last row definition
                // goes with it. This keeps the row count in step with the chart controls that
                // remain.
                control.Dispose();
                theChartsGrid.Children.Remove(control);
                theChartsGrid.RowDefinitions.RemoveAt(theChartsGrid.RowDefinitions.Count - 1);
            }
            m_charts.Clear();
        }
        #endregion // *** IDisposable Members ***

        #region *** IChart Members ***

        /// <summary>
        /// The IChart members pass straight to the primary control and leave the added charts
        /// alone. RefreshScoringMarkers is the only one that also reaches the added charts.
        /// </summary>
        public IViewChannel HighlightedChannel
        {
            get { return (this.PrimaryChartControl.HighlightedChannel); }
            set { this.PrimaryChartControl.HighlightedChannel = value; }
        }

        public void ClearQuestions()
        {
            this.PrimaryChartControl.ClearQuestions();
        }


        public IList<IViewQuestion> Questions
        {
            get { return (this.PrimaryChartControl.Questions); }
        }

        public void ClearChannels()
        {
            this.PrimaryChartControl.ClearChannels();
        }

        public IList<IViewChannel> Channels
        {
            get { return (this.PrimaryChartControl.Channels); }
        }

        public void ClearAnnotations()
        {
            this.PrimaryChartControl.ClearAnnotations();
        }

        public IList<IViewAnnotation> Annotations
        {
            get { return (this.PrimaryChartControl.Annotations); }
        }

        public double Frequency
        {
            get { return (PrimaryChartControl.Frequency); }
            set { PrimaryChartControl.Frequency = value; }
        }

        public void SetStartOfChartRecording(double timeOffset)
        {
            PrimaryChartControl.SetStartOfChartRecording(timeOffset);
        }

        public void UpdatePressure(double pressure)
        {
            PrimaryChartControl.UpdatePressure(pressure);
        }

        public void UpdatePulseRate(double rate)
        {
            PrimaryChartControl.UpdatePulseRate(rate);
        }

        public void UpdateEDAResistance(double edaResistanceValue)
        {
            PrimaryChartControl.UpdateEDAResistance(edaResistanceValue);
        }

        public void UpdateEDAConductance(double edaConductanceValue)
        {
            PrimaryChartControl.UpdateEDAConductance(edaConductanceValue);
        }

        public void StartRecording()
        {
            PrimaryChartControl.StartRecording();
        }

        public void StopRecording()
        {
            PrimaryChartControl.StopRecording();
        }

        public IViewQuestion ActiveQuestion
        {
            get { return (PrimaryChartControl.ActiveQuestion); }
        }

        public IViewSelection Selection
        {
            get { return (PrimaryChartControl.Selection); }
        }

        public void SetSelection(SignalDescriptor descriptor)
        {
            PrimaryChartControl.SetSelection(descriptor);
        }

        public void SetSelection(IViewChannel channel)
        {
            PrimaryChartControl.SetSelection(channel);
        }

        public void SetSelection(IViewChannel channel, int selectionStart, int selectionEnd)
        {
            PrimaryChartControl.SetSelection(channel,selectionStart,selectionEnd);
        }

        public IViewQuestion AddQuestion(Question question)
        {
            return PrimaryChartControl.AddQuestion(question);
        }

        public IViewAnnotation AddAnnotation(Annotation annotation)
        {
            return PrimaryChartControl.AddAnnotation(annotation, false);
        }

        public IViewChannel AddChannel(Channel channel)
        {
            return PrimaryChartControl.AddChannel(channel);
        }

        public double ZoomLevel
        {
            get { return PrimaryChartControl.ZoomLevel; }
            set { PrimaryChartControl.ZoomLevel = value; }
        }

        public void ZoomIn()
        {
            PrimaryChartControl.ZoomIn();
        }

        public void ZoomOut()
        {
            PrimaryChartControl.ZoomOut();
        }

        public void Pan(int delta)
        {
            PrimaryChartControl.Pan(delta);
        }

        public void ZoomReset()
        {
            PrimaryChartControl.ZoomReset();
        }

        public void ForceRecenterAllChannels()
        {
            PrimaryChartControl.ForceRecenterAllChannels();
        }

        public void ResetAllChannelsGainsAndOffsets()
        {
            PrimaryChartControl.ResetAllChannelsGainsAndOffsets();
        }

        public void ResetSpinners()
        {
            PrimaryChartControl.RemoveAllSpinners();
        }

        public void Reset()
        {
            PrimaryChartControl.Reset();
        }

        public void RefreshScoringMarkers()
        {
            // The added charts hold the same composite scoresheet as the primary, so their markers
            // are refreshed as well.
            PrimaryChartControl.RefreshScoringMarkers();
            foreach (ChartControl chart in m_charts)
            {
                chart.RefreshScoringMarkers();
            }
        }

        public void SetOffset(double offset)
        {
            PrimaryChartControl.SetOffset(offset);
        }


        public void RequestScrollIntoView(Point point)
        {
            PrimaryChartControl.RequestScrollIntoView(point);
        }


        public IViewChannel GetChannel(int index)
        {
            return PrimaryChartControl.GetChannel(index);
        }


        public Point ScreenPointToDataPoint(Point point)
        {
            return PrimaryChartControl.ScreenPointToDataPoint(point);
        }


        public void ShowSpinners(bool show)
        {
            PrimaryChartControl.ShowSpinners(show);
        }


        public bool ShowUserMeasurements
        {
            get { return PrimaryChartControl.ShowUserMeasurements; }
            set { PrimaryChartControl.ShowUserMeasurements = value; }
        }

        public bool IsSimulation
        {
            get { return PrimaryChartControl.IsSimulation; }
            set { PrimaryChartControl.IsSimulation = value; }
        }

        public bool IsGridVisible
        {
            get { return PrimaryChartControl.IsGridVisible; }
            set { PrimaryChartControl.IsGridVisible = value; }
        }

        public bool OptimizationEnabled
        {
            get { return PrimaryChartControl.OptimizationEnabled; }
        }

        public event EventHandler SelectionChanged;
        public event EventHandler SelectionStarted;
        public event EventHandler SelectionEnded;
        public event EventHandler ChannelHighlightChanged;

        public void StartPlaying()
        {
            PrimaryChartControl.StartPlaying();
        }
        public void StopPlaying()
        {
            PrimaryChartControl.StopPlaying();
        }

        public int PlayPosition
        {
            set { PrimaryChartControl.PlayPosition = value; }
            get { return PrimaryChartControl.PlayPosition; }
        }

        /// <summary>
        /// Stored as a dependency property with a default of 60.0, and each change is copied into
        /// the primary control's Frequency. The Frequency property above reads and writes the
        /// primary directly and does not update this value.
        /// </summary>
        public double SamplingRate
        {
            get { return (double)base.GetValue(SamplingRateProperty); }
            set { base.SetValue(SamplingRateProperty, value); }
        }

        public static DependencyProperty SamplingRateProperty = DependencyProperty.Register("SamplingRate", typeof(double), typeof(ChartsView),
            new FrameworkPropertyMetadata(60.0, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnSamplingRateChanged)));

        private static void OnSamplingRateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartsView chart = d as ChartsView;
            if(d == null)
            {
                return;
            }
            chart.PrimaryChartControl.Frequency = (double)e.NewValue;
        }

        #endregion // *** IChart Members ***

        #region *** Private Members ***

        /// <summary>
        /// Does nothing when no media coordinator has been set.
        /// </summary>
        private void btnStartReplay_Click(object sender, RoutedEventArgs e)
        {
            if (MediaCoordinator != null)
            {
                MediaCoordinator.StartReplay();
            }
        }

        /// <summary>
        /// Disables the replay button while playback runs; the stop notification enables it again.
        /// </summary>
        public void NotifyPlaybackStarted()
        {
            this.btnStartReplay.IsEnabled = false;
        }

        public void NotifyPlaybackStopeed()
        {
            this.btnStartReplay.IsEnabled = true;
        }

        /// <summary>
        /// Reads true only for Visible, so Hidden and Collapsed both read as false. Setting false
        /// collapses the button, so it takes no layout space.
        /// </summary>
        public bool EnableChartReplay
        {
            get
            {
                return (this.btnStartReplay.Visibility == Visibility.Visible);
            }
            set
            {
                btnStartReplay.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        #endregion // *** Private Members ***

        #region *** IMediaManager ***
        /// <summary>
        /// Set from outside the view; the replay button click goes through it.
        /// </summary>
        public IMediaCoordinator MediaCoordinator { get; set; }
        #endregion
    }
}
