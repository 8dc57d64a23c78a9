using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// command for setting the digital configuration of the unit
    /// </summary>
    [CommandSpec(0x05)]
    public class SetDigitalConfigurationCommand : Command
    {
        /// <summary>The configuration</summary>
        public int Config { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="SetDigitalConfigurationCommand" /> class.</summary>
        internal SetDigitalConfigurationCommand() : this(0)
        {
        }
        /// <summary>Initializes a new instance of the <see cref="SetDigitalConfigurationCommand" /> class.</summary>
        /// <param name="config">The configuration.</param>
        internal SetDigitalConfigurationCommand(int config) : base(CommandTarget.Remote)
        {
            Config = config;
        }

        /// <summary>Get the command identifier</summary>
        /// <returns>the command identifier</returns>
        public override int GetIdentifier() { return 0x05; }

        /// <summary>serializes the commands parameters</summary>
        /// <returns>the serialized command parameters</returns>
        protected override string SerializeParameters()
        {
            // Only the low byte is sent; for example 0x1FF is sent as FF.
            return $"{Config&0xff:X2}";
        }
        /// <summary>Deserialize the response to a command</summary>
        /// <param name="buffer">data buffer</param>
        /// <param name="length">data length</param>
        protected override void OnDeserializeParams(byte[] buffer, int length) { }

        /// <summary>
        /// Send the SetDigitalConfigurationCommand to the unit to set the remote settings
        /// </summary>
        /// <param name="remote">remote to send the command to</param>
        public System.Threading.Tasks.Task Execute(IRemote remote)
        {
            // The bool is only used to signal completion; callers receive a non-generic Task.
            TaskCompletionSource<bool> pendingTask = new TaskCompletionSource<bool>(this);

            IExecutableCommand executableCommand = ExecutableCommand.BuilderFrom(this)
                .WithResultsCallback(
                    r => pendingTask.TrySetResult(r is SetDigitalConfigurationCommand)).WithExceptionCallback(
                    e => pendingTask.TrySetException(e)).Build();

            remote.ExecuteCommand(executableCommand);
            return pendingTask.Task;

        }
        /// <summary>Execute the SetDigitalConfigurationCommand to the unit to set the remote settings</summary>
        /// <param name="remote">remote to send the command to</param>
        /// <param name="config">The configuration</param>
        /// <returns>A Task <seealso cref="Task" /></returns>
        public static Task Execute(IRemote remote, int config)
        {
            var command = new SetDigitalConfigurationCommand(config);
            return command.Execute(remote);
        }
    }
}
