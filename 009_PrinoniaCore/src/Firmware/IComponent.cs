/*
 * Describes a firmware component with a source file, memory blocks and metadata, signed through a
 * caller-supplied callback that receives byte arrays.
 */
using System.Collections.Generic;
using System.IO;
using Prinonia.Core.IO;

namespace Prinonia.Core.Firmware
{
    public interface IComponent
    {
        string SourceFile { get; }

        List<MemoryBlock> MemoryBlocks { get; }

        IComponentMetadata Metadata { get; }

        void Sign(System.Action<byte[]> blockSigner);
        void Serialize(Stream stream);
        void Serialize(string filePath, IFileSystem fileSystem);
    }
}
