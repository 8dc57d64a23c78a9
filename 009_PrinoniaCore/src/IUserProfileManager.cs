using System.Runtime.CompilerServices;

namespace Prinonia.Core
{
    public interface IUserProfileManager
    {
        /// <summary>
        /// The current profile
        /// </summary>
        UserProfile CurrentProfile
        {
            get;
        }

        /// <summary>
        /// Selects the specified user profile. Profile will be created if it does not already exist.
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        UserProfile SelectProfile(UserProfile profile);

        /// <summary>
        /// Selects the specified user profile, creating it if it does not already exist.
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        UserProfile SelectProfile(string profile);

        /// <summary>
        /// Returns the specified user profile, or null if the profile does not exist
        /// </summary>
        /// <param name="profileId"></param>
        /// <returns></returns>
        UserProfile GetProfile(string profileId);

        /// <summary>
        /// Returns true if the specified user exists
        /// </summary>
        /// <param name="profileId"></param>
        /// <returns></returns>
        bool HasProfile(string profileId);

        /// <summary>
        /// Gets all valid profile IDs (folder names) within the default profiles dir
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string[] GetProfileIDs();

        /// <summary>
        /// Gets all user profiles
        /// </summary>
        /// <returns></returns>
        UserProfile[] GetProfiles();

        /// <summary>
        /// Gets all user profiles in a specified folder location and creates new instances
        /// </summary>
        /// <param name="path"></param>
        /// <param name="profileUpgradeConfigTransformer"></param>
        /// <returns></returns>
        UserProfile[] GetProfilesInFolder(string path, Config.IConfigUpgradeTransformer profileUpgradeConfigTransformer);

        /// <summary>
        /// Creates a new instances of the user profile
        /// </summary>
        /// <returns></returns>
        UserProfile CreateNewProfile();

        string GetProfilesDir();
    }
}
