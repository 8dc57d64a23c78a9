#region System and Other References

using System;

#endregion

namespace Prinonia.Core.Encoders
{
	/// <summary>
	/// Hex encodes a byte array
	/// </summary>
	public class HexEncoder
	{
		/// <summary>
		/// hex literal chars
		/// </summary>
		private static readonly char[] HEX = new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

		/// <summary>
		/// hex to binary conversion table
		/// </summary>
		private static readonly byte[] BIN = new byte[256];

		/// <summary>
		/// construct the conversion table on construction
		/// </summary>
		static HexEncoder()
		{
			for (int i = 0; i < 256; i++)
			{
				if ((i >= 65) && (i <= 70)) BIN[i] = (byte)(10 + (i - 65));
				if ((i >= 97) && (i <= 102)) BIN[i] = (byte)(10 + (i - 97));
				if ((i >= 48) && (i <= 57)) BIN[i] = (byte)(i - 48);
			}
		}

		/// <summary>
		/// decode the specified hex string into a byte array
		/// </summary>
		/// <param name="data">the hex data</param>
		/// <returns>decoded binary</returns>
		public static byte[] GetBytes(string data)
		{
			if (null == data) return null;
			// Each byte needs exactly two characters. Invalid characters are not rejected and
			// decode as 0. A character above 255 throws IndexOutOfRangeException.
			if ((data.Length % 2) != 0) throw new ArgumentException("Invalid input. Data length must be even.", data);
			byte[] ret = new byte[data.Length / 2];
			// High nibble first. For example, "3F" gives (3 << 4) + 15 = 63.
			for (int i = 0; i < ret.Length; i++) ret[i] = (byte)((BIN[data[i * 2]] << 4) + BIN[data[(i * 2) + 1]]);
			return ret;
		}

		/// <summary>
		/// encode the byte array to a hex string
		/// </summary>
		/// <param name="bytes">the binary data</param>
		/// <returns>hex encoded string</returns>
		public static string GetString(byte[] bytes)
		{
			if (null == bytes) return null;
			return GetString(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// encode the specified byte sub-array to a hex string
		/// </summary>
		/// <param name="bytes">byte source array</param>
		/// <param name="offset">offset</param>
		/// <param name="count">count</param>
		/// <returns>encoded hex string</returns>
		public static string GetString(byte[] bytes, int offset, int count)
		{
			if (null == bytes) return null;
			// The output is clamped to the bytes actually available after offset. A negative
			// offset or count is not checked.
			char[] ret = new char[Math.Min(count, bytes.Length - offset) * 2];
			for (int i = offset; (i < bytes.Length) && (i < (count + offset)); i++)
			{
				// Uppercase output, high nibble first. For example, 0xA5 gives "A5".
				ret[((i - offset) * 2) + 0] = HEX[(bytes[i] >> 4) & 0x0F];
				ret[((i - offset) * 2) + 1] = HEX[bytes[i] & 0x0F];
			}
			return new string(ret);
		}
	}
}
