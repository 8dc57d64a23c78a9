/*
 * Kinds of score values: measurement variants, scores, ratios, and start and end times.
 */
namespace CPSProUI.Reporting.DataObjects
{
    using Prinonia.Polygraph.Analysis;

    public enum ScoreValueType
    {
        Measurement,
        RawMeasurement,
        RelativeMeasurement,
        Value,
        ZScore,
        Ratio,
        StartTime,
        EndTime,
        Ess
    }
}
