using System;

namespace Prinonia.Polygraph
{
    /// <summary>
    /// Represents an exception associated with an attempt to display information on a polygraph instrument, wherein the operator
    /// can retry the operation.
    /// </summary>
    public class RetriablePolygraphInstrumentDisplayException : PolygraphInstrumentDisplayException
    {
        /// <summary>
        /// The retriable variant only differs by setting CanRetry, which the base class leaves
        /// false; both constructors must set it so either path signals a retry.
        /// </summary>
        public RetriablePolygraphInstrumentDisplayException(string message) : base(message)
        {
            CanRetry = true;
        }

        public RetriablePolygraphInstrumentDisplayException(string message, Exception innerException) : base(message, innerException)
        {
            CanRetry = true;
        }
    }
}
