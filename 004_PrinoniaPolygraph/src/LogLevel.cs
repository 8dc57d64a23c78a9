namespace Prinonia.Polygraph
{
    /// <summary>
    /// Levels passed to <see cref="ILogger.Log"/>: lower is more severe. The program's logger
    /// writes levels below 3 (Critical, Error, Warning) and drops the rest.
    /// </summary>
    public static class LogLevel
    {
        public const int Critical = 0;
        public const int Error = 1;
        public const int Warning = 2;
        public const int Info = 3;
        public const int Debug = 4;
        public const int Trace = 5;
    }
}
