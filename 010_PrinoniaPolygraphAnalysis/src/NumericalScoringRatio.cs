/*
 * Holds a relevant and a comparison score with their labels and computes both ratios once, at
 * construction. Scores within 0.001 of each other count as equal and give both ratios as 1. A
 * denominator within 0.001 of zero gives positive infinity.
 */
using System;

namespace Prinonia.Polygraph.Analysis
{
    public class NumericalScoringRatio
    {
        /// <summary>
        /// A shared fixed instance, 50 to 100, exposed through MockRatio.
        /// </summary>
        private static readonly NumericalScoringRatio _mockRatio = 
            new NumericalScoringRatio("R", 50, "C", 100);

        public static NumericalScoringRatio MockRatio
        {
            get
            {
                return _mockRatio;
            }
        }

        public NumericalScoringRatio(string relevantLabel, double relevantScore, string comparisonLabel, 
            double comparisonScore)
        {
            RelevantScore = relevantScore;
            ComparisonScore = comparisonScore;
            RelevantLabel = relevantLabel;
            ComparisonLabel = comparisonLabel;
            ComputeRatio();
        }

        /// <summary>
        /// Example: 50 and 100 give RTCValue 0.5 and CTRValue 2. 0 and 4 give RTCValue 0 and
        /// CTRValue positive infinity. Two zeros hit the equal-scores branch first, so both ratios
        /// are 1.
        /// </summary>
        private void ComputeRatio()
        {
            // It is possible for any channel score to be set to 999. In which case the ratio will be meaningless.

            if (Math.Abs(RelevantScore - ComparisonScore) < 0.001)
            {
                RTCValue = 1;
                CTRValue = 1;
                HasEqualScores = true;
                return;
            }
            if (Math.Abs(ComparisonScore) > 0.001)
                RTCValue = RelevantScore / ComparisonScore;
            else
                RTCValue = double.PositiveInfinity;

            if (Math.Abs(RelevantScore) > 0.001)
                CTRValue = ComparisonScore / RelevantScore;
            else
                CTRValue = double.PositiveInfinity;

            HasEqualScores = false;
        }

        public double RTCValue { get; private set; }

        public double CTRValue { get; private set; }

        public string RelevantLabel { get; private set; }

        public string ComparisonLabel { get; private set; }

        public bool HasEqualScores { get; private set; }

        public double RelevantScore { get; private set; }

        public double ComparisonScore { get; private set; }

        public override string ToString()
        {
            return string.Format("{0:0.0}:{1:0.0}", RelevantScore, ComparisonScore);
        }
    }
}
