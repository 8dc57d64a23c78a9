using System.IO;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Class that is sourced in the items source for listings of serialized object files
    /// </summary>
    public class SerializableObjectListingItemProvider
    {
        /// <summary>
        /// The item keeps a reference to this FileInfo and reads its name on each access.
        /// </summary>
        System.IO.FileInfo _fileInfo;

        public SerializableObjectListingItemProvider(System.IO.FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name
        {
            // Shows the file name without its extension.
            get { return Path.GetFileNameWithoutExtension(_fileInfo.Name); }
        }
        /// <summary>
        /// Gets the file info.
        /// </summary>
        /// <value>
        /// The file info.
        /// </value>
        public FileInfo FileInfo
        {
            get { return _fileInfo; }
        }
    }
}
