/*
 * Writes application log entries to a per-user error log and lists the log files present for
 * viewing. The static constructor fixes the log folder from the assembly's major version and
 * points crash reports at the same file. It also rotates earlier logs before the first entry is
 * written. LogError and LogMessage format entries and pass them to one writer that appends on
 * thread-pool threads under a single lock. One adapter, shared by both logger getters, forwards
 * messages from the polygraph and media libraries into LogMessage, filtered by level and source.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Generic;
using System.Threading;
using Prinonia.Core.IO;
using Prinonia.Core;
using CPSCore;
using CPSCore.CPS;
using Prinonia.Core.Config;

namespace CPSProUI {
    public static class Log {

        #region Fields

        /// <summary>
        /// The version is read once here and reused in the folder path and in every entry header.
        /// </summary>
        private static readonly Version ASSEMBLY_VERSION_CACHED;

        public static readonly string LOCAL_USER_APP_PATH;
        public static readonly string ERROR_LOG_FILE_NAME = "cpsfusion";
        public static readonly string ERROR_LOG_FILE;
        private static bool m_DebugFlag = false;
        private static bool m_DebugShowCaller = false;
        private static bool m_DebugShowTimestamp = false;
        private static bool m_DebugShowTicks = false;

        private static readonly object errLogMon = new object();

        private static PolygraphMediaLogger _loggerAdapter;

        static Log() {
            ASSEMBLY_VERSION_CACHED = typeof(Log).Assembly.GetName().Version;

            // Only the major version is used, so version 3.1 and 3.7 both log to
            // "...\Prinonia\CPS\Fusion\v3\cpsfusion.log" under LocalApplicationData.
            LOCAL_USER_APP_PATH = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Prinonia\CPS\Fusion\v" +
                ASSEMBLY_VERSION_CACHED.Major.ToString() + @"\");
            ERROR_LOG_FILE = LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".log";
            // Crash reports go into the error log, which the log viewer lists.
            UEHandling.DefaultHandler.ReportFile = ERROR_LOG_FILE;

            // Static field initializers such as errLogMon run before this constructor body, so the
            // entry InitLog writes can already take the lock.
            DebugTypes = new HashSet<string>();

            InitLog();
        }

        #endregion

        #region Properties

        public static HashSet<string> DebugTypes {
            get;
            private set;
        }

        #endregion

        #region Methods

        public static void LogError(string message, Exception e) {
            // {0} is an ISO round-trip timestamp, {1} the message, {2} the exception text, {3} the
            // version and {4} a newline. A null or empty message, or a null exception, gives an
            // empty line rather than an error.
            LogMessageCore(string.Format("Error ({0:O} - Fusion v{3}):{4}{1}{4}{2}{4}-------------------------------------------------------------------------------------{4}{4}",
                DateTime.Now, string.IsNullOrEmpty(message) ? string.Empty : message, e == null ? string.Empty : e.ToString(), ASSEMBLY_VERSION_CACHED, Environment.NewLine));
        }

        public static void LogMessage(string message) {
            LogMessageCore(string.Format("INFO ({0:O} - Fusion v{2}):{3}{1}{3}-------------------------------------------------------------------------------------{3}{3}",
                DateTime.Now, string.IsNullOrEmpty(message) ? string.Empty : message, ASSEMBLY_VERSION_CACHED, Environment.NewLine));
        }

        private static void LogMessageCore(string message) {
            // Each entry is written on a thread-pool thread, so callers never wait for disk I/O.
            // The lock keeps concurrent appends from mixing in the file. The file is reopened for
            // each entry with FileShare.Read, so viewers can read it meanwhile.
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(msg => {
                lock (errLogMon) {
                    try {
                        // If the folder is missing nothing is written, and any I/O error is
                        // swallowed, so logging never throws into the caller.
                        if (Directory.Exists(LOCAL_USER_APP_PATH)) {
                            using (FileStream fs = File.Open(ERROR_LOG_FILE, FileMode.Append, FileAccess.Write, FileShare.Read)) {
                                byte[] bytes = Encoding.UTF8.GetBytes((string)msg);
                                fs.Write(bytes, 0, bytes.Length);
                                fs.Close();
                            }
                        }
                    } catch {
                        // ignore.. lol
                    }
                }
            }), message);
        }

        public static string[] GetLogFiles(bool includeAllHourly) {
            List<string> logFiles = new List<string>();

            if (includeAllHourly) {
                // Directory.EnumerateFiles throws when the folder is absent, so with
                // includeAllHourly this relies on the folder InitLog creates.
                foreach (var file in Directory.EnumerateFiles(LOCAL_USER_APP_PATH, "cps.hourly.*.log")) {
                    AddIfExists(file, logFiles);
                }

                foreach (var file in Directory.EnumerateFiles(LOCAL_USER_APP_PATH, "prinonia.video.hourly.*.log")) {
                    AddIfExists(file, logFiles);
                }
            }

            // Log analysis files, in order of oldest -> newest
            AddIfExists(LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".4.log", logFiles);
            AddIfExists(LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".3.log", logFiles);
            AddIfExists(LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".2.log", logFiles);
            AddIfExists(LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".1.log", logFiles);
            AddIfExists(LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".log", logFiles);

            // Last, hourly logs
            AddIfExists(LOCAL_USER_APP_PATH + @"cps.hourly.log", logFiles);
            AddIfExists(LOCAL_USER_APP_PATH + @"prinonia.video.hourly.log", logFiles);

            return logFiles.ToArray();
        }

        private static void AddIfExists(string logFile, List<string> logFiles) {
            if (File.Exists(logFile)) {
                logFiles.Add(logFile);
            }
        }

        private static void InitLog() {
            try {
                if (!Directory.Exists(LOCAL_USER_APP_PATH)) {
                    Directory.CreateDirectory(LOCAL_USER_APP_PATH);
                }

                if (Directory.Exists(LOCAL_USER_APP_PATH)) {
                    // Rotation runs from the oldest slot upward, so each File.Move, which throws
                    // if its target exists, finds a free target. The old .4 is deleted, then .3
                    // becomes .4, .2 becomes .3, .1 becomes .2 and the current log becomes .1. At
                    // most five error logs are kept, and each run starts a fresh cpsfusion.log.
                    if (File.Exists(ERROR_LOG_FILE)) {
                        var log5 = LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".4.log";
                        var log4 = LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".3.log";
                        if (File.Exists(log5)) {
                            File.Delete(log5);
                        }
                        if (File.Exists(log4)) {
                            File.Move(log4, log5);
                        }

                        // The two variables are reused as target and source for the next slot
                        // down.
                        log5 = log4;
                        log4 = LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".2.log";
                        if (File.Exists(log4)) {
                            File.Move(log4, log5);
                        }

                        log5 = log4;
                        log4 = LOCAL_USER_APP_PATH + ERROR_LOG_FILE_NAME + ".1.log";
                        if (File.Exists(log4)) {
                            File.Move(log4, log5);
                        }

                        log5 = log4;
                        if (File.Exists(ERROR_LOG_FILE)) {
                            File.Move(ERROR_LOG_FILE, log5);
                        }
                    }

                    // The startup banner is the first entry queued in the new log.
                    LogMessageCore(string.Format("***** CPSFusion Logging System Initialized [{1}]; Fusion v{0} *****{2}{2}", ASSEMBLY_VERSION_CACHED, DateTime.Now, System.Environment.NewLine));
                }
            } catch {
                // nevermind this error
            }
        }

        public static void Debug(string typename, string message) {
        }

        /// <summary>
        /// Offset 0 is this method's own frame and 1 its caller. An out-of-range offset, or a
        /// failure while building the trace, returns null. StackTrace(true) also captures file and
        /// line information when symbols are available.
        /// </summary>
        public static StackFrame GetCallingStackFrame(int offset) {
            try {
                StackTrace st = new StackTrace(true);
                if (offset >= 0 && offset < st.FrameCount) {
                    StackFrame sf = st.GetFrame(offset);
                    if (sf != null) {
                        return sf;
                    }
                }
            } catch (Exception) {
            }

            return null;
        }

        #endregion

        public static Prinonia.Polygraph.ILogger GetPolygraphLogger() {
            // Both getters return one shared adapter, created by whichever getter is called first.
            if (_loggerAdapter == null) {
                _loggerAdapter = new PolygraphMediaLogger();
            }

            return _loggerAdapter;
        }

        public static Prinonia.Media.ILogger GetMediaLogger() {
            if (_loggerAdapter == null) {
                _loggerAdapter = new PolygraphMediaLogger();
            }

            return _loggerAdapter;
        }

        private class PolygraphMediaLogger : Prinonia.Polygraph.ILogger, Prinonia.Media.ILogger {

            /// <summary>
            /// Logs a message.
            /// </summary>
            /// <param name="level">The logging level.</param>
            /// <param name="source">The message source.</param>
            /// <param name="message">The message.</param>
            public void Log(int level, string source, string message) {
                // Only levels below 3 pass, plus any level from a source starting with "SML::".
                // Level 1 from "Net" and level 5 from "SML::Player" are logged, while level 4 from
                // "Net" is dropped. The level is right-aligned in 5 columns and the source in 24.
                if (level < 3 || source.StartsWith("SML::")) {
                    CPSProUI.Log.LogMessage(string.Format("{0,5} {1,24}: {2}", level, source, message));
                }
            }

            /// <summary>
            /// Logs an exception.
            /// </summary>
            /// <param name="level">The logging level.</param>
            /// <param name="source">The message source.</param>
            /// <param name="message">The message.</param>
            /// <param name="exception">The exception.</param>
            public void LogException(int level, string source, string message, Exception exception) {
                // Exceptions are forwarded at every level without the filter that Log applies.
                CPSProUI.Log.LogMessage(string.Format("{0,5} {1,24}: {2}\r\n{3}\r\n", level, source, message, exception));
            }

            /// <summary>
            /// Ignores a debug message.
            /// </summary>
            /// <param name="source">The message source.</param>
            /// <param name="message">The message.</param>
            public void Debug(string source, string message) {
            }

            /// <summary>
            /// Check if logger can be debugged.
            /// </summary>
            public bool CanDebug() {
                // Returning false tells callers that debug output is off, which matches the empty
                // Debug method.
                return false;
            }

        }
    }
}
