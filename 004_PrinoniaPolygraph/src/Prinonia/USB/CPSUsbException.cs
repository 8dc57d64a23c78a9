using System;

namespace Prinonia.USB
{
    /// <summary>
    /// Represents errors that occur when attempting to communicate with CPS Usb Instruments
    /// </summary>
    public class CPSUsbException : Exception
    {
        /// <summary>
        /// Create a new instance of the CPSUsbException class
        /// </summary>
        public CPSUsbException(string message) : base(message) { }
        /// <summary>
        /// Create a new instance of the CPSUsbException class
        /// </summary>
        public CPSUsbException(string message, Exception innerException):base(message,innerException) { }
    }
}
