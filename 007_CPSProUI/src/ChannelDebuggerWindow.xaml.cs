/*
 * Shows a live debug view of one channel's chain of input sources. SetChannelCanvas walks from the
 * channel's data provider back through each PreviousSource, creating one InputSourceTraceProvider
 * and one grid row per source. A shared DispatcherTimer then copies each tracing provider's value
 * into its row and fills the statistics panel from the single primary provider. The primary is
 * chosen with the radio buttons, per-source tracing is switched by the check boxes, and both are
 * matched to providers by their Grid.Row, which equals the provider's index in _tracers.
 */
using CPSProUI.Providers;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Prinonia.Polygraph.Inputs;
using WpfChart;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using IWin32Window = System.Windows.Forms.IWin32Window;
using System.Windows.Threading;

namespace CPSProUI
{
    public partial class ChannelDebuggerWindow : Window
    {
        /// <summary>
        /// Drives every on-screen refresh; it runs only while a primary source is set, and its
        /// interval comes from the refresh-rate combo box.
        /// </summary>
        private DispatcherTimer _tmrUpdateTracedValue;
        private ChannelCanvas _channelCanvas;
        /// <summary>
        /// The provider whose values fill the current, minimum, maximum, range and average boxes;
        /// null when nothing is selected.
        /// </summary>
        private InputSourceTraceProvider _primaryInputSourceTracer = null;

        /// <summary>
        /// One provider per grid row, in row order, so _tracers[i] belongs to the controls in row
        /// i; RemoveAllTracers clears both together to keep this pairing.
        /// </summary>
        private List<InputSourceTraceProvider> _tracers = new List<InputSourceTraceProvider>();
        #region Constructors and Destructors

        public ChannelDebuggerWindow()
        {
            this.InitializeComponent();
            // Tracers are disabled when the window closes, so sources are not left tracing after
            // the window is gone.
            this.Closed += ChannelDebuggerWindow_Closed;

            this.pnlValues.Visibility = Visibility.Collapsed;
            this.txtChannelName.Text = "-- NO CHANNEL SELECTED --";
            this.txtCurrentValue.Text = "--";

            // This constructor overload starts the timer at once; it is stopped at the end of the
            // constructor until a primary source exists.
            _tmrUpdateTracedValue = new DispatcherTimer(TimeSpan.FromMilliseconds(500), DispatcherPriority.Background,
                (a, b) =>
                {
                    foreach (InputSourceTraceProvider tracerInfo in _tracers)
                    {
                        double traceValue = tracerInfo.Value;

                        // A tracer that is off, or whose value is NaN or infinite, shows "--"
                        // instead of a number.
                        if (tracerInfo.IsTracing && !double.IsNaN(traceValue) && !double.IsInfinity(traceValue))
                        {
                            string valueString = string.Format(tracerInfo.ValueFormatString, tracerInfo.Value);
                            tracerInfo.TextBlock.Text = (valueString);

                            // Only the primary provider feeds the statistics panel; the others
                            // update just their own row.
                            if (tracerInfo.IsPrimary)
                            {
                                string minValueString = string.Format(tracerInfo.ValueFormatString, tracerInfo.MinValue);
                                string maxValueString = string.Format(tracerInfo.ValueFormatString, tracerInfo.MaxValue);
                                string rangeValueString = string.Format(tracerInfo.ValueFormatString, tracerInfo.Range);
                                string avgValueString = string.Format(tracerInfo.ValueFormatString, tracerInfo.Average);

                                this.txtCurrentValue.Text = valueString;
                                this.txtMinimumValue.Text = minValueString;
                                this.txtMaximumValue.Text = maxValueString;
                                this.txtRangeValue.Text = rangeValueString;
                                this.txtAverageValue.Text = avgValueString;
                            }
                        }
                        else
                        {
                            tracerInfo.TextBlock.Text = "--";

                            if (tracerInfo.IsPrimary)
                            {
                                this.txtCurrentValue.Text = "--";
                                this.txtMaximumValue.Text = "--";
                                this.txtMinimumValue.Text = "--";
                                this.txtRangeValue.Text = "--";
                                this.txtAverageValue.Text = "--";
                            }
                        }
                    }
                }
                , this.Dispatcher);

            // Keeps the timer idle until SetPrimaryInputSource starts it.
            _tmrUpdateTracedValue.Stop();
        }

        private void ChannelDebuggerWindow_Closed(object sender, EventArgs e)
        {
            _tmrUpdateTracedValue.Stop();
            // Closing also clears the grid and drops the primary, so the window holds no enabled
            // tracers.
            RemoveAllTracers();
        }

