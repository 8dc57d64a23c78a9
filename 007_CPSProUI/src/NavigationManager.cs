/*
 * Keeps the main window showing one content page at a time, with a stack of dialogs above it, and
 * sends most page and dialog changes through one shared queue. Each Show method builds a page or
 * dialog, inserts it at the head of m_NavigationQueue and calls Navigate. Navigate either pushes a
 * navigation dialog onto the dialog layer or swaps the page in the content layer; called with
 * nothing queued, it closes the top dialog or clears the page. All state is static and depends on
 * the layers taken from MainForm, so MainForm and Initialize must be set before anything else. The
 * class also wraps modal windows, message boxes, toasts, file dialogs and a chain of dialogs for a
 * remote report service, each awaited through a task that the dialog completes.
 */
using Prinonia.Controls;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Analysis;
using Prinonia.Polygraph.Elite.UserInterface;
using CPSProUI.Services;
using Prinonia.Polygraph.Inputs;
using CPSProUI.ChartController.Wpf;
using CPSProUI.Commands;
using CPSProUI.Controls;
using WpfChart;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using CPSProUI.DialogControls;
using System.Threading.Tasks;
using Prinonia.Polygraph.UserInterface;
using CPSProUI.Providers;
using CPSProUI.PolygraphReports;
using CPSProUI.PolygraphReports.Models;
using CPSProUI.i18n;

namespace CPSProUI
{
    /// <summary>
    /// This class is used to manage navigating through the application's main section.
    /// </summary>
    /// <remarks>
    /// This class creates a queue-like system to manage User Controls of the
    /// application. All User Controls (pages) should be created and managed
    /// through this class.
    /// </remarks>
    public class NavigationManager
    {
        /// <summary>
        /// Class-wide NLog logger, used next to the separate Log helper, so several events here are
        /// written to both.
        /// </summary>
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        #region Initialization

        /// <summary>
        /// Set only through the MainForm property, which also takes the dialog layer, content layer
        /// and toast container from it. Null means navigation is not ready and Navigate ignores
        /// calls.
        /// </summary>
        private static Main m_MainForm;
        /// <summary>
        /// Grid whose children form the dialog stack. The last child is the top, visible dialog,
        /// and every property that reads the current dialog looks at index Count - 1.
        /// </summary>
        private static Grid m_DialogLayer;
        /// <summary>
        /// Grid that holds the content page. Navigate adds one page at a time and ClearContent
        /// empties it.
        /// </summary>
        private static Grid m_ContentLayer;
        /// <summary>
        /// Page that Navigate last placed in the content layer. ClearContent resets it to null, so
        /// it is null between a clear and the next page.
        /// </summary>
        private static object m_CurrentContentPage;
        /// <summary>
        /// These three services come only from Initialize. Any method that touches them before
        /// Initialize runs fails; inside a try block that failure is only logged.
        /// </summary>
        private static UserProfileManager m_UserProfileManager;
        private static IFileSystem m_FileSystem;
        private static IPolygraphDeviceService m_polygraphDeviceService;
        /// <summary>
        /// Pending pages and dialogs. Index 0 is the next item Navigate handles, and Show methods
        /// insert at index 0, so the most recent request is served first. Navigate removes an item
        /// only when it actually displays it.
        /// </summary>
        private static List<object> m_NavigationQueue = new List<object>();

        /// <summary>
        /// Stores the services used by later Show calls. It does no navigation itself and can be
        /// called again to replace them.
        /// </summary>
        public static void Initialize(UserProfileManager profileManager, IFileSystem fileSystem, IPolygraphDeviceService polygraphDeviceService)
        {
            m_UserProfileManager = profileManager;
            m_FileSystem = fileSystem;
            m_polygraphDeviceService = polygraphDeviceService;
        }

        #endregion

        #region Public Getters

        /// <summary>
        /// The active content page
        /// </summary>
        /// <remarks>null if no content page is currently active</remarks>
        public static object CurrentContentPage
        {
            get
            {
                return m_CurrentContentPage;
            }
        }

        /// <summary>
        /// The active dialog
        /// </summary>
        /// <remarks>null if no dialog is currently active</remarks>
        public static object CurrentDialog
        {
            get
            {
                // Returns the last child of the dialog layer, which Navigate added most recently.
                // Returns null when the layer is unset or empty.
                if (m_DialogLayer != null && m_DialogLayer.Children != null && m_DialogLayer.Children.Count > 0)
                {
                    int topLayer = m_DialogLayer.Children.Count - 1;
                    return m_DialogLayer.Children[topLayer];
                }
                return null;
            }
        }

        /// <summary>
        /// The active dialog type
        /// </summary>
        public static Type CurrentDialogType
        {
            get
            {
                // Most Show methods use this as a duplicate guard by comparing it with the type
                // they are about to open. Only the top dialog is checked, so an identical dialog
                // further down the stack is not detected.
                if (m_DialogLayer != null && m_DialogLayer.Children != null && m_DialogLayer.Children.Count > 0)
                {
                    int topLayer = m_DialogLayer.Children.Count - 1;
                    return m_DialogLayer.Children[topLayer].GetType();
                }
                return null;
            }
        }

