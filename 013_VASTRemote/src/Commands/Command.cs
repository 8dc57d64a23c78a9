using System;
using System.Linq;
using System.Threading;
using Prinonia.Core.Encoders;
using VASTRemote.Communication;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Command contains the information in a packet being sent to and from the remote
    /// </summary>
    public abstract class Command
    {
        private readonly CommandSpecAttribute _spec;

        /// <summary>
        /// Gets howl ong the command is allowed to execute for
        /// </summary>
        public virtual TimeSpan ExecutionTimeAllowed { get { return DefaultExecutionTimeAllowed; } }

        /// <summary>
        /// Gets the identifier
        /// </summary>
        public virtual int GetIdentifier() { return _spec.Id; }

        /// <summary>
        /// holds the instrumentation piece we are targeting
        /// </summary>
        public CommandTarget Target { get; internal set; }

        /// <summary>
        /// Constructor
        /// </summary>
        protected Command(CommandTarget target)
        {
            Target = target;
            // Ids wrap to 24 bits so they fit the six hex digits of the frame header.
            Guid = Interlocked.Increment(ref Counter) & 0xFFFFFF;
            _spec = CommandSpecAttribute.Of(this);
        }

        protected virtual string SerializeParameters()
        {
            return "";
        }

        /// <summary>
        /// The default time allowed for a command to execute
        /// </summary>
        public static readonly TimeSpan DefaultExecutionTimeAllowed = TimeSpan.FromSeconds(2);

        /// <summary>
        /// holds the Counter value
        /// </summary>
        public static int Counter = 0;


        /// <summary>
        /// holds the guid of the command
        /// </summary>
        public int Guid { get; internal set; }

        /// <summary>
        /// indicates whether the command failed
        /// </summary>
        public bool IsFailed { get; internal set; }

        /// <summary>
        /// the status failure code from the command
        /// </summary>
        public int FailureCode { get; internal set; }

        /// <summary>
        /// indicates whether the command is a command or response to one
        /// </summary>
        public bool IsResponse { get; internal set; }

        /// <summary>
        /// indicates the command is an event
        /// </summary>
        /// <returns>true if the command is an event</returns>
        public virtual bool IsEvent()
        {
            return _spec.Behavior == Behavior.Event;
        }

        /// <summary>
        /// Marks the command as a response coming from the remote
        /// </summary>
        /// <param name="command">command to respond to</param>
        public void AsResponse(Command command)
        {
            AsResponse(command, false);
        }

        /// <summary>
        /// Marks the command as a response coming from the remote
        /// </summary>
        /// <param name="command">command to respond to</param>
        /// <param name="isFailed">indicates whether the command failed</param>
        public void AsResponse(Command command, bool isFailed)
        {
            // A response takes over the request's Guid so it can be matched to that request.
            Guid = command.Guid;
            IsResponse = true;
            IsFailed = isFailed;
        }

        /// <summary>
        /// convert an int to a byte
        /// </summary>
        /// <param name="decValue">the int to convert</param>
        /// <returns>a byte</returns>
        protected byte D2B(int decValue)
        {
            // Packed BCD for values 0 to 99; for example 59 becomes 0x59. Values of 100 or more
            // overflow the nibbles.
            return (byte)(((decValue / 10) << 4) | ((decValue % 10) & 0x0F));
        }

        /// <summary>
        /// holds the time the data was received
        /// </summary>
        public DateTimeOffset TimeReceived { get; internal set; }

        /// <summary>
        /// Serializes the command
        /// </summary>
        /// <returns>serialized data in a string</returns>
        public virtual string Serialize()
        {
            var id = (byte)GetIdentifier();
            // The frame starts with the id in 2 hex digits and the Guid in 6 hex digits, e.g. id 3
            // and guid 0x12 give 03000012.
            string result = $"{id:X2}{Guid:X6}";
            if (IsResponse)
            {
                // A response adds a status byte: 00 for success, and for a failure the code, which
                // is at least 1.
                result += IsFailed ? ((Math.Max(1, FailureCode)) & 0xFF).ToString("X2") : "00";
            }
            result += SerializeParameters();
            // The checksum is the sum of the encoded bytes, sent as 4 hex digits. Only the low 16
            // bits are kept.
            uint checksum = (uint)HexEncoder.GetBytes(result).Sum(b => b);
            // Parentheses delimit a frame for the remote and square brackets a frame for the
            // display.
            return $"{(Target == CommandTarget.Remote ? '(' : '[')}{result}{checksum >> 8 & 0xFF:X2}{checksum & 0xFF:X2}{(Target == CommandTarget.Remote ? ')' : ']')}";
        }

        /// <summary>
        /// Deserialize the response to a command
        /// </summary>
        /// <param name="buffer">data buffer</param>
        /// <param name="length">data length</param>
        internal void DeserializeParams(byte[] buffer, int length)
        {
            OnDeserializeParams(buffer, length);
        }

        /// <summary>
        /// Deserialize the response to a command
        /// </summary>
        /// <param name="buffer">data buffer</param>
        /// <param name="length">data length</param>
        protected virtual void OnDeserializeParams(byte[] buffer, int length) { }

        public override string ToString()
        {
            return Serialize();
        }
    }
}
