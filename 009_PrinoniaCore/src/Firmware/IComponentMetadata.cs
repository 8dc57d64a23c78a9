using System;
using System.Collections.Generic;

namespace Prinonia.Core.Firmware
{
    /// <summary>
    /// Implements its own equality comparer so metadata can be compared directly or used as a
    /// dictionary key comparer.
    /// </summary>
    public interface IComponentMetadata : IEqualityComparer<IComponentMetadata>
    {
        string Name { get; }
        /// <summary>
        /// Start address and size are counted in blocks, not bytes.
        /// </summary>
        int StartAddress { get; }
        int SizeInBlocks { get; }
        byte[] MD5Checksum { get; }
        Version Version { get; }
        Version BundleVersion { get; }
        DateTimeOffset Date { get; }

        /// <summary>
        /// Gets the Git commit hash associated with the build of the firmware
        /// </summary>
        /// <remarks>
        /// Bootloaders will never write this field.
        /// </remarks>
        byte[] GitCommit { get; }

        /// <summary>
        /// Gets an enumerable of extra metadata properties set by the source build file
        /// </summary>
        IEnumerable<KeyValuePair<string, string>> Extra { get; }

        void PutExtra(string key, string value);
        string GetExtra(string key);
        /// <summary>
        /// Writes into a caller-owned buffer starting at offset; the buffer must have room for the
        /// whole record.
        /// </summary>
        void ToBytes(byte[] buffer, int offset);
        string ToString(ComponentMetadataFormat format);
    }
}
