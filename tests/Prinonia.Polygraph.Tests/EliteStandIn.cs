/*
 * Supports the device tests by running a simulator in a child process and connecting to it as a
 * real instrument. The static constructor sets a process-wide environment variable before Start or
 * Connect first runs. Start launches the simulator and returns once it reports that it is
 * listening. Connect then finds the single source, connects and waits for a first status. UiThread
 * posts each test body onto one dedicated thread with its own synchronization context, so awaits
 * resume on that thread. TestLogger prints log lines and drops debug output.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Prinonia.Core;
using Prinonia.Polygraph;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prinonia.Polygraph.Tests
{
    /// <summary>Runs the Elite stand-in (stubs/EliteSimulator) as its own process on the pipe "elite-simulator".</summary>
    internal sealed class EliteStandIn : IDisposable
    {
        private readonly Process _process;

        static EliteStandIn()
        {
            // The setting that makes CPSEliteInstrument use the named pipe instead of FTDI.
            Environment.SetEnvironmentVariable("CPS_ELITE_CONNECTOR", "pipe");
        }

        private EliteStandIn(Process process) { _process = process; }

        public static EliteStandIn Start(params string[] args)
        {
            // The simulator's path comes from assembly metadata under the key "EliteSimulator";
            // Single throws if it is missing or given twice.
            var dll = typeof(EliteStandIn).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "EliteSimulator").Value;
            // Uses the host named by DOTNET_HOST_PATH when it is set, otherwise "dotnet". Output
            // is redirected so the ready line can be read.
            var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(dll);
            foreach (var arg in args) start.ArgumentList.Add(arg);
            var process = Process.Start(start);
            // Blocks until the first output line, so the pipe is listening before anyone connects.
            Assert.StartsWith("Elite stand-in listening", process.StandardOutput.ReadLine());
            // Keeps reading the rest of the output so the child never stalls on a full output
            // pipe.
            _ = Task.Run(() => process.StandardOutput.ReadToEnd());
            return new EliteStandIn(process);
        }

        /// <summary>Finds the instrument, creates it, connects and waits for its first status, as the chart recorder does.</summary>
        public static async Task<PolygraphDevice> Connect(ILogger logger)
        {
            // Exactly one source is expected; Single fails if there are none or several.
            var source = PolygraphDevice.EnumerateSources(PolygraphDeviceType.CPSElite, logger).Single();
            var device = PolygraphDevice.GetDevice(PolygraphDeviceType.CPSElite, source, logger);
            Assert.True(await device.Connect().WaitAsync(TimeSpan.FromSeconds(15)));
            var status = new TaskCompletionSource();
            // The handler is attached before the request so an early status is not missed.
            // TrySetResult ignores later statuses.
            device.StatusReceived += (s, e) => status.TrySetResult();
            await device.RequestStatus().WaitAsync(TimeSpan.FromSeconds(5));
            await status.Task.WaitAsync(TimeSpan.FromSeconds(5));
            return device;
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree.
            _process.Kill(true);
            _process.WaitForExit(5000);
            _process.Dispose();
        }
    }

    /// <summary>The program drives devices from its UI thread; the tests use one thread running 009's SingleThreadSynchronizationContext.</summary>
    internal static class UiThread
    {
        /// <summary>
        /// The field initializer starts the thread on first use of UiThread.
        /// </summary>
        private static readonly SingleThreadSynchronizationContext Context = Start();

        private static SingleThreadSynchronizationContext Start()
        {
            var context = new SingleThreadSynchronizationContext("TEST-UI");
            // As a background thread it does not keep the test host alive once the tests end.
            new Thread(() => { SynchronizationContext.SetSynchronizationContext(context); context.RunOnCurrentThread(); }) { IsBackground = true }.Start();
            return context;
        }

        public static Task Run(Func<Task> body)
        {
            var done = new TaskCompletionSource();
            // Exceptions are passed to the task rather than left to escape into the context. The
            // wait is capped at 120 s.
            Context.Post(async _ =>
            {
                try { await body(); done.SetResult(); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task.WaitAsync(TimeSpan.FromSeconds(120));
        }
    }

    internal sealed class TestLogger : ILogger
    {
        /// <summary>
        /// Every message is printed, whatever its level.
        /// </summary>
        public void Log(int level, string source, string message) => Console.WriteLine($"{level} {source}: {message}");
        public void LogException(int level, string source, string message, Exception exception) => Console.WriteLine($"{level} {source}: {message} {exception}");
        /// <summary>
        /// Debug output is discarded, in line with CanDebug returning false.
        /// </summary>
        public void Debug(string source, string message) { }
        public bool CanDebug() => false;
    }
}
