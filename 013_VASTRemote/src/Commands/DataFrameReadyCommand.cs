using Prinonia.Core.Encoders;
using System;
using System.Buffers;
using VASTRemote.Communication;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Carries a remote-to-host data frame event containing timestamped acquisition samples and RTC time.
    /// </summary>
    [CommandSpec(0x41, Behavior = Behavior.Event, Scope = "DataRecording")]
    public class DataFrameReadyCommand : Command
    {
        /// <summary>Gets the decoded data-ready event arguments for this command.</summary>
        public DataReadyEventArgs Params { get; private set; }

        /// <summary>
        /// Initializes an unpopulated data-frame command, typically for parser deserialization.
        /// </summary>
        public DataFrameReadyCommand() : this(null) { }

        /// <summary>
        /// Initializes a data-frame command with the supplied event arguments.
        /// </summary>
        /// <param name="drea">The data-ready event arguments to serialize, or <c>null</c> for a command populated by deserialization.</param>
        public DataFrameReadyCommand(DataReadyEventArgs drea) : base(CommandTarget.Remote) 
        { Params = drea; }

        /// <summary>
        /// Encodes the data-ready event arguments into the ASCII hexadecimal frame format.
        /// </summary>
        /// <returns>The serialized parameter string.</returns>
        protected override string SerializeParameters()
        {
            // Rent may return a larger array; only bytes 0 through 708 are cleared and encoded.
            byte[] buffer = ArrayPool<byte>.Shared.Rent(710);
            Array.Clear(buffer, 0, 709);
            //print params as hex string:
            buffer[0] = (byte)(Params.Seq >> 16);
            buffer[1] = (byte)(Params.Seq >> 8);
            buffer[2] = (byte)Params.Seq;
            // Each sample takes 39 bytes starting at offset 3, so the 18 samples end at byte 704
            // and the clock bytes follow at 705.
            for (int i = 0; i < 18; i++)
            {
                buffer[i * 39 + 3] = (byte)(Params.Samples[i].MicroSecondsOffset >> 16 & 0xFF);
                buffer[i * 39 + 4] = (byte)(Params.Samples[i].MicroSecondsOffset >> 8 & 0xFF);
                buffer[i * 39 + 5] = (byte)(Params.Samples[i].MicroSecondsOffset & 0xFF);

                buffer[i * 39 + 6] = (byte)(Params.Samples[i].PLE >> 16 & 0xFF);
                buffer[i * 39 + 7] = (byte)(Params.Samples[i].PLE >> 8 & 0xFF);
                buffer[i * 39 + 8] = (byte)(Params.Samples[i].PLE & 0xFF);
            }
            // The clock values go through D2B, and deserialization reads them back as two decimal
            // digits per byte, hundredths first.
            buffer[705] = D2B(Params.RTC.Milliseconds / 10);
            buffer[706] = D2B(Params.RTC.Seconds);
            buffer[707] = D2B(Params.RTC.Minutes);
            buffer[708] = D2B(Params.RTC.Hours);

            var result = HexEncoder.GetString(buffer, 0, 709);
            ArrayPool<byte>.Shared.Return(buffer);
            return result;
        }

        /// <summary>
        /// Converts three bytes from a 24-bit unsigned field in the frame buffer.
        /// </summary>
        /// <param name="buffer">Source payload bytes.</param>
        /// <param name="offset">Offset of the first byte to read.</param>
        /// <returns>The unsigned integer value.</returns>
        private int Read24BitUnsigned(byte[] buffer, int offset)
        {
            return ((int) buffer[offset] << 16) |
                   ((int) buffer[offset + 1] << 8) |
                   ((int) buffer[offset + 2]);
        }

        /// <summary>
        /// Sign-extends a 24-bit value from the frame buffer.
        /// </summary>
        /// <param name="buffer">Source payload bytes.</param>
        /// <param name="offset">Offset of the first byte to read.</param>
        /// <returns>The signed integer value.</returns>
        private int Read24BitSigned(byte[] buffer, int offset)
        {
            // For example, bytes FF FF FE decode to -(1) here; this is not standard two's
            // complement, which would give -2.
            if ((buffer[offset] & 0x80) == 0)
                return ((int)buffer[offset] << 16) |
                       ((int)buffer[offset + 1] << 8) |
                       ((int)buffer[offset + 2]);
            else
                return -(~(((int)buffer[offset] << 16) |
                           ((int)buffer[offset + 1] << 8) |
                           ((int)buffer[offset + 2])) & 0x7FFFFF);
        }

        /// <summary>
        /// Converts two bytes from a 16-bit big-endian field in the frame buffer.
        /// </summary>
        /// <param name="buffer">Source payload bytes.</param>
        /// <param name="offset">Offset of the first byte to read.</param>
        /// <returns>The unsigned value widened to an integer.</returns>
        private int Read16Bit(byte[] buffer, int offset)
        {
            return ((int)buffer[offset] << 8) |
                   ((int)buffer[offset + 1]);
        }

        /// <summary>
        /// Populates this object from a received data-ready frame.
        /// </summary>
        /// <param name="buffer">Raw command payload.</param>
        /// <param name="length">Payload byte count.</param>
        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            Params = new DataReadyEventArgs();

            var hexbytes = buffer;

            this.Params.Id = this.Guid;
            // Without three bytes, Seq keeps its default value.
            if (length > 2)
                Params.Seq = (hexbytes[0] << 16) | (hexbytes[1] << 8) | (hexbytes[2]);

            // Shorter payloads leave Samples null and the clock at its default, so consumers must
            // handle a frame holding only a sequence number.
            if (length >= 709)
            { // protect against older version of remote firmware that does not transmit full payload
                Params.Samples = new SampleData[18];
                int i = 3;
                for (var sample = 0; sample < 18; ++sample)
                {
                    Params.Samples[sample].MicroSecondsOffset = (uint)this.Read24BitUnsigned(hexbytes, i);
                    Params.Samples[sample].PLE = (uint)this.Read24BitUnsigned(hexbytes, i + 3);
                    Params.Samples[sample].SC = this.Read24BitSigned(hexbytes, i + 6);
                    Params.Samples[sample].SR = this.Read24BitSigned(hexbytes, i + 9);
                    Params.Samples[sample].AR = this.Read24BitUnsigned(hexbytes, i + 12);
                    Params.Samples[sample].TR = this.Read24BitUnsigned(hexbytes, i + 15);
                    Params.Samples[sample].ARz = this.Read16Bit(hexbytes, i + 18);
                    Params.Samples[sample].TRz = this.Read16Bit(hexbytes, i + 20);
                    Params.Samples[sample].BP = this.Read24BitUnsigned(hexbytes, i + 22);
                    Params.Samples[sample].SeatSensor = this.Read16Bit(hexbytes, i + 25);
                    Params.Samples[sample].HeadMovement = this.Read16Bit(hexbytes, i + 27);
                    Params.Samples[sample].RightArmMovement = this.Read16Bit(hexbytes, i + 29);
                    Params.Samples[sample].LeftArmMovement = this.Read16Bit(hexbytes, i + 31);
                    Params.Samples[sample].RightFootMovement = this.Read16Bit(hexbytes, i + 33);
                    Params.Samples[sample].LeftFootMovement = this.Read16Bit(hexbytes, i + 35);
                    Params.Samples[sample].AnalogVoice = this.Read16Bit(hexbytes, i + 37);
                    i += 39;
                }

                // Each byte holds two decimal digits, e.g. 0x23 gives 23 hours; byte 705 counts
                // hundredths, so it is scaled by 10 to milliseconds.
                int hr = (hexbytes[708] >> 4) * 10 + (hexbytes[708] & 0x0F);
                int min = (hexbytes[707] >> 4) * 10 + (hexbytes[707] & 0x0F);
                int sec = (hexbytes[706] >> 4) * 10 + (hexbytes[706] & 0x0F);
                int ms = (hexbytes[705] >> 4) * 10 + (hexbytes[705] & 0x0F);
                Params.RTC = TimeSpan.FromMilliseconds((hr * 3600000) + (min * 60000) + (sec * 1000) + (ms * 10));
            }
        }
    }
}
