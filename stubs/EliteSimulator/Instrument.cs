// Stand-in for the CPS Elite polygraph instrument: its state (operating mode, clock, factory
// parameters, external flash of the main board and display, installed firmware) and the replies
// to each command id, laid out as 013's command classes read them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Prinonia.Core.Firmware;
using VASTRemote.Commands;
using VASTRemote.Communication;

namespace EliteSimulator
{
    /// <summary>
    /// Answers request frames for one simulated instrument. Handle drops a frame whose checksum
    /// fails (the sum of all but its last two bytes, modulo 65536, against those two bytes read
    /// big-endian). It answers refused ids with a failure and no parameters. Otherwise it builds
    /// the reply under _sync while updating mode, clock offset, display settings, flash blocks
    /// keyed by target and index, and installed firmware. Collecting mode starts a 25 ms timer that
    /// streams data frames to the requesting link until the mode changes or StopStreaming names
    /// that link. While the main board is in boot mode, switching to collecting fails.
    /// </summary>
    public sealed class Instrument
    {
        private const int Idle = 0x00, Collecting = 0x01, Boot = 0x80;
        private static readonly int[] Coefficients = { 46372, 43981, 29059, 27842, 31553, 28165 }; // C1..C6, same for BP, TR, AR
        private readonly object _sync = new object();
        private readonly HashSet<int> _refused;
        private readonly Dictionary<(CommandTarget, int), byte[]> _flash = new Dictionary<(CommandTarget, int), byte[]>();
        private readonly Dictionary<CommandTarget, byte[]> _installed = new Dictionary<CommandTarget, byte[]>();
        private TimeSpan _clockOffset = TimeSpan.Zero;
        private int _mode = Idle, _displayMode = 0x01, _screen, _brightness = 64;
        private Link _streamLink;
        private Timer _streamTimer;
        private int _streamGuid, _sequence;
        private long _sampleNumber;

        public Instrument(HashSet<int> refused)
        {
            _refused = refused;
            _installed[CommandTarget.Remote] = FactoryFirmware(FirmwareMetadata.FWType.Main);
            _installed[CommandTarget.Display] = FactoryFirmware(FirmwareMetadata.FWType.Display);
            _flash[(CommandTarget.Remote, 256)] = FactoryCalibration();
        }

        /// <summary>Answers one request frame: id, 3 guid bytes, parameters, 2 checksum bytes.</summary>
        public void Handle(byte[] frame, CommandTarget target, Link link)
        {
            if (frame.Length < 6 || (frame.Take(frame.Length - 2).Sum(b => b) & 0xFFFF) != (frame[frame.Length - 2] << 8 | frame[frame.Length - 1]))
            {
                Console.WriteLine("dropped frame with a bad checksum");
                return;
            }
            int id = frame[0];
            int guid = frame[1] << 16 | frame[2] << 8 | frame[3];
            var p = frame.Skip(4).Take(frame.Length - 6).ToArray();
            if (_refused.Contains(id))
            {
                link.Send(id, guid, target, true, new byte[0]);
                return;
            }
            byte[] reply;
            bool failed = false;
            lock (_sync)
            {
                switch (id)
                {
                    case 0x00: case 0x04: case 0x05: case 0x22: case 0x24: case 0x25: case 0x28: case 0x2B:
                        reply = new byte[0];
                        if (id == 0x22 && p.Length > 0) _screen = p[0];
                        break;
                    case 0x26: _brightness = p.Length > 0 ? p[0] : _brightness; reply = new byte[0]; break;
                    case 0x01: failed = !SetOperatingMode(p.Length > 0 && p[0] == 0x01, guid, link); reply = new[] { (byte)_mode }; break;
                    case 0x03: reply = Status(); break;
                    case 0x0A: reply = Clock(0); break;
                    case 0x0B: _clockOffset = ReadClock(p) - DateTime.UtcNow; reply = Clock(1); break;
                    case 0x23: reply = new byte[] { (byte)_screen, (byte)_displayMode, (byte)_brightness, 0x00, 0x02 }; break;
                    case CommandType.GetFactoryParams: reply = FactoryParams(); break;
                    case CommandType.GetFirmwareInfo: reply = _installed[target].Take(64).ToArray(); break;
                    case CommandType.GetByteSequence:
                        reply = Enumerable.Range(0, p[0] << 8 | p[1]).Select(i => (byte)(p[2] == 0 ? p[3] : p[3] + i)).ToArray();
                        break;
                    case CommandType.ReadExternalFlash: reply = p.Take(2).Concat(Block(target, p[0] << 8 | p[1])).ToArray(); break;
                    case CommandType.WriteExternalFlash:
                        int length = p[0] << 8 | p[1], index = p[2] << 8 | p[3];
                        if (length == 0) _flash.Remove((target, index));
                        else _flash[(target, index)] = p.Skip(4).Take(length).ToArray();
                        reply = new byte[0];
                        break;
                    case 0x80: reply = new[] { p[0] }.Concat(new byte[64]).ToArray(); break;
                    case CommandType.GetInternalFlashChecksum:
                        reply = new byte[] { p[0], 0, 0, 0, 0 }.Concat(MD5.HashData(_installed[target])).ToArray();
                        break;
                    case 0x8E:
                        int first = p[0] << 8 | p[1], count = p[2];
                        reply = p.Take(3).Concat(new byte[3]).Concat(Enumerable.Range(first, count).SelectMany(b => MD5.HashData(Block(target, b)))).ToArray();
                        break;
                    case 0x8B: SetBoot(target, true); reply = new byte[0]; break;
                    case CommandType.ExitBootloader: SetBoot(target, false); reply = MD5.HashData(_installed[target]); break;
                    case 0x8F: SetOperatingMode(false, guid, link); _mode = Idle; reply = new byte[0]; break;
                    case 0x86: failed = !SaveFirmware(target, guid, link); reply = new byte[0]; break;
                    default: failed = true; reply = new byte[0]; break;
                }
            }
            link.Send(id, guid, target, failed, reply);
        }

