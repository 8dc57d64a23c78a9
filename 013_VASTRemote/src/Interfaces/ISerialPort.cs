using System;
using System.IO.Ports;

namespace VASTRemote.Interfaces
{

    /// <summary>
    /// interface for the port used for dependency injection
    /// allowing us to hot swap over to the ftd2xx usb layer that has an internal buffer that we can read from by polling
    /// so we don't have a delay from the handling the direct callbacks
    /// </summary>
    public interface ISerialPort : IDisposable, IPollableReadable
    {
        /// <summary>
        /// data received on the wire callback
        /// </summary>
        event SerialDataReceivedEventHandler DataReceived;

        /// <summary>
        /// error received on the wire callback
        /// </summary>
        event SerialErrorReceivedEventHandler ErrorReceived;

        /// <summary>
        /// gets the port name the port is connected to
        /// </summary>
        string PortName { get; }

        /// <summary>
        /// method used to open the port
        /// </summary>
        void Open();

        /// <summary>
        /// method used to close the port
        /// </summary>
        void Close();

        /// <summary>
        /// write to the port
        /// </summary>
        /// <param name="message">message to write</param>
        void Write(string message);

        /// <summary>
        /// write to the port
        /// </summary>
        /// <param name="buffer">message to write</param>
        /// <param name="offset">offset in the message</param>
        /// <param name="count">length of message</param>
        void Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// read a byte
        /// </summary>
        /// <returns>the byte read, or -1 when nothing is read</returns>
        int ReadByte();
    }
}
