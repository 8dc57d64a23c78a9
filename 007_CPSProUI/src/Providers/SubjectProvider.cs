/*
 * Wraps a persisted Subject model in a bindable provider that the UI reads and writes subject
 * details through, and tracks which subject is currently active. Create hands out providers from a
 * static cache of weak references keyed by the model's hash code, so one model normally maps to
 * one live provider, and the constructor upgrades older subjects on first load. Setting
 * ActiveSubject deactivates the previous provider, which saves dirty charts and the model and then
 * drops its loaded charts, question lists and analysis scoresheet, and then activates the new one
 * and notifies listeners. Charts, question lists and the analysis scoresheet load lazily on first
 * access. Profile fields are stored as named information items on the model, and list fields are
 * held as child items under list items.
 */
using CPSCore;
using CPSCore.CPS;
using CPSProUI.ChartController;
using CPSProUI.EventArguments;
using CPSProUI.QuestionEditor.Model;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using NAudio.WindowsMediaFormat;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Chart = CPSCore.CPS.Chart;

/*
NOTE: DO NOT CHANGE PRIMARY EVENT METHODS WITHOUT DOCUMENTING

When this class is the ActiveSubject, the GC should NOT automatically collect it or the underlying SubjectModel object.
This is because a lot of other objects depend on this model for various pieces of data.
*/
namespace CPSProUI.Providers
{
    /// <summary>
    /// Provides access to subject attributes for formatting data display and binding properties to model objects.
    /// </summary>
    public class SubjectProvider : INotifyPropertyChanged
    {

        /// <summary>
        /// Backs IsActiveSubject; set to true only by the ActiveSubject setter and reset by
        /// Deactivate. Rename refuses to run while it is true.
        /// </summary>
        private bool _isActiveSubject = false;
        /// <summary>
        /// The wrapped model; null only for the shared Empty provider. Nearly every member checks
        /// it first and returns null, false, 0 or a placeholder when it is missing.
        /// </summary>
        private Subject m_subject;
        /// <summary>
        /// Loaded on first read of Charts and cleared to null in Deactivate, so the next read after
        /// reactivation loads the charts from disk again.
        /// </summary>
        private SerializableObjectList<Chart> m_charts;//list of the subjects charts
        /// <summary>
        /// Built in the constructor only when a subject exists, and replaced with a fresh Lazy in
        /// Deactivate after disposing any scoresheet it had created.
        /// </summary>
        private Lazy<Scoresheet> m_analysisScoresheet;
        /// <summary>
        /// Maps a model's hash code to a weak reference to its provider, so the cache itself does
        /// not keep a provider alive. Dead entries are swept on each call to Create, and ClearCache
        /// empties it.
        /// </summary>
        private static readonly Dictionary<int, WeakReference> _providersCache = new Dictionary<int, WeakReference>();
        /// <summary>
        /// Returned by GetHashCode, so a provider's hash equals its model's hash whenever a model
        /// is present.
        /// </summary>
        private int _cachedHashCode;

        /// <summary>
        /// Strong static reference to the active provider; this is what keeps the active provider,
        /// and with it the model, from being collected while the cache only holds weak references.
        /// </summary>
        private static SubjectProvider _activeSubject;

        /// <summary>
        /// Holds calibration data supplied from outside; nothing in this class fills it in.
        /// </summary>
        private CalibrationData _calibrationData;
        /// <summary>
        /// Only meaningful together with _calibrationData; CalibrationDataIsValid reports false
        /// whenever the data object is null, whatever this flag says.
        /// </summary>
        private bool _calibrationDataIsValid = false;

        /// <summary>
        /// Loaded on first read of QuestionLists and dropped by Deactivate and
        /// RefreshQuestionLists, which forces a rescan of the subject's questionlists folder.
        /// </summary>
        private IList<QuestionListFile> _questionLists;//the subjects question lists



        #region Constructor, event handlers, etc.

        /// <summary>
        /// Factory passed to the analysis scoresheet Lazy; it runs on the first read of
        /// AnalysisScoresheet after construction or after each deactivation, building an empty
        /// scoresheet for the current model.
        /// </summary>
        private Scoresheet AnalysisScoresheetLazyInitializer()
        {
            return ScoringManager.Manager.CreateEmptyScoresheet(SerializerKind.CPSpro2010, m_subject);
        }

        /// <summary>
        /// Builds the Empty provider once per process. It has no subject, is never placed in the
        /// provider cache, and is what ActiveSubject holds when null is assigned.
        /// </summary>
        static SubjectProvider()
        {
            Empty = new SubjectProvider(null);
        }

