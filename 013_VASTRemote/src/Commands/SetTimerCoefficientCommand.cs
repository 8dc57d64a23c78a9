using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
namespace VASTRemote.Commands
{
    /// <summary>
    /// command for setting the timer coefficient
    /// </summary>
    [CommandSpec(0x2B)]
    public class SetTimerCoefficientCommand : Command
    {
        public int Coefficient { get; private set; }
        /// <summary>Initializes a new instance of the <see cref="SetTimerCoefficientCommand" /> class.</summary>
        internal SetTimerCoefficientCommand() : this(100)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="SetTimerCoefficientCommand" /> class.</summary>
        /// <param name="coefficient">The timer coefficient.</param>
        internal SetTimerCoefficientCommand(int coefficient) : base(CommandTarget.Remote)
        {
            Coefficient = coefficient;
        }
        /// <summary>Gets the packet identifier</summary>
        /// <returns>the identifier <see cref="int" /></returns>
        public override int GetIdentifier() { return 0x2B; }
        /// <summary>serializes the commands parameters</summary>
        /// <returns>the serialized command parameters</returns>
        protected override string SerializeParameters()
        {
            // Only the low byte is sent. The parameterless constructor defaults to 100, which is
            // encoded as 0x64.
            return $"{Coefficient&0xff:X2}";
        }
        /// <summary>Deserializes the response to a command</summary>
        /// <param name="buffer">data buffer</param>
        /// <param name="length">data length</param>
        protected override void OnDeserializeParams(byte[] buffer, int length)  { }

        /// <summary>
        /// Send the SetTimerCoefficientCommand to the unit to set the remote settings
        /// </summary>
        /// <param name="remote">remote attached to the calibrator</param>
        public System.Threading.Tasks.Task Execute(IRemote remote)
        {
            TaskCompletionSource<bool> pendingTask = new TaskCompletionSource<bool>(this);

            IExecutableCommand executableCommand = ExecutableCommand.BuilderFrom(this)
                .WithResultsCallback(
                    r => pendingTask.TrySetResult(r is SetTimerCoefficientCommand)).WithExceptionCallback(
                    e => pendingTask.TrySetException(e)).Build();

            remote.ExecuteCommand(executableCommand);
            return pendingTask.Task;

        }
        /// <summary>
        /// Send the SetTimerCoefficientCommand to the unit to set the remote settings
        /// </summary>
        /// <param name="remote">remote attached to the calibrator</param>
        /// <param name="coefficient">The coefficient</param>
        public static Task Execute(IRemote remote, int coefficient)
        {
            var command = new SetTimerCoefficientCommand(coefficient);
            return command.Execute(remote);
        }
    }
}
