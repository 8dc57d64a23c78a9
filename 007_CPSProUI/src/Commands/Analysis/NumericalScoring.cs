/*
 * Supplies the static commands behind the numerical scoresheet menu: creating, opening, choosing
 * questions for, viewing as XPS and deleting NumericalScore files, plus expanding or collapsing
 * the scoring panel. Each command is a Command built from an execute delegate, an optional
 * can-execute or error delegate, and CommandBroadcaster flags combined into one value. New, Open,
 * View and Delete fill a dialog control with the active subject's NumericalScore file list and
 * show it modally, and the matching Handle method does the work when the user accepts. New and
 * Open both end the same way: they select the scoresheet in UIContext, make sure a chart is
 * active, show the subject profile and run ShowNumericalScoringControl with true so the panel is
 * expanded.
 */
namespace CPSProUI.Commands.Analysis
{
   using Prinonia.Core;
   using Prinonia.Core.IO;
   using Prinonia.Polygraph.Analysis;
   using CPSProUI.Controls;
   using CPSProUI.i18n;
   using CPSProUI.Providers;
   using CPSProUI.Reporting.DataObjects;
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Documents;
   using System.Windows.Media;

    using System.Diagnostics;
    using System.IO;

    using System.Windows.Xps.Packaging;
    using System.Windows.Xps.Serialization;
    using System.IO.Packaging;

    public class NumericalScoring
    {
        /// <summary>
        /// Does nothing itself; it reports executable when any of the six child commands can
        /// execute with the same parameter, so the parent menu entry stays usable while at least
        /// one child is.
        /// </summary>
        public static Command Root = new Command(
          parameter => { },
          parameter => { 
                         return NumericalScoring.New.CanExecute(parameter) || 
                         NumericalScoring.Open.CanExecute(parameter) ||
                         NumericalScoring.Questions.CanExecute(parameter) ||
                         NumericalScoring.Edit.CanExecute(parameter) || 
                         NumericalScoring.View.CanExecute(parameter) ||
                         NumericalScoring.Delete.CanExecute(parameter);
                        },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.ActiveSubjectIsNotFnCheck);

        public static Command New = new Command(
          delegate(object parameter)
          {
              // Repeats the subject check inside the execute delegate, so running the command
              // without a subject returns quietly instead of failing on
              // SubjectProvider.ActiveSubject.
              if (!UIContext.CurrentContext.HasSubject)
              {
                  return;
              }
              SubjectProvider subjectProvider = SubjectProvider.ActiveSubject;
              // A subject flagged as needing newer software gets an error message and no score is
              // created, so nothing is added to its files.
              if (subjectProvider.Subject.RequiresNewerSoftware)
              {
                  NavigationManager.ShowSubjectRequiresNewerVersionError(SubjectProvider.ActiveSubject.Subject, I18n.tr("cpsproi18n_info_subject_requires_newer_software_cannot_create_new_score"));
                  return;
              }
              // Runs before the new score is created, while the current scoresheet is still the
              // selected one.
              UIContext.CurrentContext.CheckScoresheetIsDirty();

              // The score is only built in memory here; it reaches disk in
              // HandleAcceptNewScoresheet, and cancelling the dialog drops it.
              var score = ScoringManager.Manager.CreateNewNumericalScore(SerializerKind.CPSpro2010, subjectProvider.Subject);
              NewSerializableObject newSerializableObject = new NewSerializableObject(score);
              // The dialog is given the existing NumericalScore files alongside the proposed name
              // from GetNewName.
              newSerializableObject.SetItems(subjectProvider.Subject.GetObjectsFileInfo<NumericalScore>());
              newSerializableObject.FileName = score.GetNewName(SerializerKind.CPSpro2010);

              ModalDialogDelegate mdd = new ModalDialogDelegate(
                        I18n.tr("cpsproi18n_cmdanalysis__new_scoresheet"),
                        HandleAcceptNewScoresheet,
                        delegate(object a, RoutedEventArgs b)
                        {
                            // Canceled
                        });

              // Accepting routes to HandleAcceptNewScoresheet; the cancel delegate is empty, so
              // cancelling leaves the workspace unchanged.
              NavigationManager.ShowModalDialog(newSerializableObject, mdd);
          },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasCharts | CommandBroadcaster.WorkspaceNotReadonly);

