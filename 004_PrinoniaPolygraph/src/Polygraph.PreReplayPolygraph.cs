namespace Prinonia.Polygraph
{
	/// <summary>
	/// Represent a CPS connected polygraph instrument found on the computer.
	/// </summary>
	internal class CPSEliteInstrumentSource : IPolygraphDeviceSource
	{
		/// <summary>
		/// Create a new instance of a CPSEliteInstrumentSource to represent the polygraph hardware
		/// </summary>
		public CPSEliteInstrumentSource(string id, string displayName, string location)
		{
			ID = id;
			DisplayName = displayName;
			Location = location;
		}
		/// <summary>
		/// Get the instruments ID
		/// </summary>
		public string ID { get; private set; }
		/// <summary>
		/// Get the instruments display name
		/// </summary>
		public string DisplayName { get; private set; }
		/// <summary>
		/// Get the instruments hardware location
		/// </summary>
		public string Location { get; private set; }

		/// <summary>
		/// Return a string representation of the object
		/// </summary>
		public override string ToString()
		{
			// Example: "{ID=a; Location=b; Display=c}".
			return "{ID=" + ID + "; Location=" + Location + "; Display=" + DisplayName + "}";
		}
	}
}
