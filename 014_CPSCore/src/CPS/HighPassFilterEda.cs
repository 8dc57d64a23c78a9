/*
 * Runs the EDA variant of the high-pass filter over another filter's output, either on all samples
 * or, depending on FilterOnlyActiveFormattingRegion, only on those the active time region covers.
 * The base constructor copies the input and calls ApplyFilter once, and the region's start and end
 * offsets are turned into sample indices before the call.
 */
using System;

using Prinonia.Core;

using CPSCore;

namespace CPSCore.CPS
{
    /// <summary>
    /// A filter for CPS EDA data by applying high-pass frequency filter.
    /// </summary>
    public class HighPassFilterEDA : DataFilter
    {
        /// <summary>
        /// Initializes a new instance of the HighPassFilterEDA object.
        /// </summary>
        /// <param name="data">Data to filter.</param>
        public HighPassFilterEDA(DataFilter data) : base(data, data)
        {
            this.FilterOnlyActiveFormattingRegion = true;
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
                        start = Math.Max(Math.Min(FilteredData.Length - (int)(Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), FilteredData.Length), 0);
                    }
                    else
                    {
                        // Offsets from the beginning become Frequency times the absolute seconds,
                        // clamped to 0..Length; at 200 Hz, 1.5 s gives index 300.
                        start = Math.Min(Math.Max((int)(Frequency * Math.Abs(ActiveTimeRegion.Start.Offset.TotalSeconds)), 0), FilteredData.Length);
                    }
                }

                // If the end is unspecified the range runs to the last sample; otherwise its index
                // is worked out the same way as the start.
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
                    end = FilteredData.Length;
                }
                FilteredData = CPSUtil.HighPassFilterEDA(FilteredData, start, end);
            }
            else
            {
                FilteredData = CPSUtil.HighPassFilterEDA(FilteredData, 0, FilteredData.Length);
            }

        }

    }
}
