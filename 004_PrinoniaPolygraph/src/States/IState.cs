/*
 * One step of the firmware update sequence: Execute runs it against Target on BurnableDevice,
 * returns a StateExecuteResultEnum, and can raise progress events.
 */
using System;
using System.Threading.Tasks;
using VASTRemote.Communication;

namespace Prinonia.Polygraph.States
{
    public interface IState
    {
        Task<StateExecuteResultEnum> Execute();

        ILogger Logger { get; set; }

        CommandTarget Target { get; set; }

        ICanBurnFirmware BurnableDevice { get; set; }

        event EventHandler<StateProgressEventArgs> StateProgressEvent;
    }
}
