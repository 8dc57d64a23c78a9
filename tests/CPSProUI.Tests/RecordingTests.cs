/*
 * Runs recording jobs without WPF: calibration against the Elite simulator process, a calibration
 * pass over a replayed CPSproSimulator recording, the rule that sorts media by how they overlap a
 * chart, and the channel set derived from profile preferences. Each device test follows the
 * recorder's order. It subscribes to device events, requests status and waits for the answer, then
 * starts collecting, and a DataSampleCounter on one channel ends the pass after 320 samples.
 * Results and failures from the device side reach the awaiting test through a
 * TaskCompletionSource. Temporary files and folders are removed in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CPSProUI.ChartController;
using Prinonia.Core;
using Prinonia.Media;
using Prinonia.Polygraph;
using Prinonia.Polygraph.Inputs;
using Xunit;

namespace CPSProUI.Tests
{
    /// <summary>
    /// Recording jobs that run without WPF: calibration of the Elite instrument (its stand-in on the
    /// pipe "elite-simulator"), and the rule that picks the media recorded with a chart for replay.
    /// </summary>
    public sealed class RecordingTests
    {
        /// <summary>
        /// Upper bound for each device step, so a hung step fails the test instead of blocking it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        [Fact]
        public async Task CalibrationOfEliteBuildsCalibrationData()
        {
            // Selects the pipe connector, which the process started by StandIn answers.
            Environment.SetEnvironmentVariable("CPS_ELITE_CONNECTOR", "pipe");
            using (new StandIn())
            {
                // Carries either the built calibration data or any exception from the posted work
                // back to the test.
                var done = new TaskCompletionSource<CalibrationData>();
                var context = new SingleThreadSynchronizationContext("TEST-UI");
                // A background thread pumps the context, so the posted work and its continuations
                // all run on one dedicated thread, as they would on a UI thread.
                new Thread(() => { SynchronizationContext.SetSynchronizationContext(context); context.RunOnCurrentThread(); }) { IsBackground = true }.Start();
                // The async lambda runs on the context's thread; its outcome comes back only
                // through done.
                context.Post(async _ =>
                {
                    PolygraphDevice device = null;
                    try
                    {
                        // As ChartRecorderBase.Calibrate: factory calibration, then the AR and EDA aggregators
                        // over the raw channels until 320 samples have come in.
                        var source = PolygraphDevice.EnumerateSources(PolygraphDeviceType.CPSElite, Log.GetPolygraphLogger()).Single();
                        // Exactly one Elite source must be enumerated, or Single throws into the
                        // catch below.
                        device = PolygraphDevice.GetDevice(PolygraphDeviceType.CPSElite, source, Log.GetPolygraphLogger());
                        // Connect reports success as a bool and must finish within Wait.
                        Assert.True(await device.Connect().WaitAsync(Wait));
                        // As ChartRecorderBase.ConnectToDevice: a status request, answered before calibration starts.
                        var status = new TaskCompletionSource();
                        // Subscribed before the request, so an early status answer is not missed.
                        device.StatusReceived += (s, e) => status.TrySetResult();
                        await device.RequestStatus().WaitAsync(Wait);
                        await status.Task.WaitAsync(Wait);
                        // The device must be idle before calibration begins.
                        Assert.Equal(PolygraphDeviceOperatingMode.Idle, device.OperatingMode);
                        var elite = (ICPSEliteInstrument)device;
                        var builder = new CalibrationData.Builder();
                        // Factory calibration is loaded first and kept in the builder.
                        builder.SetEliteCalibrationData(await elite.LoadCalibration().WaitAsync(Wait));
                        // The loaded pressure coefficients must pass the instrument's own check.
                        Assert.True(elite.VerifyPressureCoefficients(builder.EliteCalibrationData, true));

                        var ar = new PhysicalChannelSource(PhysicalChannelType.AR);
                        var sc = new PhysicalChannelSource(PhysicalChannelType.SC);
                        builder.SetARAggregator(new GainAggregate(0.05, 0.05, 1, 100.0, 100.0, ar));
                        builder.SetEDAAggregator(new GainAggregate(0.05, 0.05, 1, 100.0, 100.0, sc));
                        // The counter watches only AR. After 320 AR samples it records the device
                        // rate and builds the data.
                        new DataSampleCounter(320, false, () =>
                        {
                            builder.SetDeviceFrequency(device.DeviceFrequency);
                            done.TrySetResult(builder.Build());
                        }, ar);
                        // Collecting on both sources feeds both aggregators.
                        await device.StartCollecting(new[] { ar, sc }).WaitAsync(Wait);
                        var data = await done.Task.WaitAsync(Wait);
                        // Collection stops only after the data is built.
                        await device.StopCollecting().WaitAsync(Wait);

                        // The built data holds the same factory calibration object the builder was
                        // given.
                        Assert.Same(builder.EliteCalibrationData, data.EliteCalibrationData);
                        Assert.True(data.DeviceFrequency > 0);
                        Assert.NotNull(data.AR);
                        Assert.NotNull(data.EDA);
                        Assert.True(data.AR.Max >= data.AR.Min && data.AR.Gain > 0);
                        Assert.Null(data.TR);   // not collected, so the recorder treats it as flat-line

                        // The examiner's gain per channel, kept with the calibration on the subject.
                        var arDescriptor = CPSCore.CPS.SignalDescriptor.FromString("AbdominalRespiration: [Respiration, Pneumatic, Abdominal]");
                        // A channel with no user gain set reads 1.0.
                        Assert.Equal(1.0, data.GetUserGain(arDescriptor));
                        data.SetUserGain(arDescriptor, 2.5);
                        // A freshly parsed, equal descriptor finds the 2.5, so gains are matched
                        // by descriptor value rather than by instance.
                        Assert.Equal(2.5, data.GetUserGain(CPSCore.CPS.SignalDescriptor.FromString("AbdominalRespiration: [Respiration, Pneumatic, Abdominal]")));
                    }
                    catch (Exception e)
                    {
                        // Any failure, assertions included, completes done with the exception,
                        // which the outer await rethrows.
                        done.TrySetException(e);
                    }
                    finally
                    {
                        // Disconnects whether calibration succeeded or not.
                        device?.Disconnect();
                    }
                }, null);
                // The outer wait is longer than Wait, so a single step timing out surfaces first
                // with its own error.
                await done.Task.WaitAsync(TimeSpan.FromSeconds(60));
            }
        }

        [Fact]
        public async Task CalibrationPassOnTheSimulatorStartsOnceAtItsRateAndStopsToIdle()
        {
            // A recording for the simulator to play, written by RawDataRecorder as the signal check's raw capture writes one.
            var logger = Log.GetPolygraphLogger();
            // The simulator lists recordings in this shared folder as its sources.
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Prinonia", "CPS", "devices", "CPSproSimulator", "sources");
            Directory.CreateDirectory(folder);
            // Recorded at 40, the value the asserted frequency range is centred on.
            var raw = new RawDataRecorder(40, folder) { Name = "simulator pass" };
            var writer = PolygraphDevice.GetDevice(PolygraphDeviceType.CPSproSimulator, null, logger);
            var recorded = new[] { new PhysicalChannelSource(PhysicalChannelType.AR), new PhysicalChannelSource(PhysicalChannelType.SC) };
            // 200 samples: AR swings by 100 around 5000 and SC stays at 2000.
            for (int i = 0; i < 200; i++)
            {
                var packet = raw.CreateDataPointPacket(writer, recorded);
                packet.SetValue(0, 5000 + 100 * Math.Sin(i / 6.0));
                packet.SetValue(1, 2000);
                raw.RecordDataPoint(packet);
            }
            // Close returns the file path, which identifies this recording among the simulator's
            // sources and is deleted afterwards.
            string path = raw.Close();
            try
            {
                // The source is picked by location, so other recordings in the folder are ignored.
                var device = PolygraphDevice.GetDevice(PolygraphDeviceType.CPSproSimulator, PolygraphDevice.EnumerateSources(PolygraphDeviceType.CPSproSimulator, logger).Single(s => s.Location == path), logger);
                var ar = new PhysicalChannelSource(PhysicalChannelType.AR);
                var physicalChannels = new[] { ar, new PhysicalChannelSource(PhysicalChannelType.SC) };
                var builder = new CalibrationData.Builder();
                // Continuations run asynchronously, so the test does not resume inside the counter
                // callback on the device's thread.
                var done = new TaskCompletionSource<CalibrationData>(TaskCreationOptions.RunContinuationsAsynchronously);
                // Stays 0 until collection starts; Interlocked.Exchange lets only the first
                // ConfigureChannels completion start it.
                int collectingStarted = 0;

                // As ChartRecorderBase.ConnectToDevice: the device's events, then a status request answered in time.
                var status = new ManualResetEventSlim(false);
                EventHandler<Prinonia.Polygraph.MUSTREVIEW.StatusReceivedEventArgs> statusReceived = (s, e) => status.Set();
                EventHandler<CommandCompletedEventArgs> commandCompleted = (s, e) =>
                {
                    // As PolygraphDevice_CommandCompleted: the simulator answers ConfigureSamplingRate as ConfigureChannels too.
                    if (e.Command.OutCode == CommandCode.ConfigureChannels && Interlocked.Exchange(ref collectingStarted, 1) == 0)
                    {
                        device.StartCollecting(physicalChannels);
                    }
                };
                device.StatusReceived += statusReceived;
                device.CommandCompleted += commandCompleted;
                await device.RequestStatus();
                // The status answer must arrive within 1750 ms.
                Assert.True(status.Wait(TimeSpan.FromMilliseconds(1750)));

                // As Calibrate with AR (pneumatic) and SC: the counter on the last source ends the pass after 320 samples.
                new DataSampleCounter(320, false, () =>
                {
                    // The rate is read before collection stops.
                    var frequency = device.DeviceFrequency;
                    device.StopCollecting();
                    // Handlers are removed, so later command completions cannot start collection
                    // again.
                    device.StatusReceived -= statusReceived;
                    device.CommandCompleted -= commandCompleted;
                    builder.SetDeviceFrequency(frequency);
                    done.TrySetResult(builder.Build());
                }, ar);
                // Configuring the rate and then the channels leads to the completion handler that
                // starts collection.
                await device.ConfigureSamplingRate(0);
                await device.ConfigureChannels(0b0001);

                var data = await done.Task.WaitAsync(Wait);
                // Gives the stop time to reach the device before its mode is checked.
                await Task.Delay(200);
                Assert.InRange(data.DeviceFrequency, 36, 44);   // one start: one 25 ms replay timer
                Assert.Equal(PolygraphDeviceOperatingMode.Idle, device.OperatingMode);
                device.Disconnect();
            }
            finally
            {
                // The recording file is removed even when the test fails.
                File.Delete(path);
            }
        }

        [Fact]
        public void MediaOverlappingTheChartIsChosenForReplay()
        {
            // The chart spans five minutes from this start. Each case gives a media start and
            // length in minutes relative to it.
            var chartStart = new DateTimeOffset(2025, 1, 2, 10, 0, 0, TimeSpan.Zero);
            var chartEnd = chartStart.AddMinutes(5);
            MediaRunType RunType(int startMinutes, int minutes) =>
                MediaHelper.GetMediaRunType(chartStart.AddMinutes(startMinutes), TimeSpan.FromMinutes(minutes), chartStart, chartEnd);

            Assert.Equal(MediaRunType.CompletelyWithin, RunType(1, 2));
            // Starts a minute before the chart and ends two minutes in.
            Assert.Equal(MediaRunType.StartsBeforeEndsWithin, RunType(-1, 3));
            // Starts at minute 4 and ends at 7, after the chart ends at 5.
            Assert.Equal(MediaRunType.StartsWithinEndsAfter, RunType(4, 3));
            Assert.Equal(MediaRunType.StartsBeforeEndsAfter, RunType(-1, 10));
            // Ends at minute -5, wholly before the chart.
            Assert.Equal(MediaRunType.StartsBeforeEndsBefore, RunType(-10, 5));
            Assert.Equal(MediaRunType.StartsAfterEndsAfter, RunType(6, 1));

            var files = new List<KeyValuePair<FileInfo, MediaRunType>>
            {
                new KeyValuePair<FileInfo, MediaRunType>(new FileInfo("/tmp/during.wma"), RunType(1, 2)),
                new KeyValuePair<FileInfo, MediaRunType>(new FileInfo("/tmp/before.wma"), RunType(-10, 5)),
                new KeyValuePair<FileInfo, MediaRunType>(new FileInfo("/tmp/after.wma"), RunType(6, 1)),
                new KeyValuePair<FileInfo, MediaRunType>(new FileInfo("/tmp/around.mp4"), RunType(-1, 10)),
            };
            // Only media overlapping the chart are kept, in input order; files wholly before or
            // after it are dropped.
            Assert.Equal(new[] { "/tmp/during.wma", "/tmp/around.mp4" }, MediaHelper.SelectRelevantChartMedia(files));
        }

        [Fact]
        public void RecorderOptionsFollowTheChannelPreferencesOfTheProfile()
        {
            // As RunChart.PrepareForRecording: the channels to record come from the profile's preferences.
            var dir = Path.Combine(Path.GetTempPath(), "cps-options-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            try
            {
                // A fresh profile in a temporary folder, built from the default config and
                // upgraded by the transformer.
                var config = new UserProfileManager(new Prinonia.Core.IO.DefaultFileSystem(), dir, "English",
                    () => typeof(UserProfileConfigUpgradeTransformer).Assembly.GetManifestResourceStream("CPSProUI.Resources.default-config.xml"),
                    new UserProfileConfigUpgradeTransformer()).CurrentProfile.Config;
                // One spy is reused, so its last incompatible-area report can be checked after
                // each provider is built.
                var provider = new ProviderSpy();
                config.SetValue("devices.recording-device", "CPSproSimulator");
                // With the simulator, the defaults collect both respiration channels, skin
                // conductance, blood pressure and the activity monitor.
                Assert.Equal(CollectChannelTypes.ThoracicRespirationPneumatic | CollectChannelTypes.AbdominalRespirationPneumatic | CollectChannelTypes.SkinConductance
                    | CollectChannelTypes.BloodPressure | CollectChannelTypes.ActivityMonitor, new Providers.ChartRecorderOptionsProvider(config, provider).Channels);

                config.SetValue("channels.electrodermal.source", "resistance");
                config.SetValue("channels.cuff-pressure.source", "finger");
                config.SetBoolean("channels.activity-monitor2.collect", true);
                config.SetValue("channels.activity-monitor2.area", "Foot");
                var channels = new Providers.ChartRecorderOptionsProvider(config, provider).Channels;
                // The mask limits the check to the flags these preferences affect: resistance
                // replaces conductance, the finger cuff replaces blood pressure, and the foot
                // activity monitor is added.
                Assert.Equal(CollectChannelTypes.SkinResistance | CollectChannelTypes.FingerCuff | CollectChannelTypes.Aux2_FootMotionSensor,
                    channels & (CollectChannelTypes.SkinResistance | CollectChannelTypes.SkinConductance | CollectChannelTypes.FingerCuff | CollectChannelTypes.BloodPressure | CollectChannelTypes.Aux2_FootMotionSensor));
                // The simulator accepts the foot area, so nothing was reported.
                Assert.Null(provider.Incompatible);

                // The Elite records a second activity monitor only through its hub.
                config.SetValue("devices.recording-device", "CPSElite");
                // With the Elite, the second activity monitor is dropped from the channels.
                Assert.Equal(0, (int)(new Providers.ChartRecorderOptionsProvider(config, provider).Channels & CollectChannelTypes.Aux2_FootMotionSensor));
                // The report names the channel, then the selected areas and the allowed ones.
                Assert.Equal("activity-monitor2: Foot -> hub", provider.Incompatible);
            }
            finally
            {
                if (Directory.Exists(dir)) Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Implements the recording provider with empty callbacks, except the incompatible-area
        /// report these tests read.
        /// </summary>
        private sealed class ProviderSpy : IChartRecordingProvider
        {
            /// <summary>
            /// Holds only the latest report; each call overwrites it.
            /// </summary>
            public string Incompatible;
            public void OnIncompatibleChannelAreas(string channel, ISet<string> areasSelected, ISet<string> areasAllowed) => Incompatible = channel + ": " + string.Join(",", areasSelected) + " -> " + string.Join(",", areasAllowed);
            public void OnCalibrationStarted() { }
            public void OnCalibrationEnded(CalibrationData data) { }
            public void OnDeviceConnected() { }
            public void OnDeviceDisconnected() { }
            public void OnRecordingStarted() { }
            public void OnRecordingStopped(bool aborted) { }
            public void OnChannelAdded(IViewChannel channel) { }
            public void OnPressureUpdate(double pressure) { }
            public void OnPulseRateUpdate(double pulse) { }
            public void OnEDAUpdateResistance(double resistanceValue) { }
            public void OnEDAUpdateConductance(double conductanceValue) { }
            public void OnChannelConfigurationError(string channel, ChannelConfigError error) { }
        }

        /// <summary>Runs stubs/EliteSimulator, which answers the Elite protocol on the pipe "elite-simulator".</summary>
        private sealed class StandIn : IDisposable
        {
            /// <summary>
            /// The simulator process, killed on dispose.
            /// </summary>
            private readonly Process m_process;

            /// <summary>
            /// Walks up from the test's base directory until a folder containing
            /// stubs/EliteSimulator appears, then runs the first EliteSimulator.dll under its bin
            /// folder.
            /// </summary>
            public StandIn()
            {
                string dir = AppContext.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs", "EliteSimulator"))) dir = Path.GetDirectoryName(dir);
                string dll = Directory.GetFiles(Path.Combine(dir, "stubs", "EliteSimulator", "bin"), "EliteSimulator.dll", SearchOption.AllDirectories).First();
                // Uses the host from DOTNET_HOST_PATH when set, otherwise dotnet from the path.
                // Output is redirected so the ready line can be read.
                var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
                start.ArgumentList.Add(dll);
                m_process = Process.Start(start);
                // Blocks until the first output line, so tests connect only once the pipe is
                // listening.
                Assert.StartsWith("Elite stand-in listening", m_process.StandardOutput.ReadLine());
                // Drains the remaining output in the background, so a full output pipe cannot
                // stall the process.
                _ = Task.Run(() => m_process.StandardOutput.ReadToEnd());
            }

            public void Dispose()
            {
                // Kills the whole process tree, then waits up to five seconds for it to exit.
                m_process.Kill(true);
                m_process.WaitForExit(5000);
                m_process.Dispose();
            }
        }
    }
}
