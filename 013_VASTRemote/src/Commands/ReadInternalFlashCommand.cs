using System;
using System.Threading.Tasks;
using Prinonia.Core.Encoders;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// command to reads the provided block index
    /// </summary>
    [CommandSpec(0x80)]
    public class ReadInternalFlashCommand : Command
    {
        /// <summary>The block index to read</summary>
        public int BlockIndex { get; private set; }
        /// <summary>The data from the requested block</summary>
        public byte[] Data { get; private set; }
        /// <summary>the command identifier</summary>
        /// <returns>The identifier</returns>
        public override int GetIdentifier()
        {
            return 0x80;
        }
        /// <summary>Initializes a new instance of the <see cref="ReadInternalFlashCommand" /> class.</summary>
        /// <param name="target">The target of the instruction <see cref="CommandTarget" /></param>
        /// <param name="blockIndex">The block index.</param>
        public ReadInternalFlashCommand(CommandTarget target, int blockIndex) : base(target)
        {
            BlockIndex = blockIndex;
        }

        /// <summary>Initializes a new instance of the <see cref="ReadInternalFlashCommand" /> class.</summary>
        /// <param name="blockIndex">The block index.</param>
        public ReadInternalFlashCommand(int blockIndex)
            : this(CommandTarget.Remote, blockIndex) { }
        internal ReadInternalFlashCommand() : this(CommandTarget.Remote, 0) { }
        /// <summary>serializes the commands parameters</summary>
        /// <returns>the serialized command paramters</returns>
        protected override string SerializeParameters()
        {
            // The block index goes as at least two hex digits; Data is appended only when it is
            // present.
            return BlockIndex.ToString("X2") + ((Data != null) ? HexEncoder.GetString(Data) : "");
        }
        /// <summary>Deserialize the response to a command</summary>
        /// <param name="buffer">data buffer</param>
        /// <param name="length">data length</param>
        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            // The reply has the block index in byte 0 and the data after it. The last two counted
            // bytes are excluded, so a length below 3 throws on the array size.
            BlockIndex = buffer[0];
            Data = new byte[length - 3];
            Array.Copy(buffer, 1, Data, 0, Data.Length);
        }

        /// <summary>Executes send and return command to remote.</summary>
        /// <param name="remote">The remote.</param>
        /// <returns>A Task with the results of the operation <see cref="Task"/></returns>
        public Task<byte[]> Execute(IRemote remote)
        {
            // This is an instance method, so the constructed block index is used.
            TaskCompletionSource<byte[]> pendingTask = new TaskCompletionSource<byte[]>(this);

            IExecutableCommand command = ExecutableCommand.BuilderFrom(this)
                .WithExceptionCallback(e => { return pendingTask.TrySetException(e); })
                .WithResultsCallback(r => pendingTask.TrySetResult(((ReadInternalFlashCommand)r).Data)).Build();

            remote.ExecuteCommand(command);

            return pendingTask.Task;
        }
        /// <summary>Executes the send and return command to the remote</summary>
        /// <param name="remote">The remote.</param>
        /// <param name="blockIndex">The block index.</param>
        /// <param name="target">The command target <see cref="CommandTarget" /></param>
        /// <returns>Returns the data from the command <see cref="Task" /></returns>
        public static Task<byte[]> Execute(IRemote remote, int blockIndex, CommandTarget target)
        {
            ReadInternalFlashCommand command = new ReadInternalFlashCommand(target, blockIndex);
            return command.Execute(remote);
        }
    }
}
