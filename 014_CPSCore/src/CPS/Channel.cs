/*
 * Holds one recorded signal as raw samples plus an optional filtered copy, and tells listeners
 * when data, edits, filters, visibility or user display settings change. The raw ChannelData is
 * kept as given. Whenever the filter mask, the edit list, an edit's enabled state or the active
 * time region changes, ApplyFilters rebuilds the filtered copy through a chain of filters before
 * DataChanged is raised, so handlers read the new Data. A FilterMask of None clears the filtered
 * copy, and Data then falls back to the raw samples. String attributes and the owning Chart are
 * kept alongside but take no part in filtering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Prinonia.Core;

namespace CPSCore.CPS
{
    [DebuggerDisplay("{Chart} :: CHANNEL: {SignalDescriptor}")]
    public class Channel
    {
        public event EventHandler<ChannelDataChangeEventArgs> DataChanged;
        public event EditCollectionChangedHandler EditCollectionChanged;
        public event EventHandler VisibilityChanged;
        public event EventHandler UserGainChanged;
        public event EventHandler UserOffsetChanged;
        public event EventHandler FilterMaskChanged;

        /// <summary>
        /// The shorter constructors chain to the full one with gain 1.0, offset 0.0 and frequency
        /// 60, and use an empty sample list when no data is passed.
        /// </summary>
        public Channel(SignalDescriptor signalDescriptor)
            : this(signalDescriptor, null, 1.0, 0.0, 60)
        {

        }

        public Channel(SignalDescriptor signalDescriptor, double[] data)
            : this(signalDescriptor, data, 1.0, 0.0, 60)
        {

        }

        public Channel(SignalDescriptor signalDescriptor, double frequency)
            : this(signalDescriptor, null, 1.0, 0.0, frequency)
        {

        }

        public Channel(SignalDescriptor signalDescriptor, double[] data, double gain, double offset, double frequency)
        {
            if (data == null)
                m_rawData = new ChannelData(frequency);
            else
                m_rawData = new ChannelData(data, frequency);

            m_gain = gain;
            m_offset = offset;
            m_signalDescriptor = signalDescriptor;
            m_edits = new List<Edit>();
            m_attributes = new Dictionary<string, string>();
            // An empty handler is attached so DataChanged always has at least one subscriber;
            // being anonymous, it cannot be removed.
            DataChanged += delegate { return; };
            ObjTracker.Instance.Track(this);
        }

        internal void SetData(double[] data, double frequency)
        {
            // Clearing the filtered copy first matters because GetFilteredData takes the frequency
            // from Data, which returns the filtered copy while one exists. Without this step, a
            // rebuilt copy would keep the old frequency instead of the new raw one.
            m_data = null;
            m_rawData = new ChannelData(data, frequency);

            // The current mask is reapplied to the new samples, so a channel with Detrend set
            // stays detrended after new data arrives.
            ApplyFilters(FilterMask);

            RaiseChannelDataChanged(ChannelDataChangeEventArgs.DataChanged);
        }

        // This returns the data to display to the user. It may be raw data or filtered data, depending on FilterMask
        public ChannelData Data
        {
            get
            {
                // The filtered copy is null whenever the mask is None, so callers then get the raw
                // ChannelData object itself.
                if (m_data == null)
                    return m_rawData;

                return m_data;
            }
        }

        public ChannelData RawData { get { return m_rawData; } }

        private void ApplyFilters(DataFilterType type)
        {
            if (type == DataFilterType.None)
            {
                m_data = null;
                return;
            }

            m_data = GetFilteredData(type);
        }

        public DataFilterType FilterMask
        {
            get { return m_filterMask; }
            set
            {
                if (m_filterMask != value)
                {
                    // Only apply filters if old and new mask differ
                    int testflags = 0;
                    bool dataChanged = false;
                    bool isEditChange = false;
                    bool isDetrendChange = false;

                    ChannelDataChangeEventArgs args = null;

                    // XOR is true only when the flag is set in exactly one of the two masks. For
                    // example, old Detrend|Edits and new Edits toggles Detrend only.
                    if (m_filterMask.HasFlag(DataFilterType.Detrend) ^ value.HasFlag(DataFilterType.Detrend))
                    {
                        ++testflags;
                        isDetrendChange = true;
                        args = ChannelDataChangeEventArgs.DetrendChanged;
                    }

                    if (m_filterMask.HasFlag(DataFilterType.Edits) ^ value.HasFlag(DataFilterType.Edits))
                    {
                        ++testflags;
                        isEditChange = true;
                        args = ChannelDataChangeEventArgs.EditsChanged;
                    }

                    bool isHighPassChange = false;

                    if (m_filterMask.HasFlag(DataFilterType.Highpass) ^ value.HasFlag(DataFilterType.Highpass))
                    {
                        ++testflags;
                        isHighPassChange = true;
                        args = ChannelDataChangeEventArgs.FilterChanged;
                    }

                    m_filterMask = value;
                    // Filters are rebuilt before any event is raised, so DataChanged handlers read
                    // data that matches the new mask.
                    ApplyFilters(value);

                    // One toggled flag raises the matching shared args, while two or three raise a
                    // MultipleChanges args whose data flag is always false. For example, old Edits
                    // and new Detrend|Highpass toggles all three, so testflags is 3. If the masks
                    // differ only in other bits, testflags stays 0 and no DataChanged is raised,
                    // though FilterMaskChanged still is.
                    if (testflags == 1)
                        RaiseChannelDataChanged(args);
                    else if (testflags > 1)
                        RaiseChannelDataChanged(new ChannelDataChangeEventArgs(dataChanged,
                                                                               isDetrendChange,
                                                                               isHighPassChange,
                                                                               isEditChange));

                    if (FilterMaskChanged != null)
                        FilterMaskChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Rebuilds the filtered copy for a new mask as the setter does, but raises neither
        /// DataChanged nor FilterMaskChanged, so callers must refresh any view themselves.
        /// </summary>
        public void SetFilterMaskWithoutRaisingEvents(DataFilterType mask)
        {
            if (m_filterMask != mask)
            {
                m_filterMask = mask;
                ApplyFilters(mask);
            }
        }

        private ChannelData GetFilteredData(DataFilterType type)
        {
            // Builds a chain in which each filter wraps the previous one, starting from the raw
            // samples: enabled edits in list order, then detrend, then high-pass. Detrending
            // therefore sees edited data, and the high-pass sees detrended data.
            DataFilter df = new ChannelDataFilterProvider(m_rawData);

            if (((type & DataFilterType.Edits) != 0))
                foreach (Edit edit in GetEditsEnumerable())
                    if (edit.Enabled)
                        // A channel not yet in a chart applies its edits as a new chart would.
                        df = new EditFilter(edit, df, this.SignalDescriptor.Type, this.Chart != null ? this.Chart.Version : Chart.LatestChartVersion);

            if ((type & DataFilterType.Detrend) != 0)
                df = new DetrendFilter(df);

            if ((type & DataFilterType.Highpass) != 0)
            {
                // Electrodermal channels get their own high-pass variant; every other signal type
                // uses the general one.
                if (this.SignalDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal)
                    df = new HighPassFilterEDA(df);
                else
                    df = new HighPassFilter(df);
            }

            // The result has as many samples as the raw data and keeps its active time region, so
            // the filtered and raw copies line up index for index.
            double[] retData = new double[m_rawData.Count];

            df.CopyTo(retData);

            return new ChannelData(retData, Data.Frequency) { ActiveTimeRegion = m_rawData.ActiveTimeRegion };
        }

        /// <summary>
        /// Gain and Offset are fixed at construction. UserGain and UserOffset can change later, but
        /// they only raise their events and never touch the sample data.
        /// </summary>
        public double Gain { get { return m_gain; } }

        private double m_usergain = 1.0;

        public double UserGain
        {
            get { return m_usergain; }
            set
            {
                // The event fires only when the value actually changes; setting the same gain
                // again raises nothing.
                if (m_usergain != value)
                {
                    m_usergain = value;

                    if (UserGainChanged != null)
                        UserGainChanged(this, EventArgs.Empty);
                }
            }
        }

        public double Offset { get { return m_offset; } }

        public double UserOffset
        {
            get { return m_useroffset; }
            set
            {
                if (m_useroffset != value)
                {
                    m_useroffset = value;

                    if (UserOffsetChanged != null)
                        UserOffsetChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Taken from the raw samples, which SetData may replace with ones at a different
        /// frequency.
        /// </summary>
        public double Frequency { get { return m_rawData.Frequency; } }

        public int EditsCount { get { return m_edits.Count; } }

        /// <summary>
        /// Adding an edit rebuilds the filtered copy and raises DataChanged even when the Edits
        /// flag is off, in which case the data itself does not change.
        /// </summary>
        public void AddEdit(Edit edit)
        {
            if (_addEdit(edit))
            {
                ApplyFilters(m_filterMask);
                RaiseChannelDataChanged(ChannelDataChangeEventArgs.EditsChanged);
                if (EditCollectionChanged != null)
                    EditCollectionChanged(this, new EditCollectionChangedEventArgs(new Edit[] { edit }, null));
            }
        }

        private bool _addEdit(Edit edit)
        {
            // An edit already in the list is ignored, which also keeps its EditEnabledChanged
            // subscription from being added twice.
            if (!m_edits.Contains(edit))
            {
                edit.EditEnabledChanged += edit_EditEnabledChanged;
                m_edits.Add(edit);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Enabling or disabling any held edit rebuilds the data. EditCollectionChanged is then
        /// raised with the edit as sender and with empty added and removed lists, since membership
        /// did not change.
        /// </summary>
        private void edit_EditEnabledChanged(object sender, EventArgs e)
        {
            ApplyFilters(m_filterMask);
            RaiseChannelDataChanged(ChannelDataChangeEventArgs.EditsChanged);
            if (EditCollectionChanged != null)
                EditCollectionChanged(sender, new EditCollectionChangedEventArgs(null, null));
        }

        public void AddEdits(IEnumerable<Edit> edits)
        {
            bool editadded = false;

            // Edits are added one by one, skipping those already held, and filters are rebuilt
            // once at the end rather than once per edit.
            foreach (Edit edit in edits)            
                if (_addEdit(edit))
                    editadded = true;
            
            if (editadded)
            {
                ApplyFilters(m_filterMask);
                RaiseChannelDataChanged(ChannelDataChangeEventArgs.EditsChanged);
                // EditsAdded lists every edit in the input, including any skipped as already
                // present, and the input sequence is enumerated a second time here.
                if (EditCollectionChanged != null)
                    EditCollectionChanged(this, new EditCollectionChangedEventArgs(new List<Edit>(edits), null));
            }
        }

        public void RemoveEdit(Edit edit)
        {
            if (m_edits.Contains(edit))
            {
                edit.EditEnabledChanged -= edit_EditEnabledChanged;
                m_edits.Remove(edit);
                // Unlike AddEdit, listeners hear about the removal before filters are rebuilt, so
                // an EditCollectionChanged handler still sees Data with the removed edit applied.
                if (EditCollectionChanged != null)
                    EditCollectionChanged(this, new EditCollectionChangedEventArgs(null, new Edit[] { edit }));
                ApplyFilters(m_filterMask);
                RaiseChannelDataChanged(ChannelDataChangeEventArgs.EditsChanged);
            }
        }

        public void ClearEdits()
        {
            if (m_edits != null)
            {
                // A snapshot is taken before removal so the event can report every removed edit,
                // and each edit is unsubscribed so later toggles no longer reach this channel. On
                // an empty list, both events are still raised with nothing removed.
                Edit[] removedEdits = m_edits.ToArray();
                for (int i = m_edits.Count - 1; i >= 0; --i)
                {
                    m_edits[i].EditEnabledChanged -= edit_EditEnabledChanged;
                    m_edits.RemoveAt(i);
                }

                if (EditCollectionChanged != null)
                    EditCollectionChanged(this, new EditCollectionChangedEventArgs(null, removedEdits));

                ApplyFilters(m_filterMask);
                RaiseChannelDataChanged(ChannelDataChangeEventArgs.EditsChanged);
            }
        }

        public Edit GetEdit(int index)
        {
            // Throws ArgumentOutOfRangeException for an index outside 0 to EditsCount - 1.
            return m_edits[index];
        }

        public IEnumerable<Edit> GetEditsEnumerable()
        {
            // Returns a read-only wrapper over the live list, so changes made through AddEdit or
            // RemoveEdit during a foreach over it throw InvalidOperationException.
            return m_edits.AsReadOnly();
        }

        public SignalDescriptor SignalDescriptor { get { return m_signalDescriptor; } }

        public string Id
        {
            get
            {
                // The id is the descriptor's hash code as text, so channels whose descriptors hash
                // alike share an id.
                return m_signalDescriptor.GetHashCode().ToString();
            }
        }

        public override string ToString()
        {
            return SignalDescriptor.ToString();
        }

        public bool IsIgnored
        {
            get
            {
                // Checks every edit, enabled or not, so a disabled channel-ignore edit still marks
                // the channel ignored.
                foreach (Edit edit in GetEditsEnumerable())
                {
                    if (edit.IsChannelIgnore())
                        return true;
                }

                return false;
            }
        }

        private bool m_isVisible = true;
        public bool IsVisible
        {
            get { return m_isVisible; }
            set
            {
                if (m_isVisible != value)
                {
                    m_isVisible = value;
                    if (VisibilityChanged != null)
                        VisibilityChanged(this, EventArgs.Empty);
                }
            }
        }

        public TimeRange ActiveTimeRegion
        {
            get { return m_rawData.ActiveTimeRegion; }
            set
            {
                // The region is stored on the raw data and the filtered copy is rebuilt so it
                // takes the new region too; the owning chart, if any, is then marked dirty.
                if (m_rawData.ActiveTimeRegion != value)
                {
                    m_rawData.ActiveTimeRegion = value;
                    ApplyFilters(m_filterMask);
                    RaiseChannelDataChanged(ChannelDataChangeEventArgs.ActiveTimeRegionChanged);

                    if (Chart != null)
                        Chart.IsDirty = true;
                }
            }
        }

        private void RaiseChannelDataChanged(ChannelDataChangeEventArgs args)
        {
            if (DataChanged != null)
                DataChanged(this, args);
        }

        private ChannelData m_rawData;
        private ChannelData m_data;
        private double m_gain;
        private double m_offset;
        private double m_useroffset;
        private List<Edit> m_edits;
        private SignalDescriptor m_signalDescriptor;

        private DataFilterType m_filterMask;

        /// <summary>
        /// Null until the channel is placed in a chart; GetFilteredData then uses that chart's
        /// version for edits.
        /// </summary>
        public Chart Chart { get; internal set; }

        public int LegacyIndex
        {
            get
            {
                // The first matching pair wins. For example, Respiration with a Thoracic area
                // gives 0, and a Cardiovascular channel measured by neither Pneumatic nor
                // Photoplethysmography gives -1.
                if (SignalDescriptor.Type == SignalDescriptor.DescriptorType.Respiration && SignalDescriptor.Area == SignalDescriptor.DescriptorArea.Thoracic)
                    return 0;
                if (SignalDescriptor.Type == SignalDescriptor.DescriptorType.Respiration && SignalDescriptor.Area == SignalDescriptor.DescriptorArea.Abdominal)
                    return 1;
                if (SignalDescriptor.Type == SignalDescriptor.DescriptorType.Electrodermal && SignalDescriptor.Area == SignalDescriptor.DescriptorArea.Skin)
                    return 2;
                if (SignalDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular && SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Pneumatic)
                    return 3;
                if (SignalDescriptor.Type == SignalDescriptor.DescriptorType.Cardiovascular && SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Photoplethysmography)
                    return 4;
                if (SignalDescriptor.Type == SignalDescriptor.DescriptorType.Movement && SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.Piezoelectric)
                    return 5;
                else
                    return -1;
            }
        }

        private Dictionary<string, string> m_attributes;
        /// <summary>
        /// A missing key and a missing dictionary both give null, so a stored null value cannot be
        /// told apart from an absent key.
        /// </summary>
        public string GetAttribute(string key)
        {
            if (m_attributes == null)
                return null;
            if (!m_attributes.ContainsKey(key))
                return null;
            return m_attributes[key];
        }

        public void SetAttribute(string key, string value)
        {
            if (m_attributes == null)
                m_attributes = new Dictionary<string, string>();

            // Adds a new key or overwrites an existing one, so setting a key twice keeps only the
            // last value.
            if (!m_attributes.ContainsKey(key))
                m_attributes.Add(key, value);
            else
                m_attributes[key] = value;
        }

        public IEnumerable<KeyValuePair<string, string>> GetAttributes()
        {
            // Yields lazily from the live dictionary; calling SetAttribute while a caller is still
            // enumerating throws InvalidOperationException.
            if (m_attributes != null)
                foreach (KeyValuePair<string, string> kv in m_attributes)
                    yield return kv;
        }

    }
}
