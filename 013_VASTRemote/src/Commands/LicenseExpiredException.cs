using System;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Exception for an expired license
    /// </summary>
    public class LicenseExpiredException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="message">Exception message</param>
        public LicenseExpiredException(string message) 
            : base(message)
        {
        }
    }
}
