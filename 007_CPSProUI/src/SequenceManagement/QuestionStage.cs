namespace CPSProUI.SequenceManagement
{
    using CPSCore.CPS;

    /// <summary>
    /// The order here follows a question's progress, from before it starts through to the end of
    /// the exam.
    /// </summary>
    public enum QuestionStage
    {
        Unknown,

        // The placeholder stage before the question even begins.
        None,

        // The beginning question lead-in occurring only once just for the first question of the exam.
        Begining,
        /// <summary>
        /// FirstOnset is separate from Onset so the first question can be handled on its own.
        /// </summary>
        FirstOnset,
        Onset,
        Offset,
        Answer,
        Wait,

        // The end of chart before last question.
        ChartEnded,

        // The end of the last question -- i.e. Reaction time.
        ExamEnded,
    }

    /// <summary>
    /// Empty and None are separate values: no forced answer as opposed to an answer of "none".
    /// </summary>
    public enum StageChangeForcedAnswerType
    {
        Empty,
        None,
        Yes,
        No
    }
}
