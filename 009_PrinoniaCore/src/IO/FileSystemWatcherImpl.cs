/*
 * Wraps a FileSystemWatcher and funnels its Changed, Created, Deleted and Renamed events into one
 * FileSystemChanged event. That event is raised with this wrapper as the sender, so
 * FileSystemMonitor can use it as a dictionary key. The properties pass straight through to the
 * inner watcher, and Dispose unhooks the four handlers before disposing it.
 */
using System;
using System.IO;

namespace Prinonia.Core.IO
{
    [Serializable]
    class FileSystemWatcherImpl : IFileSystemWatcher, IDisposable
    {
        [NonSerialized] private readonly FileSystemWatcher _watcher;

        public event FileSystemEventHandler FileSystemChanged;

        public FileSystemWatcherImpl(string path, bool includeSubdirectories)
        {
            _watcher = new FileSystemWatcher(path);
            _watcher.IncludeSubdirectories = includeSubdirectories;
            _watcher.Changed += this._watcher_Changed;
            // Renamed expects a RenamedEventArgs handler; the method taking FileSystemEventArgs
            // fits by delegate parameter variance, and receivers can cast back to RenamedEventArgs
            // to read the old name.
            _watcher.Renamed += this._watcher_Changed;
            _watcher.Deleted += this._watcher_Changed;
            _watcher.Created += this._watcher_Changed;
        }

        public FileSystemWatcherImpl(string path, string filter, bool includeSubdirectories)
        {
            _watcher = new FileSystemWatcher(path, filter);
            _watcher.Changed += this._watcher_Changed;
            _watcher.Renamed += this._watcher_Changed;
            _watcher.Deleted += this._watcher_Changed;
            _watcher.Created += this._watcher_Changed;
            _watcher.IncludeSubdirectories = includeSubdirectories;
        }

        private void _watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Replaces the inner sender with this wrapper; when nothing is subscribed, the event
            // is dropped.
            this.FileSystemChanged?.Invoke(this, e);
        }

        public bool EnableRaisingEvents
        {
            get => _watcher.EnableRaisingEvents;
            set => _watcher.EnableRaisingEvents = value;
        }

        public bool IncludeSubdirectories
        {
            get => _watcher.IncludeSubdirectories;
            set => _watcher.IncludeSubdirectories = value;
        }

        public string Path => _watcher.Path;

        public string Filter
        {
            // Only this getter tolerates a null _watcher, which is the state a deserialized
            // instance would have because the field is not serialized.
            get => _watcher?.Filter;
            set => _watcher.Filter = value;
        }

        public NotifyFilters NotifyFilter
        {
            get => _watcher.NotifyFilter;
            set => _watcher.NotifyFilter = value;
        }

        public void Dispose()
        {
            _watcher.Changed -= this._watcher_Changed;
            _watcher.Renamed -= this._watcher_Changed;
            _watcher.Deleted -= this._watcher_Changed;
            _watcher.Created -= this._watcher_Changed;
            _watcher.Dispose();
        }
    }
}
