/*
 * Indexed store of question visuals, with add and an update notification.
 */
namespace WpfChart
{
    public interface IQuestionSource
    {
        int QuestionsCount { get; }

        QuestionVisual GetQuestion(int index);

        void AddQuestion(QuestionVisual question);

        void QuestionsUpdated();
    }
}
