/*
 * Drives polygraph instruments end to end through the EliteStandIn process and the CPSpro
 * simulator. Raw recordings are written by RawDataRecorder into the simulator's sources folder and
 * replayed from there. An Elite instrument's versions, calibration and live samples are checked,
 * and firmware bundles built in memory are pushed through a StateMachine. Sample counts are
 * awaited through DataSampleCounter callbacks that complete a TaskCompletionSource. Every await is
 * bounded by Wait or a longer timeout, so a device that goes silent fails the test instead of
 * hanging the run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Prinonia.Core.Firmware;
using Prinonia.Polygraph.Inputs;
using Prinonia.Polygraph.States;
using VASTRemote.Commands;
using VASTRemote.Communication;
using Xunit;

namespace Prinonia.Polygraph.Tests
{
    public class DeviceJobsTests
    {
        /// <summary>
        /// WaitAsync throws TimeoutException once this span passes, which turns a stalled device
        /// step into a test failure.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);
        /// <summary>
        /// xUnit builds a new instance for each test, so each test's devices and source enumeration
        /// share one fresh logger.
        /// </summary>
        private readonly TestLogger _logger = new TestLogger();

        [Fact]
        public Task RawRecordingOfLiveSamplesIsReplayedBySimulator() => UiThread.Run(async () =>
        {
            // The chart view records into the simulator's sources folder.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prinonia", "CPS", "devices", "CPSproSimulator", "sources");
            // CreateDirectory does nothing when the folder already exists, so this only matters on
            // a machine where the sources folder has never been made.
            Directory.CreateDirectory(folder);
            string path;
            // Holds valueIn, the AR values before any stage changes them, so they can be compared
            // with what the simulator later replays.
            var recorded = new List<double>();
            // The replay below runs only after this block has ended, so the simulator can only get
            // its samples from the recorded file.
            using (EliteStandIn.Start())
            {
                var instrument = await EliteStandIn.Connect(_logger);
                var ar = new PhysicalChannelSource(PhysicalChannelType.AR);
                ar.Tracer += (source, valueIn, valueOut) => recorded.Add(valueIn);
                var enough = new TaskCompletionSource();
                // The counter is not kept in a variable; its callback completes enough after 100
                // AR samples, and TrySetResult makes any later call harmless.
                new DataSampleCounter(100, false, () => enough.TrySetResult(), ar);
                // The recorder is attached before StartCollecting because the check at the end
                // compares the first 20 AR samples, so the file must hold the stream from its
                // start.
                instrument.AttachRawDataRecorder(new RawDataRecorder(720, folder) { Name = "stand-in recording" });
                // BP is collected too, so the recording holds two channels while only AR is
                // replayed and compared.
                await instrument.StartCollecting(new[] { ar, new PhysicalChannelSource(PhysicalChannelType.BP) }).WaitAsync(Wait);
                await enough.Task.WaitAsync(Wait);
                await instrument.StopCollecting().WaitAsync(Wait);
                instrument.Disconnect();
                // The returned path is used both to find the recording among the simulator's
                // sources and to delete it in finally.
                path = instrument.DetachRawDataRecorder();
            }
            try
            {
                // Single throws when no source or more than one source has this location, so the
                // recording must be listed exactly once.
                var source = PolygraphDevice.EnumerateSources(PolygraphDeviceType.CPSproSimulator, _logger).Single(s => s.Location == path);
                // The recorder's Name is expected back as the source's display name.
                Assert.Equal("stand-in recording", source.DisplayName);
                var simulator = PolygraphDevice.GetDevice(PolygraphDeviceType.CPSproSimulator, source, _logger);
                Assert.True(await simulator.Connect());
                var replayAr = new PhysicalChannelSource(PhysicalChannelType.AR);
                var replayed = new List<double>();
                replayAr.Tracer += (s, valueIn, valueOut) => { lock (replayed) replayed.Add(valueIn); };   // on the replay timer's thread
                var replayedEnough = new TaskCompletionSource();
                new DataSampleCounter(20, false, () => replayedEnough.TrySetResult(), replayAr);
                _ = simulator.StartCollecting(new[] { replayAr });   // completes when collection ends
                await replayedEnough.Task.WaitAsync(Wait);
                // The mode is checked while the replay is still running, before StopCollecting.
                Assert.Equal(PolygraphDeviceOperatingMode.Collecting, simulator.OperatingMode);
                await simulator.StopCollecting().WaitAsync(Wait);
                simulator.Disconnect();
                // Only the first 20 values are compared: recorded holds at least 100, and the
                // replay may run past its counter before it is stopped.
                lock (replayed) Assert.Equal(recorded.Take(20), replayed.Take(20));
            }
            finally
            {
                // Runs even when an assertion fails, so this run's recording does not stay in the
                // shared sources folder.
                File.Delete(path);
            }
        });

        [Fact]
        public Task LongRecordingIsReplayedFromASoughtPacketUntilStopped() => UiThread.Run(async () =>
        {
            // A recording long enough to span many reads of the compressed stream.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prinonia", "CPS", "devices", "CPSproSimulator", "sources");
            Directory.CreateDirectory(folder);
            // A ramp plus a sine of amplitude 1000 gives each packet its own value, so a replay
            // that starts at the wrong packet shows up; packet 2990 holds 2990 + 1000·sin(2990).
            Func<int, double> value = i => i + Math.Sin(i) * 1000;
            var recorder = new RawDataRecorder(40, folder);
            // TR gets the negated value, so the file interleaves two channels and the replay has
            // to pick AR out of each packet.
            var channels = new List<PhysicalChannelSource> { new PhysicalChannelSource(PhysicalChannelType.AR), new PhysicalChannelSource(PhysicalChannelType.TR) };
            // A simulator with no source is used here only to shape the packets; nothing is
            // collected from it.
            var recordingDevice = PolygraphDevice.GetDevice(PolygraphDeviceType.CPSproSimulator, null, _logger);
            // 3000 packets are written straight into the recorder, with no device running.
            for (int i = 0; i < 3000; i++)
            {
                var packet = recorder.CreateDataPointPacket(recordingDevice, channels);
                packet.SetValue(0, value(i));
                packet.SetValue(1, -value(i));
                recorder.RecordDataPoint(packet);
            }
            string path = recorder.Close();
            try
            {
                var source = PolygraphDevice.EnumerateSources(PolygraphDeviceType.CPSproSimulator, _logger).Single(s => s.Location == path);
                var simulator = PolygraphDevice.GetDevice(PolygraphDeviceType.CPSproSimulator, source, _logger);
                // Seeking to packet 2990 of 3000 leaves 10 packets to replay, and only 5 are
                // awaited.
                Assert.True(simulator.Seek(2990));
                var ar = new PhysicalChannelSource(PhysicalChannelType.AR);
                var replayed = new List<double>();
                ar.Tracer += (s, valueIn, valueOut) => { lock (replayed) replayed.Add(valueIn); };
                var enough = new TaskCompletionSource();
                new DataSampleCounter(5, false, () => enough.TrySetResult(), ar);
                var collecting = simulator.StartCollecting(new[] { ar });
                await enough.Task.WaitAsync(Wait);
                await simulator.StopCollecting().WaitAsync(Wait);
                // Awaiting the StartCollecting task after StopCollecting checks that stopping also
                // ends the collection task.
                await collecting.WaitAsync(Wait);
                simulator.Disconnect();
                // Packets 2990 to 2994 must come back in order, so the replay starts exactly at
                // the sought packet.
                lock (replayed) Assert.Equal(Enumerable.Range(2990, 5).Select(value), replayed.Take(5));
            }
            finally
            {
                File.Delete(path);
            }
        });

        [Fact]
        public void RecordingThatCannotBeMovedToItsFolderIsKeptInTheTemporaryFolder()
        {
            // Header files already in the temporary folder are noted first, so the one this test
            // leaves can be found by difference.
            var before = Directory.GetFiles(Path.GetTempPath(), "*.cpsrawheader");
            // The folder name carries a new GUID and is never created, so the recording cannot be
            // moved into it.
            var recorder = new RawDataRecorder(40, Path.Combine(Path.GetTempPath(), "missing-" + Guid.NewGuid()));
            var device = PolygraphDevice.GetDevice(PolygraphDeviceType.CPSproSimulator, null, _logger);
            recorder.RecordDataPoint(recorder.CreateDataPointPacket(device, new[] { new PhysicalChannelSource(PhysicalChannelType.AR) }));
            // Close is expected to return null when the recording could not be moved to its
            // folder.
            Assert.Null(recorder.Close());
            // Single needs exactly one new header file, so another run leaving a header in the
            // temporary folder at the same time would fail this line.
            var kept = Directory.GetFiles(Path.GetTempPath(), "*.cpsrawheader").Except(before).Single();
            Assert.StartsWith("### CPSpro Polygraph Instrument Raw Data", File.ReadAllText(kept));
            File.Delete(kept);
            // The data file has the header's name with the .cpsrawdata extension, and both files
            // are removed.
            File.Delete(Path.ChangeExtension(kept, ".cpsrawdata"));
        }

        [Fact]
        public Task EliteInstrumentReportsStatusFirmwareAndCalibrationAndStreamsThroughChains() => UiThread.Run(async () =>
        {
            using (EliteStandIn.Start())
            {
                var device = await EliteStandIn.Connect(_logger);
                // The cast throws InvalidCastException if the connected device does not implement
                // ICPSEliteInstrument.
                var elite = (ICPSEliteInstrument)device;
                try
                {
                    Assert.Equal(PolygraphDeviceOperatingMode.Idle, device.OperatingMode);
                    // The firmware test further down expects 2.3 after its update, so these are
                    // the versions EliteStandIn starts with.
                    Assert.Equal(new Version(1, 0), device.FirmwareInfo.MainVersion);
                    Assert.Equal(new Version(1, 0), (await ((ICanBurnFirmware)device).GetFirmwareInfo(CommandTarget.Display)).Version);
                    Assert.Equal(new Version(2, 0), device.FirmwareInfo.MainBootloaderVersion);

                    var calibration = await elite.LoadCalibration().WaitAsync(Wait);
                    Assert.True(elite.VerifyPressureCoefficients(calibration, true));
                    // Bumping one coefficient by 1 makes the check fail, and it is expected to
                    // throw InstrumentFactoryCalibrationException rather than return false.
                    calibration.TRData.Coefficients.ReferenceTemp_C5++;
                    Assert.Throws<InstrumentFactoryCalibrationException>(() => elite.VerifyPressureCoefficients(calibration, true));

                    // AR through a gain stage, as the recorder scales channels, then counted.
                    var ar = new PhysicalChannelSource(PhysicalChannelType.AR);
                    // Offset 0 and gain 0.001 scale a raw AR value of 8,000,000 to 8000;
                    // InstantValueProvider keeps the value that is read after the count is
                    // reached.
                    var scaled = new InstantValueProvider(new GainFilter(0, 0.001, ar));
                    var counted = new TaskCompletionSource();
                    // The counter sits after the gain stage, so the 360 samples counted have all
                    // been scaled.
                    new DataSampleCounter(360, false, () => counted.TrySetResult(), scaled);
                    await device.StartCollecting(new[] { ar, new PhysicalChannelSource(PhysicalChannelType.PL) }).WaitAsync(Wait);
                    Assert.Equal(PolygraphDeviceOperatingMode.Collecting, device.OperatingMode);
                    await counted.Task.WaitAsync(Wait);
                    Assert.InRange(scaled.Value, 7800, 8200);        // the stand-in's AR wave: 8,000,000 ± 200,000
                    Assert.InRange(device.DeviceFrequency, 300, 1200); // 18 samples per ~25 ms frame
                    await device.StopCollecting().WaitAsync(Wait);
                }
                finally
                {
                    device.Disconnect();
                }
            }
        });

        [Fact]
        public Task RefusedStartOfCollectionFailsAndLeavesTheInstrumentIdle() => UiThread.Run(async () =>
        {
            // EliteStandIn is started with a refusal option, and the test expects StartCollecting
            // to throw CommandFailedException while the mode stays Idle.
            using (EliteStandIn.Start("--refuse", "01"))
            {
                var device = await EliteStandIn.Connect(_logger);
                try
                {
                    await Assert.ThrowsAsync<CommandFailedException>(() => device.StartCollecting(null).WaitAsync(Wait));
                    Assert.Equal(PolygraphDeviceOperatingMode.Idle, device.OperatingMode);
                }
                finally
                {
                    device.Disconnect();
                }
            }
        });

        [Fact]
        public Task FirmwareBundleIsWrittenThroughBootModeWithProgress() => UiThread.Run(async () =>
        {
            using (EliteStandIn.Start())
            {
                var device = await EliteStandIn.Connect(_logger);
                try
                {
                    // Version 2.3 with display firmware makes both the main and the display update
                    // steps run.
                    var bundle = CreateBundle(new Version(2, 3), withDisplay: true);
                    var progress = new List<(double Value, string Step)>();
                    var machine = CreateMachine(device, bundle);
                    machine.ExecuteFinishedEvent += (s, e) => progress.Add((e.FinishedValue, e.StepInfo));

                    // StartMachine yields false when the update succeeds and true when it ends as
                    // failed, as the save-refusal test shows.
                    Assert.False(await machine.StartMachine().WaitAsync(TimeSpan.FromSeconds(60)));

                    Assert.Equal((100.0, "Firmware Update Finished"), progress.Last());
                    // Each firmware stage must report at least one value strictly between 5 and
                    // 100.
                    Assert.Contains(progress, p => p.Step == "Updating Main Firmware" && p.Value > 5 && p.Value < 100);
                    Assert.Contains(progress, p => p.Step == "Updating Display Firmware" && p.Value > 5 && p.Value < 100);
                    // OrderBy is stable, so the sequence equals its sorted copy only if progress
                    // never goes backwards.
                    Assert.Equal(progress.Select(p => p.Value).OrderBy(v => v), progress.Select(p => p.Value));
                    var burnable = (ICanBurnFirmware)device;
                    Assert.Equal(new Version(2, 3), (await burnable.GetFirmwareInfo(CommandTarget.Remote)).Version);
                    Assert.Equal(new Version(2, 3), (await burnable.GetFirmwareInfo(CommandTarget.Display)).Version);
                    // CreateFirmware puts block i at 0x10 + i, so the second main block, filled
                    // with seed 0x11, is read back from address 0x11.
                    Assert.Equal(bundle.MainFirmware.MemoryBlocks[1].Data, await burnable.ReadExternalFlash(CommandTarget.Remote, 0x11));
                    Assert.NotEqual(PolygraphDeviceOperatingMode.Boot, device.OperatingMode);
                }
                finally
                {
                    device.Disconnect();
                }
            }
        });

        [Fact]
        public Task RefusedFlashWriteEndsTheUpdateInBootMode() => UiThread.Run(async () =>
        {
            // The command code is formatted as two hex digits, so every WriteExternalFlash command
            // is refused.
            using (EliteStandIn.Start("--refuse", CommandType.WriteExternalFlash.ToString("X2")))
            {
                var device = await EliteStandIn.Connect(_logger);
                try
                {
                    var machine = CreateMachine(device, CreateBundle(new Version(2, 4)));
                    var ex = await Assert.ThrowsAsync<Exception>(() => machine.StartMachine().WaitAsync(TimeSpan.FromSeconds(60)));
                    Assert.Equal("Write firmware block failed; Gave up after 3 attempts", ex.Message);
                    // After the write retries are used up, the instrument is expected to stay in
                    // Boot mode.
                    Assert.Equal(PolygraphDeviceOperatingMode.Boot, device.OperatingMode);
                    // An instrument left in boot mode refuses to collect.
                    await Assert.ThrowsAsync<CommandUnavailableException>(() => device.StartCollecting(null));
                }
                finally
                {
                    device.Disconnect();
                }
            }
        });

        [Fact]
        public Task RefusedFirmwareSaveEndsTheUpdateAsFailed() => UiThread.Run(async () =>
        {
            using (EliteStandIn.Start("--refuse", "86"))
            {
                var device = await EliteStandIn.Connect(_logger);
                try
                {
                    var steps = new List<string>();
                    var machine = CreateMachine(device, CreateBundle(new Version(2, 5)));
                    machine.ExecuteFinishedEvent += (s, e) => steps.Add(e.StepInfo);
                    // Here StartMachine returns true instead of throwing, and the allowed time is
                    // longer than in the other firmware tests.
                    Assert.True(await machine.StartMachine().WaitAsync(TimeSpan.FromSeconds(100)));
                    Assert.Equal("Firmware Update Failed", steps.Last());
                }
                finally
                {
                    device.Disconnect();
                }
            }
        });

        /// <summary>
        /// ScreenAssets gets a new list copied from the bundle, and BurnableDevice is null when the
        /// device does not implement ICanBurnFirmware.
        /// </summary>
        private StateMachine CreateMachine(PolygraphDevice device, FirmwareBundle bundle)
        {
            return new StateMachine
            {
                Logger = _logger,
                MainFirmware = bundle.MainFirmware,
                DisplayFirmware = bundle.DisplayFirmware,
                ScreenAssets = new List<ScreenAssetFile>(bundle.ScreenAssets),
                StateProvider = new StateProvider { BurnableDevice = device as ICanBurnFirmware, Logger = _logger }
            };
        }

        /// <summary>A bundle (.cpfw) holding a two-block main firmware and, if asked, a one-block display firmware, saved and loaded back.</summary>
        private static FirmwareBundle CreateBundle(Version version, bool withDisplay = false)
        {
            var stream = new MemoryStream();
            // The bundle is written into memory and disposed to finish it before loading, so the
            // tests use a bundle that went through a save and load.
            using (var bundle = FirmwareBundle.Create(stream, new Version(5, 0), DateTimeOffset.UtcNow))
            {
                // Seeds 0x10 and 0x11 give a two-block main firmware and seed 0x20 a one-block
                // display firmware; the per-block callbacks do nothing.
                bundle.AddMainFirmware(CreateFirmware(FirmwareMetadata.FWType.Main, version, 0x10, 0x11), block => { });
                if (withDisplay) bundle.AddDisplayFirmware(CreateFirmware(FirmwareMetadata.FWType.Display, version, 0x20), block => { });
            }
            // Without rewinding, Load would start reading at the end of the written stream.
            stream.Position = 0;
            return FirmwareBundle.Load(stream);
        }

        private static FirmwareFile CreateFirmware(FirmwareMetadata.FWType type, Version version, params int[] seeds)
        {
            // Block i goes to address 0x10 + i and holds 4096 bytes from Fill.
            var blocks = seeds.Select((seed, i) => MemoryBlock.Create(0x10 + i, Fill(seed))).ToArray();
            // The MD5 covers the data of all blocks joined in order.
            var md5 = MD5.HashData(blocks.SelectMany(b => b.Data).ToArray());
            var metadata = new FirmwareMetadata(type, blocks.Length, md5, version, "test", DateTimeOffset.UtcNow, true, new byte[20], new Version());
            return FirmwareFile.CreateFrom(blocks, metadata);
        }

        /// <summary>
        /// Each byte is i·seed cut to its low 8 bits; with seed 0x11 and i = 16, 272 becomes 16.
        /// </summary>
        private static byte[] Fill(int seed) => Enumerable.Range(0, 4096).Select(i => (byte)(i * seed)).ToArray();
    }
}
