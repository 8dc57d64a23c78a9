using System;using UEHandling;
using Prinonia.Core.Config;
using System.IO;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Linq;
using System.Threading;
using System.Reflection;
using VASTRemote.Providers;
using VASTRemote.Communication;
using NLog;
using NLog.Conditions;
using NLog.Config;
using NLog.Targets;
using NLog.Layouts;
using NLog.Filters;
using CPS = CPSProUI.QuestionEditor.Model;
using Prinonia.Core;
using Prinonia.Core.IO;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using CPSProUI.Providers;
using CPSProUI.Services;
using System.Diagnostics;
using CPSProUI.i18n;
using System.Windows.Controls.Primitives;
using Prinonia.Media;
using CPSProUI.EventArguments;
using System.Windows.Media.Animation;
using CPSProUI.ChartController.Wpf;
using CPSCore.CPS;
using Prinonia.Polygraph;
using System.Security.Cryptography;
using Newtonsoft.Json;
using System.Text;
using Microsoft.Win32;
using Prinonia.Polygraph.Analysis;
using Prinonia.Polygraph.Analysis.NumericalScoresheetSerialization;
using VASTRemote;
using CPSCore.IO.Chart;
using CPSCore.IO.Subject;
using Chart = CPSCore.CPS.Chart;
using LogLevel = NLog.LogLevel;

namespace CPSProUI
{
    /// <summary>
    /// Contains all of the global variables and methods that CPS uses.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Static field initializers run before the static constructor body, so this logger exists
        /// when the constructor starts logging; once LogManager.Configuration is assigned it
        /// follows the new rules like every other logger.
        /// </summary>
        private static Logger logger = LogManager.GetLogger("Global");

        #region ConfigPrep
        /// <summary>
        /// Assigned on the first line of EnsurePersonalDataFoldersExist, before any of its early
        /// returns, so it is set even when the shared default content folder is missing and can be
        /// passed on to the profile manager and the serializers.
        /// </summary>
        private static IFileSystem m_fileSystem;
        /// <summary>
        /// Stays null until the last steps of the static constructor, where InitSerializers fills
        /// it; code that runs during earlier startup steps sees null through the Serialization
        /// property.
        /// </summary>
        private static Serialization m_serialization;
        /// <summary>
        /// Kept in a static field so the stats timer stays referenced for the life of the process;
        /// a System.Threading.Timer with no live reference can be garbage collected and stop
        /// firing.
        /// </summary>
        private static System.Threading.Timer m_tmrPeriodicVitalsCheck;

