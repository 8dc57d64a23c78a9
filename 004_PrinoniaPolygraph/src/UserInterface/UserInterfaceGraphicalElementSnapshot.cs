namespace Prinonia.Polygraph.UserInterface
{
    /// <summary>
    /// Represents the current state of a user interface graphical element.
    /// </summary>
    public class UserInterfaceGraphicalElementSnapshot : UserInterfaceElementSnapshot<IGraphicalElementKey, IGraphicalElementState>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserInterfaceGraphicalElementSnapshot"/> class, using the specified key and state.
        /// </summary>
        /// <param name="key">Specifies the unique key of the user interface graphical element.</param>
        /// <param name="state">Specifies the state of the user interface graphical element.</param>
        public UserInterfaceGraphicalElementSnapshot(IGraphicalElementKey key, IGraphicalElementState state)
            : base(key, state)
        {
        }
    }
}