        /// <summary>
        /// Clears the filter/Input sources and stops any traces
        /// </summary>
        private void RemoveAllTracers()
        {
            this.stkFilters.Children.Clear();
            this.stkFilters.RowDefinitions.Clear();

            foreach (InputSourceTraceProvider tracer in _tracers)
            {
                // IsPrimary is cleared before disabling, so no provider stays marked primary after
                // the list is emptied.
                tracer.IsPrimary = false;
                tracer.DisableTracer();
            }

            _tracers.Clear();
            _primaryInputSourceTracer = null;
        }

        /// <summary>
        /// Rebuilds the whole source grid for a new channel; passing the current canvas again does
        /// nothing, and passing null shows the placeholder text and hides the values panel.
        /// </summary>
        public void SetChannelCanvas(ChannelCanvas channelCanvas)
        {
            if (_channelCanvas == channelCanvas)
            {
                return;
            }

            _channelCanvas = channelCanvas;
            this.stkFilters.Children.Clear();
            this.RemoveAllTracers();

            if (_channelCanvas == null)
            {
                this.pnlValues.Visibility = Visibility.Collapsed;
                this.txtChannelName.Text = "-- NO CHANNEL SELECTED --";
                this.txtCurrentValue.Text = "--";
            }
            else
            {
                this.pnlValues.Visibility = Visibility.Visible;
                this.txtChannelName.Text = "CHANNEL: " + channelCanvas.ChannelMoniker;
                this.txtCurrentValue.Text = "--";

                // Only a data provider that is an InputSource gets rows; any other provider leaves
                // the grid empty with the values panel visible.
                InputSource inputSource = _channelCanvas.GetDataProvider() as InputSource;
                if (inputSource != null)
                {
                    InputSource source = inputSource;

                    int sourceCount = 0;

                    // Row 0 is the channel's own source and each later row is the PreviousSource
                    // of the one above it, until PreviousSource is null. For example, a chain of
                    // three sources gives rows 0, 1 and 2.
                    while (source != null)
                    {
                        InputSourceTraceProvider tracerInfo = new InputSourceTraceProvider(source);
                        
                        _tracers.Add(tracerInfo);

                        #region Add Row Separator

                        this.stkFilters.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

                        #endregion Add Row Separator

                        #region Create RadioButton

                        RadioButton btnTraceChannel = new RadioButton();
                        btnTraceChannel.Click += btn_Click;
                        btnTraceChannel.Margin = new System.Windows.Thickness(0, 1, 0, 1);
                        // The group name is the channel moniker, so choosing one row's radio
                        // button clears the others.
                        btnTraceChannel.GroupName = _channelCanvas.ChannelMoniker;
                        btnTraceChannel.SetValue(Grid.ColumnProperty, 0);
                        btnTraceChannel.SetValue(Grid.RowProperty, sourceCount);

                        #endregion Create Radio Button

                        #region Create Filter Type TextBlock

                        TextBlock txtFilterType = new TextBlock();
                        txtFilterType.Text = source.ToString();
                        txtFilterType.SetValue(Grid.ColumnProperty, 1);
                        txtFilterType.SetValue(Grid.RowProperty, sourceCount);

                        #endregion Create Filter Type TextBlock

                        #region Create Filter Value TextBlock

                        TextBlock txtFilterValue = new TextBlock();
                        txtFilterValue.Margin = new System.Windows.Thickness(5, 2, 5, 2);
                        txtFilterValue.SetValue(Grid.ColumnProperty, 2);
                        txtFilterValue.SetValue(Grid.RowProperty, sourceCount);
                        txtFilterValue.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Right);
                        tracerInfo.TextBlock = txtFilterValue;

                        #endregion Create Filter Value TextBlock

                        #region CreateDiscreteCheckbox

                        // The check box controls whether this row's provider traces; its Checked
                        // and Unchecked events go to chkBx_Toggled.
                        CheckBox chk = new CheckBox();
                        chk.Style = (Style)FindResource("DiscreteCheckBoxStyle");
                        chk.Checked += chkBx_Toggled;
                        chk.Unchecked += chkBx_Toggled;
                        chk.IsChecked = true;
                        chk.SetValue(Grid.ColumnProperty, 3);
                        chk.SetValue(Grid.RowProperty, sourceCount);

                        #endregion CreateDiscreteCheckbox
                        
                        #region Add NEW elements to parent controls

                        //            1                 2                3                4
                        //        -----------------------------------------------------------
                        // row 0  | btnTraceChannel | txtFilterType | txtFilterValue | CHK  |
                        // row 1  | btnTraceChannel | txtFilterType | txtFilterValue | CHK  |
                        // row 2  | btnTraceChannel | txtFilterType | txtFilterValue | CHK  |
                        //        -----------------------------------------------------------

                        this.stkFilters.Children.Add(btnTraceChannel);
                        this.stkFilters.Children.Add(txtFilterType);
                        this.stkFilters.Children.Add(txtFilterValue);
                        this.stkFilters.Children.Add(chk);

                        #endregion Add NEW elements to parent controls

                        #region Default channel trace source
                        // The channel's own source is the default: its row is checked, its tracer
                        // is enabled and it becomes the primary, which starts the timer.
                        if (source == inputSource)
                        {
                            btnTraceChannel.IsChecked = true;
                            chk.IsChecked = true;
                            tracerInfo.EnableTracer();
                            SetPrimaryInputSource(tracerInfo);
                        }
                        else
                        {
                            // Unchecking raises chkBx_Toggled, which finds this row's provider
                            // through Grid.Row and disables it, so earlier sources start out not
                            // tracing.
                            chk.IsChecked = false;
                            btnTraceChannel.IsChecked = false;
                        }

                        #endregion

                        source = source.PreviousSource;
                        sourceCount++;
                    }
                }
            }
        }

