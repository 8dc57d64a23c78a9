using DNQ.Events;
using NLog;
using Prinonia.Core.Config;
using Prinonia.Core.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.IO;
using ILogger = NLog.ILogger;

namespace Prinonia.Core
{
	/// <summary>
	/// The profile manager keeps track of the different user profiles sessions the
	/// user may be, using multiple users on the same machine.
	/// </summary>
	public class UserProfileManager : IUserProfileManager
	{
		private static readonly NLog.ILogger logger = LogManager.GetCurrentClassLogger();

		public IWeakEventSource CurrentProfileChangedNotifier => _currentProfileChangedNotifier;

		public static readonly string CurrentProfileChangedEvent = "Prinonia.Core.UserProfile.CurrentProfileChangedEvent";

		private readonly IFileSystem _fileSystem;
		private readonly string _defaultLanguage;
		private readonly string _profilesDir;
		private Dictionary<string, UserProfile> m_profiles = new Dictionary<string, UserProfile>();
		private readonly Func<Stream> _defaultConfigStreamProvider;
		private readonly IConfigUpgradeTransformer _configUpgradeTransformer;
		private UserProfile _mCurrentProfile = null;
		private readonly WeakNotifier _currentProfileChangedNotifier;

		/// <summary>
		/// The profiles folder is created here if it is absent, so later enumeration of it does not
		/// throw.
		/// </summary>
		public UserProfileManager(IFileSystem fileSystem, string profilesPath, string defaultLanguage, Func<Stream> defaultConfigStreamProvider, IConfigUpgradeTransformer configUpgradeTransformer)
		{
			_fileSystem = fileSystem;
			_currentProfileChangedNotifier = new WeakNotifier();
			_profilesDir = profilesPath;
			_defaultLanguage = defaultLanguage;
			_defaultConfigStreamProvider = defaultConfigStreamProvider;
			_configUpgradeTransformer = configUpgradeTransformer;

			if (!_fileSystem.DirectoryExists(_profilesDir))
				_fileSystem.CreateDirectory(_profilesDir);
		}

		/// <summary>
		/// The currently active User Profile.
		/// </summary>
		public UserProfile CurrentProfile
		{
			get
			{
				// Reading CurrentProfile with nothing selected picks the first profile listed,
				// creating a new profile if the folder is empty, and raises the change event.
				if (_mCurrentProfile == null)
					SelectProfile(DefaultProfile);

				return _mCurrentProfile;
			}
		}

		/// <summary>
		/// Set the currently active user profile to the specified profile.
		/// </summary>
		/// <param name="profile">The UserProfile to set as active.</param>
		/// <returns>
		/// The new active UserProfile object.  This is the same as the one 
		/// passed in as a parameter.
		/// </returns>
		public UserProfile SelectProfile(UserProfile profile)
		{
			var old = _mCurrentProfile;

			_mCurrentProfile = profile;
			// The legacy message file is rewritten on every selection, overwriting any copy
			// already in the profile's cps4 folder.
			CreateCPSMessageFile(GetProfilesDir(), profile.ProfileID);

			// Sets the variable for the whole process; any native code started after this sees the
			// newly selected profile's cps4 folder.
			Environment.SetEnvironmentVariable("CPS4_ROOT", Path.Combine(_mCurrentProfile.ProfileDir, "cps4"));

			// Listeners receive the previous profile, which is null on the first selection.
			NotifyCurrentProfileChangedEvent(old);

			return profile;
		}

		/// <summary>
		/// Set the currently active UserProfile to the profile specified by id.
		/// </summary>
		/// <param name="profile">The id of the profile to make active.</param>
		/// <exception cref="UserProfileNotFoundException">
		/// Thrown if the specified profile is not found in the profiles folder.
		/// </exception>
		/// <returns>
		/// The new active UserProfile object.
		/// </returns>
		public UserProfile SelectProfile(string profile)
		{
			// GetProfile throws for a missing profile and never returns null, so the check below
			// does not run for a missing folder.
			UserProfile profileObject = GetProfile(profile);

			if (profileObject == null)
				throw new UserProfileNotFoundException(String.Format("The profile {0} was not found.", profile));

			return SelectProfile(profileObject);
		}

		/// <summary>
		/// Get the UserProfile object representing the specified user profile.
		/// </summary>
		/// <param name="profileId">The ID of the profile to get.</param>
		/// <exception cref="UserProfileNotFoundException">
		/// Thrown if the specified profile is not found in the profiles folder.
		/// </exception>
		/// <returns>
		/// The UserProfile object for the specified profile.
		/// </returns>
		public UserProfile GetProfile(string profileId)
		{
			// profileId is joined to the folder unchecked, so a rooted or ".." id resolves outside
			// the profiles folder.
			var profileDir = Path.Combine(GetProfilesDir(), profileId);

			if (_fileSystem.DirectoryExists(profileDir))
			{
				var configFilePath = Path.Combine(profileDir, "config.xml");
				if (_fileSystem.FileExists(configFilePath))
				{
					//Only create a new dummy instance if one doesn't exist already
					//of this profile
					if (m_profiles.ContainsKey(profileId))
						return m_profiles[profileId];
					else
					{
						// The profile is cached only after its config loads; a failing config
						// throws and leaves nothing cached, so the next call retries.
						var config = new Config.Config(_fileSystem, _fileSystem.OpenFile(configFilePath, FileMode.Open, FileAccess.Read, FileShare.Read), configFilePath, _configUpgradeTransformer);
						var profile = new UserProfile(profileId, profileDir, config);
						m_profiles.Add(profileId, profile);
						return profile;
					}
				}
				else
					throw new ConfigFileNotFoundException(String.Format("config file not found for profile {0}", profileId));
			}
			else
				throw new UserProfileNotFoundException(String.Format("User profile {0} does not exist", profileDir));
		}

