namespace CPSCore.CPS
{
    /// <summary>
    /// This enum indicates the type of data change that occurred to a channel.
    /// </summary>
    /// <remarks>
    /// CPSCore uses events to inform a user interface component (or any other software component that is interested) 
    /// that data has changed an what type of change it is.
    /// In most cases, you should update the display of the data.  In some cases, though, such as the Analysis Window, 
    /// you only need to calculate statistics if the data or edits have changed.
    /// In other cases, you may need to do nothing at all - this enum gives you the information you need to update the components you need 
    /// in your program.
    /// </remarks>
    public enum ChannelDataChangeType
    {
        /// <summary>
        /// The raw data has changed.  
        /// </summary>
        DataChanged,
        /// <summary>
        /// The detrend level has changed.
        /// </summary>
        DetrendChanged,
        /// <summary>
        /// The edit tags have changed.
        /// </summary>
        EditsChanged,
        /// <summary>
        /// The highpass filter has be applied, turned off, or the level changed.
        /// </summary>
        FilterChanged,
        /// <summary>
        /// The active time region changed.
        /// </summary>
        /// <remarks>
        /// This event is triggered when the active time region for working with the data has been set.  
        /// </remarks>
        ActiveTimeRegionChanged,
        /// <summary>
        /// More than one data parameter (Data, displayed data, edits, filter, or active time region) has changed.
        /// </summary>
        MultipleChanges
    }
}
