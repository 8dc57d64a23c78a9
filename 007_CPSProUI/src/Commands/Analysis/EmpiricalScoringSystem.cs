/*
 * Defines the empirical scoring commands for the active subject: choosing chart questions,
 * creating a new EssScore from the subject's analysis scoresheet, viewing saved EssScore files and
 * deleting them. Each command is a static Command built from an action lambda plus either a
 * can-execute lambda or CommandBroadcaster flags joined with bitwise OR. View and Delete both fill
 * a SerializableObjectListing with the subject's EssScore file entries, show it in a modal dialog
 * and do their work only in the accept handler, once per selected item. View renders each selected
 * file into an XPS document in the temp folder and hands it to the shell to open.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using CPSProUI.Controls;
using CPSProUI.i18n;
using CPSProUI.Providers;
using CPSProUI.Reporting.DataObjects;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;

namespace CPSProUI.Commands.Analysis
{
    /// <summary>
    /// Holds only static Command fields, so callers reach the commands through the type rather than
    /// through instances.
    /// </summary>
    class EmpiricalScoringSystem
    {
        /// <summary>
        /// Its action is empty; its can-execute is true as soon as any of Questions, Score, View or
        /// Delete can execute, so it is disabled only when all four are. The lambda reads those
        /// later fields only when it is called, by which time every static initializer of the class
        /// has run.
        /// </summary>
        public static Command Root = new Command(
                parameter => { },
                parameter => Questions.CanExecute(parameter) || Score.CanExecute(parameter) || View.CanExecute(parameter) || Delete.CanExecute(parameter), 
                CommandBroadcaster.ActiveSubject | CommandBroadcaster.ActiveSubjectIsNotFnCheck);

        public static Command Questions = new Command(parameter =>
            {
                // Skips the dialog when no subject is loaded, because ActiveSubject is
                // dereferenced inside the block.
                if (UIContext.CurrentContext.HasSubject == true)
                {
                    // The dialog receives the same AnalysisScoresheet object that Score later
                    // passes to CreateEssScore.
                    NavigationManager.ShowChartQuestionsSelectionDialog(SubjectProvider.ActiveSubject.AnalysisScoresheet);
                }
            },
            CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasCharts);

        public static Command Score = new Command(parameter =>
        {
            
            // Returns early without a subject, before ActiveSubject is read.
            if (UIContext.CurrentContext.HasSubject == false) 
                return;

            var scoreSheet = SubjectProvider.ActiveSubject.AnalysisScoresheet;
            // Builds a new EssScore model from the current analysis scoresheet for the CPSpro2010
            // serializer kind; the model goes straight to the dialog, and this action itself
            // writes nothing to disk.
            var scoreModel = ScoringManager.Manager.CreateEssScore(
                SerializerKind.CPSpro2010, 
                scoreSheet);

            NavigationManager.ShowEmpiricalScoringDialog(scoreModel);
        },
            CommandBroadcaster.ActiveSubject | CommandBroadcaster.SubjectHasCharts | CommandBroadcaster.WorkspaceNotReadonly);

        public static Command View = new Command(parameter =>
            {
                if (UIContext.CurrentContext.HasSubject == false)
                    return;

                // Lists every EssScore file stored for the active subject's Subject; the items the
                // user picks here are what the accept handler iterates.
                var fileList = new SerializableObjectListing();
                fileList.SetItems(SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<EssScore>());
                var dialog = (ModalDialog) NavigationManager.ShowModalDialog(fileList, new ModalDialogDelegate(
                                                                                                               I18n.tr(""),
                                                                                                               new RoutedEventHandler((acceptObject, e) =>
                                                                                                               {
                                                                                                                   // Each selected file is handled in its own try
                                                                                                                   // block, so one failing file shows its error and the
                                                                                                                   // loop goes on with the next; with no selection the
                                                                                                                   // handler does nothing.
                                                                                                                   foreach (var item in fileList.GetSelectedItems())
                                                                                                                   {
                                                                                                                       try
                                                                                                                       {
                                                                                                                           var filename = item.FileInfo.FullName;
                                                                                                                           // Reads the EssScore back from the selected file
                                                                                                                           // with the serializer registered for that type.
                                                                                                                           var scoreSheet = Global.Serialization.GetSerializer<EssScore>().Deserialize(filename);

                                                                                                                           var view = new ESSScoreDataObject(SubjectProvider.ActiveSubject, scoreSheet);
                                                                                                                           // GetTempFileName creates an empty .tmp file and
                                                                                                                           // returns its full path, so Path.Combine returns
                                                                                                                           // that path unchanged; appending .xps gives a new
                                                                                                                           // name such as tmpA1B2.tmp.xps in the temp folder,
                                                                                                                           // which FileMode.Create then creates or overwrites.
                                                                                                                           var tempFilePath = Path.Combine(Path.GetTempPath(), $"{Path.GetTempFileName()}.xps");

                                                                                                                           var package = Package.Open(tempFilePath, FileMode.Create);
                                                                                                                           var doc = new XpsDocument(package, CompressionOption.Maximum);
                                                                                                                           // Passing false for batchMode makes SaveAsXaml write
                                                                                                                           // the whole paginated document in a single call
                                                                                                                           // rather than page by page.
                                                                                                                           var rsm = new XpsSerializationManager(new XpsPackagingPolicy(doc), false);
                                                                                                                  
                                                                                                                           // The report document is reached through
                                                                                                                           // IDocumentPaginatorSource, whose paginator lays it
                                                                                                                           // out into the pages that go into the XPS package.
                                                                                                                           var documentPaginator = ((IDocumentPaginatorSource)view.GetDocument()).DocumentPaginator;

                                                                                                                           rsm.SaveAsXaml(documentPaginator);

                                                                                                                           // Commit, then closing the XpsDocument, then closing
                                                                                                                           // the Package flushes every part to disk in that
                                                                                                                           // order; the viewer is started only after this so it
                                                                                                                           // opens a complete file.
                                                                                                                           rsm.Commit();
                                                                                                                           doc.Close();
                                                                                                                           package.Close();

                                                                                                                           // UseShellExecute true lets Windows open the .xps
                                                                                                                           // with the program registered for that extension
                                                                                                                           // instead of trying to run the file as an
                                                                                                                           // executable.
                                                                                                                           System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(tempFilePath) { UseShellExecute = true });
                                                                                                                       }
                                                                                                                       catch (Exception ex)
                                                                                                                       {
                                                                                                                           // FileInfo may be null here, so the message falls
                                                                                                                           // back to the text <null> instead of throwing inside
                                                                                                                           // the error handler; the exception is logged with it
                                                                                                                           // and the message is shown with an empty caption.
                                                                                                                           var errorMessage = string.Format(I18n.tr("cpsproi18n_general_error_viewing_file"), item.FileInfo != null ? item.FileInfo.FullName : "<null>");
                                                                                                                           Log.LogError(errorMessage, ex);
                                                                                                                           NavigationManager.ShowError(errorMessage, string.Empty);
                                                                                                                       }
                                                                                                                   }
                                                                                                               }),
                                                                                                               new RoutedEventHandler((sender, e) => { })
                                                                                                              )
                    );
            },
            CommandBroadcaster.ActiveSubject | 
            CommandBroadcaster.SubjectHasEssScoresheets);

        public static Command Delete = new Command(parameter =>
            {
                // Builds the same EssScore listing as View; only the accept handler differs.
                var fileList = new SerializableObjectListing();
                fileList.SetItems(SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<EssScore>());
                var dialog = (ModalDialog) NavigationManager.ShowModalDialog(fileList, new ModalDialogDelegate(
                                                                                                I18n.tr("cpsproi18n_delete_ess_scoresheets_title"),
                                                                                                new RoutedEventHandler((acceptObject, e) =>
                                                                                                {
                                                                                                    // Copies the full path of each selected file into an
                                                                                                    // array for FileOperations.DeleteItems; with no
                                                                                                    // selection the array is empty.
                                                                                                    var selectedItems = fileList.GetSelectedItems();
                                                                                                    var items = new string[selectedItems.Count];
                                                                                                    for (int i = 0; i < selectedItems.Count; i ++)
                                                                                                    {
                                                                                                        items[i] = selectedItems[i].FileInfo.FullName;
                                                                                                    }

                                                                                                    var resultMessage = string.Empty;
                                                                                                    // An error is shown only when DeleteItems returns
                                                                                                    // non-zero and also fills resultMessage; a non-zero
                                                                                                    // result with an empty message passes without any
                                                                                                    // dialog.
                                                                                                    if (FileOperations.DeleteItems(items, out resultMessage) != 0 && resultMessage != string.Empty)
                                                                                                    {
                                                                                                        NavigationManager.ShowError(resultMessage, I18n.tr("cpsproi18n_general_error_dialog_delete_item_title"));
                                                                                                        return;
                                                                                                    }

                                                                                                }),
                                                                                                new RoutedEventHandler((cancelObject, e) => {})
                                                                                            ));
            }, 
            CommandBroadcaster.ActiveSubject | 
            CommandBroadcaster.SubjectHasEssScoresheets |
            CommandBroadcaster.WorkspaceNotReadonly);
    }
}
