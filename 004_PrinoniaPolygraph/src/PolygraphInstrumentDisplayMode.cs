using System;
using System.Collections.Generic;

namespace Prinonia.Polygraph
{
	/// <summary>
	/// Capture the current status of the polygraph instrument or channel
	/// </summary>
	public class PolygraphInstrumentDisplayMode
	{
		/// <summary>
		/// Instrument is in the normal operating mode
		/// </summary>
		public static readonly PolygraphInstrumentDisplayMode Normal = new PolygraphInstrumentDisplayMode("Normal");
		/// <summary>
		/// Instrument is in the bootloader mode
		/// </summary>
		public static readonly PolygraphInstrumentDisplayMode Bootloader = new PolygraphInstrumentDisplayMode("Bootloader");
		/// <summary>
		/// Instrument is in some other mode
		/// </summary>
		public static readonly PolygraphInstrumentDisplayMode Other = new PolygraphInstrumentDisplayMode("Other");

		/// <summary>
		/// Equality uses only Name, so a new instance with the name "Normal" equals the static
		/// Normal.
		/// </summary>
		public PolygraphInstrumentDisplayMode(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Name of the display mode
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// Enumerate the possible display modes
		/// </summary>
		/// <param name="deviceType"></param>
		/// <returns></returns>
		public IEnumerable<PolygraphInstrumentDisplayMode> GetModes(PolygraphDeviceType deviceType)
		{
			yield return Normal;
			yield return Bootloader;
			yield return Other;
		}
		/// <summary>
		/// Get the hashcode for the unique display mode name
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// Must stay consistent with Equals, which compares only Name. A null Name throws here.
			return Name.GetHashCode();
		}
		/// <summary>
		/// Determine if this equals the supplied object
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			PolygraphInstrumentDisplayMode mode = obj as PolygraphInstrumentDisplayMode;
			if ((object)mode == null)
				return false;
			return Name.Equals(mode.Name);
		}
		/// <summary>
		/// Compare two display modes for equality
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns></returns>
		public static bool operator ==(PolygraphInstrumentDisplayMode lhs, PolygraphInstrumentDisplayMode rhs)
		{
			// Casting to object avoids recursing into this operator. Two nulls are equal, and null
			// never equals an instance.
			if ((object)lhs == null)
				if ((object)rhs == null)
					return true;
				else
					return false;
			return lhs.Equals(rhs);
		}
		/// <summary>
		/// Compare two display modes for inequality
		/// </summary>
		/// <param name="lhs"></param>
		/// <param name="rhs"></param>
		/// <returns></returns>
		public static bool operator !=(PolygraphInstrumentDisplayMode lhs, PolygraphInstrumentDisplayMode rhs)
		{
			return !(lhs == rhs);
		}
		/// <summary>
		/// Convert to string representation
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return Name;
		}
	}

	/// <summary>
	/// Capture the connected status and display mode (normal/bootloader/other) of the instrument or channel.
	/// </summary>
	public abstract class PolygraphInstrumentDisplayStatus : EventArgs
	{
		/// <summary>
		/// A new status starts in the Other mode until a subclass sets the real mode.
		/// </summary>
		public PolygraphInstrumentDisplayStatus()
		{
			Mode = PolygraphInstrumentDisplayMode.Other;
		}

		/// <summary>
		/// Is the element connected
		/// </summary>
		public bool IsConnected { get; protected set; }
		/// <summary>
		/// Display mode
		/// </summary>
		public PolygraphInstrumentDisplayMode Mode { get; protected set; }
	}
}
