using System;
using System.Diagnostics;
using Prinonia.Core.Config;

namespace CPSCore.CPS
{
    /// <summary>
    /// Allows us to keep track of the questions and parse them when we load the chart.
    /// </summary>
    [DebuggerDisplay("{Label,nq}: {Text} (Id = {Id,nq})")]
    public class Question
    {
        private readonly String m_questionLabel;
        private readonly QuestionType m_questionType;
        private readonly Answer m_questionAnswer;
        private readonly String m_questionText;
        private readonly String m_questionRtf;

        public Question(TimeSpan timeOnset, TimeSpan timeOffset, TimeSpan timeAnswered, TimeSpan interval, Answer answer, string label, QuestionType type, string text, string rtf)
        {
            TimeOnset = timeOnset;
            TimeOffset = timeOffset;
            TimeAnswer = timeAnswered;
            m_questionAnswer = answer;
            m_questionLabel = label;
            m_questionType = type;
            m_questionText = text;
            m_questionRtf = rtf;
            TimeInterval = interval;
        }

        /// <summary>
        /// The config gives the interval in milliseconds by default, or in seconds when the unit is
        /// "s". The fallback 21000 is read in the same unit, so it means 21 s in ms mode but 21000
        /// s in seconds mode.
        /// </summary>
        public static TimeSpan GetDefaultInterval(IReadOnlyConfig config)
        {
            string unit = config.GetString("question-intervals.unit");
            int value = config.GetInt("question-intervals.charts", 21000);

            if (String.Compare(unit, "s", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return TimeSpan.FromSeconds(value);
            }
            else
            {
                // default interval is in ms, as we handle internally
                return TimeSpan.FromMilliseconds(value);
            }
        }

        public String Id
        {
            // The label hash is XORed with the whole-millisecond onset and shown as 8 hex digits.
            // Because string hashes can differ between processes, the id may not be stable across
            // runs. A null Label throws.
            get { return ((Label.GetHashCode() ^ (int)(this.TimeOnset.TotalMilliseconds)).ToString("X8")); }
        }
        /// <summary>
        /// Offset in milliseconds since ChartStart when the question started (when the Instructions button was pressed).
        /// </summary>
        public TimeSpan  TimeOnset { get; private set; }
        /// <summary>
        /// Offset in milliseconds since ChartStart when the subject pressed the "End Subject Input" button
        /// </summary>
        public TimeSpan  TimeOffset { get; private set; }
        /// <summary>
        /// Offset in milliseconds since ChartStart when the subject pressed the "Yes/No(/etc)" button for the recorded answer
        /// </summary>
        public TimeSpan TimeAnswer { get; private set; }
        /// <summary>
        /// Keeps track of how long of a interval should be between this and the next question.
        /// While the interval is not a definitive answer, it does provide an 'overview' of the
        /// chart for an average chart.
        /// </summary>
        /// <remarks>
        /// This is a live view for general information. If you need the specific duration for
        /// an interval, do ((questions[n+1].timeStart - questions[n].timeAnswered). Interval
        /// is intended to be used to indicate how long the interval was supposed to be.
        /// </remarks>
        public TimeSpan TimeInterval { get; internal set; }
        /// <summary>
        /// Gets the recorded answer of Yes|No|None|Silent
        /// </summary>
        public Answer Answer
        {
            get { return m_questionAnswer; }
        }
        public String Label
        {
            get { return m_questionLabel; }
        }
        public QuestionType Type
        {
            get { return m_questionType; }
        }
        public String Text
        {
            get { return m_questionText; }
        }
        public String Rtf
        {
            get { return m_questionRtf; }
        }

        public override String ToString()
        {
            return String.Format("{0}: \"{1}\"", Label, Text);
        }
    }
}
