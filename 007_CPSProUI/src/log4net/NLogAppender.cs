using log4net.Appender;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace log4net
{
    /// <summary>
    /// Sends what is logged through log4net to NLog, so both end up in the application's log.
    /// </summary>
    public class NLogAppender : AppenderSkeleton
    {
        /// <summary>
        /// Attaches the appender to the root logger of log4net's repository for this assembly.
        /// </summary>
        public static void Initialize()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository(typeof(NLogAppender).Assembly);
            hierarchy.Root.AddAppender(new NLogAppender());
            hierarchy.Root.Level = Level.All;
            hierarchy.Configured = true;
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            var level = loggingEvent.Level ?? Level.Debug;
            var nlogLevel = level >= Level.Fatal ? NLog.LogLevel.Fatal
                : level >= Level.Error ? NLog.LogLevel.Error
                : level >= Level.Warn ? NLog.LogLevel.Warn
                : level >= Level.Info ? NLog.LogLevel.Info
                : level >= Level.Debug ? NLog.LogLevel.Debug
                : NLog.LogLevel.Trace;
            NLog.LogManager.GetLogger(loggingEvent.LoggerName).Log(nlogLevel, loggingEvent.ExceptionObject, loggingEvent.RenderedMessage);
        }
    }
}
