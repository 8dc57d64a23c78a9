namespace VASTRemote.Commands
{
    /// <summary>
    /// Exception thrown when a command is aborted before execution because the command is not available.
    /// </summary>
    public class CommandUnavailableException : CommandAbortedException
    {
        /// <summary>
        /// Initializes an exception with the specified message.
        /// </summary>
        /// <param name="message">The message that describes why the command was unavailable.</param>
        public CommandUnavailableException(string message) : base(message) { }
        /// <summary>
        /// Parameterless form leaves the message at the base default; callers catching
        /// CommandAbortedException also catch this type.
        /// </summary>
        public CommandUnavailableException() : base() {}
    }
}
