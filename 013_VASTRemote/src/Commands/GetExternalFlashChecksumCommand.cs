using Prinonia.Core.Encoders;
using Prinonia.Core.Firmware;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Reads external flash block checksums from the selected device.
    /// </summary>
    [CommandSpec(0x8E)]
    public class GetExternalFlashChecksumCommand : Command
    {
        /// <summary>
        /// Gets block checksum metadata returned by the device.
        /// </summary>
        public List<MemoryBlockMetadata> BlockMetadata { get; private set; }
        /// <summary>
        /// Gets the first flash block index requested or returned.
        /// </summary>
        public int FirstBlockIndex { get; private set; }
        /// <summary>
        /// Gets the number of flash blocks requested or returned.
        /// </summary>
        public int NumberOfBlocks { get; private set; }

        /// <summary>
        /// Returns the wire identifier for the external-flash checksum command.
        /// </summary>
        /// <returns>The command identifier.</returns>
        public override int GetIdentifier()
        {
            return 0x8E;
        }

        /// <summary>
        /// Gets the time allowed for checksum reads, scaled by the requested block count.
        /// </summary>
        public override TimeSpan ExecutionTimeAllowed => TimeSpan.FromMilliseconds(500 + (NumberOfBlocks * 51));

        /// <summary>
        /// Initializes a checksum request for the specified device and flash block range.
        /// </summary>
        /// <param name="target">Device to query for flash metadata.</param>
        /// <param name="firstBlockIndex">Zero-based index of the first block to inspect.</param>
        /// <param name="numBlocks">Number of blocks to inspect.</param>
        public GetExternalFlashChecksumCommand(CommandTarget target, int firstBlockIndex, int numBlocks) : this(target,firstBlockIndex,numBlocks, new List<MemoryBlockMetadata>())
        { }

        /// <summary>
        /// Initializes a checksum request and stores a caller-provided metadata list for populated responses.
        /// </summary>
        /// <param name="target">Device to query for flash metadata.</param>
        /// <param name="firstBlockIndex">Zero-based index of the first block to inspect.</param>
        /// <param name="numBlocks">Number of blocks to inspect.</param>
        /// <param name="metadatas">Destination list populated from the device response.</param>
        public GetExternalFlashChecksumCommand(CommandTarget target, int firstBlockIndex, int numBlocks, List<MemoryBlockMetadata> metadatas) : base(target)
        {
            BlockMetadata = metadatas;
            FirstBlockIndex = firstBlockIndex;
            NumberOfBlocks = numBlocks;
        }

        /// <summary>
        /// Used by parser registration; a response built this way starts with an empty list, so the
        /// time budget stays at 500 ms.
        /// </summary>
        internal GetExternalFlashChecksumCommand(): this(CommandTarget.Remote, 0, 0) { }

        /// <summary>
        /// Encodes either the request range or response block count and checksum data.
        /// </summary>
        /// <returns>The serialized parameter string.</returns>
        protected override string SerializeParameters()
        {
            if (IsResponse)
            {
                // The response form adds six zero digits before the checksums, matching the
                // 6-byte header that deserialization skips.
                string ret = FirstBlockIndex.ToString("X4") + NumberOfBlocks.ToString("X2") + "000000";
                if (BlockMetadata != null)
                {
                    for (int i = 0; i < BlockMetadata.Count; i++)
                    {
                        ret += (BlockMetadata[i].MD5Checksum != null?HexEncoder.GetString(BlockMetadata[i].MD5Checksum):"");
                    }
                }
                return ret;
            }
            return FirstBlockIndex.ToString("X4") + NumberOfBlocks.ToString("X2");
        }

        /// <summary>
        /// Decodes a device response into block checksum metadata entries.
        /// </summary>
        /// <param name="buffer">Raw response payload.</param>
        /// <param name="length">Payload byte count to inspect.</param>
        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            var firstBlockReturned = (buffer[0] << 8) + buffer[1];
            // A block count of 0 in the response is treated as 1.
            var numberBlocksReturned = (buffer[2] > 0) ? buffer[2] : 1;
            // Reading stops at whichever comes first, the reported block count or the last whole
            // 16-byte checksum; the two trailing checksum bytes can never form a full block.
            for (int i = 6, block = firstBlockReturned; (i+16) <= length && (block < firstBlockReturned + numberBlocksReturned); i += 16, block++)
            {
                var chksum = new byte[16];
                Array.Copy(buffer, i, chksum, 0, chksum.Length);
                // This appends to the existing list, so a caller-supplied list keeps its earlier
                // contents.
                BlockMetadata.Add(new MemoryBlockMetadata(block, chksum));
            }
        }

        /// <summary>
        /// Executes the command and returns the checksum metadata from the device response.
        /// </summary>
        /// <param name="remote">Remote command channel.</param>
        /// <param name="retry">Retry attempts passed to the queued command.</param>
        /// <returns>A task containing checksum metadata for the requested flash block range.</returns>
        public Task<List<MemoryBlockMetadata>> Execute(IRemote remote, int retry)
        {
            var pendingTask = new TaskCompletionSource<List<MemoryBlockMetadata>>(this);

            var executableCommand = ExecutableCommand.BuilderFrom(this)
                .WithExceptionCallback((e) => {
                    return pendingTask.TrySetException(e);
                })
                .WithResultsCallback((r) =>
                {
                    // The result is the list from the parsed response object, not this instance's
                    // list.
                    pendingTask.TrySetResult(((GetExternalFlashChecksumCommand) r).BlockMetadata);
                    // Returns false even after setting the result, unlike the other commands,
                    // which return the TrySetResult value.
                    return false;
                })
                .WithRetry(retry)
                .Build();

            remote.ExecuteCommand(executableCommand);
            return pendingTask.Task;
        }

        /// <summary>
        /// Creates and executes a checksum query for the specified flash block range.
        /// </summary>
        /// <param name="remote">Remote command channel.</param>
        /// <param name="blockIndex">Zero-based index of the first flash block to inspect.</param>
        /// <param name="numBlocks">Number of flash blocks to inspect.</param>
        /// <param name="target">Device to query.</param>
        /// <param name="retry">Retry attempts passed to the queued command.</param>
        /// <returns>A task containing checksum metadata from the device response.</returns>
        public static Task<List<MemoryBlockMetadata>> Execute(IRemote remote, int blockIndex, int numBlocks, CommandTarget target, int retry)
        {
            GetExternalFlashChecksumCommand b = new GetExternalFlashChecksumCommand(target, blockIndex, numBlocks);
            return b.Execute(remote, retry);
        }
    }
}
