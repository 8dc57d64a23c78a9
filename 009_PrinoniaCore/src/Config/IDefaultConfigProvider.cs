namespace Prinonia.Core.Config
{
    /// <summary>
    /// A provider of a default configuration from an in memory source.
    /// </summary>
    public interface IDefaultConfigProvider
    {
        /// <summary>
        /// Gets the default configuration
        /// </summary>
        /// <returns>The default configuration</returns>
        IConfig GetDefaultConfig();
    }
}
