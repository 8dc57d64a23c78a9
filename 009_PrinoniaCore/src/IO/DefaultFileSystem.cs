using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using DirectorySecurity = System.Security.AccessControl.DirectorySecurity;
using FileSecurity = System.Security.AccessControl.FileSecurity;

namespace Prinonia.Core.IO
{
	/// <summary>
	/// An implementation of IFileSystem that functions as a wrapper to the 
	/// standard .NET library File, Directory and Path objects.  This 
	/// implementation is usually used in normal operation.  
	/// </summary>
	public class DefaultFileSystem
		:
		FileSystemBase
	{
		public DefaultFileSystem()
			: base(new DefaultFileSystemWatcherFactory())
		{ }

		public override string CanonicalPathFor(string path)
		{
			// Resolves a relative path against the process current directory, which
			// Win32.SetCurrentDirectoryA can change.
			return Path.GetFullPath(path);
		}

		/// <summary>
		/// Reads the whole specified file as UTF-8 text.
		/// </summary>
		/// <param name="filePath">The file path to read.</param>
		/// <returns>The file contents.</returns>
		public override string ReadAllText(string filePath)
		{
			// Reads as UTF-8 when the file has no byte-order mark; a byte-order mark takes
			// precedence.
			return File.ReadAllText(filePath, Encoding.UTF8);
		}

		/// <summary>
		/// Opens the specified file path for reading and writing according to 
		/// the specified mode/access/share.
		/// </summary>
		/// <param name="filePath">The file path to open.</param>
		/// <param name="mode">The mode to use.</param>
		/// <param name="access">The access mode.</param>
		/// <param name="share">The sharing mode.</param>
		/// <returns>The open Stream object.</returns>
		public override System.IO.Stream OpenFile(string filePath, FileMode mode, FileAccess access, FileShare share)
		{
			return File.Open(filePath, mode, access, share);
		}

		public override System.IO.Stream OpenFileReadOnly(string filePath)
		{
			return File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public override bool FileExists(string filePath)
		{
			return File.Exists(filePath);
		}

		/// <summary>
		/// Delete a file.
		/// </summary>
		/// <param name="filePath">The path to the file.</param>
		public override void DeleteFile(string filePath)
		{
			File.Delete(filePath);
		}

		public override bool DirectoryExists(string directoryPath)
		{
			return Directory.Exists(directoryPath);
		}

		public override void CreateDirectory(string directoryName)
		{
			Directory.CreateDirectory(directoryName);
		}

		public override void DeleteDirectory(string directoryName)
		{
			// Throws if the directory is not empty; use the recursive overload to remove contents.
			Directory.Delete(directoryName);
		}

		public override void DeleteDirectory(string directoryName, bool recursive)
		{
			Directory.Delete(directoryName, recursive);
		}

		public override IEnumerable<string> EnumerateFiles(string path, string pattern)
		{
			return Directory.EnumerateFiles(path, pattern);
		}

		public override IEnumerable<string> EnumerateDirectories(string path, string pattern)
		{
			// Enumeration is lazy; errors from a missing or unreadable folder can surface while
			// iterating rather than here.
			return Directory.EnumerateDirectories(path, pattern);
		}

		public override IEnumerable<string> EnumerateFiles(string path, string pattern, SearchOption option)
		{
			return Directory.EnumerateFiles(path, pattern, option);
		}

		public override IEnumerable<string> EnumerateDirectories(string path, string pattern, SearchOption option)
		{
			return Directory.EnumerateDirectories(path, pattern, option);
		}

		public override IEnumerable<string> EnumerateFileSystemEntries(string path, string pattern, SearchOption searchOption)
		{
			return Directory.EnumerateFileSystemEntries(path, pattern, searchOption);
		}
		
		public override FileAttributes GetFileAttributes(string path)
		{
			return File.GetAttributes(path);
		}

		public override void SetFileAttributes(string path, FileAttributes attributes)
		{
			File.SetAttributes(path, attributes);
		}

		public override FileSystemSecurity GetAccessControl(string path)
		{
			// File.GetAccessControl is used for any path, so a directory path yields file-style
			// security.
			return new System.IO.FileInfo(path).GetAccessControl();
		}

		public override void SetAccessControl(string path, FileSecurity fileSecurity)
		{
			new System.IO.FileInfo(path).SetAccessControl(fileSecurity);
		}

		public override void SetAccessControl(string path, DirectorySecurity directorySecurity)
		{
			 new DirectoryInfo(path).SetAccessControl(directorySecurity);
		}

		/// <summary>
		/// Get the time the specified file was created in the local system's time format.  
		/// </summary>
		/// <param name="path">The path of the file to check.</param>
		/// <returns>The file creation time.</returns>
		public override System.DateTime GetCreationTime(string path)
		{
			return File.GetCreationTime(path);
		}

		/// <summary>
		/// Gets the creation time, in coordinated universal time (UTC), 
		/// of the specified file or directory.
		/// </summary>
		/// <param name="path">The path of the file to check.</param>
		/// <returns>The file creation time.</returns>
		public override System.DateTime GetCreationTimeUtc(string path)
		{
			return File.GetCreationTimeUtc(path);
		}

		/// <summary>
		/// Gets the time the specified file was last accessed in the local system's time format. 
		/// </summary>
		/// <param name="path">The path of the file to check.</param>
		/// <returns>The file last access time.</returns>
		public override System.DateTime GetLastAccessTime(string path)
		{
			return File.GetLastAccessTime(path);
		}

		/// <summary>
		/// Gets the time, in coordinated universal time (UTC), the specified 
		/// file or directory was last accessed.
		/// </summary>
		/// <param name="path">The path of the file to check.</param>
		/// <returns>The file last access time.</returns>
		public override System.DateTime GetLastAccessTimeUtc(string path)
		{
			return File.GetLastAccessTimeUtc(path);
		}

		/// <summary>
		/// Gets the time the specified file was last written in the local system's time format. 
		/// </summary>
		/// <param name="path">The path of the file to check.</param>
		/// <returns>The file last write time.</returns>
		public override System.DateTime GetLastWriteTime(string path)
		{
			return File.GetLastWriteTime(path);
		}

		/// <summary>
		/// Gets the time, in coordinated universal time (UTC), when the specified file or directory was last written to.
		/// </summary>
		/// <param name="path">The path of the file to check.</param>
		/// <returns>The file last write time.</returns>
		public override System.DateTime GetLastWriteTimeUtc(string path)
		{
			return File.GetLastWriteTimeUtc(path);
		}

		/// <summary>
		/// Copies an existing file to a new file, overwriting a file of the same name if it exists.
		/// </summary>
		/// <param name="sourceFileName">The file to copy.</param>
		/// <param name="destFileName">The name of the destination file. This cannot be a directory</param>
		/// <param name="overwrite">True if the destination file can be overwritten; otherwise, false.</param>
		public override void CopyFile(string sourceFileName, string destFileName, bool overwrite)
		{
			File.Copy(sourceFileName, destFileName, overwrite);
		}

		/// <summary>
		/// Moves a specified file to a new location, providing the option to specify a new file name.
		/// </summary>
		/// <param name="sourceFileName">The name of the file to move. Can include a relative or absolute path.</param>
		/// <param name="destFileName">The new path and name for the file.</param>
		public override void MoveFile(string sourceFileName, string destFileName)
		{
			File.Move(sourceFileName, destFileName);
		}

		/// <summary>
		/// Moves a specified directory to a new location, providing the option to specify a new file name.
		/// </summary>
		/// <param name="sourceDirName">The name of the directory to move. Can include a relative or absolute path.</param>
		/// <param name="destDirName">The new path and name for the directory.</param>
		public override void MoveDirectory(string sourceDirName, string destDirName)
		{
			Directory.Move(sourceDirName, destDirName);
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool GetFileAttributesEx(string lpFileName, GET_FILEEX_INFO_LEVELS fInfoLevelId, out WIN32_FILE_ATTRIBUTE_DATA lpFileInformation);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool SetFileAttributes(string lpFileName, uint dwFileAttributes);

		private const int FILE_ATTRIBUTE_PINNED = 0x00080000;

		protected override bool GetNativeFileAttributesEx(string lpFileName, GET_FILEEX_INFO_LEVELS fInfoLevelId, out WIN32_FILE_ATTRIBUTE_DATA lpFileInformation)
		{
			// Off Windows there is no pinned attribute to query: the failed query counts as not pinned.
			if (!System.OperatingSystem.IsWindows()) { lpFileInformation = default; return false; }
			return GetFileAttributesEx(lpFileName, fInfoLevelId, out lpFileInformation);
		}

		protected override bool SetNativeFileAttributes(string lpFileName, uint dwFileAttributes)
		{
			// Off Windows the pinned bit has no meaning: the standard attributes are written without it.
			if (!System.OperatingSystem.IsWindows()) { File.SetAttributes(lpFileName, (FileAttributes)(dwFileAttributes & ~(uint)FILE_ATTRIBUTE_PINNED)); return true; }
			return SetFileAttributes(lpFileName, dwFileAttributes);
		}
	}
}