		/// <summary>
		/// Determines whether the specified profile exists.
		/// </summary>
		/// <param name="profileId">The profile id.</param>
		/// <returns>
		///   <c>true</c> if the specified profile exists; otherwise, <c>false</c>.
		/// </returns>
		public bool HasProfile(string profileId)
		{
			var profileDir = Path.Combine(GetProfilesDir(), profileId);
			return _fileSystem.DirectoryExists(profileDir);
		}

		/// <summary>
		/// Get a list of User Profiles currently on file, and create a default, new profile 
		/// if none exists.
		/// </summary>
		/// <remarks>
		/// The profile directory, by default, is in the shared portion of the CPS install.
		/// This allows multiple users on the same machine to have their own profiles but
		/// have a common place to get them.
		/// </remarks>
		/// <returns>The list of profile IDs.</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string[] GetProfileIDs()
		{
			// Every subfolder counts as a profile ID, including ones without a config.xml;
			// GetProfile throws for those.
			var names = _fileSystem.EnumerateDirectories(GetProfilesDir(), "*").Select(Path.GetFileName).ToArray();

			if (names.Length == 0)
			{
				// Listing an empty profiles folder creates a profile on disk as a side effect.
				var profile = CreateNewProfile();
				return new string[] { profile.ProfileID };
			}
			else
				return names;
		}

		/// <summary>
		/// Gets the profiles.
		/// </summary>
		/// <returns></returns>
		public UserProfile[] GetProfiles()
		{
			var names = GetProfileIDs();
			var profiles = new List<UserProfile>();

			foreach (var profileId in names)
			{
				try
				{
					var profile = GetProfile(profileId);
					profiles.Add(profile);
				}
				catch (Exception ex)
				{
					// A profile that fails to load is logged and left out, so the result can be
					// shorter than GetProfileIDs or empty.
					logger.Warn("Unable to load profile {0}: {1}", profileId, ex.Message);
				}
			}

			return profiles.ToArray();
		}

		
		/// <summary>
		/// Gets the profiles in folder.
		/// </summary>
		/// <returns></returns>
		public UserProfile[] GetProfilesInFolder(string path,IConfigUpgradeTransformer profileConfigUpdateTransformer )
		{
			if (!_fileSystem.DirectoryExists(path))
				return new UserProfile[0];
			var names = _fileSystem.EnumerateDirectories(path, "*").Select(Path.GetFileName).ToArray();

			var profiles = new List<UserProfile>();

			foreach (var profileId in names)
			{
				try
				{
					var profileDir = Path.Combine(path, profileId);
					if (_fileSystem.DirectoryExists(profileDir))
					{
						var configFilePath = Path.Combine(profileDir, "config.xml");
						if (_fileSystem.FileExists(configFilePath))
						{
							// Profiles read from another folder are neither cached nor registered,
							// and each call builds fresh instances.
							var config = new Config.Config(_fileSystem, _fileSystem.OpenFile(configFilePath, FileMode.Open, FileAccess.Read, FileShare.Read), configFilePath, profileConfigUpdateTransformer);
							var profile = new UserProfile(profileId, profileDir, config);
							profiles.Add(profile);
						}
					}
				}
				catch (Exception ex)
				{
					logger.Warn(ex, "An unexpected error occured while attempting to load user profile {0}", profileId);
				}
			}

			return profiles.ToArray();
		}


		/// <summary>
		/// Create a new user profile using the default settings.
		/// </summary>
		/// <remarks>
		/// The default profile is generated based on the Default Profile Settings in config.xml.
		/// </remarks>
		/// <returns>
		/// The newly created UserProfile object.
		/// </returns>
		public UserProfile CreateNewProfile()
		{
			var profilesDir = GetProfilesDir();
			var profileId = Guid.NewGuid().ToString();
			UserProfile profile = null;
			try
			{
				var config = CreateDefaultConfig(profilesDir, profileId);

				var profileDir = Path.Combine(GetProfilesDir(), profileId);

				profile = new UserProfile(profileId, profileDir, config);
				// Registered before the message file is written, so a failure there still leaves a
				// usable profile.
				m_profiles.Add(profileId, profile);
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "Unable to create new profile {0}: {1}", profileId, ex.Message);

				// Any failure while writing the config is rethrown as a general exception, and the
				// half-made profile folder is left on disk.
				throw new Exception("Error creating default profile", ex);
			}

