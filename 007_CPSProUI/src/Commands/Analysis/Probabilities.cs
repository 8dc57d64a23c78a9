/*
 * Supplies the commands for probability scores: choosing questions, computing a new
 * ProbabilityScore, viewing saved ones as XPS and deleting saved files, following the same pattern
 * as the objective scoring commands. Questions and Score work on the active subject's
 * AnalysisScoresheet. View and Delete list the subject's ProbabilityScore files in a modal dialog
 * with inline accept delegates. Root is executable when any of its four children is.
 */
using Prinonia.Polygraph.Analysis;
using Prinonia.Polygraph;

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
    using System.Linq;
    using System.Printing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    using System.Diagnostics;
    using System.IO;

    using System.Windows.Xps.Packaging;
    using System.Windows.Xps.Serialization;
    using System.IO.Packaging;


    public class Probabilities
    {
        public static Command Root = new Command(
         parameter => { },
         parameter => {
             return Probabilities.Questions.CanExecute(parameter) ||
             Probabilities.Score.CanExecute(parameter) ||
             Probabilities.View.CanExecute(parameter) ||
             Probabilities.Delete.CanExecute(parameter);
         },
         CommandBroadcaster.ActiveSubject | CommandBroadcaster.ActiveSubjectIsNotFnCheck);

        public static Command Questions = new Command(
            (parameter) =>
            {
                // Opens the same question selection dialog on the same AnalysisScoresheet as the
                // objective scoring Questions command, so choices made in one are seen by the
                // other.
                if (UIContext.CurrentContext.HasSubject)
                {
                    // Show a dialog to let the user pick relevant/control
                    NavigationManager.ShowChartQuestionsSelectionDialog(SubjectProvider.ActiveSubject.AnalysisScoresheet);
                }
            },
            CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasCharts);

        public static Command Score = new Command(
          delegate(object parameter)
          {
              if (!UIContext.CurrentContext.HasSubject)
              {
                  return;
              }
              // The probability score is built from the analysis scoresheet as it stands when the
              // command runs and is passed to the dialog; nothing is saved here.
              Scoresheet scoresheet = SubjectProvider.ActiveSubject.AnalysisScoresheet;
              NavigationManager.ShowProbabilitiesDialog(ScoringManager.Manager.CreateProbabilityScore(SerializerKind.CPSpro2010, scoresheet));
          },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasCharts | CommandBroadcaster.WorkspaceNotReadonly);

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

             var ss = new SerializableObjectListing();
             // The listing holds only the active subject's ProbabilityScore files.
             ss.SetItems(SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<ProbabilityScore>());
             // The serialization is read once when View executes and is reused for every file in
             // the accept delegate, while the profile config and subject are read again for each
             // file.
             var serialization = Global.Serialization;
             ModalDialog modalDialog = (ModalDialog)NavigationManager.ShowModalDialog(
                 ss,
                 new ModalDialogDelegate(
                     I18n.tr("cpsproi18n_view_prob_scoresheets_title"),
                     delegate(object acceptObject, RoutedEventArgs e)
                     {
                         // Files are rendered one by one; a failing file is logged and reported
                         // with its path, and the rest are still opened.
                         foreach (var spli in ss.GetSelectedItems())
                         {
                             try
                             {
                                 string rawfile = spli.FileInfo.FullName;
                                 var score = serialization.GetSerializer<ProbabilityScore>().Deserialize(rawfile);
                                 // The score has to be attached to its subject and config before
                                 // ProbabilitiesScoreDataObject builds the report document from
                                 // it.
                                 score.AssignToContainerObject(serialization, Global.UserProfileManager.CurrentProfile.Config, SubjectProvider.ActiveSubject.Subject);

                                 ProbabilitiesScoreDataObject pdo = new ProbabilitiesScoreDataObject(SubjectProvider.ActiveSubject, score);

                                 // Because GetTempFileName returns a rooted path, Combine returns
                                 // it as is, and the XPS file is that .tmp path with ".xps" added.
                                 string filepath = Path.Combine(Path.GetTempPath(), String.Format("{0}.xps", Path.GetTempFileName()));

                                 Package package = System.IO.Packaging.Package.Open(filepath, FileMode.Create);

                                 XpsDocument doc = new XpsDocument(package);

                                 XpsSerializationManager xsm = new XpsSerializationManager(new XpsPackagingPolicy(doc), false);
                                 DocumentPaginator paginator = ((IDocumentPaginatorSource)pdo.GetDocument()).DocumentPaginator;
                                 // Every page from the report's paginator is written into the
                                 // package, and Commit followed by closing the document and
                                 // package must finish before the file is opened.
                                 xsm.SaveAsXaml(paginator);

                                 xsm.Commit();

                                 doc.Close();
                                 package.Close();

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
                     }, delegate(object a, RoutedEventArgs b)
                     {
                         // Canceled
                     }));
             
         },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasProbabilityScoresheets);

        public static Command Delete = new Command(
         delegate(object parameter)
         {

             SerializableObjectListing soc = new SerializableObjectListing();
             soc.SetItems(SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<ProbabilityScore>());
             ModalDialog modalDialog = (ModalDialog)NavigationManager.ShowModalDialog(
                 soc,
                 new ModalDialogDelegate(
                     I18n.tr("cpsproi18n_delete_prob_scoresheets_title"),
                     delegate(object acceptObject, RoutedEventArgs e)
                     {
                         // Collects the full path of every selected item for a single DeleteItems
                         // call.
                         var selected = soc.GetSelectedItems();
                         string[] fileArray = new string[selected.Count];
                         for (int i = 0; i < selected.Count; i++)
                         {
                             fileArray[i] = selected[i].FileInfo.FullName;
                         }

                         string deleteError = string.Empty;
                         // The error appears only when DeleteItems returns nonzero and also
                         // supplies a message; otherwise the dialog simply closes.
                         if (FileOperations.DeleteItems(fileArray, out deleteError) != 0 && deleteError != string.Empty)
                         {
                             NavigationManager.ShowError(deleteError, I18n.tr("cpsproi18n_general_error_dialog_delete_item_title"));
                         }
                     }, delegate(object a, RoutedEventArgs b)
                     {
                         // Canceled
                     }));
         },
          CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasProbabilityScoresheets | CommandBroadcaster.WorkspaceNotReadonly);

    }
}
