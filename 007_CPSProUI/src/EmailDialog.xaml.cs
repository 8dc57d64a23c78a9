/*
 * Lets the user pick subjects and their files from a tree, keeps a temporary zip archive in step
 * with those picks, and emails the archive by SMTP, by MAPI or through the system's default mail
 * client, as the "email.email-type" setting chooses. Checking or unchecking rows fires
 * IncludedItemsChanged, which adds or removes archive entries under _zipFileLock and then saves
 * the archive to its temp file on a pool task. Save progress events drive the progress bar and
 * SetStatus, which shows the size and subject count and enables or disables the controls. Accept
 * copies the temp archive to a name derived from the selected subjects and hands it to the chosen
 * sender on a background thread, which reports the outcome through a notification dialog. Cancel
 * waits briefly for a running save to stop, disposes the archive, deletes its temp file and raises
 * CompleteCancel; Destroy detaches the tree handler that root_Loaded attached.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Animation;
using CPSProUI.DialogControls;
using CPSProUI.Providers;
using CPSProUI.EventArguments;
using NLog;
using SimpleMapi;

using Prinonia.Core.IO;
using Prinonia.Core.Config;
using Prinonia.Core;
using CPSCore.CPS;

using Ionic.Zip;
using FileInfo = System.IO.FileInfo;

namespace CPSProUI
{
    /// <summary>
    /// Interaction logic for EmailDialog.xaml
    /// </summary>
    public partial class EmailDialog : UserControl, INavigationDialog
    {
        /// <summary>
        /// Notification dialog shown while sending. Send and SendWithDefaultClient set it on the UI
        /// thread, and worker code reads it to report the outcome.
        /// </summary>
        private NotificationDialog m_SendingDialog = null;
        /// <summary>
        /// MAPI session, created and logged on in btnAccept_Click only on the MAPI path.
        /// SendMAPIMessage reports an error when it is null.
        /// </summary>
        private Mapi m_Mapi = null;
        /// <summary>
        /// Key-state flag passed to IDropTarget.DragEnter and Drop, so the simulated drop is
        /// flagged as a left-button drag.
        /// </summary>
        private const uint MK_LBUTTON = 0x0001;

        #region Dependency properties

        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(EmailDialog), new FrameworkPropertyMetadata(i18n.I18n.tr(""), FrameworkPropertyMetadataOptions.None));

        #endregion // Dependency properties

        #region Events

        /// <summary>
        /// Identifies the CompleteAccept routed event.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept",
          RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmailDialog));

        /// <summary>
        /// CLR wrapper over the bubbling routed event, so handlers can be attached with += from
        /// code or from XAML.
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { this.AddHandler(CompleteAcceptEvent, value); }
            remove { this.RemoveHandler(CompleteAcceptEvent, value); }
        }

        private void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(EmailDialog.CompleteAcceptEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Identifies the CompleteCancel routed event.
        /// </summary>
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel",
          RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(EmailDialog));

        /// <summary>
        /// Occurs when the dialog is cancelled.
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { this.AddHandler(CompleteCancelEvent, value); }
            remove { this.RemoveHandler(CompleteCancelEvent, value); }
        }

        /// <summary>
        /// Raised by btnCancel_Click after the archive has been disposed and before navigating
        /// away.
        /// </summary>
        private void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(EmailDialog.CompleteCancelEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Fills the tree with top-level subjects, preselects the active subject, hides the info
        /// grid on the default-mail-client path and shows the first status. Any failure while
        /// loading subjects leaves an empty list instead of throwing.
        /// </summary>
        void root_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ObservableCollection<Subject> subjects = null;
            try
            {
                subjects = new ObservableCollection<Subject>();

                foreach (Subject subject in Subject.GetSubjects(_serialization.GetSerializer<Subject>(SerializerKind.CPSpro2010), _profileManager.CurrentProfile.Config))
                {
                    // Ids that contain a dot are skipped, so only ids without '.' are listed; for
                    // example "A12" appears and "A12.3" does not.
                    if (subject.Id.IndexOf('.') == -1)
                        subjects.Add(subject);
                }
            }
            catch (Exception)
            {
                subjects = new ObservableCollection<Subject>();
            }

            theSubjectTree.ShowChartOptions = false;
            theSubjectTree.ShowSubjectProfileOptions = false;

            theSubjectTree.Subjects = subjects;
            // UnselectAll runs before the handler is attached, so clearing the initial state
            // triggers no archive work.
            theSubjectTree.UnselectAll();
            theSubjectTree.IncludedItemsChanged += new EventHandler<RoutedItemsChangedEventArgs>(theSubjectTree_IncludedItemsChanged);

            // Runs only when a subject is active and the current content is not the subject list.
            // The handler is already attached at this point, so any change notification from
            // checking this row reaches it.
            if(SubjectProvider.ActiveSubject != null && !NavigationManager.CurrentContentIsSubjectList)
            {
                foreach(SubjectListingItem item in theSubjectTree.Items)
                {
                    if(item.SubjectId == SubjectProvider.ActiveSubject.ID)
                    {
                        item.IsChecked = true;
                        item.IsSelected = true;
                        item.ExpandDownward();
                        item.BringIntoView();
                        // Only the first row with the active subject's id is checked.
                        break;
                    }
                }
            }

            // btnAccept_Click reads no addresses on the default-mail-client path, so this grid is
            // hidden.
            if (IsDefaultMailClient())
            {
                this.theEmailInfoItemGrid.Visibility = Visibility.Collapsed;
            }

            SetStatus();
        }

        /// <summary>
        /// Call this before discarding the dialog so the tree no longer references it. Removing
        /// with a new delegate works because delegates with the same target and method compare
        /// equal.
        /// </summary>
        public void Destroy()
        {
            theSubjectTree.IncludedItemsChanged -= new EventHandler<RoutedItemsChangedEventArgs>(theSubjectTree_IncludedItemsChanged);
        }

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

         
        #endregion // Events

        /// <summary>
        /// Archive under construction. InitZipFile creates it lazily, it is changed under
        /// _zipFileLock, and DisposeZipFile sets it back to null. The send paths test it for null
        /// to decide whether anything has been selected.
        /// </summary>
        Ionic.Zip.ZipFile _zipFile = null;
        /// <summary>
        /// Temp file the archive is saved to. The file that gets attached is a copy placed next to
        /// it, named by GetAttachmentPath.
        /// </summary>
        private string _zipFilePath = null;
        /// <summary>
        /// Guards entry changes and Save, so a background save never overlaps with entries being
        /// added or removed.
        /// </summary>
        private readonly object _zipFileLock = new object();

        /// <summary>
        /// Composite format with slots for the size, the unit, the number of selected subjects and
        /// the total number of rows.
        /// </summary>
        private string _statusFormat;

        /// <summary>
        /// Set true when a save starts and cleared on completion or cancel. While it is true,
        /// SetStatus disables the buttons and the tree, and btnCancel_Click waits.
        /// </summary>
        private bool _zipFileSaveInProgress = false;
        /// <summary>
        /// Set by btnCancel_Click. The next SaveProgress callback sees it and cancels the save.
        /// </summary>
        private bool _zipFileCancelSave = false;

        private readonly UserProfileManager _profileManager;
        private readonly ISerialization _serialization;

        public EmailDialog(UserProfileManager profileManager, ISerialization serialization)
        {
            _profileManager = profileManager;
            _serialization = serialization;

            InitializeComponent();

            _statusFormat = i18n.I18n.tr("");
        }

        /// <summary>
        /// Creates the archive once, with UTF-8 entry names and Zip64 only when needed, and hooks
        /// the progress handlers. It then saves the empty archive straight away so _zipFilePath
        /// exists before any entries are added. Later calls return the existing instance.
        /// </summary>
        private ZipFile InitZipFile()
        {
            if (_zipFile == null)
            {
                _zipFile = new ZipFile(Encoding.UTF8);
                _zipFile.UseZip64WhenSaving = Zip64Option.AsNecessary;
                _zipFile.AddProgress += _zipFile_AddProgress;
                _zipFile.SaveProgress += _zipFile_SaveProgress;

                // GetTempFileName creates a zero-byte file, and the Save that follows overwrites
                // it with a valid empty zip.
                _zipFilePath = Path.GetTempFileName();
                _zipFile.Save(_zipFilePath);
            }

            return _zipFile;
        }

        /// <summary>
        /// Runs on the saving thread. Cancel is checked here directly so it takes effect
        /// immediately. UI updates are posted with BeginInvoke, so the save never blocks waiting
        /// for the UI thread.
        /// </summary>
        private void _zipFile_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (_zipFileCancelSave == true)
            {
                e.Cancel = true;
                _zipFileSaveInProgress = false;
                return; //bail out
            }

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                switch (e.EventType)
                {
                    case ZipProgressEventType.Saving_Started:
                        btnAccept.IsEnabled = false;
                        // A new save clears any old cancel request and marks the save as in
                        // progress.
                        _zipFileCancelSave = false;
                        _zipFileSaveInProgress = true;
                        this.prgZipProgress.Value = 0;
                        break;

                    case ZipProgressEventType.Saving_BeforeWriteEntry:
                        lblZipProgress.Text = i18n.I18n.tr("cpsproi18n_emaildia_archiving_0", new string[]{ e.CurrentEntry.FileName });
                        // The range is 100 units per entry, so each entry's bytes add up to 100;
                        // for example, three entries give a range of 0 to 300.
                        this.prgZipProgress.Maximum = (e.EntriesTotal * 100);
                        break;

                    case ZipProgressEventType.Saving_EntryBytesRead:
                        this.prgZipProgress.Value += ((e.BytesTransferred / e.TotalBytesToTransfer) * 100);
                        if (e.BytesTransferred != 0) //skip when a new file is started
                            SetStatus();
                        break;

                    case ZipProgressEventType.Saving_Completed:
                        lblZipProgress.Text = string.Empty;
                        this.prgZipProgress.Value = this.prgZipProgress.Maximum;
                        lblZipProgress.Text = i18n.I18n.tr("cpsproi18n_emaildia_archive_updated");
                        _zipFileSaveInProgress = false;
                        SetStatus();
                        // After 1.5 s on a pool thread, the bar and label are cleared, unless a
                        // new save has started meanwhile; the check inside the dispatched action
                        // catches that case.
                        Action waitFunction = new Action(() =>
                        {
                            System.Threading.Thread.Sleep(1500);
                            this.Dispatcher.Invoke(new Action(() =>
                            {
                                if (_zipFileSaveInProgress == true)
                                    return; //bail out

                                this.prgZipProgress.Value = 0;
                                lblZipProgress.Text = string.Empty;
                            }));
                        });
                        System.Threading.Tasks.Task.Run(waitFunction);
                        break;
                }
            }));

        }

        /// <summary>
        /// Shows the archive size in Kb, Mb or Gb, the number of subjects with something to include
        /// and the total number of rows, with a warning when the archive is large. Controls are
        /// enabled only while no save runs. If the archive exists but its file does not, it
        /// requests a save and runs itself again afterwards. If the file length cannot be read, it
        /// retries through the dispatcher after 250 ms.
        /// </summary>
        private void SetStatus()
        {
            double size = 0;
            if (_zipFile != null)
            {               
                if (!File.Exists(_zipFilePath))
                {
                    // SetStatus is passed as the callback, so it runs again on the UI thread once
                    // the save has finished.
                    SaveZipFile(SetStatus);
                    System.Threading.Thread.Sleep(250);
                    return;
                }
                try
                {
                    // Size in kilobytes; for example, 3,145,728 bytes gives 3072 Kb, which the
                    // unit steps below turn into 3.0 Mb.
                    size = (double)(new FileInfo(_zipFilePath).Length / 1024d);
                }
                catch (System.Exception)
                {
                    System.Threading.Thread.Sleep(250);
                    // Reading the length can fail while the file is being written, so the status
                    // is retried later on the dispatcher.
                    this.Dispatcher.BeginInvoke(new Action(SetStatus), null);
                    return;
                } 
            }



            int numSubjects = 0;
            foreach (SubjectListingItem item in this.theSubjectTree.Items)
            {
                if (item.HasAnythingToInclude)
                    numSubjects++;
            }

            string text = _statusFormat;
            string unit = "Kb";
            // Each step divides by 1024 once, up to Gb; for example, 20480 Kb becomes 20.0 Mb.
            if (size >= 1024)
            {
                unit = "Mb";
                size /= 1024;
                if (size >= 1024)
                {
                    unit = "Gb";
                    size /= 1024;
                }
            }
            this.bdrStatus.Background = Brushes.LightGray;
            this.lblStatus.Foreground = Brushes.Black;
            // The warning appears at 20 Mb or more, or at any Gb size; for example, 19.9 Mb stays
            // grey while 20.0 Mb gets the warning colours.
            if ((unit == "Mb" && size >= 20) || unit == "Gb")
            {
                string warningMessage = i18n.I18n.tr("cpsproi18n_emaildia__status_size_warning");
                text = string.Format("{0}\r\n{1}", text, warningMessage);
                this.bdrStatus.Background = Brushes.Bisque;
                this.lblStatus.Foreground = Brushes.DarkRed;
            }

            // The arguments fill slots {0} to {3} of _statusFormat. The warning text appended
            // after the line break is used without slots.
            this.lblStatus.Text = string.Format(text, size.ToString("0.0"), unit, numSubjects, this.theSubjectTree.Items.Count);

            // Accept also needs at least one subject with something to include.
            this.btnAccept.IsEnabled = (_zipFileSaveInProgress == false) && numSubjects > 0;
            this.btnSelectAll.IsEnabled = (_zipFileSaveInProgress == false);
            this.btnUnselectAll.IsEnabled = (_zipFileSaveInProgress == false);
            this.theSubjectTree.IsEnabled = (_zipFileSaveInProgress == false);
        }

        /// <summary>
        /// Hooked by InitZipFile. Adding entries reports nothing here.
        /// </summary>
        void _zipFile_AddProgress(object sender, AddProgressEventArgs e)
        {
        }

        /// <summary>
        /// Set while Select All or Unselect All runs, so this handler skips the per-row changes;
        /// those buttons rebuild the whole archive with CreateZipFile instead.
        /// </summary>
        bool __ignoreItemsChanged = false;
        /// <summary>
        /// For each added or removed row, brings its archive entries in line with its current
        /// checks under the lock, then saves once for the whole batch. A notification with no added
        /// and no removed items does nothing.
        /// </summary>
        void theSubjectTree_IncludedItemsChanged(object sender, RoutedItemsChangedEventArgs e)
        {
            if (__ignoreItemsChanged)
                return;

            if (e.ItemsAdded.Count == 0 && e.ItemsRemoved.Count == 0)
                return;

            foreach (object item in e.ItemsAdded)
            {
                if (item is SubjectListingItem)
                    lock (_zipFileLock)
                        ProcessSubjectListingItem((SubjectListingItem)item);
            }
            // Removed rows go through the same method, which decides from the row's current checks
            // whether to add or remove entries.
            foreach (object item in e.ItemsRemoved)
            {
                if (item is SubjectListingItem)
                    lock (_zipFileLock)
                        ProcessSubjectListingItem((SubjectListingItem)item);
            }

            SaveZipFile();
        }

        /// <summary>
        /// Saves the archive on a pool task under the lock. On the first failure it calls itself
        /// again with retryOnError false, and that retry runs as a separate task with its own
        /// continuation. A failure with retry off reaches the continuation, where it is logged.
        /// savedCallback is invoked on the UI thread.
        /// </summary>
        private void SaveZipFile(Action savedCallback = null, bool retryOnError = true)
        {
            if (_zipFile == null)
                return;

            Action zipThreadFunction = new Action(() =>
            {
                try
                {
                    lock (_zipFileLock)
                        _zipFile.Save(_zipFilePath);
                }
                catch (System.Exception) when (retryOnError)
                {
                    SaveZipFile(savedCallback, false);
                }
            });

            System.Threading.Tasks.Task.Run(zipThreadFunction).ContinueWith((ar) =>
            {
                try
                {
                    // Wait rethrows the task's exception, wrapped in an AggregateException, so it
                    // is caught and logged here.
                    ar.Wait();
                    if (savedCallback != null)
                        this.Dispatcher.Invoke(savedCallback);

                }
                catch (Exception exc)
                {
                    Log.LogError("Error saving the email archive", exc);
                }
            });

        }

        /// <summary>
        /// Syncs one row's archive entries with its checks; callers hold _zipFileLock. Entries live
        /// under "&lt;subjectId&gt;/": the profile file sits directly in that folder, and listed
        /// files go in a subfolder named after their own parent directory. Adding skips entries
        /// that are already present and removing skips absent ones, so repeated calls change
        /// nothing. A row with nothing to include loses every entry under its prefix.
        /// </summary>
        private void ProcessSubjectListingItem(SubjectListingItem item)
        {
            bool includeSubjectProfile = item.ShouldIncludeSubjectProfile;
            bool includeBioSection = item.ShouldIncludeBioSection;
            bool includeOtherInfo = item.ShouldIncludeOtherInfo;
            Subject subject = (Subject)item.Contents;
            string parentPath = string.Format(@"{0}/", subject.Id);
            string localName = null;

            if (item.HasAnythingToInclude)
            {
                // The first row with something to include creates the archive.
                if (_zipFile == null)
                    _zipFile = InitZipFile();

                //add a parent folder entry for the subject
                if (!_zipFile.ContainsEntry(parentPath))
                    _zipFile.AddDirectoryByName(parentPath);

                // Entry name that AddFile will produce for the profile file, used to test whether
                // it is present; for example, id "S7" gives "S7/" followed by the profile's file
                // name.
                localName = string.Format(@"{0}{1}", parentPath, subject.GetFileName(SerializerKind.CPSpro2010));
                if (includeSubjectProfile && !_zipFile.ContainsEntry(localName))
                {
                    _zipFile.AddFile(subject.GetFullPath(SerializerKind.CPSpro2010), parentPath);
                }
                else if (!includeSubjectProfile && _zipFile.ContainsEntry(localName))
                {
                    _zipFile.RemoveEntry(localName);
                }

                // Nine listing categories are handled the same way, and null categories are
                // skipped.
                IEnumerable[] lists = new IEnumerable[] { item.Charts,
                                                          item.QuestionLists,
                                                          item.NumericalScoring,
                                                          item.ResponseMags,
                                                          item.OSS,
                                                          item.Probabilities,
                                                          item.Videos,
                                                          item.Audios,
                                                          item.Attachments
                                                        };
                foreach (IEnumerable list in lists)
                {
                    if (list != null)
                    {
                        foreach (ListingItem listItem in list)
                        {
                            string fileName = Path.GetFileName(listItem.FilePath);
                            // The folder is the last directory of the source path; for example,
                            // "C:\Data\S7\Charts\c1.dat" gives the entry "S7/Charts/c1.dat".
                            string parentFolder = Path.GetFileName(Path.GetDirectoryName(listItem.FilePath));
                            string folderPath = string.Format(@"{0}{1}/", parentPath, parentFolder);
                            if ((listItem is QuestionListListingItem) && (listItem as QuestionListListingItem).IsActive) //hack for question lists because they are organized differently
                                folderPath = parentPath;

                            localName = string.Format(@"{0}{1}", folderPath, fileName);
                            // AddFile places the file under folderPath with its own file name,
                            // which matches localName.
                            if (listItem.IsChecked && !_zipFile.ContainsEntry(localName))
                            {
                                _zipFile.AddFile(listItem.FilePath, folderPath);
                            }
                            else if (!listItem.IsChecked && _zipFile.ContainsEntry(localName))
                            {
                                _zipFile.RemoveEntry(localName);
                            }
                        }
                    }
                }

            }
            else
            {
                // The trailing slash in parentPath keeps the prefix "S7/" from also matching
                // entries of "S70/". The folder entry itself is removed too.
                if (_zipFile != null)
                {
                    // Names are collected first because entries cannot be removed while Entries is
                    // being enumerated.
                    List<string> removeEntries = new List<string>();
                    foreach (ZipEntry entry in this._zipFile.Entries)
                    {
                        if (entry.FileName.StartsWith(parentPath))
                            removeEntries.Add(entry.FileName);
                    }
                    this._zipFile.RemoveEntries(removeEntries);
                }
            }


        }

        /// <summary>
        /// Selects every row with the per-row handling suppressed, then rebuilds all entries from
        /// the tree and saves once.
        /// </summary>
        private void btnSelectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            __ignoreItemsChanged = true;
            this.theSubjectTree.SelectAll();
            // CreateZipFile creates the archive if needed, so this works even before any row has
            // been checked.
            CreateZipFile();
            SetStatus();
            __ignoreItemsChanged = false;
        }

        private void btnUnselectAll_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            __ignoreItemsChanged = true;
            // The rebuild that follows removes each unchecked row's entries, leaving the archive
            // itself in place.
            this.theSubjectTree.UnselectAll();
            CreateZipFile();
            SetStatus();
            __ignoreItemsChanged = false;
        }

        /// <summary>
        /// Builds a MailMessage from trimmed, non-empty addresses, reads the server, port and
        /// account from the "email.*" config keys, attaches the file and sends over SSL with the
        /// account's credentials. It returns true on failure, not on success: any exception
        /// navigates back, shows its message and yields true. It runs on a pool thread from
        /// SendMessage, hence the dispatcher check.
        /// </summary>
        private bool SendSMTPMessage(string[] to, string[] cc, string subject, string message, string filePath, string attachmentName)
        {
            bool hasFailed = false;
            try
            {
                MailMessage aMailMessage = new MailMessage();
                if (to != null && to.Length > 0)
                {
                    foreach (string sToAddress in to)
                    {
                        // Splitting can leave empty pieces; for example, "a@x;" gives "a@x" and
                        // "", and the empty one is dropped here.
                        string aTrimedToAddress = sToAddress.Trim();
                        if (aTrimedToAddress != null && aTrimedToAddress != "")
                        {
                            aMailMessage.To.Add(aTrimedToAddress);
                        }
                    }
                }
                if (cc != null && cc.Length > 0)
                {
                    foreach (string sCcAddress in cc)
                    {
                        string aTrimedCcAddress = sCcAddress.Trim();
                        if (aTrimedCcAddress != null && aTrimedCcAddress != "")
                        {
                            aMailMessage.CC.Add(aTrimedCcAddress);
                        }
                    }
                }
                if (subject != null && subject != "")
                    aMailMessage.Subject = subject;
                else
                    aMailMessage.Subject = "";
                if (message != null && message != "")
                    aMailMessage.Body = message;
                else
                    aMailMessage.Body = "";

                //Get SMTP server and email account  information
                ActiveConfigProvider config = ActiveConfigProvider.Instance;

                string sSmtpServer = (string)config.GetValue("email.smtp-server");
                // The cast requires the config to hold a boxed int; any other type throws
                // InvalidCastException, which the catch below reports as a send error.
                int iServerPort = (int)config.GetValue("email.smtp-port");
                string sEmailAddress = (string)config.GetValue("email.email-account-address");
                string sEmailPassword = (string)config.GetValue("email.email-account-password");

                // A recipient in To or CC is required, and this is checked before the server
                // settings.
                if (aMailMessage.To.Count <= 0 && aMailMessage.CC.Count <= 0)
                    throw new Exception("Email must have a valid recipient.");

                if (sSmtpServer == null || sSmtpServer == ""
                    || iServerPort <= 0
                    || sEmailAddress == null || sEmailAddress == ""
                    || sEmailPassword == null || sEmailPassword == "")
                {
                    throw new Exception("Invalid SMTP settings.\nPlease configure your email settings.");
                }

                //Set the email account settings
                aMailMessage.From = new MailAddress(sEmailAddress);

                //File attachment
                if (filePath != null)
                {
                    aMailMessage.Attachments.Add(new Attachment(filePath));
                    
                    if (attachmentName != null)
                    {
                        // Attachments[0] is the file just added, the only attachment.
                        aMailMessage.Attachments[0].Name = attachmentName;
                    }
                }

                //Create and initialize SMTP Client
                SmtpClient aSmtpClient = new SmtpClient(sSmtpServer, iServerPort);
                aSmtpClient.EnableSsl = true;
                aSmtpClient.Credentials = new NetworkCredential(sEmailAddress, sEmailPassword);

                //Send email message
                aSmtpClient.Send(aMailMessage);

                // Disposing the message also disposes its attachment, releasing the file so
                // SendMessage can delete it.
                aMailMessage.Dispose();
            }
            catch (Exception exc)
            {
                // Navigate is dispatched when called off the UI thread, while ShowError is called
                // directly from the current thread.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        NavigationManager.Navigate();
                    }));
                }
                else
                    NavigationManager.Navigate();

                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_emaildia__error_occured_sending") + exc.Message.ToString(), i18n.I18n.tr("cpsproi18n_emaildia__send_message_error"));

                hasFailed = true;
            }

            return hasFailed;
        }
        /// <summary>
        /// Same contract as SendSMTPMessage, but goes through the logged-on m_Mapi session. It
        /// resets the session, adds the To recipients and then the CC recipients (CC flagged true),
        /// attaches the file and sends. It returns true on failure.
        /// </summary>
        private bool SendMAPIMessage(string[] to, string[] cc, string subject, string message, string filePath, string attachmentName)
        {
            bool hasFailed = false;
            try
            {
                if (m_Mapi != null)
                {
                    int nRecipCount = 0;
                    m_Mapi.Reset();
                    if (to != null && to.Length > 0)
                    {
                        foreach (string sToAddress in to)
                        {
                            string aTrimedToAddress = sToAddress.Trim();
                            if (aTrimedToAddress != null && aTrimedToAddress != "")
                            {
                                m_Mapi.AddRecip(aTrimedToAddress, null, false);
                                nRecipCount++;
                            }
                        }
                    }
                    if (cc != null && cc.Length > 0)
                    {
                        // Add CC recipients
                        foreach (string sCcAddress in cc)
                        {
                            string aTrimedCcAddress = sCcAddress.Trim();
                            if (aTrimedCcAddress != null && aTrimedCcAddress != "")
                            {
                                m_Mapi.AddRecip(aTrimedCcAddress, aTrimedCcAddress, true);
                                nRecipCount++;
                            }
                        }
                    }
                    if (subject != null && subject != "")
                        subject = subject;
                    else
                        subject = "";
                    if (message != null && message != "")
                        message = message;
                    else
                        message = "";

                    // Validity depends on the counted recipients; for example, to = {" "} with cc
                    // = {""} counts 0 and fails.
                    if (nRecipCount == 0)
                        throw new Exception("Email must have a valid recipient.");

                    if (filePath != null)
                    {
                        // The attachment is shown under the given name, or under the file's own
                        // name when none is given.
                        m_Mapi.Attach(filePath, attachmentName ?? System.IO.Path.GetFileName(filePath));
                    }

                    // Send mail
                    if (!m_Mapi.Send(subject, message))
                        throw new Exception("Send Failed.");
                }
                else
                    throw new Exception(i18n.I18n.tr("cpsproi18n_emaildia__could_not_send_email_through_mapi"));

            }
            catch (Exception exc)
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() => {
                        NavigationManager.Navigate();
                    }));
                }
                else
                    NavigationManager.Navigate();

                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_emaildia__error_occured_sending") + exc.Message.ToString(), i18n.I18n.tr("cpsproi18n_emaildia__send_message_error"));

                hasFailed = true;
            }

            return hasFailed;
        }

        /// <summary>
        /// Sends on a pool thread by SMTP or MAPI, as the config says. If neither matches, nothing
        /// is sent and hasFailed stays false. Afterwards it deletes the attachment copy and updates
        /// the notification dialog with the outcome, making it closable.
        /// </summary>
        private void SendMessage(string[] to, string[] cc, string subject, string message, string filePath, string attachmentName)
        {
            ThreadPool.QueueUserWorkItem((a) =>
            {
                bool hasFailed = false;
                if (IsSmtp())
                {
                    hasFailed = SendSMTPMessage(to, cc, subject, message, filePath, attachmentName);
                }
                else if (IsMapi())
                {
                    hasFailed = SendMAPIMessage(to, cc, subject, message, filePath, attachmentName);
                }

                #region Delete temporary attachment file

                // File.Exists returns false for a null path, so a missing attachment path is
                // skipped.
                if (File.Exists(filePath))
                {
                    try
                    {
                        File.Delete(filePath);
                    }
                    catch (Exception exc)
                    {
                        Log.Debug("Exception", "Error Occured: \n\n" + exc.Message);
                    }
                }

                #endregion

                if (m_SendingDialog != null)
                {
                    // Updates run on the notification dialog's own dispatcher, because this code
                    // is on a pool thread.
                    m_SendingDialog.Dispatcher.Invoke(new Action(() =>
                        {
                            if (!hasFailed)
                                m_SendingDialog.Message = i18n.I18n.tr("cpsproi18n_emaildia__message_sent_success");
                            else
                                m_SendingDialog.Message = i18n.I18n.tr("cpsproi18n_emaildia__an_error_occured_whi");

                            m_SendingDialog.CloseOnAccept = true;
                            m_SendingDialog.ShowAcceptButton = true;
                            // Closing the notification dialog triggers another save of the
                            // archive.
                            m_SendingDialog.CompleteAccept += (object sender, RoutedEventArgs e) => { SaveZipFile(); }; //save the zip file if the sending dialog is closed
                        }));
                }
            });
        }

        /// <summary>
        /// Disposes the archive and deletes its temp file, ignoring errors from either step. It
        /// resets both fields so a later InitZipFile starts fresh.
        /// </summary>
        private void DisposeZipFile()
        {
            if(_zipFile != null)
            {
                try
                {
                    _zipFile.Dispose();
                }
                catch { }
                _zipFile = null;
                if (_zipFilePath != null && System.IO.File.Exists(_zipFilePath))
                {
                    try
                    {
                        System.IO.File.Delete(_zipFilePath);
                    }
                    catch { }
                }
                _zipFilePath = null;
            }
        }

        /// <summary>
        /// Makes sure the archive exists, syncs every row under the lock and saves once.
        /// </summary>
        private void CreateZipFile()
        {
            _zipFile = InitZipFile();
            foreach (SubjectListingItem item in this.theSubjectTree.Items)
            {
                lock (_zipFileLock)
                    ProcessSubjectListingItem(item);
            }
            SaveZipFile();
        }

        /// <summary>
        /// Attachment path in the temp folder: "&lt;subjectId&gt;.cpz" when exactly one subject is
        /// selected, and a fixed multi-subject name for two or more, stopping at the second. With
        /// none selected the name stays empty and the result is the temp directory itself.
        /// </summary>
        private string GetAttachmentPath()
        {
            int count = 0;
            String name = "";
            foreach (SubjectListingItem item in this.theSubjectTree.Items)
            {
                if (item.HasAnythingToInclude)
                {
                    count++;

                    if (count == 1)
                    {
                        name = string.Format("{0}.cpz", item.SubjectId);
                    }
                    else if (count > 1)
                    {
                        name = "FusionSubjects.cpz";
                        break;
                    }
                }
            }

       
            // Uses the same directory as _zipFilePath; callers copy with overwrite, so an earlier
            // attachment with the same name is replaced.
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_zipFilePath), name);
        }

        /// <summary>
        /// Default-mail-client path. It shows a notification dialog, then on a pool task copies the
        /// archive to its attachment name, creates the COM object for the class id below and, if
        /// that object implements IDropTarget, simulates dropping the file onto it at (0,0). Errors
        /// are wrapped and shown by the continuation. It returns true once started, or false with
        /// an error when there is no archive.
        /// </summary>
        private bool SendWithDefaultClient()
        {
           
            if (_zipFile != null)
            {
                // Invoke is synchronous, so m_SendingDialog is set before the task's finally block
                // reads it.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    m_SendingDialog = NavigationManager.ShowNotificationDialog(i18n.I18n.tr("cpsproi18n_emaildia__creating_email_attachment"), false, true);
                }));

                Action sendAction = new Action(() =>
                {
                    object mailer = null;
                    try
                    {
                        string attachmentPath = GetAttachmentPath();
                        File.Copy(_zipFilePath, attachmentPath, true);

                        Type mailerObjType = Type.GetTypeFromCLSID(new Guid("9E56BE60-C50F-11CF-9A2C-00A0C90A90CE")); 
                        mailer = Activator.CreateInstance(mailerObjType);
                        if (mailer != null)
                        {
                            IDropTarget dropTarget = mailer as IDropTarget;
                            if (dropTarget != null)
                            {
                                // The data object carries the file path to drop.
                                DropTargetDataObject dataObject = new DropTargetDataObject(new string[] { attachmentPath });

                                System.Drawing.Point p = new System.Drawing.Point(0, 0);
                                uint dwEffect = 0;
                                // DragEnter comes before Drop, as in a real drag. dwEffect is
                                // passed by ref, and the value it returns is not checked.
                                dropTarget.DragEnter(dataObject, MK_LBUTTON, p, ref dwEffect);
                                dropTarget.Drop(dataObject, MK_LBUTTON, p, ref dwEffect);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error opening the default mail client", ex);
                    }
                    finally
                    {
                        if (m_SendingDialog != null)
                        {
                            // Navigation and clearing the field both happen on the UI thread.
                            this.Dispatcher.BeginInvoke(new Action(() => {
                                NavigationManager.Navigate();
                                m_SendingDialog = null;
                                NavigationManager.Navigate();
                                }
                            ));
                        }
                        // The COM reference is released whether or not the drop succeeded.
                        if(mailer != null)
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(mailer);
                    }
                });
                System.Threading.Tasks.Task.Run(sendAction).ContinueWith((ar) =>
                {
                    try
                    {
                        // Wait rethrows the task's failure. GetBaseException below unwraps it to
                        // the innermost exception, so the message shown is the original cause
                        // rather than the wrapper.
                        ar.Wait();
                    }
                    catch (Exception exc)
                    {
                        NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_emaildia__error_occured_sending") + exc.GetBaseException().Message, i18n.I18n.tr("cpsproi18n_emaildia__send_message_error"));
                    }
                });
                return true;
            }
            NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_emaildia__you_must_select_items_to_email"), i18n.I18n.tr("cpsproi18n_emaildia__incomplete_email"));

 
            return false;
        }
        
        /// <summary>
        /// SMTP or MAPI path. It queues the notification dialog, copies the archive to its
        /// attachment name on the calling thread and hands off to SendMessage. It returns true once
        /// handed off; without an archive it shows an error and returns false.
        /// </summary>
        private bool Send(string[] to, string[] cc, string subject, string message)
        {
            try
            {
                if (_zipFile != null)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        m_SendingDialog = NavigationManager.ShowNotificationDialog(i18n.I18n.tr("cpsproi18n_emaildia__sending_email"), false, true);
                    }));

                    string attachmentPath = GetAttachmentPath();
                    File.Copy(_zipFilePath, attachmentPath, true);

                    SendMessage(to, cc, subject, message, attachmentPath, System.IO.Path.GetFileName(attachmentPath));
         
                    return true;
                }
                else
                    NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_emaildia__must_select_items"), i18n.I18n.tr("cpsproi18n_emaildia__incomplete_email"));
            }
            catch (Exception exc)
            {
                Log.Debug("Exception", "Error Occured: \n\n" + exc.Message + "\n\n" + exc.StackTrace);

                // The sending dialog was queued above: close it once it has shown, and show the error.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    NavigationManager.Navigate();
                }));
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_emaildia__error_occured_sending") + exc.Message.ToString(), i18n.I18n.tr("cpsproi18n_emaildia__send_message_error"));
            }

            return false;
        }

        /// <summary>
        /// Boolean indicators for e-mail paths
        /// </summary>
        /// <returns>Is smtp configured</returns>
        public static bool IsSmtp()
        {
            // Reads "email.email-type". A missing value or any read error counts as no match. The
            // comparison is case-sensitive, so "SMTP" does not match.
            String sEmailType = null;

            try
            {
                sEmailType = ActiveConfigProvider.Instance.GetValue("email.email-type").ToString();
            }
            catch
            {
            }
            return (String.Compare((sEmailType ?? ""), "smtp", false) == 0);
        }
        public static bool IsMapi()
        {
            // Same lookup as IsSmtp, matched case-sensitively against "mapi".
            String sEmailType = null;

            try
            {
                sEmailType = ActiveConfigProvider.Instance.GetValue("email.email-type").ToString();
            }
            catch
            {
            }
            return (String.Compare((sEmailType ?? ""), "mapi", false) == 0);
        }
        /// <summary>
        /// Matching is case-insensitive, so "Default-Mail-Client" matches. A null setting gives
        /// false, because String.Compare orders null before any string.
        /// </summary>
        public static bool IsDefaultMailClient()
        {
            String sEmailType = null;

            try
            {
                sEmailType = ActiveConfigProvider.Instance.GetValue("email.email-type").ToString();
            }
            catch
            {
            }
            return (String.Compare(sEmailType, "default-mail-client", true) == 0);
        }


        /// <summary>
        /// On the default-mail-client path the address boxes are ignored. Otherwise To or CC must
        /// contain text, and each is split on ';' if one is present, else on ',', never on both;
        /// for example, "a@x;b@y,c@z" gives "a@x" and "b@y,c@z". MAPI logs on before sending, while
        /// SMTP sends directly.
        /// </summary>
        private void btnAccept_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (IsDefaultMailClient())
            {
                SendWithDefaultClient();
                return;
            }

            if (txtTo.Text != "" || txtCC.Text != "")
            {
                //Separate recipient Addresses
                string sTo = txtTo.Text;
                string[] toList = new string[] { sTo };
                if (sTo.IndexOf(';') > -1)
                {
                    toList = sTo.Split(';');
                }
                else if (sTo.IndexOf(',') > -1)
                {
                    toList = sTo.Split(',');
                }

                string sCC = txtCC.Text;
                string[] ccList = new string[] { sCC };
                if (sCC.IndexOf(';') > -1)
                {
                    ccList = sCC.Split(';');
                }
                else if (sCC.IndexOf(',') > -1)
                {
                    ccList = sCC.Split(',');
                }

                // Both lists hold at least one element here, either the single original string or
                // a Split result; empty pieces are filtered later by the senders.
                if ((toList != null && toList.Length > 0) || (ccList != null && ccList.Length > 0))
                {

                    if (IsMapi())
                    {
                        m_Mapi = new Mapi();
                        // Logon is given the main window's handle.
                        IntPtr hWnd = (new System.Windows.Interop.WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle);
                        if (m_Mapi.Logon(hWnd))
                            Send(toList, ccList, txtSubject.Text, null);
                        else
                        {
                            // A failed logon clears the session, so no sender uses it.
                            m_Mapi = null;
                            NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_emaildia__could_not_login_to_mapi"), i18n.I18n.tr("cpsproi18n_emaildia__email_error"));
                        }
                    }
                    else if (IsSmtp())
                    {
                        Send(toList, ccList, txtSubject.Text, null);
                    }
                }
                else
                    NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_emaildia__must_enter_valid_address"), i18n.I18n.tr("cpsproi18n_emaildia__incomplete_email"));
            }
            else
                NavigationManager.ShowError(i18n.I18n.tr("cpsproi18n_emaildia__must_enter_address"), i18n.I18n.tr("cpsproi18n_emaildia__incomplete_email"));
        }


        /// <summary>
        /// Polls every 250 ms for up to 2000 ms (eight checks) while a save runs, requesting a
        /// cancel each time, then disposes the archive either way.
        /// </summary>
        private void btnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //give the ZipFile save thread max 2 seconds to stop saving, otherwise , 
            //the Dispose of the ZipFile will most likely throw an exception
            for (int i = 0; i < 2000 && _zipFileSaveInProgress == true; i += 250)
            {
                //tell the zip file to cancel saving, and try again up to max time
                _zipFileCancelSave = true;
                System.Threading.Thread.Sleep(250);
            }

            DisposeZipFile();
            this.RaiseCompleteCancelEvent();
            NavigationManager.Navigate();
        }


    }
}
