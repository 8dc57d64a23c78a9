/*
 * A templated control that lets the user pick a question list file and one of its sequences, and
 * then shows the chosen sequence in the template's Sequence part. OnApplyTemplate finds the two
 * combo boxes and the Sequence part and then syncs. A change to QuestionLists or QuestionList also
 * resyncs, but syncQuestionLists does nothing until both QuestionList and the question-list combo
 * box exist. Picking another list file loads it as the active questions, and picking a sequence
 * queues the switch on the dispatcher. Selection changes inside the sequence are re-raised as the
 * bubbling SelectedSequenceItemChanged event, and the sequence is disabled during the Offset and
 * Answer stages.
 */
namespace CPSProUI.QuestionEditor
{
    using CPSProUI.i18n;
    using CPSProUI.Providers;
    using CPSProUI.QuestionEditor.AutomationPeers;
    using CPSProUI.QuestionEditor.Model;
    using CPSProUI.SequenceManagement;
    using Prinonia.Core.Config;
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Documents;
    using System.Windows.Shapes;

    /// <summary>
    /// Interaction logic for SequencingPicker.xaml
    /// </summary>
    public partial class SequencingPicker : Control
    {
        #region Data
        /// <summary>
        /// Template parts, null until OnApplyTemplate looks them up by name.
        /// </summary>
        private System.Windows.Controls.ComboBox _cmbQuestionLists = null;
        private System.Windows.Controls.ComboBox _cmbSequences = null;
        private Sequence _theSequence = null;
        
        #endregion Data

        #region Constructor

        public SequencingPicker()
        {
            this.InitializeComponent();
            
        }

        #endregion

        #region Overrides

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Starts the item index at 0, overriding the registered default of -1.
            SelectedSequenceItemIndex = 0;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _cmbQuestionLists = Template.FindName("cmbQuestionLists", this) as System.Windows.Controls.ComboBox;
            _cmbSequences = Template.FindName("cmbSequences", this) as System.Windows.Controls.ComboBox;
            _theSequence = Template.FindName("theSequence", this) as Sequence;
            // The handler stays attached for the control's lifetime and turns each internal
            // selection change into the public routed event.
            _theSequence.SelectionChanged += _theSequence_SelectionChanged;
            // Property changes that arrived before the template was applied did nothing, because
            // _cmbQuestionLists was still null, so a sync is needed now.
            syncQuestionLists();
        }

