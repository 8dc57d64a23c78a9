/*
 * Keeps per-user, per-machine application settings in a plain "name = value" text file under the
 * local application data folder, exposed through a single shared instance. The constructor fixes
 * the folder, imports a settings file from the v2 folder when none exists yet, and seeds defaults.
 * It then calls Load, so values in the file replace those defaults. Load only fills properties
 * from the file, while Save rewrites the whole file from the current properties, the current user
 * profile and the running assembly's version.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;

namespace CPSProUI.Providers
{
    public class LocalApplicationSettingsProvider
    {
        /// <summary>
        /// Created by the static initializer, so the constructor, with its file access and possible
        /// import, runs once and no later than the first use of Instance.
        /// </summary>
        private static LocalApplicationSettingsProvider _instance = new LocalApplicationSettingsProvider();
        private readonly string _settingsFile;

        public static LocalApplicationSettingsProvider Instance
        {
            get
            {
                return _instance;
            }
        }

        private LocalApplicationSettingsProvider()
        {
            // The running assembly's major version picks the folder, and its full version is what
            // Save records.
            Assembly executingAssembly = typeof(App).Assembly;

            SettingsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Examco\\CPS\\Fusion\\");

            // Major versions above 1 get their own subfolder: version 3.x stores settings under
            // ...\v3\, while 1.x uses the base folder.
            if (executingAssembly.GetName().Version.Major > 1)
            {
                SettingsDirectory = SettingsDirectory + "v" + executingAssembly.GetName().Version.Major.ToString() + "\\";
            }

            if (!Directory.Exists(SettingsDirectory))
            {
                // CreateDirectory also creates any missing intermediate folders, so the
                // constructor works on a first run for a new user.
                Directory.CreateDirectory(SettingsDirectory);
            }

            _settingsFile = Path.Combine(SettingsDirectory, ".localappsettings");

            // set default values
            this.ImportProfilesFrom = null;

            string importedFromValue = null;
            // The import is attempted only when this version's file is absent, so existing
            // settings are never overwritten by it.
            if (!File.Exists(_settingsFile))
            {
                importedFromValue = ImportFusion2DotXSettings();
            }

            // initialize settings that have no "valid" default values (keep starting value of non-nullable types for known starting values)
            LastRunVersion = new Version(0, 0);
            SubjectListSortCriteria = "";
            SubjectListSortAscending = true;
            MostRecentNewVersionNotification = DateTime.MinValue;

            Load();

            // After an import, the origin marker and a false profiles-imported flag are applied
            // after Load, overriding whatever the copied file held, and are written straight back.
            // Save needs Global.UserProfileManager to have a current profile at this point.
            if (importedFromValue != null)
            {
                ImportedFrom = importedFromValue;
                Fusion2ProfilesImported = false;
                Save();
            }
        }

        private string ImportFusion2DotXSettings()
        {
            // Looks only in the fixed v2 folder. On success it copies the file to this version's
            // path, points ImportProfilesFrom at the profiles folder under roaming application
            // data, and returns "2.x;" followed by the source folder. It returns null when nothing
            // is found.
            string importPathCandidate = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Examco\\CPS\\Fusion\\v2\\");
            if (Directory.Exists(importPathCandidate))
            {
                string importFileCandidate = Path.Combine(importPathCandidate, ".localappsettings");
                if (File.Exists(importFileCandidate))
                {
                    // Copies with overwrite set to true; the destination is known to be missing
                    // when this runs from the constructor.
                    File.Copy(importFileCandidate, _settingsFile, true);
                    ImportProfilesFrom = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Examco\\CPS\\Fusion\\profiles");
                    this.Fusion2ProfilesImported = false;
                    return "2.x;" + importPathCandidate;
                }
            }
            return null;
        }

        public void Load()
        {
            if (File.Exists(this.SettingsFile))
            {
                // FileShare.ReadWrite lets the read succeed while another handle has the file open
                // for writing.
                using (FileStream fs = File.Open(this.SettingsFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        for (string line = sr.ReadLine(); line != null; line = sr.ReadLine())
                        {
                            if (!line.StartsWith("#") && line.Contains("="))
                            {
                                string settingName = line.Substring(0, line.IndexOf("="));
                                string settingValue = line.Substring(settingName.Length + 1).Trim();
                                settingName = settingName.Trim().ToLowerInvariant();
                                // Unknown names fall to default and are ignored. Each case
                                // swallows parse errors, so a bad value leaves the property at its
                                // previous value rather than stopping the load.
                                switch (settingName)
                                {
                                    case ("active-profile"):
                                        try
                                        {
                                            this.ActiveProfileID = settingValue;
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case ("last-run-time"):
                                        try
                                        {
                                            // Dates use the XML round-trip format, which keeps the
                                            // DateTime kind and matches how Save writes them.
                                            this.LastRunTime = XmlConvert.ToDateTime(settingValue, XmlDateTimeSerializationMode.RoundtripKind);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case ("last-run-version"):
                                        try
                                        {
                                            this.LastRunVersion = new Version(settingValue);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case ("subject-list-sort-criteria"):
                                        try
                                        {
                                            this.SubjectListSortCriteria = settingValue;
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case ("subject-list-sort-ascending"):
                                        try
                                        {
                                            this.SubjectListSortAscending = Boolean.Parse(settingValue);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case ("analog-polygraph-mode"):
                                        try
                                        {
                                            this.SoftwareAnalogMode = Boolean.Parse(settingValue);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case ("profiles-imported"):
                                        try
                                        {
                                            this.Fusion2ProfilesImported = Boolean.Parse(settingValue);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case ("settings-imported-from"):
                                        try
                                        {
                                            this.ImportedFrom = settingValue;
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    case ("polygraphreportsdotcom-account"):
                                        try
                                        {
                                            this.PolygraphReportsAccount = settingValue;
                                        }
                                        catch
                                        {
                                        }
                                        break;

                                    case ("polygraphreportsdotcom-auth-token"):
                                        try
                                        {
                                            this.PolygraphReportsAuthToken = settingValue;
                                        }
                                        catch
                                        {
                                        }
                                        break;

                                    case ("polygraphreportsdotcom-auth-exp"):
                                        try
                                        {
                                            this.PolygraphReportsAuthTokenExpiration = XmlConvert.ToDateTime(settingValue, XmlDateTimeSerializationMode.RoundtripKind);
                                        }
                                        catch
                                        {
                                        }
                                        break;

                                    case ("most-recent-new-version-notification-time"):
                                        try
                                        {
                                            this.MostRecentNewVersionNotification = XmlConvert.ToDateTime(settingValue, XmlDateTimeSerializationMode.RoundtripKind);
                                        }
                                        catch
                                        {
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public string ActiveProfileID
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the version read from the file; Save does not write this property but the running
        /// assembly's version instead.
        /// </summary>
        public Version LastRunVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Likewise, Save writes the current time, not this value.
        /// </summary>
        public DateTime LastRunTime
        {
            get;
            set;
        }

        public string SubjectListSortCriteria
        {
            get;
            set;
        }

        public bool SubjectListSortAscending
        {
            get;
            set;
        }

        public bool SoftwareAnalogMode
        {
            get;
            set;
        }

        /// <summary>
        /// Save writes null as an empty value, which Load reads back as an empty string rather than
        /// null.
        /// </summary>
        public string ImportedFrom
        {
            get;
            set;
        }

        public bool Fusion2ProfilesImported
        {
            get;
            set;
        }

        public string PolygraphReportsAccount
        {
            get;
            set;
        }

        /// <summary>
        /// Written together with the token's expiration, and only when not null.
        /// </summary>
        public string PolygraphReportsAuthToken
        {
            get;
            set;
        }

        public DateTime PolygraphReportsAuthTokenExpiration
        {
            get;
            set;
        }

        /// <summary>
        /// Set once in the constructor and always ends with a path separator.
        /// </summary>
        public string SettingsDirectory
        {
            get;
        }

        public string SettingsFile
        {
            get
            {
                return _settingsFile;
            }
        }

        /// <summary>
        /// Non-null only after an import during this run; it is not stored in the settings file.
        /// </summary>
        public string ImportProfilesFrom
        {
            get;
            private set;
        }

        /// <summary>
        /// DateTime.MinValue means no notification has been recorded; Save omits the key in that
        /// case.
        /// </summary>
        public DateTime MostRecentNewVersionNotification
        {
            get;
            set;
        }

        public void Save()
        {
            // FileMode.Create truncates any existing file, so every save replaces the whole
            // content; FileShare.None blocks other handles while writing.
            using (StreamWriter sw = new StreamWriter(File.Open(this.SettingsFile, FileMode.Create, FileAccess.Write, FileShare.None)))
            {
                sw.WriteLine("#localappsettings/2.0");
                sw.WriteLine("### This file is automatically generated. Do not modify manually.");
                sw.WriteLine("### Specific settings for this windows user profile, and this machine.");
                sw.WriteLine("");

                sw.Write("active-profile = ");
                sw.WriteLine(Global.UserProfileManager.CurrentProfile.ProfileID);

                sw.Write("last-run-time = ");
                sw.WriteLine(XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.RoundtripKind));

                sw.Write("last-run-version = ");
                sw.WriteLine(typeof(App).Assembly.GetName().Version);

                sw.Write("subject-list-sort-criteria = ");
                sw.WriteLine(this.SubjectListSortCriteria);

                // Booleans are written as True or False, which Boolean.Parse in Load accepts.
                sw.Write("subject-list-sort-ascending = ");
                sw.WriteLine(this.SubjectListSortAscending);

                sw.Write("analog-polygraph-mode = ");
                sw.WriteLine(this.SoftwareAnalogMode);

                sw.Write("settings-imported-from = ");
                sw.WriteLine(this.ImportedFrom);

                sw.Write("profiles-imported = ");
                sw.WriteLine(this.Fusion2ProfilesImported);

                // Optional keys are written only when set; when a key is absent, Load leaves the
                // matching property at its constructor default.
                if (MostRecentNewVersionNotification > DateTime.MinValue)
                {
                    sw.Write("most-recent-new-version-notification-time = ");
                    sw.WriteLine(XmlConvert.ToString(this.MostRecentNewVersionNotification, XmlDateTimeSerializationMode.RoundtripKind));
                }
                
                if (this.PolygraphReportsAccount != null)
                {
                    sw.Write("polygraphreportsdotcom-account = ");
                    sw.WriteLine(this.PolygraphReportsAccount);
                }
                
                if (this.PolygraphReportsAuthToken != null)
                {
                    sw.Write("polygraphreportsdotcom-auth-token = ");
                    sw.WriteLine(this.PolygraphReportsAuthToken);

                    // The expiration is written with the token even if it was never loaded, in
                    // which case it is DateTime's default value.
                    sw.Write("polygraphreportsdotcom-auth-exp = ");
                    sw.WriteLine(XmlConvert.ToString(this.PolygraphReportsAuthTokenExpiration, XmlDateTimeSerializationMode.RoundtripKind));
                }
            }
        }
    }
}
