/*
 * Collects samples after a warm-up of 99 points and, on each read of Value, summarises them into
 * min, max, average, spread, zero-crossing count and a derived gain and offset. The list sits
 * under one lock shared by AddDataPoint and the Value getter, so it can be fed on one thread and
 * read on another. Reading Value sorts the buffer to trim the extremes, then restores the arrival
 * order so later reads and zero-crossing counts still see the samples in time order.
 */
using System;
using System.Collections.Generic;

namespace Prinonia.Polygraph.Inputs
{
    public class GainAggregate : InputSource
    {
        private double m_trimLo;
        private double m_trimHi;
        private double m_sensitivity;
        private double m_range;
        private double m_maxvalue;
        private int m_sample;
        private List<double> m_data;

        public GainAggregate(double trimLo, double trimHi, double sensitivity, double range, double maxvalue, InputSource source)
            : base(source)
        {
            m_data = new List<double>();
            // Each trim is the fraction of the sample count removed from one end of the sorted
            // data.
            if (trimHi < 0 || trimHi > 1 || trimLo < 0 || trimLo > 1)
            {
                throw new ArgumentOutOfRangeException("The trim values must be between 0 and 1");
            }
            m_trimHi = trimHi;
            m_trimLo = trimLo;
            m_range = range;
            m_maxvalue = maxvalue;
            m_sensitivity = sensitivity;
            m_sample = 0;
        }

        public AggregateResult Value
        {
            get
            {
                AggregateResult v;

                lock (m_data)
                {
                    v = new AggregateResult();
                    v.Debug = "";

                    // This copy keeps arrival order from before the sort; the zero-crossing loop
                    // and the restore at the end both depend on it.
                    var _data = m_data.ToArray();

                    m_data.Sort(); // required to calc trim

                    int idxLo = (int)(m_trimLo * m_data.Count);
                    // Example: 200 samples with trimLo 0.05 and trimHi 0.1 give idxLo 10 and idxHi
                    // 180, so sorted entries 10 to 179 are used. If the trims add up to 1 or more,
                    // the range is empty, min and max keep their start values and the average
                    // stays 0.
                    int idxHi = (int)((1.0 - m_trimHi) * m_data.Count);
                    double min = Double.MaxValue;
                    double max = Double.MinValue;
                    double avg = 0;

                    for (int i = idxLo; i < idxHi; i++)
                    {
                        if (m_data[i] < min)
                        {
                            min = m_data[i];
                        }
                        if (m_data[i] > max)
                        {
                            max = m_data[i];
                        }
                        avg += m_data[i];
                    }
                    avg = avg / Math.Max(1, idxHi - idxLo);

                    double stdDevSqSum = 0;
                    //assumes avg calculated above
                    int zc = 0;

                    for (int i = idxLo; i < idxHi; i++)
                    {
                        stdDevSqSum += (m_data[i] - avg) * (m_data[i] - avg);
                    }

                    // Walks the samples in time order and counts each step where a sample moves
                    // from at-or-below the trimmed average to above it, or from at-or-above it to
                    // below.
                    for (int i = 1; i < _data.Length; ++i)
                    {
                        if (_data[i] > avg && _data[i - 1] <= avg)
                        {
                            ++zc;
                        }
                        else if (_data[i] < avg && _data[i - 1] >= avg)
                        {
                            ++zc;
                        }
                    }

                    m_data.Clear();
                    m_data.AddRange(_data);

                    // The trimmed spread is scaled to m_range and then by sensitivity; a flat
                    // signal gives a gain of 0 instead of a division by zero.
                    var gain = max - min != 0 ? m_range / (max - min) : 0;

                    v.Min = min;
                    v.Max = max;
                    v.Average = avg;
                    v.StdDeviation = Math.Sqrt(stdDevSqSum);
                    v.Gain = gain * m_sensitivity;
                    v.Offset = v.Average * v.Gain;
                    v.ZeroCrossingCount = zc;
                    v.Debug += "min: " + min + "; max: " + max + "; avg: " + avg + "; idxLo: " + idxLo + "; idxHi: " + idxHi + "; std_dev: " + v.StdDeviation + "; zcc: " + zc + "; offset: " + v.Offset + "; gain: " + v.Gain;
                }

                return v;
            }
        }

        protected override void OnReset()
        {
            lock (m_data)
            {
                m_sample = 0;
                m_data.Clear();
            }
        }

        protected override double AddDataPoint(double data)
        {
            m_sample++;
            // m_sample counts every point, so the 100th point is the first one stored.
            if (m_sample >= 100) // skip the first 99 points
            {
                lock (m_data)
                {
                    m_data.Add(data);
                }
            }
            return data;
        }
    }
}
