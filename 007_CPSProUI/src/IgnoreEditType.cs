/*
 * Numbered from 1, so a default zero value matches no member.
 */
namespace CPSProUI
{
    public enum IgnoreEditType
    {
        Segment = 1,
        Question = 2,
        Channel = 3,
    }
}
