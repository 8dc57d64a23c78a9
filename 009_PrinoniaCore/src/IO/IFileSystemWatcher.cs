using System;
using System.IO;

namespace Prinonia.Core.IO
{
    /// <summary>
    /// Wraps a change watcher so it can be replaced in tests; dispose it to stop watching.
    /// </summary>
    public interface IFileSystemWatcher : IDisposable
    {
        /// <summary>
        /// Occurs when a file or directory in the specified <see cref="Path"/> is changed.
        /// </summary>
        event FileSystemEventHandler FileSystemChanged;

        /// <summary>
        /// No events are raised until this is set to true.
        /// </summary>
        bool EnableRaisingEvents { get; set; }
        /// <summary>
        /// When false, only the top level of Path is watched.
        /// </summary>
        bool IncludeSubdirectories { get; set; }

        /// <summary>
        /// Gets the path which is being watched.
        /// </summary>
        /// <remarks>
        /// May return an empty string if the watcher hasn't been configured
        /// with a valid value yet.
        /// </remarks>
        string Path { get; }

        /// <summary>
        /// Gets or sets the filter string used to determine what files are monitored
        /// in a directory.
        /// </summary>
        /// <remarks>
        /// May return an empty string if the watcher hasn't been configured
        /// with a valid value yet.
        /// </remarks>
        string Filter { get; set; }

        /// <summary>
        /// Gets or sets the type of changes to watch for.
        /// </summary>
        NotifyFilters NotifyFilter { get; set; }
    }
}
