// Stand-in for FTDI's FTD2XX_NET wrapper (the D2XX driver of FTDI USB-serial chips).
// Only the members VASTRemote's FtdiConnector calls. This machine has no FTDI chip and no D2XX
// driver, so the device list is empty and every call on a device reports it is not there.
namespace FTD2XX_NET
{
    /// <summary>
    /// Imitates the FTD2XX_NET device calls with no device present: the count is zero, so opening
    /// fails and every other device call reports the device not opened.
    /// </summary>
    public class FTDI
    {
        public enum FT_STATUS { FT_OK = 0, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR }

        public enum FT_DATA_BITS : byte { FT_BITS_7 = 7, FT_BITS_8 = 8 }
        public enum FT_STOP_BITS : byte { FT_STOP_BITS_1 = 0, FT_STOP_BITS_2 = 2 }
        public enum FT_PARITY : byte { FT_PARITY_NONE = 0, FT_PARITY_ODD, FT_PARITY_EVEN }
        public enum FT_FLOW_CONTROL : ushort { FT_FLOW_NONE = 0, FT_FLOW_RTS_CTS = 0x100 }

        public class FT_DEVICE_INFO_NODE
        {
            public uint Flags;
            public uint Type;
            public uint ID;
            public uint LocId;
            public string SerialNumber;
            public string Description;
        }

        private bool _open;

        private FT_STATUS Opened() => _open ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_OPENED;

        /// <summary>
        /// Always reports zero devices, where the real wrapper counts the connected FTDI devices.
        /// </summary>
        public FT_STATUS GetNumberOfDevices(ref uint devcount) { devcount = 0; return FT_STATUS.FT_OK; }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist) => FT_STATUS.FT_OK;

        public FT_STATUS OpenByIndex(uint index)
        {
            uint count = 0;
            GetNumberOfDevices(ref count);
            _open = index < count;
            return _open ? FT_STATUS.FT_OK : FT_STATUS.FT_DEVICE_NOT_FOUND;
        }

        public FT_STATUS Close() { var s = Opened(); _open = false; return s; }
        public FT_STATUS SetBaudRate(uint baudRate) => Opened();
        public FT_STATUS SetDataCharacteristics(FT_DATA_BITS dataBits, FT_STOP_BITS stopBits, FT_PARITY parity) => Opened();
        public FT_STATUS SetFlowControl(FT_FLOW_CONTROL flowControl, byte xon, byte xoff) => Opened();
        public FT_STATUS SetTimeouts(uint readTimeout, uint writeTimeout) => Opened();
        public FT_STATUS SetLatency(byte latency) => Opened();
        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue) { rxQueue = 0; return Opened(); }
        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead) { numBytesRead = 0; return Opened(); }
        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten) { numBytesWritten = 0; return Opened(); }
    }
}
