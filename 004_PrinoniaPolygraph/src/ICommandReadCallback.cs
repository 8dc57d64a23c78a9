/*
 * Delegate that IPolygraphCommand.Read calls with a command.
 */
namespace Prinonia.Polygraph
{
    public delegate void ICommandReadCallback(IPolygraphCommand command);
}
