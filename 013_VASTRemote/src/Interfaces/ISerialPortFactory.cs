using System.Collections.Generic;

namespace VASTRemote.Interfaces
{
    /// <summary>
    /// serial port factory interface
    /// </summary>
    public interface ISerialPortFactory
    {
        /// <summary>
        /// enumerates the ports avaialble
        /// </summary>
        /// <returns>a list of available ports</returns>
        IEnumerable<string> EnumeratePorts();

        /// <summary>
        /// returns a serial port connector based of the portname passed in
        /// </summary>
        /// <param name="portName">port to get a serial connector for</param>
        /// <returns>serial connector that matches the port name</returns>
        ISerialPort GetSerialPortConnector(string portName);
    }
}
