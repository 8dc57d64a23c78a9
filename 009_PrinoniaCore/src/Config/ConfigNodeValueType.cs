/*
 * Value kinds for a config node's Type; numbering starts at 1, so the default value 0 names no
 * member.
 */
namespace Prinonia.Core.Config
{
    public enum ConfigNodeValueType
    {
        Boolean = 1,
        Number = 2,
        String = 3,
        List = 4,
        Enum = 5,
        Color = 6,
        Path = 7,
        Password = 8,
        Font = 9
    }
}
