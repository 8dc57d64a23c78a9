/*
 * Writes a minimal MP4 file and opens it through PlayableMedia with a DSFilterManager that knows
 * an MP4 demultiplexer. It checks the file's duration and that written metadata survives a reopen;
 * a second test covers filter registration and lookup by alias or guid. Box and BigEndian build
 * ISO box bytes by hand: a big-endian 32-bit size that counts its own header, a four-letter type,
 * then the body.
 */
using System;
using System.IO;
using System.Linq;
using Prinonia.Media;
using Prinonia.Media.Filters;
using Prinonia.Media.Playback;
using Xunit;

namespace Prinonia.Media.Tests {
    public class MediaTests {
        private static byte[] Box(string type, params byte[][] content) {
            byte[] body = content.SelectMany(b => b).ToArray();
            // The size counts the 4-byte length and the 4-byte type, so Box("mdat", new byte[16])
            // writes 24; BitConverter's bytes are reversed into big-endian order.
            byte[] size = BitConverter.GetBytes(8 + body.Length).Reverse().ToArray();
            return size.Concat(System.Text.Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }

        private static byte[] BigEndian(int value) => BitConverter.GetBytes(value).Reverse().ToArray();

        /// <summary>An MP4 file with only a movie header: timescale 1000, duration 12500 (12.5 s).</summary>
        private static byte[] Mp4() {
            // The mvhd body starts with 12 zero bytes, then timescale 1000 and duration 12500,
            // which reads as 12500 / 1000 = 12.5 s.
            byte[] mvhd = Box("mvhd", new byte[12], BigEndian(1000), BigEndian(12500), BigEndian(0x10000), new byte[] { 1, 0 }, new byte[10],
                BigEndian(0x10000), new byte[12], BigEndian(0x10000), new byte[12], BigEndian(0x40000000), new byte[24], BigEndian(1));
            // The file is an ftyp box, a moov box holding the mvhd, then an mdat box of 16 zero
            // bytes.
            return Box("ftyp", System.Text.Encoding.ASCII.GetBytes("isom"), BigEndian(512), System.Text.Encoding.ASCII.GetBytes("isommp41"))
                .Concat(Box("moov", mvhd)).Concat(Box("mdat", new byte[16])).ToArray();
        }

        [Fact]
        public void MediaFile_OpensWithItsDuration_AndKeepsTheMetadataWritten() {
            string path = Path.Combine(Path.GetTempPath(), "media-" + Guid.NewGuid() + ".mp4");
            File.WriteAllBytes(path, Mp4());
            using var manager = new DSFilterManager();
            var demux = manager.RegisterFilter(@"lib\dshow\mp4demux.dll", new Guid("025BE2E4-1787-4da4-A585-C5B2B9EEB57C"), DSFilterType.Demultiplexor, "GDCL MP4 Demultiplexor");
            // The demultiplexer is registered and aliased before FromFile, which is given this
            // manager when it opens the file.
            manager.RegisterFilterAlias("SML_DMPX_MP4", demux);

            // As MediaHelper.GetVideoRecordingStartTimeAndDuration: open, duration, read, set, commit.
            IPlayableMedia media = PlayableMedia.FromFile(path, manager);
            var editor = (IMetaDataEditor)media;
            Assert.Equal(TimeSpan.FromSeconds(12.5), media.GetDuration());
            Assert.Null(editor.GetMetadataAttribute("RecordingStartTime"));
            var start = new DateTimeOffset(2024, 5, 6, 7, 8, 9, TimeSpan.FromHours(2));
            editor.SetMetadataAttribute("RecordingStartTime", start);
            editor.SetMetadataAttribute("RecordingMetaDataVersion", new Version(4, 2, 0, 7));
            // Commit writes the metadata; the second FromFile then opens a new object, so the
            // values checked below come from the file.
            editor.CommitMetadataChanges();

            IPlayableMedia reopened = PlayableMedia.FromFile(path, manager);
            var readBack = (IMetaDataEditor)reopened;
            Assert.Equal(TimeSpan.FromSeconds(12.5), reopened.GetDuration());
            var read = Assert.IsType<DateTimeOffset>(readBack.GetMetadataAttribute("RecordingStartTime"));
            // DateTimeOffset equality compares only the UTC instant, so local time and offset are
            // checked separately to prove the +2 h offset itself was kept.
            Assert.Equal(start.DateTime, read.DateTime);
            Assert.Equal(start.Offset, read.Offset);
            // The Version that was written comes back in its string form.
            Assert.Equal("4.2.0.7", readBack.GetMetadataAttribute("RecordingMetaDataVersion"));
            File.Delete(path);
        }

        [Fact]
        public void FilterManager_RegistersEachGuidOnce_AndFindsFiltersByAliasOrGuid() {
            using var manager = new DSFilterManager();
            var guid = new Guid("71183C45-F4FA-4B10-9E04-F9040CB19139");
            IDSFilterInfo encoder = manager.RegisterFilter(@"lib\dshow\imfx_h264_enc.dll", guid, DSFilterType.VideoEncoder, "Intel Media H264 Encoder");
            manager.RegisterFilterAlias("H264", encoder);

            Assert.Same(encoder, manager.GetFilterInfo("H264"));
            Assert.Same(encoder, manager.GetFilterInfo(guid.ToString()));
            // Looking up the factory by alias and by the braced, upper-case guid string gives the
            // same object.
            Assert.Same(manager.GetFactory("H264"), manager.GetFactory("{" + guid.ToString().ToUpper() + "}"));
            Assert.Null(manager.GetFactory("unknown"));
            // A second registration of an already registered guid throws, even with a different
            // dll.
            Assert.Throws<InvalidOperationException>(() => manager.RegisterFilter("other.dll", guid, DSFilterType.VideoEncoder, "Other"));
            // Creating an instance from this registration is expected to throw MediaException.
            Assert.Throws<MediaException>(() => manager.GetFactory(encoder).CreateFilterInstance());
            // VideoTransform includes the Video flag bits.
            Assert.True(DSFilterType.VideoTransform.HasFlag(DSFilterType.Video));
        }
    }
}
