using Prinonia.Core.Config;

namespace Prinonia.Core.IO
{
    /// <summary>
    /// ISerializableContainerObject is a Serializable object that is also a container for additional objects within it's file that will be serialized. These Objects should also implement ISerializableObject
    /// </summary>
    public interface ISerializableContainerObject : ISerializableObject
    {
        /// <summary>
        /// A string containing the name of the node used by the Config to contain all of the children objects
        /// </summary>
        /// <returns>A string containing the node name</returns>
        string GetContainedObjectsPath();

        /// <summary>
        /// A unique ID for the current container. Ideally this would be a GUID. This is used by ISerializableObjects to find their parent/container object
        /// </summary>
        /// <returns>A GUID/string</returns>
        string GetContainerId();
    }
}
