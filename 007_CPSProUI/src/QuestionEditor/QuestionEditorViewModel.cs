/*
 * Backs the question editor view by keeping an observable collection of tabs, one per question
 * list, and tracking the selected tab's list as QuestionProvider. An editable subject list that
 * gets selected is also pushed into the global UIContext as the active questions. OnViewLoaded
 * must run before the option buttons are used: it seeds four enum nodes in the profile config and
 * builds ButtonCommands, which maps every enum choice string to a Command. Loading goes through
 * open-file dialogs into a new tab, and saving goes through SaveQuestionList or SaveAsNewTemplate.
 * NotifyUiRefresh raises the derived flags together whenever tabs change or the selection moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using CPSProUI.Commands;
using CPSProUI.QuestionEditor.Model;
using CPSProUI.DialogControls;
using Prinonia.Core;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using CPSProUI.Providers;
using System.Windows.Threading;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using System.IO;
using System.Windows;
using System.Timers;

namespace CPSProUI.QuestionEditor
{
    /// <summary>
    /// Raises PropertyChanged for its bindable properties; several flags are computed on read and
    /// only change when NotifyUiRefresh announces them.
    /// </summary>
    public class QuestionEditorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Source of the current profile's config, read for the option nodes and for the templates
        /// folder used by the file dialogs.
        /// </summary>
        private readonly UserProfileManager _profileManager;

        /// <summary>
        /// Assigned from outside. The commands check it for null before using its SelectedItem's
        /// editor, but LoadFromTemplateInternal, OpenTemplate and SaveTemplate set its
        /// SelectedIndex directly, so it must be set before they run.
        /// </summary>
        public CustomQuestionTabControl TheTabControl { get; set; }

        // The custom SequencesControl used for rendering Sequences, we need to access this controller from the 
        // command bindings below, since even the "Edit" related bindings will call MarkAsDirty from that control
        // and we can't do that until the control themselves have been created.  The other options might be a 
        // bit too complex, generating a CommandBinding whenever we create the SequenceControl, this is far easier/faster
        public SequencesListing TheSequenceControl;

        /// <summary>
        /// Only builds state here; the config nodes the option groups read are created later by
        /// InitConfig from OnViewLoaded.
        /// </summary>
        public QuestionEditorViewModel(UserProfileManager profileManager)
        {
            _profileManager = profileManager;

            Tabs = new ObservableCollection<CustomQuestionTabItem>();
            // Every tab add or remove re-raises TabCount and the derived button flags through
            // NotifyUiRefresh.
            Tabs.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnCollectionChanged);

            SaveActiveListOptions = new OptionButtonItems();
            // Each option group's Category is the config node key it reads, and the node's choices
            // are also keys of ButtonCommands.
            SaveActiveListOptions.Category = "questioneditor.saveactivelistaction";            

            NewSequenceOptions = new OptionButtonItems();
            NewSequenceOptions.Category = "questioneditor.newsequenceaction"; 

            LoadQuestionListOptions = new OptionButtonItems();
            LoadQuestionListOptions.Category = "questioneditor.newquestionlistaction";

            NewQuestionListOptions = new OptionButtonItems();
            NewQuestionListOptions.Category = "questioneditor.newquestionaction";
            
            // Until a tab is selected, the commands that act on QuestionProvider target whatever
            // list the global context marks active; the SelectedItem setter replaces this.
            QuestionProvider = UIContext.CurrentContext.ActiveQuestions;
        }        

        /// <summary>
        /// Ensures each of the four option nodes exists as an enum with its choices and a default
        /// value. Nodes that already exist keep the user's chosen value, so only missing nodes get
        /// defaults.
        /// </summary>
        private void InitConfig()
        {
            var config = _profileManager.CurrentProfile.Config;

            // Choices registered here must stay in step with the keys of ButtonCommands, or a
            // chosen option would have no command to run.
            var node = config.GetNode("questioneditor.newquestionaction");
            if (node == null)
            {
                node = config.InsertNode("questioneditor.newquestionaction");
                node.Type = Prinonia.Core.Config.ConfigNodeValueType.Enum;
                node.SetChoices(new[] { "toActiveSequence", "toAllSequences", "noSequence", "currentToActiveSequence" }); 
                node.Value = "toActiveSequence";
            }

            node = config.GetNode("questioneditor.newsequenceaction");
            if (node == null)
            {
                node = config.InsertNode("questioneditor.newsequenceaction");
                node.Type = Prinonia.Core.Config.ConfigNodeValueType.Enum;
                node.SetChoices(new[] { "fromActiveList", "empty" });
                node.Value = "fromActiveList";
            }

            node = config.GetNode("questioneditor.newquestionlistaction");
            if (node == null)
            {
                node = config.InsertNode("questioneditor.newquestionlistaction");
                node.Type = Prinonia.Core.Config.ConfigNodeValueType.Enum;
                node.SetChoices(new[] { "fromTemplate", "fromCurrentSubject", "fromAnotherSubject", "loadEmpty" });
                node.Value = "fromTemplate";
            }
            else
            {
                // Only the choice list is replaced when loadEmpty is missing; the stored Value is
                // left untouched, so a previously chosen option survives.
                if (!node.Choices.Contains("loadEmpty"))
                {
                    // If different version, just delete and re-create
                    node.ClearChoices();
                    node.SetChoices(new[] { "fromTemplate", "fromCurrentSubject", "fromAnotherSubject", "loadEmpty" });
                }
            }

            node = config.GetNode("questioneditor.saveactivelistaction");
            if (node == null)
            {
                node = config.InsertNode("questioneditor.saveactivelistaction");
                node.Type = Prinonia.Core.Config.ConfigNodeValueType.Enum;
                node.SetChoices(new[] { "toCurrentSubject", "toAnotherSubject", "toNewTemplate" });
                node.Value = "toCurrentSubject";
            }

            // Runs only after all four nodes exist, so whatever descriptors it rebuilds include
            // the new or updated choices.
            ActiveConfigProvider.Instance.UpdateDescriptors();

            // Writes the config only when an insert or choice change marked it dirty, so a normal
            // load does not rewrite the profile.
            if (config.IsDirty)
                config.Save();
        }

        /// <summary>
        /// InitConfig runs first so the nodes exist before ButtonCommands is built; ButtonCommands
        /// stays null until this method runs. The lambdas below read TheTabControl and
        /// QuestionProvider when executed, not when created.
        /// </summary>
        public void OnViewLoaded()
        {
            InitConfig();    

            // These are commands which are not bound directly to menu items, but instead their execute functions
            // are called from other places
            var saveCommand = new Command((parameter) =>
            {
                if (TheTabControl != null)
                {
                    TheTabControl.SelectedItem._theEditor.CommitEdits();
                    TheTabControl.SelectedItem._theEditor.IsDirty = false;
                    
                    if (TheTabControl.SelectedItem._theEditor.Model != null)
                    {
                        QuestionListProvider qList = TheTabControl.SelectedItem._theEditor.Model;
                        SaveQuestionList(SubjectProvider.ActiveSubject, qList);
                    }                    
                }
                else if (Tabs != null)
                {
                    // Save all tabs that reference Subject Question Lists
                    foreach (CustomQuestionTabItem tab in Tabs)
                    {
                        if (tab.EditorQuestionList != null)
                        {
                            SaveQuestionList(SubjectProvider.ActiveSubject, tab.EditorQuestionList);
                        }
                    }
                }
            });
            // Saves in place first, then clears Path so SaveQuestionList takes the no-path branch
            // with a null subject, which opens the save-to-subject dialog. The old path travels as
            // restorePath and is put back when that flow finishes.
            var saveAsCommand = new Command((parameter) =>
            {
                if (TheTabControl != null)
                {
                    TheTabControl.SelectedItem._theEditor.CommitEdits();
                    TheTabControl.SelectedItem._theEditor.IsDirty = false;

                    QuestionListProvider qList = TheTabControl.SelectedItem._theEditor.Model;
                    // First do a straight "Save"
                    SaveQuestionList(SubjectProvider.ActiveSubject, qList);

                    // Next trigger a SaveAs by setting the path to null
                    string path = qList.Path;
                    qList.Path = null;
                    SaveQuestionList(null, qList, path);
                }
            });
            // Commits the selected editor and hands its list to SaveAsNewTemplate; the returned
            // file name is not used here.
            var saveAsNewTemplateCommand = new Command((parameter) =>
            {
                if (TheTabControl != null)
                {
                    TheTabControl.SelectedItem._theEditor.CommitEdits();
                    TheTabControl.SelectedItem._theEditor.IsDirty = false;
                    QuestionListProvider questionListProvider = TheTabControl.SelectedItem._theEditor.Model;
                    SaveAsNewTemplate(questionListProvider);
                }
            });
            // These are commands which are bound directly to menu items
            var newQuestionCommand = new Command((parameter) =>
            {
                // By Default just add the question list to a custom question list, not to a sequence of course
                Question question = QuestionProvider.AddNewQuestion();
                // The new question is selected in the editor only when the selected tab shows the
                // same list QuestionProvider points to; otherwise it is only appended to the list.
                if (TheTabControl?.SelectedItem != null)
                {
                    if (TheTabControl?.SelectedItem.EditorQuestionList == QuestionProvider)
                        TheTabControl.SelectedItem._theEditor.SelectedItem = question;
                }
            });
            // Opens a file dialog in the templates folder and loads the chosen file as a template
            // tab.
            var newTemplateCommand = new Command((parameter) =>
            {
                LoadFromTemplate();
            });
            // Starts the dialog in the active subject's questionlists folder, and the chosen list
            // loads as a subject list rather than a template when that subject is current.
            var loadListFromCurrentSubjectCommand = new Command((parameter) =>
            {
                LoadFromSubject(SubjectProvider.ActiveSubject);
            });

            // A null subject starts the dialog at the subjects root, and LoadFromSubject then
            // loads the chosen file as a template.
            var loadListFromAnotherSubjectCommand = new Command((parameter) =>
            {
                LoadFromSubject(null);
            });

            var newEmptyListCommand = new Command((parameter) =>
            {
                // In template mode the blank list is a template, otherwise a subject question
                // list.
                QuestionListProvider tmp = IsLoadedFromTemplate ? QuestionListProvider.NewTemplate("New Template") : QuestionListProvider.NewList("New Question List");
                // Seeded with one question and a selected sequence built from it, the same seeding
                // GenerateTabs uses, so the new tab never opens without a question or sequence.
                tmp.AddNewQuestion();
                tmp.SelectSequence(tmp.AddNewSequence(tmp.Questions));
                // Add the question list as a new tab.
                Tabs.Add(CreateTabForQuestionList(tmp));
            });

            // Adds every selected question of the selected tab that is not yet in that list's
            // active sequence; the counter counts additions. With three selected and one already
            // present it ends at 2 and shows the partial message; with all three present it ends
            // at 0; with none present it equals the selection count and shows nothing.
            var currentToActiveSequenceCommand = new Command((parameter) =>
            {
                if (TheTabControl != null)
                {
                    // Always get all the selected items
                    var editor = TheTabControl.SelectedItem._theEditor;

                    // Needs at least one selected question; the tooltip is anchored over the tab
                    // control.
                    if (editor.SelectedItems == null || editor.SelectedItems.Count == 0)
                    {
                        var tooltip = i18n.I18n.tr("cpsproi18n_questioneditor__select_a_question_first");
                        ShowMessage(tooltip, TheTabControl);
                        return;
                    }

                    // Works on the selected tab's own list, which may differ from
                    // QuestionProvider.
                    var seq = TheTabControl.SelectedItem.EditorQuestionList.ActiveSequence;

                    if (seq == null)
                    {
                        ShowMessage(i18n.I18n.tr("cpsproi18n_questioneditor__couldnt_find_active_sequence"), TheTabControl);
                        return;
                    }

                    int skipped = 0;

                    foreach (Question item in editor.SelectedItems)
                    {
                        var questionItem = item;
                        // Membership is tested by question ID, so a question already in the
                        // sequence is not added twice.
                        if (!TheTabControl.SelectedItem.EditorQuestionList.IsQuestionInSequence(seq, questionItem.ID))
                        {
                            TheTabControl.SelectedItem.EditorQuestionList.AddQuestionToSequence(questionItem, TheTabControl.SelectedItem.EditorQuestionList.ActiveSequenceIndex);
                            skipped++;
                        }
                    }

                    if (skipped == 0)
                    {
                        ShowMessage(i18n.I18n.tr("cpsproi18n_questioneditor__questions_already_in_sequence"), TheTabControl);
                        return;
                    }

                    if(skipped != editor.SelectedItems.Count)
                        ShowMessage(i18n.I18n.tr("cpsproi18n_questioneditor__some_questions_already_in_sequence"), TheTabControl);

                }

            });

            // These four act on QuestionProvider, which is the selected tab's list or None, or the
            // context's active list before any selection.
            var addNewQuestionToActiveSequenceCommand = new Command((parameter) =>
            {
                Question q = QuestionProvider.AddNewQuestion();
                // The question goes into the list's currently active sequence, addressed by index.
                QuestionProvider.AddQuestionToSequence(q, QuestionProvider.ActiveSequenceIndex);

            });

            var addNewQuestionToAllSequencesCommand = new Command((parameter) =>
            {
                Question q = QuestionProvider.AddNewQuestion();
                QuestionProvider.AddQuestionToAllSequences(q);
            });

            // The new sequence holds all current questions of the list and becomes the selected
            // sequence; the empty variant below adds a sequence without selecting it.
            var addNewSequenceFromListCommand = new Command((parameter) =>
            {
                QuestionProvider.SelectSequence(QuestionProvider.AddNewSequence(QuestionProvider.Questions));
            });

            var addNewEmptySequenceCommand = new Command((parameter) =>
            {
                QuestionProvider.AddNewSequence();
            });

            // Keys are exactly the thirteen choice strings InitConfig registers across its four
            // nodes, so every configurable choice resolves to a command; a new choice needs an
            // entry here too.
            ButtonCommands = new Dictionary<string, Command>
            {
                { "toActiveSequence", addNewQuestionToActiveSequenceCommand },
                { "toAllSequences", addNewQuestionToAllSequencesCommand },
                { "noSequence", newQuestionCommand },
                { "currentToActiveSequence", currentToActiveSequenceCommand },
                { "fromActiveList", addNewSequenceFromListCommand },
                { "empty", addNewEmptySequenceCommand },
                { "toCurrentSubject", saveCommand },
                { "fromTemplate", newTemplateCommand },
                { "fromCurrentSubject", loadListFromCurrentSubjectCommand },
                { "fromAnotherSubject", loadListFromAnotherSubjectCommand },
                { "loadEmpty", newEmptyListCommand },
                { "toAnotherSubject", saveAsCommand },
                { "toNewTemplate", saveAsNewTemplateCommand }
            };

        }

        /// <summary>
        /// Announces every property whose value derives from Tabs, QuestionProvider or
        /// IsLoadedFromTemplate; a new derived property has to be added here or bindings will show
        /// stale values.
        /// </summary>
        private void NotifyUiRefresh()
        {
            NotifyPropertyChanged("TabCount");
            NotifyPropertyChanged("CanEditQuestions");
            NotifyPropertyChanged("ShowDeleteButton");
            NotifyPropertyChanged("ShowSaveAsButton");
            NotifyPropertyChanged("ShowTemplateSaveAsButton");
            NotifyPropertyChanged("CanReviewQuestions");
            NotifyPropertyChanged("ShowNewQuestionListButton");
        }

        /// <summary>
        /// Called for any add, remove or reset of Tabs, whatever the change kind.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            NotifyUiRefresh();
        }

        public ObservableCollection<CustomQuestionTabItem> Tabs { get; private set; }

        /// <summary>
        /// Computed on read; its change is announced only through NotifyUiRefresh.
        /// </summary>
        public int TabCount { get { return Tabs.Count; } }

        public string TemplateFileName { get; set; }

        /// <summary>
        /// Plain auto-property without change notification, set to true by TriggerLoadFromTemplate
        /// and not reset anywhere in this class. It switches GenerateTabs, the blank-list command
        /// and several button flags into template behaviour.
        /// </summary>
        public bool IsLoadedFromTemplate { get; set; }

        private int m_selectedIndex;
        /// <summary>
        /// Raises PropertyChanged only when the value differs, which SaveTemplate relies on when it
        /// sets -1 and then restores the index.
        /// </summary>
        public int SelectedIndex
        {
            get { return m_selectedIndex; }
            set
            {
                if (m_selectedIndex != value)
                {
                    m_selectedIndex = value;
                    NotifyPropertyChanged("SelectedIndex");
                }
            }
        }

        /// <summary>
        /// Appends tabs for one of three cases: template mode loads TemplateFileName or a fresh
        /// seeded template, no stored lists gives one seeded new list, otherwise one tab per stored
        /// path in order. It does not clear Tabs, and the first two cases select Tabs[0], which is
        /// the new tab only when the collection started empty.
        /// </summary>
        public void GenerateTabs()
        {
            // Paths are fetched only outside template mode; in template mode the variable stays
            // null, and the Length test below is reached only when it was fetched.
            string[] pathsAll = IsLoadedFromTemplate ? null : UIContext.CurrentContext.GetAllQuestionListsPath();
            if (IsLoadedFromTemplate)
            {
                if(TemplateFileName != null)
                {
                    // The second argument is true here, as in every template load in this class,
                    // and false for the stored subject lists below.
                    QuestionListProvider qList = QuestionListProvider.Load(TemplateFileName, true);
                    Tabs.Add(CreateTabForQuestionList(qList));
                    this.SelectedItem = this.Tabs[0];
                }
                else
                {
                    var tmp = QuestionListProvider.NewTemplate("New Template");
                    tmp.AddNewQuestion();
                    tmp.SelectSequence(tmp.AddNewSequence(tmp.Questions));
                    Tabs.Add(CreateTabForQuestionList(tmp));
                    SelectedItem = Tabs[0];
                }
            }
            // No Question Lists, load new and return
            else if (pathsAll.Length == 0)
            {
                var tmp = QuestionListProvider.NewList("New Question List");
                tmp.AddNewQuestion();
                tmp.SelectSequence(tmp.AddNewSequence(tmp.Questions));
                Tabs.Add(CreateTabForQuestionList(tmp));
                SelectedItem = Tabs[0];
            }
            else
            {

                QuestionListProvider ql = UIContext.CurrentContext.ActiveQuestions;

                // Load tabs for all question lists
                // This tab will be set as selected item after we're done,
                // we do this last so that the tab headers show up in order (as loaded below)
                CustomQuestionTabItem selectedTab = null;

                foreach (string path in pathsAll)
                {
                    // If this question list is the active one, don't load it from it's path,
                    // it has edits since we last saved, use those instead
                    if (ql.Path != null && ql.Path == path)
                    {
                        selectedTab = CreateTabForQuestionList(ql);
                        Tabs.Add(selectedTab);
                    }
                    else
                    {
                        // Each other stored list gets a fresh instance whose Path is then set to
                        // the path it was loaded from.
                        QuestionListProvider tmpQL = QuestionListProvider.Load(path, false);
                        tmpQL.Path = path;
                        Tabs.Add(CreateTabForQuestionList(tmpQL));
                    }
                }


                // Update the Selected Item 
                if (selectedTab != null)
                    this.SelectedItem = selectedTab;
                else
                    this.SelectedItem = Tabs[0];
            }
        }

        /// <summary>
        /// Wraps a list in a new tab and logs the call; several load paths construct the tab item
        /// directly instead.
        /// </summary>
        public CustomQuestionTabItem CreateTabForQuestionList(QuestionListProvider theQuestionList)
        {
            Log.Debug("QuestionEditorViewModel", "CreateTabForQuestionList Called");
            return new CustomQuestionTabItem(theQuestionList);
        }

        // All handled by Binding
        public CustomQuestionTabItem SelectedItem
        {
            get
            {
                return m_selectedItem;
            }

            // A null tab or one without a list makes QuestionProvider None. The list becomes the
            // global active list only when it is real, not a template, not read-only and a subject
            // is loaded, so browsing templates or read-only lists leaves the subject's active list
            // alone.
            set
            {
                if (m_selectedItem != value)
                {
                    m_selectedItem = value;
                    QuestionProvider = m_selectedItem?.EditorQuestionList ?? QuestionListProvider.None;

                    if (QuestionProvider != null &&
                        QuestionProvider != QuestionListProvider.None &&
                        !QuestionProvider.IsTemplate &&
                        !QuestionProvider.IsReadOnly && UIContext.CurrentContext.HasSubject)
                        UIContext.CurrentContext.ActiveQuestions = QuestionProvider;

                    // SelectedItem is announced before the derived flags so listeners see the new
                    // tab first.
                    NotifyPropertyChanged("SelectedItem");
                    NotifyUiRefresh();
                }
            }
        }

        private CustomQuestionTabItem m_selectedItem;

        /// <summary>
        /// Moves back one only when not on the first tab; it returns SelectedItem, which this
        /// method does not set itself.
        /// </summary>
        public CustomQuestionTabItem SelectPrevious()
        {
            if (TabCount > 0 && SelectedIndex > 0)
            {
                Log.Debug("QuestionEditorViewModel", "QuestionEditorViewModel.SelectPrevious Called");
                SelectedIndex -= 1;
            }

            return SelectedItem;
        }

        /// <summary>
        /// Moves forward only while another tab exists: with three tabs at index 2, 3 &gt; 3 fails
        /// and the index stays.
        /// </summary>
        public CustomQuestionTabItem SelectNext()
        {
            if (TabCount > SelectedIndex + 1)
            {
                Log.Debug("QuestionEditorViewModel", "QuestionEditorViewModel.SelectNext Called");
                SelectedIndex += 1;
            }

            return SelectedItem;
        }

        /// <summary>
        /// The four option groups below are each created once in the constructor; their setters
        /// raise change notification even when the same instance is assigned.
        /// </summary>
        public OptionButtonItems NewSequenceOptions
        {
            get
            {
                return m_newSequenceOptions;
            }

            set
            {
                m_newSequenceOptions = value;
                NotifyPropertyChanged("NewSequenceOptions");
            }
        }

        private OptionButtonItems m_newSequenceOptions;

        public OptionButtonItems LoadQuestionListOptions
        {
            get
            {
                return m_loadQuestionListOptions;
            }

            set
            {
                m_loadQuestionListOptions = value;
                NotifyPropertyChanged("LoadQuestionListOptions");
            }
        }

        private OptionButtonItems m_loadQuestionListOptions;

        public OptionButtonItems NewQuestionListOptions
        {
            get
            {
                return m_newQuestionListOptions;
            }

            set
            {
                m_newQuestionListOptions = value;
                NotifyPropertyChanged("NewQuestionListOptions");
            }
        }

        private OptionButtonItems m_newQuestionListOptions;

        public OptionButtonItems SaveActiveListOptions
        {
            get
            {
                return m_saveActiveListOptions;
            }

            set
            {
                m_saveActiveListOptions = value;
                NotifyPropertyChanged("SaveActiveListOptions");
            }
        }

        private OptionButtonItems m_saveActiveListOptions;

        /// <summary>
        /// Public field without notification, null until OnViewLoaded fills it.
        /// </summary>
        public Dictionary<string, Command> ButtonCommands;

        /// <summary>
        /// Raises its own change and the derived flags only when the instance actually changes;
        /// unlike SelectedItem it never touches the global active list.
        /// </summary>
        public QuestionListProvider QuestionProvider
        {
            get
            {
                return m_questionProvider;
            }

            set
            {
                if (m_questionProvider != value)
                {
                    m_questionProvider = value;

                    Console.WriteLine("QEVM.QuestionProvider Updated: {0}", m_questionProvider);
                    NotifyPropertyChanged("QuestionProvider");
                    NotifyUiRefresh();
                }
            }
        }

        private QuestionListProvider m_questionProvider;

        /// <summary>
        /// False in template mode or when no list is selected.
        /// </summary>
        public bool CanReviewQuestions
        {
            get
            {
                return !IsLoadedFromTemplate && (QuestionProvider != QuestionListProvider.None);
            }
        }

        /// <summary>
        /// Editing is allowed for any real list, templates and read-only lists included.
        /// </summary>
        public bool CanEditQuestions
        {
            get
            {
                return (QuestionProvider != QuestionListProvider.None);
            }
        }

        /// <summary>
        /// Starts the open dialog in the profile's templates folder and loads the choice as a
        /// template tab. A cancelled dialog returns null and nothing happens; any exception is
        /// logged and shown in an error dialog instead of propagating.
        /// </summary>
        public void LoadFromTemplate()
        {
            string fileName = null;
            try
            {
                fileName = NavigationManager.ShowOpenFileDialog(Application.Current.MainWindow, _profileManager.CurrentProfile.Config.GetPath("folders.templates"), i18n.I18n.tr("cpsproi18n_questioneditor__load_question_file"), "Question Files (.ques, .lxq, .exam, .qls)|*.ques;*.lxq;*.exam;*.qls|Contoso Question Files (.ques)|*.ques|Other Question Files (.lxq, .exam, .qls)|*.lxq;*.exam;*.qls|Lafayette Question Files (.lxq)|*.lxq|Limestone Question Files (.exam)|*.exam|Axciton Question Files (.qls)|*.qls", ".ques");
                if (fileName != null)
                {
                    LoadFromTemplateInternal(fileName, true);
                }
            }
            catch (Exception ex)
            {
                Log.LogError("An unexpected error occured while trying to load a question list from file/template; ", ex);
                NavigationManager.ShowError(String.Format(i18n.I18n.tr("cpsproi18n_general_dialog_error_message"), ex.Message, string.Empty), i18n.I18n.tr("cpsproi18n_general_error_dialog_title"));
            }
        }

        /// <summary>
        /// Starts at the root subjects directory; with a subject, uses that subject's questionlists
        /// folder instead, creating it when missing. Any exception from checking or creating the
        /// folder is swallowed and the dialog is still shown.
        /// </summary>
        public void LoadFromSubject(SubjectProvider subject)
        {
            string baseDir = CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, Prinonia.Core.IO.SerializerKind.CPSpro2010, _profileManager.CurrentProfile.Config);

            if (subject != null && subject.Subject != null)
            {
                baseDir = Path.Combine(subject.Subject.GetSubjectDirectory(), "questionlists");
                try
                {
                    if (!Directory.Exists(baseDir))
                        Directory.CreateDirectory(baseDir);
                }
                catch { }
            }

            try
            {
                string fileName = NavigationManager.ShowOpenFileDialog(Application.Current.MainWindow, baseDir, i18n.I18n.tr("cpsproi18n_questioneditor__load_question_file"), "Question files (.ques)|*.ques", ".ques");
                if (fileName != null)
                {
                    bool loadFromTemplate = false;
                    // A list chosen while no subject is loaded, or from a subject other than the
                    // active one, is loaded as a template.
                    if (!UIContext.CurrentContext.HasSubject || SubjectProvider.ActiveSubject != subject)
                    {
                        // if we're loading from another subject, or we don't have a 
                        // current subject, then we load the question list as a template.
                        loadFromTemplate = true;
                    }

                    // When a subject is loaded, LoadFromTemplateInternal also saves the chosen
                    // list into the active subject.
                    LoadFromTemplateInternal(fileName, loadFromTemplate);
                }
            }
            catch (Exception ex)
            {
                Log.LogError("An unexpected error occured while trying to load a question list from another subject;", ex);
                NavigationManager.ShowError(String.Format(i18n.I18n.tr("cpsproi18n_questioneditor_load_from_subject"), ex.Message, string.Empty), i18n.I18n.tr("cpsproi18n_general_error_dialog_title"));
            }
        }

        /// <summary>
        /// Opens a spinner window, then queues LoadFromTemplateDeferred on the thread pool with a
        /// state object carrying the file, the template flag and the window. The window is kept in
        /// the state so the worker can close it when loading ends.
        /// </summary>
        public void LoadFromTemplate(string templateFileName)
        {
            var spinner = new WaitSpinner(i18n.I18n.tr(""))
            {
                Margin = new Thickness(50, 25, 50, 10)
            };

            Window spinnerWindow = NavigationManager.ShowModalDialog(spinner, null) as Window;

            LoadTemplateAsyncState loadState = new LoadTemplateAsyncState(templateFileName, true);
            loadState.SpinnerWindow = spinnerWindow;
            ThreadPool.QueueUserWorkItem(new WaitCallback(LoadFromTemplateDeferred), loadState);
        }

        /// <summary>
        /// Loads the file, saves it into the active subject when one is loaded, then adds a tab and
        /// selects it through TheTabControl. It returns null without adding anything when the load
        /// yields no list, and LoadFromTemplateDeferred treats that null as failure.
        /// </summary>
        private QuestionListProvider LoadFromTemplateInternal(string templateFileName, bool loadFromTemplate)
        {  
            QuestionListProvider qList = QuestionListProvider.Load(templateFileName, loadFromTemplate);
            if (qList != null)
            {
                if (UIContext.CurrentContext.HasSubject)
                {
                    // For a list without a path this goes through SaveQuestionList's name dialog,
                    // so loading can prompt the user.
                    SaveQuestionList(SubjectProvider.ActiveSubject, qList);
                }

                Tabs.Add(new CustomQuestionTabItem(qList));
                this.TheTabControl.SelectedIndex = this.Tabs.Count - 1;
            }

            return qList;
        }

        /// <summary>
        /// Runs on a thread-pool thread. The load itself is marshalled to the UI dispatcher and
        /// awaited, an exception there is logged and treated as a null result, and the spinner is
        /// closed on every path before any error is shown.
        /// </summary>
        private void LoadFromTemplateDeferred(object state)
        {
            LoadTemplateAsyncState loadState = (LoadTemplateAsyncState)state;
            QuestionListProvider qList = null;
            try
            {
                // Dispatcher.Invoke returns object, so the as cast yields null if the result is
                // not a list.
                qList = Application.Current.Dispatcher.Invoke(new Func<string, bool, QuestionListProvider>(LoadFromTemplateInternal), loadState.TemplateFileName, loadState.TemplateBehavior) as QuestionListProvider;
            }
            catch (Exception ex)
            {
                Log.LogError("Error loading question list from template " + loadState.TemplateFileName, ex);
                qList = null;
            }

            // Queued rather than awaited so closing the spinner does not block this worker thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(loadState.SpinnerWindow.Close));

            if (qList == null)
            {
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_general_error_loading_file", new[] { loadState.TemplateFileName }), i18n.I18n.tr("cpsproi18n_global__general_error_title"));
            }
        }
        
        /// <summary>
        /// Enters template mode without raising change notification. An existing non-blank
        /// TemplateFileName loads in the background with the spinner; otherwise the user picks a
        /// file in a dialog.
        /// </summary>
        public void TriggerLoadFromTemplate()
        {
            IsLoadedFromTemplate = true;
            if (!String.IsNullOrWhiteSpace(TemplateFileName) && File.Exists(TemplateFileName))
            {
                LoadFromTemplate(TemplateFileName);
            }
            else
            {
                LoadFromTemplate();
            }            
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names are plain strings and must match the property exactly, or bindings will
        /// not refresh.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Like LoadFromTemplate it loads the chosen file as a template tab and selects it, but it
        /// never saves the list into a subject. Cancel does nothing, and exceptions are logged and
        /// shown.
        /// </summary>
        public void OpenTemplate()
        {
            string fileName = null;
            try
            {
                fileName = NavigationManager.ShowOpenFileDialog(Application.Current.MainWindow, _profileManager.CurrentProfile.Config.GetPath("folders.templates"), i18n.I18n.tr("cpsproi18n_questioneditor__load_question_file"), "Question Files (.ques, .lxq, .exam, .qls)|*.ques;*.lxq;*.exam;*.qls|Contoso Question Files (.ques)|*.ques|Other Question Files (.lxq, .exam, .qls)|*.lxq;*.exam;*.qls|Lafayette Question Files (.lxq)|*.lxq|Limestone Question Files (.exam)|*.exam|Axciton Question Files (.qls)|*.qls", ".ques");
                if (fileName != null)
                {
                    QuestionListProvider qList = QuestionListProvider.Load(fileName, true);
                    if (qList != null)
                    {
                        // In template mode, or with no subject, the list's Path becomes the chosen
                        // file, so a later in-place save writes back to that file.
                        if (IsLoadedFromTemplate || !UIContext.CurrentContext.HasSubject)
                        {
                            // The Path of active list is the subject's questions directory
                            qList.Path = fileName;
                        }

                        Tabs.Add(new CustomQuestionTabItem(qList));
                        this.TheTabControl.SelectedIndex = this.Tabs.Count - 1;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError("An unexpected error occured while trying to load a question list from file/template; ", ex);
                NavigationManager.ShowError(String.Format(i18n.I18n.tr("cpsproi18n_general_dialog_error_message"), ex.Message, string.Empty), i18n.I18n.tr("cpsproi18n_general_error_dialog_title"));
            }
        }




        /// <summary>
        /// Either deletes the list permanently or just closes its tab, prompting to save unsaved
        /// edits. shouldRemoveTab only gates the permanent-deletion block; Tabs.Remove at the end
        /// runs on every path except a No to the confirmation or an exception.
        /// </summary>
        public void DeleteTab(CustomQuestionTabItem tabItem, bool shouldDeletePermanently)
        {
            QuestionListProvider qFile = tabItem?.EditorQuestionList;
            bool shouldRemoveTab = qFile != null;
            if (qFile != null && qFile.IsTemplate && !this.IsLoadedFromTemplate)
            {
                // Do not remove templates from list for Questions (could happen eventually if a list is saved as a template)
                shouldRemoveTab = false;
            }

            // Special because templates don't exist on disk until saved, so don't ask to confirm deletion
            if (shouldRemoveTab && shouldDeletePermanently)
            {                
                string msg = string.Empty;
                // Confirmation text is built only for a list that exists on disk.
                if (!String.IsNullOrEmpty(qFile?.Path))
                {
                    msg = i18n.I18n.tr(qFile.IsTemplate ? "cpsproi18n_questioneditor__delete_template_confirm" : "cpsproi18n_questioneditor__delete_questionlist_confirm");
                    msg += "\r\n\r\n" + i18n.I18n.tr(qFile.IsTemplate ? "cpsproi18n_questioneditor__delete_template_warning" : "cpsproi18n_questioneditor__delete_questionlist_warning");
                }

                // A warning is prepended when this is the only tab with a subject loaded, or else
                // when the list is the global active one.
                if (UIContext.CurrentContext.HasSubject && TabCount == 1)
                    msg = i18n.I18n.tr("cpsproi18n_questioneditor__delete_only_questionlist_warning") + "\r\n\r\n" + msg;
                else if (UIContext.CurrentContext.ActiveQuestions == qFile)
                    msg = i18n.I18n.tr("cpsproi18n_questioneditor__delete_active_questionlist_warning") + "\r\n\r\n" + msg;

                // With an empty message, for example a never-saved list that is not active among
                // several tabs, the deletion goes ahead without asking.
                if (!string.IsNullOrEmpty(msg))
                {
                    string title = i18n.I18n.tr(qFile.IsTemplate ? "cpsproi18n_questioneditor__delete_template_title" : "cpsproi18n_questioneditor__delete_questionlist_title");
                    if (MessageBox.Show(msg.Trim(), title, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                        return;
                }

                // Delete file from disk if it had been saved                
                if (UIContext.CurrentContext.ActiveQuestions == qFile)
                {
                    UIContext.CurrentContext.ActiveQuestions = QuestionListProvider.None;
                }

                if (!String.IsNullOrEmpty(qFile?.Path))
                {
                    // Exceptions from File.Delete are not caught here; they reach the caller and
                    // the tab stays.
                    File.Delete(qFile.Path);
                }
            }

            // Check for unsaved changes, as long as this Question List (File) is okay to SAVE
            if (!shouldDeletePermanently && qFile != null && qFile.IsDirty)
            {
                // Check and prompt user to see if they want to save changes
                var result = NavigationManager.ShowConfirmation(i18n.I18n.tr("cpsproi18n_questioneditor__save_changes_text"), qFile.Name);
                // The Yes path mirrors saveCommand: commit edits, clear dirty, then save. With no
                // subject and no path the list can only go to a new template file.
                if (result == MessageBoxResult.Yes)
                {
                    // Operate on the selected tab, commit edits, and force no unsaved changes
                    // Same code as if the user selects Subject/Quesions/Save from the global menu
                    tabItem._theEditor.CommitEdits();
                    tabItem._theEditor.IsDirty = false;

                    if (!UIContext.CurrentContext.HasSubject && qFile.Path == null)
                    {
                        SaveAsNewTemplate(qFile);                        
                    }
                    else
                    {
                        SaveQuestionList(SubjectProvider.ActiveSubject, qFile);
                    }
                }
                else
                {
                    // User declined to save, undo changes
                    if (UIContext.CurrentContext.ActiveQuestions == qFile)
                    {
                        // Any answer other than Yes reloads the active list from its path, so the
                        // context drops the unsaved edits; the edited instance leaves with the
                        // removed tab.
                        UIContext.CurrentContext.ActiveQuestions = QuestionListProvider.Load(qFile.Path, false);
                    }
                }
            }

            Tabs.Remove(tabItem);
        }

        public bool ShowNewQuestionListButton
        {
            get
            {
                // Hidden in template mode, where new lists are not offered.
                return !IsLoadedFromTemplate;
            }
        }

        /// <summary>
        /// Shown for real non-template lists; this and ShowTemplateSaveAsButton are never both
        /// true, and both are false for None or null.
        /// </summary>
        public bool ShowSaveAsButton
        {
            get
            {
                return QuestionProvider != null ? QuestionProvider != QuestionListProvider.None && !QuestionProvider.IsTemplate : false;
            }
        }

        public bool ShowTemplateSaveAsButton
        {
            get
            {
                return QuestionProvider != null ? QuestionProvider != QuestionListProvider.None && QuestionProvider.IsTemplate : false;
            }
        }

        /// <summary>
        /// Templates can be deleted only in template mode, and None never.
        /// </summary>
        public bool ShowDeleteButton
        {
            get
            {
                // Can not delete none or templates unless loaded in as actual template
                return QuestionProvider != null ? QuestionProvider != QuestionListProvider.None && (IsLoadedFromTemplate || !QuestionProvider.IsTemplate) : false;
            }
        }

        /// <summary>
        /// Static save helper with two branches. A list with a path saves in place; without one it
        /// needs a subject, asking for one first through the save-to-subject dialog, then asks for
        /// a name and writes to a new unused file in that subject. restorePath is put back after
        /// each completed save or cancel, so the save-as flow leaves the list on its original path.
        /// </summary>
        private static void SaveQuestionList(SubjectProvider subjectProvider, QuestionListProvider questionList, string restorePath = null)
        {
            // Custom doesn't have actual path; we need to save to disk!
            if (questionList.Path == null || questionList.Path == string.Empty)
            {
                // Force the user to save to a Subject
                if (subjectProvider?.Subject == null)
                {
                    SaveToSubjectDialog ns = NavigationManager.ShowSaveToSubjectDialog(questionList);
                    if (ns == null)
                        return;
                    // The handlers are attached after the dialog is returned and this call ends at
                    // once; saving continues only when the dialog raises CompleteAccept with a
                    // chosen subject, re-entering this method with it.
                    ns.CompleteAccept += (a, b) =>
                    {
                        // If custom sequence, selected and complete accept, then send it to association to be saved.
                        if (ns.SelectedSubject != null)
                        {
                            SaveQuestionList(ns.SelectedSubject, questionList, restorePath);
                        }
                    };
                    ns.CompleteCancel += (a, b) =>
                    {
                        if (restorePath != null)
                        {
                            questionList.Path = restorePath;
                        }
                    };

                    return;
                }

                SaveAsQuestionList saql = new SaveAsQuestionList();

                // The name box is prefilled only for a non-blank name, using the subject's next
                // free file name with its extension stripped.
                if (!String.IsNullOrWhiteSpace(questionList.Name))
                {
                    if (subjectProvider?.Subject != null)
                    {
                        string fname = subjectProvider.GetNextAvailableQuestionFileName(questionList.Name);
                        saql.QuestionListName = Path.GetFileNameWithoutExtension(fname);
                    }
                    else
                    {
                        saql.QuestionListName = questionList.Name;
                    }
                }

                NavigationManager.ShowModalDialog(saql, new ModalDialogDelegate((s, e) =>
                {
                    // An empty name from the dialog saves nothing.
                    if (!string.IsNullOrEmpty(saql.QuestionListName))
                    {
                        // Update the name and save it!                        
                        questionList.Name = saql.QuestionListName;

                        if (subjectProvider?.Subject != null)
                        {
                            // This list has not been saved before, so choose a new unused file name
                            string qlPath = subjectProvider.GetNextAvailableQuestionFileName(questionList.Name);

                            // If casing of name is preserved, then it will match the file name
                            questionList.Name = Path.GetFileNameWithoutExtension(qlPath);

                            // Save To File
                            questionList.SaveAsQuestionList(qlPath, true);
                            // Save the Question List to the appropriate settings based on the values bring passed in.                            
                            UIContext.CurrentContext.SetActiveQuestionListPath(subjectProvider, questionList.Path);
                            NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_questioneditor__question_list_saved"), Prinonia.Controls.NotificationType.Success);
                        }

                        if (restorePath != null)
                        {
                            questionList.Path = restorePath;
                        }

                        // When we we save as a new question list, we'll update the global context of the active questions, but only
                        // if we haven't already selected an active question list                        
                        if (!questionList.IsTemplate && !questionList.IsReadOnly && questionList.Path != null && UIContext.CurrentContext.HasSubject && UIContext.CurrentContext.ActiveQuestions == QuestionListProvider.None)
                            UIContext.CurrentContext.ActiveQuestions = questionList;
                    }
                }, (s, e) =>
                {
                    if (restorePath != null)
                    {
                        questionList.Path = restorePath;
                    }
                }));
            }
            else
            {
                // An existing path means a plain in-place save followed by a success toast.
                questionList.Save();
                NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_questioneditor__question_list_saved"), Prinonia.Controls.NotificationType.Success);

                if (restorePath != null)
                {
                    questionList.Path = restorePath;
                }

                // If the question list is loaded from a Subject, and we have not already selected an Active question list (typically
                // this only should happen with a custom profile); make sure to set the active question list
                if (!questionList.IsTemplate && !questionList.IsReadOnly && UIContext.CurrentContext.HasSubject && UIContext.CurrentContext.ActiveQuestions == QuestionListProvider.None)
                    UIContext.CurrentContext.ActiveQuestions = questionList;
            }
        }

        /// <summary>
        /// Asks for a .ques file in the templates folder, suggesting the list's name only when it
        /// is custom. The list is renamed to the file name for the save; when it had no path it
        /// stays tied to the new file under the new name, otherwise its old name is put back.
        /// Returns the chosen file, or null on cancel or error.
        /// </summary>
        private string SaveAsNewTemplate(QuestionListProvider questionListProvider)
        {
            var config = _profileManager.CurrentProfile.Config;
            try
            {
                // Shows a SaveFileDialog
                string fileName = NavigationManager.ShowSaveFileDialog(
                    Application.Current.MainWindow,
                    config.GetPath("folders.templates"),
                    i18n.I18n.tr("cpsproi18n_questioneditor__save_question_templa"),
                    "Question files (.ques)|*.ques",
                    questionListProvider.HasCustomName ? questionListProvider.Name : null,
                    ".ques");

                if (fileName != null)
                {
                    // Passed to SaveAsTemplate as its second argument: true only when the list has
                    // never had a path.
                    bool updatePath = questionListProvider.Path == null;
                    string qName = questionListProvider.Name;
                    questionListProvider.Name = Path.GetFileNameWithoutExtension(fileName);

                    // Consolidated function to setting templates.
                    questionListProvider.SaveAsTemplate(fileName, updatePath);

                    // Restore the previous name
                    if (updatePath == false)
                        questionListProvider.Name = qName;

                    NavigationManager.ShowToast(i18n.I18n.tr("cpsproi18n_questioneditor__question_template_saved"), Prinonia.Controls.NotificationType.Success);

                    return fileName;
                }
            }
            catch (Exception ex)
            {
                Log.LogError("The question list could not be saved to a new template!", ex);
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_questioneditor_save_unknownerror"), i18n.I18n.tr("cpsproi18n_questioneditor_error_saving_title"));
            }

            return null;
        }

        /// <summary>
        /// Commits and clears the selected editor first. In template mode or without a subject it
        /// always asks for a new file and opens the saved file as an extra tab; otherwise it saves
        /// the selected list into the active subject.
        /// </summary>
        public void SaveTemplate()
        {
            var qFile = this.QuestionProvider;
            this.m_selectedItem._theEditor.CommitEdits();
            this.m_selectedItem._theEditor.IsDirty = false;

            if (IsLoadedFromTemplate || !UIContext.CurrentContext.HasSubject)
            {
                // For templates, Always force user to save as though it was new.  Helps avoid over-write Question List warning.
                string newFile = SaveAsNewTemplate(qFile);
                // A cancelled or failed save returns null and adds no tab; the original tab stays
                // either way.
                if(newFile != null)
                {
                    QuestionListProvider tmp = QuestionListProvider.Load(newFile, true);
                    Tabs.Add(new CustomQuestionTabItem(tmp));
                    this.TheTabControl.SelectedIndex = this.Tabs.Count - 1;
                }
            }
            else
            {
                SaveQuestionList(SubjectProvider.ActiveSubject, qFile);
                // SelectedIndex raises only on change, so the detour through -1 produces two
                // notifications even though the index ends where it started.
                int index = this.SelectedIndex;

                // Hack to refresh view when filename isn't changing - just make sure to bump selected index for a second...
                SelectedIndex = -1;
                SelectedIndex = index;
            }
        }

        /// <summary>
        /// Shows a short tooltip above the given element with an exclamation drawing when that
        /// resource exists, then closes it after a 2000 ms timer. Elapsed fires on a thread-pool
        /// thread, so the close is marshalled to the dispatcher and the timer disposes itself after
        /// its first tick.
        /// </summary>
        private void ShowMessage(string message, UIElement element)
        {
            ToolTip notify = new ToolTip();
            notify.PlacementTarget = element;
            notify.StaysOpen = false;
            notify.Placement = PlacementMode.Top;

            StackPanel panel = new StackPanel();
            panel.Orientation = Orientation.Horizontal;
            panel.VerticalAlignment = System.Windows.VerticalAlignment.Center;

            // TryFindResource returns null for a missing resource, in which case only the text is
            // shown.
            Drawing imageDrawing = Application.Current.TryFindResource("XamlExclamationIcon") as Drawing;
            if (imageDrawing != null)
            {
                panel.Children.Add(new Image()
                {
                    Source = new DrawingImage(imageDrawing),
                    Height = 32,
                    Width = 32
                });
            }

            panel.Children.Add(new TextBlock() { Text = message, Margin = new Thickness(3, 5, 3, 3) });

            notify.Content = panel;
            notify.IsOpen = true;
            System.Timers.Timer timer = new System.Timers.Timer(2000);
            timer.Elapsed += delegate
            {
                Application.Current.Dispatcher.BeginInvoke((Action)delegate
                {
                    notify.IsOpen = false;
                });
                timer.Dispose();
            };
            timer.Start();
        }
    }
}
