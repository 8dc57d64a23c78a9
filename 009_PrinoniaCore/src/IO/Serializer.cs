using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Prinonia.Core.Config;

namespace Prinonia.Core.IO
{
	/// <summary>
	/// Base class for format-specific serializers. Saves go through a checksummed copy kept in a
	/// per-product, per-version temp area, and both directions force "." as the decimal separator.
	/// </summary>
	public abstract class Serializer<T> : ISerializer where T : ISerializableObject<T>
	{
		private const int DEFAULT_BUFFER_SIZE = 4 * 1024 * 1024;  //4mb

		private readonly ISerialization _serialization;

		public string CommonWorkingDirectoryPath { get; set; }

		protected InformationTypes InfoTypes { get; private set; }

		protected IReadOnlyConfig Config { get; private set; }

		protected Serializer(ISerialization serialization, IReadOnlyConfig config)
		{
			_serialization = serialization;
			Config = config;
		}

		internal void Initialize(string commonWorkingDir, InformationTypes informationTypes, bool validate)
		{
			InfoTypes = informationTypes;
			CommonWorkingDirectoryPath = commonWorkingDir;
			Validate = validate;
		}

		public ISerialization GetSerialization()
		{
			return _serialization;
		}

		public T Deserialize(string filePath)
		{
			return Deserialize(filePath, Encoding.Default);
		}

		/// <summary>
		/// Forces "." as the decimal separator on the calling thread before reading. The thread's
		/// culture is left changed afterwards.
		/// </summary>
		public T Deserialize(string filePath, Encoding encoding)
		{
			if (encoding == null)
				encoding = Encoding.Default;

			InitDeserialization();

			if (!_serialization.FileSystem.FileExists(filePath))
				throw new FileNotFoundException(filePath);

			FilePath = filePath;

			T retVal;

			//open for reading with read sharing, retrying a few times in case the file is still in use.
			Stream inputStream = null;

			int count = 0;
			// Retries the open up to 10 times, 250 ms apart, to ride out another process still
			// holding the file.
			for(; count < 10; count++)
			{
				try
				{
					inputStream = _serialization.FileSystem.OpenFile(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
				}
				catch
				{
					Thread.Sleep(250);
					continue;
				}

				break;
			}

			if(inputStream == null)
			{
				StringBuilder builder = new StringBuilder();

				// When every attempt fails, the error lists the file's ACL entries, attributes and
				// timestamps to help diagnose locking or permission problems.
				builder.AppendFormat("{0}here was an error opening {1}. It may be in use or corrupted.\n", count > 0 ? "After " + count + " attempts, t" : "T", filePath);

				//check to see whether or not the file exists and can be accessed for sanity checking
				if (OperatingSystem.IsWindows())
				foreach (FileSystemAccessRule access in _serialization.FileSystem.GetAccessControl(filePath).GetAccessRules(true, true, typeof(SecurityIdentifier)))
				{
					builder.AppendFormat("\tFile System Rights for Identity[{0}]: {1}\n", access.IdentityReference.Value, access.FileSystemRights.ToString());
				}

				FileAttributes attr = _serialization.FileSystem.GetFileAttributes(filePath);
				DateTime creationTime = _serialization.FileSystem.GetCreationTime(filePath);
				DateTime lastAccessTime = _serialization.FileSystem.GetLastAccessTime(filePath);
				DateTime lastWriteTime = _serialization.FileSystem.GetLastWriteTime(filePath);

				builder.AppendFormat("\tAttributes: {0}\n", attr);
				builder.AppendFormat("\tCreated: {0}\n", creationTime);
				builder.AppendFormat("\tLast Accessed: {0}\n", lastAccessTime);
				builder.AppendFormat("\tLast Modified: {0}\n", lastWriteTime);

				throw new IOException(builder.ToString());
			}

			try
			{
				var filenameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);

				if (inputStream.CanSeek)
					inputStream.Seek(0, SeekOrigin.Begin);

				retVal = Deserialize(inputStream, encoding);

				// Names the object after the file it came from, so a later Save writes back to the
				// same name.
				retVal.SetFileNameWithoutExtension(filenameWithoutExtension);
			}
			finally
			{
				if (inputStream != null)
				{
					inputStream.Close();
					inputStream.Dispose();
				}
			}

			//update serialized data after an upgrade, or when we know we don't need data to remain backwards compatible.  It is expected that
			//this will not be called often/at all once a new compatible format is finalized until we need to support yet another version of
			//deserialization specific to the original format for legacy data.  This was added so we don't immediately fail when customer PCs have been
			//upgraded.
			if (retVal.IsDirty)
				Serialize(retVal, filePath);

			return retVal;
		}

