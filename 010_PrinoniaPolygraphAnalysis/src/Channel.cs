/*
 * Wraps a CPSCore channel model together with the per-question scores computed for it and the
 * z-score summaries that analysis code writes back through internal setters. A channel is built
 * empty, from an id alone, or from a model, in which case its Id is taken from the model;
 * AttachToChannel and AttachToChart link it later. Scores are added internally and looked up
 * either by question Id or by position. ControlQuestionsCount either counts eligible control
 * scores or returns a value fixed by an override. Clone gives a copy with its own cloned scores
 * that still shares the same model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CPSCore.CPS;

namespace Prinonia.Polygraph.Analysis
{
    public class Channel
    {
        /// <summary>
        /// The underlying model is null when the channel is built with the parameterless or id
        /// constructor, until AttachToChannel runs. IsIgnored, GetScoreType and LegacyIndex all
        /// read through it, so they need it set.
        /// </summary>
        private CPSCore.CPS.Channel m_channel;
        private List<Score> m_scores;
        private string m_id;
        private Chart m_chart;
        /// <summary>
        /// Starts as an empty list and can be replaced through the internal setter. Clone passes
        /// this same list instance to the copy rather than a new one.
        /// </summary>
        private List<Score> m_relevantMeanZScore = new List<Score>();
        private double m_controlMeanZScore;
        private double m_meanZScoreDiff;
        /// <summary>
        /// Once SetControlQuestionsCountOverride sets this flag, ControlQuestionsCount returns
        /// m_controlQuestionsCount instead of counting scores.
        /// </summary>
        private bool m_overrideControlQuestionsCount;
        private int m_controlQuestionsCount;

        public Channel()
        {
            // All three constructors chain here, so m_scores is non-null after construction.
            this.m_scores = new List<Score>();
        }

        public Channel(string id)
            : this()
        {
            this.m_id = id;
        }

        public Channel(CPSCore.CPS.Channel channel)
            : this()
        {
            this.m_channel = channel;
            // Id is copied once from the model. The Id property returns this copy and does not
            // read the model again.
            this.m_id = this.m_channel.Id;
        }

        public CPSCore.CPS.Channel Model
        {
            get { return this.m_channel; }
        }

        internal void AttachToChannel(CPSCore.CPS.Channel channel)
        {
            // Replaces the model and re-reads Id from it, so a channel built from an id takes the
            // model's Id after this call; channel must not be null.
            this.m_channel = channel;
            this.m_id = this.m_channel.Id;
        }

        public IEnumerable<Score> Scores
        {
            get { return this.m_scores; }
        }

        public double ControlMeanZScore
        {
            get { return this.m_controlMeanZScore; }
            internal set { this.m_controlMeanZScore = value; }
        }

        public List<Score> RelevantMeanZScores
        {
            get { return m_relevantMeanZScore; }
            internal set { this.m_relevantMeanZScore = value; }
        }

        public double MeanZScoreDiff
        {
            get { return m_meanZScoreDiff; }
            internal set { this.m_meanZScoreDiff = value; }
        }

        public void ClearScores()
        {
            this.m_scores.Clear();
        }

        public int ScoresCount
        {
            get
            {
                return this.m_scores.Count;
            }
        }

        internal void AddScore(Score score)
        {
            this.m_scores.Add(score);
        }

        public Score GetScore(Question question)
        {
            // Returns the first score whose question has the same Id. Scores without a question
            // are skipped, and null comes back when question is null or nothing matches.
            if (this.m_scores == null || question == null) return null;
            foreach (Score s in this.m_scores)
            {
                if (s.Question != null && s.Question.Id == question.Id)
                {
                    return s;
                }
            }

            return null;
        }

        public Score GetScore(int index)
        {
            // An index outside 0..Count-1 yields null rather than an exception; with three scores,
            // both 3 and -1 return null.
            if (this.m_scores == null) return null;
            if (index >= 0 && index < this.m_scores.Count)
            {
                return this.m_scores[index];
            }
            return null;
        }

        public String Comments { get; set; }

        public string Id
        {
            get { return this.m_id; }
        }

        public static string GetScoreType(Channel channel)
        {
            // Maps the model's signal moniker to a score type name. Both respiration monikers give
            // "respiration", and any moniker not listed gives null; channel and its Model must be
            // non-null.
            switch (CPSCore.CPS.SignalDescriptor.GetCPSMoniker(channel.Model.SignalDescriptor))
            {
                case SignalDescriptor.CPSMoniker.ThoracicRespiration:
                case SignalDescriptor.CPSMoniker.AbdominalRespiration:
                    return "respiration";
                case SignalDescriptor.CPSMoniker.SkinConductance:
                    return "skin-conductance";
                case SignalDescriptor.CPSMoniker.BloodPressure:
                    return "cardiograph";
                case SignalDescriptor.CPSMoniker.Plethysmograph:
                    return "plethysmograph";
                default:
                    return null;
            }
        }

        
        internal void AttachToChart(Chart chart)
        {
            this.m_chart = chart;
        }

        public bool IsIgnored
        {
            get
            {
                bool ignore = false;
                // The channel counts as ignored as soon as one enabled channel-ignore edit is
                // found on the model. Disabled edits do not count, and a model with no edits gives
                // false.
                foreach (Edit edit in Model.GetEditsEnumerable())
                {
                    if (edit.IsChannelIgnore() && edit.Enabled)
                    {
                        ignore = true;
                        break;
                    }
                }
                return ignore;
            }
        }

        internal void SetControlQuestionsCountOverride(int count)
        {
            m_overrideControlQuestionsCount = true;
            m_controlQuestionsCount = count;
        }

        public int ControlQuestionsCount 
        {
            get
            {
                // Once set, an override is returned unchanged whatever the scores hold.
                if (m_overrideControlQuestionsCount) return m_controlQuestionsCount;
                int controlQuestionsCount = 0;

                // Counts scores whose question is a selected, non-ignored control question and
                // whose own score is not ignored. With four control scores of which one is
                // ignored, the result is 3. Every score must have a non-null Question here.
                foreach (Score score in m_scores)
                {
                    Question q = score.Question;
                    if (q.Type == QuestionType.Control && q.Selected && !q.IsIgnored && !score.IsIgnored)
                        ++controlQuestionsCount;
                }

                return controlQuestionsCount;
            }
        }

        public int LegacyIndex
        {
            get { return this.m_channel.LegacyIndex; }
        }
        #region clone
        public Channel Clone()
        {
            // The copy is built from the id, then shares the model reference and the relevant
            // z-score list with this channel. The override fields are not copied, so the copy
            // counts control questions from its scores.
            Channel channelClone = new Channel(m_id);
            channelClone.m_channel = this.m_channel;
            channelClone.m_controlMeanZScore = this.m_controlMeanZScore;
            channelClone.m_relevantMeanZScore = this.m_relevantMeanZScore;
            channelClone.m_meanZScoreDiff = this.m_meanZScoreDiff;
            channelClone.Comments = this.Comments;
            foreach (Score s in this.Scores)
            {
                // Scores are cloned one by one and attached to the copy, so the two channels hold
                // separate score lists.
                Score scoreClone = s.Clone();
                scoreClone.AttachToChannel(channelClone);
                channelClone.AddScore(scoreClone);
            }
            return channelClone;
        }
        #endregion
    }

}
