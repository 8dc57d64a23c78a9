using System.Collections;
using System.Collections.Generic;

namespace Prinonia.Core
{
	/// <summary>
	/// This classs can be used to validate a set of string values against a list of
	/// allowed values.
	/// </summary>
	public class EnumRestriction : IEnumerable<KeyValuePair<string, int>>
	{
		private readonly Dictionary<int, string> _reverseMap;
		private readonly Dictionary<string, int> _map;

		/// <summary>
		/// Values are lower-cased and numbered from 1 in the order given, so 0 is never a valid
		/// code. A duplicate after case folding makes Add throw ArgumentException.
		/// </summary>
		public EnumRestriction(IEnumerable<string> allowedValues)
		{
			_map = new Dictionary<string, int>();
			_reverseMap = new Dictionary<int, string>();

			foreach (var s in allowedValues)
			{
				var key = s.ToLowerInvariant();

				var value = _map.Count + 1;

				_map.Add(key, value);
				_reverseMap.Add(value, key);
			}
		}

		/// <summary>
		/// This method checks a string value against an allowed set of values.
		/// </summary>
		/// <param name="value">Value to check.</param>
		/// <returns>True if the value matched one of the allowed values, otherwise false.</returns>
		public bool IsValid(string value)
		{
			if (value == null)
				return false;

			// The match is case-insensitive because keys were stored lower-cased.
			return _map.ContainsKey(value.ToLowerInvariant());
		}

		/// <summary>
		/// This method checks a integer value against an allowed set of values.
		/// </summary>
		/// <param name="value">Value to check.</param>
		/// <returns>True if the value matched one of the allowed values, otherwise false.</returns>
		public bool IsValid(int value)
		{
			return _reverseMap.ContainsKey(value);
		}

		/// <summary>
		/// No lower-casing happens here, so the key must already be lower case or a
		/// KeyNotFoundException is thrown.
		/// </summary>
		public int this[string key] => _map[key];

		public string this[int key] => _reverseMap[key];

		/// <summary>
		/// Enumeration order is the Dictionary's, which is not guaranteed to follow insertion
		/// order.
		/// </summary>
		public IEnumerator<KeyValuePair<string, int>> GetEnumerator()
		{
			return _map.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _map.GetEnumerator();
		}
	}
}
