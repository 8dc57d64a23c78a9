/*
 * Exposes the last functionality check as bindable dependency properties, read from and written to
 * metadata strings of the form "x-fn-chk::key=value" on a dedicated functionality-check subject.
 * The single instance is created in the static constructor after the properties are registered.
 * Its constructor reads Subject, whose getter loads the subject lazily from the current profile
 * and parses the metadata again on every access. CheckExists becomes true only when chart-id,
 * last-check, examiner and sensor-types entries are all found. UpdateFunctionalityCheckInformation
 * rewrites or adds those four entries from a new chart, saves the subject and sets the properties
 * directly.
 */
using System;
using System.Linq;

using System.Windows;
using Prinonia.Core.Config;
using Prinonia.Core;
using CPSCore.CPS;
using CPSProUI.PageControls;
using Prinonia.Core.IO;

namespace CPSProUI.Providers 
{
    public class FunctionalityCheckProvider : DependencyObject
    {
        /// <summary>
        /// Assigned last in the static constructor, after every property is registered.
        /// </summary>
        private static FunctionalityCheckProvider _instance;
        private FunctionalityCheckSubject _fnCheckSubject;
        
        public static readonly DependencyProperty CheckExistsProperty;
        public static readonly DependencyProperty LastCheckDateProperty;
        public static readonly DependencyProperty LastCheckExaminerProperty;
        public static readonly DependencyProperty LastCheckSensorInfoProperty;

        // this is needed to avoid a DependencyProperty static constructor exception
        // where Instance is referenced both here and in ActionBarPage
        static FunctionalityCheckProvider()
        {
            CheckExistsProperty = DependencyProperty.Register(nameof(CheckExists), typeof(bool), typeof(FunctionalityCheckProvider), new PropertyMetadata(false));
            // The default date is the moment of registration, and it is shown until a last-check
            // entry is parsed.
            LastCheckDateProperty = DependencyProperty.Register(nameof(LastCheckDate), typeof(DateTime), typeof(FunctionalityCheckProvider), new PropertyMetadata(DateTime.Now));
            LastCheckExaminerProperty = DependencyProperty.Register(nameof(LastCheckExaminer), typeof(string), typeof(FunctionalityCheckProvider), new PropertyMetadata("--"));
            LastCheckSensorInfoProperty = DependencyProperty.Register(nameof(LastCheckSensorInfo), typeof(string), typeof(FunctionalityCheckProvider), new PropertyMetadata("--"));
            // Must come after the registrations, because the constructor reads Subject, which sets
            // these properties.
            _instance = new FunctionalityCheckProvider();
        }

