/*
 * Registry that maps a serializable object type plus a SerializerKind to a serializer
 * implementation type, and creates serializers by reflection through a constructor taking this
 * registry and the current profile's config. GetSerializer looks up a registration, creates the
 * instance and initializes it with the common working path and the information types;
 * DetermineFileType instead tries every registration against the head of a file until one says it
 * can deserialize it. GetFileLabel reads a file head as UTF-8 text to pull out a label element.
 * The constructor also seeds the working path's schemas folder from the program directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using FileInfo = Prinonia.Core.IO.FileInfo;

namespace Prinonia.Core
{
	public class Serialization : ISerialization
	{
		private readonly string _commonWorkingPath;
		/// <summary>
		/// Outer key is the object type, inner key the serializer kind, value the serializer
		/// implementation type.
		/// </summary>
		private readonly Dictionary<Type, Dictionary<SerializerKind, Type>> _serializers = new Dictionary<Type, Dictionary<SerializerKind, Type>>();

		public Serialization(string commonWorkingPath, IUserProfileManager profileManager, IFileSystem fileSystem)
		{
			_commonWorkingPath = commonWorkingPath;
			ProfileManager = profileManager;
			FileSystem = fileSystem;

			// The serializers read <common working path>\schemas\*.xsd: the schemas shipped beside the
			// program are placed there when missing (a clean machine has none).
			var shippedSchemas = Path.Combine(AppContext.BaseDirectory, "schemas");
			if (Directory.Exists(shippedSchemas))
			{
				fileSystem.CreateDirectory(Path.Combine(commonWorkingPath, "schemas"));
				foreach (var schema in Directory.GetFiles(shippedSchemas, "*.xsd"))
				{
					// Files already present in the working folder are kept, so an edited copy
					// there is not replaced by the shipped one.
					var target = Path.Combine(commonWorkingPath, "schemas", Path.GetFileName(schema));
					if (!fileSystem.FileExists(target))
						using (var stream = fileSystem.CreateFile(target))
							stream.Write(File.ReadAllBytes(schema));
				}
			}
		}

	    public IFileSystem FileSystem { get; }

	    public IUserProfileManager ProfileManager { get; }

		/// <summary>
		/// Registering the same object type and kind again replaces the earlier implementation
		/// type.
		/// </summary>
		public void Register(Type serializableObjectType, SerializerKind serializerKind, Type serializerImplementationType)
		{
			Dictionary<SerializerKind, Type> serializerImplementationsForObj = null;

			if(_serializers.ContainsKey(serializableObjectType))
			{
				serializerImplementationsForObj = _serializers[serializableObjectType];
			}

			if(serializerImplementationsForObj == null)
			{
				serializerImplementationsForObj = new Dictionary<SerializerKind, Type>();
				_serializers.Add(serializableObjectType, serializerImplementationsForObj);
			}

			if(serializerImplementationsForObj.ContainsKey(serializerKind)) {
				serializerImplementationsForObj[serializerKind] = serializerImplementationType;
			} else
			{
				serializerImplementationsForObj.Add(serializerKind, serializerImplementationType);
			}
		}

		public bool Exists(SerializerKind serializerType, Type serializableObjectType)
		{
			if(!_serializers.ContainsKey(serializableObjectType) || !_serializers[serializableObjectType].ContainsKey(serializerType))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Uses dictionary indexers, so an unregistered pair throws KeyNotFoundException; call
		/// Exists first.
		/// </summary>
		public Type GetSerializerType(SerializerKind serializerKind, Type typeOfSerializableObject)
		{
			return _serializers[typeOfSerializableObject][serializerKind];
		}

        /// <summary>
        /// With no kind given, CPSpro2010 is used, with validation on.
        /// </summary>
        public Serializer<T> GetSerializer<T>() where T : class, ISerializableObject<T>
		{
			return GetSerializer<T>(SerializerKind.CPSpro2010);
		}

        public Serializer<T> GetSerializer<T>(SerializerKind kind) where T : class, ISerializableObject<T>
        {
			return GetSerializer<T>(kind, true);
        }

		public Serializer<T> GetSerializer<T>(SerializerKind kind, bool validate) where T : class, ISerializableObject<T>
        {
			Type typeOfObjectToBeSerialized = typeof(T);

            if (!Exists(kind, typeOfObjectToBeSerialized))
            {
                throw new TypeInitializationException(
                    typeOfObjectToBeSerialized.ToString(),
                    new Exception($"{kind} serializer for type {typeOfObjectToBeSerialized} does not exist.")
                );
            }

            Type typeOfSerializer = GetSerializerType(kind, typeOfObjectToBeSerialized);
            ISerializer instance = CreateInstanceOf(typeOfSerializer, kind, typeOfObjectToBeSerialized);
			// The cast yields null when the registered type is not a Serializer<T> for this T,
			// which leads to the throw below.
			Serializer<T> serializer = instance as Serializer<T>;

			if (serializer == null)
			{
				throw new TypeInitializationException(
					typeOfObjectToBeSerialized.ToString(),
                    new Exception($"No default constructor found for the {typeOfObjectToBeSerialized} {kind} serializer.")
				);
			}

			// Initialization receives validate, and GetInfoTypes may pass null when there is no
			// current profile.
			serializer.Initialize(_commonWorkingPath, GetInfoTypes(), validate);

            return serializer;
        }

        private ISerializer CreateInstanceOf(Type typeOfSerializer, SerializerKind kind, Type objectType)
        {
            // The implementation type must declare a public constructor taking exactly
            // (ISerialization, IReadOnlyConfig).
            var ctor = typeOfSerializer.GetConstructor(new[] { typeof(ISerialization), typeof(Config.IReadOnlyConfig) });

            if (ctor == null)
            {
                throw new TypeInitializationException(
                    typeOfSerializer.ToString(),
                    new Exception($"No suitable constructor found for the {objectType} {kind} serializer.")
                );
            }

            // Each call creates a new serializer instance; nothing is cached.
            return (ISerializer)ctor.Invoke(new object[] { this, ProfileManager.CurrentProfile.Config });
        }

		/// <summary>
		/// Returns up to numBytesToRead bytes from the file head in a buffer of exactly that size,
		/// or null when fewer than 3 bytes could be read.
		/// </summary>
		private byte[] GetPreambule(string filePath, int numBytesToRead)
		{
            var preambule = new byte[numBytesToRead];

			int numBytes = 0;

            // The file is opened with FileShare.ReadWrite so it can be read while another writer
            // holds it open.
            using (var br = new BinaryReader(FileSystem.OpenFile(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                numBytes = br.Read(preambule, 0, preambule.Length);
				br.Close();
            }

			if (numBytes < 3)
			{
    			return null;
			}

			// These three bytes are the UTF-8 byte order mark; shifting the buffer left by three
			// makes the content start at index 0.
			if (preambule[0] == 0xef && preambule[1] == 0xbb && preambule[2] == 0xbf)
			{
                // http://stackoverflow.com/questions/7404027/read-this-file-and-collapse-the-first-two-bytes-down-to-nothing-and-cut-off-the-l
                // strip out the first three entries of BOM since they are not required and copy rest to new
				Array.Copy(preambule, 3, preambule, 0, preambule.Length - 3);
			}

			return preambule;
		}

		public FileInfo DetermineFileType(string filePath)
		{
            if (!FileSystem.FileExists(filePath))
            {
                // File doesn't exist, so no amount of delay will help.
                return null;
            }

            // Only the first 120 bytes are offered to the serializers for recognition.
            var preambule = GetPreambule(filePath, 120);

            if (preambule == null || preambule.Length == 0)
            {
                return null;
            }

            // The first object type and kind, in dictionary enumeration order, whose serializer
            // accepts the bytes decides the result.
            foreach (var objType in _serializers.Keys)
            {
                foreach (var serializerKind in _serializers[objType].Keys)
                {
                    try
                    {
                        var typeOfSerializer = _serializers[objType][serializerKind];
                        ISerializer instance = CreateInstanceOf(typeOfSerializer, serializerKind, objType);

                        if (instance.CanDeserialize(preambule))
                        {
                            return new FileInfo(objType, serializerKind, filePath);
                        }
                    }
                    catch { /* NOTHING */ }
                }
            }

			return null;
		}

        public string GetFileLabel(string filePath)
        {
            if (!FileSystem.FileExists(filePath))
            {
                // File doesn't exist, so no amount of delay will help.
                return null;
            }

            // A label is looked for only in the first 512 bytes of the file.
            var preambule = GetPreambule(filePath, 512);

            if (preambule == null || preambule.Length == 0)
            {
                return null;
            }

            var fileText = Encoding.UTF8.GetString(preambule);
            fileText = fileText.Replace("\r\n", "\n");

            string fileTextWithoutFirstLine = null;

            // Only files whose first line is exactly this XML declaration, after CRLF is turned
            // into LF, are searched for a label.
            if (fileText.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n"))
            {
                fileTextWithoutFirstLine = fileText.Substring(fileText.IndexOf('\n') + 1);
                var labelOpenTagIndex = fileTextWithoutFirstLine.IndexOf("<label>");

                if (labelOpenTagIndex > -1)
                {
                    var startIndex = labelOpenTagIndex + "<label>".Length;
                    var labelCloseTagIndex = fileTextWithoutFirstLine.IndexOf("</label>");

                    if (labelCloseTagIndex > -1)
                    {
                        // E.g. "<label>Ab</label>" at index 0: start is 7, the close tag is at 9,
                        // so the length is 2 and "Ab" is returned.
                        var labelLength = labelCloseTagIndex - startIndex;

                        return fileTextWithoutFirstLine.Substring(startIndex, labelLength);
                    }
                }
                else
                {
                    // With no opening label tag the file name is used; an opening tag without a
                    // closing one in the bytes read gives null.
                    return System.IO.Path.GetFileName(filePath);
                }
            }

            return null;
        }

		/// <summary>
		/// Returns null when the profile manager has no current profile.
		/// </summary>
		public InformationTypes GetInfoTypes()
		{
            UserProfile profile = ProfileManager.CurrentProfile;

            if (profile != null)
            {
                return new InformationTypes(profile);
            }

            return null;
		}
	}
}
