using System;

using Prinonia.Core.Firmware;

namespace Prinonia.Polygraph.Elite {
    /// <summary>
    /// Provides information regarding the firmware of a connected instrument.
    /// </summary>
    public class EliteInstrumentFirmwareInfo : InstrumentFirmwareInfo {
        #region Construction

        /// <summary>
        /// Creates an instance with the indicated version.
        /// </summary>
        /// <param name="bundleVersion">The overall firmware bundle version.</param>
        public EliteInstrumentFirmwareInfo(Version bundleVersion)
            : base(bundleVersion) { }

		/// <summary>
		/// Full constructor.
		/// </summary>
		/// <param name="bundleVersion">The overall firmware bundle version.</param>
		/// <param name="mainFirmware">The main firmware metadata.</param>
		/// <param name="mainBootloaderVersion">The main bootloader version.</param>
		/// <param name="displayFirmware">The display firmware metadata.</param>
		/// <param name="displayBootloaderVersion">The display bootloader version.</param>
		public EliteInstrumentFirmwareInfo(
			Version bundleVersion,
			FirmwareMetadata mainFirmware,
			Version mainBootloaderVersion,
			FirmwareMetadata displayFirmware,
			Version displayBootloaderVersion)
			: base(
				bundleVersion,
				mainFirmware?.Version,
				mainFirmware?.MD5Checksum,
				mainBootloaderVersion,
				displayFirmware?.Version,
				displayFirmware?.MD5Checksum,
				displayBootloaderVersion)
		{
			// Keeps the full metadata. The base class receives only the version and checksum, and
			// either may be null when the metadata is null.
			MainFirmwareInfo = mainFirmware;
			DisplayFirmwareInfo = displayFirmware;
		}

		#endregion

		/// <summary>
		/// Metadata regarding the main firmware package.
		/// </summary>
		public FirmwareMetadata MainFirmwareInfo { get; private set; }

		/// <summary>
		/// Metadata regarding the display firmware package.
		/// </summary>
		public FirmwareMetadata DisplayFirmwareInfo { get; private set; }
	}
}
