using System;

namespace Prinonia.Media {
    /// <summary>
    /// Provides an implementation for editing metdata
    /// </summary>
    public interface IMetaDataEditor {
        /// <summary>
        /// Retrieves the value of a given metadata attribute by its name
        /// </summary>
        /// <param name="metadataAttributeName">The name of the attribute to retrieve</param>
        /// <returns>The value of the metadata attribute</returns>
        object GetMetadataAttribute(String metadataAttributeName);

        /// <summary>
        /// Removes a metadata attribute by its name
        /// </summary>
        /// <param name="metadataAttributeName">The name of the attribute to remove</param>
        void RemoveMetadataAttribute(String metadataAttributeName);

        /// <summary>
        /// Sets the value of a given metadata attribute.
        /// If the attribute does not exist, it is created.
        /// </summary>
        /// <param name="metadataAttributeName"></param>
        /// <param name="value"></param>
        void SetMetadataAttribute(String metadataAttributeName,object value);
        /// <summary>
        /// Commits all pending metadata changes and saves the modified file.
        /// </summary>
        void CommitMetadataChanges();
    }
}
