using System;

namespace CPSCore.CPS
{
    /// <summary>
    /// Flags representing the currently selected data filter.
    /// </summary>
    /// <remarks>
    /// This enum is used internally to set the title on the Data Plot chart.
    /// </remarks>
    [Flags]
    public enum DataFilterType
    {
        /// <summary>
        /// No filter is selected.
        /// </summary>
        None = 0,
        /// <summary>
        /// A detrend method is selected.
        /// </summary>
        Detrend = 1,
        /// <summary>
        /// The <see cref="CPSCore.Utility.Detrend.Highpass"/> method is selected.
        /// </summary>
        Highpass = 2,
        /// <summary>
        /// Edits have been made.
        /// </summary>
        Edits = 4
    }
}
