/*
 * Defines the chart commands, each acting on whichever element Global.FocusedElement holds when it
 * runs. Pan, zoom, reset, gridline and display toggles work through IViewChart or ChartControl and
 * do nothing when focus is elsewhere. Move, Interpolate and Ignore turn the chart's current
 * selection into a time range or question index and add an edit to a channel model, removing that
 * edit again if adding it throws; Clip toggles clipping unless the selected channel is filtered.
 * The remaining commands open the polygraph signals view, the replay view or the pREVIEW program
 * for the focused chart.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.VisualStyles;
using CPSProUI.ChartController;
using CPSProUI.ChartController.Wpf;
using CPSProUI.i18n;
using NLog.Targets;
using Prinonia.Polygraph;
using TextBox = System.Windows.Controls.TextBox;
using WpfChart;

namespace CPSProUI.Commands.Charts
{
    public class Chart
    {
        /// <summary>
        /// Enabled when ZoomIn or ZoomOut can execute; its own action is empty.
        /// </summary>
        public static Command Root = new Command(
            parameter => { },
            parameter => ZoomIn.CanExecute(parameter) || ZoomOut.CanExecute(parameter));

        public static Command PolygraphSignals = new Command(parameter => NavigationManager.ShowPolygraphSignalsChart(), parameter => true);

        public static Command PanPreviousQuestion = new Command(parameter =>
        {
            // Only a ChartControl in focus is panned; any other IViewChart, or no chart at all,
            // leaves the command doing nothing.
            var chartView = Global.FocusedElement as IViewChart;
            if (chartView is ChartControl chartControl)
            {
                var panLength = 100.0;
                if (chartControl.Model != null)
                {
                    var examEnd = chartControl.Model.ExamEnd;
                    var examStart = chartControl.Model.ExamStart;
                    if (chartControl.Model.ExamEnd > chartControl.Model.ExamStart)
                    {
                        // Pans by 30% of the exam length in seconds, otherwise by the default of
                        // 100 when there is no model or ExamEnd is not after ExamStart; a
                        // 10-minute exam gives 600 × 0.3 = 180, passed to Pan as a positive value.
                        panLength = (chartControl.Model.ExamEnd - chartControl.Model.ExamStart).TotalSeconds*.3;
                    }
                }


                // Math.Round rounds halves to even before the int cast, so a 135-second exam gives
                // 40.5, which becomes 40.
                chartControl.Pan((int)Math.Round(panLength));
            }

        }, parameter => true);

        public static Command PanNextQuestion = new Command(parameter =>
        {
            var chartView = Global.FocusedElement as IViewChart;
            if (chartView is ChartControl chartControl)
            {
                var panLength = -100.0;
                if (chartControl.Model != null)
                {
                    var examEnd = chartControl.Model.ExamEnd;
                    var examStart = chartControl.Model.ExamStart;
                    if (chartControl.Model.ExamEnd > chartControl.Model.ExamStart)
                    {
                        // The same 30% length with its sign flipped, so a 600-second exam pans by
                        // -180 and the default is -100.
                        panLength = (chartControl.Model.ExamEnd - chartControl.Model.ExamStart).TotalSeconds*0.3* -1;
                    }
                }

                chartControl.Pan((int) Math.Round(panLength));
            }
        }, parameter => true);

        public static Command ZoomIn = new Command(parameter =>
        {
            // ZoomIn and ZoomOut accept any IViewChart, not only a ChartControl.
            var chartView = Global.FocusedElement as IViewChart;
            if (chartView != null)
                chartView.ZoomIn();
        }, parameter => true);

        public static Command ZoomOut = new Command(parameter =>
        {
            var chartView = Global.FocusedElement as IViewChart;
            if (chartView != null)
                chartView.ZoomOut();
        }, parameter => true);

        public static Command ResetAllToDefault = new Command(parameter =>
        {
            var chartView = Global.FocusedElement as IViewChart;
            if (chartView != null)
            {
                // Resets the zoom first, then every channel's gain and offset.
                chartView.ZoomReset();
                chartView.ResetAllChannelsGainsAndOffsets();
            }
        }, parameter => true);

        public static Command ToggleGridlines = new Command(parameter =>
        {
            var chartView = Global.FocusedElement as IViewChart;
            if (chartView != null)
            {
                chartView.IsGridVisible = !chartView.IsGridVisible;
            }
        }, parameter => true);

        /// <summary>
        /// When focus is not a ChartControl, the null-conditional operator passes a null model to
        /// ShowReplayChart.
        /// </summary>
        public static Command ReplayChart = new Command(parameter => NavigationManager.ShowReplayChart((Global.FocusedElement as ChartControl)?.Model), parameter => true);

        public static Command Move = new Command(parameter =>
        {
            var chartView = Global.FocusedElement as ChartControl;
            if (chartView == null)
                return;

            // Converts the selection bounds to milliseconds by dividing by Frequency and
            // multiplying by 1000, e.g. 512 / 256 × 1000 = 2000; the int cast drops any fraction.
            int start = (int)((chartView.Selection.Start / chartView.Frequency) * 1000);
            int end = (int)((chartView.Selection.End / chartView.Frequency) * 1000);


            var model = chartView.Selection.Channel as IViewElement<ChannelCanvas, CPSCore.CPS.Channel>;
            if (model == null)
                return;

            var moveEdit = CPSCore.CPS.Edit.CreateMoveEdit(start, end);
            try
            {
                // If AddEdit throws, the catch removes the edit again so the channel does not keep
                // it, and a generic error dialog is shown instead of the exception.
                model.Model.AddEdit(moveEdit);
            }
            catch (Exception ex)
            {
                if (moveEdit != null)
                    model.Model.RemoveEdit(moveEdit);

                NavigationManager.ShowError(I18n.tr(""), I18n.tr("cpsproi18n_general_error_dialog_title"));
            }

        }, CommandBroadcaster.FocusedElementIsChart |
            CommandBroadcaster.ActiveChartHasNonEmptySelection |
            CommandBroadcaster.ActiveSubjectIsNotFnCheck);

        public static Command Clip = new Command(parameter =>
        {
            var chartView = Global.FocusedElement as ChartControl;
            if (chartView == null)
                return;

            // The filter check runs only when a selection with a channel exists; without one,
            // clipping is toggled straight away.
            if (chartView.Selection != null && chartView.Selection.Channel != null)
            {
                var model = (IViewElement<ChannelCanvas, CPSCore.CPS.Channel>)chartView.Selection.Channel;
                // Clipping is refused while Detrend or Highpass is set in the channel's
                // FilterMask; each test masks out one flag, so other flags set alongside do not
                // matter.
                if(((model.Model.FilterMask & CPSCore.CPS.DataFilterType.Detrend) == CPSCore.CPS.DataFilterType.Detrend) ||
                    ((model.Model.FilterMask & CPSCore.CPS.DataFilterType.Highpass) == CPSCore.CPS.DataFilterType.Highpass))
                {
                    NavigationManager.ShowError(I18n.tr(""), string.Empty);

                    return;
                }
            }

            // A toggle: running Clip again turns clipping back off.
            chartView.EnableClipping = !chartView.EnableClipping;        

        }, CommandBroadcaster.FocusedElementIsChart | 
            CommandBroadcaster.ActiveChartHasSelectedChannel | 
            CommandBroadcaster.ActiveSubjectIsNotFnCheck);

        public static Command Interpolate = new Command(parameter =>
        {
            var chartView = Global.FocusedElement as ChartControl;
            if (chartView == null)
                return;

            // Returns when nothing is selected, before Selection is read for the range.
            if (chartView.Selection == null)
                return;

            // Same millisecond conversion as Move: the selection bound divided by Frequency, times
            // 1000.
            int start = (int)((chartView.Selection.Start / chartView.Frequency) * 1000);
            int end = (int)((chartView.Selection.End / chartView.Frequency) * 1000);


            var model = chartView.Selection.Channel as IViewElement<ChannelCanvas, CPSCore.CPS.Channel>;
            if (model == null)
                return;

            var interpolateEdit = CPSCore.CPS.Edit.CreateInterpolateEdit(start, end);
            try
            {
                // On failure the interpolate edit is removed again and a generic error dialog is
                // shown.
                model.Model.AddEdit(interpolateEdit);
            }
            catch (Exception ex)
            {
                if (interpolateEdit != null)
                    model.Model.RemoveEdit(interpolateEdit);

                NavigationManager.ShowError(I18n.tr(""), I18n.tr("cpsproi18n_general_error_dialog_title"));
            }
        }, CommandBroadcaster.FocusedElementIsChart|
            CommandBroadcaster.ActiveChartHasNonEmptySelection|
            CommandBroadcaster.ActiveSubjectIsNotFnCheck);

        public static Command Ignore = new Command(parameter =>
        {
            ChartControl chartView = Global.FocusedElement as ChartControl;
            if (chartView == null)
                return;

            // The option chosen in IgnoreEditOptions decides which ignore edit is created; all
            // work happens in the accept handler.
            var ignoreEditOptions = new IgnoreEditOptions();
            NavigationManager.ShowModalDialog(ignoreEditOptions, new ModalDialogDelegate(
                new RoutedEventHandler((sender, e) =>
                {
                    // Selection is read when the user accepts, not when the dialog opens; Start ×
                    // 1000 / Frequency gives milliseconds, e.g. 512 × 1000 / 256 = 2000 ms, two
                    // seconds into the chart.
                    var selStart = TimeSpan.FromMilliseconds(chartView.Selection.Start * 1000 / chartView.Frequency);
                    var selEnd = TimeSpan.FromMilliseconds(chartView.Selection.End * 1000 / chartView.Frequency);

                    var model = chartView.Selection.Channel as IViewElement<ChannelCanvas, CPSCore.CPS.Channel>;
                    if (model == null)
                        return;

                    switch (ignoreEditOptions.Ignore)
                    {
                        case IgnoreEditType.Segment:
                            // The question index comes from the selection start alone, and the
                            // segment edit goes onto the selected channel only.
                            int qi = model.Model.Chart.GetQuestionIndexFromOffset(selStart);
                            
                            var ignoreSegmentEdit = CPSCore.CPS.Edit.CreateIgnoreSegmentEdit(qi);
                            try
                            {
                                model.Model.AddEdit(ignoreSegmentEdit);
                            }
                            catch (Exception ex)
                            {
                                Log.LogError("Error applying ignore segment edit.", ex);
                                NavigationManager.ShowError(I18n.tr(""), I18n.tr("cpsproi18n_general_error_dialog_title"));
                                model.Model.RemoveEdit(ignoreSegmentEdit);
                            }
                            break;
                        case IgnoreEditType.Question:
                            int qindex = model.Model.Chart.GetQuestionIndexFromOffset(selStart);
                            // A separate ignore-question edit is created for every channel of the
                            // chart, so the question is ignored on all of them; a failure on one
                            // channel is logged, shown and removed for that channel, and the loop
                            // continues with the rest.
                            foreach (var channel in model.Model.Chart.GetChannelsEnumerable())
                            {
                                var ignoreQuestionEdit = CPSCore.CPS.Edit.CreateIgnoreQuestionEdit(qindex);
                                try
                                {
                                    channel.AddEdit(ignoreQuestionEdit);
                                }
                                catch (Exception ex)
                                {
                                    Log.LogError("Error applying ignore question edit.", ex);
                                    NavigationManager.ShowError(I18n.tr(""), I18n.tr("cpsproi18n_general_error_dialog_title"));
                                    channel.RemoveEdit(ignoreQuestionEdit);
                                }
                            }

                            break;
                        case IgnoreEditType.Channel:
                            // The edit stores the selected channel's position within its chart,
                            // found with GetChannelIndex.
                            var ignoreChannelEdit = CPSCore.CPS.Edit.CreateIgnoreChannelEdit(model.Model.Chart.GetChannelIndex(model.Model));
                            try
                            {
                                model.Model.AddEdit(ignoreChannelEdit);
                            }
                            catch (Exception ex)
                            {
                                Log.LogError("Error applying ignore channel edit.", ex);
                                NavigationManager.ShowError(I18n.tr(""), I18n.tr("cpsproi18n_general_error_dialog_title"));
                                model.Model.RemoveEdit(ignoreChannelEdit);
                            }
                            break;
                        // Any other option value adds no edit.
                        default:
                            return;
                    }
                }), new RoutedEventHandler((sender, e) =>
                {
                })
            ));
        },
            CommandBroadcaster.FocusedElementIsChart |
            CommandBroadcaster.ActiveChartHasNonEmptySelection |
            CommandBroadcaster.ActiveSubjectIsNotFnCheck);

        public static Command ShowMeasurements = new Command(parameter =>
            {
                ChartControl chartControl = Global.FocusedElement as ChartControl;
                if ((chartControl != null))
                {
                    // Toggles the score windows on the focused chart; a second run hides them
                    // again.
                    chartControl.ShowScoreWindows = !(chartControl.ShowScoreWindows);
                }

            },
            CommandBroadcaster.FocusedElementIsChart |
            CommandBroadcaster.ActiveChartHasSelectedChannel |
            CommandBroadcaster.ActiveSubjectIsNotFnCheck);

        public static Command LaunchPREVIEW = new Command(parameter =>
            {
                ChartControl chartControl = Global.FocusedElement as ChartControl;
                if (chartControl != null)
                {
                    // The focused chart's model is passed to pREVIEW only when ExeExists returns
                    // true; otherwise the command does nothing and shows no message.
                    if (pREVIEW.ExeExists())
                    {
                        pREVIEW.Launch(chartControl.Model);
                    }
                }
            },
            CommandBroadcaster.FocusedElementIsChart | CommandBroadcaster.ActiveSubjectIsNotFnCheck);

        public static Command ShowMeasurementsPopup = new Command(parameter =>
            {
                ChartControl chartControl = Global.FocusedElement as ChartControl;
                if (chartControl != null)
                {
                    // Toggles the user measurements display; its flags ask only for a focused
                    // chart, with no selection or subject condition.
                    chartControl.ShowUserMeasurements = !chartControl.ShowUserMeasurements;
                }
            },
            CommandBroadcaster.FocusedElementIsChart);
    }
}
