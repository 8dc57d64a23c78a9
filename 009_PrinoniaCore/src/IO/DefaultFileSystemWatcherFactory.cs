using System;

namespace Prinonia.Core.IO
{
	/// <summary>
	/// Creates an instance of a <see cref="IFileSystemWatcher"/> to watch the
	/// local system for changes via system interrupts.
	/// </summary>
	[Serializable]
	public class DefaultFileSystemWatcherFactory
		:
		IFileSystemWatcherFactory
	{
		/// <summary>
		/// Creates a new <see cref="IFileSystemWatcher"/> configured to listen to events on
		/// the specified path.
		/// </summary>
		/// <param name="path">The path to listen at.</param>
		/// <returns>A watcher instance.</returns>
		public IFileSystemWatcher CreateNew(string path)
		{
			// Subdirectories are not watched unless requested.
			return new FileSystemWatcherImpl(path, false);
		}

		/// <summary>
		/// Creates a new watcher instance configured to listen to events on the specified
		/// path using the filter pattern provided, optionally listening in subdirectories.
		/// </summary>
		/// <param name="path">The path to watch.</param>
		/// <param name="filter">The filter to apply.</param>
		/// <param name="includeSubdirectories">Flag to indicate listening in subdirectories.</param>
		/// <returns>The watcher instance.</returns>
		public IFileSystemWatcher CreateNew(string path, string filter, bool includeSubdirectories)
		{
			return new FileSystemWatcherImpl(path, filter, includeSubdirectories);
		}


		/// <summary>
		/// Creates a new watcher instance configured to listen to events on the specified
		/// path using the filter pattern provided.
		/// </summary>
		/// <param name="path">The path to watch.</param>
		/// <param name="filter">The filter to apply.</param>
		/// <returns>The watcher instance.</returns>
		public IFileSystemWatcher CreateNew(string path, string filter)
		{
			return new FileSystemWatcherImpl(path, filter, false);
		}

		public IFileSystemWatcher CreateNew(string path, bool includeSubdirectories)
		{
			return new FileSystemWatcherImpl(path, includeSubdirectories);
		}
	}
}
