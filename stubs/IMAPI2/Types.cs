// Stand-in for the IMAPI2 (disc master/recorder/data format) and IMAPI2FS (file system image)
// COM interop declarations called by CPSProUI.BurnCDDialog and its event providers. The disc
// burner is a device: this stand-in offers one recorder whose "disc" is an image file, and the
// file system image it builds is a zip of the tree (not ISO9660/Joliet). Only called members.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2.Interop
{
    [Flags]
    public enum FsiFileSystems { FsiFileSystemNone = 0, FsiFileSystemISO9660 = 1, FsiFileSystemJoliet = 2, FsiFileSystemUDF = 4 }

    /// <summary>
    /// Only four of the media types IMAPI2 defines are declared here, each with the number IMAPI2
    /// gives it, so any other reported value, such as 1, casts to no named member.
    /// </summary>
    public enum IMAPI_MEDIA_PHYSICAL_TYPE { IMAPI_MEDIA_TYPE_UNKNOWN = 0, IMAPI_MEDIA_TYPE_CDR = 2, IMAPI_MEDIA_TYPE_CDRW = 3, IMAPI_MEDIA_TYPE_DVDPLUSR = 6 }

    public enum IMAPI_FORMAT2_DATA_WRITE_ACTION
    {
        IMAPI_FORMAT2_DATA_WRITE_ACTION_VALIDATING_MEDIA,
        IMAPI_FORMAT2_DATA_WRITE_ACTION_FORMATTING_MEDIA,
        IMAPI_FORMAT2_DATA_WRITE_ACTION_INITIALIZING_HARDWARE,
        IMAPI_FORMAT2_DATA_WRITE_ACTION_CALIBRATING_POWER,
        IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA,
        IMAPI_FORMAT2_DATA_WRITE_ACTION_FINALIZATION,
        IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED,
        IMAPI_FORMAT2_DATA_WRITE_ACTION_VERIFYING
    }

    public enum IMAPI_BURN_VERIFICATION_LEVEL { IMAPI_BURN_VERIFICATION_NONE, IMAPI_BURN_VERIFICATION_QUICK, IMAPI_BURN_VERIFICATION_FULL }

    public delegate void DFileSystemImage_EventHandler(object sender, string currentFile, int copiedSectors, int totalSectors);
    public delegate void DFileSystemImageImport_EventHandler(object sender, string currentItem, int importedDirectoryItems, int totalDirectoryItems);
    public delegate void DWriteEngine2_EventHandler(object sender, object progress);
    public delegate void DiscFormat2Data_EventHandler(object sender, object progress);

    public interface DFileSystemImage_Event { event DFileSystemImage_EventHandler Update; }
    public interface DFileSystemImageImport_Event { event DFileSystemImageImport_EventHandler UpdateImport; }
    public interface DWriteEngine2_Event { event DWriteEngine2_EventHandler Update; }
    public interface DFileSystemImageImportEvents { }
    public interface DWriteEngine2Events { }

    /// <summary>Connection-point sinks: each holds one handler and its advise cookie.</summary>
    public sealed class DFileSystemImage_SinkHelper
    {
        public int Cookie;
        public DFileSystemImage_EventHandler UpdateDelegate;
        public DFileSystemImage_SinkHelper(DFileSystemImage_EventHandler handler) { UpdateDelegate = handler; }
        public void Update(object sender, string currentFile, int copiedSectors, int totalSectors) => UpdateDelegate?.Invoke(sender, currentFile, copiedSectors, totalSectors);
    }

    public sealed class DFileSystemImageImport_SinkHelper
    {
        public int Cookie;
        public DFileSystemImageImport_EventHandler UpdateDelegate;
        public DFileSystemImageImport_SinkHelper(DFileSystemImageImport_EventHandler handler) { UpdateDelegate = handler; }
        public void UpdateImport(object sender, string currentItem, int imported, int total) => UpdateDelegate?.Invoke(sender, currentItem, imported, total);
    }

    public sealed class DWriteEngine2_SinkHelper
    {
        public int Cookie;
        public DWriteEngine2_EventHandler UpdateDelegate;
        public DWriteEngine2_SinkHelper(DWriteEngine2_EventHandler handler) { UpdateDelegate = handler; }
        public void Update(object sender, object progress) => UpdateDelegate?.Invoke(sender, progress);
    }

    public interface IDiscRecorder2
    {
        string ActiveDiscRecorder { get; }
        string ProductId { get; }
        void InitializeDiscRecorder(string recorderUniqueId);
        void EjectMedia();
    }

    public interface IDiscFormat2Data
    {
        IDiscRecorder2 Recorder { get; set; }
        string ClientName { get; set; }
        bool ForceMediaToBeClosed { get; set; }
        bool MediaHeuristicallyBlank { get; }
        IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType { get; }
        object[] MultisessionInterfaces { get; }
        bool IsRecorderSupported(IDiscRecorder2 recorder);
        bool IsCurrentMediaSupported(IDiscRecorder2 recorder);
        void Write(IStream data);
        void CancelWrite();
        event DiscFormat2Data_EventHandler Update;
    }

    public interface IDiscFormat2DataEventArgs
    {
        int ElapsedTime { get; }
        int RemainingTime { get; }
        int TotalTime { get; }
        IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction { get; }
        int StartLba { get; }
        int SectorCount { get; }
        int LastReadLba { get; }
        int LastWrittenLba { get; }
        int TotalSystemBuffer { get; }
        int UsedSystemBuffer { get; }
        int FreeSystemBuffer { get; }
    }

    public interface IFsiDirectoryItem
    {
        string FullPath { get; }
        void AddDirectory(string path);
        void AddFile(string path, IStream fileData);
    }

    public interface IFileSystemImageResult
    {
        IStream ImageStream { get; }
        int TotalBlocks { get; }
    }
}
