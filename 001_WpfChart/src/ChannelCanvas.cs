/*
 * Draws one acquired signal channel as a scrollable line and keeps the sample storage behind it.
 * Samples arrive through a proxy handed to a data provider: single values are queued under a lock
 * and appended on the dispatcher, while whole blocks are resampled to the chart frequency and
 * written by InterpolateData, which also rebuilds a moving-average baseline. Every change is
 * mirrored into an OptimizedPointCollection, and DefiningGeometry cuts the visible index range out
 * of it and maps it to screen space using the offset, scale and divider pushed in by the viewport
 * manager. OnRender draws from that range: the highlight band, the signal or its baseline, channel
 * edits, score windows, the clip line, the selection box and recentering marks. Gain and offset
 * changes pass through SignalTransformations, whose PropertyChanged notifications regenerate
 * points or move the channel's vertical offset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Linq;
using System.Reflection;
using System.Windows.Threading;


namespace WpfChart
{
	/// <summary>
	/// Class that is an optimized drawing surface for a physiological signal corresponding to
	/// a channel obtained from a hardware signal acquisition device.
	/// </summary>
	public class ChannelCanvas : FrameworkElement, IVirtualViewport, IAnnotationTarget, INotifyPropertyChanged
	{
		#region Private Fields

        /// <summary>
        /// Collection of points to store the input signal.  This is the master storage location for the signal.
        /// </summary>
		private List<Point> _points;
        /// <summary>
        /// Kept the same length as _points; InsertDataRange and InterpolateData write moving
        /// averages into it, while AddPointInternal appends the raw incoming values unchanged.
        /// </summary>
        private List<Point> _baselinePoints;

        /// <summary>
        /// Point storage collection implementing sparse optimization.  This is a secondary, optimized storage location for the signal points
        /// that is indexed off the original points and is used as the basis of all geometry that gets rendered visually.
        /// </summary>
		private OptimizedPointCollection _optimizedPoints;
		/// <summary>
		/// The Transform of this geometry maps raw points in LastPoint and FirstPoint;
		/// DefiningGeometry opens and returns it, and ArrangeOverride clears it when the arranged
		/// size is invalid.
		/// </summary>
		private StreamGeometry _lineGeometry;
        /// <summary>
        /// Point storage holding the applicable section of optimized point data.
        /// </summary>
		private OptimizedPointsRange _pointsRange;
        /// <summary>
        /// Point storage holding the applicable section of optimized point data after scaling, offset, and inversion transformations have been applied.
        /// </summary>
        private OptimizedPointsRange _pointsRangeTransformed;
        /// <summary>
        /// Warning indicator geometry
        /// </summary>
        private static PathGeometry _warningGlyphGeometry;

        /// <summary>
        /// Shared selection this channel belongs to; when non-null, OnRender draws the highlight
        /// band and uses the thicker highlight pen as if the channel were highlighted.
        /// </summary>
        private ChartSelection _selection;

        /// <summary>
        /// Tracks whether there is new point data requiring geometry recalculation
        /// </summary>
		private bool _geometryIsDirty = true;
        /// <summary>
        /// Tracks the 'end point' of the line
        /// </summary>
		private Point _lastPoint;

        /// <summary>
        /// Tracks the index for the next point to add
        /// </summary>
        private int _nextPointIndex=0;
        /// <summary>
        /// Sentinel object used to fire PropertyChanged event (this
        /// prevents excessive memory allocation since a new
        /// instance of PropertyChangesEventArgs doesn't need to be 
        /// created each time) when the Count property is changed.
        /// </summary>
        private static readonly PropertyChangedEventArgs CountPropertyChangedEventArgs = new PropertyChangedEventArgs("Count");

        // Holds the moniker string to use for the channel
        private FormattedText _ftChannelMoniker;
        private Brush _scoreWindowBrush;

        // Colors on the edit channel screen
        private List<ChannelEdit> _channelEdits = new List<ChannelEdit>();

        /// <summary>
        /// Holds user gain, user offset, lane offset and vertical scale factor; its PropertyChanged
        /// events drive HandleSignalTransformationNotification, and the same instance is handed to
        /// the optimized collection.
        /// </summary>
        private SignalTransformations _signalTransformation;
        /// <summary>
        /// Half-second timer whose tick stops it and repaints; it is stopped at construction, so it
        /// only fires after something starts it.
        /// </summary>
        private DispatcherTimer _clipLineTimer;
        /// <summary>
        /// Clip threshold in gained signal units; ShowClipLineForChannel resets it to zero and the
        /// ClipLineOffset setter clamps it to the scaled metrics range.
        /// </summary>
        private double _clipLineOffset;
        private bool _clipLineOn;
        /// <summary>
        /// Number of appended points since the last scroll request; AddPointInternal scrolls and
        /// resets it once it reaches three.
        /// </summary>
        private int refreshCount;
        private bool _isHighlight;
        private RectangleGeometry _clipGeometry = new RectangleGeometry();
        private Rect _clipRectangle = new Rect(0.0, 0.0, 0.0, 0.0);
        /// <summary>
        /// Multiplies every signal Y before it is added to a screen Y, so larger values are drawn
        /// higher because screen Y grows downward.
        /// </summary>
        private int _verticalInvert = -1;
        private List<ScoreWindowVisualBase> _scoreWindows = new List<ScoreWindowVisualBase>();
        /// <summary>
        /// Screen position of sample index zero (X) and of the channel's vertical reference (Y);
        /// set from the viewport manager and by UpdateVirtualOffset.
        /// </summary>
        private Point _virtualOffset;
        /// <summary>
        /// Left edge of the plotting area; the clip rectangle, visible-range calculation,
        /// score-window clip and clip line all start here.
        /// </summary>
        private double _dividerX;
        private Size _virtualSize;
        private RenderTargetBitmap _renderTargetBitmap;
        /// <summary>
        /// Pixels per sample; a sample with index i is drawn at _virtualOffset.X + i * _scaleX.
        /// </summary>
        private double _scaleX = 1.0;
        /// <summary>
        /// Caps Count and limits scrolling and score-window drawing to samples before this index;
        /// int.MaxValue means no cap until a manager supplies one.
        /// </summary>
        private int _pointsLimit = int.MaxValue;
        /// <summary>
        /// Non-null while printing: the highlight band and selection box are suppressed, and a
        /// black-and-white option switches the signal to the printing pen.
        /// </summary>
        private ChartPrintOptions _printOptions;
		#endregion

		#region Construction
		/// <summary>
		/// Static Constructor
		/// </summary>
		static ChannelCanvas()
		{
            // Every Visibility change on a ChannelCanvas goes through VisibilityPropertyChanged,
            // which forces the parent to re-arrange.
            VisibilityProperty.OverrideMetadata(typeof(ChannelCanvas),
                new FrameworkPropertyMetadata(new PropertyChangedCallback(ChannelCanvas.VisibilityPropertyChanged)));

            // Parses the path once for the whole class and converts it to an outlined PathGeometry
            // at a relative tolerance of 0.001; OnRenderScoreWindows clones it for each error
            // window.
            _warningGlyphGeometry = ((StreamGeometry)Geometry.Parse( "M19.64,16.36L11.53,2.3A1.85,1.85,0,0,0,10,1.21A1.85,1.85,0,0,0,8.48,2.3L0.36,16.36C-0.48,17.81,0.21,19,1.88,19L18.12,19C19.79,19,20.48,17.81,19.64,16.36z M11,16L9,16 9,14 11,14z M11,12L9,12 9,6 11,6z" )).GetOutlinedPathGeometry( 0.001, ToleranceType.Relative );
            // Nonzero fill makes every region enclosed by the outlined figures paint with the fill
            // brush.
            _warningGlyphGeometry.FillRule = FillRule.Nonzero;
            // Frozen so the shared static geometry cannot be changed and can be cloned cheaply per
            // draw.
            _warningGlyphGeometry.Freeze();
        }

        /// <summary>
        ///  Constructor
		/// </summary>
		public ChannelCanvas()
			: base()
		{
            // Fill paints the inside of the selection box; it is frozen after lowering its opacity
            // so the brush is fixed for drawing.
            Fill = new SolidColorBrush( Colors.LightSteelBlue );
			Fill.Opacity = 0.35;
            Fill.Freeze();
			// Overrides the SharesProperty default of 10 as a local value, which runs
			// OnSharesChanged.
			Shares = 1;

            // Metrics start with zero Min and Max, so Height is zero until the Metrics setter is
            // called.
            _channelMetrics = new ChannelMetrics( 0.0, 0.0, 0.5 );
            _scoreWindowBrush = new SolidColorBrush( Color.FromArgb( 0xff, 0xff, 0xff, 0x00 ) );
            _scoreWindowBrush.Opacity = 0.5;
            _scoreWindowBrush.Freeze();

			_lineGeometry = new StreamGeometry();

			_points = new List<Point>();
            _baselinePoints = new List<Point>();
            _optimizedPoints = new OptimizedPointCollection();
            // ChannelMoniker is still null during construction, so the collection name starts
            // empty and is replaced by the ChannelMoniker setter.
            _optimizedPoints.Name = ChannelMoniker ?? "";
            // Regeneration of the optimized collection is the signal for geometry rebuild and
            // repaint, handled in OptimizedPointsRegenerated.
            _optimizedPoints.PointsRegenerated += OptimizedPointsRegenerated;

            _signalTransformation = new SignalTransformations(this);
            _signalTransformation.PropertyChanged += HandleSignalTransformationNotification;
            // The optimized collection receives the same transformation instance this canvas reads
            // from, so both see one gain and offset state.
            _optimizedPoints.SignalTransformations = _signalTransformation;
            _optimizedPoints.ScaleX = _scaleX;

            // The virtual size is still zero here, so the clip starts empty and nothing shows
            // until UpdateVirtualSize and UpdateDividerLocation set a real rectangle.
            _clipRectangle.Width = _virtualSize.Width;
            _clipRectangle.Height = _virtualSize.Height;
            _clipGeometry.Rect = _clipRectangle;
            Clip = _clipGeometry;
            ClipToBounds = true;

            // This DispatcherTimer constructor starts the timer, so the next line stops it right
            // away; ticks run on this element's dispatcher.
            _clipLineTimer = new DispatcherTimer( new TimeSpan( 0, 0, 0, 0, 500 ), DispatcherPriority.Normal, clipLine_TimerTick, Dispatcher );
            _clipLineTimer.Stop();
            // The element takes no mouse hits of its own; proximity to the line is computed by
            // GetClosestPoint, IsPointOnLine and GetProximityPoint.
            IsHitTestVisible = false;
            OptimizationMode = OptimizationMode.Balanced;
		}

        /// <summary>
        /// Dispatches on the changed property name: user gain and vertical scale factor change
        /// plotted amplitude, so the optimized points are rebuilt from raw data and
        /// SignalVisualGain is announced; user offset only forwards a SignalOffset notification;
        /// lane offset does nothing here; total offset moves the channel.
        /// </summary>
        private void HandleSignalTransformationNotification(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SignalTransformations.UserGainPropertyName)
            {
                _optimizedPoints.RegeneratePoints(_points);
                OnSignalVisualGainChanged();
            }
            else if (e.PropertyName == SignalTransformations.UserOffsetPropertyName)
            {
                NotifyPropertyChanged(SignalOffsetPropertyChangedEventArgs);
            }
            else if (e.PropertyName == SignalTransformations.VerticalScaleFactorPropertyName)
            {
                _optimizedPoints.RegeneratePoints(_points);
                OnSignalVisualGainChanged();
            }
            else if (e.PropertyName == SignalTransformations.LaneOffsetPropertyName)
            {
            }
            else if (e.PropertyName == SignalTransformations.TotalOffsetPropertyName)
            {
                // Screen Y of the channel zero is the virtual Y plus the inverted total offset;
                // for example a virtual Y of 100 and a TotalOffset of 20 give 100 + 20 * -1 = 80.
                InternalSetChannelVerticalOffset(_virtualOffset.Y + (_signalTransformation.TotalOffset * _verticalInvert));
                InvalidateVisual();
            }
        }
		#endregion


		#region Virtual-Linked Dependency Properties

        /// <summary>
        /// Gets the number of total points in the local collection
        /// </summary>
        public int Count { get { return Math.Min(_points.Count, _pointsLimit); } }

		/// <summary>
		/// Dependency property whose registered default is 10; each change is re-announced through
		/// PropertyChanged as "Shares".
		/// </summary>
		public int Shares
		{
			get { return (int)GetValue( SharesProperty ); }
			set { SetValue( SharesProperty, value ); }
		}

		/// <summary>
		/// Exceptions whose TargetSite is this method are dropped, while any thrown inside a
		/// PropertyChanged handler has a different TargetSite and is rethrown.
		/// </summary>
		static void OnSharesChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			if( d is ChannelCanvas )
			{
                try
                {
                    if ((d as ChannelCanvas).PropertyChanged != null)
                    {
                        (d as ChannelCanvas).PropertyChanged( d, new PropertyChangedEventArgs( "Shares" ) );
                    }
                }
                catch (Exception ex)
                {
                    if (ex.TargetSite != MethodInfo.GetCurrentMethod())
                    {
                        throw;
                    }
                }
			}
		}

        /// <summary>
        /// Applies the requested mode to the optimized collection and rebuilds it only when the
        /// collection's mode actually changes.
        /// </summary>
        static void OnOptimizationModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ChannelCanvas)
            {
                ChannelCanvas cc = d as ChannelCanvas;
                OptimizationMode desiredMode = (OptimizationMode)e.NewValue;
                // RecordingOnly is downgraded to Balanced when a viewport manager exists and is
                // not recording; with no manager attached the RecordingOnly request is kept.
                if (desiredMode == OptimizationMode.RecordingOnly)
                {
                    if (cc.ViewportManager != null && (cc.ViewportManager.ChartState != ChartState.Recording))
                    {
                        desiredMode = OptimizationMode.Balanced;
                    }
                }
                if (desiredMode != cc._optimizedPoints.OptimizationMode)
                {
                    cc._optimizedPoints.OptimizationMode = desiredMode;
                    cc._optimizedPoints.RegeneratePoints(cc._points);
                }
            }
        }

        /// <summary>
        /// Lives on the optimized collection; switching it rebuilds the points, and OnRender also
        /// uses it to choose between metric bounds and observed extremes for the highlight band.
        /// </summary>
        public bool AutoFitEnabled
        {
            get { return _optimizedPoints.AutoFitEnabled; }
            set
            {
                if (_optimizedPoints.AutoFitEnabled != value)
                {
                    _optimizedPoints.AutoFitEnabled = value;
                    _optimizedPoints.RegeneratePoints(_points);
                }
            }
        }

        /// <summary>
        /// Same pattern as AutoFitEnabled: the collection holds the value and a change triggers a
        /// full regeneration from _points.
        /// </summary>
        public AutoCenterMode AutoCenterMode
        {
            get { return _optimizedPoints.AutoCenterMode; }
            set
            {
                if (_optimizedPoints.AutoCenterMode != value)
                {
                    _optimizedPoints.AutoCenterMode = value;
                    _optimizedPoints.RegeneratePoints(_points);
                }
            }
        }

        public string SignalDescriptor { get; set; }
        public List<string> MultiplexedSignalDescriptors { get; set; }

        /// <summary>
        /// Returns the cached frozen pen, or null while Stroke is unset or the thickness is NaN or
        /// zero.
        /// </summary>
        public Pen Pen { get { return GetPen(); } }


        /// <summary>
        /// Set by DefiningGeometry to the number of samples that fit between the divider and the
        /// right edge.
        /// </summary>
        public int NoPointsVisible { get; private set; }
        /// <summary>
        /// Set by DefiningGeometry to the count of optimized points in the visible range, which can
        /// be far fewer than NoPointsVisible.
        /// </summary>
        public int NoPointsDrawn { get; private set; }


        /// <summary>
        /// Raises PropertyChanged with a shared args instance; exceptions raised by this method
        /// itself are dropped, but those coming out of handlers are rethrown because their
        /// TargetSite differs.
        /// </summary>
        private void NotifyPropertyChanged(PropertyChangedEventArgs property)
		{
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, property);
                }
            }
            catch (Exception ex)
            {
                if (ex.TargetSite != MethodInfo.GetCurrentMethod())
                {
                    throw;
                }
            }
		}
		#endregion

		#region Points Collection and related methods

    /// <summary>
    /// Sets the current list of ChannelEdit objects
    /// </summary>
    /// <param name="edits"></param>
    public void SetChannelEdits( IEnumerable<ChannelEdit> edits )
    {
        // Keeps a private copy ordered by Onset with a stable sort, so later changes to the
        // caller's sequence do not affect drawing.
        _channelEdits = new List<ChannelEdit>( edits.OrderBy( ce => ce.Onset ) );
        InvalidateVisual(); // This isn't ideal for an annotation list that can hold a large number of entries
    }

		/// <summary>
		/// Copies data from the channel internal storage into a destination buffer
		/// </summary>
		/// <param name="destinationBuffer">The buffer to which to copy the data</param>
		/// <param name="destinationIndex">The starting index into the destination buffer</param>
		/// <param name="sourceIndex">The starting index from the data in the channel</param>
		/// <param name="count">The number of points to copy</param>
		public void CopyDataToArray( double[] destinationBuffer, int destinationIndex, int sourceIndex, int count )
		{
			// Requires destinationIndex + count slots; for example a 100-element buffer with
			// destinationIndex 90 takes at most 10 values.
			if( destinationBuffer.Length < count + destinationIndex )
			{
				throw new OverflowException( "The destination buffer is too small" );
			}
			// Checks against the full stored list, not Count, so samples beyond the points limit
			// can be copied.
			if( sourceIndex + count > _points.Count )
			{
				throw new IndexOutOfRangeException( "There are not enough data points to copy" );
			}
			// Only Y values are copied; X indices are dropped, so the destination holds plain
			// sample values in order.
			for( int idx = sourceIndex; idx < sourceIndex + count; ++idx )
			{
				destinationBuffer[destinationIndex + idx - sourceIndex] = _points[idx].Y;
			}
		}

		/// <summary>
		/// Copies data from the channel internal storage into a destination buffer
		/// </summary>
		/// <param name="destinationBuffer">The buffer to which to copy the data</param>
		/// <param name="destinationIndex">The starting index into the destination buffer</param>
		/// <param name="sourceIndex">The starting index from the data in the channel</param>
		/// <param name="count">The number of points to copy</param>
		/// <param name="targetFrequency">The number of samples per second contained in the destination buffer after the data would be interpolated</param>
		public void CopyInterpolatedDataToArray( double[] destinationBuffer, int destinationIndex, int sourceIndex, int count, int targetFrequency )
		{
			// With no viewport manager the chart rate is taken as 40 samples per second, the same
			// default used by InterpolateData and InsertDataRange.
			int sourceFrequency = 40;
			if( ViewportManager != null )
			{
				sourceFrequency = ViewportManager.Frequency;
			}
			// Divides both rates by common factors to get the smallest block ratio; for 250 and
			// 100 it divides by 2 to 125 and 50, steps the divisor to 5, then divides twice to 5
			// and 2, so every 5 stored samples become 2 output samples.
			int divisor = 2;
            while ( divisor <= sourceFrequency && divisor <= targetFrequency)
            {
				if( sourceFrequency % divisor == 0 && targetFrequency % divisor == 0 )
				{
                    sourceFrequency /= divisor;
                    targetFrequency /= divisor;
                }
				else
				{
				    ++divisor;
				}
			}
            
            // The needed length uses integer division after reduction; with a 5:2 ratio, 100
            // samples need 100 * 2 / 5 = 40 slots past destinationIndex.
            if (destinationBuffer.Length < count * targetFrequency / sourceFrequency + destinationIndex)
			{
				throw new OverflowException( "The destination buffer is too small" );
			}
			if( sourceIndex + count > _points.Count )
			{
				throw new IndexOutOfRangeException( "There are not enough data points to copy" );
			}
			// Walks one block per iteration while the block's first source offset stays inside
			// count.
			for( int idx = 0; idx * sourceFrequency < count; ++idx )
			{
				// A target of 1 after reduction is pure decimation: only the first sample of each
				// source block is kept.
				if( targetFrequency == 1 )
				{
					destinationBuffer[destinationIndex + idx] = _points[sourceIndex + idx * sourceFrequency].Y;
				}
				else
				{
					// This is the ratio that the earlier sample frequency must be expanded to compare with the later sample frequency
					double ratio = (double)(sourceFrequency) / (double)(targetFrequency);

					// The first output of each block is the block's first stored sample; the inner
					// loop fills the remaining targetFrequency - 1 outputs.
					destinationBuffer[destinationIndex + idx * targetFrequency] = _points[sourceIndex + idx * sourceFrequency].Y;
					// Output idxInt of the block sits idxInt * ratio samples into the block, and
					// its value is a linear blend of the stored samples on either side; with ratio
					// 0.4 and neighbours 10 and 20, idxInt 1 gives 10 + 0.4 * 10 = 14.
					for( int idxInt = 1; idxInt < targetFrequency; ++idxInt )
					{
						int lowerIndex = (int)Math.Floor( sourceIndex + idx * sourceFrequency + idxInt * ratio );
						int upperIndex = (int)Math.Ceiling( sourceIndex + idx * sourceFrequency + idxInt * ratio );
						// Once the right neighbour runs past the stored data, the remaining raw
						// samples are copied one to one into the following slots and the block
						// ends.
						if( upperIndex >= _points.Count )
						{
							for( int jdx = destinationIndex + idx * targetFrequency + 1; jdx < destinationBuffer.Length && lowerIndex < _points.Count; ++jdx, ++lowerIndex )
							{
								destinationBuffer[jdx] = _points[lowerIndex].Y;
							}
							break;
						}
						// Stops the block when the next output slot would fall outside the
						// destination buffer.
						if( destinationIndex + idx * targetFrequency + idxInt >= destinationBuffer.Length )
						{
							break;
						}
						destinationBuffer[destinationIndex + idx * targetFrequency + idxInt] =
                            _points[lowerIndex].Y + ((idxInt * ratio - (int)(idxInt * ratio)) * (_points[upperIndex].Y - _points[lowerIndex].Y));
					}
				}
			}
		}

        /// <summary>
        /// Adds a datum value to the back of the collection
        /// </summary>
        /// <param name="dataValue"></param>
		private void AddPoint( double dataValue )
		{
            // X comes from a running counter that only ClearPoints resets, not from _points.Count;
            // the value is queued and appears in _points only after the dispatcher drains the
            // queue.
            EnquePoint(new Point(_nextPointIndex++, dataValue));
		}
        
		/// <summary>
		/// Clears all points in the channel
		/// </summary>
		internal void ClearPoints()
		{
            // Runs the clear on the UI thread; calls from other threads block on Dispatcher.Invoke
            // until it has run there.
            if (CheckAccess())
            {
                // Resets the X counter for queued points and drops score windows and channel edits
                // along with the samples.
                _nextPointIndex = 0;
                ClearPointsInternalCore();
                _scoreWindows.Clear();
                _channelEdits.Clear();
            }
            else
            {
                Dispatcher.Invoke(new Action(ClearPoints));
            }
		}

		private void ReplaceDataRange( double[] data, int destinationIndex, int count, int sourceFrequency, double gain, double offset )
		{
            // Replacement without channel edits; the edit list is left as it is.
            ReplaceDataRange( data, destinationIndex, count, sourceFrequency, gain, offset, null );
        }

        /// <summary>
        /// Overwrites stored samples in place with the resampled block; the list must already be
        /// long enough, otherwise InterpolateData throws OverflowException, and Count is not
        /// re-announced because the length does not change.
        /// </summary>
        private void ReplaceDataRange(double[] data, int destinationIndex, int count, int sourceFrequency, double gain, double offset, 
                                      IEnumerable<ChannelEdit> edits)
		{
			InterpolateData( data, destinationIndex, 0, count, sourceFrequency, gain, offset );

            // Count is capped by the points limit, so the end point is the last sample shown
            // rather than the last stored.
            _lastPoint = Count > 0 ? _points[Count-1] : new Point(0, 0);

            // A full regeneration from _points rebuilds every optimized point, since the edited
            // block can be anywhere.
            _optimizedPoints.RegeneratePoints(_points);
            if (edits != null)
            {
                // Edits are replaced only when a list is supplied; SetChannelEdits also triggers a
                // repaint.
                SetChannelEdits(edits);
            }
            // Each score window recomputes its vertical extent because the samples beneath it may
            // have changed.
            for (int x = 0; x < _scoreWindows.Count; x++)
            {
                _scoreWindows[x].RecalculateMinMax();
            }
            // The redraw happens here only when no viewport manager is attached or the chart is
            // idle. While recording, repaint is driven by the incoming point flow.
            if ((ViewportManager == null) || (ViewportManager.ChartState == ChartState.Idle))
            {
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Opens room for the resampled block and fills it; destinationIndex may equal the current
        /// length, which appends.
        /// </summary>
        private void InsertDataRange( double[] data, int destinationIndex, int count, int sourceFrequency, double gain, double offset )
		{
			if( destinationIndex < 0 || destinationIndex > _points.Count )
			{
				throw new IndexOutOfRangeException( "The destination index must be positive, and lesser or equal to the number of points in the channel." );
			}
			// Slots are sized by the unreduced rates; 100 samples at 250 per second into a 100 per
			// second chart need 100 * 100 / 250 = 40 slots.
			int numInterpolatedPoints = count * (ViewportManager != null ? ViewportManager.Frequency : 40) / sourceFrequency;
			// When appending, placeholder points are added to both lists so they stay the same
			// length.
			if( destinationIndex == _points.Count )
			{
				for( int idx = 0; idx < numInterpolatedPoints; ++idx )
				{
					_points.Add( new Point( 0, 0 ) );
                    _baselinePoints.Add(new Point(0, 0));
				}
			}
			else
			{
				// Inserting in the middle puts the same zero points into both lists before
				// InterpolateData overwrites them.
				Point[] newData = new Point[numInterpolatedPoints];
				for( int idx = 0; idx < numInterpolatedPoints; ++idx )
				{
					newData[idx] = new Point( 0, 0 );
				}
				_points.InsertRange( destinationIndex, newData );
                _baselinePoints.InsertRange(destinationIndex, newData);
            }
			// Callers pass source index 0, so the block is read from the start of data.
			InterpolateData( data, destinationIndex, 0, count, sourceFrequency, gain, offset );

            _lastPoint = Count > 0 ? _points[Count - 1] : new Point(0, 0);

            _optimizedPoints.RegeneratePoints(_points);
            // The length has changed, so Count is announced here, unlike in ReplaceDataRange.
            NotifyPropertyChanged(CountPropertyChangedEventArgs);
            if ((ViewportManager == null) || (ViewportManager.ChartState == ChartState.Idle))
            {
                InvalidateVisual();
            }
        }

		/// <summary>
		/// Resamples srcBuffer from srcFrequency to the chart rate, applies value * gain + offset,
		/// and writes into _points starting at destinationIndex; it also rebuilds the whole
		/// baseline and restarts the global extremes.
		/// </summary>
		private void InterpolateData( double[] srcBuffer, int destinationIndex, int sourceIndex, int count, int srcFrequency, double gain, double offset )
		{
			int sourceFrequency = srcFrequency;
			// Chart rate defaults to 40 samples per second without a viewport manager.
			int destFrequency = 40;
			if (ViewportManager != null)
			{
				destFrequency = ViewportManager.Frequency;
			}

			// Same common-factor reduction as CopyInterpolatedDataToArray; for a 200 source rate
			// and 100 chart rate it ends at 2:1.
			int divisor = 2;
            while ( divisor <= sourceFrequency && divisor <= destFrequency)
            {
				if( sourceFrequency % divisor == 0 && destFrequency % divisor == 0 )
				{
                    sourceFrequency /= divisor;
                    destFrequency /= divisor;
				}
				else
				{
					++divisor;
				}
			}
			// The target span destinationIndex + count * destFrequency / sourceFrequency must
			// already exist in _points.
			if( _points.Count < count * destFrequency / sourceFrequency + destinationIndex )
			{
				throw new OverflowException( "The destination buffer is too small" );
			}
			// The source block sourceIndex .. sourceIndex + count - 1 must lie inside srcBuffer.
			if( sourceIndex + count > srcBuffer.Length )
			{
				throw new IndexOutOfRangeException( "There are not enough data points in the source buffer to copy" );
			}

			// Minimum and maximum points initialized
			_globalMin = new Point( 0.0, double.MaxValue );
			// Extremes restart here, so afterwards they cover only the samples this call writes
			// through the decimation path or at block starts, not earlier data.
			_globalMax = new Point( 0.0, double.MinValue );

			// The loop bound is the target range, count rescaled to the chart rate, so it walks
			// blocks until that range runs out. The index checks inside keep each block within
			// the source buffer.
			int targetCount = count * destFrequency / sourceFrequency;
			for( int idx = 0; idx * destFrequency < targetCount; ++idx )
			{
				if( destFrequency == 1 )
				{
                    // Decimation picks the first sample of each source block; for a 2:1 ratio,
                    // source samples 0, 2, 4 land in slots destinationIndex, +1, +2.
                    int index = sourceIndex + idx * sourceFrequency;
                    if (index < srcBuffer.Length)
                    {
                        // Gain and offset are applied per sample before storing; X is set to the
                        // slot index so X always equals the position in the list.
                        double newY = srcBuffer[index] * gain + offset;
                        _points[destinationIndex + idx] = new Point(destinationIndex + idx, newY);
                        // Update maximum and minimum
                        if (_globalMin.Y > newY)
                        {
                            _globalMin = _points[destinationIndex + idx];
                        }
                        if (_globalMax.Y < newY)
                        {
                            _globalMax = _points[destinationIndex + idx];
                        }
                    }
                }
				else
				{
					// This is the ratio that the earlier sample frequency must be expanded to compare with the later sample frequency
					double ratio = (double)sourceFrequency / (double)destFrequency;

					// Block start for the interpolating path, stored and checked against the
					// extremes like the decimation path.
					double firstInterpolatedY = srcBuffer[sourceIndex + idx * sourceFrequency] * gain + offset;
					_points[destinationIndex + idx * destFrequency] = new Point( destinationIndex + idx * destFrequency, firstInterpolatedY );
					// Update minimum and maximum
					if( _globalMin.Y > firstInterpolatedY )
					{
						_globalMin = _points[destinationIndex + idx * destFrequency];
					}
					if( _globalMax.Y < firstInterpolatedY )
					{
						_globalMax = _points[destinationIndex + idx * destFrequency];
					}

					// Interpolated slots use source positions idx * sourceFrequency + idxInt *
					// ratio; sourceIndex is not added, which matches the callers passing 0.
					for( int idxInt = 1; idxInt < destFrequency; ++idxInt )
					{
						int lowerIndex = (int)Math.Floor( idx * sourceFrequency + idxInt * ratio );
						int upperIndex = (int)Math.Ceiling( idx * sourceFrequency + idxInt * ratio );
						// Near the end of the source the remaining raw samples are copied one per
						// slot until either list runs out, then the block ends.
						if( upperIndex >= srcBuffer.Length )
						{
							for( int jdx = destinationIndex + idx * destFrequency + 1; jdx < _points.Count && lowerIndex < srcBuffer.Length; ++jdx, ++lowerIndex )
							{
								_points[jdx] = new Point( jdx, srcBuffer[lowerIndex] * gain + offset );
							}
							break;
						}
						// Ends the block if the slot lies past the end of _points.
						if( destinationIndex + idx * destFrequency + idxInt >= _points.Count )
						{
							break;
						}
						// Blends the two neighbours by the fractional part of idxInt * ratio, then
						// applies gain and offset; for neighbours 1.0 and 3.0, fraction 0.5, gain
						// 2 and offset 0 this gives (1 + 0.5 * 2) * 2 = 4.
						_points[destinationIndex + idx * destFrequency + idxInt] =
                            new Point(destinationIndex + idx * destFrequency + idxInt,
                                     (srcBuffer[lowerIndex] + ((idxInt * ratio - (int)(idxInt * ratio))
                                     * (srcBuffer[upperIndex] - srcBuffer[lowerIndex]))) * gain + offset);
					}
				}
			}

			// One can see that when upsampling, some points might not be updated (replaced) and retain their old value
			// This section ensures that the last few points retain their correct value
			_points[destinationIndex + targetCount - 1] = new Point( destinationIndex + targetCount - 1, srcBuffer[sourceIndex + count - 1] * gain + offset );

			//Prepare the baseline
			double summation = 0;
			// Baseline window length is 3.3 seconds of chart samples, at least 1; at 100 samples
			// per second it is 330.
			int interval = Math.Max((int)(((ViewportManager?.Frequency ?? 40) * 3.3)), 1);
			// Initialization of the baseline for the first few points
            for( int idx = 0; idx < _points.Count && idx < interval; ++idx )
            {
                // Warm-up: for the first interval samples the baseline is the mean of all samples
                // so far, so sample 0 equals itself and sample 1 is the mean of two.
                summation += _points[idx].Y;
                Point p = _points[idx];
                p.Y = summation / (idx + 1);
                _baselinePoints[idx] = p;
            }

			// After warm-up the baseline is a sliding mean over the last interval samples; with
			// interval 3 and values 3, 6, 9, 12 the baseline is 3, 4.5, 6, then (6 + 9 + 12) / 3 =
			// 9, and this runs over the whole list on every call.
			for (int idx = interval; idx < _points.Count; ++idx)
			{
				summation += _points[idx].Y;
				summation -= _points[idx - interval].Y;
				Point p = _points[idx];
				p.Y = summation / interval;
				_baselinePoints[idx] = p;
            }
		}
        /// <summary>
        /// Sentinel start values so the first real sample replaces both extremes.
        /// </summary>
        private Point _globalMin = new Point(0.0, double.MaxValue);
        private Point _globalMax = new Point(0.0, double.MinValue);

		/// <summary>
		/// Empties both point lists and the optimized collection, restarts the extremes and
		/// announces Count; callers handle the index counter and overlays.
		/// </summary>
		private void ClearPointsInternalCore()
		{
			_points.Clear();
            _baselinePoints.Clear();
			_globalMin = new Point( 0.0, double.MaxValue );
			_globalMax = new Point( 0.0, double.MinValue );
			_optimizedPoints.Clear();
            NotifyPropertyChanged( CountPropertyChangedEventArgs );
		}

        /// <summary>
        /// Adds a new point to the queue of points for this channel
        /// </summary>
        /// <param name="point"></param>
        private void EnquePoint(Point point)
        {
            // The queue is its own lock, shared with DequePoints, so acquisition threads and the
            // UI thread never touch it at the same time.
            lock (_pts)
            {
                // A drain is scheduled only when the queue goes from empty to one item; later
                // points join the pending drain, so at most one drain is scheduled per burst.
                _pts.Enqueue(point);
                if (_pts.Count == 1)//Start polling only if there are new added items
                    Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(AddPointInternal));
            }
        }
        #endregion

        /// <summary>
        /// Runs on the UI thread at ContextIdle priority, after rendering and input work, and moves
        /// every queued point into the stores at once.
        /// </summary>
        protected void AddPointInternal()
        {
		
            int npts = 0;
            // The old length marks where the new points start, so the loops below index them as
            // count + x.
            int count = _points.Count;
            IEnumerable<Point> newPoints = DequePoints(out npts) ;
            _points.AddRange(newPoints);
            // The baseline list receives raw values here; moving averages are only recomputed by
            // InterpolateData.
            _baselinePoints.AddRange(newPoints);

            // An empty drain leaves everything unchanged, including the dirty flag and the Count
            // notification.
            if (npts == 0)
            {
                return;
            }
            // New points extend the global extremes and are fed to the optimized collection one by
            // one instead of regenerating it.
            for (int x = 0; x < npts; x++)
            {
                if (_globalMin.Y > _points[count + x].Y)
                {
                    _globalMin = _points[count + x];
                }
                if (_globalMax.Y < _points[count + x].Y)
                {
                    _globalMax = _points[count + x];
                }
                _optimizedPoints.Add(_points[count + x]);
            }
            refreshCount += npts;
            // We want to wait for several points to update display to get a faster and smoother rendering
            if (refreshCount >= 3)
            {
                refreshCount = 0;
                // The last stored point becomes the end point and is scrolled into view, then
                // adorners are redrawn against it.
                _lastPoint = _points[_points.Count - 1];
                EnsurePointIsVisible(_lastPoint);
                InvalidateAdorners();
            }
            // Marked dirty on every drain, so DefiningGeometry rebuilds the visible range on the
            // next render even between scroll requests.
            _geometryIsDirty = true;
            NotifyPropertyChanged(CountPropertyChangedEventArgs);

        }
		/// <summary>
		/// Removes and returns all points currently waiting in the queue
		/// </summary>
		private IEnumerable<Point> DequePoints(out int nbrPointsDequeued)
		{
            // Takes a snapshot of everything queued under the lock; the array is sized to the
            // queue length, so the out count always equals its length.
            int count = 0;
			Point[] arrayPoints;
			lock (_pts)
			{
				arrayPoints = new Point[_pts.Count];
				while (_pts.Count > 0)//After we get all points currently in queue, we break;
					arrayPoints[count++] = _pts.Dequeue();
			}
            nbrPointsDequeued = count;
            return arrayPoints;
        }
        private Queue<Point> _pts = new Queue<Point>();

        #region Signal Properties

        private bool _isDigital = false;

        /// <summary>
        /// Resets user gain and offset, recomputes the vertical offset from the new total offset,
        /// rebuilds the points, repaints and announces the gain change, in that order.
        /// </summary>
        public void ResetGainAndOffset()
        {
            _signalTransformation.ResetUserGainAndOffset();
            InternalSetChannelVerticalOffset(_virtualOffset.Y + (_signalTransformation.TotalOffset * _verticalInvert));
            _optimizedPoints.RegeneratePoints(_points);
            InvalidateVisual();
            OnSignalVisualGainChanged();
        }

        /// <summary>
        /// Asks the viewport manager to add this channel, either joining the current selection or
        /// starting a new one depending on append; without a manager nothing happens.
        /// </summary>
        public void Select( bool append )
        {
            if (_viewportManager != null)
            {
                _viewportManager.RequestAddToSelection(this, append);
            }
        }

        /// <summary>
        /// Membership is read from the shared selection's channel list; setting true requests an
        /// appended add when not yet a member, and setting false requests removal when a selection
        /// exists; without a manager the setter does nothing.
        /// </summary>
        public bool IsSelected
        {
            get { return _selection != null ? _selection.Channels.Contains(this) : false; }
            set 
            {
                if (_viewportManager != null)
                {
                    if (value == true)
                    {
                        if (_selection == null || !_selection.Channels.Contains(this))
                        {
                            _viewportManager.RequestAddToSelection(this, true);
                            return;
                        }
                    }
                    if (_selection != null)
                    {
                        _viewportManager.RequestRemoveFromSelection(this);
                    }
                }
            }
        }

        /// <summary>
		/// Beginning the recentering immediately and recenters the channel points immediately
		/// </summary>
		/// 
		public void ForceRecenterNow()
		{
			// Passed straight to the optimized collection, which handles the recentering.
			_optimizedPoints.ForceRecenterNow();
		}

        ChannelMetrics _channelMetrics;
        /// <summary>
        /// Pushes Min and Max into the collection as cutoffs, rebuilds the points, and asks the
        /// manager to rearrange channels because Height is derived from these metrics.
        /// </summary>
        public ChannelMetrics Metrics
        {
            get { return _channelMetrics; }
            set
            {
                _channelMetrics = value;
                if (_optimizedPoints != null)
                {
                    _optimizedPoints.MinCutoff = _channelMetrics.Min;
                    _optimizedPoints.MaxCutoff = _channelMetrics.Max;
                    _optimizedPoints.RegeneratePoints(_points);
                }
                if (ViewportManager != null)
                {
                    ViewportManager.RequestRearangeChannels();
                }
            }
        }

        /// <summary>
        /// Used for paging the channel in and out of the physical buffers
        /// </summary>
        public bool IsDigital
        {
            get
            {
                return _isDigital;
            }
            set
            {
                // Must be set before a viewport manager is attached; afterwards the setter throws.
                if (ViewportManager != null)
                {
                    throw new InvalidOperationException( "The channel IsDigital property must be set before the channel is added to a chart" );
                }

                if (_isDigital != value)
                {
                    _isDigital = value;
                }
                // A digital channel always gets channel index 0; ChannelIndex has the same
                // precondition, so this also runs before a manager is attached.
                if( _isDigital )
                {
                    ChannelIndex = 0;
                }
            }
        }

        private int _digitalChannelIndex;
        /// <summary>
        /// Settable only before a viewport manager is attached; otherwise
        /// InvalidOperationException.
        /// </summary>
        public int DigitalChannelIndex
        {
            get
            {
                return _digitalChannelIndex;
            }
            set
            {
                if (ViewportManager != null)
                {
                    throw new InvalidOperationException("The channel digital index property must be set before the channel is added to a chart");
                }
                _digitalChannelIndex = value;
            }
        }

        /// <summary>
        /// Gets/sets the vertical offset used to position the signal on the drawing surface in relation to its default position
        /// </summary>
        public double SignalOffset
        {
            // Reads and writes the user offset on the transformation; the SignalOffset
            // notification comes back through HandleSignalTransformationNotification.
            get
            {
                return _signalTransformation.UserOffset;
            }
            set
            {
                _signalTransformation.UserOffset = value;
            }
        }
        /// <summary>
        /// Lane offset lives on the transformation; its notification is ignored by the handler, so
        /// it takes effect only through any total offset change the transformation reports.
        /// </summary>
        internal double SignalLaneOffset
        {
            get
            {
                return _signalTransformation.LaneOffset;
            }
            set
            {
                _signalTransformation.LaneOffset = value;
            }
        }

        /// <summary>
        /// Gets/sets the vertical scaling factor for the signal amplitude
        /// </summary>
        public double SignalVisualGain
        {
            get
            {
                return _signalTransformation.UserGain;
            }
            set
            {
                    // Changes of 0.001 or less are ignored, so 1.0 to 1.0005 does nothing, while a
                    // real change regenerates points through the transformation's notification.
                    if (Math.Abs(value - _signalTransformation.UserGain) > 0.001)
                    {
                        _signalTransformation.UserGain = value;
                    }
            }
        }

        /// <summary>
        /// Gets/sets the vertical scaling factor for the signal amplitude
        /// </summary>
        public double SignalVerticalScaleFactor
        {
            get
            {
                return _signalTransformation.VerticalScaleFactor;
            }
            set
            {
                // Same 0.001 tolerance as SignalVisualGain; larger changes regenerate points and
                // announce SignalVisualGain through the handler.
                if (Math.Abs(value - _signalTransformation.VerticalScaleFactor) > 0.001)
                {
                        _signalTransformation.VerticalScaleFactor = value;
                    }
            }
        }

        /// <summary>
        /// Announces SignalVisualGain with the same drop-own, rethrow-handler exception rule as
        /// NotifyPropertyChanged.
        /// </summary>
        private void OnSignalVisualGainChanged()
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("SignalVisualGain"));
                }
            }
            catch (Exception ex)
            {
                if (ex.TargetSite != MethodInfo.GetCurrentMethod())
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Gets/sets the vertical offset of the signal (applied after magnitude scaling) on the drawing surface in relation to its default position.
        /// </summary>
        private double m_channelVerticalOffset;
        /// <summary>
        /// The getter returns the last value stored by InternalSetChannelVerticalOffset; the setter
        /// does not store anything itself.
        /// </summary>
        public double ChannelVerticalOffset
        {
            get { return m_channelVerticalOffset; }
            set 
            {
                // Converts the requested screen move into a total offset change; from 80 with
                // virtual Y 100 and TotalOffset 20, setting 90 makes TotalOffset 20 + 10 * -1 =
                // 10, and the total offset notification then stores 100 + 10 * -1 = 90.
                if (Math.Abs(value - m_channelVerticalOffset) > 0.001)
                {
                    _signalTransformation.SetTotalOffset(_signalTransformation.TotalOffset + ((value - m_channelVerticalOffset) * _verticalInvert));
                }
            }
        }

        /// <summary>
        /// Uses an exact comparison and announces ChannelVerticalOffset only on a real change.
        /// </summary>
        private void InternalSetChannelVerticalOffset(double value)
        {
            if (m_channelVerticalOffset != value)
            {
                m_channelVerticalOffset = value;
                OnChannelVerticalOffsetChanged();
            }
        }


        /// <summary>
        /// Sentinel object used to fire PropertyChanged event (this
        /// prevents excessive memory allocation since a new
        /// instance of PropertyChangesEventArgs doesn't need to be 
        /// created each time) when the SignalOffset property is changed.
        /// </summary>
        private static readonly PropertyChangedEventArgs SignalOffsetPropertyChangedEventArgs = new PropertyChangedEventArgs("SignalOffset");

        /// <summary>
        /// Sentinel object used to fire PropertyChanged event (this
        /// prevents excessive memory allocation since a new
        /// instance of PropertyChangesEventArgs doesn't need to be 
        /// created each time) when the ChannelVerticalOffset property is changed.
        /// </summary>
        private static readonly PropertyChangedEventArgs ChannelVerticalOffsetPropertyChangedEventArgs = new PropertyChangedEventArgs("ChannelVerticalOffset");

        private void OnChannelVerticalOffsetChanged()
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, ChannelVerticalOffsetPropertyChangedEventArgs);
                }
            }
            catch (Exception ex)
            {
                if (ex.TargetSite != MethodInfo.GetCurrentMethod())
                {
                    throw;
                }
            }
        }

        #endregion

        #region Channel information tracking

        private int _channelIndex = 0;


        /// <summary>
        /// Fixed once a manager is attached; zero, negative values and digital channels all store
        /// 0.
        /// </summary>
        public int ChannelIndex
        {
            get
            {
                return _channelIndex;
            }
            set
            {
                if (ViewportManager != null)
                {
                    throw new InvalidOperationException("The channel index property must be set before the channel is added to a chart");
                }
                if ((value > 0) && !IsDigital)
                {
                    _channelIndex = value;
                }
                else
                {
                    _channelIndex = 0;
                }
            }
        }

        private string _channelMoniker;
        /// <summary>
        /// A change renames the optimized collection and rebuilds the cached label text, or clears
        /// it for null, before announcing ChannelMoniker.
        /// </summary>
        public string ChannelMoniker
        {
            get
            {
                return _channelMoniker;
            }
            set
            {
                if (_channelMoniker != value)
                {
                    _channelMoniker = value;
                    _optimizedPoints.Name = value;
                    if (_channelMoniker == null)
                    {
                        _ftChannelMoniker = null;
                    }
                    else
                    {
                        // The label is laid out once per change with the current UI culture,
                        // Verdana at 14 and a black brush, so drawing code can reuse it.
                        _ftChannelMoniker = new FormattedText( _channelMoniker,
                                                                System.Globalization.CultureInfo.CurrentUICulture,
                                                                System.Windows.FlowDirection.LeftToRight,
                                                                new Typeface( "Verdana" ),
                                                                14.0,
                                                                Brushes.Black );
                    }

                    OnChannelMonikerChanged();
                }
            }

        }
        private void OnChannelMonikerChanged()
        {
            try
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged( this, new PropertyChangedEventArgs( "ChannelMoniker" ) );
                }
            }
            catch (Exception ex)
            {
                if (ex.TargetSite != MethodInfo.GetCurrentMethod())
                {
                    throw;
                }
            }
        }
        /// <summary>
        /// Null until a non-null moniker is set.
        /// </summary>
        public FormattedText ChannelMonikerFormattedText { get { return _ftChannelMoniker; } }

        /// <summary>
		/// Causes any necessary adorners to be redrawn
		/// </summary>
		private void InvalidateAdorners()
		{
			// Does nothing unless the needle is enabled; every adorner on this element is cast to
			// SimpleCircleAdorner, so an adorner of another type would throw here.
			if( NeedleEnabled )
			{
				AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer( this );

				if( adornerLayer != null )
				{
					Adorner[] adorners = adornerLayer.GetAdorners( this );
					if( adorners != null )
					{
						foreach( var adorner in adorners )
						{
							((SimpleCircleAdorner)adorner).InvalidateVisual();
						}
					}
				}
			}
		}

        public bool NeedleEnabled {get; set;}

        /// <summary>
        /// Gets the _lastPoint on the _lineGeometry
        /// </summary>
        public Point LastPoint { get { return _lineGeometry.Transform.Transform(_lastPoint); } }
        /// <summary>
        /// Return the first point on the _lineGeometry
        /// </summary>
        public Point FirstPoint
        {
            get 
            {
                // An empty channel reports the mapped origin instead of indexing the list.
                if (_points == null || _points.Count == 0)
                {
                    return _lineGeometry.Transform.Transform(new Point(0, 0));
                }
                else
                {
                    return _lineGeometry.Transform.Transform(_points[0]);
                }
            }
        }
        /// <summary>
        /// Returns the minimum point in _line.
        /// </summary>
        public Point MinimumPoint
        {
            get { return _globalMin.Y > double.MinValue ? _globalMin : new Point(0, 0); }
        }

        /// <summary>
        /// Returns the maximum point in _line.
        /// </summary>
		public Point MaximumPoint
		{
			get
			{
				return (_globalMax.Y < double.MaxValue ? _globalMax : new Point( 0, 0 ));
			}
		}

        /// <summary>
        /// Gets the Points collection
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<Point> Points
        {
            // A read-only wrapper over the live list, not a copy, so it reflects later additions
            // and ignores the points limit.
            get { return _points.AsReadOnly(); }
        }


        /// <summary>
        /// Provides the min/max metrics for the subsection of the collection sprecified by the startIndex and endIndex, inclusive.
        /// </summary>
        /// 
        public ChannelMetrics GetLocalMetrics(int startIndex, int endIndex, int margin=0)
        {

            // Clamps the start to the last index and the end to zero, then swaps them if reversed;
            // at least one point must exist or the read of _points[startIndex] throws.
            if (startIndex >= _points.Count)
            {
                startIndex = _points.Count - 1;
            }
            if (endIndex < 0)
            {
                endIndex = 0;
            }
            if (endIndex < startIndex)
            {
                int tempint = endIndex;
                endIndex = startIndex;
                startIndex = tempint;
            }

            // Widens both ends by margin within the list; for start 10, end 20 and margin 5 the
            // range becomes 5 to 25.
            if (startIndex > margin)
                startIndex -= margin;
            else
                startIndex = 0;
            if (endIndex < _points.Count - margin)
                endIndex += margin;
            else
                endIndex = _points.Count;
            
            double min = _points[startIndex].Y;
            double max = min;
            // The end index is excluded, so start 10 and end 20 with no margin scan samples 10
            // through 19.
            for (int x = startIndex; x < endIndex; x++)
            {
                if (_points[x].Y > max)
                {
                    max = _points[x].Y;
                }
                if (_points[x].Y < min)
                {
                    min = _points[x].Y;
                }
            }
            return new ChannelMetrics(min, max, 0.5);
        }

        /// <summary>
        /// Builds a range from the optimized collection for the given sample indices without any
        /// screen transform.
        /// </summary>
        public OptimizedPointsRange GetOptimizedPointsRange(int startX, int endX)
        {
            return OptimizedPointsRange.From(_optimizedPoints, startX, endX);
        }

		/// <summary>
		/// Ensures that a point falls within the visible area of this channel
		/// </summary>
		/// <param name="point">Point to ensure is visible</param>
		protected void EnsurePointIsVisible( Point point )
		{
            // Points at or beyond the points limit, or with no manager, are not scrolled to; the
            // sample index maps to screen X as offset + X * scale.
            if ((_viewportManager!=null) && (point.X<_pointsLimit))
            {
                _viewportManager.RequestScrollIntoView(new Point(_virtualOffset.X + (point.X * _scaleX), 0));
            }
        }

        /// <summary>
        /// When the optimized point collection is regenerated, this is called
        /// </summary>
        private void OptimizedPointsRegenerated(object sender, EventArgs e)
        {
            // The geometry is marked dirty at once, while selection bounds, repaint and the
            // manager notification are queued on the dispatcher to run later.
            _geometryIsDirty = true;
			Dispatcher.BeginInvoke( new Action(
				() =>
				{
                    if (_selection != null)
                        _selection.InvalidateBounds();
					InvalidateVisual();
					if( ViewportManager != null )
					{
						ViewportManager.NotifyPointsRegenerated( this );
					}
				} ), null );
        }

        /// <summary>
        /// Gets or sets whether or not the channel is currently met the criteria of being the focus
        /// </summary>
        public bool IsHighlight
        {
            get { return _isHighlight; }
            set
            {
                // Repaints and raises ChannelHighlightChanged only when the value actually
                // changes.
                if (value != _isHighlight)
                {
                    _isHighlight = value;
                    InvalidateVisual();
                    if (ChannelHighlightChanged != null)
                    {
                        ChannelHighlightChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

		/// <summary>
		/// Allows subclasses to set the _geometryIsDirty flag to force a geometry recalculation
		/// </summary>
		internal void ResetRenderedGeometry()
		{
			// Forces DefiningGeometry to recompute the visible range on its next read.
			_geometryIsDirty = true;
        }

		#endregion

		#region Layout

		/// <summary>
		/// Returns whether of not the desired size is valid.
		/// </summary>
		internal bool SizeIsInvalidOrEmpty( Size size )
		{
			// NaN sides or Size.Empty count as invalid.
			return ((double.IsNaN( size.Width ) || double.IsNaN( size.Height ) || size.IsEmpty) ? true : false);
		}

		/// <summary>
		/// Gets the natural (desired) size of the element
		/// </summary>
		internal virtual Size GetNaturalSize()
		{
			// At least the viewport width, wider when the samples need more; 5000 points at scale
			// 0.2 need 1000 pixels, beating an 800 pixel viewport.
			return new Size( Math.Max( Count * _scaleX, _virtualSize.Width ) , _virtualSize.Height );
        }

        protected override Size ArrangeOverride( Size finalSize )
        {
            // Every arrange marks the geometry dirty; an invalid size also clears the line
            // geometry and reports a zero size.
            ResetRenderedGeometry();
            Size geometrySize = finalSize;

            if (SizeIsInvalidOrEmpty( geometrySize ))
            {
                geometrySize = new Size( 0, 0 );
                _lineGeometry.Clear();
            }

            return (geometrySize);
        }

		/// <summary>
		/// MeasureOverride returns natural size.
		/// </summary>
		/// <param name="constraint">Layout constraints</param>
		protected override Size MeasureOverride( Size constraint )
		{
			// The constraint is ignored; the element always asks for its natural size.
			return GetNaturalSize();
        } 
		#endregion

		#region Drawing

		/// <summary>
		/// Tests whether the channel is in a state that prevents drawing
		/// </summary>
		bool IsPenNoOp
		{
			get
			{
				double strokeThickness = StrokeThickness;
				// Drawing with the signal pens is skipped while Stroke is null or the thickness is
				// NaN or effectively zero.
				return (Stroke == null || double.IsNaN( strokeThickness ) || Math.Abs( strokeThickness ) < double.Epsilon);
			}
		}

		/// <summary>
		/// Drops the cached signal, highlight and swimming-lane pens so the next request rebuilds
		/// them; the faded, edits, offset and printing pens are not cleared here and keep the
		/// settings from their first build.
		/// </summary>
		static void OnPenChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
		{
			(d as ChannelCanvas)._pen = null;
            (d as ChannelCanvas)._highLightPen = null;
            (d as ChannelCanvas)._swimmingLanesPen = null;
		}

		/// <summary>
		/// Returns the pen to be used in drawing
		/// </summary>
		private Pen GetPen()
		{
			if( IsPenNoOp )
			{
				return null;
			}

			if( _pen == null )
			{
				// Negative thickness values are used by magnitude.
				double thickness = Math.Abs( StrokeThickness );

				_pen = new Pen();
				_pen.Thickness = thickness;
				_pen.Brush = Stroke;

				_pen.StartLineCap = StrokeStartLineCap;
				_pen.EndLineCap = StrokeEndLineCap;
				_pen.DashCap = StrokeDashCap;
				_pen.LineJoin = StrokeLineJoin;
				_pen.MiterLimit = StrokeMiterLimit;

				DoubleCollection dashes = StrokeDashArray;
				double offset = StrokeDashOffset;

				// The default dash array is an empty frozen collection rather than null, so a
				// DashStyle is normally built; an empty array draws solid.
				if( dashes != null || offset != 0.0 )
				{
					_pen.DashStyle = new DashStyle( dashes, offset );
				}

				// Freezing the pen lets it be cached and reused for every draw.
				_pen.Freeze();
			}
			return _pen;
		}
        private Pen _pen;

        /// <summary>
        /// Returns the faded pen used for displaying behind the scenes on the rendered signals
        /// </summary>
        private Pen GetFadedPen()
        {
            if (IsPenNoOp)
            {
                return null;
            }

            if (_fadedPen == null)
            {
                double thickness = Math.Abs(StrokeThickness);

                _fadedPen = new Pen();
                _fadedPen.Thickness = thickness;
                // The stroke brush is cloned so lowering the opacity to 0.2 does not change the
                // shared Stroke brush.
                _fadedPen.Brush = Stroke.Clone();
                _fadedPen.Brush.Opacity = 0.2;

                _fadedPen.StartLineCap = StrokeStartLineCap;
                _fadedPen.EndLineCap = StrokeEndLineCap;
                _fadedPen.DashCap = StrokeDashCap;
                _fadedPen.LineJoin = StrokeLineJoin;
                _fadedPen.MiterLimit = StrokeMiterLimit;

                DoubleCollection dashes = StrokeDashArray;
                double offset = StrokeDashOffset;

                if (dashes != null || offset != 0.0)
                {
                    _fadedPen.DashStyle = new DashStyle(dashes, offset);
                }

                _fadedPen.Freeze();
            }
            return _fadedPen;
        }
        private Pen _fadedPen;

        /// <summary>
        /// Returns the pen to be used for the 'highlighted' state to help direct the sonographer's vision
        /// </summary>
        private Pen GetHighLightPen()
		{
			if( IsPenNoOp )
			{
				return null;
			}

            if (_highLightPen == null)
            {
                // The highlight pen is a quarter thicker than the normal stroke; a stroke of 2
                // gives 2.5.
                double thickness = Math.Abs(StrokeThickness * 1.25);

                _highLightPen = new Pen();
                _highLightPen.Thickness = thickness;
                _highLightPen.Brush = Stroke;

                _highLightPen.StartLineCap = StrokeStartLineCap;
                _highLightPen.EndLineCap = StrokeEndLineCap;
                _highLightPen.DashCap = StrokeDashCap;
                _highLightPen.LineJoin = StrokeLineJoin;
                _highLightPen.MiterLimit = StrokeMiterLimit;

                DoubleCollection dashes = StrokeDashArray;
                double offset = StrokeDashOffset;

                if (dashes != null || offset != 0.0)
                {
                    _highLightPen.DashStyle = new DashStyle(dashes, offset);
                }

                _highLightPen.Freeze();
            }
            return _highLightPen;
        }
        private Pen _highLightPen;

        /// <summary>
        /// Returns the pen to be used for drawing the edits line indicator
        /// </summary>
        private Pen GetEditsPen()
        {
            if (IsPenNoOp)
            {
                return null;
            }

            if (_editsPen == null)
            {
                // Edits are drawn in silver at the highlight thickness, on top of the signal.
                double thickness = Math.Abs(StrokeThickness * 1.25);

                _editsPen = new Pen();
                _editsPen.Thickness = thickness;
                _editsPen.Brush = Brushes.Silver;

                _editsPen.StartLineCap = StrokeStartLineCap;
                _editsPen.EndLineCap = StrokeEndLineCap;
                _editsPen.DashCap = StrokeDashCap;
                _editsPen.LineJoin = StrokeLineJoin;
                _editsPen.MiterLimit = StrokeMiterLimit;

                DoubleCollection dashes = StrokeDashArray;
                double offset = StrokeDashOffset;

                if (dashes != null || offset != 0.0)
                {
                    _editsPen.DashStyle = new DashStyle(dashes, offset);
                }

                _editsPen.Freeze();
            }
            return _editsPen;
        }
        private Pen _editsPen;

        /// <summary>
        /// Returns the pen to be used for drawing swimming lanes
        /// </summary>
        private Pen GetSwimmingLanesPen()
        {
            // A fixed one-pixel light gray dashed pen, independent of Stroke, used for the band
            // edges.
            if (_swimmingLanesPen == null)
            {
                _swimmingLanesPen = new Pen(Brushes.LightGray, 1.0);
                _swimmingLanesPen.DashStyle = DashStyles.Dash;
                _swimmingLanesPen.Freeze();
            }
            return _swimmingLanesPen;
        }
        private Pen _swimmingLanesPen;

        /// <summary>
        /// Returns the pen to be used for drawing the zero offset line
        /// </summary>
        private Pen GetOffsetPen()
        {
            if( _offsetPen == null )
            {
                // Built from Stroke the first time it is requested.
                _offsetPen = new Pen( Stroke, 1.0 );
                _offsetPen.DashStyle = DashStyles.DashDot;
                _offsetPen.Freeze();
            }
            return _offsetPen;
        }
        private Pen _offsetPen;
        private SolidColorBrush _highlightBackgroundBrush = new SolidColorBrush( Colors.LightGray ) { Opacity = 0.15 };

        private Brush GetHighlightBrush()
        {
            return _highlightBackgroundBrush;
        }

        private Pen GetSelectionBorderPen()
        {
            if (_selectionBorderPen == null)
            {
                _selectionBorderPen = new Pen(Brushes.SlateBlue, 1.0);
                _selectionBorderPen.Freeze();
            }
            return _selectionBorderPen;
        }
        private Pen _selectionBorderPen;

        private Pen GetMarkPen()
        {
            if (_markPen == null)
            {
                _markPen = new Pen(Brushes.Black, 1.5);
                _markPen.Freeze();
            }
            return _markPen;
        }
        private Pen _markPen;

        /// <summary>
        /// Uses the stroke geometry settings with a black brush and no dash pattern, for
        /// black-and-white printing.
        /// </summary>
        private Pen GetPrintingPen()
        {
            if( _printingPen == null )
            {
                double thickness = Math.Abs( StrokeThickness );

                _printingPen = new Pen();
                _printingPen.Thickness = thickness;
                _printingPen.Brush = new SolidColorBrush( Colors.Black );
                _printingPen.Brush.Freeze();

                _printingPen.StartLineCap = StrokeStartLineCap;
                _printingPen.EndLineCap = StrokeEndLineCap;
                _printingPen.LineJoin = StrokeLineJoin;
                _printingPen.MiterLimit = StrokeMiterLimit;

                _printingPen.Freeze();
            }
            return _printingPen;
        }
        private Pen _printingPen;

        /// <summary>
        /// Draws a small arrow whose tip is at (x + 2, y): an 8 pixel shaft and two 2 pixel barbs;
        /// for Down the shaft runs upward from the tip so the arrow points down, otherwise it runs
        /// downward and points up.
        /// </summary>
        private void DrawRecentringArrow( DrawingContext drawingContext, Pen pen, double x, double y, PointsRecenteredDirection direction )
        {
            Point p = new Point( x + 2.0, y );
            if (direction == PointsRecenteredDirection.Down)
            {
                drawingContext.DrawLine( pen, p, new Point( x + 2.0, y - 8.0 ) );
                drawingContext.DrawLine( pen, new Point( x, y - 2.0 ), p );
                drawingContext.DrawLine( pen, p, new Point( x + 4.0, y - 2.0 ) );
            }
            else
            {
                drawingContext.DrawLine( pen, p, new Point( x + 2.0, y + 8.0 ) );
                drawingContext.DrawLine( pen, new Point( x, y + 2.0 ), p );
                drawingContext.DrawLine( pen, p, new Point( x + 4.0, y + 2.0 ) );
            }
        }

        /// <summary>
        /// Returns the visual drawing that represents the ChannelCanvas
        /// </summary>
        protected virtual Geometry DefiningGeometry
        {
            get
            {
                // Returns the cached geometry while nothing has changed; any point, offset, scale
                // or arrange change sets the dirty flag.
                if (!_geometryIsDirty)
                {
                    return _lineGeometry;
                }
                _geometryIsDirty = false;

                if (Count > 0) //Count - Total number of data  
                {
                    using (StreamGeometryContext sgc = _lineGeometry.Open())
                    {
                        // Number of samples hidden left of the divider; with offset X -500,
                        // divider 100 and scale 2 this is 600 / 2 = 300, and negative results
                        // clamp to 0.
                        int startindex = (int)((-1.0) * (_virtualOffset.X - _dividerX) / _scaleX);
                        startindex = startindex < 0 ? 0 : startindex;
                        int trimmedCount = Count;
                        if (startindex < trimmedCount)
                        {
                            // Get rid of the extra points that aren't in the visible area
                            trimmedCount -= startindex;
                            int visibleCount = trimmedCount;
                            double clipDistance = trimmedCount * _scaleX;
                            // Plot width right of the divider; when the data starts right of the
                            // divider the cut-off shrinks by that gap.
                            double channelCutOff = _virtualSize.Width - _dividerX;
                            if (_virtualOffset.X - _dividerX > 0)
                            {
                                channelCutOff = _virtualSize.Width - _dividerX - (_virtualOffset.X - _dividerX);
                            }

                            if (channelCutOff > 0)
                            {
                                // More samples than fit, by over a pixel, are trimmed to the
                                // cut-off width divided by scale.
                                if (clipDistance > channelCutOff + 1)
                                {
                                    visibleCount = (int)(channelCutOff / _scaleX);
                                }
                                NoPointsVisible = visibleCount;

                                // Visible sample indices from the divider to the right edge; with
                                // offset -500, divider 100, width 900 and scale 2 these are 300
                                // and 700.
                                int firstVisibleIndex = (int)((_dividerX - _virtualOffset.X) / _scaleX);
                                int lastVisibleIndex = (int)((_virtualSize.Width - _virtualOffset.X) / _scaleX);

                                _pointsRange = OptimizedPointsRange.From( _optimizedPoints, firstVisibleIndex, lastVisibleIndex );
                                // The untransformed range keeps raw sample indices for baseline
                                // lookup, while the clone is mapped to screen space with offset,
                                // scale and inversion.
                                _pointsRangeTransformed = (OptimizedPointsRange)_pointsRange.Clone();
                                _pointsRangeTransformed.ApplyScaleAndOffset( _virtualOffset.X, _virtualOffset.Y, _scaleX, _verticalInvert );

                                NoPointsDrawn = _pointsRange.Count;
                            }
                        }
                    }
                }
                return _lineGeometry;
            }
        }

        /// <summary>
        /// Returns the number of points above the supplied offset.
        /// </summary>
        private int CountPointsAbove(double cutoffset)
        {
            // The threshold is in gained units, so it is divided by TotalGain before comparing
            // with raw samples; threshold 50 at gain 2 counts samples above 25.
            int count = 0;
            cutoffset /= _signalTransformation.TotalGain;
            for (int x = 0; x < _points.Count; x++)
            {
                double y = _points[x].Y;
                if (y > cutoffset)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Performs the drawing of the visual signal
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Any exception thrown while drawing is caught and dropped, so drawing simply ends at
            // that point for the frame.
            try
            {
                Point minPoint = MinimumPoint;
                // Observed extremes are scaled by the total gain, while metric bounds are scaled
                // only by the vertical scale factor.
                double localMin = minPoint.Y * _signalTransformation.TotalGain;
                Point maxPoint = MaximumPoint;
                double localMax = maxPoint.Y * _signalTransformation.TotalGain;
                double overallMin = Metrics.Min * _signalTransformation.VerticalScaleFactor;
                double overallMax = Metrics.Max * _signalTransformation.VerticalScaleFactor;

                // Screen Y of the signal zero; virtual Y 200 with TotalOffset 30 gives 200 + 30 *
                // -1 = 170.
                double zeroBaseline = _virtualOffset.Y + (_signalTransformation.TotalOffset * _verticalInvert);


                #region DrawingContext operations here
                // Draw translucent rectangle if this is the highlighted channel
                if (_printOptions == null)
                {
                    // The band is drawn only on screen, for a highlighted or selected channel.
                    if (IsHighlight || _selection!=null)
                    {
                        // Auto-fit bands follow the configured metrics, otherwise the observed
                        // extremes; each variant draws the zero line, two band edges and a
                        // translucent fill between them.
                        if (AutoFitEnabled)
                        {
                            drawingContext.DrawLine(GetOffsetPen(),
                                                     new Point(0.0, zeroBaseline),
                                                     new Point(_virtualSize.Width, zeroBaseline));
                            drawingContext.DrawLine(GetSwimmingLanesPen(),
                                                     new Point(0.0, zeroBaseline - overallMin),
                                                     new Point(_virtualSize.Width, zeroBaseline - overallMin));
                            drawingContext.DrawLine(GetSwimmingLanesPen(),
                                                     new Point(0.0, zeroBaseline - overallMax),
                                                     new Point(_virtualSize.Width, zeroBaseline - overallMax));
                            // The fill runs from the band maximum down by the band height; with
                            // zero at 170 and bounds -50 and 50 the rectangle spans Y 120 to 220.
                            drawingContext.DrawRectangle(GetHighlightBrush(),
                                                         null,
                                                         new Rect(0.0,
                                                                 zeroBaseline - overallMax,
                                                                _virtualSize.Width,
                                                                Math.Abs(overallMax - overallMin)));
                        }
                        else
                        {
                            drawingContext.DrawLine(GetOffsetPen(),
                                                                new Point(0.0, zeroBaseline),
                                                                new Point(_virtualSize.Width, zeroBaseline));
                            drawingContext.DrawLine(GetSwimmingLanesPen(),
                                                     new Point(0.0, zeroBaseline - localMin),
                                                     new Point(_virtualSize.Width, zeroBaseline - localMin));
                            drawingContext.DrawLine(GetSwimmingLanesPen(),
                                                     new Point(0.0, zeroBaseline - localMax),
                                                     new Point(_virtualSize.Width, zeroBaseline - localMax));
                            drawingContext.DrawRectangle(GetHighlightBrush(),
                                                         null,
                                                         new Rect(0.0,
                                                                 zeroBaseline - localMax,
                                                                _virtualSize.Width,
                                                                Math.Abs(localMax - localMin)));

                        }
                    }
                }

                if (Count > 0)
                {
                    _ = DefiningGeometry;//this make the geometry up to date. Part of optimization part - GetOptimizedPointsRange.  DefiningGeometry is also a visual implementaiton of the model of the data.
                    // Highlighted or selected channels use the thicker pen, and black-and-white
                    // printing overrides either.
                    Pen pen = (IsHighlight || _selection!=null) ? GetHighLightPen() : GetPen();
                    if (_printOptions != null)
                    {
                        if (_printOptions.IsBlackAndWhite)
                        {
                            pen = GetPrintingPen();
                        }
                    }
                    // An empty visible range returns here, which also skips the baseline, edits,
                    // score windows, clip line, selection box and recentering marks.
                    if (_pointsRangeTransformed == null || _pointsRangeTransformed.Count <= 0)
                    {
                        return;
                    }
                    // The signal is drawn as straight segments between consecutive transformed
                    // points.
                    Point prevPoint = _pointsRangeTransformed[0];

                    // The baseline is drawn in toggle mode, or when baseline-with-score-windows is
                    // on for a selected channel that shows score windows.
                    bool doToggle = ToggleBaselineDisplayMode;
                    if (!doToggle)
                        doToggle = (ShowBaselineWithScoreWindows && (_selection != null) && ShowScoreWindows);


                    for (int x = 1; x < _pointsRangeTransformed.Count; x++)
                    {
                        Point p = _pointsRangeTransformed[x];
                        // In toggle mode the signal is drawn faded so the baseline stands out.
                        if (ToggleBaselineDisplayMode)
                        {
                            Pen fadePen = GetFadedPen();
                            drawingContext.DrawLine(fadePen, prevPoint, p);
                        }
                        else
                        {
                            drawingContext.DrawLine(pen, prevPoint, p);
                        }

                        prevPoint = p;
                    }

                    // The baseline is shifted left by 79 samples' worth of pixels; at scale 2 that
                    // is 158 pixels.
                    double x_offset = 79 * _scaleX * -1.0;
                    if (doToggle)
                    {
                        // Toggle mode draws the baseline in the stroke brush, otherwise in royal
                        // blue, at the chosen signal pen's thickness.
                        Pen baseLinePen = new Pen(ToggleBaselineDisplayMode ? Stroke : Brushes.RoyalBlue, pen.Thickness);
                        // Leading range entries whose sample index falls outside the baseline list
                        // are skipped before drawing starts.
                        int index = 0;
                        //remove entries with indices outside the baseline.
                        while (index < _pointsRangeTransformed.Count && index < _pointsRange.Count
                               && ((int)_pointsRange[index].X < 0 || (int)_pointsRange[index].X >= _baselinePoints.Count))
                            ++index;
                        if (index < _pointsRangeTransformed.Count && index < _pointsRange.Count)
                        {
                            // Each baseline point takes X from the transformed range, shifted, and
                            // Y from the baseline value at the same raw sample index, passed
                            // through the transformation, offset and inversion.
                            Point prevPoint_bl = new Point(_pointsRangeTransformed[index].X + x_offset,
                                                           _virtualOffset.Y + _signalTransformation.Transform(_baselinePoints[(int)(_pointsRange[index].X)].Y) * _verticalInvert);
                            Point p_bl = prevPoint_bl;
                            index++;
                            // Stops at the first index outside the baseline or once the previous
                            // point lies past the right edge.
                            while (index < _pointsRangeTransformed.Count && index < _pointsRange.Count
                                   && (int)_pointsRange[index].X >= 0 && (int)_pointsRange[index].X < _baselinePoints.Count
                                   && prevPoint_bl.X < _virtualSize.Width)
                            {
                                p_bl = new Point(_pointsRangeTransformed[index].X + x_offset,
                                                 _virtualOffset.Y + _signalTransformation.Transform(_baselinePoints[(int)(_pointsRange[index].X)].Y) * _verticalInvert);
                                drawingContext.DrawLine(baseLinePen, prevPoint_bl, p_bl);
                                prevPoint_bl = p_bl;
                                index++;
                            }
                            //replicate the last point out to the right edge of the channel
                            p_bl = new Point(_virtualSize.Width, prevPoint_bl.Y);
                            drawingContext.DrawLine(baseLinePen, prevPoint_bl, p_bl);
                        }
                    }
                    // Enabled edits are redrawn over the signal with the silver edits pen; onset
                    // and offset are converted to sample indices by times frequency over 1000, so
                    // 2500 at 200 samples per second gives 500, which needs a viewport manager.
                    if (_channelEdits != null && _channelEdits.Count > 0)
                    {
                        Pen pen2 = GetEditsPen();
                        for (int index = 0; index < _channelEdits.Count; index++)
                        {
                            ChannelEdit ce = _channelEdits[index];
                            if (ce.IsEnabled)
                            {
                                if (ce.Type == ChannelEditType.Move || ce.Type == ChannelEditType.Interpolate)
                                {
                                    int enabledFrom = (ce.Onset * ViewportManager.Frequency) / 1000;
                                    int enabledTo = (ce.Offset * ViewportManager.Frequency) / 1000;

                                    var porange = OptimizedPointsRange.From( _optimizedPoints, enabledFrom, enabledTo );
                                    porange.ApplyScaleAndOffset( _virtualOffset.X, _virtualOffset.Y, _scaleX, _verticalInvert );

                                    prevPoint = porange[0];
                                    for (int x = 1; x < porange.Count; x++)
                                    {
                                        Point p = porange[x];
                                        drawingContext.DrawLine(pen2, prevPoint, p);
                                        prevPoint = p;
                                    }
                                }
                                else if (ce.Type == ChannelEditType.Ignore)
                                {
                                    // An ignore edit with positive onset and negative offset
                                    // covers the whole signal; otherwise the absolute values of
                                    // onset and offset give the range.
                                    if (ce.Onset > 0 && ce.Offset < 0)
                                    {
                                        var porange = OptimizedPointsRange.From( _optimizedPoints, 0, _points.Count );
                                        porange.ApplyScaleAndOffset( _virtualOffset.X, _virtualOffset.Y, _scaleX, _verticalInvert );

                                        prevPoint = porange[0];
                                        for (int x = 1; x < porange.Count; x++)
                                        {
                                            Point p = porange[x];
                                            drawingContext.DrawLine(pen2, prevPoint, p);
                                            prevPoint = p;
                                        }
                                    }
                                    else
                                    {
                                        int enabledFrom = (Math.Abs(ce.Onset) * ViewportManager.Frequency) / 1000;
                                        int enabledTo = (Math.Abs(ce.Offset) * ViewportManager.Frequency) / 1000;

                                        var porange = OptimizedPointsRange.From( _optimizedPoints, enabledFrom, enabledTo );
                                        porange.ApplyScaleAndOffset( _virtualOffset.X, _virtualOffset.Y, _scaleX, _verticalInvert );

                                        prevPoint = porange[0];
                                        for (int x = 1; x < porange.Count; x++)
                                        {
                                            Point p = porange[x];
                                            drawingContext.DrawLine(pen2, prevPoint, p);
                                            prevPoint = p;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    //Draw score window after every thning else
                    if( _selection != null && ShowScoreWindows )
                    {
                        // Score windows are drawn after the line, baseline and edits so they sit
                        // on top of them.
                        OnRenderScoreWindows( drawingContext );
                    }

                    if( _clipLineOn )
                    {
                        // Screen Y of the clip threshold, measured from the total offset.
                        double clipY = _virtualOffset.Y + (_signalTransformation.TotalOffset + _clipLineOffset) * _verticalInvert;
                        SolidColorBrush brush = new SolidColorBrush( Colors.Firebrick );
                        brush.Opacity = 0.25;
                        // If fewer than half the samples lie above the threshold, the shaded area
                        // runs from the observed maximum to the clip line, otherwise from the
                        // observed minimum, each with a solid border line.
                        if( CountPointsAbove( _clipLineOffset ) < (_points.Count / 2) )
                        {
                            drawingContext.DrawRectangle( brush, null, new Rect( new Point( 0, _virtualOffset.Y + (_signalTransformation.TotalOffset + localMax) * _verticalInvert ), new Point( _virtualSize.Width, clipY ) ) );
                            drawingContext.DrawLine( new Pen( Brushes.Firebrick, 1.0 ), new Point( 0, _virtualOffset.Y + (_signalTransformation.TotalOffset + localMax) * _verticalInvert ), new Point( _virtualSize.Width, _virtualOffset.Y + (_signalTransformation.TotalOffset + localMax) * _verticalInvert ) );
                        }
                        else
                        {
                            drawingContext.DrawRectangle( brush, null, new Rect( new Point( 0, _virtualOffset.Y + (_signalTransformation.TotalOffset + localMin) * _verticalInvert ), new Point( _virtualSize.Width, clipY ) ) );
                            drawingContext.DrawLine( new Pen( Brushes.Firebrick, 1.0 ), new Point( 0, _virtualOffset.Y + (_signalTransformation.TotalOffset + localMin) * _verticalInvert ), new Point( _virtualSize.Width, _virtualOffset.Y + (_signalTransformation.TotalOffset + localMin) * _verticalInvert ) );
                        }
                    }
                }
                {
                    // Draw selection box
                    if( _pointsRange!=null && _printOptions == null &&
                        _selection != null && _selection.IsValid && _selection.Channel == this )
                    {
                        // The box is drawn only for the channel that owns the selection, on
                        // screen, once the visible range has been built.
                        Rect selectionBounds = GetSelectionBoundingBox();

                        drawingContext.DrawRectangle( Fill, GetSelectionBorderPen(), selectionBounds );

                        if (_selection.IsMouseOver)
                        {
                            // On mouse-over, 5 by 5 pixel handles are centred on each corner.
                            drawingContext.DrawRectangle( null, GetSelectionBorderPen(), new Rect( selectionBounds.Left - 2.5, selectionBounds.Top - 2.5, 5.0, 5.0 ) );
                            drawingContext.DrawRectangle( null, GetSelectionBorderPen(), new Rect( selectionBounds.Right - 2.5, selectionBounds.Top - 2.5, 5.0, 5.0 ) );
                            drawingContext.DrawRectangle( null, GetSelectionBorderPen(), new Rect( selectionBounds.Right - 2.5, selectionBounds.Bottom - 2.5, 5.0, 5.0 ) );
                            drawingContext.DrawRectangle( null, GetSelectionBorderPen(), new Rect( selectionBounds.Left - 2.5, selectionBounds.Bottom - 2.5, 5.0, 5.0 ) );
                        }

                        if (_selection.IsMouseOver)
                        {
                            SolidColorBrush backgroundBrush = new SolidColorBrush( Colors.White ); backgroundBrush.Opacity = 0.75;

                            // Selection ends are shown in seconds, sample index divided by
                            // frequency; sample 1250 at 250 per second reads 5.0.
                            FormattedText startPointText = new FormattedText( (_selection.SelectionStart / (double)ViewportManager.Frequency).ToString( "0.0" ),
                                System.Globalization.CultureInfo.CurrentUICulture,
                                System.Windows.FlowDirection.LeftToRight,
                                new Typeface( "Arial" ),
                                10.0,
                                Brushes.SlateBlue );

                            FormattedText endPointText = new FormattedText( (_selection.SelectionEnd / (double)ViewportManager.Frequency).ToString( "0.0" ),
                                System.Globalization.CultureInfo.CurrentUICulture,
                                System.Windows.FlowDirection.LeftToRight,
                                new Typeface( "Arial" ),
                                10.0,
                                Brushes.SlateBlue );

                            FormattedText rangeText = new FormattedText( ((_selection.SelectionEnd - _selection.SelectionStart) / (double)ViewportManager.Frequency).ToString( "0.0 s" ),
                                System.Globalization.CultureInfo.CurrentUICulture,
                                System.Windows.FlowDirection.LeftToRight,
                                new Typeface( "Arial" ),
                                12.0,
                                Brushes.SlateBlue );
                            rangeText.SetFontWeight( FontWeights.Bold );

                            double textStartV = startPointText.Height / 2.0;

                            double textY = (selectionBounds.Top + selectionBounds.Bottom) / 2.0;

                            // The dimension line, end labels and arrowheads appear only when the
                            // box is wider than both labels, the range label and 34 pixels of
                            // spacing.
                            if (selectionBounds.Width > (startPointText.Width + endPointText.Width + 34.0 + rangeText.Width))
                            {
                                Point from = new Point( selectionBounds.Left + 12.0, textY );
                                Point to = new Point( selectionBounds.Right - 12.0, textY );
                                drawingContext.DrawLine( GetSelectionBorderPen(), from, to );
                                from.Y -= textStartV;
                                to.X -= endPointText.Width;
                                to.Y -= textStartV;

                                Rect textBkgRect = new Rect( from.X - 2.0, from.Y - 1.0, startPointText.Width + 4.0, startPointText.Height + 1.0 );
                                drawingContext.DrawRectangle( backgroundBrush, null, textBkgRect );
                                drawingContext.DrawText( startPointText, from );

                                textBkgRect = new Rect( to.X - 2.0, to.Y - 1.0, endPointText.Width + 4.0, endPointText.Height + 1.0 );
                                drawingContext.DrawRectangle( backgroundBrush, null, textBkgRect );
                                drawingContext.DrawText( endPointText, to );

                                // Filled triangles with tips 1 pixel inside each box edge and
                                // bases 8 pixels in form the arrowheads.
                                Point p1 = new Point( selectionBounds.Left + 1.0, textY );
                                Point p2 = new Point( selectionBounds.Left + 8.0, textY - 4.0 );
                                Point p3 = new Point( selectionBounds.Left + 8.0, textY + 4.0 );

                                PathFigure pathFigure = new PathFigure();
                                pathFigure.StartPoint = p1;
                                pathFigure.Segments.Add( new LineSegment( p2, false /* IsStroked */ ) );
                                pathFigure.Segments.Add( new LineSegment( p3, false /* IsStroked */ ) );
                                pathFigure.IsClosed = true;
                                pathFigure.IsFilled = true;

                                PathGeometry pathGeom = new PathGeometry();
                                pathGeom.Figures.Add( pathFigure );

                                drawingContext.DrawGeometry( Brushes.SlateBlue, null, pathGeom );

                                p1 = new Point( selectionBounds.Right - 1.0, textY );
                                p2 = new Point( selectionBounds.Right - 8.0, textY - 4.0 );
                                p3 = new Point( selectionBounds.Right - 8.0, textY + 4.0 );

                                pathFigure = new PathFigure();
                                pathFigure.StartPoint = p1;
                                pathFigure.Segments.Add( new LineSegment( p2, false /* IsStroked */ ) );
                                pathFigure.Segments.Add( new LineSegment( p3, false /* IsStroked */ ) );
                                pathFigure.IsClosed = true;
                                pathFigure.IsFilled = true;

                                pathGeom = new PathGeometry();
                                pathGeom.Figures.Add( pathFigure );

                                drawingContext.DrawGeometry( Brushes.SlateBlue, null, pathGeom );
                            }

                            // The duration label is centred horizontally on the box just above the
                            // dimension line, on a white background.
                            Point rangeLocation = new Point( (selectionBounds.Left + selectionBounds.Right - rangeText.Width) / 2.0, textY - textStartV - 1.0 );
                            Rect rangeTextBkgRect = new Rect( rangeLocation.X - 2.0, rangeLocation.Y - 1.0, rangeText.Width + 4.0, rangeText.Height + 1.0 );
                            drawingContext.DrawRectangle( backgroundBrush, null, rangeTextBkgRect );
                            drawingContext.DrawText( rangeText, rangeLocation );
                        }
                    }

                    // Recentering marks sit at the mark's sample offset, pointing down from the
                    // top of the metric band or up from its bottom.
                    if (_optimizedPoints.RecenteringMarks.Count > 0)
                    {
                        Pen markPen = GetMarkPen();
                        ReadOnlyCollection<RecenteringMark> marks = _optimizedPoints.RecenteringMarks;
                        for( int idx=0; idx < marks.Count; ++idx )
                        {
                            RecenteringMark rm = marks[idx];
                            double xCoord = _virtualOffset.X + rm.MarkPointOffset * _scaleX;
                            double yCoord = (rm.Direction == PointsRecenteredDirection.Down ? (zeroBaseline - overallMax) : (zeroBaseline - overallMin));
                            DrawRecentringArrow( drawingContext, markPen, xCoord, yCoord, rm.Direction );
                        }
                    }

                    OnRenderClipLine( drawingContext );
                }
            }
            catch
            {
            }
            #endregion
        }


        /// <summary>
        /// Renders the accepted and rejected score windows
        /// </summary>
        /// <param name="ctx"></param>
        protected void OnRenderScoreWindows( DrawingContext ctx )
        {
            // Clip right edge is the smaller of the viewport width and the screen X of the points
            // limit; limit 1000, scale 0.5 and offset 100 give 600.
            double tempMaxX = _virtualOffset.X + _pointsLimit * _scaleX;
            tempMaxX = Math.Min(_virtualSize.Width, tempMaxX);
            ctx.PushClip( new RectangleGeometry( new Rect( _dividerX, 0, tempMaxX - _dividerX, _virtualSize.Height ) ) );
            for( int index = 0; index < _scoreWindows.Count; ++index )
            {
                ScoreWindowVisualBase window = _scoreWindows[index];
                // Windows whose Max is below Min have no usable extent and are skipped.
                if( window.Max < window.Min )
                {
                    continue;
                }
                Brush brush = ScoreWindowBrush;

                double leftX = _virtualOffset.X + window.StartIndex * _scaleX;
                // A window is skipped entirely when its start lies at or left of the divider or at
                // or beyond the limit edge, even if its body would be visible.
                if( leftX <= _dividerX || leftX >= tempMaxX )
                {
                    continue;
                }
                // The window's Min level is mapped through the transformation, shifted by half the
                // stroke thickness and flipped to screen Y.
                double upperY = _virtualOffset.Y + (_signalTransformation.Transform( window.Min ) - StrokeThickness/2.0) * _verticalInvert;
                if( window is ErrorScoreWindowVisual )
                {
                    // The shared frozen glyph is cloned so each error window gets its own
                    // translation to its start point.
                    var geom = _warningGlyphGeometry.Clone();
                    geom.Transform = new TranslateTransform( leftX, upperY );
                    geom.Freeze();

                    ctx.DrawGeometry( ScoreWindowErrorBrush, null, geom );
                }
                else if( window.IsTriangle )
                {
                    // Triangle windows span the window width along the Min level and close at the
                    // Max level on the right edge.
                    Point p1 = new Point( leftX, upperY );
                    Point p2 = new Point( leftX + (window.EndIndex - window.StartIndex) * _scaleX, upperY );
                    Point p3 = new Point( p2.X, _virtualOffset.Y + (_signalTransformation.Transform(window.Max) + StrokeThickness) * _verticalInvert );

                    PathGeometry geom = new PathGeometry();
                    PathFigure fig = new PathFigure();
                    fig.StartPoint = p1;
                    fig.Segments.Add( new LineSegment( p2, false /* IsStroked */ ) );
                    fig.Segments.Add( new LineSegment( p3, false /* IsStroked */ ) );
                    fig.IsClosed = true;
                    fig.IsFilled = true;

                    geom.Figures.Add( fig );
                    
                    ctx.DrawGeometry( brush, null, geom );
                }
                else
                {
                    // Rectangle windows span start to end and Min to Max, grown vertically by the
                    // stroke thickness so the line stays inside.
                    double rightX = _virtualOffset.X + window.EndIndex * _scaleX;
                    double lowerY = _virtualOffset.Y + _signalTransformation.Transform(window.Max) * _verticalInvert;
                    Rect rect = new Rect( new Point( leftX, upperY ), new Point( rightX, lowerY ) );
                    rect.Inflate( 0.0, StrokeThickness );

                    // Rectangles with no width or height are not drawn.
                    if( rect.Width > 0.0 && rect.Height > 0.0 )
                    {
                        ctx.DrawRectangle( brush, null, rect );
                    }
                }
            }
            // Pops the clip pushed at the start; PushClip and Pop must stay paired on the drawing
            // context.
            ctx.Pop();
        }
        #endregion

        #region Calculation of heights
        /// <summary>
        /// Gets the difference between the maximum and minimum points in the channel
        /// </summary>
        public double Height
        {
            get
            {
                // Channel height in pixels is the metric range times the vertical scale factor;
                // Min -50, Max 50 and factor 2 give 200.
                return (Metrics.Max - Metrics.Min) * _signalTransformation.VerticalScaleFactor;
            }
        }
		#endregion

		#region Tool Tip and Selection

		/// <summary>
		/// Test intersection between a ellarc and a point
		/// </summary>
		private bool IsIntersection( double p, double q, double x1, double y1, double x2, double y2, double r )
		{
			//Look to see if the line passes the rectangule aroud the receiting range
			double miny = Math.Min( y1, y2 );
			// Quick rejection: the point must lie inside the segment's box widened by r; callers
			// pass the left endpoint first, as this test assumes x1 <= x2.
			double maxy = Math.Max( y1, y2 );
			if( p < x1 - r || p > x2 + r || q < miny - r || q > maxy + r )
				return false;

			//Test vertical line, we only need to test the x direction since we check whether
			//it's in the rectangle above
			p = p - x1;
			// Translating to the first endpoint puts the line through the origin with slope k.
			q = q - y1;
			if( x2 != x1 )
			{
				double k = (y2 - y1) / (x2 - x1);
				double projection = p + k * q;
				double projectionSquared = projection * projection;
				// Compares squared distance to the line with r squared without a square root; for
				// the segment (0,0)-(10,0), r 2 and point (5,1), 25 >= (25 + 1 - 4) so it
				// intersects, while (5,3) gives 25 < 30 and does not.
				double tmp = p * p + q * q - r * r;
				tmp = tmp * (k * k + 1);
				return projectionSquared >= tmp;
			}
			else
			{
				return p > r;
			}
		}

        /// <summary>
        /// Walks outward from idxMin one segment per loop in both directions, testing each against
        /// a circle of radius around the mouse in screen coordinates; returns true at the first
        /// hit.
        /// </summary>
        public bool GetProximityPoint( int idxMin, Point mouseLocation, double radius )
		{
			if( idxMin < 0 || idxMin >= _points.Count )
				return false;

            // Optimized points are mapped to screen with offset X + X * scale and offset Y + Y *
            // invert.
            Point lastPointlocation = new Point( _virtualOffset.X + _optimizedPoints[idxMin].X * _scaleX, _virtualOffset.Y + _optimizedPoints[idxMin].Y * _verticalInvert );
			//Start looping and test:
			int curPIndex;
			curPIndex = idxMin;
			Point curPointLocation = lastPointlocation;
			bool loopOn = true;
			while( loopOn )
			{
                #region backward loop( from the idxMin)
				loopOn = false;
				if( idxMin > 0 )
				{
					Point temporaryPoint = lastPointlocation;
                    lastPointlocation = new Point( _virtualOffset.X + _optimizedPoints[idxMin - 1].X * _scaleX, _virtualOffset.Y + _optimizedPoints[idxMin - 1].Y * _verticalInvert );
					//Logic is not precise, we should have a check whether the last is valid and current is also valid,
					if( mouseLocation.X - temporaryPoint.X < radius )
					{
						loopOn = true;
                            if( IsIntersection( mouseLocation.X, mouseLocation.Y, lastPointlocation.X, lastPointlocation.Y, temporaryPoint.X, temporaryPoint.Y, radius ) )
							return true;
					}
					else
					{
						idxMin = 0;
					}
					--idxMin;
				}

                #endregion

                #region forward loop( from the idxMin)
                // The forward walk tests segments while their left endpoint is within radius to
                // the right of the mouse, then stops by pushing the index past the end.
                if ( curPIndex < _optimizedPoints.Count - 1)
                {
                    Point temporaryPoint = curPointLocation;
                    curPointLocation = new Point( _virtualOffset.X + _optimizedPoints[curPIndex + 1].X * _scaleX, _virtualOffset.Y + _optimizedPoints[curPIndex + 1].Y * _verticalInvert );
                    if (temporaryPoint.X - mouseLocation.X < radius)
                    {
                        loopOn = true;
                        if (IsIntersection( mouseLocation.X, mouseLocation.Y, temporaryPoint.X, temporaryPoint.Y, curPointLocation.X, curPointLocation.Y, radius ) )
                            return true;
                    }
                    else
                    {
                        curPIndex = _optimizedPoints.Count;
                    }
                ++curPIndex;
                }
                #endregion
			}
			// Reached once neither direction advanced in a pass without a hit.
			return false;
		}

		/// <summary>
		/// Gets closest point in _line
		/// </summary>
		public Point GetClosestPoint( Point mousePoint )
		{
			// Returns the origin when the optimized collection is empty.
			double deltaX = 0.0;
            Point closestPoint = new System.Windows.Point( 0, 0 );
            if( _optimizedPoints.Count > 0 )
            {
			//First we convert the physical coordiante to visual coordiante, and then get the iindex:
			//We don't have to consider the dividerX here,
			Point TransferedPoint = new Point( (mousePoint.X - _virtualOffset.X) / _scaleX, mousePoint.Y );
			// The mouse X is converted to sample-index space while Y is kept; the search returns
			// the nearest index and the signed X gap to it.
			int indexX = _optimizedPoints.FindClosestIndexToPoint( TransferedPoint, out deltaX );
			if( indexX != -1 )
			{
				if( deltaX == 0.0 )
					closestPoint = _optimizedPoints[indexX];
				else if( deltaX > 0 ) //Ipolate between poin indexX and indexX + 1
				{
					Point lp = _optimizedPoints[indexX];
					Point rp = _optimizedPoints[indexX + 1];
					// Interpolates toward the right neighbour; left (10,4), right (12,8) and
					// deltaX 0.5 give (10.5, 4 + 4 * 0.5 / 2) = (10.5, 5).
					closestPoint = new Point( lp.X + deltaX, lp.Y + (rp.Y - lp.Y) * deltaX / (rp.X - lp.X) );
				}
				else
				{
					Point lp = _optimizedPoints[indexX - 1];
					Point rp = _optimizedPoints[indexX];
					// Interpolates back toward the left neighbour; left (10,4), right (12,8) and
					// deltaX -0.5 give (11.5, 7).
					closestPoint = new Point( rp.X + deltaX, rp.Y + (rp.Y - lp.Y) * deltaX / (rp.X - lp.X) );
				}
            }
            else
            {
                    // When no index is found, deltaX 1.0 selects the first point and anything else
                    // the last.
                    closestPoint = deltaX == 1.0 ? _optimizedPoints[0] : _optimizedPoints[_optimizedPoints.Count - 1];
            }
            }
            return closestPoint;
		}

        /// <summary>
        /// Determine whether the point is on the line especially for score window, defined by PointOnLine.IsResulted.
        /// This method is used in mouse over
        /// </summary>
        /// <param name="mousePoint">Physical coordinate</param>
        public bool IsPointOnLine(Point mousePoint, double radius)
        {
            double deltaX = 0.0;
            // No optimized points means nothing to be near.
            if (_optimizedPoints.Count <= 0)
            {
                return false;
            }

            Point TransferedPoint = new Point((mousePoint.X - _virtualOffset.X) / _scaleX, mousePoint.Y);
            //Search for the _points in the optimized point collection, and also get deltaX between mouse point and point found in collection
            int indexX = _optimizedPoints.FindClosestIndexToPoint(TransferedPoint, out deltaX);
            // An index the search cannot place falls back to the first or last point, using the
            // same deltaX rule as GetClosestPoint.
            if (indexX == -1)
                indexX = deltaX == 1 ? 0 : _optimizedPoints.Count - 1;
            return GetProximityPoint(indexX, mousePoint, radius);
        }
        #endregion

        #region Selection
        /// <summary>
        /// Joins an existing selection: this channel is added, the channel's previous selection is
        /// merged into it, and its changes are forwarded from now on.
        /// </summary>
        internal void AddToSelection( ChartSelection selection )
        {
            selection.AddChannel( this );
            selection.Assimilate( _selection );
            _selection = selection;
            _selection.SelectionChanged += selection_SelectionChanged;
            NotifyPropertyChanged( new PropertyChangedEventArgs( "IsSelected" ) );
        }

        internal ChartSelection CreateSelection()
        {
            // Indices -1 and NaN bounds create a selection with no range yet.
            return CreateSelection( -1, -1, double.NaN, double.NaN );
        }

        internal ChartSelection CreateSelection( int start, int end, double top, double bottom )
        {
            // The new selection is owned by this channel; the created event is delivered through
            // the normal handler before IsSelected is announced.
            _selection = new ChartSelection( this, start, end, top, bottom );
            _selection.SelectionChanged += selection_SelectionChanged;
            selection_SelectionChanged( this, ChartSelectionEventArgs.SelectionCreatedEventArgs );
            NotifyPropertyChanged( new PropertyChangedEventArgs( "IsSelected" ) );
            return _selection;
        }

        /// <summary>
        /// Clears the reference only when this channel is a member, but unsubscribes from the given
        /// selection either way.
        /// </summary>
        internal void DisposeSelection( ChartSelection selection )
        {
            if (selection.Channels.Contains( this ))
            {
                _selection = null;
                NotifyPropertyChanged( new PropertyChangedEventArgs( "IsSelected" ) );
            }
            selection.SelectionChanged -= selection_SelectionChanged;
        }

        /// <summary>
        /// Forwards the selection's event with its original sender and repaints.
        /// </summary>
        private void selection_SelectionChanged( object sender, ChartSelectionEventArgs e )
        {
            if (ChannelSelectionChanged != null)
            {
                ChannelSelectionChanged( sender, e );
            }
            InvalidateVisual();
        }

        public Rect GetSelectionBoundingBox()
        {
            if (_selection == null) return new Rect();
            // Width is the sample span times scale; height is the selection height in signal units
            // times gain plus a minimum pixel height.
            double w = Math.Abs(_selection.SelectionStart - _selection.SelectionEnd) * _scaleX;
            double h = _selection.SelectionHeight * _signalTransformation.TotalGain + _selection.MinHeight;
            double x = _virtualOffset.X + (_selection.SelectionStart < _selection.SelectionEnd ? _selection.SelectionStart : _selection.SelectionEnd) * _scaleX;
            // Top edge maps the selection top through the total offset, gain and inversion, then
            // raises it by half the minimum height; virtual Y 200, offset 10, top 20, gain 2 and
            // min height 6 give 200 + 50 * -1 - 3 = 147.
            double y = _virtualOffset.Y + (_signalTransformation.TotalOffset + (_selection.SelectionTop * _signalTransformation.TotalGain)) * _verticalInvert - (_selection.MinHeight / 2.0);
            return new Rect( x, y, w, h );
        }

        public void MoveSelectionBoxTop( double oldPosition, double delta )
        {
            // A pixel drag is converted back to signal units by dividing by the total gain; a
            // selection must exist.
            _selection.SelectionTop = oldPosition + (delta / _signalTransformation.TotalGain);
        }

        public void MoveSelectionBoxBottom( double oldPosition, double delta )
        {
            _selection.SelectionBottom = oldPosition + (delta / _signalTransformation.TotalGain);
        }

        #endregion

        #region Clip lines

        protected void OnRenderClipLine( DrawingContext ctx )
        {
            // Nothing is drawn while the clip line is off or the channel is under 8 pixels tall.
            if( !_clipLineOn)
            {
                return;
            }
            if( _virtualSize.Height < 8 )
            {
                return;
            }

            Pen pen = new Pen( Brushes.Firebrick, 1.5 );
            // Dashes of 4 on and 2.5 off, starting 2 into the pattern.
            pen.DashStyle = new DashStyle( new double[] { 4, 2.5 }, 2 );

            // The line starts at the divider at the threshold's screen Y.
            Point point = new Point( _dividerX, _virtualOffset.Y + (_signalTransformation.TotalOffset + _clipLineOffset) * _verticalInvert );
            Point point2 = new Point( _virtualSize.Width - _dividerX, point.Y );
            ctx.DrawLine( pen, point, point2 );
        }

        private void clipLine_TimerTick( object sender, EventArgs e )
        {
            // Each tick stops the timer, so it acts as a one-shot delayed repaint.
            _clipLineTimer.Stop();
            InvalidateVisual();
        }

        public void ShowClipLineForChannel( bool show )
        {
            if( show )
            {
                // Showing the line always restarts the threshold at zero.
                _clipLineOffset = 0;
                _clipLineOn = true;
                InvalidateVisual();
            }
            else
            {
                _clipLineOn = false;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Gets and sets the clip line offset normalized to between 0 and 1, with 0 being the thresholdI
        /// and 1 being full scale.
        /// </summary>
        public double ClipLineOffset
        {
            // Reports the threshold as a fraction of the scaled metric range; metrics -100 to 100
            // at gain 1 with offset 0 give 0.5, and equal Min and Max divide by zero.
            get 
            {
                double min = Metrics.Min * _signalTransformation.TotalGain;
                double max = Metrics.Max * _signalTransformation.TotalGain;
                return (_clipLineOffset - min) / (max - min);
            }
            // The value is clamped to the scaled metric range and stored unnormalized; 150 with a
            // range of -100 to 100 stores 100.
            set
            {
                double min = Metrics.Min * _signalTransformation.TotalGain;
                double max = Metrics.Max * _signalTransformation.TotalGain;
                if( value < min )
                {
                    value = min;
                }
                if( value > max )
                {
                    value = max;
                }
                _clipLineOffset = value;
            }
        }

        public bool ClipLineOn
        {
            get { return _clipLineOn; }
        }

        #endregion

        #region Score Window Brushes
        public Brush ScoreWindowBrush
        {
            get
            {
                return (Brush)GetValue( ScoreWindowBrushProperty );
            }
            set
            {
                SetValue( ScoreWindowBrushProperty, value );
            }
        }

        public Brush ScoreWindowErrorBrush
        {
            get
            {
                return (Brush)GetValue( ScoreWindowErrorBrushProperty );
            }
            set
            {
                SetValue( ScoreWindowErrorBrushProperty, value );
            }
        }

        /// <summary>
        /// Registered as attached properties but read through instance wrappers; yellow and indian
        /// red are the defaults, and a change repaints through AffectsRender.
        /// </summary>
        public static readonly DependencyProperty ScoreWindowBrushProperty = DependencyProperty.RegisterAttached( "ScoreWindowBrush", typeof( Brush ), typeof( ChannelCanvas ), new FrameworkPropertyMetadata( Brushes.Yellow, FrameworkPropertyMetadataOptions.AffectsRender, OnScoreWindowBrushChanged ) );
        public static readonly DependencyProperty ScoreWindowErrorBrushProperty = DependencyProperty.RegisterAttached( "ScoreWindowErrorBrush", typeof( Brush ), typeof( ChannelCanvas ), new FrameworkPropertyMetadata( Brushes.IndianRed, FrameworkPropertyMetadataOptions.AffectsRender, OnScoreWindowBrushChanged ) );
        /// <summary>
        /// Both brush properties share this callback, so a change to either is announced as
        /// ScoreWindowBrush.
        /// </summary>
        private static void OnScoreWindowBrushChanged( DependencyObject obj, DependencyPropertyChangedEventArgs args )
        {
            ChannelCanvas cc = obj as ChannelCanvas;
            if (cc == null)
                return;
            //Only redraw if we are even displaying the score windows...
            if( cc.ShowScoreWindows )
                cc.InvalidateVisual();

            if (cc.PropertyChanged != null)
            {
                cc.PropertyChanged( cc, new PropertyChangedEventArgs( "ScoreWindowBrush" ) );
            }
        }

        private bool _showScoreWindows=false;
        internal bool ShowScoreWindows
        {
            get
            {
                return _showScoreWindows;
            }
            set
            {
                // Turning windows on first has each recompute its extent so drawing has current
                // bounds.
                if( _showScoreWindows != value )
                {
                    _showScoreWindows = value;
                    if (_showScoreWindows)
                    {
                        //If we are making him visible, go ahead and update the bounds so he can draw faster later
                        //if he is dirty.
                        for (int x = 0; x < _scoreWindows.Count; x++)
                        {
                            _scoreWindows[x].RecalculateMinMax();
                        }
                    }
                    InvalidateVisual();
                }
            }
        }

        public bool ShowBaselineWithScoreWindows 
        {
            get; 
            set; 
        }

        /// <summary>
        /// When true the signal is drawn faded and the baseline in the stroke brush.
        /// </summary>
        public bool ToggleBaselineDisplayMode
        {
            get;
            set;
        }

        public void SetScoreWindows<T>(IEnumerable<T> scoreWindows) where T : ScoreWindowVisualBase
        {
            // Old windows are detached by clearing their Channel before the new list replaces
            // them; null gives an empty list.
            if (_scoreWindows != null)
            {
                foreach (ScoreWindowVisualBase window in _scoreWindows)
                {
                    window.Channel = null;
                }
            }
            if (scoreWindows != null)
            {
                _scoreWindows = new List<ScoreWindowVisualBase>( scoreWindows );
            }
            else
            {
                _scoreWindows = new List<ScoreWindowVisualBase>();
            }
            // Each new window is pointed at this channel, then the manager is told that scores
            // changed.
            foreach (ScoreWindowVisualBase window in _scoreWindows)
            {
                if (window.Channel != this)
                {
                    window.Channel = this;
                }
            }
            InvalidateVisual();
            if (ViewportManager != null)
            {
                ViewportManager.NotifyScoresChanged( this );
            }
        }

        /// <summary>
        /// Gets the score window at the supplied index, or null if the index is not less than the Count
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public ScoreWindowVisualBase GetScoreWindow(int index)
        {
            // Indices at or past the end return null; a negative index still throws from the list.
            if (index >= _scoreWindows.Count)
            {
                return null;
            }
            else
            {
                return _scoreWindows[index];
            }
        }

        #endregion

        #region IVirtualViewport Implementation

        #region ChartCanvas -> Channel Requests (ChartCanvas to call)

        public void UpdateVirtualOffset(Point newOffset)
        {
            // Offsets are compared after truncation to whole pixels, so a move from 10.2 to 10.8
            // is ignored.
            if((int)newOffset.X != (int)_virtualOffset.X || (int)newOffset.X != (int)_virtualOffset.X || (int)newOffset.Y != (int)_virtualOffset.Y || (int)newOffset.Y != (int)_virtualOffset.Y)
            {
                // The vertical offset is recomputed from the new Y before the offset is stored, so
                // listeners see the new position.
                if( newOffset.Y != _virtualOffset.Y)
                {
                    InternalSetChannelVerticalOffset(newOffset.Y + (_signalTransformation.TotalOffset * _verticalInvert));
                }
                _virtualOffset = newOffset;
                _geometryIsDirty = true;
                // Repaints only while Visible, but adorners are invalidated regardless.
                if( Visibility == Visibility.Visible )
                {
                    InvalidateVisual();
                }
                InvalidateAdorners();
            }
        }

        public void UpdateDividerLocation(Point newLocation)
        {
            // The clip starts at the divider and covers the full virtual size.
            if( _dividerX != newLocation.X )
            {
                _dividerX = newLocation.X;
                _clipRectangle.X = _dividerX;
                _clipRectangle.Width = _virtualSize.Width;
                _clipRectangle.Height = _virtualSize.Height;
                // Rect is a value type, so the edited copy must be assigned back for the clip
                // geometry to change.
                _clipGeometry.Rect = _clipRectangle;
            }
        }

        public void UpdateVirtualSize(Size newSize)
        {
            if (_virtualSize != newSize)
            {
                // Rebuilds the clip and a render bitmap sized to the viewport when both sides are
                // at least one pixel.
                _virtualSize = newSize;
                _clipRectangle.X = _dividerX;
                _clipRectangle.Width = _virtualSize.Width;
                _clipRectangle.Height = _virtualSize.Height;
                _clipGeometry.Rect = _clipRectangle;
                int rbWidth = (int)_virtualSize.Width;
                if( (int)_virtualSize.Height > 0 && rbWidth > 0 )
                {
                    _renderTargetBitmap = new RenderTargetBitmap( rbWidth, (int)_virtualSize.Height, 1.0, 1.0, PixelFormats.Default );
                }
                InvalidateVisual();
            }
        }

        public void UpdateScale(double newScaleX)
        {
            if (_scaleX != newScaleX)
            {
                // A new scale rebuilds the optimized points from raw data; repaint waits for the
                // idle state when a manager exists.
                _scaleX = newScaleX;
                _optimizedPoints.ScaleX = _scaleX;
                _optimizedPoints.RegeneratePoints(_points);
                if ((ViewportManager == null) || (ViewportManager.ChartState == ChartState.Idle))
                {
                    InvalidateVisual();
                }
            }
        }

        public void UpdatePointsLimit(int newPointsLimit)
        {
            if (_pointsLimit != newPointsLimit)
            {
                // The end point follows the capped Count, and the optimized collection gets the
                // same limit.
                _pointsLimit = newPointsLimit;
                if (_pointsLimit > 0 && _points.Count > 0)
                {
                    _lastPoint = _points[Count - 1];
                }
                else
                {
                    _lastPoint = new Point( 0, 0 );
                }
                _optimizedPoints.PointsLimit = newPointsLimit;
            }
        }
        #endregion

        #region Channel -> ChartCanvas Requests

        private IVirtualViewportManager _viewportManager;
        public IVirtualViewportManager ViewportManager
        {
            get { return _viewportManager; }
            set
            {
                // Attaching a manager copies its offset, scale and points limit and recomputes the
                // vertical offset; setting null keeps the values already copied.
                _viewportManager = value;
                if (_viewportManager != null)
                {
                    _virtualOffset = new Point( _viewportManager.OffsetX, _viewportManager.OffsetY );
                    _scaleX = _viewportManager.ScaleX;
                    _optimizedPoints.ScaleX = _scaleX;
                    InternalSetChannelVerticalOffset(_virtualOffset.Y + (_signalTransformation.TotalOffset * _verticalInvert));
                    _pointsLimit = _viewportManager.PointsLimit;
                }
            }
        }
        #endregion

		#endregion

		#region Printing Support

		/// <summary>
		/// Enters printing mode with the supplied chart print options
		/// </summary>
		/// <param name="cpo"></param>
		public void EnterPrintingMode( ChartPrintOptions cpo )
		{
			// Moves the options subscription from the old options to the new ones; null ends
			// printing mode like ExitPrintingMode.
			if( _printOptions != null )
			{
				_printOptions.PropertyChanged -= PrintOptionsChanged;
			}
			_printOptions = cpo;
			if( _printOptions != null )
			{
				_printOptions.PropertyChanged += PrintOptionsChanged;
			}
			InvalidateVisual();
		}

		/// <summary>
		/// Exits printing mode
		/// </summary>
		public void ExitPrintingMode()
		{
			// Drops the subscription and the options, then repaints with the on-screen decorations
			// back.
			if( _printOptions != null )
			{
				_printOptions.PropertyChanged -= PrintOptionsChanged;
			}
			_printOptions = null;
			InvalidateVisual();
		}

		private void PrintOptionsChanged( object sender, PropertyChangedEventArgs e )
		{
		}
		#endregion
		#region Dependency Properties

		public Brush Stroke
		{
			get { return (Brush)GetValue( StrokeProperty ); }
			set { SetValue( StrokeProperty, value ); }
		}

		public Brush Fill
		{
			get { return (Brush)GetValue( FillProperty ); }
			set { SetValue( FillProperty, value ); }
		}

		public DoubleCollection StrokeDashArray
		{
			get { return (DoubleCollection)GetValue( StrokeDashArrayProperty ); }
			set { SetValue( StrokeDashArrayProperty, value ); }
		}

		public PenLineCap StrokeDashCap
		{
			get { return (PenLineCap)GetValue( StrokeDashCapProperty ); }
			set { SetValue( StrokeDashCapProperty, value ); }
		}

		public double StrokeDashOffset
		{
			get { return (double)GetValue( StrokeDashOffsetProperty ); }
			set { SetValue( StrokeDashOffsetProperty, value ); }
		}

		public PenLineCap StrokeEndLineCap
		{
			get { return (PenLineCap)GetValue( StrokeEndLineCapProperty ); }
			set { SetValue( StrokeEndLineCapProperty, value ); }
		}

		public PenLineJoin StrokeLineJoin
		{
			get { return (PenLineJoin)GetValue( StrokeLineJoinProperty ); }
			set { SetValue( StrokeLineJoinProperty, value ); }
		}

		public double StrokeMiterLimit
		{
			get { return (double)GetValue( StrokeMiterLimitProperty ); }
			set { SetValue( StrokeMiterLimitProperty, value ); }
		}

		public PenLineCap StrokeStartLineCap
		{
			get { return (PenLineCap)GetValue( StrokeStartLineCapProperty ); }
			set { SetValue( StrokeStartLineCapProperty, value ); }
		}

		/// <summary>
		/// LengthConverter lets XAML give the thickness as a length string.
		/// </summary>
		[System.ComponentModel.TypeConverter( typeof( LengthConverter ) )]
		public double StrokeThickness
		{
			get { return (double)GetValue( StrokeThicknessProperty ); }
			set { SetValue( StrokeThicknessProperty, value ); }
		}

        /// <summary>
        /// Gets/sets least-square regress so that the best fit line through all of the points is used for downsampling, rather than centering about a central value
        /// </summary>
        [System.ComponentModel.TypeConverter( typeof( OptimizationModeConverter ) )]
        public OptimizationMode OptimizationMode
        {
            get { return (OptimizationMode)GetValue( OptimizationModeProperty ); }
            set { SetValue( OptimizationModeProperty, value ); }
        }

		#region Dependency Properties

		/// <summary>
		/// Fill has no pen callback; it only repaints, and sub-property changes of the brush do
		/// not.
		/// </summary>
		public static readonly DependencyProperty FillProperty =
						DependencyProperty.Register( "Fill", typeof( Brush ), typeof( ChannelCanvas ),
								new FrameworkPropertyMetadata( (Brush)null,
								FrameworkPropertyMetadataOptions.AffectsRender |
                                FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender ) );// Apply other rules to default value

		public static readonly DependencyProperty StrokeDashArrayProperty =
						DependencyProperty.Register( "StrokeDashArray", typeof( DoubleCollection ), typeof( ChannelCanvas ),
 							new FrameworkPropertyMetadata( new DoubleCollection().GetAsFrozen(),
							FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPenChanged ) // Apply other rules to default value
        );

		public static readonly DependencyProperty StrokeDashCapProperty =
						DependencyProperty.Register( "StrokeDashCap", typeof( PenLineCap ), typeof( ChannelCanvas ),
 							new FrameworkPropertyMetadata( PenLineCap.Flat,
							FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPenChanged ) // Apply other rules to default value
        );

		public static readonly DependencyProperty StrokeDashOffsetProperty =
						DependencyProperty.Register( "StrokeDashOffset", typeof( double ), typeof( ChannelCanvas ),
							new FrameworkPropertyMetadata( 0.0,
							FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPenChanged ) // Apply other rules to default value
        );

		public static readonly DependencyProperty StrokeEndLineCapProperty =
						DependencyProperty.Register( "StrokeEndLineCap", typeof( PenLineCap ), typeof( ChannelCanvas ),
							new FrameworkPropertyMetadata( PenLineCap.Flat,
							FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPenChanged ) // Apply other rules to default value
        );

		public static readonly DependencyProperty StrokeLineJoinProperty =
						DependencyProperty.Register( "StrokeLineJoin", typeof( PenLineJoin ), typeof( ChannelCanvas ),
							new FrameworkPropertyMetadata( PenLineJoin.Miter,
							FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPenChanged ) // Apply other rules to default value
        );

		public static readonly DependencyProperty StrokeMiterLimitProperty =
						DependencyProperty.Register( "StrokeMiterLimit", typeof( double ), typeof( ChannelCanvas ),
							new FrameworkPropertyMetadata( 10.0,
							FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPenChanged ) // Apply other rules to default value
        );

		/// <summary>
		/// The default Stroke is null, which keeps IsPenNoOp true, so no line is drawn until a
		/// stroke is set.
		/// </summary>
		public static readonly DependencyProperty StrokeProperty =
						DependencyProperty.Register( "Stroke", typeof( Brush ), typeof( ChannelCanvas ),
							new FrameworkPropertyMetadata( (Brush)null,
							FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender |
                                FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender , OnPenChanged ) // Apply other rules to default value
        );

		public static readonly DependencyProperty StrokeStartLineCapProperty =
						DependencyProperty.Register( "StrokeStartLineCap", typeof( PenLineCap ), typeof( ChannelCanvas ),
							new FrameworkPropertyMetadata( PenLineCap.Flat,
							FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPenChanged ) // Apply other rules to default value
        );

		public static readonly DependencyProperty StrokeThicknessProperty =
						DependencyProperty.Register( "StrokeThickness", typeof( double ), typeof( ChannelCanvas ),
							new FrameworkPropertyMetadata( 1.0,
							FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, OnPenChanged ) // Apply other rules to default value
        );

        /// <summary>
        /// A change runs OnOptimizationModeChanged, which may downgrade RecordingOnly before
        /// handing the mode to the collection.
        /// </summary>
        public static readonly DependencyProperty OptimizationModeProperty =
                        DependencyProperty.Register( "OptimizationMode", typeof( OptimizationMode ), typeof( ChannelCanvas ),
                            new FrameworkPropertyMetadata( OptimizationMode.Balanced,
                            FrameworkPropertyMetadataOptions.AffectsRender, OnOptimizationModeChanged ) // Apply other rules to default value
        );

        /// <summary>
        /// The registered default is 10; the constructor replaces it with 1.
        /// </summary>
        public static readonly DependencyProperty SharesProperty =
                        DependencyProperty.Register( "Shares", typeof( int ), typeof( ChannelCanvas ),
                            new FrameworkPropertyMetadata( 10,
                            FrameworkPropertyMetadataOptions.AffectsRender, OnSharesChanged ) // Apply other rules to default value
        );

        public static readonly DependencyProperty IsFlatlineProperty =
            DependencyProperty.Register("IsFlatline", typeof(bool), typeof(ChannelCanvas),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public bool IsFlatline
        {
            get { return (bool)GetValue(IsFlatlineProperty); }
            set { SetValue( IsFlatlineProperty, value ); }
        }

        #endregion

        #region Attached Properties
        /// <summary>
        /// Modifies the default visibility behavior so that the parent is forced to be rearranged since its parent will rely on a recalculation of its size even though the original visibility behavior will not cause its siblings to realize that the layout has been invalidated.
        /// </summary>
        /// <param name="o"></param>
        /// <param name="dpcea"></param>
		public static void VisibilityPropertyChanged( DependencyObject o, DependencyPropertyChangedEventArgs dpcea )
		{
			// Only a parent that is a FrameworkElement is re-arranged.
			ChannelCanvas channel = o as ChannelCanvas;
			if( channel != null && channel.Parent is FrameworkElement )
			{
				( channel.Parent as FrameworkElement ).InvalidateArrange();
			}
		}
		#endregion

		#endregion


        /// <summary>
        /// used for taking channel snapshots
        /// </summary>
        /// <param name="ctx"></param>
        public void TakeSnapshot(DrawingContext ctx)
        {
            // Draws into the supplied context through the normal render path, including any active
            // print options.
            OnRender(ctx);
        }

		#region IAnnotationTarget Implementation

        /// <summary>
        /// Interface a data provider receives to push samples into a channel without holding the
        /// canvas itself.
        /// </summary>
        public interface IChannelDataProxy
        {
            void AddSingleDataPoint(double d);
            void ReplaceDataRange(double[] data, int destinationIndex, int count, int sourceFrequency, double gain, double offset);
            void InsertDataRange(double[] data, int destinationIndex, int count, int sourceFrequency, double gain, double offset);
            void ClearAllDataPoints();
        }

        /// <summary>
        /// SetSource and Disconnect are private and are reached only through reflection in
        /// SetDataProvider, so providers can push data but cannot rebind the proxy.
        /// </summary>
        private sealed class ChannelDataProxy : IChannelDataProxy
        {
            private ChannelCanvas _cc;
            private void SetSource(ChannelCanvas cc)
            {
                _cc = cc;
            }
            private void Disconnect()
            {
                if (_cc != null)
                {
                    // Disconnecting also clears the owning canvas's current proxy; afterwards _cc
                    // is null and any data call throws NullReferenceException.
                    _cc._currentProxy = null;
                }
                _cc = null;
            }
            public void AddSingleDataPoint(double data)
            {
                // Single samples go through the queued path and are appended on the dispatcher
                // later.
                _cc.AddPoint(data);
            }

            public void ReplaceDataRange(double[] data, int destinationIndex, int count, int sourceFrequency, double gain, double offset)
            {
                // Block calls run synchronously on the caller's thread through the canvas's
                // private methods.
                _cc.ReplaceDataRange(data, destinationIndex, count, sourceFrequency, gain, offset);
            }

            public void InsertDataRange(double[] data, int destinationIndex, int count, int sourceFrequency, double gain, double offset)
            {
                _cc.InsertDataRange(data, destinationIndex, count, sourceFrequency, gain, offset);
            }

            public void ClearAllDataPoints()
            {
                _cc.ClearPoints();
            }
        }

        private ChannelDataProxy _currentProxy;
        private IChannelDataProvider _currentDataProvider;
        public void SetDataProvider(IChannelDataProvider provider)
        {
            // The proxy's private binding methods are looked up by name; if either is missing, the
            // call returns without changing providers.
            Type dataProxyType = typeof(ChannelDataProxy);
            MethodInfo miSetSource = dataProxyType.GetMethod("SetSource", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            MethodInfo miDisconnect = dataProxyType.GetMethod("Disconnect", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (miDisconnect == null || miSetSource == null)
            {
                return;
            }
            // The old proxy is cut off first so the previous provider can no longer write into
            // this canvas.
            if (_currentProxy != null)
            {
                try
                {
                    miDisconnect.Invoke(_currentProxy, null);
                }
                catch { }
                _currentProxy = null;
            }
            if (_currentDataProvider != null)
            {
                // The previous provider is told it was disconnected before the new one is bound.
                _currentDataProvider.Disconnected();
                _currentDataProvider = null;
            }
            if (provider != null)
            {
                // A provider already connected elsewhere is disconnected before being reused here.
                if (provider.IsConnected)
                {
                    provider.Disconnected();
                }
                // Each provider gets a fresh proxy bound to this canvas; passing null only
                // detaches the current provider.
                _currentProxy = new ChannelDataProxy();
                if (miSetSource != null)
                {
                    try 
                    {
                        miSetSource.Invoke(_currentProxy,
                                    new object[] { this });
                    }
                    catch { }
                }
                _currentDataProvider = provider;
                provider.Connected(_currentProxy);
            }
        }

        public IChannelDataProvider GetDataProvider()
        {
            return _currentDataProvider;
        }
        #endregion

        /// <summary>
        /// Raised by IsHighlight only when the value actually changes.
        /// </summary>
        public event EventHandler ChannelHighlightChanged;
        /// <summary>
        /// Forwards every SelectionChanged event from the selection this channel is subscribed to.
        /// </summary>
        public event EventHandler ChannelSelectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Exposes the element's own IsVisible to the annotation interface.
        /// </summary>
        bool IAnnotationTarget.IsVisible { get { return IsVisible; } }

        /// <summary>
        /// Returns the transformation's total offset in signal units, not a screen position.
        /// </summary>
        public double GetRelativeVerticalOffset()
        {
            return _signalTransformation.TotalOffset;
        }
    }
}
