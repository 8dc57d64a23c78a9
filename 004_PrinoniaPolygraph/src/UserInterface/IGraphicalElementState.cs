/*
 * A state applied to a graphical element, given by id and name.
 */
namespace Prinonia.Polygraph.UserInterface
{
    public interface IGraphicalElementState
    {
        int Id { get; }

        string Name { get; }
    }
}
