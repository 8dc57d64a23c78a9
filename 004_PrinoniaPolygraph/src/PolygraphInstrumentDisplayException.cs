using System;

namespace Prinonia.Polygraph
{
    /// <summary>
    /// Represents an exception which occurs while attempting to display something on a polygraph instrument.
    /// </summary>
    public class PolygraphInstrumentDisplayException : Exception
    {
        /// <summary>
        /// CanRetry stays false for this base type; only derived types set it.
        /// </summary>
        public PolygraphInstrumentDisplayException(string message) : base(message)
        {
        }

        public PolygraphInstrumentDisplayException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Gets a value indicating whether or not the operator should retry the last operation.
        /// </summary>
        public bool CanRetry { get; protected set; }
    }
}
