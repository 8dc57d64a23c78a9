/*
 * Factory for FTDI connections: port names come from FtdiConnector's device enumeration, and each
 * request builds a new, unopened FtdiConnector for the given name.
 */
using System.Collections.Generic;
using NLog;
using VASTRemote.Interfaces;

namespace VASTRemote.Providers
{
    public class FtdiProvider : ISerialPortFactory
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<string> EnumeratePorts()
        {
            return FtdiConnector.EnumerateDevices();
        }

        public ISerialPort GetSerialPortConnector(string portName)
        {
            return new FtdiConnector(portName);
        }
    }
}
