/*
 * Turns the active chart into a paginated print document for the print dialog. The constructor
 * copies the chart array and sets the header from the active chart's 1-based number and label. It
 * allows printing only when an active chart with a canvas exists. OnPrint reads every setting from
 * the current profile's config and builds a fresh chart view from the active chart's model, hiding
 * channel types as configured and matching scale, pan and vertical offset to the on-screen chart.
 * It puts that copy into printing mode and wraps it, with optional information sections, in a
 * ChartPaginator. After OnPrint, _activeChartControl holds the copy, and OnComplete or OnError
 * take it out of printing mode and reapply the saved channel visibilities, so they must only
 * follow OnPrint.
 */
using CPSCore.CPS;
using CPSProUI.ChartController.Wpf;
using CPSProUI.i18n;
using CPSProUI.Providers;
using Prinonia.Core;
using Prinonia.Core.Config;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using WpfChart;

namespace CPSProUI.PrintControls
{
    /// <summary>
    /// Interaction logic for PrintChartPlugin.xaml
    /// </summary>
    public partial class PrintChartPlugin : PrintDialogPlugin
    {
        /// <summary>
        /// Visibility of each channel of the print copy, captured before the config-driven hiding.
        /// It stays empty unless channel override is on, in which case the restore loops in
        /// OnComplete and OnError do nothing.
        /// </summary>
        private Visibility[] _originalChannelVisibility = new Visibility[0];
        /// <summary>
        /// Source of CurrentProfile.Config, which supplies every print setting read by OnPrint and
        /// the helper methods.
        /// </summary>
        private readonly UserProfileManager _profileManager;
        /// <summary>
        /// Array.Clone makes a shallow copy, so later changes to the caller's array don't reach
        /// this one; a null argument becomes an empty array, so this field is never null.
        /// </summary>
        private ChartControl[] _charts;
        /// <summary>
        /// Starts as the on-screen chart; OnPrint replaces it with the print copy, which the
        /// completion and error handlers then act on.
        /// </summary>
        private ChartControl _activeChartControl;

        public PrintChartPlugin(ChartControl[] charts, ChartControl activeChartControl, UserProfileManager profileManager)
        {
            _profileManager = profileManager;
            if (charts != null)
                _charts = (ChartControl[])charts.Clone();
            else
                _charts = new ChartControl[0];

            _activeChartControl = activeChartControl;

            InitializeComponent();

            // Header shows the chart number as Index + 1, so Index 0 prints as "1". The label is
            // included only when it isn't blank; with no active chart, Header is left unchanged.
            if (_activeChartControl != null && !string.IsNullOrWhiteSpace(_activeChartControl.Model.Label))
                Header = I18n.tr("cpsproi18n_printing__print_chart_with_name", ((_activeChartControl.Model.Index + 1).ToString()), _activeChartControl.Model.Label);
            else if (_activeChartControl != null)
                Header = I18n.tr("cpsproi18n_printing__print_chart", ((_activeChartControl.Model.Index + 1).ToString()));

            InterstitialMessage = I18n.tr("cpsproi18n_printing__printing_chart");

            // Fixed identifiers for this plugin, set on the base plugin's properties.
            this.Name = "charts";
            PreferenceKey = "printing.charts";
            SettingsFilename = "chart-print-settings.xml";

            // OnPrint dereferences both the active chart and its ChartCanvas without checking, so
            // CanPrint is false when either is missing.
            this.CanPrint = activeChartControl != null && activeChartControl.ChartCanvas != null;
        }

        public override FrameworkElement GetAdvancedOptions()
        {
            // This plugin offers no advanced options panel.
            return null;
        }

