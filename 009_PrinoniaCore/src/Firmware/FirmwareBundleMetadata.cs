/*
 * Holds a bundle's version, date and free-text message, and converts them to and from the small
 * text file stored as the bundle's metadata entry. The constructor marks a record valid when
 * either value differs from the defaults, but From marks it valid only when a version line was
 * present. Only version and date are read back; the message is written but never parsed.
 */
using System;
using System.IO;
using System.Text;

namespace Prinonia.Core.Firmware
{
    public class FirmwareBundleMetadata
    {
        /// <summary>
        /// Sentinel date meaning no date was set; Empty and From both start from it.
        /// </summary>
        private static readonly DateTimeOffset UninitializedDate = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
        public static readonly FirmwareBundleMetadata Empty = new FirmwareBundleMetadata(new Version(), UninitializedDate);

        public Version Version { get; private set; }
        public DateTimeOffset Date { get; private set; }
        public string Message { get; internal set; }
        public bool IsValid { get; private set; }

        public FirmwareBundleMetadata(Version version, DateTimeOffset date)
        {
            Version = version;
            Date = date;
            // Version compares by value, so a 0.0 version together with the sentinel date gives
            // false.
            IsValid = version != new Version() || date != UninitializedDate;
        }

        public static FirmwareBundleMetadata From(Stream stream)
        {
            Version version = new Version();
            DateTimeOffset date = UninitializedDate;
            bool versionFound = false;
            bool dateFound = false;

            if (stream != null && stream.CanRead)
            {
                using (StreamReader sr = new StreamReader(stream))
                {
                    while (!sr.EndOfStream)
                    {
                        string line = sr.ReadLine()?.Trim();
                        if (line != null)
                        {
                            if (line.StartsWith("# Bundle Version "))
                            {
                                // versionFound records that the line exists, not that it parsed.
                                // When TryParse fails, version becomes null.
                                Version.TryParse(line.Substring("# Bundle Version ".Length), out version);
                                versionFound = true;
                            }
                            else if (line.StartsWith("# Bundle Date "))
                            {
                                // A date that fails to parse becomes DateTimeOffset.MinValue.
                                DateTimeOffset.TryParse(line.Substring("# Bundle Date ".Length), out date);
                                dateFound = true;
                            }

                            // If we found both we can stop
                            if (versionFound && dateFound)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // Replaces the constructor's IsValid with versionFound, so a file that holds only a
            // date line is invalid.
            return new FirmwareBundleMetadata(version, date)
            {
                IsValid = versionFound
            };
        }

        public void Serialize(Stream outputStream)
        {
            // Disposing the writer closes outputStream, so one stream takes only one call.
            if (outputStream != null && outputStream.CanWrite)
            {
                using (StreamWriter sw = new StreamWriter(outputStream, Encoding.UTF8))
                {
                    sw.WriteLine("# Firmware Bundle");
                    sw.WriteLine("# Bundle Version " + Version);
                    // Only the UTC calendar date is written. It is formatted with the current
                    // culture, which is also the culture From parses it with.
                    sw.WriteLine("# Bundle Date " + Date.UtcDateTime.Date.ToShortDateString());
                    sw.WriteLine("");
                    sw.WriteLine(Message);
                }
            }
            else
            {
                throw new ArgumentException("Output stream must be writable", nameof(outputStream));
            }
        }

        public override string ToString()
        {
            return $"Elite-Firmware-Bundle-v{Version}";
        }
    }
}
