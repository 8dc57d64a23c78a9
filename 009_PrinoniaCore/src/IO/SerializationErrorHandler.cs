namespace Prinonia.Core.IO
{
    /// <summary>
    /// Delegate Function for error reporting in serializing and deserializing objects
    /// </summary>
    /// <param name="reporter"></param>
    public delegate void SerializationErrorHandler(SerializationErrorInfo reporter);
}
