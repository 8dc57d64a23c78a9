namespace VASTRemote.Commands
{
    /// <summary>
    /// Ids of the commands whose spec names them rather than giving a literal; chosen clear of
    /// every literal id registered by CommandSpec (the parser refuses duplicates).
    /// </summary>
    public static class CommandType
    {
        public const int GetFactoryParams = 0x06;
        public const int GetFirmwareInfo = 0x07;
        public const int GetByteSequence = 0x08;
        public const int ReadExternalFlash = 0x81;
        public const int WriteExternalFlash = 0x82;
        public const int GetInternalFlashChecksum = 0x83;
        public const int SaveFirmwareProgress = 0x87;
        public const int ExitBootloader = 0x8C;
    }
}
