using System.Reflection;

namespace Prinonia.Video;

static class Program
{
    static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Initializes NLog configuration
    /// </summary>
    static void SetupNLog()
    {
        // Get log path from environment variable
        var logPath = System.Environment.GetEnvironmentVariable("LOG_PATH") ?? ".";

        var config = new NLog.Config.LoggingConfiguration();

        var logconsole = new NLog.Targets.DebuggerTarget("logconsole")
        {
            Layout = "${time::universalTime=false} ${level:uppercase=true} [${threadid}] ${callsite} ${message} ${exception:format=tostring}"
        };

        // Archives roll every hour under a date-plus-hour name with a sequence number, and only 24
        // are kept, which is about one day of hourly logs.
        var logfile = new NLog.Targets.FileTarget("logfile")
        {
            FileName = System.IO.Path.Combine(System.IO.Path.GetFullPath(logPath), "prinonia.video.hourly.log"),
            ArchiveNumbering = NLog.Targets.ArchiveNumberingMode.DateAndSequence,
            ArchiveFileName = System.IO.Path.Combine(
                System.IO.Path.GetFullPath(logPath), "prinonia.video.hourly.{#}.log"
            ),
            ArchiveDateFormat = "yyyyMMddH",
            ArchiveEvery = NLog.Targets.FileArchivePeriod.Hour,
            OpenFileCacheTimeout = 10,
            ConcurrentWrites = false,
            KeepFileOpen = true,
            MaxArchiveFiles = 24,
            Layout = "${time::universalTime=false}|${counter}-${level:uppercase=true}|[${threadid}-${threadname}] (${logger}) ${when:when=(level > LogLevel.Warn):${callsite} ln-${callsite-linenumber} } ${message} ${exception:format=ToString,maxInnerExceptionLevel=4}"
        };

        config.AddTarget(logconsole);
        config.AddTarget(logfile.Name, logfile);

        // Both targets take Info and above from every logger, so the Debug calls elsewhere are
        // dropped.
        config.LoggingRules.Add(new NLog.Config.LoggingRule("*", NLog.LogLevel.Info, logfile));
        config.LoggingRules.Add(new NLog.Config.LoggingRule("*", NLog.LogLevel.Info, logconsole));

        var nullTarget = new NLog.Targets.NullTarget("null");
        config.AddTarget(nullTarget);

        // This assignment must come before the first logger call in Main, or the early startup
        // lines are lost.
        NLog.LogManager.Configuration = config;
    }

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    static void Main(string[] args)
    {
        SetupNLog();

        logger.Info("==========================================" + Environment.MachineName);
        logger.Info("APPLICATION PRINONIA.VIDEO Version {0} INITIALIZED ON {1}", Assembly.GetExecutingAssembly().GetName().Version, Environment.MachineName);
        
        // Log if started by a parent process
        var parentPid = Environment.GetEnvironmentVariable("PARENT_PID");
        // PARENT_PID is only logged; nothing here checks that the process exists.
        if (parentPid != null)
        {
            logger.Info("Video process started by parent process PID: {0}", parentPid);
        }
        
        // Get language code from environment variable
        var languageCode = Environment.GetEnvironmentVariable("LANGUAGE_CODE");
        
        // Configure for high DPI (.NET Framework 4.8 has no SetHighDpiMode)
#if NET
        Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
#endif
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
        
        // Initialize application configuration
        ApplicationConfiguration.Initialize();
        
        // languageCode may be null when LANGUAGE_CODE is unset, and MainForm receives it as it is.
        Application.Run(new MainForm(languageCode));
    }
}
