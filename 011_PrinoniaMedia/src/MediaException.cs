/*
 * Exception for media-layer failures, optionally carrying the underlying cause as its inner
 * exception.
 */
using System;

namespace Prinonia.Media
{
    public class MediaException : Exception
    {
        public MediaException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public MediaException(string message)
            : base(message)
        {
        }
    }
}
