/*
 * Identifies a display input event by numeric id and name.
 */
namespace Prinonia.Polygraph.UserInterface
{
    public interface IInputEventKey
    {
        int Id { get; }

        string Name { get; }
    }
}
