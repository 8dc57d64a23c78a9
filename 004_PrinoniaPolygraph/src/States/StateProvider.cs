/*
 * Builds the state objects the state machine steps through, giving each new instance the
 * provider's shared BurnableDevice and Logger along with its target and any firmware or asset list
 * it needs. Every call returns a fresh object, so nothing carries over between transitions; only a
 * StateFailed retry in the state machine reuses an instance.
 */
using Prinonia.Core.Firmware;
using VASTRemote.Communication;

namespace Prinonia.Polygraph.States
{
    public class StateProvider : IStateProvider
    {
        public ICanBurnFirmware BurnableDevice { get; set; }
        public ILogger Logger { get; set; }

        public IState GetConnectToDeviceState(CommandTarget target)
        {
            // Properties are copied at call time, so BurnableDevice and Logger must be set on the
            // provider before the first state is requested; WriteFirmwareState returns StateFailed
            // when it is given a null device.
            return new ConnectToDeviceState
                       {
                           BurnableDevice = BurnableDevice,
                           Target = target,
                           Logger = Logger
                       };
        }

        public IState GetEnterBootModeState(CommandTarget target)
        {
            return new EnterBootModeState
                       {
                           BurnableDevice = BurnableDevice,
                           Target = target,
                           Logger = Logger
                       };
        }

        public IState GetExitBootModeState(CommandTarget target)
        {
            return new ExitBootModeState
            {
                BurnableDevice = BurnableDevice,
                Target = target,
                Logger = Logger
            };
        }

        public IState GetWriteFirmwareState(CommandTarget target, FirmwareFile firmware)
        {
            return new WriteFirmwareState
                       {
                           BurnableDevice = BurnableDevice,
                           Target = target,
                           Logger = Logger,
                           Firmware = firmware
                       };
        }

        public IState GetLoadAssetsState(CommandTarget target, System.Collections.Generic.List<ScreenAssetFile> screenAssets)
        {
            return new LoadAssetsState
                       {
                           BurnableDevice = BurnableDevice,
                           Target = target,
                           Logger = Logger,
                           ScreenAssets = screenAssets
                       };
        }
    }
}
