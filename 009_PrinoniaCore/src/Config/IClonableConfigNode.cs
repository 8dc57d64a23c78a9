namespace Prinonia.Core.Config
{
    /// <summary>
    /// Internal so only this assembly can ask a node for a deep copy; the copy must not share
    /// children with the source.
    /// </summary>
    internal interface IClonableConfigNode
    {
        /// <summary>
        /// Node should deep clone itself, with a _new_ parent
        /// </summary>
        /// <returns></returns>
        IConfigNode CloneNode();
    }
}
