/*
 * Packs signed firmware images, screen assets and a small text metadata record into a zip archive,
 * and unpacks them again. A bundle built with Create keeps the zip open in create mode. Each Add
 * call signs its component and writes it straight into a new entry, and Dispose writes the
 * metadata entry last before closing the zip. Load instead reads every entry into the properties
 * and the screen-asset dictionary in one pass and closes the source stream, so a loaded bundle
 * holds no archive. GetMetadata reads only the metadata entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Prinonia.Core.Firmware
{
    public class FirmwareBundle : IDisposable
    {
        /// <summary>
        /// Set only by Create. A bundle from Load leaves it null, and that is what lets Dispose
        /// skip the metadata write for loaded bundles.
        /// </summary>
        private ZipArchive _zipArchive;
        private ZipArchiveEntry _metadata;
        private ZipArchiveEntry _mainFirmwareEntry;
        private ZipArchiveEntry _displayFirmwareEntry;

        /// <summary>
        /// Null after Load when the archive has no entry named metadata.
        /// </summary>
        public FirmwareBundleMetadata Metadata { get; private set; }

        public FirmwareFile MainFirmware { get; private set; }
        public FirmwareFile DisplayFirmware { get; private set; }

        /// <summary>
        /// Keyed by the asset's metadata name. Load and AddScreenAsset both use Add, so a second
        /// asset with the same name throws.
        /// </summary>
        private Dictionary<string, ScreenAssetFile> _screenAssets = new Dictionary<string,ScreenAssetFile>();
        public IEnumerable<ScreenAssetFile> ScreenAssets { get { return _screenAssets.Values; } }

        private FirmwareBundle() { }

        public static FirmwareBundle Create(Stream outputStream, Version bundleVersion, DateTimeOffset bundleDate)
        {
            FirmwareBundle bundle = new FirmwareBundle();
            bundle.Metadata = new FirmwareBundleMetadata(bundleVersion, bundleDate);

            // leaveOpen is true, so disposing the bundle finishes the zip but leaves the caller's
            // stream open.
            bundle._zipArchive = new ZipArchive(outputStream, ZipArchiveMode.Create, true);

            return bundle;
        }

        public static FirmwareBundle Load(Stream inputStream)
        {
            FirmwareBundle bundle = new FirmwareBundle();

            // leaveOpen is false, so the input stream is closed once loading finishes; every entry
            // has to be fully parsed inside this block.
            using (ZipArchive archive = new ZipArchive(inputStream, ZipArchiveMode.Read, false))
            {
                foreach (ZipArchiveEntry file in archive.Entries)
                {
                    // This screen check is case-sensitive, while the firmware and metadata checks
                    // below ignore case. The asset name is the text between the prefix and the
                    // extension, e.g. screen.logo.fw gives logo. Replace removes every .fw in the
                    // name, not only the last one.
                    if (file.Name.StartsWith("screen.") && file.Name.EndsWith(".fw"))
                    {
                        ScreenAssetFile screenAsset = ScreenAssetFile.Load(file.Name.Substring("screen.".Length).Replace(".fw", ""), file.Open());
                        bundle._screenAssets.Add(screenAsset.Metadata.Name, screenAsset);
                    }
                    else if (file.Name.ToLowerInvariant().EndsWith("main-signed.fw"))
                    {
                        // Matching uses EndsWith, so any entry name ending in main-signed.fw, in
                        // any case, is loaded here. If several entries match, the last one in
                        // archive order wins.
                        bundle.MainFirmware = FirmwareFile.LoadFrom("main-signed.fw", file?.Open());
                    }
                    else if (file.Name.ToLowerInvariant().EndsWith("display-signed.fw"))
                    {
                        bundle.DisplayFirmware = FirmwareFile.LoadFrom("display-signed.fw", file?.Open());
                    }
                    else if (file.Name.ToLowerInvariant() == "metadata")
                    {
                        // Only an entry named exactly metadata, ignoring case, is read here;
                        // entries that match none of the branches are skipped.
                        bundle.Metadata = FirmwareBundleMetadata.From(file?.Open());
                    }
                }
            }

            return bundle;
        }

        /// <summary>
        /// Reads just the bundle metadata without parsing any firmware. Unlike Load, the name match
        /// here is case-sensitive. When no entry is found it returns the shared Empty instance,
        /// whose IsValid is false. The stream is closed in both cases.
        /// </summary>
        public static FirmwareBundleMetadata GetMetadata(Stream inputStream)
        {
            using (ZipArchive archive = new ZipArchive(inputStream, ZipArchiveMode.Read, false))
            {
                if (archive.Entries.Any(e => e.Name == "metadata"))
                {
                    return FirmwareBundleMetadata.From(archive.GetEntry("metadata")?.Open());
                }
            }

            return FirmwareBundleMetadata.Empty;
        }

        public bool HasScreenAsset(string name)
        {
            return _screenAssets.ContainsKey(name);
        }

        /// <summary>
        /// Returns null rather than throwing for an unknown name.
        /// </summary>
        public ScreenAssetFile GetScreenAsset(string name)
        {
            if (_screenAssets.ContainsKey(name))
            {
                return _screenAssets[name];
            }

            return null;
        }

        public int ScreenAssetsCount { get { return _screenAssets.Count; } }

        /// <summary>
        /// Writes into the zip, so it needs a bundle made by Create. The caller's firmware is left
        /// unchanged: its blocks are deep-copied, its metadata is re-issued with this bundle's
        /// version, and only the copy is signed and written.
        /// </summary>
        public void AddMainFirmware(FirmwareFile mainFirmware, Action<byte[]> blockSigner)
        {
            if (blockSigner == null)
            {
                throw new ArgumentException("The block signer cannot be null", nameof(blockSigner));
            }

            if (_mainFirmwareEntry != null)
            {
                _mainFirmwareEntry.Delete();
            }

            _mainFirmwareEntry = _zipArchive.CreateEntry("main-signed.fw", CompressionLevel.Optimal);

            // Generate MD5 batch for signing
            var mainFirmwareCpy =
                mainFirmware.MemoryBlocks.Select(mb => MemoryBlock.Create(mb.Index, (byte[])mb.Data.Clone()))
                    .ToArray();

            // Sign the firmware first
            MainFirmware = FirmwareFile.CreateFrom(mainFirmwareCpy,
                ((FirmwareMetadata)mainFirmware.Metadata).Copy(Metadata.Version));
            // Copy(Metadata.Version) throws for an unofficial build when the bundle version is
            // non-zero. CreateFrom then rechecks type, size and MD5 against the copied blocks, so
            // a bad image fails before any data is written to the entry.
            MainFirmware.Sign(blockSigner);

            // The entry stream has to be disposed before another entry is created, because a zip
            // in create mode allows only one open entry at a time.
            using (Stream entryStream = _mainFirmwareEntry.Open())
            {
                MainFirmware.Serialize(entryStream);
            }
        }

        /// <summary>
        /// Same steps as AddMainFirmware, applied to the display image and its display-signed.fw
        /// entry.
        /// </summary>
        public void AddDisplayFirmware(FirmwareFile displayFirmware, Action<byte[]> blockSigner)
        {
            if (blockSigner == null)
            {
                throw new ArgumentException("The block signer cannot be null", nameof(blockSigner));
            }

            if (_displayFirmwareEntry != null)
            {
                _displayFirmwareEntry.Delete();
            }

            _displayFirmwareEntry = _zipArchive.CreateEntry("display-signed.fw", CompressionLevel.Optimal);

            // Generate MD5 batch for signing
            var displayFirmwareCpy =
                displayFirmware.MemoryBlocks.Select(mb => MemoryBlock.Create(mb.Index, (byte[])mb.Data.Clone()))
                    .ToArray();

            // Sign the firmware first
            DisplayFirmware = FirmwareFile.CreateFrom(displayFirmwareCpy,
                ((FirmwareMetadata)displayFirmware.Metadata).Copy(Metadata.Version));
            DisplayFirmware.Sign(blockSigner);

            using (Stream entryStream = _displayFirmwareEntry.Open())
            {
                DisplayFirmware.Serialize(entryStream);
            }
        }

        /// <summary>
        /// Unlike the firmware methods, the asset is signed in place, and the caller's own object
        /// is what gets stored in the dictionary.
        /// </summary>
        public void AddScreenAsset(ScreenAssetFile screenAsset, Action<byte[]> blockSigner)
        {
            if (blockSigner == null)
            {
                throw new ArgumentException("The block signer cannot be null", nameof(blockSigner));
            }

            if (screenAsset == null)
            {
                throw new ArgumentException("The screen asset cannot be null", nameof(screenAsset));
            }

            string fileName = $"screen.{screenAsset.Metadata.Name}.fw";
            // Checked before CreateEntry, so a rejected duplicate leaves no entry behind in the
            // zip.
            if (_screenAssets.ContainsKey(screenAsset.Metadata.Name))
            {
                throw new ArgumentException("This entry has already been added", nameof(screenAsset));
            }

            ZipArchiveEntry screenEntry = _zipArchive.CreateEntry(fileName, CompressionLevel.Optimal);

            // Sign the firmware first
            screenAsset.Sign(blockSigner);

            using (Stream entryStream = screenEntry.Open())
            {
                screenAsset.Serialize(entryStream);
            }

            // The name is recorded only after the entry has been written.
            _screenAssets.Add(screenAsset.Metadata.Name, screenAsset);
        }

        /// <summary>
        /// Has effect only when called before Dispose, because the metadata is serialized at that
        /// point.
        /// </summary>
        public void SetBundleMessage(string message)
        {
            Metadata.Message = message;
        }

        /// <summary>
        /// Writing the metadata here, after every Add, puts the metadata entry last in the zip.
        /// Serialize disposes its writer, which closes the entry stream before the archive itself
        /// is disposed.
        /// </summary>
        public void Dispose()
        {
            if (_zipArchive != null && _zipArchive.Mode == ZipArchiveMode.Create)
            {
                // Serialize Metadata LAST
                _metadata = _zipArchive.CreateEntry("metadata", CompressionLevel.Optimal);
                Metadata.Serialize(_metadata.Open());
            }

            _zipArchive?.Dispose();
        }
    }
}
