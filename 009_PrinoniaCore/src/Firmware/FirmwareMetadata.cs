/*
 * Describes a firmware image: its type, size, version, vendor, date, build flag, hashes and free
 * key/value extras. It packs this description into, and out of, a fixed byte layout stored in the
 * firmware's metadata block. ToBytes and FromBytes are the two halves of that layout and must
 * change together; FirmwareFile places the layout 16 bytes into a 4096-byte block. The class also
 * supplies value equality with a matching hash code, and a human-readable text form used in
 * firmware file headers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Prinonia.Core.Encoders;

namespace Prinonia.Core.Firmware
{
    public class FirmwareMetadata : IComponentMetadata, IEqualityComparer<IComponentMetadata>
    {
        /// <summary>
        /// Stored as one byte at offset 0x11. FromBytes maps only 1 and 2 back; any other byte,
        /// including 128, reads as Uninitialized.
        /// </summary>
        public enum FWType : int
        {
            Uninitialized = 0,
            Main = 1,
            Display = 2,
            Legacy = 128,
        }

        public int SizeInBlocks { get; private set; }
        /// <summary>
        /// Always 0x10 from the constructor. FirmwareFile uses it as the index of the first data
        /// block.
        /// </summary>
        public int StartAddress { get; private set; }
        public Version Version { get; private set; }
        public Version BundleVersion { get; private set; }
        public string Vendor { get; private set; }
        public DateTimeOffset Date { get; private set; }
        public bool IsOfficialBuild { get; private set; }

        public byte[] GitCommit { get; private set; }
        public byte[] MD5Checksum { get; private set; }

        public FWType FirmwareType { get; private set; }

        private Dictionary<string, string> _extra = new Dictionary<string, string>();

        /// <summary>
        /// md5Checksum and gitHash are kept by reference, not copied. ToBytes assumes 16 and 20
        /// bytes, which together fill offsets 0 to 0x3B.
        /// </summary>
        public FirmwareMetadata(FWType type, int sizeInBlocks, byte[] md5Checksum /* 16 */, Version version, string vendor, DateTimeOffset date, bool officialBuild, byte[] gitHash /* 20 */, Version bundleVersion)
        {
            Version = version;
            SizeInBlocks = sizeInBlocks;
            MD5Checksum = md5Checksum;
            FirmwareType = type;
            Date = date;
            Vendor = (vendor != null) ? vendor : "";
            IsOfficialBuild = officialBuild;
            GitCommit = gitHash;
            StartAddress = 0x10;
            BundleVersion = bundleVersion;

            // new Version() is 0.0, so any non-zero bundle version requires an official build.
            // FromBytes passes 0.0 when no bundle version is stored, which keeps unofficial images
            // loadable.
            if(BundleVersion != new Version() && !IsOfficialBuild)
            {
                throw new ArgumentException("Cannot created metadata with BundleVersion > 0 for un-official builds", nameof(bundleVersion));
            }
        }

        /// <summary>
        /// The checksum and hash arrays are shared with the copy, while extras are re-added one by
        /// one into the copy's own dictionary. Passing a non-zero bundleVersion throws for an
        /// unofficial build.
        /// </summary>
        public FirmwareMetadata Copy(Version bundleVersion)
        {
            FirmwareMetadata copy = new FirmwareMetadata(FirmwareType, SizeInBlocks, MD5Checksum, Version, Vendor, Date, IsOfficialBuild, GitCommit, bundleVersion);
            foreach(KeyValuePair<string, string> pair in Extra)
            {
                copy.PutExtra(pair.Key, pair.Value);
            }

            return copy;
        }

        public FirmwareMetadata Copy()
        {
            return Copy(BundleVersion);
        }

        public static readonly FirmwareMetadata Empty = new FirmwareMetadata(FWType.Uninitialized, 0, new byte[16], new Version(0, 0), "", new DateTimeOffset(DateTime.MinValue, TimeSpan.Zero), false, new byte[20], new Version(0, 0));

        /// <summary>
        /// Gets the name of the Firmware or Component that this metadata represents
        /// </summary>
        public string Name
        {
            get
            {
                return FirmwareType.ToString();
            }
        }

        public IEnumerable<KeyValuePair<string, string>> Extra
        {
            get
            {
                return _extra;
            }
        }

        /// <summary>
        /// Overwrites an existing key instead of throwing as Dictionary.Add would.
        /// </summary>
        public void PutExtra(string key, string value)
        {
            if (_extra.ContainsKey(key))
            {
                _extra[key] = value;
            }
            else
            {
                _extra.Add(key, value);
            }
        }

        public string GetExtra(string key)
        {
            if(_extra.ContainsKey(key))
            {
                return _extra[key];
            }

            return null;
        }

        /// <summary>
        /// Writes a fixed layout relative to offset. 0x00 holds the MD5 and 0x10 the block count.
        /// 0x11 holds the type, and 0x12 and 0x13 the major and minor version. 0x14 to 0x16 hold
        /// year minus 2000, month and day. 0x17 holds the vendor as 16 UTF-8 bytes, truncated or
        /// zero-padded. 0x27 holds the official flag and 0x28 the git hash. Single-byte fields keep
        /// only their low 8 bits, e.g. 300 blocks would store 44.
        /// </summary>
        public void ToBytes(byte[] buffer, int offset)
        {
            // Serialize this metadata object
            Array.Copy(MD5Checksum, 0, buffer, offset, MD5Checksum.Length);
            buffer[offset + 0x10] = (byte)SizeInBlocks;
            buffer[offset + 0x11] = (byte)FirmwareType;
            buffer[offset + 0x12] = (byte)Version.Major;
            buffer[offset + 0x13] = (byte)Version.Minor;
            buffer[offset + 0x14] = (byte)(Date.Year - 2000);
            buffer[offset + 0x15] = (byte)Date.Month;
            buffer[offset + 0x16] = (byte)Date.Day;
            byte[] vendor = Encoding.UTF8.GetBytes(Vendor);
            Array.Copy(vendor, 0x00, buffer, offset + 0x17, Math.Min(0x10, vendor.Length));
            for (int i = Math.Min(0x10, vendor.Length); i < 0x10; i++)
            {
                buffer[offset + 0x17 + i] = 0x00;
            }
            buffer[offset + 0x27] = IsOfficialBuild ? (byte)1 : (byte)0;
            Array.Copy(GitCommit, 0, buffer, offset + 0x28, GitCommit.Length);

            // We wrote 60 bytes of header. We also want to write the bundle version at the end so our serializer can read it.
            if(buffer.Length > offset + 61)
            {
                // These bytes read 0xFF when no bundle version is present
                buffer[offset + 60] = (byte)((BundleVersion.Major >> 8) & 0xFF);
                // Only the major part is kept, big-endian: major 300 gives 0x01 at offset 60 and
                // 0x2C at offset 61.
                buffer[offset + 61] = (byte)(BundleVersion.Major & 0xFF);
            }

            // Now write the extra metadata 
            if (buffer.Length > offset + 241)
            {
                // Extras are stored as key=value lines, each ending in a newline.
                string all = "";
                foreach (KeyValuePair<string, string> pair in Extra)
                {
                    all += $"{pair.Key}={pair.Value}";
                    all += "\n";
                }

                // The two-byte count at 240 and 241 is the text length minus one, and one byte
                // less than the encoded text is copied, so the final newline is left out. For
                // example, the single pair a=1 gives a=1 plus a newline, length 4. That stores
                // count 3 and puts the three bytes a=1 at offset 242.
                if (all.Length > 0 && buffer.Length > offset + 241 + all.Length)
                {
                    // Leading byte
                    buffer[offset + 240] = (byte)(((all.Length - 1) >> 8) & 0xFF);
                    buffer[offset + 241] = (byte)((all.Length - 1) & 0xFF);

                    var extras = Encoding.UTF8.GetBytes(all);
                    Array.Copy(extras, 0, buffer, offset + 242, Math.Min(2048, extras.Length - 1));
                }
            }
        }

        /// <summary>
        /// Parses the layout that ToBytes writes, starting at offset. The data must be at least
        /// 0x3C bytes long, i.e. everything up to the end of the git hash. Fields that are missing
        /// or out of range fall back to defaults instead of failing.
        /// </summary>
        public static FirmwareMetadata FromBytes(byte[] buffer, int offset, int length)
        {
            byte[] checkSum = new byte[0x10];
            int sizeBlocks = 0;
            Version version = null;
            Version bundleVersion = null;
            var type = FWType.Uninitialized;
            string vendor;
            DateTime compileDate = new DateTime(2000, 1, 1);
            byte[] gitHash = new byte[0x14];
            bool official;

            if (length < 0x3C || buffer.Length < offset + length)
            {
                throw new Exception("Firmware metadata could not be parsed from memory buffer");
            }

            // Read MD5 Hash
            Array.Copy(buffer, offset, checkSum, 0, checkSum.Length);
            sizeBlocks = buffer[offset + 0x10];
            // Read Firmware Type
            if (buffer[offset + 0x11] == 0x01)
            {
                type = FWType.Main;
            }
            else if (buffer[offset + 0x11] == 0x02)
            {
                type = FWType.Display;
            }
            // Read Version Major and Minor
            version = new Version(buffer[offset + 0x12], buffer[offset + 0x13]);
            // Read vendor
            vendor = Encoding.UTF8.GetString(buffer, offset + 0x17, 0x10).Trim();
            // The vendor field is zero-padded, so the text is cut at the first NUL.
            if (vendor.IndexOf('\0') >= 0)
                vendor = vendor.Substring(0, vendor.IndexOf('\0'));

            // Read compile date
            if (buffer[offset + 0x14] >= 20 && buffer[offset + 0x14] <= 100 && buffer[offset + 0x15] >= 1 && buffer[offset + 0x15] <= 12 &&
                buffer[offset + 0x16] >= 1 && buffer[offset + 0x16] <= 31)
            {
                // The date is used only when the year byte is 20 to 100 (2020 to 2100), the month
                // 1 to 12 and the day 1 to 31; otherwise it stays 2000-01-01. A build date before
                // 2020 written by ToBytes therefore reads back as 2000-01-01.
                compileDate = new DateTime(2000 + buffer[offset + 0x14], buffer[offset + 0x15], buffer[offset + 0x16]);
            }

            // Read git SHA1
            Array.Copy(buffer, offset + 0x28, gitHash, 0, gitHash.Length);

            // Read official status
            official = buffer[offset + 0x27] != 0x00;

            //Read if available Bundle Version
            bundleVersion = new Version(0, 0);
            // With FirmwareFile's call, offset 16 and length 4080, both this check and the extras
            // check below pass.
            if (length > offset + 61)
            {
                // A stored value is taken only when neither byte is 0xFF; otherwise the bundle
                // version stays 0.0.
                if (buffer[offset + 60] != 0xFF && buffer[offset + 61] != 0xFF)
                {
                    bundleVersion = new Version((buffer[offset + 60] << 8) + (buffer[offset + 61]), 0);
                }
            }

            // Throws ArgumentException if a non-zero bundle version was read for an unofficial
            // build.
            FirmwareMetadata metadata = new FirmwareMetadata(type, sizeBlocks, checkSum, version, vendor, compileDate, official, gitHash, bundleVersion);

            // Read if available Extra metadata
            if (length > offset + 241)
            {
                // byteCount is the stored value, the text length minus one, so the last newline
                // isn't read. The split on newline then recovers each key=value line.
                int byteCount = ((buffer[offset + 240] << 8) + buffer[offset + 241]);
                if (length > (241 + byteCount))
                {
                    string fromBytes = Encoding.UTF8.GetString(buffer, offset + 242, byteCount).Trim();
                    foreach (string line in fromBytes.Split('\n'))
                    {
                        int idx = line.Trim().IndexOf("=");
                        // Lines with no = or with nothing before it are skipped.
                        if (idx > 0)
                        {
                            string key = line.Substring(0, idx);
                            string value = line.Substring(idx + 1);
                            metadata.PutExtra(key, value);
                        }
                    }
                }
            }

            return metadata;
        }

        public override string ToString()
        {
            if (FirmwareType == FWType.Legacy)
            {
                return "legacy firmware";
            }
            else if (MD5Checksum != null || FirmwareType == FWType.Uninitialized)
            {
                return FirmwareType + " firmware: v" + this.Version + " (bv: " + BundleVersion.Major + "), " + SizeInBlocks + " blocks (MD5: 0x" + HexEncoder.GetString(MD5Checksum) + "; vendor: " + Vendor + "; built: " + Date.Date.ToShortDateString() + "; official: " + IsOfficialBuild + ";" + HexEncoder.GetString(GitCommit) + ")";
            }
            return "uninitialized";
        }

        /// <summary>
        /// Every line begins with #, so this text can sit in a firmware file header without being
        /// read as hex data.
        /// </summary>
        public virtual string ToString(ComponentMetadataFormat format)
        {
            if (format == ComponentMetadataFormat.HumanReadable)
            {
                string outValue = string.Format("# Firmware Type: {0}\n# MD5: {1}\n# Blocks: {2}\n# Vendor: {3}\n# Version: {4}\n# Date: {5}\n# IsOfficialBuild: {6}\n# GitHash: {7}\n",
                    FirmwareType.ToString(), HexEncoder.GetString(MD5Checksum), SizeInBlocks, Vendor, Version, Date.UtcDateTime.ToShortDateString(), IsOfficialBuild, HexEncoder.GetString(GitCommit));

                // Only the major part is shown, matching what ToBytes stores.
                if (BundleVersion.Major > 0)
                {
                    outValue += $"# Bundle Version: {BundleVersion.Major}\n";
                }

                foreach (KeyValuePair<string, string> pair in Extra)
                {
                    outValue += $"# Extra: {pair.Key}={pair.Value}\n";
                }

                // Strip last \n
                return outValue.Substring(0, outValue.Length - 1);
            }
            else
            {
                return ToString();
            }
        }

        public override bool Equals(object other)
        {
            return Equals(this, other as FirmwareMetadata);
        }

        public override int GetHashCode()
        {
            return GetHashCode(this);
        }

        /// <summary>
        /// Returns false when either argument isn't a FirmwareMetadata, null included. Name is
        /// derived from FirmwareType, so comparing Name adds nothing beyond the type check. Extras
        /// are compared key by key from each side.
        /// </summary>
        public bool Equals(IComponentMetadata x, IComponentMetadata y)
        {
            var meta1 = x as FirmwareMetadata;
            var meta2 = y as FirmwareMetadata;

            if(meta1 == null || meta2 == null)
            {
                return false;
            }

            if(meta1.Name == meta2.Name &&
                meta1.FirmwareType == meta2.FirmwareType && meta1.Version == meta2.Version && meta1.SizeInBlocks == meta2.SizeInBlocks &&
                meta1.Vendor == meta2.Vendor && meta1.BundleVersion == meta2.BundleVersion && meta1.StartAddress == meta2.StartAddress &&
                meta1.IsOfficialBuild == meta2.IsOfficialBuild)
            {
                if((meta1.MD5Checksum == null && meta2.MD5Checksum == null) || meta1.MD5Checksum.SameAs(meta2.MD5Checksum, NullsAre.Different))
                {
                    if ((meta1.GitCommit == null && meta2.GitCommit == null) || meta1.GitCommit.SameAs(meta2.GitCommit, NullsAre.Different))
                    {
                        if(meta1.Extra.All(xtr => xtr.Value == meta2.GetExtra(xtr.Key)) && meta2.Extra.All(xtr => xtr.Value == meta1.GetExtra(xtr.Key)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses only fields that Equals also compares and leaves out the arrays and extras. Equal
        /// objects therefore share a hash, while objects that differ only in checksum collide.
        /// </summary>
        public int GetHashCode(IComponentMetadata obj)
        {
            var meta = obj as FirmwareMetadata;
            if (meta == null)
            {
                return obj.GetHashCode();
            }

            int hash = (int)meta.FirmwareType;
            hash = (hash * 397) ^ meta.SizeInBlocks;
            hash = (hash * 397) ^ (meta.Version?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (meta.Vendor?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ (meta.BundleVersion?.GetHashCode() ?? 0);
            hash = (hash * 397) ^ meta.StartAddress;
            hash = (hash * 397) ^ (meta.IsOfficialBuild ? 1 : 0);
            return hash;
        }
    }
}