        public override System.Windows.Documents.DocumentPaginator OnPrint(Size pageSize, Thickness pageMargin)
        {
            // Every setting below comes from the current profile, so settings read during one
            // print call reflect that profile at that moment.
            var config = _profileManager.CurrentProfile.Config;

            ChartPrintOptions printOptions = GetChartPrintOptionsFromSettings(config);

            // Checking rbCurrentChart selects ChartPrintType.WholeChart; leaving it unchecked
            // selects CurrentView.
            bool printWholeChart = rbCurrentChart.IsChecked.Value;
            // The selected combo item's Tag holds either a keyword or a number; this expects an
            // item to be selected.
            string selScaleOptionTag = (string)((ComboBoxItem)cboWholeChartScaleOptions.SelectedItem).Tag;

            printOptions.ChartPrintType = printWholeChart ? ChartPrintType.WholeChart : ChartPrintType.CurrentView;
            // Tags are matched case-insensitively: "unmodified" and "fittopage" pick those modes.
            // Any other tag is parsed as a number, so a tag of "10" gives Scaled with a scale of
            // 10. Double.Parse uses the current culture, and any tag that fails to parse falls
            // back to 5.
            if (string.Compare(selScaleOptionTag, "unmodified", true) == 0)
                printOptions.WholeChartScaleMode = WholeChartScaleMode.Unmodified;
            else if (string.Compare(selScaleOptionTag, "fittopage", true) == 0)
                printOptions.WholeChartScaleMode = WholeChartScaleMode.FitToPage;
            else
            {
                printOptions.WholeChartScaleMode = WholeChartScaleMode.Scaled;
                try
                {
                    printOptions.WholeChartScale = Double.Parse(selScaleOptionTag);
                }
                catch
                {
                    printOptions.WholeChartScale = 5; // Make the default 5 seconds per second if we fail.
                }
            }

            // Page geometry comes from the dialog, and page numbering starts at 1.
            printOptions.PageSize = pageSize;
            printOptions.PageMargins = pageMargin;
            printOptions.FirstPageNumber = 1;

            // The metadata element is built from the on-screen chart before the copy replaces it,
            // so its subject and chart fields describe what the user sees; its scale text is
            // overwritten near the end of this method.
            ChartMetadataSnapshotElement chartInfoSnapshotElement = CreateChartMetadataElement(_activeChartControl.Model, SubjectProvider.ActiveSubject, _activeChartControl.ChartCanvas, config);
            if (printOptions.ChartPrintType == ChartPrintType.CurrentView)
                chartInfoSnapshotElement.PrintMode = "Visible View";
            else
                chartInfoSnapshotElement.PrintMode = "Whole Chart";

            //Create a fresh copy of the chart view so we don't wont be modifying any info injected into the chart view metadata
            var tempChartControl = WpfViewFactory.CreateChart(_activeChartControl.Model);

            //Hide any unwanted channels prior to Measuring and Arranging.
            bool overrideChannels = (bool)config.GetValue("printing.charts.override-channels-printing");
            // With override on, each channel's visibility follows one of four flags:
            // Cardiovascular, Electrodermal and Respiration each have their own flag, and every
            // other type uses the "other" flag. Channels are set to Hidden rather than Collapsed,
            // so in WPF they keep their layout space.
            if (overrideChannels)
            {
                bool printRespChannel = (bool)config.GetValue("printing.charts.print-respiratory-channels");
                bool printEdaChannel = (bool)config.GetValue("printing.charts.print-electrodermal-channels");
                bool printCardChannel = (bool)config.GetValue("printing.charts.print-cardiovascular-channels");
                bool printOtherChannels = (bool)config.GetValue("printing.charts.print-other-channels");

                //Loop throong all channels checking the type if value is false hide that type.
                _originalChannelVisibility = new Visibility[tempChartControl.Channels.Count];
                // The array index matches the channel index. Channels that aren't of the
                // view-element type keep the enum default, Visible, in the array.
                for (int i = 0; i < tempChartControl.Channels.Count; i++)
                {
                    if (tempChartControl.Channels[i] is ChartController.IViewElement<ChannelCanvas, Channel> chEl)
                    {
                        _originalChannelVisibility[i] = chEl.Visual.Visibility;
                        if (chEl.Model.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular)
                            chEl.Visual.Visibility = printCardChannel ? Visibility.Visible : Visibility.Hidden;
                        else if (chEl.Model.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal)
                            chEl.Visual.Visibility = printEdaChannel ? Visibility.Visible : Visibility.Hidden;
                        else if (chEl.Model.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Respiration)
                            chEl.Visual.Visibility = printRespChannel ? Visibility.Visible : Visibility.Hidden;
                        else
                            chEl.Visual.Visibility = printOtherChannels ? Visibility.Visible : Visibility.Hidden;
                    }
                }
            }

            // The copy is measured and arranged at the on-screen chart's actual size so that it
            // has a layout matching the original before scale, pan and offsets are applied; hiding
            // happens first, as the earlier comment requires.
            tempChartControl.Measure(new Size(_activeChartControl.ActualWidth, _activeChartControl.ActualHeight));
            tempChartControl.Arrange(new Rect(0, 0, _activeChartControl.ActualWidth, _activeChartControl.ActualHeight));

            //sync the scale the physical zoom.
            tempChartControl.ChartCanvas.SetScale(_activeChartControl.ChartCanvas.ScaleFactor, false);

            //Set Offset
            tempChartControl.ChartCanvas.PanTo(_activeChartControl.ChartCanvas.OffsetX, false);

            //sync offsets
            if(!overrideChannels)
            {
                // Per-channel signal offsets are copied only when override is off, using the same
                // index on both charts, so both must have the same channel count.
                for(int i = 0; i < tempChartControl.ChartCanvas.ChannelCount; i++)
                {
                    tempChartControl.ChartCanvas.GetChannel(i).SignalOffset = _activeChartControl.ChartCanvas.GetChannel(i).SignalOffset;
                }
            }

            //sync the vertical offset of the view
            printOptions.VerticalOffsetPercentage = _activeChartControl.ChartCanvas.VirtualOffset.Y / _activeChartControl.ChartCanvas.VirtualSize.Height;

            //Replace the active chart control with the temp chart control.
            _activeChartControl = tempChartControl;
            // From here on, _activeChartControl is the copy. The vertical offset handed over in
            // printOptions is a fraction of the virtual height: an offset of 250 in a height of
            // 1000 gives 0.25. OnComplete and OnError must exit the printing mode entered here.
            _activeChartControl.ChartCanvas.EnterPrintingMode(printOptions);
            // The chart number again uses ChartIndex + 1 so the title is 1-based.
            printOptions.DocumentTitle = string.Format("Subject: {0}, Chart: {1} \"{2}\"; Id: {3}", chartInfoSnapshotElement.SubjectID, chartInfoSnapshotElement.ChartIndex + 1, chartInfoSnapshotElement.ChartName, chartInfoSnapshotElement.ChartUniqueID);

            //Now we need to generate the snapshot elements ... Chart Metadata, Question Banner List, Footer with page number
            List<ISnapshotElement> elements = new List<ISnapshotElement>();

            //For chart info and runtime annotations
            if (printOptions.ChartPrintType == ChartPrintType.WholeChart)
            {
                // The optional sections are added only for whole-chart prints, in this order:
                // chart information, channel information, then questions. A current-view print has
                // no sections.
                if ((bool)config.GetValue("printing.charts.print-chart-information"))
                    elements.Add(chartInfoSnapshotElement);

                if ((bool)config.GetValue("printing.charts.print-channel-information"))
                {
                    //Add to chart control elements that show the information, one for each channel.

                    ChannelsInfoSnapshotElement chInfoSnapshotElement = GenerateChannelsInformationSection(_activeChartControl, config);
                    elements.Add(chInfoSnapshotElement);
                }

                if ((bool)config.GetValue("printing.charts.print-runtime-questions"))
                {
                    ChartQuestionListSnapshotElement chartQuestionsSnapshotElement = GenerateChartQuestionListSnapshotElement(_activeChartControl, config);
                    // Margins are left, top, right, bottom in WPF Thickness order.
                    chartQuestionsSnapshotElement.Margin = new Thickness(5, 3, 10, 5);
                    elements.Add(chartQuestionsSnapshotElement);
                }
            }

            // Continuous printing turns page numbers off, whatever the print-page-numbers setting
            // read earlier says.
            if (printOptions.IsContinuous)
            {
                printOptions.PrintPageNumbers = false;
            }

            ChartPaginator paginator = null;

            // The paginator draws from the copy's canvas in printing mode, with the sections in
            // the order they were added.
            paginator = new ChartPaginator(_activeChartControl.ChartCanvas, elements.ToArray(), printOptions);
            // UseInfinitePages is set before PageCount is read, so the total page count stored in
            // the options is read with this flag already in place.
            bool useLongFormat = (bool)config.GetValue("printing.charts.use-continuous-infinite-page");
            paginator.UseInfinitePages = useLongFormat;

            printOptions.TotalNumberOfPages = paginator.PageCount;

            //Recalculate Print Scale
            double conversionFactor = 96 / (_activeChartControl.ZoomLevel * _activeChartControl.Frequency);
            // The scale text is 96 divided by zoom × frequency. Zoom 0.5 at 30 Hz gives 96 / 15 =
            // 6.4, shown as "6.4 s/in (0.500)". At 1 or below the inverse is shown instead: zoom 4
            // at 60 Hz gives 0.4, so "2.5 in/s (4.000)".
            double inchesPerSecond = 1 / (conversionFactor);
            string parsedValue = "";
            if (conversionFactor > 1)
                parsedValue = conversionFactor.ToString("0.0") + " s/in (" + _activeChartControl.ZoomLevel.ToString("0.000") + ")";
            else
                parsedValue = inchesPerSecond.ToString("0.0") + " in/s (" + _activeChartControl.ZoomLevel.ToString("0.000") + ")";

            // chartInfoSnapshotElement is the same object placed in elements, so this replaces the
            // scale text set in CreateChartMetadataElement with the copy's zoom-based value.
            chartInfoSnapshotElement.PrintChartScale = parsedValue;

            return paginator;
        }

