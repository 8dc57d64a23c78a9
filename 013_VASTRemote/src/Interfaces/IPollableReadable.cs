using System.Linq;

namespace VASTRemote.Interfaces
{
    /// <summary>
    /// interface for polling for read data
    /// </summary>
    public interface IPollableReadable
    {
        /// <summary>
        /// Gets a value determining whether port is open for polling
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// read in from the wire
        /// </summary>
        /// <param name="buffer">read data</param>
        /// <param name="offset">the offset of the read data</param>
        /// <param name="count">the amount of data loaded</param>
        /// <returns>the number of bytes read</returns>
        int Read(byte[] buffer, int offset, int count);

        /// <summary>
        /// Amount of data to be read in from the wire
        /// </summary>
        int BytesToRead { get; }
    }
}
