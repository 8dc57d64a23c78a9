/*
 * Logging contract with numeric levels and source tags, exception logging, Debug output and a
 * CanDebug query.
 */
using System;

namespace Prinonia.Polygraph
{
    public interface ILogger
    {
        void Log(int level, string source, string message);

        void LogException(int level, string source, string message, Exception exception);

        void Debug(string source, string message);

        bool CanDebug();
    }
}
