using System;
using System.Diagnostics.CodeAnalysis;

namespace Prinonia.Polygraph.Elite {
	/// <summary>Provides information about the display status.</summary>
	[SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
	[SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	[SuppressMessage("ReSharper", "MemberCanBeInternal")]
	internal class DisplayStatusEventArgs : PolygraphInstrumentDisplayStatus
	{
		/// <summary>Initialize an instance.</summary>
		/// <param name="isConnected">When <c>true</c> the display is connected or running.</param>
		/// <param name="mode">The desired display mode.</param>
		internal DisplayStatusEventArgs(bool isConnected, PolygraphInstrumentDisplayMode mode) {
			IsConnected = isConnected;
			Mode = mode;
		}

		/// <summary>Initialize an instance.</summary>
		/// <param name="isConnected">When <c>true</c> the display is connected or running.</param>
		internal DisplayStatusEventArgs(bool isConnected)
			: this(isConnected, PolygraphInstrumentDisplayMode.Other) { }

		/// <summary>
		/// Index of current screen.
		/// </summary>
		public int CurrentScreen { get; set; }

		/// <summary>
		/// Current display brightness value (2-100).
		/// </summary>
		public int Brightness { get; set; }

		/// <summary>
		/// Version of the display bootloader firmware, if available (null otherwise).
		/// </summary>
		public Version BootloaderVersion { get; set; }

		/// <summary>Returns a string that represents the current object.</summary>
		/// <returns>
		/// A string that represents the current object.
		/// </returns>
		public override string ToString() {
			// When the display is not connected, the screen index and mode are ignored.
			if (IsConnected) {
				return $"Screen: {CurrentScreen} ({Mode})";
			}

			return "Screen Not Available";
		}
	}
}
