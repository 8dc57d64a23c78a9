using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Sends host-selected channel configuration flags to the remote acquisition device.
    /// </summary>
    [CommandSpec(0x04)]
    public class ConfigureChannelsCommand : Command
    {
        private bool UseARPneumo { get; set; }
        private bool UseTRPneumo { get; set; }
        private bool UseEDAResistance { get; set; }

        internal ConfigureChannelsCommand() : this(false, false, false) { }

        /// <summary>
        /// Initializes the channel configuration command.
        /// </summary>
        /// <param name="useARPneumo">Enables the ARP pneumo channel when true.</param>
        /// <param name="useTRPneumo">Enables the TRP pneumo channel when true.</param>
        /// <param name="useEDAResistance">Enables the EDA Resistance channel when true.</param>
        internal ConfigureChannelsCommand(bool useARPneumo, bool useTRPneumo, bool useEDAResistance) : base(CommandTarget.Remote) {
            UseARPneumo = useARPneumo;
            UseTRPneumo = useTRPneumo;
            UseEDAResistance = useEDAResistance;
        }

        /// <summary>
        /// Returns the wire identifier for the configuration command.
        /// </summary>
        /// <returns>The command identifier.</returns>
        public override int GetIdentifier()
        {
            return 0x04;
        }

        /// <summary>
        /// Encodes the selected channel options into the command payload format.
        /// </summary>
        /// <returns>The encoded parameter string.</returns>
        protected override string SerializeParameters()
        {
            // Bit 0 is ARP, bit 2 is TRP and bit 3 is EDA; bit 1 is left clear. All three on gives
            // 0x0D, sent as "0D00".
            int value = (UseARPneumo ? 1 : 0) + 
                ((UseTRPneumo ? 1 : 0) << 2) +
                ((UseEDAResistance ? 1 : 0) << 3);
            return value.ToString("X2") + "00";
        }

        /// <summary>
        /// The response has no parameters to read.
        /// </summary>
        protected override void OnDeserializeParams(byte[] buffer, int length){ }

        /// <summary>
        /// Sends the channel configuration to the remote device through a completion task.
        /// </summary>
        /// <param name="remote">Remote command channel.</param>
        /// <param name="useARPneumo">Enables the ARP pneumo channel when true.</param>
        /// <param name="useTRPneumo">Enables the TRP pneumo channel when true.</param>
        /// <param name="useEDAResistance">Enables the EDA Resistance channel when true.</param>
        /// <returns>A task that completes with 0 when the remote responds.</returns>
        public static Task<int> Execute(IRemote remote, bool useARPneumo, bool useTRPneumo, bool useEDAResistance)
        {
            var command = new ConfigureChannelsCommand(useARPneumo, useTRPneumo, useEDAResistance);
            var pendingTask = new TaskCompletionSource<int>(command);

            var executableCommand = ExecutableCommand.BuilderFrom(command)
                .WithResultsCallback((r) => {
                    // Any response completes the task with 0; failure arrives only through the
                    // exception callback.
                    return pendingTask.TrySetResult(0);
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
