using System;

namespace Usb
{
	/// <summary>
	/// Exception raised for errors while working with HID devices.
	/// </summary>
	public class HIDException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="HIDException"/> class.
		/// </summary>
		public HIDException(string message) : base(message)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="HIDException"/> class.
		/// </summary>
		public HIDException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
