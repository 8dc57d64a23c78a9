namespace IMAPI2.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Defines the available current media writing tasks.
    /// </summary>
    public enum BURN_MEDIA_TASK
    {
        /// <summary>
        /// Specifies that the update notifications are for file system writing.
        /// </summary>
        BURN_MEDIA_TASK_FILE_SYSTEM,
        /// <summary>
        /// Specifies that the update notifications are for media writing.
        /// </summary>
        BURN_MEDIA_TASK_WRITING
    }

    /// <summary>
    /// Defines the interface signature for the events that relate to
    /// write prgress and completion for an MsftDiscFormat2Data object.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable)]
    [Guid("2735413C-7F64-5B0F-8F00-5D77AFBE261E")]
    public interface DDiscFormat2DataEvents
    {

        /// <summary>
        /// Method that receives finished progress event notifications.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="progress">A reference to an IDispatch for the sender.</param>
        [DispId(512)]
        void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress);
    }

    /// <summary>
    /// Defines the interface signature for the events that relate to
    /// write prgress and completion for an MsftDiscFormat2Erase object.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable), Guid("2735413A-7F64-5B0F-8F00-5D77AFBE261E")]
    public interface DDiscFormat2EraseEvents
    {
        /// <summary>
        /// Method that receives finished progress event notifications.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="elapsedSeconds">Amount of elapsed time in sec.</param>
        /// <param name="estimatedTotalSeconds">Totalestimated time in sec .</param>
        [DispId(512)]
        void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In] int elapsedSeconds, [In] int estimatedTotalSeconds);
    }

    /// <summary>
    /// Defines the interface signature for the events that relate to
    /// write prgress and completion for an MsftDiscFormat2RawCD object.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable)]
    [Guid("27354142-7F64-5B0F-8F00-5D77AFBE261E")]
    public interface DDiscFormat2RawCDEvents
    {

        /// <summary>
        /// Method that receives finished progress event notifications.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="progress">A reference to an IDispatch for the sender.</param>
        [DispId(512)]
        void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress);
    }

    /// <summary>
    /// Defines the interface signature for the events that relate to
    /// write prgress and completion for an MsftDiscFormat2TrackAtOnce object.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable)]
    [Guid("2735413F-7F64-5B0F-8F00-5D77AFBE261E")]
    public interface DDiscFormat2TrackAtOnceEvents
    {

        /// <summary>
        /// Method that receives finished progress event notifications.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="progress">A reference to an IDispatch for the sender.</param>
        [DispId(512)]
        void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress);
    }

    /// <summary>
    /// Defines the interface signature for the events that relate to
    /// device notification for a MsftDiscMaster2 object.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable)]
    [Guid("27354131-7F64-5B0F-8F00-5D77AFBE261E")]
    public interface DDiscMaster2Events
    {
        /// <summary>
        /// The method that receives device added notification events.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="uniqueId">Unique ID of the device that was added.</param>
        [DispId(0x100)]
        void NotifyDeviceAdded([In, MarshalAs(UnmanagedType.IDispatch)] object sender, string uniqueId);

        /// <summary>
        /// The method that receives device removed notification events.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="uniqueId">Unique ID of the device that was removed.</param>
        [DispId(0x101)]
        void NotifyDeviceRemoved([In, MarshalAs(UnmanagedType.IDispatch)] object sender, string uniqueId);
    }

    /// <summary>
    /// Defines the interface signature for the events that relate to
    /// file system image creation progress for a MsftFileSystemImage object.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FDispatchable)]
    [Guid("2C941FDF-975B-59BE-A960-9A2A262853A5")]
    public interface DFileSystemImageEvents
    {

        /// <summary>
        /// Method that receives finished progress event notifications.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="currentFile">The path to the file currently working on.</param>
        /// <param name="copiedSectors">The number of sectors already copied.</param>
        /// <param name="totalSectors">The total number of source sectors to be copied.</param>
        [DispId(0x100)]
        void Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, string currentFile, [In] int copiedSectors, [In] int totalSectors);
    }
}
