/*
 * Presents the part of an OptimizedPointCollection between two X values as a read-only list that
 * reads the source on demand. From finds the bounds by a linear scan, keeping the last point at or
 * before startX and the first point past endX so drawn lines reach the window's edges. Each read
 * goes through the source indexer, then through ScaleX/ScaleY and OffsetX/OffsetY set by
 * ApplyScaleAndOffset. The indexer also cuts a segment that crosses PointsLimit by interpolation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

namespace WpfChart
{
    public class OptimizedPointsRange : IList<Point>, ICloneable
    {
        OptimizedPointCollection _pointSource;
        int _count;
        int _startIndex;

        /// <summary>
        /// Stored only to pass on in Clone.
        /// </summary>
        int _startX;
        int _endX;

        /// <summary>
        /// Source points with the lowest and highest Y, before scale and offset, filled once by
        /// EnsureMinMax.
        /// </summary>
        Point _minValue;
        Point _maxValue;
        bool minMaxSet;

        private OptimizedPointsRange(OptimizedPointCollection opc, int index, int count, int startX, int endX)
        {
            _startIndex = index;
            _count = count;
            _pointSource = opc;
            this._startX = startX;
            this._endX = endX;
            this.OffsetX = 0;
            this.OffsetY = 0;
            this.ScaleX = 1.0;
            this.ScaleY = 1.0;
        }

        /// <summary>
        /// Example with X 0,10,20,30,40,50, startX 15 and endX 35: the first X above 15 is at index
        /// 2, so the range starts at 1. The scan stops at index 4 (X 40 &gt; 35), giving 4 points,
        /// X 10 through 40. A point past PointsLimit also ends the range and is included. If no
        /// point lies beyond startX, the range starts at 0.
        /// </summary>
        public static OptimizedPointsRange From(OptimizedPointCollection opc, int startX, int endX)
        {
            // Avoids unnecessary overhead when there are no points in the collection
            if (opc.Count == 0)
                return new OptimizedPointsRange(opc, 0, 0, startX, endX);

            int startIndex = 0;

            for (int i = 0; i < opc.Count; i++)
            {
                Point current = opc[i];

                if (current.X > startX)
                {
                    startIndex = i - 1;
                    break;
                }
            }

            if (startIndex < 0)
                startIndex = 0;

            // When startIndex is the last index the loop does not run, and the range holds that
            // one point.
            int count = startIndex;
            for (int i = startIndex + 1; i < opc.Count; i++)
            {
                count = i;
                Point current = opc[i];

                if (current.X > endX)
                {
                    break;
                }
                else if (current.X > opc.PointsLimit)
                {
                    break;
                }
            }

            return new OptimizedPointsRange(opc, startIndex, count - startIndex + 1, startX, endX);
        }

        /// <summary>
        /// Scans forward and stops once source X passes the item's X. The match is exact Point
        /// equality against unscaled, unclipped source values.
        /// </summary>
        public int IndexOf(Point item)
        {
            // Apply the reverse scaling and offset transformation,
            // to get back the point in the same coordinate system as those
            // in OptimizedPointCollection.
            item.X = (item.X - OffsetX) / ScaleX;
            item.Y = (item.Y - OffsetY) / ScaleY;

            for (int i = 0; i < _count; i++)
            {
                if (_pointSource[_startIndex + i].X > item.X)
                    break;
                if (_pointSource[_startIndex + i] == item)
                    return i;
            }

            return -1;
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
            get
            {
                if (index < 0 || index > _count)
                    throw new IndexOutOfRangeException();

                Point p = _pointSource[_startIndex + index];

                // Example: previous (90,10), this (110,30) and PointsLimit 100 give alfa 0.5, so
                // the point becomes (100,20). This needs a source point before the clipped one.
                if (p.X > _pointSource.PointsLimit)
                {
                    double prevX = _pointSource[_startIndex + index - 1].X;
                    double alfa = (_pointSource.PointsLimit - prevX) / (p.X - prevX);
                    double prevY = _pointSource[_startIndex + index - 1].Y;
                    double y = prevY + (p.Y - prevY) * alfa;

                    p.X = _pointSource.PointsLimit;
                    p.Y = y;
                }

                //Apply transformation to the x,y coordinates only
                // First the scaling transformation, then we use the offset for translation
                p.X = OffsetX + p.X * ScaleX;
                p.Y = OffsetY + p.Y * ScaleY;
                return p;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public void Add(Point item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(Point item)
        {
            return IndexOf(item) != -1;
        }

        /// <summary>
        /// Unlike the indexer, no PointsLimit interpolation happens here or in GetEnumerator.
        /// </summary>
        public void CopyTo(Point[] array, int arrayIndex)
        {
            for (int i = 0; i < _count; i++)
            {
                array[arrayIndex + i] = _pointSource[_startIndex + i];
                // Apply transformation to the x,y coordinates only
                // First the scaling transformation, then we use the offset for translation
                array[arrayIndex + i].X = OffsetX + array[arrayIndex + i].X * ScaleX;
                array[arrayIndex + i].Y = OffsetY + array[arrayIndex + i].Y * ScaleY;
            }
        }

        public int Count
        {
            get { return _count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(Point item)
        {
            throw new NotSupportedException();
        }

        public IEnumerator<Point> GetEnumerator()
        {
            for (int i = 0; i < _count; i++)
            {
                Point p = _pointSource[_startIndex + i];

                // Apply transformation to the x,y coordinates only
                // First the scaling transformation, then we use the offset for translation
                p.X = OffsetX + p.X * ScaleX;
                p.Y = OffsetY + p.Y * ScaleY;

                yield return p;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Shares the same source and copies the cached extremes along with scale and offset.
        /// </summary>
        public object Clone()
        {
            return new OptimizedPointsRange(_pointSource, _startIndex, _count, this._startX, this._endX) { minMaxSet = this.minMaxSet, _minValue = this._minValue, _maxValue = this._maxValue, OffsetX = this.OffsetX, OffsetY = this.OffsetY, ScaleX = this.ScaleX, ScaleY = this.ScaleY };
        }

        /// <summary>
        /// The cache is unscaled, so a later ApplyScaleAndOffset shows up here without a rescan.
        /// </summary>
        public Point MinValue
        {
            get
            {
                EnsureMinMax();
                return new Point(OffsetX + _minValue.X * ScaleX, OffsetY + _minValue.Y * ScaleY);
            }
        }

        public Point MaxValue
        {
            get
            {
                EnsureMinMax();
                return new Point(OffsetX + _maxValue.X * ScaleX, OffsetY + _maxValue.Y * ScaleY);
            }
        }

        public void ApplyScaleAndOffset(double offsetX, double offsetY, double scaleX, double scaleY)
        {
            OffsetX = offsetX;
            OffsetY = offsetY;
            ScaleX = scaleX;
            ScaleY = scaleY;
        }

        public double ScaleX { get; private set; }
        public double ScaleY { get; private set; }

        public double OffsetX { get; private set; }
        public double OffsetY { get; private set; }

        /// <summary>
        /// Scans the range once, and ties keep the earliest point. Later changes to the source are
        /// not picked up.
        /// </summary>
        private void EnsureMinMax()
        {
            if (!minMaxSet)
            {
                _minValue = _pointSource[_startIndex];
                _maxValue = _minValue;
                for (int i = _startIndex + 1; i < _startIndex + _count; i++)
                {
                    if (_minValue.Y > _pointSource[i].Y)
                        _minValue = _pointSource[i];
                    if (_maxValue.Y < _pointSource[i].Y)
                        _maxValue = _pointSource[i];
                }
                minMaxSet = true;
            }
        }
    }
}
