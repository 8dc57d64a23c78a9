/*
 * Adds file metadata to a config node: version, creation and modification dates and tools, and
 * profile name.
 */
using System;

namespace Prinonia.Core.Config
{
    public interface IReadOnlyConfig : IConfigNode
    {
        Version FileVersion { get; }
        DateTime CreatedDate { get; }
        DateTime ModifiedDate { get; }
        string CreatedWith { get; }
        string ModifiedWith { get; }
        string ProfileName { get; }
    }
}
