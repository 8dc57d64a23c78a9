namespace Prinonia.Core.Firmware
{
    /// <summary>
    /// Options for textual firmware component metadata display
    /// </summary>
    public enum ComponentMetadataFormat
    {
        /// <summary>
        /// Single-line form, for logs and lists.
        /// </summary>
        CompactString,
        HumanReadable
    }
}
