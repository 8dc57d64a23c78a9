/*
 * Final calls a numerical scoresheet can carry, saved by name in its final-call attribute, plus
 * two score-accessor delegate types.
 */
using System.Collections.Generic;

namespace Prinonia.Polygraph.Analysis
{
    public enum NSFinalCall
    {
        DI = 0,
        NDI = 1,
        SR = 2,
        NSR = 3,
        CM = 4,
        Inconclusive = 5,
        NoOpinion = 6,
        NotScored = 7,
    }

    public delegate string ScoreGetter(Score window);

    public delegate IEnumerable<Score> ScoreListGetter(Channel channel);
}
