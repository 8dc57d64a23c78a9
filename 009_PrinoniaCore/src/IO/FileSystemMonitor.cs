/*
 * Turns file-system watcher notifications into weak-event notifications for subscribers that are
 * held only through weak references. Each distinct path and filter pair gets one watcher, stored
 * in Watchers under the key "path|filter". _targets maps that watcher back to its key and to the
 * list of subscriber references, each carrying per-event flags. AttachEvent creates or reuses a
 * watcher and sets flags, while DetachEvent, DetachAllEvents and Purge drop entries and dispose a
 * watcher once its list is empty. Raw watcher events arrive in fsw_FileSystemChanged, and
 * InvokeEvent passes them on to the subscribers whose flag matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DNQ.Events;

namespace Prinonia.Core.IO
{
    public class FileSystemMonitor : IFileSystemMonitor, IWeakEventSource
    {
        public static readonly string FileChangedEvent = "Prinonia.Core.IO.FileSystemMonitor.ChangedEvent";
        public static readonly string FileDeletedEvent = "Prinonia.Core.IO.FileSystemMonitor.DeletedEvent";
        public static readonly string FileCreatedEvent = "Prinonia.Core.IO.FileSystemMonitor.CreatedEvent";
        public static readonly string FileRenamedEvent = "Prinonia.Core.IO.FileSystemMonitor.RenamedEvent";

        /// <summary>
        /// The four names reported by EnumerateWeakEvents; each one also selects one of the four
        /// flags on a subscriber entry.
        /// </summary>
        protected static readonly string[] Events = new string[] { FileChangedEvent, FileDeletedEvent, FileCreatedEvent, FileRenamedEvent };

        public IFileSystem FileSystem { get; }

        //Keyed by filesystemwatcher
        protected readonly Dictionary<string, IFileSystemWatcher> Watchers = new Dictionary<string, IFileSystemWatcher>();


        /// <summary>
        /// Reverse map from a watcher to its Watchers key and its subscribers. The stored key lets
        /// Purge remove the matching Watchers entry. A target may appear in the lists of several
        /// watchers.
        /// </summary>
        private readonly Dictionary<IFileSystemWatcher, Tuple<string, List<FileSystemMonitorTargetWeakReference>>> _targets = new Dictionary<IFileSystemWatcher, Tuple<string, List<FileSystemMonitorTargetWeakReference>>>();

        /// <summary>
        /// Watchers are later built through FileSystem.FileSystemWatcherFactory, so that factory
        /// must be set before the first attach.
        /// </summary>
        internal FileSystemMonitor(IFileSystem fileSystem)
        {
            FileSystem = fileSystem;
        }

        public IEnumerable<string> EnumerateWeakEvents()
        {
            return Events;
        }


        /// <summary>
        /// Drops subscriber entries whose target has been collected and returns the live targets,
        /// one element per entry, so a target attached to two watchers is returned twice. Watchers
        /// left without subscribers are stopped, unhooked and disposed.
        /// </summary>
        public object[] Purge()
        {
            var orphans = new HashSet<string>();

            var allTargets = new List<object>();
            foreach (var key in _targets)
            {
                var fswKey = key.Value.Item1;
                var targets = key.Value.Item2;
                // Walks backwards so RemoveAt does not shift entries that have not been visited
                // yet.
                for (var i = targets.Count - 1; i >= 0; i--)
                {
                    var wr = targets[i];
                    if (wr == null || !wr.IsAlive || wr.Target == null)
                    {
                        targets.RemoveAt(i);
                    }
                    else
                    {
                        allTargets.Add(wr.Target);
                    }
                }

                if (targets.Count == 0)
                {
                    orphans.Add(fswKey);
                }
            }

            // Orphans are removed in a second pass because _targets is being enumerated above and
            // cannot be changed inside that loop.
            foreach (var orphan in orphans)
            {
                var fsw = Watchers[orphan];
                // Stopping events and removing the handler before Dispose undoes the setup done in
                // AttachEvent.
                fsw.EnableRaisingEvents = false;
                fsw.FileSystemChanged -= this.fsw_FileSystemChanged;
                _targets.Remove(fsw);
                Watchers.Remove(orphan);
                fsw.Dispose();
            }

            return allTargets.ToArray();
        }

        /// <summary>
        /// Accepts the packed form "event|path" or "event|path|filter"; for example
        /// "name|dir|*.txt" splits into three parts. A name with one part or more than three throws
        /// ArgumentException, and a two-part name passes a null filter.
        /// </summary>
        public void AttachEvent(string eventName, IWeakEventTarget target)
        {
            var parts = eventName.Split('|');
            if (parts.Length < 2 || parts.Length > 3)
            {
                throw new ArgumentException("The event name must contain an event and a path, and optionally a filter", nameof(eventName));
            }
            this.AttachEvent(new[] { parts[0] }, parts[1], parts.Length == 3 ? parts[2] : null, target);
        }

        public void AttachEvent(IEnumerable<string> eventNames, string path, string filter, IWeakEventTarget target)
        {
            // Null and empty filters both produce the key "path|", so they share one watcher; any
            // other filter text, including whitespace, gets its own key.
            var monitorKey = $"{path}|{filter}";
            IFileSystemWatcher fsw;
            if (!Watchers.ContainsKey(monitorKey))
            {
                // A blank filter uses the factory overload that takes only the path.
                if (!string.IsNullOrWhiteSpace(filter))
                {
                    fsw = FileSystem.FileSystemWatcherFactory.CreateNew(path, filter);
                }
                else
                {
                    fsw = FileSystem.FileSystemWatcherFactory.CreateNew(path);
                }
                // The handler is attached before events are enabled, so the first raised event
                // already reaches the monitor.
                fsw.FileSystemChanged += this.fsw_FileSystemChanged;
                fsw.EnableRaisingEvents = true;

                Watchers.Add(monitorKey, fsw);
            }
            else
            {
                fsw = Watchers[monitorKey];
            }

            List<FileSystemMonitorTargetWeakReference> targets;

            if (!_targets.ContainsKey(fsw))
            {
                var targetWRs = new List<FileSystemMonitorTargetWeakReference>();
                var item = Tuple.Create(monitorKey, targetWRs);
                _targets.Add(fsw, item);
            }
            targets = _targets[fsw].Item2;

            // Looks for an existing entry for the same target object, compared by reference, so
            // attaching again updates flags on one entry instead of adding a duplicate.
            var match = -1;
            for (var i = 0; i < targets.Count; i++)
            {
                if (targets[i] == null || !ReferenceEquals(target, targets[i].Target))
                {
                    continue;
                }

                match = i;
                break;
            }

            FileSystemMonitorTargetWeakReference targetWr;
            if (match != -1)
            {
                targetWr = targets[match];
                // A matched entry whose reference is no longer alive is replaced with a fresh one
                // at the same index.
                if (!targetWr.IsAlive || targetWr.Target == null)
                {
                    targetWr = new FileSystemMonitorTargetWeakReference(target);
                    targets[match] = targetWr;
                }
            }
            else
            {
                targetWr = new FileSystemMonitorTargetWeakReference(target);
                targets.Add(targetWr);
            }


            // Flags are only ever set here, so repeated attaches add up. Names are compared
            // ignoring case, and unknown names set nothing, though the target entry has still been
            // added.
            foreach (var name in eventNames)
            {
                if (string.Compare(name, FileChangedEvent, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    targetWr.FileChangeEvents = true;
                }
                else if (string.Compare(name, FileCreatedEvent, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    targetWr.FileCreateEvents = true;
                }
                else if (string.Compare(name, FileDeletedEvent, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    targetWr.FileDeleteEvents = true;
                }
                else if (string.Compare(name, FileRenamedEvent, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    targetWr.FileRenameEvents = true;
                }
            }
        }

        /// <summary>
        /// Uses the same packed format as the string AttachEvent. A missing filter becomes null,
        /// which builds the same "path|" key as an empty filter.
        /// </summary>
        public void DetachEvent(string eventName, IWeakEventTarget target)
        {
            var parts = eventName.Split('|');
            if (parts.Length < 2 || parts.Length > 3)
            {
                throw new ArgumentException("The event name must contain an event and a path, and optionally a filter", nameof(eventName));
            }
            this.DetachEvent(parts[0], parts[1], parts.Length == 3 ? parts[2] : null, target);
        }

        /// <summary>
        /// Removes the target from every watcher and disposes the watchers left empty. A null
        /// target does nothing.
        /// </summary>
        public void DetachAllEvents(IWeakEventTarget target)
        {
            if (target != null)
            {
                var removedMonitors = new HashSet<string>();

                // This first pass only collects keys, since Watchers cannot be modified while its
                // Keys are enumerated. A watcher with no _targets entry is also collected so that
                // it gets disposed.
                foreach (var fswKey in this.Watchers.Keys)
                {
                    var fsw = Watchers[fswKey];

                    if (this._targets.ContainsKey(fsw))
                    {
                        foreach (var t in this._targets[fsw].Item2)
                        {
                            if (ReferenceEquals(t.Target, target))
                            {
                                removedMonitors.Add(fswKey);
                                break;
                            }
                        }
                    }
                    else
                    {
                        removedMonitors.Add(fswKey);
                    }
                }

                foreach (var monitorKey in removedMonitors)
                {
                    var fsw = Watchers[monitorKey];
                    if (this._targets.ContainsKey(fsw))
                    {
                        var targets = this._targets[fsw].Item2;
                        for (var i = targets.Count - 1; i >= 0; i--)
                        {
                            var wr = targets[i];
                            // Besides the target's own entry, dead references and entries with no
                            // event flag set are also removed from each visited list.
                            var remove = !wr.IsAlive || wr.Target == null || ReferenceEquals(target, wr.Target);

                            if (!remove)
                            {
                                remove = !wr.FileChangeEvents && !wr.FileCreateEvents && !wr.FileDeleteEvents &&
                                          !wr.FileRenameEvents;
                            }

                            if (remove)
                            {
                                targets.RemoveAt(i);
                            }
                        }

                        // An emptied list removes the watcher from both maps before it is
                        // disposed.
                        if (targets.Count == 0)
                        {
                            this._targets.Remove(fsw);
                            Watchers.Remove(monitorKey);
                            fsw.Dispose();
                        }
                    }
                    else
                    {
                        // A watcher with no subscriber list is dropped outright.
                        Watchers.Remove(monitorKey);
                        fsw.Dispose();
                    }
                }

            }
        }

        /// <summary>
        /// Clears one event flag for the target on the watcher under "path|filter", and removes the
        /// entry only when all four flags are off. For example, an entry with Changed and Deleted
        /// set loses only Changed on a detach of Changed, and is removed by a later detach of
        /// Deleted. Dead entries found in the same list are removed as well.
        /// </summary>
        public void DetachEvent(string eventName, string path, string filter, IWeakEventTarget target)
        {
            if (target != null)
            {
                var orphans = 0;
                var monitorKey = $"{path}|{filter}";
                if (Watchers.ContainsKey(monitorKey))
                {
                    var fsw = Watchers[monitorKey];
                    if (this._targets.ContainsKey(fsw))
                    {
                        var targets = this._targets[fsw].Item2;
                        for (var i = targets.Count - 1; i >= 0; i--)
                        {
                            var wr = targets[i];
                            var remove = !wr.IsAlive || wr.Target == null;

                            // An unknown event name clears no flag, so the entry stays unless it
                            // already had no flags set.
                            if (!remove && ReferenceEquals(target, wr.Target))
                            {
                                if (string.Compare(eventName, FileChangedEvent, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    wr.FileChangeEvents = false;
                                }
                                else if (string.Compare(eventName, FileDeletedEvent, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    wr.FileDeleteEvents = false;
                                }
                                else if (string.Compare(eventName, FileCreatedEvent, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    wr.FileCreateEvents = false;
                                }
                                else if (string.Compare(eventName, FileRenamedEvent, StringComparison.InvariantCultureIgnoreCase) == 0)
                                {
                                    wr.FileRenameEvents = false;
                                }

                                remove = !wr.FileChangeEvents && !wr.FileCreateEvents && !wr.FileDeleteEvents && !wr.FileRenameEvents;
                            }

                            if (remove)
                            {
                                targets.RemoveAt(i);
                            }
                        }

                        // When the last entry goes, the watcher is removed from both maps and
                        // disposed; a later attach with the same key creates a new watcher.
                        if (targets.Count == 0)
                        {
                            this._targets.Remove(fsw);
                            Watchers.Remove(monitorKey);
                            orphans++;
                            fsw.Dispose();
                        }
                    }
                }


            }
        }



        /// <summary>
        /// Maps the watcher's change type to one of the four event names. FileSystemWatcherImpl
        /// raises with itself as sender, which matches the _targets key. For a rename, FullPath is
        /// the new path, and the old path is not passed on.
        /// </summary>
        private void fsw_FileSystemChanged(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created)
            {
                this.InvokeEvent(sender as IFileSystemWatcher, FileCreatedEvent, e.FullPath);
            }
            else if (e.ChangeType == WatcherChangeTypes.Changed)
            {
                this.InvokeEvent(sender as IFileSystemWatcher, FileChangedEvent, e.FullPath);
            }
            else if (e.ChangeType == WatcherChangeTypes.Deleted)
            {
                this.InvokeEvent(sender as IFileSystemWatcher, FileDeletedEvent, e.FullPath);
            }
            else if (e.ChangeType == WatcherChangeTypes.Renamed)
            {
                this.InvokeEvent(sender as IFileSystemWatcher, FileRenamedEvent, e.FullPath);
            }
        }

        /// <summary>
        /// Returns without notifying anyone for a watcher that is not in _targets.
        /// </summary>
        protected void InvokeEvent(IFileSystemWatcher fsw, string eventName, string fullPath)
        {
            if (!_targets.ContainsKey(fsw))
            {
                return;
            }

            var targets = this._targets[fsw].Item2;
            if (targets != null)
            {
                // One WeakEventArgs instance, carrying the path and the event name, is shared by
                // every subscriber notified for this event.
                var e = new WeakEventArgs(fullPath, eventName);

                for (var i = targets.Count - 1; i >= 0; i--)
                {
                    var wr = targets[i];
                    // Dead entries are skipped but left in place; Purge or a detach removes them.
                    if (wr.IsAlive && wr.Target != null)
                    {
                        // An exception from one subscriber is swallowed so the remaining
                        // subscribers are still notified.
                        try
                        {
                            // Only subscribers whose flag matches this event are called. The ==
                            // test is ordinal, which holds because fsw_FileSystemChanged passes
                            // the static fields themselves.
                            var invoke = (eventName == FileChangedEvent && wr.FileChangeEvents) ||
                                         (eventName == FileDeletedEvent && wr.FileDeleteEvents) ||
                                         (eventName == FileCreatedEvent && wr.FileCreateEvents) ||
                                         (eventName == FileRenamedEvent && wr.FileRenameEvents);
                            if (invoke)
                            {
                                wr.Target.WeakEventNotification(this, eventName, e);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }
    }
}
