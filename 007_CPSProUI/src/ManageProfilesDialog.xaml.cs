/*
 * Shows the profile manager's user profiles in an observable list that is bound when the control
 * loads, and lets the user create, delete and activate profiles. New profiles come from the
 * manager and are added to the list. Deleting a profile removes its folder under the manager's
 * profiles directory, then drops the item from the list. Activating a profile disables the
 * controls, closes open content, saves the outgoing profile's config, selects the new profile,
 * saves application settings, refreshes descriptors and returns to the subject list. Accept saves
 * every profile config marked dirty, then closes the dialog and raises CompleteAccept. Cancel
 * raises CompleteCancel and then closes.
 */
using CPSProUI.i18n;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using CPSProUI.Providers;
using CPSProUI.DialogControls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ManageProfilesDialog.xaml
    /// </summary>
    public partial class ManageProfilesDialog : UserControl, INavigationDialog
    {
        /// <summary>
        /// Set once in the constructor. It supplies the profile list and the profiles directory,
        /// and it creates and selects profiles for every handler below.
        /// </summary>
        private readonly Prinonia.Core.UserProfileManager m_profileManager = null;

        private int unnamedProfileNumber = 1;
        /// <summary>
        /// Bound to lstProfiles in root_Loaded. Because it is an ObservableCollection, each Add or
        /// Remove made by the handlers below updates the list on screen without rebinding.
        /// </summary>
        private ObservableCollection<ManageProfilesListItemProvider> _profiles = new ObservableCollection<ManageProfilesListItemProvider>();

        public ManageProfilesDialog(Prinonia.Core.UserProfileManager profileManager)
        {
            this.m_profileManager = profileManager;

            InitializeComponent();

            // Replaces the empty default that HeaderProperty registers, so the dialog title is the
            // translated text from the moment the control is constructed.
            this.Header = I18n.tr("cpsproi18n_manage_profiles_dialog_title");
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding and fill happen on Loaded rather than in the constructor, so the list
            // reflects the manager's profiles as they are each time the control is loaded.
            lstProfiles.ItemsSource = _profiles;
            GetProfiles();
        }

        private void GetProfiles()
        {
            // Clearing first keeps a second Loaded event from listing every profile twice.
            _profiles.Clear();

            // Now get all the other profiles
            foreach (Prinonia.Core.UserProfile userProfile in m_profileManager.GetProfiles())
            {
                // Each profile is wrapped in a provider. The delete and activate handlers later
                // recover that provider from the clicked element's DataContext.
                _profiles.Add(new ManageProfilesListItemProvider(userProfile));
            }
        }

        private FrameworkElement GenerateUIForUserProfile(Prinonia.Core.UserProfile up, ref int unnamedProfileNumber)
        {
            // Make the background for the item
            LinearGradientBrush bg = new LinearGradientBrush(
                Color.FromArgb(128, 228, 228, 228), // 100% MIDPOINT,
                Color.FromArgb(228, 250, 250, 250), // 80% MIDPOINT,
                -90
            );
            Border b = new Border()
            {
                BorderThickness = new Thickness(1),
                Background = bg,
                BorderBrush = Brushes.LightGray,
                CornerRadius = new CornerRadius(2)
            };

            Grid g = new Grid();
            g.Tag = up.ProfileID;

            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            b.Child = g;

            // The stack panel will display the name of the user profile and its
            // ID number
            StackPanel pnl = new StackPanel();
            pnl.SetValue(Grid.ColumnProperty, 0);
            pnl.Orientation = Orientation.Vertical;
            pnl.HorizontalAlignment = HorizontalAlignment.Left;

            // Add a delete profile button
            Button btnDelete = new Button();
            btnDelete.Style = (Style)FindResource("StatusBarButton");
            btnDelete.Content = I18n.tr("cpsproi18n_manage_profiles_dialog_delete_profile_button_text");
            btnDelete.SetValue(Grid.ColumnProperty, 1);
            btnDelete.VerticalAlignment = VerticalAlignment.Center;
            btnDelete.Tag = up.ProfileID;
            btnDelete.Click += btnDelete_Click;

            g.Children.Add(pnl);
            g.Children.Add(btnDelete);

            // The profile name
            Label lblName = new Label();
            lblName.Content = (string.IsNullOrEmpty(up.Name) ? string.Format("{0} - #{1}", I18n.tr("cpsproi18n_pref--account_profile_unnamed"), unnamedProfileNumber++) : up.Name);
            lblName.FontSize = 12;
            lblName.FontWeight = FontWeights.Bold;
            lblName.Margin = new Thickness(5, 3, 5, 2);

            pnl.Children.Add(lblName);

            // Show the Profile IDs
            Label lblProfileId = new Label();
            lblProfileId.Content = up.ProfileID;
            lblProfileId.FontSize = 10;
            lblProfileId.Foreground = Brushes.DimGray;
            lblProfileId.Margin = new Thickness(5, 2, 5, 3);

            pnl.Children.Add(lblProfileId);

            return b;
        }

        void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn is null)
                return;

            string profileID = (string)btn.Tag;

            // Figure out which item is being deleted
            DependencyObject item = btn;
            while (VisualTreeHelper.GetParent(item) != this.lstProfiles)
            {
                if (item is null)
                    break;
                item = VisualTreeHelper.GetParent(item);
            }

            if (item is UIElement)
            {
                try
                {
                    Directory.Delete(System.IO.Path.Combine(m_profileManager.GetProfilesDir(), profileID), true);
                }
                catch (Exception ex)
                {
                    string errMessage = I18n.tr("cpsproi18n_manage_profiles_error_deleting_profile", profileID);
                    Log.LogError(errMessage, ex);
                    MessageBox.Show(errMessage, I18n.tr("cpsproi18n_global__general_error_title"), MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
        }

        #region INavigationDialog Members

        public void Destroy()
        {
            
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        /// <summary>
        /// The default is an empty string, so a Header that has never been assigned reads as ""
        /// rather than null.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(ManageProfilesDialog), new FrameworkPropertyMetadata("",
                FrameworkPropertyMetadataOptions.None));

        public bool ControlsEnabled
        {
            get { return (bool)GetValue(ControlsEnabledProperty); }
            set { SetValue(ControlsEnabledProperty, value); }
        }
        /// <summary>
        /// The default is true. chkIsActiveProfile_Checked holds it at false while a profile switch
        /// runs and sets it back to true at the end.
        /// </summary>
        public static readonly DependencyProperty ControlsEnabledProperty =
            DependencyProperty.Register("ControlsEnabled", typeof(bool), typeof(ManageProfilesDialog), new FrameworkPropertyMetadata(true,
                FrameworkPropertyMetadataOptions.None));

        public event RoutedEventHandler CompleteAccept
        {
            add
            {
                this.AddHandler(CompleteAcceptEvent, value);
            }
            remove
            {
                this.RemoveHandler(CompleteAcceptEvent, value);
            }
        }

        /// <summary>
        /// The event bubbles, so handlers attached to elements that enclose the dialog receive it
        /// after this control raises it.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent =
            EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ManageProfilesDialog));

        private void RaiseCompleteAcceptEvent()
        {
            var e = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(e);
        }

        /// <summary>
        /// The order is: save the configs, navigate away, then raise CompleteAccept. Handlers of
        /// the event therefore run after the profile configs are already on disk.
        /// </summary>
        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // A title edited here changes that profile's config; save every profile that changed.
            foreach (ManageProfilesListItemProvider profile in _profiles)
            {
                try
                {
                    // Only configs marked dirty are written, so accepting without edits performs
                    // no saves.
                    if (profile.Profile.Config.IsDirty)
                        profile.Profile.Config.Save();
                }
                catch (Exception ex)
                {
                    // A failed save is only logged. The loop goes on to the remaining profiles,
                    // and the dialog still closes and raises CompleteAccept.
                    Log.LogError("Error saving config.xml of profile " + profile.ProfileID, ex);
                }
            }

            // Close this dialog
            NavigationManager.Navigate();

            // Now raise the CompleteAccept event
            RaiseCompleteAcceptEvent();
        }

        public event RoutedEventHandler CompleteCancel
        {
            add
            {
                this.AddHandler(CompleteCancelEvent, value);
            }
            remove
            {
                this.RemoveHandler(CompleteCancelEvent, value);
            }
        }

        public static readonly RoutedEvent CompleteCancelEvent =
            EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ManageProfilesDialog));

        private void RaiseCompleteCancelEvent()
        {
            var e = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(e);
        }

        /// <summary>
        /// Unlike accept, this raises the event before navigating away and saves nothing. Dirty
        /// profile configs are left unsaved by this path.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Raise the CompleteCancel event
            RaiseCompleteCancelEvent();

            // Now close this dialog
            NavigationManager.Navigate();
        }

        #endregion

        private void btnNewProfile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If creation throws, the catch below logs the error and shows an error toast, and
                // the list is left unchanged.
                Prinonia.Core.UserProfile newUserProfile = m_profileManager.CreateNewProfile();

                // The item is added only after CreateNewProfile returns, so the list never shows a
                // profile that the manager failed to create.
                _profiles.Add(new ManageProfilesListItemProvider(newUserProfile));
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_new_user_profile_notification"), Prinonia.Controls.NotificationType.Information);
            }
            catch (Exception ex)
            {
                Log.LogError("There was an error creating a new user profile.", ex);
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_manage_profiles_cannot_create_profile_message"), Prinonia.Controls.NotificationType.Error);
            }
        }

        private void btnDeleteProfile_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = e.OriginalSource as FrameworkElement;

            // OriginalSource is the element that was actually clicked. Inside a list item its
            // DataContext is that item's provider. Any other DataContext makes the handler do
            // nothing.
            ManageProfilesListItemProvider profileProvider = btn.DataContext as ManageProfilesListItemProvider;
            if (profileProvider != null)
            {
                try
                {
                    // Deletes the folder named by ProfileID under the profiles directory,
                    // including all its contents. The item is removed from the list only if this
                    // succeeds, so after a failure the profile stays listed and an error toast is
                    // shown.
                    Directory.Delete(System.IO.Path.Combine(m_profileManager.GetProfilesDir(), profileProvider.ProfileID), true);
                    _profiles.Remove(profileProvider);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_user_profile_deleted_notification"), Prinonia.Controls.NotificationType.Information);
                }
                catch (Exception ex)
                {
                    Log.LogError(string.Format("There was an error deleting the profile {0}", profileProvider.ProfileID), ex);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_manage_profiles_cannot_delete_profile_message"), Prinonia.Controls.NotificationType.Error);
                }
            }
        }

        /// <summary>
        /// Handle the chkIsActiveProfile_Checked Event.
        /// </summary>
        /// <param name="sender">The object where the event handler is attached.</param>
        /// <param name="e">The event data.</param>
        private async void chkIsActiveProfile_Checked(object sender, RoutedEventArgs e)
        {
            FrameworkElement btn = e.OriginalSource as FrameworkElement;

            // As in the delete handler, the provider of the checked item is read from the
            // DataContext of the element that raised the event.
            ManageProfilesListItemProvider profileProvider = btn.DataContext as ManageProfilesListItemProvider;
            if (profileProvider != null)
            {
                // Turned off for the whole switch, which spans an await, and turned back on as the
                // final step below.
                ControlsEnabled = false;   // Disable the controls
                // The toast is shown first, and the 200 ms delay that follows gives it a chance to
                // appear before the closing and saving work runs.
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_manage_profiles_active_profile_changed_message"), Prinonia.Controls.NotificationType.Information);

                // Give the toast time to appear
                await Task.Delay(TimeSpan.FromMilliseconds(200));

                // Unselect any selected subject
                if (SubjectProvider.ActiveSubject != null)
                    SubjectProvider.ActiveSubject = null;

                // Clean up all work in progress
                NavigationManager.CloseOutAllContent();

                // Save the current configuration
                try
                {
                    // This runs before SelectProfile, while CurrentProfile is still the profile
                    // being left, so that profile's dirty config is the one that gets written.
                    if (m_profileManager.CurrentProfile.Config.IsDirty)
                    {
                        m_profileManager.CurrentProfile.Config.Save();
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    // An access-denied error and any other exception are both only logged. Either
                    // way the switch continues and the new profile is selected.
                    Log.LogError("Access denied saving config.xml", ex);
                }
                catch (Exception ex)
                {
                    Log.LogError("Error saving config.xml", ex);
                }

                // Change the internal current profile to be the one we've
                // dynamically loaded
                m_profileManager.SelectProfile(profileProvider.Profile);

                // Saved after SelectProfile, so the application settings write happens once the
                // new selection has been made. A failure is logged and the switch continues.
                try
                {
                    // Save the change to the application configuration file
                    LocalApplicationSettingsProvider.Instance.Save();
                }
                catch (Exception ex)
                {
                    Log.LogError("Error Saving To Application Configuration File", ex);
                }

                //Update any locally held data on the UIContext
                ActiveConfigProvider.Instance.UpdateDescriptors();

                // Restart at the subject list
                NavigationManager.ShowSubjectList(null);
                // Controls come back on only after the subject list has been shown for the new
                // profile.
                ControlsEnabled = true;
            }
        }
    }
}
