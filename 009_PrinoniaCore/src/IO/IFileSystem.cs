using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;

namespace Prinonia.Core.IO
{
    /// <summary>
    /// Abstraction over disk access so code can be tested against an in-memory or fake file system.
    /// </summary>
    public interface IFileSystem
    {
        /// <summary>
        /// Returns a normalized form of the path so two spellings of one file compare as equal.
        /// </summary>
        string CanonicalPathFor(string path);
        string ReadAllText(string filePath);
        Stream CreateFile(string filePath);

        /// <summary>
        /// Opens a <see cref="Stream"/> on the specified path, having the specified mode with read, write, or read/write access and the specified sharing option.
        /// </summary>
        /// <param name="filePath">The file to open.</param>
        /// <param name="mode">A <see cref="FileMode"/> value that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
        /// <param name="access">A <see cref="FileAccess"/> value that specifies the operations that can be performed on the file.</param>
        /// <param name="share">A <see cref="FileShare"/> value specifying the type of access other threads have to the file.</param>
        /// <returns>A <see cref="Stream"/> on the specified path, having the specified mode with read, write, or read/write access and the specified sharing option.</returns>
        Stream OpenFile(string filePath, FileMode mode, FileAccess access, FileShare share);

        /// <summary>
        /// Read-only opening leaves the file open to other readers.
        /// </summary>
        Stream OpenFileReadOnly(string filePath);
        bool FileExists(string filePath);
        void DeleteFile(string filePath);
        bool DirectoryExists(string directoryPath);
        void CreateDirectory(string directoryName);
        void DeleteDirectory(string directoryName);
        /// <summary>
        /// With recursive set to false, deletion of a non-empty directory is expected to fail, as
        /// with the standard directory delete.
        /// </summary>
        void DeleteDirectory(string directoryName, bool recursive);
        IEnumerable<string> EnumerateFiles(string path, string pattern);
        IEnumerable<string> EnumerateDirectories(string path, string pattern);
        IEnumerable<string> EnumerateFiles(string path, string pattern, SearchOption searchOption);
        IEnumerable<string> EnumerateDirectories(string path, string pattern, SearchOption searchOption);
        IEnumerable<string> EnumerateFileSystemEntries(string path, string pattern, SearchOption searchOption);
        FileAttributes GetFileAttributes(string path);
        void SetFileAttributes(string path, FileAttributes attributes);

        FileSystemSecurity GetAccessControl(string path);
        void SetAccessControl(string path, FileSecurity fileSecurity);
        void SetAccessControl(string path, DirectorySecurity directorySecurity);
        /// <summary>
        /// Grants full access on the path in one call, instead of building a FileSecurity by hand.
        /// </summary>
        void SetFullAccess(string path);

        void CopyFile(string sourceFileName, string destFileName, bool overwrite);

        /// <summary>
        /// Despite the parameter names, this moves a single file.
        /// </summary>
        void MoveFile(string sourceDirName, string destDirName);
        void MoveDirectory(string sourceDirName, string destDirName);

        /// <summary>
        /// Returns the destination path that was actually written.
        /// </summary>
        string CopyFileUnconditionally(string srcFilename, string destFilename);

        /// <summary>
        /// Local and UTC pairs exist so callers comparing times across machines can use UTC.
        /// </summary>
        DateTime GetCreationTimeUtc(string path);
        DateTime GetCreationTime(string path);
        DateTime GetLastAccessTimeUtc(string path);
        DateTime GetLastAccessTime(string path);
        DateTime GetLastWriteTimeUtc(string path);
        DateTime GetLastWriteTime(string path);

        /// <summary>
        /// Watchers are created through a factory so tests can supply fake change events.
        /// </summary>
        IFileSystemWatcherFactory FileSystemWatcherFactory { get; }
        IFileSystemMonitor FileSystemMonitor { get; }

        /// <summary>
        /// Pins every file under the directory except those whose extension is listed; a null list
        /// excludes nothing.
        /// </summary>
        bool RecursivelyPinFiles(string directoryPath, List<string> excludedExtensions = null);

        /// <summary>
        /// Checks to see if the file is pinned.  This is used when browsing for tests to see if the file is still being written.
        /// </summary>
        /// <param name="filePath">The full file path to check whether or not it is pinned.</param>
        /// <returns>True if it is pinned, false otherwise or a file not found was generated</returns>
        bool IsFilePinned(string filePath);
        /// <summary>
        /// Marks one path as pinned, the state IsFilePinned checks for.
        /// </summary>
        void SetPinnedAttribute(string path);

        /// <summary>
        /// Checks to see if there is enough space left on the device.
        /// </summary>
        /// <param name="directoryPath">The directory/drive to check for space.</param>
        /// <param name="minBytes">The minimum amount of bytes required.</param>
        /// <returns>True if enough space is remaining.  False otherwise.</returns>
        bool HasEnoughSpace(string directoryPath, long minBytes);
    }
}
