/*
 * Puts a connected device into bootloader mode. Execute returns at once if the device already
 * reports boot mode. Otherwise it sends the enter command and then polls IsBootloaderMode until it
 * succeeds or the retry budget runs out. IsBootloaderMode decides how the mode is read based on
 * Target.
 */
using System;
using System.Threading.Tasks;
using VASTRemote.Communication;

namespace Prinonia.Polygraph.States
{
    public class EnterBootModeState : AbstractState
    {
        public override async Task<StateExecuteResultEnum> Execute()
        {
            bool isSuccess = false;

            if (BurnableDevice != null)
            {
                if (BurnableDevice.IsConnected)
                {
                    // Boot and BootFail both count as being in boot mode, so a device left in
                    // BootFail is not sent the command again.
                    if (await IsBootloaderMode())
                    {
                        Logger.Log(LogLevel.Info, "EnterBootModeState", "Already in Boot Mode....");
                        isSuccess = true;
                    }
                    else
                    {
                        Logger.Log(LogLevel.Info, "EnterBootModeState", "Entering Boot Mode....");
                        //send the command
                        try
                        {
                            // An exception from the command is ignored; the polling below alone
                            // decides success.
                            await BurnableDevice.EnterBootLoaderMode(Target);
                        }
                        catch (Exception) { }
                        // One immediate check plus up to 7 rechecks one second apart, so the wait
                        // is about 7 seconds at most before StateFailed.
                        isSuccess = await IsBootloaderMode();
                        int numSeconds = 0;
                        while (!isSuccess && numSeconds < 7)
                        {
                            await Task.Delay(TimeSpan.FromSeconds(1));
                            numSeconds += 1;
                            isSuccess = await IsBootloaderMode();
                        }
                    }
                }
                else
                {
                    Logger.Log(LogLevel.Info, "EnterBootModeState", "Device is Disconnected!");
                }

            }

            if (isSuccess)
            {
                return StateExecuteResultEnum.EnterBootloaderSuccess;
            }

            return StateExecuteResultEnum.StateFailed;
        }

        /// <summary>
        /// For a Remote target, this reads the reported operating mode. For any other target, it
        /// casts BurnableDevice to CPSEliteInstrument and asks the display for its status. Any
        /// failure, including a failed cast, counts as not in bootloader mode.
        /// </summary>
        private async Task<bool> IsBootloaderMode()
        {
            if (Target == CommandTarget.Remote)
            {
                //check the boot mode status
                return (BurnableDevice.OperatingMode.Mode == (int)PolygraphDeviceOperatingMode.Boot || BurnableDevice.OperatingMode.Mode == (int)PolygraphDeviceOperatingMode.BootFail);
            }
            else
            {
                try
                {
                    var cmdResponse = await Elite.GetDisplayStatusCommand.Execute(((CPSEliteInstrument)BurnableDevice).GetRemote());
                    return cmdResponse is Elite.DisplayStatusEventArgs response && PolygraphInstrumentDisplayMode.Bootloader.Equals(response.Mode);
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
