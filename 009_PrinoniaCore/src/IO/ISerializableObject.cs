using System;
using Prinonia.Core.Config;

namespace Prinonia.Core.IO
{
    /// <summary>
    /// ISerializableObject allows operations on the object without knowing the specific type of the Object. This is abstracting some Generics functionality but simplifies method calls
    /// </summary>
    public interface ISerializableObject
    {
        /// <summary>
        /// Saves the current object at the path given by the RootDirectoryPath and the GetFileNameExtension functions
        /// </summary>
        /// <param name="serializerKind"></param>
        void Save(SerializerKind serializerKind);

        /// <summary>
        /// Gets or sets whether the object has been modified.
        /// </summary>
        bool IsDirty { get; set; }

        /// <summary>
        /// Folder, extension, file name and full path all depend on the serializer kind, since each
        /// format is stored separately.
        /// </summary>
        string GetDirectoryName(SerializerKind serializerKind);
        string RootDirectoryPath { get; }
        string FileNameWithoutExtension { get; }
        string GetFileNameExtension(SerializerKind serializerKind);

        /// <summary>
        /// File name is FileNameWithoutExtension joined with the extension for the given kind.
        /// </summary>
        string GetFileName(SerializerKind serializerKind);
        string GetFullPath(SerializerKind serializerKind);

        /// <summary>
        /// Returns the index of the serialized object. This is used to generate the ID for objects being loaded.
        /// </summary>
        int Index { get; }

        /// <summary>
        /// Sets the filename without the extension
        /// </summary>
        void SetFileNameWithoutExtension(string filename);

        /// <summary>
        /// Sets the filename extension. For example. "tcs" for a tube or "mcs" for a map.
        /// </summary>
        /// <param name="serializerKind"></param>
        /// <param name="extension">new extension. Cannot be null.</param>
        void SetFileNameExtension(SerializerKind serializerKind, string extension);

        /// <summary>
        /// Returns the DateTime when this object was last modified.
        /// </summary>
        DateTime LastModified { get; }

        /// <summary>
        /// Returns the DateTime when this object was Created.
        /// </summary>
        DateTime Created { get; }
    }
}
