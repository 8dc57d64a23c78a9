/*
 * Holds the video capture settings as typed properties with built-in defaults, and stores them as
 * appSettings key/value pairs in a standalone .config file. Each property setter raises IsDirty
 * only when the new value differs, so the flag reports unsaved edits. Load opens the mapped file,
 * reflects over the public properties and converts each stored string to int, bool or string
 * according to the property's type. Save walks the same properties and writes each value back
 * under its property name. Construct with a path, or with null for the default beside the
 * assembly, then call Load before reading and Save after edits.
 */
using System;
using System.IO;
using System.Linq;
using System.Configuration;
using System.Reflection;
using NLog;

namespace Prinonia.Video
{
    /// <summary>
    /// Property names double as the appSettings keys, so renaming a public property changes the key
    /// it reads and writes. Values stored under the old name are then ignored by Load and left as
    /// they are by Save.
    /// </summary>
    public class ConfigurationWrapper
    {
        #region static
        private static readonly ILogger logger = LogManager.GetCurrentClassLogger();
        #endregion
        /// <summary>
        /// Assigned only in the constructor and read by both Load and Save, so both methods always
        /// target the same file.
        /// </summary>
        private string configFilePath;

        #region Public Properties
        /// <summary>
        /// Set to true by any property setter whose value actually changes, and cleared only at the
        /// end of a Load that completes without an exception. Save does not clear it. Because it is
        /// itself a public property, Load and Save also treat it as a setting stored under the key
        /// IsDirty.
        /// </summary>
        public bool IsDirty { get; private set; }

