/*
 * Builds a temporary .cpfw bundle with one main firmware image and checks which versions
 * EliteFirmwareBurnerViewModel reports after SelectFirmwareBundle. WriteBundle takes the bundle
 * version and the main firmware version separately, so each view-model property can be traced to
 * its source.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using elitefirmwareburner_ui;
using Prinonia.Core.Firmware;
using Xunit;

namespace CPSProUI.Tests
{
    /// <summary>The Elite firmware update dialog's view model choosing a bundle (.cpfw) to burn.</summary>
    public sealed class SubjectsFirmwareUpdateTests
    {
        private static string WriteBundle(Version bundleVersion, Version mainVersion)
        {
            string path = Path.Combine(Path.GetTempPath(), "cpsproui-" + Guid.NewGuid().ToString("N") + ".cpfw");
            using (var stream = File.Create(path))
            using (var bundle = FirmwareBundle.Create(stream, bundleVersion, new DateTimeOffset(2025, 3, 4, 0, 0, 0, TimeSpan.Zero)))
            {
                // 4096 bytes at address 0x10, each byte being its index cast to a byte, so 0..255
                // repeats; the MD5 in the metadata is taken over exactly this data.
                var block = MemoryBlock.Create(0x10, Enumerable.Range(0, 4096).Select(i => (byte)i).ToArray());
                var metadata = new FirmwareMetadata(FirmwareMetadata.FWType.Main, 1, MD5.HashData(block.Data), mainVersion, "test", DateTimeOffset.UtcNow, true, new byte[20], new Version());
                bundle.AddMainFirmware(FirmwareFile.CreateFrom(new[] { block }, metadata), b => { });
            }
            // The bundle and the stream are disposed before the path is returned, so the file is
            // complete when the view model opens it.
            return path;
        }

        [Fact]
        public void SelectedBundleShowsItsVersions()
        {
            string path = WriteBundle(new Version(2, 3), new Version(2, 4));
            var viewModel = new EliteFirmwareBurnerViewModel(null, new UILogger());

            viewModel.SelectFirmwareBundle(path);

            Assert.Equal(path, viewModel.SelectedFileName);
            // Bundle version 2.3 is shown as text, while the main image's 2.4 comes back as a
            // Version; no display firmware was added, so its version stays null.
            Assert.Equal("2.3", viewModel.NewFirmwareVersion);
            Assert.Equal(new Version(2, 4), viewModel.NewMainVersion);
            Assert.Null(viewModel.NewDisplayVersion);
            File.Delete(path);
        }

        [Fact]
        public void BundleWithoutMajorVersionIsAnEngineeringBuild()
        {
            string path = WriteBundle(new Version(0, 5), new Version(0, 5));
            var viewModel = new EliteFirmwareBurnerViewModel(null, new UILogger());

            viewModel.SelectFirmwareBundle(path);

            // A bundle version with major 0 is shown with an engineering-build prefix instead of
            // its plain number.
            Assert.StartsWith("engineering-build-", viewModel.NewFirmwareVersion);
            File.Delete(path);
        }
    }
}
