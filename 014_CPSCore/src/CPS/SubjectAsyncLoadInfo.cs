/*
 * Holds the inputs of one asynchronous load of serializable objects of type T: the directory and
 * file pattern to read, the serializer to use, and two settable callbacks, one for serialization
 * errors and one of type OnObjectDeserialized<T>.
 */
using Prinonia.Core.IO;

namespace CPSCore.CPS
{
    internal class SubjectAsyncLoadInfo<T> where T : class, Prinonia.Core.IO.ISerializableObject<T>
    {
        public SubjectAsyncLoadInfo(string directory, string filePattern, Serializer<T> serializer)
        {
            this.Directory = directory;
            this.FilePattern = filePattern;
            this.Serializer = serializer;
        }

        public string Directory { get; private set; }

        public string FilePattern { get; private set; }

        public Serializer<T> Serializer { get; private set; }

        public SerializationErrorHandler SerializationErrorReporter { get; set; }

        public OnObjectDeserialized<T> OperationCompleteCallback { get; set; }
    }
}
