/*
 * Exception type that only passes a message, and optionally an inner exception, to Exception.
 */
using System;

namespace Prinonia.Core
{
    public class ConfigFileNotFoundException : Exception
	{
		public ConfigFileNotFoundException(string msg) : base(msg) { }

		public ConfigFileNotFoundException(string msg, Exception innerException) : base(msg, innerException) { }
	}
}