			try
			{
				// A failure to write the message file is logged and does not fail profile
				// creation.
				CreateCPSMessageFile(profilesDir, profileId);
			}
			catch (Exception ex)
			{
				logger.Warn(ex, "An unexpected error occured while attempting to create the legacy CPS messages for a new user profile");
			}

			return profile;
		}

		private IConfig CreateDefaultConfig(string profilesDir, string profileId)
		{
			var profileDir = Path.Combine(profilesDir, profileId);
			_fileSystem.CreateDirectory(profileDir);

			var configFilePath = Path.Combine(profileDir, "config.xml");

			var config = GetDefaultConfig(configFilePath);

			var language = _defaultLanguage;
			// A null default language leaves whatever language the default config already holds.
			if (language != null)
				config.SetString("ui-flags.language", language);

			config.Save();
			return config;
		}

		/// <summary>
		/// Ensures that the legacy CPS file MESSAGES.CPS exists on the disk.
		/// </summary>
		/// <remarks>
		/// This is required as there remains some legacy code lying around that expects this file to exist on the disk.
		/// </remarks>
		/// <param name="profilesDir">The profiles dir.</param>
		/// <param name="profileId">The profile id.</param>
		private void CreateCPSMessageFile(string profilesDir, string profileId)
		{
			// If the resource is not embedded, nothing is written and no error is raised.
			var resourceStream = Assembly.GetAssembly(typeof(UserProfile)).GetManifestResourceStream("Prinonia.Core.resources.MESSAGES.CPS");

			if (resourceStream != null)
			{
				using (resourceStream)
				{
					var profileMessagesDir = Path.Combine(profilesDir, profileId, "cps4");

					_fileSystem.CreateDirectory(profileMessagesDir);

					var profileMessageFilePath = Path.Combine(profileMessagesDir, "MESSAGES.CPS");
					// FileMode.Create truncates any existing file before the copy.
					using (Stream s = _fileSystem.OpenFile(profileMessageFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
					{
						var b = new byte[1024];
						var count = -1;
						while ((count = resourceStream.Read(b, 0, 1024)) != 0)
							s.Write(b, 0, count);

						s.Close();
					}

					resourceStream.Close();

					// Access is widened after the write so the file stays usable by the other
					// users sharing the machine.
					_fileSystem.SetFullAccess(profileMessageFilePath);
				}
			}
		}

		/// <summary>
		/// Gets the default config for this user profile manager.
		/// </summary>
		/// <param name="configFilePath">The full path to use for the configuration file.</param>
		/// <returns>The config file, with the path specified.</returns>
		public IConfig GetDefaultConfig(string configFilePath)
		{
			// The stream is disposed when this returns, so Config must read everything it needs
			// during construction.
			using (var defaultConfigStream = _defaultConfigStreamProvider())
				return new Config.Config(_fileSystem, defaultConfigStream, configFilePath, _configUpgradeTransformer);
		}

		/// <summary>
		/// Get the directory for user profiles.
		/// </summary>
		/// <returns>The fully qualified path to the directory</returns>
		public string GetProfilesDir()
		{
			return _profilesDir;
		}

		internal UserProfile DefaultProfile
		{
			get
			{
				var names = GetProfileIDs();
				// GetProfileIDs never returns an empty array, so index 0 is present; that profile
				// may still fail to load and throw.
				return GetProfile(names[0]);
			}
		}

		protected void NotifyCurrentProfileChangedEvent(UserProfile old)
		{
			_currentProfileChangedNotifier.RaiseProfileChanged(old);
		}

		private class WeakNotifier : WeakEventSource
		{
			public WeakNotifier() : base(new string[] { CurrentProfileChangedEvent })
			{
			}

			public void RaiseProfileChanged(UserProfile oldProfile)
			{
				// Index 0 is the only event name registered in the constructor above.
				InvokeListenersForWeakEvent(0, new WeakEventArgs(oldProfile, CurrentProfileChangedEvent));
			}
		}
	}

	/// <summary>
	/// Represents a specific instance of a user profile.
	/// </summary>
	public class UserProfile : IUserProfile
	{
		internal UserProfile(string profileId, string profileDir, IConfig config)
		{
			ProfileDir = profileDir;
			ProfileID = profileId;
			Config = config;
		}

		/// <summary>
		/// Gets the configuration database.
		/// </summary>
		public IConfig Config { get; }

		/// <summary>
		/// Returns The unique identifier for this user profile.
		/// </summary>
		public string ProfileID { get; }

		/// <summary>
		/// Gets or sets the user friendly name for this user profile.
		/// </summary>
		public string Name
		{
			get => Config?.ProfileName;
			// With a null Config the assignment is silently dropped and Name reads as null.
			set => Config?.SetProfileName(value);
		}

		/// <summary>
		/// Gets the full path to the configuration directory for this user profile.
		/// </summary>
		public string ProfileDir { get; }

		public void CopyConfigurationFrom(IConfig otherConfig)
		{
			Config.CopyFrom(otherConfig);
		}
	}
}
