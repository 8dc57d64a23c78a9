/*
 * Exception thrown when a firmware image fails its type, size, layout or MD5 checks.
 */
using System;

namespace Prinonia.Core.Firmware
{
    public class FirmwareValidationException : Exception
    {
        public FirmwareValidationException(string message)
            : base(message)
        {
            
        }

        public FirmwareValidationException(string message, Exception innerException)
            : base(message, innerException)
        {
            
        }
    }
}
