/*
 * Presents an FTDI USB device through the serial-port interface, using the FTD2XX driver wrapper.
 * EnumerateDevices lists connected devices under names of the form Device.index.serial. Open
 * parses that index back out to open the device and configure 460800 baud, 8 data bits, one stop
 * bit, no parity and no flow control. Reads and writes go straight to the driver and raise
 * IOException when it reports a failed status.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Text.RegularExpressions;
using FTD2XX_NET;
using NLog;
using VASTRemote.Interfaces;

namespace VASTRemote.Providers
{
    public class FtdiConnector : ISerialPort, IPollableReadable
    {
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();

        public FtdiConnector(string portName)
        {
            _ftdiDevice = new FTDI();
            PortName = portName;
        }

        public string PortName { get; private set; }

        #region ISerialPort

        public bool IsOpen { get; private set; }
        /// <summary>
        /// Asks the driver for the receive-queue size on every call; returns 0 when closed and
        /// throws IOException if the query fails.
        /// </summary>
        public int BytesToRead
        {
            get
            {
                if (IsOpen && _ftdiDevice != null)
                {
                    uint BytesAvailable = 0;
                    if (_ftdiDevice.GetRxBytesAvailable(ref BytesAvailable) != FTDI.FT_STATUS.FT_OK)
                    {
                        throw new IOException("Error getting number of bytes available");
                    }
                    return (int)BytesAvailable;
                }
                return 0;
            }
        }

        public event SerialDataReceivedEventHandler DataReceived;
        public event SerialErrorReceivedEventHandler ErrorReceived;

        /// <summary>
        /// IsOpen is cleared after closing.
        /// </summary>
        public void Close()
        {
            if (IsOpen)
            {
                try
                {
                    // A NullReferenceException is taken to mean the handle was already closed and
                    // is logged at debug level, while any other exception is logged as a warning;
                    // in both cases IsOpen is still cleared.
                    _ftdiDevice?.Close();
                }
                catch (NullReferenceException)
                {
                    logger.Debug("Unable to close the underlying FTDI device handle because it was already closed");
                }
                catch (Exception ex)
                {
                    logger.Warn(ex, "An error occurred while attempting to close the underlying FTDI device handle");
                }
                IsOpen = false;
            }
        }

        /// <summary>
        /// The device object is dropped after closing, so this instance cannot be opened again.
        /// </summary>
        public void Dispose()
        {
            Close();
            _ftdiDevice = null;
        }

        public void Open()
        {
            uint devIdx = 0;
            // A name such as 'Device.2.CE1234' yields device index 2, and a name the pattern does
            // not match opens index 0.
            Match m = PortNameRegex.Match(PortName);
            if (m.Success && m.Groups[1].Success)
            {
                devIdx = uint.Parse(m.Groups[1].Value);
            }

            FTDI.FT_STATUS ftStatus = _ftdiDevice.OpenByIndex(devIdx);

            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                logger.Error($"Failed to open device (error {ftStatus})");
            }
            ftStatus = _ftdiDevice.SetBaudRate(460800);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                logger.Error($"Failed to set Baud rate (error {ftStatus})");
            }
            // From here on, a failed step logs and returns before IsOpen is set, so the connector
            // stays reported as closed.
            ftStatus = _ftdiDevice.SetDataCharacteristics(FTDI.FT_DATA_BITS.FT_BITS_8, FTDI.FT_STOP_BITS.FT_STOP_BITS_1, FTDI.FT_PARITY.FT_PARITY_NONE);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                logger.Error($"Failed to set data characteristics (error {ftStatus})");
                return;
            }
            ftStatus = _ftdiDevice.SetFlowControl(FTDI.FT_FLOW_CONTROL.FT_FLOW_NONE, 0, 0);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                logger.Error($"Failed to set flow control (error {ftStatus})");
                return;
            }
            // SetTimeouts takes the read timeout first, so a Read waits up to 1000 ms for data.
            ftStatus = _ftdiDevice.SetTimeouts(1000, 0);
            if (ftStatus != FTDI.FT_STATUS.FT_OK)
            {
                logger.Error($"Failed to set timeouts (error {ftStatus})");
                return;
            }

            // Sets the driver's latency timer to 16 ms.
            _ftdiDevice.SetLatency(16);
            IsOpen = true;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            uint BytesRead = 0;
            uint numBytesToRead = (uint)count;

            // The rented array may be longer than count, but only count bytes are requested and
            // only BytesRead bytes are copied into the caller's buffer at offset; finally returns
            // the array to the pool even when the read throws.
            byte[] buff = ArrayPool<byte>.Shared.Rent(count);
            try
            {
                FTDI.FT_STATUS ftStatus = _ftdiDevice.Read(buff, numBytesToRead, ref BytesRead);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    throw new IOException("Error reading from the FTDI device: " + ftStatus);
                }

                Array.Copy(buff, 0, buffer, offset, BytesRead);
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buff);
            }
            return (int) BytesRead;
        }

        public int ReadByte()
        {
            throw new NotSupportedException();
        }

        public void Write(string message)
        {
            var buff = Encoding.UTF8.GetBytes(message);
            Write(buff, 0, buff.Length);
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            uint numBytesWritten = 0;

            // The driver writes from the start of the array, so whenever offset is non-zero the
            // pending bytes are first copied into a new array. For example, if 10 bytes are
            // written and the device accepts 6, count becomes 4 and offset 6, and the next pass
            // copies bytes 6 to 9 into a 4-byte array.
            var buff = buffer;
            do
            {
                if (offset > 0)
                {
                    buff = new byte[count];
                    Array.Copy(buffer, offset, buff, 0, count);
                }
                FTDI.FT_STATUS ftStatus = _ftdiDevice.Write(buff, count, ref numBytesWritten);
                if (ftStatus != FTDI.FT_STATUS.FT_OK)
                {
                    throw new IOException("Error writing to the FTDI device: " + ftStatus);
                }
                count -= (int) numBytesWritten;
                offset += (int)numBytesWritten;
            } while (count > 0);
        }

        #endregion

        /// <summary>
        /// Uses a separate driver object just for the query and returns an empty list if the device
        /// count cannot be read.
        /// </summary>
        public static List<string> EnumerateDevices()
        {
            FTDI ftDev = new FTDI();
            uint numDevs = 0;
            FTDI.FT_STATUS ftStatus = ftDev.GetNumberOfDevices(ref numDevs);
            if (ftStatus == FTDI.FT_STATUS.FT_OK)
            {
                logger.Debug("Number of FTDI devices: {0}", numDevs);
            }
            else
            {
                logger.Error("Failed to get number of devices (error " + ftStatus + ")");
                return new List<string>();
            }
            FTDI.FT_DEVICE_INFO_NODE[] ftdiDeviceList = new FTDI.FT_DEVICE_INFO_NODE[numDevs];
            List<string> retList = new List<string>();
            // Populate our device list
            ftStatus = ftDev.GetDeviceList(ftdiDeviceList);
            if (ftStatus == FTDI.FT_STATUS.FT_OK)
            {
                for (uint i = 0; i < numDevs; i++)
                {
                    if (ftdiDeviceList[i] == null) continue;
                    // Only devices whose serial number starts with "CE" are listed, and null
                    // entries are skipped.
                    if (!ftdiDeviceList[i].SerialNumber.StartsWith("CE")) continue;
                    logger.Debug("Device[{0}]: Type={1}, Id={2}, Loc={3}, Serial={4}, Desc={5}, Flags={6}", i,
                        ftdiDeviceList[i].Type, ftdiDeviceList[i].ID, ftdiDeviceList[i].LocId, ftdiDeviceList[i].SerialNumber,
                        ftdiDeviceList[i].Description, ftdiDeviceList[i].Flags);
                    // The list position i goes into the name, and Open later passes it to
                    // OpenByIndex.
                    retList.Add($"Device.{i}.{ftdiDeviceList[i].SerialNumber}");
                }
            }
            return retList;
        }

        private uint _numDevices = 0;


        private FTDI _ftdiDevice = null;


        /// <summary>
        /// Group 1 captures the decimal index between 'Device.' and the next dot; the rest of the
        /// name is ignored.
        /// </summary>
        private static Regex PortNameRegex = new Regex(@"Device\.(\d+)\..*", RegexOptions.Compiled);
    }
}
