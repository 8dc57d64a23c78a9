using System;
using System.Linq;
using System.Threading.Tasks;
using Prinonia.Core.Encoders;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// command used to get the rtc time
    /// </summary>
    [CommandSpec(0x0A)]
    public class GetTimeCommand : Command
    {
        /// <summary>
        /// The time requested.
        /// </summary>
        public DateTimeOffset Time { get; private set; }

        /// <summary>
        /// Empty means the last decode succeeded; any other value makes Execute fail the task.
        /// </summary>
        private string _errorMessage = "";

        /// <summary>
        /// Constructor
        /// </summary>
        internal GetTimeCommand() : base(CommandTarget.Remote)
        {
        }

        internal GetTimeCommand(DateTimeOffset time) : base(CommandTarget.Remote)
        {
            Time = time;
        }

        public override int GetIdentifier()
        {
            return 0x0A;
        }

        /// <summary>
        /// serializes the parameters of the command into a string
        /// </summary>
        /// <returns>the serialized parameters</returns>
        protected override string SerializeParameters()
        {
            // Only a response carries the time. Byte 5 is a placeholder, and the year is sent as
            // an offset from 2000.
            if (IsResponse)
                return HexEncoder.GetString(new byte[]
                {
                    (byte) 0,
                    D2B(Time.Millisecond / 10),
                    D2B(Time.Second),
                    D2B(Time.Minute),
                    D2B(Time.Hour),
                    0, // ignored,
                    D2B(Time.Day),
                    D2B(Time.Month),
                    D2B(Time.Year - 2000)
                });

            return "";
        }

        /// <summary>
        /// Deserialize the response to a command
        /// </summary>
        /// <param name="buffer">data buffer</param>
        /// <param name="length">data length</param>
        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            byte[] data = buffer;
            // The length argument is tested, not the Length of the buffer. If the check fails,
            // Time keeps its default and an error is recorded.
            if (length > 7)
            {
                // Packed BCD with masks that drop the non-digit bits of each register. For example
                // seconds use 0x70, so a high bit set in that byte is ignored.
                int ms = ((((data[0] & 0xF0) >> 4) * 10) + (data[0] & 0x0F)) * 10;
                int sec = (((data[1] & 0x70) >> 4) * 10) + (data[1] & 0x0F);
                int min = (((data[2] & 0x70) >> 4) * 10) + (data[2] & 0x0F);
                int hrs = (((data[3] & 0x30) >> 4) * 10) + (data[3] & 0x0F);
                // Byte 4, the day of week, is skipped.
                int dy = (((data[5] & 0x30) >> 4) * 10) + (data[5] & 0x0F);
                int mo = (((data[6] & 0x10) >> 4) * 10) + (data[6] & 0x0F);
                int yr = (((data[7] & 0xF0) >> 4) * 10) + (data[7] & 0x0F);

                try
                {
                    // The device clock is read as UTC. An impossible BCD date throws, and that is
                    // turned into an error message instead.
                    Time = new DateTimeOffset(yr + 2000, mo, dy, hrs, min, sec, ms, TimeSpan.Zero);
                    _errorMessage = "";
                }
                catch (ArgumentOutOfRangeException)
                {
                    _errorMessage = "Invalid RTC buffer: [" + HexEncoder.GetString(buffer, 0, length) + "]";
                }
            }
            else
            {
                _errorMessage = "Invalid RTC buffer: [" + HexEncoder.GetString(buffer, 0, length) + "]";
            }
        }

        /// <summary>
        /// Send the GetTimeCommand to the unit to determine the rtc time
        /// </summary>
        /// <param name="remote">remote to send the command to</param>
        /// <returns>The task with the resulting time</returns>
        public static Task<DateTimeOffset> Execute(IRemote remote)
        {
            GetTimeCommand command = new GetTimeCommand();
            TaskCompletionSource<DateTimeOffset> pendingTask = new TaskCompletionSource<DateTimeOffset>(command);

            IExecutableCommand executableCommand = ExecutableCommand.BuilderFrom(command)
                .WithResultsCallback(r =>
                {
                    GetTimeCommand result = (GetTimeCommand)r;
                    if (result._errorMessage.Length == 0)
                    {
                        return pendingTask.TrySetResult(result.Time);
                    }
                    else
                    {
                        return pendingTask.TrySetException(
                            new Exception("Value received from RTC is not a valid date/time. " + result._errorMessage));
                    }
                }).WithExceptionCallback(e =>
                {
                    return pendingTask.TrySetException(e);
                }).Build();
            remote.ExecuteCommand(executableCommand);

            return pendingTask.Task;
        }
    }
}
