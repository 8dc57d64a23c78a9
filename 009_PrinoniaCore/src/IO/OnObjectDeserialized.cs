namespace Prinonia.Core.IO
{
    /// <summary>
    /// Delegate function that is called when an asynchronous object is deserialized
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="handler"></param>
    public delegate void OnObjectDeserialized<T>(AsyncSerializerHandler<T> handler) where T : class, ISerializableObject<T>;
}
