/*
 * Defines four device commands that share one pattern: each turns its parameters into hex text in
 * SerializeParameters, fills its properties from a received byte buffer in OnDeserializeParams,
 * and offers an Execute method that wraps itself in an ExecutableCommand and returns a task. The
 * task is completed by TrySetResult in the results callback or by TrySetException in the exception
 * callback, so whichever outcome arrives first wins. ReadExternalFlashCommand fetches a block's
 * bytes by index and WriteExternalFlashCommand checks and sends one. GetByteSequenceCommand
 * requests a byte stream and grades it through ResponseBlock, and SaveFirmwareProgressMessage
 * carries a single status byte.
 */
using System;
using System.Threading.Tasks;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
using Prinonia.Core.Encoders;

namespace VASTRemote.Commands
{
    [CommandSpec(CommandType.ReadExternalFlash)]
    public class ReadExternalFlashCommand : Command
    {
        /// <summary>
        /// BlockIndex is sent on requests and echoed in responses; Data is filled only when a
        /// response buffer is deserialized.
        /// </summary>
        public int BlockIndex { get; private set; }
        public byte[] Data { get; private set; }

        public override Int32 GetIdentifier()
        {
            return CommandType.ReadExternalFlash;
        }

        public ReadExternalFlashCommand(CommandTarget target, Int32 blockIndex)
            : base(target)
        {
            BlockIndex = blockIndex;
        }

        public ReadExternalFlashCommand(Int32 blockIndex)
            : this(CommandTarget.Remote, blockIndex)
        {

        }

        // called by Command.Deserialize()
        internal ReadExternalFlashCommand()
            : this(CommandTarget.Remote, 0)
        {

        }

        // called by Command.Serialize()
        protected override string SerializeParameters()
        {
            // A response also carries the block contents after the index, so IsResponse decides
            // whether Data is appended; a null Data appends nothing.
            if (IsResponse)
            {
                return BlockIndex.ToString("X4") + (Data != null ? HexEncoder.GetString(Data) : "");
            }
            else
            {
                // X4 pads to at least four hex digits, so block 10 is sent as 000A.
                return BlockIndex.ToString("X4");
            }
        }

        // called by Command.Deserialize()
        protected override void OnDeserializeParams(byte[] buffer, Int32 length)
        {
            // The first two buffer bytes are the block index, high byte first: 0x01 then 0x02
            // gives 258.
            BlockIndex = (buffer[0] << 8) + buffer[1];
            // The payload is everything after the two index bytes except the last two bytes of the
            // buffer, so length 20 yields 16 data bytes; length must be at least 4 for the array
            // size to be non-negative.
            Data = new byte[length - 4];
            Array.Copy(buffer, 2, Data, 0, Data.Length);
        }

        public Task<byte[]> Execute(IRemote remote)
        {
            // The command itself is the task's AsyncState, and the two callbacks below are the
            // only places the task is completed.
            var pendingTask = new TaskCompletionSource<byte[]>(this);
            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithExceptionCallback((e) =>
                {
                    // TrySetException and TrySetResult return false once the task is already
                    // completed, so only the first outcome counts, and that bool is what the
                    // callback hands back.
                    return pendingTask.TrySetException(e);
                })
                .WithResultsCallback((r) =>
                {
                    // The response is cast back to this type, and the cast throws
                    // InvalidCastException if a different command type is passed in.
                    return pendingTask.TrySetResult(((ReadExternalFlashCommand)r).Data);
                })
                .Build();

            remote.ExecuteCommand(cmd);
            return pendingTask.Task;
        }

        /// <summary>
        /// Builds the command for one block and target and runs it, returning the same task as the
        /// instance Execute.
        /// </summary>
        public static Task<byte[]> Execute(IRemote remote, int blockIndex, CommandTarget target)
        {
            var cmd = new ReadExternalFlashCommand(target, blockIndex);
            return cmd.Execute(remote);
        }
    }

    [CommandSpec(CommandType.SaveFirmwareProgress, Scope = "FirmwareUpdate", Behavior = Behavior.Event)]
    public class SaveFirmwareProgressMessage : Command
    {
        /// <summary>
        /// Only the low byte of Status travels in either direction.
        /// </summary>
        public Int32 Status { get; private set; }

        public SaveFirmwareProgressMessage():this(CommandTarget.Remote, 0)
        {
        }

        public SaveFirmwareProgressMessage(CommandTarget target, Int32 status) : base(target)
        {
            Status = status;
        }

