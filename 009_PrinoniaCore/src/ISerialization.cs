/*
 * Contract for locating serializers by kind and object type, identifying files by path, and
 * reaching the file system and the InformationTypes. Both generic GetSerializer overloads require
 * T to be a class implementing ISerializableObject<T>, and one adds a validate flag.
 */
using System;

using Prinonia.Core.IO;
using Prinonia.Core.Config;

namespace Prinonia.Core
{
    public interface ISerialization
    {
       bool Exists(SerializerKind serializerType, Type serializableObjectType);
        FileInfo DetermineFileType(string filePath);
        string GetFileLabel(string filePath);
        System.Type GetSerializerType(SerializerKind serializerKind, Type typeOfSerializableObject);
        Serializer<T> GetSerializer<T>(SerializerKind kind) where T: class, ISerializableObject<T>;
        Serializer<T> GetSerializer<T>(SerializerKind kind, bool validate) where T: class, ISerializableObject<T>;

        InformationTypes GetInfoTypes();

        IFileSystem FileSystem
        {
            get;
        }
    }
}
