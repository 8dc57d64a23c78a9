/*
 * Defines the screen asset metadata block and its parts: image geometry, pixel formats and
 * per-block checksums. ScreenAssetMetadata writes and reads a fixed 1024-byte layout, in which
 * ScreenAssetGeometry takes five bytes and the pixel format is stored as its one-byte mode.
 * FromBytes accepts format versions 1 and 2 and supplies a default geometry and a zero
 * verification hash for version 1. The constructor always derives SizeInBlocks from the geometry.
 * Metadata equality compares the stored fields except Date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Prinonia.Core.Firmware
{
    /// <summary>
    /// Image width, height and pixel format. The five-byte binary form is the mode byte, then width
    /// and height as big-endian 16-bit values.
    /// </summary>
    public class ScreenAssetGeometry
    {
        private readonly int _width;
        private readonly int _height;
        private readonly ScreenAssetPixelFormat _pixelFormat;

        public ScreenAssetGeometry(int width, int height, ScreenAssetPixelFormat pixelFormat)
        {
            if (pixelFormat == null) throw new ArgumentNullException(nameof(pixelFormat), "Invalid PixelFormat specified");
            this._width = width;
            this._height = height;
            this._pixelFormat = pixelFormat;
        }

        /// <summary>
        /// Reads that five-byte form at offset. A zero width or height stands for 480 or 272, and a
        /// mode byte above 6 makes the cast throw ArgumentException through
        /// ScreenAssetPixelFormat.From.
        /// </summary>
        public ScreenAssetGeometry(byte[] buffer, int offset)
        {
            if (buffer == null || buffer.Length < offset + 5) throw new ArgumentException("Invalid buffer", nameof(buffer));
            this._pixelFormat = (ScreenAssetPixelFormat)buffer[offset];
            var w = (buffer[offset + 1] << 8) + buffer[offset + 2];
            var h = (buffer[offset + 3] << 8) + buffer[offset + 4];
            this._width = w == 0 ? 480 : w;
            this._height = h == 0 ? 272 : h;
        }

        public int Width => _width;
        public int Height => _height;
        public ScreenAssetPixelFormat PixelFormat => _pixelFormat;

        /// <summary>
        /// Bytes per row, with partial bytes rounded up: 5 pixels of L2 are 10 bits, so 2 bytes;
        /// 480 pixels of ARGB1555 are 7680 bits, so 960 bytes.
        /// </summary>
        public int Stride
        {
            get
            {
                var b = this._pixelFormat.BitsPerPixel * this.Width;
                if (b % 8 != 0) return b / 8 + 1;
                return b / 8;
            }
        }

        public override bool Equals(object obj)
        {
            return obj is ScreenAssetGeometry other && other.Height == Height && other.Width == Width && other.PixelFormat == PixelFormat;
        }

        public override int GetHashCode()
        {
            return ((int)_pixelFormat << 28) + _height << 16 + _width;
        }

        public override string ToString()
        {
            return Width.ToString() + "x" + Height.ToString() + " " + (string)PixelFormat;
        }

        /// <summary>
        /// Writes nothing when fewer than five bytes remain from offset. Width and height keep only
        /// their low 16 bits, so a width of 480 is stored as 0x01, 0xE0.
        /// </summary>
        public void ToBytes(byte[] buffer, int offset)
        {
            if (buffer.Length > offset + 4)
            {
                buffer[offset + 0] = (byte)_pixelFormat;
                buffer[offset + 1] = (byte)((_width >> 8) & 0xff);
                buffer[offset + 2] = (byte)((_width >> 0) & 0xff);
                buffer[offset + 3] = (byte)((_height >> 8) & 0xff);
                buffer[offset + 4] = (byte)((_height >> 0) & 0xff);
            }
        }
    }

    /// <summary>
    /// Describes one screen asset. The Extra members are empty because every field has a fixed
    /// place in the binary layout.
    /// </summary>
    public class ScreenAssetMetadata : IComponentMetadata, IEqualityComparer<IComponentMetadata>
    {
        /// <summary>
        /// Format byte written first by ToBytes; FromBytes also accepts 1, which has no geometry or
        /// verification hash.
        /// </summary>
        private static readonly int CurrentMetadataFormatVersion = 2;

        /// <summary>
        /// SizeInBlocks counts the pixel data plus the 1024-byte metadata block in 4096-byte pages,
        /// rounded up: 480x272 ARGB1555 gives 960 * 272 + 1024 = 262144 bytes, exactly 64 pages.
        /// The MD5 and git hash arrays are cloned, but verificationHash is kept by reference.
        /// </summary>
        public ScreenAssetMetadata(string name, int startAddress, byte[] md5Checksum, Version version, DateTimeOffset date,
            byte[] gitHash, Version bundleVersion, ScreenAssetGeometry geometry, byte[] verificationHash)
        {
            Name = name;
            StartAddress = startAddress;
            var size = geometry.Stride * geometry.Height + 1024;
            SizeInBlocks = ((size % 4096) == 0) ? (size / 4096) : ((size / 4096) + 1);
            MD5Checksum = (byte[])md5Checksum.Clone();
            Version = version;
            Date = date;
            GitCommit = (byte[])gitHash.Clone();
            BundleVersion = bundleVersion;
            VerificationHash = verificationHash;
            Geometry = geometry;
        }

        public string Name { get; private set; }
        public int StartAddress { get; private set; }
        public int SizeInBlocks { get; private set; }
        public byte[] MD5Checksum { get; private set; }
        public Version Version { get; private set; }
        public byte[] GitCommit { get; private set; }
        public IEnumerable<KeyValuePair<string, string>> Extra
        {
            get // Statically defined metadata so no extra items
            {
                yield break;
            }
        }

        public void PutExtra(string key, string value)
        {
            // Statically defined metadata so no extra items
        }

        public string GetExtra(string key)
        {
            // Statically defined metadata so no extra items
            return null;
        }

        public DateTimeOffset Date { get; private set; }
        public Version BundleVersion { get; private set; }
        public ScreenAssetGeometry Geometry { get; private set; }
        public byte[] VerificationHash { get; private set; }

        /// <summary>
        /// Zeroes all 1024 bytes, then writes in order: the format byte, "SCREEN" and a 20-byte
        /// name. Next come the big-endian start address, the size, the 16-byte MD5 and two bytes of
        /// Version.Major. Then year, month and day, the 20-byte git hash, two bytes of
        /// BundleVersion.Major, five geometry bytes and the verification hash, ending at byte 94.
        /// </summary>
        public void ToBytes(byte[] buffer, int offset)
        {
            if (buffer.Length < offset + 1024) throw new ArgumentException("Destination buffer too small: the metadata requires 16 x 64byte blocks to store");
            for (int i = 0; i < 1024; i++) buffer[offset + i] = 0;
            buffer[offset++] = (byte)CurrentMetadataFormatVersion;

            var app = Encoding.UTF8.GetBytes("SCREEN");
            Array.Copy(app, 0, buffer, offset, app.Length);
            offset += app.Length;

            // Every "_screen" is removed here, and FromBytes adds the suffix back. Names are cut
            // to 20 characters and then to 20 bytes, which for multi-byte UTF-8 text can end
            // inside a character.
            var nameStr = Name != null ? Name.Replace("_screen", "") : "";
            var nameBytes = Encoding.UTF8.GetBytes(nameStr.Length < 20 ? nameStr : nameStr.Substring(0, 20));
            Array.Copy(nameBytes, 0, buffer, offset, Math.Min(20, nameBytes.Length));
            offset += 20;

            buffer[offset++] = (byte)((StartAddress >> 8) & 255);
            buffer[offset++] = (byte)((StartAddress) & 255);

            buffer[offset++] = (byte)SizeInBlocks;

            Array.Copy(MD5Checksum, 0, buffer, offset, MD5Checksum.Length);
            offset += 16;

            buffer[offset++] = (byte)((Version.Major >> 8) & 255);
            buffer[offset++] = (byte)((Version.Major) & 255);

            // The year is kept in one byte as its offset from 2000, matching the 2000 that
            // FromBytes adds back.
            buffer[offset++] = (byte)(Date.Year - 2000);
            buffer[offset++] = (byte)(Date.Month);
            buffer[offset++] = (byte)(Date.Day);

            // The git hash field is a fixed 20 bytes wide in the layout.
            Array.Copy(GitCommit, 0, buffer, offset, GitCommit.Length);
            offset += 20;

            buffer[offset++] = (byte)((BundleVersion.Major >> 8) & 255);
            buffer[offset++] = (byte)((BundleVersion.Major) & 255);

            // Offset still moves past the five geometry bytes when Geometry is null, leaving them
            // zero, so the verification hash always starts at byte 78.
            Geometry?.ToBytes(buffer, offset);
            offset += 5;

            if (VerificationHash != null)
            {
                Array.Copy(VerificationHash, 0, buffer, offset, VerificationHash.Length);
            }
        }

        /// <summary>
        /// Reads the layout written by ToBytes from offset. It rejects a format byte other than 1
        /// or 2, or a tag other than "SCREEN"; after that, only the date and the geometry mode byte
        /// are checked.
        /// </summary>
        public static ScreenAssetMetadata FromBytes(byte[] buffer, int offset, int length)
        {
            if (length < 1024 || buffer.Length < offset + 1024) throw new ArgumentException("Input buffer too small: the metadata uses 16 x 64byte blocks");
            var formatVersion = buffer[offset++];
            if (formatVersion != CurrentMetadataFormatVersion &&
                formatVersion != 1) throw new ArgumentException(string.Format("Input buffer does not contain a valid metadata block at offset: 0x{0:X4}", offset));

            if ((Encoding.UTF8.GetString(buffer, offset, 6)).Trim() != "SCREEN") throw new ArgumentException(string.Format("Input buffer does not contain a valid metadata block at offset: 0x{0:X4}", offset));
            offset += 6;

            // Trim removes spaces but not NULs, so the name is then cut at its first NUL after the
            // first character. For example, "logo" followed by zero padding becomes "logo_screen".
            var name = Encoding.UTF8.GetString(buffer, offset, 20).Trim();
            if (name.IndexOf('\0') > 0) name = name.Substring(0, name.IndexOf('\0'));
            if (!name.EndsWith("_screen", StringComparison.Ordinal)) name += "_screen";
            offset += 20;

            // Operands are evaluated left to right, so the first byte is the high half: 0x12 then
            // 0x34 gives 0x1234.
            int startAddress = (buffer[offset++] << 8) + buffer[offset++];
            int sizeInBlocks = buffer[offset++];

            byte[] md5Checksum = new byte[16];
            Array.Copy(buffer, offset, md5Checksum, 0, md5Checksum.Length);
            offset += 16;

            // Only the major number is stored, so the minor number is always 0 after reading.
            int appVersion = (buffer[offset++] << 8) + buffer[offset++];

            DateTimeOffset date;
            // The year byte must be 20 to 100 and is added to 2000; the month must be 1 to 12 and
            // the day 1 to 31. Anything outside these ranges falls back to the fixed default
            // below.
            if (buffer[offset + 0] >= 20 && buffer[offset + 0] <= 100 && buffer[offset + 1] >= 1 && buffer[offset + 1] <= 12 && buffer[offset + 2] >= 1 && buffer[offset + 2] <= 31)
            {
                date = new DateTimeOffset(2000 + buffer[offset + 0], buffer[offset + 1], buffer[offset + 2], 0, 0, 0, TimeSpan.Zero);
            }
            else
            {
                date = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
            }
            offset += 3;

            byte[] gitHash = new byte[20];
            Array.Copy(buffer, offset, gitHash, 0, gitHash.Length);
            offset += 20;

            int bundleVersion = (buffer[offset++] << 8) + buffer[offset++];

            // Version 1 blocks keep this 480x272 ARGB1555 geometry and an all-zero verification
            // hash, which ScreenAssetFile.ReadFile then fills in.
            ScreenAssetGeometry geom = new ScreenAssetGeometry(480, 272, ScreenAssetPixelFormat.ARGB1555);
            byte[] verif = new byte[16];
            if (formatVersion > 1)
            {
                geom = new ScreenAssetGeometry(buffer, offset);
                offset += 5;
                Array.Copy(buffer, offset, verif, 0, verif.Length);
            }

            return new ScreenAssetMetadata(name, startAddress, md5Checksum, new Version(appVersion, 0), date, gitHash, new Version(bundleVersion, 0), geom, verif);
        }

        public override string ToString()
        {
            return Name + string.Format(" (addr: 0x{0:X4}; {1})", StartAddress, Geometry);
        }

        /// <summary>
        /// The human-readable form starts every line with "# " so it can sit in a hex asset file as
        /// comments. The bundle version line appears only when its major number is above 0, and the
        /// final newline is removed.
        /// </summary>
        public virtual string ToString(ComponentMetadataFormat format)
        {
            if (format == ComponentMetadataFormat.HumanReadable)
            {
                string outValue = "# Asset Type: Image\n";
                outValue += "# Name: " + Name + "\n";
                outValue += "# Address: " + StartAddress.ToString("X4") + "\n";
                outValue += "# Size: " + SizeInBlocks.ToString() + "\n";
                outValue += "# Checksum: " + Prinonia.Core.Encoders.HexEncoder.GetString(MD5Checksum) + "\n";
                outValue += "# Verification Hash: " + Prinonia.Core.Encoders.HexEncoder.GetString(VerificationHash) + "\n";
                outValue += "# Version: " + Version?.ToString() + "\n";
                outValue += "# Date: " + Date.UtcDateTime.ToShortDateString() + "\n";
                outValue += "# GitHash: " + Prinonia.Core.Encoders.HexEncoder.GetString(GitCommit) + "\n";
                outValue += "# Geometry: " + Geometry?.ToString() + "\n";
                if (BundleVersion.Major > 0) outValue += "# Bundle Version: " + BundleVersion?.ToString() + "\n";
                // Drop the last newline
                return outValue.Substring(0, outValue.Length - 1);
            }
            else return ToString();
        }

        public override bool Equals(object other)
        {
            return Equals(this, other as ScreenAssetMetadata);
        }

        public override int GetHashCode()
        {
            return GetHashCode(this);
        }

        /// <summary>
        /// Returns false unless both are ScreenAssetMetadata, so two nulls are unequal. Date is not
        /// compared, and byte arrays match when both are null or SameAs finds them equal. The Extra
        /// checks always pass here because Extra yields nothing.
        /// </summary>
        public bool Equals(IComponentMetadata x, IComponentMetadata y)
        {
            if (!(x is ScreenAssetMetadata) || !(y is ScreenAssetMetadata)) return false;
            var meta1 = (ScreenAssetMetadata)x;
            var meta2 = (ScreenAssetMetadata)y;

            if (meta1.Name != meta2.Name ||
                meta1.Version != meta2.Version ||
                meta1.SizeInBlocks != meta2.SizeInBlocks ||
                meta1.BundleVersion != meta2.BundleVersion ||
                meta1.StartAddress != meta2.StartAddress ||
                !meta1.Geometry.Equals(meta2.Geometry) ||
                !(
                    (meta1.MD5Checksum == null && meta2.MD5Checksum == null) ||
                    ArrayExtensions.SameAs(meta1.MD5Checksum, meta2.MD5Checksum, NullsAre.Different)
                 ) ||
                !(
                    (meta1.GitCommit == null && meta2.GitCommit == null) ||
                    ArrayExtensions.SameAs(meta1.GitCommit, meta2.GitCommit, NullsAre.Different)
                 ) ||
                 !(
                    (meta1.VerificationHash == null && meta2.VerificationHash == null) ||
                    ArrayExtensions.SameAs(meta1.VerificationHash, meta2.VerificationHash, NullsAre.Different)
                 ) ||
                 !meta1.Extra.All(xtr => xtr.Value == meta2.GetExtra(xtr.Key)) ||
                 !meta2.Extra.All(xtr => xtr.Value == meta1.GetExtra(xtr.Key)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses only Name and StartAddress, both of which Equals compares, so equal metadata hash
        /// alike.
        /// </summary>
        public int GetHashCode(IComponentMetadata obj)
        {
            var meta = obj as ScreenAssetMetadata;
            if (meta == null) return obj.GetHashCode();
            return (meta.Name?.GetHashCode() ?? 0) ^ meta.StartAddress;
        }
    }

    /// <summary>
    /// A closed set of seven formats with modes 0 to 6, each a shared static instance. Converting
    /// to int, byte or string gives the mode or name, and converting back goes through From.
    /// </summary>
    public class ScreenAssetPixelFormat
    {
        private ScreenAssetPixelFormat(int mode, string name, int bpp)
        {
            this.Mode = mode;
            this.Name = name;
            this.BitsPerPixel = bpp;
        }

        public int Mode { get; private set; }
        public string Name { get; private set; }
        public int BitsPerPixel { get; private set; }

        public static ScreenAssetPixelFormat From(int mode)
        {
            switch (mode)
            {
                case 0: return ScreenAssetPixelFormat.ARGB1555;
                case 1: return ScreenAssetPixelFormat.L1;
                case 2: return ScreenAssetPixelFormat.L2;
                case 3: return ScreenAssetPixelFormat.L4;
                case 4: return ScreenAssetPixelFormat.L8;
                case 5: return ScreenAssetPixelFormat.ARGB4;
                case 6: return ScreenAssetPixelFormat.RGB565;
                default: throw new ArgumentException("Unknown pixel format", nameof(mode));
            }
        }

        /// <summary>
        /// Matching ignores case, so "rgb565" gives RGB565; an unknown name throws
        /// ArgumentException.
        /// </summary>
        public static ScreenAssetPixelFormat From(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "ARGB1555": return ScreenAssetPixelFormat.ARGB1555;
                case "L1": return ScreenAssetPixelFormat.L1;
                case "L2": return ScreenAssetPixelFormat.L2;
                case "L4": return ScreenAssetPixelFormat.L4;
                case "L8": return ScreenAssetPixelFormat.L8;
                case "ARGB4": return ScreenAssetPixelFormat.ARGB4;
                case "RGB565": return ScreenAssetPixelFormat.RGB565;
                default: throw new ArgumentException("Unknown pixel format", nameof(name));
            }
        }

        /// <summary>
        /// BitsPerPixel drives ScreenAssetGeometry.Stride, and the mode number is what gets stored
        /// in the geometry byte.
        /// </summary>
        public static readonly ScreenAssetPixelFormat ARGB1555 = new ScreenAssetPixelFormat(0, "ARGB1555", 16);
        public static readonly ScreenAssetPixelFormat L1 = new ScreenAssetPixelFormat(1, "L1", 1);
        public static readonly ScreenAssetPixelFormat L2 = new ScreenAssetPixelFormat(2, "L2", 2);
        public static readonly ScreenAssetPixelFormat L4 = new ScreenAssetPixelFormat(3, "L4", 4);
        public static readonly ScreenAssetPixelFormat L8 = new ScreenAssetPixelFormat(4, "L8", 8);
        public static readonly ScreenAssetPixelFormat ARGB4 = new ScreenAssetPixelFormat(5, "ARGB4", 16);
        public static readonly ScreenAssetPixelFormat RGB565 = new ScreenAssetPixelFormat(6, "RGB565", 16);

        public static implicit operator int(ScreenAssetPixelFormat pf) => pf.Mode;
        public static implicit operator byte(ScreenAssetPixelFormat pf) => (byte)pf.Mode;
        public static implicit operator string(ScreenAssetPixelFormat pf) => pf.Name;

        public static explicit operator ScreenAssetPixelFormat(int mode) => ScreenAssetPixelFormat.From(mode);
        public static explicit operator ScreenAssetPixelFormat(byte mode) => ScreenAssetPixelFormat.From(mode);
        public static explicit operator ScreenAssetPixelFormat(string mode) => ScreenAssetPixelFormat.From(mode);

        /// <summary>
        /// Equal only when both sides are non-null and their modes match.
        /// </summary>
        public static bool operator ==(ScreenAssetPixelFormat a, ScreenAssetPixelFormat b)
        {
            return (object)a != null && (object)b != null && a.Mode == b.Mode;
        }

        public static bool operator !=(ScreenAssetPixelFormat a, ScreenAssetPixelFormat b)
        {
            return (object)a == null || (object)b == null || a.Mode != b.Mode;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// An object of another type makes the cast throw, which is caught and reported as not
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            try
            {
                return obj != null && ((ScreenAssetPixelFormat)obj).Mode == Mode;
            }
            catch { }
            return false;
        }

        public override int GetHashCode()
        {
            return Mode;
        }
    }

    /// <summary>
    /// Index and MD5 of one memory block. Undefined is a shared instance with index 0 and sixteen
    /// zero bytes.
    /// </summary>
    public class MemoryBlockMetadata
    {
        public static readonly MemoryBlockMetadata Undefined = new MemoryBlockMetadata();

        public MemoryBlockMetadata(int index, byte[] md5Checksum)
        {
            Index = index;
            MD5Checksum = md5Checksum;
        }

        public MemoryBlockMetadata()
        {
            Index = 0;
            MD5Checksum = new byte[16];
        }

        public int Index { get; private set; }
        public byte[] MD5Checksum { get; private set; }

        /// <summary>
        /// The MD5 is shown only when it is exactly 16 bytes long.
        /// </summary>
        public override string ToString()
        {
            if (MD5Checksum != null && MD5Checksum.Length == 16)
            {
                return "#" + Index.ToString() + " (MD5: 0x" + Prinonia.Core.Encoders.HexEncoder.GetString(MD5Checksum) + ")";
            }
            else
            {
                return "#" + Index.ToString();
            }
        }
    }
}
