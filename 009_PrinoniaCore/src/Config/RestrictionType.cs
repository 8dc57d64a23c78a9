/*
 * Kinds of value restriction; None is 0, so it is the default.
 */
namespace Prinonia.Core.Config
{
    public enum RestrictionType
    {
        None,
        Pattern,
        Enumeration,
        BoundsConstraint
    }
}
