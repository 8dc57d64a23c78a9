using DNQ.Events;
using System;
using System.Collections.Generic;
using System.Threading;
using Prinonia.Core.Config;

namespace Prinonia.Core.IO
{
	public delegate void SerializableObjectListChangedHandler<T>(object sender, SerializableObjectListChangedEventArgs<T> e) where T : ISerializableObject<T>;

	/// <summary>
	/// Carries the items added or removed in one change. Both arrays are always non-null and empty
	/// when nothing applies.
	/// </summary>
	public class SerializableObjectListChangedEventArgs<T> : EventArgs where T : ISerializableObject<T>
	{
		public SerializableObjectListChangedEventArgs(T added, T removed)
		{
			if (added != null)
			{
				AddedItems = new[] { added };
			}
			else
			{
				AddedItems = new T[] { };
			}

			if (removed != null)
			{
				RemovedItems = new[] { removed };
			}
			else
			{
				RemovedItems = new T[] { };
			}
		}

		/// <summary>
		/// Copies into arrays so later changes to the caller's collections do not affect the event.
		/// </summary>
		public SerializableObjectListChangedEventArgs(ICollection<T> added, ICollection<T> removed)
		{
			AddedItems = new T[added != null ? added.Count : 0];

			if (added != null)
			{
				int count = 0;
				foreach (var item in added)
					AddedItems[count++] = item;
			}

			RemovedItems = new T[removed != null ? removed.Count : 0];

			if (removed != null)
			{
				int count = 0;
				foreach (var item in removed)
					RemovedItems[count++] = item;
			}

		}

		public T[] AddedItems { get; }

		public T[] RemovedItems { get; }
	}

	/// <summary>
	/// Object for containing serializable objects that are serialized to individual files. This list expects to find T in a file with a file name
	/// that matches the pattern in "filepattern".
	/// </summary>
	public class SerializableObjectList<T> : List<T>, IDisposable, IWeakEventTarget where T : class, ISerializableObject<T>
	{
		private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

		private readonly ISerializableContainerObject _container;
		private readonly ISerialization _serialization;
		private readonly IReadOnlyConfig _readOnlyConfig;
		private readonly SerializerKind _serializerKind;
		/// <summary>
		/// Serializes the monitor's scans and removals with the adds of created files, which run
		/// on thread-pool threads.
		/// </summary>
		private readonly object _watchLock = new object();

		/// <summary>
		/// The type of event handler used to notify of Removed/Added items.
		/// </summary>
		public event SerializableObjectListChangedHandler<T> ListChanged;

		/// <summary>
		/// Creates a new SerializableObjectList that monitors the given directory for files matching a file name pattern.  Additionally you can specify a container
		/// to which any contained items will be bound.
		/// </summary>
		/// <param name="serialization">The serialization object that backs this serializable object</param>
		/// <param name="config">The configuration used to initialize child objects</param>
		/// <param name="serializerKind">The serializer kind used to load and locate items.</param>
		/// <param name="directory">The directory to monitor for new files.  This directory will be created if it does not already exist.</param>
		/// <param name="filepattern">The file pattern to watch.</param>
		/// <param name="container">The object to which child items should be bound.</param>
		public SerializableObjectList(ISerialization serialization, IReadOnlyConfig config, SerializerKind serializerKind, string directory, string filepattern, ISerializableContainerObject container)
		{
			_serialization = serialization;
			_readOnlyConfig = config;
			_serializerKind = serializerKind;
			_container = container;

			if (!serialization.FileSystem.DirectoryExists(directory))
			{
				serialization.FileSystem.CreateDirectory(directory);
			}

			// Identifies this target to the weak event system. It is built from the directory and
			// the pattern.
			TargetFriendlyID = $"SerializableObjectList[{directory}|{filepattern}]";
			var events = new[] {FileSystemMonitor.FileCreatedEvent, FileSystemMonitor.FileDeletedEvent};
			// The monitor holds this list as a weak target, so events stop once it is collected or
			// Dispose detaches it.
			serialization.FileSystem.FileSystemMonitor.AttachEvent(events, directory, filepattern, this);
		}

