using System;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Exception thrown when a command is aborted before or during execution.
    /// </summary>
    public class CommandAbortedException : Exception
    {
        /// <summary>
        /// Initializes an exception with the specified message.
        /// </summary>
        /// <param name="message">The message that describes why the command was aborted.</param>
        public CommandAbortedException(string message) : base(message) { }
        /// <summary>
        /// Parameterless form leaves the message at the base Exception default.
        /// </summary>
        public CommandAbortedException() : base() { }
    }
}
