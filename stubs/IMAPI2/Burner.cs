// Stand-in for the IMAPI2 coclasses MsftDiscMaster2, MsftDiscRecorder2, MsftDiscFormat2Data and
// MsftFileSystemImage. One recorder is offered; its blank "disc" is an image file written into
// %TEMP%/imapi2-disc (or the folder named by IMAPI2_DISC_DIR). The file system image is a zip
// archive of the tree that was added, handed over as an IStream like the real result image.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace IMAPI2.Interop
{
    /// <summary>
    /// Imitates IMAPI2 disc burning with one image-file recorder. MsftFileSystemImage zips the
    /// added directories and files into a temporary file that deletes itself on close.
    /// MsftDiscFormat2Data copies that stream in 64 KiB chunks into a new timestamped .img file
    /// under DiscDirectory, raising Update events as it goes. InitializeDiscRecorder accepts only
    /// the one id that MsftDiscMaster2 enumerates.
    /// </summary>
    public class MsftDiscMaster2 : IEnumerable
    {
        public const string ImageRecorderId = "IMAGE-FILE-RECORDER";
        public bool IsSupportedEnvironment => true;
        /// <summary>
        /// Yields one fixed id, where the real MsftDiscMaster2 enumerates the unique ids of the
        /// recorders on the system.
        /// </summary>
        public IEnumerator GetEnumerator() { yield return ImageRecorderId; }
    }

    public class MsftDiscRecorder2 : IDiscRecorder2
    {
        public string ActiveDiscRecorder { get; private set; }
        public string ProductId => "Image File Recorder";

        public static string DiscDirectory =>
            Environment.GetEnvironmentVariable("IMAPI2_DISC_DIR") ?? Path.Combine(Path.GetTempPath(), "imapi2-disc");

        public void InitializeDiscRecorder(string recorderUniqueId)
        {
            if (recorderUniqueId != MsftDiscMaster2.ImageRecorderId)
                throw new COMException("Unknown recorder " + recorderUniqueId);
            ActiveDiscRecorder = recorderUniqueId;
            Directory.CreateDirectory(DiscDirectory);
        }

        /// <summary>Ejecting finishes the disc: the next write goes to a new image file.</summary>
        public void EjectMedia() { }
    }

    public class MsftDiscFormat2Data : IDiscFormat2Data
    {
        private volatile bool _cancel;
        public IDiscRecorder2 Recorder { get; set; }
        public string ClientName { get; set; }
        public bool ForceMediaToBeClosed { get; set; }
        /// <summary>
        /// Fixed values: the media always reads as a blank CD-R, where the real class reports the
        /// media actually in the drive.
        /// </summary>
        public bool MediaHeuristicallyBlank => true;
        public IMAPI_MEDIA_PHYSICAL_TYPE CurrentPhysicalMediaType => IMAPI_MEDIA_PHYSICAL_TYPE.IMAPI_MEDIA_TYPE_CDR;
        public object[] MultisessionInterfaces => null;
        public event DiscFormat2Data_EventHandler Update;

        public bool IsRecorderSupported(IDiscRecorder2 recorder) => recorder?.ActiveDiscRecorder == MsftDiscMaster2.ImageRecorderId;
        public bool IsCurrentMediaSupported(IDiscRecorder2 recorder) => IsRecorderSupported(recorder);
        public void CancelWrite() { _cancel = true; }

        /// <summary>Copies the image stream, sector by sector, into a new image file and reports progress.</summary>
        public string Write(IStream data) => WriteImage(data);

        void IDiscFormat2Data.Write(IStream data) => WriteImage(data);

        private string WriteImage(IStream data)
        {
            if (Recorder == null)
                throw new InvalidOperationException("No recorder set");
            _cancel = false;
            data.Stat(out STATSTG stat, 1);
            int sectors = (int)((stat.cbSize + 2047) / 2048);
            var path = Path.Combine(MsftDiscRecorder2.DiscDirectory, $"disc-{DateTime.Now:yyyyMMdd-HHmmss-fff}.img");
            var buffer = new byte[2048 * 32];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            var started = DateTime.Now;
            try
            {
                using (var output = File.Create(path))
                {
                    Raise(IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_INITIALIZING_HARDWARE, sectors, 0, started);
                    while (true)
                    {
                        if (_cancel)
                            throw new OperationCanceledException("The write was cancelled.");
                        data.Read(buffer, buffer.Length, read);
                        int n = Marshal.ReadInt32(read);
                        if (n <= 0)
                            break;
                        output.Write(buffer, 0, n);
                        Raise(IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA, sectors, (int)(output.Length / 2048), started);
                    }
                }
                Raise(IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED, sectors, sectors, started);
            }
            catch
            {
                File.Delete(path);
                throw;
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
            return path;
        }

        private void Raise(IMAPI_FORMAT2_DATA_WRITE_ACTION action, int sectors, int written, DateTime started)
        {
            int elapsed = (int)(DateTime.Now - started).TotalSeconds;
            Update?.Invoke(this, new DataEventArgs
            {
                CurrentAction = action, SectorCount = sectors, LastWrittenLba = written, LastReadLba = written,
                ElapsedTime = elapsed, TotalTime = elapsed, TotalSystemBuffer = 2048 * 32, FreeSystemBuffer = 2048 * 32
            });
        }

        private class DataEventArgs : IDiscFormat2DataEventArgs
        {
            public int ElapsedTime { get; set; }
            public int RemainingTime { get; set; }
            public int TotalTime { get; set; }
            public IMAPI_FORMAT2_DATA_WRITE_ACTION CurrentAction { get; set; }
            public int StartLba { get; set; }
            public int SectorCount { get; set; }
            public int LastReadLba { get; set; }
            public int LastWrittenLba { get; set; }
            public int TotalSystemBuffer { get; set; }
            public int UsedSystemBuffer { get; set; }
            public int FreeSystemBuffer { get; set; }
        }
    }

    public class MsftFileSystemImage
    {
        private const long CdrBlocks = 359847; // 700 MB CD-R in 2048-byte blocks
        private readonly Tree _root = new Tree();
        /// <summary>
        /// Not read anywhere here: the result is a zip archive whatever file systems are chosen,
        /// unlike the real class, which builds those file systems.
        /// </summary>
        public FsiFileSystems FileSystemsToCreate { get; set; } = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemJoliet;
        public string VolumeName { get; set; } = "";
        public object[] MultisessionInterfaces { get; set; }
        public long FreeMediaBlocks { get; private set; } = CdrBlocks;
        public IFsiDirectoryItem Root => _root;
        public event DFileSystemImage_EventHandler Update;

        /// <summary>
        /// Only resets the free block count to a 700 MB CD-R, where the real call sets the image
        /// defaults from the recorder's current media.
        /// </summary>
        public void ChooseImageDefaults(IDiscRecorder2 recorder) { FreeMediaBlocks = CdrBlocks; }
        public void ChooseImageDefaultsForMediaType(IMAPI_MEDIA_PHYSICAL_TYPE type) { FreeMediaBlocks = CdrBlocks; }

        /// <summary>The stand-in's discs are always blank, so there is no earlier session to import.</summary>
        public FsiFileSystems ImportFileSystem() => FsiFileSystems.FsiFileSystemNone;

        /// <summary>Writes every added directory and file into the image, raising Update per file.</summary>
        public IFileSystemImageResult CreateResultImage()
        {
            var imageFile = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
            long total = 0;
            foreach (var f in _root.Files.Values)
            {
                f.Stat(out STATSTG s, 1);
                total += (s.cbSize + 2047) / 2048;
            }
            long copied = 0;
            var buffer = new byte[81920];
            IntPtr read = Marshal.AllocHGlobal(sizeof(int));
            try
            {
                using (var zip = new ZipArchive(imageFile, ZipArchiveMode.Create, true))
                {
                    if (!string.IsNullOrEmpty(VolumeName))
                        zip.Comment = VolumeName;
                    foreach (var d in _root.Directories)
                        zip.CreateEntry(d + "/");
                    foreach (var pair in _root.Files)
                    {
                        using (var entry = zip.CreateEntry(pair.Key).Open())
                        {
                            while (true)
                            {
                                pair.Value.Read(buffer, buffer.Length, read);
                                int n = Marshal.ReadInt32(read);
                                if (n <= 0)
                                    break;
                                entry.Write(buffer, 0, n);
                                copied += n;
                            }
                        }
                        Update?.Invoke(this, pair.Key, (int)((copied + 2047) / 2048), (int)total);
                    }
                }
            }
            finally
            {
                Marshal.FreeHGlobal(read);
            }
            if ((imageFile.Length + 2047) / 2048 > FreeMediaBlocks)
                throw new IOException("The image does not fit on the media.");
            imageFile.Position = 0;
            return new Result(new ComStream(imageFile), (int)((imageFile.Length + 2047) / 2048));
        }

        private class Result : IFileSystemImageResult
        {
            public Result(IStream stream, int blocks) { ImageStream = stream; TotalBlocks = blocks; }
            public IStream ImageStream { get; }
            public int TotalBlocks { get; }
        }

        private class Tree : IFsiDirectoryItem
        {
            public readonly List<string> Directories = new List<string>();
            public readonly SortedDictionary<string, IStream> Files = new SortedDictionary<string, IStream>(StringComparer.OrdinalIgnoreCase);
            public string FullPath => "/";

            private static string Norm(string path) => path.Replace('\\', '/').Trim('/');

            public void AddDirectory(string path)
            {
                var p = Norm(path);
                int slash = p.LastIndexOf('/');
                if (Directories.Contains(p, StringComparer.OrdinalIgnoreCase))
                    throw new COMException("The directory already exists: " + path);
                if (slash > 0 && !Directories.Contains(p.Substring(0, slash), StringComparer.OrdinalIgnoreCase))
                    throw new COMException("The parent directory does not exist: " + path);
                Directories.Add(p);
            }

            public void AddFile(string path, IStream fileData)
            {
                var p = Norm(path);
                if (Files.ContainsKey(p))
                    throw new COMException("The file already exists: " + path);
                Files.Add(p, fileData);
            }
        }
    }

    internal static class ListExtensions
    {
        public static bool Contains(this List<string> list, string value, StringComparer comparer) => list.Exists(x => comparer.Equals(x, value));
    }

    /// <summary>An IStream over a .NET stream, the form IMAPI2 hands image and file data in.</summary>
    public class ComStream : IStream
    {
        private readonly Stream _stream;
        public ComStream(Stream stream) { _stream = stream; }

        public void Read(byte[] pv, int cb, IntPtr pcbRead)
        {
            int n = _stream.Read(pv, 0, cb);
            if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n);
        }

        public void Write(byte[] pv, int cb, IntPtr pcbWritten)
        {
            _stream.Write(pv, 0, cb);
            if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
        }

        public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
        {
            long pos = _stream.Seek(dlibMove, (SeekOrigin)dwOrigin);
            if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, pos);
        }

        public void Stat(out STATSTG pstatstg, int grfStatFlag)
        {
            pstatstg = new STATSTG { cbSize = _stream.Length, type = 2 };
        }

        public void SetSize(long libNewSize) => _stream.SetLength(libNewSize);
        public void Commit(int grfCommitFlags) => _stream.Flush();
        public void Revert() { }
        public void Clone(out IStream ppstm) { ppstm = null; throw new NotSupportedException(); }
        public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
        public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
        public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
    }
}
