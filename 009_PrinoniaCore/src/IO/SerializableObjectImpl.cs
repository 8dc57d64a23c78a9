/*
 * Keeps one T object's storage location, change flag and timestamps, and saves it with the
 * serializer picked by a SerializerKind. The path is the root directory, then a per-kind
 * subdirectory, then the base name and a per-kind extension. The subdirectory and extension sit in
 * per-kind caches. The second constructor or SetFileNameExtension can fill them; otherwise the
 * kind's serializer fills them on first use. Save and GetFullPath read these caches.
 * AssignToContainerObject replaces the root with the container's path.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Text.RegularExpressions;

namespace Prinonia.Core.IO
{
	public class SerializableObjectImpl<T> : ISerializableObject<T> where T : class, ISerializableObject<T>
	{
		// The platform's directory separator ("\" on Windows).
		private static readonly string Sep = Path.DirectorySeparatorChar.ToString();
		private readonly ISerialization m_serialization;
		private string m_conatinerId;
		private string m_rootDirectoryPath;
		private string m_fileNameWithoutExtension;
		private readonly T m_serializableObject;
		private DateTime m_lastmodified;
		private DateTime m_created;

		private readonly ConcurrentDictionary<SerializerKind, string> m_directoryName = new ConcurrentDictionary<SerializerKind, string>();
		private readonly ConcurrentDictionary<SerializerKind, string> m_fileNameExtension = new ConcurrentDictionary<SerializerKind, string>();

		/// <summary>
		/// When impl is given, Created and LastModified are copied from it; when impl is null, both
		/// start at the current local time. A null fileNameWithoutExtension leaves the base name
		/// unset.
		/// </summary>
		public SerializableObjectImpl(ISerialization serialization, SerializableObjectImpl<T> impl, T serializableObject, string rootDirectoryPath, string fileNameWithoutExtension)
		{
			IsDirty = false;

			m_serialization = serialization;
			m_serializableObject = serializableObject;
			m_rootDirectoryPath = rootDirectoryPath;

			if (m_rootDirectoryPath != null)
			{
				// Normalize the root to end in exactly one separator (a backslash on Windows). For example, "C:\\data" and
				// "C:\\data\\\\" both become "C:\data\". Runs of backslashes collapse anywhere in
				// the path, so a leading UNC "\\" is also reduced to one.
				if (!m_rootDirectoryPath.EndsWith(Sep))
					m_rootDirectoryPath = m_rootDirectoryPath + Sep;
				m_rootDirectoryPath = Regex.Replace(m_rootDirectoryPath, Regex.Escape(Sep) + "+", Sep);
			}
			if (fileNameWithoutExtension != null)
				m_fileNameWithoutExtension = fileNameWithoutExtension;

			if (impl == null)
			{
				m_created = DateTime.Now;
				m_lastmodified = DateTime.Now;
				return;
			}

			m_created = impl.Created;
			m_lastmodified = impl.LastModified;
		}
		
		/// <summary>
		/// Splits fullPath into the cached parts, so later lookups for serializerKind skip the
		/// serializer. On Windows, "C:\data\Jobs\a.xml" gives extension "xml", directory name
		/// "Jobs\", root "C:\data\" and base name "a".
		/// </summary>
		public SerializableObjectImpl(ISerialization serialization, SerializerKind serializerKind, T serializableObject, string fullPath)
		{
			IsDirty = false;
			
			if (fullPath == null)
				throw new ArgumentNullException(nameof(fullPath));

			if (serialization == null)
				throw new ArgumentNullException(nameof(serialization));

			m_serialization = serialization;
			m_serializableObject = serializableObject;
			
			m_fileNameExtension.TryAdd(serializerKind, Path.GetExtension(fullPath).Replace(".", ""));

			var dirName = Path.GetDirectoryName(fullPath);
			var directoryName = Path.GetFileName(dirName) ?? "";
			m_rootDirectoryPath = Path.GetDirectoryName(dirName) ?? "";
			m_fileNameWithoutExtension = Path.GetFileNameWithoutExtension(fullPath);
			m_created = DateTime.Now;
			m_lastmodified = DateTime.Now;
			
			if (!directoryName.EndsWith(Sep))
				directoryName += Sep;
			m_directoryName.TryAdd(serializerKind, directoryName);

			if (!m_rootDirectoryPath.EndsWith(Sep))
				m_rootDirectoryPath = m_rootDirectoryPath + Sep;
			m_rootDirectoryPath = Regex.Replace(m_rootDirectoryPath, Regex.Escape(Sep) + "+", Sep);
		}

		/// <summary>
		/// When the kind's directory name is empty, the file is written into the root itself, and
		/// the target directory is created first if it is missing. IsDirty is cleared only after
		/// the serializer returns without throwing.
		/// </summary>
		public void Save(SerializerKind serializerKind)
		{

			var rootPath = RootDirectoryPath;
			var dirName = GetDirectoryName(serializerKind);
			var directoryPath = rootPath;
			if (!string.IsNullOrEmpty(dirName))
				directoryPath = Path.Combine(rootPath, dirName);
			if (!m_serialization.FileSystem.DirectoryExists(directoryPath))
				m_serialization.FileSystem.CreateDirectory(directoryPath);

			var fileName = GetFileName(serializerKind);
			var filePath = Path.Combine(directoryPath, fileName);
			GetSerializer(serializerKind).Serialize(m_serializableObject, filePath, FileMode.Create);

			IsDirty = false;
		}

		public bool IsDirty { get; set; }

		/// <summary>
		/// Keeps the first answer for each kind. A directory name of "." (after trimming) is stored
		/// as empty, which puts files directly in the root.
		/// </summary>
		public string GetDirectoryName(SerializerKind serializerKind)
		{
			return m_directoryName.GetOrAdd(serializerKind, k =>
			{
				var rVal = m_serialization.GetSerializer<T>(k).GetSerializationDirectoryName().Trim();

				if (rVal == ".")
					rVal = string.Empty;

				return rVal;
			});
		}

		public string RootDirectoryPath => m_rootDirectoryPath;

		public string FileNameWithoutExtension => m_fileNameWithoutExtension;

		/// <summary>
		/// Returns the extension already cached for the kind, or asks the kind's serializer once
		/// and keeps its answer.
		/// </summary>
		public string GetFileNameExtension(SerializerKind serializerKind)
		{
			return m_fileNameExtension.GetOrAdd(serializerKind, k => m_serialization.GetSerializer<T>(k).GetFileExtension());
		}

		/// <summary>
		/// Inserts the dot itself, so extensions are kept without one: "a" and "xml" give "a.xml".
		/// </summary>
		public string GetFileName(SerializerKind serializerKind)
		{
			return $"{FileNameWithoutExtension}.{GetFileNameExtension(serializerKind)}";
		}

		/// <summary>
		/// Path.GetFullPath makes a relative root absolute against the current directory.
		/// SerializableObjectList compares this string, ignoring case, with the paths its file
		/// monitor reports.
		/// </summary>
		public string GetFullPath(SerializerKind serializerKind)
		{
			return Path.GetFullPath(Path.Combine(Path.Combine(RootDirectoryPath, GetDirectoryName(serializerKind)), GetFileName(serializerKind)));
		}

		public int Index { get; protected set; }

		public Serializer<T> GetSerializer(SerializerKind serializerKind)
		{
			return m_serialization.GetSerializer<T>(serializerKind);
		}

		/// <summary>
		/// Only the text after the leading dot goes through GetFileNameWithoutExtension, so
		/// ".hidden" stays ".hidden" and ".cfg.xml" becomes ".cfg".
		/// </summary>
		public void SetFileNameWithoutExtension(string filename)
		{
			//ensure we don't mistakenly strip away the dot for hidden files
			if (filename.StartsWith("."))
				m_fileNameWithoutExtension = "." + Path.GetFileNameWithoutExtension(filename.Substring(1));
			else
				m_fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filename);
		}

		/// <summary>
		/// Overwrites any cached extension for the kind, including one that came from the
		/// serializer; pass it without a leading dot.
		/// </summary>
		public void SetFileNameExtension(SerializerKind serializerKind, string extension)
		{
			m_fileNameExtension.AddOrUpdate(serializerKind, extension, (kind, s) => extension);
		}

		/// <summary>
		/// The container's path becomes the root as given, without the trailing-separator
		/// normalization the constructors apply.
		/// </summary>
		public void AssignToContainerObject(ISerialization serialization, Config.IReadOnlyConfig config, ISerializableContainerObject container)
		{
			m_conatinerId = container.GetContainerId();
			m_rootDirectoryPath = container.GetContainedObjectsPath();
		}

		public string GetContainerId()
		{
			return m_conatinerId;
		}

		public DateTime LastModified => m_lastmodified;

		protected void SetLastModified(DateTime dateTime)
		{
			m_lastmodified = dateTime;
		}

		public DateTime Created => m_created;

		protected void SetCreated(DateTime dateTime)
		{
			m_created = dateTime;
		}
	}
}
