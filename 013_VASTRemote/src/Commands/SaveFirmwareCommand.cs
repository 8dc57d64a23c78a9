using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    using VASTRemote.Communication;
    using VASTRemote.Interfaces;
    /// <summary>
    /// Command used to shadow copy firmware
    /// </summary>
    [CommandSpec(0x86)]
    public class SaveFirmwareCommand : Command
    {
        public override int GetIdentifier() { return 0x86; }

        /// <summary>
        /// Gets howl ong the command is allowed to execute for
        /// </summary>
        public override TimeSpan ExecutionTimeAllowed { get { return _timeAllowed; } }

        /// <summary>
        /// Time allowed for the command to execute
        /// </summary>
        private TimeSpan _timeAllowed = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Constructor
        /// </summary>
        public SaveFirmwareCommand(CommandTarget target)
            : base(target)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SaveFirmwareCommand()
            : this(CommandTarget.Remote)
        {
        }

        /// <summary>
        /// serializes the command parameters
        /// </summary>
        /// <returns>the serialized params</returns>
        protected override string SerializeParameters()
        {
            return "";
        }

        /// <summary>
        /// Deserialize the response to a command
        /// </summary>
        /// <param name="buffer">data buffer</param>
        /// <param name="length">data length</param>
        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
        }

        /// <summary>
        /// sends the command to shadow copy firmware
        /// </summary>
        /// <param name="remote">remote to send the command to</param>
        /// <param name="progressCallback">callback from the remote</param>
        /// <returns>a task with a bool status</returns>
        public Task<bool> Execute(IRemote remote, Action<int> progressCallback)
        {
            TaskCompletionSource<bool> pendingTask = new TaskCompletionSource<bool>(this);

            // This scope relays progress messages that share this command's Guid while the save
            // runs.
            SingleGuidExecutionScope executionScope = new SingleGuidExecutionScope(SynchronizationContext.Current);
            executionScope.Name = CommandSpecAttribute.Of(typeof(SaveFirmwareProgressMessage)).Scope;
            executionScope.SetGuid(Guid);
            executionScope.EventCommandReceived +=
                (r, cea) =>
                {
                    if (cea.Command is SaveFirmwareProgressMessage)
                    {
                        // Each progress message extends the allowed time by 1.2 s, so a long save
                        // does not time out while the device is still reporting.
                        _timeAllowed = _timeAllowed.Add(TimeSpan.FromMilliseconds(1200));

                        if (progressCallback != null)
                        {
                            int status = ((SaveFirmwareProgressMessage)cea.Command).Status;
                            progressCallback(status);
                        }
                    }
                };
            // Registered before the command is sent, so early progress messages are not missed.
            remote.RegisterScope(executionScope, true);

            IExecutableCommand command = ExecutableCommand.BuilderFrom(this)
                .WithExceptionCallback(e =>
                {
                    // The scope is removed on both the error path and the result path, so it never
                    // outlives the command.
                    remote.UnregisterScope(executionScope.Name);
                    return pendingTask.TrySetException(e);
                })
                .WithResultsCallback(r =>
                {
                    remote.UnregisterScope(executionScope.Name);
                    return pendingTask.TrySetResult(r is SaveFirmwareCommand);
                }).Build();

            remote.ExecuteCommand(command);
            return pendingTask.Task;
        }

        /// <summary>
        /// sends the command to shadow copy firmware
        /// </summary>
        /// <param name="remote">remote to send the command to</param>
        /// <param name="target">target to send the command to</param>
        /// <param name="progressCallback">callback from the remote</param>
        /// <returns>a task with a bool status on the results</returns>
        public static Task<bool> Execute(IRemote remote, CommandTarget target, Action<int> progressCallback)
        {
            SaveFirmwareCommand command = new SaveFirmwareCommand(target);
            return command.Execute(remote, progressCallback);
        }

        /// <summary>
        /// sends the command to shadow copy firmware
        /// </summary>
        /// <param name="remote">remote to send the command to</param>
        /// <param name="target">target to send the command to</param>
        /// <returns>a task with a bool status on the results</returns>
        public static Task<bool> Execute(IRemote remote, CommandTarget target)
        {
            return Execute(remote, target, null);
        }
    }
}
