using System;
using System.Threading;
using VASTRemote.Commands;
using VASTRemote.Communication;

namespace VASTRemote.Interfaces
{

    /// <summary>
    /// interface used to execute commands within a scope
    /// </summary>
    public interface IExecutionScope
    {
        /// <summary>
        /// Gets or sets the name of the execution scope
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets or sets the sync context to invoke actions on.
        /// </summary>
        /// <remarks>Used to invoke events/commands on scope on a single thread, so called code doesn't need to be thread safe</remarks>
        SynchronizationContext SyncContext { get; set; }

        /// <summary>
        /// event raised when a command is received that is within the context of the execution scope
        /// </summary>
        event EventHandler<CommandEventArgs> EventCommandReceived;

        /// <summary>
        /// command received, raises event if command shouldn't go to main scope
        /// </summary>
        /// <param name="command">The command that is in this scope.</param>
        /// <param name="source">Remote source of command</param>
        void HandleEventCommand(Command command, IRemote source);

        /// <summary>
        /// called when the execution scope has detached
        /// </summary>
        /// <param name="source">The remote for which scope detached.</param>
        void HandleScopeDetached(IRemote source);

        /// <summary>
        /// called when the execution scope has been reattached
        /// </summary>
        /// <param name="source">The remote that reattached.</param>
        void HandleScopeAttached(IRemote source);
    }
}
