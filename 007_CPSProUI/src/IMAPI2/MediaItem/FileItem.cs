using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using IMAPI2.Interop;

namespace IMAPI2.MediaItem
{
    /// <summary>
    /// A file selected for the disc: its size in whole 2048-byte sectors, its shell icon, and the
    /// stream IMAPI2 reads it through when it is added to the file system image.
    /// </summary>
    class FileItem : IMediaItem
    {
        private const long SECTOR_SIZE = 2048;
        private const uint STGM_READ = 0x0, STGM_SHARE_DENY_WRITE = 0x20;

        public FileItem(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("The file added to FileItem was not found!", path);
            Path = path;
            long length = new FileInfo(path).Length;
            SizeOnDisc = (length + SECTOR_SIZE - 1) / SECTOR_SIZE * SECTOR_SIZE;
        }

        public string Path { get; private set; }

        public long SizeOnDisc { get; private set; }

        public System.Drawing.Image FileIconImage
        {
            get
            {
                var icon = System.Drawing.Icon.ExtractAssociatedIcon(Path);
                return icon == null ? null : icon.ToBitmap();
            }
        }

        public bool AddToFileSystem(IFsiDirectoryItem rootItem)
        {
            return AddToFileSystem(string.Empty, rootItem);
        }

        /// <summary>Adds the file under the given image folder (ending in a backslash).</summary>
        public bool AddToFileSystem(string folder, IFsiDirectoryItem rootItem)
        {
            IStream stream;
            SHCreateStreamOnFileEx(Path, STGM_READ | STGM_SHARE_DENY_WRITE, 0, false, null, out stream);
            rootItem.AddFile(folder + System.IO.Path.GetFileName(Path), stream);
            return true;
        }

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode, PreserveSig = false)]
        private static extern void SHCreateStreamOnFileEx(string pszFile, uint grfMode, uint dwAttributes, bool fCreate, IStream pstmTemplate, out IStream ppstm);
    }
}
