/*
 * Shows and edits the current user profile's name and four examiner settings in a preferences
 * panel. The name is mirrored in dependency properties. When the stored name is empty, the panel
 * shows a translated placeholder and IsProfileUnnamed is true. Whenever ActiveProfileName changes,
 * its callback writes the name back to the current profile, storing an empty string while that
 * flag is set. While loaded, the panel receives current-profile change notifications through
 * WeakEventNotification, which refresh all three properties, and each new settings node rebinds
 * the examiner boxes two-way to its children.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Prinonia.Core;
using DNQ.Events;
using CPSProUI.i18n;

namespace CPSProUI.Controls
{
    /// <summary>
    /// Interaction logic for account preferences
    /// </summary>
    public partial class AccountPreferencesPanel : PreferencesPanelBase, IWeakEventTarget
    {
        /// <summary>
        /// Holds the current profile's ID. It is set at construction and on each profile change,
        /// and this class never writes it back anywhere.
        /// </summary>
        public static DependencyProperty ActiveProfileIDProperty = DependencyProperty.Register("ActiveProfileID", typeof(string), typeof(AccountPreferencesPanel), new FrameworkPropertyMetadata(null));
        public string ActiveProfileID
        {
            get { return (string)GetValue(ActiveProfileIDProperty); }
            set { SetValue(ActiveProfileIDProperty, value); }
        }

        /// <summary>
        /// The name as displayed, which may be the translated placeholder rather than the stored
        /// name.
        /// </summary>
        public static DependencyProperty ActiveProfileNameProperty = DependencyProperty.Register("ActiveProfileName", typeof(string), typeof(AccountPreferencesPanel), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, new PropertyChangedCallback(OnActiveProfileNamePropertyChanged)));

        public string ActiveProfileName
        {
            get { return (string)GetValue(ActiveProfileNameProperty); }
            set { SetValue(ActiveProfileNameProperty, value); }
        }

        /// <summary>
        /// Runs only when ActiveProfileName actually changes value, and pushes it into the current
        /// profile. Because it reads IsProfileUnnamed, the flag must be current before
        /// ActiveProfileName is assigned. With the flag true, showing the placeholder stores "" on
        /// the profile, so the placeholder text itself is never saved as the name.
        /// </summary>
        protected static void OnActiveProfileNamePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AccountPreferencesPanel ctrl = d as AccountPreferencesPanel;

            if (ctrl != null)
            {
                ctrl.UserProfileManager.CurrentProfile.Name = ctrl.IsProfileUnnamed ? "" : ctrl.ActiveProfileName;
            }
        }

        /// <summary>
        /// True when there is no real name: the stored name is null or empty, or the edit box is
        /// empty or holds exactly the placeholder. Changing it writes nothing by itself.
        /// </summary>
        public static DependencyProperty IsProfileUnnamedProperty = DependencyProperty.Register("IsProfileUnnamed", typeof(bool), typeof(AccountPreferencesPanel), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        public bool IsProfileUnnamed
        {
            get { return (bool)GetValue(IsProfileUnnamedProperty); }
            set { SetValue(IsProfileUnnamedProperty, value); }
        }

        /// <summary>
        /// DO NOT USE!
        /// </summary>
        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public AccountPreferencesPanel()
            : this(null)
        {
        }

        /// <summary>
        /// Looked up once per panel and compared verbatim in txtProfileName_TextChanged.
        /// </summary>
        private readonly string _translatedUnnamedProfileText;

        public AccountPreferencesPanel(UserProfileManager profileManager)
            : base(profileManager)
        {
            InitializeComponent();

            _translatedUnnamedProfileText = I18n.tr("cpsproi18n_pref--account_profile_unnamed");
            ActiveProfileID = profileManager.CurrentProfile.ProfileID;
            // Trace: with a stored name "Lab", this sets "Lab" and the callback, still seeing the
            // flag false, writes "Lab" back unchanged. With an empty stored name, the callback
            // writes "" here, then the flag becomes true before the placeholder is assigned, so
            // the callback stores "" again rather than the placeholder.
            ActiveProfileName = profileManager.CurrentProfile.Name;
            IsProfileUnnamed = String.IsNullOrEmpty(profileManager.CurrentProfile.Name);
            if (IsProfileUnnamed)
            {
                ActiveProfileName = _translatedUnnamedProfileText;
            }

            // Subscribing on Loaded and unsubscribing on Unloaded means a panel taken out of the
            // tree stops getting profile changes and is subscribed again if it is loaded again.
            this.Loaded += HandleControlLoaded;
            this.Unloaded += HandleControlUnloaded;
        }

        private void HandleControlLoaded(object sender, RoutedEventArgs e)
        {
            Helper.TryAttachEvent(UserProfileManager.CurrentProfileChangedNotifier, UserProfileManager.CurrentProfileChangedEvent, this);
        }

        private void HandleControlUnloaded(object sender, RoutedEventArgs e)
        {
            Helper.TryDetachEvent(UserProfileManager.CurrentProfileChangedNotifier, UserProfileManager.CurrentProfileChangedEvent, this);
        }

        /// <summary>
        /// Refreshes ID, flag and name from whichever profile is current now.
        /// </summary>
        private void HandleSelectedUserProfileChanged(object oldProfile)
        {
            ActiveProfileID = UserProfileManager.CurrentProfile.ProfileID;
            // The flag is set first, as the name's change callback reads it to write the name back.
            IsProfileUnnamed = String.IsNullOrEmpty(UserProfileManager.CurrentProfile.Name);
            ActiveProfileName = IsProfileUnnamed ? _translatedUnnamedProfileText : UserProfileManager.CurrentProfile.Name;
        }

        public override void Destroy()
        {
        }

        //
        // dependency property callbacks...
        //

        protected override void OnNodeChanged(DependencyPropertyChangedEventArgs e)
        {
            // With no node there is nothing to bind, and the boxes keep whatever bindings they
            // already have.
            if (this.Node == null)
                return;

            // The examiner fields edit the account node's settings directly.
            BindToNode(txtExaminerName, "examiner-name");
            BindToNode(txtExaminerEmail, "examiner-email");
            BindToNode(txtExaminerPhone, "examiner-phone");
            BindToNode(txtExaminerOrganization, "examiner-organization");
        }

        /// <summary>
        /// Binds the box's Text two-way to the named child's Value. If that child does not exist,
        /// the box gets no new binding. TextBox.Text's default update trigger is LostFocus, so
        /// edits reach the node when the box loses focus.
        /// </summary>
        private void BindToNode(TextBox textBox, string nodeName)
        {
            var node = this.Node.GetNode(nodeName);
            if (node != null)
            {
                textBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding("Value") { Source = node, Mode = System.Windows.Data.BindingMode.TwoWay });
            }
        }

        private void root_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void txtProfileName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Recomputed on every keystroke, so clearing the box or typing the placeholder exactly
            // both count as unnamed. The comparison is ordinal and case-sensitive.
            IsProfileUnnamed = String.IsNullOrEmpty(txtProfileName.Text) || String.Equals(txtProfileName.Text, _translatedUnnamedProfileText);
        }

        private void txtProfileName_GotFocus(object sender, RoutedEventArgs e)
        {
            // With the flag true, assigning "" also makes the callback store "" on the profile.
            if (IsProfileUnnamed)
            {
                // clear the default name so the user can enter a new one
                ActiveProfileName = "";
            }
        }

        private void txtProfileName_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsProfileUnnamed)
            {
                // the user left the name blank, which presents a problem because
                // we can't persist an empty profile name, so detect that, and set
                // the default name.
                ActiveProfileName = _translatedUnnamedProfileText;
            }
            else
            {
                // need to explicitly set the name on the current profile, because
                // it isn't bound directly to the current profile (since we need to
                // do the extra "unnamed profile" UI).
                UserProfileManager.CurrentProfile.Name = txtProfileName.Text;
            }
        }

        private void btnManageProfiles_Click(object sender, RoutedEventArgs e)
        {
            NavigationManager.ShowManageProfilesDialog();
        }

        #region IWeakEventTarget Members

        /// <summary>
        /// Fixed identifier for this panel as a weak event target.
        /// </summary>
        public IComparable TargetFriendlyID
        {
            get
            {
                return "AccountPreferencesPanel";
            }
        }

        public void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args)
        {
            // Only the current-profile change event is handled; any other event name is ignored.
            if (eventName == UserProfileManager.CurrentProfileChangedEvent)
            {
                HandleSelectedUserProfileChanged(args.RealSource);
            }
        }

        #endregion
    }
}
