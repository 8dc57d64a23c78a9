/*
 * Contract for a disc item that exposes its path, size and icon and adds itself under a file
 * system root.
 */
using System.IO;
using System.Windows.Media;
using IMAPI2.Interop;
using System.Drawing;

namespace IMAPI2.MediaItem
{
    interface IMediaItem
    {
        string Path { get; }

        long SizeOnDisc { get; }

        System.Drawing.Image FileIconImage { get; }

        bool AddToFileSystem(IFsiDirectoryItem rootItem);
    }
}