        public void StopStreaming(Link link)
        {
            lock (_sync)
            {
                if (_streamLink == link) SetOperatingMode(false, 0, link);
            }
        }

        private bool SetOperatingMode(bool collect, int guid, Link link)
        {
            if (_mode == Boot) return false;
            _streamTimer?.Dispose();
            _streamTimer = null;
            _mode = collect ? Collecting : Idle;
            if (collect)
            {
                _streamLink = link;
                _streamGuid = guid;
                _sequence = 0;
                _streamTimer = new Timer(_ => SendDataFrame(), null, 25, 25);
            }
            return true;
        }

        private void SetBoot(CommandTarget target, bool boot)
        {
            if (target == CommandTarget.Display) _displayMode = boot ? Boot : 0x01;
            else
            {
                if (boot) SetOperatingMode(false, 0, null);
                _mode = boot ? Boot : Idle;
            }
        }

        /// <summary>Installs the image written to flash if its blocks hash to the checksum in its metadata block (15).</summary>
        private bool SaveFirmware(CommandTarget target, int guid, Link link)
        {
            if (!_flash.TryGetValue((target, 15), out var metaBlock)) return false;
            var metadata = FirmwareMetadata.FromBytes(metaBlock, 16, metaBlock.Length - 16);
            var image = Enumerable.Range(metadata.StartAddress, metadata.SizeInBlocks).SelectMany(b => Block(target, b)).ToArray();
            if (!MD5.HashData(image).SequenceEqual(metadata.MD5Checksum)) return false;
            for (int i = 1; i <= metadata.SizeInBlocks; i++)
            {
                link.Send(CommandType.SaveFirmwareProgress, guid, target, false, new[] { (byte)i });
            }
            _installed[target] = metaBlock.Skip(16).ToArray();
            return true;
        }

        private byte[] Block(CommandTarget target, int index)
        {
            return _flash.TryGetValue((target, index), out var data) ? data : Enumerable.Repeat((byte)0xFF, 4096).ToArray();
        }

        /// <summary>20 bytes: mode, BP/AR/TR sensor temperatures (raw), ambient temperature, clock, stream source.</summary>
        private byte[] Status()
        {
            int raw = Coefficients[4] * 128 + 2000; // a little above the reference temperature
            int ambient = 2350; // 23.50 °C in hundredths
            var now = DateTime.UtcNow + _clockOffset;
            return new byte[] { (byte)_mode, B(raw, 16), B(raw, 8), B(raw, 0), B(raw, 16), B(raw, 8), B(raw, 0), B(raw, 16), B(raw, 8), B(raw, 0),
                B(ambient, 16), B(ambient, 8), B(ambient, 0), Bcd(now.Hour), Bcd(now.Minute), Bcd(now.Second), Bcd(now.Millisecond / 10), 0, 0, 0 };
        }

        /// <summary>The clock as hundredths, seconds, minutes, hours, weekday, day, month, year (BCD), after skip leading zero bytes.</summary>
        private byte[] Clock(int skip)
        {
            var t = DateTime.UtcNow + _clockOffset;
            return new byte[skip].Concat(new[] { Bcd(t.Millisecond / 10), Bcd(t.Second), Bcd(t.Minute), Bcd(t.Hour), (byte)t.DayOfWeek, Bcd(t.Day), Bcd(t.Month), Bcd(t.Year - 2000) }).ToArray();
        }

        private static DateTime ReadClock(byte[] p)
        {
            int D(byte b) => (b >> 4) * 10 + (b & 0x0F);
            return new DateTime(2000 + D(p[7]), D(p[6]), D(p[5]), D(p[3]), D(p[2]), D(p[1]), D(p[0]) * 10, DateTimeKind.Utc);
        }

