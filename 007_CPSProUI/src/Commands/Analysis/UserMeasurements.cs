using System.IO.Packaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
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
    public class UserMeasurements
    {
        public static Command Root = new Command(
            parameter => { },
            parameter => View.CanExecute(parameter) || Delete.CanExecute(parameter));

        public static Command View = new Command(parameter =>
            {
                if (!UIContext.CurrentContext.HasSubject)
                    return;
                try
                {
                    var umdo = new UserMeasurementsDataObject(SubjectProvider.ActiveSubject, null);
                    string filepath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName() + ".xps");
                    using (Package package = Package.Open(filepath, System.IO.FileMode.Create))
                    {
                        var doc = new XpsDocument(package);
                        var xsm = new XpsSerializationManager(new XpsPackagingPolicy(doc), false);
                        xsm.SaveAsXaml(((System.Windows.Documents.IDocumentPaginatorSource)umdo.GetDocument()).DocumentPaginator);
                        xsm.Commit();
                        doc.Close();
                    }
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(filepath) { UseShellExecute = true });
                }
                catch (System.Exception ex)
                {
                    Log.LogError("Error viewing user measurements", ex);
                    NavigationManager.ShowError(ex.Message, string.Empty);
                }
            },
            parameter => UIContext.CurrentContext.HasSubject && SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<UserMeasurementsCollection>().Count > 0,
            CommandBroadcaster.ActiveSubject);

        public static Command Delete = new Command(parameter =>
            {
                var soc = new SerializableObjectListing();
                soc.SetItems(SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<UserMeasurementsCollection>());
                NavigationManager.ShowModalDialog(soc, new ModalDialogDelegate(I18n.tr("cpsproi18n_delete_user_measurements_title"),
                    delegate (object acceptObject, RoutedEventArgs e)
                    {
                        var files = soc.GetSelectedItems().Select(i => i.FileInfo.FullName).ToArray();
                        string deleteError = string.Empty;
                        if (FileOperations.DeleteItems(files, out deleteError) != 0 && deleteError != string.Empty)
                            NavigationManager.ShowError(deleteError, I18n.tr("cpsproi18n_general_error_dialog_delete_item_title"));
                    }, delegate (object a, RoutedEventArgs b) { }));
            },
            parameter => UIContext.CurrentContext.HasSubject && SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<UserMeasurementsCollection>().Count > 0,
            CommandBroadcaster.ActiveSubject | CommandBroadcaster.WorkspaceNotReadonly);
    }

}
