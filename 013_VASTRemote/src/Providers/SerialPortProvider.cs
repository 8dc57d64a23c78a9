/*
 * Factory for framework serial ports: it lists the system's port names lazily as enumeration
 * proceeds and wraps each requested name in a new SerialPortConnector.
 */
using System.Collections.Generic;
using System.IO.Ports;
using NLog;
using VASTRemote.Interfaces;

namespace VASTRemote.Providers
{
    public class SerialPortProvider : ISerialPortFactory
    {
        public IEnumerable<string> EnumeratePorts()
        {
            foreach (string port in SerialPort.GetPortNames()) yield return port;
        }

        public ISerialPort GetSerialPortConnector(string portName)
        {
            return new SerialPortConnector(portName);
        }
    }
}
