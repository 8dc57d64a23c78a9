/*
 * Keeps the UI state tied to the active subject: the active chart, channel, question list,
 * numerical scoresheet and the chart view whose selection is forwarded. One static instance exists
 * at a time. NotifySubjectChanged deactivates it, disposes scoresheets, purges the file monitor,
 * clears the focused element and builds a fresh instance. The constructor picks up
 * SubjectProvider.ActiveSubject. It then resolves the active question list through a hidden
 * "active_question_list" pointer file in the subject directory, first moving a legacy
 * "QuestionList.ques" into the "questionlists" folder. Chart, channel and scoresheet changes are
 * published as MutationEventArgs carrying old and new values, and most of them also refresh
 * Global.SetStatus.
 */
using CPSCore;
using CPSCore.CPS;
using CPSProUI.ChartController;
using CPSProUI.Commands;
using CPSProUI.Controls;
using CPSProUI.EventArguments;
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.QuestionEditor;
using CPSProUI.QuestionEditor.Model;
using CPSProUI.Reporting;
using CPSProUI.SequenceManagement;
using NLog;
using NLog.Fluent;
using Prinonia;
using Prinonia.Controls;
using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.Media;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Analysis;
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Markup;

namespace CPSProUI
{
    /// <summary>
    /// Provides a context in which are available various members of the application, tied to the Active Subject.
    /// When the active subject changes, this context is reinitialized with the new instances.
    /// </summary>
    public class UIContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Each Mutation event carries the previous and the new value. ActiveChannelChanged is
        /// raised with a null sender, while ActiveChartChanged and ActiveNumericalScoresheetChanged
        /// are raised with this context as sender.
        /// </summary>
        public event EventHandler<EventArguments.MutationEventArgs> ActiveNumericalScoresheetChanged;
        public event EventHandler<EventArguments.MutationEventArgs> ActiveChannelChanged;
        public event EventHandler<EventArguments.MutationEventArgs> ActiveChartChanged;
        public event EventHandler<System.EventArgs> ChartSelectionChanged;

        /// <summary>
        /// Created only when a non-empty subject was active at construction and loading the
        /// question list did not throw. Otherwise it stays null, so callers must handle null.
        /// </summary>
        public QuestionStageManager QuestionStageManager { get; private set; }

        /// <summary>
        /// Panel layout flags live per context. They are therefore lost on a subject change,
        /// because the new instance starts from the constructor's defaults.
        /// </summary>
        public bool IsNumericalScorePanelExpanded { get; set; }
        public double LastNumericalScorePanelWidth { get; set; }
        public bool IsNumericalScorePanelScoresheetDetailsExpanded { get; set; }
        public bool IsNumericalScorePanelChartDetailsExpanded { get; set; }
        public bool IsNumericalScorePanelLegendExpanded { get; set; }

        /// <summary>
        /// Reads the static SubjectProvider.ActiveSubject, not the provider captured in
        /// _activeSubjectProvider. The question list methods test this and then dereference the
        /// captured field.
        /// </summary>
        public bool HasSubject { get { return SubjectProvider.ActiveSubject != null && SubjectProvider.ActiveSubject.Subject != null; } }
        public bool IsFunctionaliltyCheck
        {
            get { return SubjectProvider.ActiveSubject != null && SubjectProvider.ActiveSubject.Subject is FunctionalityCheckSubject; }
        }

        public SignalDescriptor ActiveChannel
        {
            get
            {
                return m_ActiveChannel;
            }

            set
            {
                // Only a change of reference raises the event, so assigning the current channel
                // again notifies nobody.
                if (m_ActiveChannel != value)
                {
                    var oldValue = m_ActiveChannel;
                    m_ActiveChannel = value;
                    Global.SafeRaiseEvent(ActiveChannelChanged, null, new EventArguments.MutationEventArgs(oldValue, m_ActiveChannel));
                }
            }
        }

        /// <summary>
        /// Captured once in the constructor and set to null by Deactivate. Chart, question list and
        /// scoresheet operations act on this provider rather than on the global one.
        /// </summary>
        private SubjectProvider _activeSubjectProvider;
        public CPSCore.CPS.Chart ActiveChart
        {
            get { return m_activeChart; }
            set
            {
                // The value is accepted only if it appears in the subject's Charts by ==
                // comparison. Any other value, null included, resolves to null and clears the
                // active chart. For example, assigning a chart from another subject while chart A
                // is active raises ActiveChartChanged from A to null.
                var newActive = default(CPSCore.CPS.Chart);
                if ((_activeSubjectProvider?.Charts != null))
                {
                    foreach (var chart in _activeSubjectProvider.Charts)
                    {
                        if (chart == value)
                        {
                            newActive = chart;
                            break;
                        }
                    }
                }

                ActivateChartInternal(newActive);
            }
        }