        /// <summary>
        /// Handles both Checked and Unchecked; the check box's Grid.Row is used as the index into
        /// _tracers, and a row past the end of the list is ignored.
        /// </summary>
        private void chkBx_Toggled(object sender, RoutedEventArgs e)
        {
            CheckBox chk = e.OriginalSource as CheckBox;

            if (chk != null)
            {
                int associatedInputSourceIndex = (int)chk.GetValue(Grid.RowProperty);
                InputSourceTraceProvider chkbxSource = _tracers.Count > associatedInputSourceIndex ? _tracers[associatedInputSourceIndex] : null;

                if (chkbxSource != null)
                {
                    if (chk.IsChecked == true)
                    {
                        // Enable the tracing
                        chkbxSource.EnableTracer();
                    }
                    else
                    {
                        chkbxSource.DisableTracer();
                    }
                }
            }
        }

        /// <summary>
        /// Makes the given provider the only primary. A non-null provider starts the timer and
        /// shows its source name; null stops the timer, which also stops refreshing all rows.
        /// </summary>
        private void SetPrimaryInputSource(InputSourceTraceProvider tracerInfo)
        {
            if (_primaryInputSourceTracer != null)
            {
                _primaryInputSourceTracer.IsPrimary = false;
                _primaryInputSourceTracer = null;
                this.txtFilterName.Text = "";
            }

            if (tracerInfo != null)
            {
                _primaryInputSourceTracer = tracerInfo;
                _primaryInputSourceTracer.IsPrimary = true;
                _tmrUpdateTracedValue.Start();
                this.txtFilterName.Text = _primaryInputSourceTracer.Source.ToString();
            }
            else
            {
                _tmrUpdateTracedValue.Stop();
            }
        }

        /// <summary>
        /// A radio button's Grid.Row selects the provider with the same index in _tracers; an index
        /// past the end passes null and stops the refresh.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            RadioButton btn = e.OriginalSource as RadioButton;
            int associatedSourceIndex = (int)btn.GetValue(Grid.RowProperty);
            InputSourceTraceProvider tracerInfo = _tracers.Count > associatedSourceIndex ? _tracers[associatedSourceIndex] : null;

            SetPrimaryInputSource(tracerInfo);
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler can run during InitializeComponent, before the timer field is assigned
            // in the constructor.
            if (_tmrUpdateTracedValue == null)
            {
                return;
            }

            ComboBox cmbBx = sender as ComboBox;

            // Indices 0 to 4 map to 250, 500, 1000, 2000 and 5000 ms; any other index leaves the
            // interval unchanged.
            if (cmbBx.SelectedIndex == 0)
            {
                _tmrUpdateTracedValue.Interval = TimeSpan.FromMilliseconds(250);
            }
            else if (cmbBx.SelectedIndex == 1)
            {
                _tmrUpdateTracedValue.Interval = TimeSpan.FromMilliseconds(500);
            }
            else if (cmbBx.SelectedIndex == 2)
            {
                _tmrUpdateTracedValue.Interval = TimeSpan.FromMilliseconds(1000);
            }
            else if (cmbBx.SelectedIndex == 3)
            {
                _tmrUpdateTracedValue.Interval = TimeSpan.FromMilliseconds(2000);
            }
            else if (cmbBx.SelectedIndex == 4)
            {
                _tmrUpdateTracedValue.Interval = TimeSpan.FromMilliseconds(5000);
            }
        }

        /// <summary>
        /// Calls ResetValues on every provider, whether or not it is currently tracing.
        /// </summary>
        private void btnResetTracedValues_Click(object sender, RoutedEventArgs e)
        {
            foreach (InputSourceTraceProvider tracerInfo in _tracers)
            {
                tracerInfo.ResetValues();
            }
        }

        #endregion Constructors and Destructors
    }
}
