/*
 * Wraps a question from the underlying chart model for analysis, holding its selection,
 * probabilities, weighted sum and score values. Its shortened Label is the key that
 * ProbabilityScore uses to match questions across charts. IsIgnored asks each channel of the
 * owning chart, so AttachToChart must be called before IsIgnored is read.
 */
using CPSCore.CPS;
using Prinonia.Polygraph.Analysis.IO;
using System;

namespace Prinonia.Polygraph.Analysis
{
    public class Question
    {
        private CPSCore.CPS.Question m_question;
        private bool m_selected;
        private string m_id;
        /// <summary>
        /// This stays null until AttachToChart is called. IsIgnored dereferences it.
        /// </summary>
        private Chart m_chart; // Reference to the owning chart
        private double m_wtSum;
        private double m_priorProbability;
        private double m_probTruthful;
        private IO.EssScore.ChannelScores m_essValue;

        public event EventHandler SelectionChanged;

        public Question()
        {
            m_selected = true;
        }

        public Question(string id)
            : this()
        {
            m_id = id;
        }

        public Question(CPSCore.CPS.Question question)
            : this()
        {
            // Only relevant and control questions start out selected. Every other type starts out
            // not selected.
            m_selected = question.Type == QuestionType.Relevant || question.Type == QuestionType.Control;
            m_id = question.Id;
            m_question = question;
        }

        public CPSCore.CPS.Question Model
        {
            get { return m_question; }
        }

        /// <summary>
        /// Rebinds the model and takes its Id. ProbabilityScore uses this when it reattaches totals
        /// placeholders.
        /// </summary>
        internal void AttachToQuestion(CPSCore.CPS.Question question)
        {
            m_question = question;
            m_id = question.Id;
        }

        public QuestionType Type
        {
            get
            {
                if (m_question == null)
                    return QuestionType.Unknown;
                return m_question.Type;
            }
        }

        public bool IsRelevantQuestion
        {
            get
            {
                return Type == QuestionType.Relevant;
            }
        }

        /// <summary>
        /// Labels longer than three characters are shortened. If the label ends in a digit, the
        /// result is the first two characters plus that digit, so "ABC5" becomes "AB5". Otherwise
        /// the result is the first three characters, so "ABCD" becomes "ABC". Labels of three
        /// characters or fewer are returned as they are, and an empty string is returned when there
        /// is no model.
        /// </summary>
        public string Label
        {
            get 
            {
                if (m_question == null)
                    return String.Empty;
                if (m_question.Label.Length > 3)
                {
                    // Numbered relevants
                    if (Char.IsDigit(m_question.Label[m_question.Label.Length - 1]))
                        return string.Format("{0}{1}", m_question.Label.Substring(0, 2), m_question.Label[m_question.Label.Length - 1]);
                    return m_question.Label.Substring(0, 3);
                }
                return m_question.Label;
            }
        }

        public string Text
        {
            get 
            {
                if (m_question == null)
                    return String.Empty;
                return m_question.Text; 
            }
        }

        public string Id
        {
            get { return m_id; }
        }

        public double WeightedSum
        {
            get { return m_wtSum; }
            internal set { m_wtSum = value; }
        }

        public double PriorProbability
        {
            get { return m_priorProbability; }
            internal set { m_priorProbability = value; }
        }

        public double ProbabilityTruthful
        {
            get { return m_probTruthful; }
            internal set { m_probTruthful = value; }
        }

        public double ProbabilityDeceptive
        {
            get { return 1.0 - m_probTruthful; }
        }

        /// <summary>
        /// An empty score set is created the first time this is read, so the getter never returns
        /// null.
        /// </summary>
        public IO.EssScore.ChannelScores EssValue
        {
            get
            {
                if (m_essValue == null)
                    m_essValue = new IO.EssScore.ChannelScores();
                return m_essValue;
            }
            internal set
            {
                m_essValue = value;
            }
        }

        /// <summary>
        /// SelectionChanged is raised only when the value actually changes. Setting the same value
        /// does nothing.
        /// </summary>
        public bool Selected 
        {
            get { return m_selected; }
            set 
            {
                if (m_selected != value)
                {
                    m_selected = value;
                    if (SelectionChanged != null)
                        SelectionChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// True only when every channel of the owning chart marks this question's score as ignored.
        /// A chart with no channels counts as ignored.
        /// </summary>
        public bool IsIgnored
        {
            get
            {
                bool ignored = true;
                foreach (var channel in m_chart.Channels)
                {
                    Score score = channel.GetScore(this);
                    if (!score.IsIgnored)
                    {
                        ignored = false;
                        break;
                    }
                }
                return ignored;
            }
        }

        public int Count
        {
            get;
            internal set;
        }

        /// <summary>
        /// Copies the model, weighted sum, probabilities and selection. The owning chart, EssValue
        /// and Count are not copied. Selection is set through the property, but the new object has
        /// no event subscribers yet.
        /// </summary>
        public Question Clone()
        {
            return new Question(this.Id) { m_question = this.m_question, m_wtSum = this.m_wtSum, m_priorProbability = this.m_priorProbability, m_probTruthful = this.m_probTruthful, Selected = this.Selected };
        }

        internal void AttachToChart(Chart chart)
        {
            m_chart = chart;
        }

        /// <summary>
        /// The ignored text is shown only when a chart is attached, which keeps IsIgnored from
        /// dereferencing a null chart.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1} {2})", Model, Selected ? "Selected" : "Not Selected", m_chart != null && IsIgnored ? "Ignored" : "");
        }
    }
}