        /// <summary>
        /// Creates a new Subject and corresponding SubjectProvider. Supply the name for this provider.
        /// </summary>
        /// <param name="name"></param>
        public static SubjectProvider CreateNewSubject(string name, bool isImported)
        {
            // A null or empty name creates nothing and returns null, so callers must check the
            // result.
            if (name == null || name == "")
                return null;

            // Uses the current user profile's configuration to create the subject's storage; the
            // name passed in becomes the new subject's name.
            IConfig config = Global.UserProfileManager.CurrentProfile.Config;
            Subject s = Subject.CreateNewSubject(Global.Serialization, config, name);
            // Records in the model's metadata whether the subject was created or imported,
            // together with the running application's assembly version.
            Version v = typeof(App).Assembly.GetName().Version;
            s.SetMetadata(-1, string.Format("{0}=CPS Fusion v{1}", (isImported ? "imported-with" : "created-with"), v));

            // Add all of the data sections from the original software here
            s.AddDataSection("polygraph", CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinformation_section_title_prior_polys"));
            // Each section is given a fixed key and a translated title; the keys stay the same
            // whatever the UI language is.
            s.AddDataSection("health", CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinformation_section_title_health"));
            s.AddDataSection("drugs", CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinformation_section_title_drugs"));
            s.AddDataSection("cardiovascular", CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinformation_section_title_cardio_problems"));
            s.AddDataSection("psychiatric", CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinformation_section_title_psychiatric"));
            s.AddDataSection("seizures", CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinformation_section_title_seizures"));
            s.AddDataSection("other", CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinformation_section_title_other_info"));

            // The provider is built directly here and is not entered into the cache that Create
            // uses, so a later Create for the same model adds its own cache entry.
            SubjectProvider sp = new SubjectProvider(s);
            // Set after construction, so the new subject is flagged for review on the model
            // itself.
            s.RequiresReview = true;
            return sp;
        }

        /// <summary>
        /// Clears cached items for subject.
        /// </summary>
        public static void ClearCache()
        {
            // Only forgets the weak references; providers that are still referenced elsewhere stay
            // alive, and the next Create for their model builds a second provider.
            _providersCache.Clear();
        }
        /// <summary>
        /// Creates a new Subject provider or returns an existing provider for the underlying subject. NOTE: THIS SHOULD BE THE ONLY WAY OTHER PROCESSES IN THE PROJECT GET SUBJECTS. Futher Creates, which create new subject models, could cause unintentional consequences in the UI.
        /// </summary>
        /// <param name="subject"></param>
        public static SubjectProvider Create(Subject subject)
        {
            // A null model maps to the shared Empty provider rather than to a new or cached
            // instance.
            if (subject == null)
                return Empty;

            // The cache key is the model's hash code, the same value the provider caches in
            // _cachedHashCode.
            int hash = subject.GetHashCode();
            SubjectProvider existingProvider = null;
            // First time this hash is seen: build a provider and store only a weak reference to
            // it.
            if (!_providersCache.ContainsKey(hash))
            {
                existingProvider = new SubjectProvider(subject);
                _providersCache.Add(hash, new WeakReference(existingProvider));
            }
            else
            {
                // An entry may hold a provider whose target was collected, or one for a different
                // model that shares the hash code.
                var weakRef = _providersCache[hash];
                if (weakRef != null && weakRef.IsAlive && weakRef.Target != null)
                {
                    existingProvider = (SubjectProvider)weakRef.Target;
                    // Two models with equal hash codes but different Ids collide on one key; the
                    // newer provider replaces the cached one. Example: model A with Id "X" is
                    // cached under 42, then model B with Id "Y" also hashes to 42, so B gets a new
                    // provider and the entry for 42 now points at it.
                    if (existingProvider.Subject.Id != subject.Id)
                    {
                        existingProvider = new SubjectProvider(subject);
                        _providersCache[hash] = new WeakReference(existingProvider);
                    }
                }
                else
                {
                    // The earlier provider was collected, so a new one is built and the same key
                    // is pointed at it.
                    existingProvider = new SubjectProvider(subject);
                    _providersCache[hash] = new WeakReference(existingProvider);
                }
            }

            // Keys are collected first and removed afterwards because a Dictionary cannot be
            // modified while it is being enumerated.
            var keysToRemove = new HashSet<int>();
            // Clean up any target references that are no longer alive
            foreach (var kvp in _providersCache)
            {
                if (!kvp.Value.IsAlive || kvp.Value.Target == null)
                {
                    keysToRemove.Add(kvp.Key);
                }
            }

            foreach (var key in keysToRemove)
            {
                _providersCache.Remove(key);
            }

            return existingProvider;
        }

        /// <summary>
        /// Also runs the one-time version upgrade and the integrity check for the model. Failures
        /// there are logged and swallowed, so construction always finishes and the provider is
        /// usable even if the upgrade did not complete.
        /// </summary>
        private SubjectProvider(Subject subject)
        {
            this.m_subject = subject;

            // We need to cache the hash code of the model because if it is GC-ed, we need to know the hash code to remove it from the cache.
            this._cachedHashCode = base.GetHashCode();

            if (m_subject != null)
            {
                // ExecutionAndPublication lets only one thread run the initializer, so concurrent
                // first reads of AnalysisScoresheet share one instance.
                m_analysisScoresheet = new Lazy<Scoresheet>(AnalysisScoresheetLazyInitializer, LazyThreadSafetyMode.ExecutionAndPublication);
                // Serialization errors that reach the model's default handler are logged and shown
                // as a toast instead of being thrown.
                m_subject.DefaultSerializationErrorHandler = BasicSerializationErrorInternalHandler;

                //Cache this for performance
                _cachedHashCode = m_subject.GetHashCode();

                // Check to see if the subject requires migration to the most recent version
                try
                {
                    // The upgrade runs only when the stored version is known and older than the
                    // current one; afterwards the version is raised and saved, so it does not
                    // repeat on later loads.
                    if (m_subject.Version != null && m_subject.Version < Subject.MostRecentVersion)
                    {
                        // An older key that differs from the current Id, ignoring case and
                        // surrounding blanks, means the subject folder has to be renamed to match
                        // it.
                        if (subject.Version6Key != null && string.Compare(subject.Version6Key.Trim(), subject.Id, true) != 0)
                        {
                            // need to rename subject
                            string newName = subject.Version6Key.Trim();
                            // Characters that are not allowed in file names are replaced with '_'
                            // because the Id is used as a folder name; for example "AB/12" becomes
                            // "AB_12".
                            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                            {
                                newName = newName.Replace(c, '_');
                            }
                            if (!string.IsNullOrWhiteSpace(newName))
                            {
                                if (string.Compare(newName, m_subject.Id, true) != 0) // Make sure the names aren't identical.
                                {
                                    // Appends " Duplicate n", counting up from 1, until no subject
                                    // with that name exists. For example, if "AB_12" and "AB_12
                                    // Duplicate 1" both exist, the rename target becomes "AB_12
                                    // Duplicate 2".
                                    string testName = newName;
                                    int n = 1;
                                    IConfig config = Global.UserProfileManager.CurrentProfile.Config;
                                    while (Subject.Exists(Global.Serialization, config, testName))
                                    {
                                        testName = string.Format("{0} Duplicate {1}", newName, n++);
                                    }
                                    // A newly built provider is not active yet, so Rename passes
                                    // its active-subject check here; Rename returns false without
                                    // renaming if the model needs newer software.
                                    Rename(testName, true);
                                }
                            }
                        }
                        // Set on the subject parameter, which is the same object as m_subject,
                        // before the save, so the new version is written out.
                        subject.Version = Subject.MostRecentVersion;
                        m_subject.Save(SerializerKind.CPSpro2010);
                    }

                    // The integrity pass rewrites the audio metadata and clears the flag. It is
                    // skipped for subjects written by newer software, which cannot be saved.
                    if (m_subject.RequiresIntegrityCheck && !m_subject.RequiresNewerSoftware)
                    {
                        EnsureDependentReferences();
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from the rename, the save or the integrity pass ends the
                    // upgrade here. The version may then remain old, so the upgrade is tried again
                    // the next time a provider is built.
                    Log.LogError("An error occured while attempting to upgrade subject \"" + m_subject.Id + "\" to the most recent version.", ex);
                }
            }
        }

        /// <summary>
        /// Logs the failure and shows an error toast that names the file path, or "--" when no file
        /// information came with the report.
        /// </summary>
        private static void BasicSerializationErrorInternalHandler(SerializationErrorInfo rpt)
        {

            Log.LogError("Serialization Error", rpt.Exception);
            NavigationManager.ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_toast_io_error_accessing_file", new string[] { rpt.FileInfo != null ? rpt.FileInfo.FilePath : "--", rpt.Exception.Message }), Prinonia.Controls.NotificationType.Error, true);
        }

        #endregion Constructor, event handlers, etc.

        #region Active Subject management

        /// <summary>
        /// Returns an empty subject provider. This provider represents a null subject model.
        /// </summary>
        public static SubjectProvider Empty { get; private set; }

        /// <summary>
        /// Fired when the active subject has changed.
        /// </summary>
        public static event EventHandler<MutationEventArgs> ActiveSubjectChanged;

        /// <summary>
        /// Gets or sets the value indicating if this instance is active subject.
        /// </summary>
        public bool IsActiveSubject { 
            get {
                return _isActiveSubject;
            } 
            // Private so that only the ActiveSubject setter and Deactivate can change the flag.
            private set {
                if (_isActiveSubject != value)
                    _isActiveSubject = value;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating the active subject.
        /// </summary>
        public static SubjectProvider ActiveSubject
        {
            get {
                return _activeSubject;
            }
            // Order matters: the static field is updated before the old provider is deactivated,
            // then the new one is flagged and its model activated, then UIContext is told, and the
            // event is raised last, so listeners only see the finished state.
            set {
                CPSCore.ObjTracker.Instance.Prune();

                //Set sub[ject to empty is null passed in for value      
                SubjectProvider newSubject = value ?? SubjectProvider.Empty;

                // Empty has no model, so its log line cannot include an id or a name.
                if (newSubject.Subject != null) {
                    Log.Debug("Subjects", "Setting Active Subject, id=" + newSubject.ID + " fullname=" + newSubject.FullName);
                } else {
                    Log.Debug("Subjects", "Setting Active Subject to [Empty/No Subject]");
                }

                // Assigning the provider that is already active does nothing: no save, no
                // notification and no event.
                if (!object.ReferenceEquals(_activeSubject, newSubject))
                {
                    //If video recording halt everything
                    if (Prinonia.Media.MediaHelper.IsVideoRecording)
                    {
                        // The switch is refused with an exception, before any state changes, while
                        // video is being recorded, so callers setting ActiveSubject must be ready
                        // for it.
                        throw new ActionNotAllowedException("CHANGE_ACTIVE_SUBJECT", "video recording in progress");
                    }
                    //This code will deactivate the active and activate the new subject in order
                    SubjectProvider oldSubject = SubjectProvider._activeSubject;
                    // On the first assignment the static field is still null, so oldSubject is
                    // null and there is nothing to deactivate.
                    SubjectProvider._activeSubject = newSubject;
                    if (oldSubject != null)
                        oldSubject.Deactivate();
                    // This is never null at this point, because null was replaced with Empty
                    // above; Empty is flagged active but has no model to activate.
                    if (_activeSubject != null)
                    {
                        _activeSubject.IsActiveSubject = true;
                        if (_activeSubject.m_subject != null)
                        {
                            _activeSubject.m_subject.Activate();
                        }
                    }

                    //This call will dispatch the subject changed message to the UIContext, UIContext will notify any other object that has registered for message
                    UIContext.NotifySubjectChanged(oldSubject, _activeSubject);

                    //Do not remove this, or the event will never fire in single threaded environment
                    Global.SafeRaiseEvent(ActiveSubjectChanged, null, new MutationEventArgs(oldSubject, _activeSubject));
                }
            }
        }

        /// <summary>
        /// Writes the provider's pending changes to disk and releases what it has loaded, so it can
        /// be unloaded or renamed. It is called by the ActiveSubject setter and by Rename.
        /// </summary>
        private void Deactivate()
        {
            IsActiveSubject = false;

            // Empty only has its flag reset; it has no charts, model or scoresheet to save or
            // release.
            if (this == Empty)
                return;

            Log.Debug("Subjects", "Deactivating SubjectProvider..");

            // Runs only if the charts were loaded; unloaded charts cannot be dirty.
            if (m_charts != null)
            {
                // Unsubscribed first, so that saving or disposing the list cannot trigger
                // ReloadScoresheets on a provider that is being deactivated.
                m_charts.ListChanged -= m_charts_ListChanged;
                //Dirty the charts CPSCore.Chart IsDirty property will determine if the chart actually wrote its contents to disk. This may happen on close or on mutation.
                foreach (Chart c in m_charts)
                {
                    if (c.IsDirty)
                    {
                        // A failed save asks the user whether to retry; answering Yes loops and
                        // saves again, and any other answer moves on to the next chart and leaves
                        // this one unsaved.
                        bool tryAgain = false;
                        do
                        {
                            tryAgain = false;
                            try
                            {
                                // A chart written by newer software is not saved; the user is
                                // shown an error instead, and the loop does not retry.
                                if (!c.RequiresNewerSoftware)
                                {
                                    c.Save(SerializerKind.CPSpro2010);
                                }
                                else
                                {
                                    NavigationManager.ShowChartRequiresNewerVersionError(c, CPSProUI.i18n.I18n.tr("cpsproi18n_error_saving_chart_requires_newer_software"));
                                }
                            }
                            catch
                            {
                                if (NavigationManager.ShowConfirmation(CPSProUI.i18n.I18n.tr("cpsproi18n_error_saving_chart_message"), CPSProUI.i18n.I18n.tr("cpsproi18n_error_saving_chart_title")) == MessageBoxResult.Yes)
                                {
                                    tryAgain = true;
                                }
                            }
                            
                        } while (tryAgain);
                    }
                }  
                // Disposing and nulling the list makes the next read of Charts load the charts
                // from disk again.
                m_charts.Dispose();
                m_charts = null;
            }

            // Gives the UI context a chance to deal with a dirty scoresheet before the model is
            // saved below.
            UIContext.CurrentContext.CheckScoresheetIsDirty();

            // SaveModel only writes when the model is dirty and does not need newer software.
            SaveModel();

            if (_questionLists != null)
            {
                _questionLists.Clear();
                _questionLists = null;
            }


            if (m_analysisScoresheet != null)
            {
                if (m_analysisScoresheet.IsValueCreated)
                {
                    m_analysisScoresheet.Value.Dispose();
                }
                // A fresh Lazy replaces the old one, so a later activation builds a new scoresheet
                // instead of reusing the disposed one.
                m_analysisScoresheet = new Lazy<Scoresheet>(AnalysisScoresheetLazyInitializer, LazyThreadSafetyMode.ExecutionAndPublication);
            }

            // The model is deactivated last, after charts and the model have been saved.
            if (m_subject != null)
            {
                m_subject.Deactivate();
            }
        }
        #endregion Active Subject management

        #region Info Getters and setters

        /// <summary>
        /// Replaces the children of the named list item with one string item per value, all named
        /// itemName. When both sides hold exactly one entry, the existing child is updated in place
        /// if its name and type already match; otherwise the list is cleared and rebuilt.
        /// </summary>
        private void SetSubjectInfoItemsFromStrings(string listName, string itemName, ICollection<string> collectionOfValues)
        {
            var list = GetOrCreateSubjectInfoItem(listName);
            
            // For example, setting Emails to ["e1"] when the list holds one "Email" string item
            // only changes that item's Value; a list holding two items is cleared and rebuilt
            // instead.
            if (list.InformationItemsCount == 1 && collectionOfValues.Count == 1)
            {
                var subjectValue = collectionOfValues.First();
                var subjectInfoItem = list.InformationItems.First();
                if (subjectInfoItem.Name == itemName && subjectInfoItem.Type == "string")
                {
                    subjectInfoItem.Value = subjectValue;
                }
                else
                {
                    list.RemoveInformationItem(subjectInfoItem.Name);
                    list.CreateInformationItem(itemName, "string", subjectValue, false);
                }
            }
            else
            { 
                // Clearing first means an empty collection leaves an empty list item in place
                // rather than removing it.
                list.ClearInformationItems();
                if (collectionOfValues != null)
                {
                    foreach (string val in collectionOfValues)
                    {
                        list.CreateInformationItem(itemName, "string", val, false);
                    }
                }
            }
        }

        /// <summary>
        /// Reading a list property through this method creates the list item, typed "List", on the
        /// model when it does not exist yet.
        /// </summary>
        private SubjectInformationItem GetOrCreateSubjectInfoItem(string name)
        {
            var item = m_subject.GetInformationItem(name);
            if (item == null)
            {
                item = m_subject.CreateInformationItem(name);
                item.Type = "List";
            }
            return item;
        }

        /// <summary>
        /// Returns null when the list has no children, which the First... getters pass on as a null
        /// value.
        /// </summary>
        private SubjectInformationItem GetOrCreateFirstSubjectInfoItem(string name)
        {
            var list = GetOrCreateSubjectInfoItem(name);
            SubjectInformationItem first = null;
            
            foreach (var o in list.InformationItems)
            {
                first = o;
                break;
            }
            return first;
        }

        /// <summary>
        /// Returns true only when a value was stored. A blank value removes the item and returns
        /// false, as does any exception while storing it, so a failed write also deletes the old
        /// value.
        /// </summary>
        private bool SetInformationItemValue(string prop, string type, string value)
        {
            if (string.IsNullOrWhiteSpace(prop))
                return false;

            Log.Debug("Subjects", string.Format("Setting Subject {0} Value {1}", prop, DateTime.Now.ToLongTimeString()));

            if (String.IsNullOrWhiteSpace(value)) // handle empty value
            {
                m_subject.RemoveInformationItem(prop);
                return false;
            }

            try
            {
                // The call creates the item with the given type when it is missing, then the value
                // is assigned explicitly, so an item that already exists is updated as well.
                m_subject.GetInformationItemCreate(prop, type, value, false).Value = value;
                return true;
            }
            catch (Exception e)
            {
                Log.Debug("Exception", e.ToString());
                m_subject.RemoveInformationItem(prop);
                return false;
            }
        }

        /// <summary>
        /// Reads user-defined extra fields from the profile's "subject-information" configuration
        /// node. Only child nodes with exactly two children are used: the first supplies the title
        /// and the second the list of choices.
        /// </summary>
        private List<AdditionalSubjectInfoProvider> GetAdditionalFieldsFromConfig()
        {
            List<AdditionalSubjectInfoProvider> res = new List<AdditionalSubjectInfoProvider>();
            var config = Global.UserProfileManager.CurrentProfile.Config;
            var nodes = config.GetNode("subject-information");
            if (nodes != null && nodes.Children != null)
            {
                foreach (var c in (nodes.Children))
                {
                    // A node with a different shape is skipped silently; a node of the right shape
                    // that throws while being read is logged and skipped.
                    if (c.Children != null && c.Children.Length == 2)
                    {
                        try
                        {
                            AdditionalSubjectInfoProvider d = new AdditionalSubjectInfoProvider();
                            d.Title = c.Children[0].Value.ToString();
                            d.Choices = new List<string>(c.Children[1].Choices);
                            res.Add(d);
                        }
                        catch (Exception e)
                        {
                            Log.LogError(string.Empty, e);
                        }
                    }
                }
            }

            // Returns null, not an empty list, when nothing usable was found; GetAdditionalFields
            // depends on that to choose its result.
            if (res == null || res.Count == 0)
                return null;

            return res;
        }


        /// <summary>
        /// Reads the values stored on the subject under "AdditionalItems": each child's name
        /// becomes the title and its value the selected item. Choices are left unset here.
        /// </summary>
        private List<AdditionalSubjectInfoProvider> GetAdditionalFieldsFromSubject()
        {

            List<AdditionalSubjectInfoProvider> res = new List<AdditionalSubjectInfoProvider>();
            if (m_subject == null)
            {
                return null;
            }
            var aggregate = m_subject.GetInformationItem("AdditionalItems");
            if (aggregate != null && aggregate.InformationItems != null)
            {
                foreach (var c in aggregate.InformationItems)
                {
                    AdditionalSubjectInfoProvider d = new AdditionalSubjectInfoProvider();
                    d.Title = c.Name.ToString();
                    d.SelectedItem = c.Value.ToString();
                    res.Add(d);
                }
            }
            if (res == null || res.Count == 0)
                return null;

            return res;
        }

        /// <summary>
        /// Builds the result from the subject's fields and adds choices from configuration fields
        /// that have the same title. Configuration fields whose title matches no subject field are
        /// not carried into the result.
        /// </summary>
        private List<AdditionalSubjectInfoProvider> MergeAdditionalItems(IEnumerable<AdditionalSubjectInfoProvider> configitems, IEnumerable<AdditionalSubjectInfoProvider> subjectitems)
        {
            List<AdditionalSubjectInfoProvider> res = new List<AdditionalSubjectInfoProvider>();
            if (configitems != null && subjectitems != null)
            {
                foreach (var c in subjectitems)
                {
                    res.Add(c);
                }
                foreach (var c in configitems)
                {
                    bool match = false;
                    foreach (var d in res)
                    {
                        // Titles are compared exactly, case included; choices are compared
                        // ignoring case.
                        if (d.Title == c.Title)
                        {
                            if (d.Choices == null)
                                d.Choices = new List<string>();

                            // Example: a subject field "Eyes" with no choices and a configuration
                            // field "Eyes" with choices ["Blue", "blue", "Green"] ends up with
                            // ["Blue", "Green"], because "blue" matches "Blue" when case is
                            // ignored.
                            foreach (var e in c.Choices)
                            {
                                match = false;
                                foreach (var i in d.Choices)
                                {
                                    if (string.Compare(i,e, true) == 0)
                                    {
                                        
                                        match = true;
                                        break; 
                                    }
                                }
                                if (!match)
                                {
                                    d.Choices.Add(e);
                                }
                            }
                        }
                    }
                }
            }
            // Like the other helpers, an empty result becomes null.
            if (res != null && res.Count > 0)
                
                return res;

            return null;
        }

        /// <summary>
        /// Returns every child value of the named list, in stored order. For Empty it returns null,
        /// and for a subject without that list it creates the list item and returns an empty list.
        /// </summary>
        private List<string> GetAllSubjectInfoItemsAsStrings(string listname)
        {
            if (m_subject != null)
            {
                List<string> result = new List<string>();
                var list = GetOrCreateSubjectInfoItem(listname);
                foreach (SubjectInformationItem o in list.InformationItems)
                {
                    result.Add(o.Value);
                }
                return result;
            }
            return null;
        }
        #endregion Info Getters and setters

        /// <summary>
        /// Gets the subject.
        /// </summary>
        public Subject Subject { get { return m_subject; } }

        /// <summary>
        /// Gets the chart at the specified index.
        /// </summary>
        public Chart GetChart(int index)
        {
            // Reading Charts loads the chart list if needed; the bounds check then uses the loaded
            // field, and an index outside the list gives null.
            if (Charts == null)
                return null;
            if (index >= 0 && index < m_charts.Count)
                return m_charts[index];
            return null;
        }
        /// <summary>
        /// Gets the list of charts for this subject
        /// </summary>
        public IEnumerable<Chart> Charts
        {
            get
            {
                if (m_subject == null)
                    return null;
                if (m_charts == null && this.Subject != null)
                {
                    // Loads every chart of the subject once. Each chart that fails to load is
                    // logged and reported in a toast by the delegate, and is not added to the
                    // list.
                    m_charts = Subject.GetObjects<Chart>(SerializerKind.CPSpro2010,
                        delegate(SerializationErrorInfo report)
                        {
                            Log.Debug("Exception", "XML Validation error on getting charts for subject: " + report.Exception.ToString());
                            Log.LogError("Error deserializing charts for subject " + (m_subject != null ? m_subject.Id : "--") + ", on file: " + (report.FileInfo != null ? report.FileInfo.FilePath : ""), report.Exception);
                            NavigationManager.ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_toast_io_error_accessing_file", new string[] { report.FileInfo != null ? report.FileInfo.FilePath : "--", report.Exception.Message }), Prinonia.Controls.NotificationType.Error, true);
                        });
                    // Any change to the chart list refreshes the numerical scoresheet and, if it
                    // has been created, the analysis scoresheet; Deactivate removes this handler.
                    m_charts.ListChanged += m_charts_ListChanged;


                }

                return m_charts;
            }
        }

        /// <summary>
        /// Gets or sets the calibration data. This object is what does the conversion from point pairs to a calibration function fit.
        /// </summary>
        public CalibrationData CalibrationData { get { return _calibrationData; } set { _calibrationData = value; } }
        /// <summary>
        /// Gets or sets a value indicating if the calibration (point pair data) is valid.
        /// </summary>
        public bool CalibrationDataIsValid { get { return CalibrationData != null && _calibrationDataIsValid; } set { _calibrationDataIsValid = value; } }
        /// <summary>
        /// Gets the analysis scoresheet for this subject.
        /// </summary>
        public Scoresheet AnalysisScoresheet { get {
            // Empty has no Lazy, so it returns null; otherwise the first read builds the
            // scoresheet through the initializer.
            if (this.m_subject == null) return null;
            return this.m_analysisScoresheet.Value; 
}        }

        /// <summary>
        /// Returns all question lists for subject
        /// </summary>
        public IList<QuestionListFile> QuestionLists
        {
            // Scans the subject's "questionlists" folder for .ques files only when no list is
            // cached. A file that fails to load is logged and skipped, and a missing folder gives
            // an empty list.
            get
            {
                if (m_subject == null)
                    return null;
                if (_questionLists == null)
                {
                    _questionLists = new List<QuestionListFile>();
                    if (Subject != null)
                    {
                        String qlPath = Path.Combine(Subject.GetSubjectDirectory(), "questionlists");
                        if (Directory.Exists(qlPath))
                        {
                            foreach (var filePath in Directory.EnumerateFiles(qlPath, "*.ques"))
                            {
                                try
                                {
                                    QuestionListFile questionListFile = QuestionListFile.Load(filePath);
                                    if (questionListFile != null)
                                    {
                                        _questionLists.Add(questionListFile);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.LogError("Error getting question list file information for: " + filePath, e);
                                }
                            }
                        }
                    }
                    // Raised from inside the getter right after a fresh load, so bindings re-read
                    // the property; later reads return the cached list without raising it again.
                    OnPropertyChanged("QuestionLists");
                }
                return _questionLists;
            }
        }

        /// <summary>
        /// Gets the physical subject directory information.
        /// </summary>
        public String SubjectDirectory
        {
            get
            {
                if (m_subject == null)
                    return null;
                if (this.Subject == null)
                    return null;
                return this.Subject.RootDirectoryPath;
            }
        }
        public String AttachmentsDirectory
        {
            get
            {
                // Reading this property creates the "attachments" folder under the subject's root
                // folder when it does not exist yet.
                if (m_subject == null)
                    return null;
                var sd = SubjectDirectory;
                if (sd == null)
                    return null;
                var result = System.IO.Path.Combine(sd, "attachments");
                if (!System.IO.Directory.Exists(result))
                {
                    System.IO.Directory.CreateDirectory(result);
                }
                return result;
            }
        }

        /// <summary>
        /// Gets the number of charts for this subject.
        /// </summary>
        public Int32 ChartCount
        {
            // Counts .cps files in the subject's charts folder on disk without loading any charts,
            // so it can differ from the number of charts Charts returns.
            get
            {
                if (m_subject != null)
                {
                    var chartdir = m_subject.GetSubjectDirectory() + @"charts\";
                    if (System.IO.Directory.Exists(chartdir))
                    {
                        var files = System.IO.Directory.GetFiles(chartdir, "*.cps");
                        return files.Count();
                    }
                }
                return 0;
            }
        }
        /// <summary>
        /// Gets the chart label.
        /// </summary>
        public String ChartCountLabel
        {
            // Example: 0 charts gives an empty string, 1 gives "1" followed by the translated
            // singular suffix, and 3 gives "3" followed by the translated plural suffix.
            get
            {
                int count = ChartCount;
                if (count == 0) return "";
                if (count == 1) return count.ToString() + CPSProUI.i18n.I18n.tr("cpsproi18n_universal__space_chart");
                if (count > 1) return count.ToString() + CPSProUI.i18n.I18n.tr("cpsproi18n_universal__space_charts");
                return "";
            }
        }

        /// <summary>
        /// Gets the last modified date.
        /// </summary>
        public DateTime? LastModified
        {
            get
            {
                if (m_subject != null)
                    return m_subject.LastModified;
                return null;
            }
        }
        /// <summary>
        /// Gets the created date.
        /// </summary>
        public DateTime? Created
        {
            get
            {
                if (m_subject != null)
                {
                    return m_subject.Created;
                }
                return null;
            }
        }
        /// <summary>
        /// Gets the created date and time label.
        /// </summary>
        public String CreatedDateLabel
        {
            get
            {
                var created = Created;
                if (created != null)
                {
                    return CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinfoprovider__created") + created.Value.ToShortDateString();
                }
                return String.Empty;
            }
        }

        /// <summary>
        /// Determines if this subject was modified today.
        /// </summary>
        public bool WasModifiedToday
        {
            // True when either the last-modified date or the created date falls on today's local
            // date; only the date part is compared.
            get
            {
                if (this.LastModified.HasValue)
                {
                    if (this.LastModified.Value.Date == DateTime.Today)
                    {
                        return true;
                    }
                }
                if (this.Created.HasValue)
                {
                    if (this.Created.Value.Date == DateTime.Today)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if subject requires review.
        /// </summary>
        public bool RequiresReview {
            // Empty reports false and ignores writes; PropertyChanged is raised only when the
            // stored flag actually changes.
            get {
                if (m_subject == null)
                    return false;
                return m_subject.RequiresReview;
            }
            set {
                if (m_subject == null)
                    return;
                if (m_subject.RequiresReview != value)
                {
                    m_subject.RequiresReview = value;
                    OnPropertyChanged("RequiresReview");
                }
            }
        }
        /// <summary>
        /// Retrieves whether or not the model is valid to edit or not
        /// </summary>
        public bool IsEditable
        {
            // A subject written by newer software is read-only here; Rename and SaveModel both
            // check for this.
            get
            {
                if (m_subject == null)
                    return false;
                return !m_subject.RequiresNewerSoftware;
            }
        }

        /// <summary>
        /// Gets a value indicating if subject requires integrity check - this should be true for subjects imported from older versions of CPS.
        /// </summary>
        public bool RequiresIntegrityCheck
        {
            get
            {
                if (m_subject == null)
                    return false;
                return m_subject.RequiresIntegrityCheck;
            }
        }


        /// <summary>
        /// Gets a value indicating if subject has first name.
        /// </summary>
        public bool HasFirstName
        {
            get
            {
                if (m_subject == null)
                    return false;
                return !string.IsNullOrWhiteSpace(FirstName);
            }
        }
        /// <summary>
        /// Gets a value indicating if subject has last name.
        /// </summary>
        public bool HasLastName
        {
            get
            {
                if (m_subject == null)
                    return false;
                return !string.IsNullOrWhiteSpace(LastName);
            }
        }
        /// <summary>
        /// Gets the subject's full name.
        /// </summary>
        public string FullName
        {
            // Always joins the two parts with one space, so a subject with no names gives " ",
            // which the ...OrID properties treat as blank and replace with the ID.
            get {
                if (m_subject == null)
                    return null;
                
                return string.Format("{0} {1}", FirstName, LastName);
            }
        }
        /// <summary>
        /// Gets the subjects full name. if not specified, return the subject ID.
        /// </summary>
        public string FullNameOrID
        {
            get {
                if (m_subject == null)
                    return null;
                
                // Example: FirstName "A" with an empty LastName gives "A ", which is not blank, so
                // it is returned instead of the ID.
                if (!string.IsNullOrWhiteSpace(FullName))
                    return FullName;
                return ID;
            }
        }
        /// <summary>
        /// Gets the subjects full name (or ID) + the underlying file name for this provider..
        /// </summary>
        public string FullNameOrIDAndFileName
        {
            get {
                if (m_subject == null)
                    return null;
                return (string.IsNullOrWhiteSpace(FullName) ? ID : FullName) + ", " + m_subject.FileNameWithoutExtension;
            }
        }

        /// <summary>
        /// Gets the subject's full name or ID, or a string indicating a create action.
        /// </summary>
        public string FullNameOrIDOrCreate
        {
            get
            {
                // Empty is shown as a prompt to create a new subject, placed after a leading line
                // break.
                if (m_subject == null)
                    return "\r\n" + CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinfoprovider__createnewsubject");
                return FullNameOrID;
            }
        }
        /// <summary>
        /// Gets the subject's ID, or a string indicating a create action.
        /// </summary>
        public string IDOrCreate
        {
            get
            {
                if (m_subject == null)
                    return "\r\n" + CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinfoprovider__createnewsubject");
                return ID;
            }
        }

        /// <summary>
        /// Returns the full name, id or "create new".. based on config (taken from cps 1x)
        /// </summary>
        public string FullNameOrIDOrCreateBasedOnConfig
        {
            get
            {
                // The profile setting decides whether subject lists show IDs or names; only the
                // exact value "id" picks IDs.
                if (Global.SubjectListType == "id")
                {
                    return IDOrCreate;
                }
                return FullNameOrIDOrCreate;
            }
        }

        /// <summary>
        /// Returns the full name, id or "create new".. based on config (taken from cps 1x)
        /// </summary>
        public string FullNameOrIDBasedOnConfig
        {
            get
            {
                if (Global.SubjectListType == "id")
                {
                    return ID;
                }
                return FullNameOrID;
            }
        }

        /// <summary>
        /// Gets a value indicating if this provider represents a subject to create.
        /// </summary>
        public bool IsCreateNew
        {
            // True only for a provider with no model, which in practice is Empty.
            get
            {
                if (m_subject == null)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Gets the subject's thumbnail image source.
        /// </summary>
        public ImageSource ThumbnailImageSource
        {
            // The ThumbNail item holds the name of an entry under ProfileImages. The embedded PNG
            // data of that entry is tried first, then its stored path; any failure falls back to
            // the generic profile icon, and Empty gets the new-subject icon.
            get {
                if (m_subject != null)
                {
                    var item = m_subject.GetInformationItem("ThumbNail");
                    try
                    {
                        if (item != null)
                        {
                            // Embedded image
                            var thumb = m_subject.GetInformationItem("ProfileImages." + item.Value + ".Data");

                            if (thumb != null)
                            {
                                // The data is base64 text of a PNG, as written by SetProfileImage;
                                // only its first frame is returned.
                                byte[] bytes = Convert.FromBase64String(thumb.Value);
                                var s = new System.IO.MemoryStream(bytes);
                                var decoder = new PngBitmapDecoder(s, BitmapCreateOptions.None, BitmapCacheOption.Default);
                                return decoder.Frames[0];
                            }
                            else
                            {
                                string path = null;
                                var pathitem = m_subject.GetInformationItem("ProfileImages." + item.Value + ".Path");
                                if (pathitem != null)
                                {
                                    path = pathitem.Value;
                                    // Rooted paths are used as they are, relative paths are
                                    // resolved against the subject folder, and a file that does
                                    // not exist leaves the path null so the fallback icon is used.
                                    if (Path.IsPathRooted(path))
                                    {
                                        if (!System.IO.File.Exists(path))
                                        {
                                            path = null;
                                        }
                                    }
                                    else
                                    {
                                        path = Path.Combine(m_subject.GetSubjectDirectory(), path);
                                        if (!System.IO.File.Exists(path))
                                        {
                                            path = null;
                                        }
                                    }
                                }
                                if (path != null)
                                {
                                    // linked to the subject directory..
                                    var uri = new Uri(path);
                                    var bi = new BitmapImage();
                                    bi.BeginInit();
                                    // OnLoad reads the whole image during EndInit, so WPF does not
                                    // keep the image file open afterwards.
                                    bi.CacheOption = BitmapCacheOption.OnLoad;
                                    bi.UriSource = uri;
                                    bi.EndInit();
                                    return bi;
                                }
                            }
                        }
                    }
                    catch
                    {

                    }

                    // Reached when there is no thumbnail, no data or path that resolves, or when
                    // decoding throws.
                    return new DrawingImage(Application.Current.TryFindResource("XamlIconSubjectProfile") as DrawingGroup);

                }
                return new DrawingImage(Application.Current.TryFindResource("XamlIconNewSubject") as DrawingGroup);
            }
        }

        /// <summary>
        /// Determines if a profile image attribute has been set.
        /// </summary>
        public bool HasThumbnailImage {
            // Only checks that the ThumbNail pointer exists, not that its image can be loaded.
            get {
                if (m_subject != null)
                {
                    var item = m_subject.GetInformationItem("ThumbNail");
                    return item != null;
                }
                return false;
            }
        }
        /// <summary>
        /// Gets the subject's physical id.
        /// </summary>
        public string ID { get {
            if (m_subject == null)
                return null;
            
            return m_subject.Id; 
        } }
        /// <summary>
        /// Gets the first letter of the subject's id.
        /// </summary>
        public string IDFirstLetter
         {
            get {
                if (m_subject == null)
                    return null;
                // Upper-cased first character of the Id, for grouping or indexing.
                return m_subject.Id.Substring(0,1).ToUpper();                
            }
        }

        /// <summary>
        /// Gets the subjects social security number.
        /// </summary>
        public string SSN { 
            get {
                if (m_subject == null)
                    return null;
                
                // The ...Create call adds an empty item when none exists, so reading a name or SSN
                // can add an item to the model.
                return m_subject.GetInformationItemCreate("SSN").Value;
            }
            set {
                // Setters go through SetInformationItemValue, so assigning a blank value deletes
                // the stored item.
                SetInformationItemValue("SSN", "ssnType", value);
            }
        }
        /// <summary>
        /// Gets the subject's first name.
        /// </summary>
        public string FirstName { 
            get {
                if (m_subject == null)
                    return null;
                
                return m_subject.GetInformationItemCreate("FirstName").Value;
            }
            set {
                SetInformationItemValue("FirstName", "string", value);
            }
        }
        /// <summary>
        /// Gets the subject's middle name.
        /// </summary>
        public string MiddleName {
            get
            {
                if (m_subject == null)
                    return null;
                
                return m_subject.GetInformationItemCreate("MiddleName").Value;
            }
            set {
                SetInformationItemValue("MiddleName", "string", value);
            }
        }
        /// <summary>
        /// Gets the subject's last name.
        /// </summary>
        public string LastName
        {
            get
            {
                if (m_subject == null)
                    return null;

                return m_subject.GetInformationItemCreate("LastName").Value;
            }
            set {
                SetInformationItemValue("LastName", "string", value);
            }
        }
        /// <summary>
        /// Gets the sex of this test subject..
        /// </summary>
        public string Sex { 
            get {
                if (m_subject == null)
                    return null;
                
                // Unlike the name getters, Sex and MaritalStatus do not create the item; a missing
                // item reads as an empty string.
                var item = m_subject.GetInformationItem("Sex");
                if (item == null) return "";
                return item.Value;
            }
            set {
                SetInformationItemValue("Sex", "sexType", value);
            }
        }
        /// <summary>
        /// gets the primary examiner for this subject.
        /// </summary>
        public string PrimaryExaminer { get; private set; }

        /// <summary>
        /// Refreshes any dynamic properties of the test subject.
        /// </summary>
        public void RefreshExtendedInformation()
        {
            // Requires a provider with a subject. The first examiner from the subject's list
            // becomes PrimaryExaminer, and "--" is used when the list is empty or that name is
            // blank.
            PrimaryExaminer = this.Subject.GetExaminersList().FirstOrDefault();
            if (string.IsNullOrWhiteSpace(PrimaryExaminer))
            {
                PrimaryExaminer = "--";
            }

            OnPropertyChanged("PrimaryExaminer");
        }

        /// <summary>
        /// Gets the marital status of the subject.
        /// </summary>
        public string MaritalStatus
        {
            get
            {
                if (m_subject == null)
                    return null;

                var item = m_subject.GetInformationItem("MaritalStatus");
                if (item == null) return "";
                return item.Value;
            }
            set
            {
                SetInformationItemValue("MaritalStatus", "maritalstatusType", value);
            }
        }
        /// <summary>
        /// Gets the subject's date of birth.
        /// </summary>
        public DateTime? DateOfBirth { 
            // The stored text is parsed with DateTime.Parse, which throws on text it cannot parse;
            // Age catches that, and other callers get the exception.
            get {
                Log.Debug("Subjects", "Getting Subject DateOfBirth Value " + DateTime.Now.ToLongTimeString());
                if (m_subject == null)
                    return null;
                if (m_subject.GetInformationItem("DateOfBirth") == null)
                {
                    return null;
                }
                DateTime dob = DateTime.Parse(m_subject.GetInformationItem("DateOfBirth").Value);
                if (dob == new DateTime(1900, 1, 1)) //Sometimes the birthdate is used by polygraph machines to represent an unknown dob
                    return null; //This hack is to keep i from displaying stupid ages to users
                return dob;
            }
            set {
                // Stored as yyyy-MM-dd. A null value or the 1900-01-01 marker leaves any existing
                // stored date untouched, so the date cannot be cleared through this setter.
                if (value.HasValue && value.Value != new DateTime(1900,1,1))
                    SetInformationItemValue("DateOfBirth", "date", value.Value.ToString("yyyy-MM-dd"));
            }
        }
        /// <summary>
        /// Gets the subject's age.
        /// </summary>
        public int Age
        {
            // Works out full years between the date of birth and now. For example, someone born in
            // June, measured in March of a year 24 years later, gets 24 minus 1, which is 23,
            // because this year's birthday has not come yet.
            get
            {
                try
                {
                    if (this.DateOfBirth.HasValue)
                    {
                        DateTime todaysDate = System.DateTime.Now;
                        DateTime dateOfBirth = DateOfBirth.Value;
                        int age = todaysDate.Year - dateOfBirth.Year;
                        // One year less while this year's birthday is still to come.
                        if (dateOfBirth > todaysDate.AddYears(-age)) age--;
                        return age;
                    }
                }
                catch (Exception)
                {

                }

                // A missing or unparsable date of birth gives 0, a date of birth in the future a
                // negative age. The biographical summary leaves out ages that are not positive.
                return 0;
            }
        }

        /// <summary>
        /// Gets the first education entry for this subject.
        /// </summary>
        public string FirstEducation { 
            get {
                if (m_subject == null)
                    return null;

                // Takes the first entry of the list; the list item is created on the model if it
                // is missing, and an empty list gives null.
                var subjectInfoItem = GetOrCreateFirstSubjectInfoItem("Educations");
                if (subjectInfoItem == null)
                    return null;
                return subjectInfoItem.Value;
            }
        }

        /// <summary>
        /// Gets the first ethincity entry for this subject.
        /// </summary>
        public string FirstEthnicity { 
            get {
                if (m_subject == null)
                    return null;

                var subjectInfoItem = GetOrCreateFirstSubjectInfoItem("Ethnicities");
                if (subjectInfoItem == null)
                    return null;
                return subjectInfoItem.Value;
            }
        }

        /// <summary>
        /// Gets the first citizenship entry for this subject
        /// </summary>
        public string FirstCitizenship { get {
            if (m_subject == null)
                return null;
            
            var subjectInfoItem = GetOrCreateFirstSubjectInfoItem("Citizenships");
            if (subjectInfoItem == null)
                return null;
            return subjectInfoItem.Value;
        } }
        /// <summary>
        /// Gets the first phone number entry for thi subject.
        /// </summary>
        public string FirstPhoneNumber { get {
            if (m_subject == null)
                return null;

            var subjectInfoItem = GetOrCreateFirstSubjectInfoItem("PhoneNumbers");
            if (subjectInfoItem == null)
                return null;

            return subjectInfoItem.Value;
        } }
        /// <summary>
        /// Gets the first email entry for this subject.
        /// </summary>
        public string FirstEmail { get {
            if (m_subject == null)
                return null;

            var subjectInfoItem = GetOrCreateFirstSubjectInfoItem("Emails");
            if (subjectInfoItem == null)
                return null;
            return subjectInfoItem.Value;
        } }
        /// <summary>
        /// Gets the first street address for this subject.
        /// </summary>
        public AddressProvider FirstAddress { get {
            if (m_subject == null)
                return null;

            var subjectInfoItem = GetOrCreateFirstSubjectInfoItem("Street-Addresses");
            if (subjectInfoItem == null)
                return null;
            // The first entry is cast to an aggregator, so an entry that is not an address
            // aggregator throws here.
            return new AddressProvider((SubjectInformationAggregator)subjectInfoItem);
        } }
        /// <summary>
        /// Gets the first street address for this subject in a single string.
        /// </summary>
        public string FirstAddressString
        {
            get
            {
                if (m_subject == null)
                    return null;

                var subjectInfoItem = GetOrCreateFirstSubjectInfoItem("Street-Addresses");
                if (subjectInfoItem != null)
                {
                    var address = new AddressProvider((SubjectInformationAggregator)subjectInfoItem);
                    if (address != null)
                    {
                        // Non-blank parts are joined with ", " in the order street, city, state,
                        // zip, country. For example, street S, city C and zip Z give "S, C, Z".
                        string addr = "";
                        
                        if (!string.IsNullOrWhiteSpace(address.Street))
                            addr = address.Street;
                        if (!string.IsNullOrWhiteSpace(address.City))
                            addr = addr + ", " + address.City;
                        if (!string.IsNullOrWhiteSpace(address.State))
                            addr = addr + ", " + address.State;
                        if (!string.IsNullOrWhiteSpace(address.Zip))
                            addr = addr + ", " + address.Zip;
                        if (!string.IsNullOrWhiteSpace(address.Country))
                            addr = addr + ", " + address.Country;
                        return addr;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Gets all of the education entries for this subject.
        /// </summary>
        public List<string> Educations
        {
            // The list properties read and write through the shared string-list helpers, each with
            // its own list name and child item name.
            get
            {
                return GetAllSubjectInfoItemsAsStrings("Educations");
            }
            set
            {
                SetSubjectInfoItemsFromStrings("Educations", "Education", value);
            }
        }
        /// <summary>
        /// Gets all the ethnicity entries for this test subject.
        /// </summary>
        public List<string> Ethnicities
        {
            get
            {
                return GetAllSubjectInfoItemsAsStrings("Ethnicities");
            }
            set
            {
                SetSubjectInfoItemsFromStrings("Ethnicities", "Ethnicity", value);
            }
        }

        /// <summary>
        /// Gets all the citizenship entries for this test subject.
        /// </summary>
        public List<string> Citizenships
        {
            get
            {
                return GetAllSubjectInfoItemsAsStrings("Citizenships");
            }
            set
            {
                SetSubjectInfoItemsFromStrings("Citizenships", "Citizenship", value);
            }
        }
        /// <summary>
        /// Gets all the phone numbers for this subject.
        /// </summary>
        public List<string> PhoneNumbers
        {
            get
            {
                return GetAllSubjectInfoItemsAsStrings("PhoneNumbers");
            }
            set
            {
                SetSubjectInfoItemsFromStrings("PhoneNumbers", "PhoneNumber", value);
            }
        }
        /// <summary>
        /// Gets all the emails for this subject.
        /// </summary>
        public List<string> Emails
        {
            get
            {
                return GetAllSubjectInfoItemsAsStrings("Emails");
            }
            set
            {
                SetSubjectInfoItemsFromStrings("Emails", "Email", value);
            }
        }

        /// <summary>
        /// Gets all the addresses for this subject.
        /// </summary>
        public List<AddressProvider> StreetAddresses { get {
            // Each stored entry is wrapped in a new AddressProvider built on that entry.
            if (m_subject != null)
            {
                List<AddressProvider> result = new List<AddressProvider>();
                var list = GetOrCreateSubjectInfoItem("Street-Addresses");
                foreach (var o in list.InformationItems)
                {
                    result.Add(new AddressProvider((SubjectInformationAggregator)o));
                }
                return result;                
            }
            return null;
        }
            set
            {
                var addresses = GetOrCreateSubjectInfoItem("Street-Addresses");
                // One existing entry and one new address: the existing entry is updated field by
                // field, but only if it is named "Address" and typed "List", compared ignoring
                // case.
                if (addresses.InformationItemsCount == 1 && value.Count == 1)
                {
                    var address = value[0];
                    var subjectInfoItem = addresses.InformationItems.First();
                    
                    // Entries built by the rebuild branch below are typed "list", which passes
                    // this case-insensitive check on a later single-address write.
                    if (address != null && string.Compare(subjectInfoItem.Name, "Address", true) == 0 && string.Compare(subjectInfoItem.Type, "List", true) == 0)
                    {
                        subjectInfoItem.GetInformationItemCreate("Street", "string", address.Street, false).Value = address.Street;
                        subjectInfoItem.GetInformationItemCreate("City", "string", address.City, false).Value = address.City;
                        subjectInfoItem.GetInformationItemCreate("State", "string", address.State, false).Value = address.State;
                        subjectInfoItem.GetInformationItemCreate("Zip", "string", address.Zip, false).Value = address.Zip;
                        subjectInfoItem.GetInformationItemCreate("Country", "string", address.Country, false).Value = address.Country;
                        return;
                    }
                }
                // Any other shape clears every stored address and writes one "Address" entry, with
                // five string fields, for each value.
                addresses.ClearInformationItems();
                if (value != null)
                {
                    foreach (var val in value)
                    {
                        var addressItem = addresses.CreateInformationItem("Address","list",string.Empty, false);
                        addressItem.CreateInformationItem("Street", "string", val.Street, false);
                        addressItem.CreateInformationItem("City", "string", val.City, false);
                        addressItem.CreateInformationItem("State", "string", val.State, false);
                        addressItem.CreateInformationItem("Zip", "string", val.Zip, false);
                        addressItem.CreateInformationItem("Country", "string", val.Country, false);
                    }
                }
            }
         }

        /// <summary>
        /// Sets the profile image.
        /// </summary>
        /// <param name="imgSource"></param>
        /// <param name="name"></param>
        /// <param name="path"></param>
        /// <param name="dateTaken"></param>
        public void SetProfileImage(BitmapSource imgSource, string name, string path, DateTime dateTaken)
        {
            // Shrinks the image so its longer side is at most 512 pixels, keeping its proportions,
            // and never enlarges it. A null image is ignored.
            if (imgSource != null)
            {
                double oldWidth = imgSource.PixelWidth;
                double oldHeight = imgSource.PixelHeight;

                double maxSideSize = 512;
                // Example: 2048x1024 gives newWidth 512 and newHeight 256, so scale is 0.25.
                // 1000x2000 gives 512*1000/2000 = 256 by 512, so scale is 0.256. 300x200 gives
                // scale 1, so the image is kept as it is.
                double newWidth = (oldWidth > oldHeight) ? Math.Min(maxSideSize, oldWidth) : Math.Min(maxSideSize, oldHeight) * oldWidth / oldHeight;
                double newHeight = newWidth * oldHeight / oldWidth;

                double xscale = newWidth / oldWidth;
                double yscale = newHeight / oldHeight;

                // Capping the scale at 1 keeps images smaller than 512 pixels from being enlarged.
                var scale = Math.Min(Math.Min(xscale, yscale), 1);

                var transformedBitmap = new TransformedBitmap(imgSource, new ScaleTransform(scale, scale));
                SetProfileImage(BitmapFrame.Create(transformedBitmap), name, path, dateTaken);
            }
        }

        /// <summary>
        /// Stores one profile image on the model: an entry under ProfileImages with name, path,
        /// date and PNG data, plus the ThumbNail pointer to that entry. Does nothing without a
        /// model.
        /// </summary>
        private void SetProfileImage(BitmapFrame bitmapFrame, string name, string path, DateTime dateTaken)
        {
            if (bitmapFrame == null || m_subject == null)
                return;

            var item = m_subject.GetInformationItemCreate("ProfileImages", "list");
            SubjectInformationItem imageEntry = null;
            // Only one image entry is kept: the first existing entry has its children cleared and
            // is reused, so the ThumbNail pointer stays the same.
            if (item.InformationItemsCount > 0)
            {
                imageEntry = item.InformationItems.First();
                imageEntry.ClearInformationItems();
            }
            else
            {
                // A first image gets a new GUID as its entry name.
                imageEntry = item.CreateInformationItem(Guid.NewGuid().ToString(), "list", string.Empty, false);
            }
            imageEntry.CreateInformationItem("Name", "string", name, false);
            imageEntry.CreateInformationItem("Path", "string", path, false);
            imageEntry.CreateInformationItem("DateTaken", "string", dateTaken.ToString("yyyy-MM-dd"), false);

            // ThumbNail holds the entry's name, which ThumbnailImageSource uses to build the
            // "ProfileImages.<name>.Data" and ".Path" lookups.
            m_subject.GetInformationItemCreate("ThumbNail", "string", imageEntry.Name, false).Value = imageEntry.Name;

            try
            {
                //add the image stream data (?)
                var encoder = new PngBitmapEncoder();
                // If encoding throws, the error is swallowed and the entry has no Data child, so
                // ThumbnailImageSource falls back to the stored Path.
                encoder.Frames.Add(bitmapFrame);

                var ms = new System.IO.MemoryStream();
                encoder.Save(ms);
                var imgdata = ms.GetBuffer();
                string imgsource = Convert.ToBase64String(imgdata, 0, imgdata.Length);
                ms.Close();
                imageEntry.CreateInformationItem("Data", "binary", imgsource, false);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes all profile images.
        /// </summary>
        public void RemoveAllProfileImages()
        {
            m_subject.RemoveInformationItem("ProfileImages");
            m_subject.RemoveInformationItem("Thumbnail");
        }

        /// <summary>
        /// Gets the additional fields.
        /// </summary>
        public List<AdditionalSubjectInfoProvider> GetAdditionalFields()
        {
            // When only one source has fields, that source is returned as it is; merging only
            // happens when both have fields, and null is returned when neither has any.
            var configItems = GetAdditionalFieldsFromConfig();
            var subjectItems = GetAdditionalFieldsFromSubject();

            if (configItems == null && subjectItems == null)
                return null;
            if (configItems == null && subjectItems != null)
                return subjectItems;
            if (configItems != null && subjectItems == null)
                return configItems;
            return MergeAdditionalItems(configItems, subjectItems);
        }
        /// <summary>
        /// Sets the additional field.
        /// </summary>
        public void SetAdditionalField(string fieldname, string value)
        {
            // A null or empty field name, or a null value, is ignored. Otherwise every child of
            // AdditionalItems whose name matches, ignoring case, is updated, and a new string item
            // is added only when none matched.
            if (!string.IsNullOrEmpty(fieldname) && value != null)
            {
                
                var item = GetOrCreateSubjectInfoItem("AdditionalItems");
                bool didset = false;
                if (item.InformationItemsCount > 0)
                {
                    foreach (var i in item.InformationItems)
                    {
                        if (string.Compare(i.Name, fieldname, true) == 0)
                        {
                            didset = true;
                            i.Value = value;
                        }
                    }
                }
                if (!didset)
                {
                    item.CreateInformationItem(fieldname, "string", value, false);
                }
            }
        }

        /// <summary>
        /// Gets the biographical key value pairs.
        /// </summary>
        public List<string[]> GetBiographicalKeyValuePairs()
        {
            // The sex and marital-status type providers translate stored codes into display text
            // for the rows below.
            var infoTypes = new Prinonia.Core.Config.InformationTypes(Global.UserProfileManager.CurrentProfile);
            var sextypes = new SexTypesProvider(infoTypes);
            sextypes.FillTypes();
            var maritaltypes = new MaritalTypesProvider(infoTypes);
            maritaltypes.FillTypes();

            // Builds label/value rows for a printable profile in a fixed order, leaving out any
            // field that is blank. Age is included only when it is positive, so an unknown or
            // future date of birth gives no age row.
            List<string[]> result = new List<string[]>();
            if (!string.IsNullOrWhiteSpace(this.ID))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_id"), this.ID });
            }
            // Name
            if (!String.IsNullOrWhiteSpace(this.FullName))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_name"), this.FullName });
            }
            // SSN
            if (!String.IsNullOrWhiteSpace(this.SSN))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_ssn"), this.SSN });
            }
            // Dob
            if (this.DateOfBirth != null)
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_dateofbirth"), this.DateOfBirth.Value.ToShortDateString() });
            }
            // Age
            if (this.Age > 0)
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_age"), this.Age.ToString() });
            }
            // Marital Status
            if (!String.IsNullOrWhiteSpace(MaritalStatus))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_maritalstatus"), maritaltypes.GetI18n(this.MaritalStatus) });
            }
            // Sex
            if (!String.IsNullOrWhiteSpace(this.Sex))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_sex"), sextypes.GetI18n(this.Sex) });
            }
            // Address
            if (!String.IsNullOrWhiteSpace(this.FirstAddressString))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_address"), this.FirstAddressString});
            }
            // Phone
            if (!String.IsNullOrWhiteSpace(this.FirstPhoneNumber))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_phone"), this.FirstPhoneNumber });
            }
            // Email
            if (!String.IsNullOrWhiteSpace(this.FirstEmail))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_email"), this.FirstEmail });
            }
            // Ethnicity
            if (!String.IsNullOrWhiteSpace(this.FirstEthnicity))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_ethnicity"), this.FirstEthnicity });
            }
            // Education
            if (!String.IsNullOrWhiteSpace(this.FirstEducation))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_education"), this.FirstEducation });
            }
            // Citizenship
            if (!String.IsNullOrWhiteSpace(this.FirstCitizenship))
            {
                result.Add(new string[] { CPSProUI.i18n.I18n.tr("cpsproi18n_printing_subjectprofile_info_citizenship"), this.FirstCitizenship });
            }
            return result;
        }

        /// <summary>
        /// Returns only the extra fields stored on the subject, as title/value pairs; with none,
        /// the result is an empty list rather than null.
        /// </summary>
        public List<string[]> GetAdditionalBiographicalKeyValuePairs()
        {
            List<string[]> result = new List<string[]>();

            var fromsubject = GetAdditionalFieldsFromSubject();

            if (fromsubject != null)
            {
                foreach (var info in fromsubject)
                {
                    result.Add(new string[] { info.Title, info.SelectedItem });
                }
            }

            return result;
        }

        /// <summary>
        /// Wraps each data section of the model, such as those added by CreateNewSubject, in its
        /// own provider; without a model the list is empty.
        /// </summary>
        public List<SubjectDataSectionProvider> GetSubjectDataSections()
        {
            var result = new List<SubjectDataSectionProvider>();
            if (this.Subject != null && this.Subject.DataSections != null)
            {
                foreach (var section in this.Subject.DataSections)
                {
                    result.Add(new SubjectDataSectionProvider(section));
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up a translation for a section name and falls back to alternate, then to the name
        /// itself. Null or empty names are returned unchanged.
        /// </summary>
        public string GetTranslatedSubjectInfoSectionName(string name, string alternate)
        {
            if (name == null || name == "")
            {
                return name;
            }
            string lookup = name;
            // Translated string dictionaries contain the name of the original section in the default language as the translation key.
            lookup = lookup.ToLower().Replace(" ", "");
            // The key is built from the name lower-cased with spaces removed; for example "Prior
            // Polys" becomes "cpsproi18n_subjectinfosection__priorpolys". The fallbacks below are
            // used only when the lookup comes back null or empty.
            lookup = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectinfosection__" + lookup);
           
            if (lookup != null && lookup != "")
            {
                return lookup;
            }
            if (alternate != null && alternate != "")
            {
                return alternate;
            }
            return name;
        }
        /// <summary>
        /// Generates the path.
        /// </summary>
        public String GetNextAvailableQuestionFileName(string name)
        {
            // Returns a full .ques path in the subject's questionlists folder that does not exist
            // yet, creating the folder if needed. A trailing ".ques" on the name is removed first.
            if (name.EndsWith(".ques"))
                name = name.Substring(0, name.Length - 5);
            if (name.Contains(Path.PathSeparator))
                name = Path.GetFileName(name);
            var qlPath = Path.Combine(this.Subject.GetSubjectDirectory(), "questionlists");
            if (!Directory.Exists(qlPath))
                Directory.CreateDirectory(qlPath);

            // If "<name>.ques" is free, that path is used as it is.
            if (!File.Exists(Path.Combine(qlPath, string.Format("{0}.ques", name))))
                return Path.Combine(qlPath, string.Format("{0}.ques", name));
            // Otherwise every file that starts with the name is checked, and the number after an
            // optional "-" is parsed; text that is not a number counts as 0.
            var matches = Directory.GetFiles(qlPath, string.Format("{0}*.ques", name));
            int max = 0;
            foreach (var match in matches)
            {
                var s = Path.GetFileNameWithoutExtension(match);
                var t = s.Replace(name, "").Trim();
                if (t.StartsWith("-")) t = t.Substring(1).Trim();
                int index = 0;
                int.TryParse(t, out index);
                if (max < index)
                    max = index;
            }
            // Example: with "Q.ques" and "Q - 2.ques" present, the numbers found are 0 and 2, so
            // the result is "Q - 3.ques".
            return Path.Combine(qlPath, string.Format("{0} - {1}.ques", name, max + 1));

        }

        /// <summary>
        /// Gets the index of the chart.
        /// </summary>
        public int GetChartIndex(Chart chart)
        {
            // Display numbering starts at 0 when any chart has ChartId "0", and at 1 otherwise.
            // For example, Index 2 shows as 3 when no chart has Id "0". Reading Charts here loads
            // the charts if they are not loaded yet.
            int z = 1;
            foreach (var ch in this.Charts)
            {
                if (ch.ChartId == "0")
                {
                    z = 0; break;
                }
            }
            return chart.Index + z;
        }

        /// <summary>
        /// Called when the chart list changes. It refreshes the UI context's numerical scoresheet
        /// if there is one, and the analysis scoresheet only if it has already been created, so a
        /// chart change never forces that scoresheet to be built.
        /// </summary>
        private void ReloadScoresheets()
        {
            if (UIContext.CurrentContext.HasNumericalScoresheet)
            {
                UIContext.CurrentContext.NumericalScoresheet.RefreshCharts();
            }
            if (m_analysisScoresheet.IsValueCreated)
            {
                m_analysisScoresheet.Value.RefreshCharts();
            }
        }
        /// <summary>
        /// Returns true if the scoresheet with the specified name exists..
        /// </summary>
        public bool CheckNumericalScoresheetExists(string name)
        {
            // Compares file names without extensions, ignoring case, against the subject's stored
            // numerical score files.
            var res = Subject.GetObjectsFileInfo<NumericalScore>();
            bool exists = false;
            foreach (var r in res)
            {
                if (string.Compare(Path.GetFileNameWithoutExtension(r.FullName), name, true) == 0)
                {
                    exists = true;
                    break;
                }
            }
            return exists;

        }

        /// <summary>
        /// Returns the active scoresheets name if there is one..
        /// </summary>
        public string GetActiveNumericalScoresheetName()
        {
            // The active name is stored as a metadata entry with a fixed prefix; only the first
            // entry with that prefix is used.
            if (m_subject == null)
                return null;

            int index = -1;
            for (int z = 0; z < m_subject.MetadataCount; z++)
            {
                if (m_subject.GetMetadata(z).StartsWith("scoring::active_numericalscoresheet="))
                {
                    index = z; break;
                }
            }
            if (index != -1)
            {
                // 36 is the length of the "scoring::active_numericalscoresheet=" prefix, so what
                // remains is the scoresheet name.
                return m_subject.GetMetadata(index).Substring(36);
            }
            return null;
        }

        /// <summary>
        /// Sets the name of the scoresheet the name to be the current active one.
        /// </summary>
        public bool SetActiveNumericalScoresheetName(string scoresheetName)
        {
            if (m_subject == null)
                return false;

            // Returns true only when the stored name changed, which also triggers a save; setting
            // the same name again, ignoring case, writes nothing.
            int index = -1;
            bool dirty = false;
            for (int z = 0; z < m_subject.MetadataCount; z++)
            {
                if (m_subject.GetMetadata(z).StartsWith("scoring::active_numericalscoresheet="))
                {
                    index = z; break;
                }
            }
            if (index != -1)
            {
                if (string.Compare(m_subject.GetMetadata(index).Substring(36), scoresheetName, true) != 0)
                {
                    m_subject.SetMetadata(index, string.Format("scoring::active_numericalscoresheet={0}", scoresheetName));
                    dirty = true;
                }
            }
            else
            {
                // With no existing entry, the tag is written at index -1, the same call
                // CreateNewSubject uses to add its creation tag.
                m_subject.SetMetadata(-1, string.Format("scoring::active_numericalscoresheet={0}", scoresheetName));
                dirty = true;
            }
            if (dirty)
            {
                SaveModel();
            }

            return dirty;
        }

        /// <summary>
        /// Refreshes the question lists.
        /// </summary>
        public void RefreshQuestionLists()
        {
            _questionLists = null;
            OnPropertyChanged("QuestionLists");
        }

        /// <summary>
        /// Saves the model.
        /// </summary>
        public void SaveModel()
        {
            // Saves only when the model is dirty. A model from newer software is never written;
            // the user gets an error message instead.
            if (m_subject != null && m_subject.IsDirty)
            {
                if (!m_subject.RequiresNewerSoftware)
                {
                    m_subject.Save(SerializerKind.CPSpro2010);
                }
                else
                {
                    NavigationManager.ShowSubjectRequiresNewerVersionError(m_subject, CPSProUI.i18n.I18n.tr("cpsproi18n_error_saving_subject_requires_newer_software"));
                }
            }
        }

        /// <summary>
        /// Changes the subject number, automatically whole number incremented if duplicate is found
        /// </summary>
        /// <param name="newId"></param>
        public bool Rename(string newId)
        {
            // Public entry point; returns false without renaming when the provider is active, has
            // no model or cannot be edited.
            return Rename(newId, false);
        }

        private bool Rename(string newId, bool autoIncrementOnDuplicate)
        {
            if (m_subject == null)
                return false;

            //Prohibit if this is active subject - this is important. Because we are going to unload this subject, and then try to load it under another path - it is highly likely that we will not be able to delete the existing directory causing it to show up as a subject in the list, and a duplicate will be created when the charts are reloaded. You could actually end up showing up twice in the subject list in this case.
            if (IsActiveSubject)
                return false;

            if (!IsEditable)
                return false;

            // The Id is trimmed, so surrounding blanks never reach the folder name.
            newId = newId.Trim();

            //Unload the subject..
            Deactivate();

            bool renamed = false;
            try
            {
                // Deactivate has already saved charts and the model and released what was loaded,
                // so the model's files can be moved. An exception is logged and reported as a
                // false return.
                m_subject.Rename(newId, false);
                //Update any dependent stuff here..
                EnsureDependentReferences();
                renamed = true;
            }
            catch (Exception e)
            {
                Log.LogError("Error renaming subject " + m_subject.Id, e);
            }

            // After a successful rename the subject is flagged for review and saved, question
            // lists are reloaded from the new folder, and every property whose text depends on the
            // Id or name is announced.
            if (renamed)
            {
                m_subject.RequiresReview = true;
                m_subject.Save(SerializerKind.CPSpro2010);
                RefreshQuestionLists();
                this.OnPropertyChanged("ID");
                this.OnPropertyChanged("IDOrCreate");
                this.OnPropertyChanged("FullName");
                this.OnPropertyChanged("FullNameOrID");
                this.OnPropertyChanged("FullNameOrIDBasedOnConfig");
                this.OnPropertyChanged("FullNameOrIDOrCreate");
                this.OnPropertyChanged("FullNameOrIDOrCreateBasedOnConfig");
                this.OnPropertyChanged("RequiresReview");
                this.OnPropertyChanged("IDFirstLetter");
            }
            return renamed;
        }

        /// <summary>
        /// Rewrites the metadata of the subject's .wma recordings so they carry the current full
        /// name and Id, then clears the integrity flag and saves the model. It is run after renames
        /// and for subjects that need an integrity check.
        /// </summary>
        private bool EnsureDependentReferences()
        {
            bool oldDirty = false; 
            try
            {
                // Only .wma files directly inside the subject's audio folder are updated;
                // subfolders are not searched.
                var audioDir = new DirectoryInfo(Path.Combine(m_subject.GetSubjectDirectory(), @"audio"));
                if (audioDir.Exists)
                {
                    var wmaFiles = audioDir.GetFiles(@"*.wma", SearchOption.TopDirectoryOnly);
                    IWMMetadataEditor ed = null;
                    foreach (var file in wmaFiles)
                    {
                        try
                        {
                            ed = null;
                            ed = WM.CreateEditor();
                            ed.Open(file.FullName);
                            // Through the Windows Media metadata editor, Album is set to the full
                            // name and SubTitle to the subject Id.
                            var w = new WMHeaderInfo((IWMHeaderInfo)ed);
                            w.SetAttribute(new WM_Attr("Album", WMT_ATTR_DATATYPE.WMT_TYPE_STRING, this.FullName));
                            w.SetAttribute(new WM_Attr("SubTitle", WMT_ATTR_DATATYPE.WMT_TYPE_STRING, this.m_subject.Id));

                        }
                        catch (Exception e)
                        {
                            Log.LogError("Error updating audio file meta data when renaming subject " + this.m_subject.Id, e);
                        }
                        finally
                        {
                            // Flush and Close are each tried separately with errors ignored, so a
                            // failure on one file does not stop the others or leave the loop.
                            if (!object.ReferenceEquals(ed, null))
                            {
                                try { ed.Flush(); } catch { }
                                try { ed.Close(); } catch { }
                                ed = null;
                            }
                        }
                    }
                }

                // The flag is cleared even if some audio files failed; their errors were only
                // logged.
                this.m_subject.RequiresIntegrityCheck = false;
                //Force save..
                this.m_subject.Save(SerializerKind.CPSpro2010);
                oldDirty = false;
            }
            catch (Exception e)
            {
                Log.LogError("Error checking and updating subject dependent references (during integrity check) for \"" + this.m_subject.Id + "\"", e);
            }
            return oldDirty;
        }

        /// <summary>
        /// Subscribed in Charts and removed in Deactivate; any change to the list triggers
        /// ReloadScoresheets.
        /// </summary>
        private void m_charts_ListChanged(object sender, SerializableObjectListChangedEventArgs<Chart> e)
        {
            //Notify AnalysisScoresheet of changes..
            this.ReloadScoresheets();
        }

        /// <summary>
        /// A provider equals its own model or another provider that wraps an equal model. Empty
        /// equals only itself, since its null model never compares equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            
            if (ReferenceEquals(this, obj)) return true;
            if (obj is Subject)
            {
                return ((Subject)obj).Equals(m_subject);
            }
            else if (obj is SubjectProvider)
            {
                return m_subject != null ? m_subject.Equals(((SubjectProvider)obj).m_subject) : false;
            }
            return false;
        }

        /// <summary>
        /// Returns the hash cached at construction, so it matches the model's hash and the key
        /// Create uses in the cache.
        /// </summary>
        public override int GetHashCode()
        {
            return _cachedHashCode;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property when anyone is subscribed.
        /// </summary>
        protected virtual void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }
}
