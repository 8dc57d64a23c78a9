/*
 * Runs a high-pass filter over the output of another filter, either across all samples or only
 * within the sample range derived from the active time region. The base constructor copies the
 * input and calls ApplyFilter once, and FilterOnlyActiveFormattingRegion picks between the two
 * ranges.
 */
using System;

using Prinonia.Core;

using CPSCore;

namespace CPSCore.CPS
{

    /// <summary>
    /// A filter for cleaning CPS data by applying high-pass frequency filter.
    /// </summary>
    public class HighPassFilter : DataFilter
    {
        /// <summary>
        /// Initializes a new instance of the HighPassFilter object.
        /// </summary>
        /// <param name="data">Data to filter.</param>
        public HighPassFilter(DataFilter data) : base(data, data) {
            // The base constructor has already called ApplyFilter by the time this line runs, so
            // that first pass sees the property's default, which is also false.
            this.FilterOnlyActiveFormattingRegion = false;
        }

        public bool FilterOnlyActiveFormattingRegion { get; set; }

        /// <summary>
        /// Applies filter to the data.
        /// </summary>
        protected override void ApplyFilter()
        {
            if (FilterOnlyActiveFormattingRegion)
            {
                int start = 0;
                if (!ActiveTimeRegion.Start.IsUnspecified)
                {
                    if (ActiveTimeRegion.Start.RelativeTo == TimeOffsetKind.End)
                    {
                        // Measured back from the end: at 50 Hz with 500 samples, 4 s gives 500 -
                        // 200 = 300; offsets longer than the data clamp to 0.
                        start = Math.Max(Math.Min(FilteredData.Length - (int)(Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), FilteredData.Length), 0);
                    }
                    else
                    {
                        start = Math.Min(Math.Max((int)(Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), 0), FilteredData.Length);
                    }
                }

                int end = 0;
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
                    // An unspecified end extends the range to the last sample.
                    end = FilteredData.Length;
                }

                FilteredData = CPSUtil.HighPassFilter(FilteredData, start, end);
            }
            else
            {
                FilteredData = CPSUtil.HighPassFilter(FilteredData, 0, FilteredData.Length);
            }
        }

    }
}
