/*
 * Logging contract: a numeric level, a source and a message, optionally with an exception.
 */
using System;

namespace Prinonia.Core
{
    public interface ILogger
    {
        void Log(int level, string source, string message);
        void LogException(int level, string source, string message, Exception exc);
    }
}
