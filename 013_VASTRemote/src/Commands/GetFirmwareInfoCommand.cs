/*
 * Asks a target for its firmware metadata and returns it through a task. When built with metadata
 * other than FirmwareMetadata.Empty, it sends that metadata instead, as a 64-byte block. The reply
 * is parsed with FirmwareMetadata.FromBytes, and Execute completes the task from the first result
 * or exception.
 */
using Prinonia.Core.Firmware;
using System;
using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
using Prinonia.Core.Encoders;

namespace VASTRemote.Commands
{
    [CommandSpec(CommandType.GetFirmwareInfo)]
    public class GetFirmwareInfoCommand : Command
    {
        public FirmwareMetadata Metadata { get; private set; }

        public override int GetIdentifier()
        {
            return CommandType.GetFirmwareInfo;
        }

        public override TimeSpan ExecutionTimeAllowed { get { return TimeSpan.FromSeconds(3); } }

        public GetFirmwareInfoCommand()
            : this(CommandTarget.Remote, null)
        {
        }

        public GetFirmwareInfoCommand(CommandTarget target)
            : this(target, null)
        {
        }

        public GetFirmwareInfoCommand(CommandTarget target, FirmwareMetadata metadata)
            :base(target)
        {
            Metadata = metadata;
        }

        protected override string SerializeParameters()
        {
            // Null and FirmwareMetadata.Empty both produce an empty parameter list, which is the
            // plain request form.
            if (Metadata == null || Metadata == FirmwareMetadata.Empty)
            {
                return "";
            }
            else
            {
                // The buffer is always 64 bytes, and any bytes ToBytes does not write stay zero.
                var metaData = new byte[64];
                Metadata.ToBytes(metaData, 0);
                return HexEncoder.GetString(metaData);
            }
        }

        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            // The last two buffer bytes are excluded from the metadata, as in the other commands
            // here; length must be at least 2.
            Metadata = FirmwareMetadata.FromBytes(buffer, 0, length-2);
        }

        public Task<FirmwareMetadata> Execute(IRemote remote)
        {
            var pendingTask = new TaskCompletionSource<FirmwareMetadata>(this);

            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithExceptionCallback((e) =>
                {
                    return pendingTask.TrySetException(e);
                })
                .WithResultsCallback((r) =>
                {
                    // The first result completes the task; TrySetResult ignores any later
                    // responses.
                    pendingTask.TrySetResult(((GetFirmwareInfoCommand)r).Metadata);
                    return false; // multiple responses expected...
                })
                .Build();

            remote.ExecuteCommand(cmd);
            return pendingTask.Task;
        }

        public static Task<FirmwareMetadata> Execute(IRemote remote, CommandTarget target)
        {
            var cmd = new GetFirmwareInfoCommand(target);
            return cmd.Execute(remote);
        }


    }
}
