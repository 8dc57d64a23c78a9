using System;
using System.Linq;

namespace VASTRemote.Interfaces
{
	/// <summary>
	/// A circular buffer that supports reading and writing on two different threads without one thread blocking
	/// the other.
	/// </summary>
	public interface ISharedCircularBuffer
	{
		/// <summary>
		/// The size of this buffer, in units of byte.
		/// </summary>
		int Size { get; }

		/// <summary>
		/// Gets the amount of free space in the buffer for getting data
		/// </summary>
		int GetFreeSpace();

		/// <summary>
		/// Gets the next write pointer.
		/// </summary>
		int GetWritePointer();

		/// <summary>
		/// Gets the next read pointer.
		/// </summary>
		int GetReadPointer();

		/// <summary>
		/// How many bytes are ready to be consumed by ConsumeOnce.
		/// </summary>
		int GetNumberOfBytesReadyToConsume();

		/// <summary>
		/// True if the buffer pointers are wrapped.
		/// </summary>
		bool IsWrapped();

		/// <summary>
		/// Consumes some of the data that is ready to be consumed.
		/// </summary>
		/// <param name="consumer">
		/// Method that will be called once for each of up to two contiguous blocks of data written to the buffer.
		/// </param>
		void ConsumeOnce(Action<byte[], int, ISharedCircularBuffer> consumer, System.Threading.CancellationToken cancellationToken,
			TimeSpan maxWaitTime);

		/// <summary>
		/// Produces some data to be consumed.
		/// </summary>
		/// <param name="readable">
		/// Method that will get a value from some data source.
		/// </param>
		/// <returns>
		/// The number of bytes that were added to the read buffer by this call.
		/// </returns>
		int ProduceOnce(IPollableReadable readable);

		/// <summary>
		/// Produces some data to be consumed.
		/// </summary>
		/// <param name="srcBuffer">
		/// The source buffer that may or may not be copied into this read buffer.
		/// </param>
		/// <returns>
		/// The number of bytes that were added to the read buffer by this call.
		/// </returns>
		int ProduceOnce(byte[] srcBuffer, int srcOffset, int srcCount);

		/// <summary>
		/// Dumps a string representation of the interal state of the read buffer.
		/// </summary>
		string Dump(int charsToDump);
	}
}
