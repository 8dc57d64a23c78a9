/*
 * Identifies a text display element by numeric id and name.
 */
namespace Prinonia.Polygraph.UserInterface
{
    public interface ITextElementKey
    {
        int Id { get; }

        string Name { get; }
    }
}
