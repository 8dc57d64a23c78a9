using System;
using System.IO;
using System.Windows;
using CPSCore.CPS;
using Prinonia.Core.IO;
using CPSProUI.i18n;
using CPSProUI.Providers;
using Ionic.Zip;
using Microsoft.Win32;
using Prinonia;
using System.Windows.Forms;
using CPSProUI.Controls;

namespace CPSProUI.Commands.Subjects
{
  /// <summary>
  /// Defines all custom commands for the Subject related user interface
  /// </summary>
  public class Subject
  {
    /// <summary>
    /// Clears the displayed subject and content before asking the user whether the chosen folder
    /// becomes the default or a temporary workspace.
    /// </summary>
    private static void SetSubjectsWorkspace(string filepath)
    {
      // clear out all data displayed by the UI
      if (SubjectProvider.ActiveSubject != null)
      {
        SubjectProvider.ActiveSubject = null;
      }
      // Content is closed before the dialog so nothing keeps showing data from the previous
      // workspace.
      NavigationManager.CloseOutAllContent();

      // prompt user for default or temporary workspace
      var options = new SetSubjectsWorkspaceOptions();

      var activeConfig = Global.UserProfileManager.CurrentProfile.Config;
      ModalDialogDelegate modalDlg = new ModalDialogDelegate(delegate (object sender, RoutedEventArgs e)
      {
        // handle "set as default workspace"
        if (options.IsSetAsDefault)
        {
          // The previous folder is read before the config changes, so it can still be added to the
          // recent folders list.
          var prevSubjectsDir = CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, SerializerKind.CPSpro2010, activeConfig);

          // A default workspace is persisted in the configuration, unlike the temporary override
          // below, which is not written to it.
          ActiveConfigProvider.Instance.GetNode("folders.subjects").SetPath("CPSpro2010", filepath);

          // Saves the configuration so the new default is kept.
          Global.SaveConfiguration(false);

          // Update the RUF
          Global.AddPathToRUF(prevSubjectsDir);
          Global.AddPathToRUF(filepath);

          NavigationManager.ShowSubjectList(null);
        }

        //handle "set as temporary workspace"
        else if (options.IsSetAsTemporary)
        {
          var prevSubjectsDir = CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, SerializerKind.CPSpro2010, activeConfig);

          // A temporary override leaves the configured default untouched, so
          // RestoreSubjectsWorkspace can return to it.
          CPSCore.CPS.Subject.SetSubjectsDirectoryOverride(filepath);

          // Update the RUF
          Global.AddPathToRUF(prevSubjectsDir);
          Global.AddPathToRUF(filepath);

          NavigationManager.ShowSubjectList(null);
        }

        // Runs for any confirmation, even when neither option was chosen, so the toast appears in
        // that case too.
        CommandBroadcaster.WorkspaceNotReadonly.RefreshCommands();
        NavigationManager.ShowToast(I18n.tr("cpsproi18n_subject_workspace_changed_notification"), Prinonia.Controls.NotificationType.Information);
      },
       delegate { });
      NavigationManager.ShowModalDialog(options, modalDlg);
    }

    #region constructors & destructors
    /// <summary>
    /// Initializes a new instance of the <see cref="Subject"/> class.
    /// </summary>
    public Subject()
    {
    }
    #endregion

    #region public fields
    /// <summary>
    /// Base command
    /// </summary>
    public static Command Root = new Command(
        (dynamic parameter) =>
        {
        },
        (dynamic parameter) =>
        {
          // The root menu is enabled exactly when the subject list command is.
          return ShowList.CanExecute(parameter);
        });
    
    /// <summary>
    /// Re-Display the subject list
    /// </summary>
    public static Command ShowList = new Command(
      (dynamic parameter) =>
      {
        // A string parameter is passed on to the subject list; anything else shows the list with a
        // null argument.
        if (parameter != null && parameter is string)
        {
          NavigationManager.ShowSubjectList(parameter as string);
        }
        else
        {
          NavigationManager.ShowSubjectList(null);
        }
      },
      (dynamic parameter) =>
      {
        return true;
      });

    /// <summary>
    /// Displays the subject profile form
    /// </summary>
    public static Command ShowSubjectProfile = new Command(
      (dynamic parameter) =>
        {
          Log.Debug("Navigation", "Command ShowSubjectProfile");
          // is the backing subject a Subject or will we be creating a new subject?
          SubjectProvider subject = null;
          // Accepts a provider or a raw subject; any other parameter leaves it null, which opens
          // the profile for a new subject.
          if (parameter is SubjectProvider)
          {
            subject = (SubjectProvider)parameter;
          }
          else if (parameter is CPSCore.CPS.Subject)
          {
            subject = SubjectProvider.Create((CPSCore.CPS.Subject)parameter);
          }
          NavigationManager.ShowSubjectProfile(subject, true);
        },
        (dynamic parameter) =>
        {
          return true;
        },
        (dynamic parameter, Exception e) =>
        {
          // We couldn't show the profile, we should re-show the subject list instead
          NavigationManager.ShowSubjectList(null);
          // On failure the subject list is shown again so the user is not left on an empty view.
          return false;
        });
    
    /// <summary>
    /// This command can be used to force create a new subject
    /// </summary>
    public static Command NewSubject = new Command(
        (dynamic parameter) =>
        {
          NavigationManager.ShowSubjectProfile(null, true);
        },
        (dynamic parameter) =>
        {
          return true;
        },
        CommandBroadcaster.WorkspaceNotReadonly);


    /// <summary>
    /// Displays the subject profile form with the currently selected subject
    /// </summary>
    public static Command CurrentSubject = new Command(
      (dynamic parameter) =>
      {
        if (UIContext.CurrentContext.HasSubject)
        {
          NavigationManager.ShowSubjectProfile(SubjectProvider.ActiveSubject, true);
        }
      }
      , CommandBroadcaster.ActiveSubject);

    /// <summary>
    /// Displays the dialog for exporting the current session to disk
    /// </summary>
    public static Command ExportCommand = new Command(
      (dynamic parameter) =>
      {
        // A functionality check session has its own export view; otherwise the regular export
        // dialog opens.
        if (UIContext.CurrentContext.IsFunctionaliltyCheck)
        {
          NavigationManager.ShowExportFunctionalityCheck();
        }
        else
        {
          NavigationManager.ShowExportDialog();
        }
      },
      (dynamic parameter) =>
      {
        // can always export - even if subject not selected
        return true;
      });

    /// <summary>
    /// Displays the dialog for burning a CD of the currently selected subject
    /// </summary>
    public static Command BurnCDCommand = new Command(
      (dynamic parameter) =>
      {
        NavigationManager.ShowBurnCDDialog();
      },
      (dynamic parameter) =>
      {
        return true;
      },
      CommandBroadcaster.ActiveSubjectIsNotFnCheck);


    /// <summary>
    /// Displays the dialog to send an email containing the currently selected subject to a particular address
    /// </summary>
    public static Command EmailCommand = new Command(
      (dynamic parameter) =>
      {
        NavigationManager.ShowEmailDialog();
      },
      (dynamic parameter) =>
      {
        return true;
      }, 
      CommandBroadcaster.ActiveSubjectIsNotFnCheck);

    /// <summary>
    /// Allows the user to select a directory to be used as the subjects workspace
    /// </summary>
    public static Command ChooseSubjectsDirectory = new Command(
        (dynamic parameter) =>
        {
          // Changing the workspace during video recording is refused before any UI state is
          // cleared.
          if (Prinonia.Media.MediaHelper.IsVideoRecording)
          {
            NavigationManager.ShowError(I18n.tr("cpsproi18n_subject_workspaces__error_cannot_import_while_video_recording"), I18n.tr("cpsproi18n_subject_workspaces__error"));
            return;
          }

          var activeConfig = Global.UserProfileManager.CurrentProfile.Config;

          // clear out all data displayed by the UI
          if (SubjectProvider.ActiveSubject != null)
          {
            SubjectProvider.ActiveSubject = null;
          }
          NavigationManager.CloseOutAllContent();

          // A non-empty string parameter sets the workspace directly and skips the folder browser.
          string path = parameter as string;

          // Able to set subject workspace directly if parameter is set
          if (path != null && path != String.Empty)
          {
            string selectedPath = Path.GetFullPath(path);
            string currentPath = Path.GetFullPath(CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, SerializerKind.CPSpro2010, activeConfig));

            // A trailing separator is added to both paths so the case-insensitive compare treats
            // "C:\Data" and "C:\Data\" as equal.
            if (!selectedPath.EndsWith(@"\"))
            {
                selectedPath += @"\";
            }

            if (!currentPath.EndsWith(@"\"))
            {
                currentPath += @"\";
            }

            // Validation to not overwrite existing workspace with another workspace
            if (String.Compare(selectedPath, currentPath, true) == 0)
            {
              // Choosing the current workspace only shows the list again, with no change.
              NavigationManager.ShowSubjectList(null);
              return;
            }

            // Validation to restore default workspace rather than create a new default workspace
            currentPath = Path.GetFullPath((string)ActiveConfigProvider.Instance.GetValue("folders.subjects.CPSpro2010"));
            if (!currentPath.EndsWith(@"\"))
            {
                currentPath += @"\";
            }
            if (String.Compare(selectedPath, currentPath, true) == 0)
            {
              RestoreSubjectsWorkspace.Execute(null);
              return;
            }

            SetSubjectsWorkspace(path);
            return;
          }

          // show folder browser
          var fileDlg = new FolderBrowserDialog();
          var folderName = CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, SerializerKind.CPSpro2010, activeConfig);
          fileDlg.ShowNewFolderButton = true;
          fileDlg.Description = I18n.tr("cpsproi18n_cmdsubject__select_a_directory_f");
          fileDlg.SelectedPath = folderName;

          if (fileDlg.ShowDialog(new Win32Window(System.Windows.Application.Current.MainWindow)) == DialogResult.OK)
          {
            SetSubjectsWorkspace(fileDlg.SelectedPath);
          }
        },
      (dynamic parameter) =>
      {
        return true;
      }, CommandBroadcaster.ActiveSubjectIsNotFnCheck);

    /// <summary>
    /// Restores the original subjects workspace directory
    /// </summary>
    public static Command RestoreSubjectsWorkspace = new Command(
      (dynamic parameter) =>
      {
        // Does nothing unless a temporary override is active, because the configured default is
        // already in use then.
        if (CPSCore.CPS.Subject.IsSubjectsDirectoryOverride)
        {
          // clear out all data displayed by the UI
          if (SubjectProvider.ActiveSubject != null)
          {
            SubjectProvider.ActiveSubject = null;
          }
          NavigationManager.CloseOutAllContent();

          // restore the subjects directory
          CPSCore.CPS.Subject.RestoreSubjectsDirectory();
          // Command state is refreshed after the directory changes so workspace-dependent commands
          // reflect the restored folder.
          CommandBroadcaster.WorkspaceNotReadonly.RefreshCommands();

          // reload the subject list
          NavigationManager.ShowSubjectList(null);
          NavigationManager.RefreshMenuItems();

          NavigationManager.ShowToast(I18n.tr("cpsproi18n_subject_workspace_restored_notification"), Prinonia.Controls.NotificationType.Information);
        }
      },
      (dynamic parameter) =>
      {
        return true;
      }, CommandBroadcaster.ActiveSubjectIsNotFnCheck);
    #endregion
  }
}
