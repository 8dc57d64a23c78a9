using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using CPSProUI.QuestionEditor.Model;
using Prinonia.Core.Config;
using CPSCore;
using CPSProUI.i18n;

namespace CPSProUI.QuestionEditor
{
   /// <summary>
   /// A UI control that allows editing of a question list and it's sequences.
   /// </summary>
   public partial class QuestionEditor : Control
   {
      public static readonly DependencyProperty QuestionListProperty =
          DependencyProperty.Register("QuestionList",
                typeof(QuestionListProvider),
                typeof(QuestionEditor),
                new UIPropertyMetadata(null, OnQuestionListPropertyChanged));

      public static readonly DependencyProperty SelectedSequenceItemProperty =
          DependencyProperty.Register("SelectedSequenceItem",
            typeof(object),
            typeof(QuestionEditor),
            new UIPropertyMetadata(null, OnSelectedSequenceItemChanged));

      private readonly Prinonia.Core.UserProfileManager _profileManager;
      private SequencesListing _sequenceListing;
      private Editor _theEditor;
      private bool _isTemplateApplied = false;
      private Window _hostWindow;

      public QuestionEditor()
      {
         _profileManager = Global.UserProfileManager;
         InitializeComponent();
      }

      /// <summary>
      /// Sets up the question editor's default configuration entries.
      /// </summary>
      /// <remarks>
      /// We're loading the editor configuration in OnInitialized() as opposed to
      /// the constructor so that the user profile manager has had a chance to load
      /// everything asynchronously.
      /// </remarks>
      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);

         // Set up the user config with any defaults as needed
         var config = _profileManager.CurrentProfile.Config;

         var node = config.GetNode("questioneditor.newquestionaction");
         if (node == null)
         {
            node = config.InsertNode("questioneditor.newquestionaction");
            node.Type = ConfigNodeValueType.Enum;
            node.SetChoices(new[] { "toActiveSequence", "toAllSequences", "noSequence", "currentToActiveSequence" });
            node.Value = "toActiveSequence";
         }

         node = config.GetNode("questioneditor.newsequenceaction");
         if (node == null)
         {
            node = config.InsertNode("questioneditor.newsequenceaction");
            node.Type = ConfigNodeValueType.Enum;
            node.SetChoices(new[] { "fromActiveList", "empty" });
            node.Value = "fromActiveList";
         }

         node = config.GetNode("questioneditor.newquestionlistaction");
         if (node == null)
         {
            node = config.InsertNode("questioneditor.newquestionlistaction");
            node.Type = ConfigNodeValueType.Enum;
            node.SetChoices(new[] { "fromTemplate", "fromCurrentSubject", "fromAnotherSubject", "loadEmpty" });
            node.Value = "fromTemplate";
         }

         node = config.GetNode("questioneditor.saveactivelistaction");
         if (node == null)
         {
            node = config.InsertNode("questioneditor.saveactivelistaction");
            node.Type = ConfigNodeValueType.Enum;
            node.SetChoices(new[] { "toCurrentSubject", "toAnotherSubject", "toNewTemplate" });
            node.Value = "toCurrentSubject";
         }

         // Update the descriptors so manual question creation has some data to populate for reasons, until the manual question plugin is removed from the polygraph core library.
         CPSProUI.Providers.ActiveConfigProvider.Instance.UpdateDescriptors();

         if (config.IsDirty)
            config.Save();
      }

