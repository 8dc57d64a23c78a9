namespace Prinonia.Polygraph.UserInterface
{
    /// <summary>
    /// Represents the current state of a user interface text element.
    /// </summary>
    public class UserInterfaceTextElementSnapshot : UserInterfaceElementSnapshot<ITextElementKey, string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UserInterfaceTextElementSnapshot"/> class, using the specified key and text.
        /// </summary>
        /// <param name="key">Specifies the unique key of the user interface text element.</param>
        /// <param name="text">Specifies the text of the snapshot.</param>
        public UserInterfaceTextElementSnapshot(ITextElementKey key, string text)
            : base(key, text)
        {
        }
    }
}
