/*
 * Requests the checksum of one internal flash block by index and returns it as
 * MemoryBlockMetadata. The request carries only the index. A reply carries the index, four padding
 * bytes and a 16-byte checksum, which OnDeserializeParams unpacks and the Execute callback passes
 * to the task.
 */
using System;
using System.Threading.Tasks;
using Prinonia.Core.Firmware;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    [CommandSpec(CommandType.GetInternalFlashChecksum)]  
    public class GetInternalFlashChecksumCommand : Command
    {
        public MemoryBlockMetadata BlockMetadata { get; private set; }

        public override int GetIdentifier()
        {
            return CommandType.GetInternalFlashChecksum;
        }

        public GetInternalFlashChecksumCommand(CommandTarget target, Int32 blockIndex) : base(target)
        {
            // Until a reply is deserialized the checksum is null and only the index is set.
            BlockMetadata = new MemoryBlockMetadata(blockIndex, null);
        }

        public GetInternalFlashChecksumCommand(Int32 blockIndex)
            : this(CommandTarget.Remote, blockIndex)
        {

        }

        internal GetInternalFlashChecksumCommand()
            : this(CommandTarget.Remote, 0)
        {

        }

        // called by Command.Serialize()
        protected override string SerializeParameters()
        {
            if (IsResponse)
            {
                // Index 5 is sent as 05; a response adds eight zero hex digits, four bytes, and
                // then the checksum.
                return BlockMetadata.Index.ToString("X2")
                    + "00000000" // pad for backwards compatiblity
                    + (BlockMetadata.MD5Checksum != null ? Prinonia.Core.Encoders.HexEncoder.GetString(BlockMetadata.MD5Checksum) : "");
            }
            else
            {
                return BlockMetadata.Index.ToString("X2");
            }
        }

        protected override void OnDeserializeParams(byte[] buffer, Int32 length)
        {
            // Byte 0 is the index, bytes 1 to 4 the padding, and bytes 5 to 20 the checksum; the
            // buffer must hold at least 5 bytes for the padding copy.
            var index = (int)buffer[0];
            byte[] dummySize = new byte[4];
            byte[] checksum = new byte[16];

            Array.Copy(buffer, 1, dummySize, 0, dummySize.Length);
            // A reply shorter than 21 bytes leaves the checksum as the zero-filled 16-byte array
            // allocated above rather than null.
            if (length >= (1+4+16))
            {
                checksum = new byte[16];
                Array.Copy(buffer, (1 + 4), checksum, 0, checksum.Length);
            }
            BlockMetadata = new MemoryBlockMetadata(index, checksum);
        }

        public Task<MemoryBlockMetadata> Execute(IRemote remote)
        {
            var pendingTask = new TaskCompletionSource<MemoryBlockMetadata>(this);

            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithExceptionCallback((e) =>
                {
                    return pendingTask.TrySetException(e);
                })
                .WithResultsCallback((r) =>
                {
                    // The first result completes the task; TrySetResult ignores any later
                    // responses.
                    pendingTask.TrySetResult(((GetInternalFlashChecksumCommand)r).BlockMetadata);
                    return false; // multiple responses expected...
                })
                .Build();

            remote.ExecuteCommand(cmd);
            return pendingTask.Task;
        }

        public static Task<MemoryBlockMetadata> Execute(IRemote remote, int blockIndex, CommandTarget target)
        {
            var cmd = new GetInternalFlashChecksumCommand(target, blockIndex);
            return cmd.Execute(remote);
        }
    }
}
