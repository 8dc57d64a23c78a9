/*
 * Creates IFileSystemWatcher instances for a path; the four overloads differ only in whether they
 * take a filter and a subdirectory flag.
 */
namespace Prinonia.Core.IO
{
    /// <summary>
    /// Creates a <see cref="FileSystemWatcher"/> object.
    /// </summary>
    public interface IFileSystemWatcherFactory
    {
        IFileSystemWatcher CreateNew(string path);
        IFileSystemWatcher CreateNew(string path, string filter);
        IFileSystemWatcher CreateNew(string path, string filter, bool includeSubdirectories);
        IFileSystemWatcher CreateNew(string path, bool includeSubdirectories);
    }
}