        /// <summary>
        /// The cast assumes the accepted dialog hosts the NewSerializableObject shown by New; the
        /// user-edited name replaces the default name while keeping its extension.
        /// </summary>
        private static void HandleAcceptNewScoresheet(object modalDialog, RoutedEventArgs e)
        {
            NewSerializableObject nso = ((ModalDialog)modalDialog).Control as NewSerializableObject;
            ISerializableObject obj = nso.SerializableObject;
            SubjectProvider subjectProvider = SubjectProvider.ActiveSubject;
            string str = nso.FileName;
            // Maintain the file extension which is set as part of the initialization
            obj.SetFileNameWithoutExtension(str);
            // The user is asked only when a file already exists at the target path; answering No
            // returns without saving, and any other answer lets Save write over the existing file.
            if (System.IO.File.Exists(obj.GetFullPath(SerializerKind.CPSpro2010)) && NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_numerical_scoring_confirm_existing_ss"), I18n.tr("cpsproi18n_overwrite_existing_scoresheet_error_dialog_title")) == MessageBoxResult.No)
            {
                return;
            }
            // Saving comes before selection, so the scoresheet selected next already has its file
            // on disk.
            obj.Save(SerializerKind.CPSpro2010);
            NumericalScore score = nso.SerializableObject as NumericalScore;
            UIContext.CurrentContext.SelectNumericalScoresheet(score);
            // Selecting a scoresheet does not activate a chart, so the first chart is made active
            // when none is, before the profile is shown.
            if (UIContext.CurrentContext.ActiveChart == null)
            {
                UIContext.CurrentContext.SetFirstChartActive();
            }
            NavigationManager.ShowSubjectProfile(subjectProvider, false);
            // Passing true only ever expands the panel and never collapses it; CanExecute is
            // checked first so a disabled command is skipped.
            if (ShowNumericalScoringControl.CanExecute(true))
            {
                ShowNumericalScoringControl.Execute(true);
            }
        }

        public static Command Open = new Command(
          delegate(object parameter)
          {
              if (!UIContext.CurrentContext.HasSubject)
              {
                      return;
              }
              SubjectProvider subjectProvider = SubjectProvider.ActiveSubject;
              UIContext.CurrentContext.CheckScoresheetIsDirty();
              // Single selection limits Open to one scoresheet, matching the handler, which reads
              // only the first selected item.
              SerializableObjectListing soc = new SerializableObjectListing
              {
                  SelectionMode = SelectionMode.Single
              };
              soc.SetItems(subjectProvider.Subject.GetObjectsFileInfo<NumericalScore>());
              ModalDialogDelegate mdd = new ModalDialogDelegate(
                        I18n.tr("cpsproi18n_cmdanalysis__open_scoresheet"),
                        HandleOpenScoresheet,
                        delegate(object a, RoutedEventArgs b)
                        {
                            // Canceled
                        });

              NavigationManager.ShowModalDialog(soc, mdd);
          }, null, delegate(object parameter, Exception e)
          {
              // Error delegate for Open: it shows a generic loading error for any exception it
              // receives and returns true.
              NavigationManager.ShowError(I18n.tr("cpsproi18n_general_error_loading_scoresheet"), I18n.tr("cpsproi18n_general_error_loading_scoresheet_title"));
              return true;
          },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasScoresheets);

        private static void HandleOpenScoresheet(object modalDialog, RoutedEventArgs e)
        {
            SerializableObjectListing selectScoresheetDiag = ((ModalDialog)modalDialog).Control as SerializableObjectListing;
            SubjectProvider subjectProvider = SubjectProvider.ActiveSubject;
            List<SerializableObjectListingItemProvider> selectedScoresheets = selectScoresheetDiag.GetSelectedItems();
            // With nothing selected the handler does nothing and the current scoresheet stays
            // selected.
            if (selectedScoresheets.Count > 0)
            {
                try
                {
                    // Redirect to view
                    string scoresheetName = Path.GetFileNameWithoutExtension(selectedScoresheets[0].FileInfo.FullName);
                    // For a file named "Exam 1 " plus its extension, GetFileNameWithoutExtension
                    // gives "Exam 1 " and Trim gives "Exam 1", which is the name passed to
                    // SelectNumericalScoresheet.
                    scoresheetName = scoresheetName.Trim(); // There's a risk of stray trailing spaces.
                    // Unlike New, the chart is activated before the scoresheet is selected by
                    // name.
                    if (UIContext.CurrentContext.ActiveChart == null)
                    {
                        UIContext.CurrentContext.SetFirstChartActive();
                    }
                    UIContext.CurrentContext.SelectNumericalScoresheet(scoresheetName);
                    NavigationManager.ShowSubjectProfile(subjectProvider, false);
                    if (ShowNumericalScoringControl.CanExecute(true))
                    {
                        ShowNumericalScoringControl.Execute(true);
                    }

                }
                catch (Exception ex)
                {

                    // Failures during selection or display are caught here, so they are logged and
                    // shown with the file's full path, or "<null>" when FileInfo is missing, and
                    // do not reach Open's error delegate.
                    string userMessage = string.Format(
                        I18n.tr("cpsproi18n_general_error_loading_file"),
                        selectedScoresheets[0].FileInfo != null ? selectedScoresheets[0].FileInfo.FullName : "<null>");
                    Log.LogError(userMessage, ex);
                    NavigationManager.ShowError(userMessage, string.Empty);
                }
            }
        }

        /// <summary>
        /// Works on the scoresheet already selected in the context and does nothing when none is
        /// selected.
        /// </summary>
        public static Command Questions = new Command(
          delegate(object parameter)
          {
              if (!UIContext.CurrentContext.HasSubject)
              {
                  return;
              }
              // Reads the scoresheet from UIContext rather than from the subject provider, so it
              // follows whatever New or Open last selected.
              var score = UIContext.CurrentContext.NumericalScoresheet;
              if (score != null)
              {
                  NavigationManager.ShowChartQuestionsSelectionDialog(score);
              }
          },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.NumericalScoresheet);

        public static Command Edit = new Command(
          delegate(object parameter)
          {

          },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasScoresheets | CommandBroadcaster.WorkspaceNotReadonly);

        /// <summary>
        /// View an existing ScoreSheet using the same dialog as from within the overall chart analysis.
        /// </summary>
        public static Command View = new Command(
          delegate(object parameter)
          {
              if (!UIContext.CurrentContext.HasSubject)
              {
                  return;
              }
              SubjectProvider subjectProvider = SubjectProvider.ActiveSubject;
              UIContext.CurrentContext.CheckScoresheetIsDirty();
              // Selection mode is left at the control's default, unlike Open; the handler loops
              // over every selected item.
              SerializableObjectListing soc = new SerializableObjectListing();
              soc.SetItems(subjectProvider.Subject.GetObjectsFileInfo<NumericalScore>());
              ModalDialogDelegate mdd = new ModalDialogDelegate(
                        I18n.tr("cpsproi18n_view_numerical_scoresheets_title"),
                        HandleViewScoresheet,
                        delegate(object a, RoutedEventArgs b)
                        {
                            // Canceled
                        });

              NavigationManager.ShowModalDialog(soc, mdd);
          },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasScoresheets);

        /// <summary>
        /// For each selected file: deserialize, attach to the subject, build the report document,
        /// write it as an XPS file in the temp folder and open it in the shell. Each file has its
        /// own try block, so one failure is reported and the loop goes on with the rest.
        /// </summary>
        private static void HandleViewScoresheet(object modalDialog, RoutedEventArgs e)
        {

            SerializableObjectListing selectScoresheetDiag = ((ModalDialog)modalDialog).Control as SerializableObjectListing;
            SubjectProvider subjectProvider = SubjectProvider.ActiveSubject;
            string filepath;

            string temppath = Path.GetTempPath(); // Xps does not like to create a file in a userprofile (cyrillic chars) so we'll use the temp path.

            foreach (var spli in selectScoresheetDiag.GetSelectedItems())
            {
                try
                {
                    string rawfile = spli.FileInfo.FullName;
                    Prinonia.Core.Serialization serialization = Global.Serialization;
                    Prinonia.Core.Config.IConfig config = Global.UserProfileManager.CurrentProfile.Config;
                    // Each file is read fresh from disk rather than taken from the context, so the
                    // view shows the saved state even if the open scoresheet has unsaved edits.
                    var numScoresheet = serialization.GetSerializer<NumericalScore>().Deserialize(rawfile);
                    // The score is linked to the serialization, the current profile's config and
                    // the subject before the report data object reads it.
                    numScoresheet.AssignToContainerObject(serialization, config, subjectProvider.Subject);

                    NumericalScoresheetDataObject nso = new NumericalScoresheetDataObject(subjectProvider, numScoresheet);

                    // Create a temp file, get its path, and create the file.
                    string tempName = String.Format("{0}.xps", Path.GetTempFileName());
                    // Path.GetTempFileName creates an empty .tmp file and returns its full path;
                    // because that path is rooted, Path.Combine returns it unchanged, giving a
                    // path such as the temp folder's tmpAB12.tmp with ".xps" appended.
                    filepath = Path.Combine(temppath, tempName);

                    // FileMode.Create creates the package file or overwrites one that already
                    // exists.
                    Package package = System.IO.Packaging.Package.Open(filepath, FileMode.Create);

                    XpsDocument doc = new XpsDocument(package);

                    // The false argument turns off batch mode; SaveAsXaml then writes every page
                    // the report's paginator produces into the XPS package.
                    XpsSerializationManager xsm = new XpsSerializationManager(new XpsPackagingPolicy(doc), false);
                    DocumentPaginator paginator = ((IDocumentPaginatorSource)nso.GetDocument()).DocumentPaginator;
                    xsm.SaveAsXaml(paginator);

                    // Commit, then closing the document and then the package, finishes and flushes
                    // the file; the viewer is started only after that, so it opens a complete
                    // file.
                    xsm.Commit();

                    doc.Close();
                    package.Close();


                    // UseShellExecute lets the operating system open the .xps file with whatever
                    // program is registered for that file type.
                    Process.Start(new ProcessStartInfo(filepath) { UseShellExecute = true });
                }
                catch (Exception ex2)
                {
                    string userMessage = string.Format(
                        I18n.tr("cpsproi18n_general_error_viewing_file"),
                        spli.FileInfo != null ? spli.FileInfo.FullName : "<null>");
                    Log.LogError(userMessage, ex2);
                    NavigationManager.ShowError(userMessage, string.Empty);
                }
            }
        }

        public static Command Delete = new Command(
          delegate(object parameter)
          {
              if (!UIContext.CurrentContext.HasSubject)
              {
                  return;
              }
              SubjectProvider subjectProvider = SubjectProvider.ActiveSubject;
              SerializableObjectListing soc = new SerializableObjectListing();
              soc.SetItems(subjectProvider.Subject.GetObjectsFileInfo<NumericalScore>());
              ModalDialogDelegate mdd = new ModalDialogDelegate(
                        I18n.tr("cpsproi18n_cmdanalysis__delete_scoresheet"),
                        HandleDeleteScoresheet,
                        delegate(object a, RoutedEventArgs b)
                        {
                            // Canceled
                        });

              NavigationManager.ShowModalDialog(soc, mdd);
          },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasScoresheets | CommandBroadcaster.WorkspaceNotReadonly);

        private static void HandleDeleteScoresheet(object modalDialog, RoutedEventArgs e)
        {
            SerializableObjectListing selectScoresheetDiag = ((ModalDialog)modalDialog).Control as SerializableObjectListing;
            SubjectProvider subjectProvider = SubjectProvider.ActiveSubject;
            // Every selected path is collected for deletion, and the loop also notes whether the
            // currently selected scoresheet is among them.
            var selected = selectScoresheetDiag.GetSelectedItems();
            string[] fileArray = new string[selected.Count];
            bool identified = false;
            for (int i = 0; i < selected.Count; i++)
            {
                // The case-insensitive comparison treats two paths that differ only in letter case
                // as the same file when matching against the scoresheet currently open.
                if (UIContext.CurrentContext.NumericalScoresheet != null &&
                    String.Compare(selected[i].FileInfo.FullName, UIContext.CurrentContext.NumericalScoresheet.GetFullPath(SerializerKind.CPSpro2010), true) == 0)
                {
                    identified = true;
                }
                fileArray[i] = selected[i].FileInfo.FullName;
            }

            string deleteError = string.Empty;
            // An error is shown and the handler stops only when DeleteItems returns nonzero and
            // also supplies a message; a nonzero result with an empty message goes on to the
            // replacement step.
            if (FileOperations.DeleteItems(fileArray, out deleteError) != 0 &&
                deleteError != string.Empty)
            {
                NavigationManager.ShowError(deleteError, I18n.tr("cpsproi18n_general_error_deleting_message_title"));
                return;
            }

            // If the active chart is the one that was deleted:
            // or the Scoresheet that was deleted was used by SubjectProfile then we need to create a new one!
            if (identified)
            {
                // When the open scoresheet was deleted, a new one is created with
                // CreateNumericalScore (New uses CreateNewNumericalScore) and selected so the
                // context does not keep pointing at a deleted file; it is not saved here.
                NumericalScore numScoresheet = ScoringManager.Manager.CreateNumericalScore(SerializerKind.CPSpro2010, subjectProvider.Subject);
                UIContext.CurrentContext.SelectNumericalScoresheet(numScoresheet);
            }
        }

        /// <summary>
        /// Only acts when the subject profile is showing and a ChartControl has focus. It walks the
        /// visual tree up from that control to the nearest CollapsablePanel, then: null toggles the
        /// panel, true only expands it, and false only collapses it. For example, an expanded panel
        /// with true, or a collapsed panel with false, is left as it is.
        /// </summary>
        public static Command ShowNumericalScoringControl = new Command(
          delegate (object parameter)
          {
              if (NavigationManager.CurrentContentIsSubjectProfile && Global.FocusedElement is CPSProUI.ChartController.Wpf.ChartControl)
              {
                  SubjectProvider asp = SubjectProvider.ActiveSubject;
                  DependencyObject parent = VisualTreeHelper.GetParent((DependencyObject)Global.FocusedElement);
                  // Stops at the first CollapsablePanel ancestor, or at the tree root when parent
                  // becomes null.
                  while (parent != null && !(parent is CPSProUI.Controls.CollapsablePanel))
                  {
                      parent = VisualTreeHelper.GetParent(parent);
                  }
                  CPSProUI.Controls.CollapsablePanel cp = parent as CPSProUI.Controls.CollapsablePanel;
                  if (cp != null && cp.IsExpanded)
                  {
                      if ((parameter == null) || ((parameter is bool) && (bool)parameter == false))
                      {
                          cp.IsExpanded = false;
                      }
                      else
                      {
                          // this is ShowNumericalScoring Control, so do nothing
                      }
                  }
                  else
                  {
                      // Reached for a collapsed panel or for no panel at all; the no-panel case
                      // throws, so callers get an exception instead of silently doing nothing.
                      if (cp == null)
                      {
                          throw new Exception("Couldn't find the details pane!");
                      }
                      if ((parameter == null) || ((parameter is bool) && (bool)parameter == true))
                      {
                          cp.IsExpanded = true;
                      }
                      else
                      {
                          // this is ShowNumericalScoring Control, so do nothing
                      }
                  }
              }
          },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.ActiveSubjectIsNotFnCheck);        
                
    }
}
