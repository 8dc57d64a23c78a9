/*
 * Unit tests for the wire format without any pipe. Requests are checked against frames worked out
 * by hand, and reply frames built with Frame are fed one character at a time through
 * CommandParser, the same path the listener uses. The reply decoding test takes its rows from
 * Replies as (name, body, reader, expected); the reader turns the decoded command into a string to
 * compare. Further tests cover frames in square brackets, rejected frames and recovery after junk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prinonia.Core.Encoders;
using Prinonia.Core.Firmware;
using VASTRemote.Commands;
using VASTRemote.Communication;
using Xunit;

namespace VASTRemote.Tests
{
    public class ProtocolTests
    {
        /// <summary>Frames a body the way the instrument does: hex, then the 16-bit byte sum.</summary>
        internal static string Frame(string body, char open = '(', char close = ')')
        {
            // The body is decoded from hex, its bytes are summed, and the sum is masked to 16
            // bits; for 03000102 the bytes 03 00 01 02 give 0006.
            var sum = HexEncoder.GetBytes(body).Sum(b => b) & 0xFFFF;
            return $"{open}{body}{sum:X4}{close}";
        }

        internal static Command Parse(string frame)
        {
            var parser = new CommandParser();
            // The parser takes one character at a time, the same way the listener receives them.
            foreach (var c in frame) parser.Parse(c);
            return parser.Deserialize();
        }

        private static string Hex(params int[] bytes) => string.Concat(bytes.Select(b => b.ToString("X2")));

        // What the listener sends: request frames, worked out by hand (id, guid, parameters, checksum).
        [Fact]
        public void Requests_are_encoded_as_the_instrument_expects()
        {
            var status = new GetStatusCommand();
            status.Guid = 0x000102;
            // Checksum: 03 + 00 + 01 + 02 = 6, written as 0006 before the closing parenthesis.
            Assert.Equal("(030001020006)", status.Serialize());

            var time = new SetTimeCommand(new DateTimeOffset(2026, 12, 13, 9, 15, 30, 456, TimeSpan.Zero));
            time.Guid = 1;
            // 45 30 15 09 | Sunday = 00 | 13 12 26
            Assert.Equal(Frame("0B000001" + "4530150900131226"), time.Serialize());

            var mode = new SetOperatingModeCommand(true) { Guid = 2 };
            // The body 01 000002 01 sums to 4.
            Assert.Equal("(01000002010004)", mode.Serialize());

            var channels = new ConfigureChannelsCommand(true, false, true) { Guid = 3 };
            // The bytes 04 00 00 03 09 00 sum to 0x10.
            Assert.Equal("(040000030900" + "0010)", channels.Serialize());

            var write = new WriteExternalFlashCommand(5, new byte[] { 1, 2, 3 }, CommandTarget.Remote) { Guid = 4 };
            // An enum formatted with X2 gives its numeric id in hex; the parameters are the data
            // length (0003), then the block index (0005), then the data bytes.
            Assert.Equal(Frame($"{CommandType.WriteExternalFlash:X2}000004" + "0003" + "0005" + "010203"), write.Serialize());

            var read = new ReadExternalFlashCommand(300) { Guid = 5 };
            // Block 300 is 0x012C.
            Assert.Equal(Frame($"{CommandType.ReadExternalFlash:X2}000005012C"), read.Serialize());

            // a display frame is bracketed
            Assert.Equal("[07000006000D]", new GetFirmwareInfoCommand(CommandTarget.Display) { Guid = 6 }.Serialize());
        }

        public static IEnumerable<object[]> Replies()
        {
            // From the expected string: 0x0A0B is 2571, 0x0020 is 32, 0x0964 is 2404 and reads as
            // 24.04, and 12 34 56 78 reads as 12:34:56.78, which is 45296780 ms.
            string status = Hex(0x01, 0x00, 0x0A, 0x0B, 0, 0, 0x10, 0, 0, 0x20, 0x00, 0x09, 0x64, 0x12, 0x34, 0x56, 0x78, 0x02, 0, 0);
            yield return Row("status", "03000001" + "00" + status,
                c => { var s = ((GetStatusCommand)c).Status; return $"{s.Mode}/{s.IsCollecting}/{s.BPTemperatureRaw}/{s.TRTemperatureRaw}/{s.AmbientTemp}/{s.Timestamp}/{s.StreamSource}"; },
                "1/True/2571/32/24.04/45296780/2");
            // a status reply as GetStatusCommand itself writes it: the ambient temperature reads back in degrees
            var statusReply = new GetStatusCommand(CommandTarget.Remote, new InstrumentStatusEventArgs { AmbientTemp = 23.5M });
            statusReply.AsResponse(new GetStatusCommand());
            // Substring drops the opening bracket and the last five characters (four checksum
            // digits and the closing bracket), leaving the body that Row expects.
            yield return Row("status round trip", statusReply.Serialize().Substring(1, statusReply.Serialize().Length - 6),
                c => ((GetStatusCommand)c).Status.AmbientTemp.ToString(System.Globalization.CultureInfo.InvariantCulture), "23.5");
            yield return Row("time", "0A000001" + "00" + "4530150903131226",
                c => ((GetTimeCommand)c).Time.ToString("o"), "2026-12-13T09:15:30.4500000+00:00");
            yield return Row("set time echo", "0B000001" + "00" + "00" + "4530150900131226",
                c => ((SetTimeCommand)c).Time.ToString("o"), "2026-12-13T09:15:30.4500000+00:00");

            // BP C1..C6, TR C1..C6, AR C1..C6, bootloader 3, bundle 0x0102
            string factory = "1111" + "2222" + "3333" + "4444" + "7D00" + "8000" + string.Concat(Enumerable.Repeat("0001", 12)) + "0003" + "0102";
            // C1 0x1111 reads as 4369, the TR C5 word 0001 as 1, bootloader 0003 as 3.0 and bundle
            // 0x0102 as 258.0.
            yield return Row("factory parameters", "06000001" + "00" + factory,
                c =>
                {
                    var f = ((GetFactoryParamsCommand)c).FactoryParams;
                    // raw = C5*Q5 + 32000 -> (2000 + 32000 * 32768 / 2097152) / 100 = 25 C
                    return $"{f.BPCoefficients.PressureSensitivity_C1}/{f.TRCoefficients.ReferenceTemp_C5}/{f.BootloaderVersion}/{f.FirmwareBundleVersion}/{f.GetTemperature(32000 * 128 + 32000, f.BPCoefficients)}";
                },
                "4369/1/3.0/258.0/25");

            // Metadata built in memory and serialized by GetFirmwareInfoCommand itself, so this
            // row checks that its own encoding decodes back to type, version and size.
            var meta = new FirmwareMetadata(FirmwareMetadata.FWType.Main, 12, new byte[16], new Version(2, 5), "CPS", new DateTimeOffset(2024, 3, 1, 0, 0, 0, TimeSpan.Zero), false, new byte[20], new Version());
            var info = new GetFirmwareInfoCommand(CommandTarget.Remote, meta);
            info.AsResponse(new GetFirmwareInfoCommand());
            yield return Row("firmware info", info.Serialize().Substring(1, info.Serialize().Length - 6),
                c => { var m = ((GetFirmwareInfoCommand)c).Metadata; return $"{m.FirmwareType}/{m.Version}/{m.SizeInBlocks}"; }, "Main/2.5/12");

            yield return Row("operating mode", "01000001" + "00" + "01", c => ((SetOperatingModeCommand)c).Collect.ToString(), "1");
            yield return Row("channel configuration", "04000001" + "00", c => c.GetType().Name, "ConfigureChannelsCommand");

            // data frame: seq 42; sample 0: 500 us, PLE 100, SC FFFFFE, BP 0x000300; RTC 09:15:30.25
            var frame = new byte[709];
            // Guid 000007 becomes Id 7; bytes 4 and 5 (0x01F4) give the 500 us offset, and bytes
            // 25 to 27 (00 03 00) give BP 768.
            frame[2] = 42;
            frame[4] = 0x01; frame[5] = 0xF4; frame[8] = 100; frame[9] = 0xFF; frame[10] = 0xFF; frame[11] = 0xFE; frame[26] = 0x03;
            frame[705] = 0x25; frame[706] = 0x30; frame[707] = 0x15; frame[708] = 0x09;
            yield return Row("data frame", "41000007" + "00" + HexEncoder.GetString(frame),
                c => { var d = ((DataFrameReadyCommand)c).Params; var s = d.Samples[0]; return $"{d.Id}/{d.Seq}/{s.MicroSecondsOffset}/{s.PLE}/{s.SC}/{s.BP}/{d.Samples.Length}/{d.RTC}"; },
                "7/42/500/100/-1/768/18/09:15:30.2500000");

            // flash
            yield return Row("read external flash", $"{CommandType.ReadExternalFlash:X2}000001" + "00" + "012C" + "DEADBEEF",
                c => { var r = (ReadExternalFlashCommand)c; return $"{r.BlockIndex}/{HexEncoder.GetString(r.Data)}"; }, "300/DEADBEEF");
            // A status byte of 01 instead of 00 decodes as Success false with FailureCode 1, and
            // the frame carries no parameters.
            yield return Row("write external flash refused", $"{CommandType.WriteExternalFlash:X2}000001" + "01",
                c => { var w = (WriteExternalFlashCommand)c; return $"{w.Success}/{w.FailureCode}"; }, "False/1");
            yield return Row("read internal flash", "80000001" + "00" + "07" + "CAFE",
                c => { var r = (ReadInternalFlashCommand)c; return $"{r.BlockIndex}/{HexEncoder.GetString(r.Data)}"; }, "7/CAFE");
            string md5 = "00112233445566778899AABBCCDDEEFF";
            yield return Row("internal flash checksum", $"{CommandType.GetInternalFlashChecksum:X2}000001" + "00" + "02" + "00000000" + md5,
                c => { var b = ((GetInternalFlashChecksumCommand)c).BlockMetadata; return $"{b.Index}/{HexEncoder.GetString(b.MD5Checksum)}"; }, "2/" + md5);
            // Start index 0x0010 with a count of 02 yields the blocks 16 and 17, one MD5 each.
            yield return Row("external flash checksums", "8E000001" + "00" + "0010" + "02" + "000000" + md5 + md5,
                c => string.Join(",", ((GetExternalFlashChecksumCommand)c).BlockMetadata.Select(b => b.Index)), "16,17");
            // Progress byte 0x50 is 80; this reply is flagged as an event.
            yield return Row("save firmware progress", $"{CommandType.SaveFirmwareProgress:X2}000009" + "00" + "50",
                c => $"{((SaveFirmwareProgressMessage)c).Status}/{c.IsEvent()}", "80/True");
            yield return Row("save firmware", "86000001" + "00", c => c.GetType().Name, "SaveFirmwareCommand");
            yield return Row("enter bootloader", "8B000001" + "00", c => c.GetType().Name, "EnterBootloaderCommand");
            yield return Row("exit bootloader", $"{CommandType.ExitBootloader:X2}000001" + "00" + "ABCD",
                c => HexEncoder.GetString(((ExitBootLoaderModeCommand)c).Checksum), "ABCD");
        }

        /// <summary>
        /// Packs one row for MemberData, in the parameter order of Instrument_replies_are_decoded.
        /// </summary>
        private static object[] Row(string name, string body, Func<Command, string> read, string expected)
            => new object[] { name, body, read, expected };

        [Theory]
        [MemberData(nameof(Replies))]
        public void Instrument_replies_are_decoded(string name, string body, Func<Command, string> read, string expected)
        {
            // Every row's body is framed with parentheses, so each command must come back with the
            // Remote target.
            var command = Parse(Frame(body));
            Assert.True(command.IsResponse, name);
            Assert.Equal(CommandTarget.Remote, command.Target);
            Assert.Equal(expected, read(command));
        }

        [Fact]
        public void Display_frames_are_tagged_display()
        {
            // The same body in square brackets must decode with the Display target.
            var command = Parse(Frame("86000001" + "00", '[', ']'));
            Assert.Equal(CommandTarget.Display, command.Target);
        }

        [Theory]
        [InlineData("bad checksum", "(0300000100FFFF)", "invalid checksum")]
        [InlineData("unknown id", "(7E00000100007F)", "not a known command")]
        [InlineData("cut short", "(03000001", "incomplete")]
        [InlineData("garbled byte", "(03000Z0100)", "incomplete")]
        public void Garbled_or_partial_frames_are_rejected(string name, string frame, string message)
        {
            var parser = new CommandParser();
            foreach (var c in frame) parser.Parse(c);
            var ex = Assert.Throws<InvalidOperationException>(() => parser.Deserialize());
            Assert.Contains(message, ex.Message);
            // The name only labels the case; asserting on it keeps the parameter in use.
            Assert.False(string.IsNullOrEmpty(name));
        }

        [Fact]
        public void Parser_recovers_at_the_next_frame_after_junk()
        {
            var parser = new CommandParser();
            // The opening parenthesis of the complete frame restarts parsing, so the broken frame
            // and the junk after it are dropped.
            foreach (var c in "(0300Q" + "junk" + Frame("0A000005" + "00" + "4530150903131226")) parser.Parse(c);
            var time = (GetTimeCommand)parser.Deserialize();
            // Guid 5 and the year 2026 come from the complete frame, proving the earlier junk left
            // no trace.
            Assert.Equal(5, time.Guid);
            Assert.Equal(2026, time.Time.Year);
        }
    }
}
