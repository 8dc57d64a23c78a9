using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Prinonia.IO
{
    /// <summary>
    /// Starts a child program with redirected stdin/stdout/stderr, passes it its settings in the environment,
    /// hands every output line to a callback and sends commands one line each.
    /// </summary>
    public class StdIOHost : IDisposable
    {
        /// <summary>What the child is started for; passed as RUNTIME_MODE.</summary>
        public enum RuntimeMode { VideoAndAudioRecording, DirectSnapshots }

        private readonly string programPath, logPath, profilePath, languageCode;
        private readonly RuntimeMode mode;
        private Process process;

        public StdIOHost(string programPath, string logPath, string profilePath, RuntimeMode mode, string languageCode)
        {
            this.programPath = programPath;
            this.logPath = logPath;
            this.profilePath = profilePath;
            this.mode = mode;
            this.languageCode = languageCode;
        }

        /// <summary>Command put before the program, e.g. "xvfb-run -a mono". Outside Windows it defaults to "mono".</summary>
        public string Launcher { get; set; } = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? null : "mono";

        public int ProcessID => process?.Id ?? -1;

        /// <summary>Starts the child. Lines come to <paramref name="onLine"/> with "STDOUT" or "STDERR"; the task ends with its exit code.</summary>
        public Task<int> Start(Action<string, string> onLine, CancellationToken cancellationToken)
        {
            string path = programPath.Replace('\\', Path.DirectorySeparatorChar);
            if (!Path.IsPathRooted(path)) path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
            var launcher = (Launcher ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var info = new ProcessStartInfo
            {
                FileName = launcher.Length > 0 ? launcher[0] : path,
                Arguments = string.Join(" ", launcher.Skip(1).Concat(launcher.Length > 0 ? new[] { "\"" + path + "\"" } : new string[0])),
                WorkingDirectory = Path.GetDirectoryName(path),
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.EnvironmentVariables["LOG_PATH"] = logPath;
            info.EnvironmentVariables["PARENT_PID"] = Process.GetCurrentProcess().Id.ToString();
            info.EnvironmentVariables["LANGUAGE_CODE"] = languageCode;
            info.EnvironmentVariables["PROFILE_PATH"] = profilePath;
            info.EnvironmentVariables["RUNTIME_MODE"] = mode.ToString();

            process = new Process { StartInfo = info };
            process.OutputDataReceived += (s, e) => { if (e.Data != null) { OnLine(e.Data); onLine(e.Data, "STDOUT"); } };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) onLine(e.Data, "STDERR"); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var started = process;
            cancellationToken.Register(Dispose);
            return Task.Run(() => { started.WaitForExit(); return started.ExitCode; });
        }

        /// <summary>Called with each stdout line before the callback.</summary>
        protected virtual void OnLine(string line) { }

        /// <summary>Sends one command line to the child; does nothing once it has exited.</summary>
        protected void Send(string command, params string[] fields)
        {
            var child = process;
            if (child == null || child.HasExited) return;
            lock (child)
            {
                child.StandardInput.WriteLine(VideoIOProtocol.Line(command, fields));
                child.StandardInput.Flush();
            }
        }

        /// <summary>Asks the child to exit, waits up to five seconds, then kills it.</summary>
        public void Dispose()
        {
            var child = process;
            if (child == null) return;
            try
            {
                if (!child.HasExited)
                {
                    Send(VideoIOProtocol.Exit);
                    child.StandardInput.Close();
#if NET
                    if (!child.WaitForExit(5000)) child.Kill(true);
#else
                    if (!child.WaitForExit(5000)) child.Kill();
#endif
                }
            }
            catch (InvalidOperationException) { }
            catch (IOException) { }
        }
    }
}