        public override void OnCancel()
        {
            // Only the base behaviour runs; the chart is left as it is.
            base.OnCancel();
        }

        public override void OnComplete()
        {
            // Runs after a print finishes. It takes the copy out of printing mode and then
            // reapplies each saved visibility by index to the chart held in _activeChartControl.
            _activeChartControl.ChartCanvas.ExitPrintingMode();

            //restore channel contol visibility
            for (int i = 0; i < _originalChannelVisibility.Length; i++)
            {
                if (_activeChartControl.Channels[i] is ChartController.IViewElement<ChannelCanvas, Channel> chEl)
                {
                    chEl.Visual.Visibility = _originalChannelVisibility[i];
                }
            }
        }

        public override void OnError(Exception reason)
        {
            // Same steps as OnComplete, so printing mode is exited and visibilities reapplied
            // whether the print succeeds or fails.
            _activeChartControl.ChartCanvas.ExitPrintingMode();

            //restore channel contol visibility
            for (int i = 0; i < _originalChannelVisibility.Length; i++)
            {
                if (_activeChartControl.Channels[i] is ChartController.IViewElement<ChannelCanvas, Channel> chEl)
                {
                    chEl.Visual.Visibility = _originalChannelVisibility[i];
                }
            }
        }

        /// <summary>
        /// Relevant and SacrificeRelevant questions are always listed. Other types are listed only
        /// when the mode setting equals "all" (case-insensitive). Each listed question is added
        /// with the chart's frequency and the details flag.
        /// </summary>
        private static ChartQuestionListSnapshotElement GenerateChartQuestionListSnapshotElement(ChartControl chartControl, IReadOnlyConfig activeConfig)
        {
            ChartQuestionListSnapshotElement chartQuestionsSnapshotElement = new ChartQuestionListSnapshotElement();
            chartQuestionsSnapshotElement.SetStimulusPresentationMode(chartControl.Model.StimulusPresentationMode.Mode);

            bool detailedQuestions = (bool)activeConfig.GetValue("printing.charts.print-runtime-questions-details");
            bool printCQuestions = string.Compare((string)activeConfig.GetValue("printing.charts.print-runtime-questions-mode"), "all", true) == 0;

            for (int i = 0; i < chartControl.Questions.Count; i++)
            {
                // Questions that aren't of the view-element type are skipped.
                if (chartControl.Questions[i] is ChartController.IViewElement<QuestionVisual, Question> qEl)
                {
                    var quVisual = qEl.Visual;
                    if (qEl.Model.Type == QuestionType.Relevant || qEl.Model.Type == QuestionType.SacrificeRelevant)
                    {
                        chartQuestionsSnapshotElement.AddQuestionItme(quVisual, chartControl.Frequency, detailedQuestions);
                    }
                    else if (printCQuestions)
                    {
                        chartQuestionsSnapshotElement.AddQuestionItme(quVisual, chartControl.Frequency, detailedQuestions);
                    }
                }
            }

            return chartQuestionsSnapshotElement;
        }

