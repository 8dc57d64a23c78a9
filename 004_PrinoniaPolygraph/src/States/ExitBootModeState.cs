/*
 * Takes the device out of bootloader mode and confirms that it left. GetBootMode turns the device
 * state into an operating-mode number, and Execute polls that number after sending the exit
 * command.
 */
using System;
using System.Threading.Tasks;
using VASTRemote.Communication;
using Prinonia.Polygraph.Elite;

namespace Prinonia.Polygraph.States
{
    public class ExitBootModeState : AbstractState
    {
        /// <summary>
        /// For non-Remote targets, a display in Bootloader mode maps to Boot. Every other response,
        /// and any exception or failed cast, maps to -1, which Execute treats as not in boot mode.
        /// </summary>
        public async Task<int> GetBootMode()
        {
            if (Target == CommandTarget.Remote)
            {
                return BurnableDevice.OperatingMode.Mode;
            }
            else
            {
                try
                {
                    var cmdResponse = await Elite.GetDisplayStatusCommand.Execute(((CPSEliteInstrument)BurnableDevice).GetRemote());
                    bool isBootloader = (cmdResponse is Elite.DisplayStatusEventArgs response && PolygraphInstrumentDisplayMode.Bootloader.Equals(response.Mode));
                    if (isBootloader)
                    {
                        return (int)PolygraphDeviceOperatingMode.Boot;
                    }
                    else
                    {
                        return -1;
                    }

                }
                catch
                {
                    return -1;
                }
            }
        }
        public override async Task<StateExecuteResultEnum> Execute()
        {
            // Logger is used before any null check, so it must be set.
            Logger.Log(LogLevel.Info, "ExitBootModeState", "Begin Exiting Boot Mode....");
            bool isSuccess = false;
            if (BurnableDevice != null)
            {
                int bootMode = await GetBootMode();
                // The exit command is sent only when the device reports Boot or BootFail.
                if (bootMode == (int)PolygraphDeviceOperatingMode.Boot || bootMode == (int)PolygraphDeviceOperatingMode.BootFail)
                {
                    Logger.Log(LogLevel.Info, "ExitBootModeState", "Exiting Boot Mode....");
                    // Unlike the enter state, an exception from this call is not caught and
                    // propagates out of Execute.
                    await BurnableDevice.ExitBootLoaderMode(Target);
                    int numSeconds = 0;

                    // One immediate check plus up to 5 rechecks one second apart.
                    bootMode = await GetBootMode();
                    while ((bootMode == (int)PolygraphDeviceOperatingMode.Boot || bootMode == (int)PolygraphDeviceOperatingMode.BootFail) && numSeconds < 5)
                    {
                        Logger.Log(LogLevel.Info, "ExitBootModeState", "....");
                        await Task.Delay(TimeSpan.FromSeconds(1));
                        bootMode = await GetBootMode();
                        numSeconds += 1;
                    }
                }
                else
                {
                    if (bootMode == (int)PolygraphDeviceOperatingMode.BootFail)
                    {
                        Logger.Log(LogLevel.Info, "ExitBootModeState", "Firmware Update Failed. Cannot Exit Bootloader ....");
                    }
                }

                // Success means the last mode read is neither Boot nor BootFail, so -1 counts as
                // success. A device still in boot mode after the retries yields StateFailed.
                isSuccess = ((bootMode != (int)PolygraphDeviceOperatingMode.Boot) && (bootMode != (int)PolygraphDeviceOperatingMode.BootFail));
            }

            if (isSuccess)
            {
                return StateExecuteResultEnum.ExitBootLoaderSuccess;
            }

            return StateExecuteResultEnum.StateFailed;
        }
    }
}
