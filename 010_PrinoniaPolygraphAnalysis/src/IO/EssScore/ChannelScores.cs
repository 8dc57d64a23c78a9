/*
 * ChannelScores holds one question's label and three integer channel scores; Total is recomputed
 * on each read as their sum, e.g. 2, -1 and 0 give 1. EssSerializableObject carries no state.
 */
using Prinonia.Core.IO;

namespace Prinonia.Polygraph.Analysis.IO.EssScore
{
    public class ChannelScores
    {
        public string QuestionLabel { get; set; }
        public int Eda { get; set; }
        public int Cardio { get; set; }
        public int Respiration { get; set; }
        public int Total { get { return (Eda + Cardio + Respiration); } }

        public ChannelScores()
        {
            
        }

        public ChannelScores(int eda, int cardio, int respiration)
        {
            Eda = eda;
            Cardio = cardio;
            Respiration = respiration;
        }
    }

    public class EssSerializableObject
    {
        public EssSerializableObject()
        {
            
        }
    }
}