        /// <summary>
        /// Follows the change-tracking pattern shared by every property below. Assigning an equal
        /// value leaves IsDirty as it was: setting 1 on a fresh instance changes nothing, while
        /// setting 2 marks the settings dirty.
        /// </summary>
        public int VideoQuality 
        {
            get
            {
                return _videoQuality;
            }
            set
            {
                if (_videoQuality != value)
                {
                    _videoQuality = value;
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// Default kept when the file has no VideoQuality key, or when Load stops before it reaches
        /// this property.
        /// </summary>
        private int _videoQuality = 1;

        public int CameraLayout 
        {
            get
            {
                return _cameraLayout;
            }
            set
            {
                if (_cameraLayout != value)
                {
                    _cameraLayout = value;
                    IsDirty = true;
                }
            }
        }
        private int _cameraLayout = 0;

        public bool ShowDate
        {
            get
            {
                return _showDate;
            }
            set
            {
                if (_showDate != value)
                {
                    _showDate = value;
                    IsDirty = true;
                }
            }
        }
        private bool _showDate = true;

        public bool ShowTime
        {
            get
            {
                return _showTime;
            }
            set
            {
                if (_showTime != value)
                {
                    _showTime = value;
                    IsDirty = true;
                }
            }
        }
        private bool _showTime = true;

        public bool ShowQTag
        {
            get
            {
                return _showQTag;
            }
            set
            {
                if (_showQTag != value)
                {
                    _showQTag = value;
                    IsDirty = true;
                }
            }
        }
        private bool _showQTag = true;

        public bool ShowQText
        {
            get
            {
                return _showQText;
            }
            set
            {
                if (_showQText != value)
                {
                    _showQText = value;
                    IsDirty = true;
                }
            }
        }
        private bool _showQText = true;

        public bool ShowColourSyncQs
        {
            get
            {
                return _showColourSyncQs;
            }
            set
            {
                if (_showColourSyncQs != value)
                {
                    _showColourSyncQs = value;
                    IsDirty = true;
                }
            }
        }
        private bool _showColourSyncQs = true;

        public bool ShowSessionID
        {
            get
            {
                return _showSessionID;
            }
            set
            {
                if (_showSessionID != value)
                {
                    _showSessionID = value;
                    IsDirty = true;
                }
            }
        }
        private bool _showSessionID = true;

        public bool ShowExaminee
        {
            get
            {
                return _showExaminee;
            }
            set
            {
                if (_showExaminee != value)
                {
                    _showExaminee = value;
                    IsDirty = true;
                }
            }
        }
        private bool _showExaminee = true;

        public bool ShowExaminer
        {
            get
            {
                return _showExaminer;
            }
            set
            {
                if (_showExaminer != value)
                {
                    _showExaminer = value;
                    IsDirty = true;
                }
            }
        }
        private bool _showExaminer = true;

        public bool ShowChartInfo
        {
            get
            {
                return _showChartInfo;
            }
            set
            {
                if (_showChartInfo != value)
                {
                    _showChartInfo = value;
                    IsDirty = true;
                }
            }
        }
        private bool _showChartInfo = true;

        public bool MakeTopMost
        {
            get
            {
                return _makeTopMost;
            }
            set
            {
                if (_makeTopMost != value)
                {
                    _makeTopMost = value;
                    IsDirty = true;
                }
            }
        }
        private bool _makeTopMost = true;

        public bool AllowExaminerBookmarks
        {
            get
            {
                return _allowExaminerBookmarks;
            }
            set
            {
                if (_allowExaminerBookmarks != value)
                {
                    _allowExaminerBookmarks = value;
                    IsDirty = true;
                }
            }
        }
        private bool _allowExaminerBookmarks = true;

        public bool AllowAutomaticQuestionBookmarks
        {
            get
            {
                return _allowAutomaticQuestionBookmarks;
            }
            set
            {
                if (_allowAutomaticQuestionBookmarks != value)
                {
                    _allowAutomaticQuestionBookmarks = value;
                    IsDirty = true;
                }
            }
        }
        private bool _allowAutomaticQuestionBookmarks = true;

        /// <summary>
        /// String comparison here is by value and case-sensitive, so changing "B" to "b" marks the
        /// settings dirty.
        /// </summary>
        public string BookmarkHotkey
        {
            get
            {
                return _bookmarkHotkey;
            }
            set
            {
                if (_bookmarkHotkey != value)
                {
                    _bookmarkHotkey = value;
                    IsDirty = true;
                }
            }
        }
        private string _bookmarkHotkey = "B";

        public string TextCam1Label
        {
            get
            {
                return _textCam1Label;
            }
            set
            {
                if (_textCam1Label != value)
                {
                    _textCam1Label = value;
                    IsDirty = true;
                }
            }
        }
        private string _textCam1Label = "Cam 1";

        public string TextCam2Label
        {
            get
            {
                return _textCam2Label;
            }
            set
            {
                if (_textCam2Label != value)
                {
                    _textCam2Label = value;
                    IsDirty = true;
                }
            }
        }
        private string _textCam2Label = "Cam 2";

        public string TextCam3Label
        {
            get
            {
                return _textCam3Label;
            }
            set
            {
                if (_textCam3Label != value)
                {
                    _textCam3Label = value;
                    IsDirty = true;
                }
            }
        }
        private string _textCam3Label = "Cam 3";

        public string Camera1Name
        {
            get
            {
                return _camera1Name;
            }
            set
            {
                if (_camera1Name != value)
                {
                    _camera1Name = value;
                    IsDirty = true;
                }
            }
        }
        /// <summary>
        /// The name and GUID of every device default to the literal text "None", and they keep that
        /// value when the file lacks these keys.
        /// </summary>
        private string _camera1Name = "None";

        public string Camera1GUID
        {
            get
            {
                return _camera1GUID;
            }
            set
            {
                if (_camera1GUID != value)
                {
                    _camera1GUID = value;
                    IsDirty = true;
                }
            }
        }
        private string _camera1GUID = "None";

        /// <summary>
        /// The four stream indices default to 0, 1, 2 and 3 for camera 1, camera 2, camera 3 and
        /// the microphone, so a fresh instance gives each device a distinct index. The setter
        /// accepts any int, including duplicates and negatives.
        /// </summary>
        public int Camera1StreamIndex
        {
            get
            {
                return _camera1StreamIndex;
            }
            set
            {

                if (_camera1StreamIndex != value)
                {
                    _camera1StreamIndex = value;
                    IsDirty = true;
                }
            }
        }
        private int _camera1StreamIndex = 0;

        public string Camera2Name
        {
            get
            {
                return _camera2Name;
            }
            set
            {
                if (_camera2Name != value)
                {
                    _camera2Name = value;
                    IsDirty = true;
                }
            }
        }
        private string _camera2Name = "None";

        public string Camera2GUID
        {
            get
            {
                return _camera2GUID;
            }
            set
            {
                if (_camera2GUID != value)
                {
                    _camera2GUID = value;
                    IsDirty = true;
                }
            }
        }
        private string _camera2GUID = "None";

        public int Camera2StreamIndex
        {
            get
            {
                return _camera2StreamIndex;
            }
            set
            {
                if (_camera2StreamIndex != value)
                {
                    _camera2StreamIndex = value;
                    IsDirty = true;
                }
            }
        }
        private int _camera2StreamIndex = 1;

        public string Camera3Name
        {
            get
            {
                return _camera3Name;
            }
            set
            {
                if (_camera3Name != value)
                {
                    _camera3Name = value;
                    IsDirty = true;
                }
            }
        }
        private string _camera3Name = "None";

        public string Camera3GUID
        {
            get
            {
                return _camera3GUID;
            }
            set
            {
                if (_camera3GUID != value)
                {
                    _camera3GUID = value;
                    IsDirty = true;
                }
            }
        }
        private string _camera3GUID = "None";

        public int Camera3StreamIndex
        {
            get
            {
                return _camera3StreamIndex;
            }
            set
            {
                if (_camera3StreamIndex != value)
                {
                    _camera3StreamIndex = value;
                    IsDirty = true;
                }
            }
        }
        private int _camera3StreamIndex = 2;

        public string MicrophoneName
        {
            get
            {
                return _microphoneName;
            }
            set
            {
                if (_microphoneName != value)
                {
                    _microphoneName = value;
                    IsDirty = true;
                }
            }
        }
        private string _microphoneName = "None";

        public string MicrophoneGUID
        {
            get
            {
                return _microphoneGUID;
            }
            set
            {
                if (_microphoneGUID != value)
                {
                    _microphoneGUID = value;
                    IsDirty = true;
                }
            }
        }
        private string _microphoneGUID = "None";

        public int MicrophoneStreamIndex
        {
            get
            {
                return _microphoneStreamIndex;
            }
            set
            {
                if (_microphoneStreamIndex != value)
                {
                    _microphoneStreamIndex = value;
                    IsDirty = true;
                }
            }
        }
        private int _microphoneStreamIndex = 3;

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ConfigurationWrapper(string configPath)
        {
            // A null path resolves to VideoCaptureSettings.config in the directory of the
            // executing assembly. A non-null path is used exactly as given.
            configFilePath = configPath ?? Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VideoCaptureSettings.config");
        }
        #endregion

        #region Load and Save Configuration

        /// <summary>
        /// Load the configuration
        /// </summary>
        public void Load()
        {
            try
            {
                logger.Info("Loading configuration file from: {0}", configFilePath);

                // Mapping the file by name opens it as a standalone exe-level configuration,
                // separate from the application's own config file.
                var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
                var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                // GetProperties returns the public properties, IsDirty among them, so every one of
                // them is looked up by its own name as a key.
                foreach (var prop in this.GetType().GetProperties())
                {
                    var setting = config.AppSettings.Settings[prop.Name];
                    // A missing key leaves the property at its current value, which is either the
                    // default or whatever was assigned before Load.
                    if (setting != null)
                    {
                        // Convert value to the correct type before setting
                        if (prop.PropertyType == typeof(int))
                        {
                            // A value that is not numeric throws FormatException, and a value
                            // outside the int range throws OverflowException. Either one ends the
                            // loop and jumps to the catch block.
                            prop.SetValue(this, Convert.ToInt32(setting.Value)); // Convert string to int
                        }
                        else if (prop.PropertyType == typeof(bool))
                        {
                            // Convert.ToBoolean accepts "true" or "false" in any letter case,
                            // which matches the "True"/"False" that Save writes. Anything else,
                            // such as "1", throws FormatException.
                            prop.SetValue(this, Convert.ToBoolean(setting.Value)); // Convert string to bool
                        }
                        else
                        {
                            // Strings are assigned exactly as stored, including the empty string
                            // that Save writes for a null value.
                            prop.SetValue(this, setting.Value); // Default for string and other types
                        }
                    }
                }

                // Every setter in the loop above flags IsDirty when the loaded value differs from
                // the default. Without this reset, a freshly loaded configuration would report
                // unsaved changes.
                IsDirty = false;
            }
            catch (Exception e)
            {
                logger.Warn(e, "CAUGHT IF CONFIG FILE DOESN'T EXIST - LoadConfigFromFile");
                // Any failure, whether in opening the file or converting a value, arrives here
                // with the loop cut short. Properties already read keep their loaded values, and
                // IsDirty was not reset, so it is true if any of them changed. In that case the
                // current values, loaded and default mixed, are written back through Save.
                if (configFilePath != null && IsDirty)
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// Save the configuration to the XML file
        /// </summary>
        public void Save()
        {
            try
            {
                logger.Info("Saving configuration file");

                var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configFilePath };
                // The file is reopened on every Save, so keys in it that match no property stay as
                // they are.
                var config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);

                foreach (var prop in this.GetType().GetProperties())
                {
                    // A null property value is stored as an empty string. Bools become
                    // "True"/"False" and ints their decimal text, which are the forms Load
                    // converts back.
                    var value = prop.GetValue(this)?.ToString() ?? string.Empty;
                    var setting = config.AppSettings.Settings[prop.Name];
                    if (setting != null)
                    {
                        setting.Value = value;
                    }
                    else
                    {
                        // A key is added the first time a property is saved, so a file without
                        // entries receives every property on its first Save.
                        config.AppSettings.Settings.Add(prop.Name, value);
                    }
                }

                // Minimal mode writes only the properties whose values differ from inherited
                // values.
                config.Save(ConfigurationSaveMode.Minimal);
            }
            catch (Exception e)
            {
                // Errors are only logged. The caller gets no exception or return value to detect a
                // failed save, and IsDirty keeps its value.
                logger.Error(e);
            }
        }

        #endregion

    }
}
