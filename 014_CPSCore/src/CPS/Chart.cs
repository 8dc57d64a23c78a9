using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Prinonia.Core;
using Prinonia.Core.Config;
using Prinonia.Core.IO;

namespace CPSCore.CPS
{
    /// <summary>
    /// A recorded exam session for one subject: its signal channels, timed questions, annotations
    /// and exam metadata. Persistence goes through an inner serializable implementation that only
    /// exists once the chart is assigned to a subject.
    /// </summary>
    public class Chart : ISerializableObject<Chart>, ISerializableObjectIndexSetter
    {
        public event EventHandler<ChartDataChangedEventArgs> ChartChanged;

        private string m_subjectId;
        private SerializableObjectImpl m_serializable;
        private List<Channel> m_channels;
        /// <summary>
        /// Holds a creation time set before the chart has a subject; default(DateTime) means
        /// "nothing pending".
        /// </summary>
        private DateTime __lazyCreateDate = new DateTime();

        /// <summary>
        /// Captures major and minor from text such as "v3.2..." in the "created-with=" metadata
        /// entry; only groups 1 and 2 are read.
        /// </summary>
        private static Regex VersionRegex = new Regex(@"\.*v(\d+)\.(\d+)(.)*");

        #region ~=~=~=~=~=~=~=~= INTERNAL INTERFACE ~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~

        /// <summary>
        /// Every collection is created here, so the list properties are never null on a new chart.
        /// With no update info, the stimulus mode falls back to Manual and the other fields keep
        /// their defaults.
        /// </summary>
        internal Chart(string chartId, ChartUpdateInfo newChartInfo)
        {
            m_channels = new List<Channel>();
            Questions = new List<Question>();
            Annotations = new List<Annotation>();
            Keywords = new List<string>();

            this.ChartId = chartId;
            // New charts always take the newest file format version, which is what they are saved
            // in.
            this.Version = LatestChartVersion;

            this.VideoFiles = new List<string>();
            this.Metadata = new List<string>();

            if (newChartInfo != null)
            {
                this.ExamStart = newChartInfo.ExamStart;
                this.ExamEnd = newChartInfo.ExamEnd;
                
                this.Instrument = newChartInfo.Instrument;
                this.InstrumentSerialNumber = newChartInfo.InstrumentSerialNumber;
                this.InstrumentFirmware = newChartInfo.InstrumentFirmware;
            
                this.ExaminerName = newChartInfo.ExaminerName;
                this.ExaminerEmail = newChartInfo.ExaminerEmail;
                this.ExaminerPhone = newChartInfo.ExaminerPhone;
                this.ExaminerOrganization = newChartInfo.ExaminerOrganization;

                this.BeginCuffPressure = newChartInfo.BeginCuffPressure;
                this.EndCuffPressure = newChartInfo.EndCuffPressure;
                this.StimulusPresentationMode = newChartInfo.StimulusPresentationMode;
            }
            else
            {
                this.StimulusPresentationMode = StimulusPresentationMode.Manual;
            }

            // track all charts
            ObjTracker.Instance.Track(this);
        }
        /// <summary>
        /// The chart id is built from the exam start, e.g. 2:05:09 pm on the 3rd of March 2021
        /// gives "20210303-140509". Two exams that start in the same second get the same id.
        /// </summary>
        internal Chart(ChartUpdateInfo newChartInfo) : this(newChartInfo.ExamStart.ToString("yyyyMMdd-HHmmss"), newChartInfo)
        {
        }
        internal Chart(string chartId) : this(chartId, null)
        {
        }

