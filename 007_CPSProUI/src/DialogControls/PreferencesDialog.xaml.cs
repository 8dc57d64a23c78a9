/*
 * Builds a preferences screen. On load it adds one tree item for each top-level configuration node
 * whose name is on a fixed list. Selecting an item destroys the previous panel, then fills the
 * content area with a newly built panel for that node. The account item is selected on load when
 * it exists, and its panel is shown through the same selection handler. Accept shows a toast,
 * updates exam info, waits briefly, saves the configuration and raises the bubbling CompleteAccept
 * routed event before navigating on. Cancel only raises CompleteCancel. Reset restores the profile
 * configuration from defaults and rebuilds the current panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;
using CPSProUI.i18n;
using Log = CPSProUI.Log;

namespace CPSProUI.DialogControls
{    
    /// <summary>
    /// Interaction logic for PreferencesDialog.xaml
    /// </summary>
    public partial class PreferencesDialog : UserControl, INavigationDialog
    {
        /// <summary>
        /// Routed Event Holder
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept",
                    RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PreferencesDialog));
        /// <summary>
        /// Routed Event Holder
        /// </summary>
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel",
                    RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PreferencesDialog));

        /// <summary>
        /// Event Handler for CompleteAccept
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            // The CLR event wraps the routed event, so handlers can also be attached on ancestors
            // that receive it as it bubbles.
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        /// <summary>
        /// The panel currently shown, kept so the next selection can call its Destroy before
        /// replacing it.
        /// </summary>
        private Controls.PreferencesPanelBase m_lastSelectOptionsSection = null;
        /// <summary>
        /// The item behind the shown panel; the reset handler uses it to rebuild that panel.
        /// </summary>
        private TreeViewItem m_currentItem;
        private readonly Prinonia.Core.UserProfileManager m_profileManager;
        private readonly Services.IPolygraphDeviceService m_polygraphDeviceService;
        private Providers.LocalApplicationSettingsProvider m_localApplicationSettingsProvider;
        private CPSProUI.PolygraphReports.ApiClient m_polygraphReportsApiClient;

        public PreferencesDialog(
            Prinonia.Core.UserProfileManager profileManager,
            Services.IPolygraphDeviceService polygraphDeviceService,
            Providers.LocalApplicationSettingsProvider localApplicationSettingsProvider,
            CPSProUI.PolygraphReports.ApiClient polygraphReportsApiClient)
        {
            m_profileManager = profileManager;
            m_polygraphDeviceService = polygraphDeviceService;
            m_localApplicationSettingsProvider = localApplicationSettingsProvider;
            m_polygraphReportsApiClient = polygraphReportsApiClient;
            InitializeComponent();
        }

        private string formatTitle(string title)
        {
            // Null or empty gives an empty header. Otherwise the title becomes a translation key;
            // for example, a path of "email" looks up "cpsproi18n_pref--email".
            if (title == null || title == String.Empty)
                return "";

            var key = "cpsproi18n_pref--" + title;
            return I18n.tr(key);
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Only configuration nodes named here get a tree item; any other top-level node is
            // skipped.
            string[] nodeNames = new string[]
            {
                "folders",
                "channels",
                "devices",
                "annotations",
                "scoring",
                "question-intervals",
                "questions-sequences",
                "user-measurements",
                "subject-information",
                "audio-video",
                "examiner",
                "email",
                "styling",
                "ui-flags",
                "printing",
                "account",
                "reporting"
            };

            // BinarySearch below needs a sorted array, and both calls use the default string
            // comparer, so the list above can be written in any order; matching is case-sensitive.
            Array.Sort(nodeNames);


            // Without the tree there is nowhere to add items, so loading stops here.
            if (this.theTreeView == null)
                return;

            UIHelpers.ApplyScrollbarStyle(this.theTreeView, this);
            UIHelpers.ApplyScrollbarStyle(this.theScrollView, this);

            //load preferences             
            try
            {
                TreeViewItem accountTab = null;
                // Get our configuration and loop the top level nodes
                
                // We need to clear the container
                this.thePrefContent.Children.Clear();
                // Top-level nodes come from the active configuration; a null result leaves the
                // tree without items.
                Prinonia.Core.Config.IConfigNode[] children = Providers.ActiveConfigProvider.Instance.GetChildren();
                if (children != null)
                {
                    foreach (Prinonia.Core.Config.IConfigNode iChildNode in children)
                    {
                        string nodeName = iChildNode.Name;

                        // A non-negative result means the name is on the list.
                        if (Array.BinarySearch(nodeNames, nodeName) >= 0)
                        {
                            TreeViewItem newitem = new TreeViewItem();

                            // The config node is kept in Tag, and the selection handler reads it
                            // back to choose and fill the panel.
                            newitem.Tag = iChildNode;
                            newitem.Header = formatTitle(iChildNode.GetNodePath());
                            this.theTreeView.Items.Add(newitem);
                            newitem.Selected += new RoutedEventHandler(newitem_Selected);

                            // Compared case-insensitively, unlike the case-sensitive list lookup
                            // above.
                            if (String.Compare(nodeName, "account", true) == 0)
                            {
                                accountTab = newitem;
                            }                            
                        }                        
                    }
                }

                // Account is the entry point, then we fire the node settings
                if (accountTab != null)
                    accountTab.IsSelected = true;
            }
            catch (Exception exception)
            {
                Log.LogError("Error Occured Loading Preferences Dialog", exception);
                // The exception message and stack trace are formatted into the error dialog text.
                NavigationManager.ShowError(string.Format(I18n.tr("cpsproi18n_general_dialog_error_message"), exception.Message, exception.StackTrace),
                    I18n.tr("cpsproi18n_pref_dialog_error_dialog_title"));
            }

           
        }

        public void Destroy()
        {
            // Removes the shown panel from the content area when the XAML element exists.
            if(this.thePrefContent != null)
            {
                this.thePrefContent.Children.Clear();
            }
        }

        /// <summary>
        /// complete accept event
        /// </summary>
        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Event Handler for CompleteCancel
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        /// <summary>
        /// Cancel option
        /// </summary>
        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }


        /// <summary>
        /// Declared async void so the click can await the delay; the toast appears before anything
        /// is saved.
        /// </summary>
        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            //need to show the alert that rpeferences were accpeted
            NavigationManager.ShowToast(I18n.tr("cpsproi18n_preferences_saved_notification"), Prinonia.Controls.NotificationType.Success, false);

            // Update the exam info because it piggyback off the Global Preferences
            Prinonia.Media.MediaHelper.UpdateExamInfo();
            // Exam info is updated first, then a 500 ms pause, then the configuration is saved
            // with argument false.
            await Task.Delay(TimeSpan.FromMilliseconds(500));

            // Save our preferences to the Disk
            Global.SaveConfiguration(false);
            // CompleteAccept reaches its listeners before navigation continues.
            RaiseCompleteAcceptEvent();
            
           
            //continue wizard
            NavigationManager.Navigate();

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel saves nothing; it only raises CompleteCancel.
            RaiseCompleteCancelEvent();
        }

        private void theNotice_CompleteAccept(object sender, RoutedEventArgs e)
        {
            // The handler detaches itself only when the sender's type is exactly
            // NotificationDialog, not a subclass; it navigates in every case.
            if (sender != null && sender.GetType() == typeof(NotificationDialog))
            {
                ((NotificationDialog)sender).CompleteAccept -= new RoutedEventHandler(theNotice_CompleteAccept);
            }

            //continue wizard
            NavigationManager.Navigate();
        }

        void newitem_Selected(object sender, RoutedEventArgs e)
        {
            // Inform the past selected panel to destroy itself.
            if (this.m_lastSelectOptionsSection != null)
            {
                // The previous panel is destroyed and cleared before a new one is built, so at
                // most one panel is live.
                this.m_lastSelectOptionsSection.Destroy();
                this.m_lastSelectOptionsSection = null;
            }

            TreeViewItem newItem = sender as TreeViewItem;
            m_currentItem = newItem;

            // Null when the sender isn't a TreeViewItem or its Tag holds no config node; such a
            // selection shows a generic PreferenceList.
            var node = newItem?.Tag as Prinonia.Core.Config.IConfigNode;
            Controls.PreferencesPanelBase node_panel = null;
            
            if (node == null)
            {
                node_panel = new Controls.PreferenceList(m_profileManager);
            }
            else
            {
                // Listed names without a case here (folders, question-intervals and examiner) fall
                // to the default PreferenceList.
                switch (node.Name)
                {
                    case "account":
                        node_panel = new Controls.AccountPreferencesPanel(m_profileManager);
                        break;
                    case "audio-video":
                        node_panel = new Controls.AudioVideoPreferencesPanel(m_profileManager);
                        break;
                    case "annotations":
                        node_panel = new Controls.AnnotationOptions(m_profileManager);
                        break;
                    case "subject-information":
                        node_panel = new Controls.SubjectAdditionalOptionsItemsPanel(m_profileManager);
                        break;
                    case "email":
                        node_panel = new Controls.EmailOptions(m_profileManager);
                        break;
                    case "styling":
                        node_panel = new Controls.StylingPreferencesPanel(m_profileManager);
                        break;
                    case "ui-flags":
                        node_panel = new Controls.UIFlagsOptions(m_profileManager);
                        break;
                    case "user-measurements":
                        node_panel = new Controls.UserMeasurementsOptions(m_profileManager);
                        break;
                    case "printing":
                        node_panel = new Controls.PrintingPreferencesPanel(m_profileManager);
                        break;
                    case "reporting":
                        // The reporting panel also gets the local settings provider and the
                        // reports API client.
                        node_panel = new ReportingPreferencesPanel(m_profileManager, m_localApplicationSettingsProvider, m_polygraphReportsApiClient);
                        break;
                    case "channels":
                        node_panel = new Controls.ChannelsPreferencesPanel(m_profileManager);
                        break;
                    case "devices":
                        // Each devices panel gets its own new RecordingDeviceProvider over the
                        // shared device service.
                        node_panel = new Controls.DevicesPreferencesPanel(m_profileManager, new Providers.RecordingDeviceProvider(m_polygraphDeviceService));
                        // The Unloaded hook disposes that provider when the panel leaves the
                        // visual tree.
                        node_panel.Unloaded += DevicesPreferencesPanelUnloaded;
                        break;
                    case "questions-sequences":
                        node_panel = new Controls.QuestionsAndSequencesPreferencesPanel(m_profileManager);
                        break;
                    case "scoring":
                        node_panel = new Controls.ScoringPreferencesPanel(m_profileManager);
                        break;
                    default:
                        node_panel = new Controls.PreferenceList(m_profileManager);
                        break;
                }
            }

            // Node is set after construction and stays null in the fallback case.
            node_panel.Node = node;
            // The content area ends up holding only the new panel, which is remembered for the
            // next Destroy.
            this.thePrefContent.Children.Clear();
            this.thePrefContent.Children.Add(node_panel);
            m_lastSelectOptionsSection = node_panel;
        }

        /// <summary>
        /// Static, so the subscription holds no reference to the dialog; unsubscribing before
        /// disposing keeps a later Unloaded from disposing the provider again.
        /// </summary>
        private static void DevicesPreferencesPanelUnloaded(object o, RoutedEventArgs ea)
        {
            if (o is Controls.DevicesPreferencesPanel devicesPreferencesPanel)
            {
                devicesPreferencesPanel.Unloaded -= DevicesPreferencesPanelUnloaded;
                devicesPreferencesPanel.RecordingDeviceProvider.Dispose();
            }
        }

        private void btnResetAllPreferences_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is reset unless the user answers Yes.
            var msgResult = NavigationManager.ShowConfirmation("confirmation-dialogs.reset-all-preferences");
            if(msgResult == Controls.ModalDialogConfirmationMessage.Result.Yes)
            {
                ((Prinonia.Core.Config.IConfigNode)this.m_profileManager.CurrentProfile.Config).RestoreFromDefault(true, m_profileManager.GetDefaultConfig(null));

                // After the restore above, rerunning the selection handler for the current item
                // rebuilds its panel so it shows the restored values; the handler ignores the
                // event args.
                if (this.m_currentItem != null)
                {
                    newitem_Selected(m_currentItem, new RoutedEventArgs());
                }
            }
        }
    }
}
