/*
 * Median over a sliding window of sampleCount values, kept in two sorted linked lists: the lower
 * half holds the smallest ceil(n/2) values and the upper half the rest, so the median is the last
 * entry of the lower half. A circular buffer remembers insertion order, so the value leaving the
 * window can be removed from whichever half holds it. Inputs are returned unchanged until the
 * window has filled.
 */
using System;
using System.Collections.Generic;

namespace Prinonia.Polygraph.Inputs
{
    public class RollingMedian : InputSource
    {
        private int _size;

        private int _lowerHalfSize;

        private int _upperHalfSize;

        private double[] _data;

        private LinkedList<double> _lowerHalf;

        private LinkedList<double> _upperHalf;

        private int _index;

        private bool _full;

        public RollingMedian(int sampleCount, InputSource source) : base(source)
        {
            if (sampleCount < 3)
                throw new ArgumentOutOfRangeException("sampleCount", "The sampleCount parameter must be larger than 2");

            _size = sampleCount;
            _data = new double[_size];

            // For n = 4 both halves hold 2 values and the lower of the two middle values is
            // returned; for n = 5 the lower half holds 3.
            _lowerHalfSize = (_size + 1)/2;
            _lowerHalf = new LinkedList<double>();

            _upperHalfSize = _size/2;
            _upperHalf = new LinkedList<double>();
        }

        private void InsertInOrder<T>(LinkedList<T> list, T value)
            where T : IComparable<T>
        {
            if (list.Count == 0)
            {
                list.AddFirst(value);
                return;
            }

            var it = list.First;
            for (; it != null; it = it.Next)
            {
                // Inserts before the first element that is not smaller, keeping ascending order;
                // an equal value goes ahead of existing ones.
                if (value.CompareTo(it.Value) <= 0)
                {
                    list.AddBefore(it, value);
                    break;
                }
            }

            if (it == null)
                list.AddLast(value);
        }

        protected override double AddDataPoint(double originalData)
        {
            var oldValue = _data[_index];
            var wasFull = _full;
            _data[_index] = originalData;
            if (_index < _size - 1)
                ++_index;
            else
            {
                _index = 0;
                _full = true;
            }

            // The new value is inserted first, so the lists briefly hold n + 1 values before the
            // old one is removed.
            if (_lowerHalf.Count == _lowerHalfSize && _lowerHalf.Last.Value <= originalData)
                InsertInOrder(_upperHalf, originalData);
            else
                InsertInOrder(_lowerHalf, originalData);

            if (wasFull)
            {
                // Before the window first fills, the slot holds a value that is in neither list,
                // so nothing is removed. Remove takes the first equal node, and any equal node
                // serves the same.
                if (oldValue <= _lowerHalf.Last.Value)
                    _lowerHalf.Remove(oldValue);
                else
                    _upperHalf.Remove(oldValue);
            }

            while (_lowerHalf.Count > _lowerHalfSize)
            {
                InsertInOrder(_upperHalf, _lowerHalf.Last.Value);
                _lowerHalf.RemoveLast();
            }
            while (_upperHalf.Count > _upperHalfSize)
            {
                InsertInOrder(_lowerHalf, _upperHalf.First.Value);
                _upperHalf.RemoveFirst();
            }

            // _full is set when the index wraps on the nth sample, so that sample already returns
            // a median; for example, with n = 3, inputs 5, 1, 3 return 5, 1, then 3.
            if (!_full)
                return originalData;

            return _lowerHalf.Last.Value;
        }

        protected override void OnReset()
        {
            _index = 0;
            _full = false;
            _lowerHalf.Clear();
            _upperHalf.Clear();
        }

        public override string ToString()
        {
            return string.Format("RollingMedian [S:{0}]", _size);
        }
    }
}
