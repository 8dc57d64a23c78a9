using CPSProUI.DialogControls;
using CPSProUI.i18n;
using Prinonia.Polygraph.Analysis;
using System;
using System.Windows;
using System.Windows.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ObjectiveScoringDialog.xaml
    /// </summary>
    public partial class ObjectiveScoringDialog : UserControl, INavigationDialog
    {
        /// <summary>
        /// Defaults to an empty string; the constructor replaces it with the translated title, and
        /// the header label binds to it by element name.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header", typeof(string), typeof(ObjectiveScoringDialog), new FrameworkPropertyMetadata(""));

        #region | Routed Events |
        //Routed event used to let everyone know the Accept button was clicked
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent(
    "CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ObjectiveScoringDialog));
        /// <summary>
        /// Bubbles, so a navigation host above this control can listen for the accept without
        /// holding a reference to the dialog.
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }
        void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(ObjectiveScoringDialog.CompleteAcceptEvent);
            RaiseEvent(args);
        }
        #endregion
        /// <summary>
        /// Set once in the constructor; every button and the loaded handler read from it, so the
        /// dialog is only as valid as the score passed in.
        /// </summary>
        OssScore m_ossScore;

        public ObjectiveScoringDialog(OssScore ossScore)
        {
            // Required to initialize variables
            InitializeComponent();
            m_ossScore = ossScore;

            Header = I18n.tr("cpsproi18n_ossdia__objective_scoring");
        }

        /// <summary>
        /// Fills the labels on load rather than in the constructor, after InitializeComponent has
        /// created the named labels; the values are not refreshed if the score changes later.
        /// </summary>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Total
            lblNumberOfScores.Content = m_ossScore.NumberOfObservations.ToString();
            lblTotalScore.Content = m_ossScore.Total.ToString();
            // Decision is assigned as the label content directly, so whatever object it holds is
            // shown through the label's default rendering.
            lblDecision.Content = m_ossScore.Decision;
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Raise an event to notify everyone the Accept button was pressed
            RaiseCompleteAcceptEvent();
            // The event is raised before navigating away, so handlers still see this dialog in the
            // tree when they run.
            CPSProUI.NavigationManager.Navigate();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Save the Objective Scoring Scores Sheet
            var possibleFileNames = CPSProUI.Providers.SubjectProvider.ActiveSubject.Subject.GetObjectsFileInfo<OssScore>();

            // Create new serializable object with the scores sheet using the default name of the score sheet object
            CPSProUI.Controls.NewSerializableObject saveOSSScoreSheet = new CPSProUI.Controls.NewSerializableObject(m_ossScore);
            // Existing score sheet files for the active subject are offered as choices, while the
            // proposed name comes from the score itself.
            saveOSSScoreSheet.SetItems(possibleFileNames);
            saveOSSScoreSheet.FileName = m_ossScore.GetNewName(Prinonia.Core.IO.SerializerKind.CPSpro2010);

            // Create a new delegate to modally show the control
            ModalDialogDelegate modalDialogDelegate = new ModalDialogDelegate(I18n.tr("cpsproi18n_oss_scoring_save_dialog_title"),
                                                                              new RoutedEventHandler(HandleSave),
                                                                              (cancelSender, cancelArgs) => { return; });
            // Cancelling does nothing; only the accept path reaches HandleSave.
            NavigationManager.ShowModalDialog(saveOSSScoreSheet, modalDialogDelegate);
        }

        /// <summary>
        /// The sender is the modal dialog, not this control; the casts assume it wraps the
        /// NewSerializableObject created in btnSave_Click.
        /// </summary>
        private void HandleSave(object modalDialog, RoutedEventArgs ev)
        {
            // Get the control embedded within the dialog
            Controls.NewSerializableObject control = (modalDialog as CPSProUI.ModalDialog).Control as Controls.NewSerializableObject;
            // Get the serializable object from the control
            Prinonia.Core.IO.ISerializableObject serializableObject = control.SerializableObject;
            // Get the filename for saving
            string fileName = control.FileName;
            // Set the serializable object filename to what was entered into the control
            serializableObject.SetFileNameWithoutExtension(fileName);

            // Check to see if the file already exists
            if (System.IO.File.Exists(serializableObject.GetFullPath(Prinonia.Core.IO.SerializerKind.CPSpro2010)))
            {
                // Give the user a chance to cancel the save; Yes = Confirm, No = Cancel
                if (NavigationManager.ShowConfirmation(I18n.tr("cpsproi18n_oss_scoring_confirm_existing_ss"), I18n.tr("cpsproi18n_overwrite_existing_scoresheet_error_dialog_title")) == MessageBoxResult.No)
                {
                    // Answering No leaves the existing file untouched and skips the save entirely.
                    return;
                }
            }

            // Save the scores sheet
            try
            {
                serializableObject.Save(Prinonia.Core.IO.SerializerKind.CPSpro2010);
            }
            catch (Exception ex)
            {
                // Show the exception
                Log.LogError(String.Empty, ex);
                // A failed save is logged and reported, and the dialog stays open so the examiner
                // can retry or pick another name.
                NavigationManager.ShowError(I18n.tr("cpsproi18n_ossdia__error_saving_scores"), "");
            }
        }

        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Print the Objective Scoring Scores Sheet
            NavigationManager.ShowPrintDialog(new PrintControls.PrintOSSPlugin(m_ossScore));
        }

        public void Destroy()
        {
        }
    }
}
