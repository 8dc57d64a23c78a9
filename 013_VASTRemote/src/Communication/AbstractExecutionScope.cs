using System;
using System.Threading;
using NLog;
using VASTRemote.Commands;
using VASTRemote.Interfaces;

namespace VASTRemote.Communication
{
    /// <summary>
    /// A named receiver of event commands (CommandSpec Behavior.Event) registered with an IRemote.
    /// Received commands are raised as EventCommandReceived on the scope's sync context.
    /// </summary>
    public abstract class AbstractExecutionScope : IExecutionScope
    {
        private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();

        protected AbstractExecutionScope(SynchronizationContext syncContext)
        {
            SyncContext = syncContext;
        }

        public string Name { get; set; }

        public SynchronizationContext SyncContext { get; set; }

        /// <summary>
        /// Ignored: every command of the scope is delivered; ByRequest: only those carrying Guid.
        /// </summary>
        public GuidMatching GuidMatching { get; protected set; } = GuidMatching.Ignored;

        protected int Guid { get; set; }

        public event EventHandler<CommandEventArgs> EventCommandReceived;

        public virtual void HandleEventCommand(Command command, IRemote source)
        {
            if (GuidMatching == GuidMatching.ByRequest && command.Guid != Guid)
            {
                logger.Debug("Scope {0} ignored {1}: guid {2:X6} is not {3:X6}", Name, command.GetType().Name, command.Guid, Guid);
                return;
            }
            var handler = EventCommandReceived;
            if (handler == null)
            {
                return;
            }
            var args = new CommandEventArgs(command, source);
            if (SyncContext != null)
            {
                SyncContext.Post(_ => handler(this, args), null);
            }
            else
            {
                handler(this, args);
            }
        }

        public virtual void HandleScopeAttached(IRemote source)
        {
            logger.Info("Scope {0} attached", Name);
        }

        public virtual void HandleScopeDetached(IRemote source)
        {
            logger.Info("Scope {0} detached", Name);
        }
    }

    /// <summary>
    /// Receives only the events that answer one request (e.g. firmware save progress).
    /// </summary>
    public class SingleGuidExecutionScope : AbstractExecutionScope
    {
        public SingleGuidExecutionScope(SynchronizationContext syncContext) : base(syncContext) { }

        public void SetGuid(int guid)
        {
            Guid = guid;
            GuidMatching = GuidMatching.ByRequest;
        }
    }

    /// <summary>
    /// Receives the data frames of a recording session started by SetOperatingModeCommand.
    /// </summary>
    public class DataRecordingExecutionScope : AbstractExecutionScope
    {
        public DataRecordingExecutionScope(SynchronizationContext syncContext) : base(syncContext) { }

        /// <summary>
        /// Remembers the request that started the session; frames of any guid are delivered
        /// while the scope is registered.
        /// </summary>
        public void StartRecordingSession(int guid)
        {
            Guid = guid;
        }
    }
}
