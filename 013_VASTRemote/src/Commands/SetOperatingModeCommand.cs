/*
 * Switches the unit between collecting (0x01) and idle (0x00). When collection starts, Execute
 * first registers a scope named "DataRecording", tied to this command's Guid, that forwards each
 * received DataFrameReadyCommand to the caller's handler. A stop command removes that scope once
 * its result arrives, and any failure removes it as well. The static overloads only build the
 * command and call Execute.
 */
using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
namespace VASTRemote.Commands
{
    /// <summary>
    /// command for setting the operating mode of the unit, initialize the collection process
    /// </summary>
    [CommandSpec(0x01)]
    public class SetOperatingModeCommand : Command
    {
        public int Collect { get; private set; }
        internal SetOperatingModeCommand() : this(false)
        {
        }
        internal SetOperatingModeCommand(bool shouldCollect) : base(CommandTarget.Remote)
        {
            // Kept as the raw mode byte, so SerializeParameters sends it as two hex digits, "01"
            // or "00".
            Collect = shouldCollect ? 0x01 : 0x00;
        }
        public override int GetIdentifier() { return 0x01; }
        protected override string SerializeParameters()
        {
            return $"{Collect:X2}";
        }
        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            // An empty reply leaves the requested mode in place.
            if (length > 0)
            {
                Collect = buffer[0];
            }
        }
        public System.Threading.Tasks.Task Execute(IRemote remote, System.EventHandler<DataReadyEventArgs> dataReadyCallback)
        {
            TaskCompletionSource<bool> pendingTask = new TaskCompletionSource<bool>(this);

            // Only a start command opens the scope. Registering it before ExecuteCommand means it
            // already exists by the time the reply can arrive.
            if (Collect == 0x01)
            {
                DataRecordingExecutionScope executionScope = new DataRecordingExecutionScope(System.Threading.SynchronizationContext.Current);
                executionScope.Name = "DataRecording";
                executionScope.StartRecordingSession(Guid);
                executionScope.EventCommandReceived +=
                    (sender, args) =>
                    {
                        if (dataReadyCallback != null)
                        {
                            if (args.Command is DataFrameReadyCommand)
                            {
                                dataReadyCallback(args.Source, ((DataFrameReadyCommand)args.Command).Params);
                            }
                        }
                    };
                remote.RegisterScope(executionScope, true);
            }

            IExecutableCommand executableCommand = ExecutableCommand.BuilderFrom(this)
                .WithResultsCallback(
                    r =>
                    {
                        // After a start command succeeds, the scope stays registered so frames
                        // keep reaching the handler. It is removed only when a later stop command
                        // succeeds.
                        if (Collect == 0x00)
                        {
                            remote.UnregisterScope("DataRecording");
                        }
                        return pendingTask.TrySetResult(r is SetOperatingModeCommand);
                    }).WithExceptionCallback(
                    e =>
                    {
                        // On failure the scope is removed for either mode. For a failed stop
                        // command, this removes the scope that an earlier start registered.
                        remote.UnregisterScope("DataRecording");
                        return pendingTask.TrySetException(e);
                    }).Build();

            remote.ExecuteCommand(executableCommand);
            return pendingTask.Task;

        }
        public static System.Threading.Tasks.Task Execute(IRemote remote, bool collect, System.EventHandler<DataReadyEventArgs> dataReadyCallback)
        {
            var command = new SetOperatingModeCommand(collect);
            return command.Execute(remote, dataReadyCallback);
        }
        public static System.Threading.Tasks.Task Execute(IRemote remote, bool collect)
        {
            var command = new SetOperatingModeCommand(collect);
            return command.Execute(remote, null);
        }
    }
}
