/*
 * Lets the user pick subjects and their related files from a subject tree and write them to an
 * optical disc through IMAPI2. On load, subjects are read on a thread-pool thread and the
 * top-level ones are handed back to the UI thread. DeferredInit then fills the tree, lists the
 * recorders in the device combo box, measures the free space on the inserted media and sets up a
 * BackgroundWorker. Each change to the tree's included items rebuilds m_FilesList and redraws the
 * capacity bar from it. A burn runs on the worker: it builds an ISO9660/Joliet image under a fixed
 * "subjects" folder layout, writes the stream, and reports progress through the shared m_burnData,
 * which ProgressChanged reads on the UI thread. Cancellation is checked both while the image is
 * built and inside the write progress callback, and Destroy unhooks the handlers and releases the
 * recorder COM objects.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CPSProUI.i18n;
using CPSProUI.Properties;
using IMAPI2;
using IMAPI2.Interop;
using IMAPI2.MediaItem;
using NLog;
using Prinonia.Core;

namespace CPSProUI
{
    public partial class BurnCDDialog : UserControl, DialogControls.INavigationDialog
    {
        #region Public properties

        /// <summary>
        /// The default header is translated once, when the class's static fields are initialized,
        /// so it uses the language active at that moment.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(BurnCDDialog), new FrameworkPropertyMetadata(I18n.tr("Save to CD"), FrameworkPropertyMetadataOptions.None));
        /// <summary>
        /// Both completion events bubble, so an ancestor such as the hosting navigation container
        /// can handle them without a direct reference to this control.
        /// </summary>
        public static readonly RoutedEvent CompleteAcceptEvent = EventManager.RegisterRoutedEvent("CompleteAccept", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BurnCDDialog));
        public static readonly RoutedEvent CompleteCancelEvent = EventManager.RegisterRoutedEvent("CompleteCancel", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BurnCDDialog));

        /// <summary>
        /// CLR wrapper over HeaderProperty so bindings and code share the same dependency property
        /// value.
        /// </summary>
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        #endregion

        /// <summary>
        /// Both collaborators are stored before InitializeComponent so they are ready when
        /// root_Loaded queues the subject load, which reads the current profile's config and the
        /// subject serializer.
        /// </summary>
        public BurnCDDialog(Prinonia.Core.UserProfileManager userProfileManager, Prinonia.Core.ISerialization serialization)
        {
            _profileManager = userProfileManager;
            _serialization = serialization;
            InitializeComponent();
        }

        /// <summary>
        /// Draws the dialog.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        private void root_Loaded(object sender, RoutedEventArgs e)
        {
            // The wait notice stays up while subjects load in the background; DeferredInit calls
            // NavigationManager.Navigate() only at its very end, after the recorders, media size
            // and worker are set up.
            NavigationManager.ShowNotificationDialog(I18n.tr("Initializing, please wait..."), false, true);
            // Loading subjects can be slow, so it runs on a thread-pool thread; only the result
            // crosses back to the UI thread, because the tree control may be touched only there.
            ThreadPool.QueueUserWorkItem(a =>
            {
                // Starts as an empty array so a failed load still produces an empty, non-null list
                // for the tree.
                CPSCore.CPS.Subject[] subjectList = new CPSCore.CPS.Subject[0];
                try
                {
                    // Subjects are read with the CPSpro2010 serializer kind against the current
                    // profile's configuration.
                    subjectList = CPSCore.CPS.Subject.GetSubjects(_serialization.GetSerializer<CPSCore.CPS.Subject>(Prinonia.Core.IO.SerializerKind.CPSpro2010), _profileManager.CurrentProfile.Config);
                }
                catch (Exception ex)
                {
                    // A load failure is only logged; the dialog carries on with the empty array,
                    // so the user sees an empty tree rather than an error.
                    Log.LogError("BurnCDDialog Init: An un-reported error occured while getting subjects.", ex);
                }

                ObservableCollection<CPSCore.CPS.Subject> subjectListNonBranch = new ObservableCollection<CPSCore.CPS.Subject>();
                // Only top-level subjects are kept: an id with no dot, such as "12", is added,
                // while "12.1" is skipped.
                foreach (CPSCore.CPS.Subject tempSubject in subjectList)
                {
                    //we only want nodes...so we will skip any sub channel nodes here
                    if (tempSubject.Id.IndexOf('.') == -1)
                        subjectListNonBranch.Add(tempSubject);
                }

                // BeginInvoke queues DeferredInit on the UI thread and returns at once, so the
                // pool thread ends without waiting for the tree to be filled.
                this.Dispatcher.BeginInvoke(new Action<ObservableCollection<CPSCore.CPS.Subject>>(DeferredInit), subjectListNonBranch);
            });
        }

        /// <summary>
        /// Runs on the UI thread. The order matters: the tree is filled and its change handler
        /// hooked before RefreshFileList, so m_FilesList matches the first selection; recorders are
        /// added before DetectMedia, because DetectMedia measures whichever device is selected.
        /// </summary>
        private void DeferredInit(ObservableCollection<CPSCore.CPS.Subject> theSubjectList)
        {
            // Chart and subject-profile options are hidden, since the tree here is used only to
            // choose what goes on the disc.
            theSubjectTree.ShowChartOptions = false;
            theSubjectTree.ShowSubjectProfileOptions = false;
            theSubjectTree.Subjects = theSubjectList;
            // Each later change to the included items rebuilds the file list and the capacity bar;
            // Destroy removes this subscription.
            theSubjectTree.IncludedItemsChanged += new EventHandler<EventArguments.RoutedItemsChangedEventArgs>(theSubjectTree_IncludedItemsChanged);
            RefreshFileList();

            // The combo box shows each recorder's ProductId property as its text.
            cmdDevices.DisplayMemberPath = "ProductId";

            MsftDiscMaster2 discMaster = null;
            try
            {
                discMaster = new MsftDiscMaster2();
                // When IMAPI2 reports an unsupported environment the method leaves here: no volume
                // label is set, no media is measured, no worker is created and Navigate is not
                // called. The finally block still releases discMaster.
                if (!discMaster.IsSupportedEnvironment)
                    return;
                // Enumerating the disc master yields the unique id string of each recorder in the
                // system.
                foreach (string uniqueRecorderId in discMaster)
                {
                    MsftDiscRecorder2 discRecorder = new MsftDiscRecorder2();
                    try
                    {
                        // A recorder that fails to initialize is left out of the list. Each
                        // recorder that is added stays a live COM object owned by the combo box
                        // until Destroy releases it.
                        discRecorder.InitializeDiscRecorder(uniqueRecorderId);
                        cmdDevices.Items.Add(discRecorder);
                    }
                    catch (Exception) { /* we shouldn't have an error here, but we want to ignore the recorder if we do */ }
                }
                // The first recorder is selected so that DetectMedia below has a device to
                // measure.
                if (cmdDevices.Items.Count > 0)
                    cmdDevices.SelectedIndex = 0;
            }
            //This will occur if we attempt to get the recorder while in XP Mode on a Win 7 OS.
            catch (COMException)
            {
                // This path also returns early, with the same effects as the
                // unsupported-environment return above.
                NavigationManager.ShowError(I18n.tr("No CD Burners"), I18n.tr("We're sorry, your system has no detected CD burners."));
                return;
            }
            finally
            {
                // Runs on every path, including both early returns, so the disc master is never
                // left alive after enumeration.
                if (discMaster != null && Marshal.IsComObject(discMaster))
                    Marshal.ReleaseComObject(discMaster);
            }
            // The default volume label is the current date, with the month and day written without
            // leading zeros.
            DateTime date = DateTime.Now;
            txtVolumeLabel.Text = date.Year + "_" + date.Month + "_" + date.Day;

            // DetectMedia itself ends by calling UpdateCapacity, so the capacity label is
            // refreshed twice here.
            DetectMedia();
            UpdateCapacity();
            // The worker is created only on this path. Progress reporting carries status text and
            // write progress to the UI, and cancellation lets btnBurn_Click ask a running burn to
            // stop.
            m_backgroundBurnWorker = new BackgroundWorker();
            m_backgroundBurnWorker.WorkerReportsProgress = true;
            m_backgroundBurnWorker.WorkerSupportsCancellation = true;
            m_backgroundBurnWorker.DoWork += new DoWorkEventHandler(backgroundBurnWorker_DoWork);
            m_backgroundBurnWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundBurnWorker_RunWorkerCompleted);
            m_backgroundBurnWorker.ProgressChanged += new ProgressChangedEventHandler(backgroundBurnWorker_ProgressChanged);
            // Reached only after full initialization, so the wait notice shown in root_Loaded is
            // dismissed only when the dialog is usable.
            NavigationManager.Navigate();
        }

        /// <summary>
        /// Cleans up the controls.
        /// </summary>
        public void Destroy()
        {
            // A new delegate instance still removes the earlier subscription, because delegate
            // equality compares the target and the method.
            theSubjectTree.IncludedItemsChanged -= new EventHandler<EventArguments.RoutedItemsChangedEventArgs>(theSubjectTree_IncludedItemsChanged);

            // The worker is null when DeferredInit returned early, so its handlers are detached
            // only if it exists.
            if (m_backgroundBurnWorker != null)
            {
                m_backgroundBurnWorker.DoWork -= new DoWorkEventHandler(backgroundBurnWorker_DoWork);
                m_backgroundBurnWorker.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(backgroundBurnWorker_RunWorkerCompleted);
                m_backgroundBurnWorker.ProgressChanged -= new ProgressChangedEventHandler(backgroundBurnWorker_ProgressChanged);
            }
            // Releases every recorder wrapper created in DeferredInit. The items stay in the combo
            // box, but a later call on a released wrapper throws, so the control is not usable for
            // burning after this.
            foreach (MsftDiscRecorder2 discRecorder in cmdDevices.Items)
            {
                if (discRecorder != null && Marshal.IsComObject(discRecorder))
                    Marshal.ReleaseComObject(discRecorder);
            }
        }

        #region Private methods

        /// <summary>
        /// Detects removable media and queries to get the total free space left on the disc.
        /// </summary>
        private void DetectMedia()
        {
            // With no device selected, nothing is measured and _totalDiscSize keeps its earlier
            // value.
            if (cmdDevices.SelectedIndex == -1)
                return;

            // The combo box items are MsftDiscRecorder2 objects, used here through their
            // IDiscRecorder2 interface.
            IDiscRecorder2 discRecorder = (IDiscRecorder2)cmdDevices.Items[cmdDevices.SelectedIndex];
            MsftFileSystemImage fileSystemImage = null;
            IDiscFormat2Data writeTest = null;
            try
            {
                writeTest = new MsftDiscFormat2Data();
                // Missing or unsupported media sets the size to 0, which UpdateCapacity shows as
                // "Size: ?". This return still runs the finally block but skips the UpdateCapacity
                // call at the end of the method.
                if (!writeTest.IsCurrentMediaSupported(discRecorder))
                {
                    _totalDiscSize = 0;
                    return;
                }
                // The recorder must be assigned before CurrentPhysicalMediaType can be read, and
                // the image defaults are chosen for that media type so FreeMediaBlocks matches the
                // disc.
                writeTest.Recorder = discRecorder;
                IMAPI_MEDIA_PHYSICAL_TYPE mediaType = writeTest.CurrentPhysicalMediaType;
                fileSystemImage = new MsftFileSystemImage();
                fileSystemImage.ChooseImageDefaultsForMediaType(mediaType);
                // On media that already holds data, importing the previous session makes
                // FreeMediaBlocks report the space left after the earlier sessions instead of a
                // blank disc's capacity.
                if (!writeTest.MediaHeuristicallyBlank)
                {
                    fileSystemImage.MultisessionInterfaces = writeTest.MultisessionInterfaces;
                    fileSystemImage.ImportFileSystem();
                }
                long remainingSectors = fileSystemImage.FreeMediaBlocks;
                // Each block is counted as 2048 bytes. For example, 359,844 free blocks give
                // 359,844 × 2048 = 736,960,512 bytes; the product is a long, so it cannot overflow
                // for any disc size.
                int sectorSize = 2048;
                _totalDiscSize = sectorSize * remainingSectors;
            }
            //This will occur if we attempt to detect media while in XP Mode on a Win 7 OS.
            catch (COMException)
            {
                // After this error _totalDiscSize keeps its earlier value, and the UpdateCapacity
                // call below still runs.
                NavigationManager.ShowError(I18n.tr("Operation Not Supported Under Compatibility Mode"), I18n.tr("We're sorry, your version of Windows does not support this operation when running in XP Mode."));
            }
            finally
            {
                if (writeTest != null && Marshal.IsComObject(writeTest))
                    Marshal.ReleaseComObject(writeTest);

                if (fileSystemImage != null && Marshal.IsComObject(fileSystemImage))
                    Marshal.ReleaseComObject(fileSystemImage);
            }
            // Runs after a successful measurement and after the COMException path, but not after
            // the unsupported-media return.
            UpdateCapacity();
        }

        /// <summary>
        /// Updates the disc capacity and bar based on the total selcted file sizes.
        /// </summary>
        private void UpdateCapacity()
        {
            // A size of 0 means unknown media, so no percentage can be computed and the bar is
            // emptied.
            if (_totalDiscSize == 0)
            {
                lblCDSize.Content = I18n.tr("Size: ?");
                pbCDSize.Value = 0;
                return;
            }

            // Uses decimal units (1,000,000 bytes per MB) and integer division for MB, so the
            // value is truncated: 736,960,512 bytes shows "736MB" and 4,700,000,000 shows
            // "4.70GB".
            lblCDSize.Content = _totalDiscSize < 1000000000 ? string.Format("{0}MB", _totalDiscSize / 1000000) : string.Format("{0:F2}GB", (float)_totalDiscSize / 1000000000d);

            // Sums SizeOnDisc over the items that RefreshFileList built, so the list must be
            // rebuilt before this runs, as theSubjectTree_IncludedItemsChanged does.
            long totalSelected = 0;
            foreach (IMediaItem item in m_FilesList)
            {
                totalSelected += item.SizeOnDisc;
            }
            // With nothing selected the bar is emptied and the label shows only the disc capacity,
            // with no "used /" prefix.
            if (totalSelected == 0)
            {
                pbCDSize.Value = 0;
                return;
            }
            // The multiplication happens in long before the value is converted to double. For
            // example, 368,480,256 bytes × 100 / 736,960,512 = 50.0, and the result is rounded to
            // two decimals.
            double totalSelecteConversion = totalSelected * 100; //multiply by 100 to get percentage.
            double discCapacityConversion = _totalDiscSize;
            double percentage = Math.Round(totalSelecteConversion / discCapacityConversion, 2);
            // An over-full selection fills the bar to 100 and returns before the used size is
            // added, so the label shows only the capacity.
            if (percentage > 100)
            {
                //Set the progress bar to 100%, since the total percentage is greater than 100.
                pbCDSize.Value = 100;
                return;
            }
            else
            {
                //Set the progress bar to the percentage value.
                pbCDSize.Value = percentage;
            }

            //Display the size.
            string usedDiscSize = totalSelected < 1000000000 ? string.Format("{0}MB", totalSelected / 1000000) : string.Format("{0:F2}GB", (float)totalSelected / 1000000000d);
            // Prefixes the capacity text already set above, giving a label such as "368MB /
            // 736MB".
            lblCDSize.Content = usedDiscSize + " / " + lblCDSize.Content;
        }

        /// <summary>
        /// Locks and unlocks the controls used in the burn process.
        /// </summary>
        /// <param name="enable">Whether to lock or unlock controls.</param>
        private void EnableBurnUI(bool enable)
        {
            // The burn button, cancel button, options, device list and tree are toggled together.
            // backgroundBurnWorker_RunWorkerCompleted re-enables them all with true once the
            // worker finishes.
            btnBurn.IsEnabled = enable;
            btnCancel.IsEnabled = enable;
            chkCloseMedia.IsEnabled = enable;
            chkEject.IsEnabled = enable;
            txtVolumeLabel.IsEnabled = enable;
            cmdDevices.IsEnabled = enable;
            theSubjectTree.IsEnabled = enable;
            btnSelectAll.IsEnabled = enable;
            btnUnselectAll.IsEnabled = enable;
        }

        /// <summary>
        /// Creates a file system used in the burn process.
        /// </summary>
        /// <param name="discRecorder">Recording device.</param>
        /// <param name="multisessionInterfaces">Interfaces created for use during multisession disc recording.</param>
        /// <param name="dataStream">Detach data from created image file system.</param>
        /// <returns></returns>
        private bool CreateMediaFileSystem(IDiscRecorder2 discRecorder, object[] multisessionInterfaces, out System.Runtime.InteropServices.ComTypes.IStream dataStream)
        {
            string volLabel;
            MsftFileSystemImage fileSystemImage = null;
            try
            {
                // ChooseImageDefaults fits the image to the media in the given recorder, and then
                // both ISO9660 and Joliet file systems are requested.
                fileSystemImage = new MsftFileSystemImage();
                fileSystemImage.ChooseImageDefaults(discRecorder);
                fileSystemImage.FileSystemsToCreate = FsiFileSystems.FsiFileSystemISO9660 | FsiFileSystems.FsiFileSystemJoliet;
                // The text box belongs to the UI thread, so its text is read through
                // Dispatcher.Invoke. Invoke blocks until the lambda has run, so volLabel is set
                // before it is used on the next line.
                volLabel = "";
                this.Dispatcher.Invoke((Action)(() =>
                    {
                        volLabel = txtVolumeLabel.Text;
                    }));
                fileSystemImage.VolumeName = volLabel;

                // While files are added to the image, this event feeds fileSystemImage_Update,
                // which reports each file name to the progress label. The handler is removed
                // before the result image is created.
                fileSystemImage.Update += new DFileSystemImage_EventHandler(fileSystemImage_Update);

                // When the media already holds data, importing the previous session makes the new
                // image extend that session, so earlier files stay on the disc alongside the new
                // ones.
                if (multisessionInterfaces != null)
                {
                    fileSystemImage.MultisessionInterfaces = multisessionInterfaces;
                    fileSystemImage.ImportFileSystem();
                }

                //root is an IFsiDirectoryItem 
                IFsiDirectoryItem rootItem = fileSystemImage.Root;

                //Since we use this list for determining file size, we'll need to keep it in-sync with what gets added.
                if (theSubjectTree.Items != null && theSubjectTree.Items.Count > 0)
                {
                    foreach (SubjectListingItem si in theSubjectTree.Items)
                    {
                        // Cancellation is checked once per subject, so the subject being added
                        // finishes before the loop stops.
                        if (m_backgroundBurnWorker.CancellationPending)
                            break;

                        // The folder names for the serialized types are taken from the global
                        // serialization object rather than from the _serialization passed to the
                        // constructor.
                        var serializer = Global.Serialization;

                        // Disc layout: subjects\<SubjectId>\ holds the subject file, with one
                        // subfolder per category. Four subfolders use fixed names; the others use
                        // each serializer's directory name.
                        var idPath = "subjects";
                        var subjectFolder = idPath + @"\" + si.SubjectId;
                        var chartFolder = subjectFolder + @"\" + serializer.GetSerializer<CPSCore.CPS.Chart>().GetSerializationDirectoryName();
                        var questfolder = subjectFolder + @"\questionlists";
                        var numfolder = subjectFolder + @"\" + serializer.GetSerializer<Prinonia.Polygraph.Analysis.NumericalScore>().GetSerializationDirectoryName();
                        var magfolder = subjectFolder + @"\" + serializer.GetSerializer<Prinonia.Polygraph.Analysis.ResponseMagnitudeScore>().GetSerializationDirectoryName();
                        var ossfolder = subjectFolder + @"\" + serializer.GetSerializer<Prinonia.Polygraph.Analysis.OssScore>().GetSerializationDirectoryName();
                        var probsfolder = subjectFolder + @"\" + serializer.GetSerializer<Prinonia.Polygraph.Analysis.ProbabilityScore>().GetSerializationDirectoryName();
                        var videofolder = subjectFolder + @"\videos";
                        var audiofolder = subjectFolder + @"\audio";
                        var attachmentfolder = subjectFolder + @"\attachments";
                        // Records whether this pass created the subject folder.
                        // CreateSubjectFolder returns false when the folder already exists, so
                        // later categories may try again, and those failures are swallowed.
                        bool createdsubjectfolder = false;

                        //Order Here is SC, Charts, QLs, NS, Mag, OSS, Probs, Video, ATTs
                        if (si.IsChecked)
                        {
                            // The subject's own file is placed directly in its subject folder, not
                            // in a subfolder.
                            FileItem subjectsc = new FileItem(si.FilePath);
                            createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            subjectsc.AddToFileSystem(subjectFolder + @"\", rootItem);
                        }

                        if (si.IncludedCharts.Count > 0)
                        {
                            if (!createdsubjectfolder)
                                createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            // Any exception from AddDirectory is swallowed, for example when the
                            // folder already exists in an imported session, so the files are still
                            // added into the existing folder.
                            try
                            {
                                rootItem.AddDirectory(chartFolder);
                            }
                            catch (Exception) { /* nothing to do here, just ignore it */ }
                            // Every included chart is written; unlike attachments, charts have no
                            // per-item check.
                            foreach (ChartListingItem cli in si.IncludedCharts)
                            {
                                FileItem item = new FileItem(cli.FilePath);
                                item.AddToFileSystem(chartFolder + @"\", rootItem);
                            }
                        }

                        if (si.IncludedQuestionLists.Count > 0)
                        {
                            if (!createdsubjectfolder)
                                createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            try
                            {
                                rootItem.AddDirectory(questfolder);
                            }
                            catch (Exception) { /* ignored */ }
                            foreach (QuestionListListingItem qli in si.IncludedQuestionLists)
                            {
                                FileItem item = new FileItem(qli.FilePath);
                                // The active question list sits at the root of the subject folder,
                                // while all other question lists go into the questionlists
                                // subfolder.
                                if (qli.IsActive)
                                {
                                    item.AddToFileSystem(subjectFolder + @"\", rootItem);
                                }
                                else
                                {
                                    item.AddToFileSystem(questfolder + @"\", rootItem);
                                }
                            }
                        }

                        if (si.IncludedNumericalScoring.Count > 0)
                        {
                            if (!createdsubjectfolder)
                                createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            try
                            {
                                rootItem.AddDirectory(numfolder);
                            }
                            catch (Exception) { /* ignored */ }
                            // The numerical scoring, response magnitude, OSS, probability, video
                            // and audio blocks below all repeat one pattern: ensure the subject
                            // folder exists, try to add the category folder, then add every
                            // included file.
                            foreach (NumericalScoringListingItem nsli in si.IncludedNumericalScoring)
                            {
                                FileItem item = new FileItem(nsli.FilePath);
                                item.AddToFileSystem(numfolder + @"\", rootItem);
                            }
                        }

                        if (si.IncludedResponseMags.Count > 0)
                        {
                            if (!createdsubjectfolder)
                                createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            try
                            {
                                rootItem.AddDirectory(magfolder);
                            }
                            catch (Exception) { /* ignored */ }
                            foreach (ResponseMagListingItem rmli in si.IncludedResponseMags)
                            {
                                FileItem item = new FileItem(rmli.FilePath);
                                item.AddToFileSystem(magfolder + @"\", rootItem);
                            }
                        }

                        if (si.IncludedOSS.Count > 0)
                        {
                            if (!createdsubjectfolder)
                                createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            try
                            {
                                rootItem.AddDirectory(ossfolder);
                            }
                            catch (Exception) { /* ignored */ }
                            foreach (OSSListingItem oli in si.IncludedOSS)
                            {
                                FileItem item = new FileItem(oli.FilePath);
                                item.AddToFileSystem(ossfolder + @"\", rootItem);
                            }
                        }

                        if (si.IncludedProbabilities.Count > 0)
                        {
                            if (!createdsubjectfolder)
                                createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            try
                            {
                                rootItem.AddDirectory(probsfolder);
                            }
                            catch (Exception) { /* ignored */ }
                            foreach (ProbabilitiesListingItem pli in si.IncludedProbabilities)
                            {
                                FileItem item = new FileItem(pli.FilePath);
                                item.AddToFileSystem(probsfolder + @"\", rootItem);
                            }
                        }

                        if (si.IncludedVideos.Count > 0)
                        {
                            if (!createdsubjectfolder)
                                createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            try
                            {
                                rootItem.AddDirectory(videofolder);
                            }
                            catch (Exception) { /* ignored */ }
                            foreach (VideoListingItem vli in si.IncludedVideos)
                            {
                                FileItem item = new FileItem(vli.FilePath);
                                item.AddToFileSystem(videofolder + @"\", rootItem);
                            }
                        }

                        if (si.IncludedAudios.Count > 0)
                        {
                            if (!createdsubjectfolder)
                                createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            try
                            {
                                rootItem.AddDirectory(audiofolder);
                            }
                            catch (Exception) { /* ignored */ }
                            foreach (AudioListingItem auli in si.IncludedAudios)
                            {
                                FileItem item = new FileItem(auli.FilePath);
                                item.AddToFileSystem(audiofolder + @"\", rootItem);
                            }
                        }

                        if (si.IncludedAttachments.Count > 0)
                        {
                            if (!createdsubjectfolder)
                                createdsubjectfolder = CreateSubjectFolder(rootItem, idPath, subjectFolder);
                            try
                            {
                                rootItem.AddDirectory(attachmentfolder);
                            }
                            catch { /* ignored */ }
                            // Only attachments whose IsChecked is true are written, even though
                            // every included attachment is listed.
                            foreach (AttachmentListingItem ali in si.IncludedAttachments)
                            {
                                if (ali.IsChecked)
                                {
                                    FileItem item = new FileItem(ali.FilePath);
                                    item.AddToFileSystem(attachmentfolder + @"\", rootItem);
                                }
                            }
                        }
                    } //foreach SC
                } //if Subjects

                // The handler is removed on the normal path, before the result image is produced.
                fileSystemImage.Update -= new DFileSystemImage_EventHandler(fileSystemImage_Update);

                // A cancel requested during the subject loop is seen here, so no image is built
                // and DoWork sets its result to -1.
                if (m_backgroundBurnWorker.CancellationPending)
                {
                    dataStream = null;
                    return false;
                }
                // CreateResultImage yields the stream handed to Write. The image object itself is
                // released in the finally block below, while the stream is released later by
                // DoWork.
                IFileSystemImageResult result = fileSystemImage.CreateResultImage();
                dataStream = result.ImageStream;
            }
            //This will occur if we attempt to create the image while in XP Mode on a Win 7 OS.
            catch (COMException)
            {
                NavigationManager.ShowError(I18n.tr("Operation Not Supported Under Compatibility Mode"), I18n.tr("We're sorry, your version of Windows does not support this operation when running in XP Mode."));
                dataStream = null;
                return false;
            }
            finally
            {
                if (fileSystemImage != null && Marshal.IsComObject(fileSystemImage))
                    Marshal.ReleaseComObject(fileSystemImage);
            }
            // Reached only when the image stream was created successfully.
            return true;
        }

        /// <summary>
        /// First adds the shared "subjects" folder; that fails quietly for every subject after the
        /// first, because the folder already exists. Then it adds the subject's own folder and
        /// returns true only when that folder was newly created.
        /// </summary>
        private bool CreateSubjectFolder(IFsiDirectoryItem rootItem, string subjectsfolder, string subjectidfolder)
        {
            bool created = false;

            try
            {
                rootItem.AddDirectory(subjectsfolder);
            }
            catch (Exception) { /* ignored */ }
            try
            {
                rootItem.AddDirectory(subjectidfolder);
                created = true;
            }
            catch (Exception) { /* ignored */ }

            return created;
        }

        /// <summary>
        /// Updates the progress ring for the burn process.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="currentFile">Text path to the current file being added to the burn list.</param>
        /// <param name="copiedSectors">Total amount of sectors used to burn.</param>
        /// <param name="totalSectors">Total amount of sectors available.</param>
        private void fileSystemImage_Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.BStr)] string currentFile, [In] int copiedSectors, [In] int totalSectors)
        {
            // Gives the share of sectors copied, using integer division: 250 of 1000 sectors gives
            // 25. Zero or negative counts leave it at 0.
            int percentProgress = 0;
            if (copiedSectors > 0 && totalSectors > 0)
            {
                percentProgress = copiedSectors * 100 / totalSectors;
            }
            // Only updates that carry a file name are reported. ReportProgress delivers them to
            // ProgressChanged on the UI thread, and the same m_burnData instance is passed every
            // time, so the handler reads whatever values it holds when it runs.
            if (!String.IsNullOrEmpty(currentFile))
            {
                // FileInfo is used only to strip the directory part from the reported path.
                FileInfo fi = new FileInfo(currentFile);
                m_burnData.statusMessage = string.Format(I18n.tr("Adding {0} to file system"), fi.Name);
                m_burnData.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_FILE_SYSTEM;
                m_backgroundBurnWorker.ReportProgress(percentProgress, m_burnData);
            }
        }

        /// <summary>
        /// Refreshes the list that has the total amount of files to be burned.
        /// </summary>
        private void RefreshFileList()
        {
            // Collects each subject id that has at least one missing file; the HashSet keeps every
            // id only once, however many of its files are missing.
            HashSet<string> resolveErrorList = new HashSet<string>();
            // The list is rebuilt from scratch on every call, so files that are no longer selected
            // drop out.
            m_FilesList.Clear();
            //Order Here is SC, Charts, QLs, NS, Mag, OSS, Probs, Video
            if (theSubjectTree.Items != null && theSubjectTree.Items.Count > 0)
            {
                foreach (SubjectListingItem si in theSubjectTree.Items)
                {
                    // The subject file counts only when the subject itself is checked, while every
                    // item in each Included collection is counted.
                    if (si.IsChecked)
                    {
                        if (!MakeFileItem(si.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                    foreach (ChartListingItem cli in si.IncludedCharts)
                    {
                        if (!MakeFileItem(cli.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                    foreach (QuestionListListingItem qli in si.IncludedQuestionLists)
                    {
                        if (!MakeFileItem(qli.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                    foreach (NumericalScoringListingItem nsli in si.IncludedNumericalScoring)
                    {
                        if (!MakeFileItem(nsli.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                    foreach (ResponseMagListingItem rmli in si.IncludedResponseMags)
                    {
                        if (!MakeFileItem(rmli.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                    foreach (OSSListingItem oli in si.IncludedOSS)
                    {
                        if (!MakeFileItem(oli.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                    foreach (ProbabilitiesListingItem pli in si.IncludedProbabilities)
                    {
                        if (!MakeFileItem(pli.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                    foreach (VideoListingItem vli in si.IncludedVideos)
                    {
                        if (!MakeFileItem(vli.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                    foreach (AudioListingItem ali in si.IncludedAudios)
                    {
                        if (!MakeFileItem(ali.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                    foreach (AttachmentListingItem atli in si.IncludedAttachments)
                    {
                        if (!MakeFileItem(atli.FilePath))
                        {
                            resolveErrorList.Add(si.SubjectId);
                        }
                    }
                }
            }

            // A missing file causes its whole subject to be unselected in the tree, not just the
            // missing item, and the user is told to check the selection again.
            if (resolveErrorList.Count > 0)
            {
                HashSet<ListingItem> removalList = new HashSet<ListingItem>();
                foreach (SubjectListingItem slItem in theSubjectTree.Items)
                {
                    if (resolveErrorList.Contains(slItem.SubjectId))
                    {
                        removalList.Add(slItem);
                    }
                }
                theSubjectTree.Unselect(removalList, false);
                NavigationManager.ShowError(I18n.tr("Errors adding files to the burn list."), I18n.tr("There have been errors adding some files to the burn list.  Some subjects may no longer have files selected for burning.  It is recommended you re-check the files selected before attempting to burn."));
            }
        }

        /// <summary>
        /// A file is counted only if it exists when the list is refreshed; false tells the caller
        /// to record the owning subject as having an error.
        /// </summary>
        private bool MakeFileItem(string filePath)
        {
            //Make sure the file exists before trying to create the file item
            if (System.IO.File.Exists(filePath))
            {
                FileItem item = new FileItem(filePath);
                m_FilesList.Add(item);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Signals that the selected item list has been changed in the tree view.
        /// </summary>
        /// <param name="sender">Sender data.</param>
        /// <param name="e">Event arguments.</param>
        private void theSubjectTree_IncludedItemsChanged(object sender, EventArguments.RoutedItemsChangedEventArgs e)
        {
            // The list has to be rebuilt before UpdateCapacity, because the capacity bar sums the
            // sizes in m_FilesList.
            RefreshFileList();
            UpdateCapacity();
        }

        /// <summary>
        /// Puts a check in every item in the subject tree and then updates the CD Size indicator.
        /// </summary>
        /// <param name="sender">Sender data.</param>
        /// <param name="e">Event arguments.</param>
        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Only changes the tree; any size update depends on the tree raising
            // IncludedItemsChanged.
            theSubjectTree.SelectAll();
        }

        /// <summary>
        /// Removes a check in every item in the subject tree and then updates the CD Size indicator.
        /// </summary>
        /// <param name="sender">Sender data.</param>
        /// <param name="e">Event arguments.</param>
        private void btnUnselectAll_Click(object sender, RoutedEventArgs e)
        {
            // Like Select All, this only changes the tree and leaves m_FilesList to the change
            // handler.
            theSubjectTree.UnselectAll();
        }

        /// <summary>
        /// Determines and lets the burn function the selected disc device.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        private void cmdDevices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the selection leaves nothing to check.
            if (cmdDevices.SelectedIndex == -1)
                return;

            // Selecting a device only checks whether it is supported. It does not measure the
            // media, because _totalDiscSize is set only by DetectMedia.
            IDiscRecorder2 discRecorder = (IDiscRecorder2)cmdDevices.Items[cmdDevices.SelectedIndex];
            IDiscFormat2Data writeTest = null;
            try
            {
                writeTest = new MsftDiscFormat2Data();
                // An unsupported recorder only triggers a warning; it stays selected and can still
                // be chosen for a burn.
                if (!writeTest.IsRecorderSupported(discRecorder))
                {
                    NavigationManager.ShowError(I18n.tr("Recorder Not Supported"), I18n.tr("We're sorry, the selected media recorder is not supported."));
                }
            }
            //This will occur if we attempt to detect media while in XP Mode on a Win 7 OS.
            catch (COMException) { /* ignored */ }
            finally
            {
                // The format object exists only for this check and is released whether or not it
                // succeeded.
                if (writeTest != null && Marshal.IsComObject(writeTest))
                    Marshal.ReleaseComObject(writeTest);
            }
        }

        /// <summary>
        /// Starts the burn process to write the selected files/folders to the CD Burner.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameters.</param>
        private void btnBurn_Click(object sender, RoutedEventArgs e)
        {
            // With no device selected the click does nothing.
            if (cmdDevices.SelectedIndex == -1)
                return;

            //This will cancel the burn.
            if (m_isBurning)
            {
                // A click during a burn only asks the worker to cancel. The button stays disabled
                // until backgroundBurnWorker_RunWorkerCompleted turns it back on.
                btnBurn.IsEnabled = false;
                m_backgroundBurnWorker.CancelAsync();
                return;
            }

            m_isBurning = true;
            // The checkbox values are copied into fields so the worker thread never reads the
            // controls. IsChecked.Value throws if a checkbox is left in the null (indeterminate)
            // state.
            m_closeMedia = chkCloseMedia.IsChecked.Value;
            m_ejectMedia = chkEject.IsChecked.Value;

            EnableBurnUI(false);

            IDiscRecorder2 discRecorder = (IDiscRecorder2)cmdDevices.Items[cmdDevices.SelectedIndex];
            // Only the recorder's id string goes to the worker, which builds its own
            // MsftDiscRecorder2 from it. m_burnData is both the worker argument and the object
            // later updated by the progress callbacks.
            m_burnData.uniqueRecorderId = discRecorder.ActiveDiscRecorder;

            //Uses DoWork
            m_backgroundBurnWorker.RunWorkerAsync(m_burnData);
        }

        /// <summary>
        /// Runs on the worker thread. e.Result is 0 only after Write returns, and -1 when the image
        /// could not be built or the build was cancelled. On any exception it stays null, which
        /// backgroundBurnWorker_RunWorkerCompleted also treats as a stopped burn.
        /// </summary>
        private void backgroundBurnWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            MsftDiscRecorder2 discRecorder = null;
            MsftDiscFormat2Data discFormatData = null;
            try
            {
                // UI updates from the worker go through Dispatcher.Invoke, which waits until the
                // label and progress bar have changed.
                this.Dispatcher.Invoke((Action)(() =>
                    {
                        lblProgress.Content = I18n.tr("Estimating file size. This may take a while, depending on the number of files we'll need to burn.");
                        pbBurnProgress.IsIndeterminate = true;
                    }));
                discRecorder = new MsftDiscRecorder2();
                // The argument is the same m_burnData instance passed in by btnBurn_Click.
                BurnData burnData = (BurnData)e.Argument;

                discRecorder.InitializeDiscRecorder(burnData.uniqueRecorderId);

                discFormatData = new MsftDiscFormat2Data();
                // The recorder must be attached before the blank check and the multisession query
                // below. ClientName identifies this program to IMAPI2, and ForceMediaToBeClosed
                // applies the close-media checkbox.
                discFormatData.Recorder = discRecorder;
                discFormatData.ClientName = ClientName;
                discFormatData.ForceMediaToBeClosed = m_closeMedia;

                object[] multisessionInterfaces = null;
                // Blank media leaves multisessionInterfaces null, so a new file system is built;
                // otherwise the previous session is passed on to be imported. Any failure here
                // becomes a general exception, shown by the catch block below as a failed burn.
                try
                {
                    if (!discFormatData.MediaHeuristicallyBlank)
                        multisessionInterfaces = discFormatData.MultisessionInterfaces;
                }
                catch (Exception)
                {
                    throw new Exception("Unable to write to media.\nPlease make sure there is valid writable media available.");
                }

                this.Dispatcher.Invoke((Action)(() =>
                    {
                        lblProgress.Content = I18n.tr("Creating image...");
                    }));

                System.Runtime.InteropServices.ComTypes.IStream dataStream;
                // Returns false on a pending cancel or a COMException while the image is built;
                // the failure message, if any, has already been shown inside
                // CreateMediaFileSystem.
                if (!CreateMediaFileSystem(discRecorder, multisessionInterfaces, out dataStream))
                {
                    //We could not create the media file system, bail on out of this function.
                    e.Result = -1;
                    return;
                }
                // Note: We need to attach an event handler to the DiscFormat2Data object. When burning began,
                // this event handler sends events back to us. The events received are the current
                // write state, the action being performed, the elapsed time of the write, and the
                // estimated remaining time
                discFormatData.Update += new DiscFormat2Data_EventHandler(discFormatData_Update);
                try
                {
                    try
                    {
                        this.Dispatcher.Invoke((Action)(() =>
                            {
                                lblProgress.Content = I18n.tr("Burning...");
                            }));
                        // Write blocks until the burn ends, raising Update events that go to
                        // discFormatData_Update along the way.
                        discFormatData.Write(dataStream);
                        // Set only when Write returns without throwing;
                        // backgroundBurnWorker_RunWorkerCompleted reports success only for this
                        // value.
                        e.Result = 0;
                    }
                    //This will occur if we attempt to write to the media while in XP Mode on a Win 7 OS.
                    catch (COMException)
                    {
                        // After this error e.Result stays null, so the burn is reported as
                        // stopped. The method then goes on to unhook the handler and, if chosen,
                        // eject the media.
                        NavigationManager.ShowError(I18n.tr("Operation Not Supported Under Compatibility Mode"), I18n.tr("We're sorry, your version of Windows does not support this operation when running in XP Mode."));
                    }
                }
                finally
                {
                    // FinalReleaseComObject drops every runtime reference to the image stream,
                    // whether or not the write succeeded.
                    if (dataStream != null && Marshal.IsComObject(dataStream))
                        Marshal.FinalReleaseComObject(dataStream);
                }

                // The handler is detached only on this normal path, before the optional eject.
                discFormatData.Update -= new DiscFormat2Data_EventHandler(discFormatData_Update);

                //Try and eject
                if (m_ejectMedia)
                    discRecorder.EjectMedia();
            }
            //This will occur if we attempt to write to the media while in XP Mode on a Win 7 OS.
            catch (COMException)
            {
                NavigationManager.ShowError(I18n.tr("Operation Not Supported Under Compatibility Mode"), I18n.tr("We're sorry, your version of Windows does not support this operation when running in XP Mode."));
            }
            catch (Exception ex)
            {
                // This also shows the writable-media message thrown during the multisession check.
                NavigationManager.ShowError(ex.Message, I18n.tr("Burn failed"));
            }
            finally
            {
                // Both COM objects created for this burn are released on every path, including
                // after errors.
                if (discRecorder != null && Marshal.IsComObject(discRecorder))
                    Marshal.ReleaseComObject(discRecorder);
                if (discFormatData != null && Marshal.IsComObject(discFormatData))
                    Marshal.ReleaseComObject(discFormatData);
            }
        }

        /// <summary>
        /// Signals whether the burn has completed, and if not updates the GUI with the percent done and the current action being taken.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="progress">Object containing progress data.</param>
        private void discFormatData_Update([In, MarshalAs(UnmanagedType.IDispatch)] object sender, [In, MarshalAs(UnmanagedType.IDispatch)] object progress)
        {
            // Checked at each progress callback, so a cancel during writing calls CancelWrite on
            // the format object that raised the event, which stops the blocking Write in DoWork.
            if (m_backgroundBurnWorker.CancellationPending)
            {
                ((IDiscFormat2Data)sender).CancelWrite();
                return;
            }
            IDiscFormat2DataEventArgs eventArgs = (IDiscFormat2DataEventArgs)progress;

            // All write-progress fields are copied into the shared m_burnData, because
            // ProgressChanged reads them later on the UI thread.
            m_burnData.task = BURN_MEDIA_TASK.BURN_MEDIA_TASK_WRITING;
            m_burnData.elapsedTime = eventArgs.ElapsedTime;
            m_burnData.remainingTime = eventArgs.RemainingTime;
            m_burnData.totalTime = eventArgs.TotalTime;
            m_burnData.currentAction = eventArgs.CurrentAction;
            m_burnData.startLba = eventArgs.StartLba;
            m_burnData.sectorCount = eventArgs.SectorCount;
            m_burnData.lastReadLba = eventArgs.LastReadLba;
            m_burnData.lastWrittenLba = eventArgs.LastWrittenLba;
            m_burnData.totalSystemBuffer = eventArgs.TotalSystemBuffer;
            m_burnData.usedSystemBuffer = eventArgs.UsedSystemBuffer;
            m_burnData.freeSystemBuffer = eventArgs.FreeSystemBuffer;

            // The percent argument is 0 because the real percentage is computed in ProgressChanged
            // from the LBA fields.
            m_backgroundBurnWorker.ReportProgress(0, m_burnData);
        }

        private void backgroundBurnWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Only a result of exactly 0 counts as completed. A null result (an exception) or -1
            // (a cancel or a failed image build) shows "Burn Stopped".
            if (e != null && e.Result != null && (int)e.Result == 0)
            {
                lblProgress.Content = I18n.tr("Burn Completed");
            }
            else
            {
                lblProgress.Content = I18n.tr("Burn Stopped");
            }
            // The bar leaves indeterminate mode, which DoWork turned on. Clearing m_isBurning
            // makes the next Burn click start a new burn rather than cancel.
            pbBurnProgress.Value = 0;
            pbBurnProgress.IsIndeterminate = false;
            m_isBurning = false;
            EnableBurnUI(true);
            btnBurn.IsEnabled = true;
        }

        private void backgroundBurnWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState is the shared m_burnData, set either by fileSystemImage_Update during
            // image building or by discFormatData_Update during writing.
            BurnData burnData = (BurnData)e.UserState;
            switch (burnData.task)
            {
                case BURN_MEDIA_TASK.BURN_MEDIA_TASK_FILE_SYSTEM:
                    //Use the status message placed in the background worker  for status when 
                    //adding a file to the burn list.
                    lblProgress.Content = burnData.statusMessage;
                    break;
                case BURN_MEDIA_TASK.BURN_MEDIA_TASK_WRITING:
                    switch (burnData.currentAction)
                    {
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_VALIDATING_MEDIA:
                            lblProgress.Content = I18n.tr("Validating current media...");
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FORMATTING_MEDIA:
                            lblProgress.Content = I18n.tr("Formatting media...");
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_INITIALIZING_HARDWARE:
                            lblProgress.Content = I18n.tr("Initializing hardware...");
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_CALIBRATING_POWER:
                            lblProgress.Content = I18n.tr("Optimizing laser intensity...");
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_WRITING_DATA:
                            // Progress is measured from the written LBA range. For example,
                            // startLba 0, lastWrittenLba 50,000 and sectorCount 200,000 give 100 ×
                            // 50,000 / 200,000 = 25%. Non-positive values show the plain text and
                            // an empty bar.
                            long elapsedSectors = burnData.lastWrittenLba - burnData.startLba;
                            if (elapsedSectors > 0 && burnData.sectorCount > 0)
                            {
                                int percent = (int)((100 * elapsedSectors) / burnData.sectorCount);
                                lblProgress.Content = string.Format(I18n.tr("Writing data... {0}% done"), percent);
                                pbBurnProgress.Value = (double)percent;
                            }
                            else
                            {
                                lblProgress.Content = I18n.tr("Writing data...");
                                pbBurnProgress.Value = 0;
                            }
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_FINALIZATION:
                            lblProgress.Content = I18n.tr("Finalizing writing...");
                            break;
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_COMPLETED:
                            lblProgress.Content = I18n.tr("Completing write...");
                            break;
                        
                        // Any write action not listed here leaves the label unchanged.
                        case IMAPI_FORMAT2_DATA_WRITE_ACTION.IMAPI_FORMAT2_DATA_WRITE_ACTION_VERIFYING:
                            lblProgress.Content = I18n.tr("Verifying...");
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Cancel is disabled while a burn runs, so this only leaves an idle dialog: it raises
        /// CompleteCancel for the host, then navigates away.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            RaiseCompleteCancelEvent();
            NavigationManager.Navigate();
        }
        /// <summary>
        /// Routed-event wrapper; handlers attach through AddHandler, so they also receive the event
        /// when it is raised by this control.
        /// </summary>
        public event RoutedEventHandler CompleteAccept
        {
            add { AddHandler(CompleteAcceptEvent, value); }
            remove { RemoveHandler(CompleteAcceptEvent, value); }
        }

        /// <summary>
        /// Raises CompleteAccept on this control, from where it bubbles up through its ancestors.
        /// </summary>
        void RaiseCompleteAcceptEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(CompleteAcceptEvent);
            RaiseEvent(args);
        }
        /// <summary>
        /// Routed-event wrapper for the cancel completion, raised by btnCancel_Click.
        /// </summary>
        public event RoutedEventHandler CompleteCancel
        {
            add { AddHandler(CompleteCancelEvent, value); }
            remove { RemoveHandler(CompleteCancelEvent, value); }
        }

        /// <summary>
        /// Raises CompleteCancel on this control, from where it bubbles up through its ancestors.
        /// </summary>
        void RaiseCompleteCancelEvent()
        {
            RoutedEventArgs args = new RoutedEventArgs(CompleteCancelEvent);
            RaiseEvent(args);
        }


        #endregion

        /// <summary>
        /// Default client name to use when burning to media.
        /// </summary>
        private const string ClientName = "CPSpro Fusion";

        /// <summary>
        /// Total disc capacity in bytes.
        /// </summary>
        private long _totalDiscSize;

        /// <summary>
        /// Whether the program is burning.
        /// </summary>
        private bool m_isBurning;

        /// <summary>
        /// Whether the program is formatting.
        /// </summary>
        private bool m_isFormatting;

        /// <summary>
        /// Verification level during burn.
        /// </summary>
        private IMAPI_BURN_VERIFICATION_LEVEL m_verificationLevel;

        /// <summary>
        /// Whether to close the media after burning.
        /// </summary>
        private bool m_closeMedia;

        /// <summary>
        /// Whether to eject the media after burning.
        /// </summary>
        private bool m_ejectMedia;

        /// <summary>
        /// List of files to be burned.
        /// </summary>
        private List<IMediaItem> m_FilesList = new List<IMediaItem>();

        /// <summary>
        /// Created in DeferredInit only after the recorders were listed; it stays null if
        /// DeferredInit returned early.
        /// </summary>
        private BackgroundWorker m_backgroundBurnWorker;

        /// <summary>
        /// The profile manager supplies the current profile's config used when loading subjects.
        /// </summary>
        private readonly Prinonia.Core.UserProfileManager _profileManager;
        /// <summary>
        /// Supplies the CPSpro2010 subject serializer used in root_Loaded.
        /// </summary>
        private readonly Prinonia.Core.ISerialization _serialization;
        /// <summary>
        /// The only BurnData instance. It is written on the worker thread by both progress
        /// callbacks and read on the UI thread in ProgressChanged, and it also carries the recorder
        /// id into DoWork.
        /// </summary>
        private BurnData m_burnData = new BurnData();
    }
}
