namespace Prinonia.Core.Config
{
    /// <summary>
    /// Access to the active configuration by node path (implemented by the UI's active config provider).
    /// </summary>
    public interface IConfigProvider
    {
        object GetValue(string path);
        void SetValue(string path, object value);
        IConfigNode[] GetChildren();
        IConfigNode GetNode(string path);
        IConfigNode CreateNewConfigNode(string path);
    }
}