        /// <summary>
        /// Adds one item per channel, keyed by its moniker and its parsed signal descriptor. The
        /// detail lines below are added only when the details setting is true.
        /// </summary>
        private static ChannelsInfoSnapshotElement GenerateChannelsInformationSection(ChartControl chartControl, IConfig activeConfig)
        {
            ChannelsInfoSnapshotElement channelInfoSnapshotElement = new ChannelsInfoSnapshotElement();
            bool channelDetails = (bool)activeConfig.GetValue("printing.charts.print-channel-information-details");

            for (int i = 0; i < chartControl.Channels.Count; i++)
            {
                var cc = chartControl.Channels[i];
                // This uses an 'as' cast with no null check, so it expects every channel to be of
                // this view-element type.
                var channelModel = (chartControl.Channels[i] as ChartController.IViewElement<ChannelCanvas, Channel>).Model;
                SignalDescriptor signal = SignalDescriptor.FromString(cc.SignalDescriptor);

                ChannelsInfoSnapshotElement.ChannelItem chSnapshot = channelInfoSnapshotElement.AddChannel(cc.Moniker, signal);
                if (channelDetails)
                {
                    // A Highpass flag produces a "filtered" line and its absence a "raw" line, so
                    // exactly one of the two is always written.
                    if (channelModel.FilterMask.HasFlag(DataFilterType.Highpass))
                    {
                        chSnapshot.AddLineItem("* " + I18n.tr("cpsproi18n_chartprint__data_was_filtered"));
                    }
                    else
                    {
                        chSnapshot.AddLineItem("* " + I18n.tr("cpsproi18n_chartprint__data_is_raw"));
                    }

                    if (channelModel.FilterMask.HasFlag(DataFilterType.Detrend))
                    {
                        chSnapshot.AddLineItem("* " + I18n.tr("cpsproi18n_chartprint__data_was_detrended"));
                    }

                    // At most one "edited" line is written: the loop stops at the first enabled
                    // edit, and with no enabled edits nothing is added.
                    if (channelModel.FilterMask.HasFlag(DataFilterType.Edits))
                    {
                        for (int m = 0; m < channelModel.EditsCount; m++)
                        {
                            if (channelModel.GetEdit(m).Enabled)
                            {
                                chSnapshot.AddLineItem("* " + I18n.tr("cpsproi18n_chartprint__data_was_edited"));
                                break;
                            }
                        }
                    }

                    // For pneumatic cardiovascular channels, samples are taken at index frequency
                    // × 5 and at Data.Count minus that, so at 30 Hz these are 150 and Count − 150.
                    // Values are multiplied by 0.01 and shown as mmHg; a minimum below 0 or a
                    // maximum above 200 is shown as " -- ".
                    if (signal.Type == SignalDescriptor.DescriptorType.Cardiovascular && signal.Method == SignalDescriptor.DescriptorMethod.Pneumatic)
                    {
                        int avgOver = (int)(channelModel.Frequency * 5);
                        double start_val = channelModel.RawData[avgOver] * 0.01;
                        double end_val = channelModel.RawData[channelModel.Data.Count - avgOver] * 0.01;
                        chSnapshot.AddLineItem(I18n.tr("cpsproi18n_chartprint__cuff_pressure"), I18n.tr("cpsproi18n_chartprint__label_beginning"), start_val.ToString("0") + " mmHg", I18n.tr("cpsproi18n_chartprint__label_end"), end_val.ToString("0") + " mmHg");

                        double min = channelModel.RawData.Min * 0.01;
                        double max = channelModel.RawData.Max * 0.01;
                        chSnapshot.AddLineItem(I18n.tr("cpsproi18n_chartprint__cuff_pressure"), "        " + I18n.tr("cpsproi18n_chartprint__label_min"), ((min < 0) ? " -- " : min.ToString("0")) + " mmHg", I18n.tr(""), ((max > 200) ? " -- " : max.ToString("0")) + " mmHg");
                    }
                    else if (signal.Type == SignalDescriptor.DescriptorType.Electrodermal)
                    {
                        // Electrodermal channels use the same two sample positions as the cuff
                        // pressure branch, plus the raw minimum and maximum.
                        int avgOver = (int)(channelModel.Frequency * 5);

                        double start_val = channelModel.RawData[avgOver] * 1;
                        double end_val = channelModel.RawData[channelModel.Data.Count - avgOver] * 1;

                        double min = channelModel.RawData.Min * 1;
                        double max = channelModel.RawData.Max * 1;

                        double gain = 1;
                        double offset = 0;
                        // Gain and offset apply only to charts older than version 6.0; newer
                        // charts keep gain 1 and offset 0. For example, raw 2000 with gain 0.01
                        // and offset 5 gives 25.
                        if (channelModel.Chart.Version < 6.0M)
                        {
                            gain = channelModel.Gain;
                            offset = channelModel.Offset;
                        }
                        start_val = (start_val * gain) + offset;
                        end_val = (end_val * gain) + offset;

                        min = (min * gain) + offset;
                        max = (max * gain) + offset;

                        // Resistance values are negated before formatting and checked against 1000
                        // kΩ. Negating reverses their order, which is why max appears in the min
                        // slot and min in the other. Conductance is checked against 50 μS, and any
                        // other method adds no lines.
                        if (signal.Method == SignalDescriptor.DescriptorMethod.Resistance)
                        {
                            chSnapshot.AddLineItem(I18n.tr("cpsproi18n_chartprint__resistance"), I18n.tr("cpsproi18n_chartprint__label_beginning"), FormatEDAValue(-1 * start_val, 1000) + " kΩ", I18n.tr("cpsproi18n_chartprint__label_end"), FormatEDAValue(-1 * end_val, 1000) + " kΩ");
                            chSnapshot.AddLineItem(I18n.tr("cpsproi18n_chartprint__resistance"), "        " + I18n.tr("cpsproi18n_chartprint__label_min"), FormatEDAValue(-1 * max, 1000) + " kΩ", I18n.tr(""), FormatEDAValue(-1 * min, 1000) + " kΩ");
                        }
                        else if (signal.Method == SignalDescriptor.DescriptorMethod.Conductance)
                        {
                            chSnapshot.AddLineItem(I18n.tr("cpsproi18n_chartprint__conductance"), I18n.tr("cpsproi18n_chartprint__label_beginning"), FormatEDAValue(start_val, 50) + " μS", I18n.tr("cpsproi18n_chartprint__label_end"), FormatEDAValue(end_val, 50) + " μS");
                            chSnapshot.AddLineItem(I18n.tr("cpsproi18n_chartprint__conductance"), "        " + I18n.tr("cpsproi18n_chartprint__label_min"), FormatEDAValue(min, 50) + " μS", I18n.tr(""), FormatEDAValue(max, 50) + " μS");
                        }
                    }
                }
            }

            channelInfoSnapshotElement.Margin = new Thickness(5, 5, 10, 5);

            return channelInfoSnapshotElement;
        }

