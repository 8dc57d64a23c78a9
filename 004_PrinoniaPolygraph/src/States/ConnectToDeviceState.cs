/*
 * Connects the burnable device when one is set; Logger must also be set, since it is used without
 * a null check.
 */
using System.Threading.Tasks;

namespace Prinonia.Polygraph.States
{
    public class ConnectToDeviceState : AbstractState
    {
        public override async Task<StateExecuteResultEnum> Execute()
        {
            if (BurnableDevice != null)
            {
                Logger.Log(LogLevel.Info, "ConnectToDevice", "Connecting to Device....");
                BurnableDevice.Connect();
                return StateExecuteResultEnum.ConnectSuccess;
            }

            // A null BurnableDevice is the only path to failure here.
            return StateExecuteResultEnum.StateFailed;
        }
    }
}
