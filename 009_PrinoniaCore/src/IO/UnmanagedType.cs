namespace Prinonia.Core.IO
{
    /// <summary>
    /// Matching is by the name of the member, so renaming it changes behavior.
    /// </summary>
    public enum UnmanagedType
    {
        /// <summary>Indicates a complex type: in-place array of length-prefixed strings</summary>
        InPlaceLPStr = 0
    }
}
