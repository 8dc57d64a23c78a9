/*
 * Adapts the framework SerialPort to the program's serial-port interface at 460800 baud. It
 * forwards the port's data and error events with this connector as sender and passes reads and
 * writes straight through.
 */
using System;
using System.IO.Ports;
using VASTRemote.Interfaces;


namespace VASTRemote.Providers
{
    class SerialPortConnector : ISerialPort, IPollableReadable
    {
        SerialPort serialPort;
        int DEFAULT_BAUD_RATE = 460800;


        public SerialPortConnector(String portName)
        {
            serialPort = new SerialPort(portName, DEFAULT_BAUD_RATE);
            // The input buffer holds 32628 bytes, a Read with no data throws TimeoutException
            // after 500 ms, and DataReceived fires once at least 10 bytes are waiting.
            serialPort.ReadBufferSize = 32628;
            serialPort.ReadTimeout = 500;
            serialPort.ReceivedBytesThreshold = 10;
        }

        public string PortName => serialPort.PortName;

        public void Close()
        {
            serialPort.Close();
        }

        public override string ToString()
        {
            return this.PortName;
        }

        public event SerialDataReceivedEventHandler DataReceived;
        public event SerialErrorReceivedEventHandler ErrorReceived;

        public bool IsOpen => serialPort.IsOpen;

        /// <summary>
        /// Handlers are attached after opening; any earlier attachment is removed first, so events fire once.
        /// </summary>
        public void Open()
        {
            serialPort.Open();
            serialPort.DataReceived -= serialPort_DataReceived;
            serialPort.ErrorReceived -= SerialPort_ErrorReceived;
            serialPort.DataReceived += serialPort_DataReceived;
            serialPort.ErrorReceived += SerialPort_ErrorReceived;
        }

        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            if (ErrorReceived != null)
                ErrorReceived(this, e);
        }

        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (DataReceived != null)
                DataReceived(this, e);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            this.serialPort.Write(buffer, offset, count);
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            return serialPort.Read(buffer, offset, count);
        }

        public void Write(string text)
        {
            this.serialPort.Write(text);
        }

        public void Dispose()
        {
            Dispose(true);
            // The port has already been released, so the finalizer is not run for this object.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose detaches the handlers and disposes the inner port; the
        /// finalizer passes false and leaves the managed port alone.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (disposing)
            {
                serialPort.DataReceived -= serialPort_DataReceived;
                serialPort.ErrorReceived -= SerialPort_ErrorReceived;
                serialPort.Dispose();
            }
        }

        ~SerialPortConnector()
        {
            Dispose(false);
        }

        public int ReadByte()
        {
            return serialPort.ReadByte();
        }

        public int BytesToRead => serialPort.BytesToRead;
    }
}
