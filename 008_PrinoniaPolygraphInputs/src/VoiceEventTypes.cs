namespace Prinonia.Polygraph.Inputs
{
	/// <summary>
	/// Describes which direction the signal went: High->Low or Low->High
	/// </summary>
	public enum VoiceEventTypes
	{
		/// <summary>
		/// Low to high
		/// </summary>
		VoiceOn,
		/// <summary>
		/// High to low
		/// </summary>
		VoiceOff,
	}
}
