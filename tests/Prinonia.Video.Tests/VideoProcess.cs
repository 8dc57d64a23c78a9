/*
 * Starts the video executable through VideoIOHost with a launcher prefix, puts every output line
 * it prints into a shared queue, and lets tests block until a given line or log text appears. The
 * constructor writes any settings into the temporary folder before starting the host, then waits
 * for a line beginning ">running", so a new instance is already running when it returns. WaitFor
 * and WaitForLog both go through Poll, which checks again every 100 ms until it finds something or
 * the time runs out. Run is a separate helper for one-shot programs. Dispose stops the host and
 * removes the folder.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using Prinonia.IO;
using Xunit;

namespace Prinonia.Video.Tests;

/// <summary>
/// Prinonia.Video.exe started through VideoIOHost as 007 starts it, under Mono on a virtual X display, with its log,
/// profile (settings) and videos in a temporary folder.
/// </summary>
sealed class VideoProcess : IDisposable
{
    /// <summary>
    /// Computed once, when the type is first used, and shared by every instance.
    /// </summary>
    public static readonly string BinDir = FindBinDir();
    /// <summary>
    /// Each instance gets a fresh folder, passed as both directory arguments of the host.
    /// </summary>
    public readonly string Dir = Directory.CreateTempSubdirectory("prinonia-video-").FullName;
    public readonly VideoIOHost Host;
    public readonly Task<int> Exited;
    /// <summary>
    /// The output callback adds to it while tests enumerate it. Enumerating a ConcurrentQueue takes
    /// a snapshot, so reading during writes does not throw.
    /// </summary>
    private readonly ConcurrentQueue<string> lines = new();

    /// <param name="settings">appSettings entries written to the profile's VideoCaptureSettings.config first.</param>
    public VideoProcess(params (string Key, string Value)[] settings)
    {
        // With no settings, no config file is written at all. Keys and values are inserted into
        // the XML verbatim.
        if (settings.Length > 0)
            File.WriteAllText(Path.Combine(Dir, "VideoCaptureSettings.config"), "<configuration><appSettings>"
                + string.Concat(settings.Select(s => $"<add key=\"{s.Key}\" value=\"{s.Value}\" />")) + "</appSettings></configuration>");
        Host = new VideoIOHost(Path.Combine(BinDir, "Prinonia.Video.exe"), Dir, Dir, StdIOHost.RuntimeMode.VideoAndAudioRecording, "en")
        {
            Launcher = "xvfb-run -a mono"
        };
        // The second callback argument is ignored, so all lines land in one queue in arrival
        // order.
        Exited = Host.Start((line, source) => lines.Enqueue(line), CancellationToken.None);
        WaitFor(">running");
    }

    /// <summary>
    /// Matches by prefix, and count picks the n-th match: with count 2 it waits until two lines
    /// start with start and returns the second.
    /// </summary>
    public string WaitFor(string start, int seconds = 60, int count = 1) =>
        Poll(() => lines.Where(l => l.StartsWith(start)).Skip(count - 1).FirstOrDefault(), seconds) ?? throw new TimeoutException($"No '{start}' line; got:\n" + string.Join("\n", lines));

    /// <summary>
    /// Returns text itself once found, and reads the whole log file again on each poll.
    /// </summary>
    public string WaitForLog(string text, int seconds = 30) =>
        Poll(() => Log.Contains(text) ? text : null, seconds) ?? throw new TimeoutException($"No '{text}' in the log:\n" + Log);

    public string Log
    {
        get
        {
            string path = Path.Combine(Dir, "prinonia.video.hourly.log");
            if (!File.Exists(path)) return string.Empty;
            // FileShare.ReadWrite lets the log be opened while the running program still has it
            // open for writing.
            using var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            return reader.ReadToEnd();
        }
    }

    /// <summary>
    /// Returns null if find still gives null when the time is up, and both callers turn that into a
    /// TimeoutException. find runs at least once, even with seconds 0.
    /// </summary>
    private static string Poll(Func<string> find, int seconds)
    {
        var clock = Stopwatch.StartNew();
        string found;
        while ((found = find()) == null && clock.Elapsed.TotalSeconds < seconds) Thread.Sleep(100);
        return found;
    }

    /// <summary>Runs a program to its end (killed after the timeout); returns its exit code and output.</summary>
    public static (int ExitCode, string Output) Run(string program, string arguments, int seconds = 120, string monoPath = null)
    {
        var info = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, RedirectStandardError = true };
        if (monoPath != null) info.Environment["MONO_PATH"] = monoPath;
        using var process = Process.Start(info)!;
        // Both streams are read asynchronously before waiting, so the child cannot stall on a full
        // pipe.
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(seconds * 1000))
        {
            // Kill(true) ends the whole process tree, not just the started process.
            process.Kill(true);
            throw new TimeoutException($"{program} {arguments} did not end in {seconds} s");
        }
        // Output is stdout followed by stderr, not interleaved.
        return (process.ExitCode, output.Result + error.Result);
    }

    /// <summary>002's output built beside this test, in the same configuration.</summary>
    private static string FindBinDir()
    {
        // The trailing separator is trimmed so that Parent is the folder above, for example the
        // configuration folder in ".../bin/Release/<framework>".
        var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        string configuration = testBin.Parent!.Name;
        var root = testBin;
        while (!Directory.Exists(Path.Combine(root.FullName, "002_PrinoniaVideo"))) root = root.Parent!;
        return Path.Combine(root.FullName, "002_PrinoniaVideo", "bin", configuration, "net48");
    }

    public void Dispose()
    {
        Host.Dispose();
        // An IOException, for example from a file still held open, leaves the folder behind.
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
