/*
 * A WPF panel that stacks its channel traces in horizontal lanes between its own paper and grid
 * layers and an annotation layer on top. It is the single viewport manager for all of them: it
 * holds the pixel offset of sample 0, the vertical offset, the pixels-per-sample scale, the points
 * limit and the virtual size, and pushes every change to each layer and channel. ArrangeOverride
 * sets the virtual size and the lane table, which panning limits, live scrolling and mouse hit
 * tests then read, so these depend on a prior layout. It owns the question and annotation lists
 * the layers read back by index, and at most one selection, whose events it relays. Mouse input is
 * turned into annotation drags, clip-line placement, channel highlight and sample-range selection.
 * A dispatcher timer repaints everything while recording or playing, and printing mode saves the
 * screen view and restores it on exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace WpfChart
{
    /// <summary>
    /// The chart panel. Its Children are the <see cref="ChannelCanvas"/> traces, laid out in lanes
    /// (by ChannelIndex, heights by Shares) between the paper and grid layers below and the annotation
    /// layer above. It is the viewport manager of all of them: it pushes size, offset, scale and points
    /// limit, holds the questions, annotations and the selection, and takes print snapshots.
    /// </summary>
    public class ChartCanvas : Canvas, IVirtualViewportManager, IChannelController, IQuestionSource, IAnnotationSource
    {
        /// <summary>
        /// ZoomIn multiplies and ZoomOut divides by this step, so one step each way returns to the
        /// same scale, e.g. 2.0 → 2.5 → 2.0.
        /// </summary>
        private const double ZoomStep = 1.25;

        /// <summary>
        /// The change callback writes the new value straight into the annotation layer; the chart
        /// keeps no copy of its own.
        /// </summary>
        public static readonly DependencyProperty AverageMultipleScoresProperty = DependencyProperty.Register("AverageMultipleScores", typeof(bool), typeof(ChartCanvas),
            new PropertyMetadata(false, (d, e) => ((ChartCanvas)d)._annotationLayer.AverageMultipleScores = (bool)e.NewValue));

        public static readonly DependencyProperty ExpandAnnotationsProperty = DependencyProperty.Register("ExpandAnnotations", typeof(bool), typeof(ChartCanvas),
            new PropertyMetadata(false, (d, e) => ((ChartCanvas)d)._annotationLayer.ExpandAnnotations = (bool)e.NewValue));

        /// <summary>
        /// A null brush is ignored by OnBackgroundBrushChanged, so clearing the property keeps the
        /// last background.
        /// </summary>
        public static readonly DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush", typeof(Brush), typeof(ChartCanvas),
            new PropertyMetadata(null, OnBackgroundBrushChanged));

        public static readonly DependencyProperty GridBrushProperty = DependencyProperty.Register("GridBrush", typeof(Brush), typeof(ChartCanvas),
            new PropertyMetadata(null, OnGridBrushChanged));

        /// <summary>
        /// Only a SolidColorBrush has an effect, because OnChartEventsBrushChanged reads its Color.
        /// </summary>
        public static readonly DependencyProperty ChartEventsBrushProperty = DependencyProperty.Register("ChartEventsBrush", typeof(Brush), typeof(ChartCanvas),
            new PropertyMetadata(null, OnChartEventsBrushChanged));

        private readonly ChartingPaper _paper = new ChartingPaper();
        private readonly ChartingGrid _grid = new ChartingGrid();
        private readonly ChartAnnotationLayer _annotationLayer = new ChartAnnotationLayer();
        /// <summary>
        /// Owned here and read back by index through IQuestionSource and IAnnotationSource by the
        /// grid and annotation layer.
        /// </summary>
        private readonly List<QuestionVisual> _questions = new List<QuestionVisual>();
        private readonly List<AnnotationVisual> _annotations = new List<AnnotationVisual>();
        /// <summary>
        /// One entry per visible channel: the channel, then the top and bottom of its lane in
        /// pixels before the vertical offset. Rebuilt on every arrange and searched by ChannelAt.
        /// </summary>
        private readonly List<Tuple<ChannelCanvas, double, double>> _lanes = new List<Tuple<ChannelCanvas, double, double>>();
        private readonly DispatcherTimer _liveTimer;

        /// <summary>
        /// Starts at 40; only SetFrequency changes it, and only to another positive value.
        /// </summary>
        private int _frequency = 40;
        /// <summary>
        /// int.MaxValue stands for no limit; Reset puts this value back.
        /// </summary>
        private int _pointsLimit = int.MaxValue;
        /// <summary>
        /// Pixels per sample. SetScale rejects zero, negative, NaN and infinite values, so it stays
        /// positive and finite.
        /// </summary>
        private double _scaleX = 1.0;
        /// <summary>
        /// The scale ZoomReset returns to; ComputeZoomFactor sets it so the longest channel fits
        /// the width.
        /// </summary>
        private double _zoomResetScale = 1.0;
        /// <summary>
        /// X is the pixel position of sample 0, so constrained panning keeps it between a negative
        /// minimum and 0; Y is pushed to every viewport and subtracted in ChannelAt and used by
        /// AnnotationAt.
        /// </summary>
        private Point _offset;
        /// <summary>
        /// Panel size minus the bottom margin, set in ArrangeOverride. It is zero before the first
        /// arrange, which ComputeZoomFactor works around with ActualWidth.
        /// </summary>
        private Size _virtualSize;
        private double _bottomMargin;
        private ChartState _chartState = ChartState.Idle;
        /// <summary>
        /// These three are saved only when printing mode is first entered, so a repeated
        /// EnterPrintingMode call does not overwrite the screen view with page values.
        /// </summary>
        private ChartState _stateBeforePrinting = ChartState.Idle;
        private Point _offsetBeforePrinting;
        private double _scaleBeforePrinting = 1.0;
        private bool _isSimulation;
        private bool _showScoreWindows;
        private ChartSelection _selection;
        private ChannelCanvas _highlightedChannel;
        /// <summary>
        /// True from a left press on a channel until the left button is released; annotation and
        /// clip-line presses leave it false.
        /// </summary>
        private bool _isSelecting;
        /// <summary>
        /// The sample under the press that started the selection, clamped to at least 0.
        /// </summary>
        private int _selectionAnchor;

        /// <summary>
        /// The three layers are added with AddVisualChild, not to Children, so they take part in
        /// the visual tree without being laid out as channels.
        /// </summary>
        public ChartCanvas()
        {
            // A transparent background makes the whole panel hit-testable; the traces themselves are not.
            Background = Brushes.Transparent;
            // Clips whatever layers or traces draw beyond the panel's bounds.
            ClipToBounds = true;
            _paper.IsVisible = true;
            // The three layers get their manager here; channels get theirs when added in
            // OnVisualChildrenChanged.
            foreach (IVirtualViewport layer in Layers)
            {
                layer.ViewportManager = this;
            }
            _grid.SetQuestionSource(this);
            _annotationLayer.SetQuestionSource(this);
            _annotationLayer.SetAnnotationSource(this);
            AddVisualChild(_paper);
            AddVisualChild(_grid);
            AddVisualChild(_annotationLayer);

            // While recording or playing, traces do not redraw themselves; this timer repaints them.
            _liveTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(40), DispatcherPriority.Render, (s, e) => InvalidateLayers(), Dispatcher);
            // This DispatcherTimer constructor starts the timer, so it is stopped at once and only
            // runs between StartLive and StopLive.
            _liveTimer.Stop();
            // A channel's adorner layer may not be reachable before the panel is loaded, so
            // needles are attached again here; AttachNeedle skips channels that already have an
            // adorner.
            Loaded += (s, e) => { foreach (ChannelCanvas channel in Channels) AttachNeedle(channel); };
        }

        #region Events

        /// <summary>
        /// Raised with the selection as sender on creation, on disposal and on every change the
        /// selection reports itself.
        /// </summary>
        public event EventHandler<ChartSelectionEventArgs> SelectionChanged;
        public event EventHandler SelectionStarted;
        public event EventHandler SelectionEnded;
        public event EventHandler ClipSet;
        public event EventHandler ChannelHighlightChanged;
        /// <summary>
        /// Carries the buttons held at release, the point and the channel under it, if any.
        /// </summary>
        public event EventHandler<ChartClickEventArgs> ChartRightClick;

        #endregion

        #region Visual tree and layout

        private IEnumerable<IVirtualViewport> Layers
        {
            // A new array on each call, always in the order paper, grid, annotation layer.
            get { return new IVirtualViewport[] { _paper, _grid, _annotationLayer }; }
        }

        private IEnumerable<ChannelCanvas> Channels
        {
            // Only ChannelCanvas children count; any other child is measured and arranged but gets
            // no viewport updates.
            get { return Children.OfType<ChannelCanvas>(); }
        }

        private IEnumerable<IVirtualViewport> Viewports
        {
            // Everything that receives size, offset, scale, points limit and printing calls: the
            // three layers, then the channels.
            get { return Layers.Concat(Channels); }
        }

        protected override int VisualChildrenCount
        {
            // The three added layers are counted on top of Children; GetVisualChild must agree
            // with this count.
            get { return base.VisualChildrenCount + 3; }
        }

        /// <summary>Paper and grid are drawn first, the channels over them and the annotation layer on top.</summary>
        protected override Visual GetVisualChild(int index)
        {
            // Index 0 is the paper, 1 the grid, 2 to channels+1 the Children in order, and the
            // last the annotation layer; with two children the count is 5 and index 4 is the
            // annotation layer.
            if (index == 0) return _paper;
            if (index == 1) return _grid;
            int channels = base.VisualChildrenCount;
            if (index - 2 < channels) return base.GetVisualChild(index - 2);
            return _annotationLayer;
        }

        /// <summary>
        /// A new channel is given the chart's current points limit, size and score-window setting
        /// so it matches channels already present; a removed one leaves the selection and highlight
        /// before it is detached, so the chart holds no reference to it.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
            ChannelCanvas added = visualAdded as ChannelCanvas;
            if (added != null)
            {
                added.ViewportManager = this;
                added.UpdatePointsLimit(_pointsLimit);
                added.UpdateVirtualSize(_virtualSize);
                added.ShowScoreWindows = _showScoreWindows;
                // Subscribed so a change of the channel's Shares re-lays the lanes.
                added.PropertyChanged += ChannelPropertyChanged;
                AttachNeedle(added);
            }
            ChannelCanvas removed = visualRemoved as ChannelCanvas;
            if (removed != null)
            {
                if (_selection != null && _selection.Channels.Contains(removed))
                {
                    // Going through RequestRemoveFromSelection clears the selection if this was
                    // its last channel.
                    RequestRemoveFromSelection(removed);
                }
                if (ReferenceEquals(_highlightedChannel, removed))
                {
                    HighlightedChannel = null;
                }
                // Unsubscribed so the removed channel's property changes no longer rearrange this
                // panel.
                removed.PropertyChanged -= ChannelPropertyChanged;
                removed.ViewportManager = null;
            }
            InvalidateArrange();
        }

        /// <summary>A channel's share of the height decides its lane, so a new share lays the lanes out again.</summary>
        private void ChannelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Shares")
            {
                InvalidateArrange();
            }
        }

        private void AttachNeedle(ChannelCanvas channel)
        {
            // One SimpleCircleAdorner per channel, only when its needle is enabled and it has no
            // adorners yet, so the calls from Loaded and OnVisualChildrenChanged don't stack
            // needles. With no adorner layer nothing is added.
            if (!channel.NeedleEnabled) return;
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(channel);
            if (adornerLayer != null && adornerLayer.GetAdorners(channel) == null)
            {
                adornerLayer.Add(new SimpleCircleAdorner(channel, 0));
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            foreach (UIElement child in InternalChildren)
            {
                child.Measure(constraint);
            }
            // Takes all the space offered, but asks for 0 in a direction where the constraint is
            // infinite.
            return new Size(double.IsInfinity(constraint.Width) ? 0 : constraint.Width, double.IsInfinity(constraint.Height) ? 0 : constraint.Height);
        }

        /// <summary>
        /// Every trace covers the whole panel and is placed in its lane through its lane offset and
        /// vertical scale: the lane's height spans the channel's metric range, centred on its offset.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Height without the bottom margin, floored at 0 when the margin exceeds the panel.
            _virtualSize = new Size(arrangeSize.Width, Math.Max(0, arrangeSize.Height - _bottomMargin));
            // Lanes run top to bottom by ChannelIndex; collapsed or hidden channels get no lane.
            List<ChannelCanvas> visible = Channels.Where(c => c.Visibility == Visibility.Visible).OrderBy(c => c.ChannelIndex).ToList();
            // Shares below 1 count as 1. Example: height 300, shares 1 and 2 give a total of 3 and
            // lanes of 100 and 200 pixels. With no visible channel the total is 0 but the loop
            // below does not run.
            double totalShares = visible.Sum(c => Math.Max(1, c.Shares));
            double top = 0;
            _lanes.Clear();
            foreach (ChannelCanvas channel in visible)
            {
                double laneHeight = _virtualSize.Height * Math.Max(1, channel.Shares) / totalShares;
                double range = channel.Metrics.Range;
                // Pixels per metric unit: a range of 50 in a 100-pixel lane gives 2. A zero range
                // or lane falls back to 1.
                double scale = range > 0 && laneHeight > 0 ? laneHeight / range : 1.0;
                channel.SignalVerticalScaleFactor = scale;
                // Example: lane top 0, height 100, scale 2, metric offset 10 gives -(0 + 50) / 2 -
                // 10 = -35.
                channel.SignalLaneOffset = -(top + laneHeight / 2) / channel.SignalVerticalScaleFactor - channel.Metrics.Offset;
                _lanes.Add(Tuple.Create(channel, top, top + laneHeight));
                top += laneHeight;
            }
            foreach (UIElement child in InternalChildren)
            {
                // Every child gets the whole panel rectangle; the lane is set only through the
                // scale and offset above.
                child.Arrange(new Rect(arrangeSize));
            }
            // Viewports get the new size after the children are arranged; the divider location is
            // always the origin.
            foreach (IVirtualViewport viewport in Viewports)
            {
                viewport.UpdateVirtualSize(_virtualSize);
                viewport.UpdateDividerLocation(new Point(0, 0));
            }
            // Lane positions may have moved, so the annotations are redrawn.
            _annotationLayer.InvalidateVisual();
            return arrangeSize;
        }

        /// <summary>
        /// Sends both X and Y to every viewport but invalidates only the paper; callers that need
        /// all layers repainted also call InvalidateLayers.
        /// </summary>
        private void PushOffset()
        {
            foreach (IVirtualViewport viewport in Viewports)
            {
                viewport.UpdateVirtualOffset(_offset);
            }
            _paper.InvalidateVisual();
        }

        /// <summary>
        /// Also the live timer's tick, so while recording or playing this runs every 40 ms.
        /// </summary>
        private void InvalidateLayers()
        {
            _paper.InvalidateVisual();
            _grid.InvalidateVisual();
            foreach (ChannelCanvas channel in Channels)
            {
                channel.InvalidateVisual();
            }
            _annotationLayer.InvalidateVisual();
        }

        #endregion

        #region IVirtualViewportManager

        /// <summary>Scrolls horizontally just enough for the given panel point to be inside the view.</summary>
        public void RequestScrollIntoView(Point point)
        {
            // Example: width 800, offset -100, point.X 850 gives offset -150, putting the point on
            // the right edge; point.X -20 gives -80. The move goes through SetOffset and is not
            // limited to the data.
            if (point.X > _virtualSize.Width)
            {
                SetOffset(_offset.X - (point.X - _virtualSize.Width));
            }
            else if (point.X < 0)
            {
                SetOffset(_offset.X - point.X);
            }
        }

        public void RequestRearangeChannels()
        {
            InvalidateArrange();
        }

        public void RequestAddToSelection(ChannelCanvas sender, bool append)
        {
            // Appending needs an existing selection; otherwise the old selection is disposed and a
            // new one is built from the channel.
            if (append && _selection != null)
            {
                _selection.AddChannel(sender);
                return;
            }
            ClearSelection();
            AdoptSelection(sender.CreateSelection());
        }

        public void RequestRemoveFromSelection(ChannelCanvas sender)
        {
            if (_selection == null) return;
            _selection.RemoveChannel(sender);
            // An emptied selection is cleared, which raises the disposal event.
            if (_selection.Channels.Count == 0)
            {
                ClearSelection();
            }
        }

        public void NotifyPointsRegenerated(ChannelCanvas sender)
        {
            _annotationLayer.InvalidateVisual();
        }

        public void NotifyScoresChanged(ChannelCanvas sender)
        {
            _annotationLayer.InvalidateVisual();
        }

        public int Frequency
        {
            get { return _frequency; }
        }

        /// <summary>The length in samples of the longest channel.</summary>
        public int MaxPoints
        {
            // DefaultIfEmpty(0) makes a chart with no channels give 0 instead of Max throwing.
            get { return Channels.Select(c => c.Count).DefaultIfEmpty(0).Max(); }
        }

        public int PointsLimit
        {
            get { return _pointsLimit; }
            set
            {
                // An unchanged value returns early, avoiding a push and a full repaint.
                if (_pointsLimit == value) return;
                _pointsLimit = value;
                foreach (IVirtualViewport viewport in Viewports)
                {
                    viewport.UpdatePointsLimit(_pointsLimit);
                }
                InvalidateLayers();
            }
        }

        public ChartState ChartState
        {
            get { return _chartState; }
        }

        public bool IsSimulation
        {
            get { return _isSimulation; }
            set
            {
                _isSimulation = value;
                _paper.InvalidateVisual();
            }
        }

        public double OffsetX
        {
            get { return _offset.X; }
        }

        public double OffsetY
        {
            get { return _offset.Y; }
        }

        public double ScaleX
        {
            get { return _scaleX; }
        }

        public IChannelController ChannelController
        {
            get { return this; }
        }

        #endregion

        #region IChannelController

        public int ChannelCount
        {
            // ChannelCount and GetChannel enumerate Children each call; the index follows Children
            // order, not ChannelIndex, and ElementAt throws when out of range.
            get { return Channels.Count(); }
        }

        public ChannelCanvas GetChannel(int index)
        {
            return Channels.ElementAt(index);
        }

        #endregion

        #region Questions and annotations

        public int QuestionsCount
        {
            get { return _questions.Count; }
        }

        public QuestionVisual GetQuestion(int index)
        {
            return _questions[index];
        }

        public void AddQuestion(QuestionVisual question)
        {
            // Changing a question obtained from GetQuestion notifies no layer; only these methods
            // and QuestionsUpdated do.
            _questions.Add(question);
            QuestionsUpdated();
        }

        public void ClearQuestions()
        {
            _questions.Clear();
            QuestionsUpdated();
        }

        public void QuestionsUpdated()
        {
            _grid.QuestionsUpdated();
            _annotationLayer.QuestionsUpdated();
        }

        public int AnnotationsCount
        {
            get { return _annotations.Count; }
        }

        public AnnotationVisual GetAnnotation(int index)
        {
            return _annotations[index];
        }

        public void AddAnnotation(AnnotationVisual annotation)
        {
            _annotations.Add(annotation);
            AnnotationsUpdated();
        }

        public void RemoveAnnotation(AnnotationVisual annotation)
        {
            // The display is refreshed even when the annotation was not in the list.
            _annotations.Remove(annotation);
            AnnotationsUpdated();
        }

        public void ClearAnnotations()
        {
            _annotations.Clear();
            AnnotationsUpdated();
        }

        public void AnnotationsUpdated()
        {
            _annotationLayer.UpdateAnnotationsDisplay();
        }

        #endregion

        #region Scrolling and zoom

        /// <summary>Pixels per sample.</summary>
        public double ScaleFactor
        {
            get { return _scaleX; }
        }

        public Point VirtualOffset
        {
            get { return _offset; }
        }

        public Size VirtualSize
        {
            get { return _virtualSize; }
        }

        /// <summary>The number of samples across the view at the current scale.</summary>
        public double VisiblePoints
        {
            // Example: width 800 at 2 pixels per sample shows 400 samples.
            get { return _virtualSize.Width / _scaleX; }
        }

        public void SetScale(double scale)
        {
            SetScale(scale, true);
        }

        /// <summary>
        /// Sets the pixels per sample. With <paramref name="keepCenter"/> the sample in the middle of the
        /// view stays there; otherwise the offset is scaled with the chart, keeping its first visible sample.
        /// </summary>
        public void SetScale(double scale, bool keepCenter)
        {
            // An unchanged scale returns early, so no pan or repaint happens.
            if (scale <= 0 || double.IsNaN(scale) || double.IsInfinity(scale) || scale == _scaleX) return;
            double anchor = keepCenter ? _virtualSize.Width / 2 : 0;
            // The sample now under the anchor pixel. Example with keepCenter: width 800, offset
            // -200, scale 2 gives anchor 400 and sample 300; at scale 4 the new offset is 400 -
            // 1200 = -800, keeping sample 300 at pixel 400.
            double sample = (anchor - _offset.X) / _scaleX;
            _scaleX = scale;
            foreach (IVirtualViewport viewport in Viewports)
            {
                viewport.UpdateScale(_scaleX);
            }
            // Only a centred zoom is limited to the data; with anchor 0 the offset becomes -sample
            // × scale and is not clamped.
            PanTo(anchor - sample * _scaleX, keepCenter);
            InvalidateLayers();
        }

        /// <summary>
        /// Moves the chart so that sample 0 is at <paramref name="offsetX"/> pixels; with
        /// <paramref name="constrain"/> the view stays within the recorded data.
        /// </summary>
        public void PanTo(double offsetX, bool constrain)
        {
            if (constrain)
            {
                // Example: width 800, 1000 samples, scale 2 gives a minimum of -1200, so the
                // offset is kept in [-1200, 0]. When all data fits the width the minimum is 0 and
                // the chart is pinned to its start.
                double minOffset = Math.Min(0, _virtualSize.Width - MaxPoints * _scaleX);
                offsetX = Math.Max(minOffset, Math.Min(0, offsetX));
            }
            _offset.X = offsetX;
            PushOffset();
        }

        /// <summary>Shifts the chart right by <paramref name="delta"/> pixels (left for a negative delta).</summary>
        public void Pan(int delta)
        {
            // Constrained, so panning stops at either end of the longest channel.
            PanTo(_offset.X + delta, true);
        }

        public void SetOffset(double offset)
        {
            // Unconstrained: the view may move past the recorded data.
            PanTo(offset, false);
        }

        public void SetVerticalOffset(double offset)
        {
            // The vertical offset is not clamped.
            _offset.Y = offset;
            PushOffset();
        }

        public void ZoomIn()
        {
            SetScale(_scaleX * ZoomStep, true);
        }

        public void ZoomOut()
        {
            SetScale(_scaleX / ZoomStep, true);
        }

        public void ZoomReset()
        {
            // The scale is set first, then the view moves to sample 0; if the scale already equals
            // the reset level, SetScale does nothing but the pan still happens.
            SetScale(_zoomResetScale, false);
            PanTo(0, true);
        }

        /// <summary>
        /// Takes as zoom-reset level the scale that shows <paramref name="maxChannelLength"/> samples across
        /// the view, and applies it unless <paramref name="keepZoom"/> is set.
        /// </summary>
        public void ComputeZoomFactor(int maxChannelLength, bool keepZoom)
        {
            // Before the first arrange the virtual width is 0, so the control's actual width is
            // used. Example: width 800 and 4000 samples give 0.2 pixels per sample.
            double width = _virtualSize.Width > 0 ? _virtualSize.Width : ActualWidth;
            if (maxChannelLength <= 0 || width <= 0) return;
            _zoomResetScale = width / maxChannelLength;
            if (!keepZoom)
            {
                ZoomReset();
            }
        }

        /// <summary>Shows the samples up to <paramref name="pointsLimit"/> with the last one at the right edge.</summary>
        public void ScrollToLiveData(int pointsLimit)
        {
            // Example: width 800, scale 2, limit 1000 gives -1200, putting sample 1000 at pixel
            // 800; when the samples fit the width the offset is 0.
            PanTo(Math.Min(0, _virtualSize.Width - pointsLimit * _scaleX), false);
        }

        /// <summary>Back to an idle chart at its start: no selection, no offsets, no points limit; optionally the zoom-reset scale.</summary>
        public void Reset(bool resetZoom)
        {
            // Stopping the live timer first keeps it from repainting mid-reset. The offset is
            // zeroed before SetScale, so its pan lands on 0; PushOffset below covers the case
            // where the scale does not change.
            StopLive();
            ClearSelection();
            HighlightedChannel = null;
            _offset = new Point(0, 0);
            PointsLimit = int.MaxValue;
            if (resetZoom)
            {
                SetScale(_zoomResetScale, false);
            }
            PushOffset();
            InvalidateLayers();
        }

        public void SetFrequency(int frequency)
        {
            // Non-positive or unchanged frequencies are ignored.
            if (frequency <= 0 || frequency == _frequency) return;
            _frequency = frequency;
            // The grid and annotation layer read the frequency when their manager is set.
            _grid.ViewportManager = this;
            _annotationLayer.ViewportManager = this;
            InvalidateLayers();
        }

        #endregion

        #region Recording and playing

        public void StartRecording()
        {
            StartLive(ChartState.Recording);
        }

        public void StopRecording()
        {
            StopLive();
        }

        public void StartPlaying()
        {
            StartLive(ChartState.Playing);
        }

        public void StopPlaying()
        {
            StopLive();
        }

        private void StartLive(ChartState state)
        {
            // Called while already live, this only switches the state; the timer keeps running.
            _chartState = state;
            _liveTimer.Start();
            InvalidateLayers();
        }

        private void StopLive()
        {
            // Every stop method ends in Idle, whichever live state was active, so StopRecording
            // also stops playing.
            _liveTimer.Stop();
            _chartState = ChartState.Idle;
            InvalidateLayers();
        }

        #endregion

        #region Channels

        public ChannelCanvas HighlightedChannel
        {
            get { return _highlightedChannel; }
            set
            {
                // The old channel loses its flag before the new one gets it, so this property
                // leaves only its current channel flagged; the event is raised only on a real
                // change.
                if (ReferenceEquals(_highlightedChannel, value)) return;
                if (_highlightedChannel != null) _highlightedChannel.IsHighlight = false;
                _highlightedChannel = value;
                if (_highlightedChannel != null) _highlightedChannel.IsHighlight = true;
                if (ChannelHighlightChanged != null) ChannelHighlightChanged(this, EventArgs.Empty);
            }
        }

        public void ForceRecenterAllChannels()
        {
            foreach (ChannelCanvas channel in Channels)
            {
                channel.ForceRecenterNow();
            }
        }

        public void ResetAllChannelsGainsAndOffsets()
        {
            foreach (ChannelCanvas channel in Channels)
            {
                channel.ResetGainAndOffset();
            }
        }

        public bool ShowScoreWindows
        {
            get { return _showScoreWindows; }
            set
            {
                // Channels added later get this value in OnVisualChildrenChanged.
                _showScoreWindows = value;
                foreach (ChannelCanvas channel in Channels)
                {
                    channel.ShowScoreWindows = value;
                }
            }
        }

        /// <summary>While set, a left click on the selected channel puts its clip line at the mouse.</summary>
        public bool EnableClipping { get; set; }

        public void ShowClipLineOnSelectedChannel(bool show)
        {
            // Nothing happens without a selection or when it has no single Channel.
            if (_selection != null && _selection.Channel != null)
            {
                _selection.Channel.ShowClipLineForChannel(show);
            }
        }

        /// <summary>True when any channel decimates its points.</summary>
        public bool OptimizationEnabled
        {
            // False when there are no channels.
            get { return Channels.Any(c => c.OptimizationMode != OptimizationMode.None); }
        }

        #endregion

        #region Selection

        public ChartSelection Selection
        {
            get { return _selection; }
        }

        public void SetSelection(IEnumerable<ChannelCanvas> channels)
        {
            ClearSelection();
            foreach (ChannelCanvas channel in channels)
            {
                // After ClearSelection the first channel starts a new selection and the rest are
                // appended; an empty sequence leaves no selection.
                RequestAddToSelection(channel, _selection != null);
            }
        }

        public void SetSelection(ChannelCanvas channel, int start, int end)
        {
            // NaN is passed for top and bottom.
            SetSelection(channel, start, end, double.NaN, double.NaN);
        }

        public void SetSelection(ChannelCanvas channel, int start, int end, double top, double bottom)
        {
            ClearSelection();
            AdoptSelection(channel.CreateSelection(start, end, top, bottom));
        }

        private void AdoptSelection(ChartSelection selection)
        {
            // Subscribing before relaying the creation lets later changes of the selection reach
            // SelectionChanged; the annotation layer is handed the selection to draw.
            _selection = selection;
            _selection.SelectionChanged += RelaySelectionChanged;
            _annotationLayer.ActiveSelection = _selection;
            RelaySelectionChanged(_selection, ChartSelectionEventArgs.SelectionCreatedEventArgs);
        }

        private void ClearSelection()
        {
            ChartSelection old = _selection;
            if (old == null) return;
            // The field is cleared before the disposal is relayed, so handlers see no current
            // selection.
            _selection = null;
            _annotationLayer.ActiveSelection = null;
            // Iterates a copy, so the loop does not depend on old.Channels staying unchanged while
            // each channel disposes the selection.
            foreach (ChannelCanvas channel in old.Channels.ToList())
            {
                channel.ShowClipLineForChannel(false);
                channel.DisposeSelection(old);
            }
            // Unsubscribed before the disposal is relayed directly, with the old selection as
            // sender.
            old.SelectionChanged -= RelaySelectionChanged;
            RelaySelectionChanged(old, ChartSelectionEventArgs.SelectionDisposedEventArgs);
        }

        private void RelaySelectionChanged(object sender, ChartSelectionEventArgs e)
        {
            _annotationLayer.InvalidateVisual();
            if (SelectionChanged != null) SelectionChanged(sender, e);
        }

        #endregion

        #region Mouse

        private ChannelCanvas ChannelAt(Point point)
        {
            // Example: lanes [0,100) and [100,300), offset Y 0, point Y 150 gives the second
            // channel; a point in the bottom margin or outside all lanes gives null.
            double y = point.Y - _offset.Y;
            Tuple<ChannelCanvas, double, double> lane = _lanes.FirstOrDefault(l => y >= l.Item2 && y < l.Item3);
            return lane != null ? lane.Item1 : null;
        }

        private int SampleAt(Point point)
        {
            // Example: offset -200, scale 2, X 104 gives sample 152. Points left of sample 0 give
            // negative values, which the callers clamp to 0.
            return (int)Math.Round((point.X - _offset.X) / _scaleX);
        }

        private AnnotationVisual AnnotationAt(Point point)
        {
            // The annotation's X is in samples and scaled, its Y is taken from the vertical
            // offset, its size is in pixels; where several overlap the one added last wins.
            return _annotations.LastOrDefault(a =>
                new Rect(_offset.X + a.Location.X * _scaleX, _offset.Y - a.Location.Y, a.Size.Width, a.Size.Height).Contains(point));
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            Point point = e.GetPosition(this);
            // An annotation hit wins, then a clip click on the selected channel, then highlight
            // and selection; each branch returns.
            AnnotationVisual annotation = AnnotationAt(point);
            if (annotation != null)
            {
                // The tracker drags, opens or deletes the annotation from the next press on.
                annotation.IsSelected = true;
                Point origin = new Point(_offset.X + annotation.Location.X * _scaleX, _offset.Y - annotation.Location.Y);
                InputTracker.TrackElement(this, annotation, _offset, new Point(_scaleX, 1), new Point(point.X - origin.X, point.Y - origin.Y), true);
                return;
            }
            ChannelCanvas channel = ChannelAt(point);
            if (channel == null) return;
            if (EnableClipping && _selection != null && ReferenceEquals(_selection.Channel, channel))
            {
                channel.ShowClipLineForChannel(true);
                // The clip line is stored relative to the channel, not the panel.
                channel.ClipLineOffset = (_offset.Y - point.Y) - channel.GetRelativeVerticalOffset();
                channel.InvalidateVisual();
                if (ClipSet != null) ClipSet(this, EventArgs.Empty);
                return;
            }
            HighlightedChannel = channel;
            // The anchor is clamped so a press left of sample 0 starts at sample 0.
            _selectionAnchor = Math.Max(0, SampleAt(point));
            _isSelecting = true;
            // Capture keeps move and release events arriving when the pointer leaves the panel
            // mid-drag.
            CaptureMouse();
            // A click selects the channel; dragging then spans the samples (Ctrl adds the channel).
            RequestAddToSelection(channel, (Keyboard.Modifiers & ModifierKeys.Control) != 0);
            // Raised with the selection as sender.
            if (SelectionStarted != null) SelectionStarted(_selection, EventArgs.Empty);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_isSelecting || _selection == null) return;
            int sample = Math.Max(0, SampleAt(e.GetPosition(this)));
            // While the pointer stays on the anchor and SelectionStart is -1, nothing is set, so a
            // click without a drag leaves the range unset; once a range exists, returning to the
            // anchor shrinks it to that single sample.
            if (sample == _selectionAnchor && _selection.SelectionStart == -1) return;
            // Min and max make a leftward drag work: anchor 300, pointer at 250 gives 250 to 300.
            _selection.UpdateHorizontalDimensions(Math.Min(_selectionAnchor, sample), Math.Max(_selectionAnchor, sample));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            // Only a press that started a selection is finished here; annotation and clip presses
            // return early.
            if (!_isSelecting) return;
            _isSelecting = false;
            ReleaseMouseCapture();
            if (SelectionEnded != null) SelectionEnded(_selection, EventArgs.Empty);
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            Point point = e.GetPosition(this);
            // The right button is always included; left and middle are added if held at release.
            MouseButtonsPressed buttons = MouseButtonsPressed.RightButton;
            if (e.LeftButton == MouseButtonState.Pressed) buttons |= MouseButtonsPressed.LeftButton;
            if (e.MiddleButton == MouseButtonState.Pressed) buttons |= MouseButtonsPressed.MiddleButton;
            ChannelCanvas channel = ChannelAt(point);
            // At most one channel, the one whose lane is under the point.
            List<ChannelCanvas> under = channel != null ? new List<ChannelCanvas> { channel } : new List<ChannelCanvas>();
            if (ChartRightClick != null) ChartRightClick(this, new ChartClickEventArgs(buttons, point, under));
        }

        #endregion

        #region Layers and printing

        /// <summary>The height kept free under the lanes for the question labels.</summary>
        public double BottomMargin
        {
            get { return _bottomMargin; }
            set
            {
                _bottomMargin = value;
                // The lanes and the virtual height depend on the margin, so the layout is redone.
                InvalidateArrange();
            }
        }

        public Thickness ChartBorderThickness
        {
            get { return _paper.BorderThickness; }
            set { _paper.BorderThickness = value; }
        }

        public WatermarkOptions WatermarkOptions
        {
            get { return _paper.WatermarkOptions; }
            set
            {
                _paper.WatermarkOptions = value;
                _paper.InvalidateVisual();
            }
        }

        public bool IsGridVisible
        {
            get { return _grid.IsGridVisible; }
            set
            {
                _grid.IsGridVisible = value;
                _grid.InvalidateVisual();
            }
        }

        public void EnterPrintingMode(ChartPrintOptions cpo)
        {
            // Entering again while printing keeps the saved screen view and only passes the
            // options on.
            if (_chartState != ChartState.Printing)
            {
                _stateBeforePrinting = _chartState;
                _offsetBeforePrinting = _offset;
                _scaleBeforePrinting = _scaleX;
            }
            _chartState = ChartState.Printing;
            foreach (IVirtualViewport viewport in Viewports)
            {
                viewport.EnterPrintingMode(cpo);
            }
        }

        public void ExitPrintingMode()
        {
            // Does nothing unless printing.
            if (_chartState != ChartState.Printing) return;
            _chartState = _stateBeforePrinting;
            foreach (IVirtualViewport viewport in Viewports)
            {
                viewport.ExitPrintingMode();
            }
            // Pages pan, scale and arrange the chart to page sizes; give the screen its view back.
            SetScale(_scaleBeforePrinting, false);
            _offset = _offsetBeforePrinting;
            PushOffset();
            InvalidateMeasure();
            InvalidateArrange();
        }

        /// <summary>Draws every layer and visible trace, clipped to <paramref name="size"/>, into <paramref name="dc"/>.</summary>
        public void TakeSnapshot(DrawingContext dc, Size size)
        {
            // The clip pushed here is popped at the end; layers are drawn in the same order as on
            // screen and hidden channels are skipped.
            dc.PushClip(new RectangleGeometry(new Rect(size)));
            _paper.TakeSnapshot(dc);
            _grid.TakeSnapshot(dc);
            foreach (ChannelCanvas channel in Channels.Where(c => c.Visibility == Visibility.Visible))
            {
                channel.TakeSnapshot(dc);
            }
            _annotationLayer.TakeSnapshot(dc);
            dc.Pop();
        }

        private static void OnBackgroundBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas chart = (ChartCanvas)d;
            if (e.NewValue == null) return;
            // CloneCurrentValue gives the paper its own copy of the brush as it is now, so later
            // changes to the set brush object do not reach the paper.
            chart._paper.SetBackgroundBrush(((Brush)e.NewValue).CloneCurrentValue());
            chart._paper.InvalidateVisual();
        }

        private static void OnGridBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas chart = (ChartCanvas)d;
            // A null brush is ignored, keeping the last grid pen.
            if (e.NewValue == null) return;
            chart._grid.SetGridPen((Brush)e.NewValue);
            chart._grid.InvalidateVisual();
        }

        private static void OnChartEventsBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChartCanvas chart = (ChartCanvas)d;
            SolidColorBrush brush = e.NewValue as SolidColorBrush;
            if (brush == null) return;
            // The second colour is always black, whatever the brush.
            chart._grid.SetChartEventsColors(brush.Color, Colors.Black);
            chart._grid.InvalidateVisual();
        }

        #endregion
    }
}