		private string GetFileSHA256(string filePath)
		{
			using (SHA256Managed sha = new SHA256Managed())
			{
				using (Stream stream = _serialization.FileSystem.OpenFile(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					return BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty);
				}
			}
		}

		private string GetSerializableSHA256(T obj)
		{
			// Serializes into a uniquely named temp file only to hash the output. The file is
			// always deleted. An empty return means hashing failed, and that empty value never
			// equals a real file hash.
			var tempPath = Path.Combine(Path.GetTempPath(), "Prinonia" + typeof(T).Name.Replace(" ", "") + "_" + Path.GetRandomFileName());

			try
			{
				using (Stream stream = _serialization.FileSystem.OpenFile(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
				{
					Serialize(obj,stream);
				}

				return GetFileSHA256(tempPath);
			}
			catch
			{
				return string.Empty;
			}
			finally
			{
				try
				{
					if (_serialization.FileSystem.FileExists(tempPath))
						_serialization.FileSystem.DeleteFile(tempPath);
				}
				catch
				{
				}
			}
		}


		private void FileOverwrite(string source, string destination)
		{
			//For some reason with CopyFileEx, overwriting a DAT file with an MHT would leave the MHT empty, sometimes,
			//presumably because there's an OS or CopyFileEx caching issue.  Since this is a backup copy, it won't be on a production
			//partition and can be slow, so we won't use the OS file copy when overwriting, but will copy by reading/writing.

			using(Stream sourceStream = _serialization.FileSystem.OpenFile(source, FileMode.Open, FileAccess.Read, FileShare.Read))
			using(Stream destinationStream = _serialization.FileSystem.OpenFile(destination, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				

				// A 4 MB buffer, allocated per call.
				byte[] buffer = new byte[DEFAULT_BUFFER_SIZE];

				int read;
				while((read = sourceStream.Read(buffer, 0, DEFAULT_BUFFER_SIZE)) > 0)
				{
					destinationStream.Write(buffer, 0, read);
				}
			}
		}

		public void Serialize(T obj, string filePath)
		{
			Serialize(obj, filePath, FileMode.Create);
		}

		public void Serialize(T obj, string filePath, FileMode mode)
		{
			//do not use the CurrentCulture because the current culture may use a "," instead of a "." as
			//a decimal seperator, which would cause data corruption, since we're not serializing to an
			//XSD that requires the use of ".".

			InitSerialization();

			var tempPath = Path.GetTempPath();
			tempPath = Path.Combine(tempPath, "Prinonia");

			//add the product directory
			var assembly = Assembly.GetEntryAssembly();
			var product = assembly?.GetCustomAttributes(typeof (AssemblyProductAttribute), false)?.FirstOrDefault() as
				AssemblyProductAttribute;
			if (product?.Product != null)
			{
				tempPath = Path.Combine(tempPath, product.Product.Trim().Replace(" ", ""));
			}

			//add the version directory
			tempPath = Path.Combine(tempPath, $"{assembly?.GetName().Version.Major}.{assembly?.GetName().Version.Minor}");

			//add the type directory
			tempPath = Path.Combine(tempPath, typeof (T).Name.Replace(" ",""));

			if (!_serialization.FileSystem.DirectoryExists(tempPath))
			{
				try
				{
					_serialization.FileSystem.CreateDirectory(tempPath);
				}
				catch (Exception e)
				{
					throw new Exception($"Error creating temp directory {tempPath}", e);
				}
			}

			FilePath = filePath;

			// Windows accounts and ACLs exist only on Windows; elsewhere the ACL step below is skipped.
			var identity = OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent() : null;

			//unblock, and set unblock attributes if necessary
			var identityName = identity?.User is not null ? identity.User.Value : "";
			//ensure proper security settings
			var destinationDirectory = Path.GetDirectoryName(filePath);

			if (destinationDirectory != null && !_serialization.FileSystem.DirectoryExists(destinationDirectory))
			{
				try
				{
					_serialization.FileSystem.CreateDirectory(destinationDirectory);
				}
				catch (Exception e)
				{
					throw new Exception("Error creating directory " + destinationDirectory, e);
				}
			}

			// Before overwriting an existing file, grants the current user write access if it
			// lacks it and clears the ReadOnly attribute. The ACL change is only made to the
			// in-memory object here.
			if (_serialization.FileSystem.FileExists(filePath))
			{
				var accessControl = identity is not null ? _serialization.FileSystem.GetAccessControl(filePath) : null;

				if (accessControl is not null)
				foreach (
					AccessRule access in accessControl.GetAccessRules(true, true, typeof (SecurityIdentifier))
					)
				{
					if (string.Compare(access.IdentityReference.Value, identityName, true) ==
					    0)
					{
						var fsAccess = access as FileSystemAccessRule;
						if ((fsAccess == null) ||
						    (fsAccess.FileSystemRights & FileSystemRights.Write) != 0)
						{
							//already has write... crazy! but no need to set
							break;
						}

						//apply permissions
						var rule = new FileSystemAccessRule(identity.Name,
							fsAccess.FileSystemRights | FileSystemRights.Write, AccessControlType.Allow);
						try
						{
							accessControl.AddAccessRule(rule);
							break;
						}
						catch (Exception e)
						{
							throw new
								IOException(
									string.Format(
										"The file {0} is not writable, and the user {1} does not have permissions to acquire write permissions either.",
										filePath, identity.Name), e);
						}
					}
				}

				var attr = _serialization.FileSystem.GetFileAttributes(filePath);

				if ((attr & FileAttributes.ReadOnly) != 0)
				{
					try
					{
						// XOR clears the flag because the bit is known to be set here.
						_serialization.FileSystem.SetFileAttributes(filePath, attr ^ FileAttributes.ReadOnly); //turn off readonly bit

						attr = _serialization.FileSystem.GetFileAttributes(filePath);

						if ((attr & FileAttributes.ReadOnly) != 0)
						{
							throw new Exception("The attempt to unset the ReadOnly attribute failed");
						}
					}
					catch (Exception e)
					{
						throw new
							FileLoadException(
								string.Format(
									"The file {0} is Read-Only, and there was an error trying to make the file Writable again.",
									filePath), e);
					}
				}
			}

			var storageAreaChanged = false;
			var fileHash = string.Empty;
			// The container id prefix keeps same-named files from different containers apart in
			// the shared temp folder.
			var workingPath = Path.Combine(tempPath, (obj.GetContainerId() != null ? obj.GetContainerId() + "_" : "") + Path.GetFileName(filePath));

			try
			{
				if (_serialization.FileSystem.FileExists(filePath))
				{
					// Keeps a backup of the current file contents named by their hash. Existing
					// backups are not recopied.
					fileHash = GetFileSHA256(filePath) ?? string.Empty;
					var destHashFile = (obj.GetContainerId() != null ? obj.GetContainerId() + "_" : "") + Path.GetFileName(filePath);
					destHashFile = Path.Combine(tempPath, destHashFile + "." + fileHash);

					if (!_serialization.FileSystem.FileExists(destHashFile)) //don't overwrite to prevent network usage, and prevent temp usage
						_serialization.FileSystem.CopyFile(filePath, destHashFile, true);
				}

				var objHash = GetSerializableSHA256(obj);
				var workingHashFile = workingPath + "." + objHash;

				// Writes only when the content differs from the file on disk and no temp copy with
				// that hash exists yet. The SetModified timestamp is truncated to the minute.
				if ((fileHash != objHash || string.IsNullOrEmpty(objHash)) && !_serialization.FileSystem.FileExists(workingHashFile))
				{
					using (Stream fileStream = _serialization.FileSystem.OpenFile(workingPath, mode, FileAccess.Write, FileShare.None))
					{
						try
						{
							//update the object's last modified time through reflection when it supports it.
							DateTime now = DateTime.Now.ToLocalTime();
							now = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, DateTimeKind.Local); //strip out seconds and milliseconds

							MethodInfo method = obj.GetType().GetMethod("SetModified", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(DateTime) }, null);

							if (method != null)
							{
								method.Invoke(obj, new object[] { now });
							}
						}
						catch
						{
						}

						Serialize(obj, fileStream);

						storageAreaChanged = true;
					}
				}

				// A temp copy with matching content already exists, so it is restored from there
				// instead of serializing again. The result is verified by hash.
				if (_serialization.FileSystem.FileExists(workingHashFile))
				{
					if (!_serialization.FileSystem.FileExists(filePath) || (fileHash != objHash))
					{
						_serialization.FileSystem.CopyFile(workingHashFile, filePath, true); //if we overwrite, we don't count that as a storage area change since it's replacing changed data with the same data

						if (!_serialization.FileSystem.IsFilePinned(filePath))
						{
							_serialization.FileSystem.SetPinnedAttribute(filePath); //ensure file is pinned
						}

						if (objHash != GetFileSHA256(filePath))
						{
							throw new Exception("The saved file checksum is invalid! The file was corrupted during saving..");
						}
					}
				}
			}
			catch (Exception e)
			{
				throw new Exception("Error saving " + filePath, e);
			}
			finally
			{
				// After a fresh serialization, renames the working file to carry its hash, copies
				// it over the target, and verifies the written file against that hash.
				if (storageAreaChanged)
				{
					try
					{
						//Prevent TemporaryFilesCleaner from wiping out data that we still need.
						//It's about access time, not creation time.  The OS updates creation time on *copy* but not *access*.

						string hash = GetFileSHA256(workingPath);
						string workingHashPath = workingPath + "." + hash;

						_serialization.FileSystem.MoveFile(workingPath, workingHashPath);

						if (!_serialization.FileSystem.FileExists(filePath))
						{
							_serialization.FileSystem.CopyFile(workingHashPath, filePath, true);
						}
						else
						{
							FileOverwrite(workingHashPath, filePath);
						}

						if (!_serialization.FileSystem.IsFilePinned(filePath))
						{
							_serialization.FileSystem.SetPinnedAttribute(filePath); //ensure file is pinned
						}

						if (hash != GetFileSHA256(filePath))
						{
							throw new Exception("The saved file checksum is invalid! The file was corrupted during saving..");
						}
					}
					catch (Exception e)
					{
						throw new Exception("Error saving " + filePath, e);
					}
				}
			}
		}

		public bool Validate { get; set; }

		public bool IgnoreValidationErrors { get; set; }

		private void InitSerialization()
		{
			// Clones the culture before changing it, because CurrentCulture can be a read-only
			// shared instance. Only the decimal separator changes.
			var info = Thread.CurrentThread.CurrentCulture;
			info = (System.Globalization.CultureInfo)info.Clone();
			var format = (System.Globalization.NumberFormatInfo)info.NumberFormat.Clone();
			format.NumberDecimalSeparator = ".";
			info.NumberFormat = format;
			Thread.CurrentThread.CurrentCulture = info;
		}

		private void InitDeserialization()
		{
			var info = Thread.CurrentThread.CurrentCulture;
			info = (System.Globalization.CultureInfo)info.Clone();
			var format = (System.Globalization.NumberFormatInfo)info.NumberFormat.Clone();
			format.NumberDecimalSeparator = ".";
			info.NumberFormat = format;
			Thread.CurrentThread.CurrentCulture = info;
		}

		protected string FilePath { get; set; }

		protected abstract T Deserialize(Stream inputStream, Encoding encoding);

		public abstract bool CanDeserialize(byte[] evidence);

		protected abstract void Serialize(T obj, Stream stream);

		public abstract string GetSerializationDirectoryName();

		public abstract string GetFileExtension();
	}
}