        public static FunctionalityCheckProvider Instance => _instance;
        public FunctionalityCheckSubject Subject
        {
            get
            {
                if (_fnCheckSubject == null)
                {
                    // Loading is retried only while the field is null. Once loaded, the subject
                    // stays cached, so a later profile change does not reload it here. Anything
                    // that is not a FunctionalityCheckSubject becomes null through the as cast.
                    _fnCheckSubject = CPSCore.CPS.Subject.GetFunctionalityCheckSubject(Global.Serialization, Global.UserProfileManager.CurrentProfile.Config) as FunctionalityCheckSubject;
                }
                if (_fnCheckSubject == null)
                    CheckExists = false;
                else
                {
                    // parse the subject's metadata to find the fields we're looking for
                    bool chart_exists = false;
                    bool examiner_exists = false;
                    bool last_ck_exists = false;
                    bool sensors_exists = false;
                    try
                    {
                        // Entries are scanned from last to first, so when a key appears more than
                        // once, the entry earliest in the list is processed last and its value
                        // wins.
                        for (int i = _fnCheckSubject.MetadataCount - 1; i >= 0; i--)
                        {
                            string mtd = _fnCheckSubject.GetMetadata(i);
                            if (mtd.StartsWith("x-fn-chk::last-check", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // "x-fn-chk::last-check" is 20 characters long, so the remainder
                                // is "=value" with optional spaces. For example,
                                // "x-fn-chk::last-check = v" gives "v". The other keys strip 18 or
                                // 22 characters, their own prefix lengths.
                                string val = mtd.Substring(20).Trim();
                                if (val.StartsWith("="))
                                    val = val.Substring(1).Trim();
                                if (val.Length > 0)
                                {
                                    // The parse result is ignored. A string that fails to parse
                                    // stores DateTime.MinValue and still counts as an existing
                                    // last check.
                                    DateTime.TryParse(val, out DateTime result);
                                    LastCheckDate = result;
                                    last_ck_exists = true;
                                }
                            }
                            else if (mtd.StartsWith("x-fn-chk::examiner", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string val = mtd.Substring(18).Trim();
                                if (val.StartsWith("="))
                                    val = val.Substring(1).Trim();
                                // The examiner counts as present even when its value is empty.
                                LastCheckExaminer = val;
                                examiner_exists = true;
                            }
                            else if (mtd.StartsWith("x-fn-chk::sensor-types", StringComparison.InvariantCultureIgnoreCase))
                            {
                                sensors_exists = true;
                                string val = mtd.Substring(22).Trim();
                                if (val.StartsWith("="))
                                    val = val.Substring(1).Trim();

                                var vals = val.Split(',');
                                // Splitting and rejoining puts ", " between items, so "a,b"
                                // becomes "a, b". Spaces already present are kept, so "a, b"
                                // becomes "a,  b".
                                LastCheckSensorInfo = string.Join(", ", vals);
                            }
                            else if (mtd.StartsWith("x-fn-chk::chart-id", StringComparison.InvariantCultureIgnoreCase))
                            {
                                string val = mtd.Substring(18).Trim();
                                if (val.StartsWith("="))
                                    val = val.Substring(1).Trim();
                                if (val.Length > 0)
                                {
                                    // The chart id only has to be non-empty; its value is not
                                    // stored.
                                    chart_exists = true;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception ends the scan early, and keys found before it still count
                        // toward CheckExists.
                        Console.WriteLine(ex.Message);
                        // keep going
                    }
                    // All four keys must have been found.
                    CheckExists = chart_exists && last_ck_exists && examiner_exists && sensors_exists;
                }
                return _fnCheckSubject;
            }
        }
        private FunctionalityCheckProvider()
        {
            // Reading Subject performs the load and the metadata parse that set the initial
            // property values.
            var l = Subject;
        }

        public void UpdateFunctionalityCheckInformation(Chart newChart, string sensorTypes)
        {
            FunctionalityCheckSubject fnc_subject = Subject;

            bool chart_newkey = true, ltcheck_newkey = true, examiner_newkey = true, sensors_newkey = true;

            // Every existing entry for the four keys is overwritten at its own index, including
            // duplicates.
            for (int i = fnc_subject.MetadataCount - 1; i >= 0; i--)
            {
                string mtd = fnc_subject.GetMetadata(i);
                if (mtd.StartsWith("x-fn-chk::last-check", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The creation time is formatted with the current culture, which is what
                    // DateTime.TryParse in the Subject getter reads back.
                    fnc_subject.SetMetadata(i, $"x-fn-chk::last-check={newChart.Created}");
                    ltcheck_newkey = false;
                }
                else if (mtd.StartsWith("x-fn-chk::examiner", StringComparison.InvariantCultureIgnoreCase))
                {
                    fnc_subject.SetMetadata(i, $"x-fn-chk::examiner={newChart.ExaminerName}");
                    examiner_newkey = false;
                }
                else if (mtd.StartsWith("x-fn-chk::sensor-types", StringComparison.InvariantCultureIgnoreCase))
                {
                    fnc_subject.SetMetadata(i, $"x-fn-chk::sensor-types={sensorTypes}");
                    sensors_newkey = false;
                }
                else if (mtd.StartsWith("x-fn-chk::chart-id", StringComparison.InvariantCultureIgnoreCase))
                {
                    fnc_subject.SetMetadata(i, $"x-fn-chk::chart-id={newChart.ChartId}");
                    chart_newkey = false;
                }
            }

            // Keys not found in the scan are written with index -1 instead of an existing
            // position.
            if (ltcheck_newkey)
            {
                fnc_subject.SetMetadata(-1, $"x-fn-chk::last-check={newChart.Created}");
            }

            if (examiner_newkey)
            {
                fnc_subject.SetMetadata(-1, $"x-fn-chk::examiner={newChart.ExaminerName}");
            }

            if (sensors_newkey)
            {
                fnc_subject.SetMetadata(-1, $"x-fn-chk::sensor-types={sensorTypes}");
            }

            if (chart_newkey)
            {
                fnc_subject.SetMetadata(-1, $"x-fn-chk::chart-id={newChart.ChartId}");
            }

            // Saved in the CPSpro2010 serializer format before the displayed properties change.
            fnc_subject.Save(SerializerKind.CPSpro2010);

            // The properties are set straight from the arguments, so the sensor info appears
            // exactly as passed, without the ", " rejoining the getter applies.
            LastCheckExaminer = newChart.ExaminerName;
            LastCheckDate = newChart.Created;
            LastCheckSensorInfo = sensorTypes;

            CheckExists = true; // now one does exist.
        }

        public bool CheckExists
        {
            get { return (bool)GetValue(CheckExistsProperty); }
            set { SetValue(CheckExistsProperty, value); }
        }

        public DateTime LastCheckDate
        {
            get { return (DateTime)GetValue(LastCheckDateProperty); }
            set { SetValue(LastCheckDateProperty, value); }
        }

        public string LastCheckExaminer
        {
            get { return (string)GetValue(LastCheckExaminerProperty); }
            set { SetValue(LastCheckExaminerProperty, value); }
        }

        public string LastCheckSensorInfo
        {
            get { return (string)GetValue(LastCheckSensorInfoProperty); }
            set { SetValue(LastCheckSensorInfoProperty, value); }
        }
    }
}