        /// <summary>
        /// True if the current content page is the question editor; false otherwise
        /// </summary>
        public static bool CurrentContentIsQuestionEditor
        {
            get
            {
                // The is test here and in the next three properties also matches subclasses of the
                // tested page type.
                if (m_CurrentContentPage is QuestionEditor.QuestionEditorView)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True if the current content page is the subject list; false otherwise
        /// </summary>
        public static bool CurrentContentIsSubjectList
        {
            get
            {
                if (m_CurrentContentPage is PageControls.SubjectListControl)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True if the current content page is the subject profile; false otherwise
        /// </summary>
        public static bool CurrentContentIsSubjectProfile
        {
            get
            {
                if (m_CurrentContentPage is PageControls.SubjectChartControl)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True if the current content page is the run chart; false otherwise
        /// </summary>
        public static bool CurrentContentIsRunChart
        {
            get
            {
                if (m_CurrentContentPage is PageControls.RunChart)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True if the current content page is the signals chart page; false otherwise
        /// </summary>
        public static bool CurrentContentIsSignalsChart
        {
            get
            {
                if (m_CurrentContentPage is PageControls.SignalsChart)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True if the current content page is response magnitudes; false otherwise
        /// </summary>
        public static bool CurrentContentIsResponseMags
        {
            get
            {
                // Unlike the neighbouring checks, this compares the exact runtime type, so a
                // subclass of ResponseMagnitudes reports false. The null check is needed because
                // GetType is called directly on the field.
                if (m_CurrentContentPage != null && m_CurrentContentPage.GetType() == typeof(PageControls.ResponseMagnitudes))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True if there's an dialog layer shown; false otheriwse
        /// </summary>
        public static bool IsInDialog
        {
            get
            {
                // True exactly when the dialog layer exists and has at least one child.
                // IsNotInDialog below is its exact complement, including the null cases.
                if (m_DialogLayer != null && m_DialogLayer.Children != null && m_DialogLayer.Children.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True if there's no dialog layer showing; false otheriwse
        /// </summary>
        public static bool IsNotInDialog
        {
            get
            {
                if (m_DialogLayer == null || m_DialogLayer.Children == null || m_DialogLayer.Children.Count == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True if the current dialog is the rich text editor; false otherwise
        /// </summary>
        public static bool CurrentDialogIsRichTextEditor
        {
            get
            {
                if (m_DialogLayer != null && m_DialogLayer.Children != null && m_DialogLayer.Children.Count > 0)
                {
                    int topLayer = m_DialogLayer.Children.Count - 1;
                    // Exact type equality, so a subclass of the rich text dialog on top does not
                    // count. The two checks below work the same way.
                    if (m_DialogLayer.Children[topLayer].GetType() == typeof(RichTextEditDialog))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True if the current dialog is the text editor; false otherwise
        /// </summary>
        public static bool CurrentDialogIsTextEditor
        {
            get
            {
                if (m_DialogLayer != null && m_DialogLayer.Children != null && m_DialogLayer.Children.Count > 0)
                {
                    int topLayer = m_DialogLayer.Children.Count - 1;
                    if (m_DialogLayer.Children[topLayer].GetType() == typeof(TextEditDialog))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True if the curent dialog is the bio editor; false otherwise
        /// </summary>
        public static bool CurrentDialogIsBioEditor
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// True if a dialog layer is showing and the dialog layer is a notification dialog; false otherwise
        /// </summary>
        public static bool CurrentDialogIsNotificationDialog
        {
            get
            {
                if (m_DialogLayer != null && m_DialogLayer.Children != null && m_DialogLayer.Children.Count > 0)
                {
                    int topLayer = m_DialogLayer.Children.Count - 1;
                    // True only when the notification dialog is the topmost child; one lower in
                    // the stack gives false.
                    if (m_DialogLayer.Children[topLayer].GetType() == typeof(NotificationDialog))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True if we are in the middle of navigating to a notification or confirmation dialog
        /// </summary>
        public static bool NavigatingToDialog
        {
            get
            {
                // Looks only at the head of the queue, which is the item the next Navigate call
                // will handle. A notification or confirmation dialog queued behind another item is
                // not seen.
                if (m_NavigationQueue != null && m_NavigationQueue.Count > 0)
                {
                    Type type = m_NavigationQueue[0].GetType();
                    if (type == typeof(NotificationDialog) || type == typeof(ConfirmationDialog))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion

        #region Navigation/Content Getters

        /// <summary>
        /// The main form of CPSPro
        /// </summary>
        /// <remarks>This must be loaded into the application first.
        /// This is done in Main.xaml.cs</remarks>
        public static Main MainForm
        {
            get
            {
                return m_MainForm;
            }
            set
            {
                // Clearing the form also clears both layers and the toast container. After that
                // Navigate returns at once and ShowToast does nothing.
                if (value == null)
                {
                    m_MainForm = null;
                    m_DialogLayer = null;
                    m_ContentLayer = null;
                    ToastNotifications = null;
                }
                else
                {
                    // The three named elements of Main are cached together. Navigate, the dialog
                    // properties and ShowToast all depend on them being set.
                    m_MainForm = value;
                    m_DialogLayer = m_MainForm.theDialogContainerGrid;
                    m_ContentLayer = m_MainForm.theContentSectionGrid;
                    ToastNotifications = m_MainForm.theToastContent;
                }
            }
        }

        /// <summary>
        /// The grid to load content into
        /// </summary>
        private static Grid DialogLayer
        {
            get
            {
                return m_DialogLayer;
            }
            set
            {
                m_DialogLayer = value;
            }
        }

        /// <summary>
        /// The grid to load a content into
        /// </summary>
        private static Grid ContentLayer
        {
            get
            {
                return m_ContentLayer;
            }
            set
            {
                m_ContentLayer = value;
            }
        }

        /// <summary>
        /// The container of "Toast" notifications
        /// </summary>
        private static NotificationList ToastNotifications { get; set; }

        /// <summary>
        /// Type of page to restore to if current content is removed
        /// </summary>
        private static Type RestorePage { get; set; } = null;
        #endregion

        #region Dialog Navigation

        /// <summary>
        /// Show an error modal dialog message
        /// </summary>
        /// <param name="message">The message to show</param>
        /// <param name="title">The title of the error message</param>
        public static void ShowError(string message, string title)
        {
            // The flag decides, in the finally block, whether a plain message box is shown
            // instead. It is set when there is no main window to own the modal dialog, or when
            // anything in the try block throws.
            bool fallbackToIndividualDialog = false;
            try
            {
                // Off the UI thread the call posts itself to the dispatcher and returns at once,
                // so the caller does not wait for the user. The finally block still runs then, but
                // the flag is still false.
                if (Application.Current.Dispatcher.CheckAccess() == false)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action<string, string>((msg, ttl) => NavigationManager.ShowError(msg, ttl)), new object[] { message, title });
                    return;
                }

                if (Application.Current.MainWindow == null)
                {
                    fallbackToIndividualDialog = true;
                }
                else
                {
                    // The message goes into a modal dialog with the given title and an accept
                    // handler that does nothing. Because the handler object is not null,
                    // ShowModalDialog blocks until the dialog closes.
                    var modalDialogErrorMessage = new ModalDialogErrorMessage();
                    modalDialogErrorMessage.Message = message;
                    var modalDialogDelegate = new ModalDialogDelegate(title, (o, ea) => { /* noop */ }, null);
                    ShowModalDialog(modalDialogErrorMessage, modalDialogDelegate);
                }
            }
            catch
            {
                fallbackToIndividualDialog = true;
            }
            finally
            {
                if (fallbackToIndividualDialog)
                {
                    // MessageBoxImage.Hand shows the stop icon, with a single OK button.
                    System.Windows.MessageBox.Show(message, title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Show an informational modal dialog message
        /// </summary>
        /// <param name="message">The message to show</param>
        /// <param name="title">The title of the informational message</param>
        public static void ShowInformation(string message, string title)
        {
            // Reuses the error message content with a handler that does nothing, so this call also
            // blocks until the dialog is closed. Unlike ShowError, it does not switch threads and
            // has no message box fallback.
            logger.Debug($"Showing an informational message as a modal dialog (title: {title})");
            ShowModalDialog(new ModalDialogErrorMessage { Message = message }, new ModalDialogDelegate(title, (o, ea) => { /* noop */ }, null));
        }

        /// <summary>
        /// Show a Chart Requires Newer Software modal dialog
        /// </summary>
        /// <param name="chart">The chart</param>
        /// <param name="messageTemplate">The message template (must contain {CHARTID} and {SOFTWAREVERSION})</param>
        public static void ShowChartRequiresNewerVersionError(CPSCore.CPS.Chart chart, string messageTemplate)
        {
            // Get the version of Fusion that last wrote in to the chart file
            string requiredFusionVersion = chart.Metadata.Where(m => m.StartsWith("created-with=")).FirstOrDefault();
            // The metadata entry has the form created-with=X, and only the first match counts.
            // With no match the value stays null, and String.Replace with a null replacement
            // removes the {SOFTWAREVERSION} placeholder from the message.
            if (requiredFusionVersion != null)
            {
                // Strips the prefix, so created-with=X becomes X.
                requiredFusionVersion = requiredFusionVersion.Substring("created-with=".Length);
            }
            // The chart's Label fills {CHARTID}; ChartId is used when Label is null.
            string message = messageTemplate.Replace("{CHARTID}", chart.Label ?? chart.ChartId).Replace("{SOFTWAREVERSION}", requiredFusionVersion);

            // The same text is written to the NLog logger and to the Log helper before the error
            // is shown.
            logger.Warn("Attempt to load/modify chart that requires a newer version of Fusion software. " + message);
            Log.LogMessage("Attempt to load/modify chart that requires a newer version of Fusion software. " + message);
            ShowError(message, CPSProUI.i18n.I18n.tr("cpsproi18n_info_chart_requires_newer_software_title"));
        }

        /// <summary>
        /// Show a Subject Requires Newer Software modal dialog
        /// </summary>
        /// <param name="subject">The subject</param>
        /// <param name="messageTemplate">The message template (must contain {SUBJECTID} and {SOFTWAREVERSION})</param>
        public static void ShowSubjectRequiresNewerVersionError(CPSCore.CPS.Subject subject, string messageTemplate)
        {
            // Get the version of Fusion that last wrote in to the subject file
            string requiredFusionVersion = subject.Metadata.Where(m => m.StartsWith("last-modified-with=")).FirstOrDefault();
            // Same extraction as for charts, keyed on last-modified-with=. The subject Id always
            // fills {SUBJECTID}.
            if (requiredFusionVersion != null)
            {
                requiredFusionVersion = requiredFusionVersion.Substring("last-modified-with=".Length);
            }
            string message = messageTemplate.Replace("{SUBJECTID}", subject.Id).Replace("{SOFTWAREVERSION}", requiredFusionVersion);

            Log.LogMessage("Attempt to load/modify subject that requires a newer version of Fusion software. " + message);
            logger.Warn("Attempt to load/modify subject that requires a newer version of Fusion software. " + message);
            ShowError(message, CPSProUI.i18n.I18n.tr("cpsproi18n_info_subject_requires_newer_software_title"));
        }

        /// <summary>
        /// Show an error message
        /// </summary>
        /// <param name="message">The message to show</param>
        /// <param name="title">The title of the error message</param>
        /// <param name="image">Image to display on messagebox</param>
        public static void ShowError(string message, string title, MessageBoxImage image)
        {
            // Shows the message box directly with the given icon and one OK button. No thread
            // switch or modal dialog is involved, so the call must come from a thread that can
            // show UI.
            System.Windows.MessageBox.Show(message, title, System.Windows.MessageBoxButton.OK, image);
        }

        /// <summary>
        /// Show a confirmation dialog
        /// </summary>
        /// <param name="message">The message to show</param>
        /// <param name="title">The title of the confirmation message</param>
        /// <returns>The result of the user's input</returns>
        public static MessageBoxResult ShowConfirmation(string message, string title)
        {
            // Blocks until Yes or No is chosen; Yes is the default button.
            return System.Windows.MessageBox.Show(message, title, System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.Yes, System.Windows.MessageBoxOptions.None);
        }

        /// <summary>
        /// Show a confirmation dialog with checkbox to not show again
        /// </summary>
        /// <param name="configNodePath">Fusion configuration node path</param>
        /// <returns>The result of the user's input</returns>
        public static ModalDialogConfirmationMessage.Result ShowConfirmation(string configNodePath)
        {
            // Reads the node in the current profile that holds this question's dont-show-again and
            // default flags. A missing node is a caller error and throws ArgumentException before
            // anything is shown.
            var node = m_UserProfileManager.CurrentProfile.Config.GetNode(configNodePath);
            if (node == null)
                throw new ArgumentException(string.Format("{0} is not a node", configNodePath));

            ModalDialogConfirmationMessage.Result result = ModalDialogConfirmationMessage.Result.Yes;

            try
            {
                // When the user asked not to be asked again, the stored default is returned
                // without showing anything: default true gives Yes, false gives No.
                if (node.GetBoolean("dont-show-again"))
                {
                    result = node.GetBoolean("default") ? ModalDialogConfirmationMessage.Result.Yes : ModalDialogConfirmationMessage.Result.No;
                    return result;
                }

                result = ModalDialogConfirmationMessage.Show(configNodePath);
            }
            catch
            {
                // Ignored :-/
            }

            // Any exception while reading the flags or showing the dialog leaves result at its
            // starting value of Yes, so a failure counts as agreement.
            return result;
        }

        /// <summary>
        /// Shows the load question dialog
        /// </summary>
        public static LoadQuestionDialog ShowLoadQuestionDialog()
        {
            // Shared pattern of the dialog Show methods below. If a dialog of this type is already
            // on top, the method returns null. Otherwise it queues the new dialog at the head and
            // calls Navigate, which places it on the dialog layer if it implements
            // INavigationDialog.
            Log.Debug("Navigation", "Showing Load Question Dialog");
            if (CurrentDialogType == typeof(LoadQuestionDialog))
            {
                return null;
            }
            LoadQuestionDialog loadQuestionDialog = new LoadQuestionDialog();
            m_NavigationQueue.Insert(0, loadQuestionDialog);
            Navigate();
            return loadQuestionDialog;
        }

        /// <summary>
        /// Shows the save new question list to a subject dialog
        /// </summary>
        public static SaveToSubjectDialog ShowSaveToSubjectDialog(CPSProUI.QuestionEditor.Model.QuestionListProvider questions)
        {
            // The question list provider goes to the dialog. A second request while that dialog is
            // on top returns null and builds nothing.
            Log.Debug("Navigation", "Showing ShowSaveToSubjectDialog");
            if (CurrentDialogType == typeof(SaveToSubjectDialog))
            {
                return null;
            }
            SaveToSubjectDialog dlg = new SaveToSubjectDialog(questions);
            m_NavigationQueue.Insert(0, dlg);
            Navigate();
            return dlg;
        }

        /// <summary>
        /// Shows the preferences dialog
        /// </summary>
        public static PreferencesDialog ShowPreferencesDialog()
        {
            Log.Debug("Navigation", "Showing Preferences Dialog");

            // Returns null both when a preferences dialog is already on top and when construction
            // fails, since errors are only logged.
            if (CurrentDialogType == typeof(PreferencesDialog)) { return null; }
            PreferencesDialog preferencesDialog = null;
            try
            {
                // The API client created here lives as long as the dialog: it is disposed when the
                // dialog's Unloaded event fires, for example when the dialog leaves the visual
                // tree.
                var apiClient = new PolygraphReports.ApiClient();
                var localSettingsProvider = LocalApplicationSettingsProvider.Instance;
                preferencesDialog = new PreferencesDialog(m_UserProfileManager, m_polygraphDeviceService, localSettingsProvider, apiClient);
                preferencesDialog.Unloaded += (sender, eventArgs) => apiClient.Dispose();
                m_NavigationQueue.Insert(0, preferencesDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return preferencesDialog;
        }

        /// <summary>
        /// Shows the print dialog
        /// </summary>
        public static void ShowPrintDialog(PrintControls.PrintDialogPlugin plugin)
        {
            // Any PrintDialog on top blocks this call, whatever plugin it was opened with, because
            // only the dialog type is compared. The same holds for every print method below.
            Log.Debug("Navigation", "Showing " + plugin.GetType().ToString());
            if (CurrentDialogType == typeof(PrintDialog)) { return; }
            PrintDialog printChartDialog = null;
            try
            {
                printChartDialog = new PrintDialog(plugin, m_UserProfileManager);
                m_NavigationQueue.Insert(0, printChartDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
        }

        /// <summary>
        /// Shows the print chart dialog
        /// </summary>
        public static PrintDialog ShowPrintChartDialog(ChartController.Wpf.ChartControl[] charts)
        {
            Log.Debug("Navigation", "Showing Print Chart Dialog");
            if (CurrentDialogType == typeof(PrintDialog)) { return null; }
            PrintDialog printChartDialog = null;
            try
            {
                // charts[0] is passed as the plugin's current chart, so the array needs at least
                // one element. An empty or null array throws inside the try block, the error is
                // logged, and null is returned.
                printChartDialog = new PrintDialog(new PrintControls.PrintChartPlugin(charts, charts[0], m_UserProfileManager), m_UserProfileManager);
                m_NavigationQueue.Insert(0, printChartDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return printChartDialog;
        }

        /// <summary>
        /// Shows the report wizard dialog
        /// </summary>
        public static ReportWizardDialog ShowReportWizardDialog()
        {
            Log.Debug("Navigation", "Showing Report Wizard Dialog");
            if (CurrentDialogType == typeof(ReportWizardDialog)) { return null; }
            ReportWizardDialog reportWizardDialog = null;
            try
            {
                // The wizard gets the profile manager. Construction errors are logged and give a
                // null return.
                reportWizardDialog = new ReportWizardDialog(m_UserProfileManager);
                m_NavigationQueue.Insert(0, reportWizardDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return reportWizardDialog;
        }

        /// <summary>
        /// Show the PolygraphReports wizard
        /// </summary>
        public static async void ShowPolygraphReportsWizard()
        {
            // Runs the whole remote report flow as one async sequence: reuse or get credentials,
            // ask for consent when needed, log in, create a report, refresh the credit count,
            // upload, then show the status. Each dialog step returns a task that ends when the
            // dialog sets its result, and a null result ends the flow. The method is async void,
            // so callers cannot await it.
            Log.Debug("Navigation", "Showing Report Wizard Dialog");

            // One API client serves every step of the flow and is handed to each dialog in turn.
            var apiClient = new ApiClient();
            try
            {
                // Tokens that expire within the next 12 hours count as already expired. A token
                // due in 6 hours fails the check below and forces a new login; one due in 2 days
                // is reused.
                var earliestExpirationTime = DateTime.Now.AddHours(12);
                // Authentication credentials stored in the local application settings;
                // So we do not have to prompt a customer if they are already authenticated
                var localSettingsProvider = LocalApplicationSettingsProvider.Instance;
                AuthDetails authDetails = null;

                // A missing account, a missing token or a near expiry skips server checking and
                // goes straight to consent and login.
                if (string.IsNullOrEmpty(localSettingsProvider.PolygraphReportsAccount) ||
                    string.IsNullOrEmpty(localSettingsProvider.PolygraphReportsAuthToken) ||
                    localSettingsProvider.PolygraphReportsAuthTokenExpiration < earliestExpirationTime)
                {
                    logger.Info("PolygraphReports credentials expired (or missing), logging in");
                }
                else
                {
                    authDetails = new AuthDetails()
                    {
                        AccountName = localSettingsProvider.PolygraphReportsAccount,
                        AccessToken = localSettingsProvider.PolygraphReportsAuthToken,
                        TokenExpiration = localSettingsProvider.PolygraphReportsAuthTokenExpiration
                    };

                    // Verify that the credentials are still valid
                    try
                    {
                        // The saved token is tested against the server by fetching the profile. A
                        // null profile, or one whose e-mail differs from the saved account name,
                        // is rejected the same way as an invalid token.
                        var userProfile = await apiClient.GetProfileAsync(authDetails);

                        // This user profile has a different account than what is stored in the settings
                        if (userProfile == null || userProfile.User?.Email != localSettingsProvider.PolygraphReportsAccount)
                        {

                            ShowToast(I18n.tr("cpsproi18n_polygraphreports_auth_error"), NotificationType.Warning, true);
                            authDetails = null;
                        }
                        else
                        {
                            // The server's credit count is copied onto the reused credentials.
                            authDetails.CreditsAvailable = userProfile.Credits;
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // Unauthorized responses and other failures both drop the saved
                        // credentials. The only difference is the toast: an authentication warning
                        // here, a network error below.
                        ShowToast(I18n.tr("cpsproi18n_polygraphreports_auth_error"), NotificationType.Warning, true);
                        authDetails = null;
                    }
                    catch (Exception)
                    {
                        ShowToast(I18n.tr("cpsproi18n_polygraphreports_network_error"), NotificationType.Error, true);
                        authDetails = null;
                    }
                }

                // Reached when credentials were missing, close to expiry or failed the server
                // check.
                if (authDetails == null)
                {
                    // PolygraphReports is disabled feature by default and requires the customer to
                    // explicitly agree to the service being used and info being sent to a 3rd party.
                    if (await ShowPolygraphReportsConsent())
                    {
                        logger.Info($"The customer has agreed to the terms of use for polygraphreports.com");
                        // The login dialog's task may end with null, and then the report steps
                        // below are skipped.
                        authDetails = await ShowPolygraphReportsLogin(apiClient);
                    }
                    else
                    {
                        logger.Info($"The customer did not agree, or consent to the use of polygraphreports.com");
                        // Declining consent ends the flow with nothing more shown.
                        return;
                    }
                }

                if (authDetails != null)
                {
                    // A null report from the new-report dialog ends the flow here.
                    var newReport = await ShowPolygraphReportsNewReportDialog(apiClient, authDetails);
                    if (newReport != null)
                    {

                        try
                        {
                            // Credits are fetched again before upload. A failure here only shows a
                            // warning, and the upload still goes ahead with the older count.
                            var userProfile = await apiClient.GetProfileAsync(authDetails);

                            if (userProfile != null)
                            {
                                authDetails.CreditsAvailable = userProfile.Credits;
                            }
                        }
                        catch (Exception)
                        {
                            ShowToast(I18n.tr("cpsproi18n_polygraphreports_cannot_update_remaining_credits"), NotificationType.Warning, true);
                        }

                        // The upload and status dialogs each receive the report returned by the
                        // step before. A null from the upload skips the status dialog.
                        newReport = await ShowPolygraphReportsUploadDialog(apiClient, authDetails, newReport);
                        if (newReport != null)
                        {
                            newReport = await ShowPolygraphReportsStatusDialog(apiClient, authDetails, newReport);
                        }
                    }
                }
            }
            catch (TaskCanceledException)
            {
                /* noop if cancelled at any point */
            }
        }

        /// <summary>
        /// Shows the PolygraphReports Consent dialog
        /// </summary>
        public static Task<bool> ShowPolygraphReportsConsent()
        {
            // The dialog is given the completion source, and the returned task stays pending until
            // a result is set on it. The report flow awaits this task.
            TaskCompletionSource<bool> taskSource = new TaskCompletionSource<bool>();
            
            try
            {
                var consentDialog = new PolygraphReportsConsentDialog(taskSource);
                m_NavigationQueue.Insert(0, consentDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return taskSource.Task;
        }

        /// <summary>
        /// Shows the PolygraphReports Login dialog
        /// </summary>
        public static Task<AuthDetails> ShowPolygraphReportsLogin(ApiClient apiClient)
        {
            TaskCompletionSource<AuthDetails> taskSource = new TaskCompletionSource<AuthDetails>();

            try
            {
                // Like the consent step, the returned task carries whatever the login dialog sets
                // on taskSource, either credentials or null.
                var loginDialog = new PolygraphReportsLoginDialog(LocalApplicationSettingsProvider.Instance, apiClient, taskSource);
                m_NavigationQueue.Insert(0, loginDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return taskSource.Task;
        }

        /// <summary>
        /// Shows the PolygraphReports NewReport dialog
        /// </summary>
        public static Task<Report> ShowPolygraphReportsNewReportDialog(ApiClient apiClient, AuthDetails authDetails)
        {
            TaskCompletionSource<Report> taskSource = new TaskCompletionSource<Report>();

            try
            {
                // The new-report dialog is built for the subject that is active at the moment of
                // the call.
                var newReportDialog = new PolygraphReportsNewReportDialog(SubjectProvider.ActiveSubject,
                    LocalApplicationSettingsProvider.Instance, 
                    apiClient, authDetails, taskSource);
                m_NavigationQueue.Insert(0, newReportDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return taskSource.Task;
        }

        /// <summary>
        /// Shows the PolygraphReports Upload dialog
        /// </summary>
        private static Task<Report> ShowPolygraphReportsUploadDialog(ApiClient apiClient, AuthDetails authDetails, Report report)
        {
            TaskCompletionSource<Report> taskSource = new TaskCompletionSource<Report>();

            try
            {
                // The report from the step before is set on the dialog after construction and
                // before the dialog is queued.
                var uploadDialog = new PolygraphReportsUploadDialog(m_UserProfileManager, m_FileSystem, Global.Serialization, SubjectProvider.ActiveSubject, apiClient, authDetails, taskSource);
                uploadDialog.ReportDetails = report;
                m_NavigationQueue.Insert(0, uploadDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return taskSource.Task;
        }

        /// <summary>
        /// Shows the PolygraphReports Status dialog
        /// </summary>
        private static Task<Report> ShowPolygraphReportsStatusDialog(ApiClient apiClient, AuthDetails authDetails, Report report)
        {
            TaskCompletionSource<Report> taskSource = new TaskCompletionSource<Report>();

            try
            {
                // Built the same way as the upload dialog, with the uploaded report set before
                // queueing.
                var statusDialog = new PolygraphReportsReportStatusDialog(m_UserProfileManager, m_FileSystem, Global.Serialization, SubjectProvider.ActiveSubject, apiClient, authDetails, taskSource);
                statusDialog.ReportDetails = report;
                m_NavigationQueue.Insert(0, statusDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }

            return taskSource.Task;
        }

        /// <summary>
        /// Shows the print questions dialog
        /// </summary>
        public static void ShowPrintQuestionsDialog()
        {
            // Queues a print dialog for the active question list. Like the other print methods, it
            // is blocked by any print dialog already on top.
            Log.Debug("Navigation", "Showing Print Questions Dialog");
            if (CurrentDialogType == typeof(PrintDialog)) { return; }
            PrintDialog printQuestionsDialog = null;
            try
            {
                printQuestionsDialog = new PrintDialog(new PrintControls.PrintQuestionListPlugin(), m_UserProfileManager);
                m_NavigationQueue.Insert(0, printQuestionsDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
        }

        /// <summary>
        /// Shows the master print dialog
        /// </summary>
        public static void ShowMasterPrintDialog()
        {
            // The master print dialog has its own type, so an open PrintDialog does not block it.
            Log.Debug("Navigation", "Showing Master Print Dialog");
            if (CurrentDialogType == typeof(MasterPrintDialog)) { return; }
            MasterPrintDialog masterPrintDialog = null;
            try
            {
                masterPrintDialog = new MasterPrintDialog(m_UserProfileManager);
                m_NavigationQueue.Insert(0, masterPrintDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
        }

        /// <summary>
        /// Shows the ShowPrintResponseMagsDialog
        /// </summary>
        public static void ShowPrintResponseMagsDialog(ResponseMagnitudeScore score)
        {
            Log.Debug("Navigation", "Showing Print Resp Mags");
            if (CurrentDialogType == typeof(PrintDialog)) { return; }
            PrintDialog printQuestionsDialog = null;
            try
            {
                // The response magnitude score goes to the print plugin.
                printQuestionsDialog = new PrintDialog(new PrintControls.PrintResponseMagsPlugin(score), m_UserProfileManager);
                m_NavigationQueue.Insert(0, printQuestionsDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
        }

        /// <summary>
        /// Shows the ShowPrintNumericalScoresheetDialog
        /// </summary>
        public static void ShowPrintNumericalScoresheetDialog()
        {
            Log.Debug("Navigation", "Showing Print Numerical Score Sheet");
            if (CurrentDialogType == typeof(PrintDialog)) { return; }
            PrintDialog printQuestionsDialog = null;
            try
            {
                // Without a numerical scoresheet in the current context, nothing is queued or
                // shown.
                if (UIContext.CurrentContext.NumericalScoresheet != null)
                {
                    printQuestionsDialog = new PrintDialog(new PrintControls.PrintNumericalScoresheetPlugin(UIContext.CurrentContext.NumericalScoresheet), m_UserProfileManager);
                    m_NavigationQueue.Insert(0, printQuestionsDialog);
                    Navigate();
                }
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
        }

        /// <summary>
        /// Shows the ChannelOptionsDialog
        /// </summary>
        public static ChannelOptionsDialog ShowChannelOptionsDialog()
        {
            Log.Debug("Navigation", "Showing ChannelOptionsDialog");
            // Returns null when channel options is already the top dialog or when construction
            // fails.
            if (CurrentDialogType == typeof(ChannelOptionsDialog)) { return null; }

            ChannelOptionsDialog channelOptionsDlg = null;
            try
            {
                channelOptionsDlg = new ChannelOptionsDialog();
                m_NavigationQueue.Insert(0, channelOptionsDlg);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return channelOptionsDlg;

        }

        /// <summary>
        /// Shows the confirmation dialog
        /// </summary>
        public static ConfirmationDialog ShowConfirmationDialog(string message)
        {
            // Returns the dialog so the caller can attach its own handlers. Nothing here removes
            // it, so closing depends on a later Navigate call.
            Log.Debug("Navigation", "Showing Confirmation Dialog");
            if (CurrentDialogType == typeof(ConfirmationDialog)) { return null; }
            ConfirmationDialog confirmationDialog = new ConfirmationDialog();
            confirmationDialog.Message = message;
            m_NavigationQueue.Insert(0, confirmationDialog);
            Navigate();
            return confirmationDialog;
        }

        /// <summary>
        /// Shows the confirmation dialog and returns an awaitable task
        /// </summary>
        public static Task<bool> ShowConfirmationDialogAsync(string message)
        {
            // Unlike ShowConfirmationDialog there is no duplicate check, so a second confirmation
            // can stack on top of an open one.
            Log.Debug("Navigation", "Showing Confirmation Dialog (Async)");
            var dialogResult = new TaskCompletionSource<bool>();
            var theDialog = new ConfirmationDialog(dialogResult);
            theDialog.Message = message;
            m_NavigationQueue.Insert(0, theDialog);
            Navigate();
            // When the result is set, Navigate is invoked on the dialog's dispatcher. With nothing
            // queued, that removes the top dialog, which is this one unless another was opened
            // above it. The continuation may run on another thread, hence the Invoke.
            dialogResult.Task.ContinueWith(r => theDialog.Dispatcher.Invoke(Navigate));

            return dialogResult.Task;
        }

        /// <summary>
        /// Shows confirmation dialog with optional text box
        /// </summary>
        /// <param name="message">Message to show to user</param>
        /// <returns>instance of confirmation dialog</returns>
        public static TextConfirmationDialog ShowTextConfirmationDialog(string message)
        {
            Log.Debug("Navigation", "Showing Confirmation Dialog");
            // Same pattern as ShowConfirmationDialog, with a dialog that also offers a text box.
            if (CurrentDialogType == typeof(TextConfirmationDialog)) { return null; }
            TextConfirmationDialog confirmationDialog = new TextConfirmationDialog();
            confirmationDialog.Message = message;
            m_NavigationQueue.Insert(0, confirmationDialog);
            Navigate();
            return confirmationDialog;
        }

        /// <summary>
        /// Shows the printing progress dialog
        /// </summary>
        public static PrintingProgressDialog ShowPrintingProgressDialog(string message, string details)
        {
            Log.Debug("Navigation", "Showing Printing Progress Dialog");
            if (CurrentDialogType == typeof(PrintingProgressDialog)) { return null; }
            PrintingProgressDialog printingProgressDialog = new PrintingProgressDialog();
            printingProgressDialog.Message = message;
            // A null details argument hides the details area and stores an empty string. Any other
            // value, including an empty string, shows it.
            printingProgressDialog.Details = (details ?? "");
            printingProgressDialog.ShowDetails = (details != null);
            m_NavigationQueue.Insert(0, printingProgressDialog);
            Navigate();
            return printingProgressDialog;
        }

        /// <summary>
        /// Changes the dialog only when a printing progress dialog is on top; otherwise the call
        /// does nothing. Null details hide the details area, as in ShowPrintingProgressDialog.
        /// </summary>
        public static void UpdatePrintingProgress(string details)
        {
            if (CurrentDialog != null)
            {
                if (CurrentDialog is PrintingProgressDialog printingProgress)
                {
                    printingProgress.Details = (details != null ? details : string.Empty);
                    printingProgress.ShowDetails = (details != null);
                }
            }
        }

        /// <summary>
        /// Shows the notification dialog
        /// </summary>
        public static NotificationDialog ShowNotificationDialog(string message)
        {
            Log.Debug("Navigation", "Showing Notification Dialog");
            // The three notification overloads share one guard: any notification dialog on top
            // makes them return null, whatever its buttons.
            if (CurrentDialogType == typeof(NotificationDialog)) { return null; }

            NotificationDialog notificationDialog = new NotificationDialog();
            notificationDialog.Message = message;

            m_NavigationQueue.Insert(0, notificationDialog);
            Navigate();

            return notificationDialog;
        }

        /// <summary>
        /// Shows the notification dialog with accept-button functionality
        /// </summary>
        /// <param name="showAcceptButton">Whether to show the accept button</param>
        public static NotificationDialog ShowNotificationDialog(string message, bool showAcceptButton, bool showSpinner = false)
        {
            Log.Debug("Navigation", "Showing Notification Dialog");
            if (CurrentDialogType == typeof(NotificationDialog)) { return null; }

            NotificationDialog notificationDialog = new NotificationDialog();
            notificationDialog.Message = message;
            // The accept button and spinner flags are set before queueing; the spinner is off by
            // default.
            notificationDialog.ShowAcceptButton = showAcceptButton;
            notificationDialog.ShowSpinner = showSpinner;

            m_NavigationQueue.Insert(0, notificationDialog);
            Navigate();

            return notificationDialog;
        }

        /// <summary>
        /// Shows the notification dialog with a custom "optionA" button
        /// </summary>
        /// <param name="optionA">The text to show on the "optionA" button</param>
        public static NotificationDialog ShowNotificationDialog(string message, string optionA)
        {
            Log.Debug("Navigation", "Showing Notification Dialog");
            if (CurrentDialogType == typeof(NotificationDialog)) { return null; }

            NotificationDialog notificationDialog = new NotificationDialog();
            notificationDialog.Message = message;
            // The optional button is switched on and labelled with the given text.
            notificationDialog.ShowOptionA = true;
            notificationDialog.OptionA = optionA;

            m_NavigationQueue.Insert(0, notificationDialog);
            Navigate();

            return notificationDialog;
        }


        /// <summary>
        /// Shows the NavAway notification dialog
        /// </summary>
        public static NotificationDialog ShowNavAwayNotificationDialog(string message)
        {
            Log.Debug("Navigation", "Showing NavAwayNotification Dialog");
            if (CurrentDialogType == typeof(NotificationDialog)) { return null; }

            NotificationDialog notificationDialog = new NotificationDialog();
            notificationDialog.Message = message;

            // The accept handler is attached here and detaches itself when it runs, so it fires
            // only once for this dialog.
            notificationDialog.CompleteAccept += NavAwayNotificationDialog_CompleteAccept;

            m_NavigationQueue.Insert(0, notificationDialog);
            Navigate();

            return notificationDialog;
        }

        /// <summary>
        /// Shows the chart question selection dialog, giving the user the ability to select which charts
        /// and and questions they want analyzed.
        /// </summary>
        public static ChartQuestionsSelectionDialog ShowChartQuestionsSelectionDialog(Scoresheet scoresheet)
        {
            Log.Debug("Navigation", "Showing Chart Questions Selection Dialog");
            if (CurrentDialogType == typeof(ChartQuestionsSelectionDialog)) { return null; }

            ChartQuestionsSelectionDialog chartQuestionsSelectionDialog = new ChartQuestionsSelectionDialog(scoresheet);
            // Both accept and cancel call Navigate, which removes the top dialog when nothing is
            // queued, so the dialog is closed through this class.
            chartQuestionsSelectionDialog.CompleteAccept += (o, e) =>
            {
                // Using navigate to ensure that the focus is properly fixed when closing the dialog.
                Navigate();
            };
            chartQuestionsSelectionDialog.CompleteCancel += (o, e) =>
            {
                // Using navigate to ensure that the focus is properly fixed when closing the dialog.
                Navigate();
            };
            chartQuestionsSelectionDialog.Header = CPSProUI.i18n.I18n.tr("cpsproi18n_navman__choose_charts_and_qu");
            m_NavigationQueue.Insert(0, chartQuestionsSelectionDialog);
            Navigate();

            return chartQuestionsSelectionDialog;
        }

        /// <summary>
        /// Shows the Obejctive Scoring dialog
        /// </summary>
        public static ObjectiveScoringDialog ShowObjectiveScoringDialog(OssScore ossScore)
        {
            Log.Debug("Navigation", "Showing ObjectiveScoringDialog");
            // The objective, empirical and probability dialogs below each take their score object
            // in the constructor and follow the same guard-then-queue pattern.
            if (CurrentDialogType == typeof(ObjectiveScoringDialog)) { return null; }

            ObjectiveScoringDialog objectiveScoringDialog = new ObjectiveScoringDialog(ossScore);
            m_NavigationQueue.Insert(0, objectiveScoringDialog);
            Navigate();

            return objectiveScoringDialog;
        }

        /// <summary>
        /// Shows the Empirical Scoring dialog
        /// </summary>
        public static EmpiricalScoringDialog ShowEmpiricalScoringDialog(EssScore EssScore)
        {
            Log.Debug("Navigation", "Showing EmpiricalScoringDialog");
            if (CurrentDialogType == typeof(EmpiricalScoringDialog)) { return null; }

            EmpiricalScoringDialog empiricalScoringDialog = new EmpiricalScoringDialog(EssScore);
            m_NavigationQueue.Insert(0, empiricalScoringDialog);
            Navigate();

            return empiricalScoringDialog;
        }

        /// <summary>
        /// Shows the Probabilities dialog
        /// </summary>
        public static ProbabilitiesDialog ShowProbabilitiesDialog(ProbabilityScore probScore)
        {
            Log.Debug("Navigation", "Showing ProbabilitiesDialog");
            if (CurrentDialogType == typeof(ProbabilitiesDialog)) { return null; }

            ProbabilitiesDialog probabilitiesDialog = new ProbabilitiesDialog(probScore);
            m_NavigationQueue.Insert(0, probabilitiesDialog);
            Navigate();

            return probabilitiesDialog;
        }

        /// <summary>
        /// Shows the edit RTF dialog
        /// </summary>
        public static RichTextEditDialog ShowEditRichText(string rtfString, string headerText)
        {
            Log.Debug("Navigation", "Showing EditRichText Dialog");
            if (CurrentDialogType == typeof(RichTextEditDialog)) { return null; }

            // Null RTF and null header both become empty strings before they are set.
            if (rtfString == null) { rtfString = ""; }
            if (headerText == null) { headerText = ""; }

            RichTextEditDialog richTextEditDialog = new RichTextEditDialog();
            richTextEditDialog.Rtf = rtfString;
            richTextEditDialog.Header = headerText;

            m_NavigationQueue.Insert(0, richTextEditDialog);
            Navigate();

            return richTextEditDialog;
        }

        /// <summary>
        /// Shows the edit text dialog
        /// </summary>
        public static TextEditDialog ShowEditText(string textString, string headerText)
        {
            Log.Debug("Navigation", "Showing EditText Dialog");
            if (CurrentDialogType == typeof(TextEditDialog)) { return null; }

            // Only the header is replaced when null; a null text is passed on unchanged.
            if (headerText == null) { headerText = ""; }

            TextEditDialog richTextEditDialog = new TextEditDialog();
            richTextEditDialog.Text = textString;
            richTextEditDialog.Header = headerText;

            m_NavigationQueue.Insert(0, richTextEditDialog);
            Navigate();

            return richTextEditDialog;
        }


        /// <summary>
        /// Shows the additional edit bio dialog
        /// </summary>
        public static AdditionalBioEditDialog ShowAdditionalEditBio()
        {
            Log.Debug("Navigation", "Showing Additional Edit Bio Dialog");
            // Opens the additional bio editor as a queued navigation dialog, separate from the
            // modal bio editor window further down.
            if (CurrentDialogType == typeof(AdditionalBioEditDialog)) { return null; }

            AdditionalBioEditDialog dialog = new AdditionalBioEditDialog();
            m_NavigationQueue.Insert(0, dialog);
            Navigate();

            return dialog;
        }

        /// <summary>
        /// Shows the annotations dialog
        /// </summary>
        /// <param name="windowX">The location on screen at which to show the dialog</param>
        /// <param name="windowY">The location on screen at which to show the dialog</param>
        /// <param name="theChart">The chart control onto which this annotation will be placed</param>
        /// <param name="theChartPoint">The point on the chart at which the annotation will be placed</param>
        public static AnnotationDialog ShowAnnotationDialog(double windowX, double windowY, WpfChart.ChartCanvas theChart, System.Windows.Point theChartPoint, CPSCore.CPS.Chart theChartObject)
        {
            Log.Debug("Navigation", "Showing AnnotationDialog");
            if (CurrentDialogType == typeof(AnnotationDialog)) { return null; }
            AnnotationDialog respAnnotationDialog = null;
            try
            {
                // The window coordinates, chart canvas, chart point and chart object are passed on
                // unchanged. Errors are logged and give a null return.
                respAnnotationDialog = new AnnotationDialog(windowX, windowY, theChart, theChartPoint, theChartObject);
                m_NavigationQueue.Insert(0, respAnnotationDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return respAnnotationDialog;
        }

        /// <summary>
        /// Shows the annotations dialog
        /// </summary>
        /// <param name="windowX">The location on screen at which to show the dialog</param>
        /// <param name="windowY">The location on screen at which to show the dialog</param>
        /// <param name="theChart">The chart control onto which this annotation will be placed</param>
        /// <param name="theChartPoint">The point on the chart at which the annotation will be placed</param>
        public static AnnotationDialog ShowAnnotationDialog(double windowX, double windowY, WpfChart.ChartCanvas theChart, System.Windows.Point theChartPoint)
        {
            Log.Debug("Navigation", "Showing AnnotationDialog");
            if (CurrentDialogType == typeof(AnnotationDialog)) { return null; }
            AnnotationDialog respAnnotationDialog = null;
            try
            {
                // Same as the overload above without the chart object.
                respAnnotationDialog = new AnnotationDialog(windowX, windowY, theChart, theChartPoint);
                m_NavigationQueue.Insert(0, respAnnotationDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return respAnnotationDialog;
        }

        /// <summary>
        /// Shows the annotation picker
        /// </summary>
        /// <param name="theChart">The chart control onto which this annotation will be placed</param>
        /// <param name="theChartPoint">The point on the chart at which the annotation will be placed</param>
        public static AnnotationPicker ShowAnnotationPicker(ChartControl theChart, System.Windows.Point theChartPoint, CPSCore.CPS.Chart theChartObject)
        {
            Log.Debug("Navigation", "Showing AnnotationPicker");
            // The picker is not queued: GetPicker creates it and Show displays it directly, so
            // Navigate never handles it. The guard still looks only at the dialog layer.
            if (CurrentDialogType == typeof(AnnotationPicker)) { return null; }
            AnnotationPicker respAnnotationPicker = null;
            try
            {
                // Dividing 96 by the screen DPI gives the factor from physical pixels to WPF
                // device-independent units. At 144 DPI the factor is about 0.667, so a screen x of
                // 300 becomes 200.
                double ratio = 96.0 / Win32.DPI;
                var mousepoint = Mouse.GetPosition(Application.Current.MainWindow);
                // The mouse position relative to the main window is turned into screen coordinates
                // before scaling.
                mousepoint = Application.Current.MainWindow.PointToScreen(mousepoint);
                respAnnotationPicker = AnnotationPicker.GetPicker(mousepoint.X * ratio, mousepoint.Y * ratio, theChart, theChartPoint, theChartObject);

                respAnnotationPicker.Show();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return respAnnotationPicker;
        }

        /// <summary>
        /// Shows the annotation picker
        /// </summary>
        /// <param name="theChart">The chart control onto which this annotation will be placed</param>
        /// <param name="theChartPoint">The point on the chart at which the annotation will be placed</param>
        public static AnnotationPicker ShowAnnotationPicker(ChartControl theChart, System.Windows.Point theChartPoint)
        {
            Log.Debug("Navigation", "Showing AnnotationPicker");
            if (CurrentDialogType == typeof(AnnotationPicker)) { return null; }
            AnnotationPicker respAnnotationPicker = null;
            try
            {
                var mousepoint = Mouse.GetPosition(Application.Current.MainWindow);
                mousepoint = Application.Current.MainWindow.PointToScreen(mousepoint);
                // Same conversion as the overload above; here the scale factor is worked out after
                // the screen point.
                double ratio = 96.0 / Win32.DPI;
                respAnnotationPicker = AnnotationPicker.GetPicker(mousepoint.X * ratio, mousepoint.Y * ratio, theChart, theChartPoint);

                respAnnotationPicker.Show();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return respAnnotationPicker;
        }

        /// <summary>
        /// Shows the export dialog
        /// </summary>
        public static ExportDialog ShowExportDialog()
        {
            Log.Debug("Navigation", "Showing Export Dialog");
            if (CurrentDialogType == typeof(ExportDialog)) { return null; }
            ExportDialog exportDialog = null;
            try
            {
                // Save chart/subject
                if (SubjectProvider.ActiveSubject != null)
                {
                    // The active subject is saved and the scoresheet checked before the dialog is
                    // built, so files on disk match the open work.
                    SubjectProvider.ActiveSubject.SaveModel();
                }

                // Save scorsheet
                UIContext.CurrentContext.CheckScoresheetIsDirty();

                exportDialog = new ExportDialog(Global.UserProfileManager, Global.Serialization);
                m_NavigationQueue.Insert(0, exportDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.LogError("Error showing the export dialog", exception);
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return exportDialog;
        }

        /// <summary>
        /// Same as ShowExportDialog for functionality checks, but with no save or scoresheet step
        /// first. Errors are logged, and null is returned.
        /// </summary>
        public static ExportFnCheckDialog ShowExportFunctionalityCheck()
        {
            Log.Debug("Navigation", "Showing Export Fn Check Dialog");
            if (CurrentDialogType == typeof(ExportFnCheckDialog)) { return null; }
            ExportFnCheckDialog exportDialog = null;
            try
            {
                exportDialog = new ExportFnCheckDialog(Global.UserProfileManager, Global.Serialization);
                m_NavigationQueue.Insert(0, exportDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.LogError("Error showing the export dialog for functioncality checks.", exception);
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return exportDialog;
        }

        /// <summary>
        /// No duplicate check, so each call queues a new import dialog.
        /// </summary>
        public static ImportDialog ShowImportDialog()
        {
            ImportDialog importDialog = null;
            try
            {
                Log.Debug("Navigation", "Showing Import Dialog");
                importDialog = new ImportDialog();
                m_NavigationQueue.Insert(0, importDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }

            return importDialog;
        }


        /// <summary>
        /// Shows the ExportDACA dialog
        /// </summary>
        public static ExportDACADialog ShowExportDACADialog()
        {
            ExportDACADialog exportDialog = null;
            try
            {
                // Saves the subject and checks the scoresheet like ShowExportDialog, but has no
                // duplicate check.
                Log.Debug("Navigation", "Showing ExportDACA Dialog");
                // Save chart/subject
                if (SubjectProvider.ActiveSubject != null)
                {
                    SubjectProvider.ActiveSubject.SaveModel();
                }

                // Save scorsheet
                UIContext.CurrentContext.CheckScoresheetIsDirty();

                exportDialog = new ExportDACADialog(m_UserProfileManager, Global.Serialization);
                m_NavigationQueue.Insert(0, exportDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.LogError("Error showing the export to DACA/pREFORMAT dialog.", exception);
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return exportDialog;
        }

        /// <summary>
        /// Shows the ExportChatGPT dialog
        /// </summary>
        public static ExportChatGPTDialog ShowExportChatGPTDialog()
        {
            ExportChatGPTDialog exportDialog = null;
            try
            {
                // Builds this export dialog for the active subject with no save step and no
                // duplicate check.
                Log.Debug("Navigation", "Showing ExportChatGPT Dialog");

                exportDialog = new ExportChatGPTDialog(m_UserProfileManager, m_FileSystem, Global.Serialization, SubjectProvider.ActiveSubject);
                m_NavigationQueue.Insert(0, exportDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.LogError("Error showing the export to ChatGPT dialog.", exception);
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return exportDialog;
        }

        /// <summary>
        /// Shows the burn CD dialog
        /// </summary>
        public static BurnCDDialog ShowBurnCDDialog()
        {
            Log.Debug("Navigation", "Showing Burn CD Dialog");
            if (CurrentDialogType == typeof(BurnCDDialog)) { return null; }
            BurnCDDialog exportDialog = null;
            try
            {
                // The profile manager and serialization are passed to the dialog; errors are only
                // logged.
                exportDialog = new BurnCDDialog(m_UserProfileManager, Global.Serialization);
                m_NavigationQueue.Insert(0, exportDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return exportDialog;
        }

        /// <summary>
        /// Shows the email export dialog
        /// </summary>
        public static EmailDialog ShowEmailDialog()
        {
            Log.Debug("Navigation", "Showing Email Dialog");
            if (CurrentDialogType == typeof(EmailDialog)) { return null; }
            EmailDialog exportDialog = null;
            try
            {
                // Save chart/subject
                if (SubjectProvider.ActiveSubject != null)
                {
                    // Saves the subject and checks the scoresheet like the export dialog before
                    // the e-mail dialog is built.
                    SubjectProvider.ActiveSubject.SaveModel();
                }

                // Save scorsheet
                UIContext.CurrentContext.CheckScoresheetIsDirty();

                exportDialog = new EmailDialog(m_UserProfileManager, Global.Serialization);
                m_NavigationQueue.Insert(0, exportDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.LogError("Error showing the email export dialog.", exception);
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return exportDialog;
        }

        /// <summary>
        /// Shows the question review dialog
        /// </summary>
        public static QuestionEditor.QuestionReviewView ShowQuestionReview(QuestionEditor.QuestionReviewViewModel vm)
        {
            Log.Debug("Navigation", "Showing Question Review Dialog");
            if (CurrentDialogType == typeof(QuestionEditor.QuestionReviewView)) { return null; }
            QuestionEditor.QuestionReviewView reviewView = null;
            try
            {
                // Save chart/subject
                if (SubjectProvider.ActiveSubject != null)
                {
                    // The subject and scoresheet are saved first, as for the export dialogs, and
                    // then the review view is built from the given view model.
                    SubjectProvider.ActiveSubject.SaveModel();
                }

                // Save scorsheet
                UIContext.CurrentContext.CheckScoresheetIsDirty();

                reviewView = new QuestionEditor.QuestionReviewView(vm, m_UserProfileManager);
                m_NavigationQueue.Insert(0, reviewView);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.LogError("Error showing the email export dialog.", exception);
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return reviewView;
        }

        /// <summary>
        /// Shows the manage profiles dialog
        /// </summary>
        public static ManageProfilesDialog ShowManageProfilesDialog()
        {
            ManageProfilesDialog manageProfilesDialog = null;
            try
            {
                // No duplicate check; errors are logged through both log helpers, and null is
                // returned.
                Log.Debug("Navigation", "Showing Manage Profiles Dialog");

                manageProfilesDialog = new ManageProfilesDialog(m_UserProfileManager);
                m_NavigationQueue.Insert(0, manageProfilesDialog);
                Navigate();
            }
            catch (Exception exception)
            {
                Log.LogError("Error showing the manage profiles dialog.", exception);
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }
            return manageProfilesDialog;
        }
        #endregion

        #region Direct Dialog Window

        /// <summary>
        /// Attempt to show a dialog in a new window
        /// </summary>
        /// <param name="dialogType">The type of dialog to show</param>
        /// <param name="context">The window requesting the dialog</param>
        /// <returns>The dialog</returns>
        public static object ShowDialogWindow(Type dialogType, System.Windows.Controls.Control context, double topMargin, double bottomMargin, double leftMargin, double rightMargin)
        {
            // Builds only one dialog type, UserMeasurementWindow. Any other type, or a null type,
            // gives no window. When the type matches the top of the dialog layer, the call is
            // logged as aborted and returns null.
            if (CurrentDialogType != dialogType)
            {
                Window result = null;
                try
                {
                    Log.Debug("Navigation", "Showing Dialog Window of type " + dialogType);
                    if (dialogType != null && context != null)
                    {
                        if (dialogType == typeof(UserMeasurementWindow))
                        {
                            // context is passed as a ChartControl when it is one; otherwise the as
                            // cast passes null.
                            result = new UserMeasurementWindow(Window.GetWindow(context), m_UserProfileManager, Global.Serialization, SubjectProvider.ActiveSubject, context as ChartControl);
                        }

                        if (result != null)
                        {
                            // The window follows its context: it closes when the context is
                            // unloaded or becomes hidden.
                            context.Unloaded += (sender, e) => result.Close();
                            context.IsVisibleChanged += (sender, e) =>
                            {
                                if (sender is Control control && control.IsVisible == false)
                                {
                                    result.Close();
                                }
                            };
                        }
                        if (result == null)
                        {
                            return null;
                        }

                        // Places the window relative to the context's window, using the four
                        // margins.
                        CPSWindowing.PositionWindow(result, Window.GetWindow(context), topMargin, bottomMargin, leftMargin, rightMargin);
                    }

                    result.Show();
                }
                catch (Exception exception)
                {
                    Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
                }

                return result;
            }
            else
            {
                Log.Debug("Navigation", "Showing Dialog Window of type " + dialogType + "; aborted because this dialog is already shown");
            }

            return null;
        }
        #endregion

        #region Modal Dialog
        /// <summary>
        /// Show content in a modal dialog window
        /// </summary>
        /// <param name="content">The content to show in the dialog</param>
        /// <param name="acceptCancelDelegate">The accept/cancel handlers of the dialog</param>
        /// <returns>The dialog</returns>
        public static object ShowModalDialog(FrameworkElement content, ModalDialogDelegate acceptCancelDelegate)
        {
            Log.Debug("Navigation", "Showing Modal Dialog");
            if (CurrentDialogType == typeof(ModalDialog)) { return null; }

            // Measuring with unlimited space makes the content work out its desired size before
            // the dialog window is built around it.
            content.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            Window modalWindow = new ModalDialog(content, acceptCancelDelegate);
            modalWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // The dialog is owned by the application main window and centred on it.
            modalWindow.Owner = Application.Current.MainWindow;
            modalWindow.Focusable = true;
            // Activation and focus are requested once the window has loaded, so keyboard input
            // goes to the dialog.
            modalWindow.Loaded += (sender, e) =>
            {
                // Ensure dialog is focused
                modalWindow.Activate();
                modalWindow.Focus();
            };
            modalWindow.ShowActivated = true;

            // With a delegate, the call blocks in ShowDialog until the window closes. With null,
            // ShowDialog is posted to the dispatcher and this method returns the window before it
            // is shown.
            if (acceptCancelDelegate != null)
            {
                modalWindow.ShowDialog();
            }
            else
            {
                modalWindow.Dispatcher.BeginInvoke(new Action(() => { modalWindow.ShowDialog(); }));
            }
            return modalWindow;
        }

        /// <summary>
        /// Displays the bio editor in a modal dialog
        /// </summary>
        public static object ShowBioEditorModalDialog(SubjectProvider subjProvider, ModalDialogDelegate acceptCancelDelegate)
        {
            // Blocks until the bio editor window closes; its owner is the window that contains
            // MainForm.
            Log.Debug("Navigation", "Showing Bio Editor as Modal Dialog");
            if (CurrentDialogType == typeof(BioEditorWindow)) { return null; }

            BioEditorWindow modalWindow = new BioEditorWindow(subjProvider, m_UserProfileManager, acceptCancelDelegate);
            Window mainWindow = Window.GetWindow(MainForm);
            modalWindow.Owner = mainWindow;
            modalWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            modalWindow.ShowDialog();

            return modalWindow;
        }
        #endregion

        #region Static Windows

        /// <summary>
        /// Shows the about box in a modal dialog
        /// </summary>
        public static async void ShowAboutBox()
        {
            // Collects device details, shows them on the instrument's own display, and then shows
            // the about text in a modal dialog. Each device property is read in its own try block,
            // so a failure in one still leaves the others for the text. The dialog appears only
            // after the device steps finish, because they are awaited first.
            Log.Debug("Navigation", "Showing About Box");

            logger.Debug("Preparing to show AboutBox dialog");
            Prinonia.Polygraph.InstrumentFirmwareInfo fwInfo = null;
            string deviceSerNum = "";
            string deviceName = String.Empty;
            // With no active device, all device steps are skipped and the text shows an empty name
            // and -- for serial and firmware.
            var activePolygraphDevice = m_polygraphDeviceService.GetActiveDevice();
            logger.Debug("Active polygraph device: {0}", activePolygraphDevice);

            // Extract information from polygraph device (if there is one)
            if (activePolygraphDevice != null)
            {
                try
                {
                    fwInfo = activePolygraphDevice.ReportedFirmwareInfo;
                }
                catch (Exception e)
                {
                    CPSProUI.Log.LogError("Attempt to get the current device firmware to display in About box failed", e);
                }
                try
                {
                   deviceName = activePolygraphDevice.DisplayName;
                }
                catch (Exception e)
                {
                    CPSProUI.Log.LogError("Attempt to get the current device name to display in About box failed", e);
                }
                try
                {
                    deviceSerNum = activePolygraphDevice.ReportedSerialNumber;
                }
                catch (Exception e)
                {
                    CPSProUI.Log.LogError("Attempt to get the current device serial number to display in About box failed", e);
                }


                // The device is acquired under the name ShowAboutBox and released under the same
                // name in the finally block, whether or not connecting or drawing succeeded.
                try
                {
                    // Update device display with current firmware information
                    var polygraphDevice = await m_polygraphDeviceService.AcquireActiveDevice(new AcquisitionInfo("ShowAboutBox", false, false));
                    var instrumentDisplay = m_polygraphDeviceService.GetInstrumentDisplay();
                    var connected = await m_polygraphDeviceService.ConnectDevice();
                    // If the connection is not made, the screen update is skipped without an
                    // error.
                    if (connected)
                    {
                        var contactScreen = new ContactInfoScreen();
                        CPSProUI.Log.LogMessage("Updating display: polygraph devices connected");

                        // The serial number and firmware version go onto a contact screen, with --
                        // for missing values. The screen is drawn first and then navigated to on
                        // the device.
                        contactScreen
                            .SetElementText(ContactInfoScreen.TextElementKeys.SerialNumberText, deviceSerNum ?? "--")
                            .SetElementText(ContactInfoScreen.TextElementKeys.FirmwareInfoText, fwInfo?.Version?.ToString() ?? "--");
                        CPSProUI.Log.LogMessage("Updating display: updating UI elements");

                        await instrumentDisplay.Render(polygraphDevice, contactScreen);
                        CPSProUI.Log.LogMessage("Updating display: changing screen");

                        await instrumentDisplay.Navigate(polygraphDevice, contactScreen);
                    }
                }
                catch (Exception e)
                {
                    CPSProUI.Log.LogError("Unable to update polygraph device display: " + e.Message, e);
                }
                finally
                {
                    // Release the instrument
                    logger.Debug("Releasing the active device");
                    await m_polygraphDeviceService.ReleaseActiveDevice("ShowAboutBox");
                }
            }

            // Show the about dialog
            AssemblyCopyrightAttribute attributeCopyright = (AssemblyCopyrightAttribute)typeof(App).Assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false).FirstOrDefault();
            string copyright = attributeCopyright?.Copyright ?? "Copyright Â© Prinonia";

            string aboutText = $"{CPSProUI.i18n.I18n.tr(CPSProUI.i18n.I18n.kSTRING_APPLICATION_NAME)} - {copyright} {Environment.NewLine}" +
                $"{CPSProUI.i18n.I18n.tr("cpsproi18n_about__all_rights_reserved")}{Environment.NewLine}" + 
                $"{Environment.NewLine}" +
                $"{Global.GetFormattedAppVersion()}" + Environment.NewLine + 
                $"Polygraph Device: {deviceName} s/n {(string.IsNullOrWhiteSpace(deviceSerNum) ? "--": deviceSerNum)}" + Environment.NewLine + 
                $"\tFirmware: {fwInfo?.ToString() ?? "--"}";
            ShowInformation(aboutText, CPSProUI.i18n.I18n.tr(CPSProUI.i18n.I18n.kSTRING_APPLICATION_NAME));
        }

        /// <summary>
        /// Shows the support information in a modal dialog
        /// </summary>
        public static async void ShowSupportBox()
        {
            // Same device steps as ShowAboutBox, without the device name, followed by a modal
            // dialog with the support content.
            Log.Debug("Navigation", "Showing Support Information Window");
            Prinonia.Polygraph.InstrumentFirmwareInfo fwInfo = null;
            string deviceSerNum = "";
            var activePolygraphDevice = m_polygraphDeviceService.GetActiveDevice();

            // Extract information from polygraph device (if there is one)
            if (activePolygraphDevice != null)
            {
                try
                {
                    fwInfo = activePolygraphDevice.ReportedFirmwareInfo;
                }
                catch (Exception e)
                {
                    CPSProUI.Log.LogError("Attempt to get the current device firmware to display in About box failed", e);
                }

                try
                {
                    deviceSerNum = activePolygraphDevice.ReportedSerialNumber;
                }
                catch (Exception e)
                {
                    CPSProUI.Log.LogError("Attempt to get the current device serial number to display in About box failed", e);
                }


                try
                {
                    // Update device display with firmware and serial number
                    var polygraphDevice = await m_polygraphDeviceService.AcquireActiveDevice(new AcquisitionInfo("ShowSupportBox", false, false));
                    var instrumentDisplay = m_polygraphDeviceService.GetInstrumentDisplay();
                    var connected = await m_polygraphDeviceService.ConnectDevice();
                    if (connected)
                    {
                        var contactScreen = new ContactInfoScreen();
                        contactScreen
                            .SetElementText(ContactInfoScreen.TextElementKeys.SerialNumberText, deviceSerNum ?? "--")
                            .SetElementText(ContactInfoScreen.TextElementKeys.FirmwareInfoText, fwInfo?.Version?.ToString() ?? "--");

                        // Show the support screen on the device
                        await instrumentDisplay.Render(polygraphDevice, contactScreen);
                        CPSProUI.Log.LogMessage("Updating display: changing screen");
                        await instrumentDisplay.Navigate(polygraphDevice, contactScreen);
                    }
                }
                catch (Exception e)
                {
                    CPSProUI.Log.LogError("Unable to update polygraph device display: " + e.Message, e);
                }
                finally
                {
                    // Release the instrument
                    await m_polygraphDeviceService.ReleaseActiveDevice("ShowSupportBox");
                }
            }

            // Show the support box
            ShowModalDialog(new ModalDialogSupportBox(), new ModalDialogDelegate(CPSProUI.i18n.I18n.tr(CPSProUI.i18n.I18n.kSTRING_APPLICATION_NAME), (o, ea) => { /* noop */ }, null));
        }

        /// <summary>
        /// Shows the landing page
        /// </summary>
        public static PageControls.LandingPage ShowLandingPage()
        {
            Log.Debug("Navigation", "Showing Landing Page");
            // The landing page has no preconditions; it replaces the current page once Navigate
            // handles it.
            PageControls.LandingPage landingPage = new PageControls.LandingPage();
            m_NavigationQueue.Insert(0, landingPage);
            Navigate();

            return landingPage;
        }

        /// <summary>
        /// Shows the chart page
        /// </summary>
        public static PageControls.RunChart ShowRunChart()
        {
            // Checks run in order, and the first failure stops with a message and a null return:
            // read-only workspace, chart limit, missing device or no functionality check support,
            // then a subject that needs newer software. Low disk space only warns.
            Log.Debug("Navigation", "Showing Run Chart");
            logger.Info("Navigating to show run chart");
            PageControls.RunChart runChart = null;


            // A read-only workspace refuses recording with an error toast instead of opening the
            // page.
            if (CommandBroadcaster.WorkspaceNotReadonly.CanExecute(null))
            {
                // Make sure disk space is still available before opening the run chart
                var subjectsFolder = CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, SerializerKind.CPSpro2010, Global.UserProfileManager.CurrentProfile.Config);
                // 1024 * 1024 * 100 bytes is 100 MiB. With less free space in the subjects folder,
                // a warning toast is shown, but recording still opens.
                if (!Global.FileSystem.HasEnoughSpace(subjectsFolder, 1024 * 1024 * 100))
                {
                    ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_notification_low_disk_space") + " " + CPSProUI.i18n.I18n.tr("cpsproi18n_notification_chart_may_not_be_saved"), NotificationType.Warning, true);
                }

                // More than 14 existing charts blocks recording: a subject with 14 charts may
                // record a 15th, one with 15 may not.
                if (SubjectProvider.ActiveSubject.ChartCount > 14)
                {
                    ShowError(CPSProUI.i18n.I18n.tr("cpsproi18n_main__maxchartsreached"), CPSProUI.i18n.I18n.tr("cpsproi18n_main__toomanycharts"));
                    return null;
                }

                if (UIContext.CurrentContext.IsFunctionaliltyCheck)
                {
                    // A functionality check replaces the active question list with a template
                    // stored as an application resource.
                    var packResource = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/Functionality-Check-Template.ques"));
                    UIContext.CurrentContext.ActiveQuestions = CPSProUI.QuestionEditor.Model.QuestionListProvider.Load(packResource.Stream);
                }
                var questions = UIContext.CurrentContext.ActiveQuestions;
                // A usable list needs at least one question, and such a list with no sequences
                // gets one added. Otherwise a default list is loaded or created.
                if (questions != null && questions != QuestionEditor.Model.QuestionListProvider.None && questions.Questions.Count > 0)
                {
                    if (questions.Sequences.Count == 0)
                    {
                        questions.AddNewSequence();
                    }
                }
                else
                {
                    // When no default template loads, this also queues and shows the question
                    // editor before the run chart is queued.
                    GetDefaultQuestionList();
                }
                // Check if current allows Functionality Check if that is the type
                var device = m_polygraphDeviceService.GetActiveDevice();
                // For a functionality check, a device must be active and must support the check;
                // either failure shows an error and stops.
                if (UIContext.CurrentContext.IsFunctionaliltyCheck)
                {
                    if (device == null)
                    {
                        ShowError(CPSProUI.i18n.I18n.tr("cpsproi18n_runchart__no_device_found"),
                            CPSProUI.i18n.I18n.tr("cpsproi18n_function_check"));
                        return null;
                    }
                    if (!device.SupportsFunctionalityCheck)
                    {
                        ShowError(CPSProUI.i18n.I18n.tr("cpsproi18n_function_check_unsupported"), 
                            CPSProUI.i18n.I18n.tr("cpsproi18n_function_check"));
                        return null;
                    }
                }

                // Don't allow the subject if it was opened in an older Fusion
                if (SubjectProvider.ActiveSubject.Subject.RequiresNewerSoftware)
                {
                    ShowSubjectRequiresNewerVersionError(SubjectProvider.ActiveSubject.Subject, CPSProUI.i18n.I18n.tr("cpsproi18n_info_subject_requires_newer_software_cannot_record_chart"));
                    return null;
                }

                // All checks passed. The run chart gets the profile manager, serialization and
                // device service and replaces the current page.
                runChart = new PageControls.RunChart(m_UserProfileManager, Global.Serialization, m_polygraphDeviceService);
                m_NavigationQueue.Insert(0, runChart);
                Navigate();
            }
            else
            {
                ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_msg_cannot_record_readonly_workspace"), NotificationType.Error, true);
            }

            return runChart;
        }

        /// <summary>
        /// Shows the signals chart page
        /// </summary>
        public static PageControls.SignalsChart ShowPolygraphSignalsChart()
        {
            Log.Debug("Navigation", "Showing Polygraph Signals Chart");
            PageControls.SignalsChart theSignalChart = new PageControls.SignalsChart(m_UserProfileManager, m_polygraphDeviceService);
            if (CurrentContentPage != null)
            {
                // The current page type is kept, so when the signals chart is later removed with
                // nothing queued, Navigate can bring back the previous page. Only a subject
                // profile is actually restored.
                RestorePage = CurrentContentPage.GetType();
            }
            m_NavigationQueue.Insert(0, theSignalChart);
            Navigate();

            return theSignalChart;
        }

        /// <summary>
        /// Shows a replay chart
        /// </summary>
        public static PageControls.ReplayChart ShowReplayChart(CPSCore.CPS.Chart inChart)
        {
            Log.Debug("Navigation", "Showing Replay Chart");

            PageControls.ReplayChart theReplayChart = null;

            // A null chart shows nothing and returns null.
            if (inChart != null)
            {
                theReplayChart = new PageControls.ReplayChart(inChart);
                m_NavigationQueue.Insert(0, theReplayChart);
                Navigate();
            }

            return theReplayChart;
        }


        /// <summary>
        /// Shows the subject list
        /// </summary>
        /// <param name="id">Subject ID to show; null to show all subjects</param>
        public static PageControls.SubjectListControl ShowSubjectList(string id)
        {
            Log.Debug("Navigation", "Showing Subject List");
            List<string> error = new List<string>();

            var config = Global.UserProfileManager.CurrentProfile.Config;
            var serialization = Global.Serialization;
            // Subjects that fail to load are logged and their ids collected in error. The callback
            // returns true for each failure.
            var subjects = CPSCore.CPS.Subject.GetSubjects(serialization.GetSerializer<CPSCore.CPS.Subject>(SerializerKind.CPSpro2010), config, (subjectId, path, e) =>
            {
                Log.LogError( $"Subject: {subjectId}, Path: {path}\r\n", e);
                error.Add(subjectId);
                return true;
            });
            
            bool showAdd = true;
            // The add option is hidden when the subjects directory is overridden to a folder under
            // the system temp path; the path comparison ignores case.
            if (CPSCore.CPS.Subject.IsSubjectsDirectoryOverride && CPSCore.CPS.Subject.GetSubjectsDirectory(serialization, SerializerKind.CPSpro2010, config).StartsWith(Path.GetTempPath(), StringComparison.InvariantCultureIgnoreCase))
            {
                showAdd = false;
            }

            // showAdd is passed in two of the constructor's flag positions, with true between
            // them.
            PageControls.SubjectListControl subjListItem = new PageControls.SubjectListControl(serialization, id, subjects, showAdd, true, showAdd);
            m_NavigationQueue.Insert(0, subjListItem);
            Navigate();

            // After the list page is shown, a dialog listing the failed subjects is queued on top
            // of it.
            if (error.Count > 0)
            {
                SubjectLoadErrorsDialog dlg = new SubjectLoadErrorsDialog();
                // At most 15 ids are listed: with 20 failures only the first 15 appear, and only
                // those can be marked to be skipped.
                for (int i = 0; i < Math.Min(error.Count, 15); ++i)
                {
                    dlg.Subjects.Add(error[i]);
                }
                dlg.CompleteAccept += ErrorLoadingSubjectsNotification_AcceptButtonHandler;
                m_NavigationQueue.Insert(0, dlg);
                Navigate();
            }

            return subjListItem;
        }

        /// <summary>
        /// Runs when the load error dialog is accepted. Subject folders are marked only when the
        /// user chose not to load these subjects next time.
        /// </summary>
        private static void ErrorLoadingSubjectsNotification_AcceptButtonHandler(object sender, RoutedEventArgs e)
        {
            SubjectLoadErrorsDialog dlg = sender as SubjectLoadErrorsDialog;
            if (dlg != null && dlg.OptionDontLoadNextTime)
            {
                foreach (string subject in dlg.Subjects)
                {
                    // Create an empty hidden .ignore file in the subject folder so that GetSubjects() skips it
                    string ignoreIndicatorFilePath = System.IO.Path.Combine(CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, Prinonia.Core.IO.SerializerKind.CPSpro2010, Global.UserProfileManager.CurrentProfile.Config), subject, ".ignore");
                    try
                    {
                        // Create returns an open stream that is closed at once, leaving an empty
                        // file; the hidden attribute is then added to its existing attributes.
                        // Failures are logged per subject and the loop goes on.
                        System.IO.File.Create(ignoreIndicatorFilePath).Close();
                        System.IO.File.SetAttributes(ignoreIndicatorFilePath, System.IO.File.GetAttributes(ignoreIndicatorFilePath) | System.IO.FileAttributes.Hidden);
                    }
                    catch (Exception ex)
                    {
                        CPSProUI.Log.LogError("Error creating .ignore file at " + ignoreIndicatorFilePath, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the selected user's charts
        /// </summary>
        /// <param name="subject">The subject to show</param>
        public static PageControls.SubjectChartControl ShowSubjectProfile(SubjectProvider subjectProvider, bool collapseTabs = true)
        {
            Log.Debug("Navigation", "Showing Subject Profile");
            Log.Debug("Chart Loading", "NavigationMaganger ShowSubjectProfile Starting");
            logger.Info("Navigating to show subject profile page");
            try
            {
                var subjectsFolder = CPSCore.CPS.Subject.GetSubjectsDirectory(Global.Serialization, SerializerKind.CPSpro2010, Global.UserProfileManager.CurrentProfile.Config);
                // Same 100 MiB free space check as for recording; it only warns.
                if (!Global.FileSystem.HasEnoughSpace(subjectsFolder, 1024 * 1024 * 100))
                {
                    ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_notification_low_disk_space") + " " + CPSProUI.i18n.I18n.tr("cpsproi18n_notification_subject_file_may_not_be_saved"), NotificationType.Warning, true);
                }
                // The active subject changes only when there is none or a different one is
                // requested; a null provider selects the Empty subject.
                if (!UIContext.CurrentContext.HasSubject || !SubjectProvider.ActiveSubject.Equals(subjectProvider))
                {
                    if(subjectProvider == null)
                    {
                        SubjectProvider.ActiveSubject = SubjectProvider.Empty;
                    }
                    else
                    {
                        SubjectProvider.ActiveSubject = subjectProvider;
                    }
                }

                // A new profile page is built when another page is showing or the subject is
                // Empty. Otherwise the existing page is reused and only its subject and tab state
                // change.
                if (!CurrentContentIsSubjectProfile || (SubjectProvider.ActiveSubject == SubjectProvider.Empty))
                {
                    PageControls.SubjectChartControl subjChartInfo = new PageControls.SubjectChartControl(new InformationTypes(Global.UserProfileManager.CurrentProfile));
                    Log.Debug("Chart Loading", "NavigationMaganger ShowSubjectProfile Setting theSubjectControl.Subject = SubjectProvider.ActiveSubject");
                    // The subject is assigned before queueing and again below, after Navigate has
                    // placed the page in the content layer.
                    subjChartInfo.Subject = SubjectProvider.ActiveSubject;
                    m_NavigationQueue.Insert(0, subjChartInfo);
                    Log.Debug("Chart Loading", "NavigationMaganger ShowSubjectProfile Navigating");
                    Navigate();
                    Log.Debug("Chart Loading", "NavigationMaganger ShowSubjectProfile Setting theSubjectControl.Subject = SubjectProvider.ActiveSubject");
                    subjChartInfo.Subject = SubjectProvider.ActiveSubject;
                    Global.FocusedElement = null;

                    return subjChartInfo;
                }
                else
                {
                    PageControls.SubjectChartControl subjChartInfo = CurrentContentPage as PageControls.SubjectChartControl;
                    // collapseTabs affects only a reused page; a newly built page keeps its
                    // default tab state.
                    subjChartInfo.TabIsCollapsed = collapseTabs;
                    subjChartInfo.Subject = SubjectProvider.ActiveSubject;
                }

            }
            catch (ActionNotAllowedException exc)
            {
                CPSProUI.Log.LogError("Cannot change active subject", exc);
                // A refused change of the active subject gets a specific message; other refused
                // actions show the exception text.
                if (exc.Action == "CHANGE_ACTIVE_SUBJECT")
                {
                    ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_err_cannot_change_subject_while_video_recording"), NotificationType.Error, true);
                }
                else
                {
                    ShowToast(exc.Message, NotificationType.Error, true);
                }
            }

            // Returns the content page when it is a subject profile and null otherwise, for
            // example after a refused subject change on another page.
            return CurrentContentPage as PageControls.SubjectChartControl;
        }

        public static PageControls.SubjectChartControl ShowChart(CPSCore.CPS.Chart chart)
        {
            if (chart == null)
            {
                Log.LogMessage("ERROR: Navigation Manager attempted to show a chart but a NULL chart was requested");
                return null;
            }

            Log.Debug("Navigation", "Showing Chart");

            // A missing or different subject is loaded from disk by the chart's subject id before
            // the page is built.
            if (!UIContext.CurrentContext.HasSubject || SubjectProvider.ActiveSubject.Subject == null || SubjectProvider.ActiveSubject.Subject.Id != chart.SubjectId)
            {
                // If a profile page is showing, clearing the active subject and navigating with an
                // empty queue removes that page first.
                if (CurrentContentIsSubjectProfile)
                {
                    SubjectProvider.ActiveSubject = null;
                    Navigate();
                }
                SubjectProvider.ActiveSubject = SubjectProvider.Create(CPSCore.CPS.Subject.GetSubject(Global.Serialization, Global.UserProfileManager.CurrentProfile.Config, chart.SubjectId));
            }
            else if (CurrentContentIsSubjectProfile)
            {
                // Same subject with its profile already showing: the chart is selected in place
                // and no new page is queued.
                PageControls.SubjectChartControl subjectProfile = CurrentContentPage as PageControls.SubjectChartControl;
                subjectProfile.SelectChart(chart);
                return subjectProfile;
            }

            InformationTypes informationTypes = new InformationTypes(Global.UserProfileManager.CurrentProfile);
            // Otherwise a new profile page, opened on this chart, is built for the active subject
            // and shown.
            PageControls.SubjectChartControl chartProfile = new PageControls.SubjectChartControl(chart, informationTypes);
            chartProfile.Subject = SubjectProvider.ActiveSubject;
            m_NavigationQueue.Insert(0, chartProfile);
            Navigate();
            Global.FocusedElement = null;

            return chartProfile;
        }

        /// <summary>
        /// Shows the question editor control
        /// </summary>
        public static void ShowQuestionEditor(bool showResumeControls = false)
        {
            Log.Debug("Navigation", "Showing Question Editor");

            // Same question list preparation as in ShowRunChart: add a sequence to a usable list
            // that has none, or fall back to the default list.
            var questions = UIContext.CurrentContext.ActiveQuestions;
            if (questions != null && questions != QuestionEditor.Model.QuestionListProvider.None && questions.Questions.Count > 0)
            {
                if (questions.Sequences.Count == 0)
                {
                    questions.AddNewSequence();
                }
            }
            else
            {
                GetDefaultQuestionList();
            }

            QuestionEditor.QuestionEditorViewModel context = new QuestionEditor.QuestionEditorViewModel(m_UserProfileManager);
            context.GenerateTabs();
            QuestionEditor.QuestionEditorView questionEditor = new QuestionEditor.QuestionEditorView(context);
            // With resume controls, the editor appears as a blocking modal dialog limited to 90%
            // of the screen's working area, for example 1728 by 972 on a 1920 by 1080 area.
            // Otherwise it becomes the content page.
            if (showResumeControls)
            {
                System.Windows.Data.Binding binding = new System.Windows.Data.Binding();
                binding.Source = UIContext.CurrentContext.ActiveQuestions;

                var screen = WpfScreen.GetScreenFrom(Application.Current.MainWindow);
                questionEditor.MaxWidth = screen.WorkingArea.Width * 0.9;
                questionEditor.MaxHeight = screen.WorkingArea.Height * 0.9;

                // Both handlers do nothing; passing a delegate makes ShowModalDialog block until
                // the editor closes.
                ShowModalDialog(questionEditor, new ModalDialogDelegate((o, ea) => { /* noop */ return; }, (o, ea) => { /* noop */ return; }));
            }
            else
            {
                m_NavigationQueue.Insert(0, questionEditor);
                Navigate();
            }
        }

        private static CPSProUI.QuestionEditor.Model.QuestionListProvider GetDefaultQuestionList()
        {
            CPSProUI.QuestionEditor.Model.QuestionListProvider questionList = null;
            string fileName;
            try
            {
                // The template path comes from the profile config and may hold %...% placeholders,
                // resolved below. A missing file leaves questionList null.
                string tempPath = m_UserProfileManager.CurrentProfile.Config.GetString("questions-sequences.default-acqt-template");
                if (!String.IsNullOrEmpty(tempPath))
                {
                    tempPath = ResolvePathPlaceholders(tempPath);
                }
                if (File.Exists(tempPath))
                {
                    questionList = CPSProUI.QuestionEditor.Model.QuestionListProvider.Load(tempPath, true);
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Error loading default (acquaintance) test question list template", ex);
            }
            bool reassignDones = true;
            // With no template the user is warned and an empty question editor is opened instead;
            // nothing is saved, and null is returned.
            if (questionList == null)
            {
                ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_no_question_list_no_default_question_list"), NotificationType.Warning, true);
                AutoCreateInitialQuestionList();
                reassignDones = false;
            }
            if (reassignDones)
            {
                // The loaded template is saved under the next free file name for the ACQT prefix,
                // named after that file, and made the active question list.
                fileName = SubjectProvider.ActiveSubject.GetNextAvailableQuestionFileName("ACQT");
                questionList.Name = Path.GetFileNameWithoutExtension(fileName);
                questionList.SaveAsQuestionList(fileName, true);
                UIContext.CurrentContext.ActiveQuestions = questionList;
                ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_no_question_list_question_list_automatically_added"), NotificationType.Info, true);
            }
            return questionList;
        }

        /// <summary>
        /// Show the question editor control based on template
        /// </summary>
        public static void ShowQuestionTemplateEditor(string questionListFile)
        {
            Log.Debug("Navigation", "Showing Question Editor, from template/question list file");
            // Loading a list is refused during recording or live signals, with an error toast and
            // a system sound.
            if (CurrentContentIsRunChart || CurrentContentIsSignalsChart)
            {
                ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_question_editor_cannot_show_question_list_during_chart_recording"), NotificationType.Error, false);
                System.Media.SystemSounds.Exclamation.Play();
                return;
            }

            SubjectProvider.ActiveSubject = null; // Go to landing page to avoid threading issues when loading the list
            Navigate();
            if (CurrentContentIsQuestionEditor)
            {
                // An editor already on screen loads the template in place.
                QuestionEditor.QuestionEditorView editor = (QuestionEditor.QuestionEditorView)m_CurrentContentPage;
                editor.VM.IsLoadedFromTemplate = true;
                editor.VM.TemplateFileName = questionListFile;
                editor.VM.TriggerLoadFromTemplate();
            }
            else
            {
                QuestionEditor.QuestionEditorViewModel context = new QuestionEditor.QuestionEditorViewModel(m_UserProfileManager);
                QuestionEditor.QuestionEditorView questionEditor = new QuestionEditor.QuestionEditorView(context);
                // The template flags are set before GenerateTabs here, whereas ShowQuestionEditor
                // generates tabs right after creating the view model.
                questionEditor.VM.IsLoadedFromTemplate = true;
                questionEditor.VM.TemplateFileName = questionListFile;
                context.GenerateTabs();
                m_NavigationQueue.Insert(0, questionEditor);
                Navigate();
            }
        }

        /// <summary>
        /// Opens a new question editor page with no template. GetDefaultQuestionList uses it when
        /// no default list can be loaded.
        /// </summary>
        public static void AutoCreateInitialQuestionList()
        {
            Log.Debug("Navigation", "Showing Question Editor, from template/question list file");
            {
                QuestionEditor.QuestionEditorViewModel context = new QuestionEditor.QuestionEditorViewModel(m_UserProfileManager);
                context.GenerateTabs();
                QuestionEditor.QuestionEditorView questionEditor = new QuestionEditor.QuestionEditorView(context);
                m_NavigationQueue.Insert(0, questionEditor);
                Navigate();
            }
        }

        /// <summary>
        /// Show the response magnitudes list
        /// </summary>
        public static PageControls.ResponseMagnitudes ShowResponseMagnitudes(ResponseMagnitudeScore respScore)
        {
            Log.Debug("Navigation", "Showing ShowResponseMagnitudes");
            // The score object goes to the page, which replaces the current page once Navigate
            // handles it.
            PageControls.ResponseMagnitudes respMags = new PageControls.ResponseMagnitudes(respScore);
            m_NavigationQueue.Insert(0, respMags);
            Navigate();

            return respMags;
        }

        /// <summary>
        /// Show the long operation blocker until the supplied time
        /// has expired.
        /// </summary>
        /// <remarks>Remember to call EndLongOperation if the operation completes before the requested time has expired.</remarks>
        /// <param name="time">The time after which to automatically clear the block</param>
        /// <param name="continuationDelegate">The delegate to call after an manual completes of the operation with an optional exception</param>
        public static OperationTracker StartLongOperation(TimeSpan time, Action<AggregateException> continuationDelegate)
        {
            // With no continuation given, Navigate is used; with an empty queue it closes the top
            // dialog or clears the page.
            if (continuationDelegate == null) continuationDelegate = (exception) => Navigate();
            return new OperationTracker(time, continuationDelegate);
        }

        #endregion

        #region Activation
        /// <summary>
        /// Finalize navigation manager initialization
        /// </summary>
        public static void InitNavigation(NavigationWindow navigator)
        {
            // Must run before any navigation. Setting MainForm caches the dialog and content
            // layers, and without them Navigate returns null and does nothing. The main form is
            // then shown in the navigation window.
            var recordingDeviceProvider = new RecordingDeviceProvider(m_polygraphDeviceService);
            MainForm = new Main(Global.UserProfileManager, recordingDeviceProvider, Global.Serialization);
            // Unloading the main form disposes its recording device provider.
            MainForm.Unloaded += NavigatorUnloaded;
            Global.MainForm = MainForm;
            navigator.Navigate(MainForm);
        }

        /// <summary>
        /// When hooked from InitNavigation, the sender is the main form. The navigation window
        /// branch detaches the handler only when the sender is a navigation window.
        /// </summary>
        private static void NavigatorUnloaded(object nav, RoutedEventArgs ea)
        {
            NavigationWindow navigationWindow = nav as NavigationWindow;
            if (navigationWindow != null)
            {
                navigationWindow.Unloaded -= NavigatorUnloaded;
            }

            if (nav is Main main)
            {
                main.RecordingDeviceProvider.Dispose();
            }
        }
        #endregion

        #region Content Manipulation

        /// <summary>
        /// Navigate to the next object in the navigation queue
        /// </summary>
        /// <remarks>If there are no objects in the navigation queue it will end up
        /// clearing the content layer</remarks>
        public static object Navigate()
        {
            // Without the main form or either layer there is nowhere to show anything, so the call
            // is ignored.
            if (m_MainForm == null || m_ContentLayer == null || m_DialogLayer == null) { return null; }
            if (m_NavigationQueue == null || m_ContentLayer == null || m_DialogLayer == null)
            {
                Log.Debug("Navigation", "Navigating");
            }
            else
            {
                Log.Debug("Navigation", "Navigating " +
                    " NavigationQueue.Count=" + m_NavigationQueue.Count.ToString() +
                    " ContentLayer.Children.Count=" + m_ContentLayer.Children.Count.ToString() +
                    " DialogLayer.Children.Count=" + m_DialogLayer.Children.Count.ToString());
            }

            bool ClearedPages;

            // if the next content being navigated to is a dialog, add it to the top of the dialog stack
            // and then return out of this function
            if (m_NavigationQueue != null && m_NavigationQueue.Count > 0)
            {
                // A queued item that implements INavigationDialog goes on top of the dialog stack,
                // the content below is disabled, and the method returns. Dialogs already open and
                // the content page stay as they are.
                object xnext = m_NavigationQueue[0];
                Type dialogClass = xnext.GetType();

                if (xnext is INavigationDialog)
                {
                    m_MainForm.DisableContent();
                    DialogLayer.Children.Add((UIElement)xnext);
                    m_NavigationQueue.RemoveAt(0);
                    // DoEvents lets pending window messages run, so the new dialog is processed
                    // before control returns.
                    System.Windows.Forms.Application.DoEvents();
                    return xnext;
                }
            }

            // ClearedPages records whether the content page was removed in this call; RestorePage
            // may be applied only then.
            ClearedPages = true;

            // With a dialog open, this call closes the top dialog, and the content page is cleared
            // only when something else is queued to replace it. With no dialog open, the content
            // page is always cleared.
            if (IsInDialog)
            {
                ClearedPages = false;
                bool preferencesToRtf = false;
                if (m_DialogLayer != null && m_DialogLayer.Children != null && m_DialogLayer.Children.Count > 0)
                {
                    // Closing a preferences dialog at the bottom of the stack over a run chart
                    // resets the run chart's focus before and after the dialog is removed.
                    if (m_CurrentContentPage != null && m_DialogLayer.Children[0] is DialogControls.PreferencesDialog && m_CurrentContentPage is PageControls.RunChart)
                    {
                        preferencesToRtf = true;
                        ((PageControls.RunChart)m_CurrentContentPage).ResetFocus();
                    }
                }
                ClearTopmostDialog();
                if (m_NavigationQueue != null && m_NavigationQueue.Count > 0)
                {
                    ClearContent();
                }
                if (preferencesToRtf && m_CurrentContentPage is PageControls.RunChart)
                {
                    ((PageControls.RunChart)m_CurrentContentPage).ResetFocus();
                }
            }
            else
            {
                ClearContent();
            }

            if (m_NavigationQueue != null && m_NavigationQueue.Count > 0)
            {
                object xnext = m_NavigationQueue[0];
                Type contentClass = xnext.GetType();

                // Only these page types are placed in the content layer. An item of any other type
                // is neither shown nor removed from the queue.
                if (contentClass == typeof(PageControls.SubjectListControl) ||
                        contentClass == typeof(PageControls.SubjectChartControl) ||
                        contentClass == typeof(PageControls.LandingPage) ||
                        contentClass == typeof(PageControls.RunChart) ||
                        contentClass == typeof(PageControls.SignalsChart) ||
                        contentClass == typeof(PageControls.ReplayChart) ||
                        contentClass == typeof(PageControls.ResponseMagnitudes) ||
                        contentClass == typeof(QuestionEditor.QuestionEditorView))
                {
                    ContentLayer.Children.Add((UIElement)xnext);
                    // The page becomes the current page, takes focus, and leaves the queue.
                    m_CurrentContentPage = xnext;
                    m_NavigationQueue.RemoveAt(0);
                    FocusTopObject();
                    System.Windows.Forms.Application.DoEvents();
                    return xnext;
                }
            }
            else
            {
                // With an empty queue after a clear, a stored RestorePage is used once. A subject
                // profile is rebuilt for the active subject; any other type is just discarded.
                if (ClearedPages && RestorePage != null)
                {
                    object xpage = null;
                    if (RestorePage == typeof(PageControls.SubjectChartControl))
                    {
                        xpage = ShowSubjectProfile(SubjectProvider.ActiveSubject, false);
                    }
                    RestorePage = null;
                    return xpage;
                }
            }

            System.Windows.Forms.Application.DoEvents();
            return null;
        }

        public static void FocusTopObject()
        {
            try
            {
                // The top dialog takes focus before the content page. Failures, such as an object
                // that is not a UIElement, are only logged.
                if (CurrentDialog != null)
                {
                    Global.FocusedElement = (UIElement)CurrentDialog;
                }
                else if (CurrentContentPage != null)
                {
                    Global.FocusedElement = (UIElement)CurrentContentPage;
                }
            }
            catch (Exception exception)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exception.Message + "\n\n" + exception.StackTrace);
            }

        }

        /// <summary>
        /// Clears all dialogs and content
        /// </summary>
        public static void CloseOutAllContent()
        {
            // Removes the top dialog, if there is one, and then the whole content page; dialogs
            // below the top one remain.
            ClearTopmostDialog();
            ClearContent();
        }

        /// <summary>
        /// Clear the content pages
        /// </summary>
        private static void ClearContent()
        {
            if (m_ContentLayer != null && m_ContentLayer.Children != null)
            {
                Log.Debug("Navigation", "Clearing Content");
                // Each child is offered a public Destroy method, found by reflection and invoked
                // with no arguments, and is then removed; types without one are simply removed.
                while (m_ContentLayer.Children.Count > 0)
                {
                    // GetMethod by name alone finds only public methods and throws if the name is
                    // overloaded.
                    MethodInfo destroyMethod = m_ContentLayer.Children[0].GetType().GetMethod("Destroy");
                    if (destroyMethod != null) destroyMethod.Invoke(m_ContentLayer.Children[0], null);
                    m_ContentLayer.Children.RemoveAt(0);
                    System.Windows.Forms.Application.DoEvents();
                }
            }
            // The current page and focus are reset even when the content layer is missing.
            m_CurrentContentPage = null;
            Global.FocusedElement = null;
        }

        public static void RefreshMenuItems()
        {
            if (MainForm != null)
            {
                // Asks the main form to refresh its subject workspace menu items; nothing happens
                // before MainForm is set.
                MainForm.InvalidateSubjectWorkspaceMenuItems();
            }
        }

        /// <summary>
        /// Show a message as a "Toast" on the content area
        /// </summary>
        /// <param name="text">The text of the notification</param>
        /// <param name="type">The type of notification</param>
        public static async void ShowToast(string text, NotificationType type, bool longToast = false)
        {
            // Without a toast container, that is before MainForm is set, the toast is dropped.
            if (ToastNotifications == null)
            {
                return;
            }

            try
            {
                // Move to UI thread if necessary
                if (Application.Current.Dispatcher.CheckAccess() == false)
                {
                    // Off the UI thread, the call is posted back to the dispatcher and returns.
                    // Errors while checking or posting are swallowed, and the toast is then added
                    // on the current thread.
                    Application.Current.Dispatcher.BeginInvoke(new Action<string, NotificationType, bool>(ShowToast), new object[] { text, type, longToast });
                    return;
                }
            }
            catch { }

            // Long toasts stay for 5 seconds, others for 2.
            ToastNotifications.AddNotification(type, text, TimeSpan.FromSeconds(longToast ? 5 : 2));
        }
        #endregion

        #region File Dialog Handling

        /// <summary>
        /// Shows an Open File Dialog
        /// </summary>
        /// <param name="initialPath">The path under which to start looking</param>
        /// <param name="title">The title of the dialog window</param>
        /// <param name="filters">The filters for the files to select from</param>
        /// <returns>The selected file path</returns>
        public static string ShowOpenFileDialog(string initialPath, string title, string filters)
        {
            // Uses the application main window as the owner.
            return ShowOpenFileDialog(Application.Current.MainWindow, initialPath, title, filters);
        }

        /// <summary>
        /// Shows an Open File Dialog
        /// </summary>
        /// <param name="initialPath">The path under which to start looking</param>
        /// <param name="title">The title of the dialog window</param>
        /// <param name="filters">The filters for the files to select from</param>
        /// <param name="owner">Window onto which to block while dialog is shown; if null the active window if used</param> 
        /// <returns>The selected file path</returns>
        public static string ShowOpenFileDialog(Window owner, string initialPath, string title, string filters)
        {
            return ShowOpenFileDialog(owner, initialPath, title, filters, null);
        }

        /// <summary>
        /// Shows an Open File Dialog
        /// </summary>
        /// <param name="initialPath">The path under which to start looking</param>
        /// <param name="title">The title of the dialog window</param>
        /// <param name="filters">The filters for the files to select from</param>
        /// <param name="owner">Window onto which to block while dialog is shown</param>
        /// <param name="defaultExtension">Default file extension</param> 
        /// <returns>The selected file path</returns>
        public static string ShowOpenFileDialog(Window owner, string initialPath, string title, string filters, string defaultExtension)
        { 
            // The WPF dialog is tried first. If it throws, a Windows Forms dialog is shown
            // instead, which starts in the My Computer folder rather than initialPath. Cancelling
            // either dialog returns null.
            try
            {
                try
                {
                    Microsoft.Win32.OpenFileDialog theDialog = new Microsoft.Win32.OpenFileDialog();
                    if (defaultExtension != null)
                        theDialog.DefaultExt = defaultExtension; // when dialog is invoked, if no extension is in path, then append this extension
                    if (filters != null)
                    {
                        theDialog.Filter = filters; // types of files to show in selection box
                        theDialog.FilterIndex = 0; // use the first extension ("type") specified in "filters" by default
                    }
                    if (initialPath != null)
                    {
                        theDialog.InitialDirectory = initialPath;
                    }
                    theDialog.Title = title;
                    theDialog.Multiselect = false;

                    if (theDialog.ShowDialog(owner) == true)
                    {
                        return theDialog.FileName;
                    }
                }
                catch
                {
                    System.Windows.Forms.OpenFileDialog theDialog = new System.Windows.Forms.OpenFileDialog();
                    theDialog.Title = title;

                    if (filters != null)
                    {
                        theDialog.Filter = filters;
                        theDialog.FilterIndex = 0;
                    }

                    if (defaultExtension != null)
                        theDialog.DefaultExt = defaultExtension;

                    theDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

                    theDialog.Multiselect = false;
                    theDialog.SupportMultiDottedExtensions = true;

                    if (theDialog.ShowDialog(new Win32Window(owner)) == System.Windows.Forms.DialogResult.OK)
                    {
                        return theDialog.FileName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions that meet this condition, which tests for a COM exception and two
                // fixed identifiers in the message, are logged and reported in an error dialog,
                // and null is returned. Any other exception is rethrown.
                if (ex is COMException &&
                        ex.Message.Contains("C0B4E2F3-BA21-4773-8DBA-335EC946EB8B") ||
                        ex.Message.Contains("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7"))
                {
                    Log.LogError($"An error occured trying to display a file open dialog ({title})", ex);
                    ShowError(I18n.tr("cpsproi18n_error_desktop_composition_visual_effects"), string.Format("{0} - {1}", title, I18n.tr("cpsproi18n_global__general_error_title")));
                }
                else
                {
                    throw;
                }
            }

            return null;

        }

        /// <summary>
        /// Shows an Open File Dialog with support for multi-select
        /// </summary>
        /// <param name="initialPath">The path under which to start looking</param>
        /// <param name="title">The title of the dialog window</param>
        /// <param name="filters">The filters for the files to select from</param>
        /// <returns>The selected file path</returns>
        public static string[] ShowOpenFileDialogMultiSelect(string initialPath, string title, string filters)
        {
            return ShowOpenFileDialogMultiSelect(Application.Current.MainWindow, initialPath, title, filters);
        }

        /// <summary>
        /// Shows an Open File Dialog with support for multi-select
        /// </summary>
        /// <param name="initialPath">The path under which to start looking</param>
        /// <param name="title">The title of the dialog window</param>
        /// <param name="filters">The filters for the files to select from</param>
        /// <param name="owner">Window onto which to block while dialog is shown; if null the active window if used</param> 
        /// <returns>The selected file path</returns>
        public static string[] ShowOpenFileDialogMultiSelect(Window owner, string initialPath, string title, string filters)
        {
            // Same fallback as ShowOpenFileDialog, but it returns every selected path and takes no
            // default extension.
            try
            {
                try
                {
                    Microsoft.Win32.OpenFileDialog theDialog = new Microsoft.Win32.OpenFileDialog();

                    if (filters != null)
                    {
                        theDialog.Filter = filters;
                        theDialog.FilterIndex = 0;
                    }

                    if (initialPath != null)
                    {
                        theDialog.InitialDirectory = initialPath;
                    }
                    theDialog.Title = title;
                    theDialog.Multiselect = true;

                    if (theDialog.ShowDialog(owner) == true)
                    {
                        return theDialog.FileNames;
                    }
                }
                catch
                {
                    System.Windows.Forms.OpenFileDialog theDialog = new System.Windows.Forms.OpenFileDialog();
                    theDialog.Title = title;

                    if (filters != null)
                    {
                        theDialog.Filter = filters;
                        theDialog.FilterIndex = 0;
                    }

                    theDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);

                    theDialog.Multiselect = true;
                    theDialog.SupportMultiDottedExtensions = true;

                    if (theDialog.ShowDialog(new Win32Window(owner)) == System.Windows.Forms.DialogResult.OK)
                    {
                        return theDialog.FileNames;
                    }
                }
            }
            catch (Exception ex)
            {
                // Same exception handling as in ShowOpenFileDialog.
                if (ex is COMException &&
                        ex.Message.Contains("C0B4E2F3-BA21-4773-8DBA-335EC946EB8B") ||
                        ex.Message.Contains("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7"))
                {
                    Log.LogError($"An error occured trying to display a file open dialog ({title})", ex);
                    ShowError(I18n.tr("cpsproi18n_error_desktop_composition_visual_effects"), string.Format("{0} - {1}", title, I18n.tr("cpsproi18n_global__general_error_title")));
                }
                else
                {
                    throw;
                }
            }

            return null;
        }

        /// <summary>
        /// Shows a Save File Dialog
        /// </summary>
        /// <param name="initialPath">The path under which to start looking</param>
        /// <param name="title">The title of the dialog window</param>
        /// <param name="filters">The filters for the files to select from</param>
        /// <returns>The selected file path</returns>
        public static string ShowSaveFileDialog(string initialPath, string title, string filters)
        {
            // No file name and no default extension are passed.
            return ShowSaveFileDialog(Application.Current.MainWindow, initialPath, title, filters, null, null);
        }

        /// <summary>
        /// Shows a Save File Dialog
        /// </summary>
        /// <param name="initialPath">The path under which to start looking</param>
        /// <param name="title">The title of the dialog window</param>
        /// <param name="filters">The filters for the files to select from</param>
        /// <returns>The selected file path</returns>
        public static string ShowSaveFileDialog(Window owner, string initialPath, string title, string filters, string fileName)
        {
            return ShowSaveFileDialog(owner, initialPath, title, filters, fileName, null);
        }

        /// <summary>
        /// Shows a Save File Dialog
        /// </summary>
        /// <param name="initialPath">The path under which to start looking</param>
        /// <param name="title">The title of the dialog window</param>
        /// <param name="filters">The filters for the files to select from</param>
        /// <param name="owner">Window onto which to block while dialog is shown; if null the active window if used</param> 
        /// <param name="defaultExtension">Default file extension</param> 
        /// <returns>The selected file path</returns>
        public static string ShowSaveFileDialog(Window owner, string initialPath, string title, string filters, string fileName, string defaultExtension)
        { 
            // Same WPF-first, Windows Forms fallback as the open dialogs. The path must exist,
            // overwriting asks for confirmation, and the extension is added when missing.
            try
            {
                try
                {
                    Microsoft.Win32.SaveFileDialog theDialog = new Microsoft.Win32.SaveFileDialog();
                    if (defaultExtension != null)
                        theDialog.DefaultExt = defaultExtension; // when dialog is invoked, if no extension is in path, then append this extension
                    if (filters != null)
                    {
                        theDialog.Filter = filters; // types of files to show in selection box
                        theDialog.FilterIndex = 0; // use the first extension ("type") specified in "filters" by default
                    }
                    if (initialPath != null)
                    {
                        theDialog.InitialDirectory = initialPath;
                    }
                    theDialog.Title = title;
                    theDialog.CheckPathExists = true;
                    theDialog.OverwritePrompt = true;
                    theDialog.AddExtension = true;
                    if (theDialog.FileName != null)
                    {
                        theDialog.FileName = fileName;
                    }

                    // A null owner shows the dialog with no owner window, in both the WPF and the
                    // Windows Forms branch.
                    if (owner != null && theDialog.ShowDialog(owner) == true)
                    {
                        return theDialog.FileName;
                    }
                    if (owner == null && theDialog.ShowDialog() == true)
                    {
                        return theDialog.FileName;
                    }
                }
                catch
                {
                    System.Windows.Forms.SaveFileDialog theDialog = new System.Windows.Forms.SaveFileDialog();
                    theDialog.Title = title;

                    if (filters != null)
                    {
                        theDialog.Filter = filters;
                        theDialog.FilterIndex = 0;
                    }

                    if (defaultExtension != null)
                        theDialog.DefaultExt = defaultExtension;

                    theDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
                    theDialog.SupportMultiDottedExtensions = true;
                    theDialog.CheckPathExists = true;
                    theDialog.OverwritePrompt = true;
                    theDialog.AddExtension = true;
                    if (theDialog.FileName != null)
                        theDialog.FileName = fileName;

                    if (owner != null && theDialog.ShowDialog(new Win32Window(owner)) == System.Windows.Forms.DialogResult.OK)
                    {
                        return theDialog.FileName;
                    }
                    if (owner == null && theDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        return theDialog.FileName;
                    }
                }
            }
            catch (Exception ex)
            {
                // Same exception handling as in the open dialogs.
                if (ex is COMException &&
                        ex.Message.Contains("C0B4E2F3-BA21-4773-8DBA-335EC946EB8B") ||
                        ex.Message.Contains("DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7"))
                {
                    Log.LogError($"An error occured trying to display a file open dialog ({title})", ex);
                    ShowError(I18n.tr("cpsproi18n_error_desktop_composition_visual_effects"), string.Format("{0} - {1}", title, I18n.tr("cpsproi18n_global__general_error_title")));
                }
                else
                {
                    throw;
                }
            }

            return null;
        }
        #endregion

        #region Private Helpers

        /// <summary>
        /// Clear the topmost dialog screens
        /// </summary>
        private static void ClearTopmostDialog()
        {
            // Removes only the last child of the dialog layer, calling Destroy first when it is a
            // navigation dialog. Content is then enabled again even if more dialogs remain below.
            bool clearFocus = false;
            if (m_DialogLayer != null && m_DialogLayer.Children != null && m_DialogLayer.Children.Count > 0)
            {
                Log.Debug("Navigation", "Clearing Topmost Dialog");
                int topLayer = m_DialogLayer.Children.Count - 1;
                UIElement layer = m_DialogLayer.Children[topLayer];
                if (layer is INavigationDialog)
                {
                    ((INavigationDialog)layer).Destroy();
                }
                m_DialogLayer.Children.Remove(layer);

                // in-case the previously focused element is an element of this dialog; 
                // don't refocus on the destroyed element -- this way it doesn't hold onto
                // the resources -- any element on the underlying page which receives focus
                // can fairly cleanly get GCed; whereas you need to ensure dialog elements get
                // cleared out and removed properly
                if (layer is RichTextEditDialog) { clearFocus = true; }
                m_MainForm.EnableContent();
                if (clearFocus) { Global.FocusedElement = null; }
            }
        }

        /// <summary>
        /// The accept button of the NavAway notification has been pressed
        /// </summary>
        private static void NavAwayNotificationDialog_CompleteAccept(object sender, RoutedEventArgs e)
        {
            (sender as NotificationDialog).CompleteAccept -= NavAwayNotificationDialog_CompleteAccept;
            // The handler detaches before navigating, so it runs once. The first Navigate removes
            // this notification. If nothing is queued and no dialog is left, the second clears the
            // content page and may apply RestorePage.
            Navigate();
            Navigate();
        }

        /// <summary>
        /// Replaces each known token wherever it appears, and matching is case sensitive, so
        /// %documents% stays as it is. For example, %TEMPLATES%\acqt.ques with a templates folder
        /// of C:\T becomes C:\T\acqt.ques. Null or empty input is returned unchanged.
        /// </summary>
        private static string ResolvePathPlaceholders(string path)
        {
            string input = path;
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // %Documents% and %PERSONAL% both resolve to the personal documents folder. The
            // templates folder is read from the profile config on each call.
            Dictionary<string, string> replacements = new Dictionary<string, string>
            {
                { "%TEMPLATES%", m_UserProfileManager.CurrentProfile.Config.GetPath("folders.templates") },
                { "%Documents%", Environment.GetFolderPath(Environment.SpecialFolder.Personal) },
                { "%DESKTOP%", Environment.GetFolderPath(Environment.SpecialFolder.Desktop) },
                { "%PICTURES%", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) },
                { "%VIDEOS%", Environment.GetFolderPath(Environment.SpecialFolder.MyVideos) },
                { "%MUSIC%", Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) },
                { "%COMMONDOCUMENTS%", Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) },
                { "%COMMONDESKTOPDIRECTORY%", Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory) },
                { "%COMMONPICTURES%", Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures) },
                { "%COMMONVIDEOS%", Environment.GetFolderPath(Environment.SpecialFolder.CommonVideos) },
                { "%COMMONMUSIC%", Environment.GetFolderPath(Environment.SpecialFolder.CommonMusic) },
                { "%PERSONAL%", Environment.GetFolderPath(Environment.SpecialFolder.Personal) }

            };
            
            foreach (KeyValuePair<string, string> replacement in replacements)
            {
                if(input.Contains(replacement.Key))
                {
                    input = input.Replace(replacement.Key, replacement.Value);
                }
            }
            return input;
        }
        #endregion
    }
}
