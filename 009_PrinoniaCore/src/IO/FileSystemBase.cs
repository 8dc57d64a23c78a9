using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices.ComTypes;
using NLog;

namespace Prinonia.Core.IO
{

    /// <summary>
    /// Base for file-system implementations. Subclasses supply the raw operations; this class
    /// builds full-access granting, numbered-name copying, pinning, free-space checks and change
    /// monitoring on top of them.
    /// </summary>
    public abstract class FileSystemBase : IFileSystem
    {
        private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();

        public FileSystemBase(IFileSystemWatcherFactory fsWatcherFactory)
        {
            FileSystemWatcherFactory = fsWatcherFactory;
            // The monitor takes this instance and reaches watcher creation through
            // FileSystemWatcherFactory, so the factory must be assigned first.
            FileSystemMonitor = new FileSystemMonitor(this);
        }
        public abstract string CanonicalPathFor(string path);


        public abstract string ReadAllText(string filePath);

        public virtual Stream CreateFile(string filePath)
        {
            return OpenFile(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
        }

        public abstract Stream OpenFile(string filePath, FileMode mode, FileAccess access, FileShare share);
        public abstract Stream OpenFileReadOnly(string filePath);

        public abstract bool FileExists(string filePath);

        public abstract void DeleteFile(string filePath);

        public abstract bool DirectoryExists(string directoryPath);

        public abstract void CreateDirectory(string directoryName);

        public abstract void DeleteDirectory(string directoryName);

        public abstract void DeleteDirectory(string directoryName, bool recursive);

        public abstract IEnumerable<string> EnumerateFiles(string path, string pattern);

        public abstract IEnumerable<string> EnumerateDirectories(string path, string pattern);

        public abstract IEnumerable<string> EnumerateFiles(string path, string pattern, SearchOption searchOption);

        public abstract IEnumerable<string> EnumerateDirectories(string path, string pattern, SearchOption searchOption);

        public abstract IEnumerable<string> EnumerateFileSystemEntries(string path, string pattern, SearchOption searchOption);

        public abstract FileAttributes GetFileAttributes(string path);

        public abstract void SetFileAttributes(string path, FileAttributes attributes);

        public abstract FileSystemSecurity GetAccessControl(string path);

        public abstract void SetAccessControl(string path, FileSecurity fileSecurity);

        public abstract void SetAccessControl(string path, DirectorySecurity directorySecurity);

        public abstract void MoveFile(string sourceFileName, string destFileName);

        public abstract void MoveDirectory(string sourceDirName, string destDirName);

        public abstract void CopyFile(string sourceFileName, string destFileName, bool overwrite);
        /// <summary>
        /// Grants full control on a file, or on a directory and everything under it. A path that
        /// does not exist is ignored. Failures are logged as warnings and never thrown, so one bad
        /// entry does not stop the rest of the tree.
        /// </summary>
        public void SetFullAccess(string path)
        {
            if (!this.FileExists(path) && !this.DirectoryExists(path))
            {
                return;
            }

            // The outer catch covers path resolution, reading attributes and enumeration. A
            // failure in any of them skips this entry and its children.
            try
            {
                var canonicalPath = CanonicalPathFor(path);
                var attributes = GetFileAttributes(canonicalPath);

                // Caught separately so that a failure on this entry still lets its children be
                // processed below.
                try
                {
                    SetFullAccessInternal(canonicalPath, attributes);
                }
                catch (Exception e)
                {
                    logger.Warn($"Unable to set full access on '{canonicalPath}': {e.Message}");
                }

                // Recursively handle directories
                if ((attributes & FileAttributes.Directory) != 0)
                {
                    // Only the top level is listed here. Each subdirectory recurses through
                    // SetFullAccess, so every level gets the same existence check and error
                    // handling.
                    foreach (var entry in EnumerateFileSystemEntries(path, "*", SearchOption.TopDirectoryOnly))
                    {
                        this.SetFullAccess(entry);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Warn($"Unable to recursively set full access on '{path}': {ex.Message}");
            }
        }

        /// <summary>
        /// Internal method to set full access on a file or directory, handling both read-only and non-read-only cases.
        /// </summary>
        /// <param name="canonicalPath">The canonical path of the file or directory.</param>
        /// <param name="attributes">The file attributes of the file or directory.</param>
        protected virtual void SetFullAccessInternal(string canonicalPath, FileAttributes attributes)
        {
            try
            {
                // remove ReadOnly attribute
                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    // XOR clears the flag only because the check above proves it is set. Without
                    // that check, XOR would set ReadOnly instead. The cleared value is passed on,
                    // so the Directory test below still works.
                    attributes = attributes ^ FileAttributes.ReadOnly;
                    SetFileAttributes(canonicalPath, attributes);
                }
            }
            catch (Exception e)
            {
                logger.Warn($"Unable to remove ReadOnly attribute from '{canonicalPath}': {e.Message}");
            }

            try
            {
                // access control
                var securityIdentifier = new SecurityIdentifier(new byte[] { 1, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0 }, 0);
                var securitySettings = GetAccessControl(canonicalPath);
                // Directories get a rule that container and object children inherit. Files get a
                // rule with no inheritance. The security object must be cast to the matching type
                // for the SetAccessControl overload.
                if ((attributes & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    securitySettings.AddAccessRule(new FileSystemAccessRule(
                        securityIdentifier,
                        FileSystemRights.FullControl,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None,
                        AccessControlType.Allow));

                    SetAccessControl(canonicalPath, (DirectorySecurity)securitySettings);
                }
                else
                {
                    securitySettings.AddAccessRule(new FileSystemAccessRule(
                        securityIdentifier,
                        FileSystemRights.FullControl,
                        InheritanceFlags.None,
                        PropagationFlags.None,
                        AccessControlType.Allow));
                    SetAccessControl(canonicalPath, (FileSecurity)securitySettings);
                }
            }
            catch (Exception e)
            {
                logger.Warn($"Unable to set access control on '{canonicalPath}': {e.Message}");
            }
        }

        /// <summary>
        /// Copies the source file into the destination's directory, choosing a numbered file name if the destination file already exists.
        /// </summary>
        /// <param name="srcFilename"></param>
        /// <param name="destFilename"></param>
        /// <returns>returns the destinationFile name which can be different from the parameter being passed</returns>
        public virtual string CopyFileUnconditionally(string srcFilename, string destFilename)
        {
            var fullFileName = Path.GetFullPath(destFilename);
            var fileName = Path.GetFileName(fullFileName);
            // Everything before the last occurrence of the file name. This keeps the trailing
            // separator, so "C:\out\a.txt" gives "C:\out\".
            var destinationPath = fullFileName.Substring(0, fullFileName.LastIndexOf(fileName, StringComparison.Ordinal));
            if (!DirectoryExists(destinationPath))
            {
                // The destination folder is created before the source check, so it can be left
                // behind even when the method then throws.
                CreateDirectory(destinationPath);
            }

            if (!FileExists(srcFilename))
            {
                throw new FileNotFoundException("The source '" + srcFilename + "' does not exist", srcFilename);
            }
            // Eleven attempts, i = 0 to 10. A name that already exists, or a copy that fails with
            // an access or IO error, moves on to the next numbered name.
            for (var i = 0; i <= 10; i++)  //we try up to 11 times before giving up on it 
            {
                var filePath = Path.Combine(destinationPath, fileName);
                if (!FileExists(filePath))
                {
                    try
                    {
                        // Overwrite is true, but it only matters if the file appears between the
                        // existence check and the copy.
                        CopyFile(srcFilename,filePath,true);
                        return fileName;
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                }

                var baseFileNoExt = Path.GetFileNameWithoutExtension(fileName); //file name base without ext
                var fileExt = Path.GetExtension(fileName); // e.g. .txt
                var lastIndex = baseFileNoExt.LastIndexOf("_", StringComparison.Ordinal);
                // A trailing "_digits" is incremented, otherwise "_1" is appended. Example:
                // "log.txt" becomes "log_1.txt", then "log_2.txt". "log_9.txt" becomes
                // "log_10.txt".
                if (Regex.IsMatch(baseFileNoExt, @"_[0-9]+$")) // check whether file follows name_number.ext format 
                {
                    var num = int.Parse(baseFileNoExt.Substring(lastIndex + 1)) + 1;
                    fileName = baseFileNoExt.Substring(0, lastIndex + 1);
                    fileName = fileName + num + fileExt;
                }
                else
                {
                    fileName = baseFileNoExt + "_1" + fileExt;

                }
            }
            throw new IOException("Unable to copy the file after multiple tries");

        }

        /// <summary>
        /// Return the <see cref="IFileSystemWatcherFactory"/>
        /// </summary>
        public IFileSystemWatcherFactory FileSystemWatcherFactory { get; }

        /// <summary>  
        /// Return the <see cref="IFileSystemMonitor"/>
        /// </summary>
        public IFileSystemMonitor FileSystemMonitor { get; }



        /// <summary>
        /// Recursively pins all files in the specified directory.
        /// </summary>
        /// <param name="directoryPath">Directory path to pin files.</param>
        /// <param name="excludedExtensions">List of file extensions to exclude.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public bool RecursivelyPinFiles(string directoryPath, List<string> excludedExtensions = null)
        {
            // Returns false if the directory is missing. It also returns false and stops at the
            // first file that cannot be pinned, leaving the files already pinned as they are.
            if (!DirectoryExists(directoryPath)) return false;

            excludedExtensions = excludedExtensions ?? new List<string>();
            var files = EnumerateFiles(directoryPath, "*", SearchOption.AllDirectories);

            foreach (var file in files)
            {
                // The extension is lowercased, but list entries are compared as given, so
                // exclusions must be lowercase and include the dot, as in ".tmp".
                var ext = Path.GetExtension(file).ToLower();
                if (excludedExtensions.Count > 0 && excludedExtensions.Contains(ext)) continue;

                try
                {
                    SetPinnedAttribute(file);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Sets the pinned attribute on a file.
        /// </summary>
        /// <param name="path">The path of the file.</param>
        public void SetPinnedAttribute(string path)
        {
            if (!this.FileExists(path))
                throw new FileNotFoundException("The specified file does not exist.", path);

            var currentAttributes = GetFileAttributes(path);
            // An all-ones value, (FileAttributes)(-1), is treated as the failure marker for
            // reading attributes.
            if (currentAttributes == (FileAttributes)(-1))
                throw new IOException("Failed to get file attributes.");

            // The pinned bit is outside the FileAttributes enum's named members, so it is combined
            // as a uint and written through the native setter.
            var newAttributes = (uint)currentAttributes | FILE_ATTRIBUTE_PINNED;
            if (!SetNativeFileAttributes(path, newAttributes))
                throw new IOException("Failed to set the pinned attribute.");
        }



        /// <summary>
        /// Checks if a file is pinned.
        /// </summary>
        /// <param name="filePath">The path of the file.</param>
        /// <returns>True if the file is pinned, otherwise false.</returns>
        public bool IsFilePinned(string filePath)
        {
            if (!FileExists(filePath))
                throw new FileNotFoundException("The specified file does not exist.", filePath);

            // A failed native query counts as not pinned rather than throwing.
            return GetNativeFileAttributesEx(filePath, GET_FILEEX_INFO_LEVELS.GetFileExInfoStandard, out var fileInfo) &&
                (fileInfo.dwFileAttributes & (FileAttributes)FILE_ATTRIBUTE_PINNED) != 0;
        }

        /// <summary>
        /// Determines whether the specified directory has a sufficient amount of free space available.
        /// </summary>
        /// <param name="directoryPath">
        /// The path to the directory intended for storing content (e.g., media or large files).
        /// If the specified path does not exist, the method will assume that the drive's free space is not sufficient.
        /// </param>
        /// <param name="minBytes">
        /// The minimum number of free bytes required.
        /// For video content, use <see cref="MinFileSize.Video"/>; for all other content, use <see cref="MinFileSize.General"/>.
        /// </param>
        /// <returns>
        /// <c>true</c> if the specified directory has a sufficient amount of free space available;
        /// <c>false</c> if the directory does not exist or the free space is not sufficient.
        /// </returns>
        public bool HasEnoughSpace(string directoryPath, long minBytes)
        {
            // Every failure, including exceptions, is logged and reported as false, so callers
            // never get an exception from this method.
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                logger.Warn("directoryPath is null or empty.");
                return false;
            }

            if (minBytes < 0)
            {
                logger.Warn("minBytes is negative.");
                return false;
            }

            try
            {
                var dirInfo = new DirectoryInfo(directoryPath);
                if (!dirInfo.Exists)
                {
                    logger.Warn($"Directory does not exist: {directoryPath}");
                    return false;
                }

                DirectoryInfo root = dirInfo.Root;
                if (root == null)
                {
                    logger.Warn($"Could not determine root for: {directoryPath}");
                    return false;
                }

                // Free space is read for the drive holding the directory's root, and the check
                // uses AvailableFreeSpace.
                var drive = new DriveInfo(root.FullName);
                long freeBytes = drive.AvailableFreeSpace;

                // minBytes equal to the free space passes. Zero passes on any drive with a
                // non-negative reading.
                if (freeBytes < 0 || freeBytes < minBytes)
                {
                    logger.Warn($"Not enough free space on drive '{root.FullName}'. Free bytes: {freeBytes}, Required: {minBytes}");
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                logger.Warn($"Exception occurred for path '{directoryPath}': {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// The minimum number of free bytes
        /// </summary>
        public struct MinFileSize
        {
            /// <summary>
            /// Thresholds in bytes: 100 × 1024 × 1024 and 2 × 1024³.
            /// </summary>
            public const long General = 104857600L; // 100 MB
            public const long Video = 2147483648L; // 2 GB
        }


        protected const uint FILE_ATTRIBUTE_PINNED = 0x00080000; // Defined by Microsoft
        protected enum GET_FILEEX_INFO_LEVELS
        {
            GetFileExInfoStandard = 0
        }

        protected abstract bool GetNativeFileAttributesEx(
        string lpFileName,
        GET_FILEEX_INFO_LEVELS fInfoLevelId,
        out WIN32_FILE_ATTRIBUTE_DATA lpFileInformation);

        /// <summary>
        /// The fields are laid out in the order of the native attribute-data record filled by
        /// GetNativeFileAttributesEx.
        /// </summary>
        protected struct WIN32_FILE_ATTRIBUTE_DATA
        {
            public FileAttributes dwFileAttributes;
            public FILETIME ftCreationTime;
            public FILETIME ftLastAccessTime;
            public FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
        }
        protected abstract bool SetNativeFileAttributes(string lpFileName, uint dwFileAttributes);
        public abstract DateTime GetCreationTimeUtc(string path);
        /// <summary>
        /// The local-time getters convert the UTC value from the abstract getter, so subclasses
        /// only implement the UTC versions.
        /// </summary>
        public virtual DateTime GetCreationTime(string path)
        {
            var creationTimeUtc = GetCreationTimeUtc(path);
            return creationTimeUtc.ToLocalTime();
        }
        public abstract DateTime GetLastAccessTimeUtc(string path);
        public virtual DateTime GetLastAccessTime(string path)
        {
            var lastAccessTimeUtc = GetLastAccessTimeUtc(path);
            return lastAccessTimeUtc.ToLocalTime();
        }
        public abstract DateTime GetLastWriteTimeUtc(string path);

        public virtual DateTime GetLastWriteTime(string path)
        {
            var lastWriteTimeUtc = this.GetLastWriteTimeUtc(path);
            return lastWriteTimeUtc.ToLocalTime();
        }
    }



}
