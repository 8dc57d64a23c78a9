/*
 * Declares entry points into the native cpsanalysis library, together with helpers that read
 * fixed-size binary values from a stream. The Set-prefixed imports hand arrays and scalars to the
 * native side. The Get-prefixed imports fill arrays that the caller allocates, so those arrays
 * must already have the dimensions the native routine writes. The stream readers loop on
 * Stream.Read until the requested byte count arrives or the stream ends, then convert the buffer.
 * Every reader except read stops quietly at end of stream instead of throwing, and leaves the
 * unread part at its default.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Prinonia.FortranInterop
{
    class F90
    {
        /// <summary>
        /// Each import uses the DllImport defaults for calling convention and character set.
        /// Rectangular arrays are passed as one contiguous block in C# row-major element order.
        /// </summary>
        [DllImport("cpsanalysis.dll")]
        internal static extern void lodata();

        /// <summary>
        /// chartIndex is passed by reference, so the native routine receives its address and can
        /// change the caller's variable.
        /// </summary>
        [DllImport("cpsanalysis.dll")]
        internal static extern void transform_jraw(int[,,,] jraw, int[] cinques, int[] cifilter, ref int chartIndex);

        [DllImport("cpsanalysis.dll")]
        internal static extern void Subject_SetSCSN(byte[] scsn);

        [DllImport("cpsanalysis.dll")]
        internal static extern void System_SetYIBEGIN(int[] beginRelativeTo);
        [DllImport("cpsanalysis.dll")]
        internal static extern void System_SetYIEND(int[] endRelativeTo);
        [DllImport("cpsanalysis.dll")]
        internal static extern void System_SetYRBEGINOFFSET(float[] beginOffset);
        [DllImport("cpsanalysis.dll")]
        internal static extern void System_SetYRENDOFFSET(float[] endOffset);
        [DllImport("cpsanalysis.dll")]
        internal static extern void System_SetYIFREQ(int[] frequencies);
        [DllImport("cpsanalysis.dll")]
        internal static extern void System_SetYISCHIGHPASS(ref int filterEDA);
        [DllImport("cpsanalysis.dll")]
        internal static extern void System_SetYISIGTYP(int[] signalTypes);
        [DllImport("cpsanalysis.dll")]
        internal static extern void System_SetYINSCHN(int[] channelScoreOptions);
        [DllImport("cpsanalysis.dll")]
        internal static extern void System_SetYIEDITFLAG(ref int yieditflag);

        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCINQUES(int[] numQuestions);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCIQONTM_charts(int[,] questionOnTimes);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCIQOFFTM_charts(int[,] questionOffTimes);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCIQANSTM_charts(int[,] questionAnswerTimes);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCINDAT_charts(int[,] numData);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCROFFSET(float[,] offsets);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCRGAIN(float[,] gains);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCIDATA_charts(int[,,] data);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCICHN_charts(int[,] activeChannelFlags);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCINTERQTM(int[] questionInterTimes);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCISIGTYP_charts(int[,] channelTypes);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCIFREQ_charts(int[,] cifreq);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCCQLBL(char[,,] ccqlbl);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCCQTYP(char[,] ccqtyp);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Charts_SetCCIGNOR(char[,,] ccignor);

        [DllImport("cpsanalysis.dll")]
        internal static extern void Score_SetLQSELECT(int[,] lqselect);

        /// <summary>
        /// These getters write into the array passed in, so it must be allocated with the exact
        /// sizes beforehand, for example through F90Util.getInts of the matching rank.
        /// </summary>
        [DllImport("cpsanalysis.dll")]
        internal static extern void Score_GetIRAW(int[,,,] iraw);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Score_GetJRAW(int[,,,] jraw);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Score_GetSCORETIME(int[,,,,] scoretime);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Score_GetZSCORE(float[,,] zscore);
        [DllImport("cpsanalysis.dll")]
        internal static extern void Score_GetSCOREERRS(int[,,,] scoreErrors);

        #region stream functions

        /// <summary>
        /// Reads count unsigned 32-bit values; count 3 asks for 12 bytes. It loops because
        /// Stream.Read may return fewer bytes than requested.
        /// </summary>
        public static uint[] readUInts(Stream istream, uint count)
        {
            uint[] data = new uint[count];
            int offset = 0;
            int len = (int)count * 4;
            byte[] bytes = new byte[len];
            int lastRead = 0;
            // Stops when the buffer is full or Read returns 0. On an early end the tail of bytes
            // stays zero, so the matching values come back as 0 with no error.
            while (offset < len && (lastRead = istream.Read(bytes, offset, len - offset)) > 0)
            {
                offset += lastRead;
            }

            int offset1 = 0;
            int offset2 = 0;

            while (offset1 < count)
            {
                // BitConverter decodes in the machine's byte order, taking four bytes per value
                // starting at offset2.
                data[offset1] = BitConverter.ToUInt32(bytes, offset2);
                offset1++;
                offset2 += 4;
            }

            return data;
        }

        /// <summary>
        /// Reads and decodes the same way as readUInts, but signed, so four bytes of 0xFF give -1.
        /// </summary>
        public static int[] readInts(Stream istream, uint count)
        {
            int[] data = new int[count];
            int offset = 0;
            int len = (int)count * 4;
            byte[] bytes = new byte[len];
            int lastRead = 0;
            while (offset < len && (lastRead = istream.Read(bytes, offset, len - offset)) > 0)
            {
                offset += lastRead;
            }

            int offset1 = 0;
            int offset2 = 0;

            while (offset1 < count)
            {
                data[offset1] = BitConverter.ToInt32(bytes, offset2);
                offset1++;
                offset2 += 4;
            }

            return data;
        }

        /// <summary>
        /// Reads one value through the array helper; at end of stream it returns 0 rather than
        /// throwing.
        /// </summary>
        public static uint readUInt(Stream istream)
        {
            return readUInts(istream, 1)[0];
        }

        public static int readInt(Stream istream)
        {
            return readInts(istream, 1)[0];
        }

        /// <summary>
        /// Reads count 32-bit floats. Here the decode loop is driven by the byte length, which
        /// equals count times four.
        /// </summary>
        public static float[] readFloats(Stream istream, uint count)
        {
            float[] data = new float[count];
            int offset = 0;
            int len = (int)count * 4;
            byte[] bytes = new byte[len];
            int lastRead = 0;
            while (offset < len && (lastRead = istream.Read(bytes, offset, len - offset)) > 0)
            {
                offset += lastRead;
            }

            int offset1 = 0;
            int offset2 = 0;

            while (offset1 < bytes.Length)
            {
                float b = System.BitConverter.ToSingle(bytes, offset1);
                data[offset2] = b;
                offset1 += 4;
                offset2++;
            }

            return data;
        }

        public static float readFloat(Stream istream)
        {
            return readFloats(istream, 1)[0];
        }

        /// <summary>
        /// Reads up to size bytes (fewer only if the stream ends) and decodes them with the given
        /// encoding.
        /// </summary>
        public static string readString(Stream istream, uint size, Encoding encoding)
        {
            byte[] bytes = new byte[size];
            uint offset = 0;
            int lastRead = 0;
            while (offset < size && (lastRead = istream.Read(bytes, (int)offset, (int)(size - offset))) > 0)
            {
                offset += (uint)lastRead;
            }

            // If a zero byte occurs before the end, every zero byte in the buffer becomes a space,
            // so strlen then returns size and the whole buffer is decoded. The bytes of A, B, 0, 0
            // thus give "AB" followed by two spaces. With no zero byte the buffer is decoded as
            // read.
            if (strlen(bytes) < size)
            {
                for (int off = 0; off < size; off++)
                {
                    if (bytes[off] == 0) bytes[off] = 32;
                }
            }
            return encoding.GetString(bytes, 0, strlen(bytes));
        }

        /// <summary>
        /// Reads two bytes per flag and looks only at the second byte of each pair. A pair whose
        /// second byte is ASCII 'T' gives true and anything else false; size 3 reads six bytes.
        /// </summary>
        public static bool[] readBools2W(Stream istream, uint size)
        {
            byte[] bytes = new byte[size * 2];
            bool[] data = new bool[size];
            int offset = 0;
            int lastRead = 0;
            while (offset < bytes.Length && (lastRead = istream.Read(bytes, offset, bytes.Length - offset)) > 0)
            {
                offset += lastRead;
            }

            int offset1 = 0;
            int offset2 = 0;
            while (offset1 < bytes.Length)
            {
                data[offset2] = bytes[offset1 + 1] == 'T';
                offset1 += 2;
                offset2++;
            }
            return data;
        }

        /// <summary>
        /// Uses one byte per flag. Only ASCII 'T' gives true, so a lowercase 't' or a byte left at
        /// zero by a short read gives false.
        /// </summary>
        public static bool[] readBools1W(Stream istream, uint size)
        {
            byte[] bytes = new byte[size];
            bool[] data = new bool[size];
            int offset = 0;
            int lastRead = 0;
            while (offset < bytes.Length && (lastRead = istream.Read(bytes, offset, bytes.Length - offset)) > 0)
            {
                offset += lastRead;
            }

            for (int off = 0; off < bytes.Length; off++)
            {
                data[off] = bytes[off] == 'T';
            }
            return data;
        }

        /// <summary>
        /// Reads count 16-bit values, assembling each from two bytes with the low byte first
        /// whatever the machine byte order, and sign-extends them to int; bytes 0xFE, 0xFF give -2.
        /// </summary>
        public static int[] readShortsAsInts(Stream istream, uint count)
        {
            {
                int[] data = new int[count];
                int offset = 0;
                int len = (int)count * 2;
                byte[] bytes = new byte[len];
                int lastRead = 0;
                while (offset < len && (lastRead = istream.Read(bytes, offset, len - offset)) > 0)
                {
                    offset += lastRead;
                }

                for (int valueIndex = 0; valueIndex < count; valueIndex++)
                {
                    short value = 0;
                    for (int shiftCount = 0; shiftCount < 2; shiftCount++)
                    {
                        // The shifted second byte is cast to short, so a high byte of 0xFF
                        // contributes 0xFF00, which is negative, and the OR keeps that sign.
                        value |= (short)(bytes[valueIndex * 2 + shiftCount] << (shiftCount * 8));
                    }
                    data[valueIndex] = value;
                }
                return data;
            }
        }

        /// <summary>
        /// Reads count signed 16-bit values in the machine's byte order and stores them as doubles
        /// with no scaling; a short read leaves the trailing values at 0.
        /// </summary>
        public static double[] readShortsAsDoubles(Stream istream, uint count)
        {
            double[] data = new double[count];
            int offset = 0;
            int len = (int)count * 2;
            byte[] bytes = new byte[len];
            int lastRead = 0;
            while (offset < len && (lastRead = istream.Read(bytes, offset, len - offset)) > 0)
            {
                offset += lastRead;
            }

            int offset1 = 0;
            int offset2 = 0;

            while (offset1 < count)
            {
                data[offset1] = BitConverter.ToInt16(bytes, offset2);
                offset1++;
                offset2 += 2;
            }

            return data;
        }

        /// <summary>
        /// Fills exactly count bytes starting at offset, looping over partial reads, and throws if
        /// the stream ends first.
        /// </summary>
        public static void read(Stream istream, byte[] bytes, int offset, int count)
        {
            int lastRead;
            int c = 0;
            while (c < count)
            {
                lastRead = istream.Read(bytes, offset + c, count - c);
                if (lastRead < 1)
                {
                    throw new Exception("Error reading from stream.");
                }
                else
                {
                    c += lastRead;
                }
            }
        }

        public static void write(Stream ostream, byte[] bytes, int offset, int count)
        {
            // After writing, the same span of the caller's buffer is overwritten with spaces, so
            // bytes from offset to offset+count-1 have changed when this returns.
            ostream.Write(bytes, offset, count);
            // padding
            for (int i = 0; i < count; i++)
            {
                bytes[offset + i] = (byte)' ';
            }
        }

        /// <summary>
        /// Returns the index of the first zero byte, or the full length when there is none; an
        /// empty array gives 0.
        /// </summary>
        public static int strlen(byte[] bytes)
        {
            for (int i = 0; i < bytes.Length; i++)
                if (bytes[i] == 0) return i;
            return bytes.Length;
        }

        #endregion
    }
}
