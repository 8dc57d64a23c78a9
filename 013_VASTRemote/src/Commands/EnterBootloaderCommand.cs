using System;
using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Requests the selected device to enter its firmware bootloader mode.
    /// </summary>
    [CommandSpec(0x8B)]
    public class EnterBootloaderCommand : Command
    {
        /// <summary>
        /// Returns the wire identifier for the enter-bootloader command.
        /// </summary>
        /// <returns>The command identifier.</returns>
        public override int GetIdentifier()
        {
            return 0x8B;
        }

        /// <summary>
        /// Initializes the enter-bootloader command for the specified device.
        /// </summary>
        /// <param name="target">Device that should transition into bootloader mode.</param>
        public EnterBootloaderCommand(CommandTarget target) : base(target)
        {}

        /// <summary>
        /// Initializes an enter-bootloader command targeting the remote device.
        /// </summary>
        public EnterBootloaderCommand() : this(CommandTarget.Remote) { }

        /// <summary>
        /// Gets the time allowed for the bootloader transition to complete.
        /// </summary>
        public override TimeSpan ExecutionTimeAllowed => TimeSpan.FromMilliseconds(750);

        /// <summary>
        /// Sends the enter-bootloader command and reports whether the response matched this command type.
        /// </summary>
        /// <param name="remote">Remote command channel.</param>
        /// <param name="target">Device that should transition into bootloader mode.</param>
        /// <returns>A task containing true when the response is an enter-bootloader command; otherwise false.</returns>
        public static Task<bool> Execute(IRemote remote, CommandTarget target)
        {
            var command = new EnterBootloaderCommand(target);
            var pendingTask = new TaskCompletionSource<bool>(command);

            var executableCommand = ExecutableCommand.BuilderFrom(command)
                .WithResultsCallback((r) => {
                    // A response of any other type completes with false instead of faulting.
                    return pendingTask.TrySetResult(r is EnterBootloaderCommand);
                })
                .WithExceptionCallback((e) => {
                    return pendingTask.TrySetException(e);
                })
                .Build();
            remote.ExecuteCommand(executableCommand);

            return pendingTask.Task;
        }
    }
}
