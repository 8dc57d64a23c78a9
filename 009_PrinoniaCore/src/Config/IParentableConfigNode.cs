namespace Prinonia.Core.Config
{
    /// <summary>
    /// Node should have access to be able to change its parent
    /// </summary>
    internal interface IParentableConfigNode
    {
        /// <summary>
        /// Internal so only this assembly can move a node between parents, keeping Parent and
        /// Children consistent.
        /// </summary>
        void SetParent(IConfigNode parent);
    }
}
