/*
 * Exception thrown by GetProfile when a profile directory is missing, with a message and optional
 * inner exception.
 */
using System;

namespace Prinonia.Core
{
	public class UserProfileNotFoundException : Exception
	{
		public UserProfileNotFoundException(string msg) : base(msg)
		{
		}

		public UserProfileNotFoundException(string msg, Exception innerException) : base(msg, innerException)
		{
		}
	}
}