        /// <summary>
        /// True when this software should not open the chart. That is the case when the file format
        /// is newer than LatestChartVersion, or when the creating software version in the metadata
        /// is newer than the running entry assembly.
        /// </summary>
        public bool RequiresNewerSoftware
        {
            get
            {
                // in general exams created with newer version of CPS are not able to be opened by older versions
                if (this.Version > LatestChartVersion)
                {
                    return true;
                }

                // There is no entry assembly in some hosts, such as unit test runners; then only
                // the format check above applies.
                if ((Assembly.GetEntryAssembly() is Assembly a))
                {
                    var softwareVersion = a.GetName().Version;

                    // charts without a recognizable creator version default to 0.0 so the newStuff>oldStuff logic works
                    var chartCreatedVersion = new Version(0, 0);

                    // check the given metadata for the version of the software that created the chart
                    if (this.Metadata != null)
                    {
                        foreach (string m in this.Metadata)
                        {
                            // Only the first "created-with=" entry whose value matches the version
                            // pattern counts. Entries that don't match are skipped.
                            if (m.StartsWith("created-with="))
                            {
                                string maybeVersion = m.Substring("created-with=".Length);
                                System.Text.RegularExpressions.Match match = VersionRegex.Match(maybeVersion);
                                if (match.Success)
                                {
                                    chartCreatedVersion = new Version(int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
                                    break;
                                }
                            }
                        }
                    }

                    // If no version was found, the value stays 0.0, which is never newer, so the
                    // chart opens.
                    return chartCreatedVersion > softwareVersion;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion


        #region ~=~=~=~=~=~=~=~= PROPERTIES ~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~

        /// <summary>
        /// the subject to which this Chart belongs
        /// </summary>
        public string SubjectId => m_subjectId;
        /// <summary>
        /// unique identifier for Charts. note that newer versions of DpaDAQ (v2.44+) only allow
        /// unique identifiers to be used 1x for a given Chart, so each unique challenge to a subject
        /// will result in a unique identifier for the Chart. older versions of DpaDAQ and the DPA 
        /// mobile applications allow multiple challenges to be tracked under the same identifier
        /// </summary>
        public string ChartId { get; internal set; }
        /// <summary>
        /// gets/sets additional descriptive labels; typically used by older versions of DpaDAQ
        /// which allowed multiple challenges for a given Id, so labels were required to differentiate
        /// each Chart. Differing versions of software, such as the mobile apps, may also utilize this
        /// if the host platform does not support i.e. have trouble with long Chart Ids.
        /// </summary>
        public string Label { get; set; }
        /// <summary>
        /// Defines the file format version of the Chart.
        /// </summary>
        public decimal Version { get; internal set; }
        /// <summary>
        /// File format may be vendor specific, so in order to not interfere between vendors we allow
        /// this property to be set so that those Charts can be used within other vendor specific software.
        /// </summary>
        public string Vendor { get; set; }
        /// <summary>
        /// Optional list of video files associated with the Chart, these are the file basename and extensions,
        /// not full file paths. The directory containing these files should match <see cref="Chart.SubjectId"/>
        /// and assume the subject's directory.
        /// </summary>
        public IList<string> VideoFiles { get; private set; }
        /// <summary>
        /// Version/Platform/and other information
        /// </summary>
        public IList<string> Metadata { get; set; }
        /// <summary>
        /// which instrument was the subject connected to
        /// </summary>
        public InstrumentType Instrument { get; internal set; }
        /// <summary>
        /// instrument serial number as made available by the host operating system or instrument hardware
        /// </summary>
        public string InstrumentSerialNumber { get; internal set; }
        /// <summary>
        /// firmware version as made available by the host operating system or instrument hardware
        /// </summary>
        public string InstrumentFirmware { get; internal set; }
        /// <summary>
        /// query rate of the instrument in Hz
        /// </summary>
        public double CaptureRate { get; set; }
        
        /// <summary>
        /// the date and time when data capture started, Local Time
        /// </summary>
        public DateTime ExamStart { get; set; }
        /// <summary>
        /// the date and time when data capture stopped, Local Time
        /// </summary>
        public DateTime ExamEnd { get; set; }

        /// <summary>
        /// the name of the examiner that interviewed the subject
        /// </summary>
        public string ExaminerName { get; set; }
        /// <summary>
        /// the phone number of the examiner that interviewed the subject, if visit data is available
        /// </summary>
        public string ExaminerPhone { get; set; }
        /// <summary>
        /// the e-mail address of the examiner that interviewed the subject, if visit data is available
        /// </summary>
        public string ExaminerEmail { get; set; }
        /// <summary>
        /// organization the examiner belongs to or works for, if visit data is available
        /// </summary>
        public string ExaminerOrganization { get; set; }

        /// <summary>
        /// millimeters Mercury pressure applied just before the exam was started, if not air recorded 0mmHg
        /// </summary>
        public int BeginCuffPressure { get; internal set; }
        /// <summary>
        /// millimeters Mercury pressure applied just before the exam stopped being recorded, if not air recorded 0mmHg
        /// </summary>
        public int EndCuffPressure { get; internal set; }
        
        public StimulusPresentationMode StimulusPresentationMode { get; internal set; }
        #endregion


        #region ~=~=~=~=~=~=~=~= EVENTS & EVENT HANDLERS ~=~=~=~=~=~=~=~=~=~=~=~=~=~

        /// <summary>
        /// Edit changes and display changes (offset, gain, visibility, filters) only mark the chart
        /// dirty and raise no ChartChanged event. Raw data changes do the opposite.
        /// </summary>
        void channel_EditCollectionChanged(object sender, EditCollectionChangedEventArgs e)
        {
            IsDirty = true;
        }
        void channel_Changed(object sender, EventArgs e)
        {
            IsDirty = true;
        }
        void channel_DataChanged(object sender, ChannelDataChangeEventArgs e)
        {
            // The sender is forwarded as the channel, so the Channel in the args is null if the
            // sender isn't a Channel.
            this.ChartChanged?.Invoke(sender, new ChartDataChangedEventArgs(sender as Channel, e));
        }

        #endregion


        #region ~=~=~=~=~=~=~=~= PUBLIC METHODS ~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~

        /// <summary>
        /// Adding a channel that is already present does nothing, so handlers are never subscribed
        /// twice. The channel's back-reference is set to this chart.
        /// </summary>
        public void AddChannel(Channel channel)
        {
            if (!m_channels.Contains(channel))
            {
                channel.DataChanged += channel_DataChanged;
                channel.EditCollectionChanged += channel_EditCollectionChanged;
                channel.UserOffsetChanged += channel_Changed;
                channel.UserGainChanged += channel_Changed;
                channel.VisibilityChanged += channel_Changed;
                channel.FilterMaskChanged += channel_Changed;

                channel.Chart = this;
                m_channels.Add(channel);
            }

        }

        /// <summary>
        /// Removing a channel that isn't present does nothing. Otherwise this reverses AddChannel:
        /// it clears the back-reference and unsubscribes every handler, so a removed channel no
        /// longer marks this chart dirty.
        /// </summary>
        public void RemoveChannel(Channel channel)
        {
            if (m_channels.Contains(channel))
            {
                m_channels.Remove(channel);
                channel.Chart = null;

                channel.DataChanged -= channel_DataChanged;
                channel.EditCollectionChanged -= channel_EditCollectionChanged;
                channel.UserOffsetChanged -= channel_Changed;
                channel.UserGainChanged -= channel_Changed;
                channel.VisibilityChanged -= channel_Changed;
                channel.FilterMaskChanged -= channel_Changed;
            }
        }

        /// <summary>
        /// A read-only wrapper, so callers can't change the list without going through
        /// Add/RemoveChannel.
        /// </summary>
        public IEnumerable<Channel> GetChannelsEnumerable()
        {
            return m_channels.AsReadOnly();
        }
        public int ChannelsCount
        {
            get { return m_channels.Count; }
        }

        /// <summary>
        /// Matching is delegated to SignalDescriptor.Matches, so one helper serves the area, method
        /// and type overloads.
        /// </summary>
        private Channel[] GetChannels(Enum e)
        {
            List<Channel> list = new List<Channel>();

            foreach (Channel c in m_channels)
            {
                if (c.SignalDescriptor.Matches(e))
                {
                    list.Add(c);
                }
            }

            return list.ToArray();
        }

        public Channel[] GetChannels(SignalDescriptor.DescriptorArea area)
        {
            return GetChannels((Enum)area);
        }
        public Channel[] GetChannels(SignalDescriptor.DescriptorMethod method)
        {
            return GetChannels((Enum)method);
        }
        public Channel[] GetChannels(SignalDescriptor.DescriptorType type)
        {
            return GetChannels((Enum)type);
        }
        public Channel GetChannel(SignalDescriptor signalDescriptor)
        {
            foreach (Channel c in m_channels)
            {
                if (c.SignalDescriptor == signalDescriptor)
                {
                    return c;
                }
            }
            return null;
        }
        /// <summary>
        /// The value None for method or area acts as a wildcard, not as a literal filter. As a
        /// result, channels whose method or area really is None cannot be singled out.
        /// </summary>
        public IList<Channel> GetChannels(SignalDescriptor.DescriptorType typeFilter, SignalDescriptor.DescriptorMethod methodFilter = SignalDescriptor.DescriptorMethod.None, SignalDescriptor.DescriptorArea areaFilter = SignalDescriptor.DescriptorArea.None)
        {
            IList<Channel> list = new List<Channel>();
            foreach (Channel c in m_channels)
            {
                if (c.SignalDescriptor.Type == typeFilter)
                {
                    if (c.SignalDescriptor.Method == methodFilter || methodFilter == SignalDescriptor.DescriptorMethod.None)
                    {
                        if (c.SignalDescriptor.Area == areaFilter || areaFilter == SignalDescriptor.DescriptorArea.None)
                        {
                            list.Add(c);
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Uses the same wildcard rules as the list overload and returns the first match in
        /// insertion order, or null.
        /// </summary>
        public Channel GetFirstChannel(SignalDescriptor.DescriptorType typeFilter, SignalDescriptor.DescriptorMethod methodFilter = SignalDescriptor.DescriptorMethod.None, SignalDescriptor.DescriptorArea areaFilter = SignalDescriptor.DescriptorArea.None)
        {
            foreach (Channel c in m_channels)
            {
                if (c.SignalDescriptor.Type == typeFilter)
                {
                    if (c.SignalDescriptor.Method == methodFilter || methodFilter == SignalDescriptor.DescriptorMethod.None)
                    {
                        if (c.SignalDescriptor.Area == areaFilter || areaFilter == SignalDescriptor.DescriptorArea.None)
                        {
                            return c;
                        }
                    }
                }
            }
            return null;
        }
        public Channel GetChannel(SignalDescriptor.CPSMoniker cpsMoniker)
        {
            foreach (Channel c in m_channels)
            {
                if (SignalDescriptor.GetCPSMoniker(c.SignalDescriptor) == cpsMoniker)
                {
                    return c;
                }
            }
            return null;
        }
        /// <summary>
        /// Throws ArgumentOutOfRangeException for an index outside 0..ChannelsCount-1.
        /// </summary>
        public Channel GetChannel(int index)
        {
            return m_channels[index];
        }

        /// <summary>
        /// Using this method is not recommended, nonetheless we need to do something with
        /// legacy MIM. This index corresponds to the Type on the SD_Map table; we use
        /// what was defined in 'chartTypes' probably since the original Med Review
        /// left it in the TypeMember or something like that...
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Channel GetChannelFromLegacyIndex(int index)
        {
            // Maps legacy indexes 1 to 6 to channels; any other index, or a missing channel, gives
            // null.
            switch (index)
            {
                case 1: { return GetChannel(SignalDescriptor.CPSMoniker.ThoracicRespiration); }
                case 2: { return GetChannel(SignalDescriptor.CPSMoniker.AbdominalRespiration); }
                case 3:
                    {
                        Channel[] channels = GetChannels(SignalDescriptor.DescriptorType.Electrodermal);
                        if (channels.Length != 0)
                        {
                            return channels[0];
                        }
                        else
                        {
                            return null;
                        }
                    }
                case 4:
                    {
                        Channel[] channels = GetChannels(SignalDescriptor.DescriptorType.Cardiovascular);
                        if (channels.Length != 0)
                        {
                            return channels[0];
                        }
                        else
                        {
                            return null;
                        }
                    }
                case 5: { return GetChannel(SignalDescriptor.CPSMoniker.Plethysmograph); }
                case 6: { return GetChannel(SignalDescriptor.CPSMoniker.ActivityMonitor); }
            }
            return null;
        }
        public List<Question> Questions { get; private set; }
        /// <summary>
        /// Assumes Questions is sorted by TimeOnset. It returns the last question that started at
        /// or before the offset, or -1 if the offset comes before the first onset.
        /// </summary>
        public int GetQuestionIndexFromOffset(TimeSpan timeoffset)
        {
            for (int i = Questions.Count - 1; i >= 0; i--)
            {
                if (timeoffset >= Questions[i].TimeOnset)
                {
                    return i;
                }
            }

            return -1;
        }
        public int GetChannelIndex(Channel channel)
        {
            // Contains uses Equals, but the position is found by reference.
            if (m_channels.Contains(channel))
            {
                for (int i = 0; i < m_channels.Count; i++)
                {
                    if (object.ReferenceEquals(m_channels[i], channel))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }
        public List<Annotation> Annotations { get; private set; }
        public List<string> Keywords { get; private set; }
        /// <summary>
        /// Ignore edits refer to questions by their index in Questions, stored as the absolute
        /// value of Onset. A question that isn't in the list is never ignored, and an ignore edit
        /// on any channel applies to the whole chart.
        /// </summary>
        public bool IsQuestionIgnored(Question question)
        {
            int index = -1;
            for (int i = 0; i < Questions.Count; i++)
            {
                if (object.ReferenceEquals(Questions[i], question))
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                return false;
            }

            foreach (Channel c in m_channels)
            {
                foreach (Edit e in c.GetEditsEnumerable())
                {
                    if (e.IsQuestionIgnore() && Math.Abs(e.Onset) == index)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Like IsQuestionIgnored, but only the given channel's segment-ignore edits are checked.
        /// </summary>
        public bool IsSegmentIgnored(Channel channel, Question question)
        {
            int index = -1;
            for (int i = 0; i < Questions.Count; i++)
            {
                if (object.ReferenceEquals(Questions[i], question))
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                return false;
            }

            foreach (Edit e in channel.GetEditsEnumerable())
            {
                if (e.IsSegmentIgnore() && Math.Abs(e.Onset) == index)
                {
                    return true;
                }
            }
            return false;
        }
        public void ApplyEdits(bool apply)
        {
            foreach (Channel c in this.GetChannelsEnumerable())
            {
                // in some cases we don't even use this flag, so no worries about any default/initialized value
                // in others the default state needs to be empty

                if (apply)
                {
                    c.FilterMask |= DataFilterType.Edits;
                }
                else // remove the flag instead
                {
                    // remove the flag from the filter mask, but do so in a way that we don't remove other flags AND
                    // also in a way that is compiled is happy about since these are "bit fields" that have sequential
                    // unique numbers assigned, so we cannot just subtract, doing so is wrong since we lose flags
                    c.FilterMask ^= (c.FilterMask & DataFilterType.Edits);

                    // we dont want to modify the enabled state or remove the edits in any way
                }
            }
        }
        /// <summary>
        /// Charts with a Version above this are reported by RequiresNewerSoftware.
        /// </summary>
        public static decimal LatestChartVersion
        {
            get
            {
                // this is the max supported for file format for Charts; used when creating/saving.
                // Note that this format is *not* the same as the commercial release version numbers.

                return 6.5m;
            }
        }

        /// <summary>
        /// True only if some channel has the Edits filter on and holds at least one enabled edit.
        /// </summary>
        public bool CheckEditsApplied()
        {
            bool retVal = false;
            foreach (Channel c in this.GetChannelsEnumerable())
            {
                if ((c.FilterMask & DataFilterType.Edits) == DataFilterType.Edits)
                {
                    for (int i = 0; i < c.EditsCount; i++)
                    {
                        if (c.GetEdit(i).Enabled)
                        {
                            retVal = true;
                            break;
                        }
                    }
                }
                if (retVal)
                {
                    break;
                }
            }
            return retVal;
        }
        #endregion


        #region ~=~=~=~=~=~=~=~= ISerializableObject ~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=~

        /// <summary>
        /// Throws NullReferenceException until the chart has been assigned to a subject. The same
        /// holds for the other members that forward to m_serializable without a null check.
        /// </summary>
        public void Save(SerializerKind serializerKind)
        {
            m_serializable.Save(serializerKind);
        }

        /// <summary>
        /// Before serialization is configured, IsDirty reads false and writes to it are ignored.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return m_serializable != null && m_serializable.IsDirty;
            }
            set
            {
                if (m_serializable != null && m_serializable.IsDirty != value)
                {
                    m_serializable.IsDirty = value;
                }
            }
        }
        public string GetDirectoryName(SerializerKind serializerKind)
        {
            return m_serializable.GetDirectoryName(serializerKind);
        }
        public string RootDirectoryPath
        {
            get { return m_serializable.RootDirectoryPath; }
        }
        public string FileNameWithoutExtension
        {
            get { return m_serializable.FileNameWithoutExtension; }
        }
        public string GetFileNameExtension(SerializerKind serializerKind)
        {
            return m_serializable.GetFileNameExtension(serializerKind);
        }
        public string GetFileName(SerializerKind serializerKind)
        {
            return m_serializable.GetFileName(serializerKind);
        }
        public string GetFullPath(SerializerKind serializerKind)
        {
            return m_serializable.GetFullPath(serializerKind);
        }

        public int Index
        {
            get { return m_serializable.Index; }
        }

        public Serializer<Chart> GetSerializer(SerializerKind serializerKind)
        {
            return m_serializable.GetSerializer(serializerKind);
        }

        public void SetFileNameWithoutExtension(string filename)
        {
            if (m_serializable != null)
            {
                m_serializable.SetFileNameWithoutExtension(filename);
            }
        }

        public void SetFileNameExtension(SerializerKind serializerKind, string extension)
        {
            m_serializable.SetFileNameExtension(serializerKind, extension);
        }

        /// <summary>
        /// Does nothing when the subject id hasn't changed. Otherwise it rebuilds the serializable
        /// implementation, passing in the previous one, with the files stored under the subject's
        /// directory and named by ChartId.
        /// </summary>
        internal void ConfigureSerialization(ISerialization serialization, IReadOnlyConfig config, string subjectId)
        {
            if (m_subjectId != subjectId)
            {
                if (string.IsNullOrEmpty(subjectId))
                {
                    throw new ArgumentException("Container object must have a non-empty Id");
                }
                m_subjectId = subjectId;

                string subjectDirectory = Path.Combine(Subject.GetSubjectsDirectory(serialization, config), subjectId);

                // The functionality-check subject keeps its charts in its own fixed directory, not
                // under the subjects root.
                if (m_subjectId == FunctionalityCheckSubject.FunctionalityCheckSubjectId)
                {
                    subjectDirectory = FunctionalityCheckSubject.GetSubjectDirectory(serialization);
                }

                m_serializable = new SerializableObjectImpl(serialization, m_serializable, this, subjectDirectory, this.ChartId);
            }
        }

        public void AssignToContainerObject(ISerialization serialization, IReadOnlyConfig config, ISerializableContainerObject containerObject)
        {
            Subject subject = containerObject as Subject;
            if (subject == null)
            {
                throw new InvalidOperationException("Charts can only be assigned to Subjects");
            }
            ConfigureSerialization(serialization, config, subject.Id);
            // Applies a creation time that was set before serialization existed, then clears it so
            // it is applied only once.
            if (__lazyCreateDate != new DateTime())
            {
                SetCreated(__lazyCreateDate);
                __lazyCreateDate = new DateTime();
            }
        }

        public string GetContainerId()
        {
            return this.SubjectId;
        }

        public DateTime LastModified
        {
            get { return m_serializable.LastModified; }
        }

        public DateTime Created
        {
            get { return m_serializable.Created; }
        }
        #endregion


        #region ~=~=~=~=~=~=~=~ EQUALITY / ComparableObjectShunt ~=~=~=~=~=~=~=~=~=~=
        /// <summary>
        /// The hash uses ChartId alone, while equality also compares other fields. Charts that are
        /// equal therefore share a hash, as required. ChartId must not change while the chart is a
        /// key in a hash set or dictionary.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.ChartId == null)
            {
                return base.GetHashCode();
            }
            else
            {
                return this.ChartId.GetHashCode();
            }
        }
        public override bool Equals(Object other)
        {
            return AreEqual(this, other as Chart);
        }

        public static bool operator ==(Chart a, Chart b)
        {
            return Chart.AreEqual(a, b);
        }
        /// <summary>
        /// Value equality over id, subject, label, version, vendor, exam times and examiner name.
        /// Channels, questions and annotations are not compared.
        /// </summary>
        public static bool AreEqual(Chart a, Chart b)
        {
            if (object.ReferenceEquals(a, b))
            {
                return true;
            }
            if ((((object)b) == null) || (((object)a) == null))
            {
                return false;
            }

            return (a.ChartId == b.ChartId &&
                a.SubjectId == b.SubjectId &&
                a.Label == b.Label &&
                a.Version == b.Version &&
                a.Vendor == b.Vendor &&
                a.ExamStart == b.ExamStart &&
                a.ExamEnd == b.ExamEnd &&
                a.ExaminerName == b.ExaminerName);
        }
        public static bool operator !=(Chart a, Chart b)
        {
            return !Chart.AreEqual(a, b);
        }
        #endregion // ~=~=~=~=~=~=~=~ EQUALITY / ComparableObjectShunt ~=~=~=~=~=~=~=~=~=~=


        #region ~=~=~=~=~=~=~=~= ISerializableObjectIndexSetter ~=~=~=~=~=~=~=~=~=~=~

        public void SetIndex(int index)
        {
            m_serializable.InternalSetIndex(index);
        }
        #endregion


        #region ~=~=~=~=~=~=~=~= LAZY PROPERTY SETTERS ~=~=~=~=~=~=~=~=~=~=~=~=~=~=~=

        /// <summary>
        /// SetCreated can run before the chart has a subject. In that case the time is held back
        /// until AssignToContainerObject.
        /// </summary>
        internal void SetCreated(DateTime dateTime)
        {
            // We need to delay assigning the createDate until the object is check out into a
            // container. We fake this by providing lazy properties. We can pull this off in
            // c# because getting the hashcode of the object doesn't rely on any of the
            // underlying properties. After checkout the object will definitely be ready, so
            // we can let the lazy property get wired up as part of the class.
            if (m_serializable == null)
            {
                __lazyCreateDate = dateTime;
            }
            else
            {
                m_serializable.InternalSetCreated(dateTime);
            }
        }

        /// <summary>
        /// Unlike SetCreated, this has no deferred path and needs serialization to be configured
        /// first.
        /// </summary>
        internal void SetModified(DateTime modified)
        {
            m_serializable.InternalSetLastModified(modified);
        }
        #endregion


        public override string ToString()
        {
            return String.Format("{0}: {1} ({2})", m_subjectId, this.ChartId, Label);
        }



        private class SerializableObjectImpl : SerializableObjectImpl<Chart>
        {
            public SerializableObjectImpl(ISerialization serialization, SerializableObjectImpl<Chart> impl, Chart chart, string rootPath,
                string fileNameWithoutExtension)
                : base(serialization, impl, chart, rootPath, fileNameWithoutExtension)
            {
            }
            public void InternalSetIndex(int idx)
            {
                base.Index = idx;
            }

            public void InternalSetLastModified(DateTime lastModified)
            {
                base.SetLastModified(lastModified);
            }

            public void InternalSetCreated(DateTime createdDate)
            {
                base.SetCreated(createdDate);
            }
        }
    }
}
