using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Chart = CPSCore.CPS.Chart;
using FileInfo = Prinonia.Core.IO.FileInfo;

namespace CPSCore.CPS
{
	/// <summary>
	/// This concrete class defines the subject in a psychophysical session.
	/// </summary>
	public class Subject: SubjectInformationAggregator, ISerializableObject<Subject>, ISerializableContainerObject
	{
		private string m_id;
		private Version m_version;
		private List<string> m_metadata = new List<string>();
		private List<SubjectDataSection> m_dataSections = new List<SubjectDataSection>();
		private List<SubjectModifiedByAttribute> m_modifiedBy = new List<SubjectModifiedByAttribute>();
		protected SerializableObjectImpl m_serializable;
		protected readonly ISerialization m_serialization;
		private readonly IReadOnlyConfig m_config;

		/// <summary>
		/// The most recent version implemented by this version of the SubjectLibrary
		/// </summary>
		public static readonly Version MostRecentVersion = new Version(6,2);

		/// <summary>
		/// Group 1 and group 2 capture the major and minor number after a "v".
		/// </summary>
		private static Regex VersionRegex = new Regex(@"\.*v(\d+)\.(\d+)(.)*");

		/// <summary>
		/// Constructed only through the factory methods and subclasses. m_serializable is still
		/// null when passed here, so the wrapper starts with no previous state.
		/// </summary>
		internal Subject(ISerialization serialization, IReadOnlyConfig currentConfig, string id): base(null, serialization.GetInfoTypes())
		{
			m_serialization = serialization;
			m_config = currentConfig;
			// The id is trimmed because it becomes the directory and file name on disk.
			m_id = id.Trim();
			m_version = Subject.MostRecentVersion;
			var subjectDir = this.GetSubjectDirectory();
			m_serializable = 
				new SerializableObjectImpl(m_serialization, m_serializable,  this, subjectDir , this.Id);
			ObjTracker.Instance.Track(this);
		}
		
		/// <summary>
		/// Get this subject id.
		/// </summary>
		public string Id { get { return m_id; } }

