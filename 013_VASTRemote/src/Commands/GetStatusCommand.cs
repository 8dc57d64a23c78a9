using System;
using System.Threading.Tasks;
using NLog;
using Prinonia.Core.Encoders;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
namespace VASTRemote.Commands
{
    using VASTRemote.Communication;
    using VASTRemote.Interfaces;
    /// <summary>
    /// The Get Status command queries the remote for the instrumentation status,
    /// including whether the operating mode is in IDLE or COLLECT.
    /// </summary>
    [CommandSpec(0x03)]
    public class GetStatusCommand : Command
    {
        /// <summary>
        /// holds the instrumentation status
        /// </summary>
        public InstrumentStatusEventArgs Status { get; private set; }
        /// <summary>
        /// Get the identifier
        /// </summary>
        /// <returns>identifier</returns>
        public override int GetIdentifier() { return 0x03; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="target">instrumentation piece we are targeting</param>
        /// <param name="status">holder for the instrumentation piece status</param>
        public GetStatusCommand(CommandTarget target, InstrumentStatusEventArgs status)
            : base(target)
        {
            // Left null by the shorter constructors, so SerializeParameters then sends no
            // parameters.
            Status = status;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="target">instrumentation piece we are targeting</param>
        public GetStatusCommand(CommandTarget target)
            : this(target, null)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GetStatusCommand()
            : this(CommandTarget.Remote)
        {
        }

        /// <summary>
        /// Gets howl ong the command is allowed to execute for
        /// </summary>
        public override TimeSpan ExecutionTimeAllowed { get { return TimeSpan.FromMilliseconds(750); } }

        /// <summary>
        /// serializes the commands parameters
        /// </summary>
        /// <returns>the serialized command paramters</returns>
        protected override string SerializeParameters()
        {
            // A null status means a plain request, which carries no payload.
            if (Status == null)
            {
                return "";
            }
            // Each temperature goes as hundredths in three big-endian bytes, e.g. 25.37 becomes
            // 2537 = 0x0009D1, sent as 00 09 D1. Values past 24 bits lose their top bits.
            return HexEncoder.GetString(new byte[]
            {
                (byte)(Status.IsCollecting ? 0x01 : 0x00),
                (byte)((int)(Status.BPTemperature * 100M) >> 16),
                (byte)(((int)(Status.BPTemperature * 100M) & 0xFF00) >> 8),
                (byte)((int)(Status.BPTemperature * 100M) & 0xFF),
                (byte)((int)(Status.ARTemperature * 100M) >> 16),
                (byte)(((int)(Status.ARTemperature * 100M) & 0xFF00) >> 8),
                (byte)((int)(Status.ARTemperature * 100M) & 0xFF),
                (byte)((int)(Status.TRTemperature * 100M) >> 16),
                (byte)(((int)(Status.TRTemperature * 100M) & 0xFF00) >> 8),
                (byte)((int)(Status.TRTemperature * 100M) & 0xFF),
                (byte)((int)(Status.AmbientTemp * 100M) >> 16),
                (byte)(((int)(Status.AmbientTemp * 100M) & 0xFF00) >> 8),
                (byte)((int)(Status.AmbientTemp * 100M) & 0xFF),
                D2B(0), // hours
                D2B(0), // minutes
                D2B(0), // seconds
                D2B(0),  // milliseconds
                (byte)Status.StreamSource,
                0,
                0
            });
        }

        /// <summary>
        /// Deserialize the response to a command
        /// </summary>
        /// <param name="buffer">data buffer</param>
        /// <param name="length">data length</param>
        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            // Replies shorter than 20 bytes leave Status null, and the results callback in Execute
            // then reads it without a check.
            if (length >= 20)
            {
                Status = new InstrumentStatusEventArgs();
                Status.InstrumentFirmwareVersion = new Version();
                Status.ScreenFirmwareVersion = new Version();
                // The reply carries no versions or serial number, so placeholders are set here and
                // the serial number is filled in later by Execute.
                Status.SerialNumber = "000000";
                Status.IsCollecting = buffer[0] == 0x01;
                // The whole first byte is kept as Mode, while IsCollecting is true only for
                // exactly 0x01.
                Status.Mode = buffer[0];
                // The sensor temperatures stay raw counts here; Execute converts them using the
                // factory coefficients.
                Status.BPTemperatureRaw = (buffer[1] << 16) + (buffer[2] << 8) + buffer[3];
                Status.ARTemperatureRaw = (buffer[4] << 16) + (buffer[5] << 8) + buffer[6];
                Status.TRTemperatureRaw = (buffer[7] << 16) + (buffer[8] << 8) + buffer[9];
                // Ambient temperature comes as hundredths of a degree, the way SerializeParameters
                // sends it.
                Status.AmbientTemp = ((buffer[10] << 16) + (buffer[11] << 8) + (decimal)buffer[12]) / 100M;
                const int hourOffset = 13;
                // Clock fields are packed BCD: 0x23 means 23, the high nibble giving tens and the
                // low nibble giving units.
                int hours = ((buffer[hourOffset] >> 4) * 10) + (buffer[hourOffset] & 0xF);
                int mins = ((buffer[hourOffset + 1] >> 4) * 10) + (buffer[hourOffset + 1] & 0xF);
                int secs = ((buffer[hourOffset + 2] >> 4) * 10) + (buffer[hourOffset + 2] & 0xF);
                int msecs = ((buffer[hourOffset + 3] >> 4) * 10) + (buffer[hourOffset + 3] & 0xF);

                // The last field counts hundredths of a second, so 12:34:56.78 gives 45,296,780
                // ms.
                Status.Timestamp = (hours * 3600000) + (mins * 60000) + (secs * 1000) + (msecs * 10);
                Status.StreamSource = buffer[hourOffset + 4];
            }
            else
            {
                Status = null;
            }
        }

        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Send the GetStatusCommand to the unit to determine the instrumentation status
        /// </summary>
        /// <param name="remote">remote to send the command to</param>
        /// <returns>The task with the resulting status</returns>
        public static Task<InstrumentStatusEventArgs> Execute(IRemote remote)
        {
            return Execute(remote, null);
        }

        /// <summary>
        /// Send the GetStatusCommand to the unit to determine the instrumentation status
        /// </summary>
        /// <param name="remote">remote to send the command to</param>
        /// <param name="marker">marker to assign command</param>
        /// <returns>The task with the resulting status</returns>
        public static Task<InstrumentStatusEventArgs> Execute(IRemote remote, string marker)
        {
            GetStatusCommand command = new GetStatusCommand();
            TaskCompletionSource<InstrumentStatusEventArgs> pendingTask = new TaskCompletionSource<InstrumentStatusEventArgs>(command);

            ExecutableCommand executableCommand = ExecutableCommand.BuilderFrom(command)
                .WithResultsCallback(r =>
                {
                    if (r is GetStatusCommand result)
                    {
                        InstrumentStatusEventArgs returnVal = result.Status;
                        returnVal.TimeReceived = result.TimeReceived;

                        InstrumentFactoryParams ifp = remote.FactoryParams;
                        // Without factory parameters the BP, AR and TR temperatures are left at
                        // their defaults and only an error is logged.
                        if (remote.FactoryParams != null)
                        {
                            returnVal.BPTemperature = ifp.GetTemperature((uint)returnVal.BPTemperatureRaw, ifp.BPCoefficients);
                            returnVal.ARTemperature = ifp.GetTemperature((uint)returnVal.ARTemperatureRaw, ifp.ARCoefficients);
                            returnVal.TRTemperature = ifp.GetTemperature((uint)returnVal.TRTemperatureRaw, ifp.TRCoefficients);
                        }
                        else
                        {
                            logger.Error("Error getting temperature! Factory parameters could not be read");
                        }
                        returnVal.SerialNumber = remote.GetSerialNumber();

                        return pendingTask.TrySetResult(returnVal);
                    }

                    // Any other command type is rejected, so the pending task is not completed.
                    return false;
                }).WithExceptionCallback(e =>
                {
                    return pendingTask.TrySetException(e);
                }).Build();
            executableCommand.Marker = marker;

            remote.ExecuteCommand(executableCommand);
            return pendingTask.Task;
        }
    }
}
