/*
 * Measures a user-selected time window of one recorded channel: it loads the chart in a native
 * analysis library, runs that library's measurement routine and copies the returned label and
 * values into a UserMeasurement. UserMeasurementBuilder gathers chart and channel details and
 * creates measurements from start and end times. The constructor holds a type-wide lock around the
 * native calls and records errors instead of throwing. For chart version 6.0 or later, it replaces
 * the native level and peak amplitude with values computed from the managed samples.
 * GetPeakAmplitude finds alternating turning points to derive an amplitude and a rate, and a hash
 * is computed once and cached for GetHashCode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using CPSCore.CPS;
using Prinonia.FortranInterop;

namespace Prinonia.Polygraph.Analysis
{
    public class UserMeasurement
    {
        /// <summary>
        /// Native entry points: rdchrt loads a chart, dspusermeasure measures a sample range of one
        /// of its channels, and the two getters read the resulting strings and numbers.
        /// </summary>
        [DllImport("cpsanalysis.dll", EntryPoint = "dspusermeasure", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern void dspusermeasure(ref Int32 channel, ref Single indexStart, ref Single indexEnd);

        [DllImport("cpsanalysis.dll", EntryPoint = "Dsp_GetDCUSERMEAS", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern void Dsp_GetDCUSERMEAS([Out, MarshalAs(UnmanagedType.LPArray)]byte[,] value);
        [DllImport("cpsanalysis.dll", EntryPoint = "Dsp_GetDRUSERMEAS", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        static extern void Dsp_GetDRUSERMEAS([Out, MarshalAs(UnmanagedType.LPArray)]Single[] value);

        [DllImport("cpsanalysis.dll", EntryPoint = "rdchrt", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        static extern void rdchrt([In()]byte[] filnam, [In(), Out()]ref Int32 ierr);
        /// <summary>
        /// Links the item to its owning collection, or unlinks it when collection is null. Linking
        /// an item that already has a collection throws, even for the same collection, so an item
        /// belongs to at most one collection at a time.
        /// </summary>
        internal void SetCollection(UserMeasurementsCollection collection)
        {
            if (m_collection != null && collection != null)
                throw new System.InvalidOperationException("Attempted to add the same user measurement item to two different collections!");
            m_collection = collection;
        }

        UserMeasurementsCollection m_collection;

        internal UserMeasurement()
        {
        }
        /// <summary>
        /// Failures never escape as exceptions; they end with HasError set and a message kept for
        /// GetError. Unsupported channels and chart read errors return early, which leaves the
        /// measured values unset and the cached hash at zero.
        /// </summary>
        internal UserMeasurement(String chartId, Int32 chartIndex, Decimal chartVersion, SignalDescriptor channelDescriptor, ChannelData channelData, Double channelFrequency, Double startTimestamp, Double endTimestamp, Double magnitude, Double verticalstart)
        {
            try
            {   //Necessary because interop DLLs are thread-static.
                lock (typeof(UserMeasurement))
                {
                    this.ChartId = chartId;
                    this.ChannelDescriptor = channelDescriptor;
                    // Converts times in seconds to sample indexes, so 2.5 s at 30 Hz gives 75. The
                    // start is clamped to 0, the end is clamped to the last sample, and both casts
                    // truncate.
                    Int32 startIndex = (Int32)Math.Max(startTimestamp * channelFrequency, 0);
                    Int32 endIndex = (Int32)Math.Min(endTimestamp * channelFrequency, channelData.Count - 1);

                    if (this.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Movement)
                    {
                        //No support yet!
                        this.HasError = true;
                        _error = "Unavailable (Channel Not Supported)";
                        return;
                    }

                    if (this.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Temperature && this.ChannelDescriptor.Area != SignalDescriptor.DescriptorArea.None)
                    {
                        //NO supported for unique version now.
                        this.HasError = true;
                        _error = "Unavailable (Channel Not Supported)";
                        return;
                    }

                    // Builds the file name in a 256-byte buffer padded with spaces rather than
                    // null-terminated. For example, chartIndex 3 gives chart.C03 followed by
                    // spaces.
                    var cstr = new Byte[256]; for (Int32 i = 0; i < 256; i++) cstr[i] = 0x20;
                    var cstrSource = System.Text.Encoding.UTF8.GetBytes(String.Format("chart.C{0:00}", chartIndex));
                    Array.Copy(cstrSource, cstr, cstrSource.Length);
                    Int32 iresult = 0;
                    // The chart must be read before dspusermeasure, which measures the chart
                    // loaded by this call; a nonzero error code stops the measurement.
                    rdchrt(cstr, ref iresult);
                    if (iresult != 0)
                    {
                        this.HasError = true;
                        _error = "Unavailable (Chart Read Error " + iresult + ")";
                        return;
                    }

                    // The native routine takes the sample indexes as single-precision values and
                    // the legacy channel number, all by reference.
                    var reqChanIdx = (Single)startIndex;
                    var reqChanIdxEnd = (Single)endIndex;
                    var chan = channelDescriptor.ToLegacyIndex();
                    dspusermeasure(ref chan, ref reqChanIdx, ref reqChanIdxEnd);

                    // These reads stay inside the same lock, so no other measurement's native
                    // calls can run between dspusermeasure and them. The third string becomes the
                    // question label, and entries 3 to 7 of the eight numbers fill the measured
                    // values.
                    String[] q = F90Util.getStrings(Dsp_GetDCUSERMEAS, 12 /* hardcoded in Fortran */, 3 /* hardcoded in Fortran */);
                    Single[] z = F90Util.getFloats(Dsp_GetDRUSERMEAS, 8);

                    this.QuestionLabel = q[2];
                    this.Start = startTimestamp;
                    this.Stop = endTimestamp;
                    this.Duration = endTimestamp - startTimestamp;
                    this.PeakAmplitude = z[3];
                    this.Length = z[4];
                    this.Level = z[5];
                    this.Rate = z[6];
                    this.Area = z[7];
                    this.Magnitude = magnitude;
                    this.VerticalStart = verticalstart;

                    // From chart version 6.0 on, Level and PeakAmplitude are recomputed from the
                    // managed samples and replace the native values.
                    if (chartVersion >= (Decimal)6.0)
                    {
                        Double ttotal = 0.0;
                        Double tmin = channelData[0];
                        Double tmax = tmin;
                        Int32 i = 0;
                        i = startIndex;
                        // Averages the samples from startIndex up to, but not including, endIndex;
                        // for indexes 75 to 90 that is 15 samples. tmin is used below for the
                        // resistance offset.
                        for (; i < endIndex && i < channelData.Count; i++)
                        {
                            Double data = channelData[i];
                            ttotal += data;
                            if (tmin > data) tmin = data;
                            if (tmax < data) tmax = data;
                        }
                        ttotal /= i - startIndex;
                        this.Level = ttotal;
                        Double offset = 0;
                        // For electrodermal resistance, the level is negated and the offset passed
                        // on lifts the samples so that tmin becomes 1. For example, tmin = -4.0
                        // gives an offset of 5.0.
                        if (this.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal && this.ChannelDescriptor.Method == SignalDescriptor.DescriptorMethod.Resistance)
                        {
                            this.Level *= -1.0;
                            offset = tmin * -1.0 + 1.0;
                        }
                        // Channels of type None have their mean scaled down by 100.
                        if (this.ChannelDescriptor.Type == SignalDescriptor.DescriptorType.None)
                            this.Level /= 100.0;
                        Double pks;
                        // The rate output is discarded; only the amplitude replaces the native
                        // value.
                        PeakAmplitude = GetPeakAmplitude(channelData, startIndex, endIndex, out pks, offset);
                    }
                    this.CaptureTime = DateTime.Now;
                }
                
                // Runs outside the lock because it uses only managed values. An exception thrown
                // here is still caught below.
                ComputeHash(startTimestamp, endTimestamp);
            }
            catch (Exception e)
            {
                _error = e.Message;
                HasError = true;
            }
        }

        /// <summary>
        /// Scans the window once. While peakState is true, it records into lIndexes the sample just
        /// before a fall; otherwise it records into hIndexes the sample just before a rise, and
        /// each record flips the state. It returns the largest value of an lIndexes sample minus
        /// the smallest hIndexes sample up to the same list position, and returns through
        /// peaksPerMinute the lIndexes count per minute. A window under 3 samples, or either list
        /// left empty, gives 0 for both.
        /// </summary>
        public static Double GetPeakAmplitude(ChannelData data, Int32 startIndex, Int32 endIndex, out Double peaksPerMinute, Double pkAmpOffset)
        {
            List<Int32> lIndexes = new List<Int32>();
            List<Int32> hIndexes = new List<Int32>();
            peaksPerMinute = 0.0;

            if (endIndex - startIndex < 3) return 0.0;
            // Foreach peak must be at least 1/3 second apart
            Int32 PsPTimeLock = (Int32)(data.Frequency / 3);
            Int32 lastState = startIndex;

            // Starts with peakState true when the first two samples do not fall, and in that case
            // records startIndex as the first hIndexes entry.
            Boolean peakState = (data[startIndex] + pkAmpOffset <= data[startIndex + 1] + pkAmpOffset);
            if (peakState) hIndexes.Add(startIndex);

            //Begin at startIdx+2 because of peakState initialization above
            for (Int32 index_V = startIndex + 2; index_V < endIndex; index_V++)
            {
                Double current = data[index_V] + pkAmpOffset;
                Double prev = data[index_V - 1] + pkAmpOffset;

                if (peakState)
                {
                    // Look for a low
                    if (current < prev && index_V - lastState > PsPTimeLock && data[Math.Min(index_V + PsPTimeLock, data.Count - 1)] + pkAmpOffset < prev)
                    {
                        // Reached when the signal falls now, more than PsPTimeLock samples have
                        // passed since the last turn, and the sample PsPTimeLock ahead (clamped to
                        // the last sample) is still below prev. The recorded point is the sample
                        // before the fall.
                        lIndexes.Add(index_V - 1);
                        peakState = false;
                        lastState = index_V - 1;
                    }
                }
                else
                {
                    // Look for a high
                    if (current > prev && index_V - lastState > PsPTimeLock && data[Math.Min(index_V + PsPTimeLock, data.Count - 1)] + pkAmpOffset > prev)
                    {
                        // Mirrors the branch above for a rise, again recording the sample before
                        // it and restarting the spacing count.
                        hIndexes.Add(index_V - 1);
                        peakState = true;
                        lastState = index_V - 1;
                    }
                }
            }

            if (lIndexes.Count == 0 || hIndexes.Count == 0)
            {
                peaksPerMinute = 0.0;
                return 0.0;
            }

            var numMinIdx = lIndexes.Count;
            Int32 minIdx = 0;
            Double pkAmp = 0.0;
            // minIdx keeps the position of the smallest hIndexes value among the first i+1
            // entries, so each lIndexes value is measured against the lowest hIndexes value at the
            // same or an earlier position.
            for (Int32 i = 0; i < lIndexes.Count; i++)
            {
                Double localMin = data[hIndexes[minIdx]];
                if (data[hIndexes[i]] < localMin)
                {
                    minIdx = i;
                    localMin = data[hIndexes[minIdx]];
                }

                Double localVal = data[lIndexes[i]] - localMin;

                if (localVal > pkAmp)
                    pkAmp = localVal;
            }

            // Counts lIndexes entries per minute. For example, 5 entries over 1280 samples at 128
            // Hz, which is 10 s, give 5 * 60 / 10 = 30.
            peaksPerMinute = (numMinIdx * 60) / ((endIndex - startIndex) / data.Frequency);

            return pkAmp;
        }

        public String ChartId { get; internal set; }
        public SignalDescriptor ChannelDescriptor { get; internal set; }
        public String QuestionLabel { get; internal set; }
        public Double Start { get; internal set; }
        public Double Stop { get; internal set; }
        public Double Duration { get; internal set; }
        public Double Magnitude { get; internal set; }
        public Double VerticalStart { get; internal set; }

        public Double PeakAmplitude { get; internal set; }
        public Double Length { get; internal set; }
        public Double Level { get; internal set; }
        public Double Rate { get; internal set; }
        public Double Area { get; internal set; }
        public DateTime CaptureTime { get; internal set; }

        /// <summary>
        /// Set by the constructor on any failure. GetError returns an empty string rather than null
        /// when no message was kept.
        /// </summary>
        public Boolean HasError { get; private set; }
        private String _error;
        public String GetError()
        {
            return String.IsNullOrEmpty(_error) ? "" : _error;
        }

        private Int32 _cachedHashCode;

        /// <summary>
        /// Folds together the chart id, channel, start and end times to hundredths, magnitude and
        /// vertical start to thousandths (each only when not NaN) and the question label. Each step
        /// shifts left by 5 and XORs with 31 plus the next part. It runs once at the end of a
        /// successful constructor, so later property changes do not alter GetHashCode.
        /// </summary>
        internal void ComputeHash(Double startTimestamp, Double endTimestamp)
        {
            var a = this.ChartId.GetHashCode();
            var b = this.ChannelDescriptor.GetHashCode();
            Int32 hash = (a << 5) ^ (31 + b);
            hash = ((hash << 5) ^ (31 + ((Int32)(startTimestamp * 100.0)))) << 5 ^ (31 + ((Int32)(endTimestamp * 100.0)));
            if (!Double.IsNaN(this.Magnitude)) 
                hash = (hash << 5) ^ (31 + ((Int32)(this.Magnitude * 1000)));
            if (!Double.IsNaN(this.VerticalStart))
                hash = (hash << 5) ^ (31 + ((Int32)(this.VerticalStart * 1000)));
            hash = (hash << 5) ^ (31 + this.QuestionLabel.GetHashCode());
            _cachedHashCode = hash;
        }

        public override Int32 GetHashCode()
        {
            return _cachedHashCode;
        }

        /// <summary>
        /// Equality stays by reference, so Contains and Remove in a collection match only the same
        /// instance, even when two measurements share a hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
    }

    /// <summary>
    /// Collects chart and channel details once, so several measurements of the same channel can be
    /// made over different windows. The setters return the builder for chaining.
    /// </summary>
    public class UserMeasurementBuilder
    {
        public UserMeasurementBuilder()
        {
        }

        public String ChartId { get; private set; }
        public Int32 ChartIndex { get; private set; }
        public Decimal ChartVersion { get; private set; }

        public UserMeasurementBuilder SetChartInfo(String chartId, Int32 chartIndex, Decimal chartVersion)
        {
            this.ChartId = chartId;
            this.ChartIndex = chartIndex;
            this.ChartVersion = chartVersion;
            return this;
        }

        public SignalDescriptor ChannelDescriptor { get; private set; }
        public ChannelData ChannelData { get; private set; }
        public Double ChannelSampleRate { get; private set; }

        public UserMeasurementBuilder SetChannelInfo(SignalDescriptor channelDescriptor, ChannelData channelData, Double channelSampleRate)
        {
            this.ChannelDescriptor = channelDescriptor;
            this.ChannelData = channelData;
            this.ChannelSampleRate = channelSampleRate;
            return this;
        }

        /// <summary>
        /// Requires SetChartInfo with a non-blank chart id and SetChannelInfo with a non-null
        /// descriptor first, and throws otherwise. Failures during the measurement itself appear
        /// through HasError on the result instead of being thrown.
        /// </summary>
        public UserMeasurement CreateMeasurement(Double startTimestamp, Double endTimestamp, Double magnitude, Double verticalstart)
        {
            if (String.IsNullOrWhiteSpace(ChartId))
                throw new System.InvalidOperationException("Cannot create a user measurement without chart information.");
            if (ChannelDescriptor == null)
                throw new System.InvalidOperationException("Cannot create a user measurement without channel information.");
            else
                return new UserMeasurement(this.ChartId, this.ChartIndex, this.ChartVersion, this.ChannelDescriptor, this.ChannelData, this.ChannelSampleRate, startTimestamp, endTimestamp, magnitude, verticalstart);
        }
    }
}
