/*
 * Stores a chart signal as a thinned list of points and exposes it as an indexable list of
 * transformed points. Add first passes each sample through LimitPointToSwimmingLane, which may
 * clamp it to the MinCutoff..MaxCutoff lane or shift it with a recentering offset and a mark. Add
 * then holds the two newest samples in _previousPoint1 and _previousPoint2. It copies
 * _previousPoint2 into _points only when that point bends the line or lies far enough from the
 * last kept point; samples that are never copied are lost when the pair shifts. RegeneratePoints
 * rebuilds the list on a pool thread from a copy of the caller's points, and a ManualResetEvent
 * makes the indexer, Add and ForceRecenterNow wait until it ends. Points are stored untransformed,
 * and SignalTransformations converts them on every read and write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;

namespace WpfChart
{
    /// <summary>
    /// IsReadOnly is true and Insert, RemoveAt and Remove throw. Points enter only through Add,
    /// RegeneratePoints and the indexer setter.
    /// </summary>
    public class OptimizedPointCollection : IList<Point>
    {

        /// <summary>
        /// Binary search over transformed X values read through the indexer, so each probe waits
        /// for regeneration and takes the lock. It returns -1 when x lies before the first point
        /// (direction 1) or after the last (direction -1). Otherwise it returns the nearest index,
        /// with direction set to x minus that point's X, or 0 on an exact match. Example with X
        /// 0,10,20,30 and x 12: from and to narrow to 1 and 2, and 12-10=2 beats 20-12=8, so it
        /// returns 1 with direction 2.
        /// </summary>
        public int FindClosestIndexToPoint(Point p, out double direction)
        {
            double x = p.X;
            int result = -1;
            int from = 0;
            int to = Count - 1;

            if (Count > 0)
            {
                if (x < this[from].X)
                {
                    direction = 1;
                    return result;
                }
            }

            if (x > this[to].X)
            {
                direction = -1;
                return result;
            }

            // Keeps this[from].X <= x <= this[to].X and stops on an exact hit or when the two are
            // adjacent. With two points or fewer the loop never runs and only the nearest-of-two
            // choice below applies.
            while (to - from > 1)
            {
                int middle = (from + to) / 2;

                if (x >= this[middle].X)
                    from = middle;
                else
                    to = middle;

                if (x == this[from].X)
                {
                    result = from;
                    break;
                }
                else if (x == this[to].X)
                {
                    result = to;
                    break;
                }
            }

            if (result != -1)
            {
                direction = 0;
                return result;
            }
            // Strict comparison, so equal distances return the upper index.
            if ((x - this[from].X) < (this[to].X - x))
            {
                direction = x - this[from].X;
                return from;
            }
            direction = x - this[to].X;
            return to;
        }

        /// <summary>
        /// Raised on the pool thread by RegeneratePointsInternal, inside the lock and before the
        /// wait event is set again, and only when a rebuilt list was installed.
        /// </summary>
        public event EventHandler PointsRegenerated;

        /// <summary>
        /// Kept points in stored coordinates (untransformed, already lane-limited). The two newest
        /// samples live outside this list.
        /// </summary>
        private List<Point> _points;
        private List<RecenteringMark> _pointsRecenteredMarks;
        /// <summary>
        /// Signalled while no regeneration runs. RegeneratePoints resets it and the worker's
        /// finally block sets it.
        /// </summary>
        private ManualResetEvent _mreRegeneratingPoints;
        /// <summary>
        /// Guards the list, the pending points, the counters and _regenerateOperation.
        /// </summary>
        private object _synchObject = new object();
        private bool _autoFitEnabled;
        private AutoCenterMode _autoCenterMode;
        /// <summary>
        /// Until OptimizationMode is assigned, the thresholds below keep these starting values,
        /// which differ from the values the setter picks for Maximum.
        /// </summary>
        private OptimizationMode _optimizationMode = WpfChart.OptimizationMode.Maximum;
        /// <summary>
        /// |ΔY| between the new point and the last kept one, after transformation, must exceed this
        /// or the newer pending point is not kept.
        /// </summary>
        private double _optimizationVerticalThreshold = 1.0;
        /// <summary>
        /// On a straight run the newer pending point is kept once the new point is more than this
        /// far, in transformed X times ScaleX, past the last kept one.
        /// </summary>
        private double _optimizationHorizontalThreshold = 5.0;
        /// <summary>
        /// Largest difference in slope angle, in radians, that ArePointsInLine still treats as
        /// straight.
        /// </summary>
        private double _optimizationAngleThreshold = 0.25;
        /// <summary>
        /// Once ScaleX exceeds this, ArePointsInLine always answers false, so only the vertical
        /// test thins the points.
        /// </summary>
        private double _optimizationScaleTransition = 0.8;


        //Maximum value to prevent overflow when the user sets (ScaleX > _scaleTransition and PointsLimit remains in the default value)
        public OptimizedPointCollection()
        {
            _mreRegeneratingPoints = new ManualResetEvent(true);
            _points = new List<Point>();
            _pointsRecenteredMarks = new List<RecenteringMark>();
            _pointsInLine = 0;
            _pointsTested = 0;
            _actualPointsCount = 0;
            PointsLimit = int.MaxValue;
        }

        /// <summary>
        /// Used by every read, by Add from the third point on, and by IndexOf and Contains, so it
        /// has to be set before these are called.
        /// </summary>
        public SignalTransformations SignalTransformations { get; set; }

        public double ScaleX { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// MinCutoff and MaxCutoff bound the lane in units of stored Y times UserGain; clamping and
        /// recentering both use them.
        /// </summary>
        public double MinCutoff { get; set; }

        public double MaxCutoff { get; set; }

        public int PointsLimit { get; set; }


        /// <summary>
        /// This enables us to create the effect equivalent to "gtTickSig.Main.MoveTrace 0, 300" 
        /// without actually have to traverse the ChartX line 300 points back
        /// * Note: the legacy code used to beYOffset - 300. We are supporting and yOffset + 300
        /// since the earlier legacy code had that swapped as well.
        /// </summary>
        public ReadOnlyCollection<RecenteringMark> RecenteringMarks
        {
            // Wraps the current list. After a regeneration swaps in a new list, a wrapper returned
            // earlier still shows the old marks.
            get { return _pointsRecenteredMarks.AsReadOnly(); }
        }

        public OptimizationMode OptimizationMode
        {
            get { return _optimizationMode; }
            // Each mode replaces the thresholds under the lock. None leaves the angle threshold as
            // it was, but Add skips the tests for None anyway. Balanced allows the widest angle
            // (0.60) and Maximum the widest horizontal gap (8) and the highest zoom cut-off (2.5).
            // Any other value only stores the mode.
            set
            {
                lock (_synchObject)
                {
                    _optimizationMode = value;
                    if (_optimizationMode == WpfChart.OptimizationMode.None)
                    {
                        _optimizationVerticalThreshold = 0;
                        _optimizationHorizontalThreshold = 1;
                        _optimizationScaleTransition = 0;
                    }
                    else if (_optimizationMode == WpfChart.OptimizationMode.RecordingOnly)
                    {
                        _optimizationVerticalThreshold = 1.5;
                        _optimizationHorizontalThreshold = 5;
                        _optimizationAngleThreshold = 0.25;
                        _optimizationScaleTransition = 1.0;
                    }
                    else if (_optimizationMode == WpfChart.OptimizationMode.Balanced)
                    {
                        _optimizationVerticalThreshold = 1.5;
                        _optimizationHorizontalThreshold = 5;
                        _optimizationAngleThreshold = 0.60;
                        _optimizationScaleTransition = 0.6;
                    }
                    else if (_optimizationMode == WpfChart.OptimizationMode.Maximum)
                    {
                        _optimizationVerticalThreshold = 1.5;
                        _optimizationHorizontalThreshold = 8;
                        _optimizationAngleThreshold = 0.25;
                        _optimizationScaleTransition = 2.5;
                    }
                }
            }
        }

        /// <summary>
        /// When set, the vertical axis will be adjusted automatically as points are added, so the signal fits within the specified bounds.
        /// At this time, do not use this feature while the historical data is still loading. It was supposed to enable that,
        /// but it wasn't designed for it. The first approach to select the offsets is based on the signal X points and Y points
        /// being located around zero
        /// </summary>
        public bool AutoFitEnabled
        {
            get { return _autoFitEnabled; }
            set
            {
                lock (_synchObject)
                {
                    _autoFitEnabled = value;
                }
            }
        }

        /// <summary>
        /// This property controls how the Auto-Fit algorithm decides to recenter the point. It has no effect if
        /// auto-fit is not enabled.
        /// None: the signal is not recentered, only clamped to its lane
        /// AmplitudeBased: The signal is always analyzed taking into consideration its height to try to prevent clipping
        /// </summary>
        public AutoCenterMode AutoCenterMode
        {
            get { return _autoCenterMode; }
            set
            {
                lock (_synchObject)
                {
                    _autoCenterMode = value;
                }
            }
        }

        /// <summary>
        /// Re-centers the points that are being captured around the middle of the cutoff range,
        /// based on the last captured point.
        /// </summary>
        public void ForceRecenterNow()
        {
            // The loop retries while a regeneration is still registered after the wait; continue
            // releases the lock first. Only later points move, and stored points stay where they
            // are. Example with MinCutoff 0, MaxCutoff 100, UserGain 2 and newest Y 40: 80 is
            // above the baseline 50, so the offset drops by 15 and a Down mark is added at that
            // point's X. A later sample at the same raw level then maps to 50. Equal values change
            // nothing.
            while (true)
            {
                // We need to wait for the regenerate operation to end, so the numbers are correct
                WaitForAllRegenerateOperationsToFinish();

                lock (_synchObject)
                {
                    // Give more grace to cases where RegeneratePoints is called in a different thread
                    if (_regenerateOperation != null)
                        continue;

                    // _previousPoint2 already includes the current offset, so multiplying it by
                    // UserGain gives its lane position.
                    double yInBaseline = (_previousPoint2.Y * SignalTransformations.UserGain);
                    double baseline = (MinCutoff + MaxCutoff) / 2;
                    if (yInBaseline > baseline)
                    {
                        _recenteringOffset += (-(yInBaseline - baseline) / SignalTransformations.UserGain);
                        _pointsRecenteredMarks.Add(new RecenteringMark(_previousPoint2.X, PointsRecenteredDirection.Down, _recenteringOffset));
                    }
                    else if (yInBaseline < baseline)
                    {
                        _recenteringOffset += (-(yInBaseline - baseline) / SignalTransformations.UserGain);
                        _pointsRecenteredMarks.Add(new RecenteringMark(_previousPoint2.X, PointsRecenteredDirection.Up, _recenteringOffset));
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Polls first without blocking, then blocks up to 20 seconds and throws on timeout. Every
        /// call that does not throw returns true.
        /// </summary>
        private bool WaitForAllRegenerateOperationsToFinish()
        {
            if (_mreRegeneratingPoints.WaitOne(0, /* exit context */ true))
                return true;

            if (!_mreRegeneratingPoints.WaitOne(20000))
                throw new Exception(Name + ": OPC -> Timeout waiting for regenerate operation to finish");
            else
                return true;
        }

        /// <summary>
        /// Last point copied into _points; the vertical and horizontal thinning tests measure
        /// against it.
        /// </summary>
        private Point _lastVisiblePoint;
        /// <summary>
        /// _previousPoint1 and _previousPoint2 are the two newest samples, with _previousPoint2 the
        /// latest. The indexer reports them at Count-2 and Count-1.
        /// </summary>
        private Point _previousPoint1;
        private Point _previousPoint2;
        /// <summary>
        /// Incremented by ArePointsInLine for every test and for every positive result.
        /// </summary>
        private long _pointsInLine;
        private long _pointsTested;
        /// <summary>
        /// Value reported by Count. After Add has run twice, later Adds keep it at _points.Count +
        /// 2.
        /// </summary>
        private int _actualPointsCount;
        /// <summary>
        /// Index in _points of the last recentering, the reference for the 15-unit spacing.
        /// </summary>
        private int _lastRecenteredPoint;
        /// <summary>
        /// Cumulative offset added to raw Y before UserGain is applied.
        /// </summary>
        private double _recenteringOffset;



        /// <summary>
        /// Searches in stored coordinates by inverse-transforming the item. The pending points are
        /// checked first, so a value that equals both a kept point and a pending point reports the
        /// pending index.
        /// </summary>
        public int IndexOf(Point item)
        {
            Point t = this.SignalTransformations.InverseTransform(item);

            if (t == _previousPoint2)
                return _actualPointsCount - 1;  //the compressed collection besides the actual points may contain these "temporary" points
            if (t == _previousPoint1)
                return _actualPointsCount - 2;

            return _points.IndexOf(t);
        }

        public void Insert(int index, Point item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }


        public Point this[int index]
        {
            // Indices inside the list read _points, and the last two indices read the pending
            // points. Any other index at or past the list returns the last kept point, and an
            // empty collection returns the transformed default Point. Example with 3 kept points
            // and Count 5: index 3 gives _previousPoint1, 4 gives _previousPoint2 and 9 gives
            // _points[2].
            get
            {
                WaitForAllRegenerateOperationsToFinish();

                lock (_synchObject)
                {
                    int c = _points.Count;
                    Point p = new Point();

                    if (c > 0)
                    {
                        if (index < c)
                        {
                            p = _points[index];
                        }
                        else if (index == _actualPointsCount - 1)
                        {
                            p = _previousPoint2;
                        }
                        else if (index == _actualPointsCount - 2)
                        {
                            p = _previousPoint1;
                        }
                        else
                        {
                            p = _points[c - 1];
                        }
                    }

                    return this.SignalTransformations.Transform(p);
                }
            }
            // Inverse-transforms the value and writes it to the list or to a pending slot. Indices
            // that match neither are ignored.
            set
            {
                while (true)
                {
                    WaitForAllRegenerateOperationsToFinish();

                    lock (_synchObject)
                    {
                        // Give more grace to cases where RegeneratePoints is called in a different thread
                        if (_regenerateOperation != null)
                            continue;

                        Point t = this.SignalTransformations.InverseTransform(value);

                        if (index < _points.Count)
                            _points[index] = t;
                        else if (index == _actualPointsCount - 1)
                            _previousPoint2 = t;
                        else if (index == _actualPointsCount - 2)
                            _previousPoint1 = t;
                    } //lock
                    break;
                }
            }
        }

        /// <summary>
        /// Compares the slope angles of p1→p2 and p2→p3 and treats the points as straight when the
        /// angles differ by less than the angle threshold. A zero X step on either side counts as
        /// straight, which also avoids dividing by zero. Example: slopes 1 and 1.2 give atan 0.785
        /// and 0.876, a gap of 0.091, which passes a 0.25 threshold.
        /// </summary>
        public bool ArePointsInLine(Point p1, Point p2, Point p3)
        {
            _pointsTested++;

            if (ScaleX > _optimizationScaleTransition)
            {
                return false;
            }

            if (p1.X == p2.X || p2.X == p3.X)
            {
                _pointsInLine++;
                return true;
            }
            else
            {
                double m1 = (p2.Y - p1.Y) / (p2.X - p1.X);
                double m2 = (p3.Y - p2.Y) / (p3.X - p2.X);

                double microangle1 = Math.Atan(m1);
                double microangle2 = Math.Atan(m2);

                if (Math.Abs(microangle1 - microangle2) < _optimizationAngleThreshold)
                {
                    _pointsInLine++;
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// Averages gain-scaled Y from the first point reached at 120 or more X units before endX
        /// up to, but excluding, endX. The walk steps back at least once, so the divisor is at
        /// least 1. Example with X spaced 40 and endX 10: i stops at 7 (distance 120), and indices
        /// 7, 8 and 9 are averaged.
        /// </summary>
        public double GetBaseLineOffset(IList<Point> pointList, int endX, double gain)
        {
            if (endX < 1)
                return 0.0;

            int i = endX;
            // We are really looking for the number of samples here. 120 is the avegage gap between the samples (Y axis) in our coordinate system
            while (i > 0 && (pointList[endX].X - pointList[i].X) < 120.0)
            {
                --i;
            }

            double sum = 0.0;
            for (int j = i; j < endX; ++j)
            {
                sum += pointList[j].Y * gain;
            }

            return sum / (endX - i);
        }

        /// <summary>
        /// Measures the latest rise or fall within 30 X units before endX, using raw Y. For a rise
        /// it walks back from endX-1, tracking the lowest Y seen, and stops when a point climbs
        /// back above that low by more than 20% of the rise. It then returns endX's Y minus the
        /// low. Example: walking back over 4, 2, 5 toward an end value of 10, the low becomes 2,
        /// then (5-2)/(10-2)=0.375 &gt; 0.20, so it returns 8. If no such rebound occurs it returns
        /// 0.
        /// </summary>
        public double GetLocalAmplitude(IList<Point> pointList, int endX, double gain)
        {
            if (endX < 1)
                return 0.0;

            int i = endX;
            while (i > 0 && (pointList[endX].X - pointList[i].X) < 30.0)
            {
                --i;
            }


            // Compares endX with the first point of the window; the loop below stops before that
            // point.
            bool increasingTrend = pointList[endX].Y > pointList[i].Y;
            double min = pointList[endX].Y;

            for (int j = endX - 1; j > i; --j)
            {
                if (increasingTrend)
                {
                    // On the first step min still equals endX's Y, so the divisor is 0. A point
                    // above the end gives +Infinity, and the method returns 0 at once.
                    if (pointList[j].Y > min)//this means < 45deg inclined in the previous lane
                    {
                        if (((pointList[j].Y - min) / (pointList[endX].Y - min)) > 0.20)
                            return pointList[endX].Y - min;
                    }
                    else
                    {
                        min = pointList[j].Y;
                    }
                }
                else if (pointList[j].Y < min) //this means < 45deg inclined in the previous lane
                {
                    // For a falling trend, min really tracks the highest Y seen, because the else
                    // branch raises it. A drop back below that high by more than 20% of the fall
                    // returns the high minus endX's Y, which is positive.
                    if (((pointList[j].Y - min) / (pointList[endX].Y - min)) > 0.20)
                        return -(pointList[endX].Y - min);
                }
                else
                {
                    min = pointList[j].Y;
                }
            }

            return 0.0;
        }

        /// <summary>
        /// Works in lane units, (Y + recenteringOffset) × UserGain, and divides back by UserGain,
        /// so the returned Y already includes the offset. In AmplitudeBased mode, an out-of-lane
        /// point far enough past the last recentering shifts the offset so the point lands at half
        /// the local amplitude. Example with UserGain 1, MaxCutoff 100, newY 130 and amplitude 40:
        /// the offset drops by 110 and the point ends at 20.
        /// </summary>
        public Point LimitPointToSwimmingLane(Point newPoint, IList<Point> points, int index,
            ref int lastRecenteredPoint, ref double recenteringOffset, IList<RecenteringMark> recenteringMarks)
        {
            // The offset, the index and the mark list are passed in by the caller, so Add updates
            // the fields and the regeneration worker updates its local copies.
            double newY = (newPoint.Y + recenteringOffset) * SignalTransformations.UserGain;

            if (AutoFitEnabled)
            {
                if (this.AutoCenterMode == AutoCenterMode.None)
                {
                    // None mode only clamps; it never moves the offset or adds marks.
                    if (newY > this.MaxCutoff)
                        newY = this.MaxCutoff;
                    else if (newY < this.MinCutoff)
                        newY = this.MinCutoff;
                }
                else if (this.AutoCenterMode == AutoCenterMode.AmplitudeBased)
                {
                    // Only recenter when the new point is more than 15 units past the last recentered point
                    if (points.Count > lastRecenteredPoint && ((newPoint.X - points[lastRecenteredPoint].X) > 15))
                    {
                        // index is the last stored entry, not the new point, so the amplitude is
                        // measured on stored samples. For an empty list index is -1 and the
                        // amplitude is 0.
                        if (newY > MaxCutoff)
                        {
                            double localAmplitude = GetLocalAmplitude(points, index, SignalTransformations.UserGain);
                            recenteringOffset += (-(newY - localAmplitude / 2) / SignalTransformations.UserGain);
                            newY = (newPoint.Y + recenteringOffset) * SignalTransformations.UserGain;
                            lastRecenteredPoint = index;
                            recenteringMarks.Add(new RecenteringMark(newPoint.X, PointsRecenteredDirection.Down, recenteringOffset));
                        }
                        else if (newY < MinCutoff)
                        {
                            double localAmplitude = GetLocalAmplitude(points, index, SignalTransformations.UserGain);
                            recenteringOffset += (-(newY - localAmplitude / 2) / SignalTransformations.UserGain);
                            newY = (newPoint.Y + recenteringOffset) * SignalTransformations.UserGain;
                            lastRecenteredPoint = index;
                            recenteringMarks.Add(new RecenteringMark(newPoint.X, PointsRecenteredDirection.Up, recenteringOffset));
                        }
                    }
                    else
                    {
                        // Reached when the new point is within 15 units of the last recentering or
                        // lastRecenteredPoint is past the end of the list; only clamping happens
                        // here.
                        if (newY > MaxCutoff)
                            newY = MaxCutoff;
                        else if (newY < MinCutoff)
                            newY = MinCutoff;
                    }
                }
            }

            // A clamped point comes back as MaxCutoff/UserGain or MinCutoff/UserGain.
            return new Point(newPoint.X, newY / SignalTransformations.UserGain);
        }

        /// <summary>
        /// The pending regeneration, or null. Writers retry while it is set, because a cancelled
        /// worker's finally block can signal the event while a newer operation is still queued.
        /// </summary>
        private RegeneratePointsParam _regenerateOperation;
        /// <summary>
        /// The first Add keeps the point and fills both pending slots with it. The second Add only
        /// raises Count to 3, so indices 0 and 1 both return the first point and index 2 returns
        /// the second. From then on each Add decides whether the newer pending point is kept.
        /// </summary>
        public void Add(Point newPoint)
        {
            while (true)
            {
                WaitForAllRegenerateOperationsToFinish();

                lock (_synchObject)
                {
                    // Give more grace to cases where RegeneratePoints is called in a different thread
                    if (_regenerateOperation != null)
                        continue;

                    // Uses the last kept point as the recentering reference and amplitude end.
                    newPoint = LimitPointToSwimmingLane(newPoint, _points, _points.Count - 1,
                                   ref _lastRecenteredPoint, ref _recenteringOffset, _pointsRecenteredMarks);

                    if (_actualPointsCount < 2)
                    {
                        if (_points.Count == 0)
                        {
                            _points.Add(newPoint);
                            _actualPointsCount = 1;
                            _lastVisiblePoint = newPoint;
                            _previousPoint1 = newPoint;
                            _previousPoint2 = newPoint;
                        }
                        else
                        {
                            _actualPointsCount = 3;
                        }
                    }
                    else
                    {
                        // The tests run on transformed points with X multiplied by ScaleX, so the
                        // thresholds apply at the current zoom.
                        Point point1, point2, point3, point4;

                        point1 = this.SignalTransformations.Transform(_lastVisiblePoint); point1.X = point1.X * this.ScaleX;
                        point2 = this.SignalTransformations.Transform(_previousPoint1); point2.X = point2.X * this.ScaleX;
                        point3 = this.SignalTransformations.Transform(_previousPoint2); point3.X = point3.X * this.ScaleX;
                        point4 = this.SignalTransformations.Transform(newPoint); point4.X = point4.X * this.ScaleX;
                        double differenceX = point4.X - point1.X;
                        double differenceY = point4.Y - point1.Y;

                        if (this._optimizationMode == OptimizationMode.None)
                        {
                            _points.Add(_previousPoint2);
                            _actualPointsCount++;
                            _lastVisiblePoint = _previousPoint2;
                        }
                        //compress in collection to avoid drag slow
                        else if (Math.Abs(differenceY) > _optimizationVerticalThreshold)
                        {
                            // Example with a horizontal threshold of 8: last kept (0,0), pending
                            // (2,2) and (4,4), new (6,6). ΔY 6 passes the vertical test, but the
                            // points lie in line and the gap 6 is not above 8, so (4,4) is not
                            // copied.
                            if (!ArePointsInLine(point2, point3, point4))
                            {
                                _points.Add(_previousPoint2);
                                _actualPointsCount++;
                                _lastVisiblePoint = _previousPoint2;
                            }
                            else if (differenceX > _optimizationHorizontalThreshold)
                            {
                                _points.Add(_previousPoint2);
                                _actualPointsCount++;
                                _lastVisiblePoint = _previousPoint2;
                            }
                        }
                    }//else

                    // After a copy, _previousPoint1 becomes the point just added to _points.
                    _previousPoint1 = _previousPoint2;
                    _previousPoint2 = newPoint;
                } //lock 
                break;
            }
        }

        /// <summary>
        /// Re-applies the modifications to the scale, horizontal and vertical tranformation functions
        /// to the points that are already in the collection and regenerates itself. This operation can
        /// be time consuming so it is being done asynchronously.
        /// NOTE: This function is NOT thread-safe and therefore it should NOT be called in a multithreaded scenario
        /// where the threads already may be calling .Add() at different times.
        /// </summary>
        public void RegeneratePoints(IList<Point> points)
        {
            // Copies the caller's points into an array; the worker writes lane-limited values into
            // that array, not into the caller's list.
            lock (_synchObject)
            {
                var items = new Point[points.Count];
                points.CopyTo(items, 0);

                // The older operation is only flagged. Its worker checks the flag before starting,
                // between points and before replacing the list.
                if (_regenerateOperation != null)
                    _regenerateOperation.CancelOperation = true;

                _regenerateOperation = new RegeneratePointsParam();
                _regenerateOperation.CancelOperation = false;
                _regenerateOperation.PointsList = items;
                // The captured count lets the worker detect Adds made meanwhile. The transforms
                // are cloned and ScaleX is copied, while AutoFitEnabled, the mode and the
                // thresholds are read live.
                _regenerateOperation.CapturedPointCount = _points.Count;
                _regenerateOperation.ScaleX = this.ScaleX;
                _regenerateOperation.SignalTransformations = (WpfChart.SignalTransformations)this.SignalTransformations.Clone();
                _regenerateOperation.CapturedRecenteringMarks = new RecenteringMark[_pointsRecenteredMarks.Count];
                _pointsRecenteredMarks.CopyTo(_regenerateOperation.CapturedRecenteringMarks, 0);
                // Resetting before queueing makes readers and writers block until a worker sets
                // the event.
                _mreRegeneratingPoints.Reset();
                ThreadPool.QueueUserWorkItem(RegeneratePointsInternal, _regenerateOperation);
            }
        }

        private class RegeneratePointsParam
        {
            public bool CancelOperation;
            public IList<Point> PointsList;
            public RecenteringMark[] CapturedRecenteringMarks;
            public int CapturedPointCount;
            public double ScaleX;
            public SignalTransformations SignalTransformations;
        }

        /// <summary>
        /// Replays Add's thinning over the snapshot from a fresh state: offset 0, last recentering
        /// index 0 and a new mark list. The first three points are not lane-limited. From the
        /// fourth point on, each goes through LimitPointToSwimmingLane against the list being
        /// built.
        /// </summary>
        private void RegeneratePointsInternal(object regenPointsParam)
        {

            try
            {
                RegeneratePointsParam param = regenPointsParam as RegeneratePointsParam;
                if (param.CancelOperation)
                    return;

                IList<Point> points = param.PointsList;
                double scaleX = param.ScaleX;

                List<Point> newPointsList = new List<Point>();
                List<RecenteringMark> newRecenteringMarks = new List<RecenteringMark>();
                // With an empty snapshot these current values are kept while the list becomes
                // empty.
                int localActualPointsCount = _actualPointsCount;
                Point lPreviousPoint1, lPreviousPoint2, lLastVisiblePoint;
                lPreviousPoint1 = _previousPoint1;
                lPreviousPoint2 = _previousPoint2;
                lLastVisiblePoint = _lastVisiblePoint;

                double lRecenteringOffset = 0;
                int localLastRecenteredPoint = 0;
                int recenteringMarkIndex = 0;
                if (points.Count > 0)
                {
                    newPointsList.Add(points[0]);
                    localActualPointsCount = 1;
                    lLastVisiblePoint = points[0];
                    lPreviousPoint1 = points[0];
                    lPreviousPoint2 = points[0];

                    // Two points leave Count at 2 with the first point pending as _previousPoint1.
                    // Three or more start at Count 3 with the first point kept and points 1 and 2
                    // pending.
                    if (points.Count > 1)
                    {
                        localActualPointsCount++;
                        lPreviousPoint2 = points[1];

                        if (points.Count > 2)
                        {
                            localActualPointsCount++;
                            lPreviousPoint1 = points[1];
                            lPreviousPoint2 = points[2];

                            for (int i = 3; i < points.Count; i++)
                            {
                                if (param.CancelOperation)
                                    break;

                                // Without auto-fit, each captured mark is reapplied when the
                                // replay reaches its X, and at most one mark is consumed per
                                // point. With auto-fit, marks are produced again by
                                // LimitPointToSwimmingLane.
                                if (!AutoFitEnabled && recenteringMarkIndex < param.CapturedRecenteringMarks.Length)
                                {
                                    var currentPoint = points[i];
                                    if (currentPoint.X >= param.CapturedRecenteringMarks[recenteringMarkIndex].MarkPointOffset)
                                    {
                                        newRecenteringMarks.Add(param.CapturedRecenteringMarks[recenteringMarkIndex]);

                                        // Without auto-fit the captured marks determine the
                                        // recentering position for the whole signal
                                        lRecenteringOffset = param.CapturedRecenteringMarks[recenteringMarkIndex].NewRecenteringOffset;

                                        recenteringMarkIndex++;
                                    }
                                }

                                // Runs after the mark so its offset already applies to this point.
                                points[i] = LimitPointToSwimmingLane(points[i], newPointsList, newPointsList.Count - 1,
                                    ref localLastRecenteredPoint, ref lRecenteringOffset, newRecenteringMarks);

                                Point point1, point2, point3, point4;
                                point1 = param.SignalTransformations.Transform(lLastVisiblePoint); point1.X = point1.X * scaleX;
                                point2 = param.SignalTransformations.Transform(lPreviousPoint1); point2.X = point2.X * scaleX;
                                point3 = param.SignalTransformations.Transform(lPreviousPoint2); point3.X = point3.X * scaleX;
                                point4 = param.SignalTransformations.Transform(points[i]); point4.X = point4.X * scaleX;
                                double differenceX = point4.X - point1.X;
                                double differenceY = point4.Y - point1.Y;

                                if (this._optimizationMode == OptimizationMode.None)
                                {
                                    newPointsList.Add(lPreviousPoint2);
                                    lLastVisiblePoint = lPreviousPoint2;
                                    localActualPointsCount++;
                                }
                                else if (Math.Abs(differenceY) > _optimizationVerticalThreshold)
                                {
                                    if (!ArePointsInLine(point2, point3, point4))
                                    {
                                        newPointsList.Add(lPreviousPoint2);      //short lines up and down to fill y
                                        lLastVisiblePoint = lPreviousPoint2;
                                        localActualPointsCount++;
                                    }
                                    else if (differenceX > _optimizationHorizontalThreshold)
                                    {
                                        newPointsList.Add(lPreviousPoint2);      //long line only for horizontal visual rendering
                                        lLastVisiblePoint = lPreviousPoint2;
                                        localActualPointsCount++;
                                    }
                                }

                                lPreviousPoint1 = lPreviousPoint2;
                                lPreviousPoint2 = points[i];
                            }
                        }
                    }
                }

                lock (_synchObject)
                {
                    // A changed size means Add ran after the snapshot. The rebuild is then dropped
                    // and, unless the operation was cancelled, an exception is thrown on the pool
                    // thread.
                    if (_points.Count == param.CapturedPointCount && !param.CancelOperation)
                    {
                        _points.Clear();

                        _points = newPointsList;
                        _pointsRecenteredMarks = newRecenteringMarks;

                        _actualPointsCount = localActualPointsCount;
                        _lastRecenteredPoint = localLastRecenteredPoint;
                        _previousPoint1 = lPreviousPoint1;
                        _previousPoint2 = lPreviousPoint2;
                        _lastVisiblePoint = lLastVisiblePoint;
                        _recenteringOffset = lRecenteringOffset;

                        if (PointsRegenerated != null)
                            PointsRegenerated(this, EventArgs.Empty);
                    }
                    else if (!param.CancelOperation)
                    {
                        throw new Exception("A call to RegeneratePoints failed because the points counts were changed by someone else!");
                    }
                }
            }
            finally
            {
                // Clears the operation only if it is still the current one, so a cancelled worker
                // does not erase a newer request. The event is set in either case.
                lock (_synchObject)
                    if (ReferenceEquals(_regenerateOperation, regenPointsParam))
                        _regenerateOperation = null;

                _mreRegeneratingPoints.Set();
            }
        }

        /// <summary>
        /// Empties the contents of the curve.
        /// </summary>
        public void Clear()
        {
            // Cancels any pending rebuild and empties the list and marks. The pending points, the
            // offset and the last recentering index keep their values, so the next Add starts a
            // new list but still applies the old offset.
            lock (_synchObject)
            {

                if (_regenerateOperation != null)
                    _regenerateOperation.CancelOperation = true;


                _points.Clear();
                _pointsRecenteredMarks.Clear();

                _actualPointsCount = 0;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Windows.Point"/> exists within the OptimizedPointCollection
        /// </summary>
        public bool Contains(Point item)
        {
            // Compares in stored coordinates, checking the pending points before the list.
            Point t = this.SignalTransformations.InverseTransform(item);

            if (_previousPoint1 == t)
                return true;
            if (_previousPoint2 == t)
                return true;

            return _points.Contains(t);
        }

        /// <summary>
        /// Writes the transformed kept points, then _previousPoint1 and _previousPoint2 only if the
        /// array has one and two more slots. The array length decides this, not Count.
        /// </summary>
        public void CopyTo(Point[] array, int arrayIndex)
        {
            lock (_synchObject)
            {
                for (int i = 0; i < _points.Count; i++)
                {
                    array[arrayIndex + i] = this.SignalTransformations.Transform(_points[i]);
                }

                if (array.Length >= arrayIndex + _points.Count + 1)
                {
                    array[arrayIndex + _points.Count] = this.SignalTransformations.Transform(_previousPoint1);
                    if (array.Length > arrayIndex + _points.Count + 1)
                        array[arrayIndex + _points.Count + 1] = this.SignalTransformations.Transform(_previousPoint2);
                }
            }
        }

        public int Count
        {
            get
            {
                lock (_synchObject)
                {
                    return _actualPointsCount;
                }
            }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(Point item)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the enumerator for the OptimizedPointCollection
        /// </summary>
        public IEnumerator<Point> GetEnumerator()
        {
            if (_actualPointsCount > 0)
            {

                for (int i = 0; i < _points.Count; i++)
                {
                    yield return this.SignalTransformations.Transform(_points[i]);
                }

                if (_actualPointsCount > 1)
                    yield return this.SignalTransformations.Transform(_previousPoint1);
                yield return this.SignalTransformations.Transform(_previousPoint2);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