#region Event Handlers

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         // make sure we hang onto the listing and editor objects after template is applied
         _sequenceListing = Template.FindName("sequenceListing", this) as SequencesListing;
         _theEditor = Template.FindName("theEditor", this) as Editor;
         _isTemplateApplied = true;

         if (this.QuestionList != null)
            OnQuestionListPropertyChanged(this, new System.Windows.DependencyPropertyChangedEventArgs(QuestionListProperty, QuestionList, QuestionList));
      }

      void Sequence_DeleteRequested(object sender, RoutedEventArgs e)
      {
         _sequenceListing.Items.Remove(sender);
      }

      void theEditor_Loaded(object sender, RoutedEventArgs e)
      {
      }

      #endregion

      public QuestionListProvider QuestionList
      {
         get { return (QuestionListProvider)GetValue(QuestionListProperty); }
         set { SetValue(QuestionListProperty, value); }
      }

      /// <summary>
      /// When the question list property is set, bind the sequence listing to the question listing object.
      /// </summary>
      private static void OnQuestionListPropertyChanged(DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
      {
         var editor = sender as QuestionEditor;
         if (editor == null)
            return;

         var questionListing = e.NewValue as QuestionListProvider;
         if (questionListing == null)
            return;

         if (!editor._isTemplateApplied)
            return;  // we can't update anything until template is applied

         // now set the data for the editor, sequence listing and nav listing controls
         editor.ApplyBinding("Header", questionListing, editor._theEditor, Editor.HeaderProperty);
         editor.ApplyBinding("Name", questionListing, editor._theEditor, Editor.TitleProperty);
         editor.ApplyBinding(null, questionListing, editor._theEditor, Editor.ModelProperty);
         editor.ApplyBinding(null, questionListing, editor._sequenceListing, SequencesListing.ModelProperty);

         // select and are currently active sequence, if possible
         if (questionListing.ActiveSequenceIndex == -1)
            questionListing.ActiveSequenceIndex = 0;

         UIContext.CurrentContext.ActiveQuestions = questionListing;
      }

      /// <summary>
      /// Gets or sets the selected sequence item.
      /// </summary>
      /// <value>The selected sequence item.</value>
      public object SelectedSequenceItem
      {
         get { return GetValue(SelectedSequenceItemProperty); }
         set { SetValue(SelectedSequenceItemProperty, value); }
      }

      /// <summary>
      /// Called when [selected sequence item changed].
      /// </summary>
      /// <param name="sender">The sender.</param>
      /// <param name="e">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
      private static void OnSelectedSequenceItemChanged(DependencyObject sender, System.Windows.DependencyPropertyChangedEventArgs e)
      {
         var qe = sender as QuestionEditor;
         if (qe == null)
            return;

         qe._theEditor.SelectedItem = qe.QuestionList.GetQuestionById(e.NewValue as string);
      }

      /// <summary>
      /// Handles the SelectionChanged event of the theEditor control.
      /// </summary>
      /// <param name="sender">The source of the event.</param>
      /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
      private void theEditor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         var model = _theEditor.SelectedItem as Question;
         if (model == null)
            return;

         _sequenceListing.SelectedSequenceItem = model.ID;
      }

      /// <summary>
      /// Applies a binding to the specified target.
      /// </summary>
      /// <param name="path">The path.</param>
      /// <param name="source">The source.</param>
      /// <param name="target">The target.</param>
      /// <param name="property">The property.</param>
      private void ApplyBinding(string path, object source, DependencyObject target, DependencyProperty property)
      {
         var b = new System.Windows.Data.Binding(path);
         b.Source = source;
         System.Windows.Data.BindingOperations.SetBinding(target, property, b);
      }

