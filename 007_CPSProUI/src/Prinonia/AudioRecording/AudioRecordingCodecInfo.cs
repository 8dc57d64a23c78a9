/*
 * Describes one Windows Media audio codec format by parsing its display text. The constructor
 * pulls sample rate, bitrate and channel count out of the format description with regular
 * expressions and keyword checks, and builds Name as "codec: format". GetAvailableCodecs
 * enumerates every audio codec and format through NAudio's Windows Media interop, and
 * FindCodecBySpecs picks the first one within given limits. GetCodecFormatObject later maps a Name
 * back to the live CodecFormat by enumerating again. Because Name is the only text kept,
 * FromString and the WPF converter rebuild an equal description from it, so a chosen codec can be
 * stored and bound as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using NAudio.WindowsMediaFormat;
using System.Windows.Data;
using System.Globalization;

namespace Prinonia.AudioRecording
{
    //Example origin strings
    //Windows Media Audio 9.2: 48 kHz, Stereo 16-bit
    //Windows Media Audio 9.2 Pro: 44 kHz, Stereo 24-bit
    //08 Windows Media Audio 9.2 Voice, Stereo, CBR @ 40 kbps
    public class AudioRecordingCodecInfo
    {
        /// <summary>
        /// Captures the integer before "kbps", for example 40 from "CBR @ 40 kbps".
        /// </summary>
        Regex kbpsRegex = new Regex("(\\d+)\\s?kbps", RegexOptions.IgnoreCase
                | RegexOptions.Compiled);
        /// <summary>
        /// Captures a rate with optional decimals before "kHz", for example "48" from "48 kHz".
        /// </summary>
        Regex khzRegex = new Regex("(\\d+(\\.\\d+)?)\\s?kHz", RegexOptions.IgnoreCase
                | RegexOptions.Compiled);
        /// <summary>
        /// Same shape for channel counts written as a number before "chan", including fractional
        /// counts such as "5.1".
        /// </summary>
        Regex chanRegex = new Regex("(\\d+(\\.\\d+)?)\\s?chan", RegexOptions.IgnoreCase
                | RegexOptions.Compiled);

        public AudioRecordingCodecInfo(string codecName, string codecFormatDescription)
        {
            // Both parts are trimmed so Name has the exact "codec: format" shape that FromString
            // and GetCodecFormatObject split at the first colon.
            this.Name = String.Format("{0}: {1}", codecName.Trim(), codecFormatDescription.Trim());

            Match matchKHz = khzRegex.Match(codecFormatDescription);
            if (matchKHz.Success && matchKHz.Groups[1].Success)
            {
                double kHz = 0;
                // Invariant culture makes a decimal point parse the same in every locale, and the
                // fraction is then truncated, so "44.1" gives KHz 44. A failed parse leaves 0.
                double.TryParse(matchKHz.Groups[1].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out kHz);
                this.KHz = (int)kHz;
            }
            Match matchKBps = kbpsRegex.Match(codecFormatDescription);
            if (matchKBps.Success && matchKBps.Groups[1].Success)
            {
                int kBps = 0;
                // KBps stays 0 when no bitrate is given or parsing fails, and FileSizeEstimation
                // reports that case as an unknown size.
                int.TryParse(matchKBps.Groups[1].Value, out kBps);
                this.KBps = kBps;
            }
            Match matchChan = chanRegex.Match(codecFormatDescription);
            if (matchChan.Success && matchChan.Groups[1].Success)
            {
                decimal chan = 0.0M;
                if (decimal.TryParse(matchChan.Groups[1].Value, NumberStyles.Number, CultureInfo.InvariantCulture, out chan))
                {
                    this.Channels = (int)chan;
                    // A fraction below the rounded value bumps the count up. For 5.1, (int) gives
                    // 5 and Math.Round(5.1) is 5, which is less than 5.1, so Channels becomes 6
                    // while ChannelsString keeps "5.1 channels".
                    if (Math.Round(chan) < chan)
                    {
                        this.Channels++; // for the 5.1 sound
                    }

                    this.ChannelsString = String.Format("{0} channels", chan);
                }
            }

            // The keyword checks below are case-insensitive because they run on this lowercased
            // copy.
            codecFormatDescription = codecFormatDescription.ToLower();
            // "mono" overrides any parsed channel count. Any other description counts as stereo
            // and defaults to 2 channels when no count was found, so "48 kHz, Stereo 16-bit" gives
            // Channels 2.
            if (codecFormatDescription.Contains("mono"))
            {
                this.IsStereo = false;
                this.Channels = 1;
                this.ChannelsString = "1 channel";
            }
            else
            {
                if (this.Channels == 0)
                {
                    this.Channels = 2;
                    this.ChannelsString = "2 channels";
                }
                this.IsStereo = true;
            }

            // CBR keywords are tested first, so text naming both modes counts as constant, and
            // text naming neither also defaults to constant.
            if (codecFormatDescription.Contains("cbr") || codecFormatDescription.Contains("constant bitrate"))
            {
                this.IsConstantRate = true;
            }
            else if (codecFormatDescription.Contains("vbr") || codecFormatDescription.Contains("variable bit rate"))
            {
                this.IsConstantRate = false;
            }
            else
            {
                this.IsConstantRate = true;
            }
        }

        /// <summary>
        /// Splits at the first colon, and a missing colon or one at position 0 throws
        /// ArgumentException. The constructor trims both parts again, so FromString(x.Name) yields
        /// the same Name.
        /// </summary>
        public static AudioRecordingCodecInfo FromString(string codecInfoString)
        {
            int splitIndex = codecInfoString.IndexOf(":");
            if(splitIndex < 1)
            {
                throw new ArgumentException("invalid codecInfo string");
            }
            string name = codecInfoString.Substring(0, splitIndex);
            string formatDesc = codecInfoString.Substring(splitIndex + 1);

            return new AudioRecordingCodecInfo(name, formatDesc);
        }

        /// <summary>
        /// One entry for each codec and format pair, in the order the enumeration returns them.
        /// </summary>
        public static IList<AudioRecordingCodecInfo> GetAvailableCodecs()
        {
            var list = new List<AudioRecordingCodecInfo>();
            foreach (Codec codec in Codec.GetCodecs(MediaTypes.WMMEDIATYPE_Audio))
            {
                foreach (CodecFormat mediaFormat in CodecFormat.GetMediaFormats(codec))
                {
                    var info = new AudioRecordingCodecInfo(codec.Name, mediaFormat.Description);
                    list.Add(info);
                }
            }
            return list;
        }

        /// <summary>
        /// All ranges are inclusive, and the first match in enumeration order wins; the method
        /// returns null when none fits. Unknown bitrates are stored as 0, so they match only when
        /// minKBps is 0 or below.
        /// </summary>
        public static AudioRecordingCodecInfo FindCodecBySpecs(IEnumerable<AudioRecordingCodecInfo> codecs, 
            bool stereo, int minKhz, int maxKHz, int minKBps, int maxKBps)
        {
            foreach (var info in codecs)
            {
                if (info.IsStereo == stereo && info.KHz >= minKhz && info.KHz <= maxKHz && info.KBps >= minKBps && info.KBps <= maxKBps)
                {
                    return info;
                }
            }
            return null;
        }

        public int KHz { get; private set; }

        public int KBps { get; private set; }

        public bool IsStereo { get; private set; }

        public bool IsConstantRate { get; private set; }

        public int Channels { get; private set; }

        public string ChannelsString { get; private set; }

        public string Name { get; private set; }

        private string _quality = null;
        public string Quality
        {
            get
            {
                // Built on first use and cached. KHz and KBps are set only in the constructor, so
                // the cached text cannot go stale.
                if (_quality == null)
                {
                    _quality = String.Format("{0} kHz @ {1} kbps", this.KHz, this.KBps);
                }
                return _quality;
            }
        }

        private string _qualitativeDescription = null;
        public string QualitativeDescription
        {
            get
            {
                if (_qualitativeDescription == null)
                {//Standard 22 kHz @ 32 kbps

                    // Below 16 kHz is low, 16 to 39 is standard, and 40 and above is high. For
                    // example, 44 kHz gives "High Quality (44 kHz)".
                    if (KHz < 16)
                        _qualitativeDescription = "Low Quality (" + KHz + " kHz)";
                    else if (KHz < 40)//AM
                        _qualitativeDescription = "Std Quality (" + KHz + " kHz)";
                    else // FM
                        _qualitativeDescription = "High Quality (" + KHz + " kHz)";
                }
                return _qualitativeDescription;
            }
        }

        private string _fileSizeEstimation = null;
        public string FileSizeEstimation
        {
            get
            {
                if (_fileSizeEstimation == null)
                {
                    // Integer division of 8192 kilobits per MB by kilobits per minute. At 32 kbps,
                    // 8192/1920 gives 4 minutes per MB. From 64 kbps up the last branch reports
                    // seconds instead, for example 8192/64 gives 128 seconds per MB.
                    if (KBps == 0)
                        _fileSizeEstimation = "Unknown File Size";
                    else if (KBps < 16)
                        _fileSizeEstimation = "Small File (" + ((1024 * 8) / (KBps * 60)) + " minutes per MB)";
                    else if (KBps < 32)
                        _fileSizeEstimation = "Large File (" + ((1024 * 8) / (KBps * 60)) + " minutes per MB)";
                    else if (KBps < 64)
                        _fileSizeEstimation = "Very Large File (" + ((1024 * 8) / (KBps * 60)) + " minutes per MB)";
                    else
                        _fileSizeEstimation = "Very Large File (" + (1024 * 8) / KBps + " seconds per MB)";
                }
                return _fileSizeEstimation;
            }
        }

        /// <summary>
        /// Get the CodecFormat to pass to the WMAWriter constructor.
        /// Be sure to call IDisposable if necessary as appropriate
        /// </summary>
        public CodecFormat GetCodecFormatObject()
        {
            if (String.IsNullOrWhiteSpace(this.Name))
            {
                return null;
            }
            // Name is split back into codec and format text, and both are compared
            // case-insensitively after trimming against a fresh enumeration. The result is null
            // when the name cannot be split or no installed format matches.
            int splitIndex = this.Name.IndexOf(":");
            if (splitIndex < 1)
            {
                return null;
            }
            string codecName = this.Name.Substring(0, splitIndex).Trim();
            string formatDesc = this.Name.Substring(splitIndex + 1).Trim();

            foreach (Codec codec in Codec.GetCodecs(MediaTypes.WMMEDIATYPE_Audio))
            {
                if (String.Compare(codec.Name.Trim(), codecName, true) == 0)
                {
                    foreach (CodecFormat mediaFormat in CodecFormat.GetMediaFormats(codec))
                    {
                        if (String.Compare(mediaFormat.Description.Trim(), formatDesc, true) == 0)
                        {
                            return mediaFormat;
                        }
                    }
                }
            }
            return null;
        }


        public override string ToString()
        {
            return this.Name;
        }
    }


    [ValueConversion(typeof(AudioRecordingCodecInfo), typeof(string))]
    public class AudioRecordingCodecInfoConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Returns Name for a string target, and parses a non-blank string with FromString, which
        /// throws on text without a colon. Blank text gives null, and anything else yields
        /// Binding.DoNothing, so the target is left unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if( targetType == typeof(string) )
            {
                if (value is AudioRecordingCodecInfo)
                {
                    return ((AudioRecordingCodecInfo)value).Name;
                }
            }
            else if( value is string )
            {
                if (String.IsNullOrWhiteSpace((string)value))
                {
                    return null;
                }
                return AudioRecordingCodecInfo.FromString((string)value);
            }
            return Binding.DoNothing;
        }

        /// <summary>
        /// Same logic as Convert, so the binding behaves the same in either direction.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(string))
            {
                if (value is AudioRecordingCodecInfo)
                {
                    return ((AudioRecordingCodecInfo)value).Name;
                }
            }
            else if (value is string)
            {
                if (String.IsNullOrWhiteSpace((string)value))
                {
                    return null;
                }
                return AudioRecordingCodecInfo.FromString((string)value);
            }
            return Binding.DoNothing;
        }

        #endregion
    }

}
