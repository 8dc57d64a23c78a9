using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Usb
{
	/// <summary>
	/// Exposes code that was useful during debugging, such as obtaining a more detailed
	/// string to accompany exception messages.
	/// </summary>
	public static class Debugging
	{
		/// <summary>
		/// Obtains the Windows Get LastError Message - designed for use in exceptions,
		/// but can be used for any purpose.
		/// </summary>
		/// <param name="functionName">
		/// The name of the API funtion that caused the exception - the same message
		/// will be displayed as the prefix of the Get LastError Message.
		/// Optional (may be null)
		/// </param>
		/// <returns>The detailed string.</returns>
		public static string ResultOfAPICall(string functionName)
		{
			// Holds the system message text; 1024 matches the size passed to FormatMessage.
			StringBuilder message = new StringBuilder(1024);

			// Read before any other native call, because FormatMessage can itself change the
			// thread's last error.
			int lastError = Marshal.GetLastWin32Error();

			Native.Windows.FormatMessage(
					(uint)Native.Windows.FormatMessageFlags.FORMAT_MESSAGE_FROM_SYSTEM,
					IntPtr.Zero, lastError, 0, message, 1024, IntPtr.Zero);

			// Inserted at position 0 in reverse order, so the result reads "\r\n[Native:
			// HidD_GetFeature] ==> " followed by the system text.
			message.Insert(0, "] ==> ");
			message.Insert(0, functionName);
			message.Insert(0, "\r\n[Native: ");

			return message.ToString();

		}
	}
}
