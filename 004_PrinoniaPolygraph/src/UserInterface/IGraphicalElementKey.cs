/*
 * Identifies a graphical display element by numeric id and name.
 */
namespace Prinonia.Polygraph.UserInterface
{
    public interface IGraphicalElementKey
    {
        int Id { get; }

        string Name { get; }
    }
}
