/*
 * Display side that is given a question source and told questions changed.
 */
namespace WpfChart
{
    public interface IDisplayQuestions
    {
        IQuestionSource QuestionSource { get; }

        void SetQuestionSource(IQuestionSource source);

        void QuestionsUpdated();
    }
}
