using NLog;
using Prinonia.Core.Encoders;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Incrementally parses the wire protocol used between VAST Mobility and the remote device.
    /// </summary>
    internal class CommandParser
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private static readonly Logger wireLogger = LogManager.GetLogger("WIRE-" + logger.Name);
        /// <summary>
        /// Caps the decoded parameter bytes per frame at 8192; a longer frame is discarded in the
        /// Parameters state.
        /// </summary>
        private static readonly int MAX_BUFFER = 8 * 1024;

        /// <summary>
        /// Shared by all parser instances and filled once by the static constructor, keyed by
        /// command id.
        /// </summary>
        private static readonly Dictionary<int, ConstructorInfo> RegisteredCommands = new Dictionary<int, ConstructorInfo>();
        private int expectedBytesCount = 0;
        private int bytesReceived;
        private byte[] receivedChecksumBytes = new byte[2] { 0, 0 };
        private byte[] parameters = new byte[MAX_BUFFER];
        /// <summary>
        /// Three bytes decoded from the six hex digits of the GUID state.
        /// </summary>
        private byte[] guid = new byte[3];
        /// <summary>
        /// The last four hex digits seen in the Parameters state; at the end delimiter they are
        /// taken as the two checksum bytes.
        /// </summary>
        private byte[] chkBytes = new byte[4];
        private uint calculatedChecksum = 0;
        private byte ackByte;
        private int commandId = 0;
        private int parametersPos = 0;
        /// <summary>
        /// Suppresses the missing-end-of-packet warning for the first start delimiter this parser
        /// sees.
        /// </summary>
        private bool firstPacket = true;
        private int numOrphanedBytes = 0;
        private int numNonASCIIBytes = 0;
        private int threadId = 0;

        private CommandTarget target;
        private readonly IRefClock _refClock;
        private readonly string _metricsInstance;
        private readonly IMetrics _metrics;

        private long _lastSOPMillis = 0;
        private long _millisBetweenPackets = 0;

        /// <summary>
        /// Gets a value indicating whether the parser has received a complete command frame.
        /// </summary>
        public bool IsDone { get; private set; }
        /// <summary>
        /// Gets a value indicating whether the parser is positioned within a command frame.
        /// </summary>
        public bool IsStarted { get; private set; }
        private ParserState State { get; set; }

        /// <summary>
        /// Size is the number of hex digits a state expects. Parameters uses 0 because its length
        /// is known only when the end delimiter arrives.
        /// </summary>
        internal sealed class ParserState
        {
            /// <summary>
            /// Gets the size value associated with the state.
            /// </summary>
            public int Size { get; private set; }
            private ParserState(int length)
            {
                Size = length;
            }
            public static ParserState Undefined = new ParserState(1);
            public static ParserState Checksum = new ParserState(2);
            public static ParserState GUID = new ParserState(6);
            public static ParserState ACK = new ParserState(7);
            public static ParserState Command = new ParserState(2);
            public static ParserState Parameters = new ParserState(0);
            public static ParserState End = new ParserState(1);
        }

        /// <summary>
        /// Initializes a command parser with a reference clock and metric instance name.
        /// </summary>
        /// <param name="refClock">Clock used to measure packet timing.</param>
        /// <param name="metrics">Metrics sink for parser diagnostics. <c>null</c> disables metric emission.</param>
        /// <param name="metricsInstance">Suffix appended to emitted metric names to distinguish parser instances.</param>
        public CommandParser(IRefClock refClock, IMetrics metrics, string metricsInstance)
        {
            _refClock = refClock;
            _metrics = metrics;
            // Metric names always get a "#" prefix before the instance name, e.g. "A" becomes
            // "SOPCount#A"; null gives no suffix.
            _metricsInstance = metricsInstance != null ? (metricsInstance.StartsWith("#") ? metricsInstance : "#" + metricsInstance) : "";
            // By default every frame is expected to carry the two-digit ACK field after the GUID.
            RequireAck = true;
        }

        /// <summary>
        /// Initializes a command parser with a stopwatch-backed clock and no metrics.
        /// </summary>
        public CommandParser() : this(new StopwatchRefClock("CP-TIMER"), null, "") { }

        /// <summary>
        /// Gets or sets a value indicating whether parsed command frames must include an acknowledgment field.
        /// </summary>
        public bool RequireAck { get; set; }

        /// <summary>
        /// Resets parser state before scanning for the next command frame.
        /// </summary>
        private void Reset()
        {
            State = ParserState.Undefined;
            expectedBytesCount = 0;
            calculatedChecksum = 0;
            receivedChecksumBytes[0] = 0;
            receivedChecksumBytes[1] = 0;
            bytesReceived = 0;
            ackByte = 0;
            IsStarted = false;
            IsDone = false;
        }

        /// <summary>
        /// Converts an ASCII hexadecimal character to its numeric value.
        /// </summary>
        /// <param name="c">The character to convert.</param>
        /// <returns>The hexadecimal value, or -1 when the character is not valid hexadecimal.</returns>
        private int Convert(char c)
        {
            // Accepts both upper- and lower-case hex; any other character returns -1 and makes
            // Parse reset the frame.
            if (c >= '0' && c <= '9')
            {
                return c - '0';
            }
            else if (c >= 'A' && c <= 'F') {
                return 0xA + (c - 'A');
            }
            else if (c >= 'a' && c <= 'f') {
                return 0xA + (c - 'a');
            }

            return -1;
        }

        /// <summary>
        /// Advances the parser to the specified frame state.
        /// </summary>
        /// <param name="state">The next parser state.</param>
        private void NextState(ParserState state)
        {
            State = state;
            expectedBytesCount = state.Size;
            bytesReceived = 0;
        }

        /// <summary>
        /// Determines whether a character starts a command frame.
        /// </summary>
        /// <param name="c">The character to evaluate.</param>
        /// <returns><c>true</c> when the character is a command start delimiter; otherwise <c>false</c>.</returns>
        private bool IsStartDelimiter(char c)
        {
            return c == '(' || c == '[';
        }

        /// <summary>
        /// Determines whether a character ends a command frame.
        /// </summary>
        /// <param name="c">The character to evaluate.</param>
        /// <returns><c>true</c> when the character is a command end delimiter; otherwise <c>false</c>.</returns>
        private bool IsEndDelimiter(char c)
        {
            return c == ')' || c == ']';
        }

        /// <summary>
        /// Consumes the next character in the incoming protocol stream.
        /// </summary>
        /// <param name="c">The next character read from the device.</param>
        /// <returns><c>true</c> when the character advanced or completed a command frame; otherwise <c>false</c>.</returns>
        public bool Parse(char c)
        {
            // Start delimiters are excluded from this check because they re-bind threadId to the
            // current thread anyway.
            if (!IsStartDelimiter(c) && threadId != Thread.CurrentThread.ManagedThreadId && threadId != 0)
            {
                logger.Warn("PARSE_PROBLEM: parsing is not occurring on the expected thread. Expected thread was {0}", threadId);
                threadId = Thread.CurrentThread.ManagedThreadId;
            }

            if (IsStartDelimiter(c))
            {
                // A start delimiter arriving mid-frame abandons the partial frame; only a warning
                // is logged.
                if (!IsDone && !firstPacket)
                {
                    // This is a bit unavoidable due to our imperfect timing things
                    logger.Warn("PARSE_PROBLEM: Received SOP before receiving EOP for previous packet (previous SOP received: {0}ms ago)", _refClock.ElapsedMilliseconds - _lastSOPMillis);
                }
                if (this.numOrphanedBytes != 0)
                {
                    logger.Warn("PARSE_PROBLEM: Received {0} byte(s) without SOP.", this.numOrphanedBytes);
                    this.numOrphanedBytes = 0;
                }
                if (this.numNonASCIIBytes != 0) {
                    // Only the first three invalid bytes are logged one by one; the rest are
                    // summed here when the next frame starts.
                    if (this.numNonASCIIBytes > 3) {
                        // Reporting only the first 3 of these through the Reset() scenario
                        logger.Warn("PARSE_PROBLEM: Received {0} more non-ASCII bytes", this.numNonASCIIBytes - 3);
                    }
                    this.numNonASCIIBytes = 0;
                }
                this.Reset();
                this.threadId = Thread.CurrentThread.ManagedThreadId;
                // "(" marks a frame from the remote and "[" one from the display; the matching
                // closer is not checked.
                target = (c == '(') ? CommandTarget.Remote : CommandTarget.Display;
                IsStarted = true;
                firstPacket = false;
                IsDone = false;
                ackByte = 0;
                parametersPos = 0;
                NextState(ParserState.Command);
                bytesReceived = 0;
                // This gap is measured between start delimiters, and Deserialize uses it to flag
                // late data frames.
                _millisBetweenPackets = _refClock.ElapsedMilliseconds - _lastSOPMillis;
                _lastSOPMillis = _refClock.ElapsedMilliseconds;
                if (_metrics != null)
                {
                    _metrics.AddCount("SOPCount" + _metricsInstance, 1);
                }
                return true;
            }
            else if (IsEndDelimiter(c) && IsStarted)
            {
                this.numOrphanedBytes = 0;
                // Each checksum byte is rebuilt from a pair of hex digits, e.g. digits 1,2,3,4
                // give bytes 0x12 and 0x34.
                receivedChecksumBytes[0] = (byte)((chkBytes[0] << 4) | chkBytes[1]);
                receivedChecksumBytes[1] = (byte)((chkBytes[2] << 4) | chkBytes[3]);
                // The checksum digits were already added as if they were parameters, so their byte
                // values are taken back out here.
                calculatedChecksum -= receivedChecksumBytes[0];
                calculatedChecksum -= receivedChecksumBytes[1];
                IsDone = true;
                IsStarted = false;
                NextState(ParserState.End);
                return true;
            }
            else
            {
                int newdigit = Convert(c);
                if (newdigit < 0)
                {
                    this.Reset();
                    // After a reset, any further digits count as orphaned until the next start
                    // delimiter.
                    if (this.numNonASCIIBytes < 3)
                    {
                        logger.Warn("PARSE_PROBLEM: Received an invalid byte: expecting ASCII HEX; received: {0} (0x{1:X2})", c, (int)c);
                    }
                    this.numNonASCIIBytes += 1;
                    return false;
                }
                else if (IsStarted)
                {
                    if (State == ParserState.GUID)
                    {
                        // An even digit count fills the high nibble and an odd count the low
                        // nibble; guid was zeroed at the end of the Command state, so OR works.
                        guid[bytesReceived / 2] |=
                           (byte)((bytesReceived % 2 == 0) ? newdigit << 4 : newdigit);
                        bytesReceived++;
                        if (bytesReceived == 6)
                        {
                            this.calculatedChecksum += (uint)guid[0];
                            this.calculatedChecksum += (uint)guid[1];
                            this.calculatedChecksum += guid[2];
                            bytesReceived = 0;
                            // With RequireAck off, ackByte stays 0, so the frame is treated as
                            // successful.
                            if (RequireAck)
                            {
                                NextState(ParserState.ACK);
                            }
                            else
                            {
                                NextState(ParserState.Parameters);
                            }
                        }
                        return true;
                    }
                    else if (State == ParserState.ACK)
                    {
                        // ackByte was cleared when the frame started, so ORing the two nibbles
                        // builds it cleanly.
                        this.ackByte |= (byte)((bytesReceived % 2 == 0) ? newdigit << 4 : newdigit);
                        bytesReceived++;
                        if (bytesReceived == 2)
                        {
                            this.calculatedChecksum += this.ackByte;
                            bytesReceived = 0;
                            NextState(ParserState.Parameters);
                        }
                        return true;
                    }
                    else if (State == ParserState.Command)
                    {
                        if (bytesReceived == 0)
                        {
                            commandId = (newdigit << 4);
                            bytesReceived = 1;
                        }
                        else if (bytesReceived == 1)
                        {
                            commandId += (newdigit);
                            // The checksum restarts from the command id, so anything summed before
                            // this point is discarded.
                            this.calculatedChecksum = (uint)commandId;
                            NextState(ParserState.GUID);
                            guid[0] = 0; guid[1] = 0; guid[2] = 0;
                            bytesReceived = 0;
                        }
                        return true;
                    }
                    else if (State == ParserState.Parameters)
                    {
                        // This check runs on every digit, so a frame longer than MAX_BUFFER is
                        // dropped before it can write past the array.
                        if (parametersPos >= parameters.Length)
                        {
                            logger.Warn("PARSE_PROBLEM: Command 0x{0:X2} exceeds the maximum parameter length of {1} bytes; discarding frame.", commandId, MAX_BUFFER);
                            this.Reset();
                            return false;
                        }

                        if (bytesReceived % 2 == 0)
                        {
                            // The running sum adds each digit as high or low nibble, which equals
                            // adding whole bytes: digits 1 and 2 add 0x10+0x2 = 0x12.
                            this.calculatedChecksum += (uint)(newdigit << 4);
                        }
                        else
                        {
                            this.calculatedChecksum += (uint)newdigit;
                        }

                        // We are holding on to the last 4 bytes to check if it's part of the checksum
                        chkBytes[0] = chkBytes[1];
                        chkBytes[1] = chkBytes[2];
                        chkBytes[2] = chkBytes[3];
                        chkBytes[3] = (byte)newdigit;

                        if (bytesReceived % 2 == 0)
                        {
                            parameters[parametersPos] = (byte)(newdigit << 4);
                        }
                        else
                        {
                            // The high nibble was stored on the previous digit, so adding
                            // completes the byte and only then moves the position on.
                            parameters[parametersPos] += ((byte)newdigit);
                            parametersPos++;
                        }
                        bytesReceived++;
                        return true;
                    }
                }
            }

            // At this point, list of valid conditions to get here:
            // Parser state is not started (junk bytes before a SOP)
            // Unexpected character in our stream
            this.numOrphanedBytes += 1;
            // A byte after a completed frame resets state, so Deserialize must run before any byte
            // other than a start delimiter arrives.
            if (State == ParserState.End)
            {
                Reset();
            }
            return false;
        }

        /// <summary>
        /// Converts a completed frame buffer into a strongly typed command instance.
        /// </summary>
        /// <returns>The deserialized command.</returns>
        /// <exception cref="InvalidOperationException">The frame is incomplete, has an invalid checksum, or names an unknown command.</exception>
        public Command Deserialize()
        {
            //This operation has the side effect of deserializing params
            if (IsDone)
            {
                // Only the low 16 bits are compared; the earlier subtractions may wrap the uint,
                // and masking keeps the result consistent.
                calculatedChecksum = calculatedChecksum & 0xffff;
                // For example, id 0x04, guid 00 00 01, ack 00 and parameters 05 sum to 0x000A, so
                // the trailing checksum must be "000A".
                if (calculatedChecksum != ((receivedChecksumBytes[0] << 8) | (receivedChecksumBytes[1])))
                {
                    logger.Error("Failed checksum for: {0:X2}{1:X2}{2:X2}{3:X2}{4}{5:X2}{6:X2}",
                        commandId, guid[0], guid[1], guid[2], HexEncoder.GetString(parameters, 0, parametersPos),
                        receivedChecksumBytes[0], receivedChecksumBytes[1]);
                    throw new InvalidOperationException(String.Format("Attempt to deserialize command 0x{0:X2} failed with invalid checksum. Received {1:X2}{2:X2} but expecting {3:X4}", commandId, receivedChecksumBytes[0], receivedChecksumBytes[1], calculatedChecksum));
                }

                // Only data frames (0x41) are checked for gaps; over 300 ms between start
                // delimiters is logged but the frame is still accepted.
                if (commandId == 0x41 && _millisBetweenPackets > 300)
                {
                    // We don't technically need a strict 25ms as long as we catch up, but this is a good way to monitor for potential issues
                    logger.Warn("PARSE_PROBLEM: Two consecutive frames received {0}ms apart (expected ~25ms)", _millisBetweenPackets);
                }

                if (RegisteredCommands.ContainsKey(commandId))
                {
                    // Each call builds a new command through its parameterless constructor and
                    // then fills it from the frame.
                    var command = (Command)RegisteredCommands[commandId].Invoke(null);
                    command.Guid = (guid[0] << 16) | (guid[1] << 8) | (guid[2]);
                    command.Target = target;
                    command.IsResponse = true;
                    // Any nonzero ACK marks the response as failed, and the raw value is kept as
                    // the failure code.
                    command.IsFailed = ackByte > 0;
                    command.FailureCode = (int)ackByte;

                    // We do not log success acknowledgement for DataFrameReady events as it generates too much noise
                    if (commandId != 0x41 || command.IsFailed)
                    {
                        if (command.IsFailed)
                        {
                            wireLogger.Error("Deserializing failed command ({6} bytes): {0}{1:X2}{2:X6}{3:X2}{4}{5}", command.Target == CommandTarget.Remote ? '(' : '[',
                                commandId, command.Guid, ackByte, HexEncoder.GetString(parameters, 0, parametersPos), command.Target == CommandTarget.Remote ? ')' : ']', 5 + parametersPos);
                        }
                        else
                        {
                            wireLogger.Info("Deserializing: {0}{1:X2}{2:X6}{3:X2}{4}{5}", command.Target == CommandTarget.Remote ? '(' : '[',
                                commandId, command.Guid, ackByte, HexEncoder.GetString(parameters, 0, parametersPos), command.Target == CommandTarget.Remote ? ')' : ']');
                        }
                    }
                    // This must run last, because subclasses read Guid and the other fields set
                    // just above.
                    command.DeserializeParams(parameters, parametersPos);
                    return command;
                }
                else
                {
                    throw new InvalidOperationException(String.Format("Attempt to deserialize an invalid command: 0x{0:X2} is not a known command", commandId));
                }
            }
            else
            {
                logger.Warn("Attempt to deserialize an incomplete command: 0x{0:X2} command (state: {1})", commandId, State);
                throw new InvalidOperationException(String.Format("Attempt to deserialize an incomplete command: 0x{0:X2} command (state: {1})", commandId, State));
            }
        }

        /// <summary>
        /// Registers command type constructors discovered in the executing application domain.
        /// </summary>
        static CommandParser()
        {
            // Only assemblies already loaded when the type is first used are scanned, so commands
            // in assemblies loaded later are never registered.
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.GlobalAssemblyCache)
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // Log each dependency load failure and continue with the types that did load.
                        foreach (var loaderEx in ex.LoaderExceptions)
                        {
                            if (loaderEx != null)
                            {
                                logger.Warn(loaderEx,
                                    "Failed to scan assembly '{0}' for Command subclasses during command registration. Some commands may not be available.",
                                    assembly.FullName);
                            }
                        }
                        // A partly loadable assembly still contributes the types that did load.
                        types = ex.Types.Where(t => t != null).ToArray();
                    }
                    foreach (var type in types)
                    {
                        if (type.IsSubclassOf(typeof(Command)))
                        {
                            // Only an exact CommandSpecAttribute counts here, and only attributes
                            // declared on the type itself; subclasses of the attribute are
                            // ignored.
                            var commandAttribute = (CommandSpecAttribute)Attribute.GetCustomAttributes(type).FirstOrDefault(a => a.GetType() == typeof(CommandSpecAttribute));
                            if (commandAttribute != null)
                            {
                                // Non-public parameterless constructors count too, so internal
                                // ones such as in ConfigureChannelsCommand can be registered.
                                var ctor = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance,
                                    null,
                                    Type.EmptyTypes,
                                    null);
                                if (ctor != null)
                                {
                                    //Halt execution if we find duplicate command ids registering. This is a serious development error that must be 
                                    //caught before deployment.
                                    if (RegisteredCommands.ContainsKey(commandAttribute.Id))
                                    {
                                        var existingOwner = RegisteredCommands[commandAttribute.Id].DeclaringType?.Name ?? "unknown";
                                        string message = string.Format(
                                            "Unable to register commands from type '{0}'. Duplicate command id 0x{1:X4}: both '{2}' and '{3}' declare the same id.",
                                            type.Name, commandAttribute.Id, existingOwner, type.Name);
                                        logger.Fatal(message);
                                        throw new System.InvalidOperationException(message);
                                    }
                                    RegisteredCommands.Add(commandAttribute.Id, ctor);
                                }
                                else
                                {
                                    logger.Fatal("Invalid command " + type.Name + ": no default constructor found for this type");
                                    throw new Exception("Invalid command " + type.Name + ": no default constructor found for this type");
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
