using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using NLog;

namespace Prinonia.Core.Config
{
	/// <summary>
	/// Container class for restriction/validation information defined in the 
	/// config file for a given InformationType.
	/// </summary>
	public class InformationType
	{
		private const string CONFIG_BASE = "base";
		private const string CONFIG_PATTERN = "pattern";
		private const string CONFIG_ENUM = "enumeration";
		private const string CONFIG_MIN_INCLUSIVE = "minInclusive";
		private const string CONFIG_MAX_INCLUSIVE = "maxInclusive";
		private const string CONFIG_NONE = "none";

		/// <summary>
		/// Creates a new InformationType based on a configuration setting.
		/// The setting name specifies the name of the information type, but
		/// this is based on the kind of restriction being provided by value.
		/// Acceptable restrictions include enums (providing a list option) and
		/// patterns (providing a regex).
		/// </summary>
		/// <param name="name">This is the name of the node that holds the restriction
		/// information.</param>
		/// <param name="type">The type of restriction. Must be either RestrictionType.Enumeration or RestrictionType.Pattern.
		/// If you have to use another RestrictionType, use another constructor.</param>
		/// <param name="value">The value of the restriction. Enums are comma-separated lists of values.
		/// Patterns are complete .NET regex expressions.</param>
		public InformationType(string name, RestrictionType type, string value)
		{
			// Only Enumeration and Pattern are allowed here. An invalid regex throws
			// ArgumentException, and a null value throws.
			if (type != RestrictionType.Enumeration && type != RestrictionType.Pattern)
			{
				throw new ArgumentException("Restriction type of '" + type.ToString()
					+ "' is not valid with this constructor.");
			}

			Name = name;
			Type = type;

			if (type == RestrictionType.Pattern)
			{
				Pattern = new Regex(value);
			}
			else if (type == RestrictionType.Enumeration)
			{
				string[] values = value.Split(',');
				Enum = new EnumRestriction(values);
			}
		}

		/// <summary>
		/// Creates a new InformationType of restriction type BoundsConstraint
		/// with an associated BoundsRestriction object defining the constraints.
		/// </summary>
		/// <param name="name">the name that the constraint will be usable under</param>
		/// <param name="bounds">The restriction information.</param>
		public InformationType(string name, BoundsRestriction bounds)
		{
			Name = name;
			Type = RestrictionType.BoundsConstraint;
			Bounds = bounds;
		}

		/// <summary>
		/// Creates an InformationType of the specified type. Not valid for
		/// BoundsConstraint types, Patterns, or Enumerations.
		/// </summary>
		/// <param name="name">Name of the restriction.</param>
		/// <param name="type">The type of restriction.</param>
		public InformationType(string name, RestrictionType type)
		{
			// Only RestrictionType.None is allowed with this constructor.
			if (type != RestrictionType.None)
			{
				throw new ArgumentException("Restriction type of " + type.ToString()
					+ " is not supported with this constructor.");
			}

			Name = name;
			Type = type;
		}

		public string Name
		{
			get;
			private set;
		}

		public RestrictionType Type
		{
			get;
			private set;
		}

		public Regex Pattern
		{
			get;
			private set;
		}

		public EnumRestriction Enum
		{
			get;
			private set;
		}

		public BoundsRestriction Bounds
		{
			get;
			private set;
		}

		/// <summary>
		/// Validates that the object passed in matches the validation rules.
		/// You must manually pass in an integer if the type is BoundsConstraint.
		/// Otherwise, strings can be passed in for all other types.
		/// If the type is anything else, ValidationException will be thrown.
		/// </summary>
		/// <returns></returns>
		public bool Validate(object value)
		{
			// Pattern and Enum are only set for their own restriction types; for other types they
			// stay null. A null value throws NullReferenceException for the Bounds and Pattern
			// cases.
			switch (Type)
			{
				case RestrictionType.BoundsConstraint:
					IComparable comp = value as IComparable;
					if (comp == null)
					{
						throw new ValidationException("value type must be IComparable", value.ToString());
					}
					return Bounds.IsInBounds(comp);
				case RestrictionType.Enumeration:
					if (value is int)
					{
						return Enum.IsValid((int)value);
					}
					else if (value is string)
					{
						return Enum.IsValid((string)value);
					}
					else
					{
						// we can't validate anything
						return false;
					}
				case RestrictionType.Pattern:
					// The pattern is used as given. It is matched anywhere in the text unless the
					// config pattern itself is anchored.
					return Pattern.IsMatch(value.ToString());
				case RestrictionType.None:
					return true;
				default:
					return false;
			}
		}

		public override string ToString()
		{
			return string.Format("Name: {0}, Type: {1}", Name, Type);
		}

		/// <summary>
		/// Creates a new InfoType from an IConfigNode that specifies 
		/// an 'infotype' from the user config.
		/// </summary>
		/// <param name="configNode"></param>
		/// <returns></returns>
		internal static InformationType FromConfigNode(IConfigNode configNode)
		{
			// Child names are matched with case, unlike node lookups elsewhere.
			Type baseType = null;
			string patternValue = null;
			string enumerationValue = null;
			int minInclusive = 0;
			// A missing minInclusive or maxInclusive defaults to 0, so a missing maximum gives the
			// range 0 to 0.
			int maxInclusive = 0;
			bool none = false;

			// determine the restriction type based on presence of child nodes
			foreach (IConfigNode subNode in configNode.Children)
			{
				switch (subNode.Name)
				{
					case CONFIG_BASE:
						switch ((string)subNode.Value)
						{
							case "string":
								baseType = typeof(string);
								break;
							case "int":
								baseType = typeof(int);
								break;
							case "list":
								baseType = typeof(List<>);
								break;
							default:
								throw new Exception("Type " + (string)subNode.Value + " is not supported");
						}
						break;
					case CONFIG_PATTERN:
						patternValue = (string)subNode.Value;
						break;
					case CONFIG_ENUM:
						enumerationValue = (string)subNode.Value;
						break;
					case CONFIG_MIN_INCLUSIVE:
						minInclusive = int.Parse(subNode.Value.ToString());
						break;
					case CONFIG_MAX_INCLUSIVE:
						maxInclusive = int.Parse(subNode.Value.ToString());
						break;
					case CONFIG_NONE:
						none = true;
						break;
					default:
						break;
				}
			}

			InformationType infoType = null;
			// For a string base type, a pattern takes priority over an enumeration, and an
			// enumeration over none. A string type with none of them, or a node with no base,
			// returns null.
			if (baseType == typeof(string))
			{
				if (patternValue != null)
				{
					infoType = new InformationType(configNode.Name, RestrictionType.Pattern, patternValue);
				}
				else if (enumerationValue != null)
				{
					infoType = new InformationType(configNode.Name, RestrictionType.Enumeration,
						enumerationValue);
				}
				else if (none)
				{
					infoType = new InformationType(configNode.Name, RestrictionType.None);
				}
			}
			else if (baseType == typeof(int))
			{
				BoundsRestriction restriction = new BoundsRestriction(minInclusive, maxInclusive);
				infoType = new InformationType(configNode.Name, restriction);
			}
			else if (baseType == typeof(List<>))
			{
				infoType = new InformationType(configNode.Name, RestrictionType.None);
			}

			return infoType;
		}

	}
}
