/*
 * Groups spot scores by label. SpotScoreContainer maps each label to one SpotScores, which keeps
 * every score added under that label in insertion order. Callers read the groups back through
 * SpotScoreStores and sum each group's Scores themselves.
 */
using System.Collections.Generic;
using System.Linq;

namespace Prinonia.Polygraph.Analysis.IO.EssScore
{
    namespace EssSpotScoreData
    {
        public class SpotScoreContainer
        {
            private Dictionary<string, SpotScores> m_SpotScoreStores;

            public SpotScoreContainer()
            {
                m_SpotScoreStores = new Dictionary<string, SpotScores>();
            }

            /// <summary>
            /// The first score for a label creates its store and later scores are appended to it; a
            /// null label makes the Dictionary lookup throw ArgumentNullException.
            /// </summary>
            public void AddScore(string label, int score)
            {
                SpotScores store = null;
                if (m_SpotScoreStores.TryGetValue(label, out store))
                {
                    store.AddScore(score);
                }
                else
                {
                    m_SpotScoreStores.Add(label, new SpotScores(label, score));
                }
            }

            /// <summary>
            /// The list is collapsed to one entry, e.g. [2, -1] adds 1; an empty list adds 0.
            /// </summary>
            public void AddScore(string label, List<int> score)
            {
                AddScore(label, score.Sum());
            }



            /// <summary>
            /// returns the SpotScore object
            /// </summary>
            /// <param name="label"></param>
            /// <returns></returns>
            private SpotScores GetStore(string label)
            {
                SpotScores store = null;
                if (m_SpotScoreStores.TryGetValue(label, out store))
                {
                    return store;
                }
                else
                {
                    return null; //not found
                }
            }

            /// <summary>
            /// SpotScores Container Iterator
            /// </summary>
            public IEnumerable<SpotScores> SpotScoreStores
            {
                // Stores come back in dictionary enumeration order, one per distinct label.
                get { return m_SpotScoreStores == null ? new SpotScores[] { } : m_SpotScoreStores.Values.AsEnumerable<SpotScores>(); }
            }
        }

        public class SpotScores
        {
            private string m_label; //spot label
            private List<int> m_scores; //each score for this spot - we use this to re-score the spot

            public SpotScores(string label, int score)
            {
                m_label = label;
                m_scores = new List<int>();
                m_scores.Add(score);
            }

            public void AddScore(int score)
            {
                m_scores.Add(score);
            }

            public string Label
            { get { return m_label; } }
            /// <summary>
            /// The scores come back in the order they were added, starting with the one passed to
            /// the constructor.
            /// </summary>
            public IEnumerable<int> Scores { get { return m_scores == null ? new List<int>() : m_scores.AsEnumerable<int>(); } }


        }
    }
}
