/*
 * Holds the charts of one subject, tracks whether their scores are current, and computes them by
 * filling a set of static arrays and handing them to a native scoring library through F90. Charts
 * come from the subject's stored charts or from another scoresheet. Adding, removing or
 * reselecting a chart clears IsScored, and Score runs MarshalAndScore only while that flag is
 * false. MarshalAndScore clears the static buffers, writes the scoring windows and per-chart data,
 * calls lodata, applies transform_jraw per chart slot and writes a Score onto each channel and
 * question. Three configuration flags are read at construction and kept in step through the
 * profile's configuration mutation event.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Prinonia.Polygraph.Analysis
{
    using CPSCore.CPS;
    using FortranInterop;
    using Prinonia.Core;
    using Prinonia.Core.Config;
    using Prinonia.Core.IO;
    using System.Text;

    /// <summary>
    /// Every scoring path locks on typeof(Scoresheet), so all instances share one lock and one set
    /// of static buffers, and only one scoresheet scores at a time.
    /// </summary>
    public class Scoresheet : IDisposable
    {
    #region STATIC MEMBERS

        /// <summary>
        /// Logger singleton instance to use when logging message.
        /// </summary>
        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();

        #endregion

    #region MEMBER FIELDS

        /// <summary>
        /// Serializer kind used whenever charts are read from the subject, both in the subject
        /// constructor and in RefreshCharts.
        /// </summary>
        private readonly SerializerKind m_serializerKind;

        /// <summary>
        /// The profile, if any, that applies to this scoresheet.
        /// </summary>
        private readonly IUserProfileManager m_profileManager;

        /// <summary>
        /// The application configuration
        /// </summary>
        private IReadOnlyConfig m_currentConfiguration;

        /// <summary>
        /// The subject this scoresheet is for.
        /// </summary>
        private Subject m_subject;

        /// <summary>
        /// Is this scoresheet score?
        /// </summary>
        private bool m_isScored;
        /// <summary>
        /// Is this scoresheet currently scoring?
        /// </summary>
        private bool m_isScoring;

        /// <summary>
        /// List of charts for this scoresheet.
        /// </summary>
        private List<Chart> m_charts;

        #endregion

    #region INITIALIZION

        /// <summary>
        /// Raised after one of the three watched configuration values changes and its property has
        /// been updated; other configuration nodes do not raise it.
        /// </summary>
        public event EventHandler ConfigurationChanged;
        /// <summary>
        /// Raised through OnScoresUpdated after Score finishes a run and sets IsScored; the copy
        /// constructor's direct call to MarshalAndScore does not raise it.
        /// </summary>
        public event EventHandler ScoresUpdated;

        /// <summary>
        /// Needs a profile manager with a current profile, since its Config is read at once; the
        /// mutation subscription made here is removed again in DisposeManaged.
        /// </summary>
        internal Scoresheet(SerializerKind serializerKind, IUserProfileManager profileManager)
        {
            this.m_serializerKind = serializerKind;

            // obtain reference to the current profile, to listen for config changes
            // and properly dispose of ourselves
            this.m_profileManager = profileManager;

            // create our chart list
            this.m_charts = new List<Chart>();

            // get our configuration values that we're interested in
            this.m_currentConfiguration = this.m_profileManager.CurrentProfile.Config;

            // These are the starting values only; later changes to the same three paths arrive
            // through HandleCurrentConfigNodeMutationEvent.
            this.ScoreRespirationChannelsSeparately = this.m_currentConfiguration.GetBoolean("scoring.score-respiration-channels-separately");
            this.ScorePlethysmograph = this.m_currentConfiguration.GetBoolean("scoring.score-plethysmograph-channel");
            this.CombineRespirationChannels = this.m_currentConfiguration.GetBoolean("user-measurements.respiration.combined");

            // listen for configuration mutations
            this.m_currentConfiguration.NodeMutationEvent += this.HandleCurrentConfigNodeMutationEvent;
        }

        /// <summary>
        /// Builds a scoresheet from another one: the source is marked unscored, scored again
        /// directly through MarshalAndScore, and then its subject, flags and cloned charts are
        /// copied in.
        /// </summary>
        protected Scoresheet(SerializerKind serializerKind, Scoresheet scoresheet, IUserProfileManager profileManager) : this(serializerKind, profileManager)
        {
            // The Type object is one per process, so this excludes every other scoresheet's
            // scoring; Monitor locks are reentrant, so the nested locks in IsScored and
            // MarshalAndScore on the same thread do not block.
            lock (typeof(Scoresheet))
            {
                scoresheet.IsScored = false;
                scoresheet.MarshalAndScore();
                // Runs after scoring; each chart is cloned and attached to its model, and the
                // AddChart calls leave this new scoresheet with IsScored false.
                scoresheet.CopyInto(this);
            }
        }

        /// <summary>
        /// Each AddChart call clears IsScored, so a scoresheet built from a subject always starts
        /// unscored.
        /// </summary>
        internal Scoresheet(SerializerKind serializerKind, CPSCore.CPS.Subject subject, IUserProfileManager profileManager) : this(serializerKind, profileManager)
        {
            this.m_subject = subject;

            // add our charts to internal list
            foreach (CPSCore.CPS.Chart chart in this.m_subject.GetObjects<CPSCore.CPS.Chart>(serializerKind))
            {
                this.AddChart(new Chart(chart));
            }
        }

        #endregion

    #region IDISPOSABLE MEMBERS

        /// <summary>
        /// Managed cleanup runs at most once and only from this call; the finalizer path only sets
        /// the flag.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _isDisposed;
        private void Dispose(bool disposing)
        {
            if (disposing && !this._isDisposed)
            {
                this.DisposeManaged();
            }

            this._isDisposed = true;
        }

        /// <summary>
        /// Subclasses can override this to release their own state. The base version drops the
        /// subject, unsubscribes from configuration events so the configuration's delegate no
        /// longer references this instance, and unhooks and clears every chart.
        /// </summary>
        protected virtual void DisposeManaged()
        {
            // dispose of subject
            this.m_subject = null;

            // unbind from config mutation event
            if (this.m_currentConfiguration != null)
            {
                this.m_currentConfiguration.NodeMutationEvent -= this.HandleCurrentConfigNodeMutationEvent;
                this.m_currentConfiguration = null;
            }

            if (this.m_charts != null)
            {
                // clear charts and remove event handlers
                foreach (var chart in this.m_charts)
                {
                    chart.SelectionChanged -= this.chart_SelectionChanged;
                }
                this.m_charts.Clear();
            }
        }

        /// <summary>
        /// Finalizer path: Dispose(false) skips DisposeManaged and only marks the object disposed.
        /// </summary>
        ~Scoresheet()
        {
            this.Dispose(false);
        }

        #endregion

    #region CONFIGURATION

        /// <summary>
        /// Compares the mutated node's path to the three watched keys ignoring case; other nodes
        /// are ignored. The value is cast to Boolean, so a non-boolean value under one of those
        /// keys throws InvalidCastException. Nothing here clears IsScored.
        /// </summary>
        private void HandleCurrentConfigNodeMutationEvent(IConfigNode node, ConfigNodeMutationEventArg e)
        {
            if (string.Compare(node.GetNodePath(), "scoring.score-respiration-channels-separately", true) == 0)
            {
                this.ScoreRespirationChannelsSeparately = (Boolean)node.Value;

                // invoke event
                  if (this.ConfigurationChanged != null)
                  {
                     this.ConfigurationChanged(this, EventArgs.Empty);
                  }
            }
            else if (string.Compare(node.GetNodePath(), "scoring.score-plethysmograph-channel", true) == 0)
            {
                this.ScorePlethysmograph = (Boolean)node.Value;

                // invoke event
                if (this.ConfigurationChanged != null)
                {
                    this.ConfigurationChanged(this, EventArgs.Empty);
                }
            }
            else if (string.Compare(node.GetNodePath(), "user-measurements.respiration.combined", true) == 0)
            {
                this.CombineRespirationChannels = (Boolean)node.Value;

                // invoke event
                if (this.ConfigurationChanged != null)
                {
                    this.ConfigurationChanged(this, EventArgs.Empty);
                }
            }
        }

        #endregion

    #region Properties

        /// <summary>
        /// The protected setter lets CopyInto and subclasses hand over a subject without going
        /// through the subject constructor.
        /// </summary>
        public Subject Subject
        {
            get { return this.m_subject; }
            protected set { this.m_subject = value; }
        }

        /// <summary>
        /// Returns the number of charts that are visible on the charts list.
        /// </summary>
        public int ChartsCount { get { return this.m_charts.Count; } }

        /// <summary>
        /// Adds a chart to this scoresheet.
        /// </summary>
        /// <param name="chart"></param>
        internal void AddChart(Chart chart)
        {
            // start listening for selection changes, internal signaling only
            chart.SelectionChanged += this.chart_SelectionChanged;

            // add chart to our list
            this.m_charts.Add(chart);
            // Hook for subclasses, called after the chart is in the list and before IsScored is
            // cleared.
            this.OnChartAdded(chart);

            // scoresheet is no longer considered scored at this point
            this.IsScored = false;
        }

        /// <summary>
        /// Removes a chart from this scoresheet.
        /// </summary>
        /// <param name="chart"></param>
        internal void RemoveChart(Chart chart)
        {
            // stop listening for selection changes
            chart.SelectionChanged -= this.chart_SelectionChanged;

            // perform removal if we own the chart
            if (this.m_charts.Contains(chart))
            {
                // Reached only when the chart was in the list, so OnChartRemoved and the reset of
                // IsScored happen only for an actual removal; the unsubscribe above runs either
                // way.
                this.m_charts.Remove(chart);
                this.OnChartRemoved(chart);

                // scoresheet is no longer considered scored at this point
                this.IsScored = false;
            }
        }

        /// <summary>
        /// Empty hooks for subclasses that keep extra per-chart state in step with the list.
        /// </summary>
        protected virtual void OnChartAdded(Chart chart)
        {
            //do nothing by default
        }
        protected virtual void OnChartRemoved(Chart chart)
        {
            //do nothing by default
        }

        /// <summary>
        /// The null-conditional invoke makes a missing subscriber harmless; an override that skips
        /// the base call stops ScoresUpdated from firing.
        /// </summary>
        protected virtual void OnScoresUpdated()
        {
            this.ScoresUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Any selection change reported by an owned chart marks the scoresheet unscored, so the
        /// next Score call recomputes instead of returning at once.
        /// </summary>
        protected virtual void chart_SelectionChanged(object sender, ScorableEntitySelectionChangedEventArgs e)
        {
            // scoresheet is no longer considered scored at this point
            this.IsScored = false;
        }

        /// <summary>
        /// Adds wrappers for charts that appeared on the subject after construction; wrappers whose
        /// model is gone are never removed. A match compares the wrapper's Model to the subject
        /// chart with ==, so a chart counts as new unless that comparison holds. New charts arrive
        /// unselected, and each addition clears IsScored.
        /// </summary>
        public void RefreshCharts()
        {
            // no subject means no charts
            if (this.m_subject == null) { return; }

            // verify subject has charts structure initialized
            var charts = this.m_subject.GetObjects<CPSCore.CPS.Chart>(this.m_serializerKind);
            if (charts == null) { return; }

            // iterate through subject's charts to find ones we don't have
            foreach (var chart in charts)
            {
                bool found = false;

                // attempt to match chart on its model
                foreach (var scored_chart in this.m_charts)
                {
                    if (scored_chart.Model == chart)
                    {
                        found = true;
                        break;
                    }
                }

                // if we couldn't find it, add it
                if (!found)
                {
                    this.AddChart(new Chart(chart) { Selected = false });
                }
            }
        }

        /// <summary>
        /// Returns the charts loaded into this scoresheet.
        /// </summary>
        /// <remarks>Currently, this represents charts to be used for scoring.</remarks>
        public IEnumerable<Chart> Charts { get { return this.m_charts; } }

        /// <summary>
        /// Returns the scorable charts loaded into this scoresheet.
        /// </summary>
        public IEnumerable<Chart> SelectedCharts
        {
            get {
                // A new list is built on every get, so its membership is fixed at the time of the
                // call even if selections change later.
                List<Chart> list = new List<Chart>();
                foreach (var chart in this.Charts)
                {
                    if (chart.Selected)
                    {
                        list.Add(chart);
                    }
                }

                return list;
            }
        }

        public int SelectedChartsCount
        {
            get
            {
                // Counts without building a list, giving the same number as SelectedCharts would
                // hold.
                int count = 0;

                foreach (var chart in this.Charts)
                {
                    if (chart.Selected)
                    {
                        ++count;
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// Returns a chart loaded into this scoresheet.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Chart GetChart(int index)
        {
            // Negative or too-large indexes return null instead of throwing.
            if (this.m_charts != null && index >= 0 && index < this.m_charts.Count)
            {
                return this.m_charts[index];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a chart, by Id, loaded into this scoresheet.
        /// </summary>
        /// <param name="chart"></param>
        /// <returns></returns>
        public Chart GetChart(CPSCore.CPS.Chart chart)
        {
            // Matches the wrapper Id against the model's ChartId, so any model with the same id
            // finds the wrapper; the first match wins and null is returned when none does.
            foreach (var loaded in this.m_charts)
            {
                if (loaded.Id == chart.ChartId)
                {
                    return loaded;
                }
            }

            return null;
        }

        /// <summary>
        /// Legacy index 0 means the chart whose Id is "0"; other indexes are one-based unless the
        /// first chart has Id "0". Example: with charts "0","1","2", index 2 gives GetChart(2),
        /// chart "2"; with charts "1","2", index 2 gives GetChart(1), again chart "2". Out-of-range
        /// positions come back null from GetChart.
        /// </summary>
        public Chart GetChartFromLegacyIndex(int index)
        {
            if (index == 0)
            {
                foreach (Chart chart in this.Charts)
                {
                    if (chart.Id == "0")
                    {
                        return chart;
                    }
                }

                // if we get here, then 'index' is zero and there is
                // no "00" chart.
                return null;
            }
            else
            {
                // -1 turns a one-based legacy index into a list position when no chart "0" leads
                // the list.
                int legacyOffset = -1;
                var firstChart = this.GetChart(0);
                if (firstChart != null && firstChart.Id == "0")
                {
                    legacyOffset = 0;
                }

                return this.GetChart(index + legacyOffset);
            }
        }

        /// <summary>
        /// Determines if the scoresheet has been scored.
        /// </summary>
        protected virtual bool CheckIsScoredInternal()
        {
            // Subclasses can override this and UpdateIsScoredInternal to derive or alter the flag;
            // the base versions just read back and store m_isScored.
            return this.m_isScored;
        }

        protected virtual bool UpdateIsScoredInternal(bool newValue)
        {
            return newValue;
        }

        /// <summary>
        /// Both accessors take the process-wide Scoresheet lock, so a read waits while any
        /// scoresheet is scoring; the private setter stores whatever UpdateIsScoredInternal
        /// returns.
        /// </summary>
        public bool IsScored
        {
            get {
                lock (typeof(Scoresheet))
                {
                    return CheckIsScoredInternal();
                }
            }
            private set {
                lock (typeof(Scoresheet))
                {
                    this.m_isScored = UpdateIsScoredInternal(value);
                }
            }
        }

        public string GetChartName(Chart chart)
        {
            return GetChartName(chart, "Chart {0}"); //chart id passed for chartLabelFormat: {0} tells String.Format where to put the Chart ID
        }

        /// <summary>
        /// Builds a display label from a format and a two-digit chart number. A blank format
        /// becomes "Chart {0}", and one without "{0" gets " {0}" appended, so "Pre" becomes "Pre
        /// {0}". Chart "0" is always "00"; otherwise the number is the list position plus one, or
        /// plus zero when any chart has Id "0". Example: ids "0","1","2" label chart "2" as "Chart
        /// 02"; ids "1","2" give it position 1 plus 1, also "Chart 02". A chart not found by Id
        /// gives "&lt;Empty&gt;".
        /// </summary>
        public string GetChartName(Chart chart, string chartLabelFormat)
        {
            string format = chartLabelFormat;
            if (String.IsNullOrWhiteSpace(format))
            {
                format = "Chart {0}";
            }
            else if (!format.Contains(@"{0"))
            {
            format = format + " {0}";
            }

            if (chart.Id == "0")
            {
                return String.Format(format, "00");
            }

            // The offset becomes 0 when any chart in the list has Id "0", not only the first one.
            int offset = 1;
            foreach (Chart c in this.Charts)
            {
                if (c.Id == "0")
                {
                    offset = 0;
                }
            }

            for (int i = 0; i < ChartsCount; i++)
            {
                if (this.GetChart(i).Id == chart.Id)
                {
                    // ToString("00") pads to at least two digits; position 9 with offset 1 gives
                    // "10", and numbers past 99 print in full.
                    return String.Format(format, (i + offset).ToString("00"));
                }
            }

            return "<Empty>";
        }

        /// <summary>
        /// Lists each examiner once, ignoring case: the lower-invariant name is the key and the
        /// first spelling met is kept, so "ab" followed by "AB" yields only "ab". Charts without a
        /// model are skipped, and none at all gives an empty string. HashSet enumeration order is
        /// not guaranteed, so the joined order need not follow chart order.
        /// </summary>
        public string GetExaminerName()
        {
            HashSet<string> examiners = new HashSet<string>();
            HashSet<string> examinersKey = new HashSet<string>();
            foreach (Chart chart in this.Charts)
            {
                if (chart.Model != null)
                {
                	string key = chart.Model.ExaminerName.ToLowerInvariant();
                	if (!examinersKey.Contains(key))
                	{
                	    examinersKey.Add(key);
                	    examiners.Add(chart.Model.ExaminerName);
                	}
                }
            }

            return String.Join(", ", examiners);
        }

        /// <summary>
        /// Returns the earliest ExamStart among charts with a model. DateTime.MaxValue stands for
        /// none found, in which case the current local time is returned, so an empty scoresheet
        /// gives a different answer on each call.
        /// </summary>
        public DateTime GetDateTimeOfExam()
        {
            DateTime bestStart = DateTime.MaxValue;
            foreach (Chart chart in this.Charts)
            {
                if (chart.Model != null && chart.Model.ExamStart < bestStart)
                {
                    bestStart = chart.Model.ExamStart;
                }
            }

            if (bestStart == DateTime.MaxValue)
            {
                return DateTime.Now;
            }

            return bestStart;
        }

        /// <summary>
        /// Set from configuration at construction and on mutation, and copied by CopyInto;
        /// SetScoreWindows passes the separate-respiration and plethysmograph flags into _yinschn.
        /// </summary>
        public Boolean ScoreRespirationChannelsSeparately { get; private set; }
        public Boolean CombineRespirationChannels { get; private set; }
        public Boolean ScorePlethysmograph { get; private set; }
        #endregion

        /// <summary>
        /// Copies the subject reference and the three flags, then adds a clone of each chart
        /// attached to the same model. The target's existing charts are not cleared, and each
        /// AddChart clears the target's IsScored.
        /// </summary>
        public void CopyInto(Scoresheet ss)
        {
            ss.Subject = this.Subject;
            ss.ScoreRespirationChannelsSeparately = this.ScoreRespirationChannelsSeparately;
            ss.ScorePlethysmograph = this.ScorePlethysmograph;
            ss.CombineRespirationChannels = this.CombineRespirationChannels;

            foreach (Chart chart in this.Charts)
            {
                Chart newChart = chart.Clone();
                newChart.AttachToChart(chart.Model);
                ss.AddChart(newChart);
            }
        }

        #region Public Methods

        /// <summary>
        /// Asks the scoring manager for a composite scoresheet over the given charts with the
        /// CPSpro2010 serializer and awaits Score only when it is not yet scored. Any exception is
        /// written to the console with the subject id, or an empty id for a null subject, and
        /// rethrown by a bare throw so its stack trace is kept.
        /// </summary>
        public static async Task<CompositeScoresheet> CreateCompositeScoresheet(
            CPSCore.CPS.Subject subject, 
            IEnumerable<CPSCore.CPS.Chart> charts, 
            ScoringManager scoringManager)
        {
            try
            {
                var sscore = scoringManager.CreateCompositeScoresheet(SerializerKind.CPSpro2010, subject, charts);
                if (!sscore.IsScored)
                {
                     await sscore.Score();
                }
                return sscore;
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error creating composite scoresheet for subject " + (subject != null ? subject.Id : "") + ":" + ex.Message );
                throw;
            }
        }

        /// <summary>
        /// Clears IsScored and starts Score under the lock. Score is not awaited, so this returns
        /// once the task reaches its 250 ms delay; the lock is already released by then, and Score
        /// takes it again when it resumes.
        /// </summary>
        public void Rescore()
        {
            lock (typeof(Scoresheet))
            {
                this.IsScored = false;
                this.Score();
            }
        }

        /// <summary>
        /// Returns true at once when already scored. Otherwise it waits 250 ms, then under the
        /// shared lock runs MarshalAndScore only if still unscored and not scoring, sets IsScored
        /// and raises ScoresUpdated. An exception from MarshalAndScore leaves the task faulted and
        /// IsScored false, so the next call tries again.
        /// </summary>
        public async Task<bool> Score()
        {
            if(this.IsScored)
            {
                return true;
            }

            //just a hack here: Other processes may get here first and try to call Marshall
            //before that other process has had a chance to run. So, here we just wait 250 millisec
            //and we'll be okay.
            await Task.Delay(TimeSpan.FromMilliseconds(250));

            lock (typeof(Scoresheet)) //dunno if we need this; since Score() is async, make sure we only do this once before the IsScored flag gets hit.
            {
                // Checked again inside the lock because another call may have scored during the
                // delay. m_isScoring is set around MarshalAndScore and cleared whether or not it
                // returns normally.
                if (!this.IsScored && !m_isScoring)
                {
                    m_isScoring = true;
                    try
                    {
                        this.MarshalAndScore();
                    }
                    finally
                    {
                        this.m_isScoring = false;
                    }
                    this.IsScored = true;
                    this.OnScoresUpdated();
                    return true;
                }
                else
                {
                    // False means this call did no scoring; another call may already have scored
                    // the sheet during the delay.
                    return false;
                }
            }
        }

        #endregion

        #region Fortran Interop
        /// <summary>
        /// Sixteen fixed values, one per channel slot, passed whole through System_SetYISIGTYP and
        /// copied into chart slots 1 to 15 of _cisigtyp before scoring.
        /// </summary>
        private static int[] _yisigtyp =
            new int[] { 1,1,1,2,2,1,1,3,3,1,1,1,1,1,1,1 };

        /// <summary>
        /// Selection flags per chart slot: column 0 is the chart itself, columns 1 up to 59 its
        /// questions.
        /// </summary>
        private static int[,] _lqselect =
            new int[16, 61];

        /// <summary>
        /// Question count per chart slot, lowered to the first question whose timing fails the
        /// range check.
        /// </summary>
        private static int[] _cinques =
            new int[16];

        /// <summary>
        /// Question onset times in milliseconds per chart slot and question index 0 to 59; the
        /// offset and answer arrays below share this layout.
        /// </summary>
        private static int[,] _ciqontim =
            new int[16, 60];

        private static int[,] _ciqofftim =
            new int[16, 60];

        private static int[,] _ciqanstm =
            new int[16, 60];

        /// <summary>
        /// Sample count per chart slot and channel slot, capped at 99999.
        /// </summary>
        private static int[,] _cindat =
            new int[16, 16];

        /// <summary>
        /// Samples per chart slot, channel slot and sample index. Slots hold channels by
        /// LegacyIndex; 11 and 12 also receive copies of channels 2 and 3, and 16 holds the
        /// high-pass output of channel 2. At 16 × 18 × 100000 ints this is about 115 MB, allocated
        /// once and shared by every instance.
        /// </summary>
        private static int[,,] _cidata =
            new int[16, 18, 100000];

        /// <summary>
        /// 1 marks a channel slot that has data for that chart slot.
        /// </summary>
        private static int[,] _cichn =
            new int[16, 16];

        /// <summary>
        /// Per chart and channel offset and gain; MarshalAndScore resets each entry to offset 0 and
        /// gain 1 before filling the channels that exist.
        /// </summary>
        private static float[,] _croffset =
            new float[16, 16];

        private static float[,] _crgain =
                    new float[16, 16];

        /// <summary>
        /// Question interval in whole seconds per chart slot, or 21 when a chart has no questions.
        /// </summary>
        private static int[] _cinterqtm =
            new int[16];

        private static int[,] _cisigtyp =
            new int[16, 16];

        /// <summary>
        /// Sampling frequency per chart and channel slot, truncated to an int.
        /// </summary>
        private static int[,] _cifreq =
            new int[16, 16];

        /// <summary>
        /// 1 where the channel's filter mask included Detrend; read back per chart slot for
        /// transform_jraw.
        /// </summary>
        private static int[,] _cifilter =
            new int[16, 16];

        /// <summary>
        /// Three-character question labels, space-padded, per chart slot and question.
        /// </summary>
        private static char[,,] _ccqlbl =
            new char[16, 60, 3];

        /// <summary>
        /// First character of each question's type, per chart slot and question.
        /// </summary>
        private static char[,] _ccqtyp =
            new char[16, 60];

        /// <summary>
        /// Ignore marks per chart slot, channel slot and position, with 'i' for ignored and a space
        /// otherwise; positions are question indexes for channel and question ignores and the
        /// edit's offset for segment ignores.
        /// </summary>
        private static char[,,] _ccignor =
            new char[16, 16, 256];

        /// <summary>
        /// Subject id as UTF-8 with one trailing zero byte; MarshalAndScore replaces this array for
        /// each chart it loads.
        /// </summary>
        private static Byte[] _scsn =
            new Byte[32];

        //OUTPUT

        private static int[,,,] _iraw =
            new int[2, 16, 7, 60];

        /// <summary>
        /// _iraw and _jraw are indexed by a leading dimension (only 0 is read), chart slot,
        /// LegacyIndex + 1 and question; _jraw goes through transform_jraw for each chart slot
        /// before its values are read back.
        /// </summary>
        private static int[,,,] _jraw =
            new int[2, 16, 7, 60];

        /// <summary>
        /// Scoring window per chart slot, LegacyIndex and question; the last index is 0 for start
        /// and 1 for end.
        /// </summary>
        private static int[,,,,] _scoretime =
            new int[2, 16, 6, 60, 2];

        /// <summary>
        /// Z scores per chart slot, LegacyIndex + 1 and question; read only for LegacyIndex below
        /// 4.
        /// </summary>
        private static float[,,] _zscore =
            new float[16, 5, 60];

        /// <summary>
        /// Error codes per chart slot, LegacyIndex and question; a negative value makes the
        /// read-back use the default window.
        /// </summary>
        private static int[,,,] _screrr =
            new int[2, 16, 6, 60];

        /// <summary>
        /// The order fixes the position in _yibegin, _yiend and the offset arrays: 0 respiration, 1
        /// skin conductance, 2 cardiograph.
        /// </summary>
        private static string[] _measTypes = new string[] { "respiration", "skin-conductance", "cardiograph" };
        private static float[] _yrbeginoffset = new float[3];
        private static float[] _yrendoffset = new float[3];
        private static int[] _yibegin = new int[3];
        private static int[] _yiend = new int[3];
        /// <summary>
        /// Sixteen fixed values passed unchanged through System_SetYIFREQ; the channels' own
        /// frequencies go separately in _cifreq.
        /// </summary>
        private static int[] _yifreq = new int[] { 10, 10, 10, 60, 60, 10, 10, 60, 60, 10, 10, 10, 10, 10, 10, 10 };
        /// <summary>
        /// Set from channels.filter-electrodermal on every run and kept in a field because the
        /// setter takes it by ref.
        /// </summary>
        private static int _yischighpass = 0;
        /// <summary>
        /// Entry 0 carries ScoreRespirationChannelsSeparately and entry 1 ScorePlethysmograph;
        /// entry 2 keeps the 0 written by PrepareForMarshal.
        /// </summary>
        private static int[] _yinschn = new int[3];
        /// <summary>
        /// Starts at 1 and is passed by ref through System_SetYIEDITFLAG.
        /// </summary>
        private static int _applyEdits = 1;

        /// <summary>
        /// Reads the begin and end of the scoring window for each measurement type and pushes them,
        /// with the fixed frequency and signal-type tables and the filter and channel flags, into
        /// the native library. Relative-to maps onset to 1, offset to 2 and answer to 3; other text
        /// leaves the 0 written by PrepareForMarshal. Offsets in ms become seconds, so 500 ms gives
        /// 0.5; other units pass through unchanged. Must follow PrepareForMarshal, which clears
        /// these arrays.
        /// </summary>
        private void SetScoreWindows()
        {
            // set the scoring windows in configuration
            for(int i = 0; i < _measTypes.Length; i++)
            {
                var scoring_window_node = _measTypes[i];

                // measurement scoring window node
                var beginWindow = string.Format("user-measurements.{0}.window.begin", scoring_window_node);
                var endWindow = string.Format("user-measurements.{0}.window.end", scoring_window_node);

                // Both window nodes and their relative-to, offset and unit children must exist and
                // the offset must hold an Int32, since the values are cast without checks.
                var beginNode = this.m_currentConfiguration.GetNode(beginWindow);
                var endNode = this.m_currentConfiguration.GetNode(endWindow);

                // scoring window relative to nodes
                var beginRelativeTo = (string)beginNode.GetNode("relative-to").Value;
                if (string.Compare(beginRelativeTo, "onset", true) == 0)
                    _yibegin[i] = 1;
                else if (string.Compare(beginRelativeTo, "offset", true) == 0)
                    _yibegin[i] = 2;
                else if (string.Compare(beginRelativeTo, "answer", true) == 0)
                    _yibegin[i] = 3;

                var endRelativeTo = (string)endNode.GetNode("relative-to").Value;
                if (string.Compare(endRelativeTo, "onset", true) == 0)
                    _yiend[i] = 1;
                else if (string.Compare(endRelativeTo, "offset", true) == 0)
                    _yiend[i] = 2;
                else if (string.Compare(endRelativeTo, "answer", true) == 0)
                    _yiend[i] = 3;

                // scoring window offsets
                var beginOffset = (Int32)beginNode.GetNode("offset").Value;
                var endOffset = (Int32)endNode.GetNode("offset").Value;

                // scoring window offset units
                var beginUnit = (string)beginNode.GetNode("unit").Value;
                var endUnit = (string)endNode.GetNode("unit").Value;

                var beginOffsetF = (float)beginOffset;
                var endOffsetF = (float)endOffset;

                if (string.Compare(beginUnit, "ms", true) == 0)
                    beginOffsetF /= 1000F;

                if(string.Compare(endUnit, "ms", true) == 0)
                    endOffsetF /= 1000F;

                //assign scoring window offsets
                _yrbeginoffset[i] = beginOffsetF;
                _yrendoffset[i] = endOffsetF;
            }

            // The window arrays are sent whole, so these setters run only after all three
            // measurement types are filled in.
            F90.System_SetYIBEGIN(_yibegin);
            F90.System_SetYIEND(_yiend);
            F90.System_SetYRBEGINOFFSET(_yrbeginoffset);
            F90.System_SetYRENDOFFSET(_yrendoffset);
            F90.System_SetYIFREQ(_yifreq);
            _yischighpass = this.m_currentConfiguration.GetBoolean("channels.filter-electrodermal") ? 1 : 0;
            F90.System_SetYISCHIGHPASS(ref _yischighpass);
            F90.System_SetYISIGTYP(_yisigtyp);

            // scoring algorithm plethysmograph scoring/filtering configuration
            _yinschn[0] = this.ScoreRespirationChannelsSeparately ? 1 : 0;
            _yinschn[1] = this.ScorePlethysmograph ? 1 : 0;
            F90.System_SetYINSCHN(_yinschn);

            F90.System_SetYIEDITFLAG(ref _applyEdits);
        }

        /// <summary>
        /// Zeros every static input and output buffer so values from an earlier run, possibly of
        /// another scoresheet, do not carry into this one; _scsn is cleared too but is replaced per
        /// chart later.
        /// </summary>
        private static void PrepareForMarshal()
        {
            Array.Clear(_yrbeginoffset, 0, _yrbeginoffset.Length);
            Array.Clear(_yrendoffset, 0, _yrendoffset.Length);
            Array.Clear(_yibegin, 0, _yibegin.Length);
            Array.Clear(_yiend, 0, _yiend.Length);
            Array.Clear(_yinschn, 0, _yinschn.Length);
            Array.Clear(_lqselect, 0, _lqselect.Length);
            Array.Clear(_cinques, 0, _cinques.Length);
            Array.Clear(_ciqontim, 0, _ciqontim.Length);
            Array.Clear(_ciqofftim, 0, _ciqofftim.Length);
            Array.Clear(_ciqanstm, 0, _ciqanstm.Length);
            Array.Clear(_cindat, 0, _cindat.Length);
            Array.Clear(_cidata, 0, _cidata.Length);
            Array.Clear(_cichn, 0, _cichn.Length);
            Array.Clear(_croffset, 0, _croffset.Length);
            Array.Clear(_crgain, 0, _crgain.Length);
            Array.Clear(_cinterqtm, 0, _cinterqtm.Length);
            Array.Clear(_cisigtyp, 0, _cisigtyp.Length);
            Array.Clear(_cifreq, 0, _cifreq.Length);
            Array.Clear(_cifilter, 0, _cifilter.Length);
            Array.Clear(_ccqlbl, 0, _ccqlbl.Length);
            Array.Clear(_ccqtyp, 0, _ccqtyp.Length);
            Array.Clear(_ccignor, 0, _ccignor.Length);
            Array.Clear(_scsn, 0, _scsn.Length);
            Array.Clear(_iraw, 0, _iraw.Length);
            Array.Clear(_jraw, 0, _jraw.Length);
            Array.Clear(_scoretime, 0, _scoretime.Length);
            Array.Clear(_zscore, 0, _zscore.Length);
            Array.Clear(_screrr, 0, _screrr.Length);
        }

        /// <summary>
        /// Fills in the input structures being passed to Prinonia.FortranInterop.F90 
        /// and calls Prinonia.FortranInterop.F90.lodata to load all the data into the DLL and 
        /// score it, then reads the scores back into the charts.
        /// </summary>
        protected virtual void MarshalAndScore()
         {
            // Receive the Trans2Mhos results for skin conductance channels of charts at version
            // 6.0 or later.
            double rgain = 0, roffset = 0;

            // Marshalling, the native call and the read-back all stay under the shared lock
            // because every buffer is a static field used by all instances.
            lock (typeof(Scoresheet))
            {
                // Buffers are cleared first and the windows written next; the padding loops below
                // then overwrite the zeroed character, gain and offset arrays.
                PrepareForMarshal();
                this.SetScoreWindows();

                //-------------------------------
                //INPUT PARAMS TO FORTRAN DLL
                //LIMITS ARE DEFINED BY THE DLL

                // SSOL_CC_CQLBL( 16, 60, 3 ), SSOL_CC_CQTYP( 16, 60 )
                // SSOL_CC_CIGNOR( 16, 16, 256 ), RGAIN( 16, 16 ), ROFFSET( 16, 16 )
                for (int i0 = 0; i0 < 16; i0++)
                {
                    for (int i1 = 0; i1 < 60; i1++)
                    {
                        for (int i2 = 0; i2 < 3; i2++)
                        {
                            // Labels and types start as spaces, so questions past a chart's count
                            // and short labels read as blanks.
                            _ccqlbl[i0, i1, i2] = ' ';
                        }

                        _ccqtyp[i0, i1] = ' ';
                    }

                    // Every chart and channel slot gets gain 1 and offset 0 here, so slots without
                    // a channel carry unscaled values.
                    for (int i1 = 0; i1 < 16; i1++)
                    {
                        for (int i2 = 0; i2 < 256; i2++)
                        {
                            _ccignor[i0, i1, i2] = ' ';
                            _crgain[i0, i1] = 1f;
                            _croffset[i0, i1] = 0f;
                        }
                    }
                }
                //----------------------------------

                //-----------------------------------
                // INITIALIZE CHART INDEX
                List<String> chartsTooBigToScore = new List<string>();
                // The chart list is walked by enumerator while index tracks the native chart slot,
                // starting at 1. A chart with Id "0" takes slot 0 and the next chart slot 1.
                // Example: ids "0","1","2" fill slots 0, 1, 2; ids "1","2" fill slots 1, 2. The
                // loop stops at slot 16 or once index passes ChartsCount.
                var enumerator = this.Charts.GetEnumerator();
                // The first chart may start with an id of "0"
                int index = 1;
                while (index < 16 && index <= ChartsCount && enumerator.MoveNext())
                {
                    var sChart = enumerator.Current;
                    var chart = enumerator.Current.Model;

                    // A chart with no model is deselected and skipped; continue bypasses the
                    // increment at the loop's end, so the next chart reuses the same slot.
                    if (chart == null)
                    {
                        sChart.Selected = false;

                        continue;
                    }

                    // Get the scorable name for this subject
                    UTF8Encoding utf8 = new UTF8Encoding();
                    // The subject id is sent again for each chart, as UTF-8 followed by the extra
                    // zero byte left by the new array.
                    byte[] array = utf8.GetBytes(chart.SubjectId);
                    _scsn = new byte[array.Length + 1];
                    System.Array.Copy(array, _scsn, array.Length);

                    F90.Subject_SetSCSN(_scsn);

                    // The first chart may start with an id of "0"
                    if (chart.ChartId == "0")
                        index = 0;
                    //--------------------------

                    //----------------------------
                    // BEGIN DATA SETUP

                    // CHART SELECTED
                    _lqselect[index, 0] = sChart.Selected ? 1 : 0;

                    //QUESTIONS
                    _cinques[index] = sChart.QuestionsCount;
                    // Question selections go to columns 1 to 59, while labels and types use qIndex
                    // - 1, positions 0 to 58, so at most 59 questions are labelled.
                    for (int qIndex = 1; qIndex <= chart.Questions.Count && qIndex < 60; qIndex++)
                    {
                        // CHART SELECTED - QUESTIONS
                        _lqselect[index, qIndex] = sChart.GetQuestion(qIndex - 1).Selected ? 1 : 0;

                        // {0,-3} left-aligns in a width of three, so "R" becomes "R  "; only the
                        // first three characters are copied, so a longer label is cut short.
                        string label = String.Format("{0,-3}", sChart.GetQuestion(qIndex - 1).Label);
                        for (int labelIndex = 0; labelIndex < 3; labelIndex++)
                        {
                            _ccqlbl[index, qIndex - 1, labelIndex] = label[labelIndex];
                        }

                        // {0,-1} pads an empty type value to one space, so [0] always has a
                        // character to read.
                        _ccqtyp[index, qIndex - 1] = String.Format("{0,-1}", chart.Questions[qIndex - 1].Type.Value)[0];
                    }

                    // validate that the chart question timings are not beyond the fortran DLL limits
                    // preventing a crash when scorit is called
                    bool has_invalid_timings = false;
                    // Timings cover positions 0 to 59 and stop at the first question that fails
                    // the range check.
                    for (int qIndex = 0; qIndex < chart.Questions.Count && qIndex < 60; qIndex++)
                    {
       					_ciqontim[index, qIndex] = (int)(chart.Questions[qIndex].TimeOnset.TotalMilliseconds);
      					_ciqofftim[index, qIndex] = (int)(chart.Questions[qIndex].TimeOffset.TotalMilliseconds);
      					_ciqanstm[index, qIndex] = (int)(chart.Questions[qIndex].TimeAnswer.TotalMilliseconds);
						// Scales the later of offset and answer by 60/1000 and compares with
						// 99999. Example: 1,666,650 ms gives 99999 and fails, while 1,666,649 ms
						// gives 99998 and passes. On failure the question count is cut to this
						// question's index, so it and every later question are not scored.
						if(Math.Max(_ciqofftim[index, qIndex], _ciqanstm[index, qIndex]) * 60 / 1000 >= 99999)
						{
							_cinques[index] = qIndex;
                            has_invalid_timings = true;
                            break;
						}
                    }

                    // Only the chart id is kept, for the warning logged after scoring.
                    if (has_invalid_timings == true)
                    {
                        chartsTooBigToScore.Add(chart.ChartId);
                    }

                    // data for each channel
                    foreach (var channel in chart.GetChannelsEnumerable())
                    {
                        // A negative LegacyIndex keeps the channel out of scoring; any other value
                        // is used directly as its channel slot.
                        int legacyIndex = channel.LegacyIndex;

                        if (legacyIndex >= 0)
                        {
                            _cichn[index, legacyIndex] = 1;
                            _croffset[index, legacyIndex] = (float)channel.Offset;
                            _crgain[index, legacyIndex] = (float)channel.Gain;
                            // The cap of 99999 also bounds the buffer size and every copy below
                            // for this channel.
                            _cindat[index, legacyIndex] = Math.Min(channel.Data.Count, 99999);
                            _cifreq[index, legacyIndex] = (int)(channel.Frequency);

                            //Grab the filter mask and do not filter
                            var filter = channel.FilterMask;
                            // The mask is cleared for the copy and restored afterwards, both
                            // without raising events.
                            channel.SetFilterMaskWithoutRaisingEvents(DataFilterType.None);

                            // Only the Detrend flag of the original mask is kept. It is passed to
                            // transform_jraw later, once per chart slot.
                            _cifilter[index, legacyIndex] = ((filter & DataFilterType.Detrend) == DataFilterType.Detrend) ? 1 : 0;

                            // The buffer holds exactly the capped count, and CopyTo reads that
                            // many samples from the start of the channel's data.
                            double[] smoothBuffer = new double[_cindat[index, legacyIndex]];
                            double[] sc2Buffer = null;

                            channel.Data.CopyTo(smoothBuffer, 0, _cindat[index, legacyIndex], 0);


                            //-------------------
                            // Apply Conversion Math
                            if (chart.Version >= 6.0M && legacyIndex != 0 && legacyIndex != 1) //new data: if version >= 6.0
                            {
                                // Only charts of version 6.0 or later and channel slots other than
                                // 0 and 1 go through this conversion; older charts keep the
                                // channel's own gain and offset.
                                if (legacyIndex == 2) //kohm channel type
                                {
                                    double minimum = -0.0735, 
                                         cRange = 1.21654501216545e-06;

                                    if (channel.SignalDescriptor.Method == SignalDescriptor.DescriptorMethod.None)
                                    {
                                        minimum = 0d;
                                        cRange = 1.21654501216545e-4;
                                    }

                                    // Rescales the stored samples using the minimum and range
                                    // chosen above. The range depends on whether the signal
                                    // descriptor has no method. Trans2Mhos then works out a new
                                    // gain and offset, which replace the channel's own values.
                                    for (int i = 0; i < smoothBuffer.Length; i++)
                                    {
                                        smoothBuffer[i] = (smoothBuffer[i] - minimum) / cRange;
                                    }

                                    CPSCore.CPSUtil.Trans2Mhos(channel.SignalDescriptor, smoothBuffer, out rgain, out roffset);
                                    _croffset[index, legacyIndex] = (float)roffset;
                                    _crgain[index, legacyIndex] = (float)rgain;
                                }
                                else if (legacyIndex == 3) //EDA channel type
                                {
                                    // set the gain and offset for EDA
                                    _croffset[index, legacyIndex] = -709530;
                                    // Fixed values replace the channel's own gain and offset for
                                    // slot 3; with a Finger area both are multiplied by four,
                                    // giving a gain of about 0.0312 and an offset of -2838120.
                                    _crgain[index, legacyIndex] = 0.0078017389355839f;

                                    if (channel.SignalDescriptor.Area == SignalDescriptor.DescriptorArea.Finger)
                                    {
                                        // scale offset and gain by four for the finger wide sensor
                                        _croffset[index, legacyIndex] *= 4;
                                        _crgain[index, legacyIndex] *= 4;
                                    }
                                }
                            }
                            //-------------------

                            if (legacyIndex == 2)
                            {
                                // Slot 2 samples go through SMOOTHSC and HIGHPASS_SC; sc2Buffer is
                                // read per sample below, so it must hold at least as many samples
                                // as smoothBuffer.
                                CPSCore.CPSUtil.SMOOTHSC(smoothBuffer);
                                CPSCore.CPSUtil.HIGHPASS_SC(smoothBuffer, out sc2Buffer);
                            }

                            // transfer the (smoothed) data into the array we're passing
                            for (int i = 0; i < _cindat[index, legacyIndex] && i < 100000; i++)
                            {
                                // The (int) cast truncates toward zero, so 3.9 becomes 3 and -3.9
                                // becomes -3; fractions of scaled samples are lost.
                                _cidata[index, legacyIndex, i] = (int)smoothBuffer[i];

                                if (legacyIndex == 2)
                                {
                                    // Slot 2 data is also written to slot 11 and its high-passed
                                    // form to slot 16, and slot 3 data to slot 12; these copies do
                                    // not set _cichn for those slots.
                                    _cidata[index, 11, i] = (int)smoothBuffer[i];
                                    _cidata[index, 16, i] = (int)sc2Buffer[i];
                                }
                                if (legacyIndex == 3)
                                {
                                    _cidata[index, 12, i] = (int)smoothBuffer[i];
                                }
                            }

                            // restore filtering settings
                            channel.SetFilterMaskWithoutRaisingEvents(filter);

                            // channel ignores
                            foreach(var edit in channel.GetEditsEnumerable())
                            {
                                // verify the edit is enabled
                                if (!edit.Enabled)
                                    continue;

                                // Only enabled edits count. A channel ignore marks positions 0 to
                                // 59 of this channel, a question ignore marks position edit.Offset
                                // for all 16 channel slots, and a segment ignore marks position
                                // edit.Offset for this channel only.
                                if (edit.IsChannelIgnore())
                                {
                                    for (int i = 0; i < 60; i++)
                                        _ccignor[index, legacyIndex, i] = 'i';
                                }
                                else if (edit.IsQuestionIgnore())
                                {
                                    // edit.Offset is used directly as the position, so it has to
                                    // lie between 0 and 255.
                                    var qIndex = edit.Offset;

                                    for (int cIndex = 0; cIndex < 16; cIndex++)
                                    {
                                        _ccignor[index, cIndex, qIndex] = 'i';
                                    }
                                }
                                else if (edit.IsSegmentIgnore())
                                {
                                    var timeIndex = edit.Offset;

                                    _ccignor[index, legacyIndex, timeIndex] = 'i';
                                }
                            }
                        }
                    }

                    // question interval
                    if (chart.Questions.Count > 0)
                        _cinterqtm[index] = (int)chart.Questions[0].TimeInterval.TotalSeconds;
                    else
                        _cinterqtm[index] = 21;

                    // Advanced only for charts that reached this point, so slot numbers follow the
                    // charts that have models.
                    ++index;
                }
                // END DATA SETUP
                // BEGIN q&c SIGNAL CONFIGURATION
                for (int chartIndex = 1; chartIndex < 16; chartIndex++)
                {
                    // Slots 1 to 15 receive the fixed signal types; slot 0 keeps the zeros from
                    // PrepareForMarshal even when a chart "0" was loaded.
                    for (int typeIndex = 0; typeIndex < _yisigtyp.Length; typeIndex++)
                    {
                        _cisigtyp[chartIndex, typeIndex] = _yisigtyp[typeIndex];
                    }
                }
                // END q&c SIGNAL CONFIGURATION
                //----------------------------

                //-------------------
                //CALLING THE FORTRAN DLL

                F90.Charts_SetCIQONTM_charts(_ciqontim);
                F90.Charts_SetCIQOFFTM_charts(_ciqofftim);
                F90.Charts_SetCIQANSTM_charts(_ciqanstm);
                F90.Charts_SetCINDAT_charts(_cindat);
                F90.Charts_SetCIDATA_charts(_cidata);
                F90.Charts_SetCICHN_charts(_cichn);
                F90.Charts_SetCRGAIN(_crgain);
                F90.Charts_SetCROFFSET(_croffset);
                F90.Charts_SetCINTERQTM(_cinterqtm);
                F90.Charts_SetCINQUES(_cinques);
                F90.Charts_SetCISIGTYP_charts(_cisigtyp);
                F90.Charts_SetCIFREQ_charts(_cifreq);
                F90.Charts_SetCCQLBL(_ccqlbl);
                F90.Charts_SetCCQTYP(_ccqtyp);
                F90.Charts_SetCCIGNOR(_ccignor);
                F90.Score_SetLQSELECT(_lqselect);

                // lodata runs only after every input array has been pushed through the setters
                // above; the results are then pulled by the Get calls below.
                F90.lodata();

                //----------------
                // PROCESSING FORTRAN DLL OUTPUT:
                F90.Score_GetIRAW(_iraw);
                F90.Score_GetJRAW(_jraw);

                // Slot 0 is not passed to transform_jraw here. Each transform uses that chart's
                // Detrend flags.
                for (int chartIndex = 1; chartIndex < 16; chartIndex++)
                {
                    // Get the array of filters for this chart
                    //
                    // FYI - The fortran index starts at 1
                    int[] filter = new int[16];
                    // Copies this slot's row of _cifilter into a one-dimensional array for the
                    // call.
                    for (int channel = 0; channel < 16; channel++)
                    {
                        filter[channel] = _cifilter[chartIndex, channel];
                    }

                    // Apply transforms to this raw data
                    int cindex = chartIndex;
                    // cindex is a copy because the slot number goes by ref, so a change by the
                    // callee cannot move the loop variable.
                    F90.transform_jraw(_jraw, _cinques, filter, ref cindex);
                }

                // Score times, z scores and errors are read only after every transform has run.
                F90.Score_GetSCORETIME(_scoretime);
                F90.Score_GetZSCORE(_zscore);
                F90.Score_GetSCOREERRS(_screrr);

                // The second pass numbers slots the same way as the input pass, so each chart
                // reads back the slot it was written to.
                enumerator = this.Charts.GetEnumerator();
                index = 1;
                while (index < 16 && enumerator.MoveNext())
                {
                    var chart = enumerator.Current;

                    // Charts that are null or have no model are skipped before the increment,
                    // matching the input pass.
                    if (chart == null || chart.Model == null)
                        continue;

                    // The first chart may start with an id of "0"
                    if (chart.Model.ChartId == "0")
                        index = 0;

                    foreach (Channel channel in chart.Channels)
                    {
                        // Existing scores are cleared on every channel, including those with a
                        // negative LegacyIndex, which then get no new scores.
                        channel.ClearScores();

                        if (channel.LegacyIndex >= 0)
                        {
                            // Setup for each quesiton
                            for (int quesIndex = 0; quesIndex < chart.QuestionsCount; quesIndex++ )
                            {
                                Question question = chart.GetQuestion(quesIndex);

                                var score = new Score(channel, question);

                                if (score != null)
                                {
                                    // Raw and adjusted measurements use LegacyIndex + 1 as the
                                    // channel position, while times and errors use LegacyIndex
                                    // itself; Measurement adds 1 to the returned value.
                                    score.RawMeasurement = _iraw[0, index, channel.LegacyIndex + 1, quesIndex];
                                    score.Measurement = _jraw[0, index, channel.LegacyIndex + 1, quesIndex] + 1;
                                    score.StartTime = _scoretime[0, index, channel.LegacyIndex, quesIndex, 0];
                                    score.EndTime = _scoretime[0, index, channel.LegacyIndex, quesIndex, 1];

                                    // _zscore has five channel positions, so only LegacyIndex 0 to
                                    // 3 map to positions 1 to 4.
                                    if (channel.LegacyIndex < 4)
                                        score.ZScore = _zscore[index, channel.LegacyIndex + 1, quesIndex];

                                    if (channel.LegacyIndex < 6)
                                    {
                                        var scoringError = score.ScoringError = _screrr[0, index, channel.LegacyIndex, quesIndex];

                                        // Example: onset 1000 ms, offset 3000 ms and answer 4200
                                        // ms give a window from 4700 to 9700 ms.
                                        if (scoringError < 0)
                                        {
                                            // start the time 500 ms after the latest question marker
                                            score.StartTime = (int)(Math.Max(question.Model.TimeAnswer.TotalMilliseconds, Math.Max(question.Model.TimeOffset.TotalMilliseconds, question.Model.TimeOnset.TotalMilliseconds)) + 500);
                                            score.EndTime = score.StartTime + 5000;
                                        }
                                    }

                                    // Catches a result with no error but an empty window; -255
                                    // records that the default window was substituted.
                                    if(score.ScoringError >= 0 && score.StartTime == 0 && score.EndTime == 0)
                                    {
                                        // no scoring window was returned, so fall back to a default window
                                        score.ScoringError = -255;
                                        score.StartTime = (int)(Math.Max(question.Model.TimeAnswer.TotalMilliseconds, Math.Max(question.Model.TimeOffset.TotalMilliseconds, question.Model.TimeOnset.TotalMilliseconds)) + 500);
                                        score.EndTime = score.StartTime + 5000;
                                    }

                                    channel.AddScore(score);
                                 }
                            }
                        }
                    }
                    ++index;
                }
                // END OUTPUT DATA

                if(chartsTooBigToScore.Count > 0)
                {
                    // Names each chart whose questions were cut at the timing check; its questions
                    // before the cut are still scored.
                    logger.Warn("Warning: the following charts could not be scored in entirety because their length exceeded the maximum length of 27 minutes, allowed for computerized scoring: {0}",String.Join(",", chartsTooBigToScore));
                }
                //-------------------
            }
        }
        #endregion
    }
}
