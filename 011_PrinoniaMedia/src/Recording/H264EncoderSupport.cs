namespace Prinonia.Media.Recording {
	/// <summary>
	/// Describes the state of H264 encoding support on this system.
	/// </summary>
	public enum H264EncoderSupport {
		/// <summary>
		/// Only software H264 encoding is supported
		/// </summary>
		SoftwareOnly = 0,
		/// <summary>
		/// Hardware encoding supported with a single output pin.
		/// </summary>
		HardwareSinglePin = 1,
		/// <summary>
		/// Hardware encoding supported with a multiple output pins.
		/// </summary>
		HardwareMultiPin = 2,
	}
}
