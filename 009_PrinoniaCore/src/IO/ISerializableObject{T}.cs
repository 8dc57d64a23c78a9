using Prinonia.Core.Config;

namespace Prinonia.Core.IO
{
    /// <summary>
    /// ISerializableObject which uses a T which should inherit from the ISerializableObject class. These are normally an object class which can be serialized and deserialized to a Config based file. Examples would include recipe, map and auto tube
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface ISerializableObject<T> : ISerializableObject where T : ISerializableObject<T>
    {
        /// <summary>
        /// Get the serializer for use for this type of object
        /// </summary>
        /// <param name="serializerKind"></param>
        /// <returns></returns>
        Serializer<T> GetSerializer(SerializerKind serializerKind);

        /// <summary>
        /// Called when an object is being deserialized from the config file. This is used to place the object in to a specific container. For example this can be used to place a TubeUsage in to an AutoTube.
        /// </summary>
        /// <param name="currentConfig"></param>
        /// <param name="container"></param>
        void AssignToContainerObject(ISerialization serialization, IReadOnlyConfig currentConfig, ISerializableContainerObject container);

        /// <summary>
        /// Returns the unique ID/GUID for the SerializableContainerObject this object belongs to. If there is no parent, this should return a blank string.
        /// </summary>
        /// <returns></returns>
        string GetContainerId();
    }
}
