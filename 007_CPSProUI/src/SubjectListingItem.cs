/*
 * Builds a checkable tree of one subject's files so the user can pick what to add to the export
 * list. The SubjectListingItem constructor stores the subject and then, depending on its flags,
 * calls the _Add...Parts helpers. Each helper finds files through the Subject object, through the
 * serializers from the Serialization instance, or by listing a subdirectory; it then creates a
 * header ListingItem, hangs one child item per file under it and keeps those children in a typed
 * list field. Once the user has checked or unchecked nodes, the Included... accessors filter those
 * lists by check state, and HasAnythingToInclude combines their results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;

using Prinonia.Core;
using Prinonia.Core.IO;
using Prinonia.Controls;

using CPSCore.CPS;

using Prinonia.Polygraph.Analysis;
using Chart = CPSCore.CPS.Chart;
using FileInfo = System.IO.FileInfo;


namespace CPSProUI
{
    /// <summary>
    /// Root node for one subject. Its Contents is the Subject itself. Section headers are added to
    /// Items in a fixed order (profile, charts, question lists, scoring, videos, audios,
    /// attachments), each only when its flag is set. Most sections also need at least one file to
    /// be found.
    /// </summary>
    public class SubjectListingItem : ListingItem
    {
        #region Private Fields
		/// <summary>
		/// Supplies the per-type serializers whose directory names and file extensions
		/// _AddScoringParts uses to find scoring files. The constructor assigns it before any
		/// section builder runs.
		/// </summary>
		private Prinonia.Core.Serialization m_serialization;

        /// <summary>
        /// Copied from the subject at construction so callers can identify the subject without
        /// casting Contents.
        /// </summary>
        private string m_SubjectId;

        /// <summary>
        /// Stays null unless the profile section is built. ComputeFileSize treats null as "no
        /// profile section" and reports the base size; ShouldIncludeSubjectProfile treats null as
        /// false.
        /// </summary>
        private ListingItem m_ProfileHeader;

        // bio-demos
        private ListingItem m_BioSection;
        /// <summary>
        /// Both the bio and other-information nodes are created only when profile options are
        /// shown. With options hidden, their ShouldInclude accessors return false and only the
        /// profile header's own check state counts.
        /// </summary>
        private ListingItem m_OtherInfoSection;

        /// <summary>
        /// Header of the charts category.
        /// </summary>
        private ListingItem m_ChartsHeader;

        /// <summary>
        /// The charts inside of the subject.
        /// </summary>
        private List<ChartListingItem> m_Charts;

        /// <summary>
        /// Parent of the per-type scoring headers. It is created only when at least one scoring
        /// collection found files, and it stays null otherwise.
        /// </summary>
        private ListingItem m_ScoringHeader;

        /// <summary>
        /// Each per-type scoring header stays null unless its type is requested and at least one
        /// file of that type was found.
        /// </summary>
        private ListingItem m_NumericalScoringHeader;

        private ListingItem m_ResponseMagsHeader;

        private ListingItem m_OSSHeader;

        private ListingItem m_ESSHeader;

        private ListingItem m_ProbabilitiesHeader;

        /// <summary>
        /// Null until _AddScoringParts runs, which allocates it on every call. The response
        /// magnitude, OSS, ESS and probability lists below are allocated only when their type is
        /// requested. The Included accessors treat a null list as empty.
        /// </summary>
        private List<NumericalScoringListingItem> m_NumericalScorings;

        private List<OSSListingItem> m_OSSScorings;

        private List<ESSListingItem> m_ESSScorings;

        private List<ResponseMagListingItem> m_ResponseMags;

        private List<ProbabilitiesListingItem> m_Probabilities;

        /// <summary>
        /// Added only when the videos directory exists and holds .wmv or .mp4 files.
        /// </summary>
        private ListingItem m_VideosHeader;

        private ListingItem m_AudiosHeader;

        /// <summary>
        /// Null when videos were not requested or the videos directory is missing. Empty when the
        /// directory exists but has no matching files.
        /// </summary>
        private List<VideoListingItem> m_Videos;

        private List<AudioListingItem> m_Audios;

        /// <summary>
        /// Added only when the attachments directory holds at least one file.
        /// </summary>
        private ListingItem m_AttachmentsHeader;

        private List<AttachmentListingItem> m_Attachments;

        /// <summary>
        /// Unlike the media headers, this one is added whenever the questionlists directory exists,
        /// even if it holds no .ques files.
        /// </summary>
        private ListingItem m_QuestionListsHeader;

        private List<QuestionListListingItem> m_QuestionLists;

        /// <summary>
        /// Decides whether the bio and other-information child nodes are built under the profile
        /// header. It also changes how HasAnythingToInclude reads the profile header.
        /// </summary>
        private bool m_ShowSubjectProfileOptions;

        /// <summary>
        /// Passed to every ChartListingItem. When true, each chart gets include-chart and
        /// include-questions child nodes.
        /// </summary>
        private bool m_ShowChartOptions;

        #endregion Private Fields
        
        /// <summary>
        /// The flags ending in Root, plus showQuestionLists, showVideos, showAudios and
        /// showAttachments, decide which sections are built. showSubjectOptions and
        /// showChartOptions add sub-option nodes. The showScoring... flags pick which scoring types
        /// are listed. Fields and paths are set before the try block, so the item stays
        /// identifiable even when building a section fails.
        /// </summary>
        public SubjectListingItem(Serialization serialization, Subject theSubject, bool showSubjectOptions, bool showSubjectOptionsRoot, bool showChartOptions, bool showChartRoot, bool showQuestionLists, bool showScoringRoot, bool showScoringNumerical, bool showScoringOSS, bool showScoringESS, bool showScoringResponseMags, bool showScoringProbabilities, bool showVideos, bool showAudios, bool showAttachments)
        {
            this.Contents = theSubject;


			m_serialization = serialization;
            m_SubjectId = theSubject.Id;
            this.ContainingFolderPath = theSubject.RootDirectoryPath;
			// FilePath points at the subject's file for the CPSpro2010 serializer kind.
			// ContainingFolderPath is the subject's root directory.
			this.FilePath = theSubject.GetFullPath(SerializerKind.CPSpro2010);

            //determine what the user can select
            m_ShowSubjectProfileOptions = showSubjectOptions;
            m_ShowChartOptions = showChartOptions;
           

            // try to add subject's profile information
            try
            {
                // add subject profile options
                if (showSubjectOptionsRoot)
                {
                    // This builder runs first, so when requested the profile header is always the
                    // first child.
                    _AddSubjectParts();
                }

                //add chart
                if (showChartRoot)
                {
                    _AddChartParts(theSubject);
                }

                //add questionlists
                if (showQuestionLists)
                {
                    _AddQuestionListParts(theSubject);
                }

                //add scorings
                if (showScoringRoot)
                {
                    // The individual scoring type flags are passed through; the Root flag only
                    // decides whether scoring is looked at at all.
                    _AddScoringParts(theSubject, showScoringNumerical, showScoringOSS, showScoringESS, showScoringResponseMags, showScoringProbabilities);
                }

                //add videos
                if (showVideos)
                {
                    _AddVideosParts(theSubject);
                }

                //add audios
                if (showAudios)
                {
                    _AddAudiosParts(theSubject);
                }

                // add attachments
                if (showAttachments)
                {
                    _AddAttachmentsParts(theSubject);
                }
            }
            catch (Exception ex)
            {
                // notify the user that the profile cannot be included in the export
                NavigationManager.ShowToast(CPSProUI.i18n.I18n.tr("cpsproi18n_toast_export_profile_not_added_ioerrors", theSubject.Id), NotificationType.Error, true);

                // log the error
                CPSProUI.Log.LogError("Error adding the subject profile: " + theSubject.Id + " to the export list", ex);

                // ensure that the user can view this error
                this.HasErrors = true;
                // Disabling and unchecking keep the failed subject out of the selection. Expanding
                // it shows whatever sections were built before the failure.
                this.IsEnabled = false;
                this.IsExpanded = true;
                this.IsChecked = false;
            }
        }

        #region Overridden Methods

        /// <summary>
        /// Compute the size of the subject and all of its items.
        /// </summary>
        /// <returns>Size in bytes.</returns>
        protected override long ComputeFileSize()
        {
            // When no profile section was built, the base size is reported. Once a profile header
            // exists, unchecking it makes this method return 0 even if charts, scores or media
            // under the subject are still checked.
            if ((m_ProfileHeader == null) || m_ProfileHeader.IsChecked)
            {
                return base.ComputeFileSize();
            }
            else
            {
                return 0;
            }
        }

        #endregion Overridden Methods
        
        #region Private Methods

        /// <summary>
        /// Add the subject's profile components.
        /// </summary>
        private void _AddSubjectParts()
        {
            // add the subject profile header
            m_ProfileHeader = new ListingItem();

            m_ProfileHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__subject_profile");

            this.Items.Add(m_ProfileHeader);

            // With options hidden, the header is a single checkbox for the whole profile. With
            // options shown, the two children let the user pick parts of the profile.
            if (m_ShowSubjectProfileOptions)
            {
                // biodemographics section
                m_BioSection = new ListingItem();
                m_BioSection.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__biographical_informa");
                m_ProfileHeader.Items.Add(m_BioSection);

                //other information section
                m_OtherInfoSection = new ListingItem();
                m_OtherInfoSection.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__other_information");
                m_ProfileHeader.Items.Add(m_OtherInfoSection);                
            }
        }

        /// <summary>
        /// Add charts to this subject item.
        /// </summary>
        private void _AddChartParts(Subject theSubject)
        {
            // Get all of the charts in the subject
            List<string> chartNameCollection = new List<string>();
            // Labels and file infos are parallel lists read by the same index in the loop below.
            // The subject must return them in the same order, and the label list must be at least
            // as long as the file list. Otherwise the indexer throws and the constructor's catch
            // marks the subject as failed.
            chartNameCollection = theSubject.GetObjectsLabel<Chart>();
            List<FileInfo> chartFileiInfoCollection = new List<FileInfo>();
            chartFileiInfoCollection = theSubject.GetObjectsFileInfo<Chart>();

            // add the charts header
            m_Charts = new List<ChartListingItem>();
            // A null or empty result leaves m_ChartsHeader null and adds no charts node to the
            // tree.
            if (chartFileiInfoCollection != null && chartFileiInfoCollection.Count > 0)
            {
				m_ChartsHeader = new ListingItem();
                m_ChartsHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__charts");
                this.Items.Add(m_ChartsHeader);

                // add each chart with the path of the chart
                // find the number of charts that need to be displayed
                for (int chartIndex = 0; chartIndex < chartFileiInfoCollection.Count; chartIndex++)
                {
                    FileInfo chartFileInfo = chartFileiInfoCollection[chartIndex];

                    // The chart's label becomes its display text and the file's full path its
                    // FilePath. The chart options flag decides whether the two include children
                    // appear.
                    ChartListingItem chartItem = new ChartListingItem(chartNameCollection[chartIndex], chartFileInfo.FullName, m_ShowChartOptions);
                    // Copying the setting from the freshly created header gives each child
                    // whatever EnableParentChecking value a new ListingItem starts with.
                    chartItem.EnableParentChecking = m_ChartsHeader.EnableParentChecking;
                    // The string constructor of ChartListingItem sets no ContainingFolderPath, so
                    // it is filled here from the file's directory. The trailing backslash keeps
                    // the same form the other sections use.
                    chartItem.ContainingFolderPath = chartFileInfo.Directory.FullName + "\\";
                    m_Charts.Add(chartItem);
                    this.m_ChartsHeader.Items.Add(chartItem);
                }
            }
        }

        /// <summary>
        /// Add question lists to the subject item.
        /// </summary>
        private void _AddQuestionListParts(Subject theSubject)
        {
            // New location of question lists is under a subdirectory - make sure that it
            // exists before trying to iterate over it
            DirectoryInfo questionListDirectory = new DirectoryInfo(System.IO.Path.Combine(theSubject.GetSubjectDirectory(), "questionlists"));

            // A missing directory leaves m_QuestionLists and the header null. QuestionLists then
            // returns null, while IncludedQuestionLists returns an empty list.
            if (questionListDirectory.Exists)
            {
                m_QuestionLists = new List<QuestionListListingItem>();
                m_QuestionListsHeader = new ListingItem();
                m_QuestionListsHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__question_lists");
                this.Items.Add(m_QuestionListsHeader);

                List<FileInfo> questionListFiles = new List<FileInfo>();
                // Only top-level files matching *.ques are listed; subdirectories are not
                // searched.
                questionListFiles.AddRange(questionListDirectory.GetFiles("*.ques"));

                if (questionListFiles != null && questionListFiles.Count > 0)
                {
                    // find the number of question lists that need to be displayed
                    for (int qlIndex = 0; qlIndex < questionListFiles.Count; qlIndex++)
                    {
                        FileInfo questionListFile = questionListFiles[qlIndex];

                        // The file name, extension included, serves as both the display text and
                        // the Filename property. The full path becomes FilePath.
                        QuestionListListingItem qlItem = new QuestionListListingItem(questionListFile.Name, questionListFile.Name, questionListFile.FullName);
                        qlItem.EnableParentChecking = m_QuestionListsHeader.EnableParentChecking;
                        qlItem.ContainingFolderPath = questionListDirectory.FullName + "\\";
                        m_QuestionLists.Add(qlItem);
                        this.m_QuestionListsHeader.Items.Add(qlItem);
                    }
                }
            }
        }

        /// <summary>
        /// Add videos to this subject item.
        /// </summary>
        private void _AddVideosParts(Subject theSubject)
        {
            // Get all of the videos in the subject
            if (System.IO.Directory.Exists(theSubject.GetSubjectDirectory() + "\\videos"))
            {

                DirectoryInfo videoDirectory = new DirectoryInfo(theSubject.GetSubjectDirectory() + "\\videos");

                List<FileInfo> videoFileInfoCollection = new List<FileInfo>();
                // .wmv files are listed before .mp4 files, and that grouping carries into the
                // tree. Within each group the order is whatever GetFiles returns.
                videoFileInfoCollection.AddRange(videoDirectory.GetFiles("*.wmv"));
                videoFileInfoCollection.AddRange(videoDirectory.GetFiles("*.mp4"));


                // add the videos header
                m_Videos = new List<VideoListingItem>();
                // An existing but empty directory yields an empty m_Videos and no videos header.
                if (videoFileInfoCollection != null && videoFileInfoCollection.Count > 0)
                {
                    m_VideosHeader = new ListingItem();
                    m_VideosHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__videos");
                    this.Items.Add(m_VideosHeader);

                    // add each video
                    // find the number of videos that need to be displayed
                    for (int videoIndex = 0; videoIndex < videoFileInfoCollection.Count; ++videoIndex)
                    {
                        FileInfo videoFile = videoFileInfoCollection[videoIndex];

                        VideoListingItem videoItem = new VideoListingItem(videoFile.Name, videoFile.FullName);
                        videoItem.EnableParentChecking = m_VideosHeader.EnableParentChecking;
                        videoItem.ContainingFolderPath = videoDirectory.FullName + "\\";
                        m_Videos.Add(videoItem);
                        this.m_VideosHeader.Items.Add(videoItem);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors _AddVideosParts for the audio subdirectory but lists only .wma files. m_Audios
        /// is null when the directory is missing and empty when it has no matching files.
        /// </summary>
        private void _AddAudiosParts(Subject theSubject)
        {
            // Get all of the audios in the subject
            if (System.IO.Directory.Exists(theSubject.GetSubjectDirectory() + "\\audio"))
            {

                DirectoryInfo audioDirectory = new DirectoryInfo(theSubject.GetSubjectDirectory() + "\\audio");

                List<FileInfo> audioFileInfoCollection = new List<FileInfo>();
                         audioFileInfoCollection.AddRange(audioDirectory.GetFiles("*.wma"));
                 

                // add the audios header
                m_Audios = new List<AudioListingItem>();
                if (audioFileInfoCollection != null && audioFileInfoCollection.Count > 0)
                {
                    m_AudiosHeader = new ListingItem();
                    m_AudiosHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__audios");
                    this.Items.Add(m_AudiosHeader);

                    // add each audio
                    // find the number of audios that need to be displayed
                    for (int audioIndex = 0; audioIndex < audioFileInfoCollection.Count; ++audioIndex)
                    {
                        FileInfo audioFile = audioFileInfoCollection[audioIndex];

                        AudioListingItem audioItem = new AudioListingItem(audioFile.Name, audioFile.FullName);
                        // Each audio item takes the header's EnableParentChecking value, as the
                        // other sections do.
                        audioItem.EnableParentChecking = m_AudiosHeader.EnableParentChecking;
                        audioItem.ContainingFolderPath = audioDirectory.FullName + "\\";
                        m_Audios.Add(audioItem);
                        this.m_AudiosHeader.Items.Add(audioItem);
                    }
                }
            }
        }

        /// <summary>
        /// Add attachments from the Attachments directory for this subject item.
        /// </summary>
        private void _AddAttachmentsParts(Subject theSubject)
        {
            // Unlike the video and audio builders, this one joins paths with Path.Combine. It
            // lists every top-level file through the *.* pattern, whatever its extension.
            string atts = "attachments";
            string pth = Path.Combine(theSubject.GetSubjectDirectory(), atts);

            if (System.IO.Directory.Exists(pth))
            {
                DirectoryInfo attachmentDirectory = new DirectoryInfo(pth);

                List<FileInfo> attachmentFileInfoCollection = new List<FileInfo>();
                attachmentFileInfoCollection.AddRange(attachmentDirectory.GetFiles("*.*"));

                // add the attachments header
                m_Attachments = new List<AttachmentListingItem>();
                // No header is added for an empty attachments directory, but m_Attachments is
                // still an empty list rather than null.
                if (attachmentFileInfoCollection != null && attachmentFileInfoCollection.Count > 0)
                {
                    m_AttachmentsHeader = new ListingItem();

                    m_AttachmentsHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__attachments");
                    this.Items.Add(m_AttachmentsHeader);

                    // add each attachment
                    for (int attachmentIndex = 0; attachmentIndex < attachmentFileInfoCollection.Count; ++attachmentIndex)
                    {
                        FileInfo attachmentFile = attachmentFileInfoCollection[attachmentIndex];

                        AttachmentListingItem attachmentItem = new AttachmentListingItem(attachmentFile.Name, attachmentFile.FullName);
                        attachmentItem.EnableParentChecking = m_AttachmentsHeader.EnableParentChecking;
                        attachmentItem.ContainingFolderPath = attachmentDirectory.FullName + "\\";
                        m_Attachments.Add(attachmentItem);
                        this.m_AttachmentsHeader.Items.Add(attachmentItem);
                    }
                }
            }
        }

		/// <summary>
		/// Gathers files for each scoring type first and only then builds nodes, because the shared
		/// Scoring header must exist before any per-type header is attached to it. Numerical scores
		/// come from the subject's own object lookup and show their labels. The other four types
		/// are found through the directory and extension their CPSpro2010 serializer reports, and
		/// show their file names.
		/// </summary>
		private void _AddScoringParts(Subject theSubject, bool showNumerical, bool showOSS, bool showESS, bool showResponseMags, bool showProbabilities)
        {
            // Get all of the numerical scores in the subject
			List<string> nsNameCollection = new List<string>();
			// These two lists are indexed together in the numerical loop below, so they must match
			// in order, and the labels must cover every file.
			nsNameCollection = theSubject.GetObjectsLabel<NumericalScore>();
			List<FileInfo> nsFileInfoCollection = new List<FileInfo>();
			nsFileInfoCollection = theSubject.GetObjectsFileInfo<NumericalScore>();


            // For any type that is not requested, or whose directory is missing, the directory
            // variable stays null and the file list stays empty. The later checks then see zero
            // files for it.
            DirectoryInfo responseMagScoringDirectory = null;
            List<FileInfo> responseMagFileInfoCollection = new List<FileInfo>();
            
            DirectoryInfo ossScoringDirectory = null;
            List<FileInfo> ossFileInfoCollection = new List<FileInfo>();

            DirectoryInfo essScoringDirectory = null;
            List<FileInfo> essFileInfoCollection = new List<FileInfo>();

            DirectoryInfo probabilitiesScoringDirectory = null;
            List<FileInfo> probFileInfoCollection = new List<FileInfo>();

            if (showResponseMags)
            {
                // The serializer gives the subdirectory name and the file extension. The search
                // pattern is built as *. followed by that extension, for example *.abc for an
                // extension abc.
                Serializer<ResponseMagnitudeScore> rmSerializer = m_serialization.GetSerializer<ResponseMagnitudeScore>(SerializerKind.CPSpro2010);
                // Allocated as soon as the type is requested, so ResponseMags is an empty list
                // rather than null when the directory is missing.
                m_ResponseMags = new List<ResponseMagListingItem>();
                //Response Magnitudes
                string rmScoringPath = System.IO.Path.Combine(theSubject.GetSubjectDirectory(), rmSerializer.GetSerializationDirectoryName());
                if (System.IO.Directory.Exists(rmScoringPath))
                {
                    responseMagScoringDirectory = new DirectoryInfo(rmScoringPath);
                    responseMagFileInfoCollection.AddRange(responseMagScoringDirectory.GetFiles(string.Format("*.{0}",rmSerializer.GetFileExtension())));
                }
            }
            
            if (showOSS)
            {
                Serializer<OssScore> ossSerializer = m_serialization.GetSerializer<OssScore>(SerializerKind.CPSpro2010);
                m_OSSScorings = new List<OSSListingItem>();
                //OSS
                string ossScoringPath = System.IO.Path.Combine(theSubject.GetSubjectDirectory(), ossSerializer.GetSerializationDirectoryName());
                if (System.IO.Directory.Exists(ossScoringPath))
                {
                    ossScoringDirectory = new DirectoryInfo(ossScoringPath);
                    ossFileInfoCollection.AddRange(ossScoringDirectory.GetFiles(string.Format("*.{0}",ossSerializer.GetFileExtension())));
                }
            }

            if (showESS)
            {
                Serializer<EssScore> essSerializer = m_serialization.GetSerializer<EssScore>(SerializerKind.CPSpro2010);
                m_ESSScorings = new List<ESSListingItem>();
                //Ess
                string essScoringPath = System.IO.Path.Combine(theSubject.GetSubjectDirectory(), essSerializer.GetSerializationDirectoryName());
                if (System.IO.Directory.Exists(essScoringPath))
                {
                    essScoringDirectory = new DirectoryInfo(essScoringPath);
                    essFileInfoCollection.AddRange(essScoringDirectory.GetFiles(string.Format("*.{0}",essSerializer.GetFileExtension())));
                }
            }

            if (showProbabilities)
            {
                Serializer<ProbabilityScore> probSerializer = m_serialization.GetSerializer<ProbabilityScore>(SerializerKind.CPSpro2010);
                m_Probabilities = new List<ProbabilitiesListingItem>();
                //Probabilities
                string probScoringPath = System.IO.Path.Combine(theSubject.GetSubjectDirectory(), probSerializer.GetSerializationDirectoryName());
                if (System.IO.Directory.Exists(probScoringPath))
                {
                    probabilitiesScoringDirectory = new DirectoryInfo(probScoringPath);
                    probFileInfoCollection.AddRange(probabilitiesScoringDirectory.GetFiles(string.Format("*.{0}",probSerializer.GetFileExtension())));
                }
            }

            //scoring header
			if ((nsFileInfoCollection != null && nsFileInfoCollection.Count > 0) || (responseMagFileInfoCollection != null && responseMagFileInfoCollection.Count > 0) || (ossFileInfoCollection != null && ossFileInfoCollection.Count > 0) || (essFileInfoCollection != null && essFileInfoCollection.Count > 0) || (probFileInfoCollection != null && probFileInfoCollection.Count > 0))
            {
                m_ScoringHeader = new ListingItem();

                m_ScoringHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__scoring");
                this.Items.Add(m_ScoringHeader);
            }

            //numeric scoring
            m_NumericalScorings = new List<NumericalScoringListingItem>();
			// When this holds, the numerical collection is non-empty, which also made the header
			// condition above true. So m_ScoringHeader is set before it is used here.
			if (showNumerical && nsFileInfoCollection != null && nsFileInfoCollection.Count > 0)
            {
                m_NumericalScoringHeader = new ListingItem();
                m_NumericalScoringHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__numerical_scoring");
                m_ScoringHeader.Items.Add(m_NumericalScoringHeader);

				for (int nsIndex = 0; nsIndex < nsFileInfoCollection.Count; nsIndex++)
                {
                    FileInfo scoringFile = nsFileInfoCollection[nsIndex];

					// The label gives the display text here, whereas the other scoring types below
					// show the file name.
					NumericalScoringListingItem numSC = new NumericalScoringListingItem(nsNameCollection[nsIndex], scoringFile.FullName);
                    numSC.ContainingFolderPath = scoringFile.Directory.FullName + "\\";
                    m_NumericalScorings.Add(numSC);
                    this.m_NumericalScoringHeader.Items.Add(numSC);
                }
            }

            //response magnitude scoring
            if (showResponseMags && responseMagFileInfoCollection != null && responseMagFileInfoCollection.Count > 0)
            {
                m_ResponseMagsHeader = new ListingItem();
                m_ResponseMagsHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__response_magnitudes_scoring");
                m_ScoringHeader.Items.Add(m_ResponseMagsHeader);

                for (int scoreIndex = 0; scoreIndex < responseMagFileInfoCollection.Count; scoreIndex++)
                {
                    FileInfo scoringFile = responseMagFileInfoCollection[scoreIndex];

                    // The display text is the file name with its extension, taken from the
                    // serializer's directory listing.
                    ResponseMagListingItem rmSC = new ResponseMagListingItem(scoringFile.Name, scoringFile.FullName);
                    rmSC.ContainingFolderPath = scoringFile.Directory.FullName + "\\";
                    m_ResponseMags.Add(rmSC);
                    this.m_ResponseMagsHeader.Items.Add(rmSC);
                }
            }

            // OSS scoring
            if (showOSS && ossFileInfoCollection != null && ossFileInfoCollection.Count > 0)
            {
                m_OSSHeader = new ListingItem();
                m_OSSHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__oss_scoring");
                m_ScoringHeader.Items.Add(m_OSSHeader);

                for (int ossIndex = 0; ossIndex < ossFileInfoCollection.Count; ossIndex++)
                {
                    FileInfo scoringFile = ossFileInfoCollection[ossIndex];

                    OSSListingItem ossSC = new OSSListingItem(scoringFile.Name, scoringFile.FullName);
                    ossSC.ContainingFolderPath = scoringFile.Directory.FullName + "\\";
                    m_OSSScorings.Add(ossSC);
                    this.m_OSSHeader.Items.Add(ossSC);
                }
            }

            // ESS scoring
            if (showESS && essFileInfoCollection != null && essFileInfoCollection.Count > 0)
            {
                m_ESSHeader = new ListingItem();
                m_ESSHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__Ess_scoring");
                m_ScoringHeader.Items.Add(m_ESSHeader);

                for (int dirIndex = 0; dirIndex < essFileInfoCollection.Count; dirIndex++)
                {
                    FileInfo scoringFile = essFileInfoCollection[dirIndex];

                    ESSListingItem essSC = new ESSListingItem(scoringFile.Name, scoringFile.FullName);
                    essSC.ContainingFolderPath = scoringFile.Directory.FullName + "\\";
                    m_ESSScorings.Add(essSC);
                    this.m_ESSHeader.Items.Add(essSC);
                }
            }

            //probabilities scoring
            if (showProbabilities && (probFileInfoCollection != null && probFileInfoCollection.Count > 0))
            {
                m_ProbabilitiesHeader = new ListingItem();
                m_ProbabilitiesHeader.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__probabilities_scoring");
                m_ScoringHeader.Items.Add(m_ProbabilitiesHeader);

                for (int probIndex = 0; probIndex < probFileInfoCollection.Count; probIndex++)
                {
                    FileInfo scoringFile = probFileInfoCollection[probIndex];

                    ProbabilitiesListingItem probSC = new ProbabilitiesListingItem(scoringFile.Name, scoringFile.FullName);
                    probSC.ContainingFolderPath = scoringFile.Directory.FullName + "\\";
                    m_Probabilities.Add(probSC);
                    this.m_ProbabilitiesHeader.Items.Add(probSC);
                }
            }
        }

        /// <summary>
        /// Read-only copy of the constructor flag. Callers can tell from it whether the bio and
        /// other-information nodes exist.
        /// </summary>
        public bool ShowSubjectProfileOptions
        {
            get
            {
                return m_ShowSubjectProfileOptions;
            }
        }

        /// <summary>
        /// Read-only copy of the chart options flag that every ChartListingItem of this subject was
        /// built with.
        /// </summary>
        public bool ShowChartOptions
        {
            get
            {
                return m_ShowChartOptions;
            }
        }

        #endregion Private Methods

        #region Accessor Methods

        /// <summary>
        /// The id of the subject.
        /// </summary>
        public string SubjectId { get { return m_SubjectId; } }
        
        /// <summary>
        /// Whether or not to export a subject's profile.
        /// </summary>
        public bool ShouldIncludeSubjectProfile { 
            // False whenever the profile section was not requested, because the header then stays
            // null.
            get 
            { 
                if (m_ProfileHeader != null && m_ProfileHeader.IsChecked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            } 
        }

        // bio-demo accessors
        public bool ShouldIncludeBioSection
        {
            // False when profile options were hidden, since the bio node then does not exist.
            get
            {
                if (m_BioSection != null && m_BioSection.IsChecked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Same rule as the bio accessor, applied to the other-information node.
        /// </summary>
        public bool ShouldIncludeOtherInfo
        {
            get
            {
                if (m_OtherInfoSection != null && m_OtherInfoSection.IsChecked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Whether or not anything in the subject should be included
        /// </summary>
        public bool HasAnythingToInclude
        {
            // && binds tighter than ||, so the first test reads as (!m_ShowSubjectProfileOptions
            // && ShouldIncludeSubjectProfile). With options shown, a checked header alone does not
            // count; a checked child does. For example, options shown, header checked, both
            // children unchecked and nothing else checked gives false. Evaluation stops at the
            // first true term, and each Included accessor it reaches builds a new list.
            get
            {
                // if no profile options are shown and the profile is checked for export OR
                // if any of the other items have something in them to be included
                // return true
                if (!m_ShowSubjectProfileOptions && ShouldIncludeSubjectProfile ||
                    ShouldIncludeBioSection || ShouldIncludeOtherInfo ||
                    IncludedCharts.Count > 0 || IncludedQuestionLists.Count > 0 || 
                    IncludedNumericalScoring.Count > 0 || IncludedResponseMags.Count > 0 || 
                    IncludedOSS.Count > 0 || IncludedESS.Count > 0 || IncludedProbabilities.Count > 0 ||
                    IncludedVideos.Count > 0 || IncludedAudios.Count > 0 ||
                    IncludedAttachments.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// All of the charts
        /// </summary>
        public List<ChartListingItem> Charts { get { return m_Charts; } }

        /// <summary>
        /// All of the charts that will be included for the export.
        /// </summary>
        public List<ChartListingItem> IncludedCharts 
        { 
            get
            {
                // A new list is built on every read, so the result reflects the current check
                // states, and changing it does not alter m_Charts.
                List<ChartListingItem> includedCharts = new List<ChartListingItem>();

                if (m_Charts != null && m_Charts.Count > 0)
                {
                    foreach (ChartListingItem chart in m_Charts)
                    {
                        // With chart options shown, a chart counts when either sub-option is
                        // checked; its own check state is not consulted. With options hidden, the
                        // chart node's own checkbox decides.
                        if (chart.ShouldIncludeChart || chart.ShouldIncludeQuestions || (!chart.ShowChartOptions && chart.IsChecked))
                        {
                            includedCharts.Add(chart);
                        }
                    }
                }
                
                return includedCharts;
            }
        }

		/// <summary>
		/// Returns the backing list itself, which is null before scoring is built.
		/// IncludedNumericalScoring returns a new filtered list instead.
		/// </summary>
		public List<NumericalScoringListingItem> NumericalScoring { get { return m_NumericalScorings; } }

		public List<NumericalScoringListingItem> IncludedNumericalScoring
        {
            get
            {
                // Same filter pattern as every Included accessor below: a new list holding only
                // checked items, empty rather than null when the backing list is null.
                List<NumericalScoringListingItem> includedNumericalScorings = new List<NumericalScoringListingItem>();

                if (m_NumericalScorings != null && m_NumericalScorings.Count > 0)
                {
                    foreach (NumericalScoringListingItem numScore in m_NumericalScorings)
                    {
                        if (numScore.IsChecked)
                        {
                            includedNumericalScorings.Add(numScore);
                        }
                    }
                }

                return includedNumericalScorings;
            }
        }

        /// <summary>
        /// Null when response magnitudes were not requested or scoring was not built.
        /// </summary>
        public List<ResponseMagListingItem> ResponseMags { get { return m_ResponseMags; } }

        public List<ResponseMagListingItem> IncludedResponseMags
        {
            get
            {
                List<ResponseMagListingItem> includedResponseMags = new List<ResponseMagListingItem>();

                if (m_ResponseMags != null && m_ResponseMags.Count > 0)
                {
                    foreach (ResponseMagListingItem responseMag in m_ResponseMags)
                    {
                        if (responseMag.IsChecked)
                        {
                            includedResponseMags.Add(responseMag);
                        }
                    }
                }

                return includedResponseMags;
            }
        }

        /// <summary>
        /// Null when OSS scoring was not requested or scoring was not built.
        /// </summary>
        public List<OSSListingItem> OSS { get { return m_OSSScorings; } }

        public List<OSSListingItem> IncludedOSS
        {
            get
            {
                List<OSSListingItem> includedOSS = new List<OSSListingItem>();

                if (m_OSSScorings != null && m_OSSScorings.Count > 0)
                {
                    foreach (OSSListingItem oss in m_OSSScorings)
                    {
                        if (oss.IsChecked)
                        {
                            includedOSS.Add(oss);
                        }
                    }
                }

                return includedOSS;
            }
        }

        /// <summary>
        /// Null when ESS scoring was not requested or scoring was not built.
        /// </summary>
        public List<ESSListingItem> ESS { get { return m_ESSScorings; } }

        public List<ESSListingItem> IncludedESS
        {
            get
            {
                List<ESSListingItem> includedESS = new List<ESSListingItem>();

                if (m_ESSScorings != null && m_ESSScorings.Count > 0)
                {
                    foreach (ESSListingItem ess in m_ESSScorings)
                    {
                        if (ess.IsChecked)
                        {
                            includedESS.Add(ess);
                        }
                    }
                }

                return includedESS;
            }
        }

        /// <summary>
        /// Null when probability scoring was not requested or scoring was not built.
        /// </summary>
        public List<ProbabilitiesListingItem> Probabilities { get { return m_Probabilities; } }

        public List<ProbabilitiesListingItem> IncludedProbabilities
        {
            get
            {
                List<ProbabilitiesListingItem> includedProbabilities = new List<ProbabilitiesListingItem>();

                if (m_Probabilities != null && m_Probabilities.Count > 0)
                {
                    foreach (ProbabilitiesListingItem prob in m_Probabilities)
                    {
                        if (prob.IsChecked)
                        {
                            includedProbabilities.Add(prob);
                        }
                    }
                }

                return includedProbabilities;
            }
        }
                
        /// <summary>
        /// Null when videos were not requested or the videos directory was missing.
        /// </summary>
        public List<VideoListingItem> Videos { get { return m_Videos; } }

        public List<VideoListingItem> IncludedVideos
        {
            get
            {
                List<VideoListingItem> includedVideos = new List<VideoListingItem>();

                if (m_Videos != null && m_Videos.Count > 0)
                {
                    foreach (VideoListingItem video in m_Videos)
                    {
                        if (video.IsChecked)
                        {
                            includedVideos.Add(video);
                        }
                    }
                }

                return includedVideos;
            }
        }

        /// <summary>
        /// Null when audio was not requested or the audio directory was missing.
        /// </summary>
        public List<AudioListingItem> Audios { get { return m_Audios; } }

        public List<AudioListingItem> IncludedAudios
        {
            get
            {
                List<AudioListingItem> includedAudios = new List<AudioListingItem>();

                if (m_Audios != null && m_Audios.Count > 0)
                {
                    foreach (AudioListingItem audio in m_Audios)
                    {
                        if (audio.IsChecked)
                        {
                            includedAudios.Add(audio);
                        }
                    }
                }

                return includedAudios;
            }
        }

        /// <summary>
        /// Null when attachments were not requested or the attachments directory was missing.
        /// </summary>
        public List<AttachmentListingItem> Attachments { get { return m_Attachments; } }

        public List<AttachmentListingItem> IncludedAttachments
        {
            get
            {
                List<AttachmentListingItem> includedAttachments = new List<AttachmentListingItem>();

                if (m_Attachments != null && m_Attachments.Count > 0)
                {
                    foreach (AttachmentListingItem attachment in m_Attachments)
                    {
                        if (attachment.IsChecked)
                        {
                            includedAttachments.Add(attachment);
                        }
                    }
                }

                return includedAttachments;
            }
        }

        /// <summary>
        /// All of the question lists
        /// </summary>
        public List<QuestionListListingItem> QuestionLists { get { return m_QuestionLists; } }

        /// <summary>
        /// All of the QuestionLists that will be included for the export.
        /// </summary>
        public List<QuestionListListingItem> IncludedQuestionLists
        {
            get
            {
                List<QuestionListListingItem> includedQuestionLists = new List<QuestionListListingItem>();

                if (m_QuestionLists != null && m_QuestionLists.Count > 0)
                {
                    foreach (QuestionListListingItem ql in m_QuestionLists)
                    {
                        if (ql.IsChecked)
                        {
                            includedQuestionLists.Add(ql);
                        }
                    }
                }

                return includedQuestionLists;
            }
        }

        #endregion Accessor Methods
    }

    /// <summary>
    /// Node for one chart. When chart options are shown, it owns two child checkboxes that let the
    /// chart data and its questions be chosen separately, and the ShouldInclude accessors read
    /// them.
    /// </summary>
    public class ChartListingItem : ListingItem
    {
        /// <summary>
        /// Both option nodes stay null when options are hidden, which makes both ShouldInclude
        /// accessors return false.
        /// </summary>
        private ListingItem m_IncludeChart;
        private ListingItem m_IncludeQuestions;

        private bool m_ShowChartOptions;

        public bool ShowChartOptions
        {
            get
            {
                return m_ShowChartOptions;
            }
        }

        public bool ShouldIncludeChart
        {
            get
            {
                if (m_IncludeChart != null && m_IncludeChart.IsChecked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public bool ShouldIncludeQuestions
        {
            get
            {
                if (m_IncludeQuestions != null && m_IncludeQuestions.IsChecked)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Builds both paths from the chart object. With root R and a CPSpro2010 directory name D,
        /// ContainingFolderPath becomes R, then D, then a backslash, and FilePath adds the file
        /// name after that. No separator is inserted after RootDirectoryPath, so that value has to
        /// end with one already.
        /// </summary>
        public ChartListingItem(Chart theChart, bool showChartOptions)
        {
            Contents = theChart;

            string chartDirectoryName = theChart.GetDirectoryName(SerializerKind.CPSpro2010);

            ContainingFolderPath = theChart.RootDirectoryPath + chartDirectoryName + "\\";
            FilePath = theChart.RootDirectoryPath + chartDirectoryName + "\\" + theChart.GetFileName(SerializerKind.CPSpro2010);

            m_ShowChartOptions = showChartOptions;
            if (m_ShowChartOptions)
            {
                m_IncludeChart = new ListingItem();

                m_IncludeChart.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__include_chart");
                this.Items.Add(m_IncludeChart);

                m_IncludeQuestions = new ListingItem();

                m_IncludeQuestions.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__include_questions");
                this.Items.Add(m_IncludeQuestions);
            }
        }

        /// <summary>
        /// Takes the label and full path directly and leaves ContainingFolderPath for the caller to
        /// set, as _AddChartParts does.
        /// </summary>
        public ChartListingItem(string theChartName, string theChartPath, bool showChartOptions)
        {
            Contents = theChartName;
            FilePath = theChartPath;

            m_ShowChartOptions = showChartOptions;
            if (m_ShowChartOptions)
            {
                m_IncludeChart = new ListingItem();

                m_IncludeChart.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__include_chart");
                this.Items.Add(m_IncludeChart);

                m_IncludeQuestions = new ListingItem();

                m_IncludeQuestions.Contents = CPSProUI.i18n.I18n.tr("cpsproi18n_subjectlistitem__include_questions");
                this.Items.Add(m_IncludeQuestions);
            }
        }
    }

    /// <summary>
    /// A plain named node with only display text and no file path.
    /// </summary>
    public class ScoringCategoryItem : ListingItem
    {
        /// <summary>
        /// ctor
        /// </summary>
        public ScoringCategoryItem(string theName)
        {
            Contents = theName;
        }
    }

    /// <summary>
    /// This and the following scoring item classes differ only in type. The type lets
    /// SubjectListingItem keep each kind in its own typed list.
    /// </summary>
    public class NumericalScoringListingItem : ListingItem
    {
        public NumericalScoringListingItem(string theName, string thePath)
        {
            Contents = theName;
            FilePath = thePath;
        }
    }

    public class ResponseMagListingItem : ListingItem
    {
        public ResponseMagListingItem(string theName, string thePath)
        {
            Contents = theName;
            FilePath = thePath;
        }
    }

    public class ProbabilitiesListingItem : ListingItem
    {
        public ProbabilitiesListingItem(string theName, string thePath)
        {
            Contents = theName;
            FilePath = thePath;
        }
    }

    public class OSSListingItem : ListingItem
    {
        public OSSListingItem(string theName, string thePath)
        {
            Contents = theName;
            FilePath = thePath;
        }
    }

    public class ESSListingItem : ListingItem
    {
        public ESSListingItem(string theName, string thePath)
        {
            Contents = theName;
            FilePath = thePath;
        }
    }

    /// <summary>
    /// Four overloads cover the combinations of the optional active flag and file name. When one is
    /// not passed, IsActive stays false and Filename stays null, as auto-property defaults.
    /// </summary>
    public class QuestionListListingItem : ListingItem
    {
        public QuestionListListingItem(string theName, string thePath)
        {
            Contents = theName;
            FilePath = thePath;
        }

        public QuestionListListingItem(string theName, string thePath, bool theIsActive)
        {
            Contents = theName;
            FilePath = thePath;
            IsActive = theIsActive;
        }

        public QuestionListListingItem(string theName, string theFileName, string thePath)
        {
            Contents = theName;
            FilePath = thePath;
            Filename = theFileName;
        }

        public QuestionListListingItem(string theName, string theFileName, string thePath, bool theIsActive)
        {
            Contents = theName;
            FilePath = thePath;
            IsActive = theIsActive;
            Filename = theFileName;
        }

        public bool IsActive
        {
            get;
            set;
        }

        public String Filename
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Holds the video's file name as display text and its full path, as built in _AddVideosParts.
    /// </summary>
    public class VideoListingItem : ListingItem
    {
        public VideoListingItem(string theName, string thePath)
        {
            Contents = theName;
            FilePath = thePath;
        }
    }
}