        protected override string SerializeParameters()
        {
            // Masking keeps the value to two hex digits: a status of 0x1A5 is sent as A5.
            return ((Status & 0x0FF)).ToString("X2");
        }

        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            // Reads only the first buffer byte, so after deserializing Status always lies in 0 to
            // 255.
            Status = buffer[0];
        }
    }


    [CommandSpec(CommandType.GetByteSequence)]
    public class GetByteSequenceCommand : Command
    {
        public Int32 NumberOfBytes { get; private set; }
        public byte EchoByte { get; private set; }
        public Boolean EchoMode { get; private set; }
        public Int32 SendPadding { get; private set; }

        /// <summary>
        /// Response is set only when a reply is deserialized; it stays null on the request object.
        /// </summary>
        public ResponseBlock Response { get; private set; }

        public override Int32 GetIdentifier()
        {
            return CommandType.GetByteSequence;
        }

        /// <summary>
        /// Allows 10 seconds, compared with 3 seconds for GetFirmwareInfoCommand and 750 ms for
        /// GetFactoryParamsCommand.
        /// </summary>
        public override TimeSpan ExecutionTimeAllowed { get { return TimeSpan.FromSeconds(10); } }

        public GetByteSequenceCommand(CommandTarget target, Int32 numberOfBytes, bool echoMode, byte echoByte, Int32 sendPadding)
            : base(target)
        {
            NumberOfBytes = numberOfBytes;
            EchoMode = echoMode;
            EchoByte = echoByte;
            SendPadding = sendPadding;
        }

        internal GetByteSequenceCommand()
            : this(CommandTarget.Remote, 0, false, 0, 0)
        {
        }

        /// <summary>
        /// Grades the returned bytes against two patterns, all bytes equal or counting up by one,
        /// and builds its summary string once, in the constructor.
        /// </summary>
        public class ResponseBlock
        {
            public ResponseBlock(byte[] data)
            {
                Data = data;
                // FormatOutput also sets BreakPosition, so it must run after Data is assigned.
                FormattedOutput = FormatOutput();
            }

            /// <summary>
            /// Tags the result AEQ for the equal pattern or SEQ for the counting pattern, with GOOD
            /// or BROKEN. It then shows the whole buffer if it is under 16 bytes, or an abridged
            /// view otherwise, followed by the byte count.
            /// </summary>
            private String FormatOutput()
            {
                // equalBreak is the first index where a byte differs from the previous one, which
                // breaks the "all equal" pattern. sequenceBreak is the first index where a byte is not
                // the previous byte plus one with wraparound, which breaks the counting pattern.
                // Zero means no break was found.
                Int32 equalBreak = 0;
                Int32 sequenceBreak = 0;

                // Both breaks are found in one pass, and each keeps only its first occurrence
                // because the == 0 test blocks later updates. The wraparound makes FF followed by
                // 00 count as in sequence.
                for (int i = 0; i < Data.Length; i++)
                {
                    if ((i > 0) && (Data[i] != Data[i - 1]) && (equalBreak == 0))
                    {
                        equalBreak = i;
                    }
                    if ((i > 0) && (Data[i] != (byte)((Data[i - 1]+1)%256)) && (sequenceBreak == 0))
                    {
                        sequenceBreak = i;
                    }
                }

                // When both patterns break, the one that held longer is reported. For 00 01 02 05,
                // equalBreak is 1 and sequenceBreak is 3, giving SEQ-BROKEN with BreakPosition 3.
                // For 07 07 07 09, equalBreak is 3 and sequenceBreak is 1, giving AEQ-BROKEN with
                // BreakPosition 3. A tie goes to SEQ.
                if ((equalBreak > 0) && (sequenceBreak > 0))
                {
                    if (equalBreak > sequenceBreak)
                    {
                        BreakPosition = equalBreak;
                        // Under 16 bytes the full buffer is shown; from 16 bytes up, the excerpts
                        // are chosen by where the break falls.
                        if (Data.Length < 16)
                        {
                            return "AEQ-BROKEN:[" + HexEncoder.GetString(Data) + "] x" + Data.Length.ToString() + "bytes";
                        }
                        else if (equalBreak < 8)
                        {
                            // A break within the first 8 bytes is visible in the leading 8-byte
                            // excerpt, so only 4 trailing bytes are added.
                            return "AEQ-BROKEN:[" + HexEncoder.GetString(Data, 0, 8) + ".." + HexEncoder.GetString(Data, Data.Length - 4, 4) + "] x" + Data.Length.ToString() + "bytes";
                        }
                        else if (equalBreak > (Data.Length - 8))
                        {
                            // A break within the last 8 bytes is covered by the 8-byte tail
                            // excerpt instead.
                            return "AEQ-BROKEN:[" + HexEncoder.GetString(Data, 0, 4) + ".." + HexEncoder.GetString(Data, Data.Length - 8, 8) + "] x" + Data.Length.ToString() + "bytes";
                        }
                        else
                        {
                            // The break is at least 8 bytes in and more than 8 bytes from the end
                            // here, so the window from equalBreak-4 to equalBreak+4 stays inside the
                            // buffer.
                            return "AEQ-BROKEN:[" + HexEncoder.GetString(Data, 0, 4) + ".." + HexEncoder.GetString(Data, equalBreak - 4, 8) + ".." + HexEncoder.GetString(Data, Data.Length - 4, 4) + "] x" + Data.Length.ToString() + "bytes";
                        }
                    }
                    else
                    {
                        BreakPosition = sequenceBreak;
                        if (Data.Length < 16)
                        {
                            return "SEQ-BROKEN:[" + HexEncoder.GetString(Data) + "] x" + Data.Length.ToString() + "bytes";
                        }
                        else if (sequenceBreak < 8)
                        {
                            return "SEQ-BROKEN:[" + HexEncoder.GetString(Data, 0, 8) + ".." + HexEncoder.GetString(Data, Data.Length - 4, 4) + "] x" + Data.Length.ToString() + "bytes";
                        }
                        else if (sequenceBreak > (Data.Length - 8))
                        {
                            return "SEQ-BROKEN:[" + HexEncoder.GetString(Data, 0, 4) + ".." + HexEncoder.GetString(Data, Data.Length - 8, 8) + "] x" + Data.Length.ToString() + "bytes";
                        }
                        else
                        {
                            // Same three-part view as the equal case: with 32 bytes and a break at
                            // 12, it shows bytes 0-3, 8-15 and 28-31.
                            return "SEQ-BROKEN:[" + HexEncoder.GetString(Data, 0, 4) + ".." + HexEncoder.GetString(Data, sequenceBreak - 4, 8) + ".." + HexEncoder.GetString(Data, Data.Length - 4, 4) + "] x" + Data.Length.ToString() + "bytes";
                        }
                    }
                }
                else 
                {
                    // Here at most one pattern broke. With no equal break the data is all one
                    // value, or shorter than two bytes so that both breaks stay 0; otherwise the
                    // sequence held throughout. BreakPosition stays 0 in both GOOD cases.
                    if (equalBreak == 0)
                    {
                        if (Data.Length < 16)
                        {
                            return "AEQ-GOOD:[" + HexEncoder.GetString(Data) + "] x" + Data.Length.ToString() + "bytes";
                        }
                        else
                        {
                            // With no break to locate, the view is just the first and last 8
                            // bytes.
                            return "AEQ-GOOD:[" + HexEncoder.GetString(Data, 0, 8) + ".." + HexEncoder.GetString(Data, Data.Length - 8, 8) + "] x" + Data.Length.ToString() + "bytes";
                        }

                    }
                    else 
                    {
                        if (Data.Length < 16)
                        {
                            return "SEQ-GOOD:[" + HexEncoder.GetString(Data) + "] x" + Data.Length.ToString() + "bytes";
                        }
                        else
                        {
                            return "SEQ-GOOD:[" + HexEncoder.GetString(Data, 0, 8) + ".." + HexEncoder.GetString(Data, Data.Length - 8, 8) + "] x" + Data.Length.ToString() + "bytes";
                        }
                    }
                }
            }

            public byte[] Data { get; private set; }
            public String FormattedOutput { get; private set; }
            public Int32 BreakPosition { get; private set; }

            public override string ToString()
            {
                return FormattedOutput;
            }
        }

        // called by Command.Serialize()
        protected override string SerializeParameters()
        {
            // The layout is the count as four hex digits, a mode byte (00 when EchoMode is true,
            // 01 when false), the echo byte, then SendPadding zero bytes. For example, 256 bytes,
            // EchoMode false, echo 0x55 and padding 2 give 010001550000.
            var parms = NumberOfBytes.ToString("X4") + (EchoMode ? "00" : "01") + EchoByte.ToString("X2");
            if (SendPadding > 0)
            {
                for (int i = 0; i < SendPadding; i++)
                {
                    parms += "00";
                }
            }

            return parms;
        }

        // called by Command.Deserialize()
        protected override void OnDeserializeParams(byte[] buffer, Int32 length)
        {
            // The last two bytes of the buffer are left out of the graded data; length must be at
            // least 2.
            byte[] data = new byte[length - 2];
            Array.Copy(buffer, 0, data, 0, length - 2);
            Response = new ResponseBlock(data);
        }

        public Task<ResponseBlock> Execute(IRemote remote, string marker)
        {
            var pendingTask = new TaskCompletionSource<ResponseBlock>(this);
            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithExceptionCallback((e) =>
                {
                    return pendingTask.TrySetException(e);
                })
                .WithResultsCallback((r) =>
                {
                    // The cast throws InvalidCastException if the response is not a
                    // GetByteSequenceCommand; the first result or exception completes the task.
                    return pendingTask.TrySetResult(((GetByteSequenceCommand)r).Response);
                })
                .Build();

            // The marker goes on the built ExecutableCommand, not on this command, and must be set
            // before it is handed to the remote.
            cmd.Marker = marker;
            remote.ExecuteCommand(cmd);
            return pendingTask.Task;
        }

        public static Task<ResponseBlock> Execute(IRemote remote, int numBytes, bool echoMode, byte echoValue, int sendPadding, CommandTarget target)
        {
            var cmd = new GetByteSequenceCommand(target, numBytes, echoMode, echoValue, sendPadding);
            // The static path attaches no marker.
            return cmd.Execute(remote, null);
        }
    }

    [CommandSpec(CommandType.WriteExternalFlash)]
    public class WriteExternalFlashCommand : Command
    {
        public int BlockIndex { get; private set; }
        public byte[] Data { get; private set; }
        /// <summary>
        /// Success derives from the base IsFailed state, so it is read from the response object
        /// passed to the results callback.
        /// </summary>
        public bool Success { get { return !IsFailed; } }

        public override Int32 GetIdentifier()
        {
            return CommandType.WriteExternalFlash;
        }

        internal WriteExternalFlashCommand(Int32 blockIndex, byte[] data, CommandTarget target)
            : base(target)
        {
            // The constructor rejects input before anything is sent: null data, more than 4096
            // bytes, or a block index outside 0 to 2047.
            if (data == null)
            {
                throw new System.ArgumentNullException("data", "Binary data must not be null");
            }
            if (data.Length > 4096)
            {
                throw new System.ArgumentOutOfRangeException("data", "Binary data is limited to 4096 bytes, but attempted to send " + data.Length.ToString());
            }
            if ((blockIndex < 0) || (blockIndex > 2047))
            {
                throw new System.ArgumentOutOfRangeException("Block index " + blockIndex.ToString() + " is invalid. Value must be between 0 and 2047");
            }
            BlockIndex = blockIndex;
            Data = data;
        }
        /// <summary>
        /// Leaves BlockIndex at 0 and Data null, and OnDeserializeParams below reads nothing into
        /// them.
        /// </summary>
        internal WriteExternalFlashCommand()
            : base(CommandTarget.Remote)
        {
        }

        protected override string SerializeParameters()
        {
            // Byte count and block index take four hex digits each, and the constructor limits
            // keep both within that width: 4096 is 1000 and 2047 is 07FF. Sixteen bytes at block 3
            // start with 00100003.
            return Data.Length.ToString("X4") + BlockIndex.ToString("X4") + HexEncoder.GetString(Data);
        }

        // called by Command.Deserialize()
        protected override void OnDeserializeParams(byte[] buffer, Int32 length)
        {
        }

        public Task<Boolean> Execute(IRemote remote)
        {
            TaskCompletionSource<Boolean> pendingTask = new TaskCompletionSource<bool>(this);

            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithExceptionCallback((e) =>
                {
                    return pendingTask.TrySetException(e);
                })
                .WithResultsCallback((r) =>
                {
                    // Only the success flag is passed on, so the task result is false when the
                    // response is marked failed.
                    var cmdResponse = (WriteExternalFlashCommand)r;
                    pendingTask.TrySetResult(cmdResponse.Success);
                    return false; // multiple responses expected...
                })
                .Build();

            remote.ExecuteCommand(cmd);
            return pendingTask.Task;
        }

        public static Task<Boolean> Execute(IRemote remote, Int32 blockIndex, Byte[] fileData, CommandTarget target)
        {
            // Validation errors from the constructor are thrown here directly rather than through
            // the returned task.
            var cmd = new WriteExternalFlashCommand(blockIndex, fileData, target);
            return cmd.Execute(remote);
        }

    }
}
