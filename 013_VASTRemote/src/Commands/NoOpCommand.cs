using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Represents a no-op request accepted by the remote firmware.
    /// </summary>
    [CommandSpec(0x00)]
    public class NoOpCommand : Command
    {
        /// <summary>
        /// Initializes a no-op command targeted at the remote device.
        /// </summary>
        internal NoOpCommand() : this(CommandTarget.Remote) { }

        /// <summary>
        /// Initializes a no-op command targeted at the specified command endpoint.
        /// </summary>
        internal NoOpCommand(CommandTarget target) : base(target) { }

        /// <summary>
        /// Returns the no-op wire command identifier.
        /// </summary>
        /// <returns>The no-op command identifier.</returns>
        public override int GetIdentifier()
        {
            return 0x00;
        }

        /// <summary>
        /// Sends the no-op request and reports whether the response matches this command type.
        /// </summary>
        /// <param name="remote">Remote command channel.</param>
        /// <returns>A task that contains true when the response is a no-op command; otherwise false.</returns>
        public Task<bool> Execute(IRemote remote)
        {
            var pendingTask = new TaskCompletionSource<bool>(this);

            var executableCommand = ExecutableCommand.BuilderFrom(this)
                .WithResultsCallback((r) => {
                    // A response of any other type completes with false instead of faulting.
                    return pendingTask.TrySetResult(r is NoOpCommand);
                })
                .WithExceptionCallback((e) => {
                    return pendingTask.TrySetException(e);
                })
                .Build();
            remote.ExecuteCommand(executableCommand);

            return pendingTask.Task;
        }

        /// <summary>
        /// Sends a no-op command to the supplied target and reports whether the response matched this command type.
        /// </summary>
        /// <param name="remote">Remote command channel.</param>
        /// <param name="target">Command endpoint to receive the no-op request.</param>
        /// <returns>A task that contains true when the response is a no-op command; otherwise false.</returns>
        public static Task<bool> Execute(IRemote remote, CommandTarget target)
        {
            NoOpCommand command = new NoOpCommand(target);
            // Delegates to the instance method, so both paths produce the same result.
            return command.Execute(remote);
        }
    }
}