        /// <summary>BP, TR and AR coefficients C1..C6, then bootloader and firmware bundle major versions (16-bit big-endian).</summary>
        private static byte[] FactoryParams()
        {
            var values = Coefficients.Concat(Coefficients).Concat(Coefficients).Concat(new[] { 2, 1 });
            return values.SelectMany(v => new[] { B(v, 8), B(v, 0) }).ToArray();
        }

        private static byte[] FactoryFirmware(FirmwareMetadata.FWType type)
        {
            var bytes = new byte[256];
            new FirmwareMetadata(type, 1, MD5.HashData(Enumerable.Repeat((byte)0xFF, 4096).ToArray()), new Version(1, 0), "stand-in",
                new DateTimeOffset(2020, 1, 1, 0, 0, 0, TimeSpan.Zero), false, new byte[20], new Version()).ToBytes(bytes, 0);
            return bytes;
        }

        /// <summary>Calibration block 256: "CALIBRATION", version 5, length, MD5 and 201 data bytes (identity regressions, factory coefficients).</summary>
        private static byte[] FactoryCalibration()
        {
            var data = new List<byte>();
            void Regression() { foreach (var f in new[] { 0f, 1f, 0f, 0f, 0f }) data.AddRange(BitConverter.GetBytes(f).Reverse()); data.Add(1); }
            for (int sensor = 0; sensor < 3; sensor++)
            {
                Regression();
                foreach (var c in Coefficients) data.AddRange(new[] { B(c, 24), B(c, 16), B(c, 8), B(c, 0) });
            }
            Regression(); Regression(); Regression();
            data.AddRange(new byte[] { 20, 1, 1 });
            var block = new byte[256];
            Encoding.UTF8.GetBytes("CALIBRATION").CopyTo(block, 0);
            block[12] = 5;
            block[13] = B(data.Count, 8);
            block[14] = B(data.Count, 0);
            MD5.HashData(data.ToArray()).CopyTo(block, 15);
            data.CopyTo(block, 31);
            return block;
        }

        /// <summary>Sends one DataFrameReady event (0x41): sequence, 18 samples of 39 bytes, clock.</summary>
        private void SendDataFrame()
        {
            Link link;
            int guid;
            var p = new byte[709];
            lock (_sync)
            {
                if (_streamTimer == null) return;
                link = _streamLink;
                guid = _streamGuid;
                int seq = _sequence++;
                p[0] = B(seq, 16); p[1] = B(seq, 8); p[2] = B(seq, 0);
                for (int i = 0; i < 18; i++)
                {
                    double t = _sampleNumber++ / 720.0;
                    int o = 3 + i * 39;
                    Put(p, o, 3, i * 1389);                                            // microseconds from the frame start
                    Put(p, o + 3, 3, Wave(t, 1.2, 500000, 4000000));                  // PLE
                    Put(p, o + 6, 3, Wave(t, 0.05, 20000, 300000));                   // SC
                    Put(p, o + 9, 3, Wave(t, 0.05, -20000, 300000));                  // SR
                    Put(p, o + 12, 3, Wave(t, 0.25, 200000, 8000000));                // AR
                    Put(p, o + 15, 3, Wave(t, 0.25, 250000, 8000000));                // TR
                    Put(p, o + 18, 2, Wave(t, 0.25, 1000, 30000));                    // ARz
                    Put(p, o + 20, 2, Wave(t, 0.25, 1200, 30000));                    // TRz
                    Put(p, o + 22, 3, Wave(t, 1.2, 150000, 6000000));                 // BP
                    for (int m = 0; m < 6; m++) Put(p, o + 25 + 2 * m, 2, Wave(t, 0.5 + m * 0.1, 100, 2000)); // seat, head, arms, feet
                    Put(p, o + 37, 2, Wave(t, 110, 3000, 32768));                     // voice
                }
                var now = DateTime.UtcNow + _clockOffset;
                p[705] = Bcd(now.Millisecond / 10); p[706] = Bcd(now.Second); p[707] = Bcd(now.Minute); p[708] = Bcd(now.Hour);
            }
            link.Send(0x41, guid, CommandTarget.Remote, false, p);
        }

        private static int Wave(double t, double hz, double amplitude, double offset) => (int)(offset + amplitude * Math.Sin(2 * Math.PI * hz * t));

        private static void Put(byte[] p, int offset, int size, int value)
        {
            for (int k = 0; k < size; k++) p[offset + k] = B(value, 8 * (size - 1 - k));
        }

        private static byte B(int value, int shift) => (byte)((value >> shift) & 0xFF);

        private static byte Bcd(int value) => (byte)((value / 10) << 4 | value % 10);
    }
}
