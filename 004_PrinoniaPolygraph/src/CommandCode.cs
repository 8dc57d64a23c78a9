namespace Prinonia.Polygraph
{
    /// <summary>
    /// These codes are sent to the device. NoOp is -1 and marks "no command".
    /// </summary>
    public enum CommandCode
    {
        NoOp = -1,
        Collect = 1,
        Stop = 2,
        Status = 3,
        ConfigureChannels = 4,
        ConfigureDigitalOut = 5,
        // Elite display command id (display commands use 0x22-0x28).
        CalibrateDisplay = 0x25,
    }
}
