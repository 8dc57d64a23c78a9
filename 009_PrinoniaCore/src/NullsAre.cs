/*
 * Option for whether nulls count as different or as equal.
 */
namespace Prinonia.Core
{
    public enum NullsAre
    {
        Different = 0,
        Equal = 1,
    }
}
