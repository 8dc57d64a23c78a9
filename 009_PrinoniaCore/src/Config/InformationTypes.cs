/*
 * Builds a name-keyed lookup of InformationType restrictions from the "infotypes" child of a
 * config, given directly or taken from a user profile. Each child of that node is parsed by
 * InformationType.FromConfigNode. Children that give null are logged as warnings, and ones that
 * throw are logged as errors and skipped, so construction does not fail on bad entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NLog;

namespace Prinonia.Core.Config
{
	/// <summary>
	/// A container class for InformationType entities, with initialization methods
	/// for reading config files
	/// </summary>
	public class InformationTypes
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();

		private const string NOD_USERCONFIG_INFOTYPES = "infotypes";

		private readonly Dictionary<string, InformationType> m_types;

		public InformationTypes(IConfig config)
		{
			m_types = InitializeInfoTypes(config);
		}

		public InformationTypes(IUserProfile profile)
		{
			m_types = InitializeInfoTypes(profile.Config);
		}

		private static Dictionary<string, InformationType> InitializeInfoTypes(IConfig config)
		{
			var defs = new Dictionary<string, InformationType>();
			try
			{
				var node = config.GetNode(NOD_USERCONFIG_INFOTYPES);

				if (node != null)
				{
					foreach (IConfigNode child in node.Children)
					{
						try
						{
							InformationType infoType = InformationType.FromConfigNode(child);

							if (infoType != null)
							{
								// Dictionary.Add throws on a repeated name, which the inner catch
								// logs. The first definition with that name is kept.
								defs.Add(infoType.Name, infoType);
							}
							else
							{
								logger.Warn("InformationType \"" + child.Name
									+ "\" was ignored because no type information was specified");
							}
						}
						catch (Exception ex)
						{
							logger.Error(ex, "Unable to initialize InformationType \"" + child.Name + "\"");
						}
					}

					return defs;
				}
			}
			catch (Exception ex)
			{
				logger.Error(ex, "An error occurred while loading InformationTypes from the provided user Config");
			}

			// Reached when the "infotypes" node is missing or the outer block threw. Callers
			// always get an empty dictionary rather than null.
			return new Dictionary<string, InformationType>();
		}

		/// <summary>
		/// Returns each stored type as an array
		/// </summary>
		/// <returns></returns>
		public InformationType[] GetTypes()
		{
			return m_types.Values.ToArray();
		}

		public InformationType GetType(string name)
		{
			if (m_types.ContainsKey(name))
			{
				return m_types[name];
			}
			else
			{
				return null;
			}
		}


		public IComparable TargetFriendlyID
		{
			get { return "InformationTypes"; }
		}
	}

}
