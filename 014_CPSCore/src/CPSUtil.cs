/*
 * Static helpers for sampled signals held as double arrays. They pack doubles into big-endian
 * bytes, read unit-suffixed numbers from strings, locate beats, and apply clip, move and
 * interpolate edits. They also compare charts with each other or with integer tables, dump data as
 * run-length text, resample by a reduced frequency ratio, scale conductance/resistance and
 * pressure counts, and run smoothing, high-pass and detrend filters. ApplyEdit, Trans2Mhos,
 * Trans2Mmhg and SMOOTHSC change the array they are given in place, while Detrend and the two
 * HighPassFilter methods return a filtered copy. ApplyEdit calls GetPulses on cardiovascular data
 * to snap an edit's bounds to troughs between beats, HIGHPASS_SC wraps HIGHPASS, and Detrend uses
 * DetermineActiveRangeRatio to decide whether to work on the whole buffer. The class has no
 * fields, so calls share no state.
 */
using CPSCore.CPS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace CPSCore
{
    /// <summary>
    /// Every member is static; the nested DataRange is the only type whose instances carry data,
    /// produced by GetPulses and reshaped by ApplyEdit.
    /// </summary>
    public class CPSUtil
    {
        /// <summary>
        /// Converts a set of double values to bytes array
        /// </summary>
        /// <param name="doubles">The doubles values to convert.</param>
        /// <returns>A bytes representation of the double values.</returns>
        public static byte[] DoublesToBytes(double[] doubles)
        {
            // Each value adds 8 bytes, so the result holds 8 * doubles.Length bytes and an empty
            // input gives an empty array.
            List<byte> bytes = new List<byte>();

            foreach (double @double in doubles)
            {
                // The raw IEEE 754 bit pattern is taken rather than a rounded number, so the value
                // round-trips exactly; 1.0, for example, has bits 0x3FF0000000000000.
                long value = BitConverter.DoubleToInt64Bits(@double);
                // Bytes are written most significant first whatever the machine's byte order, so
                // 1.0 becomes 3F F0 00 00 00 00 00 00. The top mask needs unchecked because that
                // literal exceeds long.MaxValue; shifting a negative long fills with ones, but the
                // byte cast keeps only the low 8 bits.
                byte[] buffer = new byte[8]{(byte)((value & unchecked((long)0xFF00000000000000UL)) >> 56),
                                            (byte)((value & 0x00FF000000000000L) >> 48),
                                            (byte)((value & 0x0000FF0000000000L) >> 40),
                                            (byte)((value & 0x000000FF00000000L) >> 32),
                                            (byte)((value & 0x00000000FF000000L) >> 24),
                                            (byte)((value & 0x0000000000FF0000L) >> 16),
                                            (byte)((value & 0x000000000000FF00L) >> 8),
                                            (byte)((value & 0x00000000000000FFL))};
                bytes.AddRange(buffer);
            }
            return bytes.ToArray();
        }

        #region Range Utils
        /// <summary>
        /// Reads a time written with a unit suffix and returns milliseconds: "250ms" gives 250 and
        /// "15s" gives 15000, with the suffix matched regardless of case. Anything that does not
        /// parse, including null, text shorter than three characters or a space before the unit as
        /// in "10 ms", returns defaultValue because every exception is swallowed.
        /// </summary>
        public static int GetTimeOffsetMS(string value, int defaultValue = 0)
        {
            try
            {
                // The "ms" test runs first because "ms" also ends with "s". For "250ms" the
                // character before the suffix is '0', so this branch takes it. The second branch
                // would see 'm' there and fail its digit test.
                if (Char.IsDigit(value[value.Length - 3]) && value.EndsWith("ms", StringComparison.CurrentCultureIgnoreCase))
                {
                    return Int32.Parse(value.Substring(0, value.Length - 2));
                }
                else if (Char.IsDigit(value[value.Length - 2]) && value.EndsWith("s", StringComparison.CurrentCultureIgnoreCase))
                {
                    // For "15s" the character before "s" is '5', so 15 is parsed and multiplied by
                    // 1000.
                    return 1000 * Int32.Parse(value.Substring(0, value.Length - 1));
                }
            }
            catch (Exception ex)
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Same scheme for a frequency: "500Hz" or "500hz" gives 500. A missing digit right before
        /// the suffix, text shorter than three characters or any parse failure yields defaultValue.
        /// </summary>
        public static int GetFrequencyHz(string value, int defaultValue = 0)
        {
            try
            {
                if (Char.IsDigit(value[value.Length - 3]) && value.EndsWith("hz", StringComparison.CurrentCultureIgnoreCase))
                {
                    return Int32.Parse(value.Substring(0, value.Length - 2));
                }
            }
            catch (Exception ex)
            {
            }

            return defaultValue;
        }

        /// <summary>
        /// Same scheme for pressure: "120mmHg" gives 120.
        /// </summary>
        public static int GetMmHg(string value, int defaultValue = 0)
        {
            try
            {
                // The digit test looks five characters from the end, just before the
                // four-character suffix, so shorter text throws and falls back to defaultValue.
                if (Char.IsDigit(value[value.Length - 5]) && value.EndsWith("mmHg", StringComparison.CurrentCultureIgnoreCase))
                {
                    return Int32.Parse(value.Substring(0, value.Length - 4));
                }
            }
            catch (Exception ex)
            {
            }

            return defaultValue;
        }
        #endregion

        /// <summary>
        /// One detected beat: the peak value with its sample index, and the lowest value between
        /// the previous beat's peak and this one with its index. ApplyEdit later rewrites these
        /// fields to redraw beats.
        /// </summary>
        public class DataRange
        {
            public double Min { get; set; }
            public double Max { get; set; }
            public int MinIndex { get; set; }
            public int MaxIndex { get; set; }
            public DataRange()
            {
                // Min starts at the largest double and Max at the most negative one, so the first
                // compared sample replaces each; the index fields stay 0 until then.
                this.Min = Double.MaxValue;
                this.Max = Double.MinValue;
            }
        }

        /// <summary>
        /// Finds beats by stepping through the buffer every 0.2 s and testing for a trough, a point
        /// whose smoothed level is not above the one a step earlier and is below the one a step
        /// later. For each trough it searches forward for the next trough and takes the highest
        /// sample between them as the peak. It then takes the lowest sample from the previous peak
        /// (or 0) up to this peak as the beat's trough. At 100 Hz the step is 20 samples and
        /// scanning starts at sample 25, so the first test compares samples 3, 5, 7 with 23, 25, 27
        /// and 43, 45, 47.
        /// </summary>
        public static DataRange[] GetPulses(double[] buffer, int frequency)
        {
            // 0.25 s and 0.2 s in samples, truncated: 25 and 20 at 100 Hz.
            int increment = (int)(frequency * 0.25);
            int incrementDots = (int)((double)frequency * 0.2);

            double avgA, avgB, avgC;
            double slopeA, slopeB;
            List<DataRange> ranges = new List<DataRange>();

            // The start index must be at least incrementDots + 2 so that ix - incrementDots - 2
            // stays in bounds. At low frequencies increment can be smaller than that, so the
            // start is raised to it.
            for (int ix = Math.Max(increment, incrementDots + 2); ix + incrementDots + 2 < buffer.Length; ix += incrementDots)
            {
                // Each level is the sum of three samples two apart, which damps single-sample
                // noise; only differences between sums are used, so dividing by three would change
                // nothing.
                avgA = buffer[ix - 2] + buffer[ix] + buffer[ix + 2];
                avgB = buffer[ix - incrementDots - 2] + buffer[ix - incrementDots] + buffer[ix - incrementDots + 2];
                avgC = buffer[ix + incrementDots + 2] + buffer[ix + incrementDots] + buffer[ix + incrementDots - 2];

                // slopeA is the change into ix from one step earlier, slopeB the change out of ix
                // to one step later.
                slopeA = avgA - avgB;
                slopeB = avgC - avgA;

                if (slopeA <= 0 && slopeB > 0)
                {
                    int loopEnd = buffer.Length;
                    // Looks for the next trough with the same test written the other way round. If
                    // none is found before the end, loopEnd stays at buffer.Length and the peak
                    // search runs to the end of the buffer.
                    for (int ixb = ix + incrementDots; ixb < buffer.Length - incrementDots - 2; ixb += incrementDots)
                    {
                        avgA = buffer[ixb - 2] + buffer[ixb] + buffer[ixb + 2];
                        avgB = buffer[ixb - incrementDots - 2] + buffer[ixb - incrementDots] + buffer[ixb - incrementDots + 2];
                        avgC = buffer[ixb + incrementDots + 2] + buffer[ixb + incrementDots] + buffer[ixb + incrementDots - 2];

                        slopeA = avgA - avgC;
                        slopeB = avgB - avgA;

                        if (slopeA <= 0 && slopeB > 0)
                        {
                            // The +1 makes the next trough sample itself part of the peak search
                            // range.
                            loopEnd = ixb + 1;
                            break;
                        }
                    }

                    // The range is added before its trough search so that ranges.Count includes
                    // it, which lets the trough search read the previous beat at Count - 2.
                    DataRange ptr = new DataRange();
                    ranges.Add(ptr);

                    // The peak search runs from the trough that triggered this beat up to, but not
                    // including, loopEnd.
                    for (int ixb = ix; ixb < loopEnd; ixb++)
                    {
                        if (buffer[ixb] > (ptr.Max))
                        {
                            ptr.Max = buffer[ixb];
                            ptr.MaxIndex = ixb;
                        }
                    }
                    // The trough is sought between the previous beat's peak (or the buffer start
                    // for the first beat) and this peak, so each Min lies in the valley before its
                    // own peak.
                    for (int ixc = (ranges.Count > 1 ? ranges[ranges.Count - 2].MaxIndex : 0); ixc < ptr.MaxIndex; ixc++)
                    {
                        if (buffer[ixc] < (ptr.Min))
                        {
                            ptr.Min = buffer[ixc];
                            ptr.MinIndex = ixc;
                        }
                    }
                }
            }
            if (ranges.Count > 0)
            {
                for (int ix = 0; ix < ranges[0].MaxIndex; ix++)
                {
                    if (buffer[ix] < (ranges[0].Min))
                    {
                        ranges[0].Min = buffer[ix];
                        ranges[0].MinIndex = ix;
                    }
                }
            }

            // One entry is returned per trough that passes the outer test. The array is empty when
            // no trough passes or when the buffer is too short for a single test.
            return ranges.ToArray();
        }

        #region Chart Compare Function
        /// <summary>
        /// Applies one edit to a channel's samples in place and returns the same array. Clip limits
        /// samples at a level taken from edit.Onset. Move and Interpolate work on the span from
        /// edit.Onset to edit.Offset. For cardiovascular signals that span is snapped to GetPulses
        /// troughs and its beats are redrawn as straight rising and falling lines; for other
        /// signals it is flattened (Move) or replaced by a straight line (Interpolate). Other edit
        /// types leave the data unchanged.
        /// </summary>
        public static double[] ApplyEdit(CPSCore.CPS.Edit edit, SignalDescriptor.DescriptorType type, double[] data, int frequency, decimal chartVersion)
        {
            double doubleFreq = (double)frequency;
            // Onset and offset are read as milliseconds and turned into zero-based sample indices:
            // at 100 Hz an Onset of 1500 gives 100 * 1.5 - 1 = 149. The Clip branch does not use
            // these two values.
            int onset = (int)((double)(doubleFreq * (double)(edit.Onset / 1000f)) - 1.0);
            int offset = (int)((double)(doubleFreq * (double)(edit.Offset / 1000f)) - 1.0);

            if (edit.Type == EditType.Clip)
            {
                // For charts before version 6 the clip level in edit.Onset is compared directly
                // with data values; for later charts it is read as thousandths of the data's span.
                if (chartVersion < 6.0M)
                {
                    double min = (data == null) ? Double.MinValue : data.Min();
                    double max = (data == null) ? Double.MaxValue : data.Max();

                    // Distance from the data maximum to the clip level, truncated to an integer.
                    onset = (int)(edit.Onset - max);

                    int count = 0;
                    int negCount = 0;
                    // For data whose min does not exceed its max this is zero or negative, so
                    // range becomes 1 and percent below equals the truncated onset.
                    double range = min - max;
                    if (range <= 0)
                    {
                        range = 1;
                    }

                    double percent = ((double)onset / range);
                    for (int ix = 0; ix < data.Length; ix++)
                    {
                        // With range at 1 this counts samples whose distance from the maximum is
                        // at least the truncated onset, that is samples at or above roughly the
                        // clip level. For data {0, 2, 10} and Onset 5, onset is -5 and only 10
                        // passes, so count is 1 and negCount is 2.
                        if ((data[ix] - max) / range >= percent)
                        {
                            count++;
                        }
                        else
                        {
                            negCount++;
                        }
                    }

                    // When samples at or above the level are not the majority, the top is capped
                    // at the level; otherwise the bottom is raised to it. In the example above {0,
                    // 2, 10} becomes {0, 2, 5}.
                    if (count <= negCount)
                    {
                        max = min;
                        min = (double)edit.Onset;
                    }
                    else if (count > negCount)
                    {
                        min = max;
                        max = (double)edit.Onset;
                    }

                    // Each sample is clamped against min first and then max. Only one of the two
                    // was replaced by the clip level, so the other is set to the data's opposite
                    // extreme and has no effect.
                    for (int ix = 0; ix < data.Length; ix++)
                    {
                        if (data[ix] > min)
                        {
                            data[ix] = min;
                        }
                        if (data[ix] < max)
                        {
                            data[ix] = max;
                        }
                    }
                }
                else
                {
                    // The level is a fraction of the data's own span. Onset 750 on data from 0 to
                    // 200 gives edge 150, so every sample above 150 becomes 150. A fraction of 0.5
                    // or less raises the bottom instead: Onset 200 gives edge 40, and samples
                    // below 40 become 40.
                    double onsetPercent = ((double)edit.Onset * 0.001);
                    double max = data.Max();
                    double min = data.Min();
                    double range = max - min;
                    double edge = min + range * onsetPercent;

                    for (int ix = 0; ix < data.Length; ix++)
                    {
                        if (onsetPercent > 0.5)
                        {
                            if (data[ix] > edge)
                            {
                                data[ix] = edge;
                            }
                        }
                        else
                        {
                            if (data[ix] < edge)
                            {
                                data[ix] = edge;
                            }
                        }
                    }
                }
            }
            else if (edit.Type == EditType.Interpolate || edit.Type == EditType.Move)
            {
                // Cardiovascular data is edited beat by beat, using the troughs and peaks that
                // GetPulses finds in the current samples.
                if (type == SignalDescriptor.DescriptorType.Cardiovascular)
                {
                    /* Find closest min points */
                    CPSUtil.DataRange[] ranges = CPSUtil.GetPulses(data, frequency);

                    double doubleDataLen = 0;
                    int beginMinIx = 0;
                    int endMinIx = 0;
                    // Snaps onset back to the trough of the beat before the first beat whose
                    // trough lies past onset. If no such trough exists, beginMinIx stays 0 and
                    // onset keeps its computed value.
                    for (int ix = 1; ix < ranges.Length; ix++)
                    {
                        if (ranges[ix].MinIndex > onset)
                        {
                            beginMinIx = ix - 1;
                            onset = ranges[beginMinIx].MinIndex;
                            break;
                        }
                    }
                    // An Onset of 0 converts to -1, which this clamps to the first sample.
                    if (onset < 0)
                    {
                        onset = 0;
                    }
                    if (beginMinIx < 0)
                    {
                        beginMinIx = 0;
                    }

                    // Offset is snapped one beat further: to the trough after the first beat (from
                    // index 1) whose trough is at or past offset. If no beat up to the
                    // second-to-last qualifies, endMinIx stays 0, and the block below then treats
                    // the span as running to the end.
                    for (int ix = 1; ix < ranges.Length - 1; ix++)
                    {
                        if (ranges[ix].MinIndex >= offset)
                        {
                            offset = ranges[ix + 1].MinIndex;
                            endMinIx = ix + 1;
                            break;
                        }
                    }

                    // Length of the snapped span in samples, then in milliseconds.
                    doubleDataLen = (double)(offset - onset);

                    double doubleMsDataLen = ((doubleDataLen * 1000.0) / (double)frequency);

                    // Mean beat length in milliseconds: the buffer's duration divided by the
                    // number of beats found.
                    doubleDataLen = ((double)data.Length / (double)frequency) * 1000.0;
                    doubleDataLen = (doubleDataLen / (double)ranges.Length);

                    // Number of beats to draw across the span, rounded to nearest. With 10 beats
                    // in 1000 samples at 100 Hz the mean beat is 1000 ms, so a 350-sample span
                    // (3500 ms) gives 3.5 + 0.5, truncated to 4.
                    doubleDataLen = ((doubleMsDataLen / doubleDataLen) + 0.5);

                    int intDataLen = (int)doubleDataLen;

                    // Each redrawn beat rises from trough to peak over 0.12 s, which is 12 samples
                    // at 100 Hz.
                    int beatRiseSamples = (int)(0.12 * (double)frequency);

                    // When no trough lies past the offset, the last beat is forced to end 0.12 s
                    // before the buffer's end, at onset's level. This reads the peak of the beat
                    // before beginMinIx, or beat 0 when there is none.
                    if (endMinIx <= 0)
                    {
                        endMinIx = ranges.Length - 1;

                        // Last one.
                        CPSUtil.DataRange dr = ranges[ranges.Length - 1];
                        dr.Min = ranges[beginMinIx].Min;
                        dr.Max = ranges[beginMinIx - 1 < 0 ? 0 : beginMinIx - 1].Max;
                        dr.MaxIndex = data.Length - 1;
                        dr.MinIndex = dr.MaxIndex - beatRiseSamples;

                        offset = dr.MinIndex;
                        data[offset] = data[onset];
                    }

                    // After snapping, an empty or reversed span, or one without a whole beat, ends
                    // the edit; data is returned with any write made above already in it.
                    if (onset >= offset)
                    {
                        return data;
                    }

                    if (beginMinIx >= endMinIx)
                    {
                        return data;
                    }

                    double delta;
                    // A Move starting at the first beat has no earlier beat to take levels from,
                    // so beat 0 is rebuilt at the buffer start with the end beat's levels.
                    if (edit.Type == EditType.Move && beginMinIx == 0)
                    {
                        ranges[0].Min = ranges[endMinIx].Min;
                        ranges[0].Max = ranges[endMinIx].Max;
                        ranges[0].MinIndex = 0;
                        ranges[0].MaxIndex = ranges[0].MinIndex + beatRiseSamples;
                        onset = 0;
                        // Setting the start sample equal to the offset sample makes delta below
                        // zero, so in this case nothing after the offset is shifted.
                        data[onset] = data[offset];
                    }

                    // Move shifts everything from the offset onward so the sample at offset lands
                    // on the onset's level. It shifts the stored levels of the beats from endMinIx
                    // on by the same amount, so they still match the data they describe.
                    if (edit.Type == EditType.Move)
                    {
                        delta = (data[offset] - data[onset]);

                        for (int ix = offset; ix < data.Length; ix++)
                        {
                            data[ix] = data[ix] - delta;
                        }

                        for (int ix = endMinIx; ix < ranges.Length; ix++)
                        {
                            ranges[ix].Min = ranges[ix].Min - delta;
                            ranges[ix].Max = ranges[ix].Max - delta;
                        }
                    }

                    doubleDataLen = intDataLen;

                    // Both steps are computed before the loop below rewrites ranges, which can
                    // overwrite the entry at endMinIx.
                    double newIntervalAmpDelta = (ranges[endMinIx].Min - ranges[beginMinIx].Min) / doubleDataLen;
                    double newIntervalDataIncrement = (1.0 / doubleDataLen) * (double)(ranges[endMinIx].MinIndex - ranges[beginMinIx].MinIndex);
                    doubleDataLen = 0;

                    // Trough positions and levels are spaced evenly from the begin trough to the
                    // end trough over intDataLen steps, stopping at the last beat in ranges. A
                    // begin trough at sample 200 with level 10, an end trough at 600 with level 30
                    // and intDataLen 4 give troughs at 200, 300, 400, 500 and 600 with levels 10,
                    // 15, 20, 25 and 30.
                    int intEndEdge = (beginMinIx + intDataLen);
                    for (int ix = beginMinIx; ix <= System.Math.Min(intEndEdge, ranges.Length - 1); ix++)
                    {
                        ranges[ix].MinIndex = (int)(ranges[beginMinIx].MinIndex + doubleDataLen * newIntervalDataIncrement);
                        ranges[ix].Min = ranges[beginMinIx].Min + (doubleDataLen * newIntervalAmpDelta);
                        doubleDataLen++;
                    }

                    // Peaks ramp from the peak of the beat before beginMinIx (or beat 0) toward
                    // the end beat's peak in intDataLen + 1 steps, and each peak sits
                    // beatRiseSamples after its trough.
                    doubleDataLen = (double)intDataLen + 1.0;
                    newIntervalAmpDelta = ranges[endMinIx].Max - ranges[beginMinIx - 1 < 0 ? 0 : beginMinIx - 1].Max;
                    newIntervalAmpDelta = newIntervalAmpDelta / doubleDataLen;
                    doubleDataLen = 0;

                    for (int ix = beginMinIx; ix <= System.Math.Min(intEndEdge - 1, ranges.Length - 1); ix++)
                    {
                        ranges[ix].MaxIndex = ranges[ix].MinIndex + beatRiseSamples;
                        ranges[ix].Max = ranges[(beginMinIx - 1 < 0 ? 0 : beginMinIx - 1)].Max + doubleDataLen * newIntervalAmpDelta;
                        doubleDataLen++;
                    }

                    // Draws each rebuilt beat as a straight rise from the sample at its trough to
                    // its peak, then a straight fall to the next beat's trough. The last beat in
                    // ranges is excluded because the fall reads ranges[ix + 1].
                    for (int ix = beginMinIx; ix <= System.Math.Min(intEndEdge - 1, ranges.Length - 2); ix++)
                    {
                        newIntervalAmpDelta = ranges[ix].Max - ranges[ix].Min;
                        // Step per sample: with Min 10, Max 70 and a 12-sample rise, each sample
                        // climbs by 5.
                        newIntervalAmpDelta = newIntervalAmpDelta / (ranges[ix].MaxIndex - ranges[ix].MinIndex);

                        int intTmp = ranges[ix].MinIndex;
                        int interval = 0;
                        while (intTmp <= ranges[ix].MaxIndex)
                        {
                            // The rise starts from the sample already stored at the trough, not
                            // from the Min value, and its last write lands on MaxIndex.
                            data[intTmp] = data[ranges[ix].MinIndex] + (double)interval * newIntervalAmpDelta;
                            intTmp++;
                            interval++;
                        }

                        if (ix != intEndEdge)
                        {
                            newIntervalAmpDelta = ranges[ix + 1].Min - ranges[ix].Max;
                            newIntervalAmpDelta = newIntervalAmpDelta / (ranges[ix + 1].MinIndex - ranges[ix].MaxIndex);

                            intTmp = ranges[ix].MaxIndex;
                            interval = 0;
                            while (intTmp <= ranges[ix + 1].MinIndex)
                            {
                                // The fall starts from data at MaxIndex, just written by the rise,
                                // so the two segments meet without a step. The sample at the next
                                // trough is overwritten too and becomes the start of the next
                                // beat's rise.
                                data[intTmp] = data[ranges[ix].MaxIndex] + (double)interval * newIntervalAmpDelta;
                                intTmp++;
                                interval++;
                            }
                        }
                    }
                }
                else
                {
                    // Non-cardiovascular signals use the span exactly as converted from
                    // milliseconds.
                    if (onset < 0)
                    {
                        onset = 0;
                    }
                    if (edit.Type == EditType.Move)
                    {
                        // delta is read before the span is flattened, because flattening
                        // overwrites the offset sample.
                        double delta = data[offset] - data[onset];
                        // The span, both ends included, takes the onset's value; data[onset] is
                        // unchanged by its own write, so every sample gets the same value.
                        for (int ix = onset; ix <= offset; ix++)
                        {
                            data[ix] = data[onset];
                        }

                        // Later samples are shifted by the same delta so the trace continues from
                        // the flattened level: with 4 at onset and 12 at offset, the span becomes
                        // 4 and every later sample drops by 8.
                        for (int ix = offset + 1; ix < data.Length; ix++)
                        {
                            data[ix] = data[ix] - delta;
                        }
                    }
                    else if (edit.Type == EditType.Interpolate)
                    {
                        double delta = data[offset] - data[onset];

                        // Per-sample slope of a straight line between the two end samples: an
                        // onset value of 4 and a value of 12 four samples later give 2 per sample
                        // and the span 4, 6, 8, 10, 12.
                        delta = delta / (offset - onset);
                        for (int ix = onset; ix <= offset; ix++)
                        {
                            data[ix] = data[onset] + delta * (double)(ix - onset);
                        }
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// Two charts match only if they have the same number of channels and each channel pair,
        /// taken by position, has the same sample count and equal raw values. A channel-count
        /// mismatch ends the check at once; otherwise every channel is compared even after a
        /// difference is found.
        /// </summary>
        public static bool CompareCharts(CPS.Chart chartA, CPS.Chart chartB)
        {
            bool success = true;
            if (chartA.ChannelsCount != chartB.ChannelsCount)
            {
                return false;
            }

            for (int ix = 0; ix < chartB.ChannelsCount; ix++)
            {
                CPS.Channel cA = chartA.GetChannel(ix);
                CPS.Channel cB = chartB.GetChannel(ix);

                if (cB.Data.Count != cA.Data.Count)
                {
                    success = false;
                }
                else
                {
                    for (int ix2 = 0; ix2 < cB.Data.Count; ix2++)
                    {
                        // Values are compared exactly, with no tolerance.
                        if (cA.RawData[ix2] != cB.RawData[ix2])
                        {
                            success = false;
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Compares a chart with tabulated data: cichn marks which of 16 channel slots are used,
        /// cindat holds each slot's sample count, and cidata[slot, n] holds the samples. The chart
        /// must have exactly as many channels as there are used slots. Each mismatching sample is
        /// written to the console and the check continues.
        /// </summary>
        public static bool CompareCharts(CPS.Chart chartA, int[,] cidata, int[] cichn, int[] cindat)
        {
            bool success = true;

            // Count Channels
            int count = 0;
            // Slots 0 to 15 are read, so cichn and cindat need at least 16 entries.
            for (int ix = 0; ix < 16; ix++)
            {
                if (cichn[ix] != 0)
                {
                    count++;
                }
            }

            if (chartA.ChannelsCount != count)
            {
                return false;
            }

            for (int ix = 0; ix < 16; ix++)
            {
                if (cichn[ix] != 0)
                {
                    // The chart channel is fetched by slot number, not by its rank among used
                    // slots: with slots 0 and 2 used, chart channels 0 and 2 are compared.
                    CPS.Channel cA = chartA.GetChannel(ix);

                    if (cindat[ix] != cA.Data.Count)
                    {
                        success = false;
                    }
                    else
                    {
                        for (int ix2 = 0; ix2 < cindat[ix]; ix2++)
                        {
                            if (cA.RawData[ix2] != cidata[ix, ix2])
                            {
                                // The message gives the sample index, the chart id and the channel
                                // descriptor, then the tabulated value and the chart value in that
                                // order.
                                Console.WriteLine(String.Format("The data at index {0} of chart {1}, channel {2} do not match. [legacy: {3}, visualize: {4}]", ix2, chartA.ChartId, cA.SignalDescriptor.ToString(), cidata[ix, ix2], cA.RawData[ix2]));
                                success = false;
                            }
                        }
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Builds a run-length text dump of a channel after a "Result = ((" header, each value
        /// rounded to a whole number and followed by ", ". A run of more than ten equal values
        /// collapses to "v [n times], " followed by the value that ended it: twelve 5s then a 7
        /// give "5 [12 times], 7, ".
        /// </summary>
        public static string CIDataToString(CPS.ChannelData data)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("Result = ((");


            double last = data[0];
            int same = 1;
            for (int ix = 1; ix < data.Count; ix++)
            {
                if (data[ix] == last)
                {
                    same++;
                }
                else
                {
                    if (same > 10)
                    {
                        string newItem = String.Format("{0:0} [{1} times], {2:0}, ", last, same, data[ix]);
                        // Wrapping treats sb.Length modulo 80 as the current column, counting the
                        // header and earlier line breaks. An item that would pass column 80 starts
                        // a new line indented six spaces: at length 75 a five-character item still
                        // fits, but a six-character one wraps.
                        if (sb.Length % 80 + newItem.Length > 80)
                        {
                            sb.Append("\r\n      " + newItem);
                        }
                        else
                        {
                            sb.Append(newItem);
                        }
                        same = 1;
                    }
                    else if (same > 1)
                    {
                        for (; same > 0; same--)
                        {
                            string newItem = data[ix - (same - 1)].ToString("0") + ", ";
                            if (sb.Length % 80 + newItem.Length > 80)
                            {
                                sb.Append("\r\n      " + newItem);
                            }
                            else
                            {
                                sb.Append(newItem);
                            }
                        }
                        same = 1;
                    }
                    else
                    {
                        string newItem = data[ix].ToString("0") + ", ";
                        if (sb.Length % 80 + newItem.Length > 80)
                        {
                            sb.Append("\r\n      " + newItem);
                        }
                        else
                        {
                            sb.Append(newItem);
                        }
                    }
                    last = data[ix];
                }

            }
            // Removes the two-character separator left after the last item.
            if (sb.Length > 1)
            {
                sb.Length -= 2;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Same dump for a fixed table, one string per row over rows 0 to 17 and columns 0 to
        /// 99999, so data must have at least those dimensions.
        /// </summary>
        public static string[] CIDataToString(int[,] data)
        {
            List<string> Bulk = new List<string>();

            for (int ix2 = 0; ix2 < 18; ix2++)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Result = ((");

                int last = data[ix2, 0];
                int same = 1;
                for (int ix = 1; ix < 100000; ix++)
                {
                    if (data[ix2, ix] == last)
                    {
                        same++;
                    }
                    else
                    {
                        if (same > 10)
                        {
                            string newItem = String.Format("{0:0} [{1} times], {2:0}, ", last, same, data[ix2, ix]);
                            if (sb.Length % 80 + newItem.Length > 80)
                            {
                                sb.Append("\r\n      " + newItem);
                            }
                            else
                            {
                                sb.Append(newItem);
                            }
                            same = 1;
                        }
                        else if (same > 1)
                        {
                            for (; same > 0; same--)
                            {
                                string newItem = data[ix2, ix - (same - 1)].ToString("0") + ", ";
                                if (sb.Length % 80 + newItem.Length > 80)
                                {
                                    sb.Append("\r\n      " + newItem);
                                }
                                else
                                {
                                    sb.Append(newItem);
                                }
                            }
                            same = 1;
                        }
                        else
                        {
                            string newItem = data[ix2, ix].ToString("0") + ", ";
                            if (sb.Length % 80 + newItem.Length > 80)
                            {
                                sb.Append("\r\n      " + newItem);
                            }
                            else
                            {
                                sb.Append(newItem);
                            }
                        }
                        last = data[ix2, ix];
                    }

                }
                if (sb.Length > 1)
                {
                    sb.Length -= 2;
                }

                Bulk.Add(sb.ToString());
            }
            return Bulk.ToArray();
        }
        #endregion
        #region GTI Utils
        /// <summary>
        /// Interpolates a signal down to a desired frequency
        /// </summary>
        /// <param name="sourceBuffer">The buffer to downsample.</param>
        /// <param name="sourceFrequency">The frequency that we are converting from.</param>
        /// <param name="sourceIndex">The offset of data to take in the source array.</param>
        /// <param name="count">The number of points to use in the source array.</param>
        /// <param name="destinationBuffer">The destination buffer for the data.</param>
        /// <param name="targetFrequency">The desired frequency.</param>
        public static void InterpolateData(double[] sourceBuffer, double sourceFrequency, int sourceIndex, int count, out double[] destinationBuffer, double targetFrequency)
        {
            // Resamples count points from sourceIndex by linear interpolation after reducing the
            // two rates to their lowest ratio. Both rates are truncated to whole numbers first.
            int srcFreq = (int)sourceFrequency;
            int dstFreq = (int)targetFrequency;

            /* algorithm: 
               n = floor( n / GCD( srcfreq, dstfreq ) )

               new frame = n * dstfreq
                  
            */

            for (int GCD = 2;
                 GCD <= srcFreq && GCD <= dstFreq;
                 GCD++)
            {
                // Dividing both rates by every shared factor leaves them coprime: 1000 Hz to 256
                // Hz becomes 125 to 32, and 1000 to 500 becomes 2 to 1. The data is then handled
                // in frames of srcFreq source samples yielding dstFreq outputs each.
                while (srcFreq % GCD == 0 && dstFreq % GCD == 0)
                {
                    srcFreq /= GCD;
                    dstFreq /= GCD;
                }
            }


            // Room for count * dstFreq / srcFreq outputs plus one, in integer arithmetic: 1000
            // samples at 125:32 give 256 + 1 = 257 slots.
            destinationBuffer = new double[count * dstFreq / srcFreq + 1];

            // This check sits outside the try, so its exception reaches the caller unwrapped.
            if (sourceIndex + count > sourceBuffer.Length)
            {
                throw new System.IndexOutOfRangeException("There are not enough data points to copy");
            }

            // count / srcFreq is already integer division, so a trailing partial frame is not
            // resampled: 1000 samples in frames of 125 give 8 frames.
            int countActualFrames = (int)Math.Floor((double)(count / srcFreq));
            double intSrcToDstRatio = ((double)srcFreq / (double)dstFreq);

            // Declared outside the try so the catch can report the last positions read and
            // written; -1 means no copy has been made yet.
            int destIndex = -1;
            int srcIndex = -1;
            try
            {
                for (int ix = 0; ix < countActualFrames; ix++)
                {
                    // With dstFreq 1 each frame yields only its first sample, so resampling is
                    // plain decimation: at 2:1, output n is source sample 2n.
                    if (dstFreq == 1)
                    {
                        destIndex = ix;
                        srcIndex = sourceIndex + (ix * srcFreq);
                        destinationBuffer[destIndex] = sourceBuffer[srcIndex];
                    }
                    else
                    {
                        // Each frame's first output copies the frame's first source sample
                        // exactly; the other dstFreq - 1 outputs are interpolated.
                        destIndex = ix * dstFreq;
                        srcIndex = sourceIndex + (ix * srcFreq);
                        destinationBuffer[destIndex] = sourceBuffer[srcIndex];


                        for (int iy = 1; iy < dstFreq; iy++)
                        {
                            // Output iy of a frame sits iy * srcFreq / dstFreq samples into it;
                            // srcI and srcT are the source samples on either side. At 2:3, output
                            // 1 sits 0.667 into the frame, between the frame's first and second
                            // samples.
                            int srcI = (int)Math.Floor((sourceIndex + (ix * srcFreq)) + ((double)iy * intSrcToDstRatio));
                            int srcT = (int)Math.Ceiling(sourceIndex + (ix * srcFreq) + ((double)iy * intSrcToDstRatio));
                            // Near the end of the source the right-hand neighbour is missing, so
                            // every remaining output is filled with the left-hand sample and the
                            // frame stops.
                            if (srcT >= sourceBuffer.Length)
                            {
                                for (int iDI = (ix * dstFreq) + 1; iDI < destinationBuffer.Length; iDI++)
                                {
                                    destIndex = iDI;
                                    srcIndex = srcI;
                                    destinationBuffer[destIndex] = sourceBuffer[srcIndex]; /* interpolation of 1 yields [i0, i0, i0, ...] */
                                }
                                break;
                            }

                            // (ix * dstFreq) + iy might hit out of bounds if data is less
                            if ((ix * dstFreq) + iy >= destinationBuffer.Length)
                            {
                                break;
                            }

                            destIndex = (ix * dstFreq) + iy;
                            srcIndex = srcI;
                            // Only the fractional part of iy * ratio is needed because the frame
                            // start and sourceIndex are whole numbers. A fraction of 0.667 gives
                            // s0 + 0.667 * (s1 - s0).
                            double i = ((double)iy * intSrcToDstRatio) - (int)((double)iy * intSrcToDstRatio);
                            double t = sourceBuffer[srcT] - sourceBuffer[srcIndex];
                            destinationBuffer[destIndex] = sourceBuffer[srcIndex] + (i * t);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure during the copy is rethrown with the reduced rates, ratio, requested
                // region, frame count and last positions, keeping the original as the inner
                // exception.
                String ExtraInfo = String.Format("\r\n Simplified: Source Frequency {0} Hz --> Target Frequency: {1} Hz\r\n Interpolation frequency ratio: {2}\r\n Requested region of source buffer to copy: {3} - {4}\r\n Actual # of points of source to transform: {5}\r\n Source Buffer (pos/len): {6}/{7}\r\n Destination Buffer (pos/len): {8}/{9}", srcFreq, dstFreq, intSrcToDstRatio, sourceIndex, sourceIndex + count, countActualFrames, srcIndex, sourceBuffer.Length, destIndex, destinationBuffer.Length);
                throw new Exception(String.Format("A {0} occured while interpolating data from: {1} Hz to {2} Hz.\r\n{3}\r\n\r\nOriginal error: {4}", ex.GetType(), sourceFrequency, targetFrequency, ExtraInfo, ex), ex);
            }
        }

        /// <summary>
        /// Converts raw GSR counts in place. The Conductance method uses its own scale and offset. The
        /// Resistance method also inverts the sign and takes 1000 over the value. Data is then
        /// normalised to 0..10000, and gain and offset return the factors for mapping back.
        /// </summary>
        public static void Trans2Mhos(SignalDescriptor newSigMoniker, double[] data, out double gain, out double offset)
        {
            // Any method other than Conductance, not only Resistance, takes the second pair of
            // constants.
            double GSRAMP = 0;
            double GSROFFSET = 0;
            if (newSigMoniker.Method == SignalDescriptor.DescriptorMethod.Conductance)
            {
                GSRAMP = 564215.75;
                GSROFFSET = 1.9772;
            }
            else
            {
                GSRAMP = 8220;
                GSROFFSET = 7.25;
            }
            

            double minVal = Double.MaxValue;
            double maxVal = Double.MinValue;
            for (int ix = 0; ix < data.Length; ix++)
            {
                double word = data[ix];

                // For Resistance, a count c first maps to c / 8220 - 7.25; if that is -0.5,
                // negation and 1000 over it give 2000, and the 10000 scaling gives 20,000,000
                // before normalisation.
                word = (word / GSRAMP) - GSROFFSET;
                if (newSigMoniker.Method == SignalDescriptor.DescriptorMethod.Resistance)
                {
                    word = -word;
                    word = (1000 / word);
                }

                // Any value exactly at GSROFFSET turns into a zero division in the Resistance
                // branch, giving an infinity that wrecks the range.
                word *= 10000.0F;

                if (word > maxVal)
                {
                    maxVal = word;
                }
                if (word < minVal)
                {
                    minVal = word;
                }

                // The scaled value is stored now and normalised in a second pass once both
                // extremes are known.
                data[ix] = word;
            }

            double range = maxVal - minVal;
            for (int ix = 0; ix < data.Length; ix++)
            {
                double word = data[ix];
                // Maps the smallest value to 0 and the largest to 10000. If every sample scaled to
                // the same value, range is 0 and each sample becomes NaN.
                data[ix] = (10000.0 * (word - minVal)) / range;
            }

            // A normalised sample x times gain plus offset gives back its value before the 10000
            // scaling, since x * range / 100000000 + minVal / 10000 equals (x * range / 10000 +
            // minVal) / 10000. GetMinMaxProperties uses the same raw * gain + offset form for
            // charts before version 6.
            gain = (range) / 100000000.0;
            offset = minVal / 10000.0D;
        }

        /// <summary>
        /// Subtracts the baseline gdx0 and scales in place: because b1 is -gdx0 * b0, each sample
        /// becomes 100 * b0 * (x - gdx0). The factor 100 matches the 0.01 that GetMinMaxProperties
        /// applies to pneumatic cardiovascular channels for mmHg display.
        /// </summary>
        public static void Trans2Mmhg(double[] data, double gdx0)
        {
            double b0 = 1.3342228157853242E-5d;
            double b1 = -(gdx0) * (b0);

            for (int ix = 0; ix < data.Length; ix++)
            {
                data[ix] = (b1 + b0 * data[ix]) * 100;
            }
        }

        /// <summary>
        /// Produces display strings for a channel's extremes and a unit label. By default they are
        /// the raw extremes to two decimals with an empty label; electrodermal and pneumatic
        /// cardiovascular channels are converted first. Any string longer than six characters is
        /// replaced by "****", so 1234.56 shows as "****".
        /// </summary>
        public static void GetMinMaxProperties(CPS.Channel channel, out String min, out String max, out String label)
        {
            min = channel.RawData.Min.ToString("0.00");
            max = channel.RawData.Max.ToString("0.00");
            label = String.Empty;
            if (channel.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal)
            {
                // Only charts before version 6 apply the channel's gain and offset; later versions
                // use gain 1 and offset 0, leaving values as stored.
                double gain = (channel.Chart.Version < 6.0M ? channel.Gain : 1);
                double offset = (channel.Chart.Version < 6.0M ? channel.Offset : 0);

                if (channel.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Conductance)
                {
                    label = "μS";
                    min = (channel.RawData.Min * gain + offset).ToString("0.00");
                    max = (channel.RawData.Max * gain + offset).ToString("0.00");
                }
                else if (channel.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Resistance)
                {
                    label = "kΩ";
                    // Resistance values are negated for display, which reverses their order, so
                    // the displayed minimum comes from the raw maximum: with gain 1 and offset 0,
                    // raw -50 to -10 shows as 10 to 50, in whole units.
                    min = ((channel.RawData.Max * gain + offset) * -1).ToString("0");
                    max = ((channel.RawData.Min * gain + offset) * -1).ToString("0");
                }
            }
            else if (channel.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular && channel.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Pneumatic)
            {
                label = "mmHg";
                // Pneumatic values are scaled by 0.01 for mmHg: 12000 shows as 120.00.
                min = (channel.RawData.Min * .01).ToString("0.00");
                max = (channel.RawData.Max * .01).ToString("0.00");
            }
            if (min.Length > 6)
            {
                min = "****";
            }
            if (max.Length > 6)
            {
                max = "****";
            }
        }

        /// <summary>
        /// Smooths in place with the 1-4-6-4-1 kernel divided by 16 and rounds each result to a
        /// whole number. A lone 16 among zeros becomes 1, 4, 6, 4, 1 across its neighbourhood.
        /// </summary>
        public static void SMOOTHSC(double[] data)
        {
            int[] COEF = new int[5] { (1), (4), (6), (4), (1) };

            int[] iData = new int[data.Length];

            // Buffers of five samples or fewer are returned unchanged.
            if (data.Length <= 5)
            {
                return;
            }


            // The first two and last two samples have no full window, so they are only truncated
            // to whole numbers.
            iData[0] = (int)data[0];
            iData[1] = (int)data[1];

            iData[iData.Length - 2] = (int)data[data.Length - 2];
            iData[iData.Length - 1] = (int)data[data.Length - 1];

            // Results go to a separate array so every window reads unsmoothed input; writing back
            // during the loop would feed smoothed values into later windows.
            for (int ix = 2; ix < data.Length - 2; ix++)
            {
                double sum = 0;

                // Spread the data.
                for (int ix2 = ix - 2, ix3 = 0; ix2 <= ix + 2; ix2++, ix3++)
                {
                    sum += data[ix2] * COEF[ix3];
                }

                // Rounding is half away from zero: adding half the sign before truncation turns
                // 3.5 into 4 and -3.5 into -4, and 0 stays 0 because its sign is 0.
                sum /= 16.0d;

                // distort the waveform
                iData[ix] = (int)(sum + (0.5D * System.Math.Sign(sum)));
            }

            // The smoothed whole numbers overwrite the caller's array.
            iData.CopyTo(data, 0);
        }

        /// <summary>
        /// Runs HIGHPASS, then stretches its output linearly so that its minimum and maximum equal
        /// those of the input, keeping the filtered shape in the input's units. A constant filter
        /// output has zero range and turns every sample into NaN.
        /// </summary>
        public static void HIGHPASS_SC(double[] data, out double[] destData)
        {
            HIGHPASS(data, out destData);

            double max = data.Max();
            double min = data.Min();
            double range = max - min;


            double destMax = destData.Max();
            double destMin = destData.Min();
            double destRange = destMax - destMin;

            for (int ix = 0; ix < destData.Length; ix++)
            {
                double temp = (destData[ix] - destMin) / destRange;
                destData[ix] = temp * range + min;
            }
        }

        /// <summary>
        /// A second-order recursive filter: each output is x[n] - 2x[n-1] + x[n-2], with inputs
        /// divided by SCDX0, plus COEFY[1] times the previous output and COEFY[0] times the one
        /// before. The result goes to a new array and the input is not changed.
        /// </summary>
        public static void HIGHPASS(double[] data, out double[] destData)
        {
            double[] COEFMIX = new double[3] { (1), (-2), (1) };
            double[] COEFY = new double[4] { (-.9906253072), (1.9905811573), (0), (0) };
            double SCDX0 = 1.004720563;
            double[] dX = new double[3];
            double[] dY = new double[3];
            destData = new double[data.Length];
            for (int ix = 0; ix < data.Length; ix++)
            {
                // Before the first sample, the input history is filled with that sample and the
                // output history with zeros, so filtering does not start as if preceded by a jump
                // from zero.
                if (ix == 0)
                {
                    dX[0] = dX[1] = dX[2] = data[ix];
                    dY[0] = dY[1] = dY[2] = (double)0;
                }

                // Both histories move one place, dropping the oldest entry, before the new input
                // and output are added.
                dX[0] = dX[1];
                dX[1] = dX[2];
                dX[2] = data[ix] / SCDX0;

                dY[0] = dY[1];
                dY[1] = dY[2];
                dY[2] = COEFMIX[0] * dX[0] + COEFMIX[1] * dX[1] + COEFMIX[2] * dX[2] + COEFY[0] * dY[0] + COEFY[1] * dY[1];
                destData[ix] = dY[2];
            }
        }


        /// <summary>
        /// Works on a copy: removes a straight-line trend and then a curve symmetric about the
        /// range's middle from the active range, and rescales the result back to the range's
        /// original minimum and maximum. If the ratio from DetermineActiveRangeRatio is above 0.66
        /// or NaN (start out of bounds or a flat buffer), the whole buffer is used instead. Samples
        /// outside the range are then shifted to join it without steps.
        /// </summary>
        public static double[] Detrend(double[] buffer, int activeRangeStartOffset, int activeRangeEndOffset)
        {
            double[] DeTrended = new double[buffer.Length];
            Array.Copy(buffer, 0, DeTrended, 0, buffer.Length);

            double ratio = DetermineActiveRangeRatio(buffer, activeRangeStartOffset, activeRangeEndOffset);
            // A range spanning 30 units in a buffer spanning 100 gives 0.3 and is kept; one
            // spanning 70 gives 0.7 and is replaced by the whole buffer.
            if (Double.IsNaN(ratio) || ratio > 0.66)
            {
                activeRangeStartOffset = 0;
                activeRangeEndOffset = DeTrended.Length;
            }

            double max = Double.MinValue;
            double min = Double.MaxValue;
            for (int ix = activeRangeStartOffset; ix < activeRangeEndOffset; ix++)
            {
                if (max < DeTrended[ix])
                {
                    max = DeTrended[ix];
                }
                if (min > DeTrended[ix])
                {
                    min = DeTrended[ix];
                }
            }

            // A flat range has nothing to remove, so the copy is returned as is.
            if (max <= min)
            {
                return DeTrended;
            }

            // Save the input range for normalization later
            double inputRange = (max > min ? (max - min) : 0);
            // The range's original extremes are kept so the final result can be mapped back onto
            // them.
            double inputMin = min;

            // Copy incrementing base-0 values into end-values
            double[] endValues = new double[activeRangeEndOffset - activeRangeStartOffset];
            // The regression's x values start as the sample positions within the range, 0 to n -
            // 1.
            for (int ix = 0; ix < endValues.Length; ix++)
            {
                endValues[ix] = (double)ix;
            }

            // Loop over remaining values in call
            for (int ix = 0; ix < 2; ix++)
            {
                // On the second pass x becomes the squared distance from the range's centre
                // position, so that pass fits and removes a symmetric curve from what the first
                // pass left. For n = 5 the positions 0 to 4 become 4, 1, 0, 1, 4.
                if (ix == 1)
                {
                    // Obtain the average end value
                    double avgEndValue = 0;
                    for (int ix2 = 0; ix2 < endValues.Length; ix2++)
                    {
                        avgEndValue += endValues[ix2];
                    }
                    avgEndValue /= endValues.Length;

                    // Make end values mean-centered
                    for (int ix2 = 0; ix2 < endValues.Length; ix2++)
                    {
                        double tval = endValues[ix2] - avgEndValue;
                        endValues[ix2] = tval * tval;
                    }
                }

                // Caculate sum/sumsq/sumxy values 
                double sum_X = 0, sum_Y = 0, sum_sqX = 0, sum_sqY = 0, sum_xy = 0;

                // Least-squares sums over the range; the three lines that follow turn them into
                // centred sums of squares and cross products.
                for (int ix2 = 0; ix2 < endValues.Length; ix2++)
                {
                    sum_X += endValues[ix2];
                    sum_Y += DeTrended[activeRangeStartOffset + ix2];
                    sum_sqX += endValues[ix2] * endValues[ix2];
                    sum_sqY += DeTrended[activeRangeStartOffset + ix2] * DeTrended[activeRangeStartOffset + ix2];
                    sum_xy += DeTrended[activeRangeStartOffset + ix2] * endValues[ix2];
                }

                // Calculate the regressions terms
                sum_sqY -= (sum_Y * sum_Y) / endValues.Length;
                sum_sqX -= (sum_X * sum_X) / endValues.Length;
                sum_xy -= (sum_X * sum_Y) / endValues.Length;

                // Slope
                double B = sum_xy / sum_sqX;

                // Account for mean-centering end values.
                double avgEndValues = sum_X / endValues.Length;

                // Average amplitude
                double avgAmplitude = sum_Y / endValues.Length;

                // Calculate the regression intercept term
                double A = avgAmplitude - (B * avgEndValues);

                // Remove the trend component
                for (int ix2 = 0; ix2 < endValues.Length; ix2++)
                {
                    // The fitted line A + B * x is removed together with the mean amplitude; that
                    // constant shift, like any other, cancels within the range when it is rescaled
                    // below.
                    DeTrended[activeRangeStartOffset + ix2] -= A + B * endValues[ix2] + avgAmplitude;
                }
            }


            // Do the ranging...
            max = Double.MinValue;
            min = Double.MaxValue;
            // Extremes of the detrended range; the map below sends them back onto the original
            // minimum and maximum.
            for (int ix = activeRangeStartOffset; ix < activeRangeEndOffset; ix++)
            {
                if (max < DeTrended[ix])
                {
                    max = DeTrended[ix];
                }
                if (min > DeTrended[ix])
                {
                    min = DeTrended[ix];
                }
            }

            // Calculate range
            double range = max - min;
            // The same linear map is applied to every sample, including those outside the active
            // range, which were not detrended.
            for (int ix = 0; ix < DeTrended.Length; ix++)
            {
                // Normalize the value to the input range
                double temp = (DeTrended[ix] - min) / range;

                // Scale to the input data
                DeTrended[ix] = temp * inputRange + inputMin;
            }


            // Shifts the samples before the range so that the one just before it equals the
            // range's first sample, removing the step at the join.
            if (activeRangeStartOffset > 0)
            {
                double value = DeTrended[activeRangeStartOffset - 1] - DeTrended[activeRangeStartOffset];
                for (int ix = 0; ix < activeRangeStartOffset; ix++)
                {
                    DeTrended[ix] -= value;
                }
            }
            // Likewise shifts the samples from the range's end onward so the first of them equals
            // the range's last sample.
            if (activeRangeEndOffset < DeTrended.Length - 1)
            {
                double value = DeTrended[activeRangeEndOffset] - DeTrended[activeRangeEndOffset - 1];
                for (int ix = activeRangeEndOffset; ix < DeTrended.Length; ix++)
                {
                    DeTrended[ix] -= value;
                }
            }

            return DeTrended;
        }

        /// <summary>
        /// Returns what share of the whole buffer's span is covered by the samples from
        /// activeRangeStartOffset up to, but not including, activeRangeEndOffset: 0.3 when the
        /// range spans 30 units and the buffer 100. An out-of-bounds start returns NaN, a flat
        /// buffer gives 0/0 = NaN, and an end at or before the start gives 0 unless the buffer is
        /// flat.
        /// </summary>
        public static double DetermineActiveRangeRatio(double[] buffer, int activeRangeStartOffset, int activeRangeEndOffset)
        {
            if (activeRangeStartOffset < 0 || activeRangeStartOffset >= buffer.Length)
            {
                return Double.NaN;
            }

            double min = buffer[activeRangeStartOffset];
            double max = buffer[activeRangeStartOffset];

            // Obtain ranges
            for (int ix = activeRangeStartOffset; ix < activeRangeEndOffset; ix++)
            {
                if (min > buffer[ix])
                {
                    min = buffer[ix];
                }
                if (max < buffer[ix])
                {
                    max = buffer[ix];
                }
            }
            double userActiveRange = max - min;

            double min2 = buffer[0];
            double max2 = buffer[0];

            // Calculate source data range
            for (int ix = 0; ix < buffer.Length; ix++)
            {
                if (min2 > buffer[ix])
                {
                    min2 = buffer[ix];
                }
                if (max2 < buffer[ix])
                {
                    max2 = buffer[ix];
                }
            }

            // Calculate source data range
            double srcDataRange = max2 - min2;
            return (userActiveRange / srcDataRange);
        }

        /// <summary>
        /// Applies a second-order recursive high-pass filter to a copy over the active range, first
        /// running up to 30 samples before the range through it so the filter settles. Samples
        /// outside the range keep the input's shape and are shifted to meet the filtered range.
        /// Ranges of 30 samples or fewer come back unfiltered.
        /// </summary>
        public static double[] HighPassFilter(double[] buffer, int activeRangeStartOffset, int activeRangeEndOffset)
        {
            double[] filtered = new double[buffer.Length];
            Array.Copy(buffer, 0, filtered, 0, buffer.Length);

            double gain = 2.5087064;  // filter gain
            double a1 = 1.1101379;  // filter pole
            double a2 = -0.39854431;  // filter pole
            double b0 = -2;           // filter zero
            double b1 = 1;           // filter zero
            double yold = 0.0;       // "old" output sample 
            double xyold = 0.0;       // "old" input sample before "old"

            if ((activeRangeEndOffset - activeRangeStartOffset) <= 30)
            {
                return filtered;
            }

            // The warm-up is cut short when the range starts within 30 samples of the buffer
            // start: a start at 10 gives 10 warm-up samples.
            int filterStartSlop = 30;
            if (activeRangeStartOffset < 30)
            {
                filterStartSlop = activeRangeStartOffset;
            }
            // Warm-up samples before the range are also overwritten with filter output here; the
            // prefix step below replaces them.
            for (int ix2 = activeRangeStartOffset - filterStartSlop; ix2 < activeRangeEndOffset; ix2++)
            {
                double temp;

                // Each step forms w[n] = x[n] + a1 * w[n-1] + a2 * w[n-2] and outputs gain * (w[n]
                // - 2w[n-1] + w[n-2]); yold and xyold hold w[n-1] and w[n-2], both starting at 0.
                temp = filtered[ix2] + a1 * yold + a2 * xyold;

                filtered[ix2] = (temp + b0 * yold + b1 * xyold) * gain;

                xyold = yold;
                yold = temp;
            }


            // Any missing warm-up is taken from inside the range: its first 30 - filterStartSlop
            // outputs are replaced by the output at that distance. With the range starting at 10,
            // samples 10 to 29 are all set to the value at 30.
            for (int ix2 = filterStartSlop; ix2 < 30; ix2++)
            {
                filtered[activeRangeStartOffset + (ix2 - filterStartSlop)] = filtered[activeRangeStartOffset + (30 - filterStartSlop)];
            }


            if (activeRangeStartOffset > 0)
            {
                // The prefix becomes the original input, shifted so its last sample equals the
                // range's first filtered value.
                double value = buffer[activeRangeStartOffset - 1] - filtered[activeRangeStartOffset];
                for (int ix2 = 0; ix2 < activeRangeStartOffset; ix2++)
                {
                    filtered[ix2] = buffer[ix2] - value;
                }
            }
            // The samples from the range's end onward, still unfiltered input, are shifted so the
            // first of them equals the range's last filtered value.
            if (activeRangeEndOffset < filtered.Length - 1)
            {
                double value = filtered[activeRangeEndOffset] - filtered[activeRangeEndOffset - 1];
                for (int ix = activeRangeEndOffset; ix < filtered.Length; ix++)
                {
                    filtered[ix] -= value;
                }
            }

            return filtered;
        }

        /// <summary>
        /// A high-pass variant over the active range of a copy, using HIGHPASS's difference
        /// equation and coefficients on the original buffer; samples outside the range are shifted
        /// to meet the filtered range. Ranges of three samples or fewer come back unchanged.
        /// </summary>
        public static double[] HighPassFilterEDA(double[] buffer, int activeRangeStartOffset, int activeRangeEndOffset)
        {
            double[] filtered = new double[buffer.Length];
            Array.Copy(buffer, 0, filtered, 0, buffer.Length);
            if ((activeRangeEndOffset - activeRangeStartOffset) <= 3)
            {
                return filtered;
            }

            // The first two outputs in the range are set to 0 and act as the recursion's starting
            // history.
            filtered[activeRangeStartOffset] = filtered[activeRangeStartOffset + 1] = (double)0;

            double[] COEFMIX = new double[3] { (1), (-2), (1) };
            double[] COEFY = new double[4] { (-.9906253072), (1.9905811573), (0), (0) };
            double SCDX0 = 1.004720563;
            int[] COEF = new int[5] { (1), (4), (6), (4), (1) };

            for (int ix = activeRangeStartOffset + 2; ix < activeRangeEndOffset - 3; ix++)
            {
                int c = 0;
                double sum = 0;

                // Spread the data.
                for (int ix2 = ix - 2; ix2 < ix + 2; ix2++)
                {
                    sum += filtered[ix2] * COEF[c++];
                }
                sum /= 16.0F;

                // distort the waveform
                filtered[ix] = sum + (0.5F * ((sum / Math.Abs(sum))));


            }

            // Each output combines the two previous outputs in filtered with three original input
            // samples from buffer, each divided by SCDX0.
            for (int ix = activeRangeStartOffset + 2; ix < activeRangeEndOffset; ix++)
            {
                filtered[ix] = COEFMIX[0] * (buffer[ix - 2] / SCDX0) + COEFMIX[1] * (buffer[ix - 1] / SCDX0) + COEFMIX[2] * (buffer[ix] / SCDX0) + COEFY[0] * filtered[ix - 2] + COEFY[1] * filtered[ix - 1];
            }


            // The samples before the range keep their input values, shifted so the one just before
            // the range equals the range's first output, which is 0.
            if (activeRangeStartOffset > 0)
            {
                double value = filtered[activeRangeStartOffset - 1] - filtered[activeRangeStartOffset];
                for (int ix = 0; ix < activeRangeStartOffset; ix++)
                {
                    filtered[ix] -= value;
                }
            }
            // The samples from the range's end onward are input values shifted so the first of
            // them equals the range's last output.
            if (activeRangeEndOffset < filtered.Length - 1)
            {
                double value = filtered[activeRangeEndOffset] - filtered[activeRangeEndOffset - 1];
                for (int ix = activeRangeEndOffset; ix < filtered.Length; ix++)
                {
                    filtered[ix] -= value;
                }
            }
            return filtered;
        }
        #endregion
    }
}