        public void SetFirstChartActive()
        {
            // The field is cleared without raising an event, so the activation below always sees a
            // change. Its event therefore reports a null old value even when chart 0 was already
            // active. If chart 0 is missing, the chart ends up null and no event fires.
            if (m_activeChart != null) m_activeChart = null;

            if (_activeSubjectProvider != null && _activeSubjectProvider.GetChart(0) != null)
                ActivateChartInternal(_activeSubjectProvider.GetChart(0));
        }

        /// <summary>
        /// Throws IndexOutOfRangeException whenever there is no provider or GetChart yields null
        /// for the index. No bounds check is made here.
        /// </summary>
        public void SetActiveChartByIndex(int index)
        {
            if (_activeSubjectProvider != null)
            {
                CPSCore.CPS.Chart oWord = _activeSubjectProvider.GetChart(index);
                if(oWord != null)
                {
                    ActivateChartInternal(oWord);
                    return;
                }
            }

            throw new IndexOutOfRangeException("The requested chart is not available for this subject!");
        }

        /// <summary>
        /// Compares by reference, and updates the field before raising the event, so handlers that
        /// read ActiveChart see the new chart. The status is refreshed only after the handlers have
        /// run.
        /// </summary>
        private void ActivateChartInternal(CPSCore.CPS.Chart newChart)
        {
            if (newChart != m_activeChart)
            {
                CPSCore.CPS.Chart oldChart = m_activeChart;
                m_activeChart = newChart;
                Global.SafeRaiseEvent(ActiveChartChanged, this, new CPSProUI.EventArguments.MutationEventArgs(oldChart, m_activeChart));
                Global.SetStatus();
            }
        }

        /// <summary>
        /// Starts as the None sentinel, not null, and that sentinel is what means "no question
        /// list".
        /// </summary>
        private QuestionListProvider m_ActiveQuestions = QuestionListProvider.None;
        public QuestionListProvider ActiveQuestions
        {
            get
            {
                return m_ActiveQuestions;
            }
            set
            {
                // Null is mapped to None, so assigning null and assigning None have the same
                // effect.
                var newActive = value ?? QuestionListProvider.None;
                if (m_ActiveQuestions != newActive)
                {
                    // Unhooks from the outgoing list first, so it stops triggering status
                    // refreshes once it is no longer active.
                    if (m_ActiveQuestions != null)
                    {
                        m_ActiveQuestions.PropertyChanged -= HandleActiveQuestionsPropertyChanged;
                    }

                    m_ActiveQuestions = newActive;

                    // The path is persisted to the pointer file only for a real list on a real
                    // subject. In the constructor this rewrites the same path that
                    // GetActiveQuestionList just read.
                    if (m_ActiveQuestions != QuestionListProvider.None)
                    {
                        if (_activeSubjectProvider != null && _activeSubjectProvider != SubjectProvider.Empty)
                        {
                            SetActiveQuestionListPath(_activeSubjectProvider, m_ActiveQuestions.Path);
                        }
                    }

                    if (m_ActiveQuestions != null)
                    {
                        m_ActiveQuestions.PropertyChanged += HandleActiveQuestionsPropertyChanged;
                    }
                    OnPropertyChanged("ActiveQuestions");
                    Global.SetStatus();
                }
            }
        }

