namespace VASTRemote.Commands
{
    using global::VASTRemote.Communication;
    /// <summary>
    /// known screen types
    /// </summary>
    public enum VastScreen
    {
        SplashScreen = 0x00,
        NotConnected = 0x01,
        ScanQRCode = 0x02,
        ScanFingerprint = 0x03,
        PreTestAttachSensors = 0x04,
        PreTestSoundCheck = 0x05,
        TestInProgress = 0x06,
        ConfirmAbort = 0x0A,
        AbortReason = 0x0B,
        SelectOperation = 0x0C,
        DownloadReport = 0x0D,
        SetupScreen = 0x40
    }

    /// <summary>
    /// known scope guid matching behaviors
    /// </summary>
    public enum GuidMatching
    {
        /// <summary>
        /// Matching is by request Guid or by scope name.
        /// </summary>
        Ignored = 0,  // receive all scoped commands, regardless of guid
        ByRequest = 1,
        ByNamedScope = 2
    }

    /// <summary>
    /// the behavior of the command over the serial protocol
    /// </summary>
    public enum Behavior
    {
        RequestResponse,
        RequestOnly,
        Event
    }
}
