using System;

namespace VASTRemote.Commands
{
    /// <summary>
    /// Exception thrown when a command completes with a failure result code.
    /// </summary>
    public class CommandFailedException : Exception
    {
        /// <summary>
        /// Initializes an exception with the specified message, command, and response code.
        /// </summary>
        /// <param name="message">The message that describes the command failure.</param>
        /// <param name="command">The command associated with the failure.</param>
        /// <param name="failCode">The response code returned by the command.</param>
        public CommandFailedException(string message, Command command, int failCode) : base(message)
        {
            // FailCode holds the raw response code, so callers can tell failure kinds apart
            // without parsing the message.
            this.Command = command;
            this.FailCode = failCode;
        }
        /// <summary>
        /// Parameterless form leaves Command null and FailCode at 0.
        /// </summary>
        public CommandFailedException() : base() { }

        /// <summary>
        /// Gets the remote response code associated with the failed command.
        /// </summary>
        public int FailCode { get; private set; }
        /// <summary>
        /// Gets the command associated with the failure.
        /// </summary>
        public Command Command { get; private set; }
    }
}
