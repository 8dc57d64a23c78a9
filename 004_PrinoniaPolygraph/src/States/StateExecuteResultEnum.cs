/*
 * Result of IState.Execute: -1 on failure, otherwise a distinct success value for each kind of
 * step.
 */
namespace Prinonia.Polygraph.States
{
    public enum StateExecuteResultEnum
    {
        StateFailed = -1,
        ConnectSuccess = 0,
        EnterBootloaderSuccess = 1,
        ExitBootLoaderSuccess = 2,
        LoadAssetsSuccess = 3,
        WriteFirmwareSuccess = 4
    }
}