		/// <summary>
		/// Get if this subject requires a newer version of the software to be loaded
		/// </summary>
		public bool RequiresNewerSoftware
		{
			// True when the stored format version is newer than this library's, or when the
			// "last-modified-with=" metadata names an application version newer than the running
			// entry assembly.
			get
			{
				if (this.Version > Subject.MostRecentVersion)
				{
					return true;
				}

				// GetEntryAssembly can be null, for example under some test hosts; then only the
				// format version is checked.
				var assembly = Assembly.GetEntryAssembly();
				if (assembly != null)
				{
					var currentVersion = assembly.GetName().Version;
					var assemblyLastModifiedVersion = new Version(0,0);

					if (this.Metadata != null)
					{
						foreach (var m in this.Metadata)
						{
							if (m.StartsWith("last-modified-with="))
							{
								var version = m.Substring("last-modified-with=".Length);
								// Only the first two numbers after a "v" are used; e.g. "app
								// v6.3.1" gives 6.3. Entries without a match are ignored and the
								// search goes on.
								var match = VersionRegex.Match(version);

								if (match.Success)
								{
									assemblyLastModifiedVersion = new Version(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
									break;
								}
							}
						}
					}

					return assemblyLastModifiedVersion > currentVersion;
				}

				return false;					
			}
		}

		/// <summary>
		/// Get the v6 historical subject version number, if this subject was v6
		/// </summary>
		public string Version6Key { get; internal set; }

		/// <summary>
		/// Get or set whether the subject's chart's sessions require an integrity test with their current software.
		/// </summary>
		public bool RequiresIntegrityCheck { get; set; }

		private bool _requiresReview;
		/// <summary>
		/// Get or set whether the subject requires review
		/// </summary>
		public bool RequiresReview
		{
			get { return _requiresReview; }
			set
			{
				if (_requiresReview != value)
				{
					_requiresReview = value;
					this.IsDirty = true;
				}
			}
		}

		/// <summary>
		/// This contains metadata values for the Subject
		/// </summary>
		public IEnumerable<string> Metadata { get { return m_metadata; } }

		/// <summary>
		/// Gets how many metadata values are defined for this Subject
		/// </summary>
		public int MetadataCount { get { return m_metadata.Count; } }


		/// <summary>
		/// The version of the Subject. This gets serialized in the Subject data
		/// </summary>
		public Version Version
		{
			get { return m_version; }
			set { if (m_version != value) { m_version = value; this.IsDirty = true; }  }
		}

		#region Data Sections

		/// <summary>
		/// Gets how many data sections are defined for this Subject
		/// </summary>
		public int DataSectionsCount {  get { return m_dataSections.Count; } }

		/// <summary>
		/// These are data sections for the Subject
		/// </summary>
		public IEnumerable<SubjectDataSection> DataSections { get { return m_dataSections; } }

		/// <summary>
		/// Add a subject data section
		/// </summary>
		/// <param name="name">The data section's name</param>
		/// <param name="label">The data section's label</param>
		/// <returns>The added SubjectDataSection</returns>
		public SubjectDataSection AddDataSection(string name, string label)
		{
			var ds = new SubjectDataSection(this, name, label);
			m_dataSections.Add(ds);
			this.IsDirty = true;
			return ds;
		}

		/// <summary>
		/// Add a subject data section
		/// </summary>
		/// <param name="name">The data section's name</param>
		/// <returns>The added SubjectDataSection</returns>
		public SubjectDataSection AddDataSection(string name)
		{
			var ds = new SubjectDataSection(this, name);
			m_dataSections.Add(ds);
			this.IsDirty = true;
			return ds;
		}

		/// <summary>
		/// Removes the specified data section
		/// </summary>
		/// <param name="sectionToRemove">The subject data section to remove</param>
		public void RemoveDataSection(SubjectDataSection sectionToRemove)
		{
			// Compared by reference; only the last matching instance is removed, and nothing is
			// marked dirty when there is no match.
			for (int i = m_dataSections.Count-1; i >= 0; i--)
			{
				if (m_dataSections[i] == sectionToRemove)
				{
					m_dataSections.RemoveAt(i);
					this.IsDirty = true;
					break;
				}
			}
		}

		/// <summary>
		/// Clear this subject's data sections
		/// </summary>
		public void ClearDataSections()
		{
			m_dataSections.Clear();
			this.IsDirty = true;
		}

		/// <summary>
		/// Gets a data section for the subject using a data section's name
		/// </summary>
		/// <param name="name">The data sections name</param>
		/// <returns>The data section or null if not found</returns>
		public SubjectDataSection GetDataSection(string name)
		{
			foreach (SubjectDataSection s in m_dataSections)
			{
				// Names are matched ignoring case, and the first match wins when names repeat.
				if (string.Compare(s.Name, name, true) == 0)
				{
					return s;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets a data section for the subject using a data section's label
		/// </summary>
		/// <param name="label">The data sections label</param>
		/// <returns>The data section or null if not found</returns>
		public SubjectDataSection GetDataSectionByLabel(string label)
		{
			foreach (SubjectDataSection s in m_dataSections)
			{
				if (string.Compare(s.Label, label, true) == 0)
				{
					return s;
				}
			}
			return null;
		}
		#endregion

		#region Modified By

		/// <summary>
		/// This defines the attributes on the subject that can be modified when a chart is being examined
		/// </summary>
		public List<SubjectModifiedByAttribute> ModifiedBy { get { return m_modifiedBy; } }

		#endregion

		/// <summary>
		/// Sets a metadata value at the specified index. If the specified index doesn't
		/// exist, the metadata value is simply added. If the metadata is empty then the value at the specified index
		/// is removed
		/// </summary>
		/// <param name="index">The zero-based index in the list</param>
		/// <param name="metadata">The metadata</param>
		public void SetMetadata(int index, string metadata)
		{
			// An empty or whitespace value at an existing index removes that entry, which shifts
			// every later index down by one. Outside the range a non-blank value is appended, not
			// placed at the index.
			if (index >= 0 && index < m_metadata.Count)
			{
				if (string.IsNullOrWhiteSpace(metadata))
				{
					m_metadata.RemoveAt(index);
					this.IsDirty = true;
				}
				else if (m_metadata[index] != metadata)
				{
					m_metadata[index] = metadata;
					this.IsDirty = true;
				}
			}
			else if (!string.IsNullOrWhiteSpace(metadata))
			{
				m_metadata.Add(metadata);
				this.IsDirty = true;
			}
		}

		/// <summary>
		/// Gets the metadata value at the specified index
		/// </summary>
		/// <param name="index">The zero-based index in the list</param>
		/// <returns>The metadata or null if no value is at the specified index</returns>
		public string GetMetadata(int index)
		{
			if (index >= 0 && index < m_metadata.Count)
			{
				return m_metadata[index];
			}
			return null;
		}

		/// <summary>
		/// Get or sets the default serialization error handler for serialization exceptions that occur
		/// during deserialization
		/// </summary>
		public SerializationErrorHandler DefaultSerializationErrorHandler
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="serializerType">The serialization type</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		/// <returns>The serialized objects</returns>
		public SerializableObjectList<T> GetObjects<T>(SerializerKind serializerType)
			where T: class, ISerializableObject<T>
		{
			return this.GetObjects<T>(serializerType, this.DefaultSerializationErrorHandler);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="serializerType">The serialization type</param>
		/// <param name="onErrorReporter">A method to call in case of a serialization exception, which gets passed serialization information about the exception.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		/// <returns>The serialized objects</returns>
		public SerializableObjectList<T> GetObjects<T>(SerializerKind serializerType, SerializationErrorHandler onErrorReporter)
			where T: class, ISerializableObject<T>
		{
			return this.GetObjects<T>(serializerType, onErrorReporter, true);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="serializerType">The serialization type</param>
		/// <param name="validate">True to validate the XML schema document, false otherwise.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		/// <returns>The serialized objects</returns>
		public SerializableObjectList<T> GetObjects<T>(SerializerKind serializerType, bool validate)
			where T: class, ISerializableObject<T>
		{
			return this.GetObjects<T>(serializerType, null, validate);
		}

		private static string NormalizePath(string path)
		{
			return Path.GetFullPath(new Uri(path).LocalPath)
			           .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="serializerType">The serialization type</param>
		/// <param name="onErrorReporter">A method to call in case of a serialization exception, which gets passed serialization information about the exception.</param>
		/// <param name="validate">True to validate the XML schema document, false otherwise.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		/// <returns>The serialized objects</returns>
		public SerializableObjectList<T> GetObjects<T>(SerializerKind serializerType,
		                                               SerializationErrorHandler onErrorReporter,
		                                               bool validate)
			where T: class, ISerializableObject<T>
		{
			var serializer = m_serialization.GetSerializer<T>(serializerType, validate);
			var fileSystem = m_serialization.FileSystem;

			string filePattern = string.Format("*.{0}", serializer.GetFileExtension());
			string subjectDirectory = this.GetSubjectDirectory(serializerType);

			var serializationDirectoryName =  serializer.GetSerializationDirectoryName();
			string directory;
			if (string.IsNullOrWhiteSpace(serializationDirectoryName))
				directory = subjectDirectory;
			else
			  directory = Path.Combine(subjectDirectory, serializationDirectoryName);

			var filePath = Path.Combine(directory, filePattern);

			// Checking existence, reading the cache and deserializing all happen under one lock,
			// so two callers for the same path never both build and add a list; Dictionary.Add
			// would throw on a duplicate key.
			lock (mDeserializedLists)
			{
				if (!fileSystem.DirectoryExists(directory))
				{
					fileSystem.CreateDirectory(directory);

					// Normally would create the directory and return an empty
					// list. However, since we're caching, its faster to just create
					// the list at this point
					var blankList = new SerializableObjectList<T>(m_serialization, m_config, SerializerKind.CPSpro2010,
					                                              directory, filePattern, this);
					mDeserializedLists.Add(filePath, blankList);
					return blankList;
				}
				// If the list is cached, return it vs deserializing the list again
				if (mDeserializedLists.ContainsKey(filePath))
				{
					// The cache key is the directory plus the file pattern only. A later call for
					// the same path with a different T or error handler gets the cached list, and
					// the cast throws if T differs.
					return (SerializableObjectList<T>) mDeserializedLists[filePath];
				}

				var list = new SerializableObjectList<T>(m_serialization, m_config, serializerType, directory, filePattern, this);
				string[] files =
					fileSystem.EnumerateFiles(directory, filePattern,SearchOption.TopDirectoryOnly).ToArray();
				
				for (int i = 0; i < files.Length; i++)
				{
					FileInfo info = null;
					try
					{
						// A null file type is treated as a file of type T, so files whose type
						// cannot be determined are still deserialized.
						info = m_serialization.DetermineFileType(files[i]);

						// If this is for an object that hasn't been deserialized yet,
						// do normal serialization of the object
						if (info == null || info.Type == typeof (T))
						{
							T newT = serializer.Deserialize(files[i]);

							// The index is the position in the enumerated file array, counting
							// skipped files, so it may have gaps.
							if (newT is ISerializableObjectIndexSetter)
								((ISerializableObjectIndexSetter) newT).SetIndex(i);

							newT.AssignToContainerObject(m_serialization, m_config, this);

							list.Add(newT);
						}
					}
					catch (Exception e)
					{
						if (onErrorReporter != null)
						{
							// Progress is i / (files.Length - 1). With one file this is 0 / 0,
							// giving NaN in double arithmetic; with 5 files, file 2 reports 0.5.
							onErrorReporter(new SerializationErrorInfo(info, e, (double) i/(files.Length-1)));
						}
						else
						{
							// With no reporter the first bad file aborts the whole load and
							// nothing is cached, so the next call retries from disk.
							throw;
						}
					}
				}
				mDeserializedLists.Add(filePath, list);
				return list;
			}
		}

		/// <summary>
		/// Adds a serializable object to this subject.
		/// </summary>
		/// <param name="obj">The object to add to this subject</param>
		/// <typeparam name="T">The type of object that is being added</typeparam>
		public void AddObject<T>(T obj) where T : class, ISerializableObject<T>
		{
			obj.AssignToContainerObject(m_serialization, m_config, this);
			obj.Save(SerializerKind.CPSpro2010);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="onSerialized">A method to invoke once the objects are deserialized.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		public void GetObjectsAsync<T>(OnObjectDeserialized<T> onSerialized) where T : class, ISerializableObject<T>
		{
			this.GetObjectsAsync(SerializerKind.CPSpro2010, null, true, onSerialized);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="serializerType">The serialization type</param>
		/// <param name="onSerialized">A method to invoke once the objects are deserialized.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		public void GetObjectsAsync<T>(SerializerKind serializerType, OnObjectDeserialized<T> onSerialized) where T : class, ISerializableObject<T>
		{
			this.GetObjectsAsync(serializerType, null, true, onSerialized);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="onErrorReporter">A method to call in case of a serialization exception, which gets passed serialization information about the exception.</param>
		/// <param name="onSerialized">A method to invoke once the objects are deserialized.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		public void GetObjectsAsync<T>(SerializationErrorHandler onErrorReporter,
		                               OnObjectDeserialized<T> onSerialized)
			where T : class, ISerializableObject<T>
		{
			this.GetObjectsAsync(SerializerKind.CPSpro2010, onErrorReporter, true, onSerialized);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="serializerType">The serialization type</param>
		/// <param name="onErrorReporter">A method to call in case of a serialization exception, which gets passed serialization information about the exception.</param>
		/// <param name="onSerialized">A method to invoke once the objects are deserialized.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		public void GetObjectsAsync<T>(SerializerKind serializerType, SerializationErrorHandler onErrorReporter,
		                               OnObjectDeserialized<T> onSerialized) where T : class, ISerializableObject<T>
		{
			this.GetObjectsAsync(serializerType, onErrorReporter, true, onSerialized);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="validate">True to validate the XML schema document, false otherwise.</param>
		/// <param name="onSerialized">A method to invoke once the objects are deserialized.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		public void GetObjectsAsync<T>(bool validate,
		                               OnObjectDeserialized<T> onSerialized)
			where T : class, ISerializableObject<T>
		{
			this.GetObjectsAsync(SerializerKind.CPSpro2010, null, validate, onSerialized);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="serializerType">The serialization type</param>
		/// <param name="validate">True to validate the XML schema document, false otherwise.</param>
		/// <param name="onSerialized">A method to invoke once the objects are deserialized.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		public void GetObjectsAsync<T>(SerializerKind serializerType, bool validate,
		                               OnObjectDeserialized<T> onSerialized) where T : class, ISerializableObject<T>
		{
			this.GetObjectsAsync(serializerType, null, validate, onSerialized);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="onErrorReporter">A method to call in case of a serialization exception, which gets passed serialization information about the exception.</param>
		/// <param name="validate">True to validate the XML schema document, false otherwise.</param>
		/// <param name="onSerialized">A method to invoke once the objects are deserialized.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		public void GetObjectsAsync<T>(SerializationErrorHandler onErrorReporter,
		                               bool validate,
		                               OnObjectDeserialized<T> onSerialized)
			where T : class, ISerializableObject<T>
		{
			this.GetObjectsAsync(SerializerKind.CPSpro2010, onErrorReporter, validate, onSerialized);
		}

		/// <summary>
		/// Gets the serialized objects that are within this subject and contained within the specified subdirectory.
		/// Use the constructors and methods named AddObject() to create a serialized object on this subject.
		/// </summary>
		/// <param name="serializerType">The serialization type</param>
		/// <param name="errorReporterCallback">A method to call in case of a serialization exception, which gets passed serialization information about the exception.</param>
		/// <param name="validate">True to validate the XML schema document, false otherwise.</param>
		/// <param name="operationCompleteCallback">A method to invoke once the objects are deserialized.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		public void GetObjectsAsync<T>(SerializerKind serializerType,
		                               SerializationErrorHandler errorReporterCallback,
		                               bool validate,
		                               OnObjectDeserialized<T> operationCompleteCallback)
			where T : class, ISerializableObject<T>
		{
			if (operationCompleteCallback == null)
				throw new ArgumentNullException(nameof(operationCompleteCallback));

			var serializer = m_serialization.GetSerializer<T>(serializerType, validate);

			string filePattern = string.Format("*.{0}", serializer.GetFileExtension());
			// Unlike the synchronous load, the directory name is always combined even when empty;
			// Path.Combine then returns the subject directory itself.
			string directory = Path.Combine(this.GetSubjectDirectory(serializerType), serializer.GetSerializationDirectoryName());

			// Only the check of the cache happens under the lock; the load itself runs later on
			// the thread pool without holding it.
			lock (mDeserializedLists)
			{
				var filePath = Path.Combine(directory, filePattern);
				if (!m_serialization.FileSystem.DirectoryExists(directory))
				{
					m_serialization.FileSystem.CreateDirectory(directory);

					// Normally would create the directory and return an empty
					// list. However, since we're caching, its faster to just create
					// the list at this point
					mDeserializedLists.Add(filePath,
					                       new SerializableObjectList<T>(m_serialization, m_config, SerializerKind.CPSpro2010,
					                                                     directory, filePattern, this));
				}
				// If the list is cached, return it vs deserializing the list again
				if (mDeserializedLists.ContainsKey(filePath))
				{
					// The completion callback is invoked on the caller's thread while the lock is
					// held, both for a cached list and for a directory just created.
					operationCompleteCallback(new AsyncSerializerHandler<T>((SerializableObjectList<T>)mDeserializedLists[filePath]));
					return;
				}
			}
			var loadParams = new SubjectAsyncLoadInfo<T>(directory, filePattern, serializer);

			loadParams.OperationCompleteCallback = operationCompleteCallback;
			loadParams.SerializationErrorReporter = errorReporterCallback;
			// Two calls before the first load completes both queue loads; the later one to finish
			// overwrites the cache entry, so callers can receive different list instances.
			ThreadPool.QueueUserWorkItem(this.DoLoadObjectsAsync<T>, loadParams);
		}

		/// <summary>
		/// Runs on a thread-pool thread. Objects are deserialized outside the lock, and the list is
		/// cached before the callback so a request made inside the callback finds it.
		/// </summary>
		private void DoLoadObjectsAsync<T>(object packedParams) where T : class, ISerializableObject<T>
		{
			SubjectAsyncLoadInfo<T> loadParams = packedParams as SubjectAsyncLoadInfo<T>;

			try
			{
				// The list is JSON kind even when the objects were deserialized with another
				// serializer kind.
				var list = new SerializableObjectList<T>(m_serialization, m_config, SerializerKind.CPSpro2010, loadParams.Directory, loadParams.FilePattern, this);
				string[] files =
					m_serialization.FileSystem.EnumerateFiles(loadParams.Directory, loadParams.FilePattern,SearchOption.TopDirectoryOnly).ToArray();

				for (int i = 0; i < files.Length; i++)
				{
					FileInfo info = null;
					try
					{
						info = m_serialization.DetermineFileType(files[i]);

						// If this is for an object that hasn't been deserialized yet,
						// do normal serialization of the object
						if (info == null || info.Type == typeof (T))
						{
							T newT = loadParams.Serializer.Deserialize(files[i]);
							if (newT is ISerializableObjectIndexSetter)
								((ISerializableObjectIndexSetter) newT).SetIndex(i);

							newT.AssignToContainerObject(m_serialization, m_config, this);

							list.Add(newT);
						}
					}
					catch (Exception ioe)
					{
						if (loadParams.SerializationErrorReporter != null)
						{
							loadParams.SerializationErrorReporter(new SerializationErrorInfo(info, ioe, (double) i/(files.Length-1)));
						}
						else
						{
							// Without a reporter a rethrow here reaches the outer catch, which
							// also rethrows on a thread-pool thread; the process-wide unhandled
							// exception rules then apply and the callback is never called.
							throw;
						}
					}
				}

				// Add list to cache, before we announce its deserialized.
				lock (mDeserializedLists)
				{
					var filePath = Path.Combine(loadParams.Directory, loadParams.FilePattern);
					if (mDeserializedLists.ContainsKey(filePath))
					{
						mDeserializedLists[filePath] = list;
					}
					else
					{
						mDeserializedLists.Add(filePath, list);
					} 
				}

				loadParams.OperationCompleteCallback(new AsyncSerializerHandler<T>(list));
			}
			catch (Exception ex)
			{
				if (loadParams.SerializationErrorReporter != null)
				{
					// Failures outside a single file report progress 1.0 and no file info.
					loadParams.SerializationErrorReporter(new SerializationErrorInfo(null, ex, 1.0));
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Gets all labels of objects of the specified type within this subject
		/// </summary>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		/// <returns>The labels</returns>
		public List<string> GetObjectsLabel<T>()
			where T : class, ISerializableObject<T>
		{
			var serializer = m_serialization.GetSerializer<T>(SerializerKind.CPSpro2010);
			var directory = Path.Combine(this.GetSubjectDirectory(SerializerKind.CPSpro2010), serializer.GetSerializationDirectoryName());
			if (!m_serialization.FileSystem.DirectoryExists(directory))
			{
				return new List<string>();
			}
			string filePattern = string.Format("*.{0}", serializer.GetFileExtension());

			var list = new List<string>();
			foreach (var fileName in m_serialization.FileSystem.EnumerateFiles(directory, filePattern,SearchOption.TopDirectoryOnly))
			{
				var label = m_serialization.GetFileLabel(fileName);
				list.Add(label);
			}
			return list;
		}
		
		/// <summary>
		/// Gets information about each serialized object of the specified type
		/// </summary>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		/// <returns>The file information</returns>
		public List<System.IO.FileInfo> GetObjectsFileInfo<T>()
			where T : class, ISerializableObject<T>
		{
			return this.GetObjectsFileInfo<T>(null);
		}

		/// <summary>
		/// Gets a listing of all unique examiner ids that have charts in this subject
		/// </summary>
		/// <returns>The list of examiner ids</returns>
		public List<String> GetExaminersList()
		{
			var output = new List<String>();

			var serializer = m_serialization.GetSerializer<Chart>(SerializerKind.CPSpro2010, false);
			string filePattern = string.Format("*.{0}", serializer.GetFileExtension());
			var serializationDirectoryName = serializer.GetSerializationDirectoryName();
			string directory = this.GetSubjectDirectory(SerializerKind.CPSpro2010);
			if (!string.IsNullOrWhiteSpace(serializationDirectoryName))
					directory = Path.Combine(directory, serializationDirectoryName);

			if (m_serialization.FileSystem.DirectoryExists(directory))
			{
				foreach (string file in
					m_serialization.FileSystem.EnumerateFiles(directory, filePattern, SearchOption.TopDirectoryOnly))
				{
					try
					{
						var info = m_serialization.DetermineFileType(file);
						if ((info == null) || (info.Type == typeof(Chart)))
						{
							// Unreadable chart files are skipped silently; duplicate examiner
							// names are kept, not merged.
							var chart = serializer.Deserialize(file);
							output.Add(chart.ExaminerName);
						}
					}
					catch
					{
					}
				}
			}
			return output;
		}

		/// <summary>
		/// Gets information about each serialized object of the specified type
		/// </summary>
		/// <param name="onErrorReporter">A method to call in case of a serialization exception, which gets passed serialization information about the exception.</param>
		/// <typeparam name="T">The type of object that is serializable</typeparam>
		/// <returns>The file information</returns>
		public List<System.IO.FileInfo> GetObjectsFileInfo<T>(SerializationErrorHandler onErrorReporter) where T : class, ISerializableObject<T>
		{
			var list = new List<System.IO.FileInfo>();
			try
			{
				var serializer = m_serialization.GetSerializer<T>(SerializerKind.CPSpro2010);
				// The directory name is combined even when empty, so the subject directory itself
				// is then listed.
				var directory = Path.Combine(this.GetSubjectDirectory(SerializerKind.CPSpro2010), serializer.GetSerializationDirectoryName());
				if (!m_serialization.FileSystem.DirectoryExists(directory))
				{
					return list;
				}
				string filePattern = string.Format("*.{0}", serializer.GetFileExtension());
				foreach (string file in m_serialization.FileSystem.EnumerateFiles(directory, filePattern,SearchOption.TopDirectoryOnly))
				{
					var info = new System.IO.FileInfo(file);
					list.Add(info);
				}
			}
			catch (Exception e)
			{
				if (onErrorReporter != null)
				{
					// Errors are reported once for the whole scan with progress 0, and the files
					// found so far are returned.
					onErrorReporter(new SerializationErrorInfo(null, e, 0));
				}
				else
				{
					throw;
				}
			}
			return list;
		}





		/// <summary>
		/// Gets the directory path where this subject is serialized to
		/// </summary>
		/// <returns>The path</returns>
		public string GetSubjectDirectory()
		{
			// Always ends in a backslash, because the overload already adds one.
			var retval =  this.GetSubjectDirectory(SerializerKind.CPSpro2010);

			// Ensure path ends in a back-slash so concatenate functionality
			// doesn't need to occur to gather other subject paths
			if (!retval.EndsWith(Path.DirectorySeparatorChar))
				retval = retval + Path.DirectorySeparatorChar;

			return retval;
		}

		/// <summary>
		/// Gets the directory path where this subject is serialized to
		/// </summary>
		/// <param name="type">The type of serializer</param>
		/// <returns>The path</returns>
		public virtual string GetSubjectDirectory(SerializerKind type)
		{
			// The subjects directory already ends in a backslash, and the directory is created if
			// it is missing.
			var dir = Path.Combine(GetSubjectsDirectory(m_serialization,type, m_config), Id);

			// Ensure path ends in a back-slash so concatenate functionality
			// doesn't need to occur to gather other subject paths
			if (!dir.EndsWith(Path.DirectorySeparatorChar))
				dir = dir + Path.DirectorySeparatorChar;

			return dir;
		}

		/// <summary>
		/// Delegate for getting errors that occur during deserialization of subjects
		/// </summary>
		/// <param name="subjectId">The subject id</param>
		/// <param name="path">The path to the subject</param>
		/// <param name="e">The underlying cause</param>
		/// <returns>True if deserialization should continue, false if it should stop</returns>
		public delegate bool GetSubjectsErrorHandler(string subjectId, string path, Exception e);

		/// <summary>
		/// Creates a new chart that belongs to this subject
		/// </summary>
		/// <param name="chartId">An id for the chart</param>
		/// <param name="newChartInfo">Initial information about the chart</param>
		/// <returns>A new chart</returns>
		public Chart CreateNewChart(string chartId, ChartUpdateInfo newChartInfo)
		{
			if (chartId == null)
				throw new ArgumentNullException("chartId");
			chartId = chartId.Trim();
			if (chartId == string.Empty)
				throw new ArgumentOutOfRangeException("chartId");
			var chart = new Chart(chartId, newChartInfo);
			chart.AssignToContainerObject(m_serialization, m_config, this);
			return chart;
		}

		/// <summary>
		/// Creates a new chart within the subject
		/// </summary>
		/// <param name="newChartInfo">Initial information about the chart</param>
		/// <returns>A new chart</returns>
		public Chart CreateNewChart(ChartUpdateInfo newChartInfo)
		{
			// The default chart id is the exam start time to the second, e.g. "20240102-030405",
			// so two charts started in the same second get the same id.
			return CreateNewChart(newChartInfo.ExamStart.ToString("yyyyMMdd-HHmmss"), newChartInfo);
		}

		#region Static methods

		/// <summary>
		/// Checks to see if a subject by that id exists
		/// </summary>
		/// <param name="serialization">The serialization data</param>
		/// <param name="config">The application configuration</param>
		/// <param name="subjectID">The subject id</param>
		/// <returns>True if a subject by that id exists, false if not exists or was not a valid id</returns>
		public static bool Exists(ISerialization serialization, IReadOnlyConfig config, string subjectID)
		{
			// The functionality check subject uses its own storage and is not found by scanning
			// the subjects directory.
			if (subjectID == FunctionalityCheckSubject.FunctionalityCheckSubjectId)
				return FunctionalityCheckSubject.Exists(serialization);

			foreach (string str in GetSubjectIds(serialization, config))
			{
				// Ids are matched ignoring case, matching the case-insensitive Windows file
				// system.
				if (string.Compare(subjectID, str, true) == 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Gets all of the subject ids that exist within the subjects directory
		/// </summary>
		/// <param name="serialization">Serialization data</param>
		/// <param name="config">Configuration for the subject</param>
		/// <returns>The subject ids</returns>
		public static string[] GetSubjectIds(ISerialization serialization, IReadOnlyConfig config)
		{
			string subjectsDir = GetSubjectsDirectory(serialization, config);
			// Every top-level folder counts as a subject id, even one without a subject file or
			// with an ".ignore" marker.
			List<string> subjectIds = new List<string>(Enumerable.Select(serialization.FileSystem.EnumerateDirectories(subjectsDir, "*", SearchOption.TopDirectoryOnly), path => Path.GetFileName(path)));
			return subjectIds.ToArray();
		}

		/// <summary>
		/// Gets all of the subjects that exist within the subjects directory
		/// </summary>
		/// <param name="serializer">A serializer to use</param>
		/// <param name="config">Configuration for the subject</param>
		/// <returns>The subjects</returns>
		public static Subject[] GetSubjects(Serializer<Subject> serializer, IReadOnlyConfig config)
		{
			return GetSubjects(serializer, config, null);
		}

		/// <summary>
		/// Gets all of the subjects that exist within the subjects directory.
		/// </summary>
		/// <param name="serializer">A serializer to use</param>
		/// <param name="config">Configuration for the subject</param>
		/// <param name="errorHandler">A method to handle serialization errors</param>
		/// <returns>The subjects</returns>
		public static Subject[] GetSubjects(Serializer<Subject> serializer, IReadOnlyConfig config, GetSubjectsErrorHandler errorHandler)
		{
			ISerialization serialization = serializer.GetSerialization();
			string[] subjectIds = GetSubjectIds(serialization, config);
			string dir = GetSubjectsDirectory(serialization, config);
			List<Subject> output = new List<Subject>();
			foreach (string subjectId in subjectIds)
			{
				var fileName = Path.Combine(dir, subjectId, subjectId + ".cps");
				var ignoreFile = Path.Combine(Path.GetDirectoryName(fileName), ".ignore");

                // A folder with an ".ignore" file is skipped before any attempt to load it.
                if (serialization.FileSystem.FileExists(ignoreFile))
                    continue;
    
			    try
				{
					Subject item = serializer.Deserialize(fileName);
					output.Add(item);
				}
				catch (Exception e)
				{
					// With no handler a failing subject is skipped silently; a handler returning
					// false stops the scan and keeps the subjects loaded so far.
					if (errorHandler != null)
					{
						if (!errorHandler(subjectId, fileName, e))
						{
							break;
						}
					}
				}
			}
			return output.ToArray();
		}

		/// <summary>
		/// Gets a subject with the specified subject id
		/// </summary>
		/// <param name="serialization">Serialization data</param>
		/// <param name="config">Configuration for the subject</param>
		/// <param name="subjectId">The id of the subject to get</param>
		/// <returns>The subject or null if no such subject was found</returns>
		public static Subject GetSubject(ISerialization serialization, IReadOnlyConfig config, string subjectId)
		{
			return GetSubject(serialization, config, subjectId, null);
		}

		/// <summary>
		/// Gets a subject with the specified subject id
		/// </summary>
		/// <param name="serialization">Serialization data</param>
		/// <param name="config">Configuration for the subject</param>
		/// <param name="subjectId">The id of the subject to get</param>
		/// <param name="errorHandler">A method to handle serialization errors</param>
		/// <returns>The subject or null if no such subject was found</returns>
		public static Subject GetSubject(ISerialization serialization, IReadOnlyConfig config, string subjectId, GetSubjectsErrorHandler errorHandler)
		{
			if (subjectId == null)
				return null;
			if (subjectId == FunctionalityCheckSubject.FunctionalityCheckSubjectId)
				return FunctionalityCheckSubject.GetSubject(serialization);
			string dir = GetSubjectsDirectory(serialization, config);
			Serializer<Subject> serializer = serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010);
			Subject output = null;
			var fileName = Path.Combine(dir, subjectId,  subjectId + ".cps");

			try
			{
				// A missing or unreadable subject returns null whether or not the handler asks to
				// continue.
				output = serializer.Deserialize(fileName);
			}
			catch (Exception e)
			{
				if (errorHandler != null)
				{
					if (!errorHandler(subjectId, fileName, e))
					{
						return null;
					}
				}
			}
			return output;
		}

		/// <summary>
		/// Creates a new subject that hasn't been serialized. Use this method to create
		/// a new Subject instead of using the constructor.
		/// </summary>
		/// <param name="serialization">Serialization data</param>
		/// <param name="config">Configuration for the subject</param>
		/// <param name="id">The id of the subject</param>
		/// <returns>The created object</returns>
		public static Subject CreateNewSubject(ISerialization serialization, IReadOnlyConfig config, string id)
		{
			return CreateNewSubject(serialization, config, id, false);
		}

		/// <summary>
		/// Creates a new subject that hasn't been serialized. Use this method to create
		/// a new Subject instead of using the constructor.
		/// </summary>
		/// <param name="serialization">Serialization data</param>
		/// <param name="config">Configuration for the subject</param>
		/// <param name="id">The id of the subject</param>
		/// <param name="force">When creating subject, do not create the subject if subject already exists</param>
		/// <returns>The created object</returns>
		public static Subject CreateNewSubject(ISerialization serialization, IReadOnlyConfig config, string id, bool force)
		{
			if (id == null)
				throw new ArgumentNullException("id");
			id = id.Trim();
			if (string.IsNullOrWhiteSpace(id))
				throw new ArgumentOutOfRangeException("id", "Subject Id cannot be an empty string");
			var dir = Path.Combine(GetSubjectsDirectory(serialization,config), id);
			var fileSystem = serialization.FileSystem;
			// With force set, an existing directory is accepted and a new in-memory subject is
			// made over it.
			if (!force && fileSystem.DirectoryExists(dir))
			{
				throw new InvalidOperationException("Subject already exists");
			}
			// Checked only for invalid path characters; characters invalid only in file names pass
			// this check.
			var invalidChars = Path.GetInvalidPathChars();
			if (dir.IndexOfAny(invalidChars) != -1)
			{
				throw new InvalidOperationException(string.Format(
					"{0}: This subject id is not valid. Please provide one with characters that are valid for Windows file and path names.",
					id));
			}
			// New subjects always start flagged for review, which also marks them dirty.
			return new Subject(serialization, config, id)
			{
				RequiresReview = true,
			};
		}

		/// <summary>
		/// Gets the current functionality check subject
		/// </summary>
		/// <param name="serialization">Serialization data</param>
		/// <param name="config">Configuration for the subject</param>
		/// <returns>The subject or null if no such subject was found</returns>
		public static Subject GetFunctionalityCheckSubject(ISerialization serialization, IReadOnlyConfig config)
		{
			// The functionality check subject is created and saved the first time it is requested.
			Subject subject = GetSubject(serialization, config, FunctionalityCheckSubject.FunctionalityCheckSubjectId);
			if (subject == null)
			{
				subject = new FunctionalityCheckSubject(serialization, config);
				subject.Save(SerializerKind.CPSpro2010);
			}
			return subject;
		}


		/// <summary>
		/// Gets the directory in which subjects are serialized to
		/// </summary>
		/// <param name="serialization">Serialization data</param>
		/// <param name="config">Configuration for the subject</param>
		/// <returns>The path</returns>
		public static string GetSubjectsDirectory(ISerialization serialization, IReadOnlyConfig config)
		{
			return GetSubjectsDirectory(serialization, SerializerKind.CPSpro2010, config);
		}


		private static string m_subjectsDirOverride = null;
		/// <summary>
		/// A process-wide override that takes precedence over configuration for every serializer
		/// kind until RestoreSubjectsDirectory is called; passing null throws on EndsWith.
		/// </summary>
		public static void SetSubjectsDirectoryOverride(string directoryPath)
		{
			m_subjectsDirOverride = directoryPath;
			// Ensure path ends in a back-slash so concatenate functionality
			// doesn't need to occur to gather other subject paths
			if (!m_subjectsDirOverride.EndsWith(Path.DirectorySeparatorChar))
				m_subjectsDirOverride = m_subjectsDirOverride + Path.DirectorySeparatorChar;

		}

		public static bool IsSubjectsDirectoryOverride { get { return m_subjectsDirOverride != null; } }

		public static void RestoreSubjectsDirectory()
		{
			m_subjectsDirOverride = null;
		}


		/// <summary>
		/// Gets the directory in which subjects are serialized to
		/// </summary>
		/// <param name="serialization">Serialization data</param>
		/// <param name="type">The type of serializer</param>
		/// <param name="config">Configuration for the subject</param>
		/// <returns>The path</returns>
		public static string GetSubjectsDirectory(ISerialization serialization, SerializerKind type, IReadOnlyConfig config)
		{
			string dir = null;

			if (m_subjectsDirOverride == null)
			{
				// The config key includes the serializer kind, e.g. "folders.subjects.CPSpro2010".
				string nodeStr = string.Format("folders.subjects.{0}", type);
				var node = ((IConfigNode) config).GetNode(nodeStr);
				if (node != null)
				{
					dir = (string) node.Value;
				}
				else if (type == SerializerKind.CPSpro2010)
				{
					dir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
					dir = Path.Combine(dir, "Prinonia", "CPS");
					dir = Path.Combine(dir, @"subjects");
				}
				else
				{
					throw new Exception("A path does not exist for " + nodeStr);
				}
			}
			else
			{
				dir = m_subjectsDirOverride;
			}

			// Ensure path ends in a back-slash so concatenate functionality
			// doesn't need to occur to gather other subject paths
			if (!dir.EndsWith(Path.DirectorySeparatorChar))
				dir = dir + Path.DirectorySeparatorChar;

			// Getting the subjects directory creates it as a side effect.
			if (!serialization.FileSystem.DirectoryExists(dir))
			{
				serialization.FileSystem.CreateDirectory(dir);
			}
			return dir;
		}

		/// <summary>
		/// Deletes the serialized data for the subject
		/// </summary>
		/// <param name="serialization">Serialization data</param>
		/// <param name="id">The id of the subject to delete</param>
		/// <param name="config">Configuration for the subject</param>
		public static void DeleteSubject(ISerialization serialization, string id, IReadOnlyConfig config)
		{
			string dir = Path.Combine(GetSubjectsDirectory(serialization, config), id);
			var fileSystem = serialization.FileSystem;
			// The functionality check subject is stored elsewhere, so its own directory is deleted
			// instead.
			if (id == FunctionalityCheckSubject.FunctionalityCheckSubjectId)
			{
				dir = FunctionalityCheckSubject.GetSubjectDirectory(serialization);
			}
			if (fileSystem.DirectoryExists(dir))
			{
				// Recursive, removing every chart and object stored under the subject.
				fileSystem.DeleteDirectory(dir, true);
			}
		}
		#endregion

		/// <summary>
		/// This is an internal implementation of ISerializableObject[T] that is a wrapper for SerializableObjectImpl
		/// </summary>
		protected class SerializableObjectImpl : SerializableObjectImpl<Subject>
		{
			public SerializableObjectImpl(ISerialization serialization, SerializableObjectImpl<Subject> impl, Subject subject,
			                              string rootPath, string fileNameWithoutExtension)
				: base(serialization, impl, subject, rootPath, fileNameWithoutExtension)
			{
			}

			public void InternalSetIndex(int idx)
			{
				this.Index = idx;
			}

			public void InternalSetLastModified(DateTime lastModified)
			{
				this.SetLastModified(lastModified);
			}

			public void InternalSetCreated(DateTime createdDate)
			{
				this.SetCreated(createdDate);
			}
		}
		#region Implementation of ISerializableObject<Subject>

		private Dictionary<string,object> mDeserializedLists = new Dictionary<string, object>();

		/// <summary>
		/// Serializes this object to disk/file system using the specified type of <see cref="SerializerKind"/>
		/// via the specified directory.
		/// </summary>
		/// <param name="serializerKind">The serializer to use</param>
		public void Save(SerializerKind serializerKind)
		{
			m_serializable.Save(serializerKind);
		}

		/// <summary>
		/// Gets or sets whether this object is dirty, meaning it has been updated
		/// since the last save
		/// </summary>
		public bool IsDirty
		{
			get { return m_serializable.IsDirty; }
			set { m_serializable.IsDirty = value; }
		}

		/// <summary>
		/// Gets the directory name (not a path) that this object is serialized into.
		/// This method effectively gets the subdirectory that an object belongs to. For example,
		/// a signal instance can belong to a primary signal instance directory and a history directory,
		/// but by using this method the signal instance returns which directory the file is represented is in.
		/// </summary>
		/// <param name="serializerKind">The serializer type</param>
		/// <returns>The directory name</returns>
		public string GetDirectoryName(SerializerKind serializerKind)
		{
			return m_serializable.GetDirectoryName(serializerKind);
		}

		/// <summary>
		/// Gets the directory that this object is serialized into.
		/// </summary>
		public string RootDirectoryPath
		{
			get { return m_serializable.RootDirectoryPath; }
		}

		/// <summary>
		/// Gets this object's file name without it's extension
		/// </summary>
		public string FileNameWithoutExtension
		{
			get { return m_serializable.FileNameWithoutExtension; }
		}

		/// <summary>
		/// Gets file extension for the specified serializer. This is the file extension
		/// that is used when this object is serialized with the specified serializer.
		/// </summary>
		/// <param name="serializerKind">The serializer type</param>
		/// <returns>The file extension, including the "."</returns>
		public string GetFileNameExtension(SerializerKind serializerKind)
		{
			return m_serializable.GetFileNameExtension(serializerKind);
		}

		/// <summary>
		/// Gets the file name for this object that would be used if it were
		/// serialized with the specified <see cref="SerializerKind"/>.
		/// </summary>
		/// <param name="serializerKind">The serializer kind</param>
		/// <returns>The file name for this object</returns>
		public string GetFileName(SerializerKind serializerKind)
		{
			return m_serializable.GetFileName(serializerKind);
		}

		/// <summary>
		/// Gets the full path for this object that would be used if it were
		/// serialized with the specified <see cref="SerializerKind"/>.
		/// </summary>
		/// <param name="serializerKind">The serializer kind</param>
		/// <returns>The full path for this object</returns>
		public string GetFullPath(SerializerKind serializerKind)
		{
			return m_serializable.GetFullPath(serializerKind);
		}


		/// <summary>
		/// Gets the index into a list when the object was deserialized. This
		/// is used internally by the Serializer{T} to assist with serializing properties
		/// that are in a list<T>, but are serialized to a different location than the owning
		/// object is being serialized from so a hierarchy can be determined
		/// </summary>
		public int Index { get { return m_serializable.Index; } }

		/// <summary>
		/// Sets this object's file name without its extension
		/// </summary>
		/// <param name="filename"></param>
		public void SetFileNameWithoutExtension(string filename)
		{
			m_serializable.SetFileNameWithoutExtension(filename);
		}

		/// <summary>
		/// Sets the file extension for the specified serializer. This is the file extension
		/// that is used when this object is serialized with the specified serializer.
		/// </summary>
		/// <param name="serializerKind">The serializer type</param>
		/// <param name="extension">The file extension to use</param>
		public void SetFileNameExtension(SerializerKind serializerKind, string extension)
		{
			m_serializable.SetFileNameExtension(serializerKind, extension);
		}

		/// <summary>
		/// Gets a serializer for this type.
		/// </summary>
		/// <param name="kind">The serializer type</param>
		/// <returns>The serializer</returns>
		public Serializer<Subject> GetSerializer(SerializerKind kind)
		{
			return m_serializable.GetSerializer(kind);
		}

		/// <summary>
		/// Assigns this object to a serialized container object. Subjects are not
		/// contained by another object, so this is not supported.
		/// </summary>
		/// <param name="serializable">The serialization data</param>
		/// <param name="config">The application configuration</param>
		/// <param name="containerObject">The container object</param>
		public void AssignToContainerObject(ISerialization serializable, IReadOnlyConfig config, ISerializableContainerObject containerObject)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// This can be implemented by an object that is serialized to a sub-path of another serialized
		/// object so that it can be validated that it is reachable by a <see cref="Serializer{T}"/>
		/// </summary>
		/// <returns>The container object's unique id that contains this object</returns>
		public string GetContainerId()
		{
			return null;
		}


		/// <summary>
		/// The explicit interface version returns the id so contained objects can find their
		/// subject; the public one returns null because a subject has no container.
		/// </summary>
		string ISerializableContainerObject.GetContainerId()
		{
			return this.m_id;
		}

		/// <summary>
		/// Gets the last modified date of the file, as of the last load or save of the
		/// object.
		/// </summary>
		public DateTime LastModified { get { return m_serializable.LastModified; } }

		/// <summary>
		/// Gets the date the file was created as of the last load or save of the
		/// object.
		/// </summary>
		public DateTime Created { get { return m_serializable.Created; } }

		public string GetNewName(Subject subject)
		{
			throw new NotSupportedException("Method not implemented for subjects");
		}

		/// <summary>
		/// Activates this serializable object
		/// </summary>
		public void Activate()
		{
		}

		/// <summary>
		/// Deactivates this serializable object
		/// </summary>
		public void Deactivate()
		{
			// Disposes cached lists and empties the cache so later lookups reload from disk.
			if (mDeserializedLists != null)
			{
				foreach (var obj in mDeserializedLists.Values)
				{
					if (obj is IDisposable)
					{
						((IDisposable) obj).Dispose();
					}
				}
				mDeserializedLists.Clear();
			}
		}


		internal void SetCreated(DateTime created)
		{
			m_serializable.InternalSetCreated(created);
		}

		internal void SetModified(DateTime modified)
		{
			m_serializable.InternalSetLastModified(modified);
		}

		public string GetContainedObjectsPath()
		{
			return m_serializable.RootDirectoryPath;
		}


		#endregion

		public override string ToString()
		{
			return this.Id;
		}

		public override int GetHashCode()
		{
			// Combines id and full path, so renaming a subject changes its hash code; do not keep
			// one in a hash set across a rename.
			return (Id + m_serializable.GetFullPath(SerializerKind.CPSpro2010)).GetHashCode();
		}

		/// <summary>
		/// Any change reported by the base aggregator marks the subject dirty.
		/// </summary>
		internal override void OnChanged(string path, string newValue, string oldValue)
		{
			m_serializable.IsDirty = true;
		}
		/// <summary>
		/// Rename this subject.
		/// </summary>
		/// <param name="newId"></param>
		/// <param name="autoIncremenetOnDuplicate"></param>
		public void Rename(string newId, bool autoIncremenetOnDuplicate)
		{
			// Cached lists were built for the old directory paths; they are disposed and dropped
			// so later lookups reload from the new location.
			if (mDeserializedLists != null)
			{
				// Dispose of cached lists to bust the cache,
				// forcing things to be reloaded when next requested
				foreach (var obj in mDeserializedLists.Values)
				{
					if (obj is IDisposable)
					{
						((IDisposable)obj).Dispose();
					}
				}
				mDeserializedLists.Clear();
				mDeserializedLists = new Dictionary<string, object>();
			}

			var thisFilePath = m_serializable.GetFullPath(SerializerKind.CPSpro2010);
			var thisSubjDir = Path.GetDirectoryName(thisFilePath);
			var parentDir = Path.GetDirectoryName(thisSubjDir);

			var newSubjDir = Path.Combine(parentDir, newId);
			int counter = 2;
			string newIdWithIncrement = newId;
			var fileSys = m_serialization.FileSystem;
			// Non-short-circuit '&' so the existence check always runs; with auto-increment on, a
			// taken "Bob" tries "Bob.2", "Bob.3" and so on until a free directory is found. With
			// it off the loop never runs and the existing-directory check below throws instead.
			while ((string.Compare(thisSubjDir, newSubjDir, true) != 0) & fileSys.DirectoryExists(newSubjDir) & autoIncremenetOnDuplicate)
			{
				newIdWithIncrement = $"{newId}.{counter}";
				newSubjDir = Path.Combine(parentDir, newIdWithIncrement);
				++counter;
			}
			newId = newIdWithIncrement;

			if(string.Compare(thisSubjDir, newSubjDir, true) != 0 && fileSys.DirectoryExists(newSubjDir))
            {
				throw new InvalidOperationException("Cannot rename subject \"" + this.m_id + "\" to \"" + newId + "\". A subject with the same ID already exists.");
            }

			var newFileName = newId + "." + m_serializable.GetFileNameExtension(SerializerKind.CPSpro2010);
			var newFilePath = Path.Combine(newSubjDir, newFileName);
			// The old file name is joined to the new directory because by the time it is moved the
			// directory has already been moved; e.g. ".../Bob.2/Bob.cps" for a rename of Bob.
			var oldFilePath = Path.Combine(newSubjDir, Path.GetFileName(thisFilePath));



			var oldId = this.m_id;
			this.m_id = newId;
			this.IsDirty = true;
			this.RequiresIntegrityCheck = true;
			// The subject file is saved under the new id while still in the old directory, so the
			// later moves carry content that already holds the new id.
			this.m_serializable.Save(SerializerKind.CPSpro2010);

			// Case-insensitive, so a rename that only changes letter case keeps the same directory
			// and skips the move.
			if (string.Compare(thisSubjDir, newSubjDir, true) != 0)
			{
				// Move Subject to a new folder, if not a difference in case of the subject id
				try
				{
					fileSys.MoveDirectory(thisSubjDir, newSubjDir);
				}
				catch
				{
					// If something goes wrong here, back-track to the old id
					this.m_id = oldId;
					this.IsDirty = true;
					this.m_serializable.Save(SerializerKind.CPSpro2010);
					throw;
				}
			}
			if (string.Compare(oldFilePath, newFilePath, true) != 0)
			{
				// Rename Subject file, if not a difference in case of the subject id
				try
				{
					fileSys.MoveFile(oldFilePath, newFilePath);
				}
				catch
				{
					// If something goes wrong here, back-track to the old id
					fileSys.MoveDirectory(newSubjDir, thisSubjDir);
					this.m_id = oldId;
					this.IsDirty = true;
					this.m_serializable.Save(SerializerKind.CPSpro2010);
					throw;
				}
			}

			// Re-create the serialization background process info, so
			// changes to subdirectories go to the correct location.
			m_serializable = new SerializableObjectImpl(m_serialization, m_serializable, this, newSubjDir, this.m_id);

			// Charts hold a reference to their container, so each one is re-assigned to this
			// subject and re-saved under the new folder.
			UpdateChartReferences(newSubjDir, newId);
		}

		/// <summary>
		/// Loads each chart file in the subject's chart directory, re-attaches it to this subject
		/// and saves it. A chart that fails to load or save is skipped silently, so the rename
		/// still completes.
		/// </summary>
		private void UpdateChartReferences(string newSubjectFolder, string newId)
		{
			var serializer = m_serialization.GetSerializer<Chart>(SerializerKind.CPSpro2010, false);
			string filePattern = string.Format("*.{0}", serializer.GetFileExtension());
			var serializationDirectoryName = serializer.GetSerializationDirectoryName();
			string directory = newSubjectFolder;
			if (!string.IsNullOrWhiteSpace(serializationDirectoryName))
				directory = Path.Combine(newSubjectFolder, serializationDirectoryName);

			var fileSys = m_serialization.FileSystem;
			if (fileSys.DirectoryExists(directory))
			{
				foreach (string file in
					fileSys.EnumerateFiles(directory, filePattern, SearchOption.TopDirectoryOnly))
				{
					try
					{
						var info = m_serialization.DetermineFileType(file);
						if ((info == null) || (info.Type == typeof(Chart)))
						{
							var chart = serializer.Deserialize(file);
							chart.AssignToContainerObject(m_serialization, m_config, this);
							chart.Save(SerializerKind.CPSpro2010);
						}
					}
					catch
					{
					}
				}
			}
		}

	}
}
