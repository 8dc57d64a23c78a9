/*
 * Shows and manages the login state of a polygraphreports.com account inside the preferences
 * window. RefreshLoginDetails reads the stored account, token and expiration from the local
 * settings provider. It checks them against the profile returned by the API client and copies the
 * result into bindable properties, with IsBusy raised while it runs. It runs when the panel loads,
 * after a logout that clears the stored credentials, and after a login that follows the consent
 * dialog. The designer constructor passes null for both collaborators, so a refresh there returns
 * false at once.
 */
using CPSProUI.i18n;
using CPSProUI.Providers;
using NLog;
using Prinonia.Controls;
using Prinonia.Core;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using CPSProUI.PolygraphReports;
using CPSProUI.PolygraphReports.Models;
using UserProfile = CPSProUI.PolygraphReports.Models.UserProfile;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for ReportingPreferencesPanel.xaml
    /// </summary>
    public partial class ReportingPreferencesPanel : CPSProUI.Controls.PreferencesPanelBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// These three defaults (empty name, empty email, zero credits) are the same values
        /// RefreshLoginDetails writes when no valid login is found, so a logged-out panel looks
        /// like a fresh one.
        /// </summary>
        public static readonly DependencyProperty PolygraphReportsAccountNameProperty = DependencyProperty.Register(
            nameof(PolygraphReportsAccountName), typeof(string), typeof(ReportingPreferencesPanel), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty PolygraphReportsAccountEmailProperty = DependencyProperty.Register(
            nameof(PolygraphReportsAccountEmail), typeof(string), typeof(ReportingPreferencesPanel), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty PolygraphReportsAccountCreditsProperty = DependencyProperty.Register(
            nameof(PolygraphReportsAccountCredits), typeof(int), typeof(ReportingPreferencesPanel), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Registered read-only so that only this class can change the login flag, through the
        /// private setter and this key; bindings use the public property below.
        /// </summary>
        public static readonly DependencyPropertyKey IsPolygraphReportsAccountLoggedInPropertyKey = DependencyProperty.RegisterReadOnly(nameof(IsPolygraphReportsAccountLoggedIn), typeof(bool), typeof(ReportingPreferencesPanel), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty IsPolygraphReportsAccountLoggedInProperty = IsPolygraphReportsAccountLoggedInPropertyKey.DependencyProperty;

        /// <summary>
        /// Defaults to true, so the panel shows as busy from creation until the first
        /// RefreshLoginDetails reaches its finally block.
        /// </summary>
        public static readonly DependencyPropertyKey IsBusyPropertyKey = DependencyProperty.RegisterReadOnly(nameof(IsBusy), typeof(bool), typeof(ReportingPreferencesPanel), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty IsBusyProperty = IsBusyPropertyKey.DependencyProperty;

        /// <summary>
        /// Default constructor, for designer support only.
        /// </summary>
        [Obsolete("This constructor is only available for WPF designer support. Do not use at runtime (it will throw an exception)")]
        public ReportingPreferencesPanel() : this(null, null, null)
        { }

        /// <summary>
        /// Constructor
        /// </summary>
		/// <param name="profileManager">The UserProfileManager</param>
        public ReportingPreferencesPanel(UserProfileManager profileManager, LocalApplicationSettingsProvider localApplicationSettingsProvider, ApiClient polygraphReportsApiClient) : base(profileManager)
        {
            // This call is required by the designer
            InitializeComponent();

            // Both collaborators are shared by the refresh and the click handlers; if either is
            // null, RefreshLoginDetails returns false before touching settings or the network.
            _apiClient = polygraphReportsApiClient;
            _localSettingsProvider = localApplicationSettingsProvider;
        }

        public override void Destroy()
        {
        }

        /// <summary>
        /// The refresh result is discarded here; the bound properties carry the outcome to the
        /// view.
        /// </summary>
        private async void root_Loaded(object sender, RoutedEventArgs e)
        {
            await RefreshLoginDetails();
        }

        private void root_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        public string PolygraphReportsAccountName
        {
            get => (string)GetValue(PolygraphReportsAccountNameProperty);
            set => SetValue(PolygraphReportsAccountNameProperty, value);
        }

        public string PolygraphReportsAccountEmail
        {
            get => (string)GetValue(PolygraphReportsAccountEmailProperty);
            set => SetValue(PolygraphReportsAccountEmailProperty, value);
        }

        public int PolygraphReportsAccountCredits
        {
            get => (int)GetValue(PolygraphReportsAccountCreditsProperty);
            set => SetValue(PolygraphReportsAccountCreditsProperty, value);
        }

        public bool IsPolygraphReportsAccountLoggedIn
        {
            get => (bool)GetValue(IsPolygraphReportsAccountLoggedInProperty);
            private set => SetValue(IsPolygraphReportsAccountLoggedInPropertyKey, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            private set => SetValue(IsBusyPropertyKey, value);
        }

        /// <summary>
        /// Returns true only when an account name and token are stored, the token expires at least
        /// twelve hours from now, and the API profile reports the same email as the stored account.
        /// Every other path clears the displayed account details and returns false.
        /// </summary>
        private async Task<bool> RefreshLoginDetails()
        {
            IsBusy = true;
            try
            {
                if (_apiClient == null || _localSettingsProvider == null)
                {
                    return false;
                }
                AuthDetails authDetails = null;
                UserProfile userProfile = null;

                // ensure we have a good email, auth token, date
                var expirationLimit = DateTime.Now.AddHours(12);
                // A token that expires within the next twelve hours counts as expired. For
                // example, if it is 09:00 now, the limit is 21:00, so a token expiring at 20:00
                // makes the user log in again.
                if (string.IsNullOrEmpty(_localSettingsProvider.PolygraphReportsAccount) || 
                    string.IsNullOrEmpty(_localSettingsProvider.PolygraphReportsAuthToken) || 
                    _localSettingsProvider.PolygraphReportsAuthTokenExpiration < expirationLimit)
                {
                    logger.Info("PolygraphReports credentials expired (or missing); user needs to log in");
                }
                else
                {
                    // authDetails doubles as the success flag: every failure below sets it back to
                    // null, and the block after the if/else uses it to choose between the
                    // logged-out and the logged-in state.
                    authDetails = new AuthDetails()
                    {
                        AccountName = _localSettingsProvider.PolygraphReportsAccount,
                        AccessToken = _localSettingsProvider.PolygraphReportsAuthToken,
                        TokenExpiration = _localSettingsProvider.PolygraphReportsAuthTokenExpiration
                    };

                    try
                    {
                        userProfile = await _apiClient.GetProfileAsync(authDetails);
                        // A null profile, a null User or a differing email all fail here. The
                        // stored account is known to be non-empty at this point, so a null email
                        // can never match it. The != comparison is case-sensitive.
                        if (userProfile == null || userProfile.User?.Email != _localSettingsProvider.PolygraphReportsAccount)
                        {
                            logger.Error("Unable to authenticate to polygraphrepors.com: the reported email ({0}) does not match the email in local settings ({1})", userProfile?.User?.Email, _localSettingsProvider.PolygraphReportsAccount);
                            NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_auth_error"), NotificationType.Error, true);
                            authDetails = null;
                        }
                    }
                    catch (UnauthorizedAccessException)
                    {
                        // An UnauthorizedAccessException is reported as an authentication error.
                        // Any other exception falls to the next handler and is shown as a network
                        // warning. Neither handler logs the exception itself.
                        logger.Error("Authentication failed to polygraphrepors.com for {0}", authDetails.AccountName);
                        NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_auth_error"), NotificationType.Error, true);
                        authDetails = null;
                    }
                    catch (Exception)
                    {
                        logger.Error("Unexptected error logging into polygraphrepors.com for {0}", authDetails.AccountName);
                        NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_network_error"), NotificationType.Warning, true);
                        authDetails = null;
                    }
                }
                if (authDetails == null)
                {
                    PolygraphReportsAccountName = "";
                    PolygraphReportsAccountEmail = "";
                    PolygraphReportsAccountCredits = 0;
                    IsPolygraphReportsAccountLoggedIn = false;
                }
                else
                {
                    // This branch is reached only when the email check above passed, which means
                    // userProfile and its User are not null.
                    PolygraphReportsAccountName = userProfile.User.Name;
                    PolygraphReportsAccountEmail = userProfile.User.Email;
                    PolygraphReportsAccountCredits = userProfile.Credits;
                    IsPolygraphReportsAccountLoggedIn = true;
                }

                // Returns the flag that was just set, so the return value always matches what the
                // view shows.
                return IsPolygraphReportsAccountLoggedIn;
            }
            finally
            {
                // Clears the busy state on every exit, including the early return and any
                // exception thrown outside the inner try.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only after the user confirms are the stored credentials cleared and saved. The MinValue
        /// expiration and null token make the next refresh take the missing-credentials path.
        /// </summary>
        private async void LnkLogOut_Click(object sender, RoutedEventArgs e)
        {
            if (await NavigationManager.ShowConfirmationDialogAsync(I18n.tr("cpsproi18n_preferences_polygraphreports_log_out_confirmation")))
            {
                _localSettingsProvider.PolygraphReportsAccount = null;
                _localSettingsProvider.PolygraphReportsAuthToken = null;
                _localSettingsProvider.PolygraphReportsAuthTokenExpiration = DateTime.MinValue;
                _localSettingsProvider.Save();

                await RefreshLoginDetails();
            }
        }

        /// <summary>
        /// The login dialog is shown only after the consent dialog returns true. A
        /// TaskCanceledException from either dialog is logged as a warning, and no refresh happens
        /// in that case.
        /// </summary>
        private async void LnkLogIn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var consent = await NavigationManager.ShowPolygraphReportsConsent();
                if (consent)
                {
                    logger.Info("The customer has agreed to the terms of use for polygraphreports.com");
                    await NavigationManager.ShowPolygraphReportsLogin(_apiClient);
                    await RefreshLoginDetails();
                }
                else
                {
                    logger.Info("The customer did not agree, or consent to the use of polygraphreports.com");
                }
            }
            catch (TaskCanceledException error)
            {
                logger.Warn("Login to polygraphreports.com cancelled: " + error.Message);
            }
        }
        #region Events
        private void LnkViewTerms_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute hands the URL to the shell so it opens in the default browser.
            // Marking the event handled stops further navigation handling.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }

        #endregion || Events ||

        #region Members
        /// <summary>
        /// Both fields are set once in the constructor and may be null when the designer
        /// constructor was used.
        /// </summary>
        private LocalApplicationSettingsProvider _localSettingsProvider;
        private ApiClient _apiClient;
        #endregion |/ Members |
    }
}