        /// <summary>
        /// Returns " -- " for values outside 0 to max inclusive, otherwise two decimals: (1200,
        /// 1000) gives " -- " and (12.3456, 50) gives "12.35".
        /// </summary>
        private static string FormatEDAValue(double value, double max)
        {
            if (value > max)
                return " -- ";
            if (value < 0)
                return " -- ";
            return value.ToString("0.00");
        }

        /// <summary>
        /// Builds the base print options from config, matching every string case-insensitively.
        /// Values that match no keyword fall back to defaults: question bar behind the grid unless
        /// "top", shading Medium, and grid style Dashed.
        /// </summary>
        private static ChartPrintOptions GetChartPrintOptionsFromSettings(IConfig activeConfig)
        {
            ChartPrintOptions printOptions = new ChartPrintOptions();

            printOptions.IsContinuous = activeConfig.GetBoolean("printing.charts.continuous-printing");
            printOptions.IsBlackAndWhite = activeConfig.GetBoolean("printing.charts.monochrome");

            if (string.Compare((string)activeConfig.GetValue("printing.charts.question-bar.mode"), "top", true) == 0)
                printOptions.QuestionBarMode = QuestionBarMode.InFrontOfGrid;
            else
                printOptions.QuestionBarMode = QuestionBarMode.BehindGid;

            var qShade = (string)activeConfig.GetValue("printing.charts.question-bar.shading");
            if (string.Compare(qShade, "none", true) == 0)
                printOptions.QuestionShading = QuestionShading.None;
            else if (string.Compare(qShade, "dark", true) == 0)
                printOptions.QuestionShading = QuestionShading.Dark;
            else if (string.Compare(qShade, "light", true) == 0)
                printOptions.QuestionShading = QuestionShading.Light;
            else
                printOptions.QuestionShading = QuestionShading.Medium;

            System.Windows.Media.Color gridColor = Colors.Black;
            // Any failure to convert the grid colour string is ignored, and the colour stays
            // black.
            try
            {
                gridColor = (Color)ColorConverter.ConvertFromString((string)activeConfig.GetValue("printing.charts.grid.color"));
            }
            catch
            {
            }
            printOptions.GridColor = gridColor;

            var grStyle = (string)activeConfig.GetValue("printing.charts.grid.style");
            if (string.Compare(grStyle, "none", true) == 0)
                printOptions.GridStyle = GridStyle.None;
            else if (string.Compare(grStyle, "dotted", true) == 0)
                printOptions.GridStyle = GridStyle.Dotted;
            else if (string.Compare(grStyle, "solid", true) == 0)
                printOptions.GridStyle = GridStyle.Solid;
            else
                printOptions.GridStyle = GridStyle.Dashed;

            printOptions.PrintWatermark = activeConfig.GetBoolean("printing.charts.print-watermark");
            printOptions.EnableDebugInfo = activeConfig.GetBoolean("printing.charts.enable-debug-info");

            printOptions.PrintPageNumbers = activeConfig.GetBoolean("printing.charts.print-page-numbers");

            return printOptions;
        }

