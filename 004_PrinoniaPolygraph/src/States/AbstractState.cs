/*
 * Base for the firmware-update states: each subclass implements Execute, uses the Logger, Target
 * and BurnableDevice properties assigned from outside, and reports progress through
 * StateProgressEvent.
 */
using System;
using System.Threading.Tasks;
using VASTRemote.Communication;
using ILogger = Prinonia.Polygraph.ILogger;

namespace Prinonia.Polygraph.States
{
    public abstract class AbstractState : IState
    {
        public abstract Task<StateExecuteResultEnum> Execute();
        public event EventHandler<StateProgressEventArgs> StateProgressEvent;

        /// <summary>
        /// Raises StateProgressEvent with this state as sender; nothing happens when no handler is
        /// attached.
        /// </summary>
        protected void OnStateProgress(double progressValue)
        {
            StateProgressEvent?.Invoke(this, new StateProgressEventArgs(progressValue));
        }

        protected void OnStateProgress(double progressValue, string progressInfo)
        {
            StateProgressEvent?.Invoke(this, new StateProgressEventArgs(progressValue, progressInfo));
        }
        public ILogger Logger { get; set; }

        public CommandTarget Target { get; set; }

        public ICanBurnFirmware BurnableDevice { get; set; }

    }
}
