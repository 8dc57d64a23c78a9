/*
 * Keeps a whole file system in memory as a tree of TreeNode objects, indexed a second time by
 * canonical full path in _allNodes, so most operations are one dictionary lookup after
 * CanonicalPathFor. Operations canonicalize their paths first (made absolute, lowercase, one
 * separator style, no trailing separator), so lookups ignore case and enumeration results come
 * back in that lowercase form. Any change that adds, removes or moves a node must keep three
 * things in step: the parent's Children entry, the node's Parent link and its _allNodes key.
 * Watchers attach by weak reference to directory nodes and are found by walking up from the
 * changed node, with each event raised on the thread pool. Writes through OpenFile with write
 * access go into a buffered stream and reach the tree only when that stream is flushed or
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Security.AccessControl;

namespace Prinonia.Core.IO
{
    /// <summary>
    /// Missing paths are governed by ThrowsForMissingFiles, which both constructors leave true;
    /// when it is false, reads of missing files give empty text or an empty stream and deletes of
    /// missing entries do nothing.
    /// </summary>
    public class MemoryFileSystem : FileSystemBase
    {
        /// <summary>
        /// Chains to the other constructor with a new factory, then points the factory back at this
        /// instance, because every watcher it creates calls RegisterWatcher on that FileSystem. A
        /// caller who passes a MemoryFileSystemWatcherFactory to the other constructor must set
        /// FileSystem the same way before creating watchers.
        /// </summary>
        public MemoryFileSystem() : this(new MemoryFileSystemWatcherFactory())
        {
            ((MemoryFileSystemWatcherFactory)FileSystemWatcherFactory).FileSystem = this;
        }

        [Serializable]
        private class TreeNode
        {
            [NonSerialized]
            private FileSystemSecurity _security;
            /// <summary>
            /// Starts empty so a new file node never yields null content.
            /// </summary>
            private  byte[] _content = new byte[]{};

            /// <summary>
            /// Keyed by child.Name and always empty for files. The key is read from the child at
            /// insert time, so a moved node is renamed before AddChildNode puts it here.
            /// </summary>
            public readonly Dictionary<string, TreeNode> Children = new Dictionary<string, TreeNode>();

            /// <summary>
            /// Weak references let a watcher that is dropped without Dispose be collected. Dead
            /// entries are skipped by NotifyWatchers and pruned only by RemoveWatcher.
            /// </summary>
            private List<WeakReference<MemoryFileSystemWatcher>> WatcherRefs = new List<WeakReference<MemoryFileSystemWatcher>>();

            /// <summary>
            /// Files start with Archive, directories with Directory. The three timestamps read the
            /// clock separately, so they can differ by a few ticks.
            /// </summary>
            public TreeNode(string name, string fullPath, bool isFile)
            {
                Name = name;
                IsFile = isFile;
                FullPath = fullPath;
                FileAttributes = isFile ? FileAttributes.Archive : FileAttributes.Directory;
                CreationTimeUtc = DateTime.UtcNow;
                LastAccessTimeUtc = DateTime.UtcNow;
                LastWriteTimeUtc = DateTime.UtcNow;
            }

            public DateTime CreationTimeUtc { get; set; }

            public DateTime LastAccessTimeUtc { get; set; }

            public DateTime LastWriteTimeUtc { get; set; }

            public FileSystemSecurity Security
            {
                get
                {
                    return _security;
                }
                set
                {
                    _security = value;
                }
            }

            public FileAttributes FileAttributes { get; set; }

            public string Name { get; private set; }
            public string FullPath { get; private set; }

            public bool IsFile { get; private set; }

            /// <summary>
            /// Stores the array reference without copying and swaps null for an empty array. Only
            /// LastWriteTimeUtc is touched; nothing in this class changes LastAccessTimeUtc after
            /// construction or CopyTo. Because content is replaced and never changed in place, a
            /// read-only stream opened earlier over the old array keeps seeing the old bytes.
            /// </summary>
            public void SetContent(byte[] content)
            {
                _content = content ?? new byte[] { };
                LastWriteTimeUtc = DateTime.UtcNow;
            }

            /// <summary>
            /// Returns the stored array itself, not a copy, and throws a plain Exception for a
            /// directory node; GetNativeFileAttributesEx checks IsFile before calling it.
            /// </summary>
            public byte[] GetContent()
            {
                if (!IsFile)
                {
                    throw new Exception("Specified path is not a valid file");
                }
                return _content ?? new byte[] { };
            }

            /// <summary>
            /// Set by AddChildNode and cleared on delete or before a move; NotifyWatchers follows
            /// this chain upward, so it must be set before Created is raised and still set when
            /// Deleted is raised.
            /// </summary>
            internal TreeNode Parent { get; set; }

            /// <summary>
            /// A 3-byte file gives "c:\a\f.txt [file 3 bytes]" and a directory "c:\a [dir]".
            /// </summary>
            public override string ToString()
            {
                return FullPath + " [" + (IsFile ? "file " + _content.Length + " bytes" : "dir") + "]";
            }

            /// <summary>
            /// Builds a detached node with no Parent, no Children and no watchers, named after the
            /// last segment of fullPath. Content is cloned so later writes to either file do not
            /// show in the other, and security is copied through its binary descriptor into a new
            /// FileSecurity or DirectorySecurity, so the two nodes do not share one security
            /// object.
            /// </summary>
            public TreeNode CopyTo(string fullPath)
            {
                var result = new TreeNode(Path.GetFileName(fullPath), fullPath, IsFile);
                result._content = (byte[])_content?.Clone();
                if (Security != null)
                {
                    result.Security = IsFile ? (FileSystemSecurity)new FileSecurity() : new DirectorySecurity();
                    result.Security.SetSecurityDescriptorBinaryForm(Security.GetSecurityDescriptorBinaryForm());
                }
                result.FileAttributes = FileAttributes;
                result.CreationTimeUtc = CreationTimeUtc;
                result.LastAccessTimeUtc = LastAccessTimeUtc;
                result.LastWriteTimeUtc = LastWriteTimeUtc;
                return result;
            }

            /// <summary>
            /// Changes only this node's own fields. The caller must re-key it in its parent's
            /// Children and in _allNodes, and descendants keep their old FullPath until
            /// RenameChildrenRecursively updates them.
            /// </summary>
            public void Rename(string fullPath)
            {
                FullPath = fullPath;
                Name = Path.GetFileName(fullPath);
            }

            /// <summary>
            /// Does not check for duplicates, so registering the same watcher twice makes it
            /// receive each event twice.
            /// </summary>
            public void AddWatcher(MemoryFileSystemWatcher fileSystemWatcher)
            {
                WatcherRefs.Add(new WeakReference<MemoryFileSystemWatcher>(fileSystemWatcher));
            }

            /// <summary>
            /// Walks backwards so RemoveAt does not shift entries not yet visited; removes every
            /// entry for this watcher plus any whose target has been collected.
            /// </summary>
            public void RemoveWatcher(MemoryFileSystemWatcher fileSystemWatcher)
            {
                for (var i = WatcherRefs.Count - 1; i >= 0; i--)
                {
                    if (!WatcherRefs[i].TryGetTarget(out var target) || target == fileSystemWatcher)
                    {
                        WatcherRefs.RemoveAt(i);
                    }
                }
            }

            /// <summary>
            /// Raises changeType on the watchers of each ancestor directory. The loop variable
            /// steps up the chain and the watchers read are those of its Parent, so a node's own
            /// watchers never see its own change. For c:\a\b\f.txt, a watcher on c:\a\b always
            /// fires, while watchers on c:\a and on the root fire only with IncludeSubdirectories.
            /// A root has no Parent, so it raises nothing.
            /// </summary>
            public void NotifyWatchers(WatcherChangeTypes changeType)
            {
                for (var parent = this; parent.Parent != null; parent = parent.Parent)
                {
                    if (parent.Parent.WatcherRefs.Count > 0)
                    {
                        for (var i = parent.Parent.WatcherRefs.Count - 1; i >= 0; i--)
                        {
                            if (parent.Parent.WatcherRefs[i].TryGetTarget(out var watcher))
                            {
                                if (parent == this || watcher.IncludeSubdirectories)
                                {
                                    // The event always names the changed node and its own
                                    // directory, whichever ancestor's watcher receives it.
                                    watcher.RaiseEvent(changeType, Parent?.FullPath, Name);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Attaches itself to the directory node at path during construction, so construction
        /// throws ArgumentException when the path is not an existing directory. The node holds it
        /// only weakly, so the caller must keep the watcher alive to keep receiving events.
        /// </summary>
        private class MemoryFileSystemWatcher : IFileSystemWatcher, IDisposable
        {
            private MemoryFileSystem _fileSystem;
            public MemoryFileSystemWatcher(MemoryFileSystem fs, string path, string filter, bool includeSubdirectories)
            {
                Path = path;
                IncludeSubdirectories = includeSubdirectories;
                Filter = filter;
                _fileSystem = fs;
                fs.RegisterWatcher(path, this);
            }

            public bool EnableRaisingEvents { get; set; }
            public bool IncludeSubdirectories { get; set; }
            public string Path { get; }
            public string Filter { get; set; }
            public NotifyFilters NotifyFilter { get; set; }
            public event FileSystemEventHandler FileSystemChanged;
            /// <summary>
            /// Does nothing once disposed or while nothing is subscribed. Otherwise the handler
            /// runs on a thread-pool thread, so it may run after the changing call has returned,
            /// alongside other handlers, and in no guaranteed order relative to other events.
            /// </summary>
            public void RaiseEvent(WatcherChangeTypes changeType, string directory, string name)
            {
                if (_fileSystem != null && FileSystemChanged != null)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(s =>
                    {
                        // Subscribers are read again here because they may have been removed
                        // between queueing and running.
                        FileSystemChanged?.Invoke(this, new FileSystemEventArgs(changeType, directory, name));
                    });
                }
            }

            /// <summary>
            /// Unregisters by the path given at construction, then drops the file system reference
            /// so later RaiseEvent calls are ignored.
            /// </summary>
            public void Dispose()
            {
                _fileSystem.UnregisterWatcher(Path, this);
                _fileSystem = null;
            }
        }

        /// <summary>
        /// Creates watchers bound to FileSystem, which must be set first because each watcher
        /// registers with it in its constructor. Overloads without a filter use "*.*", and
        /// overloads without the flag watch only direct children.
        /// </summary>
        public class MemoryFileSystemWatcherFactory : IFileSystemWatcherFactory
        {
            public MemoryFileSystem FileSystem;
            public virtual IFileSystemWatcher CreateNew(string path)
            {
                return new MemoryFileSystemWatcher(FileSystem, path, "*.*", false);
            }

            public virtual IFileSystemWatcher CreateNew(string path, string filter)
            {
                return new MemoryFileSystemWatcher(FileSystem, path, filter, false);
            }

            public virtual IFileSystemWatcher CreateNew(string path, string filter, bool includeSubdirectories)
            {
                return new MemoryFileSystemWatcher(FileSystem, path, filter, includeSubdirectories);
            }

            public virtual IFileSystemWatcher CreateNew(string path, bool includeSubdirectories)
            {
                return new MemoryFileSystemWatcher(FileSystem, path, "*.*", includeSubdirectories);
            }
        }

        /// <summary>
        /// Stream handed out for write access. Reads and writes all go to a private MemoryStream;
        /// the file node changes only when Flush or Dispose copies the whole buffer into it through
        /// SetFileContents.
        /// </summary>
        private class FileWrapper : Stream
        {
            private MemoryFileSystem _fileSystem;
            private string _filePath;
            private MemoryStream _memoryStream;
            /// <summary>
            /// A missing file is created empty right away, with its parent directories, so it
            /// exists while the stream is open and Created is raised at open time rather than at
            /// the first flush.
            /// </summary>
            public FileWrapper(string fileName, MemoryFileSystem fileSystem)
            {
                _fileSystem = fileSystem;
                _filePath = fileSystem.CanonicalPathFor(fileName);
                _memoryStream = new MemoryStream();
                if (!fileSystem.FileExists(_filePath))
                {
                    fileSystem.SetFileContents(_filePath, new byte[] { });
                }
            }

            public override void Flush()
            {
                // Stores all bytes up to Length, whatever the current Position. For example,
                // after writing 10 bytes and seeking back to 4, Flush still stores 10 bytes. GetBuffer
                // avoids copying the whole internal buffer first.
                var location = new byte[_memoryStream.Length];
                Array.Copy(_memoryStream.GetBuffer(), 0, location, 0, location.Length);
                // Each flush replaces the whole content with a new array and raises Changed, even
                // when nothing was written since the previous flush.
                _fileSystem.SetFileContents(_filePath, location);
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                return _memoryStream.Seek(offset, origin);
            }

            /// <summary>
            /// Shrinking here and then flushing cuts the stored file to the new length, since Flush
            /// copies exactly Length bytes.
            /// </summary>
            public override void SetLength(long value)
            {
                _memoryStream.SetLength(value);
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return _memoryStream.Read(buffer, offset, count);
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                _memoryStream.Write(buffer, offset, count);
            }

            public override bool CanRead
            {
                get { return _memoryStream.CanRead; }
            }

            public override bool CanSeek
            {
                get { return _memoryStream.CanSeek; }
            }

            public override bool CanWrite
            {
                get { return _memoryStream.CanWrite; }
            }

            public override long Length
            {
                get { return _memoryStream.Length; }
            }

            public override long Position
            {
                get
                {
                    return _memoryStream.Position;
                }
                set
                {
                    _memoryStream.Position = value;
                }
            }

            /// <summary>
            /// Only an explicit Dispose commits the buffer. base.Dispose knows nothing of
            /// _memoryStream, so Flush can still read it afterwards; a stream dropped without Flush
            /// or Dispose never reaches the tree.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                base.Dispose(disposing);
                if (disposing)
                {
                    Flush();
                }
            }
        }

        /// <summary>
        /// Every node, roots included, keyed by canonical full path. It must hold exactly the nodes
        /// reachable through _roots and Children, each under its current FullPath.
        /// </summary>
        private readonly Dictionary<string, TreeNode> _allNodes = new Dictionary<string, TreeNode>();
        /// <summary>
        /// Root nodes keyed by the first segment of a canonical path, such as "c:" for c:\data;
        /// only AddPathRecursively adds to it.
        /// </summary>
        private readonly Dictionary<string, TreeNode> _roots = new Dictionary<string, TreeNode>();

        /// <summary>
        /// Treats missing files as errors by default; set ThrowsForMissingFiles to false for the
        /// lenient behaviour.
        /// </summary>
        public MemoryFileSystem(IFileSystemWatcherFactory fileSystemWatcherFactory) : base(fileSystemWatcherFactory)
        {
            ThrowsForMissingFiles = true;
        }

        /// <summary>
        /// Called from the watcher constructor. The path must name an existing directory; a missing
        /// path or a file gives ArgumentException.
        /// </summary>
        private void RegisterWatcher(string path, MemoryFileSystemWatcher fsWatcher)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (!_allNodes.ContainsKey(cPath) || _allNodes[cPath].IsFile)
            {
                throw new ArgumentException("The directory name " + path + " is invalid");
            }

            _allNodes[cPath].AddWatcher(fsWatcher);
        }

        /// <summary>
        /// Removes the watcher, plus any dead references, from whatever node is now at path; if no
        /// node exists there, nothing happens.
        /// </summary>
        private void UnregisterWatcher(string path, MemoryFileSystemWatcher fsWatcher)
        {
            var cPath = CanonicalPathFor(path);
            if (_allNodes.ContainsKey(cPath))
            {
                _allNodes[cPath].RemoveWatcher(fsWatcher);
            }
        }

        /// <summary>
        /// Turns any path into the key form used by _allNodes: made absolute against the current
        /// directory, alternate separators replaced, lowercased with the invariant culture and a
        /// trailing separator removed. On Windows "C:/Data/Logs/" becomes "c:\data\logs", and "C:\"
        /// becomes "c:", the key of that root node.
        /// </summary>
        public override string CanonicalPathFor(string path)
        {
            var newPath = Path.GetFullPath(path).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar).ToLowerInvariant();
            // Folds a doubled separator into one.
            newPath = newPath.Replace(Path.DirectorySeparatorChar + "" + Path.DirectorySeparatorChar, Path.DirectorySeparatorChar + "");
            // Keeps a lone separator, so a one-character path is never cut to empty.
            if (newPath.EndsWith(Path.DirectorySeparatorChar + "") && newPath.Length > 1)
            {
                newPath = newPath.Substring(0, newPath.Length - 1);
            }
            return newPath;
        }

        /// <summary>
        /// Checks null, then empty, then whitespace, so each case gets its own exception and
        /// message.
        /// </summary>
        private static void ValidatePath(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path", "Value cannot be null");
            }

            if (path == string.Empty)
            {
                throw new ArgumentException("The path cannot be empty", "path");
            }

            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentException("The path is not of a legal form", "path");
            }
        }

        /// <summary>
        /// Links child under parent in both directions, indexes it, then raises Created. Parent is
        /// set before notifying because NotifyWatchers walks up through it. A name already in
        /// parent.Children or a path already in _allNodes makes Dictionary.Add throw
        /// ArgumentException.
        /// </summary>
        private void AddChildNode(TreeNode parent, TreeNode child)
        {
            parent.Children.Add(child.Name, child);
            child.Parent = parent;
            _allNodes.Add(child.FullPath, child);
            child.NotifyWatchers(WatcherChangeTypes.Created);
        }

        /// <summary>
        /// Creates or replaces a whole file. Missing parent directories are created first, each
        /// raising Created; an existing file gets the new bytes and raises Changed, a new one
        /// raises Created. Null content becomes empty, and a directory at the path gives
        /// IOException.
        /// </summary>
        public void SetFileContents(string filePath, byte[] content)
        {
            var cPath = CanonicalPathFor(filePath);
            // A canonical path with no separator gets a "." directory in front so
            // Path.GetDirectoryName below gives ".".
            if (!cPath.Contains(Path.DirectorySeparatorChar))
            {
                cPath = "." + Path.DirectorySeparatorChar + cPath;
            }

            // Finds or builds every directory above the file and returns the nearest one; a file
            // anywhere on that chain gives UnauthorizedAccessException.
            var parent = AddPathRecursively(Path.GetDirectoryName(cPath));
            var fileName = Path.GetFileName(cPath);
            if (parent.Children.ContainsKey(fileName))
            {
                if (!parent.Children[fileName].IsFile)
                {
                    throw new IOException("The specified path is not a file");
                }
                parent.Children[fileName].SetContent(content);
                parent.Children[fileName].NotifyWatchers(WatcherChangeTypes.Changed);
            }
            else
            {
                // The new node's key is cPath itself, so any path that canonicalizes to it finds
                // the file later.
                var node = new TreeNode(fileName, cPath, true);
                node.SetContent(content ?? new byte[] { });
                AddChildNode(parent, node);
            }
        }

        /// <summary>
        /// Read by the missing-path branches of ReadAllText, OpenFile, DeleteFile, both
        /// DeleteDirectory overloads, CopyFile, MoveFile and MoveDirectory. The attribute, security
        /// and time methods throw for missing paths regardless.
        /// </summary>
        public bool ThrowsForMissingFiles { get; set; }

        /// <summary>
        /// Walks the canonical path from its root, creating each missing directory, and returns the
        /// last one. For "C:\Data\Logs" on an empty tree the parts are "c:", "data", "logs": root
        /// "c:" is added, then c:\data and c:\data\logs are added through AddChildNode, each
        /// raising Created. Calling it again creates nothing and returns the same node.
        /// </summary>
        private TreeNode AddPathRecursively(string path)
        {
            if (path == null)
            {
                throw new IOException("Invalid path");
            }
            // An empty string means the current directory; null was already turned away above with
            // IOException rather than ArgumentNullException.
            path = CanonicalPathFor(path == "" ? "." : path);
            if (path.Length > 0)
            {
                var pathParts = path.Split(new[] { Path.DirectorySeparatorChar });
                // Roots bypass AddChildNode, so they get no Parent and raise no event.
                if (!_roots.ContainsKey(pathParts[0]))
                {
                    var root = new TreeNode(pathParts[0], pathParts[0], false);
                    _roots.Add(pathParts[0], root);
                    _allNodes.Add(root.FullPath, root);
                }

                var node = _roots[pathParts[0]];

                for (var index = 1; index < pathParts.Length; index++)
                {
                    if (!node.Children.ContainsKey(pathParts[index]))
                    {
                        // The child's FullPath is built from the parent's, which keeps it equal to
                        // its canonical key.
                        AddChildNode(node, new TreeNode(pathParts[index], node.FullPath + Path.DirectorySeparatorChar + pathParts[index], false));
                    }
                    node = node.Children[pathParts[index]];
                    // Checked after each step, so a file as the last part also fails: asking for a
                    // directory where a file exists throws instead of returning the file.
                    if (node.IsFile)
                    {
                        throw new UnauthorizedAccessException("The path specified is invalid");
                    }
                }
                return node;
            }
            else
            {
                throw new IOException("Invalid path");
            }
        }

        /// <summary>
        /// Decodes the whole content as UTF-8. A directory path reaches GetContent and throws its
        /// plain Exception; a missing path throws FileNotFoundException or returns an empty string,
        /// depending on ThrowsForMissingFiles.
        /// </summary>
        public override string ReadAllText(string filePath)
        {
            var cPath = CanonicalPathFor(filePath);
            if (_allNodes.ContainsKey(cPath))
            {
                return System.Text.Encoding.UTF8.GetString(_allNodes[cPath].GetContent());
            }
            else
            {
                if (ThrowsForMissingFiles)
                {
                    throw new FileNotFoundException(filePath + " not found.");
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Hands back a FileWrapper for Write or ReadWrite access, a read-only MemoryStream over
        /// the current content for Read access, or an empty read-only MemoryStream for a missing
        /// file opened for Read. A directory path gives UnauthorizedAccessException.
        /// </summary>
        public override Stream OpenFile(string filePath, FileMode mode, FileAccess access, FileShare share)
        {
            ValidatePath(filePath);
            var cPath = CanonicalPathFor(filePath);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                if (!node.IsFile)
                {
                    throw new UnauthorizedAccessException("Path is a directory");
                }
                else
                {
                    if (access == FileAccess.Write || access == FileAccess.ReadWrite)
                    {
                        var stream = new FileWrapper(cPath, this);
                        // Open, Append and OpenOrCreate start from the existing bytes; other modes
                        // start with an empty buffer, so the first flush replaces the file with
                        // only what was written.
                        if (mode == FileMode.Open || mode == FileMode.Append || mode == FileMode.OpenOrCreate)
                        {
                            AddPathRecursively(Path.GetDirectoryName(cPath));
                            stream.Write(node.GetContent(), 0, node.GetContent().Length);
                            // Append leaves the position after the copied bytes; the others rewind
                            // so the caller reads or overwrites from the start. For a 5-byte file
                            // opened with Open, writing 2 bytes and disposing stores 5 bytes with
                            // the first 2 replaced.
                            if (mode != FileMode.Append)
                            {
                                stream.Seek(0, SeekOrigin.Begin);
                            }
                        }
                        return stream;
                    }
                    else
                    {
                        // The MemoryStream wraps the node's array without copying; since writes
                        // always install a new array, this stream keeps the content as it was at
                        // opening.
                        return new MemoryStream(node.GetContent(), false);
                    }
                }
            }
            else
            {
                // With the flag set, only these modes fail for a missing file; the other modes go
                // on below.
                if ((ThrowsForMissingFiles && (mode == FileMode.Append || mode == FileMode.Open || mode == FileMode.Truncate)))
                {
                    throw new FileNotFoundException(cPath + " not found.");
                }
                else
                {
                    if (access == FileAccess.Write || access == FileAccess.ReadWrite)
                    {
                        // Creates the parent directories; the FileWrapper constructor then creates
                        // the empty file itself.
                        AddPathRecursively(Path.GetDirectoryName(cPath));
                        return new FileWrapper(cPath, this);
                    }
                    else
                    {
                        // A missing file opened only for reading creates nothing and reads as
                        // empty.
                        return new MemoryStream(new byte[] { }, false);
                    }
                }
            }
        }

        /// <summary>
        /// Open mode with Read access, so a missing file throws FileNotFoundException while
        /// ThrowsForMissingFiles is true and reads as empty otherwise.
        /// </summary>
        public override Stream OpenFileReadOnly(string filePath)
        {
            return OpenFile(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        }

        /// <summary>
        /// Null, empty or whitespace paths give false instead of throwing, and a directory at the
        /// path also gives false.
        /// </summary>
        public override bool FileExists(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return false;
            }
            var cPath = CanonicalPathFor(filePath);
            return _allNodes.ContainsKey(cPath) && _allNodes[cPath].IsFile;
        }

        /// <summary>
        /// Removes one file. A ReadOnly file or a directory gives UnauthorizedAccessException; a
        /// missing path gives IOException only when ThrowsForMissingFiles is true.
        /// </summary>
        public override void DeleteFile(string filePath)
        {
            ValidatePath(filePath);
            var cPath = CanonicalPathFor(filePath);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                if (node.IsFile)
                {
                    if ((node.FileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        throw new UnauthorizedAccessException("File is readonly");
                    }
                    else
                    {
                        // Deleted is raised before unlinking, since NotifyWatchers needs Parent to
                        // find the watchers above.
                        node.NotifyWatchers(WatcherChangeTypes.Deleted);
                        node.Parent.Children.Remove(node.Name);
                        node.Parent = null;
                        _allNodes.Remove(cPath);
                    }
                }
                else
                {
                    throw new UnauthorizedAccessException("Access to the path '" + filePath + "' is denied");
                }
            }
            else
            {
                if (ThrowsForMissingFiles)
                {
                    throw new IOException("Path specified not found");
                }
            }
        }

        /// <summary>
        /// Same shape as FileExists but true only for directory nodes; a root counts once it has
        /// been created.
        /// </summary>
        public override bool DirectoryExists(string directoryPath)
        {
            if (string.IsNullOrWhiteSpace(directoryPath))
            {
                return false;
            }
            var cPath = CanonicalPathFor(directoryPath);
            return _allNodes.ContainsKey(cPath) && !_allNodes[cPath].IsFile;
        }

        /// <summary>
        /// Creates every missing directory on the path; an existing directory is left as is, an
        /// empty name resolves to the current directory, a file on the path gives
        /// UnauthorizedAccessException and a null name IOException.
        /// </summary>
        public override void CreateDirectory(string directoryName)
        {
            AddPathRecursively(directoryName);
        }

        /// <summary>
        /// Removes an empty directory only: children or a file at the path give IOException, and a
        /// missing path gives DirectoryNotFoundException when ThrowsForMissingFiles is true.
        /// Deleted is raised before the node is unlinked.
        /// </summary>
        public override void DeleteDirectory(string directoryName)
        {
            ValidatePath(directoryName);
            var cPath = CanonicalPathFor(directoryName);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                if (!node.IsFile)
                {
                    if (node.Children.Count > 0)
                    {
                        throw new IOException("Directory is not empty");
                    }
                    else
                    {
                        node.NotifyWatchers(WatcherChangeTypes.Deleted);
                        node.Parent.Children.Remove(node.Name);
                        node.Parent = null;
                        _allNodes.Remove(cPath);
                    }
                }
                else
                {
                    throw new IOException("Path specified is a not a directory");
                }
            }
            else
            {
                if (ThrowsForMissingFiles)
                {
                    throw new DirectoryNotFoundException("Path not found");
                }
            }
        }

        /// <summary>
        /// Same checks as the one-argument overload. With recursive set, children are removed
        /// depth-first through DeleteFile and this method, so each descendant raises its own
        /// Deleted before the directory does, and a read-only file below makes DeleteFile throw
        /// UnauthorizedAccessException.
        /// </summary>
        public override void DeleteDirectory(string directoryName, bool recursive)
        {
            ValidatePath(directoryName);
            var cPath = CanonicalPathFor(directoryName);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                if (!node.IsFile)
                {
                    if (node.Children.Count > 0)
                    {
                        if (recursive)
                        {
                            // Iterates a snapshot because each deletion removes the child from
                            // node.Children, and changing a Dictionary while enumerating it
                            // throws.
                            foreach (var childNode in node.Children.Values.ToArray())
                            {
                                if (childNode.IsFile)
                                {
                                    DeleteFile(childNode.FullPath);
                                    _allNodes.Remove(childNode.FullPath);
                                }
                                else
                                {
                                    DeleteDirectory(childNode.FullPath, true);
                                }
                            }
                        }
                        else
                        {
                            throw new IOException("Directory is not empty");
                        }
                    }
                    // Also reached for an empty directory, so recursive makes no difference there.
                    node.NotifyWatchers(WatcherChangeTypes.Deleted);
                    node.Parent.Children.Remove(node.Name);
                    node.Parent = null;
                    _allNodes.Remove(cPath);
                }
                else
                {
                    throw new IOException("Path specified is a not a directory");
                }
            }
            else
            {
                if (ThrowsForMissingFiles)
                {
                    throw new DirectoryNotFoundException("Path not found");
                }
            }
        }

        /// <summary>
        /// Returns the stored flags of a file or directory; a missing path always throws, whatever
        /// ThrowsForMissingFiles says.
        /// </summary>
        public override FileAttributes GetFileAttributes(string path)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (_allNodes.ContainsKey(cPath))
            {
                return _allNodes[cPath].FileAttributes;
            }
            else
            {
                throw new FileNotFoundException("Could not find file '" + path + "'", path);
            }
        }

        /// <summary>
        /// Stores new flags and raises Changed when they differ from the old ones. Zero means
        /// reset: files become Normal, directories Directory. Any other value on a directory gets
        /// the Directory flag added.
        /// </summary>
        public override void SetFileAttributes(string path, FileAttributes attributes)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                var oldAttributes = node.FileAttributes;
                if (attributes == (FileAttributes)0)
                {
                    node.FileAttributes = node.IsFile ? FileAttributes.Normal : FileAttributes.Directory;
                }
                else
                {
                    if (!node.IsFile && (attributes & FileAttributes.Directory) != FileAttributes.Directory)
                    {
                        attributes = attributes | FileAttributes.Directory;
                    }
                    node.FileAttributes = attributes;
                }
                // Compared after the Directory flag was added. For a directory holding Directory,
                // setting Hidden stores Directory|Hidden and raises Changed; setting Hidden again
                // stores the same value and raises nothing.
                if (oldAttributes != attributes)
                {
                    node.NotifyWatchers(WatcherChangeTypes.Changed);
                }
            }
            else
            {
                throw new FileNotFoundException("Could not find file '" + path + "'", path);
            }
        }

        /// <summary>
        /// Creates an empty FileSecurity or DirectorySecurity on first use and stores it, so later
        /// calls return the same object and changes made to it stay on the node.
        /// </summary>
        public override FileSystemSecurity GetAccessControl(string path)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                if (node.Security == null)
                {
                    node.Security = node.IsFile ? (FileSystemSecurity)new FileSecurity() : new DirectorySecurity();
                }
                return node.Security;
            }
            else
            {
                throw new FileNotFoundException("Could not find file '" + path + "'", path);
            }
        }

        /// <summary>
        /// Stores the given object itself, not a copy, and raises Changed.
        /// </summary>
        public override void SetAccessControl(string path, FileSecurity fileSecurity)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                node.Security = fileSecurity;
                node.NotifyWatchers(WatcherChangeTypes.Changed);
            }
            else
            {
                throw new FileNotFoundException("Could not find file '" + path + "'", path);
            }
        }

        /// <summary>
        /// Stores the object itself; unlike the FileSecurity overload, this one raises no watcher
        /// event.
        /// </summary>
        public override void SetAccessControl(string path, DirectorySecurity directorySecurity)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                node.Security = directorySecurity;
            }
            else
            {
                throw new FileNotFoundException("Could not find file '" + path + "'", path);
            }
        }

        /// <summary>
        /// The three time getters share one shape: the path must exist, as a file or a directory,
        /// or FileNotFoundException is thrown.
        /// </summary>
        public override DateTime GetCreationTimeUtc(string path)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (!_allNodes.ContainsKey(cPath))
            {
                throw new FileNotFoundException("Could not find a part of the path '" + path + "'", path);
            }
            return _allNodes[cPath].CreationTimeUtc;
        }

        /// <summary>
        /// Nothing in this class advances LastAccessTimeUtc on a read, so it keeps the creation or
        /// copy time.
        /// </summary>
        public override DateTime GetLastAccessTimeUtc(string path)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (!_allNodes.ContainsKey(cPath))
            {
                throw new FileNotFoundException("Could not find a part of the path '" + path + "'", path);
            }
            return _allNodes[cPath].LastAccessTimeUtc;
        }

        public override DateTime GetLastWriteTimeUtc(string path)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (!_allNodes.ContainsKey(cPath))
            {
                throw new FileNotFoundException("Could not find a part of the path '" + path + "'", path);
            }
            return _allNodes[cPath].LastWriteTimeUtc;
        }

        /// <summary>
        /// Fills the native attribute record from the node; a missing path gives a zeroed record
        /// and false. Size goes in the low word, and since an array length is an int it always
        /// fits, so the high word stays 0; directories report 0.
        /// </summary>
        protected override bool GetNativeFileAttributesEx(string lpFileName, GET_FILEEX_INFO_LEVELS fInfoLevelId, out WIN32_FILE_ATTRIBUTE_DATA lpFileInformation)
        {
            var cPath = CanonicalPathFor(lpFileName);
            if (!_allNodes.ContainsKey(cPath))
            {
                lpFileInformation = new WIN32_FILE_ATTRIBUTE_DATA();
                return false;
            }
            lpFileInformation = new WIN32_FILE_ATTRIBUTE_DATA()
            {
                dwFileAttributes = _allNodes[cPath].FileAttributes,
                ftCreationTime = DateTimeToFileTime(_allNodes[cPath].CreationTimeUtc),
                ftLastAccessTime = DateTimeToFileTime(_allNodes[cPath].LastAccessTimeUtc),
                ftLastWriteTime = DateTimeToFileTime(_allNodes[cPath].LastWriteTimeUtc),
                nFileSizeHigh = 0u,
                nFileSizeLow = _allNodes[cPath].IsFile ? (uint)_allNodes[cPath].GetContent().Length : 0u
            };
            return true;
        }

        /// <summary>
        /// Splits the 64-bit file time into two 32-bit halves stored as int. For 0x0000000180000000
        /// the low half is 0x80000000, which the cast turns into -2147483648, and the high half is
        /// 1. ToFileTimeUtc throws ArgumentOutOfRangeException for times before the file-time
        /// range.
        /// </summary>
        private static FILETIME DateTimeToFileTime(DateTime dateTime)
        {
            var fileTimeUtc = dateTime.ToFileTimeUtc();
            var result = new FILETIME()
            {
                dwLowDateTime = (int)(fileTimeUtc & uint.MaxValue),
                dwHighDateTime = (int)(fileTimeUtc >> 32)
            };
            return result;
        }

        /// <summary>
        /// Writes the raw flags straight onto the node; unlike SetFileAttributes it neither forces
        /// the Directory flag nor raises Changed. A missing path gives false.
        /// </summary>
        protected override bool SetNativeFileAttributes(string lpFileName, uint dwFileAttributes)
        {
            var cPath = CanonicalPathFor(lpFileName);
            if (!_allNodes.ContainsKey(cPath))
            {
                return false;
            }
            _allNodes[cPath].FileAttributes = (FileAttributes)(int)dwFileAttributes;
            return true;
        }

        /// <summary>
        /// The two-argument overloads search only the given directory.
        /// </summary>
        public override IEnumerable<string> EnumerateFiles(string path, string pattern)
        {
            return EnumerateFiles(path, pattern, SearchOption.TopDirectoryOnly);
        }

        public override IEnumerable<string> EnumerateDirectories(string path, string pattern)
        {
            return EnumerateDirectories(path, pattern, SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Lazy iterator: because of yield return, path validation and the not-found or
        /// not-a-directory exceptions happen on the first MoveNext, not when this is called. It
        /// walks breadth first, yielding matching files level by level in the Children dictionary's
        /// order, as canonical lowercase full paths. Changing the tree while results are being
        /// consumed can make the Children enumeration throw.
        /// </summary>
        public override IEnumerable<string> EnumerateFiles(string path, string pattern, SearchOption searchOption)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                if (node.IsFile)
                {
                    throw new IOException("The directory name is invalid");
                }
                // Turns the wildcard into a regex: '.' is literal, '*' becomes ".*" and '?'
                // becomes ".?". The regex is anchored, so it must match the whole name;
                // "*.txt" does not match "a.txt.bak". Matching ignores case, and other regex
                // characters pass through unescaped.
                var regexFromPattern = new System.Text.RegularExpressions.Regex("^" + pattern.Replace(".", "\\.").Replace("*", ".*").Replace("?", ".?") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var queue = new Queue<TreeNode>();
                queue.Enqueue(node);
                while (queue.Count > 0)
                {
                    node = queue.Dequeue();
                    foreach (var child in node.Children.Values)
                    {
                        if (child.IsFile && regexFromPattern.IsMatch(child.Name))
                        {
                            yield return child.FullPath;
                        }
                        // Only non-empty directories are queued, since an empty one has nothing to
                        // yield.
                        if (searchOption == SearchOption.AllDirectories && !child.IsFile && child.Children.Count > 0)
                        {
                            queue.Enqueue(child);
                        }
                    }
                }
            }
            else
            {
                throw new DirectoryNotFoundException("Could not find a part of the path '" + path + "'");
            }
        }

        /// <summary>
        /// Same walk as EnumerateFiles but yields directories; recursion goes into a subdirectory
        /// whether or not its own name matched.
        /// </summary>
        public override IEnumerable<string> EnumerateDirectories(string path, string pattern, SearchOption searchOption)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                if (node.IsFile)
                {
                    throw new IOException("The directory name is invalid");
                }
                // For example "*.*" becomes ^.*\..*$, which needs a dot, so a directory named
                // "bin" does not match; "a?" becomes ^a.?$, which matches "a" as well as "ab".
                var regexFromPattern = new System.Text.RegularExpressions.Regex("^" + pattern.Replace(".", "\\.").Replace("*", ".*").Replace("?", ".?") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var queue = new Queue<TreeNode>();
                queue.Enqueue(node);
                while (queue.Count > 0)
                {
                    node = queue.Dequeue();
                    foreach (var child in node.Children.Values)
                    {
                        if (!child.IsFile)
                        {
                            if (regexFromPattern.IsMatch(child.Name))
                            {
                                yield return child.FullPath;
                            }
                            if (searchOption == SearchOption.AllDirectories && child.Children.Count > 0)
                            {
                                queue.Enqueue(child);
                            }
                        }
                    }
                }
            }
            else
            {
                throw new DirectoryNotFoundException("Could not find a part of the path '" + path + "'");
            }
        }

        /// <summary>
        /// Yields every matching child whatever its kind and queues any node with children; files
        /// never have children, so only directories are queued.
        /// </summary>
        public override IEnumerable<string> EnumerateFileSystemEntries(string path, string pattern, SearchOption searchOption)
        {
            ValidatePath(path);
            var cPath = CanonicalPathFor(path);
            if (_allNodes.ContainsKey(cPath))
            {
                var node = _allNodes[cPath];
                if (node.IsFile)
                {
                    throw new IOException("The directory name is invalid");
                }
                var regexFromPattern = new System.Text.RegularExpressions.Regex("^" + pattern.Replace(".", "\\.").Replace("*", ".*").Replace("?", ".?") + "$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                var queue = new Queue<TreeNode>();
                queue.Enqueue(node);
                while (queue.Count > 0)
                {
                    node = queue.Dequeue();
                    foreach (var child in node.Children.Values)
                    {
                        if (regexFromPattern.IsMatch(child.Name))
                        {
                            yield return child.FullPath;
                        }
                        if (searchOption == SearchOption.AllDirectories && child.Children.Count > 0)
                        {
                            queue.Enqueue(child);
                        }
                    }
                }
            }
            else
            {
                throw new DirectoryNotFoundException("Could not find a part of the path '" + path + "'");
            }
        }

        /// <summary>
        /// Copies a file node with its content, attributes, timestamps and security. A missing
        /// source gives FileNotFoundException, or a silent return when ThrowsForMissingFiles is
        /// false; a directory source gives ArgumentException.
        /// </summary>
        public override void CopyFile(string sourceFileName, string destFileName, bool overwrite)
        {
            ValidatePath(sourceFileName);
            ValidatePath(destFileName);
            var sourcePath = CanonicalPathFor(sourceFileName);
            var destPath = CanonicalPathFor(destFileName);
            if (!_allNodes.ContainsKey(sourcePath))
            {
                if (ThrowsForMissingFiles)
                {
                    throw new FileNotFoundException("Source file '" + sourceFileName + "' was not found", sourceFileName);
                }
                return;
            }

            var sourceNode = _allNodes[sourcePath];
            if (!sourceNode.IsFile)
            {
                throw new ArgumentException("Source path '" + sourceFileName + "' is not a file");
            }

            // An existing destination is replaced only with overwrite set, and not when it is the
            // source itself, a directory or ReadOnly; the old file is deleted first, raising
            // Deleted.
            TreeNode destNode = _allNodes.ContainsKey(destPath) ? _allNodes[destPath] : null;
            if (destNode != null)
            {
                if (!overwrite)
                {
                    throw new IOException("The file '" + destFileName + "' already exists.");
                }
                else
                {
                    if (sourcePath == destPath)
                    {
                        throw new IOException("The process cannot access the file '" + destFileName + "' because it is being used by another process.");
                    }
                    if (!destNode.IsFile)
                    {
                        throw new IOException("The target file \"" + destFileName + "\" is a directory, not a file");
                    }
                    if ((destNode.FileAttributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        throw new UnauthorizedAccessException("Access to the path '" + destFileName + "' is denied");
                    }

                    DeleteFile(destPath);
                }
            }
            // Destination directories are created as needed, unlike MoveFile, which requires the
            // destination's directory to exist. The copy then joins the tree and raises Created.
            var parent = AddPathRecursively(Path.GetDirectoryName(destPath));
            destNode = sourceNode.CopyTo(destPath);
            AddChildNode(parent, destNode);
        }

        /// <summary>
        /// Moves the file node itself, so content, attributes, timestamps and security travel with
        /// it. Watchers see Deleted at the old place and Created at the new one, not a rename.
        /// </summary>
        public override void MoveFile(string sourceFileName, string destFileName)
        {
            ValidatePath(sourceFileName);
            ValidatePath(destFileName);
            var sourcePath = CanonicalPathFor(sourceFileName);
            var destPath = CanonicalPathFor(destFileName);
            // The same path is turned away before the source is even looked up.
            if (destPath == sourcePath)
            {
                throw new IOException("Source and destination path must be different.");
            }
            if (!_allNodes.ContainsKey(sourcePath))
            {
                if (ThrowsForMissingFiles)
                {
                    throw new FileNotFoundException("Source file '" + sourceFileName + "' was not found", sourceFileName);
                }
                return;
            }

            var sourceNode = _allNodes[sourcePath];
            // A directory source is reported as a missing file; MoveDirectory is the method that
            // moves directories.
            if (!sourceNode.IsFile)
            {
                throw new FileNotFoundException("Source file not found '" + sourceFileName + "'", sourceFileName);
            }

            var destDir = Path.GetDirectoryName(destPath);
            // GetDirectoryName gives null for a root, so a root cannot be the destination.
            if (destDir == null)
            {
                throw new DirectoryNotFoundException("The destination path is invalid");
            }

            // An existing directory as destination means move into it: moving c:\a\f.txt to an
            // existing c:\b ends at c:\b\f.txt, and fails if that path is already taken.
            if (_allNodes.ContainsKey(destPath))
            {
                var dest = _allNodes[destPath];
                if (dest.IsFile)
                {
                    throw new IOException("The destination file '" + destFileName + "' already exists");
                }
                else
                {
                    var fileName = Path.GetFileName(sourcePath);
                    var finalPath = Path.Combine(destPath, fileName);
                    if (_allNodes.ContainsKey(finalPath))
                    {
                        throw new IOException("The destination path '" + finalPath + "' already exists");
                    }
                    else
                    {
                        // Order matters: notify while still linked, unlink and drop the old key,
                        // rename, then AddChildNode indexes the node under its new name and path
                        // and raises Created.
                        sourceNode.NotifyWatchers(WatcherChangeTypes.Deleted);
                        sourceNode.Parent.Children.Remove(sourceNode.Name);
                        sourceNode.Parent = null;
                        _allNodes.Remove(sourcePath);
                        sourceNode.Rename(finalPath);
                        AddChildNode(dest, sourceNode);
                    }
                }
            }
            else if (_allNodes.ContainsKey(destDir))
            {
                // Otherwise the destination is a new name in an existing directory; a file there,
                // or no such directory, gives DirectoryNotFoundException.
                var parent = _allNodes[destDir];
                if (parent.IsFile)
                {
                    throw new DirectoryNotFoundException("The destination path is invalid");
                }
                else
                {
                    sourceNode.NotifyWatchers(WatcherChangeTypes.Deleted);
                    sourceNode.Parent.Children.Remove(sourceNode.Name);
                    sourceNode.Parent = null;
                    _allNodes.Remove(sourcePath);
                    sourceNode.Rename(destPath);
                    AddChildNode(parent, sourceNode);
                }
            }
            else
            {
                throw new DirectoryNotFoundException("Could not find a part of the path");
            }
        }

        /// <summary>
        /// Moves a directory with its whole subtree, or, for a file source, checks that the
        /// destination is free and its directory exists and hands over to MoveFile. An existing
        /// destination directory is handled as in MoveFile: the source moves inside it under its
        /// own name. Watchers attached to the moved directory stay on its node and so follow it.
        /// </summary>
        public override void MoveDirectory(string sourceDirName, string destDirName)
        {
            ValidatePath(sourceDirName);
            ValidatePath(destDirName);
            var sourcePath = CanonicalPathFor(sourceDirName);
            var destPath = CanonicalPathFor(destDirName);
            if (destPath == sourcePath)
            {
                throw new IOException("Source and destination path must be different.");
            }
            if (!_allNodes.ContainsKey(sourcePath))
            {
                if (ThrowsForMissingFiles)
                {
                    throw new DirectoryNotFoundException("Source directory '" + sourceDirName + "' was not found");
                }
                return;
            }

            var destDir = Path.GetDirectoryName(destPath);
            if (destDir == null)
            {
                throw new DirectoryNotFoundException("Could not find a part of the path.");
            }

            var sourceNode = _allNodes[sourcePath];
            if (sourceNode.IsFile)
            {
                if (_allNodes.ContainsKey(destPath))
                {
                    throw new IOException("Cannot create a file when that file already exists.");
                }
                if (!_allNodes.ContainsKey(destDir))
                {
                    throw new DirectoryNotFoundException("Could not find a part of the path.");
                }
                MoveFile(sourcePath, destPath);
            }
            else
            {
                if (_allNodes.ContainsKey(destPath))
                {
                    var dest = _allNodes[destPath];
                    if (dest.IsFile)
                    {
                        throw new IOException("Cannot create a file when that file already exists.");
                    }
                    else
                    {
                        var dirName = Path.GetFileName(sourcePath);
                        var finalPath = Path.Combine(destPath, dirName);
                        if (_allNodes.ContainsKey(finalPath))
                        {
                            throw new IOException("Cannot create a file when that file already exists.");
                        }
                        else
                        {
                            sourceNode.NotifyWatchers(WatcherChangeTypes.Deleted);
                            sourceNode.Parent.Children.Remove(sourceNode.Name);
                            sourceNode.Parent = null;
                            _allNodes.Remove(sourcePath);
                            sourceNode.Rename(finalPath);
                            AddChildNode(dest, sourceNode);
                            // The moved node's descendants still hold paths under the old
                            // location, so their _allNodes keys are rebuilt from the new FullPath.
                            RenameChildrenRecursively(sourceNode);
                        }
                    }
                }
                else if (_allNodes.ContainsKey(destDir))
                {
                    var parent = _allNodes[destDir];
                    if (parent.IsFile)
                    {
                        throw new DirectoryNotFoundException("Could not find a part of the path");
                    }
                    else
                    {
                        sourceNode.NotifyWatchers(WatcherChangeTypes.Deleted);
                        sourceNode.Parent.Children.Remove(sourceNode.Name);
                        sourceNode.Parent = null;
                        _allNodes.Remove(sourcePath);
                        sourceNode.Rename(destPath);
                        AddChildNode(parent, sourceNode);
                        RenameChildrenRecursively(sourceNode);
                    }
                }
                else
                {
                    throw new DirectoryNotFoundException("Could not find a part of the path");
                }
            }
        }

        /// <summary>
        /// Re-keys every descendant in _allNodes after its directory has been renamed. Children
        /// keys are names, which do not change, so the Children dictionaries are only read and can
        /// be enumerated while _allNodes changes. Moving c:\a\sub to c:\b\sub turns the key
        /// c:\a\sub\x.txt into c:\b\sub\x.txt.
        /// </summary>
        private void RenameChildrenRecursively(TreeNode directoryNode)
        {
            foreach (var child in directoryNode.Children)
            {
                // Each descendant raises Deleted before its own path changes; its Parent chain
                // already leads through the new location, so that is where watchers are looked up.
                child.Value.NotifyWatchers(WatcherChangeTypes.Deleted);
                _allNodes.Remove(child.Value.FullPath);

                var fullPath = Path.Combine(directoryNode.FullPath, child.Value.Name);
                child.Value.Rename(fullPath);
                _allNodes.Add(fullPath, child.Value);
                if (!child.Value.IsFile)
                {
                    RenameChildrenRecursively(child.Value);
                }
            }
        }
    }
}
