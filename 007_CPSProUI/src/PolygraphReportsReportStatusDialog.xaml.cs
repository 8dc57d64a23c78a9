/*
 * A WPF dialog that follows a report being processed by a remote service, lets the user save it as
 * PDF or DOCX into the active subject's attachments folder or open it on the web, and then accept
 * or cancel. When the control loads, it starts a loop that asks the ApiClient for the report's
 * status about every ten seconds. A completed, failed or error status stops the loop through
 * StopPolling, which cancels the shared CancellationTokenSource and clears IsBusy. The caller gets
 * the outcome through the TaskCompletionSource passed in: it is completed with ReportDetails on
 * accept or with null on cancel, before the routed event is raised and navigation happens.
 * ReportDetails must be set before the control loads, because every status check and download
 * reads its Id.
 */
using CPSCore.CPS;
using CPSProUI.i18n;
using CPSProUI.PolygraphReports;
using CPSProUI.PolygraphReports.Models;
using CPSProUI.Providers;
using NLog;
using Prinonia.Controls;
using Prinonia.Core;
using Prinonia.Core.IO;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;

namespace CPSProUI
{
    public partial class PolygraphReportsReportStatusDialog : UserControl, CPSProUI.DialogControls.INavigationDialog
    {
        private readonly UserProfileManager _profileManager;
        private readonly IFileSystem _fileSystem;
        private readonly ISerialization _serialization;
        private readonly Subject _activeSubject;
        private ApiClient _apiClient;
        private AuthDetails _authDetails;
        private TaskCompletionSource<Report> _taskCompletionSource;
        /// <summary>
        /// Guards StartPolling so that a second Loaded event cannot start a second loop while one
        /// is still running.
        /// </summary>
        private bool _isPolling = false;
        private DateTime _lastChecked;
        /// <summary>
        /// Set only after a file has been written to disk; while it is false, Cancel asks for
        /// confirmation and Accept stays disabled.
        /// </summary>
        private bool _hasDownloadedReport = false;
        /// <summary>
        /// Shared by the polling loop and StopPolling; cancelling it ends the loop within about a
        /// second.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(PolygraphReportsReportStatusDialog), new FrameworkPropertyMetadata(I18n.tr("cpsproi18n_polygraphreports_create_report"), FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ReportNameProperty =
            DependencyProperty.Register("ReportName", typeof(string), typeof(PolygraphReportsReportStatusDialog), new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty PolygraphReportsAccountNameProperty =
            DependencyProperty.Register("PolygraphReportsAccountName", typeof(string), typeof(PolygraphReportsReportStatusDialog), new FrameworkPropertyMetadata(String.Empty, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty ReportDetailsProperty =
            DependencyProperty.Register("ReportDetails", typeof(Report), typeof(PolygraphReportsReportStatusDialog), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty CurrentReportStatusProperty =
            DependencyProperty.Register("CurrentReportStatus", typeof(string), typeof(PolygraphReportsReportStatusDialog), new FrameworkPropertyMetadata(I18n.tr("cpsproi18n_polygraphreports_please_wait_for_report_processing"), FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty IsReportReadyProperty =
            DependencyProperty.Register("IsReportReady", typeof(bool), typeof(PolygraphReportsReportStatusDialog), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Read-only to callers and true by default, so the dialog reports busy from construction
        /// until polling stops or a download finishes.
        /// </summary>
        private static readonly DependencyPropertyKey IsBusyPropertyKey =
DependencyProperty.RegisterReadOnly("IsBusy", typeof(bool), typeof(PolygraphReportsReportStatusDialog), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public static readonly DependencyProperty IsBusyProperty =
            IsBusyPropertyKey.DependencyProperty;

        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PolygraphReportsReportStatusDialog));

        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PolygraphReportsReportStatusDialog));

        public PolygraphReportsReportStatusDialog(UserProfileManager profileManager, IFileSystem fileSystem, ISerialization serialization, SubjectProvider activeSubjectProvider,
            ApiClient apiClient, AuthDetails authDetails, TaskCompletionSource<Report> tcs)
        {
            this._profileManager = profileManager;
            this._fileSystem = fileSystem;
            this._serialization = serialization;
            // A null provider leaves the subject null.
            this._activeSubject = activeSubjectProvider?.Subject;
            this._apiClient = apiClient;
            this._authDetails = authDetails;
            this._taskCompletionSource = tcs;

            InitializeComponent();
            // Stops the polling loop when the control leaves the visual tree, so no status
            // requests keep running for a dialog that is no longer shown.
            this.Unloaded += HandleDialogUnloaded;
        }

        private void HandleDialogUnloaded(object sender, RoutedEventArgs e)
        {
            StopPolling();
        }

        private async void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Accept is enabled only by a successful download in DownloadReportAsync.
            this.btnAccept.IsEnabled = false;
            this.PolygraphReportsAccountName = _authDetails.AccountName;
            this.lblStatusMessage.Content = "";

            // Loaded handlers cannot return a task, so this awaits the whole polling loop, which
            // runs until it is cancelled.
            await StartPolling();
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

        public string PolygraphReportsAccountName
        {
            get { return (string)GetValue(PolygraphReportsAccountNameProperty); }
            set { SetValue(PolygraphReportsAccountNameProperty, value); }
        }

        public Report ReportDetails
        {
            get { return (Report)GetValue(ReportDetailsProperty); }
            set { SetValue(ReportDetailsProperty, value); }
        }

        public string CurrentReportStatus
        {
            get { return (string)GetValue(CurrentReportStatusProperty); }
            set { SetValue(CurrentReportStatusProperty, value); }
        }

        public bool IsReportReady
        {
            get { return (bool)GetValue(IsReportReadyProperty); }
            set { SetValue(IsReportReadyProperty, value); }
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            private set { SetValue(IsBusyPropertyKey, value); }
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // SetResult throws if the source is already completed, so only one of Accept or Cancel
            // may complete it for a dialog instance.
            this._taskCompletionSource.SetResult(this.ReportDetails);

            StopPolling();
            RaiseCompleteAcceptEvent();
            NavigationManager.Navigate();
        }

        private async void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            bool okToCancel = true;
            // After a download, cancelling needs no confirmation. Otherwise the prompt depends on
            // whether the report is still processing or already ready to download.
            if (!_hasDownloadedReport)
            {
                okToCancel = false;

                string confirmationMessage = I18n.tr("cpsproi18n_polygraphreports_cancel_download_confirmation_still_processing");
                if (IsReportReady)
                {
                    confirmationMessage = I18n.tr("cpsproi18n_polygraphreports_cancel_download_confirmation_ready_to_download");
                }

                if (await NavigationManager.ShowConfirmationDialogAsync(confirmationMessage))
                {
                    okToCancel = true;
                }
            }

            if (okToCancel)
            {
                // Null tells the awaiting caller that no report was accepted.
                this._taskCompletionSource.SetResult(null);

                StopPolling();
                RaiseCompleteCancelEvent();
                NavigationManager.Navigate();
            }
        }

        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }

        private async Task StartPolling()
        {
            // After StopPolling has cleared the flag, a later load creates a fresh token source
            // and starts a new loop.
            if (_isPolling) return;

            _isPolling = true;
            _cancellationTokenSource = new CancellationTokenSource();
            await PollStatusAsync(_cancellationTokenSource.Token);
        }

        private void StopPolling()
        {
            _isPolling = false;
            _cancellationTokenSource?.Cancel();
            // Also clears the busy indicator that was set by default, whether polling ended by a
            // final status, by accept or cancel, or by unloading.
            IsBusy = false;
        }

        /// <summary>
        /// Each pass checks the status once, then waits ten one-second steps so that cancellation
        /// is noticed within about a second. Example: when a check sees "completed",
        /// CheckStatusAsync calls StopPolling, the token is cancelled, and the first step at i = 10
        /// returns without any delay. A cancelled Task.Delay throws OperationCanceledException,
        /// which ends the loop through the break.
        /// </summary>
        private async Task PollStatusAsync(CancellationToken cancellationToken)
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // A failed status request is caught inside CheckStatusAsync and shown as a
                    // toast, so the loop keeps its normal ten-second pace after one.
                    await CheckStatusAsync();
                    _lastChecked = DateTime.Now;

                    for (int i = 10; i > 0; i--)
                    {
                        if (cancellationToken.IsCancellationRequested)
                            return;
                        await Task.Delay(1000, cancellationToken);
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    // Any other error is shown in the status label on the UI thread, and the next
                    // try comes after five seconds instead of ten.
                    await this.Dispatcher.InvokeAsync(() =>
                    {
                        lblStatusMessage.Content = $"Error: {ex.Message}";
                    });

                    try
                    {
                        await Task.Delay(5000, cancellationToken); // longer delay after error
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the previous error text, fetches the status and applies it on the UI thread. The
        /// server's StatusMessage replaces the default wait text. Only completed, failed and error
        /// are final states. Draft, uploading, processing and any unrecognised status fall through,
        /// so polling goes on.
        /// </summary>
        private async Task CheckStatusAsync()
        {
            await this.Dispatcher.InvokeAsync(() =>
            {
                lblStatusMessage.Content = "";
            });

            try
            {
                Report response = await _apiClient.GetReportStatusAsync(_authDetails, this.ReportDetails.Id);

                // Execute UI updates on the UI thread
                await this.Dispatcher.InvokeAsync(() =>
                {
                    CurrentReportStatus = response.StatusMessage;

                    switch (response.Status.ToLower())
                    {
                        case "completed":
                            NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_report_processing_complete"), NotificationType.OK, true);
                            // Marks the report ready, which changes the cancel confirmation text.
                            IsReportReady = true;

                            StopPolling();
                            break;
                        case "failed":
                        case "error":
                            NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_report_processing_error"), NotificationType.Error, true);

                            StopPolling();
                            break;
                        case "draft":
                        case "uploading":
                        case "processing":
                                break;
                    }
                });
            }
            catch(Exception)
            {
                // Shown for this check only; the loop tries again on its next pass.
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_report_processing_cannot_get_status"), NotificationType.Error, false);
            }

        }

        private async void ViewOnWeb_Click(object sender, RoutedEventArgs e)
        {
            // A new login URL is requested on every click.
            try
            {
                // A new login URL is requested for each click, and the redirect is joined with '&'
                // to the query string that URL already carries. The encoded path points at
                // /reports/ followed by the report Id, so the browser lands on this report after
                // signing in.
                var loginUrl = await _apiClient.GetLoginUrlAsync(_authDetails);
                Process.Start(new ProcessStartInfo
                {
                    FileName = $"{loginUrl}&redirect=%2Freports%2F{this.ReportDetails.Id.ToString()}",
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports__failed_open_browser"), NotificationType.Error, true);
                Log.LogError("Failed to open report in browser", ex);
            }
        }

        private async void DownloadPdf_Click(object sender, RoutedEventArgs e)
        {
            await DownloadReportAsync("pdf");
        }

        private async void DownloadDocx_Click(object sender, RoutedEventArgs e)
        {
            await DownloadReportAsync("docx");
        }

        /// <summary>
        /// Proposes a name and a folder, asks where to save, and downloads only after the user
        /// confirms. Only a successful write marks the report as downloaded and enables Accept. Any
        /// failure, including a failed request or file write, is logged and shown in both the label
        /// and a toast. IsBusy is cleared in every case.
        /// </summary>
        private async Task DownloadReportAsync(string format)
        {
            try
            {
                this.IsBusy = true;
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_report_downloading", format.ToUpper());

                // With no active subject, the null subject directory leaves only the
                // "\attachments" part, which GetFullPath then resolves against the current drive.
                var reportDirectoryPath = this._activeSubject?.GetSubjectDirectory() + "\\attachments";
                if (!_fileSystem.DirectoryExists(reportDirectoryPath))
                {
                    _fileSystem.CreateDirectory(reportDirectoryPath);
                }
                reportDirectoryPath = Path.GetFullPath(reportDirectoryPath);

                // A missing name becomes "Report " plus today's date. A name with the subject Id
                // between dashes has that part removed; for example, with Id 42, "Case - 42 -
                // Exam" becomes "Case Exam".
                string reportName = ReportDetails.Name;
                if (reportName == null) 
                { 
                    reportName = "Report " + DateTime.Now.ToString("yyyy-MM-dd"); 
                }
                else if (reportName.Contains("- " + _activeSubject.Id + " -"))
                {
                    reportName = reportName.Replace(" - " + _activeSubject.Id + " - ", " ");
                }

                var saveDialog = new SaveFileDialog
                {
                    InitialDirectory = reportDirectoryPath,
                    FileName = $"{reportName}.{format}",
                    Filter = format == "pdf" ? "PDF files (*.pdf)|*.pdf" : "Word documents (*.docx)|*.docx",
                    DefaultExt = $".{format}"
                };

                bool? result = saveDialog.ShowDialog();

                // ShowDialog returns null or false when the user closes or cancels the dialog; in
                // that case nothing is downloaded and the label is cleared.
                if (result == true)
                {
                    byte[] report = await _apiClient.DownloadReport(_authDetails, ReportDetails.Id, format);
                    // Overwrites any existing file at the chosen path, which the save dialog lets
                    // the user pick.
                    File.WriteAllBytes(saveDialog.FileName, report);
                    this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_report_download_successful");
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_report_download_successful"), NotificationType.OK, false);

                    _hasDownloadedReport = true;
                    this.btnAccept.IsEnabled = true;
                }
                else 
                {
                    this.lblStatusMessage.Content = "";
                }
            }
            catch (Exception ex)
            {
                this.lblStatusMessage.Content = I18n.tr("cpsproi18n_polygraphreports_report_download_failed");
                Log.LogError("Report download faled", ex);
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_report_download_failed"), NotificationType.Error, true);
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        #region IDialog

        /// <summary>
        /// Nothing is released here. Polling is stopped by the Unloaded handler and by the accept
        /// and cancel paths.
        /// </summary>
        public void Destroy()
        {
            
        }

        #endregion // IDialog
    }
}
