/*
 * Carries an error message, and optionally the exception behind it, as event data; both values are
 * fixed at construction.
 */
using System;


namespace Prinonia.Polygraph
{
    public class CPSErrorEventArgs : EventArgs
    {
        public CPSErrorEventArgs(string message)
        {
            Message = message;
        }
        public CPSErrorEventArgs(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }
        public string Message { get; private set; }
        public Exception Exception { get; private set; }
    }
}
