/*
 * Builds the print job for a print dialog page that lets the user choose which of the active
 * subject's charts to print. The constructor adds one pre-checked checkbox per chart, and the
 * checkbox handler keeps the chosen charts in a selection list. OnPrint creates a chart control
 * for each chosen chart, in index order, and applies the profile's print settings. It then builds
 * header elements and a paginator for each one and joins the paginators into a single document.
 * Each chart's control and its saved channel visibility are kept in a per-chart list. OnComplete
 * or OnError then walk that list to take each control out of printing mode and restore the
 * visibility.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using System.Linq;
using WpfChart;
using System.Windows.Media;
using CPSCore.CPS;
using CPSProUI.ChartController;
using CPSProUI.i18n;
using CPSProUI.ChartController.Wpf;
using Prinonia.Core.Config;
using Prinonia.Core;
using CPSProUI.Providers;


namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintMultipleChartsPlugin.xaml
    /// </summary>
    public partial class PrintMultipleChartsPlugin : PrintDialogPlugin
    {
        /// <summary>
        /// Source of the current profile, whose configuration OnPrint reads for every print
        /// setting.
        /// </summary>
        private readonly UserProfileManager _profileManager;
        /// <summary>
        /// Charts whose checkboxes are currently checked. Each chart appears at most once, because
        /// the toggle handler checks Contains before adding. The order is click order, so OnPrint
        /// re-sorts the charts by Index.
        /// </summary>
        private readonly IList<CPSCore.CPS.Chart> _selectedCharts;        
        /// <summary>
        /// Stays null when there is no subject or when looking up the active subject throws.
        /// CreateChartMetadataElement then leaves every subject field unset.
        /// </summary>
        private readonly SubjectProvider _subjectProvider;

        /// <summary>
        /// One entry per chart rendered by OnPrint. Later passes use it to set the total page count
        /// and to undo print mode and visibility changes.
        /// </summary>
        private List<PaginatorInfo> _chartPaginators = new List<PaginatorInfo>();

        public PrintMultipleChartsPlugin()
        {
            // Read before InitializeComponent so the profile source is set even when the
            // constructor returns early.
            _profileManager = Global.UserProfileManager;
                        
            InitializeComponent();

            IEnumerable<CPSCore.CPS.Chart> charts = null;

            // Without a current subject, charts stays null and the "No Charts Available" branch
            // below is taken.
            if (UIContext.CurrentContext.HasSubject)
            {
                try
                {
                    _subjectProvider = SubjectProvider.ActiveSubject;
                    charts = _subjectProvider.Charts;
                }
                catch
                {
                    // Any failure while fetching the subject or its charts is treated the same as
                    // having no charts.
                    charts = null;
                }
            }
            
            // Dialog metadata used by the base plugin: header text, the message label, the element
            // name, the preference key prefix and the settings file name.
            Header = "Print Charts";
            InterstitialMessage = "Charts";
            this.Name = "charts";
            PreferenceKey = "printing.charts";
            SettingsFilename = "chart-print-settings.xml";
            
            // Created empty before the early return, so SelectedChartCount and OnPrint see an
            // empty list rather than a missing one.
            _selectedCharts = new List<CPSCore.CPS.Chart>();

            // check to see if any charts exist
            if (charts == null || !charts.Any())
            {
                // With no charts, a centred italic notice replaces the checkbox list and printing
                // is disabled.
                Label l = new Label();
                l.Content = "No Charts Available";
                l.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                l.FontStyle = System.Windows.FontStyles.Italic;
                l.Margin = new System.Windows.Thickness(0, 20, 0, 20);
                this.lstCharts.Children.Add(l);

                // Setting CanPrint to false goes with CanPrintChanged, which hides the settings
                // panel and shows the no-charts label.
                CanPrint = false;

                return;
            }

            // loop through the charts
            foreach (CPSCore.CPS.Chart c in charts)
            {
                // Create check box options for each chart
                CheckBox cb = new CheckBox();
                // Labels are one-based. A chart with Index 0 and Label "Pre" shows as Chart 1:
                // "Pre", and a chart with a blank label shows only as Chart 1.
                cb.Margin = new System.Windows.Thickness(5, 2, 5, 2);
                if (!string.IsNullOrWhiteSpace(c.Label))
                {
                    cb.Content = string.Format("Chart {0}: \"{1}\"", (c.Index + 1).ToString(), c.Label);
                }
                else
                {
                    cb.Content = string.Format("Chart {0}", (c.Index + 1).ToString());
                }

                // The chart is stored in Tag so the shared toggle handler can tell which chart a
                // box stands for.
                cb.Tag = c;
                cb.Checked += ChartCheckbox_Toggled;
                cb.Unchecked += ChartCheckbox_Toggled;
                // IsChecked is set to true only after both handlers are attached. The Checked
                // event then adds every chart to _selectedCharts, so all charts start selected.
                // Setting it before subscribing would leave the selection empty.
                lstCharts.Children.Add(cb);

                // check box by default
                cb.IsChecked = true;
            }

            // If we made it this far its ok to print
            CanPrint = true;
        }

        /// <summary>
        /// Number of currently checked charts, or 0 if the list was never created.
        /// </summary>
        public int SelectedChartCount
        {
            get
            {
                if (_selectedCharts == null)
                {
                    return 0;
                }
                
                return _selectedCharts.Count;
            }
        }

        /// <summary>
        /// Shared handler for both Checked and Unchecked. IsChecked is true when Checked fires and
        /// false when Unchecked fires, so its Value picks between adding and removing the chart.
        /// </summary>
        private void ChartCheckbox_Toggled(object sender, RoutedEventArgs e)
        {
            if (e.Source is CheckBox cb)
            {

                if (cb.Tag is CPSCore.CPS.Chart chart)
                {
                    if (cb.IsChecked.Value)
                    {
                        // The Contains guards keep the list free of duplicates and make removing
                        // an absent chart a no-op.
                        if (!_selectedCharts.Contains(chart))
                        {
                            _selectedCharts.Add(chart);
                        }
                    }
                    else
                    {
                        if (_selectedCharts.Contains(chart))
                        {
                            _selectedCharts.Remove(chart);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This plugin supplies no advanced-options panel, so it returns null.
        /// </summary>
        public override FrameworkElement GetAdvancedOptions()
        {
            return null;
        }

        /// <summary>
        /// Builds one paginator per selected chart and combines them into a single document.
        /// Channel visibility changes and print mode are applied to live chart controls here and
        /// are undone later in OnComplete or OnError.
        /// </summary>
        public override DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            // The same config snapshot is used for every chart in this print run.
            IReadOnlyConfig activeConfig = _profileManager.CurrentProfile.Config;

            var paginators = new List<DocumentPaginator>();
            // Running total of pages across charts, used for the next chart's first page number
            // and for the final total page count.
            int currentPageCount = 0;

            // Sorting by Index makes the printed order match chart numbering, whatever order the
            // boxes were checked in.
            foreach (var chartElement in _selectedCharts.OrderBy(chartElement => chartElement.Index))
            {
                // Collects this chart's control, paginator, print options and visibility map for
                // the later passes.
                var paginatorInfoItem = new PaginatorInfo();


                // This will render the visual in memory
                ChartControl cc = WpfViewFactory.CreateChart(chartElement);

                // for subject info to go on chart printout
                var chartMetadataElement = CreateChartMetadataElement(cc.Model, _subjectProvider, cc.ChartCanvas, activeConfig);
                // Labels the metadata header with the whole-chart print mode, matching
                // ChartPrintType.WholeChart set below.
                chartMetadataElement.PrintMode = "Whole Chart";

                // Channel Visibility Overrides
                if ((bool)activeConfig.GetValue("printing.charts.override-channels-printing"))
                {
                    // read channel toggles
                    bool showResp = (bool)activeConfig.GetValue("printing.charts.print-respiratory-channels");
                    bool showEDA = (bool)activeConfig.GetValue("printing.charts.print-electrodermal-channels");
                    bool showCardio = (bool)activeConfig.GetValue("printing.charts.print-cardiovascular-channels");
                    bool showOther = (bool)activeConfig.GetValue("printing.charts.print-other-channels");
                    
                    // Only when the override setting is on, each channel's current visibility is
                    // saved by position before being replaced. Channels are grouped as
                    // cardiovascular, electrodermal, respiration, or other for all remaining
                    // types. Disabled groups are set to Hidden rather than Collapsed. When the
                    // override is off, VisibilityMap stays null and nothing is restored later.
                    paginatorInfoItem.VisibilityMap = new Visibility[cc.Channels.Count];

                    for (int channelIndex = 0; channelIndex < cc.Channels.Count; channelIndex++)
                    {
                        if (cc.Channels[channelIndex] is IViewElement<WpfChart.ChannelCanvas, CPSCore.CPS.Channel> viewElement)
                        {
                            // The saved value is what OnComplete and OnError write back at the
                            // same channel index.
                            paginatorInfoItem.VisibilityMap[channelIndex] = viewElement.Visual.Visibility;

                            if (viewElement.Model.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular)
                            {
                                viewElement.Visual.Visibility = showCardio ? Visibility.Visible : Visibility.Hidden;
                            }
                            else if (viewElement.Model.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal)
                            {
                                viewElement.Visual.Visibility = showEDA ? Visibility.Visible : Visibility.Hidden;
                            }
                            else if (viewElement.Model.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Respiration)
                            {
                                viewElement.Visual.Visibility = showResp ? Visibility.Visible : Visibility.Hidden;
                            }
                            else
                            {
                                viewElement.Visual.Visibility = showOther ? Visibility.Visible : Visibility.Hidden;
                            }
                        }
                    }
                }

                
                // Create the print options for the chart painting, then tell the control to enter print mode
                ChartPrintOptions printOptions = GetChartPrintOptionsFromSettings(activeConfig);

                // Always whole-chart printing, whatever the settings say about other print types.
                printOptions.ChartPrintType = ChartPrintType.WholeChart;
                
                // get the selected option
                var selectedOption = (string)((ComboBoxItem)this.cboWholeChartScaleOptions.SelectedItem).Tag;
                // The combo item's Tag is either "fittopage", compared without regard to case, or
                // a number of seconds used as the scale.
                if (string.Compare(selectedOption, "fittopage", true) ==0 )
                {
                    printOptions.WholeChartScaleMode = WholeChartScaleMode.FitToPage;
                }
                else
                {
                    // set the mode
                    printOptions.WholeChartScaleMode = WholeChartScaleMode.Scaled;
                    // parse as # of seconds
                    try
                    {
                        // For example, a Tag of "10" gives Scaled mode with WholeChartScale 10.
                        printOptions.WholeChartScale = double.Parse(selectedOption);
                    }
                    catch 
                    {
                        // Any text that does not parse as a double falls back to a scale of 5.
                        printOptions.WholeChartScale = 5;
                    }
                }

                // set the page dimensions to what we've been offered                
                printOptions.PageSize = pageSize;
                // Page size and margins come from the dialog, so every chart uses the same page
                // geometry as the combined container.
                printOptions.PageMargins = pageMargin;
                // Provisional first page number. It is reassigned after the paginator is built,
                // once the page count of the earlier charts is known.
                printOptions.FirstPageNumber = 1;
                printOptions.VerticalOffsetPercentage = 1.00;

                // Puts the live canvas into printing mode with these options. Each canvas is taken
                // out of this mode again in OnComplete or OnError.
                cc.ChartCanvas.EnterPrintingMode(printOptions);

                // Set PrintOptions' Title to identifiable information            
                printOptions.DocumentTitle = string.Format("Subject: {0}, Chart: {1} \"{2}\"; Id: {3}",
                    chartMetadataElement.SubjectID, chartMetadataElement.ChartIndex + 1, chartMetadataElement.ChartName, chartMetadataElement.ChartUniqueID);

                // Create Snapshot elements for chart information, channel information and applied questions
                // Add them to the list of snapshot elements to be printed on each page
                List<ISnapshotElement> snapshotElements = new List<WpfChart.ISnapshotElement>();

                // Each header section is optional and is added in a fixed order: chart metadata,
                // channel information, then runtime questions.
                if ((bool)activeConfig.GetValue("printing.charts.print-chart-information"))
                {
                    snapshotElements.Add(chartMetadataElement);
                }

                if ((bool)activeConfig.GetValue("printing.charts.print-channel-information"))
                {
                    // Builds one channel entry per channel, with extra filter and range lines when
                    // the detail setting is on.
                    var channelsInfoElement = GenerateChannelsInformationSection(cc, activeConfig);
                    snapshotElements.Add(channelsInfoElement);
                }

                if ((bool)activeConfig.GetValue("printing.charts.print-runtime-questions"))
                {
                    // Includes relevant-type questions always, and other questions only when the
                    // questions mode is "all".
                    var chartQuestionListSnapshotElement = GenerateChartQuestionListSnapshotElement(cc, activeConfig);

                    // add margins around the item
                    chartQuestionListSnapshotElement.Margin = new Thickness(5, 3, 10, 5);

                    snapshotElements.Add(chartQuestionListSnapshotElement);
                }
                
                // Continuous printing spans several pages, so page numbers are not printed
                if (printOptions.IsContinuous)
                { 
                    // Continuous output overrides the page-number preference read from settings.
                    printOptions.PrintPageNumbers = false;
                }

                // Create a ChartPaginatorpassing in the ChartCanvas, snapshot elements, and print options
                ChartPaginator paginator = null;
                // The paginator gets the canvas, the header elements as an array and the shared
                // print options for this chart.
                paginator = new ChartPaginator(cc.ChartCanvas, snapshotElements.ToArray(), printOptions);
                
                // A separate setting from continuous printing. It is passed to the paginator as
                // UseInfinitePages.
                var useInfinitePages = (bool)activeConfig.GetValue("printing.charts.use-continuous-infinite-page");
                
                paginator.UseInfinitePages = useInfinitePages;

                // Set The ChartRender's beginningPageIndex
                printOptions.FirstPageNumber = currentPageCount + 1;
                // keep track of how many pages we've printed                
                currentPageCount += paginator.PageCount;

                // Calculate the time scale
                double timeScalePer = 96 / (cc.ZoomLevel * cc.Frequency);
                double sweepsScalePer = 1 / timeScalePer;

                string scaleValueStr = "";
                // 96 over zoom times frequency gives seconds per inch, matching the s/in label.
                // With ZoomLevel 1.6 at 30 Hz that is 96 / 48 = 2, giving "2.0 s/in (1.600)". With
                // ZoomLevel 6.4 at 30 Hz, 96 / 192 = 0.5, so the inverse is used instead: "2.0
                // in/s (6.400)".
                if (timeScalePer > 1)
                    scaleValueStr = timeScalePer.ToString("0.0") + " s/in (" + cc.ZoomLevel.ToString("0.000") + ")";
                else
                    scaleValueStr = sweepsScalePer.ToString("0.0") + " in/s (" + cc.ZoomLevel.ToString("0.000") + ")";

                // Replaces the scale text that CreateChartMetadataElement computed from the canvas
                // ScaleX with one based on the control's ZoomLevel.
                chartMetadataElement.PrintChartScale = scaleValueStr;

                // store this paginator so that we can perform the page number corrections on it later
                paginatorInfoItem.TheChartControl = cc;
                // The control and visibility map saved here are what the cleanup methods use to
                // undo this run's changes.
                paginatorInfoItem.PaginatorClass = paginator;
                paginatorInfoItem.PrintOptions = printOptions;
                paginators.Add(paginator);
                
                _chartPaginators.Add(paginatorInfoItem);
            }

            // Go back and set total pages to newly calculated number
            foreach (var p in _chartPaginators)
            {                
                // The total is known only after every paginator has been built, so each chart's
                // options get it in a second pass.
                p.PrintOptions.TotalNumberOfPages = currentPageCount;
            }

            // The container receives the paginators in chart index order, along with the dialog's
            // page size and margins.
            return new MultiplePaginatorContainer(paginators, pageSize, pageMargin);
        }

        public override void OnCancel()
        {
            // Defers entirely to the base plugin's cancel handling.
            base.OnCancel();
        }

        /// <summary>
        /// After printing finishes, takes each chart canvas out of printing mode and writes back
        /// any saved channel visibility by position.
        /// </summary>
        public override void OnComplete()
        {

            for (int i=0; i < _chartPaginators.Count; i++)
            {
                var p = _chartPaginators[i];
                var cc = p.TheChartControl;
                var visibilityMap = p.VisibilityMap;
                
                if (cc != null)
                {
                    // Exits printing mode even when no visibility override was applied.
                    cc.ChartCanvas.ExitPrintingMode();

                    // revert channel visibility if needed
                    if (visibilityMap != null)
                    {
                        // Only channels that passed the same view-element type test in OnPrint get
                        // their saved value restored.
                        for (int channelIndex = 0; channelIndex < visibilityMap.Length; channelIndex++)
                        {
                            if (cc.Channels[channelIndex] is IViewElement<WpfChart.ChannelCanvas, CPSCore.CPS.Channel> viewElement)
                            {
                                viewElement.Visual.Visibility = visibilityMap[channelIndex];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs the same cleanup as OnComplete when printing fails: it exits printing mode and
        /// restores saved channel visibility. The exception itself is not used.
        /// </summary>
        public override void OnError(Exception reason)
        {
            for (int i = 0; i < _chartPaginators.Count; i++)
            {
                var p = _chartPaginators[i];
                var cc = p.TheChartControl;
                var visibilityMap = p.VisibilityMap;

                if (cc != null)
                {
                    cc.ChartCanvas.ExitPrintingMode();

                    // revert channel visibility if needed
                    if (visibilityMap != null)
                    {
                        for (int channelIndex = 0; channelIndex < visibilityMap.Length; channelIndex++)
                        {
                            if (cc.Channels[channelIndex] is IViewElement<WpfChart.ChannelCanvas, CPSCore.CPS.Channel> viewElement)
                            {
                                viewElement.Visual.Visibility = visibilityMap[channelIndex];
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Shows the settings panel and hides the no-charts label when printing is possible, and
        /// does the reverse when it is not.
        /// </summary>
        protected override void CanPrintChanged(bool newValue)
        {
            theSettingsPanel.Visibility = newValue ? Visibility.Visible : Visibility.Collapsed;
            this.lblNoLabel.Visibility = newValue ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Builds the runtime question section. Relevant and SacrificeRelevant questions are always
        /// added. Any other type is added only when the questions-mode setting equals "all",
        /// compared without regard to case. Questions that fail the view-element type test are
        /// skipped.
        /// </summary>
        private static ChartQuestionListSnapshotElement GenerateChartQuestionListSnapshotElement(ChartControl chartControl, IReadOnlyConfig activeConfig)
        {
            ChartQuestionListSnapshotElement qle = new ChartQuestionListSnapshotElement();
            // The stimulus presentation mode is set before any question items are added.
            qle.SetStimulusPresentationMode(chartControl.Model.StimulusPresentationMode.Mode);
            bool printDetails = (bool)activeConfig.GetValue("printing.charts.print-runtime-questions-details");
            bool printAllQuestions = string.Compare((string)activeConfig.GetValue("printing.charts.print-runtime-questions-mode"), "all", true) == 0;
            for (var index = 0; index < chartControl.Questions.Count; index++)
            {
                if (chartControl.Questions[index] is IViewElement<QuestionVisual, CPSCore.CPS.Question> question)
                {
                    var visual = question.Visual;
                    if (question.Model.Type == (CPSCore.CPS.QuestionType.Relevant) || question.Model.Type == (CPSCore.CPS.QuestionType.SacrificeRelevant))
                    {
                        // Each question item is given the chart frequency and the detail flag, in
                        // the question list's existing order.
                        qle.AddQuestionItme(
                            visual,
                            chartControl.Frequency,
                            printDetails
                        );                        
                    }
                    else if (printAllQuestions)
                    {
                        qle.AddQuestionItme(
                            visual,
                            chartControl.Frequency,
                            printDetails
                        );
                    }
                }
            }
            return qle;
        }

        /// <summary>
        /// Builds the channel section with one entry per channel, keyed by moniker and parsed
        /// signal descriptor. Filter, edit and range lines are added only when the detail setting
        /// is on.
        /// </summary>
        private static ChannelsInfoSnapshotElement GenerateChannelsInformationSection(ChartControl chartControl, IReadOnlyConfig activeConfig)
        {

            ChannelsInfoSnapshotElement channelsInfoElement = new ChannelsInfoSnapshotElement();

            bool printDetails = (bool)activeConfig.GetValue("printing.charts.print-channel-information-details");

            for (int ch = 0; ch < chartControl.Channels.Count; ch++)
            {
                IViewChannel viewChannel = chartControl.Channels[ch];
                // The model is taken through an 'as' cast, so the code relies on every channel
                // here being a ChannelCanvas view element.
                CPSCore.CPS.Channel viewChannelModel = (viewChannel as IViewElement<ChannelCanvas, CPSCore.CPS.Channel>).Model;

                // The descriptor string is parsed so its type and method can choose which range
                // lines to print.
                SignalDescriptor sd = SignalDescriptor.FromString(viewChannel.SignalDescriptor);
                ChannelsInfoSnapshotElement.ChannelItem chInfoItem = channelsInfoElement.AddChannel(viewChannel.Moniker, sd);

                if (printDetails)
                {
                    if (viewChannelModel.FilterMask.HasFlag(DataFilterType.Highpass))
                    {

                        // Exactly one of the filtered or raw lines is always printed, depending on
                        // the Highpass flag.
                        chInfoItem.AddLineItem("* " + I18n.tr("cpsproi18n_chartprint__data_was_filtered"), null, null
                            , null, null);
                    }
                    else
                    {
                        chInfoItem.AddLineItem("* " + I18n.tr("cpsproi18n_chartprint__data_is_raw"), null, null
                           , null, null);
                    }

                    if (viewChannelModel.FilterMask.HasFlag(DataFilterType.Detrend))
                    {
                        chInfoItem.AddLineItem("* " + I18n.tr("cpsproi18n_chartprint__data_was_detrended"), null, null
                            , null, null);
                    }

                    // The Edits flag alone is not enough. At least one enabled edit must exist,
                    // and the break keeps the edited line from appearing more than once.
                    if (viewChannelModel.FilterMask.HasFlag(DataFilterType.Edits))
                    {
                        for (int mod = 0; mod < viewChannelModel.EditsCount; mod++)
                        {
                            if (viewChannelModel.GetEdit(mod).Enabled)
                            {
                                chInfoItem.AddLineItem("* " + I18n.tr("cpsproi18n_chartprint__data_was_edited"), null, null
                                    , null, null);
                                break;
                            }
                        }
                    }

                    // Add Min and Max and 'Beginning and End' to Pneumo and EDA channels
                    if (sd.Type == SignalDescriptor.DescriptorType.Cardiovascular && sd.Method == SignalDescriptor.DescriptorMethod.Pneumatic)
                    {
                        // Skips five seconds of samples at each end. At 30 Hz that is 150 samples,
                        // so with 1000 samples the beginning value is sample 150 and the end value
                        // is sample 850.
                        int skip = (int)(viewChannelModel.Frequency * 5.0);
                        if (viewChannelModel.RawData != null && viewChannelModel.RawData.Count > skip)
                        {
                            // Raw cuff values are multiplied by 0.01 before being shown as whole
                            // mmHg.
                            double begin = viewChannelModel.RawData[skip] * 0.01;
                            double end = viewChannelModel.RawData[viewChannelModel.RawData.Count - skip] * 0.01;

                            chInfoItem.AddLineItem(
                                I18n.tr("cpsproi18n_chartprint__cuff_pressure"),
                                I18n.tr("cpsproi18n_chartprint__label_beginning"),
                                begin.ToString("0") + " mmHg",
                                I18n.tr("cpsproi18n_chartprint__label_end"),
                                end.ToString("0") + " mmHg");
                        }
                        else
                        {
                            // When the data is missing or no longer than the skip, placeholder
                            // dashes are printed instead of values.
                            chInfoItem.AddLineItem(
                                I18n.tr("cpsproi18n_chartprint__cuff_pressure"),
                                I18n.tr("cpsproi18n_chartprint__label_beginning"),
                                "--- mmHg",
                                I18n.tr("cpsproi18n_chartprint__label_end"),
                                "--- mmHg");
                        }

                        // The range line prints " -- " for a minimum below 0 or a maximum above
                        // 200, and otherwise rounds each value to a whole number.
                        double min = viewChannelModel.RawData.Min * 0.01;
                        double max = viewChannelModel.RawData.Max * 0.01;
                        chInfoItem.AddLineItem(I18n.tr("cpsproi18n_chartprint__cuff_pressure"), "        " + I18n.tr("cpsproi18n_chartprint__label_min"),
                            (min < 0.0 ? " -- " : min.ToString("0")) + " mmHg", I18n.tr(""),
                            (max > 200 ? " -- " : max.ToString("0")) + " mmHg");
                    }
                    else if (sd.Type == SignalDescriptor.DescriptorType.Electrodermal)
                    {
                        // Uses the same five-second skip as the cuff branch. Beginning and end
                        // stay NaN when data is short, so FormatEDAValue prints " -- " for them.
                        int skip = (int)(viewChannelModel.Frequency * 5.0);
                        double gain = 1.0;
                        double offset = 0.0;
                        // Gain and offset are applied only for charts with Version below 6.0.
                        // Newer charts use gain 1 and offset 0, which leaves the raw values
                        // unchanged.
                        if (viewChannelModel.Chart.Version < 6.0M)
                        {
                            gain = viewChannelModel.Gain;
                            offset = viewChannelModel.Offset;
                        }
                        double beginning = Double.NaN;
                        double ending = Double.NaN;
                        if (viewChannelModel.RawData != null && viewChannelModel.RawData.Count > skip)
                        {
                            beginning = viewChannelModel.RawData[skip];
                            ending = viewChannelModel.RawData[viewChannelModel.Data.Count - skip];
                            beginning = (beginning * gain) + offset;
                            ending = (ending * gain) + offset;
                        }
                        double min = viewChannelModel.RawData.Min;
                        double max = viewChannelModel.RawData.Max;
                        min = (min * gain) + offset;
                        max = (max * gain) + offset;
                        // Resistance values are negated before display. That reverses their order,
                        // so the min slot gets the negated max and the max slot gets the negated
                        // min. For example, scaled values of -300 and -50 print as 50 and 300 kΩ.
                        if (sd.Method == SignalDescriptor.DescriptorMethod.Resistance)
                        {
                            chInfoItem.AddLineItem(I18n.tr("cpsproi18n_chartprint__resistance"), I18n.tr("cpsproi18n_chartprint__label_beginning"),
                                FormatEDAValue(-1 * beginning, 1000) + " kΩ", I18n.tr("cpsproi18n_chartprint__label_end"),
                                FormatEDAValue(-1 * ending, 1000) + " kΩ");
                            chInfoItem.AddLineItem(I18n.tr("cpsproi18n_chartprint__resistance"), "        " + I18n.tr("cpsproi18n_chartprint__label_min"),
                                FormatEDAValue(-1 * max, 1000) + " kΩ", I18n.tr(""),
                                FormatEDAValue(-1 * min, 1000) + " kΩ");
                        }
                        else if (sd.Method == SignalDescriptor.DescriptorMethod.Conductance)
                        {
                            // Conductance values are shown as they are, and anything outside the
                            // range 0 to 50 prints as " -- ".
                            chInfoItem.AddLineItem(I18n.tr("cpsproi18n_chartprint__conductance"), I18n.tr("cpsproi18n_chartprint__label_beginning"),
                                FormatEDAValue(beginning, 50.0) + " μS", I18n.tr("cpsproi18n_chartprint__label_end"),
                                FormatEDAValue(ending, 50.0) + " μS");
                            chInfoItem.AddLineItem(I18n.tr("cpsproi18n_chartprint__conductance"), "        " + I18n.tr("cpsproi18n_chartprint__label_min"),
                                FormatEDAValue(min, 50.0) + " μS", I18n.tr(""),
                                FormatEDAValue(max, 50.0) + " μS");
                        }
                    }
                }
            }


            // The same margin is applied whether or not detail lines were added.
            channelsInfoElement.Margin = new Thickness(5, 5, 10, 5);

            return channelsInfoElement;
        }

        /// <summary>
        /// Returns " -- " for NaN, for negative values and for values above max, and otherwise two
        /// decimals. For example, 12.3 with max 50 gives "12.30", and 60 gives " -- ".
        /// </summary>
        private static string FormatEDAValue(double value, double max)
        {
            if (Double.IsNaN(value) || value > max || value < 0.0)
            {
                return " -- ";
            }
            return value.ToString("0.00");
        }

        /// <summary>
        /// Maps the profile's chart print settings to a new options object. Each text setting is
        /// compared without regard to case, and any unrecognised value falls through to a default.
        /// </summary>
        private static ChartPrintOptions GetChartPrintOptionsFromSettings(IReadOnlyConfig activeConfig)
        {
            ChartPrintOptions printOptions = new ChartPrintOptions();

            printOptions.IsContinuous = activeConfig.GetBoolean("printing.charts.continuous-printing");
            printOptions.IsBlackAndWhite = activeConfig.GetBoolean("printing.charts.monochrome");

            // get the question bar mode
            if (string.Compare((string)activeConfig.GetValue("printing.charts.question-bar.mode"), "top", true) == 0 )
            {
                // "top" draws the question bar in front of the grid, and any other value uses the
                // behind-grid mode.
                printOptions.QuestionBarMode = QuestionBarMode.InFrontOfGrid;                
            }
            else
            {
                printOptions.QuestionBarMode = QuestionBarMode.BehindGid;
            }

            // get the question shading type
            var qs = (string)activeConfig.GetValue("printing.charts.question-bar.shading");
            // Unrecognised shading text gives Medium.
            if (string.Compare(qs, "none", true) == 0) printOptions.QuestionShading = QuestionShading.None;
            else if (string.Compare(qs, "dark", true) == 0) printOptions.QuestionShading = QuestionShading.Dark;
            else if (string.Compare(qs, "light", true) == 0) printOptions.QuestionShading = QuestionShading.Light;
            else printOptions.QuestionShading = QuestionShading.Medium;

            // grid color
            var gridColor = Colors.Black;
            // Any failure converting the configured colour text leaves the grid black.
            try
            {
                gridColor = (Color)ColorConverter.ConvertFromString((string)activeConfig.GetValue("printing.charts.grid.color"));
            }
            catch
            {
                //use black instead
            }

            printOptions.GridColor = gridColor;

            // option for grids            
            var grids = (string)activeConfig.GetValue("printing.charts.grid.style");
            // Unrecognised grid style text gives Dashed.
            if (string.Compare(grids, "none", true) == 0) printOptions.GridStyle = GridStyle.None;
            else if (string.Compare(grids, "dotted", true) == 0) printOptions.GridStyle = GridStyle.Dotted;
            else if (string.Compare(grids, "solid", true) == 0) printOptions.GridStyle = GridStyle.Solid;
            else printOptions.GridStyle = GridStyle.Dashed;

            // additional preferences
            printOptions.PrintWatermark = (bool)activeConfig.GetValue("printing.charts.print-watermark");
            printOptions.EnableDebugInfo = (bool)activeConfig.GetValue("printing.charts.enable-debug-info");
            // This preference can later be switched off in OnPrint when continuous printing is on.
            printOptions.PrintPageNumbers = (bool)activeConfig.GetValue("printing.charts.print-page-numbers");

            return printOptions;
        }

        /// <summary>
        /// Fills the header element. It adds subject fields filtered by privacy settings, chart
        /// recording details, printing-time details and a scale string. The chartModel and
        /// subjectProvider checks each skip their part when null, but chartView is used
        /// unconditionally.
        /// </summary>
        private static ChartMetadataSnapshotElement CreateChartMetadataElement(CPSCore.CPS.Chart chartModel, SubjectProvider subjectProvider, ChartCanvas chartView, IReadOnlyConfig activeConfig)
        {
            // Create a subject element and pass it the necessary information            
            ChartMetadataSnapshotElement chartMetadataSnapshotElement = new ChartMetadataSnapshotElement();
            if (subjectProvider != null)
            {
                bool showBio = (bool)activeConfig.GetValue("printing.charts.print-bio");
                // Every personal field requires both the master print-bio setting and its own
                // setting.
                bool showName = showBio && (bool)activeConfig.GetValue("printing.charts.print-subject-name");
                bool showDOB = showBio && (bool)activeConfig.GetValue("printing.charts.print-subject-dob");
                bool showSSN = showBio && (bool)activeConfig.GetValue("printing.charts.print-subject-ssn");
                bool showAddress = showBio && (bool)activeConfig.GetValue("printing.charts.print-subject-address");
                bool showContactInfo = showBio && (bool)activeConfig.GetValue("printing.charts.print-subject-contactinfo");
                bool showOtherBio = showBio && (bool)activeConfig.GetValue("printing.charts.print-subject-other");

                // The subject ID is always included when a subject exists, whatever the bio
                // settings are.
                chartMetadataSnapshotElement.SubjectID = subjectProvider.ID;
                chartMetadataSnapshotElement.SubjectName = showName ? subjectProvider.FullName : null;
                chartMetadataSnapshotElement.SubjectDOB = showDOB ? subjectProvider.DateOfBirth : null;
                chartMetadataSnapshotElement.SubjectPhonenumber = showContactInfo ? subjectProvider.FirstPhoneNumber : null;
                chartMetadataSnapshotElement.SubjectEmail = showContactInfo ? subjectProvider.FirstEmail : null;
                chartMetadataSnapshotElement.SubjectSSN = showSSN ? subjectProvider.SSN : null;
                chartMetadataSnapshotElement.SubjectMarritalStatus = showOtherBio ? subjectProvider.MaritalStatus : null;
                chartMetadataSnapshotElement.SubjectSex = showOtherBio ? subjectProvider.Sex : null;

                if (showAddress && subjectProvider.FirstAddress != null)
                {
                    chartMetadataSnapshotElement.SubjectAddressLine1 = subjectProvider.FirstAddress.Street;
                    chartMetadataSnapshotElement.SubjectAddressLine2 = null;

                    // With both city and state the result is "City, State Zip".
                    if (!string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.City) &&
                        !string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.State))
                    {
                        chartMetadataSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.City
                            + ", " + subjectProvider.FirstAddress.State
                            + " " + subjectProvider.FirstAddress.Zip;
                    }
                    else if (string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.City))
                    {
                        // When the city is blank the result is "State Zip", whether or not the
                        // state is present.
                        chartMetadataSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.State
                            + " " + subjectProvider.FirstAddress.Zip;
                    }
                    else if (!string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.Zip))
                    {
                        // When the city is present but the state is blank, the result is "City,
                        // Zip" if a zip exists and just the city otherwise.
                        chartMetadataSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.City
                            + ", " + subjectProvider.FirstAddress.Zip;
                    }
                    else
                    {
                        chartMetadataSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.City;
                    }

                    if (!string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.Country))
                    {
                        if (string.IsNullOrWhiteSpace(chartMetadataSnapshotElement.SubjectAddressLine3))
                        {
                            chartMetadataSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.Country;
                        }
                        else
                        {
                            chartMetadataSnapshotElement.SubjectAddressLine3 += ", " + subjectProvider.FirstAddress.Country;
                        }
                    }
                }
            }
            if (chartModel != null)
            {
                // Chart Information
                chartMetadataSnapshotElement.RecordingStartDate = chartModel.ExamStart;
                chartMetadataSnapshotElement.RecordingEndDate = chartModel.ExamEnd;
                chartMetadataSnapshotElement.RecordingExaminer = chartModel.ExaminerName;
                chartMetadataSnapshotElement.RecordingInstrument = chartModel.Vendor;
                // The instrument text becomes "Vendor Instrument", or just the instrument text
                // when the vendor is blank.
                if (!string.IsNullOrWhiteSpace(chartMetadataSnapshotElement.RecordingInstrument))
                {
                    chartMetadataSnapshotElement.RecordingInstrument = chartMetadataSnapshotElement.RecordingInstrument
                        + " " + chartModel.Instrument.ToString();
                }
                else
                {
                    chartMetadataSnapshotElement.RecordingInstrument += chartModel.Instrument.ToString();
                }
                chartMetadataSnapshotElement.RecordedChartVersion = chartModel.Version;
                

                chartMetadataSnapshotElement.ChartIndex = chartModel.Index;
                chartMetadataSnapshotElement.ChartName = chartModel.Label;
                chartMetadataSnapshotElement.ChartUniqueID = chartModel.ChartId;
                chartMetadataSnapshotElement.EditsApplied = chartModel.CheckEditsApplied();
                // The mode name is appended to a fixed key prefix to look up the localised label.
                chartMetadataSnapshotElement.StimulusPresentationMode = 
                    I18n.tr("cpsproi18n_chartelement_chart_stimulus_presentation_" + chartModel.StimulusPresentationMode.Mode);
            }

            // Printing Time Information
            string examinerName = string.Empty;
            try
            {
                // Any failure reading the examiner name from the active config leaves an empty
                // string.
                examinerName = (string)ActiveConfigProvider.Instance.GetValue("account.examiner-name");
            }
            catch
            {
                // no op
            }
            // Only null becomes "--". An empty name stays empty.
            chartMetadataSnapshotElement.PrintingExaminer = examinerName ?? "--";
            
            // Appends the application assembly's version to a fixed product name. A missing
            // version adds nothing.
            chartMetadataSnapshotElement.SoftwareVersion = "CPS Fusion " + typeof(App).Assembly.GetName().Version?.ToString();

            // The frequency is printed as given with an "Hz" suffix.
            chartMetadataSnapshotElement.PrintChartFrequency = chartView.Frequency.ToString() + "Hz";

            // Calculate the time scale
            double timeScalePer = 96 / (chartView.ScaleX * chartView.Frequency);
            // Computed the same way as in OnPrint, but from the canvas ScaleX. OnPrint overwrites
            // this value with its ZoomLevel-based string.
            double sweepsScalePer = 1 / timeScalePer;

            string scaleValueStr = "";
            if (timeScalePer > 1)
                scaleValueStr = timeScalePer.ToString("0.0") + " s/in (" + chartView.ScaleX.ToString("0.000") + ")";
            else
                scaleValueStr = sweepsScalePer.ToString("0.0") + " in/s (" + chartView.ScaleX.ToString("0.000") + ")";

            chartMetadataSnapshotElement.PrintChartScale = scaleValueStr;

            return chartMetadataSnapshotElement;
        }

        /// <summary>
        /// Per-chart record kept between OnPrint and the cleanup methods. VisibilityMap is null
        /// unless the channel override was applied.
        /// </summary>
        private class PaginatorInfo
        {
            public DocumentPaginator PaginatorClass { get; set; }
            public Visibility[] VisibilityMap { get; set; }
            public ChartControl TheChartControl { get; set; }
            public ChartPrintOptions PrintOptions { get; set; }
        }
    }
}
