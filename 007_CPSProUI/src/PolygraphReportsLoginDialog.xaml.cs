/*
 * Shows a sign-in form for the polygraph reports service and hands the outcome to whoever awaits
 * the TaskCompletionSource passed in. Accept runs Login, which validates input, calls the API
 * client, stores account name, token and expiry in local settings, then fetches the profile to
 * fill in credits. A non-null result raises CompleteAccept, navigates away and completes the task.
 * If the server asks for a verification code, the form swaps to the multi-factor panel and the
 * user submits again with the code. Cancel raises CompleteCancel, navigates and cancels the task.
 */
using CPSProUI.Providers;
using CPSProUI.i18n;
using Prinonia.Controls;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DIAG = System.Diagnostics;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for PolygraphReportsLoginDialog.xaml
    /// </summary>
    public partial class PolygraphReportsLoginDialog : UserControl, CPSProUI.DialogControls.INavigationDialog
    {
        /// <summary>
        /// Used for LoginAsync and GetProfileAsync, and its BaseUrl builds the self-service links.
        /// </summary>
        private CPSProUI.PolygraphReports.ApiClient _apiClient = null;
        /// <summary>
        /// Read in the constructor to prefill the username, and written after a successful login.
        /// </summary>
        private CPSProUI.Providers.LocalApplicationSettingsProvider _localSettingsProvider = null;
        /// <summary>
        /// Shared with the caller, who awaits it; it completes with AuthDetails on success or is
        /// cancelled by the Cancel button.
        /// </summary>
        private TaskCompletionSource<CPSProUI.PolygraphReports.Models.AuthDetails> _taskCompletionSource;

        public PolygraphReportsLoginDialog(CPSProUI.Providers.LocalApplicationSettingsProvider localSettingsProvider, CPSProUI.PolygraphReports.ApiClient client, TaskCompletionSource<CPSProUI.PolygraphReports.Models.AuthDetails> tcs)
        {
            InitializeComponent();
            this._apiClient = client;
            this._taskCompletionSource = tcs;
            this._localSettingsProvider = localSettingsProvider;
            // Prefills the last account used; a null setting leaves the box unchanged.
            if (null != this._localSettingsProvider.PolygraphReportsAccount)
            {
                this.UsernameTextBox.Text = this._localSettingsProvider.PolygraphReportsAccount;
            }
            // Starts on the credential panel; Login switches to the multi-factor panel when a code
            // is demanded.
            this.LoginPanel.Visibility = Visibility.Visible;
            this.MultiFactorPanel.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// CompleteAccept is a bubbling event that notifies the controller that the OK button has been pressed.
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        /// <summary>
        /// Bubbles CompleteAccept up the element tree so a hosting controller can react before the
        /// task result is set.
        /// </summary>
        void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// CompleteCancel is a bubbling event that notifies the controller that the Cancel button has been pressed.
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }
        void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(args);
        }

        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Login returns null after a validation failure, after any caught error, and after the
            // switch to the multi-factor panel, and in each of these cases the dialog stays open.
            var authDetails = await this.Login();
            // The IsCompleted check keeps a second successful submission from calling SetResult on
            // an already-completed task, which would throw.
            if (null != authDetails && !this._taskCompletionSource.Task.IsCompleted)
            {
                this.RaiseCompleteAcceptEvent();
                // Order is event, then navigation, then task result, so the awaiting code gets its
                // result after the dialog has been dismissed.
                NavigationManager.Navigate();
                this._taskCompletionSource.SetResult(authDetails);
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.RaiseCompleteCancelEvent();
            NavigationManager.Navigate();
            // SetCanceled makes an awaiting caller see a TaskCanceledException rather than a null
            // result.
            this._taskCompletionSource.SetCanceled();
        }

        private async Task<CPSProUI.PolygraphReports.Models.AuthDetails> Login()
        {
            var userName = this.UsernameTextBox.Text;
            var password = this.PasswordBox.Password;
            // An empty or whitespace code is sent as null; a non-empty code is trimmed, e.g. "
            // 123456 " becomes "123456".
            var mfaCode = string.IsNullOrWhiteSpace(this.MultiFactorCodeBox.Text) ? null : this.MultiFactorCodeBox.Text.Trim();
            // Checked before any control is disabled, so this early return leaves the form usable.
            if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(password))
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_login_enter_both_username_and_password"), NotificationType.Error, true);
                return null;
            }

            // Disable the Login button and the input fields
            this.btnAccept.IsEnabled = false;
            // Disabling btnAccept also stops OnPreviewKeyUp from resubmitting on Enter while the
            // request runs.
            this.UsernameTextBox.IsEnabled = false;
            this.PasswordBox.IsEnabled = false;
            this.MultiFactorCodeBox.IsEnabled = false;

            this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_login_logging_in");
            try
            {
                // Exceptions from here are sorted by the catch blocks below: multi-factor prompt,
                // invalid input, bad credentials, then anything else.
                var response = await this._apiClient.LoginAsync(userName, password, mfaCode);
                var accessToken = response.AccessToken;
                int expiration = response.ExpiresIn;

                // Successful login
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_login_successful");

                // Save the login credentials
                this._localSettingsProvider.PolygraphReportsAccount = this.UsernameTextBox.Text;
                this._localSettingsProvider.PolygraphReportsAuthToken = accessToken;
                // Expiry is local time now plus ExpiresIn seconds, e.g. 3600 gives one hour from
                // now. Settings are saved before the profile call, so if that call fails the token
                // stays stored while Login still returns null.
                this._localSettingsProvider.PolygraphReportsAuthTokenExpiration = DateTime.Now.AddSeconds(expiration);
                this._localSettingsProvider.Save();

                // Get the user profile to retrieve the number of available credits
                var authDetails = new CPSProUI.PolygraphReports.Models.AuthDetails
                {
                    AccountName = this.UsernameTextBox.Text,
                    AccessToken = accessToken,
                    TokenExpiration = DateTime.Now.AddSeconds(expiration)
                };
                // Credits come from a second request using the fresh token; if this request fails,
                // the general handler reports an unknown error.
                var profile = await this._apiClient.GetProfileAsync(authDetails);
                authDetails.CreditsAvailable = profile.Credits;

                return authDetails;
            }
            catch (CPSProUI.PolygraphReports.Models.MFACodeRequiredException)
            {
                // If we receive this exception, we need to switch to the MFA panel to get the verification code.
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_login_mfa_required");
                // The user name and password stay in their boxes, so the next submission sends
                // them again along with the code from MultiFactorCodeBox.
                this.MultiFactorPanel.Visibility = Visibility.Visible;
                this.LoginPanel.Visibility = Visibility.Collapsed;
            }
            catch (CPSProUI.PolygraphReports.Models.InvalidInputException)
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_login_failed_invalid_input"), NotificationType.Error, true);
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_login_failed");
            }
            catch (UnauthorizedAccessException)
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_login_failed_bad_credentials"), NotificationType.Error, true);
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_login_failed");
            }
            catch (Exception ex)
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_login_failed_unknown_error"), NotificationType.Error, true);
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_login_failed");
            }
            finally
            {
                // Enable the Login button and the input fields and clear the verification code
                this.btnAccept.IsEnabled = true;
                this.UsernameTextBox.IsEnabled = true;
                this.PasswordBox.IsEnabled = true;
                this.MultiFactorCodeBox.IsEnabled = true;
                // Runs on every path, including success, so the verification code is cleared after
                // each attempt.
                this.MultiFactorCodeBox.Text = "";
            }

            // Reached only after one of the catch blocks has handled an error.
            return null;
        }

        /// <summary>
        /// Simulates clicking the OK button if the <Enter> key is pressed.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewKeyUp(KeyEventArgs e)
        {
            base.OnPreviewKeyUp(e);
            // Acts only while btnAccept is enabled, so Enter is ignored while a login request is
            // in progress.
            if (e.Key == Key.Return && this.btnAccept.IsEnabled)
            {
                this.btnAccept_Click(this, new RoutedEventArgs());
            }
        }

        public void Destroy()
        {
        }

        private void LnkForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            // A trailing slash is added when missing so the relative path joins correctly, e.g.
            // base "host/x" yields "host/x/forgot-password" instead of "host/xforgot-password".
            string selfServiceUrl = this._apiClient.BaseUrl;
            if (!selfServiceUrl.EndsWith("/"))
            {
                selfServiceUrl += "/";
            }
            try
            {
                // UseShellExecute hands the address to the system's default handler; any failure
                // shows a toast naming the base address.
                DIAG::Process.Start(new DIAG::ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = $"{selfServiceUrl}forgot-password"
                });
            }
            catch (Exception ex)
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_forgot_password_failed_to_navigate", selfServiceUrl), NotificationType.Error, true);
            }
        }

        private void LnkCreateAccount_Click(object sender, RoutedEventArgs e)
        {
            // Same slash handling as the forgot-password link, here pointing at the register page.
            string selfServiceUrl = this._apiClient.BaseUrl;
            if (!selfServiceUrl.EndsWith("/"))
            {
                selfServiceUrl += "/";
            }

            try
            {
                DIAG::Process.Start(new DIAG::ProcessStartInfo
                {
                    UseShellExecute = true,
                    FileName = $"{selfServiceUrl}register"
                });
            }
            catch (Exception ex)
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_create_account_failed_to_navigate", selfServiceUrl), NotificationType.Error, true);
            }
        }

        /// <summary>
        /// Registered once per type with bubbling routing, so handlers on any ancestor of the
        /// dialog receive the completion notice.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(PolygraphReportsLoginDialog));

        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(PolygraphReportsLoginDialog));
    }
}
