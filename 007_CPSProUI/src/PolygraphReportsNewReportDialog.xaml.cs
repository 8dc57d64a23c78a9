/*
 * Lets a signed-in user pick a report template, name the report and request its creation, then
 * passes the created Report back through the TaskCompletionSource given by the caller. On load it
 * shows account name and credits from the AuthDetails and fills the template list from the API
 * client. Choosing a template generates a default name, and the property callbacks keep the accept
 * button and status text in step with template and name. Accept sends a CreateReportRequest and
 * then completes the task with the report, faults it with the error, or stays open when credits
 * run out. Cancel and log-out complete the task with null.
 */
using CPSProUI.PolygraphReports;
using CPSProUI.PolygraphReports.Models;
using CPSProUI.Providers;
using System.Windows;
using System.Windows.Controls;
using CPSCore.CPS;
using System.Collections.ObjectModel;
using UEHandling;
using System;
using System.Threading.Tasks;
using CPSProUI.i18n;
using Prinonia.Controls;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for PolygraphReportsNewReportDialog.xaml
    /// </summary>
    public partial class PolygraphReportsNewReportDialog : UserControl, CPSProUI.DialogControls.INavigationDialog
    {
        /// <summary>
        /// Written to only by log-out, which clears the stored account and token.
        /// </summary>
        private LocalApplicationSettingsProvider _localSettingsProvider = null;
        /// <summary>
        /// Null when no provider was given; the generated report name then leaves the subject id
        /// empty.
        /// </summary>
        private readonly Subject _activeSubject = null;
        private readonly ApiClient _apiClient = null;
        private readonly AuthDetails _authDetails = null;
        private readonly TaskCompletionSource<Report> _taskCompletionSource;
        /// <summary>
        /// Guards btnAccept_Click against a second request while one is in flight. It is reset only
        /// on the insufficient-credits path, so after any other outcome further clicks do nothing.
        /// </summary>
        private bool _isCreating = false;

        /// <summary>
        /// The default header is the translated create-report caption, looked up once when the
        /// static field is initialised.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(PolygraphReportsNewReportDialog), new FrameworkPropertyMetadata(I18n.tr("cpsproi18n_polygraphreports_create_report"), FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// Runs when the name changes. Accept is enabled only with a template selected and a
        /// non-empty name, and the status line asks for a template, asks for a name, or goes blank.
        /// </summary>
        public static readonly DependencyProperty ReportNameProperty = DependencyProperty.Register(nameof(ReportName), typeof(string), typeof(PolygraphReportsNewReportDialog), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        {
            if (d is PolygraphReportsNewReportDialog target)
            {
                target.btnAccept.IsEnabled = target.SelectedTemplate != null && !string.IsNullOrEmpty(e.NewValue.ToString());
                // Tests the new value for null first, then the current ReportName for blank; any
                // other name clears the message.
                target.lblStatusMessage.Content = e.NewValue == null ? I18n.tr("cpsproi18n_polygraphreports_select_template") : string.IsNullOrWhiteSpace(target.ReportName) ? I18n.tr("cpsproi18n_polygraphreports_enter_name_for_report") : "";
            }
        }));
        public static readonly DependencyProperty EnhancedTranscriptionProperty = DependencyProperty.Register(nameof(EnhancedTranscription), typeof(bool), typeof(PolygraphReportsNewReportDialog), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty PolygraphReportsAccountNameProperty = DependencyProperty.Register(nameof(PolygraphReportsAccountName), typeof(string), typeof(PolygraphReportsNewReportDialog), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.None));
        public static readonly DependencyProperty PolygraphReportsAccountCreditsProperty = DependencyProperty.Register(nameof(PolygraphReportsAccountCredits), typeof(int), typeof(PolygraphReportsNewReportDialog), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// The default collection is created once at registration and, as a dependency property
        /// default, is shared by every instance that never assigns Templates; root_Loaded clears
        /// and refills that collection in place.
        /// </summary>
        public static readonly DependencyProperty TemplatesProperty = DependencyProperty.Register(nameof(Templates), typeof(ObservableCollection<Template>), typeof(PolygraphReportsNewReportDialog), new FrameworkPropertyMetadata(new ObservableCollection<Template>(), FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// Selecting a template overwrites the report name with a generated default, then
        /// recomputes the accept button and the status line.
        /// </summary>
        public static readonly DependencyProperty SelectedTemplateProperty = DependencyProperty.Register(nameof(SelectedTemplate), typeof(Template), typeof(PolygraphReportsNewReportDialog), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        {
            if (d is PolygraphReportsNewReportDialog target)
            {
                var selectedTemplate = e.NewValue as Template;
                // Pattern is "{template} Report - {subject id} - yyyy-MM-dd" with today's date; a
                // null template or subject leaves its part empty, e.g. " Report - 42 - ...".
                // Setting ReportName fires that property's own callback first, and the two lines
                // below then set the final state.
                target.ReportName = $"{selectedTemplate?.Name} Report - {target._activeSubject?.Id} - {DateTime.Now:yyyy-MM-dd}";
                target.btnAccept.IsEnabled = e.NewValue != null && !string.IsNullOrWhiteSpace(target.ReportName);
                target.lblStatusMessage.Content = e.NewValue == null ? I18n.tr("cpsproi18n_polygraphreports_select_template") : string.IsNullOrWhiteSpace(target.ReportName) ? I18n.tr("cpsproi18n_polygraphreports_enter_name_for_report") : "";
            }
        }));

        public PolygraphReportsNewReportDialog(SubjectProvider activeSubjectProvider, LocalApplicationSettingsProvider localSettingsProvider, ApiClient apiClient, AuthDetails authDetails, TaskCompletionSource<Report> tcs)
        {
            // The null-conditional lets a missing provider leave the subject null instead of
            // throwing.
            this._activeSubject = activeSubjectProvider?.Subject;
            this._localSettingsProvider = localSettingsProvider;
            this._apiClient = apiClient;
            this._authDetails = authDetails;
            this._taskCompletionSource = tcs;
            InitializeComponent();
        }

        /// <summary>
        /// Accept and the template list are disabled while templates load. The list is re-enabled
        /// whatever the outcome, but accept stays off until a template is chosen.
        /// </summary>
        private async void root_Loaded(object sender, RoutedEventArgs e)
        {
            this.btnAccept.IsEnabled = false;
            this.cboTemplates.IsEnabled = false;

            try
            {
                // Account name and credits come from the AuthDetails built at login; no new
                // request is made for them.
                this.PolygraphReportsAccountName = this._authDetails.AccountName;

                // Get the number of available credits
                this.PolygraphReportsAccountCredits = this._authDetails.CreditsAvailable;

                // Populate the list of available templates
                var templates = await this._apiClient.GetTemplatesAsync(this._authDetails);
                // Cleared before refilling so repeated loads do not duplicate entries.
                this.Templates.Clear();
                foreach (var t in templates)
                {
                    this.Templates.Add(t);
                }
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_select_template");

                // Records a telemetry event for the template selection step, tagged with the
                // current UI language.
                var tel = Telemetry.Event.FromApp("PolygraphReports.SelectTemplate");
                tel.Params.Add("Language", CPSProUI.i18n.I18n.GetCurrentLanguageCode());
                new Telemetry().Record(tel).Publish();
            }
            catch (Exception err)
            {
                // On failure the list is left enabled with whatever it held, and the dialog stays
                // open so the user can cancel.
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports__error_getting_templates_toast"), NotificationType.Error, true);
                Log.LogError("Error retrieving report templates", err);
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_error_getting_templates");
            }
            finally
            {
                this.cboTemplates.IsEnabled = true;
            }
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public string ReportName
        {
            get { return (string)GetValue(ReportNameProperty); }
            set { SetValue(ReportNameProperty, value); }
        }

        public bool EnhancedTranscription
        {
            get { return (bool)GetValue(EnhancedTranscriptionProperty); }
            set { SetValue(EnhancedTranscriptionProperty, value); }
        }

        public string PolygraphReportsAccountName
        {
            get { return (string)GetValue(PolygraphReportsAccountNameProperty); }
            set { SetValue(PolygraphReportsAccountNameProperty, value); }
        }

        public int PolygraphReportsAccountCredits
        {
            get { return (int)GetValue(PolygraphReportsAccountCreditsProperty); }
            set { SetValue(PolygraphReportsAccountCreditsProperty, value); }
        }

        public ObservableCollection<Template> Templates
        {
            get { return (ObservableCollection<Template>)GetValue(TemplatesProperty); }
            set { SetValue(TemplatesProperty, value); }
        }

        public Template SelectedTemplate
        {
            get { return (Template)GetValue(SelectedTemplateProperty); }
            set { SetValue(SelectedTemplateProperty, value); }
        }

        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Clicks made while a request is pending return here without sending another request.
            if (this._isCreating)
            {
                return;
            }
            this._isCreating = true;
            try
            {
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_creating_new_report");
                // SelectedTemplate is non-null here because both property callbacks enable accept
                // only when a template is set.
                var createReportRequest = new CreateReportRequest
                {
                    ReportTemplateId = this.SelectedTemplate.Id,
                    Name = this.ReportName,
                    EnhancedTranscription = this.EnhancedTranscription
                };
                var report = await this._apiClient.CreateReportAsync(this._authDetails, createReportRequest);
                // Cancel was clicked while the request ran: the dialog is already dismissed.
                if (this._taskCompletionSource.Task.IsCompleted) return;
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_creating_new_report_success");
                // The awaiting caller receives the created report; execution then falls through to
                // raise CompleteAccept and navigate away.
                this._taskCompletionSource.SetResult(report);
            }
            catch (InsufficientCreditsException ice)
            {
                // Running out of credits is recoverable: the flag is reset and the method returns
                // before navigation, so the dialog stays open for another attempt.
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_creating_new_report_no_credits_toast"), NotificationType.Error, true);
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_creating_new_report_no_credits");
                this._isCreating = false;
                return;
            }
            catch (Exception err)
            {
                // If Cancel already completed the task, the error is dropped without a toast.
                if (this._taskCompletionSource.Task.IsCompleted) return;
                var message = err.Message;
                NavigationManager.ShowToast(message, NotificationType.Error, true);
                // The caller sees this error when awaiting the task, and the dialog still closes
                // through the lines below.
                this._taskCompletionSource.SetException(err);
            }

            // Reached after success and after a faulted request, so both close the dialog.
            this.RaiseCompleteAcceptEvent();
            NavigationManager.Navigate();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is reported as a null report rather than a cancelled task, so callers test
            // the result for null.
            this._taskCompletionSource.SetResult(null);
            this.RaiseCompleteCancelEvent();
            NavigationManager.Navigate();
        }

        /// <summary>
        /// CompleteAccept is a bubbling event that notifies the controller that the OK button has been pressed.
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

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


        #region INavigationDialog Members

        public void Destroy()
        {
        }

        #endregion

        private async void LnkLogOut_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is cleared unless the user confirms.
            if (!await NavigationManager.ShowConfirmationDialogAsync(I18n.tr("cpsproi18n_polygraphreports_log_out_confirmation")))
            {
                return;
            }

            //Clear the login credentials and cancel the dialog
            this._localSettingsProvider.PolygraphReportsAccount = null;
            this._localSettingsProvider.PolygraphReportsAuthToken = null;
            // DateTime.MinValue, the earliest possible value, is stored as the expiry alongside
            // the cleared token.
            this._localSettingsProvider.PolygraphReportsAuthTokenExpiration = DateTime.MinValue;
            this._localSettingsProvider.Save();
            // Reuses the cancel path, so the awaiting caller gets a null report after log-out as
            // well.
            this.btnCancel_Click(this, new RoutedEventArgs());
        }

        /// <summary>
        /// Bubbling routed events registered once for the type, so ancestors of the dialog can
        /// handle them.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(PolygraphReportsNewReportDialog));

        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(PolygraphReportsNewReportDialog));
    }
}
