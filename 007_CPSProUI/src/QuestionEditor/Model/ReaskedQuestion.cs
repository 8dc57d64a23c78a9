/*
 * Creates a question that copies another question's content and keeps a link back to that
 * question.
 */
using System;

namespace CPSProUI.QuestionEditor.Model
{
    public class ReaskedQuestion : Question
    {
        public ReaskedQuestion(Question original)
        {
            if (original == null)
                throw new ArgumentNullException();

            Original = original;

            Answer = original.Answer;
            Label = original.Label;
            // Goes through the Rtf setter, so Text is rebuilt from the RTF. ID is not copied and
            // stays empty.
            Rtf = original.Rtf;
            Type = original.Type;
            Media = original.Media;
        }

        public Question Original { get; private set; }
        public string OriginalID => Original.ID;
    }
}
