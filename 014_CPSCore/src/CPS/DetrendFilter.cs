/*
 * Removes the mean from the samples of another filter's output, within the sample range that the
 * active time region marks. The base constructor copies the input and calls ApplyFilter once, so
 * the range is worked out and the detrend applied as soon as the filter is built; the input filter
 * is also kept as LinkedFilter.
 */
using System;

using Prinonia.Core;

namespace CPSCore.CPS
{
    /// <summary>
    /// A filter for CPS data by subtracting the mean from the data.
    /// </summary>
    public class DetrendFilter : DataFilter
    {
        /// <summary>
        /// Initializes a new instance of the DetrendFilter object.
        /// </summary>
        /// <param name="data">Data to filter.</param>
        public DetrendFilter(DataFilter data) : base(data, data) { }


        /// <summary>
        /// Applies filter to the data.
        /// </summary>
        protected override void ApplyFilter()
        {
            // Offsets in seconds become sample indices via Frequency and are clamped to 0..Length,
            // with the sign dropped. At 100 Hz with 1000 samples, a start 2 s from the beginning
            // gives 200.
            int start = 0;
            if (!ActiveTimeRegion.Start.IsUnspecified)
            {
                if (ActiveTimeRegion.Start.RelativeTo == TimeOffsetKind.End)
                {
                    start = Math.Max(Math.Min(FilteredData.Length - (int)(Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), FilteredData.Length), 0);
                }
                else
                {
                    start = Math.Min(Math.Max((int)(Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), 0), FilteredData.Length);
                }
            }

            int end = 0;
            // An end 3 s before the end at 100 Hz gives 1000 - 300 = 700; an unspecified end
            // covers the whole array.
            if (!ActiveTimeRegion.End.IsUnspecified)
            {
                if (ActiveTimeRegion.End.RelativeTo == TimeOffsetKind.End)
                {
                    end = Math.Max(Math.Min(FilteredData.Length - (int)(Frequency * Math.Abs(ActiveTimeRegion.End.Offset.TotalSeconds)), FilteredData.Length), 0);
                }
                else
                {
                    end = Math.Min(Math.Max((int)(Frequency * Math.Abs(ActiveTimeRegion.End.Offset.TotalSeconds)), 0), FilteredData.Length);
                }
            }
            else
            {
                end = FilteredData.Length;
            }

            FilteredData = CPSUtil.Detrend(FilteredData, start, end);
        }
    }
}
