using System;
using System.Linq;
using System.Text;

namespace Prinonia.Core
{
	/// <summary>
	/// An automatically resizing buffer that supports XOR operations and conversion to arrays and strings.
	/// </summary>
	public class XorBuffer
	{
		public XorBuffer()
		{
		}

		public XorBuffer(byte[] initialBuffer)
		{
			if (initialBuffer != null)
			{
				// A null initial buffer leaves the buffer unallocated with length zero.
				this.EnsureSize(initialBuffer.Length);
				Array.Copy(initialBuffer, _buffer, initialBuffer.Length);
				_length = initialBuffer.Length;
			}
		}

		private void EnsureSize(int length)
		{
			var size = _buffer != null ? _buffer.Length : 0;
			// Capacity starts at 128 and doubles, so a request for 300 bytes grows 128 to 256 to
			// 512.
			var newLength = Math.Max(size, 128);
			while (newLength < length)
			{
				newLength *= 2; //circumvent worst case by doubling each time.
			}
			// Capacity never shrinks; new bytes are zero, so XOR onto them copies the other
			// buffer's bytes.
			if (newLength > size)
			{
				var newBuffer = new byte[newLength];
				if (_buffer != null)
					Array.Copy(_buffer, newBuffer, _buffer.Length);
				_buffer = newBuffer;
			}
		}

		/// <summary>
		/// XOR the specified buffer with this one. 
		/// </summary>
		/// <param name="otherBuffer">The buffer. If the buffer is longer than the current buffer,
		/// the current buffer will be resized to match (filling buffer with XOR 0x00 for missing segments)</param>
		public void Xor(byte[] otherBuffer)
		{
			if (otherBuffer == null || otherBuffer.Length == 0)
				return;
			this.EnsureSize(otherBuffer.Length);

			for (int i = 0; i < otherBuffer.Length; i++)
			{
				// Bytes past the other buffer's length stay unchanged, as if XORed with zero.
				_buffer[i] ^= otherBuffer[i];
			}

			_length = Math.Max(_length, otherBuffer.Length);
		}

		/// <summary>
		/// XOR the specified buffer with this one. 
		/// </summary>
		/// <param name="otherBuffer">The buffer. If the buffer is longer than the current buffer,
		/// the current buffer will be resized to match (filling buffer with XOR 0x00 for missing segments)</param>
		public void Xor(XorBuffer otherBuffer)
		{
			if (otherBuffer == null || otherBuffer.Length == 0)
				return;
			this.EnsureSize(otherBuffer.Length);

			for (int i = 0; i < otherBuffer.Length; i++)
			{
				// Reads only up to the other buffer's Length, not its larger capacity.
				_buffer[i] ^= otherBuffer._buffer[i];
			}

			_length = Math.Max(_length, otherBuffer.Length);
		}

		public int Length => _length;

		public byte[] ToArray()
		{
			if (_buffer == null || _length == 0)
				return new byte[] { };

			var buffer = new byte[_length];
			Array.Copy(_buffer, buffer, _length);
			return buffer;
		}


		public override string ToString()
		{
			if (_buffer == null || _length == 0)
				return string.Empty;
			// Decoded as UTF-8, so bytes that are not valid UTF-8 become replacement characters
			// and cannot be recovered from the string.
			return Encoding.UTF8.GetString(_buffer, 0, _length);
		}

		public string GetBase64()
		{
			if (_buffer == null || _length == 0)
				return string.Empty;
			return Convert.ToBase64String(_buffer, 0, _length);
		}

		private byte[] _buffer;
		private int _length;
	}
}
