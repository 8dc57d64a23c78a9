namespace Prinonia.Core.IO
{
    /// <summary>
    /// Delegate function for the Serializable Object List Changed Event
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void SerializableObjectListChangedHandler<T>(object sender, SerializableObjectListChangedEventArgs<T> e) where T : ISerializableObject<T>;
}
