/*
 * Represents one firmware image as a metadata block plus a list of 4096-byte data blocks, and
 * reads and writes it as a text file of hex lines. ReadFrom and CreateFrom both end in Validate.
 * Validate checks the type and the block count, then compares an MD5 of all data blocks with the
 * checksum held in the metadata. Sign rebuilds the metadata block and hands it to a
 * caller-supplied signer. Serialize then writes the header comments, the metadata block and each
 * data block as 64-byte hex lines.
 */
using Prinonia.Core.Encoders;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Prinonia.Core.IO;

namespace Prinonia.Core.Firmware
{
    public class FirmwareFile : IComponent
    {
        /// <summary>
        /// Bytes per hex line in Serialize; 4096 / 64 gives 64 lines per block.
        /// </summary>
        static readonly int BlockSize = 64;

        public string SourceFile { get; private set; }
        public List<MemoryBlock> MemoryBlocks { get; protected set; }
        /// <summary>
        /// Has index 0xF when built by the constructor or by ReadFrom, and index 0 after Sign.
        /// </summary>
        public MemoryBlock MetadataBlock { get; protected set; }
        public IComponentMetadata Metadata { get; private set; }

        public static FirmwareFile LoadFrom(string fileName, IFileSystem fileSystem)
        {
            using (Stream fileStream = fileSystem.OpenFileReadOnly(fileName))
            {
                return LoadFrom(fileName, fileStream);
            }
        }

        public static FirmwareFile LoadFrom(string fileName, Stream inputStream)
        {
            FirmwareFile fw = new FirmwareFile(fileName, null, null);
            fw.ReadFrom(inputStream);
            return fw;
        }

        public static FirmwareFile CreateFrom(MemoryBlock[] data, FirmwareMetadata metadata)
        {
            // The file name comes from the enum, e.g. FWType.Main gives Main-signed.fw. Validate
            // throws FirmwareValidationException when the blocks don't match the metadata.
            FirmwareFile fw = new FirmwareFile($"{metadata.FirmwareType}-signed.fw", metadata, data);
            fw.Validate();
            return fw;
        }

        protected FirmwareFile(string fileName, FirmwareMetadata metadata, IEnumerable<MemoryBlock> blocks)
        {
            SourceFile = fileName;
            Metadata = metadata;
            if (Metadata != null)
            {
                // Built here only when metadata is known. LoadFrom passes null, and ReadFrom fills
                // the block from the file instead.
                byte[] metadataBytes = new byte[0x1000];
                // The metadata block starts at + 16 (16 byte MD5 checksum supplied at beginning of block)
                Metadata.ToBytes(metadataBytes, 16);
                MetadataBlock = MemoryBlock.Create(0xF, metadataBytes);
            }
            MemoryBlocks = new List<MemoryBlock>();
            if (blocks != null)
            {
                MemoryBlocks.AddRange(blocks);
            }
        }

        /// <summary>
        /// Lines starting with #, &lt;!-- or ; are skipped, and that covers every header line
        /// Serialize writes. Hex bytes from the remaining lines are packed into 4096-byte buffers.
        /// The first full buffer becomes the metadata block and each later one becomes a data
        /// block. Leftover bytes at the end that don't fill a whole buffer are dropped.
        /// </summary>
        protected void ReadFrom(Stream stream)
        {
            int startIdx = 0x00;
            using (StreamReader ipfStream = new StreamReader(stream, Encoding.UTF8))
            {
                byte[] data = new byte[0x1000];
                int offset = 0;

                byte[] metadataBytes = null;
                while (!ipfStream.EndOfStream)
                {
                    string block = ipfStream.ReadLine();
                    if (block != null && !block.StartsWith("#") && !block.StartsWith("<!--") && !block.StartsWith(";"))
                    {
                        if (block.Length <= 2)
                            continue;

                        byte[] newBytes = HexEncoder.GetBytes(block);
                        // A line may not cross a 4096-byte boundary. With 64-byte lines a block
                        // fills after exactly 64 lines, and a line that would overflow the current
                        // buffer throws rather than spilling into the next one.
                        if (newBytes.Length > data.Length - offset)
                        {
                            throw new FirmwareValidationException("Invalid firmware file. Data line exceeds block size");
                        }
                        Array.Copy(newBytes, 0, data, offset, newBytes.Length);
                        offset += newBytes.Length;

                        if (offset == 0x1000)
                        {
                            if (metadataBytes == null)
                            {
                                // First block is metadata, no checksums.
                                metadataBytes = data;
                                MetadataBlock = MemoryBlock.Create(0xF, metadataBytes);
                                // The first 16 bytes are the checksum area, so metadata is parsed
                                // from offset 16.
                                Metadata = FirmwareMetadata.FromBytes(data, 16, data.Length - 16);
                                // Data blocks are numbered from the metadata's StartAddress, which
                                // the FirmwareMetadata constructor sets to 0x10. That gives
                                // indices 0x10, 0x11 and so on.
                                startIdx = Metadata.StartAddress;
                            }
                            else
                            {
                                // Successful block
                                MemoryBlocks.Add(MemoryBlock.Create(startIdx++, data));
                            }
                            // A fresh buffer is needed because the previous array now belongs to
                            // the block just created.
                            data = new byte[0x1000];
                            offset = 0;
                        }
                    }
                }
            }
            // Also runs when no metadata block was read. Metadata is then null, and the type check
            // throws.
            Validate();
        }

