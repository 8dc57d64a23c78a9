/*
 * Named states that can be set on graphical elements; each one is a static instance with an id and
 * a name.
 */
using Prinonia.Polygraph.UserInterface;

namespace Prinonia.Polygraph.Elite.UserInterface
{
    public class GraphicalElementState : UserInterfaceElementKeyEnum<GraphicalElementState>, IGraphicalElementState
    {
        public static GraphicalElementState Disabled = new GraphicalElementState(0, "Disabled");
        public static GraphicalElementState Enabled = new GraphicalElementState(1, "Enabled");
        /// <summary>
        /// Ids repeat: 1 is used by Enabled, Mechanical and Conductance, and 2 by Electronic and
        /// Resistance, so the id alone doesn't tell these states apart.
        /// </summary>
        public static GraphicalElementState Mechanical = new GraphicalElementState(1, "Mechanical");
        public static GraphicalElementState Electronic = new GraphicalElementState(2, "Electronic");
        public static GraphicalElementState Conductance = new GraphicalElementState(1, "Conductance");
        public static GraphicalElementState Resistance = new GraphicalElementState(2, "Resistance");
        public static GraphicalElementState Error = new GraphicalElementState(3, "Error");

        public GraphicalElementState(int id, string name) : base(id, name) { }
    }
}
