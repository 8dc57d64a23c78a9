/*
 * Reads, builds and writes a screen asset made of 4096-byte pages, whose last page ends in a
 * 1024-byte metadata block. LoadRaw packs a raw binary file into pages and stamps its checksums
 * into the supplied metadata. The Load overloads take pages from hex text, a stream or ready
 * arrays, rebuild the metadata from the last page and check both hashes. Sign replaces the block
 * that Serialize copies into the last page. Serialize emits '#' headers and 64-byte hex lines that
 * ReadMemoryBlocks reads back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Prinonia.Core.Firmware
{
    public class ScreenAssetFile : IComponent
    {
        /// <summary>
        /// Bytes per hex text line, so a 4096-byte page is written as 64 lines.
        /// </summary>
        private static readonly int BlockSize = 64;

        public string SourceFile { get; private set; }

        public List<MemoryBlock> MemoryBlocks { get; protected set; }

        /// <summary>
        /// The 1024 bytes that Serialize lays over the end of the last page; ReadRaw, ReadFile or
        /// Sign sets it.
        /// </summary>
        private byte[] SignedMetadataBlock { get; set; }

        public IComponentMetadata Metadata { get; private set; }

        /// <summary>
        /// Metadata is assigned only after ReadRaw returns, so ReadRaw works on the passed object
        /// directly and overwrites its MD5Checksum and VerificationHash arrays in place.
        /// </summary>
        public static ScreenAssetFile LoadRaw(string fileName, Prinonia.Core.IO.IFileSystem fileSystem, ScreenAssetMetadata metadata)
        {
            ScreenAssetFile screen = new ScreenAssetFile();
            screen.ReadRaw(fileName, fileSystem, metadata);
            screen.Metadata = metadata;
            screen.SourceFile = fileName;
            return screen;
        }

        public static ScreenAssetFile Load(string fileName, Prinonia.Core.IO.IFileSystem fileSystem)
        {
            using (Stream str = fileSystem.OpenFileReadOnly(fileName))
            {
                return Load(fileName, str);
            }
        }

        /// <summary>
        /// The file name is only kept as a label here; the stream itself is parsed as hex text.
        /// </summary>
        public static ScreenAssetFile Load(string fileName, Stream stream)
        {
            ScreenAssetFile screen = new ScreenAssetFile();
            screen.SourceFile = fileName;
            List<byte[]> pages = ReadMemoryBlocks(stream);
            screen.ReadFile(pages);
            return screen;
        }

        /// <summary>
        /// With no file name available, SourceFile falls back to the name read from the metadata
        /// block.
        /// </summary>
        public static ScreenAssetFile Load(IList<byte[]> memoryBlocks)
        {
            ScreenAssetFile screen = new ScreenAssetFile();
            screen.ReadFile(memoryBlocks);
            screen.SourceFile = screen.Metadata.Name;
            return screen;
        }

        protected ScreenAssetFile()
        {
            MemoryBlocks = new List<MemoryBlock>();
        }

        /// <summary>
        /// Pages are numbered upward from meta.StartAddress, one per read into a 4096-byte buffer,
        /// and a short read still yields a full page. The hashes are stored in meta before it is
        /// serialized into SignedMetadataBlock. That block then overwrites the last 1024 bytes of
        /// the final page, which is rebuilt as a new MemoryBlock at the same address.
        /// </summary>
        protected void ReadRaw(string inputFilePath, Prinonia.Core.IO.IFileSystem fileSystem, ScreenAssetMetadata meta)
        {
            MD5 checksum = new MD5CryptoServiceProvider();
            checksum.Initialize();

            int blockAddress = meta.StartAddress;
            byte[] rawBytes;
            using (Stream str = fileSystem.OpenFileReadOnly(inputFilePath))
            {
                while (str.Position < str.Length)
                {
                    byte[] buffer = new byte[4096];
                    int count = str.Read(buffer, 0, 4096);
                    if (count == 0) continue;
                    // The whole 4096-byte buffer is hashed, including any bytes past count, so the
                    // MD5 is taken before the metadata is written into the last page.
                    checksum.TransformBlock(buffer, 0, buffer.Length, null, 0);
                    MemoryBlock block = MemoryBlock.Create(blockAddress++, buffer);
                    MemoryBlocks.Add(block);
                }
            }
            checksum.TransformFinalBlock(new byte[0], 0, 0);
            Array.Copy(checksum.Hash, meta.MD5Checksum, 16);
            // Computed while the last page still lacks metadata, although ComputeVerificationHash
            // leaves the last page out anyway.
            Array.Copy(ComputeVerificationHash(), meta.VerificationHash, 16);
            rawBytes = MemoryBlocks[MemoryBlocks.Count - 1].Data;
            SignedMetadataBlock = new byte[1024];
            meta.ToBytes(SignedMetadataBlock, 0);
            Array.Copy(SignedMetadataBlock, 0, rawBytes, rawBytes.Length - SignedMetadataBlock.Length, SignedMetadataBlock.Length);
            MemoryBlocks[MemoryBlocks.Count - 1] = MemoryBlock.Create(blockAddress - 1, rawBytes);
        }

        /// <summary>
        /// Turns hex text into 4096-byte pages. Text after a NUL is dropped, and lines starting
        /// with '#', '&lt;!--' or ';', or no longer than two characters, are skipped; this is how
        /// Serialize's headers are ignored. A page is added only once exactly 4096 decoded bytes
        /// are collected, so bytes left in a partial page at the end are not added. Disposing the
        /// reader also closes the given stream.
        /// </summary>
        private static List<byte[]> ReadMemoryBlocks(Stream stream)
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                List<byte[]> memoryBlocks = new List<byte[]>();
                byte[] buffer = new byte[4096];
                int buffOffset = 0;

                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (line.IndexOf('\0') >= 0) line = line.Substring(0, line.IndexOf('\0'));
                    if (line == null || line.StartsWith("#") || line.StartsWith("<!--") || line.StartsWith(";") || line.Length <= 2)
                        continue;

                    byte[] record = null;
                    record = Prinonia.Core.Encoders.HexEncoder.GetBytes(line);
                    Array.Copy(record, 0, buffer, buffOffset, record.Length);
                    buffOffset += record.Length;

                    if (buffOffset == 4096) // Page boundary reached - add the memory block
                    {
                        memoryBlocks.Add(buffer);
                        buffer = new byte[4096];
                        buffOffset = 0;
                    }
                }

                // Without a full page there is no last page to hold the metadata block, so the
                // file is rejected.
                if (memoryBlocks.Count == 0)
                {
                    throw new FirmwareValidationException("Invalid screen asset file. Unable to parse metadata");
                }

                return memoryBlocks;
            }
        }

        /// <summary>
        /// Metadata is parsed from the last 1024 bytes of the last page. Every page then becomes a
        /// MemoryBlock addressed from Metadata.StartAddress and is fed to MD5. A malformed block
        /// makes FromBytes throw ArgumentException rather than FirmwareValidationException.
        /// </summary>
        protected void ReadFile(IList<byte[]> pages)
        {
            MD5 checksum = new MD5CryptoServiceProvider();
            checksum.Initialize();

            SignedMetadataBlock = new byte[1024];
            Array.Copy(pages[pages.Count - 1], pages[pages.Count - 1].Length - SignedMetadataBlock.Length, SignedMetadataBlock, 0, SignedMetadataBlock.Length);
            Metadata = ScreenAssetMetadata.FromBytes(SignedMetadataBlock, 0, 1024);

            int blockAddress = Metadata.StartAddress;
            for (int i = 0; i < pages.Count; i++)
            {
                if (i == pages.Count - 1) // Last block
                {
                    // The stored block keeps the metadata bytes through a clone. The caller's page
                    // is then zeroed at bytes 3072 to 4095 before hashing, so the MD5 matches one
                    // taken without metadata; the caller's array is changed by this.
                    MemoryBlocks.Add(MemoryBlock.Create(blockAddress++, (byte[])pages[i].Clone()));
                    // Zero-fill the metadata area
                    for (int j = 3072; j < 4096; j++) pages[i][j] = 0;
                }
                else
                {
                    MemoryBlocks.Add(MemoryBlock.Create(blockAddress++, pages[i]));
                }
                checksum.TransformBlock(pages[i], 0, pages[i].Length, null, 0);
            }
            checksum.TransformFinalBlock(new byte[0], 0, 0);

            if (Metadata == null)
            {
                throw new FirmwareValidationException("Invalid screen asset file. Unable to parse metadata");
            }

            // A valid size is 1 to 64 pages; for example, 480x272 at 16 bits per pixel gives 64.
            if (Metadata.SizeInBlocks < 1 || Metadata.SizeInBlocks > 64)
            {
                throw new FirmwareValidationException("Invalid screen asset size");
            }

            for (int i = 0; i < 16; i++)
            {
                if (Metadata.MD5Checksum[i] != checksum.Hash[i])
                {
                    throw new FirmwareValidationException("Invalid screen asset file. MD5 checksum mismatch (expected: 0x" +
                        Prinonia.Core.Encoders.HexEncoder.GetString(Metadata.MD5Checksum) + ")");
                }
            }

            // A stored verification hash with any nonzero byte must match the computed one. One
            // that is all zero bytes, as every format version 1 block yields, is filled from the
            // computed value instead.
            var verificationHash = ComputeVerificationHash();
            if (HasVerificationHash())
            {
                var expectedVerificationHash = (Metadata as ScreenAssetMetadata)?.VerificationHash;
                for (int i = 0; i < 16; i++)
                {
                    if (expectedVerificationHash[i] != verificationHash[i])
                    {
                        throw new FirmwareValidationException("Invalid screen asset file. Verification checksum mismatch (expected: 0x" +
                            Prinonia.Core.Encoders.HexEncoder.GetString(expectedVerificationHash) + ")");
                    }
                }
            }
            else if (Metadata is ScreenAssetMetadata)
            {
                Array.Copy(verificationHash, ((ScreenAssetMetadata)Metadata).VerificationHash, 16);
            }
        }

        /// <summary>
        /// Serializes the current metadata into a fresh 1024-byte block and lets the signer edit it
        /// in place; a null signer leaves the plain metadata. The result replaces
        /// SignedMetadataBlock for the next Serialize.
        /// </summary>
        public void Sign(Action<byte[]> blockSigner)
        {
            byte[] signingBlock = new byte[1024];
            Metadata.ToBytes(signingBlock, 0);
            if (blockSigner != null) blockSigner(signingBlock);
            SignedMetadataBlock = signingBlock;
        }

        public void Serialize(Stream outputStream)
        {
            // The block counts as signed when any of its last 16 bytes is nonzero. ToBytes fills
            // only the first 94 bytes, so those stay zero unless a signer wrote there.
            bool isSigned = false;
            if (SignedMetadataBlock != null)
                for (int i = 0; i < 16; i++)
                    if (SignedMetadataBlock[SignedMetadataBlock.Length - 1 - i] != 0)
                        isSigned = true;

            // Disposing the writer also closes outputStream. The metadata lines all begin with
            // '#', so ReadMemoryBlocks skips them on reload.
            using (StreamWriter str = new StreamWriter(outputStream, Encoding.UTF8))
            {
                str.WriteLine("# CPSElite Screen Asset");
                str.WriteLine(Metadata.ToString(ComponentMetadataFormat.HumanReadable));
                if (isSigned)
                {
                    str.WriteLine("# Metadata Block Signed");
                }
                for (int i = 0; i < MemoryBlocks.Count; i++)
                {
                    MemoryBlock block = MemoryBlocks[i];
                    byte[] data = block.Data;
                    if (i == MemoryBlocks.Count - 1)
                    {
                        // The last page is cloned before the metadata block is copied in, so
                        // serializing leaves MemoryBlocks unchanged.
                        data = (byte[])block.Data.Clone();
                        if (SignedMetadataBlock != null)
                            Array.Copy(SignedMetadataBlock, 0, data, data.Length - SignedMetadataBlock.Length, SignedMetadataBlock.Length);
                        str.WriteLine("# Page " + i.ToString() + " (address: " + (Metadata.StartAddress + i).ToString("X4") + ") + metadata");
                    }
                    else
                    {
                        str.WriteLine("# Page " + i.ToString() + " (address: " + (Metadata.StartAddress + i).ToString("X4") + ")");
                    }
                    // Each page becomes Data.Length / 64 lines of 64 bytes, which is 64 lines for
                    // a 4096-byte page.
                    for (int j = 0; j < block.Data.Length / BlockSize; j++)
                    {
                        str.WriteLine(Prinonia.Core.Encoders.HexEncoder.GetString(data, j * BlockSize, BlockSize));
                    }
                }
            }
        }

        public void Serialize(string filePath, Prinonia.Core.IO.IFileSystem fileSystem)
        {
            using (Stream str = fileSystem.OpenFile(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
            {
                Serialize(str);
            }
        }

        public override string ToString()
        {
            if (Metadata != null) return SourceFile + " (" + Metadata?.ToString() + ")";
            return "Uninitialized Screen Asset";
        }

        /// <summary>
        /// Only a ScreenAssetMetadata carries this hash; the result is false when it is null or all
        /// zero bytes.
        /// </summary>
        public bool HasVerificationHash()
        {
            var verificationHash = (Metadata as ScreenAssetMetadata)?.VerificationHash;
            if (verificationHash == null) return false;
            foreach (var b in verificationHash) if (b != 0) return true;
            return false;
        }

        /// <summary>
        /// Hashes the MD5Checksum bytes of each MemoryBlock except the last, in order, so the page
        /// holding metadata never affects the result. With a single page this is the MD5 of empty
        /// input.
        /// </summary>
        private byte[] ComputeVerificationHash()
        {
            MD5 checksum = new MD5CryptoServiceProvider();
            checksum.Initialize();
            for (int i = 0; i < MemoryBlocks.Count - 1; ++i)
            {
                checksum.TransformBlock(MemoryBlocks[i].MD5Checksum, 0, MemoryBlocks[i].MD5Checksum.Length, null, 0);
            }
            checksum.TransformFinalBlock(new byte[0], 0, 0);
            return (byte[])checksum.Hash.Clone();
        }
    }
}