        /// <summary>
        /// Builds the machine-wide data folder from CommonApplicationData plus a fixed subfolder
        /// and, when the application assembly's major version is above 2, appends a v segment with
        /// that number: major 3 gives a trailing v3 folder while major 2 keeps the plain path. With
        /// createIfMissing set the folder is created, so callers that only want to read the
        /// .installer file also create it.
        /// </summary>
        public static string GetCommonAppDataDirectory(bool createIfMissing)
        {
            var appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            if (appDataPath == null)
            {
                throw new Exception("Error reading environment variable APPDATA");
            }

            var path = System.IO.Path.Combine(appDataPath, "Prinonia\\CPS");
            var version = Assembly.GetAssembly(typeof(App)).GetName().Version;
            if (version.Major > 2)
            {
                path = System.IO.Path.Combine(path, "v" + version.Major);
            }
            if (createIfMissing && !Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Finds the first .installer line starting with install.org and turns its value into a
        /// lowercase, hyphenated id for Telemetry. If the file or the line is absent, no org id is
        /// set at all.
        /// </summary>
        private static void InitOrgId()
        {
            
            var installerPath = System.IO.Path.Combine(GetCommonAppDataDirectory(true), ".installer");
            if (!System.IO.File.Exists(installerPath)) return;
            using (var file = System.IO.File.OpenText(installerPath))
            {
                var fileContent = file.ReadLine();
                // Reads line by line until a line starts with the key or the file ends; the test
                // after the loop only tells those two exits apart.
                while (fileContent != null && !fileContent.StartsWith("install.org"))
                {
                    fileContent = file.ReadLine();
                }
                if (fileContent != null && fileContent.StartsWith("install.org"))
                {
                    // Normalizes the text after install.org=: lowercase, each run of
                    // non-alphanumeric characters becomes one space, whitespace runs collapse, the
                    // ends are trimmed and the remaining spaces become hyphens. Example:
                    // install.org=North County, Unit 7 becomes north-county-unit-7. The substring
                    // assumes an equals sign directly follows the key.
                    var orgId = Regex.Replace(Regex.Replace(fileContent.Substring("install.org=".Length).ToLowerInvariant(), "[^a-zA-Z0-9]+", " "), @"\s+", " ").Trim().Replace(" ", "-");
                    Telemetry.SetOrgId(orgId);
                }
            }
        }

        /// <summary>
        /// Prepares the user's personal tree under Documents from the shared default-content
        /// folder. Subjects are seeded once, templates are recopied with overwrite whenever
        /// PersonalTemplatesNeedUpdating says so, templates are always pinned, and a settings
        /// folder under roaming ApplicationData is seeded the first time it is created.
        /// </summary>
        private static void EnsurePersonalDataFoldersExist()
        {
            m_fileSystem = new DefaultFileSystem();
            // Passes false so a missing shared folder is not created here; its absence is logged
            // as an error just below instead.
            var commonAppDataDir = System.IO.Path.Combine(GetCommonAppDataDirectory(false), "default-content");
            // Without the shared default content nothing else in this method runs: no personal
            // folders, no template copy or pinning and no settings folder seeding.
            if (!Directory.Exists(commonAppDataDir))
            {
               Log.LogError("Could not find the Prinonia Common Application Data folder.", new Exception("Prinonia common application data folder does not exist!"));
               return;
            }

            var personalDataFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "Prinonia\\CPS");
            if (!Directory.Exists(personalDataFolder))
            {
               Log.LogMessage("The Prinonia CPS directory was not found in the user's personal documents folder. Creating it..");
               Directory.CreateDirectory(personalDataFolder);
            }

            var personalSubjectsDir = System.IO.Path.Combine(personalDataFolder, "subjects");
            // Subjects are copied only when the personal subjects folder does not exist yet, and
            // never with overwrite; an existing folder, even an empty one, is left untouched.
            if (!Directory.Exists(personalSubjectsDir))
            {
                Log.LogMessage("The subjects directory was not found in the user's personal documents folder. Copying subjects from CommonAppData folder..");
                Directory.CreateDirectory(personalSubjectsDir);
                var copiedSubjects = TryCopyFilesAndFoldersRecursively(System.IO.Path.Combine(commonAppDataDir, "subjects"), personalSubjectsDir, false);
                Log.LogMessage($"Successfully copied {copiedSubjects} files into the personal documents folder.");
            }

            var personalTemplatesDir = System.IO.Path.Combine(personalDataFolder, "templates");
            // Despite the variable name, true means the templates folder is missing or holds at
            // least one outdated .ques file, and that triggers a full recopy.
            var personalTemplatesExist = PersonalTemplatesNeedUpdating(personalTemplatesDir);
            if (personalTemplatesExist)
            {
                if (!Directory.Exists(personalTemplatesDir))
                {
                    Log.LogMessage("The templates directory was not found in the user's personal documents folder: creating..");
                    Directory.CreateDirectory(personalTemplatesDir);
                }

                Log.LogMessage("Recreating user's templates.");
                // Overwrite is true so outdated templates are replaced by the shared versions;
                // personal files whose names do not appear in the shared folder are not deleted.
                var copiedTemplates = TryCopyFilesAndFoldersRecursively(System.IO.Path.Combine(commonAppDataDir, "templates"), personalTemplatesDir, true);
                Log.LogMessage($"Successfully copied {copiedTemplates} templates into the personal documents folder.");
            }

            // Pin all templates
            m_fileSystem.RecursivelyPinFiles(personalTemplatesDir, null);

            // OpenOffice Settings
            var personalOODir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), @"OpenOffice.org\3");
            // This folder lives under roaming ApplicationData rather than Documents, and it is
            // seeded only in the run that creates it; an existing folder is never refreshed from
            // the shared copy.
            if (!Directory.Exists(personalOODir))
            {
                Log.LogMessage("The Prinonia OpenOffice 3 directory was not found in the user's personal documents folder. Creating it..");
                Directory.CreateDirectory(personalOODir);

                // The source path is built straight from CommonApplicationData, so unlike
                // GetCommonAppDataDirectory it never gains the versioned v segment.
                var oo3CommonAppDataDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), @"Prinonia\CPS\default-content-openoffice\OpenOffice.org\3");
                if (Directory.Exists(oo3CommonAppDataDir))
                {
                    var copiedOOFiles = TryCopyFilesAndFoldersRecursively(oo3CommonAppDataDir, personalOODir, false);
                    Log.LogMessage($"Successfully copied {copiedOOFiles} open office into the personal documents folder.");
                }
                else
                {
                   Log.LogMessage("No OpenOffice common data folder found. User's open office folder will not be initialized");
                }
            }
        }

         /// <summary>
        /// Decides whether we need to restore all the default templates into the personal documents folder. If the personal templates folder doesn't exist,
        /// the function will return true. Also, if any of the personal templates use the old .ques format, the function will return true;
        /// </summary>
        private static bool PersonalTemplatesNeedUpdating(string personalTemplatesPath)
        {
            if (!Directory.Exists(personalTemplatesPath)) { return true; }

            // Make sure that none of the personal templates are in the old .ques format.
            var categoryDirectories = Directory.EnumerateDirectories(personalTemplatesPath);
            // Only files directly inside each first-level category folder are checked; files in
            // the templates root itself or in deeper folders are ignored. The .ques test is a
            // substring match on the stream's full path, and each file is opened only so
            // QuestionListProvider.NeedsToBeUpdated can read it.
            foreach (var categoryDirectory in categoryDirectories)
            {
                var personalTemplatesFiles = Directory.EnumerateFiles(categoryDirectory);
                foreach (var templateFile in personalTemplatesFiles)
                {
                    using(var templateStream = File.OpenRead(templateFile))
                    {
                        // The search stops at the first outdated file; the using block closes that
                        // stream before the method returns true.
                        if (templateStream.Name.Contains(".ques") &&
                            CPS.QuestionListProvider.NeedsToBeUpdated(templateStream))
                        {
                            Log.LogMessage("Found one or more old-version question templates.");
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Tries to copy all the files and directories from the source directory to the target directory. Returns the number of files copied.
        /// </summary>
        /// <param name="sourcePath"></param>
        /// <param name="targetPath"></param>
        /// <param name="overwrite"></param>
        /// <returns></returns>
        private static int TryCopyFilesAndFoldersRecursively(string sourcePath, string targetPath, bool overwrite)
        {
            // Counts only copies that succeeded, summed over all subfolders. Example: three
            // top-level files and two in a subfolder with one copy failing returns 4.
            int filesCopied = 0;
            // Enumerating the source folder sits outside the try blocks, so a missing or
            // unreadable sourcePath throws to the caller instead of being logged.
            foreach (string fileName in Directory.EnumerateFiles(sourcePath))
            {
                try
                { 
                    // With overwrite false, an existing target file makes File.Copy throw; that
                    // file is logged, skipped and not counted, and the loop goes on.
                    File.Copy(fileName, System.IO.Path.Combine(targetPath, System.IO.Path.GetFileName(fileName)), overwrite);
                    filesCopied++;
                }
                catch (System.Exception e)
                {
                    Log.LogError($"Error copying the \"{fileName}\" file to \"{targetPath}\"", e);
                }
            }

            // Each subfolder is recreated by name under the target and copied recursively with the
            // same overwrite flag; an error escaping that subtree is logged against the folder and
            // the remaining folders are still copied.
            foreach (var directory in Directory.EnumerateDirectories(sourcePath))
            {
                try
                {
                    string newTargetPath = System.IO.Path.Combine(targetPath, System.IO.Path.GetFileName(directory));
                    if(!Directory.Exists(newTargetPath))
                    {
                        Directory.CreateDirectory(newTargetPath);
                    }
                    filesCopied += TryCopyFilesAndFoldersRecursively(directory, newTargetPath, overwrite);
                }
                catch (System.Exception e)
                {
                    Log.LogError($"Error creating the \"{directory}\" directory in \"{targetPath}\".", e);
                }
            }

            return filesCopied;
        }

        /// <summary>
        /// Returns the embedded default-config.xml resource of the application assembly, or null if
        /// no resource has that name. The static constructor passes this method as a delegate, so
        /// opening the stream is left to the profile manager.
        /// </summary>
        private static Stream GetDefaultUserProfileConfigStream()
        {
            var assembly = Assembly.GetAssembly(typeof(App));
            return assembly.GetManifestResourceStream(assembly.GetName().Name + ".Resources.default-config.xml");
        }

        /// <summary>
        /// Builds the per-user roaming profiles folder under ApplicationData with a fixed Fusion
        /// subfolder, the same v segment rule as GetCommonAppDataDirectory, and a trailing
        /// profiles\ separator. Unlike that method it never creates anything.
        /// </summary>
        private static string GetDefaultProfilesDir()
        {
            var appDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            if (appDataPath == null)
            {
                throw new Exception("Error determining the user roaming profile application data folder.");
            }

            var assembly = Assembly.GetAssembly(typeof(App));
            var path = System.IO.Path.Combine(appDataPath, "Prinonia\\CPS\\Fusion");
            var version = assembly.GetName().Version;
            if (version.Major > 2)
            {
                path = System.IO.Path.Combine(path, "v" + version.Major);
            }

            return System.IO.Path.Combine(path, @"profiles\");
        }

        /// <summary>
        /// Returns the text after install.lang= from the first .installer line that starts with
        /// install.lang, or null when the file or the line is missing. Looking it up creates the
        /// common data folder as a side effect.
        /// </summary>
        private static string GetLanguageFromDotInstaller()
        {
            var path = GetCommonAppDataDirectory(true);
            path = System.IO.Path.Combine(path, ".installer");
            if (!System.IO.File.Exists(path)) return null;
            using (var file = System.IO.File.OpenText(path))
            {
                var fileContent = file.ReadLine();
                while (fileContent != null && !fileContent.StartsWith("install.lang"))
                {
                    fileContent = file.ReadLine();
                }
                if (fileContent != null && fileContent.StartsWith("install.lang"))
                {
                    return fileContent.Substring("install.lang=".Length);
                }
            }
            return null;
        }

        /// <summary>
        /// Rewrites install.lang lines in place; a missing file, a file without an install.lang
        /// line, or one that already holds the same language is left unchanged, and no new line is
        /// ever added.
        /// </summary>
        private static void UpdateLanguageInDotInstaller(string language)
        {
            var path = GetCommonAppDataDirectory(true);
            path = System.IO.Path.Combine(path, ".installer");

            if (System.IO.File.Exists(path))
            {
                var input = System.IO.File.ReadAllText(path);
                // Multiline makes ^ and $ match at each line boundary, so every install.lang line
                // is replaced, not only the first one.
                var output = Regex.Replace(input, @"^install.lang=.*$", "install.lang=" + language, RegexOptions.Multiline);
                if (input != output)
                {
                    logger.Info("Updated the UI language in the .installer file to: {0}", language);
                    // Encoding.UTF8 writes a byte order mark at the start of the rewritten file.
                    System.IO.File.WriteAllText(path, output, Encoding.UTF8);
                }
            }
        }

        /// <summary>
        /// Adds three rules for one logger name pattern so its messages reach the file and debugger
        /// targets at separate thresholds and never fall through to the catch-all rules added later
        /// in the static constructor. Levels below both thresholds go to the null target; the rule
        /// with the lower threshold is marked Final and added last, so any message matching either
        /// target rule stops there.
        /// </summary>
        private static void ConfigLogger(string loggerName, LogLevel file, LogLevel console, LoggingConfiguration config)
        {
            LoggingRule lr;

            var nullTarget = config.FindTargetByName("null");
            lr = new LoggingRule(loggerName, nullTarget);
            // The discard range ends one level below the lower of the two thresholds. Example:
            // file Info and console Debug give Trace, so only Trace is swallowed and Debug and
            // higher go on to the target rules.
            var toLevelForNullTarget = LogLevel.Off;
            if (file >= console && console != LogLevel.Off)
            {
                toLevelForNullTarget = LogLevel.FromOrdinal(console.Ordinal - 1);
            }
            else if (file < console && file != LogLevel.Off)
            {
                toLevelForNullTarget = LogLevel.FromOrdinal(file.Ordinal - 1);
            }

            // Final stops rule matching here, so discarded levels also never reach the global Info
            // rules added at the end of the logging setup.
            lr.Final = true;
            lr.SetLoggingLevels(LogLevel.Trace, toLevelForNullTarget);
            config.LoggingRules.Add(lr);

            // Example for file Info and console Debug: the logfile rule takes Info to Fatal
            // without stopping, then the Final console rule takes Debug to Fatal, so Debug
            // messages reach only the debugger while Info and above reach both.
            if (file >= console)
            {
                lr = new LoggingRule(loggerName, config.FindTargetByName("logfile"));
                lr.SetLoggingLevels(file, LogLevel.Fatal);
                config.LoggingRules.Add(lr);
                lr = new LoggingRule(loggerName, config.FindTargetByName("logconsole")) { Final = true };
                lr.SetLoggingLevels(console, LogLevel.Fatal);
                config.LoggingRules.Add(lr);
            }
            else
            {
                // Mirror case where the console threshold is higher: the console rule is non-final
                // and the file rule, which covers the wider range, comes last with Final.
                lr = new LoggingRule(loggerName, config.FindTargetByName("logconsole"));
                lr.SetLoggingLevels(console, LogLevel.Fatal);
                config.LoggingRules.Add(lr);
                lr = new LoggingRule(loggerName, config.FindTargetByName("logfile")) { Final = true };
                lr.SetLoggingLevels(file, LogLevel.Fatal);
                config.LoggingRules.Add(lr);
            }
        }

        /// <summary>
        /// Runs once, before the first use of any Global member, and performs the whole startup
        /// sequence; an exception escaping it makes every later use of Global throw a
        /// TypeInitializationException for the rest of the process.
        /// </summary>
        static Global()
        {
            // The UI thread is arbitrarily considered to be the thread that this static constructor runs on
            Thread.CurrentThread.Name = "UI";

            // Three targets are defined: a debugger output target named logconsole, an hourly
            // rolling file named logfile and a null target; ConfigLogger looks them up by these
            // exact names, so they must be added before its calls.
            var cfg = new LoggingConfiguration();
            var logconsole = new DebuggerTarget("logconsole")
            {
                Layout = @"${time::universalTime=false} ${level:uppercase=true} [${threadid}] ${callsite} ${message} ${exception:format=tostring}"
            };
            // The file target rolls every hour and keeps at most 24 archives numbered by date plus
            // sequence; its layout adds the call site and line number only for levels above Warn.
            var logfile = new FileTarget("logfile")
            {
                FileName = Log.LOCAL_USER_APP_PATH + "cps.hourly.log",
                ArchiveNumbering = ArchiveNumberingMode.DateAndSequence,
                ArchiveFileName = Log.LOCAL_USER_APP_PATH + "cps.hourly.{#}.log",
                ArchiveDateFormat = "yyyyMMddH",
                ArchiveEvery = FileArchivePeriod.Hour,
                OpenFileCacheTimeout = 10,
                ConcurrentWrites = false,
                KeepFileOpen = true,
                MaxArchiveFiles = 24,
                Layout =
                    @"${time::universalTime=false}|${counter}-${level:uppercase=true}|[${threadid}-${threadname}] (${logger}) ${when:when=(level > LogLevel.Warn):${callsite} ln-${callsite-linenumber} } ${message} ${exception:format=ToString,maxInnerExceptionLevel=4}"
            };
            var logNull = new NullTarget("null");

            cfg.AddTarget(logconsole);
            cfg.AddTarget(logfile);
            cfg.AddTarget(logNull);

            // Per-logger rules must be added before the catch-all AddRule calls further down,
            // because NLog checks rules in order and the Final flags set in ConfigLogger only stop
            // rules that come later.
            ConfigLogger("VASTRemote.Communication.SerialPortListener", LogLevel.Info, LogLevel.Debug, cfg);
            ConfigLogger("VASTRemote.Commands.CommandParser", LogLevel.Warn, LogLevel.Debug, cfg);
            ConfigLogger("Prinonia.Polygraph.CPSEliteInstrument", LogLevel.Info, LogLevel.Warn, cfg);
            ConfigLogger("Prinonia.Core.SingleThreadSynchronizationContext", LogLevel.Warn, LogLevel.Warn, cfg);

            ConfigLogger("VASTRemote.Communication.AbstractExecutionScope", LogLevel.Info, LogLevel.Info, cfg);
            ConfigLogger("VASTRemote.Providers.FtdiConnector", LogLevel.Info, LogLevel.Info, cfg);
            // A wildcard pattern covering every logger whose name starts with WIRE-; it also
            // receives the heartbeat filter below.
            ConfigLogger("WIRE-*", LogLevel.Warn, LogLevel.Warn, cfg);
            ConfigLogger("CPSProUI.Services.PolygraphDeviceService", LogLevel.Warn, LogLevel.Info, cfg);
            
            // Chart Analysis
            ConfigLogger("lodata.f90:lodata", LogLevel.Warn, LogLevel.Warn, cfg);
            ConfigLogger("hilo.f90:hilo", LogLevel.Warn, LogLevel.Warn, cfg);
            ConfigLogger("scorit.f90:scorit.eda", LogLevel.Warn, LogLevel.Warn, cfg);
            ConfigLogger("scorit.f90:scorit.PL", LogLevel.Warn, LogLevel.Warn, cfg);
            ConfigLogger("scorit.f90:scorit.BP", LogLevel.Warn, LogLevel.Warn, cfg);

            // CPS Wire Traffic
            foreach (var lr in cfg.LoggingRules.Where(lr => lr.LoggerNamePattern == "WIRE-*"))
            {
                lr.Filters.Add(new ConditionBasedFilter() { Condition = "contains(message, '(HEARTBEAT)')", Action = FilterResult.Ignore });
            }

            // Catch-all rules for every logger not stopped earlier: Info and above go to both the
            // file and the debugger.
            cfg.AddRule(LogLevel.Info, LogLevel.Fatal, logfile);
            cfg.AddRule(LogLevel.Info, LogLevel.Fatal, logconsole);

            // Assigning the configuration activates it; loggers created before this point, such as
            // the static logger field, are reconfigured to the new rules.
            LogManager.Configuration = cfg;

            // Init log4net output to work with NLog
            log4net.NLogAppender.Initialize();

            // Three separator lines start each run in the log, then the machine name and machine
            // id are written both through NLog and through the Log class.
            logger.Info("---");
            logger.Info("---");
            logger.Info("---");
            logger.Info("APPLICATION GLOBAL INITIALIZED ON " + System.Environment.MachineName);
            logger.Info("MACHINE ID: " + Telemetry.GetMachineId());            
            Log.LogMessage("APPLICATION GLOBAL INITIALIZED ON " + System.Environment.MachineName);
            Log.LogMessage("MACHINE ID: " + Telemetry.GetMachineId());

            // Must run before the profile manager is built, because it creates m_fileSystem, which
            // is passed to the manager on the next lines.
            EnsurePersonalDataFoldersExist();

            var userProfileConfigUpgradeTransformer = new UserProfileConfigUpgradeTransformer();

            // The .installer language is handed to the profile manager, and
            // GetDefaultUserProfileConfigStream is passed as a method group rather than called
            // here.
            m_userProfilesManager = new UserProfileManager(m_fileSystem, GetDefaultProfilesDir(), GetLanguageFromDotInstaller(), GetDefaultUserProfileConfigStream, userProfileConfigUpgradeTransformer);

            // The import runs only while ImportProfilesFrom is set; afterwards the imported flag
            // and the settings are saved even if ImportOldUserProfiles found nothing to import.
            if (LocalApplicationSettingsProvider.Instance.ImportProfilesFrom != null)
            {
                ImportOldUserProfiles(m_userProfilesManager, LocalApplicationSettingsProvider.Instance, userProfileConfigUpgradeTransformer);

                LocalApplicationSettingsProvider.Instance.Fusion2ProfilesImported = true;
                LocalApplicationSettingsProvider.Instance.Save();
            }

            // The profile list is read after any import, so freshly imported profiles are included
            // in the version upgrade pass below.
            var userProfiles = m_userProfilesManager.GetProfiles();

            try
            {
                var activeProfileSet = false;

                var clientVersion = typeof(App).Assembly.GetName().Version;
                // The upgrade pass runs only when the stored last-run version differs from this
                // assembly's version: each profile's upgrade errors are logged one by one and
                // dirty configs are saved. Nothing in this class updates LastRunVersion.
                if (LocalApplicationSettingsProvider.Instance.LastRunVersion != clientVersion)
                {
                    Log.LogMessage($"This is the first time running CPS Fusion {clientVersion} on this computer and this profile. Checking if any profiles need to be updated..");
                    foreach (var userProfile in userProfiles)
                    {
                        var errors = userProfile.Config.UpgradeExceptions;
                        Log.LogMessage($"Attempted to update profile {userProfile.ProfileID}.. {(errors != null ? $"{errors.Count} errors occured" : "upgraded successfully")}");
                        if (errors != null) foreach (var error in errors) Log.LogError(error.Message, error.InnerException);

                        if (userProfile.Config.IsDirty) userProfile.Config.Save();
                    }
                }

                // When a stored active id exists, it is selected if the manager knows it;
                // otherwise the stored id is replaced by the manager's current profile and that
                // change is saved with descriptor updates. A null stored id leaves the manager's
                // own choice and stores nothing.
                if (LocalApplicationSettingsProvider.Instance.ActiveProfileID != null)
                {
                    if (m_userProfilesManager.HasProfile(LocalApplicationSettingsProvider.Instance.ActiveProfileID))
                    {
                        m_userProfilesManager.SelectProfile(LocalApplicationSettingsProvider.Instance.ActiveProfileID);
                    }
                    else
                    {
                        LocalApplicationSettingsProvider.Instance.ActiveProfileID = m_userProfilesManager.CurrentProfile.ProfileID;
                        activeProfileSet = true;
                    }
                }

                if (activeProfileSet)
                {
                    SaveConfiguration(true);
                }
            }
            catch (Exception e)
            {
                // Any failure while upgrading or selecting is only logged; startup goes on with
                // whatever profile the manager holds.
                Log.LogError("Error reading local application settings, or setting active profile.", e);
            }

            // Set the default error handling for UE Errors
            var failHandlerType = DefaultHandler.FailHandlerType.UserReport;
            // Compute the organization
            InitOrgId();                        

            // Finally check for the default failure handler setting
            try
            {
                ((IConfigNode)m_userProfilesManager.CurrentProfile.Config).GetValue("default-uehandler");
            }
            catch (Exception e)
            {
                // Reading default-uehandler above acts as a probe of the profile config: if it
                // throws, the user is shown a localized notice and a fresh profile is created and
                // selected whenever CreateNewProfile returns one.
                Log.LogError("Couldn't access ConfigFile, changing to defaults", e);
                MessageBox.Show(i18n.I18n.tr("cpsproi18n_new_user_profile_from_bad_config_notification"));
                UserProfile newUserProfile;
                newUserProfile = m_userProfilesManager.CreateNewProfile();
                
                if (newUserProfile != null)
                {
                    m_userProfilesManager.SelectProfile(newUserProfile);
                }
            }

            // Read again because the profile may have been replaced just above; the comparison
            // with Email ignores case.
            var defaultUeHandler = ((IConfigNode)m_userProfilesManager.CurrentProfile.Config).GetValue("default-uehandler");
            if (defaultUeHandler != null && string.Compare((string)defaultUeHandler, "Email", true) == 0)
            {
                failHandlerType = DefaultHandler.FailHandlerType.UserReport;
            }

            // The default handler and the fail handler are installed only after the profile is
            // settled, so failures earlier in the constructor are not passed to
            // UEHandlingFailHandler.
            DefaultHandler.SetDefault(failHandlerType);
            FailWithException.AddFailHandler(new UEHandlingFailHandler());

            // NonFatalException gets its own handler, which logs the error, shows a localized
            // information box about a subject file and returns true.
            FailWithException.AddExceptionHandler(typeof(NonFatalException), delegate(System.Exception e)
            {
                Log.LogError("A non fatal exception has occurred reading a file from the file system.", e);
                NavigationManager.ShowInformation(CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_loading_subject_file"), CPSProUI.i18n.I18n.tr("cpsproi18n_general_non_fatal_error_title"));
                return true;
            });

            // The first stats collection happens after 10 seconds, then every 2 minutes; the
            // callback runs on a thread-pool thread, not the UI thread.
            m_tmrPeriodicVitalsCheck = new System.Threading.Timer(GatherRunningStats, null, 10000, 120000);
            
            // The device service needs the profile manager, and NavigationManager needs the
            // manager, the file system and the device service, so these lines must come after
            // profile selection.
            m_polygraphDeviceService = new PolygraphDeviceService(m_userProfilesManager);
            NavigationManager.Initialize(m_userProfilesManager, m_fileSystem, m_polygraphDeviceService);

            // Persist initializing the user profile
            if (m_userProfilesManager.CurrentProfile.Config.IsDirty)
            {
                // Saves changes that startup made to the current profile directly, without
                // SaveConfiguration's error dialog or its .installer language sync.
                m_userProfilesManager.CurrentProfile.Config.Save();
            }

            // Serializers are built last and ScoringManager depends on them, so Serialization
            // stays null for any code that runs during the earlier startup steps.
            m_serialization = InitSerializers(m_userProfilesManager, FileSystem);
            ScoringManager.Manager.Initialize(m_userProfilesManager, m_serialization);
        }
        #endregion

        /// <summary>
        /// Copies each profile found in ImportProfilesFrom into a new GUID-named folder under the
        /// current profiles directory, then upgrades and saves it. If one of them matches the
        /// stored active id, the copy becomes active and the profile folder that was current before
        /// the import is deleted.
        /// </summary>
        private static void ImportOldUserProfiles(UserProfileManager profileManager, LocalApplicationSettingsProvider localApplicationSettingsProvider, UserProfileConfigUpgradeTransformer userProfileConfigUpgradeTransformer)
        {
            var userProfilesImportFolder = localApplicationSettingsProvider.ImportProfilesFrom;
            var userProfilesToImport = profileManager.GetProfilesInFolder(userProfilesImportFolder, null);
            // An empty import folder means no copying, no change of selection and no deletion.
            if (userProfilesToImport.Length == 0) return;

            // Captured before any SelectProfile call, so the folder deleted at the end is the one
            // that was current when the import began.
            var previousProfileDir = profileManager.CurrentProfile.ProfileDir;
            string importedActiveProfileID = null;

            // Import all old user profiles     
            foreach (var userProfile in userProfilesToImport)
            {
                var newProfileID = Guid.NewGuid().ToString();

                Log.LogMessage($"Importing old user profile: {userProfile.ProfileID} under the current user's profiles folder --> new profile: {newProfileID}");

                // Create the new profile directories, and copy all files to that directory
                var newProfileDirPath = System.IO.Path.Combine(UserProfileManager.GetProfilesDir(), newProfileID);
                Directory.CreateDirectory(newProfileDirPath);
                // Files are copied without overwrite into the new folder; copy failures are only
                // logged, so a profile can be imported partly.
                TryCopyFilesAndFoldersRecursively(userProfile.ProfileDir, newProfileDirPath, false);

                var upgradeExceptions = new List<Exception>();
                // The copy is loaded through the manager under its new id; upgrade errors reported
                // while loading are merged with those returned by the transformer.
                var newProfile = profileManager.GetProfile(newProfileID);
                if (newProfile.Config.UpgradeExceptions != null)
                {
                    upgradeExceptions.AddRange(newProfile.Config.UpgradeExceptions);
                }

                upgradeExceptions.AddRange(userProfileConfigUpgradeTransformer.ApplyUpgrade(newProfile.Config));


                // upgradeExceptions is never null here, so the message always reports an error
                // count, zero included, and the individual errors are not logged.
                Log.LogMessage(string.Format("Attempted to update profile {0}.. {1}", newProfile.ProfileID, (upgradeExceptions != null ? string.Format("{0} errors occured", upgradeExceptions.Count) : "upgraded successfully")));
                if (newProfile.Config.IsDirty) newProfile.Config.Save();

                // If the profile being imported is the currently active profile, set the importedActiveProfileID variable to the newly created profile ID
                // that way the active profile after being imported is the one with the new ID. The last thing we do is switch the active profile, and
                // delete the old one.
                if (string.Compare(localApplicationSettingsProvider.ActiveProfileID, userProfile.ProfileID, true) == 0)
                {
                    // The id match ignores case; if several imported profiles matched, the last
                    // one would be the one activated.
                    importedActiveProfileID = newProfileID;
                }
            }

            // If one of the old profiles was the active one, create a new profile from that one and select it.
            if (importedActiveProfileID != null)
            {
                Log.LogMessage($"Old profiles were imported successfully. Switching the active profile to {importedActiveProfileID} (which was copied from {localApplicationSettingsProvider.ActiveProfileID})");

                // The stored active id changes before SelectProfile and SaveConfiguration so that
                // the saved local settings point to the new copy.
                localApplicationSettingsProvider.ActiveProfileID = importedActiveProfileID;
                profileManager.SelectProfile(localApplicationSettingsProvider.ActiveProfileID);
                SaveConfiguration();

                // Attempt to delete the temporary active profile used in Fusion 3
                try
                {
                    // Deletes the whole previous profile folder recursively; a failure is logged
                    // and the switch to the imported profile stays in effect.
                    Directory.Delete(previousProfileDir, true);
                }
                catch (Exception e)
                {
                    Log.LogError("An error occured while trying to clean-up the temporary profile after importing old user profiles.", e);
                }
            }
        }

        /// <summary>
        /// Registers one serializer class per data type and format kind: subjects and numerical
        /// scores have Legacy and CPSpro2010 entries, charts also have DACA and Llm, and the other
        /// score and measurement types have only CPSpro2010. The shared data folder is passed in
        /// and created if missing.
        /// </summary>
        private static Serialization InitSerializers(UserProfileManager userProfileManager, IFileSystem fileSystem)
        {
            var serialization = new Serialization(GetCommonAppDataDirectory(true), userProfileManager, fileSystem);
            serialization.Register(typeof(CPSCore.CPS.Subject), SerializerKind.Legacy, typeof(CPSCore.IO.Subject.LegacySerializer));
            serialization.Register(typeof(CPSCore.CPS.Subject), SerializerKind.CPSpro2010, typeof(CPSCore.IO.Subject.XMLSerializer));
            serialization.Register(typeof(CPSCore.CPS.Chart), SerializerKind.Legacy, typeof(CPSCore.IO.Chart.LegacySerializer));
            serialization.Register(typeof(CPSCore.CPS.Chart), SerializerKind.CPSpro2010, typeof(CPSCore.IO.Chart.XMLSerializer));
            serialization.Register(typeof(CPSCore.CPS.Chart), SerializerKind.DACA, typeof(CPSCore.IO.Chart.DACASerializer));
            serialization.Register(typeof(CPSCore.CPS.Chart), SerializerKind.Llm, typeof(CPSCore.IO.Chart.LlmSerializer));
            serialization.Register(typeof(Prinonia.Polygraph.Analysis.NumericalScore), SerializerKind.Legacy, typeof(Prinonia.Polygraph.Analysis.NumericalScoresheetSerialization.LegacySerializer));
            serialization.Register(typeof(Prinonia.Polygraph.Analysis.NumericalScore), SerializerKind.CPSpro2010, typeof(Prinonia.Polygraph.Analysis.NumericalScoresheetSerialization.XMLSerializer));
            serialization.Register(typeof(Prinonia.Polygraph.Analysis.OssScore), SerializerKind.CPSpro2010, typeof(Prinonia.Polygraph.Analysis.OssScoreSerialization.XMLSerializer));
            serialization.Register(typeof(Prinonia.Polygraph.Analysis.EssScore), SerializerKind.CPSpro2010, typeof(Prinonia.Polygraph.Analysis.EssScoreSerialization.XMLSerializer));
            serialization.Register(typeof(Prinonia.Polygraph.Analysis.ProbabilityScore), SerializerKind.CPSpro2010, typeof(Prinonia.Polygraph.Analysis.ProbabilityScoreSerialization.XMLSerializer));
            serialization.Register(typeof(Prinonia.Polygraph.Analysis.ResponseMagnitudeScore), SerializerKind.CPSpro2010, typeof(Prinonia.Polygraph.Analysis.ResponseMagnitudeScoreSerialization.XMLSerializer));
            serialization.Register(typeof(Prinonia.Polygraph.Analysis.UserMeasurementsCollection), SerializerKind.CPSpro2010, typeof(Prinonia.Polygraph.Analysis.UserMeasurementsSerialization.XMLSerializer));
            return serialization;
        }

        /// <summary>
        /// Periodically records the state of the video process and window for error reports
        /// </summary>
        private static void GatherRunningStats(object state)
        {
            // Each call overwrites the same three running-information entries; the time is UTC
            // written in the current culture's default format.
            ApplicationRunningInformation.Instance.Set("Last Stat Collection Time", DateTime.UtcNow.ToString());
            ApplicationRunningInformation.Instance.Set("Video Recording Process", MediaHelper.IsCameraViewRunning() ? "Running" : "Not Running");
            // Reports Closed when no VideoForm reference is held, otherwise Visible or Hidden
            // depending on IsVisible.
            ApplicationRunningInformation.Instance.Set("Video Window", VideoForm != null ? (VideoForm.IsVisible ? "Visible" : "Hidden") : "Closed");
        }

        #region GlobalAliases
        
        /// <summary>
        /// Raised from FocusChanged through SafeRaiseEvent with a null sender and the previous and
        /// new focused elements.
        /// </summary>
        public static event EventHandler<MutationEventArgs> FocusedElementChanged;

        /// <summary>
        /// Both recording events are raised only by the Notify methods below, and only when
        /// IsChartRecording actually changes.
        /// </summary>
        public static event EventHandler<System.EventArgs> ChartRecordingStarted;
        public static event EventHandler<System.EventArgs> ChartRecordingStopped;

        /// <summary>
        /// Calls the given handler on the main window's dispatcher, synchronously, when the caller
        /// is on another thread, and directly otherwise; with no MainForm it always calls directly
        /// and a null handler does nothing. The handler is passed in by value, so subscription
        /// changes made during the call do not affect it.
        /// </summary>
        public static void SafeRaiseEvent<T>(EventHandler<T> eventHandler, object sender, T e) where T : System.EventArgs
        {
            try
            {
                if (eventHandler != null)
                {
                    if (Global.MainForm != null)
                    {
                        if (!Global.MainForm.CheckAccess())
                        {
                            Global.MainForm.Dispatcher.Invoke(eventHandler, sender, e);

                        }
                        else
                        {
                            eventHandler(sender, e);
                        }
                    }
                    else
                    {
                        eventHandler(sender, e);
                    }
                }
            }
            catch (NullReferenceException x)
            {
                // Swallows a NullReferenceException only when it was thrown inside this method
                // itself; one thrown by a handler has a different TargetSite and is rethrown.
                if (x.TargetSite != MethodBase.GetCurrentMethod()) throw;
            }
        }

        /// <summary>
        /// Raises ChartRecordingStarted only on a false-to-true change, so repeated start calls
        /// raise it once.
        /// </summary>
        public static void NotifyChartRecordingStarted(object sender, System.EventArgs e)
        {
            if (!IsChartRecording)
            {
                IsChartRecording = true;
                SafeRaiseEvent<System.EventArgs>(Global.ChartRecordingStarted, sender, e);
            }
        }

        /// <summary>
        /// Raises ChartRecordingStopped only when recording was on; a stop without a preceding
        /// start is ignored.
        /// </summary>
        public static void NotifyChartRecordingStopped(object sender, System.EventArgs e)
        {
            if (IsChartRecording)
            {
                IsChartRecording = false;
                SafeRaiseEvent<System.EventArgs>(Global.ChartRecordingStopped, sender, e);
            }
        }

        /// <summary>
        /// Changed only through NotifyChartRecordingStarted and NotifyChartRecordingStopped.
        /// </summary>
        public static bool IsChartRecording { get; private set; }

        /// <summary>
        /// Local time as year-month-day followed by the time with h, m and s markers in place of
        /// separators; with a ':' time separator, 14:05:09 becomes 14h05m09s, giving a string free
        /// of colons.
        /// </summary>
        public static string DateString
        {
            get
            {
                var date = DateTime.Now;
                return date.ToString("yyyy-MM-dd HH:mm;ss!").Replace(':', 'h').Replace(';', 'm').Replace('!', 's');
            }
        }

        /// <summary>
        /// Maps styling.desktop-mat-size to a border width: none 0, small 4, large 8, compared
        /// without case. A missing value makes ToString throw, and that, like an unknown value,
        /// falls back to 4.
        /// </summary>
        public static double PreferedDesktopMatBorder
        {
            get
            {
                double border = 4.0f;
                try
                { 
                    string deskMatSize = ActiveConfigProvider.Instance.GetValue("styling.desktop-mat-size").ToString();
                    if (deskMatSize != null && deskMatSize != "")
                    {
                        switch (deskMatSize.ToLower())
                        {
                            case "none":
                                return 0.0;
                            case "small":
                                return 4.0;
                            case "large":
                                return 8.0;
                        }
                    }
                }
                catch (System.Exception)
                {
                }

                return border;
            }
        }

        /// <summary>
        /// Corner radius for the same setting: none 0, small 4, large 5, and 5 for a missing or
        /// unknown value.
        /// </summary>
        public static double PreferedDesktopMatCorner
        {
            get
            {
                double radius = 5.0f;
                try
                {
                    string deskMatSize = ActiveConfigProvider.Instance.GetValue("styling.desktop-mat-size").ToString();
                    if (deskMatSize != null && deskMatSize != "")
                    {
                        switch (deskMatSize.ToLower())
                        {
                            case "none":
                                return 0.0;
                            case "small":
                                return 4.0;
                            case "large":
                                return 5.0;
                        }
                    }
                }
                catch (System.Exception)
                {
                }

                return radius;
            }
        }

        /// <summary>
        /// Holds the first non-null ui-flags.subjectlist-display value read by SubjectListType.
        /// </summary>
        private static string m_CachedSubjectListType;

        /// <summary>
        /// Reads the setting from the current profile on first use and keeps it; a null result is
        /// read again on the next get, while a cached value is never cleared in this class, so
        /// later profile changes are not picked up. Read errors are swallowed and the cached value,
        /// possibly null, is returned.
        /// </summary>
        public static string SubjectListType
        {
            get
            {
                try
                {
                    if (m_CachedSubjectListType == null)
                    {
                        m_CachedSubjectListType = (string)((IConfigNode)m_userProfilesManager.CurrentProfile.Config).GetValue("ui-flags.subjectlist-display");
                    }
                }
                catch (System.Exception)
                {
                }

                return m_CachedSubjectListType;
            }
        }
        /// <summary>
        /// Settable flag that starts false; this class never reads it.
        /// </summary>
        public static bool StartupAborted{ get; set; } = false;
        /// <summary>
        /// Null until EnsurePersonalDataFoldersExist runs inside the static constructor.
        /// </summary>
        public static IFileSystem FileSystem { get { return m_fileSystem; } }
        public static UserProfileManager UserProfileManager { get { return m_userProfilesManager; } }
        public static Serialization Serialization { get { return m_serialization; } }

        private static UserProfileManager m_userProfilesManager;
        private static IPolygraphDeviceService m_polygraphDeviceService;

        public static IPolygraphDeviceService PolygraphDeviceService { get { return m_polygraphDeviceService; } }
        
        private static Main m_MainForm;
        /// <summary>
        /// Both setter branches store the given value, null included. SafeRaiseEvent checks it for
        /// null, while FocusChanged uses it without a check outside dialogs.
        /// </summary>
        public static Main MainForm
        {
            get
            {
                return m_MainForm;
            }
            set
            {
                if (value == null)
                    m_MainForm = null;
                else
                    m_MainForm = value;
            }
        }

        private static QuestionListMediaWindow m_QuestionForm;
        /// <summary>
        /// Single question window reference, set and cleared by ShowQuestionForm and
        /// HideQuestionForm or by external assignment.
        /// </summary>
        public static QuestionListMediaWindow QuestionForm
        {
            get
            {
                return m_QuestionForm;
            }
            set
            {
                if (value == null)
                    m_QuestionForm = null;
                else
                    m_QuestionForm = value;
            }
        }

        private static VideoWindow m_VideoForm;
        /// <summary>
        /// Read by GatherRunningStats from the timer thread to report whether the video window is
        /// open and visible.
        /// </summary>
        public static VideoWindow VideoForm
        {
            get
            {
                return m_VideoForm;
            }
            set
            {
                if (value == null)
                    m_VideoForm = null;
                else
                    m_VideoForm = value;
            }
        }

        private static AudioPlayerWindow m_audioPlayerWindow = null;
        public static AudioPlayerWindow AudioPlayer
        {
            get
            {
                return m_audioPlayerWindow;
            }
            set
            {
                m_audioPlayerWindow = value;
            }
        }

        private static AudioRecorderWindow m_audioRecordingWindow = null;
        public static AudioRecorderWindow AudioRecordingWindow
        {
            get
            {
                return m_audioRecordingWindow;
            }
            set
            {
                m_audioRecordingWindow = value;
            }
        }

        private static UIElement m_FocusedElement = null;
        /// <summary>
        /// Setting a different element, null included, calls FocusChanged with the previous one to
        /// switch toolbars and raise FocusedElementChanged; assigning the same element again does
        /// nothing. The formatting methods below act on this element, so it must be the RichTextBox
        /// for them to have any effect.
        /// </summary>
        public static UIElement FocusedElement
        {
            get
            {
                return m_FocusedElement;
            }
            set
            {
                if (m_FocusedElement != value)
                {
                    UIElement old = m_FocusedElement;
                    m_FocusedElement = value;
                    FocusChanged(old);
                }
            }
        }

        //window mouse state (is left mouse button down)
        private static bool m_WindowLeftMouseDown = false;
        /// <summary>
        /// Plain flag for the window's left mouse button state; nothing in this class reads it.
        /// </summary>
        public static bool IsWindowLeftMouseDown { get { return m_WindowLeftMouseDown; } set { m_WindowLeftMouseDown = value; } }

        // Last font size connected to formatting options
        private static double m_LastFontSize = 11;
        /// <summary>
        /// This and the two properties below remember the last font size, family and color chosen;
        /// this class only stores them and never applies them.
        /// </summary>
        public static double LastFontSize
        {
            get { return m_LastFontSize; }
            set { m_LastFontSize = value; }
        }

        // Last font face selected
        private static System.Windows.Media.FontFamily m_LastFontFamily = null;
        public static System.Windows.Media.FontFamily LastFontFamily
        {
            get { return m_LastFontFamily; }
            set { m_LastFontFamily = value; }
        }

        // Last font color selected
        private static System.Windows.Media.Brush m_LastFontColor = System.Windows.Media.Brushes.Black;
        public static System.Windows.Media.Brush LastFontColor
        {
            get { return m_LastFontColor; }
            set { m_LastFontColor = value; }
        }

        /// <summary>
        /// Takes the action of setting the currently selected text to bold
        /// 
        /// 
        /// </summary>
        public static void Bold()
        {
            // Toggles on the state of the whole selection: a selection of mixed weights does not
            // report Bold, so a partly bold selection becomes fully bold rather than normal.
            // Nothing happens unless the focused element is a RichTextBox.
            RichTextBox temprichTextBox = m_FocusedElement as RichTextBox;
            System.Windows.Documents.TextSelection selectedText;
            //Sees if the focused element is a RichTextBox and if so it sets the selection to the temprichTextBox selection
            if (temprichTextBox != null)
            {
                selectedText = temprichTextBox.Selection;
                //Checks to see if selectedText font weight is bold and if so, applies the normal weight to it
                if (selectedText.GetPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty).Equals(System.Windows.FontWeights.Bold))
                {
                    selectedText.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Normal);
                }
                //Otherwise, it sets the selectedText property to the bold face
                else
                {
                    selectedText.ApplyPropertyValue(System.Windows.Documents.TextElement.FontWeightProperty, System.Windows.FontWeights.Bold);
                }
            }
        }

        /// <summary>
        /// Sets the selected text to italic.
        /// </summary>
        public static void Italic()
        {
            // Same toggle as Bold applied to FontStyle: only a uniformly italic selection goes
            // back to normal.
            RichTextBox temprichTextBox = m_FocusedElement as RichTextBox;
            System.Windows.Documents.TextSelection selectedText;
            //Checks to see if the focused element is a RichTextBox and if so uses its selection
            if (temprichTextBox != null)
            {
                selectedText = temprichTextBox.Selection;
                //Checks to see if the selected text is italic, and if so it sets the font style to normal
                if (selectedText.GetPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty).Equals(System.Windows.FontStyles.Italic))
                {
                    selectedText.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Normal);
                }
                //Otherwise it sets the selectedTest property to italic font style
                else
                {
                    selectedText.ApplyPropertyValue(System.Windows.Documents.TextElement.FontStyleProperty, System.Windows.FontStyles.Italic);
                }
            }
        }

        /// <summary>
        /// Underlines the selected text
        /// </summary>
        public static void Underline()
        {
            RichTextBox temprichTextBox = m_FocusedElement as RichTextBox;
            System.Windows.Documents.TextSelection selectedText;
            object value;
            //Checks to see if the focused element is a RichTextBox and if so, changes textbox to tempRichTextBox
            if (temprichTextBox != null)
            {
                selectedText = temprichTextBox.Selection;
                //Checks to see if text has an underline
                value = selectedText.GetPropertyValue(System.Windows.Documents.Inline.TextDecorationsProperty);
                if (value == null)
                {
                    //If it's null it causes an underline
                    selectedText.ApplyPropertyValue(System.Windows.Documents.Inline.TextDecorationsProperty, System.Windows.TextDecorations.Underline);
                }
                else if (value.GetType() == typeof(System.Windows.DependencyProperty) && (System.Windows.DependencyProperty)value == System.Windows.DependencyProperty.UnsetValue)
                {
                    selectedText.ApplyPropertyValue(System.Windows.Documents.Inline.TextDecorationsProperty, new TextDecorationCollection());
                }
                else if (value.GetType() == typeof(System.Windows.TextDecorationCollection) && ((System.Windows.TextDecorationCollection)value).Count == 0)
                {
                    // An empty decoration collection is treated as not underlined and gets an
                    // underline.
                    selectedText.ApplyPropertyValue(System.Windows.Documents.Inline.TextDecorationsProperty, System.Windows.TextDecorations.Underline);
                }
                else if (value.GetType() == typeof(System.Windows.TextDecorationCollection) && ((System.Windows.TextDecorationCollection)value).Count > 0)
                {
                    // Any non-empty collection is replaced with an empty one, so other decorations
                    // such as strike-through are removed together with the underline.
                    selectedText.ApplyPropertyValue(System.Windows.Documents.Inline.TextDecorationsProperty, new TextDecorationCollection());
                }
            }
        }

        /// <summary>
        /// Sets the font size of the selected text
        /// </summary>
        public static void FontSize(string size)
        {
            // Acts only when the focused element is a RichTextBox; the size is handed to
            // ApplyPropertyValue as the raw string.
            RichTextBox richTextBox = m_FocusedElement as RichTextBox;
            if (richTextBox != null)
            {
                richTextBox.Selection.ApplyPropertyValue(System.Windows.Documents.TextElement.FontSizeProperty, size);
            }
        }

        /// <summary>
        /// Sets the font color of the selected text from brush
        /// </summary>
        public static void FontColor(Brush color)
        {
            RichTextBox richTextBox = m_FocusedElement as RichTextBox;
            if (richTextBox != null)
            {
                richTextBox.Selection.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, color);
            }
        }

        /// <summary>
        /// Sets the font color of the selected text from color
        /// </summary>
        public static void FontColor(System.Windows.Media.Color color)
        {
            // Wraps the color in a new SolidColorBrush and applies it to the selection the same
            // way as the Brush overload.
            RichTextBox richTextBox = m_FocusedElement as RichTextBox;
            if (richTextBox != null)
            {
                System.Windows.Documents.TextSelection txtRange = richTextBox.Selection;
                System.Windows.Media.SolidColorBrush mySCB = new System.Windows.Media.SolidColorBrush(color);
                txtRange.ApplyPropertyValue(System.Windows.Documents.TextElement.ForegroundProperty, mySCB);
            }
        }

        /// <summary>
        /// Does nothing during a functionality check and shows an error instead when the active
        /// subject needs newer software; SubjectProvider.ActiveSubject is read without a null
        /// check, so an active subject is required.
        /// </summary>
        public static void ShowCameraView(bool directSnapshotMode)
        {
            if (UIContext.CurrentContext.IsFunctionaliltyCheck)
            {
                return;
            }

            if (SubjectProvider.ActiveSubject.Subject.RequiresNewerSoftware)
            {
                NavigationManager.ShowSubjectRequiresNewerVersionError(SubjectProvider.ActiveSubject.Subject, i18n.I18n.tr("cpsproi18n_info_subject_requires_newer_software_cannot_record_video"));
                return;
            }

            MediaHelper.ShowCameraView(directSnapshotMode);
        }

        /// <summary>
        /// Creates and shows the question form if it isn't open
        /// </summary>
        public static void ShowQuestionForm()
        {
            // Only one question window is kept: calling again while the reference is set opens
            // nothing new.
            if (QuestionForm == null)
            {
                QuestionForm = new QuestionListMediaWindow();
                QuestionForm.Show();
            }
        }

        /// <summary>
        /// Closes the question form
        /// </summary>
        public static void HideQuestionForm()
        {
            // Closes the window and drops the reference; a window closed some other way keeps its
            // reference until something sets QuestionForm to null.
            if (QuestionForm != null)
            {
                QuestionForm.Close();
                QuestionForm = null;
            }
        }

        /// <summary>
        /// Adds the path to the recently used folders
        /// </summary>
        public static void AddPathToRUF(string path)
        {
            // An empty path does nothing. Otherwise entries whose folder no longer exists are
            // dropped, earlier duplicates give way to the later entry, the list is cut to five
            // from the front, and the path is added if not already present, leaving at most five
            // entries. The config is saved only when something changed.
            if (path != string.Empty)
            {
                bool configChanged = false;
                IConfig cfg = m_userProfilesManager.CurrentProfile.Config;
                IConfigNode ruf = ((IConfigNode)cfg).GetNode("recently-used-folders");
                if (ruf == null)
                    ruf = cfg.CreateNode("recently-used-folders");
                List<int> prune = new List<int>();
                // The duplicate test strips one trailing backslash and ignores case. Example:
                // existing folders [C:\A, C:\B\, C:\a] mark index 0 when i reaches 2, leaving
                // [C:\B\, C:\a].
                for (int i = 0; i < ruf.Children.Length; ++i)
                {
                    string test = (string)ruf.Children[i].Value;
                    if (test.EndsWith("\\")) test = test.Substring(0, test.Length - 1);
                    if (!Directory.Exists(test))
                    {
                        prune.Add(i);
                    }
                    else
                    {
                        for (int j = 0; j < i; ++j)
                        {
                            string test2 = (string)ruf.Children[j].Value;
                            if (test2.EndsWith("\\")) test2 = test2.Substring(0, test2.Length - 1);
                            if (string.Compare(test2, test, true) == 0)
                            {
                                prune.Add(j);
                            }
                        }
                    }
                }
                if (prune.Count > 0)
                {
                    // An index can be marked more than once, so marks are de-duplicated and
                    // sorted, then removed from highest to lowest so each removal leaves the
                    // remaining indices in place.
                    prune = prune.Distinct().OrderBy(index => index).ToList();
                    for (int i = prune.Count - 1; i >= 0; --i)
                    {
                        ruf.RemoveNode(ruf.Children[prune[i]]);
                    }
                    configChanged = true;
                }

                if (ruf.Children.Length > 5)
                {
                    // Removes from the front of the child list until five entries remain.
                    while (ruf.Children.Length > 5)
                        ruf.RemoveNode(ruf.Children[0]);
                    configChanged = true;
                }

                // The presence test compares full paths without case, so a relative path and its
                // absolute form count as the same folder.
                bool bFound = false;
                foreach (IConfigNode child in ruf.Children)
                {
                    string p1, p2;
                    p1 = System.IO.Path.GetFullPath(child.Value as string);
                    p2 = System.IO.Path.GetFullPath(path);
                    if (string.Compare(p1, p2, true) == 0)
                    {
                        bFound = true;
                        break;
                    }
                }
                if (!bFound)
                    {
                        // Cuts the list to four before inserting so it ends with at most five
                        // entries; the new node gets a GUID name and the Path value type.
                        while (ruf.Children.Length > 4)
                            ruf.RemoveNode(ruf.Children[0]);
                        IConfigNode newPath = ruf.InsertNode(string.Format("{0}", Guid.NewGuid()), ConfigNodeValueType.Path);
                        newPath.Value = path;
                        configChanged = true;
                    }
                if (configChanged)
                    SaveConfiguration();
            }
        }

        /// <summary>
        /// Saves the config file
        /// </summary>
        public static void SaveConfiguration(bool updateDescriptors=false)
        {
            // Saves the current profile config only when it is dirty; if saving fails, asks
            // whether to move to a new profile copied from the current config. Local application
            // settings and the .installer language are then saved on every call, and descriptors
            // update only when a save or profile switch happened and updateDescriptors is true.
            string errMsg = null;
            bool didFileChange = false;

            try
            {
                if (m_userProfilesManager.CurrentProfile.Config.IsDirty)
                {
                    m_userProfilesManager.CurrentProfile.Config.Save();
                    didFileChange = true;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                // Access-denied errors only get their own message text; the rest of the handling
                // is the same for every exception.
                Log.LogError("Access denied saving config.xml", e);
                errMsg = CPSProUI.i18n.I18n.tr("cpsproi18n_global_error_accessing_user_profile");
            }
            catch (System.Exception e)
            {
                Log.LogError("Error saving config.xml", e);
                errMsg = CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_saving_user_profile");
            }

            if (errMsg != null)
            {
                // Only a Yes answer creates the replacement profile; any other answer keeps the
                // current, unsaved profile.
                if (NavigationManager.ShowConfirmation(errMsg, CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_saving_app_config_title")) == MessageBoxResult.Yes)
                {
                    UserProfile newUserProfile = null;
                    try
                    {
                        newUserProfile = m_userProfilesManager.CreateNewProfile();
                        newUserProfile.CopyConfigurationFrom(m_userProfilesManager.CurrentProfile.Config);

                        // Counted as a file change so that descriptors are updated when the caller
                        // asked for it.
                        didFileChange = true;
                    }
                    catch (System.Exception e)
                    {
                        Log.LogError("Error saving config.xml", e);
                        NavigationManager.ShowError(CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_creating_user_profile"), CPSProUI.i18n.I18n.tr("cpsproi18n_general_error_creating_user_profile_title"));
                        newUserProfile = null;
                    }

                    if (newUserProfile != null)
                    {
                        m_userProfilesManager.SelectProfile(newUserProfile);
                    }
                }
            }
            try
            {
                // Runs whether the config was clean, saved or failed, so local settings are
                // written on every call; a failure is only logged.
                LocalApplicationSettingsProvider.Instance.Save();
            }
            catch (Exception e)
            {
                Log.LogError("Error saving to local application settings file", e);
            }

            // Update the .installer file whenever a language is saved, that way the next time the user runs a UI installer, the language will be the last one used.
            try
            {
                var config = m_userProfilesManager.CurrentProfile.Config;
                var uilang = ((IConfigNode)config).GetString("ui-flags.language");
                var installerLang = GetLanguageFromDotInstaller();
                // Writes the .installer only when the profile language is set and differs from the
                // one stored there; a missing .installer gives null here, and
                // UpdateLanguageInDotInstaller then leaves everything as it is.
                if (installerLang != uilang && uilang != null)
                {
                    UpdateLanguageInDotInstaller(uilang);
                }
            }
            catch (Exception e)
            {
                Log.LogError("Error saving UI language configuration in .installer file", e);
            }

            // The static constructor passes true after replacing the stored active id, so
            // descriptors refresh when that save really changed something.
            if (didFileChange && updateDescriptors)
            {
                ActiveConfigProvider.Instance.UpdateDescriptors();
            }
        }
        #endregion

        #region GlobalMethods

        /// <summary>
        /// Returns true if methodName equals the name of any of the first depthLimitToCheck stack
        /// frames, counting this method as frame 0. Frames past the end of the stack come back null
        /// and are skipped, any error gives false, and only the bare name is compared, so
        /// same-named methods in other classes match too.
        /// </summary>
        public static bool IsMethodCallInStack(string methodName, int depthLimitToCheck)
        {
            try
            {
                var methodStack = new StackTrace(true);
                
                if (methodStack.FrameCount > 0)
                {
                    for (int i = 0; i < depthLimitToCheck; i++)
                    {
                        var frame = methodStack.GetFrame(i);
                        if (frame != null && frame.GetMethod().Name == methodName)
                        {
                            return true;
                        }
                    }
                }

            }
            catch (Exception){}
            return false;
        }
        
        /// <summary>
        /// Sets the status bar
        /// </summary>
        public static void SetStatus()
        {
            var textDecoration = new TextDecoration(System.Windows.TextDecorationLocation.Baseline, new Pen(System.Windows.Media.Brushes.SlateGray, .8) { DashStyle = DashStyles.DashDotDot }, 0.1, System.Windows.TextDecorationUnit.FontRenderingEmSize, System.Windows.TextDecorationUnit.FontRecommended);
            var mainWindow = System.Windows.Application.Current.MainWindow;
            // A call from a thread without access to the main window's dispatcher returns without
            // touching the status bar; the decoration built above is simply discarded.
            if (mainWindow != null && !mainWindow.Dispatcher.CheckAccess())
            {
                return;
            }

            // Builds a fresh list of labels for subject, question list, scoresheet, chart,
            // examiner, instrument and recording software, and only swaps them into the status
            // panel at the end.
            SubjectProvider subject = SubjectProvider.ActiveSubject;
            List<System.Windows.Controls.Label> labelOutput = new List<System.Windows.Controls.Label>();

            System.Windows.Thickness mylabels_margin = new System.Windows.Thickness(2, 2, 5, 2);
            System.Windows.Controls.TextBlock text = new System.Windows.Controls.TextBlock();
            System.Windows.Controls.Label mylabel = new System.Windows.Controls.Label();
            mylabel.Margin = mylabels_margin;

            string subjectInfo = i18n.I18n.tr("cpsproi18n_global__statusbarnosubject");
            if (subject != null)
            {
                subjectInfo = subject.FullNameOrIDAndFileName;
            }

            mylabel.Content = text;
            text.Inlines.Add(i18n.I18n.tr("cpsproi18n_global__statusbarsubject"));
            text.Inlines.Add(" ");
            text.Inlines.Add(new Run(subjectInfo));
            text.Inlines.LastInline.TextDecorations.Add(textDecoration);
            labelOutput.Add(mylabel);

            mylabel = new System.Windows.Controls.Label();
            mylabel.Margin = mylabels_margin;
            text = new System.Windows.Controls.TextBlock();
            mylabel.Content = text;
            text.Inlines.Add(i18n.I18n.tr("cpsproi18n_global__statusbarquestions"));
            text.Inlines.Add(" ");
            text.Inlines.Add(new Run(GenerateQuestionListName(UIContext.CurrentContext.ActiveQuestions)));
            text.Inlines.LastInline.TextDecorations.Add(textDecoration);
            labelOutput.Add(mylabel);

            if (UIContext.CurrentContext.HasNumericalScoresheet)
            {
                NumericalScore ns = UIContext.CurrentContext.NumericalScoresheet;
                if (ns != null)
                {
                    text = new System.Windows.Controls.TextBlock();
                    mylabel = new System.Windows.Controls.Label();
                    mylabel.Margin = mylabels_margin;
                    // A scoresheet with an empty name shows the localized new-scoresheet text;
                    // underscores in the name are doubled before display.
                    string score_name = ns.Name != string.Empty ? ns.Name : i18n.I18n.tr("cpsproi18n_global__statusbarscoresheetnew");
                    mylabel.Content = text;
                    text.Inlines.Add(i18n.I18n.tr("cpsproi18n_global__statusbarscoresheet"));
                    text.Inlines.Add(" ");
                    text.Inlines.Add(new Run(score_name.Replace("_", "__")));
                    text.Inlines.LastInline.TextDecorations.Add(textDecoration);
                    labelOutput.Add(mylabel);
                    
                }
            }

            CPSCore.CPS.Chart chart = UIContext.CurrentContext.ActiveChart;
            if (chart != null)
            {
                mylabel = new System.Windows.Controls.Label();
                mylabel.Margin = mylabels_margin;
                
                text = new System.Windows.Controls.TextBlock();
                mylabel.Content = text;
                text.Inlines.Add(i18n.I18n.tr("cpsproi18n_global__statusbarchart"));
                text.Inlines.Add(" ");
                text.Inlines.Add(new Run(GetChartHeaderLabel(chart)));
                text.Inlines.Add(", ");
                // The exam start is shown in the short general format with the full date and time
                // as its tooltip; the decoration goes on this run and on the chart label run two
                // inlines earlier, leaving the comma plain.
                text.Inlines.Add(new Run(chart.ExamStart.ToString("g")) { ToolTip = chart.ExamStart.ToString("f") });
                text.Inlines.LastInline.TextDecorations.Add(textDecoration);
                text.Inlines.LastInline.PreviousInline?.PreviousInline?.TextDecorations.Add(textDecoration);
                labelOutput.Add(mylabel);

                // The examiner label appears only when a name is present; its tooltip puts name,
                // organization and email on separate lines.
                if (!string.IsNullOrWhiteSpace(chart.ExaminerName))
                {
                    text = new System.Windows.Controls.TextBlock();
                    mylabel = new System.Windows.Controls.Label();
                    mylabel.Margin = mylabels_margin;
                    mylabel.Content = text;
                    text.Inlines.Add(i18n.I18n.tr("cpsproi18n_global__statusbarexaminer"));
                    text.Inlines.Add(" ");
                    text.Inlines.Add(new Run(chart.ExaminerName));
                    text.Inlines.LastInline.TextDecorations.Add(textDecoration);
                    mylabel.ToolTip = chart.ExaminerName + "\n" + chart.ExaminerOrganization + "\n" + chart.ExaminerEmail;
                    labelOutput.Add(mylabel);
                }

                mylabel = new System.Windows.Controls.Label();
                mylabel.Margin = mylabels_margin;

                text = new System.Windows.Controls.TextBlock();
                mylabel.Content = text;
                text.Inlines.Add(i18n.I18n.tr("cpsproi18n_global__statusbarrecordinginstrument"));
                text.Inlines.Add(" ");
                text.Inlines.Add(new Run(chart.Instrument.ToString()));
                text.Inlines.LastInline.TextDecorations.Add(textDecoration);

                // The tooltip adds the s/n and fw parts only when those values are not blank.
                mylabel.ToolTip = string.Format("{0} {1}", CPSProUI.i18n.I18n.tr("cpsproi18n_global__statusbarrecordinginstrument"), chart.Instrument) 
                    + (string.IsNullOrWhiteSpace(chart.InstrumentSerialNumber) ? "" : " s/n:" + chart.InstrumentSerialNumber) 
                    + (string.IsNullOrWhiteSpace(chart.InstrumentFirmware) ? "" : ", fw: " + chart.InstrumentFirmware);
                // Takes the first metadata entry starting with created-with= and keeps the text
                // after it; without such an entry no recording software label is added.
                var createdWith = chart.Metadata.FirstOrDefault((string m) => m.StartsWith("created-with="))?.Substring("created-with=".Length);
                labelOutput.Add(mylabel);

                if (createdWith != null)
                {
                    text = new System.Windows.Controls.TextBlock();
                    mylabel = new System.Windows.Controls.Label();
                    mylabel.Margin = mylabels_margin;

                    mylabel.Content = text;
                    text.Inlines.Add(i18n.I18n.tr("cpsproi18n_global__statusbarrecordingsoftware"));
                    text.Inlines.Add(" ");
                    text.Inlines.Add(new Run(createdWith));
                    text.Inlines.LastInline.TextDecorations.Add(textDecoration);
                    labelOutput.Add(mylabel);
                }
            }

            // The panel is cleared and refilled only when MainForm is set, while
            // MediaHelper.UpdateExamInfo runs either way.
            if (MainForm != null)
            {
                MainForm.pnlStatus.Children.Clear();
                foreach (System.Windows.Controls.Label l in labelOutput)
                {
                    MainForm.pnlStatus.Children.Add(l);
                }
            }
            MediaHelper.UpdateExamInfo();
        }

        /// <summary>
        /// Null or the None provider give the localized no-questions text; otherwise the list name
        /// and its active sequence name are joined with a comma.
        /// </summary>
        private static string GenerateQuestionListName(CPS.QuestionListProvider questionListProvider)
        {
            if(questionListProvider == null || questionListProvider == CPS.QuestionListProvider.None)
            {
                return i18n.I18n.tr("cpsproi18n_global__statusbarnoquestions");
            }
            
            return questionListProvider.Name + ", " + questionListProvider.ActiveSequence.Name;
        }

        /// <summary>
        /// Formats the application name and version.
        /// Format:
        /// (productName) (appBuildVersion)
        /// (linkerTimestamp) - This is the date the binary was created
        /// </summary>
        /// <returns></returns>
        public static string GetFormattedAppVersion()
        {
            // Produces two lines, a localized text and v plus the application assembly version,
            // then a localized text and the linker date in short date format, followed by an empty
            // line.
            return string.Format("{0} v{1}\r\n{2} {3}\r\n\r\n", i18n.I18n.tr(""), Assembly.GetAssembly(typeof(App)).GetName().Version, i18n.I18n.tr(""), RetrieveLinkerTimestamp().ToShortDateString());
        }

        /// <summary>
        /// Returns the linker timestamp
        /// </summary>
        /// <returns>A datetime with the linker timestamp</returns>
        private static DateTime RetrieveLinkerTimestamp()
        {
            // Reads the first 2048 bytes of the calling assembly's file; the stream is closed in
            // finally even if the read throws.
            string filePath = System.Reflection.Assembly.GetCallingAssembly().Location;
            byte[] b = new byte[2048];
            System.IO.Stream s = null;

            try
            {
                s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
                s.Read(b, 0, 2048);
            }
            finally
            {
                if (s != null)
                {
                    s.Close();
                }
            }
            // Follows the Windows PE file layout: the 32-bit value at offset 60 locates the PE
            // header, and the 32-bit value eight bytes into that header is taken as seconds since
            // 1970. Both offsets must lie inside the 2048 bytes read.
            int i = BitConverter.ToInt32(b, 60);
            int secondsSince1970 = BitConverter.ToInt32(b, i + 8);
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
            dt = dt.AddSeconds(secondsSince1970);
            // Only the whole-hour part of the local UTC offset is added, so a zone 5 hours 30
            // minutes ahead moves the time by 5 hours.
            dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
            return dt;
        }

        /// <summary>
        /// Gets color brush for question sequence display window
        /// </summary>
        /// <param name="colorful">Whether a colorful view is desired</param>
        /// <param name="isEnabled">Whether the question is a enabled</param>
        /// <param name="type">The question type</param>
        /// <returns>The brush that should be used to paint the sequence window</returns>
        public static System.Windows.Media.Brush GetSequenceColorBrush(bool colorful, bool isEnabled, QuestionType type)
        {
            // Disabled questions and a null type share one brush in both modes, EndOfChart and
            // StartOfChart are black and any other type is transparent. The colorful mode gives
            // each question type its own brush, while the plain mode keeps only the Control and
            // Relevant brushes and draws SacrificeRelevant, Other, Symptomatic and Neutral with
            // the disabled brush; each call creates a new SolidColorBrush.
            if (colorful)
            {
                if (!isEnabled || type == null)
                {
                    return new SolidColorBrush(Color.FromRgb(150, 150, 150));
                }
                else if (type == QuestionType.Control)
                {
                    return new SolidColorBrush(Color.FromRgb(139, 197, 63));
                }
                else if (type == QuestionType.Relevant)
                {
                    return new SolidColorBrush(Color.FromRgb(236, 28, 36));
                }
                else if (type == QuestionType.SacrificeRelevant)
                {
                    return new SolidColorBrush(Color.FromRgb(239,108,168));
                }
                else if (type == QuestionType.Other)
                {
                    return new SolidColorBrush(Color.FromRgb(246, 146, 30));
                }
                else if (type == QuestionType.Symptomatic)
                {
                    return new SolidColorBrush(Color.FromRgb(255, 217, 0));
                }
                else if (type == QuestionType.Neutral)
                {
                    return new SolidColorBrush(Color.FromRgb(0, 173, 238));
                }
                else if (type == QuestionType.EndOfChart)
                {
                    return System.Windows.Media.Brushes.Black;
                }
                else if (type == QuestionType.StartOfChart)
                {
                    return System.Windows.Media.Brushes.Black;
                }
                else
                {
                    return System.Windows.Media.Brushes.Transparent;
                }
            }
            else
            {
                if (!isEnabled || type == null)
                {
                    return new SolidColorBrush(Color.FromRgb(150, 150, 150));
                }
                else if (type == QuestionType.Control)
                {
                    return new SolidColorBrush(Color.FromRgb(139, 197, 63));
                }
                else if (type == QuestionType.Relevant)
                {
                    return new SolidColorBrush(Color.FromRgb(236, 28, 36));
                }
                else if (type == QuestionType.SacrificeRelevant)
                {
                    return new SolidColorBrush(Color.FromRgb(150, 150, 150));
                }
                else if (type == QuestionType.Other)
                {
                    return new SolidColorBrush(Color.FromRgb(150, 150, 150));
                }
                else if (type == QuestionType.Symptomatic)
                {
                    return new SolidColorBrush(Color.FromRgb(150, 150, 150));
                }
                else if (type == QuestionType.Neutral)
                {
                    return new SolidColorBrush(Color.FromRgb(150, 150, 150));
                }
                else if (type == QuestionType.EndOfChart)
                {
                    return System.Windows.Media.Brushes.Black;
                }
                else if (type == QuestionType.StartOfChart)
                {
                    return System.Windows.Media.Brushes.Black;
                }
                else
                {
                    return System.Windows.Media.Brushes.Transparent;
                }
            }
        }

        /// <summary>
        /// This is just a helper function to generate a chart header label for the dataview section of the UI.
        /// 
        /// Ideally, the actual chart should contain a LabelGenerated or Label information as well as the
        /// typeGenerated information and UI elements should use these properties when they need to draw headers.
        /// 
        /// </summary>
        /// <param name="chart"></param>
        /// <param name="charts"></param>
        /// <returns></returns>
        public static string GetChartHeaderLabel(Chart chart, IEnumerable<Chart> charts)
        {
            // Prefers the chart's own label; otherwise numbers it by its 1-based position in
            // charts as found with Equals, so the third entry gives the localized chart text with
            // 3. A chart missing from charts falls back to its ChartId.
            if(chart.Label != null)
            {
                return chart.Label;
            }

            int index = 1;

            foreach (Chart c in charts)
            {
                if (chart.Equals(c))
                {
                    return i18n.I18n.tr("cpsproi18n_universal__chart_space", index.ToString());
                }
                index++;
            }

            return i18n.I18n.tr("cpsproi18n_universal__chart_space", chart.ChartId);
        }

        /// <summary>
        /// This is just a helper function to generate a chart header label for the dataview section of the UI.
        /// 
        /// Ideally, the actual chart should contain a LabelGenerated or Label information as well as the
        /// typeGenerated information and UI elements should use these properties when they need to draw headers.
        /// 
        /// </summary>
        /// <param name="chart"></param>
        /// <returns></returns>
        public static string GetChartHeaderLabel(Chart chart)
        {
            // Uses the chart's Index plus one instead of searching a list: Index 0 gives 1.
            if (chart.Label != null)
            {
                return chart.Label;
            }

            return i18n.I18n.tr("cpsproi18n_universal__chart_space", (chart.Index + 1).ToString());
        }

        /// <summary>
        /// This is just a helper function to generate a chart header label for the dataview section of the UI.
        /// 
        /// Ideally, the actual chart should contain a LabelGenerated or Label information as well as the
        /// typeGenerated information and UI elements should use these properties when they need to draw headers.
        /// 
        /// </summary>
        /// <param name="chartId"></param>
        /// <returns></returns>
        public static string GetChartHeaderLabel(string chartId)
        {
            // Without a subject, or when no chart of the active subject has this id, the id itself
            // fills the chart text. While a subject is loaded, chartId.Equals is called, so
            // chartId must not be null.
            if(UIContext.CurrentContext.HasSubject)
            {
                foreach (Chart chart in SubjectProvider.ActiveSubject.Charts)
                {
                    if(chartId.Equals(chart.ChartId))
                    {
                        if (chart.Label != null)
                        {
                            return chart.Label;
                        }

                        return i18n.I18n.tr("cpsproi18n_universal__chart_space", (chart.Index + 1).ToString());
                    }
                }
            }

            return i18n.I18n.tr("cpsproi18n_universal__chart_space", chartId);
        }

        /// <summary>
        /// Sets the language from local config. Falls back to the default (from .installer file) if the language id is invalid
        /// </summary>
        public static void SetLanguageFromConfig()
        {
            // Flat table read in groups of three: language name, language code, font action; both
            // entries use ChangeToNormalFont. The config value is compared with the name, not the
            // code, ignoring case, so only English or Spanish select a language.
            var options = new object[]{ "Spanish", "es", new Action(ChangeToNormalFont),
                                        "English", "en", new Action(ChangeToNormalFont)
            };
            int optionStride = 3;

            // Sync config with whatever the installer says the language should be (no .installer file: the config keeps its language;
            // the profile upgrade makes the node an Enum, which refuses null)
            var installerLanguage = GetLanguageFromDotInstaller();
            // A language found in .installer overwrites the profile value before it is read below.
            if (installerLanguage != null)
                ((IConfigNode)m_userProfilesManager.CurrentProfile.Config).SetValue("ui-flags.language", installerLanguage);

            try
            {
                // A null config value makes ToString throw; that lands in the catch below as a
                // logged error and the language stays unchanged.
                string uilang = (((IConfigNode)m_userProfilesManager.CurrentProfile.Config).GetValue("ui-flags.language")).ToString();
                bool found = false;

                if (!string.IsNullOrEmpty(uilang))
                {
                    for (int i = 0; i < options.Length; i += optionStride)
                    {
                        string locale = (string)options[i];
                        if (string.Compare(uilang, locale, true) == 0)
                        {
                            string code = (string)options[i + 1];
                            Action fontOption = (Action)options[i + 2];
                            i18n.I18n.ChangeLanguage(code);
                            fontOption();
                            found = true;
                            logger.Info("UI language set to {0} from config", locale);
                            Log.LogMessage("UI language set to " + locale + " from config");
                            break;
                        }
                    }
                }

                // An unmatched value leaves I18n on its current language and logs that code as the
                // fallback.
                if (!found)
                {
                    logger.Warn("UI language could not be set from config ({0}). Falling back to: [{1}]", uilang, i18n.I18n.GetCurrentLanguageCode());
                    Log.LogMessage("UI language could not be set from config (" + uilang + "). Falling back to: [" + i18n.I18n.GetCurrentLanguageCode() + "]");
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Error setting language from config");
                Log.LogError("Error setting language from config", e);
            }
        }

        /// <summary>
        /// Sets the font size from the configuration
        /// </summary>
        public static void SetFontSizeFromConfig()
        {
            try
            {
                // A missing setting defaults to medium; a non-string value makes the cast throw
                // and is silently ignored, as are errors from ChangeFontSize.
                string fontsize = (string)((IConfigNode)m_userProfilesManager.CurrentProfile.Config).GetValue("ui-flags.font-size", "medium");
                if (!string.IsNullOrWhiteSpace(fontsize))
                {
                    ChangeFontSize(fontsize);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sets font to unicode compatible font
        /// </summary>
        public static void ChangeToUnicodeFont()
        {
            // Sets Courier on the application's main window and, when it is loaded, on MainForm's
            // main menu.
            if (System.Windows.Application.Current.MainWindow != null)
            {
                System.Windows.Application.Current.MainWindow.FontFamily = new System.Windows.Media.FontFamily("Courier");
            }

            if (MainForm != null && MainForm.mnuMainMenu != null)
            {
                MainForm.mnuMainMenu.FontFamily = new System.Windows.Media.FontFamily("Courier");

            }
        }

        /// <summary>
        /// Sets font to Main window control font
        /// </summary>
        public static void ChangeToWindowFont(System.Windows.Controls.Control elementToChange)
        {
            if (System.Windows.Application.Current.MainWindow != null && elementToChange != null)
            {
                elementToChange.FontFamily = System.Windows.Application.Current.MainWindow.FontFamily;
            }
        }

        /// <summary>
        /// Reflection overload for objects that are not Controls: copies the main window's font
        /// family into any public FontFamily property; types without one, or a setter that throws,
        /// are ignored.
        /// </summary>
        public static void ChangeToWindowFont(object elementToChange)
        {
            if (System.Windows.Application.Current.MainWindow != null && elementToChange != null)
            {
                try
                {
                    System.Reflection.PropertyInfo prop = elementToChange.GetType().GetProperty("FontFamily");
                    if (prop != null)
                    {
                        prop.SetValue(elementToChange, System.Windows.Application.Current.MainWindow.FontFamily, null);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        
        /// <summary>
        /// Sets font to normal window font
        /// </summary>
        public static void ChangeToNormalFont()
        {
            // SetLanguageFromConfig calls this for both languages; it resets only the main
            // window's family to Tahoma.
            if (System.Windows.Application.Current.MainWindow != null)
            {
                System.Windows.Application.Current.MainWindow.FontFamily = new System.Windows.Media.FontFamily("Tahoma");
            }
        }

        /// <summary>
        /// Sets fontname to font name
        /// </summary>
        public static void ChangeFont(string fontname)
        {
            //Overrides the default font of text elements and tool tips
            try
            {
                // Overriding metadata changes the default font for every TextElement and ToolTip
                // in the process. WPF accepts one override per type, so a repeat call throws here
                // and is only logged, leaving those defaults at the first font while the main
                // window font below still changes.
                System.Windows.Documents.TextElement.FontFamilyProperty.OverrideMetadata(typeof(System.Windows.Documents.TextElement), new FrameworkPropertyMetadata { DefaultValue = new System.Windows.Media.FontFamily(fontname) });
                System.Windows.Controls.Control.FontFamilyProperty.OverrideMetadata(typeof(System.Windows.Controls.ToolTip), new FrameworkPropertyMetadata { DefaultValue = new System.Windows.Media.FontFamily(fontname) });
                
            }
            catch (System.Exception x)
            {
                Log.Debug("Exception", x.ToString());
            }
            if(System.Windows.Application.Current.MainWindow != null)
            {
                if (!string.IsNullOrWhiteSpace(fontname))
                {
                    System.Windows.Application.Current.MainWindow.FontFamily = new System.Windows.Media.FontFamily(fontname);
                }
            }
        }

        /// <summary>
        /// Sets font size priority based upon the double number passed in
        /// </summary>
        public static void ChangeFontSize(double fontsize)
        {
            // Applies any double directly to the main window, without the checks the string
            // overload makes.
            if (System.Windows.Application.Current.MainWindow != null)
            {
                System.Windows.Application.Current.MainWindow.FontSize = fontsize;
            }
        }

        /// <summary>
        /// Sets font size priority based upon the string value selected: choices include medium, large, small, or any number
        /// </summary>
        public static void ChangeFontSize(string fontsizename)
        {
            // Names map to fixed sizes, ignoring case: medium 11, large 14, small 9. Other text is
            // parsed with the current culture and used if positive, otherwise 11: 16 gives 16,
            // while -3 or abc give 11. A null name or no main window does nothing.
            if (System.Windows.Application.Current.MainWindow != null)
            {
                if (fontsizename != null)
                {
                    //Sets the font size based on the string bassed into the method
                    switch (fontsizename.ToLower())
                    {
                        case "medium":
                            System.Windows.Application.Current.MainWindow.FontSize = 11;
                            break;
                        case "large":
                            System.Windows.Application.Current.MainWindow.FontSize = 14;
                            break;
                        case "small":
                            System.Windows.Application.Current.MainWindow.FontSize = 9;
                            break;
                        default:
                            //Tries to set the fontsize based on a number value
                            try
                            {
                                double try_fontize = System.Convert.ToDouble(fontsizename);
                                if (!double.IsNaN(try_fontize) && try_fontize > 0)
                                {
                                    System.Windows.Application.Current.MainWindow.FontSize = try_fontize;
                                }
                                else
                                {
                                    System.Windows.Application.Current.MainWindow.FontSize = 11;
                                }
                            }
                            catch (System.Exception)
                            {
                                System.Windows.Application.Current.MainWindow.FontSize = 11;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks toolbar states for the newly focused element from the current navigation context,
        /// then raises FocusedElementChanged. Outside dialogs MainForm is called without a null
        /// check, so it must be set whenever focus changes there.
        /// </summary>
        private static void FocusChanged(UIElement old)
        {
            // Inside a rich text edit dialog only that dialog's toolbar changes: a RichTextBox
            // gets the rich text toolbar and anything else, null included, disables and hides its
            // buttons. Other dialogs change no toolbar.
            if (NavigationManager.IsInDialog)
            {
                if (NavigationManager.CurrentDialogIsRichTextEditor)
                {
                    RichTextEditDialog dialog = (RichTextEditDialog)NavigationManager.CurrentDialog;

                    if (m_FocusedElement == null)
                    {
                        dialog.DisableAllToolbarButtons();
                        dialog.HideAllToolbarButtons();
                    }
                    else if (FocusedElement is RichTextBox)
                    {
                        dialog.SetToolbarForRichText();
                    }
                    else
                    {
                        dialog.DisableAllToolbarButtons();
                        dialog.HideAllToolbarButtons();
                    }
                }
            }
            else // some other window type in the video form, or in the main form
            {
                // On the subject profile page a ChartControl gets the chart edit toolbar and any
                // other element, null included, the play toolbar.
                if (NavigationManager.CurrentContentIsSubjectProfile)
                {
                    if (FocusedElement is ChartControl)
                    {
                        MainForm.SetToolbarForChartEdit();
                    }
                    else
                    {
                        MainForm.SetToolbarForPlay();
                    }
                }
                else if (NavigationManager.CurrentContentIsSubjectList)
                {
                    // The subject list always gets its own toolbar; on the run chart page the
                    // toolbars are left alone and focus is moved back to the page itself.
                    MainForm.SetToolbarForSubjectList();
                }
                else if (NavigationManager.CurrentContentIsRunChart)
                {
                    ((UIElement)NavigationManager.CurrentContentPage).Focus();
                }
                else if (NavigationManager.CurrentContentIsQuestionEditor)
                {
                    // In the question editor, nothing focused with a subject loaded keeps the play
                    // toolbar; a DataGrid gets edit, combined with play when a subject is loaded;
                    // other elements hide everything and then restore play if a subject is loaded.
                    if (m_FocusedElement == null && UIContext.CurrentContext.HasSubject)
                    {
                        MainForm.SetToolbarForPlay();
                    }
                    else if (m_FocusedElement == null)
                    {
                        MainForm.DisableAllToolbarButtons();
                        MainForm.HideAllToolbarButtons();
                    }
                    else if (FocusedElement is RichTextBox)
                    {
                        MainForm.SetToolbarForRichText();
                    }
                    else if (FocusedElement is DataGrid)
                    {
                        if (UIContext.CurrentContext.HasSubject)
                        {
                            MainForm.SetToolbarForPlayAndEdit();
                        }
                        else
                        {
                            MainForm.SetToolbarForEdit();
                        }
                    }
                    else
                    {
                        MainForm.DisableAllToolbarButtons();
                        MainForm.HideAllToolbarButtons();
                        if (UIContext.CurrentContext.HasSubject)
                        {
                            MainForm.SetToolbarForPlay();
                        }
                    }
                }
                else
                {
                    // On every other page rich text gets its toolbar, a DataGrid the edit toolbar,
                    // and null, a ComboBox or anything else disables and hides all buttons.
                    if (m_FocusedElement == null)
                    {
                        MainForm.DisableAllToolbarButtons();
                        MainForm.HideAllToolbarButtons();
                    }
                    else if (FocusedElement is RichTextBox)
                    {
                        MainForm.SetToolbarForRichText();
                    }
                    else if (FocusedElement is ComboBox)
                    {
                        MainForm.DisableAllToolbarButtons();
                        MainForm.HideAllToolbarButtons();
                    }
                    else if (FocusedElement is DataGrid)
                    {
                        MainForm.SetToolbarForEdit();
                    }
                    else
                    {
                        MainForm.DisableAllToolbarButtons();
                        MainForm.HideAllToolbarButtons();
                    }
                }
            }
            // Raised after every branch, carrying the element from before the change and the
            // current one.
            SafeRaiseEvent<MutationEventArgs>(FocusedElementChanged, null, new MutationEventArgs(old, m_FocusedElement));
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Fail handler registered by the static constructor; it logs only the message and
        /// exception and ignores the title, support email and customer info.
        /// </summary>
        private class UEHandlingFailHandler : IFailHandler
        {
            public void Fail(string title, string message, string supportEmail, System.Exception e, object customerInfo)
            {
                Log.LogError(message, e);
            }

        }

        #endregion
    }

}
