/*
 * Event argument types for the remote layer. All except ModeChangedEventArgs take their values in
 * the constructor and expose them read-only; ModeChangedEventArgs carries no data.
 */
using System;
using VASTRemote.Commands;
using VASTRemote.Interfaces;

namespace VASTRemote.Communication
{
    public class ModeChangedEventArgs : EventArgs
    {
    }

    public class RemoteDetectedEventArgs : EventArgs
    {
        public RemoteDetectedEventArgs(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; private set; }
    }

    public class RemoteUIEventArgs : EventArgs
    {
        public RemoteUIEventArgs(int eventId, DateTimeOffset timeReceived)
        {
            EventID = eventId;
            TimeReceived = timeReceived;
        }

        public int EventID { get; private set; }
        public DateTimeOffset TimeReceived { get; private set; }
    }

    /// <summary>
    /// Pairs a received command with the IRemote it came from. AbstractExecutionScope creates one
    /// for each delivered event command, either posting it to its sync context or raising it
    /// directly.
    /// </summary>
    public class CommandEventArgs : EventArgs
    {
        public CommandEventArgs(Command command, IRemote source)
        {
            Command = command;
            Source = source;
        }

        public Command Command { get; private set; }
        public IRemote Source { get; private set; }
    }
}