        protected virtual void Validate()
        {
            // Check image data
            if (!(Metadata is FirmwareMetadata) ||
                !(((FirmwareMetadata)Metadata).FirmwareType == FirmwareMetadata.FWType.Main || ((FirmwareMetadata)Metadata).FirmwareType == FirmwareMetadata.FWType.Display))
            {
                throw new FirmwareValidationException("Invalid firmware type (must be one of 'Main' or 'Display')");
            }
            else if (Metadata.SizeInBlocks < 1 || Metadata.SizeInBlocks > 0x70)
            {
                throw new FirmwareValidationException("Invalid firmware image size");
            }
            // Check MD5 Checksum
            MD5 md5 = MD5.Create();
            // The hash covers every data block in list order and leaves out the metadata block.
            // Only the first 16 bytes of the stored checksum are compared.
            md5.Initialize();
            foreach (MemoryBlock block in MemoryBlocks)
            {
                md5.TransformBlock(block.Data, 0, block.Data.Length, null, 0);
            }
            md5.TransformFinalBlock(new byte[0], 0, 0);
            for (int i = 0; i < 0x10; i++)
            {
                if (Metadata.MD5Checksum[i] != md5.Hash[i])
                {
                    throw new FirmwareValidationException("Invalid firmware file. MD5 checksum mismatch (expected: 0x" + HexEncoder.GetString(Metadata.MD5Checksum) + ")");
                }
            }
        }

        /// <summary>
        /// Rebuilds the metadata block from Metadata rather than reusing the stored one, so bytes 0
        /// to 15 are zero when the signer sees them. The signer receives the whole 4096-byte buffer
        /// and may change it in place. A null signer leaves the block unsigned.
        /// </summary>
        public void Sign(Action<byte[]> blockSigner)
        {
            // Create metadata block
            byte[] metadataBytes = new byte[0x1000];
            // The metadata block starts at + 16 (16 byte MD5 checksum supplied at beginning of block)
            Metadata.ToBytes(metadataBytes, 16);
            if (blockSigner != null)
            {
                blockSigner(metadataBytes);
            }

            MetadataBlock = MemoryBlock.Create(0x00, metadataBytes);
        }

        /// <summary>
        /// Disposing the writer closes stream. Every header line starts with #, so ReadFrom skips
        /// them and rebuilds the metadata only from the hex block.
        /// </summary>
        public void Serialize(Stream stream)
        {
            using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8))
            {
                // Write Header - let's keep it generic for future binary file formats
                sw.WriteLine("# CPSElite Firmware");
                sw.WriteLine("# Firmware Metadata ");
                sw.WriteLine(Metadata.ToString(ComponentMetadataFormat.HumanReadable));
                sw.WriteLine("# End Firmware Metadata");

                // Write metadata data block
                FormatDataBlock(sw, MetadataBlock.Data, BlockSize);

                // Write firmware blocks
                int pageNo = 0x10;
                foreach (MemoryBlock fwBlock in MemoryBlocks)
                {
                    // Write the page specifier, then data
                    sw.WriteLine("# Page {0}", pageNo++);
                    FormatDataBlock(sw, fwBlock.Data, BlockSize);
                }
            }
        }

        public void Serialize(string filePath, IFileSystem fileSystem)
        {
            using (Stream stream = fileSystem.OpenFile(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                Serialize(stream);
            }
        }

        /// <summary>
        /// Writes data.Length / blockSize full lines, and a trailing remainder shorter than
        /// blockSize is not written. With 4096-byte blocks and 64-byte lines, nothing is lost.
        /// </summary>
        public void FormatDataBlock(StreamWriter sw, byte[] data, int blockSize)
        {
            for (int i = 0; i < data.Length / blockSize; i++)
            {
                sw.WriteLine(HexEncoder.GetString(data, i * blockSize, blockSize));
            }
        }

        public override string ToString()
        {
            if (Metadata != null)
            {
                return SourceFile + " (" + Metadata + ")";
            }
            return "Uninitialized Firmware File";
        }
    }
}
