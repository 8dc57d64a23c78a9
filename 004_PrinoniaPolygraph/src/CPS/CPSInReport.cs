using System;

namespace Prinonia.Polygraph.CPS {
    /// <summary>
    /// Data report received from a CPS instrument.
    /// </summary>
    internal class CPSInReport {
        /// <summary>
        /// Parses a data packet list from the byte buffer.
        /// </summary>
        /// <param name="buffer">An array of bytes, preferrably in HEX (Byte) format.</param>
        /// <param name="offset">The starting offset to begin reading from.</param>
        /// <returns>The resulting data packet.</returns>
        public static CPSInReport FromBytes(byte[] buffer, int offset) {
            // Each report is 35 bytes from offset, with AUX2 ending at offset+34.
            if (buffer == null) { throw new ArgumentNullException("buffer"); }
            if (buffer.Length < offset + 35) {
                throw new ArgumentException("buffer",
                    "The buffer you indicated does not contain enough information, or the offset if wrong!");
            }

            return new CPSInReport {
                Voice = VoiceFromBytes(buffer, offset),
                Digital = DigitalFromBytes(buffer, offset),
                AR = ARFromBytes(buffer, offset),
                TR = TRFromBytes(buffer, offset),
                SC = SCFromBytes(buffer, offset),
                SR = SRFromBytes(buffer, offset),
                AUX1 = AUX1FromBytes(buffer, offset),
                PL = PLFromBytes(buffer, offset),
                AM = AMFromBytes(buffer, offset),
                BP = BPFromBytes(buffer, offset),
                FC = FCFromBytes(buffer, offset),
                AUX2 = AUX2FromBytes(buffer, offset)
            };
        }

        /// <summary>
        /// Initializes an empty instance of <see cref="CPSInReport"/>
        /// </summary>
        public CPSInReport() { }

        /// <summary>
        /// Initializes an instance of <see cref="CPSInReport"/> with values.
        /// </summary>
        /// <param name="ar">Arm Respiration</param>
        /// <param name="tr">Thoracic Respiration</param>
        /// <param name="sc">Skin Conductance</param>
        /// <param name="sr">Stress Response</param>
        /// <param name="pl">Pulse</param>
        /// <param name="am">Arm Motion</param>
        /// <param name="bp">Blood Pressure</param>
        /// <param name="fc">Finger Conductance</param>
        /// <param name="voice">Voice</param>
        /// <param name="digital">Digital</param>
        /// <param name="aux1">Auxillary Input 1.</param>
        /// <param name="aux2">Auxillary Input 2.</param>
        public CPSInReport(uint ar, uint tr, uint sc, uint sr, uint pl, uint am, uint bp, uint fc, uint voice, uint digital, uint aux1, uint aux2) {
            AR = ar;
            TR = tr;
            SC = sc;
            SR = sr;
            PL = pl;
            AM = am;
            BP = bp;
            FC = fc;
            Voice = voice;
            Digital = digital;
            AUX1 = aux1;
            AUX2 = aux2;
        }

        /// <summary>
        /// Arm Respiration
        /// </summary>
        public uint AR { get; set; }

        /// <summary>
        /// Parses a native uint value representing arm respiration from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of arm respiration from the byte buffer at the specified index.</returns>
        public static uint ARFromBytes(byte[] buffer, int offset) {
            // Channel fields are big-endian. AR and TR are 16-bit and the others are 24-bit. Bytes
            // 0, 1, 3, 5 and 8 are not read.
            return (uint)((buffer[offset + 6] << 8) + buffer[offset + 7]);
        }

        /// <summary>
        /// Thoracic Respiration
        /// </summary>
        public uint TR { get; set; }

        /// <summary>
        /// Parses a native uint value representing thoracic respiration from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of thoracic respiration from the byte buffer at the specified index.</returns>
        public static uint TRFromBytes(byte[] buffer, int offset) {
            return (uint)((buffer[offset + 9] << 8) + buffer[offset + 10]);
        }

        /// <summary>
        /// Skin Conductance
        /// </summary>
        public uint SC { get; set; }

        /// <summary>
        /// Parses a native uint value representing skin conductance from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of skin conductance from the byte buffer at the specified index.</returns>
        public static uint SCFromBytes(byte[] buffer, int offset) {
            // Example: bytes 0x01 0x02 0x03 give 0x010203, which is 66051.
            return
                (uint)((buffer[offset + 11] << 16) + (buffer[offset + 12] << 8) + buffer[offset + 13]);
        }

        /// <summary>
        /// Stress Response
        /// </summary>
        public uint SR { get; set; }

        /// <summary>
        /// Parses a native uint value representing stress response from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of stress response from the byte buffer at the specified index.</returns>
        public static uint SRFromBytes(byte[] buffer, int offset) {
            return (uint)((buffer[offset + 14] << 16) + (buffer[offset + 15] << 8) + buffer[offset + 16]);
        }

        /// <summary>
        /// Auxillary 1
        /// </summary>
        public uint AUX1 { get; set; }

        /// <summary>
        /// Parses a native uint value representing auxillary input 1 from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of AUX 1 from the byte buffer at the specified index.</returns>
        public static uint AUX1FromBytes(byte[] buffer, int offset) {
            return (uint)((buffer[offset + 17] << 16) + (buffer[offset + 18] << 8) + buffer[offset + 19]);
        }

        /// <summary>
        /// Auxillary 2
        /// </summary>
        public uint AUX2 { get; set; }

        /// <summary>
        /// Parses a native uint value representing auxillary input 2 from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of AUX2 from the byte buffer at the specified index.</returns>
        public static uint AUX2FromBytes(byte[] buffer, int offset) {
            return (uint)((buffer[offset + 32] << 16) + (buffer[offset + 33] << 8) + buffer[offset + 34]);
        }