        /// <summary>
        /// Only a change of the list's ActiveSequence refreshes the status; other property changes
        /// are ignored.
        /// </summary>
        void HandleActiveQuestionsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveSequence")
            {
                Global.SetStatus();
            }
        }
        
        private SignalDescriptor m_ActiveChannel;
        private CPSCore.CPS.Chart m_activeChart;

        /// <summary>
        /// The provider is captured before ActiveQuestions is assigned because that setter reads
        /// _activeSubjectProvider. The focus handler is subscribed first, and Deactivate removes
        /// it.
        /// </summary>
        private UIContext(UserProfileManager profileManager, ISerialization serialization, IFileSystem fileSystem)
        {
            _profileManager = profileManager;
            _serialization = serialization;
            _fileSystem = fileSystem;
            Global.FocusedElementChanged += GlobalFocusedElementChangedHandler;
            _activeSubjectProvider = SubjectProvider.ActiveSubject;

            try
            {
                if (_activeSubjectProvider != null && _activeSubjectProvider != SubjectProvider.Empty)
                {
                    // This call can move and rename a legacy question list file on disk, and it
                    // can delete the file if it has no name.
                    var ql = GetActiveQuestionList();
                    if (ql == null)
                    {
                        // A null result is reported to the user, then treated as "no list", so
                        // construction continues.
                        NavigationManager.ShowError(I18n.tr("cpsproi18n_error_loading_activesubject_question_list"), I18n.tr("cpsproi18n_global__general_error_title"));

                        ql = QuestionListProvider.None;
                    }
                    ActiveQuestions = ql;
                    // Built after ActiveQuestions is set, so the stage manager sees the resolved
                    // list. It is skipped when an exception is thrown above.
                    QuestionStageManager = new QuestionStageManager(this);
                }
                else
                {
                    ActiveQuestions = QuestionListProvider.None;
                }
            }
            catch (Exception ex)
            {
                // Any failure during question list setup leaves the context usable with no active
                // list. The error is logged and shown along with its stack trace.
                ActiveQuestions = QuestionListProvider.None;

                Log.Debug("Exception", "Error Occured: \n\n" + ex.Message + "\n\n" + ex.StackTrace);

                NavigationManager.ShowError(string.Format(I18n.tr("cpsproi18n_general_dialog_error_message"), ex.Message, ex.StackTrace), I18n.tr("cpsproi18n_general_error_dialog_title"));
            }

            // No scoresheet is loaded during construction; one becomes active only through
            // SelectNumericalScoresheet.
            m_numericalScoresheet = null;

            IsNumericalScorePanelChartDetailsExpanded = true;
            IsNumericalScorePanelScoresheetDetailsExpanded = true;
            IsNumericalScorePanelLegendExpanded = false;
        }

        /// <summary>
        /// Tears down this instance without raising any change events: the chart is cleared
        /// silently and the scoresheet is disposed. The focus handler is unsubscribed last. Because
        /// mCurrentChart is static, clearing it here also clears it for whichever instance comes
        /// next.
        /// </summary>
        private void Deactivate()
        {
            QuestionStageManager?.Unload();
            QuestionStageManager = null;
            LastNumericalScorePanelWidth = -1;
            IsNumericalScorePanelExpanded = false;

            if (mCurrentChart != null)
            {
                mCurrentChart.SelectionChanged -= mCurrentChart_SelectionChanged;
                mCurrentChart = null;
            }

            if (m_activeChart != null) m_activeChart = null;

            if (_activeSubjectProvider != null)
            {
                _activeSubjectProvider = null;
            }

            NumericalScoresheetCleanup();
            Global.FocusedElementChanged -= GlobalFocusedElementChangedHandler;
        }

        /// <summary>
        /// The current sheet is saved first, because replacing it via SelectNumericalScoresheet
        /// neither saves nor disposes the outgoing instance.
        /// </summary>
        public void RenameActiveScoresheet(string newName)
        {
            //make sure the model is saved, so we don't lose changes made in the UI and saved with the original model.
            CheckScoresheetIsDirty();

            var activeScoresheet = NumericalScoresheet;

            if (activeScoresheet != null)
            {
                var renamedSheet = default(NumericalScore);

                // Nothing happens unless the sheet's CPSpro2010 file exists on disk; in that case
                // the rename silently does nothing.
                if (System.IO.File.Exists(activeScoresheet.GetFullPath(SerializerKind.CPSpro2010)))
                {
                    //ensure the new name ends with the correct extension...
                    string fileExtension = System.IO.Path.GetExtension(activeScoresheet.GetFullPath(SerializerKind.CPSpro2010));
                    // The extension is stripped if present and appended once below. For example,
                    // "Week2" and "Week2" with the sheet's extension both produce Week2 plus that
                    // extension, in the sheet's current folder.
                    if (newName.EndsWith(fileExtension))
                    {
                        newName = newName.Substring(0, newName.Length - fileExtension.Length);
                    }
                    //and that we don't have weird path issues...
                    string newPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(activeScoresheet.GetFullPath(SerializerKind.CPSpro2010)), newName);
                    newPath += fileExtension;

                    //move the file..
                    System.IO.File.Move(activeScoresheet.GetFullPath(SerializerKind.CPSpro2010), newPath);

                    //re-read the saved model. This is really stupid,
                    //but the model instance will become invalidated after the save operation below.
                    renamedSheet = activeScoresheet.GetSerializer(SerializerKind.CPSpro2010).Deserialize(newPath);
                    // The freshly deserialized sheet has to be attached to this context's
                    // serialization, profile configuration and subject before it can be saved.
                    renamedSheet.AssignToContainerObject(_serialization, _profileManager.CurrentProfile.Config, _activeSubjectProvider.Subject);

                    //then, re-save the model with the appropriate name - we MUST do this before re-selecting the model below.
                    renamedSheet.Name = System.IO.Path.GetFileNameWithoutExtension(newPath);
                    // Marks the sheet dirty so that Save writes it under the new name.
                    renamedSheet.IsDirty = true;
                    renamedSheet.Save(SerializerKind.CPSpro2010);

                    //reload the scoresheet
                    SelectNumericalScoresheet(renamedSheet);

                    // Persists the subject model, which by now records the renamed sheet as active
                    // through CheckScoresheetIsDirty in the setter.
                    _activeSubjectProvider.SaveModel();
                }
            }
        }

        /// <summary>
        /// Returns the UIContext for the current Active Subject
        /// </summary>
        public static UIContext CurrentContext
        {
            // Returns whichever instance is current. A reference held across a subject change
            // points at the deactivated instance, whose provider is null.
            get
            {
                return _inst;
            }
        }

        /// <summary>
        /// Raised when the Active Subject has changed, with a subjectModel that storesthe instances that are set up for the provided subject.
        /// </summary>
        /// <param name="previousSubjectProvider"></param>
        /// <param name="newSubjectProvider"></param>
        public static void NotifySubjectChanged(SubjectProvider previousSubjectProvider,
                                                SubjectProvider newSubjectProvider)
        {
            // The new context reads SubjectProvider.ActiveSubject in its constructor, so that
            // property must already refer to the new subject when this runs. Deactivating first
            // removes the old focus handler before the new instance adds its own.
            _inst.Deactivate();
            ScoringManager.Manager.DisposeAllScoresheets();

            //ensure no files are listed as being open after subject change...
            Global.FileSystem.FileSystemMonitor.Purge();

            // This runs after the old handler is unsubscribed and before the new instance
            // subscribes.
            Global.FocusedElement = null;

            //Build a new UIContext for the new subject
            _inst = new UIContext(Global.UserProfileManager, Global.Serialization, Global.FileSystem);

            // reset signal indicator menu options
            Global.SetStatus();
        }

        /// <summary>
        /// Built during type initialization from whatever subject is active at that moment, which
        /// may be SubjectProvider.Empty.
        /// </summary>
        private static UIContext _inst = new UIContext(Global.UserProfileManager, Global.Serialization, Global.FileSystem);

        /// <summary>
        /// Returns without saving when the list has no path. After saving, the subject's question
        /// lists are refreshed only if none of them has a FullPath equal to the path, ignoring
        /// case. A newly saved file is thereby picked up, while a list already known is left alone.
        /// </summary>
        private void SaveQuestionList(QuestionListProvider ql)
        {
            if (string.IsNullOrWhiteSpace(ql?.Path)) return; // if path is null or empty or whitespace

            ql.Save();
            
            if (_activeSubjectProvider?.QuestionLists != null)
            {
                bool changed = false;
                foreach (var q in _activeSubjectProvider.QuestionLists)
                {
                    if (string.Compare(q.FullPath, ql.Path, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        changed = true;
                        break;
                    }
                }

                if (!changed)
                {
                    _activeSubjectProvider.RefreshQuestionLists();
                }
            }
        }

        /// <summary>
        /// Follows the same steps as SaveQuestionList, checking against the captured provider.
        /// </summary>
        private void SaveNewQuestionList(SubjectProvider subjectProvider, QuestionListProvider ql)
        {
            if (string.IsNullOrWhiteSpace(ql?.Path)) return; // if path is null or empty or whitespace

            ql.Save();
            
            if (_activeSubjectProvider?.QuestionLists != null)
            {
                bool changed = false;
                foreach (var q in _activeSubjectProvider.QuestionLists)
                {
                    if (string.Compare(q.FullPath, ql.Path, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        changed = true;
                        break;
                    }
                }

                if (!changed)
                {
                    _activeSubjectProvider.RefreshQuestionLists();
                }
            }
        }

        /// <summary>
        /// Resolves the list to load in three steps: migrate the legacy file, read the pointer or
        /// fall back to the first file in the folder, then load that file. It returns None when
        /// there is no subject or no usable path.
        /// </summary>
        private QuestionListProvider GetActiveQuestionList()
        {
            if (!HasSubject)
                return QuestionListProvider.None;

            var legacyQuestionListFile = Path.Combine(_activeSubjectProvider.Subject.GetSubjectDirectory(), "QuestionList.ques");
            if (File.Exists(legacyQuestionListFile)) //old and busted
            {
                var questionListsDir = Path.Combine(_activeSubjectProvider.Subject.GetSubjectDirectory(), "questionlists");
                if (!Directory.Exists(questionListsDir)) Directory.CreateDirectory(questionListsDir);

                QuestionListFile qlp = QuestionListFile.Load(legacyQuestionListFile);
                // A legacy file whose stored name is null or empty is deleted rather than moved.
                if (qlp.Name != null && qlp.Name != string.Empty)
                {
                    //Name the file based on the serialized name of the questionlist,
                    //appending a number if necessary to prevent clobbering an existing questionlist file
                    var newQuestionListFilename = qlp.Name;
                    // The wildcard counts every file starting with the name, and the suffix rises
                    // past any name already taken. For example, with "Intake.ques" already present
                    // the count is 1 and the moved file becomes "Intake1.ques".
                    var existingQuestionListFiles = Directory.GetFiles(questionListsDir, $"{newQuestionListFilename}*.ques");
                    if (existingQuestionListFiles.Length > 0)
                    {
                        // The wildcard also matches longer names, so the suffix can start higher
                        // than strictly needed. For example, "Intake.ques" plus "IntakeOld.ques"
                        // gives a count of 2, and the moved file becomes "Intake2.ques" if that
                        // name is free.
                        var suffix = existingQuestionListFiles.Length;
                        while (File.Exists(Path.Combine(questionListsDir, $"{newQuestionListFilename}{suffix}.ques"))) suffix++;
                        newQuestionListFilename = $"{newQuestionListFilename}{suffix}";
                    }
                    var newQuestionListFullPath = Path.Combine(questionListsDir, $"{newQuestionListFilename}.ques");
                    File.Move(legacyQuestionListFile, newQuestionListFullPath);
                    // The migrated file is made the active list right away, so the pointer lookup
                    // below finds it.
                    SetActiveQuestionListPath(_activeSubjectProvider, newQuestionListFullPath);
                }
                else
                {
                    File.Delete(legacyQuestionListFile);
                }
            }

            var activePath = GetActiveQuestionListPath();
            if (string.IsNullOrEmpty(activePath) || !File.Exists(activePath)) return QuestionListProvider.None;

            var res = QuestionListProvider.Load(activePath, false);
            // The loaded provider's Path is set to the resolved file, which is the path that the
            // ActiveQuestions setter later writes back to the pointer.
            res.Path = activePath;
            return res;
        }

        /// <summary>
        /// Returns silently when there is no subject, the path is empty or the target file is
        /// missing.
        /// </summary>
        public void SetActiveQuestionListPath(SubjectProvider subjectProvider, string path)
        {
            if (subjectProvider?.Subject == null) return;
            if (string.IsNullOrEmpty(path) || !_fileSystem.FileExists(path)) return;

            string activeQuestionListFile = Path.Combine(subjectProvider.Subject.GetSubjectDirectory(), "active_question_list");

            try
            {
                FileAttributes previousAttributes;
                if (_fileSystem.FileExists(activeQuestionListFile))
                {
                    _fileSystem.SetFullAccess(activeQuestionListFile);

                    previousAttributes = _fileSystem.GetFileAttributes(activeQuestionListFile);
                    // Hidden is known to be set at this point, so XOR clears it. Clearing it keeps
                    // FileMode.Create from being refused for an existing hidden file on Windows.
                    if ((previousAttributes & FileAttributes.Hidden) != 0) previousAttributes ^= FileAttributes.Hidden;
                    _fileSystem.SetFileAttributes(activeQuestionListFile, previousAttributes);
                }

                using (var targetFile = _fileSystem.OpenFile(
                    activeQuestionListFile,
                    FileMode.Create,
                    FileAccess.Write,
                    FileShare.ReadWrite))
                {
                    using (var txtWriter = new StreamWriter(targetFile, Encoding.UTF8))
                    {
                        // Only the path is written, with no trailing newline, so File.ReadAllText
                        // in GetActiveQuestionListPath returns exactly this string. That method
                        // relies on this when it calls File.Exists.
                        txtWriter.Write(path);
                    }
                }

                // The file is hidden again and ReadOnly is removed, so that later deletes and
                // rewrites by GetActiveQuestionListPath and this method can proceed.
                previousAttributes = _fileSystem.GetFileAttributes(activeQuestionListFile) | FileAttributes.Hidden;
                if ((previousAttributes & FileAttributes.ReadOnly) != 0) previousAttributes ^= FileAttributes.ReadOnly;
                _fileSystem.SetFileAttributes(activeQuestionListFile, previousAttributes);

                _fileSystem.SetFullAccess(activeQuestionListFile);
            }
            catch { /* gulp....*/ }
        }

        /// <summary>
        /// Lists only top-level "*.ques" files in the subject's "questionlists" folder. It returns
        /// an empty array when there is no subject, no folder or no file.
        /// </summary>
        public string[] GetAllQuestionListsPath()
        {
            if (!HasSubject)
                return new string[0];

            var questionListsDir = Path.Combine(_activeSubjectProvider.Subject.GetSubjectDirectory(), "questionlists");

            if (Directory.Exists(questionListsDir))
            {
                var result = Directory.GetFiles(questionListsDir, "*.ques");
                if (result.Length == 0)
                    return new string[0];

                return result;
            }
            else
                return new string[0];

        }

        public string GetActiveQuestionListPath()
        {
            if (!HasSubject)
                return string.Empty;

            Subject subject = _activeSubjectProvider.Subject;

            var activeQuestionListFile = Path.Combine(subject.GetSubjectDirectory(), "active_question_list");
            // A pointer that is empty or names a missing file is deleted, and the lookup runs
            // again. Since the file is now gone, the recursion goes only one level before it falls
            // back to the folder scan.
            if (File.Exists(activeQuestionListFile))
            {
                var res = File.ReadAllText(activeQuestionListFile);
                if (string.IsNullOrEmpty(res) || !File.Exists(res))
                {
                    File.Delete(activeQuestionListFile);
                    return GetActiveQuestionListPath();
                }
                else
                    return res;
            }

            var questionListsDir = Path.Combine(subject.GetSubjectDirectory(), "questionlists");

            if (Directory.Exists(questionListsDir))
            {
                // When no pointer exists, the first file returned by the directory listing becomes
                // the active list. A folder with no ".ques" files is removed, and an empty string
                // is returned.
                var result = Directory.GetFiles(questionListsDir, "*.ques");
                if (result.Length == 0)
                {
                    Directory.Delete(questionListsDir);
                    return string.Empty;
                }
                return result[0];
            }
            else
                return string.Empty;
        }

        private void GlobalFocusedElementChangedHandler(object sender, CPSProUI.EventArguments.MutationEventArgs e)
        {
            // When focus leaves a chart view, its model is saved. If saving throws and the user
            // answers Yes, the flag is set and the save is retried. The loop ends on success or on
            // any other answer.
            if (e.OldValue is IViewChart)
            {
                var canceled = false;
                do
                {
                    canceled = false;
                    try
                    {
                        ((IViewChart)e.OldValue).SaveModel();
                    }
                    catch
                    {
                        if (NavigationManager.ShowConfirmation(CPSProUI.i18n.I18n.tr("cpsproi18n_error_saving_chart_message"), CPSProUI.i18n.I18n.tr("cpsproi18n_error_saving_chart_title")) == System.Windows.MessageBoxResult.Yes)
                        {
                            canceled = true;
                        }
                    }
                }
                while (canceled);
            }

            // Only one chart view's SelectionChanged is subscribed at a time. The previous
            // subscription is removed before a new view is wired, or when focus moves to something
            // that is not a chart.
            if (e.NewValue is IViewChart)
            {
                if (mCurrentChart != null) { mCurrentChart.SelectionChanged -= mCurrentChart_SelectionChanged; }
                mCurrentChart = (IViewChart)e.NewValue;
                mCurrentChart.SelectionChanged += mCurrentChart_SelectionChanged;
            }
            else
            {
                if (mCurrentChart != null) { mCurrentChart.SelectionChanged -= mCurrentChart_SelectionChanged; }
                mCurrentChart = null;
            }
        }

        /// <summary>
        /// Re-raises with the tracked chart view as sender instead of the original sender.
        /// </summary>
        void mCurrentChart_SelectionChanged(object sender, System.EventArgs e)
        {
            Global.SafeRaiseEvent(ChartSelectionChanged, mCurrentChart, System.EventArgs.Empty);
        }

        /// <summary>
        /// Static, so it is shared across contexts; only the subscribing instance's handler is
        /// attached to the view's event.
        /// </summary>
        private static IViewChart mCurrentChart = null;

        private readonly ISerialization _serialization;
        private readonly UserProfileManager _profileManager;
        private readonly IFileSystem _fileSystem;

        #region Numerical Scores
        public bool HasNumericalScoresheet
        {
            get
            {
                return m_numericalScoresheet != null;
            }
        }

        public NumericalScore NumericalScoresheet
        {
            get
            {
                return m_numericalScoresheet;
            }
            private set
            {
                // Ignored when this context has no subject, so assignments made after Deactivate
                // have no effect.
                if (_activeSubjectProvider == null || _activeSubjectProvider.Subject == null) return;

                var oldsheet = m_numericalScoresheet;
                if (oldsheet == value) return;

                // The outgoing sheet is neither saved nor disposed here, so callers that need its
                // changes must save it first.
                m_numericalScoresheet = value;
                if (m_numericalScoresheet != null)
                {
                    m_numericalScoresheet.AssignToContainerObject(_serialization, _profileManager.CurrentProfile.Config, _activeSubjectProvider.Subject);
                }

                // Records the new sheet's name as the subject's active scoresheet and saves it if
                // dirty. Assigning null skips this, so the previously recorded name stays.
                CheckScoresheetIsDirty();
                subjectProvider_ActiveNumericalScoresheetChanged(this, new EventArguments.MutationEventArgs(oldsheet, m_numericalScoresheet));
            }
        }

        private void subjectProvider_ActiveNumericalScoresheetChanged(object sender, EventArguments.MutationEventArgs e)
        {
            Global.SafeRaiseEvent(ActiveNumericalScoresheetChanged, sender, e);
            Global.SetStatus();
        }

        /// <summary>
        /// Returns the scoresheet charts whose Id matches no subject chart's ChartId. For example,
        /// sheet charts 1, 2 and 3 against subject charts 1 and 3 yield chart 2.
        /// </summary>
        private IEnumerable<Prinonia.Polygraph.Analysis.Chart> FindMissingCharts(NumericalScore scoresheet, SubjectProvider subject)
        {
            List<Prinonia.Polygraph.Analysis.Chart> chartsMissing = new List<Prinonia.Polygraph.Analysis.Chart>();
            foreach (var chart in scoresheet.Charts)
            {
                bool match = false;
                foreach (var subjectChart in subject.Charts)
                {
                    if (subjectChart.ChartId == chart.Id)
                    {
                        match = true;
                        break;
                    }
                }
                if (!match)
                {
                    chartsMissing.Add(chart);
                }
            }
            return chartsMissing;
        }

        /// <summary>
        /// Loads the numerical score identified by scoresheetName if possible - otherwise returns null.
        /// </summary>
        /// <param name="scoresheetName">Name or partial path to a valid numerscal score ScoreSheet</param>
        public NumericalScore TryLoadNumericalScoresheet(string scoresheetName)
        {
            NumericalScore nScore = null;
            // Returns null when there is no subject or no name.
            if (_activeSubjectProvider == null || _activeSubjectProvider.Subject == null) return null;

            if (scoresheetName != null)
            {
                try
                {
                    //Generally a scoresheet will be available if we have an ActiveNumericScoresheet directive in the subject model,
                    // however there could be problems with partial imports or missing files from a subject - so we make sure to handle
                    // any exceptions that may arise from the numerical score load.
                    nScore = ScoringManager.Manager.TryLoadNumericalScore(_activeSubjectProvider.Subject, scoresheetName);
                }
                catch (Exception)
                {
                    // On a load failure the user may delete the sheet's file. Either way null is
                    // returned, and a failure to delete is only logged.
                    var userWantsToRemoveBadSheet = NavigationManager.ShowConfirmation("There was an error loading the active numerical score sheet for this subject. Do you want to remove it from the subject?", "Numerical Score Sheet Load Error");
                    if (userWantsToRemoveBadSheet == System.Windows.MessageBoxResult.Yes)
                    {
                        string scoreSheetPath = ScoringManager.Manager.GetNumericalScorePath(SerializerKind.CPSpro2010, _activeSubjectProvider.Subject, scoresheetName);
                        try
                        {
                            if (System.IO.File.Exists(scoreSheetPath))
                            {
                                System.IO.File.Delete(scoreSheetPath);
                            }
                        }
                        catch (Exception delException)
                        {
                            Log.LogError("Error deleting the numerical scoresheet at: " + scoreSheetPath, delException);
                        }
                    }
                    nScore = null;
                }
            }

            if (nScore != null)
            {
                // If any referenced chart is absent, the original file is left untouched. The
                // sheet is copied to a new local file name, the copy is loaded, the missing charts
                // are removed from it and it is saved. The copy is what gets returned. For
                // example, with 4 referenced charts and 1 missing, the toast reports 1 and the
                // copy keeps 3.
                var missingCharts = FindMissingCharts(nScore, _activeSubjectProvider).Count();
                if (missingCharts > 0)
                {
                    Log.LogMessage("Warning: " + missingCharts + " of the charts referenced by the " + scoresheetName + " scoresheet don't exist in the subject.");
                    NavigationManager.ShowToast(string.Format(I18n.tr("cpsproi18n_uicontext__scoresheet_charts_missing"), missingCharts, scoresheetName), NotificationType.Warning, true);

                    string existingScoresheetPath = ScoringManager.Manager.GetNumericalScorePath(SerializerKind.CPSpro2010, _activeSubjectProvider.Subject, scoresheetName);

                    // Create local copy of scoresheet that only includes valid charts.
                    string newName = ScoringManager.Manager.GetNewLocalNumericalScoreFileNameFrom(SerializerKind.CPSpro2010, _activeSubjectProvider.Subject, scoresheetName);
                    System.IO.File.Copy(existingScoresheetPath, newName);

                    // The copy is loaded by its file name without extension, which is the form
                    // that TryLoadNumericalScore takes here.
                    nScore = ScoringManager.Manager.TryLoadNumericalScore(_activeSubjectProvider.Subject, System.IO.Path.GetFileNameWithoutExtension(newName));

                    IEnumerable<Prinonia.Polygraph.Analysis.Chart> chartsToRemove = FindMissingCharts(nScore, _activeSubjectProvider);
                    nScore.RemoveCharts(chartsToRemove);
                    nScore.Save(SerializerKind.CPSpro2010);
                }
            }

            return nScore;
        }

        /// <summary>
        /// Loads the sheet that the subject records as active. If that fails, the New command runs
        /// with a null parameter. The return value is still the load result, so it can be null even
        /// after the command has run.
        /// </summary>
        private NumericalScore NumericalScoresheetInitializer()
        {
            var activeScoresheetName = _activeSubjectProvider.GetActiveNumericalScoresheetName();
            var activeScoresheet = TryLoadNumericalScoresheet(activeScoresheetName);

            if (activeScoresheet == null)
            {
                Commands.Analysis.NumericalScoring.New.Execute(null);
            }

            CommandBroadcaster.NumericalScoresheet.RefreshCommands();
            return activeScoresheet;
        }

        /// <summary>
        /// Disposes and drops the sheet without raising ActiveNumericalScoresheetChanged.
        /// </summary>
        private void NumericalScoresheetCleanup()
        {
            if (m_numericalScoresheet != null)
            {
                m_numericalScoresheet.Dispose();
                m_numericalScoresheet = null;
            }
        }

        /// <summary>
        /// Sets the active scoresheet instance.
        /// </summary>
        /// <param name="scoresheet"></param>
        public void SelectNumericalScoresheet(NumericalScore scoresheet)
        {
            NumericalScoresheet = scoresheet;
        }

        /// <summary>
        /// Specify name of scoresheet to make this context the active scoresheet.
        /// </summary>
        /// <param name="name">Name or path to numerical scoresheet to load.</param>
        public void SelectNumericalScoresheet(string name)
        {
            //if already loaded then dont reload
            if (m_numericalScoresheet != null && String.Compare(m_numericalScoresheet.Name, name, true) == 0) return;

            // If the sheet exists but fails to load, null is assigned, which clears the active
            // sheet.
            if (_activeSubjectProvider.CheckNumericalScoresheetExists(name))
            {
                NumericalScore sheet = TryLoadNumericalScoresheet(name);
                NumericalScoresheet = sheet;
            }
            else
            {
                string errorMessage = string.Format(I18n.tr("cpsproi18n_error_locating_scoresheet_with_name"), name);

                // Logged with a new, unthrown Exception, which carries no stack trace; the user
                // sees the message with an empty title.
                Log.LogError(errorMessage, new Exception());
                NavigationManager.ShowError(errorMessage, string.Empty);
            }
        }

        /// <summary>
        /// Records the current sheet's name in the subject even when it is clean, and saves only
        /// when IsDirty is set. Save errors are logged and not rethrown, so callers continue as
        /// though the save succeeded.
        /// </summary>
        public void CheckScoresheetIsDirty()
        {
            if (_activeSubjectProvider == null || _activeSubjectProvider.Subject == null) return;

            NumericalScore scoresheet = m_numericalScoresheet;
            if (scoresheet != null)
            {
                _activeSubjectProvider.SetActiveNumericalScoresheetName(scoresheet.Name);
                if (!scoresheet.IsDirty) return;
                try { scoresheet.Save(SerializerKind.CPSpro2010); }
                catch (Exception ex)
                {
                    Log.LogError("Error Saving Scoresheet", ex);
                }
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Within this class only the ActiveQuestions setter raises PropertyChanged; the chart,
        /// channel and scoresheet use their own events instead.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private NumericalScore m_numericalScoresheet;
    }
}
