/*
 * Sends a request with no parameters and completes the returned task with the bytes carried in the
 * reply. Execute wraps the command in an ExecutableCommand whose callbacks complete the task, and
 * the static overload first builds the command for a given target.
 */
using System;
using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Exit from the boot loader. This will cause the controller to reset
    /// and begin running our code.
    /// </summary>
    [CommandSpec(CommandType.ExitBootloader)]        
    public class ExitBootLoaderModeCommand : Command
    {
        public byte[] Checksum { get; private set; }
        public byte[] GUID { get; private set; }

        public override int GetIdentifier()
        {
            return CommandType.ExitBootloader;
        }

        public ExitBootLoaderModeCommand(CommandTarget target)
            : base(target)       
        {
        }

        // called by Command.Deserialize
        internal ExitBootLoaderModeCommand()
            : this(CommandTarget.Remote)
        {

        }
        // called by Command.Serialize
        protected override String SerializeParameters()
        {
            return string.Empty;
        }

        // called by Command.Deserialize
        protected override void OnDeserializeParams(Byte[] buffer, Int32 length)
        {
            // The checksum is every buffer byte except the last two, so length 18 gives 16 bytes;
            // length must be at least 2.
            Checksum = new byte[length - 2];
            Array.Copy(buffer, 0, Checksum, 0, Checksum.Length);
        }

        public Task Execute(IRemote remote)
        {
            var pendingTask = new TaskCompletionSource<byte[]>(this);

            // Adding ExitBootloader repeats the identifier the builder already seeds from
            // GetIdentifier, so the accepted set is unchanged.
            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithAcceptableResults(CommandType.ExitBootloader)
                .WithExceptionCallback((e) =>
                {
                    return pendingTask.TrySetException(e);
                })
                .WithResultsCallback((r) =>
                {
                    var cmdResponse = (ExitBootLoaderModeCommand)r;
                    // The method returns a plain Task, but the underlying task is a Task<byte[]>
                    // whose result is the checksum bytes.
                    pendingTask.TrySetResult(cmdResponse.Checksum);
                    return false; // do not listen for any more responses...
                })
                .Build();

            remote.ExecuteCommand(cmd);
            return pendingTask.Task;
        }

        public static Task Execute(IRemote remote, CommandTarget target)
        {
            var cmd = new ExitBootLoaderModeCommand(target);
            return cmd.Execute(remote);
        }

    }
}
