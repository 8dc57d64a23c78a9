/*
 * Builds the WPF visuals for polygraph charts: score-window shapes, question markers, annotations
 * and channel canvases. It also loads a chart model into a ChartControl by clearing the control
 * and adding the chart's questions, channels and annotations. A static constructor runs once
 * before the class is first used and makes sure the per-channel share settings exist in the
 * current profile's config, saving the profile only when it had to add one. Channel canvases come
 * in two families: the ordinary path binds shares and auto-fit to user settings, while the
 * function-check path fixes the shares and turns auto-centering off. Every channel factory binds
 * selection colour, score-window brush and optimization level to ActiveConfigProvider.Instance, so
 * the canvases follow that provider's values rather than a copy taken at creation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CPSCore.CPS;
using Prinonia.Converters;
using Prinonia.Polygraph.Analysis;
using WpfChart;
using Color=System.Windows.Media.Color;
using Colors=System.Windows.Media.Colors;
using SolidColorBrush=System.Windows.Media.SolidColorBrush;
using FontFamily=System.Windows.Media.FontFamily;
using Prinonia.Core;
using Prinonia.Core.Config;
using Channel = CPSCore.CPS.Channel;

namespace CPSProUI.ChartController.Wpf
{
    /// <summary>
    /// Holds no fields; each factory method builds new brushes, bindings, converters and visuals on
    /// every call. The only thing the returned views share is the config provider their bindings
    /// point at.
    /// </summary>
    internal static class WpfViewFactory
    {
        #region Constructor

        /// <summary>
        /// C# runs this once, before the first static member is used. The channel factories below
        /// bind ChannelCanvas.SharesProperty to share settings, so the defaults are put in place
        /// before any canvas is built.
        /// </summary>
        static WpfViewFactory()
        {
            // Set once any missing node is created, so that UpdateDescriptors and Save run at most
            // once per process and only when the profile really changed.
            bool updates = false;
            // Dotted config key mapped to the default share count written when that key is absent.
            // The function-check configuration further down hard-codes the same numbers, so a
            // change here will not reach function-check charts.
            Dictionary<string, int> x = new()
            {
                {"channels.thoracic-respiration.shares", 10},
                {"channels.abdominal-respiration.shares", 10},
                {"channels.electrodermal.shares", 20},
                {"channels.cuff-pressure.shares", 20},
                {"channels.plethysmograph.shares", 10},
                {"channels.activity-monitor.shares", 1},
                {"channels.aux.shares", 20},
                {"channels.activity-monitor2.shares", 1}
            };

            // Reads the profile config directly through its node API, while the rest of the class
            // reads and binds through Providers.ActiveConfigProvider.Instance.
            IConfig config = Global.UserProfileManager.CurrentProfile.Config;

            //Verify the various share settings exist
            foreach (string p in x.Keys)
            {
                // Only absent nodes are created. An existing value is never overwritten: a profile
                // whose electrodermal share is 35 keeps 35, not the default of 20.
                if (config.GetNode(p) == null)
                {
                    // Stored as a Number node so the value can later be bound as a numeric share.
                    config.SetValueCreate(p, x[p], ConfigNodeValueType.Number);
                    updates = true;
                }
            }

            // When all eight keys already exist, the descriptors are not refreshed and the profile
            // is not rewritten to disk.
            if (updates)
            {
                // The provider's descriptors are refreshed before the save whenever a node was
                // created, so the provider and the saved profile both include the new share nodes.
                Providers.ActiveConfigProvider.Instance.UpdateDescriptors();
                config.Save();
            }
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Chooses the shape of a score window's visual from the score's error state and the
        /// channel's signal descriptor. It then wraps the visual with its Score model. Start, end
        /// and the channel model's sampling frequency are passed through unchanged in every branch.
        /// </summary>
        public static IViewScoreWindow CreateScoreWindow(Score scoreWindow, SignalDescriptor sigDesc)
        {
            ScoreWindowVisualBase? window = null;
            double scoreValue = scoreWindow.Measurement;
            // The setting is unboxed straight to bool, so a missing or non-boolean value throws
            // here rather than falling back to a default.
            if (!((bool)Providers.ActiveConfigProvider.Instance.GetValue("scoring_show-numerical-scores-on-chart")))
            {
                // When numerical scores are switched off, -99 is handed to the visual in place of
                // the measurement; the visual receives no other flag for this.
                scoreValue = -99;
            }

            // The error check comes first, so a negative ScoringError produces the error visual
            // even on a cardiovascular pneumatic channel that would otherwise get a triangle.
            if (scoreWindow.ScoringError < 0)
            {
                window = new ErrorScoreWindowVisual(scoreWindow.StartTime, scoreWindow.EndTime, scoreWindow.Channel.Model.Frequency, scoreValue, scoreWindow.ScoringError);
            }
            else if (sigDesc.Type == SignalDescriptor.DescriptorType.Cardiovascular && sigDesc.Method == SignalDescriptor.DescriptorMethod.Pneumatic)
            {
                // A Cardiovascular type is not enough on its own; the method must also be
                // Pneumatic. Any other cardiovascular method falls through to the rectangle
                // branches.
                window = new TriangleScoreWindowVisual(scoreWindow.StartTime, scoreWindow.EndTime, scoreWindow.Channel.Model.Frequency, scoreValue);
            }
            else if (sigDesc.Type.ToString() == "TimeChart")
            {
                // The type is matched by its enum member's name, not by a typed comparison.
                // Renaming that member silently sends these channels to the plain rectangle below.
                window = new RectangleScoreWindowVisual(scoreWindow.StartTime, scoreWindow.EndTime, scoreWindow.Channel.Model.Frequency, scoreValue, -1, -1);
            }
            else
            {
                // Default for every remaining descriptor: a rectangle built with the shorter
                // constructor, without the two extra -1 arguments.
                window = new RectangleScoreWindowVisual(scoreWindow.StartTime, scoreWindow.EndTime, scoreWindow.Channel.Model.Frequency, scoreValue);
            }

            // The visual and the Score it came from travel together, so callers work through the
            // IViewScoreWindow wrapper rather than the raw visual.
            return new ViewScoreWindowImpl(window, scoreWindow);
        }

        /// <summary>
        /// Picks a translucent background brush from the question's type and builds a
        /// QuestionVisual that carries the composite score. Control questions get green, Relevant
        /// questions get red, and every other case gets the visual's own default look.
        /// </summary>
        public static IViewQuestion CreateQuestion(CPSCore.CPS.Question question, double compositeScore)
        {
            QuestionVisual qv = null;

            System.Windows.Media.Brush brush = null;
            CPSCore.CPS.QuestionType questionType = null;

            try
            {
                // Reading Type sits inside the try, so a failure here (including a null question)
                // is logged and ends in the brush-less constructor instead of propagating.
                questionType = question.Type;
                if (questionType == null)
                {
                    // A null type is treated as Other, which leaves brush null and takes the
                    // default constructor below.
                    questionType = CPSCore.CPS.QuestionType.Other;
                }
                else if (questionType.Equals(CPSCore.CPS.QuestionType.Control))
                {
                    // Both coloured brushes use 0.3 opacity, so the markers tint the chart instead
                    // of hiding the traces behind them.
                    brush = new SolidColorBrush(Colors.Green) { Opacity = 0.3 };
                }
                else if (questionType.Equals(CPSCore.CPS.QuestionType.Relevant))
                {
                    brush = new SolidColorBrush(Colors.Red) { Opacity = 0.3 };
                }
            }
            catch (Exception ex)
            {
                // After an exception the brush is reset to null, even if one was created before
                // the failure, so the default visual is used.
                Log.LogError("An error occured determining the brush to use when creating a WPF QuestionVisual", ex);
                brush = null;
            }

            if (brush != null)
            {
                // Freezing makes the brush read-only in WPF, which lets it be rendered without
                // change tracking and shared across threads. Any later attempt to modify it
                // throws.
                brush.Freeze();
                qv = new QuestionVisual(brush, null, question, compositeScore);
            }
            else
            {
                // Reached for Other, null and unlisted types, and after any exception above; the
                // visual then uses its own default brushes.
                qv = new QuestionVisual(question, compositeScore);
            }

            return new ViewQuestionImpl(qv, question);
        }

        public static IViewAnnotation CreateAnnotation(CPSCore.CPS.Annotation annotation)
        {
            // Each call makes a fresh AnnotationVisual; all annotation-specific state stays in the
            // model handed to the wrapper.
            return new ViewAnnotationImpl(new AnnotationVisual(), annotation);
        }

        /// <summary>
        /// Builds a channel canvas from a signal descriptor alone, with fixed per-moniker metrics
        /// and no data. It returns a view whose channel model is null.
        /// </summary>
        public static IViewChannel CreateChannel(SignalDescriptor signalDescriptor)
        {
            ChannelCanvas visual = new ChannelCanvas();
            // The canvas stores the descriptor as text, not the SignalDescriptor object.
            visual.SignalDescriptor = signalDescriptor.ToString();

            // Any exception while building the selection brush is swallowed, and the canvas keeps
            // its default Fill. The same pattern guards the score-window brush below.
            try
            {
                var bsch = new System.Windows.Media.SolidColorBrush();
                Binding bb2 = new Binding("channels_selection-color");
                bb2.Source = Providers.ActiveConfigProvider.Instance;
                bb2.Mode = BindingMode.OneWay;
                bb2.Converter = new ColorConverter();
                // Only the Color property is bound, one-way through ColorConverter, so settings
                // changes recolour the selection but nothing is written back to the config.
                BindingOperations.SetBinding(bsch, SolidColorBrush.ColorProperty, bb2);

                // Opacity is a local value on the same brush, so the selection stays at 0.3
                // opacity whatever colour the setting supplies.
                bsch.Opacity = 0.3;
                visual.Fill = bsch;
            }
            catch
            {

            }


            // Unlike the selection brush, both colour and opacity come from settings here.
            // NumberToPercentageConverter turns the stored number into the brush's opacity.
            try
            {
                var bs = new System.Windows.Media.SolidColorBrush();
                Binding bb = new Binding("channels_score-window-color");
                bb.Source = Providers.ActiveConfigProvider.Instance;
                bb.Mode = BindingMode.OneWay;
                bb.Converter = new ColorConverter();
                Binding bb2 = new Binding("channels_score-window-opacity");
                bb2.Source = Providers.ActiveConfigProvider.Instance;
                bb2.Mode = BindingMode.OneWay;
                bb2.Converter = new NumberToPercentageConverter();
                BindingOperations.SetBinding(bs, SolidColorBrush.ColorProperty, bb);
                BindingOperations.SetBinding(bs, SolidColorBrush.OpacityProperty, bb2);
                visual.ScoreWindowBrush = bs;
            }
            catch
            {

            }

            // The error brush is fixed at indian red, half opaque, and is not tied to any setting.
            // It is left unfrozen, so its opacity can still be changed after it is assigned.
            visual.ScoreWindowErrorBrush = new SolidColorBrush(Colors.IndianRed);
            visual.ScoreWindowErrorBrush.Opacity = 0.5;
            visual.StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;

            // The moniker drives both the per-channel configuration and the fixed metrics table
            // below.
            CPSCore.CPS.SignalDescriptor.CPSMoniker cpsMoniker = CPSCore.CPS.SignalDescriptor.GetCPSMoniker(signalDescriptor);
            // Configuration runs before Metrics is assigned. None of its cases touches Metrics, so
            // this order does not change the result, but it does matter in the data-backed
            // overload.
            ConfigureChannelVisual(visual, cpsMoniker);

            // Fixed metrics per moniker, always with 0.5 as the third argument. SubjectVoice,
            // ExaminerVoice and any moniker not listed get no assignment and keep whatever Metrics
            // the new canvas starts with.
            switch (cpsMoniker)
            {
                case CPSCore.CPS.SignalDescriptor.CPSMoniker.AbdominalRespiration:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ThoracicRespiration:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.BloodPressure:
                    visual.Metrics = new ChannelMetrics(-50, 50, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ActivityMonitor:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinConductance:
                    visual.Metrics = new ChannelMetrics(-35, 35, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinResistance:
                    visual.Metrics = new ChannelMetrics(-35, 35, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.Plethysmograph:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.Aux1:
                    visual.Metrics = new ChannelMetrics(-35, 35, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ActivityMonitor2:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;
            }

            // No Mode is set here, so the binding uses the default mode of
            // OptimizationModeProperty. OptimizationModeConverter maps the stored level onto that
            // property's type.
            Binding bindOptMode = new Binding("channels_optimization-level");
            bindOptMode.Source = Providers.ActiveConfigProvider.Instance;
            bindOptMode.Converter = new OptimizationModeConverter();
            visual.SetBinding(ChannelCanvas.OptimizationModeProperty, bindOptMode);

            // A null model marks a canvas with no channel data behind it; the data-backed
            // overloads pass the real Channel.
            return new ViewChannelImpl(visual, null);
        }

        /// <summary>
        /// Identical to the descriptor-only CreateChannel except for the configuration call. That
        /// call fixes shares and disables auto-fit instead of binding them to user settings.
        /// </summary>
        public static IViewChannel CreateChannelForFnCheck(SignalDescriptor signalDescriptor)
        {
            ChannelCanvas visual = new ChannelCanvas();
            visual.SignalDescriptor = signalDescriptor.ToString();

            try
            {
                var bsch = new System.Windows.Media.SolidColorBrush();
                Binding bb2 = new Binding("channels_selection-color");
                bb2.Source = Providers.ActiveConfigProvider.Instance;
                bb2.Mode = BindingMode.OneWay;
                bb2.Converter = new ColorConverter();
                BindingOperations.SetBinding(bsch, SolidColorBrush.ColorProperty, bb2);

                bsch.Opacity = 0.3;
                visual.Fill = bsch;
            }
            catch
            {

            }


            try
            {
                var bs = new System.Windows.Media.SolidColorBrush();
                Binding bb = new Binding("channels_score-window-color");
                bb.Source = Providers.ActiveConfigProvider.Instance;
                bb.Mode = BindingMode.OneWay;
                bb.Converter = new ColorConverter();
                Binding bb2 = new Binding("channels_score-window-opacity");
                bb2.Source = Providers.ActiveConfigProvider.Instance;
                bb2.Mode = BindingMode.OneWay;
                bb2.Converter = new NumberToPercentageConverter();
                BindingOperations.SetBinding(bs, SolidColorBrush.ColorProperty, bb);
                BindingOperations.SetBinding(bs, SolidColorBrush.OpacityProperty, bb2);
                visual.ScoreWindowBrush = bs;
            }
            catch
            {

            }

            visual.ScoreWindowErrorBrush = new SolidColorBrush(Colors.IndianRed);
            visual.ScoreWindowErrorBrush.Opacity = 0.5;
            visual.StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;

            CPSCore.CPS.SignalDescriptor.CPSMoniker cpsMoniker = CPSCore.CPS.SignalDescriptor.GetCPSMoniker(signalDescriptor);
            // This call is the only difference from the ordinary descriptor path. It sets constant
            // shares and AutoCenterMode.None, and it never reads the autocenter settings.
            ConfigureChannelVisualForFnCheck(visual, cpsMoniker);

            // Same fixed metrics table as the ordinary descriptor path; any change to one table
            // has to be copied to the other by hand.
            switch (cpsMoniker)
            {
                case CPSCore.CPS.SignalDescriptor.CPSMoniker.AbdominalRespiration:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ThoracicRespiration:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.BloodPressure:
                    visual.Metrics = new ChannelMetrics(-50, 50, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ActivityMonitor:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinConductance:
                    visual.Metrics = new ChannelMetrics(-35, 35, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinResistance:
                    visual.Metrics = new ChannelMetrics(-35, 35, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.Plethysmograph:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.Aux1:
                    visual.Metrics = new ChannelMetrics(-35, 35, 0.5);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ActivityMonitor2:
                    visual.Metrics = new ChannelMetrics(-150, 150, 0.5);
                    break;
            }

            Binding bindOptMode = new Binding("channels_optimization-level");
            bindOptMode.Source = Providers.ActiveConfigProvider.Instance;
            bindOptMode.Converter = new OptimizationModeConverter();
            visual.SetBinding(ChannelCanvas.OptimizationModeProperty, bindOptMode);

            return new ViewChannelImpl(visual, null);
        }

        /// <summary>
        /// Routes to the function-check or ordinary data-backed factory according to the control's
        /// IsFnCheckChart flag. CreateChart sets that flag when the control is constructed.
        /// </summary>
        public static IViewChannel CreateChannel(ChartControl view, Channel channel, decimal chartVersion, TimeRange formattingTimeRegion)
        {
            if (view.IsFnCheckChart) {
                return WpfViewFactory.CreateChannelForFnCheck(channel, chartVersion);
            } else {
                return WpfViewFactory.CreateChannel(view.ChartCanvas, channel, chartVersion);
            }
        }

        /// <summary>
        /// Builds a canvas for a channel with recorded data. It scales the display from the data
        /// inside the channel's active time region instead of using fixed metrics.
        /// </summary>
        public static IViewChannel CreateChannel(ChartCanvas canvas, Channel channel, decimal chartVersion)
        {
            ChannelCanvas visual = new ChannelCanvas();
            visual.SignalDescriptor = channel.SignalDescriptor.ToString();

            try
            {
                var bsch = new System.Windows.Media.SolidColorBrush();
                Binding bb2 = new Binding("channels_selection-color");
                bb2.Source = Providers.ActiveConfigProvider.Instance;
                bb2.Mode = BindingMode.OneWay;
                bb2.Converter = new ColorConverter();
                BindingOperations.SetBinding(bsch, SolidColorBrush.ColorProperty, bb2);

                bsch.Opacity = 0.3;
                visual.Fill = bsch;
            }
            catch
            {

            }


            try
            {
                var bs = new System.Windows.Media.SolidColorBrush();
                Binding bb = new Binding("channels_score-window-color");
                bb.Source = Providers.ActiveConfigProvider.Instance;
                bb.Mode = BindingMode.OneWay;
                bb.Converter = new ColorConverter();
                Binding bb2 = new Binding("channels_score-window-opacity");
                bb2.Source = Providers.ActiveConfigProvider.Instance;
                bb2.Mode = BindingMode.OneWay;
                bb2.Converter = new NumberToPercentageConverter();
                BindingOperations.SetBinding(bs, SolidColorBrush.ColorProperty, bb);
                BindingOperations.SetBinding(bs, SolidColorBrush.OpacityProperty, bb2);
                visual.ScoreWindowBrush = bs;
            }
            catch
            {

            }
            visual.ScoreWindowErrorBrush = new SolidColorBrush(Colors.IndianRed);
            visual.ScoreWindowErrorBrush.Opacity = 0.5;
            visual.StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;

            // Round start and end caps are set only in the two data-backed factories; the
            // descriptor-only canvases keep the default caps.
            visual.StrokeStartLineCap = System.Windows.Media.PenLineCap.Round;
            visual.StrokeEndLineCap = System.Windows.Media.PenLineCap.Round;

            CPSCore.CPS.SignalDescriptor.CPSMoniker cpsMoniker = CPSCore.CPS.SignalDescriptor.GetCPSMoniker(channel.SignalDescriptor);

            // The samples are copied into an array, so the scaling below works on a snapshot and
            // later changes to channel.Data do not affect it.
            double[] channelData = new double[channel.Data.Count];
            channel.Data.CopyTo(channelData);

            // Each end of the active region is either unspecified or an offset from the start or
            // the end of the recording. Offsets are converted to sample indices as frequency times
            // seconds, truncated toward zero.
            var ctr = channel.ActiveTimeRegion;
            int startIndx = 0;
            // An unspecified start leaves startIndx at 0, the first sample.
            if (!ctr.Start.IsUnspecified)
            {
                if (ctr.Start.RelativeTo == TimeOffsetKind.End)
                {
                    // Measured back from the end using the offset's absolute value. At 60 Hz with
                    // 3000 samples, a start 10 s before the end gives 3000 - 600 = 2400.
                    startIndx = channelData.Length - (int)((channel.Frequency) * (Math.Abs(ctr.Start.Offset.TotalSeconds)));
                }
                else
                {
                    // Measured from the start, again with the absolute value, so -5 s and +5 s
                    // both give index 300 at 60 Hz.
                    startIndx = (int)((channel.Frequency) * (Math.Abs(ctr.Start.Offset.TotalSeconds)));
                }
            }
            // An endIndx of 0 stands for "up to the last sample". An unspecified end keeps it at
            // 0, and so does any computed value of 0 or below.
            int endIndx = 0;
            if (!ctr.End.IsUnspecified)
            {
                if (ctr.End.RelativeTo == TimeOffsetKind.End)
                {
                    // A region longer than the recording makes this negative. For example, 60 s
                    // before the end of 3000 samples at 60 Hz gives -600, which is then read as
                    // "to the end".
                    endIndx = channelData.Length - (int)((channel.Frequency) * (Math.Abs(ctr.End.Offset.TotalSeconds)));
                }
                else
                {
                    endIndx = (int)((channel.Frequency) * (Math.Abs(ctr.End.Offset.TotalSeconds)));
                }
            }

            // Both indices are kept inside the recorded data.
            startIndx = Math.Max(0, Math.Min(startIndx, channelData.Length));
            // Only a positive end index is clamped, into the range startIndx to Length. An end
            // that falls before the start therefore collapses to an empty span rather than going
            // negative.
            if (endIndx > 0)
            {
                endIndx = Math.Max(startIndx, Math.Min(endIndx, channelData.Length));
            }

            // The count is end minus start, or everything after start when endIndx is 0. With
            // start 2400, an unset end and 3000 samples, the last 600 samples are measured.
            var autoMetrics = ChannelMetrics.FromChannelData(channelData, startIndx, endIndx > 0 ? endIndx - startIndx : channelData.Length - startIndx);

            // Shifts the measured min and max by the measured offset, and sets the third value to
            // the offset's position in the range. For example, Min 2, Max 10, Offset 6 and Range 8
            // give (-4, 4, 0.5). A Range of 0 makes the double division produce infinity or NaN;
            // no exception is thrown.
            visual.Metrics = new ChannelMetrics(autoMetrics.Min - autoMetrics.Offset, autoMetrics.Max - autoMetrics.Offset, (autoMetrics.Offset - autoMetrics.Min) / autoMetrics.Range);
            // Here configuration runs after the data-derived Metrics is set, and it must run
            // before the next line, because it sets AutoFitEnabled from the autocenter settings.
            ConfigureChannelVisual(visual, cpsMoniker);

            // Forces auto-fit off after configuration, overriding each channel's autocenter
            // setting. The data-derived metrics above therefore stay in force. Moving this line
            // above ConfigureChannelVisual would let the settings win.
            visual.AutoFitEnabled = false;

            Binding bindOptMode = new Binding("channels_optimization-level");
            bindOptMode.Source = Providers.ActiveConfigProvider.Instance;
            bindOptMode.Converter = new OptimizationModeConverter();
            visual.SetBinding(ChannelCanvas.OptimizationModeProperty, bindOptMode);

            // The view keeps the source Channel, unlike the descriptor-only factories.
            return new ViewChannelImpl(visual, channel);
        }

        /// <summary>
        /// Function-check version of the data-backed canvas. Instead of a time region, it uses
        /// fixed metrics for a few signal types and whole-recording metrics for the rest.
        /// </summary>
        public static IViewChannel CreateChannelForFnCheck(Channel channel, decimal chartVersion)
        {
            ChannelCanvas visual = new ChannelCanvas();
            visual.SignalDescriptor = channel.SignalDescriptor.ToString();

            try
            {
                var bsch = new System.Windows.Media.SolidColorBrush();
                Binding bb2 = new Binding("channels_selection-color");
                bb2.Source = Providers.ActiveConfigProvider.Instance;
                bb2.Mode = BindingMode.OneWay;
                bb2.Converter = new ColorConverter();
                BindingOperations.SetBinding(bsch, SolidColorBrush.ColorProperty, bb2);

                bsch.Opacity = 0.3;
                visual.Fill = bsch;
            }
            catch
            {

            }


            try
            {
                var bs = new System.Windows.Media.SolidColorBrush();
                Binding bb = new Binding("channels_score-window-color");
                bb.Source = Providers.ActiveConfigProvider.Instance;
                bb.Mode = BindingMode.OneWay;
                bb.Converter = new ColorConverter();
                Binding bb2 = new Binding("channels_score-window-opacity");
                bb2.Source = Providers.ActiveConfigProvider.Instance;
                bb2.Mode = BindingMode.OneWay;
                bb2.Converter = new NumberToPercentageConverter();
                BindingOperations.SetBinding(bs, SolidColorBrush.ColorProperty, bb);
                BindingOperations.SetBinding(bs, SolidColorBrush.OpacityProperty, bb2);
                visual.ScoreWindowBrush = bs;
            }
            catch
            {

            }
            visual.ScoreWindowErrorBrush = new SolidColorBrush(Colors.IndianRed);
            visual.ScoreWindowErrorBrush.Opacity = 0.5;
            visual.StrokeLineJoin = System.Windows.Media.PenLineJoin.Round;

            visual.StrokeStartLineCap = System.Windows.Media.PenLineCap.Round;
            visual.StrokeEndLineCap = System.Windows.Media.PenLineCap.Round;

            CPSCore.CPS.SignalDescriptor.CPSMoniker cpsMoniker = CPSCore.CPS.SignalDescriptor.GetCPSMoniker(channel.SignalDescriptor);

            double[] channelData = new double[channel.Data.Count];
            channel.Data.CopyTo(channelData);
            // Measured over every sample; the active time region is ignored on this path.
            var autoMetrics = ChannelMetrics.FromChannelData(channelData);

            // TimeChart is again matched by enum name. It gets a fixed range no matter what the
            // data holds.
            if (channel.SignalDescriptor.Type.ToString() == "TimeChart") {
                visual.Metrics = new ChannelMetrics(-10, 21600, 0.5);
            } else if (channel.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular && channel.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Pneumatic) {
                // Cardiovascular pneumatic channels get one of two fixed ranges, chosen by the
                // descriptor method's name.
                if (channel.SignalDescriptor.Method.ToString() == "CalibratedPressure") {
                    visual.Metrics = new ChannelMetrics(0, 16, 0.5);
                } else {
                    visual.Metrics = new ChannelMetrics(-2000, 0, 0.5);
                }
            } else if (channel.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Temperature) {
                // Temperature channels also get a fixed range, independent of the recorded values.
                visual.Metrics = new ChannelMetrics(-307, 60, 0.5);
            } else {
                // Any other type centres on the measured offset like the ordinary path, but with
                // 0.5 as the third value instead of the computed ratio.
                visual.Metrics = new ChannelMetrics(autoMetrics.Min - autoMetrics.Offset, autoMetrics.Max - autoMetrics.Offset, 0.5);
            }

            // Runs after Metrics is set. The function-check configuration never touches Metrics,
            // so the choice above stands.
            ConfigureChannelVisualForFnCheck(visual, cpsMoniker);

            // Most function-check cases already set auto-fit off. The voice cases and any moniker
            // not handled set nothing, so this line guarantees it for every channel.
            visual.AutoFitEnabled = false;

            Binding bindOptMode = new Binding("channels_optimization-level");
            bindOptMode.Source = Providers.ActiveConfigProvider.Instance;
            bindOptMode.Converter = new OptimizationModeConverter();
            visual.SetBinding(ChannelCanvas.OptimizationModeProperty, bindOptMode);

            return new ViewChannelImpl(visual, channel);
        }

        /// <summary>
        /// Applies the user-configurable look of a channel canvas for one moniker: display name,
        /// auto-fit, centering mode, share binding, channel index, stroke colour and thickness.
        /// Monikers that are not listed leave the canvas untouched.
        /// </summary>
        private static void ConfigureChannelVisual(ChannelCanvas visual, CPSCore.CPS.SignalDescriptor.CPSMoniker cpsMoniker)
        {
            Binding binding = null;
            // One-time reads use dotted keys through GetValue, while bindings use the same names
            // with underscores as property paths on this provider object.
            var config = Providers.ActiveConfigProvider.Instance;
            switch (cpsMoniker)
            {
                case CPSCore.CPS.SignalDescriptor.CPSMoniker.AbdominalRespiration:
                    // The display name is read once and cast to string, so a later rename in
                    // settings does not reach an existing canvas. The following (bool) cast throws
                    // if the autocenter value is missing or not boolean.
                    visual.ChannelMoniker = (string)config.GetValue("channels.abdominal-respiration.display-name");
                    visual.AutoFitEnabled = (bool)config.GetValue("channels.abdominal-respiration.autocenter");
                    visual.AutoCenterMode = AutoCenterMode.AmplitudeBased;
                    // The shares binding path is the underscore form of the key the static
                    // constructor guarantees, so this binding has a default value to read from the
                    // first call on.
                    visual.SetBinding(ChannelCanvas.SharesProperty, new Binding("channels_abdominal-respiration_shares") { Source = config });
                    // ChannelIndex is fixed per moniker: activity monitors 1 and 2, plethysmograph
                    // 3, cuff pressure 4, electrodermal and aux 5, abdominal 6, thoracic 7, voice
                    // 0.
                    visual.ChannelIndex = 6;
                    // Colour and thickness are live bindings. BrushConverter is constructed with
                    // black, and StringToDoubleConverter turns the stored thickness into the
                    // StrokeThickness double.
                    binding = new Binding("channels_abdominal-respiration_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_abdominal-respiration_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ThoracicRespiration:
                    visual.ChannelMoniker = (string)config.GetValue("channels.thoracic-respiration.display-name");
                    visual.AutoFitEnabled = (bool)config.GetValue("channels.thoracic-respiration.autocenter");
                    visual.AutoCenterMode = AutoCenterMode.AmplitudeBased;
                    visual.SetBinding(ChannelCanvas.SharesProperty, new Binding("channels_thoracic-respiration_shares") { Source = config });
                    visual.ChannelIndex = 7;
                    binding = new Binding("channels_thoracic-respiration_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_thoracic-respiration_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.BloodPressure:
                    visual.ChannelMoniker = (string)config.GetValue("channels.cuff-pressure.display-name");
                    visual.AutoFitEnabled = (bool)config.GetValue("channels.cuff-pressure.autocenter");
                    // Cuff pressure is the one analog channel here with AutoCenterMode.None; the
                    // others use amplitude-based centering.
                    visual.AutoCenterMode = AutoCenterMode.None;
                    visual.SetBinding(ChannelCanvas.SharesProperty, new Binding("channels_cuff-pressure_shares") { Source = config });
                    visual.ChannelIndex = 4;
                    binding = new Binding("channels_cuff-pressure_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_cuff-pressure_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    // Only the ordinary cuff-pressure configuration turns this on; the
                    // function-check version sets it to false.
                    visual.ShowBaselineWithScoreWindows = true;
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ActivityMonitor:
                    visual.ChannelMoniker = (string)config.GetValue("channels.activity-monitor.display-name");
                    visual.AutoFitEnabled = (bool)config.GetValue("channels.activity-monitor.autocenter");
                    visual.AutoCenterMode = AutoCenterMode.AmplitudeBased;
                    visual.SetBinding(ChannelCanvas.SharesProperty, new Binding("channels_activity-monitor_shares") { Source = config });
                    visual.ChannelIndex = 1;
                    binding = new Binding("channels_activity-monitor_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_activity-monitor_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinConductance:
                    visual.ChannelMoniker = (string)config.GetValue("channels.electrodermal.display-name");
                    // Software analog mode is read once at configuration time. When it is on,
                    // auto-fit is off for this channel whatever the autocenter setting says.
                    // Changing the mode later does not update existing canvases.
                    bool softwareAnalogMode = Providers.LocalApplicationSettingsProvider.Instance.SoftwareAnalogMode;
                    if (!softwareAnalogMode)
                    {
                        visual.AutoFitEnabled = (bool)config.GetValue("channels.electrodermal.autocenter");
                    }
                    else
                    {
                        visual.AutoFitEnabled = false;
                    }
                    visual.AutoCenterMode = AutoCenterMode.AmplitudeBased;
                    visual.SetBinding(ChannelCanvas.SharesProperty, new Binding("channels_electrodermal_shares") { Source = config });
                    visual.ChannelIndex = 5;
                    binding = new Binding("channels_electrodermal_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_electrodermal_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinResistance:
                    visual.ChannelMoniker = (string)config.GetValue("channels.electrodermal.display-name");
                    bool softwareAnalogMode2 = Providers.LocalApplicationSettingsProvider.Instance.SoftwareAnalogMode;
                    if (!softwareAnalogMode2)
                    {
                        visual.AutoFitEnabled = (bool)config.GetValue("channels.electrodermal.autocenter");
                    }
                    else
                    {
                        visual.AutoFitEnabled = false;
                    }
                    visual.AutoCenterMode = AutoCenterMode.AmplitudeBased;
                    visual.SetBinding(ChannelCanvas.SharesProperty, new Binding("channels_electrodermal_shares") { Source = config });
                    visual.ChannelIndex = 5;
                    binding = new Binding("channels_electrodermal_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_electrodermal_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.Plethysmograph:
                    visual.ChannelMoniker = (string)config.GetValue("channels.plethysmograph.display-name");
                    visual.AutoFitEnabled = (bool)config.GetValue("channels.plethysmograph.autocenter");
                    visual.AutoCenterMode = AutoCenterMode.AmplitudeBased;
                    visual.SetBinding(ChannelCanvas.SharesProperty, new Binding("channels_plethysmograph_shares") { Source = config });
                    visual.ChannelIndex = 3;
                    binding = new Binding("channels_plethysmograph_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_plethysmograph_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    // The plethysmograph is the only analog channel whose SignalOffset is reset to
                    // 0 here.
                    visual.SignalOffset = 0;
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.Aux1:
                    visual.ChannelMoniker = (string)config.GetValue("channels.aux.display-name");
                    bool softwareAnalogMode3 = Providers.LocalApplicationSettingsProvider.Instance.SoftwareAnalogMode;
                    if (!softwareAnalogMode3)
                    {
                        visual.AutoFitEnabled = (bool)config.GetValue("channels.aux.autocenter");
                    }
                    else
                    {
                        visual.AutoFitEnabled = false;
                    }
                    visual.AutoCenterMode = AutoCenterMode.AmplitudeBased;
                    visual.SetBinding(ChannelCanvas.SharesProperty, new Binding("channels_aux_shares") { Source = config });
                    // Aux takes index 5, the same as both electrodermal monikers, while keeping
                    // its own aux settings for name, shares and colours.
                    visual.ChannelIndex = 5;
                    binding = new Binding("channels_aux_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_aux_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;
                // The subject voice uses a hard-coded moniker string rather than a config display
                // name. Neither voice case sets auto-fit, centering mode or shares, so those stay
                // at the canvas defaults.
                case SignalDescriptor.CPSMoniker.SubjectVoice:
                    visual.ChannelMoniker = "Vc-E";
                    visual.ChannelIndex = 0;
                    // Both voice monikers are drawn as digital channel 0 and share the voice
                    // colour and thickness settings.
                    visual.IsDigital = true;
                    visual.DigitalChannelIndex = 0;
                    binding = new Binding("channels_voice_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_voice_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    visual.SignalOffset = 0;
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ExaminerVoice:
                    // Unlike the subject voice, the examiner voice takes its display name from
                    // settings.
                    visual.ChannelMoniker = (string)config.GetValue("channels.voice.display-name");
                    visual.ChannelIndex = 0;
                    visual.IsDigital = true;
                    visual.DigitalChannelIndex = 0;
                    binding = new Binding("channels_voice_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_voice_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    visual.SignalOffset = 0;
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ActivityMonitor2:
                    visual.ChannelMoniker = (string)config.GetValue("channels.activity-monitor2.display-name");
                    // Activity monitor 2 reads its own display-name, autocenter, shares, colour
                    // and thickness keys, separate from the first activity monitor.
                    visual.AutoFitEnabled = (bool)config.GetValue("channels.activity-monitor2.autocenter");
                    visual.AutoCenterMode = AutoCenterMode.AmplitudeBased;
                    visual.SetBinding(ChannelCanvas.SharesProperty, new Binding("channels_activity-monitor2_shares") { Source = config });
                    visual.ChannelIndex = 2;
                    binding = new Binding("channels_activity-monitor2_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_activity-monitor2_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;
            }
        }

        /// <summary>
        /// Function-check counterpart of ConfigureChannelVisual. Display name, colour and thickness
        /// still come from settings, but auto-fit is off, centering is None and shares are
        /// constants. Software analog mode is never consulted.
        /// </summary>
        private static void ConfigureChannelVisualForFnCheck(ChannelCanvas visual, CPSCore.CPS.SignalDescriptor.CPSMoniker cpsMoniker)
        {
            Binding binding = null;
            var config = Providers.ActiveConfigProvider.Instance;
            switch (cpsMoniker)
            {
                case CPSCore.CPS.SignalDescriptor.CPSMoniker.AbdominalRespiration:
                    visual.ChannelMoniker = (string)config.GetValue("channels.abdominal-respiration.display-name");
                    visual.AutoFitEnabled = false;
                    visual.AutoCenterMode = AutoCenterMode.None;
                    // The shares are set as local values that match the static constructor's
                    // defaults (10, 10, 20, 1, 20, 20, 10, 20, 1), so user share changes do not
                    // affect function-check charts.
                    visual.Shares = 10;
                    visual.ChannelIndex = 6;
                    binding = new Binding("channels_abdominal-respiration_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_abdominal-respiration_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ThoracicRespiration:
                    visual.ChannelMoniker = (string)config.GetValue("channels.thoracic-respiration.display-name");
                    visual.AutoFitEnabled = false;
                    visual.AutoCenterMode = AutoCenterMode.None;
                    visual.Shares = 10;
                    visual.ChannelIndex = 7;
                    binding = new Binding("channels_thoracic-respiration_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_thoracic-respiration_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.BloodPressure:
                    visual.ChannelMoniker = (string)config.GetValue("channels.cuff-pressure.display-name");
                    visual.AutoFitEnabled = false;
                    visual.AutoCenterMode = AutoCenterMode.None;
                    visual.Shares = 20;
                    visual.ChannelIndex = 4;
                    binding = new Binding("channels_cuff-pressure_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_cuff-pressure_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    // Set explicitly to false, the opposite of the ordinary configuration, so
                    // cuff-pressure score windows are drawn without a baseline here.
                    visual.ShowBaselineWithScoreWindows = false;
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ActivityMonitor:
                    visual.ChannelMoniker = (string)config.GetValue("channels.activity-monitor.display-name");
                    visual.AutoFitEnabled = false;
                    visual.AutoCenterMode = AutoCenterMode.None;
                    visual.Shares = 1;
                    visual.ChannelIndex = 1;
                    binding = new Binding("channels_activity-monitor_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_activity-monitor_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinConductance:
                    visual.ChannelMoniker = (string)config.GetValue("channels.electrodermal.display-name");
                    visual.AutoFitEnabled = false;
                    visual.AutoCenterMode = AutoCenterMode.None;
                    visual.Shares = 20;
                    visual.ChannelIndex = 5;
                    binding = new Binding("channels_electrodermal_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_electrodermal_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.SkinResistance:
                    visual.ChannelMoniker = (string)config.GetValue("channels.electrodermal.display-name");
                    visual.AutoFitEnabled = false;
                    visual.AutoCenterMode = AutoCenterMode.None;
                    visual.Shares = 20;
                    visual.ChannelIndex = 5;
                    binding = new Binding("channels_electrodermal_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_electrodermal_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.Plethysmograph:
                    visual.ChannelMoniker = (string)config.GetValue("channels.plethysmograph.display-name");
                    visual.AutoFitEnabled = false;
                    visual.AutoCenterMode = AutoCenterMode.None;
                    visual.Shares = 10;
                    visual.ChannelIndex = 3;
                    binding = new Binding("channels_plethysmograph_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_plethysmograph_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    visual.SignalOffset = 0;
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.Aux1:
                    visual.ChannelMoniker = (string)config.GetValue("channels.aux.display-name");
                    visual.AutoFitEnabled = false;
                    visual.AutoCenterMode = AutoCenterMode.None;
                    visual.Shares = 20;
                    // As on the ordinary path, aux uses channel index 5, the same as the
                    // electrodermal monikers.
                    visual.ChannelIndex = 5;
                    binding = new Binding("channels_aux_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_aux_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;
                // The voice cases match the ordinary path. They set no auto-fit here either, which
                // is why the data-backed function-check factory turns it off afterwards.
                case SignalDescriptor.CPSMoniker.SubjectVoice:
                    visual.ChannelMoniker = "Vc-E";
                    visual.ChannelIndex = 0;
                    visual.IsDigital = true;
                    visual.DigitalChannelIndex = 0;
                    binding = new Binding("channels_voice_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_voice_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    visual.SignalOffset = 0;
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ExaminerVoice:
                    visual.ChannelMoniker = (string)config.GetValue("channels.voice.display-name");
                    visual.ChannelIndex = 0;
                    visual.IsDigital = true;
                    visual.DigitalChannelIndex = 0;
                    binding = new Binding("channels_voice_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_voice_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    visual.SignalOffset = 0;
                    break;

                case CPSCore.CPS.SignalDescriptor.CPSMoniker.ActivityMonitor2:
                    visual.ChannelMoniker = (string)config.GetValue("channels.activity-monitor2.display-name");
                    visual.AutoFitEnabled = false;
                    visual.AutoCenterMode = AutoCenterMode.None;
                    visual.Shares = 1;
                    visual.ChannelIndex = 2;
                    binding = new Binding("channels_activity-monitor2_color"); binding.Source = config; binding.Converter = new Prinonia.Converters.BrushConverter(Colors.Black); visual.SetBinding(ChannelCanvas.StrokeProperty, binding);
                    binding = new Binding("channels_activity-monitor2_line-thickness"); binding.Source = config; binding.Converter = new Prinonia.Converters.StringToDoubleConverter(); visual.SetBinding(ChannelCanvas.StrokeThicknessProperty, binding);
                    break;
            }
        }

        public static ChartControl CreateChart(CPSCore.CPS.Chart chart)
        {
            // The flag is set in the object initializer, so it is already in place when LoadChart
            // adds the channels. CreateChannel(ChartControl, ...) routes on this flag.
            var cc = new ChartControl(chart) { IsFnCheckChart = UIContext.CurrentContext.IsFunctionaliltyCheck };
            LoadChart(cc, chart);
            return cc;
        }

        /// <summary>
        /// Creates an empty ChartControl.
        /// </summary>
        /// <returns></returns>
        public static ChartControl CreateChart()
        {
            return new ChartControl();
        }

        /// <summary>
        /// Loads a Chart into a ChartControl.
        /// </summary>
        /// <param name="view"></param>
        /// <param name="chart"></param>
        public static void LoadChart(ChartControl view, CPSCore.CPS.Chart chart)
        {
            // The model is assigned first; then the control is reset and refilled. Calling this
            // again with another chart therefore replaces the contents rather than appending.
            view.Model = chart;
            // The display frequency is fixed at 60 for every chart, whatever sampling frequency
            // its channels carry.
            view.Frequency = 60;
            // Questions, channels and annotations are all cleared before anything is added, so
            // reloading the same control does not duplicate entries.
            view.ClearAnnotations();
            view.ClearQuestions();
            view.ClearChannels();
            // The simulation flag is true only for charts recorded on the CPSproSimulator
            // instrument type.
            view.IsSimulation = chart.Instrument == InstrumentType.CPSproSimulator;
            // Items are added in this order: questions, then channels, then annotations.
            AddQuestions(view, chart.Questions);
            AddChannels(view, chart.GetChannelsEnumerable());
            AddAnnotations(view, chart.Annotations);
        }
        #endregion

        #region Private methods


        /// <summary>
        /// Adds each question in enumeration order. A null sequence throws when the foreach starts.
        /// </summary>
        private static void AddQuestions(ChartControl view, IEnumerable<CPSCore.CPS.Question> questions)
        {
            foreach (CPSCore.CPS.Question question in questions)
            {
                view.AddQuestion(question);
            }
        }

        private static void AddAnnotations(ChartControl view, IEnumerable<CPSCore.CPS.Annotation> annotations)
        {
            foreach (CPSCore.CPS.Annotation annotation in annotations)
            {
                // Every annotation is added with false as the second argument to
                // ChartControl.AddAnnotation.
                view.AddAnnotation(annotation, false);
            }
        }

        /// <summary>
        /// Adds channels in the order GetChannelsEnumerable yields them; the control decides how
        /// each one is turned into a view.
        /// </summary>
        private static void AddChannels(ChartControl view, IEnumerable<Channel> channels)
        {
            foreach (Channel channel in channels){
                view.AddChannel(channel);
            }
        }
        #endregion
    }
}
