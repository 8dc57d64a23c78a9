using System;
using System.Linq;
using System.Threading.Tasks;
using Prinonia.Core.Encoders;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// command used to set the rtc time
    /// </summary>
    [CommandSpec(0x0B)]
    public class SetTimeCommand : Command
    {
        /// <summary>
        /// The time to set
        /// </summary>
        public DateTimeOffset Time { get; private set; }

        private string _errorMessage = "";

        /// <summary>
        /// Constructor
        /// </summary>
        internal SetTimeCommand() : base(CommandTarget.Remote)
        {
        }

        internal SetTimeCommand(DateTimeOffset time) : base(CommandTarget.Remote)
        {
            Time = time;
        }

        public override int GetIdentifier()
        {
            return 0x0B;
        }

        protected override string SerializeParameters()
        {
            // The layout is ms/10, sec, min, hour, day of week, day, month, year-2000, each field
            // in packed BCD except the day of week.
            var buf = new byte[8];

            // Hundredths of a second; for example 789 ms becomes 78, which is encoded as 0x78.
            int ms = Time.Millisecond / 10;

            buf[0] = (byte)((ms / 10 << 4) + ms % 10);
            buf[1] = (byte)((Time.Second / 10 << 4) + ((Time.Second % 10) & 0x0F));
            buf[2] = (byte)((Time.Minute / 10 << 4) + ((Time.Minute % 10) & 0x0F));
            buf[3] = (byte)((Time.Hour / 10 << 4) + ((Time.Hour % 10) & 0x0F));
            // This uses .NET numbering, with Sunday as 0.
            buf[4] = (byte)Time.DayOfWeek;
            buf[5] = (byte)((Time.Day / 10 << 4) + ((Time.Day % 10) & 0x0F));
            buf[6] = (byte)((Time.Month / 10 << 4) + ((Time.Month % 10) & 0x0F));
            // Only years 2000 to 2099 encode correctly as two BCD digits.
            buf[7] = (byte)((((Time.Year - 2000) / 10) << 4) + (((Time.Year - 2000) % 10) & 0x0F));
            return HexEncoder.GetString(buf);
        }

        /// <summary>
        /// Deserialize the response to a command
        /// </summary>
        /// <param name="buffer">data buffer</param>
        /// <param name="length">data length</param>
        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            byte[] data = buffer;
            // The echoed reply has one leading byte before the time fields, so every index is one
            // higher than in GetTimeCommand. The length argument is tested, not the Length of the
            // buffer. If the check fails, Time keeps its default and an error is recorded.
            if (length > 8)
            {
                int ms = ((((data[1] & 0xF0) >> 4) * 10) + (data[1] & 0x0F)) * 10;
                int sec = (((data[2] & 0x70) >> 4) * 10) + (data[2] & 0x0F);
                int min = (((data[3] & 0x70) >> 4) * 10) + (data[3] & 0x0F);
                int hrs = (((data[4] & 0x30) >> 4) * 10) + (data[4] & 0x0F);
                int dy = (((data[6] & 0x30) >> 4) * 10) + (data[6] & 0x0F);
                int mo = (((data[7] & 0x10) >> 4) * 10) + (data[7] & 0x0F);
                int yr = (((data[8] & 0xF0) >> 4) * 10) + (data[8] & 0x0F);

                try
                {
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
        /// Send the SetTimeCommand to the unit to set the rtc time
        /// </summary>
        /// <param name="remote">remote to send the command to</param>
        /// <param name="time">The time to set</param>
        public static Task<DateTimeOffset> Execute(IRemote remote, DateTimeOffset time)
        {
            SetTimeCommand command = new SetTimeCommand(time);
            TaskCompletionSource<DateTimeOffset> pendingTask = new TaskCompletionSource<DateTimeOffset>(command);
            IExecutableCommand executableCommand = ExecutableCommand.BuilderFrom(command)
                .WithResultsCallback(r =>
                {
                    SetTimeCommand result = (SetTimeCommand)r;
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
