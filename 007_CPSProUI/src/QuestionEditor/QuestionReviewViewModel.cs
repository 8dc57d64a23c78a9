/*
 * Holds the questions for the review screen, ordered by question type, along with question and
 * answer type providers that are filled when it is built. The constructor copies the given list
 * into a new collection and sorts it once by the fixed rank table; sorting happens only there.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CPSProUI.Providers;
using CPSProUI.QuestionEditor.Model;

namespace CPSProUI.QuestionEditor
{
    public class QuestionReviewViewModel
    {
        private readonly QuestionTypesProvider _questionTypesProvider;
        private readonly AnswerTypesProvider _answerTypesProvider;

        public ObservableCollection<Question> Questions { get; private set; }
        /// <summary>
        /// Read from the current UI context on every get, not cached.
        /// </summary>
        public bool ContextHasSubject { get { return UIContext.CurrentContext.HasSubject; } }

        /// <summary>
        /// Rank of each question type, with the lowest shown first; keys have no spaces, so types
        /// are looked up with their spaces removed.
        /// </summary>
        private readonly Dictionary<String, int> m_sortedOrder = new Dictionary<string, int>()
        {
            {"Relevant", 0},
            {"SacrificeRelevant", 1},
            {"Control", 2},
            {"Neutral", 3},
            {"Symptomatic", 4},
            {"Other", 5},
            {"StartOfChart", 6},
            {"EndOfChart", 7},
            {"Unknown", 8}
        };

        public QuestionReviewViewModel() : this(null)
        {

        }

        public QuestionReviewViewModel(IList<Question> questions)
        {
            _answerTypesProvider = new AnswerTypesProvider();
            _answerTypesProvider.FillTypes();

            _questionTypesProvider = new QuestionTypesProvider();
            _questionTypesProvider.FillTypes();

            // A null list gives an empty collection with nothing to sort.
            if (questions == null)
            {
                Questions = new ObservableCollection<Question>();
                return;
            }
            Questions = new ObservableCollection<Question>(questions);
            SortQuestionList();
        }

        private void SortQuestionList()
        {
            List<Question> sortedList = (from l in Questions select l).ToList();
            // List.Sort is not stable, so questions of the same type may not keep their original
            // order.
            sortedList.Sort(SortDelegate);
            // Replaces Questions with a new collection; this happens only in the constructor,
            // before anything can read the property.
            Questions = new ObservableCollection<Question>(sortedList);
        }

        private int SortDelegate(Question a, Question b)
        {
            if (a == null || b == null)
            {
                return -99;
            }
            
            //sorted order
            int aOrder = m_sortedOrder[a.Type.Replace(" ", string.Empty).Trim()];
            int bOrder = m_sortedOrder[b.Type.Replace(" ", string.Empty).Trim()];

            //aOrder is sorted higher, return 1
            if (aOrder > bOrder)
            {
                return 1;
            }

            // bOrder is sorted higher, return -1
            if (bOrder > aOrder)
            {
                return -1;
            }

            return 0;
        }

        public QuestionTypesProvider QuestionTypes
        {
            get { return _questionTypesProvider; }
        }

        public AnswerTypesProvider AnswerTypes
        {
            get { return _answerTypesProvider; }
        }
    }
}
