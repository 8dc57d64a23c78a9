/*
 * Presents one chart of a numerical scoresheet as a grid: each column is a selected relevant
 * question and each row is one physiological channel. Rows are labelled RS, or TR and AR, then
 * EDA, BP and PLE, and are built only when the chart has a matching channel. Each cell is a
 * ScoreAdapter that reads and writes the channel's Score directly. An edit marks the scoresheet
 * dirty, recomputes the per-label totals of every scoring group and then raises ScoreChanged.
 * Scoring groups cluster the selected charts of the whole scoresheet by shared question labels, so
 * totals span several charts while the rows of this chart decide which channels count.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CPSCore.CPS;

namespace Prinonia.Polygraph.Analysis
{
    public class NumericalScoreChartProvider
    {
        /// <summary>
        /// Wraps one Score taken from a row's channel for one question and exposes its value as an
        /// integer; the Score object itself stays owned by the channel.
        /// </summary>
        public class ScoreAdapter
        {
            private Score _referencedScore;

            public ScoreAdapter(RowDescriptor rowDescriptor, Score score, bool enabled)
            {
                _referencedScore = score;
                RowDescriptor = rowDescriptor;
                Enabled = enabled;
            }

            public Question CorrespondingQuestion
            {
                get { return _referencedScore.Question; }
            }
            
            public bool Enabled { get; set; }

            public RowDescriptor RowDescriptor { get; private set; }

            /// <summary>
            /// The getter truncates the stored value with an int cast. The setter compares at
            /// integer precision and does nothing when the value is unchanged. For example, with a
            /// stored 2, setting 2 is ignored; setting -1 stores -1 and reports old 2 and new -1 to
            /// the row.
            /// </summary>
            public int Value
            {
                get { return (int) _referencedScore.Value; }
                set
                {
                    if (value != ((int) _referencedScore.Value))
                    {
                        int oldValue = (int) _referencedScore.Value;
                        _referencedScore.Value = value;
                        // The notification comes after the store, so totals recomputed downstream
                        // already read the new value.
                        RowDescriptor.NotifyScoreUpdated(this, oldValue, value);
                    }
                }
            }
        }

        /// <summary>
        /// One grid row bound to a single channel; its scores are added per column by
        /// CreateRowForChannel.
        /// </summary>
        public class RowDescriptor
        {
            private Channel m_channel;
            private NumericalScoreChartProvider m_provider;

            // After eliminating the charts grids, there is no correspondency between rows and chart questions.
            // hence there is only one way to construct a row: by using a channel.
            public RowDescriptor(NumericalScoreChartProvider provider, Channel channel, string label)
            {
                m_provider = provider;
                m_channel = channel;
                // add the logic to this class, so the view won't hust knowing about everything
                ChannelDescriptor = channel.Model.SignalDescriptor;
                Label = label;
                Scores = new List<ScoreAdapter>();
            }

            /// <summary>
            /// Reads and writes the channel's comment directly; the scoresheet is marked dirty only
            /// when the text actually changes.
            /// </summary>
            public string Comment
            {
                get { return m_channel.Comments; }
                set
                {
                    if (m_channel.Comments != value)
                    {
                        m_channel.Comments = value;
                        m_provider.MakeDirty();
                    }
                }
            }

            public SignalDescriptor ChannelDescriptor { get; private set; }
            
            public string Label { get; private set; }

            /// <summary>
            /// Returns null and adds nothing when the channel has no score for the question, so
            /// Scores can hold fewer entries than there are columns.
            /// </summary>
            public ScoreAdapter AddScore(Question question, bool enabled)
            {
                Score score = m_channel.GetScore(question);
                if (score != null)
                {
                    ScoreAdapter adapter = new ScoreAdapter(this, score, enabled);
                    Scores.Add(adapter);
                    return adapter;
                }
                else
                    return null;
            }

            public IList<ScoreAdapter> Scores { get; private set; }
            
            /// <summary>
            /// Forwards to the owning provider, which marks the sheet dirty, recalculates totals
            /// and raises ScoreChanged.
            /// </summary>
            internal void NotifyScoreUpdated(ScoreAdapter adapter, int oldScore, int newScore)
            {
                m_provider.NotifyScoreChanged(this, adapter, oldScore, newScore);
            }

            public override string ToString()
            {
                return string.Format("{0}: {1}", Label, ChannelDescriptor);
            }
        }

        /// <summary>
        /// One grid column per selected relevant question of the chart, labelled with the
        /// question's label.
        /// </summary>
        public class Column
        {
            /// <summary>
            /// Static and shared by every provider; each provider constructor resets it to 0, so
            /// column indexes restart at 0 for the most recently built provider.
            /// </summary>
            internal static int counter = 0;
            private int m_index;
            private string m_label;
            NumericalScoreChartProvider m_provider;

            internal Column(NumericalScoreChartProvider provider, string label, Question question)
            {
                m_provider = provider;
                Question = question;
                m_label = label;
                m_index = counter++;
            }

            public string Label
            {
                get { return m_label; }
            }

            public Question Question { get; private set; }
            
            public string QuestionText
            {
                get { return Question.Text; }
            }

            public override string ToString()
            {
                return string.Format("Scoresheet Column for {0}", Label);
            }
        }
        
        /// <summary>
        /// Incremented atomically for each new provider, so each instance gets a distinct index
        /// starting at 1.
        /// </summary>
        private static int _scoreProviderCounter;
        private readonly int _scoreProviderIndex;
        string m_title;
        /// <summary>
        /// Keyed by row label. Each label is added at most once per constructor, so Dictionary.Add
        /// does not meet a duplicate key.
        /// </summary>
        Dictionary<string, RowDescriptor> m_scores;
        NumericalScore m_scoresheet;
        Chart m_chart;
        List<Column> m_columns = new List<Column>();

        /// <summary>
        /// Raised only after the sheet is marked dirty and the totals are recomputed.
        /// </summary>
        public event EventHandler<ScoreChangedEventArgs> ScoreChanged;

        public class ScoreChangedEventArgs : EventArgs
        {
            public ScoreChangedEventArgs(RowDescriptor row, ScoreAdapter scoreAdapter, int oldValue, int newValue)
            {
                Row = row;
                Score = scoreAdapter;
                OldValue = oldValue;
                NewValue = newValue;
            }

            public RowDescriptor Row { get; private set; }

            public ScoreAdapter Score { get; private set; }

            public int OldValue { get; private set; }

            public int NewValue { get; private set; }
        }

        /// <summary>
        /// Factory method, used while the user is building the chart
        /// </summary>
        /// <param name="scoresheet"></param>
        /// <param name="chart"></param>
        /// <returns></returns>
        public static NumericalScoreChartProvider FromModelChart(NumericalScore scoresheet, CPSCore.CPS.Chart chart)
        {
            // Once we transitioned ot the new scores, it makes more sense to create a 
            // domain scores upon request.

            Prinonia.Polygraph.Analysis.Chart domainScore = null;
            // A null chart is rejected before the scoresheet is searched.
            if (chart == null)
                throw new ArgumentOutOfRangeException("Can't find specified chart");

            // Matches chart ids case-insensitively; the first matching domain chart is used.
            foreach (Prinonia.Polygraph.Analysis.Chart chartScore in scoresheet.Charts)
            {
                if (String.Compare(chartScore.Id, chart.ChartId, true) == 0)
                {
                    domainScore = chartScore;
                    break;
                }
            }
            // When no domain chart exists for this model chart yet, one is created, added to the
            // scoresheet, and the sheet is marked dirty so the addition is saved.
            if (domainScore == null)
            {
                domainScore = new Prinonia.Polygraph.Analysis.Chart(chart);
                scoresheet.AddChart(domainScore);
                scoresheet.IsDirty = true;
            }


            return new NumericalScoreChartProvider(scoresheet, domainScore);
        }

        /// <summary>
        /// Adds one enabled adapter per column. Questions the channel has no score for are silently
        /// left out of the row.
        /// </summary>
        private RowDescriptor CreateRowForChannel(string label, Channel channel, IEnumerable<Column> columns)
        {
            RowDescriptor row = new RowDescriptor(this, channel, label);
            foreach (Column column in columns)
                row.AddScore(column.Question, true); //  use the questions and signal descriptors
            // to extract the scores.

            return row;
        }

        /// <summary>
        /// Builds the score rows and columns for a single chart of a numerical scoresheet.
        /// </summary>
        /// <param name="scoresheet">Numerical scoresheet</param>
        /// <param name="chart">Domain chart</param>
        public NumericalScoreChartProvider(NumericalScore scoresheet, Chart chart)
        {
            _scoreProviderIndex = System.Threading.Interlocked.Increment(ref _scoreProviderCounter);
            // Restarts column numbering for the columns built below.
            Column.counter = 0; // just to make sure
            m_scoresheet = scoresheet;
            m_chart = chart; // this is a domain chart
            m_title = scoresheet.GetChartName(chart);

            // add all questions
            foreach(Question question in m_chart.Questions)
            {
                // Only questions that are both selected and relevant become columns.
                if (question.Selected && question.IsRelevantQuestion)
                    m_columns.Add(new Column(this, question.Label, question));
            }

            // We don't need tr's and ar's here, this method should get information from
            // the numerical scoresheet about the way numerical scores are computed.
            bool combinedRespScoring = !m_scoresheet.ScoreRespirationChannelsSeparately;
            // The plethysmograph row is built only when the scoresheet asks for it.
            bool scorePlethysmograph = m_scoresheet.ScorePlethysmograph;
            m_scores = new Dictionary<string, RowDescriptor>();
            // With combined respiration scoring, one RS row is taken from the first abdominal
            // respiration channel. Otherwise TR and AR rows come from the first thoracic and the
            // first abdominal respiration channels. Only the first matching channel is used in
            // every case.
            if (combinedRespScoring)
            {
                Channel[] channels = m_chart.GetChannels(new Enum[] { SignalDescriptor.DescriptorType.Respiration,
                 SignalDescriptor.DescriptorArea.Abdominal });
                if (channels.Length > 0)
                {
                    RowDescriptor row1 = CreateRowForChannel("RS", channels[0], m_columns);
                    m_scores.Add(row1.Label, row1);
                }
            }
            else
            {
                Channel[] channels = m_chart.GetChannels(new Enum[] { SignalDescriptor.DescriptorType.Respiration,
                    SignalDescriptor.DescriptorArea.Thoracic });
                if (channels.Length > 0)
                {
                    RowDescriptor row1 = CreateRowForChannel("TR", channels[0], m_columns);
                    m_scores.Add(row1.Label, row1);
                }
                channels = m_chart.GetChannels(new Enum[] { SignalDescriptor.DescriptorType.Respiration,
                   SignalDescriptor.DescriptorArea.Abdominal });
                if (channels.Length > 0)
                {
                    RowDescriptor row1 = CreateRowForChannel("AR", channels[0], m_columns);
                    m_scores.Add(row1.Label, row1);
                }
            }
            {
                // EDA row from the first electrodermal channel, if the chart has one.
                Channel[] channels = m_chart.GetChannels(SignalDescriptor.DescriptorType.Electrodermal);
                if (channels.Length > 0)
                {
                    RowDescriptor row1 = CreateRowForChannel("EDA", channels[0], m_columns);
                    m_scores.Add(row1.Label, row1);
                }
            }
            {
                // as of this moment we don't distinguish BPs with cuff pressure below 0
                Channel[] channels = m_chart.GetChannels(new Enum[] { SignalDescriptor.DescriptorType.Cardiovascular,
                    SignalDescriptor.DescriptorMethod.Pneumatic });
                // BP row from the first pneumatic cardiovascular channel.
                if (channels.Length > 0)
                {
                    RowDescriptor row1 = CreateRowForChannel("BP", channels[0], m_columns);
                    m_scores.Add(row1.Label, row1);
                }
                if (scorePlethysmograph)
                {
                    channels = m_chart.GetChannels(new Enum[] { SignalDescriptor.DescriptorType.Cardiovascular,
                        SignalDescriptor.DescriptorMethod.Photoplethysmography });
                    if (channels.Length > 0)
                    {
                        RowDescriptor row1 = CreateRowForChannel("PLE", channels[0], m_columns);
                        m_scores.Add(row1.Label, row1);
                    }
                }
                {
                    // Scoring groups processing. All of this should be moved somewhere else, besides as far as 
                    // the one of the reasons we have scoring groups is to maintain the internal scoring state
                    // making this part a UI logic whreas scoring groups are about the scoring logic is incorrectrect
                    HashSet<string> charLabels = new HashSet<string>();
                    foreach (Column column in Columns)
                        charLabels.Add(column.Label);
                    // Groups must be built after all rows exist, because RecalculateTotals reads
                    // the rows to find the channels to sum.
                    _scoringGroups = DigestScoringGroups();
                    RecalculateTotals();
                }
            }
        }

        /// <summary>
        /// Clusters the scoresheet's selected charts, except one whose model ChartId is "0", by
        /// question label. For each chart it collects the labels of its selected relevant
        /// questions. The chart then joins the first existing group that contains any of those
        /// labels and merges its labels in; otherwise it starts a new group. Existing groups are
        /// never merged with each other. Example: chart 0 {R1,R2}, chart 1 {R2,R3}, chart 2 {R5}
        /// give group 0 {R1,R2,R3} with charts [0,1], and group 1 {R5} with chart [2].
        /// </summary>
        private IList<NumericalScoresheetTotals> DigestScoringGroups()
        {
            List<HashSet<string>> chartLabelGroups = new List<HashSet<string>>();
            // Keyed by group position, so chartIndexGroups[i] always pairs with
            // chartLabelGroups[i].
            Dictionary<int, List<int>> chartIndexGroups = new Dictionary<int, List<int>>();
            // This algorithm seems to be really inefficient
            for(int i = 0; i < m_scoresheet.ChartsCount; i++)
            {
                var chart = m_scoresheet.GetChart(i);
                if (chart.Selected)
                {
                    // A chart with no model is still grouped.
                    if (chart.Model == null || chart.Model.ChartId != "0")
                    {
                        // get questions separately
                        HashSet<string> questionLabels = new HashSet<string>();
                        int chartGroupIndex = -1;
                        foreach (var question in chart.Questions)
                        {
                            if (question.Selected && question.IsRelevantQuestion)
                            {
                                questionLabels.Add(question.Label);
                                if (chartGroupIndex == -1)
                                {
                                    for (int j = 0; j < chartLabelGroups.Count; j++)
                                    {
                                        if (chartLabelGroups[j].Contains(question.Label))
                                        {
                                            chartGroupIndex = j;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        if (chartGroupIndex != -1)
                        {
                            // such_set_exists 
                            chartLabelGroups[chartGroupIndex].UnionWith(questionLabels);
                            chartIndexGroups[chartGroupIndex].Add(i);
                        }
                        else if (questionLabels.Count > 0)
                        {
                            List<int> charts = new List<int>();
                            charts.Add(i);
                            // The key is added before the label set is appended, so the key equals
                            // the new group's position.
                            chartIndexGroups.Add(chartLabelGroups.Count, charts);
                            chartLabelGroups.Add(questionLabels);
                        }
                        else
                        {
                            // This chart doesn't contain any relevant or control question
                            // this is probably the mislabeled pneumo chart. Find the chart 
                            // with a common question in the base collection
                            foreach (var question in chart.Questions)
                            {
                                // Here selection is ignored. The chart joins the first group that
                                // holds any of its relevant labels and contributes no labels of
                                // its own; if nothing matches, it belongs to no group.
                                if (question.IsRelevantQuestion)
                                {
                                    for (int j = 0; j < chartLabelGroups.Count; j++)
                                    {
                                        if (chartLabelGroups[j].Contains(question.Label))
                                        {
                                            chartIndexGroups[j].Add(i);
                                            chartGroupIndex = j;
                                            break;
                                        }
                                    }
                                    if (chartGroupIndex != -1)
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            // aggregate data
            List<NumericalScoresheetTotals> scoresheetTotals = new List<NumericalScoresheetTotals>();
            // One totals object per group, built from that group's labels and chart indexes.
            for (int i = 0; i < chartLabelGroups.Count; i++)
            {
                scoresheetTotals.Add(new NumericalScoresheetTotals(chartLabelGroups[i], chartIndexGroups[i]));
            }
            return scoresheetTotals;
        }

        public NumericalScore Scoresheet
        {
            get { return m_scoresheet; }
        }

        public string Title
        {
            get { return m_title; }
        }

        public int RowCount
        {
            get { return m_scores.Count; }
        }

        public IEnumerable<RowDescriptor> Rows
        {
            get { return m_scores.Values; }
        }

        public IList<Column> Columns
        {
            get { return m_columns; }
        }

        private IList<NumericalScoresheetTotals> _scoringGroups;
        public IList<NumericalScoresheetTotals> ScoringGroups
        {
            get { return _scoringGroups; }
        }

        /// <summary>
        /// Sum up individual score values
        /// </summary>
        public int ChartTotalScore
        {
            // Adds every adapter value in this chart's rows and skips 999 and -999. For example,
            // values 2, -1 and 999 give 1.
            get 
            { 
                int total = 0;
                foreach (RowDescriptor rowDescriptor in m_scores.Values)
                {
                    foreach (ScoreAdapter adapter in rowDescriptor.Scores)
                    {
                        if (adapter.Value != 999 && adapter.Value != -999)
                            total += adapter.Value;
                    }
                }
                return total;
            }
        }
        
        /// <summary>
        /// For each group and each of its labels, this sums across the group's charts the score for
        /// that question on every channel matching one of this provider's row descriptors. The
        /// total is then stored on the group. For example, if label R1 scores 2 on EDA in chart 0
        /// and -1 on EDA in chart 1, the R1 total is 1.
        /// </summary>
        public void RecalculateTotals()
        {
            foreach (var totals in _scoringGroups)
            {
                try
                {
                    foreach (var label in totals.Labels)
                    {
                        int total = 0;
                        foreach (int groupChartsIndex in totals.ChartsIndexes)
                        {
                            // Chart indexes were recorded as scoresheet positions by
                            // DigestScoringGroups, so they refer to whatever chart sits at that
                            // position now.
                            Chart chart = m_scoresheet.GetChart(groupChartsIndex);
                            // As in grouping, a chart with no model is counted; only the global
                            // chart is skipped.
                            if (chart.Selected && (chart.Model == null || chart.Model.ChartId != "0"))
                            {
                                foreach (Prinonia.Polygraph.Analysis.Question question in chart.Questions)
                                {
                                    if (question.Label == label && question.Selected && question.IsRelevantQuestion)
                                    {
                                        foreach (RowDescriptor row in m_scores.Values)
                                        {
                                            // Channels are matched by the row's signal descriptor,
                                            // so a chart without such a channel adds nothing for
                                            // that row.
                                            Channel channel = chart.FindChannel(row.ChannelDescriptor);
                                            if (channel != null)
                                            {
                                                Score chscore = channel.GetScore(question);
                                                if (chscore != null)
                                                {
                                                    int score = (int)chscore.Value;
                                                    // Scores of 999 and -999 are left out, as in
                                                    // ChartTotalScore.
                                                    if (score != 999 && score != -999)
                                                    {
                                                        total += score;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Writing the value lets the totals object relay a Total change to its
                        // listeners when the labeled value reports one.
                        totals.SetValue(label, total);
                    }
                }
                catch (Exception e)
                { 
                    // An exception is written to the console. The rest of that group's labels are
                    // skipped, and the next group is still processed.
                    Console.WriteLine(e.ToString());
                }
            }
        }

        /// <summary>
        /// Returns the model chart behind the domain chart, not the domain chart itself.
        /// </summary>
        public CPSCore.CPS.Chart Chart
        {
            get { return m_chart.Model; }
        }

        public NSFinalCall FinalCall
        {
            get { return m_scoresheet.FinalCall; }
            set { m_scoresheet.FinalCall = value; }
        }

        internal void MakeDirty()
        {
            m_scoresheet.IsDirty = true;
        }

        /// <summary>
        /// Dirty flag and totals are updated before subscribers are notified, so handlers see
        /// consistent totals.
        /// </summary>
        internal void NotifyScoreChanged(RowDescriptor rDesc, ScoreAdapter score, int oldValue, int newValue)
        {
            MakeDirty();
            RecalculateTotals();
            if (ScoreChanged != null)
                ScoreChanged(this, new ScoreChangedEventArgs(rDesc, score, oldValue, newValue));
        }

        public int ScoreProviderMemoryIndex
        {
            get { return _scoreProviderIndex; }
        }

        public override string ToString()
        {
            // Includes the instance index so that separate providers for the same chart can be
            // told apart.
            return String.Format("NumScoreChartProvider.{0}: Chart: {1}; Scoresheet: {2}", 
                _scoreProviderIndex, 
                m_chart != null ? m_chart.ToString() : "No Chart",
                m_scoresheet);
        }
    }
}
