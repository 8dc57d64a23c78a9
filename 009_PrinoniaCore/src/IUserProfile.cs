using Prinonia.Core.Config;

namespace Prinonia.Core
{
    /// <summary>
    /// A single customizable profile for an application. This interface describes the components
    /// that a profile must contain.
    /// </summary>
    public interface IUserProfile
    {
        /// <summary>
        /// Gets a unique identifier for this profile
        /// </summary>
        string ProfileID
        {
            get;
        }

        /// <summary>
        /// Gets the name of this profile
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Gets the configuration object for this profile
        /// </summary>
        IConfig Config
        {
            get;
        }

        /// <summary>
        /// Gets the physical location where this profiles configuration file exists on disk.
        /// </summary>
        string ProfileDir
        {
            // Gives the folder that holds the profile's configuration file on disk.
            get;
        }

        /// <summary>
        /// Copies configuration information from the specified config to this profiles underlying configuration.
        /// </summary>
        /// <param name="otherConfig"></param>
        void CopyConfigurationFrom(IConfig otherConfig);
    }
}