		public void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args)
		{
			// Ignores notifications from any other source.
			if (ReferenceEquals(weakSource, _serialization.FileSystem.FileSystemMonitor))
			{
				string path = (string)args.RealSource;

				if (eventName == FileSystemMonitor.FileCreatedEvent)
				{
					bool found = false;

					// Skips files already represented in the list. The path comparison ignores
					// case, matching Windows paths. Loading happens off this thread because the
					// file may still be being written.
					lock (_watchLock)
						foreach (var item in this)
							if (string.Compare(item.GetFullPath(_serializerKind), path, StringComparison.InvariantCultureIgnoreCase) == 0)
							{
								found = true;
								break;
							}

					if (!found)
					{
						ThreadPool.QueueUserWorkItem(InternalAddItemAsync, path);
					}
				}
				else if (eventName == FileSystemMonitor.FileDeletedEvent)
				{
					// Iterates backwards because Remove shrinks the list during the loop. Every
					// matching item is removed, not just the first.
					lock (_watchLock)
						for (int i = Count - 1; i >= 0; i--)
						{
							T item = this[i];
							if (string.Compare(item.GetFullPath(_serializerKind), path, StringComparison.InvariantCultureIgnoreCase) == 0)
							{
								Remove(item);
							}
						}
				}
			}
		}

		public IComparable TargetFriendlyID { get; }


		/// <summary>
		/// Attempts every item even after a failure. A single failure is rethrown as is, and
		/// several failures are wrapped in an AggregateException.
		/// </summary>
		public void Save(SerializerKind serializerKind)
		{
			var exceptions = new List<Exception>();

			foreach (var item in this)
			{
				try
				{
					item.Save(serializerKind);
				}
				catch (Exception e)
				{
					exceptions.Add(new Exception("Error saving " + item + ": " + e.Message, e));
				}
			}

			if (exceptions.Count > 1)
				throw new AggregateException("Multiple errors while saving items", exceptions);

			if (exceptions.Count == 1)
				throw exceptions[0];
		}

		/// <summary>
		/// Hides List.Add so additions made through this type raise ListChanged. Calls made through
		/// a List&lt;T&gt; or IList reference bypass the event.
		/// </summary>
		public new void Add(T item)
		{
			base.Add(item);
			var args = new SerializableObjectListChangedEventArgs<T>(item, null);
			SafeRaiseListChangedEvent(args);
		}

		public new void Remove(T item)
		{
			// The event is raised even if the item was not found in the list.
			base.Remove(item);
			var args = new SerializableObjectListChangedEventArgs<T>(null, item);
			SafeRaiseListChangedEvent(args);
		}

		/// <summary>
		/// Raises change event but protects the user from any exceptions that the user's code might throw.  No event is raised if no subscriptions exist.
		/// </summary> 
		/// <param name="changeEventArgs">The event to raise.</param>
		private void SafeRaiseListChangedEvent(SerializableObjectListChangedEventArgs<T> changeEventArgs)
		{
			try
			{
				// Takes a snapshot of the delegate so unsubscribing on another thread cannot null
				// it mid-raise. Each handler is invoked separately so one throwing handler does
				// not stop the rest.
				var eventToRaise = ListChanged;
				if (eventToRaise != null)
				{
					var invList = eventToRaise.GetInvocationList();
					foreach (var eventSource in invList)
					{
						try
						{
							// Raise the event
							eventSource.DynamicInvoke(this, changeEventArgs);
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Runs on the thread pool. The file may not be fully visible yet, so it waits up to about
		/// 2.5 s (10 × 250 ms) and then attempts deserialization anyway.
		/// </summary>
		private void InternalAddItemAsync(object path)
		{
			string file = (string)path;

			try
			{
				int count;
				for (count = 0; !_serialization.FileSystem.FileExists(file) && count < 10; count++)
					Thread.Sleep(250);

				T val = _serialization.GetSerializer<T>(_serializerKind).Deserialize(file);

				// Choosing the index and adding happen under one lock, so files created together
				// get distinct indexes and the list is not changed by two threads at once.
				lock (_watchLock)
				{
					if (val is ISerializableObjectIndexSetter index)
					{
						// New items take an index one past the current maximum, so the first item
						// in an empty list gets 0.
						int max = -1;
						for (int i = 0; i < Count; i++)
						{
							if (max < this[i].Index)
								max = this[i].Index;
						}

						index.SetIndex(max + 1);
					}

					if (_container != null)
					{
						val.AssignToContainerObject(_serialization, _readOnlyConfig, _container);
					}

					Add(val);
				}
			}
			catch (Exception e)
			{
				// Runs on a thread-pool thread, where no caller could catch a throw: the file that
				// cannot be loaded is logged and skipped.
				logger.Error(e, "Error deserializing file: {0}", file);
			}
		}

		/// <summary>
		/// Standard Dispose method as defined by CA1063
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Protected Dispose method as defined by CA1063
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Detaches from the monitor first so no new add or remove arrives while handlers
				// are being cleared.
				_serialization.FileSystem.FileSystemMonitor.DetachAllEvents(this);

				// release managed resources
				if (ListChanged != null)
				{
					var invList = ListChanged.GetInvocationList();
					foreach (var eventSource in invList)
					{
						ListChanged -= (SerializableObjectListChangedHandler<T>)eventSource;
					}
				}
			}
		}
	}
}