        /// <summary>
        /// Subject fields are filled only when subjectProvider isn't null. Each field needs both
        /// print-bio and its own flag. The non-short-circuit &amp; still reads every key even when
        /// print-bio is false. Fields that are switched off are set to null.
        /// </summary>
        private static ChartMetadataSnapshotElement CreateChartMetadataElement(Chart chartModel, SubjectProvider subjectProvider, ChartCanvas chartView, IConfig activeConfig)
        {
            ChartMetadataSnapshotElement chartInfoSnapshotElement = new ChartMetadataSnapshotElement();
            if (subjectProvider != null)
            {
                bool printFullinformation = (bool)activeConfig.GetValue("printing.charts.print-bio");

                bool printName = printFullinformation & (bool)activeConfig.GetValue("printing.charts.print-subject-name");
                bool printDOB = printFullinformation & (bool)activeConfig.GetValue("printing.charts.print-subject-dob");
                bool printSSN = printFullinformation & (bool)activeConfig.GetValue("printing.charts.print-subject-ssn");
                bool printAddress = printFullinformation & (bool)activeConfig.GetValue("printing.charts.print-subject-address");
                bool printContactInfo = printFullinformation & (bool)activeConfig.GetValue("printing.charts.print-subject-contactinfo");
                bool printOther = printFullinformation & (bool)activeConfig.GetValue("printing.charts.print-subject-other");

                chartInfoSnapshotElement.SubjectID = subjectProvider.ID;
                chartInfoSnapshotElement.SubjectName = (printName) ? subjectProvider.FullName : null;
                chartInfoSnapshotElement.SubjectDOB = (printDOB) ? subjectProvider.DateOfBirth : null;
                chartInfoSnapshotElement.SubjectPhonenumber = (printContactInfo) ? subjectProvider.FirstPhoneNumber : null;
                chartInfoSnapshotElement.SubjectEmail = (printContactInfo) ? subjectProvider.FirstEmail : null;
                chartInfoSnapshotElement.SubjectSSN = (printSSN) ? subjectProvider.SSN : null;
                chartInfoSnapshotElement.SubjectMarritalStatus = (printOther) ? subjectProvider.MaritalStatus : null;
                chartInfoSnapshotElement.SubjectSex = (printOther) ? subjectProvider.Sex : null;
                if (printAddress && subjectProvider.FirstAddress != null)
                {
                    chartInfoSnapshotElement.SubjectAddressLine1 = subjectProvider.FirstAddress.Street;
                    chartInfoSnapshotElement.SubjectAddressLine2 = null;
                    if (!string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.City) && !string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.State))
                    {
                        chartInfoSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.City + ", " + subjectProvider.FirstAddress.State + " " + subjectProvider.FirstAddress.Zip;
                    }
                    else
                    {
                        if (string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.City))
                        {
                            chartInfoSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.State + " " + subjectProvider.FirstAddress.Zip;
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.Zip))
                                chartInfoSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.City + ", " + subjectProvider.FirstAddress.Zip;
                            else
                                chartInfoSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.City;
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(subjectProvider.FirstAddress.Country))
                    {
                        if (string.IsNullOrWhiteSpace(chartInfoSnapshotElement.SubjectAddressLine3))
                            chartInfoSnapshotElement.SubjectAddressLine3 = subjectProvider.FirstAddress.Country;
                        else
                            chartInfoSnapshotElement.SubjectAddressLine3 = chartInfoSnapshotElement.SubjectAddressLine3 + ", " + subjectProvider.FirstAddress.Country;
                    }
                }
            }

            if (chartModel != null)
            {
                chartInfoSnapshotElement.RecordingStartDate = chartModel.ExamStart;
                chartInfoSnapshotElement.RecordingEndDate = chartModel.ExamEnd;
                chartInfoSnapshotElement.RecordingExaminer = chartModel.ExaminerName;
                chartInfoSnapshotElement.RecordingInstrument = chartModel.Vendor;
                // Vendor and instrument are joined with a space only when vendor isn't blank;
                // otherwise the instrument text is appended to whatever vendor value is there.
                if (!string.IsNullOrWhiteSpace(chartInfoSnapshotElement.RecordingInstrument))
                    chartInfoSnapshotElement.RecordingInstrument += " " + chartModel.Instrument.ToString();
                else
                    chartInfoSnapshotElement.RecordingInstrument += chartModel.Instrument.ToString();

                // Takes the text after "created-with=" in the first metadata entry that starts
                // with it. With no such entry, it uses the localized "unavailable" text wrapped in
                // "-- " and " --".
                chartInfoSnapshotElement.RecordingSoftware = chartModel.Metadata.FirstOrDefault(m => m.StartsWith("created-with="))?.Substring("created-with=".Length) ?? "-- " + I18n.tr("cpsproi18n_chartelement_chart_info_unavailable") + " --";

                chartInfoSnapshotElement.RecordedChartVersion = chartModel.Version;
                chartInfoSnapshotElement.ChartIndex = chartModel.Index;
                chartInfoSnapshotElement.ChartName = chartModel.Label;
                chartInfoSnapshotElement.ChartUniqueID = chartModel.ChartId;
                chartInfoSnapshotElement.EditsApplied = chartModel.CheckEditsApplied();

                chartInfoSnapshotElement.StimulusPresentationMode = I18n.tr("cpsproi18n_chartelement_chart_stimulus_presentation_" + chartModel.StimulusPresentationMode.Mode);
            }

            string examinerName = string.Empty;
            try
            {
                // The printing examiner comes from the global active config, and any exception is
                // ignored. A null value prints as "--", while an empty string stays empty.
                examinerName = (string)ActiveConfigProvider.Instance.GetValue("account.examiner-name");
            }
            catch
            {
            }
            chartInfoSnapshotElement.PrintingExaminer = examinerName ?? "--";

            chartInfoSnapshotElement.SoftwareVersion = "CPS Fusion " + typeof(App).Assembly.GetName().Version?.ToString();
            // The frequency is printed with "Hz" appended directly, with no space.
            chartInfoSnapshotElement.PrintChartFrequency = chartView.Frequency.ToString() + "Hz";

            // Same scale formula as in OnPrint, but using the on-screen canvas's ScaleX; OnPrint
            // later overwrites this text.
            double conversionFactor = 96 / (chartView.ScaleX * chartView.Frequency);
            double inchesPerSecond = 1 / (conversionFactor);

            string parsedScale = "";
            if (conversionFactor > 1)
                parsedScale = conversionFactor.ToString("0.0") + " s/in (" + chartView.ScaleX.ToString("0.000") + ")";
            else
                parsedScale = inchesPerSecond.ToString("0.0") + " in/s (" + chartView.ScaleX.ToString("0.000") + ")";

            chartInfoSnapshotElement.PrintChartScale = parsedScale;
            return chartInfoSnapshotElement;
        }

        #region User Controls

        private void rbCurrentChart_ToggleChecked(object sender, RoutedEventArgs e)
        {
            // The scale options panel is visible only while the radio button is checked; otherwise
            // it is collapsed and takes no space.
            pnlScaleOptions.Visibility = (((RadioButton)e.OriginalSource).IsChecked.Value ? Visibility.Visible : Visibility.Collapsed);
        }

        #endregion
    }
}
