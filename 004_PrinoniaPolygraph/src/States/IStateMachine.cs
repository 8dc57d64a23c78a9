/*
 * Holds the current state index, the logger, the state provider, and the main and display firmware
 * files for an update run.
 */
using Prinonia.Core.Firmware;

namespace Prinonia.Polygraph.States
{
    public interface IStateMachine
    {
        int StateIndex { get; set; }

        ILogger Logger { get; set; }

        IStateProvider StateProvider { get; set; }

        FirmwareFile MainFirmware { get; set; }

        FirmwareFile DisplayFirmware { get; set; }
    }
}
