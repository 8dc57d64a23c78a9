/*
 * Holds the version numbers, bootloader versions and checksums of an instrument's main and display
 * firmware. The constructor builds a compact one-line summary of them once, and ToString returns
 * it. The summary starts with the overall version, then adds a main section and a display section,
 * each made of a major.minor version, an optional bootloader tag and the first six characters of
 * the encoded checksum. The shorter constructors chain to the full one, with every part but the
 * overall version left null.
 */
using System;

using Prinonia.Core.Encoders;

namespace Prinonia.Polygraph
{
    public class InstrumentFirmwareInfo
    {
        private readonly string formattedString;

        public InstrumentFirmwareInfo(Version version, Version mainVersion, byte[] mainChecksum, Version mainBootloaderVersion, Version displayVersion, byte[] displayChecksum, Version displayBootloaderVersion)
        {
            this.Version = version;
            this.MainVersion = mainVersion;
            this.MainChecksum = mainChecksum;
            this.MainBootloaderVersion = mainBootloaderVersion;
            this.DisplayVersion = displayVersion;
            this.DisplayChecksum = displayChecksum;
            this.DisplayBootloaderVersion = displayBootloaderVersion;

            // A null checksum becomes an empty string, which later leaves out the checksum suffix.
            this.MainChecksumString = mainChecksum != null ? HexEncoder.GetString( mainChecksum ) : "";
            this.DisplayChecksumString = displayChecksum != null ? HexEncoder.GetString( displayChecksum ) : "";

            // version must not be null here, since its Major is read directly; only Major and
            // Minor are shown.
            this.formattedString = "v" + version.Major.ToString() + "." + version.Minor.ToString();

            if (mainVersion != null)
            {
                this.formattedString += "/" + mainVersion.Major.ToString() + "." + mainVersion.Minor.ToString();
                if (mainBootloaderVersion != null)
                {
                    // A two-part Version reports Build and Revision as -1, so bootloader 3.0 gives
                    // ".b3" while 3.1 gives the full ".b3.1".
                    if (mainBootloaderVersion.Minor > 0 || mainBootloaderVersion.Revision > 0 || mainBootloaderVersion.Build > 0)
                    {
                        this.formattedString += ".b" + mainBootloaderVersion?.ToString();
                    }
                    else
                    {
                        this.formattedString += ".b" + mainBootloaderVersion.Major.ToString();
                    }
                }
            }
            // This suffix is appended even when mainVersion is null; for example, version 1.2,
            // main 3.4, bootloader 1.0 and checksum text ABCDEF12 give "v1.2/3.4.b1-ABCDEF".
            if(MainChecksumString.Length > 0)
            {
                this.formattedString += "-" + MainChecksumString.Substring(0, Math.Min(6, MainChecksumString.Length));
            }

            if (displayVersion != null)
            {
                this.formattedString += "/" + displayVersion.Major.ToString() + "." + displayVersion.Minor.ToString();
                if (displayBootloaderVersion != null)
                {
                    if (displayBootloaderVersion.Minor > 0 || displayBootloaderVersion.Revision > 0 || displayBootloaderVersion.Build > 0)
                    {
                        this.formattedString += ".b" + displayBootloaderVersion?.ToString();
                    }
                    else
                    {
                        this.formattedString += ".b" + displayBootloaderVersion.Major.ToString();
                    }
                }
            }
            if (DisplayChecksumString.Length > 0)
            {
                this.formattedString += "-" + DisplayChecksumString.Substring(0, Math.Min(6, DisplayChecksumString.Length));
            }
        }
        
        public InstrumentFirmwareInfo( Version version )
            : this( version, null, null, null, null, null, null )
        {
        }
        
        /// <summary>
        /// Splits a packed integer into major and minor by hundreds, so 205 becomes version 2.5 and
        /// shows as "v2.5".
        /// </summary>
        public InstrumentFirmwareInfo( int version )
            : this( new Version( version / 100, version % 100 ) )
        {
        }

        public Version Version { get; private set; }

        public Version MainVersion { get; private set; }

        public Version MainBootloaderVersion { get; private set; }

        public Version DisplayVersion { get; private set; }

        public Version DisplayBootloaderVersion { get; private set; }

        public byte[] MainChecksum { get; private set; }

        public string MainChecksumString { get; private set; }

        public byte[] DisplayChecksum { get; private set; }

        public string DisplayChecksumString { get; private set; }

        /// <summary>
        /// True only for version 0.0; Build and Revision are ignored.
        /// </summary>
        public bool IsEngineeringBuild => Version.Major == 0 && Version.Minor == 0;

        public override string ToString()
        {
            return formattedString;
        }
    }
}
