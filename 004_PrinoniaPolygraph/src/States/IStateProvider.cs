/*
 * Factory for the update steps: connecting, entering and leaving boot mode, writing a
 * FirmwareFile, and loading screen assets, each bound to a CommandTarget. It carries the
 * BurnableDevice and Logger that IState also exposes.
 */
using Prinonia.Core.Firmware;
using System.Collections.Generic;
using VASTRemote.Communication;

namespace Prinonia.Polygraph.States
{
    public interface IStateProvider
    {
        ICanBurnFirmware BurnableDevice { get; set; }

        ILogger Logger { get; set; }

        IState GetConnectToDeviceState(CommandTarget target);

        IState GetEnterBootModeState(CommandTarget target);

        IState GetExitBootModeState(CommandTarget target);

        IState GetWriteFirmwareState(CommandTarget target, FirmwareFile firmware);

        IState GetLoadAssetsState(CommandTarget target, List<ScreenAssetFile> screenAssets);
    }
}