        /// <summary>
        /// Pulse
        /// </summary>
        public uint PL { get; set; }

        /// <summary>
        /// Parses a native uint value representing pulse from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of pulse from the byte buffer at the specified index.</returns>
        public static uint PLFromBytes(byte[] buffer, int offset) {
            return (uint)((buffer[offset + 20] << 16) + (buffer[offset + 21] << 8) + buffer[offset + 22]);
        }

        /// <summary>
        /// Arm Motion
        /// </summary>
        public uint AM { get; set; }

        /// <summary>
        /// Parses a native uint value representing arm motion from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of arm motion from the byte buffer at the specified index.</returns>
        public static uint AMFromBytes(byte[] buffer, int offset) {
            return (uint)((buffer[offset + 23] << 16) + (buffer[offset + 24] << 8) +
                          buffer[offset + 25]);
        }

        /// <summary>
        /// Blood Pressure
        /// </summary>
        public uint BP { get; set; }

        /// <summary>
        /// Parses a native uint value representing blood pressure from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of blood pressure from the byte buffer at the specified index.</returns>
        public static uint BPFromBytes(byte[] buffer, int offset) {
            return (uint)((buffer[offset + 26] << 16) + (buffer[offset + 27] << 8) +
                          buffer[offset + 28]);
        }

        /// <summary>
        /// Finger Conductance
        /// </summary>
        public uint FC { get; set; }

        /// <summary>
        /// Parses a native uint value representing finger conductance from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of finger conductance from the byte buffer at the specified index.</returns>
        public static uint FCFromBytes(byte[] buffer, int offset) {
            return (uint)((buffer[offset + 29] << 16) + (buffer[offset + 30] << 8) +
                          buffer[offset + 31]);
        }

        /// <summary>
        /// Voice
        /// </summary>
        public uint Voice { get; set; }

        /// <summary>
        /// Parses a native uint value representing voice input from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of voice from the byte buffer at the specified index.</returns>
        public static uint VoiceFromBytes(byte[] buffer, int offset) {
            return buffer[offset + 2];
        }

        /// <summary>
        /// Digital
        /// </summary>
        public uint Digital { get; set; }

        /// <summary>
        /// Parses a native uint value representing digital input from a byte buffer.
        /// </summary>
        /// <param name="buffer">The byte buffer to read from.</param>
        /// <param name="offset">The offset to read from.</param>
        /// <returns>A uint value of digital from the byte buffer at the specified index.</returns>
        public static uint DigitalFromBytes(byte[] buffer, int offset) {
            return buffer[offset + 4];
        }

        /// <summary>
        /// Creates an array of bytes based on this packets information.
        /// </summary>
        /// <returns>An array of bytes.</returns>
        public byte[] ToByteArray() {
            // This mirrors the FromBytes offsets, so FromBytes(ToByteArray(), 0) round-trips any
            // values that fit their field widths. Higher bits are dropped, and unread bytes are
            // written as 0.
            return new byte[35] {
                (byte)0,
                (byte)0,
                (byte)Voice,
                (byte)0,
                (byte)Digital,
                (byte)0,
                (byte)(AR >> 8),
                (byte)(AR & (uint)byte.MaxValue),
                (byte)0,
                (byte)(TR >> 8),
                (byte)(TR & (uint)byte.MaxValue),
                (byte)(SC >> 16 & (uint)byte.MaxValue),
                (byte)(SC >> 8 & (uint)byte.MaxValue),
                (byte)(SC & (uint)byte.MaxValue),
                (byte)(SR >> 16 & (uint)byte.MaxValue),
                (byte)(SR >> 8 & (uint)byte.MaxValue),
                (byte)(SR & (uint)byte.MaxValue),
                (byte)(AUX1 >> 16 & (uint)byte.MaxValue),
                (byte)(AUX1 >> 8 & (uint)byte.MaxValue),
                (byte)(AUX1 & (uint)byte.MaxValue),
                (byte)(PL >> 16 & (uint)byte.MaxValue),
                (byte)(PL >> 8 & (uint)byte.MaxValue),
                (byte)(PL & (uint)byte.MaxValue),
                (byte)(AM >> 16 & (uint)byte.MaxValue),
                (byte)(AM >> 8 & (uint)byte.MaxValue),
                (byte)(AM & (uint)byte.MaxValue),
                (byte)(BP >> 16 & (uint)byte.MaxValue),
                (byte)(BP >> 8 & (uint)byte.MaxValue),
                (byte)(BP & (uint)byte.MaxValue),
                (byte)(FC >> 16 & (uint)byte.MaxValue),
                (byte)(FC >> 8 & (uint)byte.MaxValue),
                (byte)(FC & (uint)byte.MaxValue),
                (byte)(AUX2 >> 16 & (uint)byte.MaxValue),
                (byte)(AUX2 >> 8 & (uint)byte.MaxValue),
                (byte)(AUX2 & (uint)byte.MaxValue)
            };
        }

        /// <summary>
        /// Allows direct conversion from CPSInReport to a byte[]
        /// </summary>
        /// <param name="src">The source CPSInReport to convert.</param>
        /// <returns>Returns the resulting byte array.</returns>
        public static implicit operator byte[](CPSInReport src) {
            // A null src throws NullReferenceException here.
            return src.ToByteArray();
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A deep clone of this instance.</returns>
        public CPSInReport Clone() {
            return new CPSInReport {
                AR = AR,
                TR = TR,
                SC = SC,
                SR = SR,
                AM = AM,
                BP = BP,
                PL = PL,
                FC = FC,
                AUX1 = AUX1,
                AUX2 = AUX2,
                Digital = Digital,
                Voice = Voice
            };
        }
    }
}