        private void _theSequence_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RaiseSelectedSequenceItemChangedEvent();
        }
        #endregion Overrides

        #region Events

        public event RoutedEventHandler SelectedSequenceItemChanged
        {
            add { AddHandler(SelectedSequenceItemChangedEvent, value); }
            remove { RemoveHandler(SelectedSequenceItemChangedEvent, value); }
        }

        public static readonly RoutedEvent SelectedSequenceItemChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedSequenceItemChanged", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(SequencingPicker));


        /// <summary>
        /// The args carry only the event identity; because the strategy is Bubble, handlers on any
        /// ancestor element receive it.
        /// </summary>
        private void RaiseSelectedSequenceItemChangedEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(SequencingPicker.SelectedSequenceItemChangedEvent);
            RaiseEvent(args);
        }

        #endregion

        /// <summary>
        /// Subscribes on every load and unsubscribes in Control_Unloaded, so repeated load and
        /// unload cycles do not stack handlers on the stage manager.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            if (UIContext.CurrentContext.QuestionStageManager != null)
            {
                UIContext.CurrentContext.QuestionStageManager.StageChanged += QuestionStageManager_StageChanged;
            }
            // Re-reads the bound QuestionList from its source so that a list changed while the
            // control was unloaded is picked up.
            this.GetBindingExpression(SequencingPicker.QuestionListProperty).UpdateTarget();
        }

        private void Control_Unloaded(object sender, RoutedEventArgs e)
        {
            if (UIContext.CurrentContext.QuestionStageManager != null)
            {
                UIContext.CurrentContext.QuestionStageManager.StageChanged -= QuestionStageManager_StageChanged;
            }
            Global.HideQuestionForm();
        }

        /// <summary>
        /// Offset and Answer lock the sequence against interaction; any other stage enables it
        /// again.
        /// </summary>
        void QuestionStageManager_StageChanged(object sender, StageEventArgs e)
        {
            if (e.NewValue == QuestionStage.Offset || e.NewValue == QuestionStage.Answer)
            {
                _theSequence.IsEnabled = false;
            }
            else
            {
                _theSequence.IsEnabled = true;
            }
        }


        #region DependencyProperties

        /// <summary>
        /// Both list properties resync the combo boxes on change through syncQuestionLists.
        /// </summary>
        public static readonly DependencyProperty QuestionListsProperty =
            DependencyProperty.Register("QuestionLists",
                typeof(IList<QuestionListFile>),
                typeof(SequencingPicker),
                new UIPropertyMetadata(null, OnQuestionListsChanged));


        public static readonly DependencyProperty QuestionListProperty =
            DependencyProperty.Register("QuestionList",
                typeof(QuestionListProvider),
                typeof(SequencingPicker),
                new UIPropertyMetadata(null, OnQuestionListChanged));

        /// <summary>
        /// The three Enable flags default to true and have no change callback; nothing in this
        /// class reads them.
        /// </summary>
        public static readonly DependencyProperty EnableSequenceChangesProperty =
            DependencyProperty.Register("EnableSequenceChanges",
            typeof(bool), typeof(SequencingPicker),
            new UIPropertyMetadata(true));


        public static readonly DependencyProperty EnableQuestionListSelectionProperty =
            DependencyProperty.Register("EnableQuestionListSelection",
            typeof(bool), typeof(SequencingPicker),
            new UIPropertyMetadata(true));

        public static readonly DependencyProperty EnableSequenceSelectionProperty =
            DependencyProperty.Register("EnableSequenceSelection",
            typeof(bool), typeof(SequencingPicker),
            new UIPropertyMetadata(true));

        /// <summary>
        /// The registered default is -1, but OnInitialized sets 0, and DoUpdateSequence resets it
        /// to 0 on each sequence switch.
        /// </summary>
        public static readonly DependencyProperty SelectedSequenceItemIndexProperty =
            DependencyProperty.Register("SelectedSequenceItemIndex",
            typeof(int), typeof(SequencingPicker),
            new UIPropertyMetadata(-1));
        #endregion

        #region Properties

        public IList<QuestionListFile> QuestionLists
        {
            get { return (IList<QuestionListFile>)GetValue(SequencingPicker.QuestionListsProperty); }
            set { SetValue(SequencingPicker.QuestionListsProperty, value); }
        }

        private static void OnQuestionListsChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SequencingPicker obj = sender as SequencingPicker;
            if (obj == null) return;
            obj.syncQuestionLists();
        }

        public QuestionListProvider QuestionList
        {
            get { return (QuestionListProvider)GetValue(SequencingPicker.QuestionListProperty); }
            set { SetValue(SequencingPicker.QuestionListProperty, value); }
        }

        private static void OnQuestionListChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SequencingPicker obj = sender as SequencingPicker;
            if (obj == null) return;
            obj.syncQuestionLists();

        }

        public bool EnableSequenceChanges
        {
            get { return (bool)GetValue(SequencingPicker.EnableSequenceChangesProperty); }
            set { SetValue(SequencingPicker.EnableSequenceChangesProperty, value); }
        }

        public bool EnableQuestionListSelection
        {
            get { return (bool)GetValue(SequencingPicker.EnableQuestionListSelectionProperty); }
            set { SetValue(SequencingPicker.EnableQuestionListSelectionProperty, value); }
        }

        public bool EnableSequenceSelection
        {
            get { return (bool)GetValue(SequencingPicker.EnableSequenceSelectionProperty); }
            set { SetValue(SequencingPicker.EnableSequenceSelectionProperty, value); }
        }

        public int SelectedSequenceItemIndex
        {
            get { return (int)GetValue(SequencingPicker.SelectedSequenceItemIndexProperty); }
            set { SetValue(SequencingPicker.SelectedSequenceItemIndexProperty, value); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sync the list pickers
        /// </summary>
        public void syncQuestionLists()
        {

            // Delayed load need to make sure the controls are there first.
            if (QuestionList != null && _cmbQuestionLists != null)
            {
                // Pulls both properties fresh from their bindings before they are used, so the
                // combo boxes reflect the current source values.
                this.GetBindingExpression(SequencingPicker.QuestionListProperty).UpdateTarget();
                this.GetBindingExpression(SequencingPicker.QuestionListsProperty).UpdateTarget();
                BindingExpression bindingExpression = BindingOperations.GetBindingExpression(_cmbQuestionLists, ItemsControl.ItemsSourceProperty);
                // During a functionality check the list combo box is not bound or selected, and
                // only the sequence combo box is filled.
                if (!UIContext.CurrentContext.IsFunctionaliltyCheck)
                {
                    // The ItemsSource binding to QuestionLists is created on the first sync; later
                    // syncs only refresh it.
                    if (bindingExpression == null)
                    {
                        _cmbQuestionLists.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("QuestionLists") { Source = this });
                    }
                    else
                    {
                        bindingExpression.UpdateTarget();
                    }
                    try
                    {
                        if (_cmbQuestionLists.ItemsSource != null)
                        {
                            // Matches by name without regard to case, and the first match wins;
                            // with no match the previous selection stays. Setting SelectedItem
                            // raises cmbQuestionLists_SelectionChanged, which loads only when that
                            // entry's FullPath differs from QuestionList.Path.
                            foreach (QuestionListFile ql in _cmbQuestionLists.ItemsSource)
                            {
                                if (string.Compare(ql.Name, QuestionList.Name, true) == 0)
                                {
                                    this._cmbQuestionLists.SelectedItem = ql;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }
                // Setting SelectedIndex raises cmbSequences_SelectionChanged, which queues
                // DoUpdateSequence for the active sequence.
                _cmbSequences.ItemsSource = QuestionList.Sequences;
                _cmbSequences.SelectedIndex = QuestionList.ActiveSequenceIndex;

                // On the run chart the question form is shown only when the active questions
                // contain media elements, and it is hidden otherwise.
                if (NavigationManager.CurrentContentIsRunChart)
                {
                    if(UIContext.CurrentContext.ActiveQuestions.CheckForMediaElements())
                        Global.ShowQuestionForm();
                    else
                        Global.HideQuestionForm();
                }
            }
        }

        private void cmbQuestionLists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first removed item is kept so that a failed load can put the previous selection
            // back.
            QuestionListFile selectedItem = e.AddedItems.Count > 0 ? e.AddedItems[0] as QuestionListFile : null;
            QuestionListFile removedItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] as QuestionListFile : null;
            if (selectedItem == null)
                return;
            // Nothing happens with no QuestionList, or when the chosen file already is the current
            // one (paths compared without regard to case), which stops the selection made inside
            // syncQuestionLists from reloading the file.
            if (this.QuestionList != null && string.Compare(QuestionList.Path, selectedItem.FullPath, true) != 0)
            {
                QuestionListProvider file = null;
                // A missing file and a failed load both show an error and leave file null, which
                // falls through to the removal branch below.
                if (System.IO.File.Exists(selectedItem.FullPath))
                {
                    file = QuestionListProvider.Load(selectedItem.FullPath, false);
                    if (file == null)

                        NavigationManager.ShowError(I18n.tr("cpsproi18n_general_error_loading_file", selectedItem.FullPath),
                            I18n.tr("cpsproi18n_global__general_error_title"));
                }
                else
                {
                    NavigationManager.ShowError(I18n.tr("cpsproi18n_global__general_error_file_not_found"),
                                I18n.tr("cpsproi18n_global__general_error_title"));
                }
                if (file != null)
                {
                    // The loaded file becomes the active questions, and the resync then refreshes
                    // QuestionList from its binding before refilling both combo boxes.
                    UIContext.CurrentContext.ActiveQuestions = file;
                    syncQuestionLists();
                }
                else
                {
                    (_cmbQuestionLists.ItemsSource as List<QuestionListFile>).Remove(selectedItem);
                    // After the bad entry is removed from the source list, refreshing the default
                    // view makes the combo box stop showing it; the previously selected item is
                    // then restored.
                    CollectionViewSource.GetDefaultView(_cmbQuestionLists.ItemsSource).Refresh();
                    _cmbQuestionLists.SelectedItem = removedItem;
                    _cmbQuestionLists.UpdateLayout();
                }
            }
        }

        private void cmbSequences_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model.Sequence selectedSequence = _cmbSequences.SelectedItem as Model.Sequence;
            // A selection cleared to null is ignored, so the displayed sequence stays as it was.
            if (selectedSequence != null)
            {
                // Do this asynchronously so it doesn't interrupt the tab transition
                this.Dispatcher.BeginInvoke(new Action<Model.Sequence>(DoUpdateSequence), selectedSequence);
            }
        }

        /// <summary>
        /// Runs from the dispatcher queue, so QuestionList is checked again at that time rather
        /// than when the selection changed.
        /// </summary>
        private void DoUpdateSequence(Model.Sequence sequence)
        {
            if (QuestionList != null)
            {
                // The model is switched first, and then the Sequence part is pointed at the same
                // sequence so the view and the model agree.
                QuestionList.SelectSequence(sequence);
                _theSequence.SetSequence(sequence);
                // Going through -1 forces a property change even when the index was already 0, so
                // anything bound to it sees the new sequence's first item.
                SelectedSequenceItemIndex = -1;
                SelectedSequenceItemIndex = 0;
                _theSequence.Select(true);
                _theSequence.UpdateLayout();
            }
        }

        private void theSequence_DeleteQuestionRequested(object sender, RoutedEventArgs e)
        {

            // Source is the Sequence that raised the routed request, and OriginalSource is the
            // item whose delete was triggered; if either is missing, nothing is deleted.
            Sequence sequence = e.Source as Sequence;
            SequenceItem theListBoxItem = e.OriginalSource as SequenceItem;

            if (sequence != null && theListBoxItem != null)
            {
                if (NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_questioneditor__delete_question_message"),
                                                              I18n.tr("cpsproi18n_questioneditor_delete_question_title"))
                                                              == MessageBoxResult.Yes)
                {
                    string deletedId = theListBoxItem.ID;
                    // Keeps the selection at the same position after the delete; no selection (-1)
                    // counts as the first item.
                    int newIndex = sequence.SelectedIndex;
                    if (newIndex == -1)
                    {
                        newIndex = 0;
                    }

                    sequence.Model.DeleteQuestionById(deletedId);

                    // The index is checked against the item count after the delete. Example: with
                    // 3 items and index 2 selected, deleting leaves 2 items, 2 >= 2, so the
                    // selection wraps to 0.
                    if (newIndex >= sequence.Items.Count)
                    {
                        newIndex = 0;
                    }

                    sequence.SelectedIndex = newIndex;
                }
            }
        }

        private void btnLoadTemplate_Click(object sender, RoutedEventArgs e)
        {
            LoadFromTemplate();
        }

        /// <summary>
        /// Copies a chosen .ques template into the active subject's questionlists folder under a
        /// name not yet taken, refreshes the subject's lists and makes the copy the current
        /// QuestionList.
        /// </summary>
        public void LoadFromTemplate()
        {

            try
            {
                string file = NavigationManager.ShowOpenFileDialog(Window.GetWindow(this),
                    ((IConfigNode)Global.UserProfileManager.CurrentProfile.Config).GetPath("folders.templates"),
                    I18n.tr("cpsproi18n_questioneditor__load_question_file"),
                    "Question files (.ques)|*.ques", ".ques");
                // A null path from the dialog skips all work and shows no message.
                if (file != null)
                {
                    SubjectProvider subject = SubjectProvider.ActiveSubject;
                    // Without an active subject nothing is loaded or saved, and no message is
                    // shown.
                    if (UIContext.CurrentContext.HasSubject)
                    {
                        QuestionListProvider template = QuestionListProvider.Load(file, false);
                        if (template != null)
                        {
                            string questionPath = System.IO.Path.Combine(subject.Subject.GetSubjectDirectory(), "questionlists");
                            // The subject's questionlists folder is created on first use.
                            if (!System.IO.Directory.Exists(questionPath))
                            {
                                System.IO.Directory.CreateDirectory(questionPath);
                            }
                            string nameToUse = string.Format("{0}.ques", template.Name);
                            // The suffix starts at the count of files starting with the template
                            // name and rises past any name already taken.
                            // Example: with "Base.ques" and "Base1.ques" present the copy becomes
                            // "Base2.ques". Other files sharing that prefix raise the count too.
                            string[] answerFiles = System.IO.Directory.GetFiles(questionPath, string.Format("{0}*.ques", template.Name));
                            if (answerFiles.Length > 0)
                            {
                                int suffix = answerFiles.Length;
                                nameToUse = string.Format("{0}{1}.ques", template.Name, suffix);
                                while (System.IO.File.Exists(System.IO.Path.Combine(questionPath, nameToUse)))
                                {
                                    suffix++;
                                    nameToUse = string.Format("{0}{1}.ques", template.Name, suffix);
                                }
                            }
                            template.SaveAsQuestionList(System.IO.Path.Combine(questionPath, nameToUse), true);
                            subject.RefreshQuestionLists();
                            // Assigning QuestionList fires OnQuestionListChanged, which resyncs
                            // both combo boxes.
                            QuestionList = template;
                        }
                        else
                        {
                            // A template that cannot be loaded is logged with its path and
                            // reported to the user; nothing is written to the subject folder.
                            Log.LogMessage("Error loading question list from " + file);
                            NavigationManager.ShowError(I18n.tr("cpsproi18n_general_error_loading_file", file),
                            I18n.tr("cpsproi18n_global__general_error_title"));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the dialog, loading, directory access or saving ends here; it
                // is logged and the user sees one generic error.
                Log.LogError("Error opening question list", ex);
                NavigationManager.ShowError(I18n.tr("cpsproi18n_window__error_opening_file"),
                    I18n.tr("cpsproi18n_global__general_error_title"));
            }
        }
        #endregion
    }
}
