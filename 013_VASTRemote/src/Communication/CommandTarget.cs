namespace VASTRemote.Communication
{
    /// <summary>
    /// the instrumentation piece a command is sent to
    /// </summary>
    public enum CommandTarget
    {
        /// <summary>
        /// Selects the frame delimiters in Command.Serialize.
        /// </summary>
        Remote = 0,
        Display = 1
    }
}
