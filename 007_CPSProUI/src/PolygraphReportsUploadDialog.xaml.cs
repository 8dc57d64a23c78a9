/*
 * Runs the upload step for a polygraph report draft. When the control loads, it lists the draft's
 * source documents from ReportDetails, required ones first, and the user picks a local file for
 * each. On Accept it asks the API client for presigned URLs, uploads the chosen files in parallel
 * with per-file progress, then starts processing and completes the TaskCompletionSource passed in
 * with the returned Report. Cancel deletes the draft and cancels running uploads through one
 * shared CancellationTokenSource that each per-file source is linked to. The host learns the
 * outcome from the bubbling CompleteAccept or CompleteCancel event, followed by
 * NavigationManager.Navigate; ReportDetails must be set before the control loads.
 */
using CPSCore.CPS;
using CPSProUI.DialogControls;
using CPSProUI.i18n;
using CPSProUI.PolygraphReports;
using CPSProUI.PolygraphReports.Models;
using CPSProUI.Providers;
using NLog;
using Microsoft.Win32;
using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.Polygraph.Analysis;
using UEHandling;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Text.RegularExpressions;
using static CPSProUI.PolygraphReports.ApiClient;


namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for PolygraphReportsUploadDialog.xaml
    /// </summary>
    public partial class PolygraphReportsUploadDialog : UserControl, INavigationDialog
    {
        private readonly UserProfileManager _profileManager;
        private readonly IFileSystem _fileSystem;
        private readonly ISerialization _serialization;
        private readonly Subject _activeSubject;
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        private PolygraphReports.ApiClient _apiClient;

        private AuthDetails _authDetails;
        /// <summary>
        /// Completed only by btnAccept_Click: with the started Report on success, or with null when
        /// Cancel was confirmed while an upload run was in progress.
        /// </summary>
        private TaskCompletionSource<Report> _taskCompletionSource;
        /// <summary>
        /// Non-null only while UploadDocuments runs; every document's own source is linked to it,
        /// so cancelling this one stops every upload at once.
        /// </summary>
        private CancellationTokenSource _globalCancellationTokenSource;
        /// <summary>
        /// Set by the Cancel handler before the draft is deleted; btnAccept_Click reads it to
        /// complete with null and skip the accept event and navigation.
        /// </summary>
        private bool _cancelRequested;
        public PolygraphReportsUploadDialog(
            UserProfileManager profileManager,
            IFileSystem fileSystem,
            ISerialization serialization,
            SubjectProvider activeSubjectProvider,
            PolygraphReports.ApiClient apiClient,
            AuthDetails authDetails,
            TaskCompletionSource<Report> tcs)
        {
            _profileManager = profileManager;
            _serialization = serialization;
            _activeSubject = activeSubjectProvider?.Subject;
            _fileSystem = fileSystem;
            this._apiClient = apiClient;
            this._authDetails = authDetails;
            this._taskCompletionSource = tcs;

            this.InitializeComponent();
            Unloaded += HandleControlUnloaded;
        }

        /// <summary>
        /// I18n.tr runs once, when the type registers the property, so the default header uses the
        /// language active at that moment.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(string), typeof(PolygraphReportsUploadDialog),
            new FrameworkPropertyMetadata(I18n.tr("cpsproi18n_polygraphreports_create_report"),
                FrameworkPropertyMetadataOptions.None));

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public static readonly DependencyProperty PolygraphReportsAccountNameProperty =
            DependencyProperty.Register("PolygraphReportsAccountName", typeof(string), typeof(PolygraphReportsUploadDialog),
            new FrameworkPropertyMetadata(string.Empty));

        public string PolygraphReportsAccountName
        {
            get { return (string)GetValue(PolygraphReportsAccountNameProperty); }
            set { SetValue(PolygraphReportsAccountNameProperty, value); }
        }

        public static readonly DependencyProperty PolygraphReportsAccountCreditsProperty =
            DependencyProperty.Register("PolygraphReportsAccountCredits", typeof(int), typeof(PolygraphReportsUploadDialog),
            new FrameworkPropertyMetadata(0));

        public int PolygraphReportsAccountCredits
        {
            get { return (int)GetValue(PolygraphReportsAccountCreditsProperty); }
            set { SetValue(PolygraphReportsAccountCreditsProperty, value); }
        }

        public static readonly DependencyProperty ReportDetailsProperty =
            DependencyProperty.Register("ReportDetails", typeof(Report), typeof(PolygraphReportsUploadDialog),
            new FrameworkPropertyMetadata(null));

        public Report ReportDetails
        {
            get { return (Report)GetValue(ReportDetailsProperty); }
            set { SetValue(ReportDetailsProperty, value); }
        }

        /// <summary>
        /// The metadata default is a single collection object created at registration; root_Loaded
        /// clears and refills whichever collection is current.
        /// </summary>
        public static readonly DependencyProperty DocumentsProperty =
            DependencyProperty.Register(nameof(Documents), typeof(ObservableCollection<SourceDocumentUploadItem>), typeof(PolygraphReportsUploadDialog),
            new FrameworkPropertyMetadata(new ObservableCollection<SourceDocumentUploadItem>()));

        public ObservableCollection<SourceDocumentUploadItem> Documents
        {
            get { return (ObservableCollection<SourceDocumentUploadItem>)GetValue(DocumentsProperty); }
            set { SetValue(DocumentsProperty, value); }
        }

        private async void root_Loaded(object sender, RoutedEventArgs e)
        {
            // Copied from the AuthDetails given at construction each time the control loads.
            PolygraphReportsAccountName = _authDetails.AccountName;
            PolygraphReportsAccountCredits = _authDetails.CreditsAvailable;

            // Cleared first so a second Loaded event does not duplicate the entries.
            this.Documents.Clear();

            // Required documents first
            foreach (var templateGroup in ReportDetails.Documents.OrderBy(d => !d.IsRequired))
            {
                // OrderBy on !IsRequired puts false (required) before true, and being stable it
                // keeps the report's order within each group. Every item starts as "Ready", a
                // status that UploadDocuments never counts as cancelled or failed.
                this.Documents.Add(new SourceDocumentUploadItem
                {
                    DocumentId = templateGroup.Id,
                    DocumentName = templateGroup.Name,
                    GeneralFileType = templateGroup.GeneralFileType,
                    IsRequired = templateGroup.IsRequired,
                    UploadStatus = "Ready"
                });
            }
            // Records the draft creation together with the current UI language code.
            var @event = Telemetry.Event.FromApp("PolygraphReports.DraftCreated");
            @event.Params.Add("Language", I18n.GetCurrentLanguageCode());
            var telemetry = new Telemetry()
                .Record(@event);
            telemetry.Publish();
        }

        private string FormatSubjectId(string subjectId)
        {
            if (subjectId == null)
            {
                return string.Empty;
            }

            // Replace runs of punctuation with a space, then runs of whitespace with a single hyphen.
            var separators = @"&^*+#@~`'""?/\,;:.";
            return Regex.Replace(
                Regex.Replace(
                    Regex.Replace(
                        subjectId + " chatgpt",
                        $"[{Regex.Escape(separators)}]+",
                        " "),
                    @"\s+",
                    "-"),
                @"-+",
                "-") + ".zip";
        }

        private async void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // Disabled so a second click cannot start another upload run while this one is
            // awaited.
            btnAccept.IsEnabled = false;
            var tcs = _taskCompletionSource;
            // UploadDocuments returns null on validation failure, failed or cancelled uploads, or
            // any exception; unless the dialog was cancelled, Accept is enabled again so the user
            // can correct the input and retry.
            var result = await UploadDocuments();

            if (result == null && !_cancelRequested)
            {
                btnAccept.IsEnabled = true;
                return;
            }

            // Reached with a Report on success, or with null only after Cancel; a
            // TaskCompletionSource can be completed once, so retryable failures return above and
            // leave it open.
            tcs.SetResult(result);

            // The Cancel handler has already raised CompleteCancel and navigated, so nothing more
            // is done here.
            if (_cancelRequested) return;

            RaiseCompleteAcceptEvent();
            NavigationManager.Navigate();
        }

        private async void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            var result = await NavigationManager.ShowConfirmationDialogAsync("Are you sure you want to cancel this report?");
            if (result)
            {
                // Set before the delete call is awaited so that an Accept run finishing meanwhile
                // completes with null instead of re-enabling Accept.
                _cancelRequested = true;
                try
                {
                    // A failed delete is logged and shown as a warning, but cancellation still
                    // goes ahead.
                    await _apiClient.DeleteReportAsync(_authDetails, ReportDetails.Id);
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_report_deleted"), Prinonia.Controls.NotificationType.Success);
                }
                catch (Exception ex)
                {
                    logger.Error(ex, "Failed to delete report draft from polygraphreports.com");
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports_delete_report_failed"), Prinonia.Controls.NotificationType.Warning, true);
                }

                // Null when no run is active; otherwise the cancel flows to every linked
                // per-document source, UploadDocumentAsync marks those items Cancelled, and
                // UploadDocuments returns null.
                _globalCancellationTokenSource?.Cancel();

                RaiseCompleteCancelEvent();

                NavigationManager.Navigate();
            }
        }

        #region RoutedEvents
        /// <summary>
        /// Bubble routing lets any ancestor of the dialog handle completion without holding a
        /// reference to it.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent =
          EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PolygraphReportsUploadDialog));

        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs routedEventArgs = new RoutedEventArgs(PolygraphReportsUploadDialog.CompleteAcceptEvent);
            RaiseEvent(routedEventArgs);
        }
        public static readonly RoutedEvent CompleteCancelEvent =
          EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PolygraphReportsUploadDialog));

        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs routedEventArgs = new RoutedEventArgs(PolygraphReportsUploadDialog.CompleteCancelEvent);
            RaiseEvent(routedEventArgs);
        }
        #endregion RoutedEvents




        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // The row's browse button carries its SourceDocumentUploadItem in Tag; any other
            // sender is ignored.
            var documentItem = button?.Tag as SourceDocumentUploadItem;
            if (documentItem == null) return;

            var startingDir = _activeSubject?.GetSubjectDirectory();
            // This check is case-sensitive. For a type containing "video" the picker starts in the
            // subject's videos subfolder, otherwise in attachments, and falls back to the subject
            // directory itself when that subfolder is missing.
            var dirSuffix = documentItem.GeneralFileType.Contains("video") ? @"\videos" : @"\attachments";
            if (_fileSystem.DirectoryExists(startingDir + dirSuffix)) startingDir += dirSuffix;
            var openFileDialog = new OpenFileDialog
            {
                Title = "Select file for " + documentItem.DocumentName,
                Filter = GetFileFilter(documentItem.GeneralFileType),
                InitialDirectory = string.IsNullOrEmpty(startingDir) ? null : Path.GetFullPath(startingDir)
            };

            if (openFileDialog.ShowDialog() == true)
            {
                // Cancelling the picker keeps the item's previous selection and the status
                // message.
                documentItem.SelectedFilePath = openFileDialog.FileName;
                lblStatusMessage.Content = "";
            }

            // Update accept button state
            var requiredDocsWithoutFiles = Documents.Where(d => d.IsRequired && !d.HasFile).ToList();

            // Re-evaluated even after a cancelled pick; Accept stays disabled while any required
            // item lacks a file, and optional items never block it.
            btnAccept.IsEnabled = !requiredDocsWithoutFiles.Any();
        }

        private string GetFileFilter(string generalFileType)
        {
            // The type is lower-cased, so "Video" and "video" match alike. The checks run in
            // order: pdf wins over everything, and a type naming both video and audio gets the
            // combined media filter before the single-kind ones.
            var typeToUpper = generalFileType.ToLower();

            if (typeToUpper.IndexOf("pdf") >= 0)
            {
                return "PDF Files (*.pdf)|*.pdf|All Files (*.*)|*.*";
            }

            if (typeToUpper.IndexOf("video") >= 0 && typeToUpper.IndexOf("audio") >= 0)
            {
                return "Media Files|*.m4a;*.mp4;*.mkv;*.avi;*.mov;*.mp3;*.wav;*.aac;*.wmv;*.wma|All Files (*.*)|*.*";
            }

            if (typeToUpper.IndexOf("video") >= 0)
            {
                return "Video Files (*.mp4;*.mkv;*.avi;*.wmv;*.mov)|*.mp4;*.mkv;*.avi;*.wmv;*.mov|All Files (*.*)|*.*";
            }

            if (typeToUpper.IndexOf("audio") >= 0)
            {
                return "Audio Files (*.m4a;*.mp3;*.wav;*.wma;*.aac;*.mp4;*.mkv)|*.m4a;*.mp3;*.wav;*.aac;*.wma;*.mkv;*.mp4|All Files (*.*)|*.*";
            }

            if (typeToUpper.IndexOf("image") >= 0)
            {
                return "Image Files (*.jpg;*.jpeg;*.png;*.gif;*.bmp)|*.jpg;*.jpeg;*.png;*.gif;*.bmp|All Files (*.*)|*.*";
            }

            return "All Files (*.*)|*.*";
        }

        private string GetContentType(string filePath, string generalFileType)
        {
            // Lower-cased so ".MP4" maps like ".mp4"; a path with no extension gives an empty
            // string and falls to application/octet-stream, as does any extension not listed.
            var extension = Path.GetExtension(filePath).ToLower();
            switch (extension)
            {
                case ".pdf": return "application/pdf";
                case ".wmv": return "video/x-ms-wmv";
                case ".mp4": return "video/mp4";
                case ".mkv": return "video/x-matroska";
                case ".avi": return "video/x-msvideo";
                case ".mov": return "video/quicktime";
                case ".wma": return "audio/x-ms-wma";
                case ".mp3": return "audio/mp3";
                case ".wav": return "audio/wav";
                case ".aac": return "audio/x-m4a";
                case ".m4a": return "audio/x-m4a";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                default: return "application/octet-stream";
            }
        }

        // Core upload functionality
        private async Task<Report> UploadDocuments()
        {
            // Both validation checks return null before any network call, so btnAccept_Click
            // re-enables Accept and leaves the message visible.
            var requiredDocsWithoutFiles = Documents.Where(d => d.IsRequired && !d.HasFile).ToList();
            if (requiredDocsWithoutFiles.Any())
            {
                lblStatusMessage.Content = "Please select files for all required documents";
                return null;
            }

            var docsWithFiles = Documents.Where(d => d.HasFile).ToList();
            if (!docsWithFiles.Any())
            {
                lblStatusMessage.Content = "Please select at least one file to upload";
                return null;
            }

            lblStatusMessage.Content = "";

            // A fresh source for each run; the finally block disposes it and resets the field to
            // null.
            _globalCancellationTokenSource = new CancellationTokenSource();

            try
            {
                // Step 1: Get presigned URLs
                var uploadFiles = docsWithFiles.Select(d => new SourceDocumentUploadInfo
                {
                    DocumentId = d.DocumentId,
                    Filename = d.FileName,
                    ContentType = GetContentType(d.SelectedFilePath, d.GeneralFileType)
                }).ToList();

                // Only items with a selected file are sent; the documents in the response are
                // matched back to items by Id below.
                var reportDocuments = await _apiClient.GetPresignedUrlsAsync(this._authDetails, ReportDetails.Id, uploadFiles);

                // Step 2: Upload files to S3
                var uploadTasks = new List<Task>();
                foreach (var doc in reportDocuments.Documents)
                {
                    // Returned documents with no matching item are skipped without error.
                    var documentItem = Documents.FirstOrDefault(d => d.DocumentId == doc.Id);
                    if (documentItem != null)
                    {
                        // Linked to the run's source, so cancelling the run also cancels this
                        // item's upload.
                        documentItem.CancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_globalCancellationTokenSource.Token);
                        // Each upload starts at once, so all files transfer concurrently.
                        var uploadTask = UploadDocumentAsync(documentItem, doc.PresignedUrl);
                        uploadTasks.Add(uploadTask);
                    }
                }

                // UploadDocumentAsync catches its own exceptions and records the outcome in
                // UploadStatus, so WhenAll finishes normally and results are read back from those
                // strings.
                await Task.WhenAll(uploadTasks);

                // Check if any uploads failed or were cancelled
                var cancelledCount = Documents.Count(d => d.UploadStatus == "Cancelled");
                // Counted over all items; those never uploaded still read "Ready" and count as
                // neither cancelled nor failed.
                var failedCount = Documents.Count(d => d.UploadStatus.StartsWith("Failed"));
         
                if (cancelledCount > 0 || failedCount > 0)
                {
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports__some_docs_not_uploaded"), Prinonia.Controls.NotificationType.Warning, true);
                    // Processing is not started; returning null lets the user retry. The retry
                    // requests new presigned URLs and uploads every selected file again.
                    return null;
                }
                else
                {
                    NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports__all_docs_uploaded"), Prinonia.Controls.NotificationType.Success);
                }

                // Step 3: Start processing
                var startReportResult = await _apiClient.StartProcessingReportAsync(this._authDetails, ReportDetails.Id);
                // The status message from the start call is inserted into the localized status
                // text.
                NavigationManager.ShowToast(string.Format(I18n.tr("cpsproi18n_polygraphreports__report_status"), startReportResult.StatusMessage), Prinonia.Controls.NotificationType.Info);

                var event2 = Telemetry.Event.FromApp("PolygraphReports.ReportCreated");
                event2.Params.Add("Language", I18n.GetCurrentLanguageCode());
                var telemetry = new Telemetry()
                    .Record(event2);
                telemetry.Publish();
                // This Report is the value btnAccept_Click passes to the TaskCompletionSource.
                return startReportResult;
            }
            catch (Exception ex)
            {
                // Errors from the presigned URL request, the start call or telemetry end here: a
                // warning toast, a log entry and a null result.
                NavigationManager.ShowToast(I18n.tr("cpsproi18n_polygraphreports__upload_failed"), Prinonia.Controls.NotificationType.Warning, true);
                Log.LogError("Document upload failed", ex);
                return null;
            }
            finally
            {
                // Cleanup
                _globalCancellationTokenSource?.Dispose();
                // Cleared so that Cancel and Unloaded find no active run to cancel.
                _globalCancellationTokenSource = null;

                foreach (var documentItem in Documents)
                {
                    // Progress and token sources are reset on every item, but UploadStatus is kept
                    // so each row still shows how its last upload ended.
                    documentItem.IsUploading = false;
                    documentItem.UploadProgress = 0;
                    documentItem.CancellationTokenSource?.Dispose();
                    documentItem.CancellationTokenSource = null;
                }
            }
        }

        private async Task UploadDocumentAsync(SourceDocumentUploadItem documentItem, string uploadUrl)
        {
            try
            {
                // Set before the await so the row shows the upload as started even before the
                // first progress callback.
                documentItem.IsUploading = true;
                documentItem.UploadProgress = 0;
                documentItem.UploadStatus = "Uploading...";

                var contentType = GetContentType(documentItem.SelectedFilePath, documentItem.GeneralFileType);

                // Upload with progress reporting
                await _apiClient.UploadFileToS3Async(uploadUrl, documentItem.SelectedFilePath, contentType,
                    (bytesUploaded, totalBytes) =>
                    {
                        // Ensure we're on the UI thread for updates
                        Dispatcher.Invoke(() =>
                        {
                            // For example, 5,242,880 of 10,485,760 bytes gives 50, shown as "5 MB
                            // / 10 MB (50.0%)".
                            var progress = ((double)bytesUploaded / totalBytes) * 100;
                            documentItem.UploadProgress = progress;
                            documentItem.UploadStatus = $"{FormatBytes(bytesUploaded)} / {FormatBytes(totalBytes)} ({progress:F1}%)";
                        });
                    },
                    documentItem.CancellationTokenSource.Token);

                documentItem.UploadStatus = "Upload complete";
            }
            catch (Exception ex)
            {
                // Cancellation is told apart from failure by the message text; the standard "The
                // operation was canceled." contains "canceled".
                if (ex.Message.Contains("cancelled") || ex.Message.Contains("canceled"))
                {
                    documentItem.UploadStatus = "Cancelled";
                }
                else
                {
                    // The exception message is kept after "Failed", and UploadDocuments counts the
                    // failure by that prefix.
                    documentItem.UploadStatus = $"Failed: {ex.Message}";
                }
            }
            finally
            {
                // Runs on success, failure and cancellation alike.
                documentItem.IsUploading = false;
            }
        }

        private string FormatBytes(long bytes)
        {
            string[] suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblBytes = bytes;

            // Divides by 1024 until the value is below 1024 or TB is reached. For example, 1536
            // gives "1.5 KB", and 2048 TB stays "2048 TB" because no larger suffix exists.
            for (i = 0; dblBytes >= 1024 && i < suffix.Length - 1; i++)
            {
                dblBytes /= 1024;
            }

            // The "0.##" format shows at most two decimals and drops trailing zeros.
            return string.Format("{0:0.##} {1}", dblBytes, suffix[i]);
        }

        private void HandleControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Cancel all uploads when control is unloaded
            _globalCancellationTokenSource?.Cancel();
            _globalCancellationTokenSource?.Dispose();

            foreach (var documentItem in Documents)
            {
                documentItem.CancellationTokenSource?.Dispose();
            }
        }

        public void Destroy()
        { }
    }
}
