/*
 * Stores one channel's samples as a list of doubles, together with a sampling frequency, a cached
 * Max and Min, and an active time region, and converts between sample indices and time. The
 * constructor, AddData and each byte-array loader run EnsureGoodData, which copies the last sample
 * whose magnitude exceeds 0.00009 over every sample after it. The byte-array loaders also run
 * FlattenTail, and all of these then refresh Max and Min. ChannelDataChangeEventArgs describes
 * which part of a channel changed, and ChannelDataFilterProvider exposes the samples unchanged as
 * the first link of a filter chain.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Prinonia.Core;

namespace CPSCore.CPS
{
    public class ChannelData : IData, IEnumerable<double>
    {
        /// <summary>
        /// After the chained constructor runs, CalcMinMax on the empty list has left Max at
        /// double.MinValue and Min at double.MaxValue, so both are reset to 0 here.
        /// </summary>
        internal ChannelData(double frequency)
            : this(null, frequency)
        {
            Max = 0;
            Min = 0;
        }

        private TimeRange _activeTimeRegion = TimeRange.Whole;

        internal ChannelData(IEnumerable<double> data, double frequency)
        {
            // The input is copied into a new list, so later changes to the caller's array do not
            // reach this object. Unlike the byte-array loaders, this path runs no FlattenTail.
            m_data = (data == null) ? new List<double>() : new List<double>(data);

            Frequency = frequency;
            EnsureGoodData();
            CalcMinMax();
        }

        public TimeRange ActiveTimeRegion
        {
            get { return _activeTimeRegion; }
            internal set { _activeTimeRegion = value; }
        }

        public double Frequency { get; }

        public int Count { get { return m_data.Count; } }

        public double this[int index]
        {
            get { return m_data[index]; }
            // Writing through the indexer changes only the sample; Max, Min and the tail rule are
            // not updated.
            set { m_data[index] = value; }
        }

        public double Max { get; private set; }
        public double Min { get; private set; }

        public byte[] ConvertToByteArray()
        {
            return CPSUtil.DoublesToBytes(m_data.ToArray());
        }

        public void CopyTo(double[] array)
        {
            m_data.CopyTo(0, array, 0, m_data.Count);
        }

        public void CopyTo(double[] array, int startIndex, int length)
        {
            // Copies length samples starting at startIndex into the start of array; List.CopyTo
            // throws if either range runs past its end.
            m_data.CopyTo(startIndex, array, 0, length);
        }

        public void CopyTo(double[] array, int startIndex, int length, int destIndex)
        {
            m_data.CopyTo(startIndex, array, destIndex, length);
        }

        public void CopyTo(int[] array)
        {
            // Each sample is cast to int, which truncates toward zero, so 2.9 becomes 2 and -2.9
            // becomes -2.
            m_data.ConvertAll(item => (int)item).CopyTo(0, array, 0, m_data.Count);
        }

        public void CopyTo(Int16[] array)
        {
            m_data.ConvertAll(item => (Int16)item).CopyTo(0, array, 0, m_data.Count);
        }

        private void EnsureGoodData()
        {
            // Walks back from the end to the last sample with magnitude above 0.00009 and copies
            // it over every later sample. For example, [1, 2, 0, 0.00001] becomes [1, 2, 2, 2]. If
            // no sample exceeds the threshold, the data is left as it was.
            for (int i = m_data.Count - 1; i >= 0; --i)
            {
                if (Math.Abs(m_data[i]) > 0.00009)
                {
                    for (int j = i + 1; j < m_data.Count; ++j)
                        m_data[j] = m_data[i];
                    break;
                }
            }
        }


        internal void AddData(double data)
        {
            m_data.Add(data);
            EnsureGoodData();
            // Only widens the cached range with the stored last value; a tail overwritten by
            // EnsureGoodData reuses an existing value, so no full pass is needed.
            if (m_data.Count == 1)
                CalcMinMax();
            else
                CalcMinMax(m_data[m_data.Count - 1]);
        }

        public void SetDataFromBinary64ByteArray(byte[] bytes)
        {
            List<double> doubles = new List<double>();

            for (int i = 0; i < bytes.Length; i += 8)  // 64 bit doubles
            {
                // Bytes are assembled most significant first, so this reader is big-endian
                // whatever the platform's byte order. A length not divisible by 8 makes a bytes[i
                // + k] read throw IndexOutOfRangeException.
                double d = BitConverter.Int64BitsToDouble((((long)bytes[i + 0]) << 56) |
                                                          (((long)bytes[i + 1]) << 48) |
                                                          (((long)bytes[i + 2]) << 40) |
                                                          (((long)bytes[i + 3]) << 32) |
                                                          (((long)bytes[i + 4]) << 24) |
                                                          (((long)bytes[i + 5]) << 16) |
                                                          (((long)bytes[i + 6]) << 8) |
                                                          (((long)bytes[i + 7]) << 0));

                doubles.Add(d);
            }

            // The list is replaced while Frequency and ActiveTimeRegion stay, so the new samples
            // are taken to be at this object's frequency.
            m_data = doubles;
            EnsureGoodData();
            FlattenTail();
            CalcMinMax();
        }

        public void SetDataFromBinary32ByteArray(byte[] bytes)
        {
            List<double> doubles = new List<double>();

            for (int i = 0; i < bytes.Length; i += 4)  // 32 bit floats
                doubles.Add(BitConverter.ToSingle(bytes, i));

            m_data = doubles;
            EnsureGoodData();
            FlattenTail();
            CalcMinMax();
        }

        public void SetDataFromInt64ByteArray(byte[] bytes)
        {
            List<double> doubles = new List<double>();

            for (int i = 0; i < bytes.Length; i += 8)  // 64 bit int
                doubles.Add(BitConverter.ToInt64(bytes, i));

            m_data = doubles;
            EnsureGoodData();
            FlattenTail();
            CalcMinMax();
        }

        public void SetDataFromInt32ByteArray(byte[] bytes)
        {
            List<double> doubles = new List<double>();

            for (int i = 0; i < bytes.Length; i += 4)
                doubles.Add(BitConverter.ToInt32(bytes, i));

            m_data = doubles;
            EnsureGoodData();
            FlattenTail();
            CalcMinMax();
        }

        public TimeSpan GetTimeValueByDataIndex(int index)
        {
            // For example, at 60 Hz, index 90 maps to 1.5 seconds.
            return TimeSpan.FromSeconds((double)index / Frequency);
        }

        public int GetIndexByTimeValue(TimeSpan time)
        {
            // Zero or negative times map to index 0; otherwise the product is truncated, so 1.51 s
            // at 60 Hz gives 90.6 and then index 90. There is no upper clamp, so times past the
            // end give indices beyond Count.
            if (time.TotalMilliseconds <= 0)
                return 0;

            return (int)((double)Frequency * time.TotalSeconds);
        }

        public IEnumerator<double> GetEnumerator()
        {
            return m_data.GetEnumerator();
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("(");
            foreach (double d in m_data)
                sb.AppendFormat("{0:0.00}, ", d);

            // Removes the trailing ", " after the last value; an empty list leaves only "(",
            // giving "()".
            if (sb.Length > 1)
                sb.Length -= 2;

            sb.Append(")");

            return sb.ToString();
        }


        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }


        private List<double> m_data;

        private void CalcMinMax()
        {
            // On an empty list the starting values stay in place, leaving Max at double.MinValue
            // and Min at double.MaxValue.
            Max = double.MinValue;
            Min = double.MaxValue;

            for (int i = 0; i < m_data.Count; ++i)
            {
                if (m_data[i] > Max)
                    Max = m_data[i];

                if (m_data[i] < Min)
                    Min = m_data[i];
            }
        }

        /// <summary>
        /// Widens the cached range with one value and never narrows it.
        /// </summary>
        private void CalcMinMax(double value)
        {
            if (value > Max)
                Max = value;

            if (value < Min)
                Min = value;
        }

        private void FlattenTail()
        {
            // Repeat the sample from about 1/30 s before the end over the rest of the data
            const double SAMPLETIME = 1.0 / 30;

            // For example, 100 samples at 60 Hz give 100 - 2 - 1 = 97, so indices 97 to 99 all
            // take the value at 97. Data shorter than that span makes startIndex negative and is
            // left as it is.
            int startIndex = (int)(m_data.Count - Frequency * SAMPLETIME - 1);
            if (startIndex < 0)
                return;

            for (int i = startIndex; i < m_data.Count; ++i)
                m_data[i] = m_data[startIndex];
        }
    }



    public class ChannelDataChangeEventArgs : EventArgs
    {
        public ChannelDataChangeEventArgs(ChannelDataChangeType changeType)
        {
            ChangeType = changeType;

            // At most one flag matches the given type; ActiveTimeRegionChanged sets none of them.
            IsDataChange = (changeType == ChannelDataChangeType.DataChanged);
            IsDetrendChange = (changeType == ChannelDataChangeType.DetrendChanged);
            IsEditsChange = (changeType == ChannelDataChangeType.EditsChanged);
            IsFilterChange = (changeType == ChannelDataChangeType.FilterChanged);
        }

        public ChannelDataChangeEventArgs(bool isDataChange, bool isDetrendChange, bool isFilterChange, bool isEditsChange)
        {
            ChangeType = ChannelDataChangeType.MultipleChanges;

            IsDataChange = isDataChange;
            IsDetrendChange = isDetrendChange;
            IsEditsChange = isEditsChange;
            IsFilterChange = isFilterChange;
        }

        public ChannelDataChangeType ChangeType { get; private set; }

        public bool IsDataChange { get; private set; }
        public bool IsDetrendChange { get; private set; }
        public bool IsEditsChange { get; private set; }
        public bool IsFilterChange { get; private set; }

        public override string ToString()
        {
            if (ChangeType == ChannelDataChangeType.MultipleChanges)
                return ChangeType.ToString() + string.Format(" (Data: {0}; Detrend; {1}; Edits: {2}; Filter: {3})",
                                                    IsDataChange, IsDetrendChange, IsEditsChange, IsFilterChange);

            return ChangeType.ToString();
        }

        /// <summary>
        /// These shared instances are passed to every raise of their kind, so handlers receive the
        /// same object each time; their private setters keep handlers from altering them.
        /// </summary>
        public static ChannelDataChangeEventArgs DataChanged = new ChannelDataChangeEventArgs(ChannelDataChangeType.DataChanged);
        public static ChannelDataChangeEventArgs DetrendChanged = new ChannelDataChangeEventArgs(ChannelDataChangeType.DetrendChanged);
        public static ChannelDataChangeEventArgs EditsChanged = new ChannelDataChangeEventArgs(ChannelDataChangeType.EditsChanged);
        public static ChannelDataChangeEventArgs FilterChanged = new ChannelDataChangeEventArgs(ChannelDataChangeType.FilterChanged);
        public static ChannelDataChangeEventArgs ActiveTimeRegionChanged = new ChannelDataChangeEventArgs(ChannelDataChangeType.ActiveTimeRegionChanged);
    }

    /// <summary>
    /// Returns each stored sample as it is, and ApplyFilter does nothing, so this class hands raw
    /// samples to the filters that Channel.GetFilteredData wraps around it.
    /// </summary>
    public class ChannelDataFilterProvider : DataFilter
    {
        public ChannelDataFilterProvider(ChannelData data)
            : base(data, null)
        {

        }

        public override double this[int index]
        {
            get { return Data[index]; }
        }

        protected override void ApplyFilter()
        {
        }
    }
}
