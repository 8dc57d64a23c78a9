/*
 * Factory for named-pipe connections: it offers the single pipe name that NamedPipeConnector lists
 * and builds a new, unopened connector for any requested name.
 */
using System.Collections.Generic;
using NLog;
using VASTRemote.Interfaces;

namespace VASTRemote.Providers
{
    public class NamedPipeProvider : ISerialPortFactory
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public IEnumerable<string> EnumeratePorts()
        {
            return NamedPipeConnector.EnumerateDevices();
        }

        public ISerialPort GetSerialPortConnector(string portName)
        {
            return new NamedPipeConnector(portName);
        }
    }
}
