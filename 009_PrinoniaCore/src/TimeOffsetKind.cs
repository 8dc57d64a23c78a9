/*
 * Kinds of time offset: unspecified, from the beginning, or from the end.
 */
namespace Prinonia.Core
{
    public enum TimeOffsetKind
    {
        Unspecified = 0,
        Beginning = 1,
        End = 2,
    }
}
