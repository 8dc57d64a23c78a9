using System;
using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// command for resetting the instrument
    /// </summary>
    [CommandSpec(0x8F)]
    public class ResetInstrumentCommand : Command
    {
        /// <summary>
        /// 0x8F matches the CommandSpec attribute on this class.
        /// </summary>
        public override int GetIdentifier() { return 0x8F; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ResetInstrumentCommand(CommandTarget target)
            : base(target)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ResetInstrumentCommand()
            : this(CommandTarget.Remote)
        {
        }

        /// <summary>
        /// Gets howl ong the command is allowed to execute for
        /// </summary>
        public override TimeSpan ExecutionTimeAllowed { get { return TimeSpan.FromMilliseconds(750); } }

        /// <summary>
        /// sends the command to reset the instrument
        /// </summary>
        /// <param name="remote">remote class</param>
        /// <param name="target">the target system</param>
        /// <returns>a task that returns true if successful</returns>
        public static Task<bool> Execute(IRemote remote, CommandTarget target)
        {
            ResetInstrumentCommand command = new ResetInstrumentCommand(target);
            TaskCompletionSource<bool> pendingTask = new TaskCompletionSource<bool>(command);
            // The task yields true only when the reply is this command type, and false for any
            // other result.
            IExecutableCommand executableCommand = ExecutableCommand.BuilderFrom(command)
                .WithResultsCallback(
                    r => pendingTask.TrySetResult(r is ResetInstrumentCommand)).WithExceptionCallback(
                    e => pendingTask.TrySetException(e)).Build();

            remote.ExecuteCommand(executableCommand);
            return pendingTask.Task;
        }
    }
}