#region New Question Row Actions
      private void btnNewRow_Click(object sender, RoutedEventArgs e)
      {
         var action = _profileManager.CurrentProfile.Config.GetString("questioneditor.newquestionaction");

         if (String.Compare(action, "toActiveSequence", true) == 0)
         {
            var q = QuestionList.AddNewQuestion();
            QuestionList.AddQuestionToSequence(q, QuestionList.ActiveSequenceIndex);
            _theEditor.SelectedItem = q;
         }

         else if (String.Compare(action, "toAllSequences", true) == 0)
         {
            var q = QuestionList.AddNewQuestion();
            QuestionList.AddQuestionToAllSequences(q);
            _theEditor.SelectedItem = q;
         }
         else if (String.Compare(action, "noSequence", true) == 0)
         {
            var q = QuestionList.AddNewQuestion();
            _theEditor.SelectedItem = q;
         }
         else if (String.Compare(action, "currentToActiveSequence", true) == 0)
         {
            string tipMessage;
            if (_theEditor.SelectedItems == null || _theEditor.SelectedItems.Count == 0)
            {
               tipMessage = I18n.tr("cpsproi18n_questioneditor__select_a_question_first");
               ShowMessage(tipMessage, sender as UIElement);
            }
            else
            {
               var seq = QuestionList.ActiveSequence;
               if (seq == null)
                  ShowMessage(I18n.tr("cpsproi18n_questioneditor__couldnt_find_active_sequence"), sender as UIElement);
               else
               {
                  // add all the selected items, except the ones that are already in the sequence
                  int added = 0;
                  foreach (var q in _theEditor.SelectedItems)
                  {
                     if (QuestionList.IsQuestionInSequence(seq, (q as Question).ID))
                        continue;
                     QuestionList.AddQuestionToSequence((q as Question), QuestionList.ActiveSequenceIndex);
                     added++;
                  }

                  // if all selected questions are already present, show a message
                  if (added == 0)
                     ShowMessage(I18n.tr("cpsproi18n_questioneditor__questions_already_in_sequence"), sender as UIElement);
                  else if (added != _theEditor.SelectedItems.Count)
                     ShowMessage(I18n.tr("cpsproi18n_questioneditor__some_questions_already_in_sequence"), sender as UIElement);
               }
            }
         }
      }

      private void btnNewSequence_Click(object sender, RoutedEventArgs e)
      {
         var action = _profileManager.CurrentProfile.Config.GetString("questioneditor.newsequenceaction");
         if (String.Compare(action, "fromActiveList", true) == 0)
            QuestionList.SelectSequence(QuestionList.AddNewSequence(QuestionList.Questions));
         else if (String.Compare(action, "empty", true) == 0)
            QuestionList.AddNewSequence();
      }

      #endregion


      #region Open New/Save Actions

      private void btnNewList_Click(object sender, RoutedEventArgs e)
      {
         // get the action and then act on it
         var action = _profileManager.CurrentProfile.Config.GetString("questioneditor.newquestionlistaction");

         if (String.Compare(action, "fromTemplate", true) == 0)
            LoadFromTemplate();
         else if (String.Compare(action, "fromCurrentSubject", true) == 0)
            LoadFromSubject(CPSProUI.Providers.SubjectProvider.ActiveSubject);
         else if (String.Compare(action, "fromAnotherSubject", true) == 0)
            LoadFromSubject(null);
         else if (String.Compare(action, "loadEmpty", true) == 0 || String.Compare(action, "empty", true) == 0)
         {
            // Load an empty question list
            this.QuestionList = QuestionListProvider.NewList(null);
            this._theEditor.Title = !string.IsNullOrWhiteSpace(this.QuestionList.Name) ? string.Format("{0}{1}", I18n.tr("cpsproi18n_questioneditor__template"), this.QuestionList.Name) : string.Empty;
         }
      }

      private void btnSaveList_Click(object sender, RoutedEventArgs e)
      {
         // get the action and then act on it
         var action = _profileManager.CurrentProfile.Config.GetString("questioneditor.saveactivelistaction");

         _theEditor.CommitEdit(DataGridEditingUnit.Cell, true); // make sure we grab the currently entered value

         // If we are running functionality check, and this is a subject questionlist, offer to save it as a template instead
         if (UIContext.CurrentContext.IsFunctionaliltyCheck && action == "toCurrentSubject")
         {
             if (NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_fncheck_questionlist_cannot_save_message"),
                I18n.tr("cpsproi18n_fncheck_questionlist_cannot_save_title")) == MessageBoxResult.Yes)
             {
                 action = "toNewTemplate";
             }
             else
                 return;
         }

         if (String.Compare(action, "toCurrentSubject", true) == 0)
            SaveQuestionList(CPSProUI.Providers.SubjectProvider.ActiveSubject, QuestionList, sender as UIElement);
         else if (String.Compare(action, "toAnotherSubject", true) == 0)
         {
            // save the questions into a specified subject's directory
            string restorePath = QuestionList.Path;
            QuestionList.Path = null;  // brute force the issue to ensure this doesn't get save into the wrong location
            this.SaveQuestionList(null, QuestionList, sender as UIElement, restorePath);
         }
         else if (String.Compare(action, "toNewTemplate", true) == 0)
         {
            try
            {
               // get a template file name from the user
               var templateFileName = NavigationManager.ShowSaveFileDialog(Window.GetWindow(this),
                                                   _profileManager.CurrentProfile.Config.GetPath("folders.templates"),
                                                   I18n.tr("cpsproi18n_questioneditor__save_question_templa"),
                                                   "Question files (.ques)|*.ques",
                                                   null,
                                                   ".ques");
               if (templateFileName != null)
               {
                  QuestionList.Name = System.IO.Path.GetFileNameWithoutExtension(templateFileName);
                  QuestionList.SaveAsTemplate(templateFileName, false);
                  if (QuestionList.Name != null && QuestionList.Name != "")
                  {
                      _theEditor.Title = I18n.tr("cpsproi18n_questioneditor__template") + UIContext.CurrentContext.ActiveQuestions.Name;
                  }
                  else
                  {
                      _theEditor.Title = "";
                  }
                  ShowMessage(I18n.tr("cpsproi18n_questioneditor__question_template_saved"), sender as UIElement);
               }
            }
            catch (Exception ex)
            {
               Log.LogError("The question list could not be saved to a new template!", ex);
               NavigationManager.ShowError(I18n.tr("cpsproi18n_questioneditor_save_unknownerror"),
                                                   I18n.tr("cpsproi18n_questioneditor_error_saving_title"));
            }
         }
      }

      private void SaveQuestionList(CPSProUI.Providers.SubjectProvider subjectProvider, 
                                    QuestionListProvider questionList, 
                                    UIElement targetElement,
                                    string restorePath = null)
      {
         _theEditor.CommitEdits();
         if (questionList.Path == null || questionList.Path == string.Empty)
         {
            // if we're saving and we don't have the subject, prompt for it
            if (subjectProvider == null || subjectProvider.Subject == null)
            {
               var stsd = NavigationManager.ShowSaveToSubjectDialog(questionList);
               if (stsd == null)
                  return;

               stsd.CompleteAccept += (a, b) =>
               {
                  if (stsd.SelectedSubject != null)
                     SaveQuestionList(stsd.SelectedSubject, questionList, targetElement, restorePath);
               };
               stsd.CompleteCancel += (a, b) =>
               {
                  if (restorePath != null)
                     questionList.Path = restorePath;
               };

               return;
            }

            // no file name has been specified, so prompt for this as well
            var saql = new DialogControls.SaveAsQuestionList();
            if (!String.IsNullOrWhiteSpace(questionList.Name))
            {
                if (subjectProvider != null && subjectProvider.Subject != null)
                {
                    string subjectDB = EnsureValidQuestionFileName(System.IO.Path.Combine(subjectProvider.Subject.GetSubjectDirectory(), "questionlists"), questionList.Name);
                    saql.QuestionListName = subjectDB;
                }
                else
                {
                    saql.QuestionListName = questionList.Name;
                }
            }                

            NavigationManager.ShowModalDialog(saql,
                                          new ModalDialogDelegate(
                                          // function to exec when ok clicked
                                          new RoutedEventHandler((s, e) =>
                              {
                                 if (saql.QuestionListName != null && saql.QuestionListName != String.Empty)
                                 {
                                    questionList.Name = saql.QuestionListName;
                                    if (subjectProvider != null && subjectProvider.Subject != null)
                                    {
                                       var dirName = System.IO.Path.Combine(subjectProvider.Subject.GetSubjectDirectory(), "questionlists");
                                       if (!System.IO.Directory.Exists(dirName))
                                          System.IO.Directory.CreateDirectory(dirName);

                                        string updName = EnsureValidQuestionFileName(dirName, questionList.Name);
                                       if (!updName.Equals(questionList.Name)) //name already exists...append
                                       {
                                          questionList.Name = updName;
                                          saql.QuestionListName = questionList.Name;
                                       }


                                       questionList.Path = System.IO.Path.Combine(dirName, String.Format("{0}.ques", saql.QuestionListName));
                                       questionList.Save();
                                       UIContext.CurrentContext.SetActiveQuestionListPath(subjectProvider, questionList.Path);
                                       if (targetElement != null)
                                          ShowMessage(I18n.tr("cpsproi18n_questioneditor__question_list_saved"), targetElement);
                                    }

                                    // if we needed to restore the original file name, do so if necessary
                                    if (restorePath != null)
                                       questionList.Path = restorePath;

                                    // we need to be sure and set the base of the quesitons to this new list!
                                    this.QuestionList = questionList;

                                    // if this is the currently applied subject, set it's file name
                                    UIContext.CurrentContext.ActiveQuestions = questionList;
                                 }
                              }),
                                          // function to exec when cancel clicked
                                          new RoutedEventHandler((s, e) =>
                              {
                                 if (restorePath != null)
                                    questionList.Path = restorePath;
                              })));
         }
         else
         {
            // just save
            questionList.Save();
            // if we needed to restore the original file name, do so if necessary
            if (restorePath != null)
               questionList.Path = restorePath;

            // this was an update, so just save it
            if (targetElement != null)
               ShowMessage(I18n.tr("cpsproi18n_questioneditor__question_list_saved"), targetElement);

            //Make sure our current question list is set to the one wewre saving
            this.QuestionList = questionList;
            UIContext.CurrentContext.ActiveQuestions = questionList;
         }
      }


      private string EnsureValidQuestionFileName(string dir, string name)
      {
         if (!File.Exists(System.IO.Path.Combine(dir, String.Format("{0}.ques", name))))
            return name;

         var files = Directory.GetFiles(dir, String.Format("{0}*.ques", name));
         int max = 0;
         foreach (var f in files)
         {
            var tmpname = System.IO.Path.GetFileNameWithoutExtension(f).Replace(name, "").Trim();
            if (tmpname.StartsWith("-"))
                tmpname = tmpname.Substring(1).Trim();

            int tmpInt = 0;
            int.TryParse(tmpname, out tmpInt);
            if (max < tmpInt)
            {
               max = tmpInt;
            }            
         }

         return String.Format("{0} - {1}", name, max+1);
      }
      public void LoadFromTemplate()
      {
         // get the path to the highest priority templates folder
         string fileName = null;
         try 
         {
            fileName = NavigationManager.ShowOpenFileDialog(Window.GetWindow(this),
                                               _profileManager.CurrentProfile.Config.GetPath("folders.templates"),
                                               I18n.tr("cpsproi18n_questioneditor__load_question_file"),
                                               "Question files (.ques)|*.ques",
                                               ".ques");
            
            if (fileName != null)
               LoadFromTemplate(fileName);
         }
         catch (Exception ex)
         {
            Log.LogError("An unexpected error occured while trying to load a question list from file/template; ", ex);

            NavigationManager.ShowError(string.Format(I18n.tr("cpsproi18n_general_dialog_error_message"),
                                                      ex.Message, string.Empty),
                            I18n.tr("cpsproi18n_general_error_dialog_title"));
         }
      }

      public void LoadFromTemplate(string templateFileName)
      {
         // Show a wait spinner while the question list is loading.
         var spinner = new DialogControls.WaitSpinner(I18n.tr(""))
                       {
                          Margin = new Thickness(50, 25, 50, 10)
                       };
         var spinnerWindow = NavigationManager.ShowModalDialog(spinner, null) as Window;

         var loadTemplateState = new LoadTemplateAsyncState(templateFileName, true);
         loadTemplateState.SpinnerWindow = spinnerWindow;
         // Load the template into the question manager on a background thread, and close our wait spinner when finished
         ThreadPool.QueueUserWorkItem(new WaitCallback(this.LoadFromTemplateDeferred), loadTemplateState);
      }

      public void LoadFromSubject(CPSProUI.Providers.SubjectProvider subject)
      {
         // get the path to the highest priority questionlists folder
         string initDir = CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, Prinonia.Core.IO.SerializerKind.CPSpro2010, _profileManager.CurrentProfile.Config); ;
         // if a subject is specified, use it's question list folder
         if (subject != null && subject.Subject != null)
         {
            initDir = System.IO.Path.Combine(subject.Subject.GetSubjectDirectory(), "questionlists");
            // it's possible the questionlist dir doesn't exist
            try
            {
               if (!System.IO.Directory.Exists(initDir))
                  System.IO.Directory.CreateDirectory(initDir);
            }
            catch {/* present it anyway */}
         }

         try
         {
            // prompt for file name
            var fileName = NavigationManager.ShowOpenFileDialog(Window.GetWindow(this),
                                                initDir,
                                                I18n.tr("cpsproi18n_questioneditor__load_question_file"),
                                                "Question files (.ques)|*.ques",
                                                ".ques");
            // show the question list
            if (fileName != null)
            {
               // Show a wait spinner while the question list is loading.
               var spinner = new DialogControls.WaitSpinner(I18n.tr(""))
                             {
                                Margin = new Thickness(50, 25, 50, 10)
                             };
               var spinnerWindow = NavigationManager.ShowModalDialog(spinner, null) as Window;

               var loadedFromAnotherSubject = false;
               // Check to see if the newly selected subject is the active subject. If so, then the question list 
               // from the active subject was just edited and need not be reloaded.
               // Rational:
               //    1) When selecting a new questionlist provided by another subject, always load whether the to-be-selected subject is the active subject or not.
               //    2) If we are currently loading a question list from the active subject the questionlist should not be reloaded.
               if (!UIContext.CurrentContext.HasSubject || CPSProUI.Providers.SubjectProvider.ActiveSubject != subject)
               {
                  loadedFromAnotherSubject = true;

               }
               // Load the template into the question manager on a background thread, and close our wait spinner when finished
               var loadQuestionListState = new LoadTemplateAsyncState(fileName, loadedFromAnotherSubject);
               loadQuestionListState.SpinnerWindow = spinnerWindow;
               ThreadPool.QueueUserWorkItem(new WaitCallback(this.LoadFromTemplateDeferred), loadQuestionListState);
            }
         }
         catch (Exception ex)
         {
            Log.LogError("An unexpected error occured while trying to load a question list from another subject;", ex);
            NavigationManager.ShowError(string.Format(I18n.tr("cpsproi18n_questioneditor_load_from_subject"),
                                                          ex.Message, string.Empty),
                                                      I18n.tr("cpsproi18n_general_error_dialog_title"));
         }
      }

      private void LoadFromTemplateDeferred(object state)
      {
         var lsas = (LoadTemplateAsyncState)state;
         QuestionListProvider loaded = null;
         try
         {
            loaded = this.Dispatcher.Invoke(new Func<string, bool, QuestionListProvider>(this.LoadFromTemplateInternal), lsas.TemplateFileName, lsas.TemplateBehavior) as QuestionListProvider;
         }
         catch (Exception ex)
         {
            Log.LogError("Error loading question list from template " + lsas.TemplateFileName, ex);
            loaded = null;
         }

         this.Dispatcher.BeginInvoke(new Action(lsas.SpinnerWindow.Close));

         if (loaded == null)
         {
            NavigationManager.ShowError(I18n.tr("cpsproi18n_general_error_loading_file", new string[] { lsas.TemplateFileName }),
                      I18n.tr("cpsproi18n_global__general_error_title"));
         }
      }

      private QuestionListProvider LoadFromTemplateInternal(string templateFileName, bool loadFromTemplate)
      {
         var newQuestionList = QuestionListProvider.Load(templateFileName, loadFromTemplate);
         // if the questionlist was loaded, save it to the active subject when there is one
         if (newQuestionList != null)
         {
            if (UIContext.CurrentContext.HasSubject)
               SaveQuestionList(CPSProUI.Providers.SubjectProvider.ActiveSubject, newQuestionList, null);
            else
            {
              this.QuestionList = newQuestionList;
              UIContext.CurrentContext.ActiveQuestions = newQuestionList;
            }
            if (QuestionList.Name != null && QuestionList.Name != "")
            {
                _theEditor.Title = I18n.tr("cpsproi18n_questioneditor__template") + QuestionList.Name;
            }
            else
            {
                _theEditor.Title = "";
            }
         }

         return newQuestionList;
      }
      #endregion
      
      #region Load/Unload
      private void Control_Loaded(object sender, RoutedEventArgs e)
      {
         _hostWindow = Window.GetWindow(this);
         if (_hostWindow != null)
         {
            _hostWindow.KeyDown += _hostWindow_KeyDown;
         }
      }

      private void Control_Unloaded(object sender, RoutedEventArgs e)
      {
         if (_hostWindow != null)
         {
            _hostWindow.KeyDown -= _hostWindow_KeyDown;
         }

        if (_profileManager.CurrentProfile.Config.IsDirty)
          _profileManager.CurrentProfile.Config.Save();
      }
      #endregion
      
      // Save and Paste Keyboard Shortcuts
      private void _hostWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
      {
         switch (e.Key)
         {
            case System.Windows.Input.Key.S:  // Ctrl-S
               if (((e.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Control) != 0) &&
                   ((e.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Alt) == 0))
               {
                  Button save = this.Template.FindName("btnSaveList", this) as Button;

                  btnSaveList_Click(save, null);
               }
               break;
            case System.Windows.Input.Key.V:  // Ctrl-V
               if ((e.KeyboardDevice.Modifiers & System.Windows.Input.ModifierKeys.Control) != 0)
               {
                  _theEditor.doPaste();
                  e.Handled = true;
               }
               break;
         }
      }
      /// <summary>
      /// Shows a message to the user re an issue adding a question to a sequence
      /// </summary>
      /// <param name="message">Message to show</param>
      /// <param name="element">Element to show it at</param>
      private void ShowMessage(string message, UIElement element)
      {
         var notify = new ToolTip();
         notify.PlacementTarget = element;
         notify.StaysOpen = false;
         notify.Placement = PlacementMode.Top;
         var panel = new StackPanel() {Orientation = Orientation.Horizontal, VerticalAlignment = System.Windows.VerticalAlignment.Center };
         panel.Children.Add(new Image() { Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/CPSProUI;component/Icons/CPSproIcons/blue_exclamation_64.png")), Height = 32, Width = 32 });
         panel.Children.Add(new TextBlock() { Text = message, Margin = new Thickness(3, 5, 3, 3) });
         notify.Content = panel;
         notify.IsOpen = true;

         // set a timer to close the notification after a short time
         var tmr = new System.Timers.Timer(2000);
         tmr.Elapsed += new System.Timers.ElapsedEventHandler(delegate(object t, System.Timers.ElapsedEventArgs eea)
         {
            this.Dispatcher.BeginInvoke(new Action(() => { notify.IsOpen = false; }));
            tmr.Dispose();
         });
         tmr.Start();
      }
   }

   
}
