using System;
using System.Windows;
using DNQ.Events;
using CPSProUI.i18n;
using Prinonia.Core;

namespace CPSProUI.Providers
{
    /// <summary>
    /// Class that is sourced in the items source for the Manage Profiles list
    /// </summary>
    public class ManageProfilesListItemProvider : DependencyObject, IWeakEventTarget
    {
        /// <summary>
        /// Resolved once when the type is first used, so a later change of UI language does not
        /// update this placeholder; the title callback compares against this same string.
        /// </summary>
        private static string UnnamedProfileText = I18n.tr("cpsproi18n_pref--account_profile_unnamed");

        #region private backing field members

        private UserProfile _userProfile;

        #endregion //private backing fields

        #region dependency properties

        public static DependencyProperty ProfileTitleProperty = DependencyProperty.Register("ProfileTitle", typeof(string), typeof(ManageProfilesListItemProvider), new PropertyMetadata(string.Empty, ProfileTitlePropertyChanged));
        public static DependencyProperty ProfileIDProperty = DependencyProperty.Register("ProfileID", typeof(string), typeof(ManageProfilesListItemProvider), new PropertyMetadata(string.Empty));
        public static DependencyProperty IsActiveProfileProperty = DependencyProperty.Register("IsActiveProfile", typeof(bool), typeof(ManageProfilesListItemProvider), new PropertyMetadata(false));
        public static DependencyProperty CanDeleteProperty = DependencyProperty.Register("CanDelete", typeof(bool), typeof(ManageProfilesListItemProvider), new PropertyMetadata(true));

        #endregion //dependency properties

        #region constructors and destructors

        /// <summary>
        /// C'tor for the <see cref="ManageProfilesListItemProvider"/> class.
        /// </summary>
        public ManageProfilesListItemProvider(UserProfile userProfile)
            : base()
        {
            // Subscribes before the fields are set; the handler reads _userProfile, so a
            // notification arriving during construction would see it null.
            DNQ.Events.Helper.TryAttachEvent(Global.UserProfileManager.CurrentProfileChangedNotifier, UserProfileManager.CurrentProfileChangedEvent, this);
            
            _userProfile = userProfile;
            // Setting ProfileTitle fires ProfileTitlePropertyChanged, which writes back into
            // _userProfile.Name; an unnamed profile shows the placeholder but its stored name
            // stays empty.
            ProfileTitle = (string.IsNullOrEmpty(_userProfile.Name)) ? UnnamedProfileText : _userProfile.Name;
            ProfileID = _userProfile.ProfileID;
            // A profile counts as active only when both the ID and the directory match the current
            // profile, so two profiles sharing an ID in different directories are told apart.
            IsActiveProfile = _userProfile.ProfileID == Global.UserProfileManager.CurrentProfile.ProfileID && _userProfile.ProfileDir == Global.UserProfileManager.CurrentProfile.ProfileDir;
            // The active profile can never be deleted from this list; this flag must be recomputed
            // whenever IsActiveProfile changes.
            CanDelete = !IsActiveProfile;
        }

        #endregion //constructors and destructors
               
        #region private methods

        /// <summary>
        /// The old profile passed in is not used; the active state is recomputed against whatever
        /// profile is current now.
        /// </summary>
        private void HandleCurrentUserProfileChangedEvent(object oldProfile)
        {
            IsActiveProfile = _userProfile.ProfileID == Global.UserProfileManager.CurrentProfile.ProfileID && _userProfile.ProfileDir == Global.UserProfileManager.CurrentProfile.ProfileDir;
            CanDelete = !IsActiveProfile;
        }

        #endregion //private methods

        #region public properties

        /// <summary>
        /// Gets or sets the profile title.
        /// </summary>
        /// <value>
        /// The profile title.
        /// </value>
        public string ProfileTitle
        {
            get { return (string)GetValue(ProfileTitleProperty); }
            set { SetValue(ProfileTitleProperty, value); }
        }

        /// <summary>
        /// Writes the edited title back to the underlying profile. An empty title or the unnamed
        /// placeholder is stored as an empty name, so the placeholder text never becomes a real
        /// profile name.
        /// </summary>
        private static void ProfileTitlePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var thisobj = (o as ManageProfilesListItemProvider);
            if (thisobj != null)
            {
                thisobj._userProfile.Name = (string.IsNullOrEmpty(thisobj.ProfileTitle) || thisobj.ProfileTitle.Equals(UnnamedProfileText)) ? string.Empty : thisobj.ProfileTitle;
            }
        }


        /// <summary>
        /// Gets or sets the profile ID.
        /// </summary>
        /// <value>
        /// The profile ID.
        /// </value>
        public string ProfileID
        {
            get { return (string)GetValue(ProfileIDProperty); }
            set { SetValue(ProfileIDProperty, value); }
        }

        /// <summary>
        /// Gets or sets whether this is the active profile.
        /// </summary>
        /// <value>
        /// True if this is the active profile.
        /// </value>
        public bool IsActiveProfile
        {
            get { return (bool)GetValue(IsActiveProfileProperty); }
            set { SetValue(IsActiveProfileProperty, value); }
        }

        public bool CanDelete
        {
            get { return (bool)GetValue(CanDeleteProperty); }
            set { SetValue(CanDeleteProperty, value); }
        }


        /// <summary>
        /// Gets the profile.
        /// </summary>
        /// <value>
        /// The profile.
        /// </value>
        public UserProfile Profile { get { return _userProfile; } }
        #endregion public properties

        #region overriden base Methods

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return this.ProfileTitle;
        }

        #endregion //overriden base Methods

        #region IWeakEventTarget implementations

        /// <summary>
        /// Gets a unique identifier
        /// </summary>
        public IComparable TargetFriendlyID
        {
            // The same fixed ID is shared by every instance of this class.
            get { return "ManageProfilesListItemProvider"; }
        }

        /// <summary>
        /// Callback to notify the implementing class of any subscribed event notifications
        /// </summary>
        /// <param name="weakSource">The object originating the event notification</param>
        /// <param name="eventName">A unique name (within the context of <paramref name="weakSource"/>) identifying the notification event</param>
        /// <param name="args">An instance of <see cref="WeakEventArgs"/> containing meta information about the nature of the event</param>
        public void WeakEventNotification(IWeakEventSource weakSource, string eventName, WeakEventArgs args)
        {
            // Any other event name from the source is ignored.
            if (eventName == UserProfileManager.CurrentProfileChangedEvent)
            {
                HandleCurrentUserProfileChangedEvent(args.RealSource);
            }            
        }

        #endregion

    }
}
