/*
 * Carries a change of question stage: the old and new stage, whether a timeout caused it and an
 * offset in milliseconds. The values are fixed at construction.
 */
using CPSProUI.QuestionEditor.Model;

namespace CPSProUI.SequenceManagement
{
    public class StageEventArgs : System.EventArgs
    {
        public QuestionStage OldValue { get; private set; }
        public QuestionStage NewValue { get; private set; }
        public bool CausedByTimeout { get; private set; }
        public Question OldQuestion { get; private set; }
        public StageChangeForcedAnswerType ForcedAnswerType { get; private set; }
        public int EventOffsetMS { get; private set; }

        /// <summary>
        /// Leaves OldQuestion null and ForcedAnswerType at its default value.
        /// </summary>
        public StageEventArgs(QuestionStage oldValue, QuestionStage newValue, bool causedByTimeout, int eventOffsetMS)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
            this.CausedByTimeout = causedByTimeout;
            this.EventOffsetMS = eventOffsetMS;
        }

        /// <summary>
        /// Used when the change also reports the question being left and a forced answer type.
        /// </summary>
        public StageEventArgs(QuestionStage oldValue, QuestionStage newValue, bool causedByTimeout, Question oldQuestion, StageChangeForcedAnswerType forcedAnswerType, int eventOffsetMS)
        {
            this.OldValue = oldValue;
            this.NewValue = newValue;
            this.CausedByTimeout = causedByTimeout;
            this.OldQuestion = oldQuestion;
            this.ForcedAnswerType = forcedAnswerType;
            this.EventOffsetMS = eventOffsetMS;
        }

    }
}
