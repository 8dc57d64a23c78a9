/*
 * Runs an external program with redirected stdout and stderr inside a thread-pool task, reads both
 * streams line by line while it runs, hands each line to an optional callback tagged STDOUT or
 * STDERR, and gathers the text into a ProcessResult. Every ExecuteAsync overload leads to
 * ExecuteAsync(callback, token), and the Execute overloads block on that task and unwrap a single
 * inner exception. On cancellation the process and the children found through a Win32_Process
 * query are killed before the exception is rethrown. A run that exits with code 0 and writes
 * nothing throws ProcessOutputMissingException while ThrowIfNoOutput is set.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Prinonia.Core
{
	public class ProcessRunner : IProcessRunner
	{
		/// <summary>
		/// These two tags are the second callback argument, telling which stream a line came from.
		/// </summary>
		public static readonly string STD_ERR = "STDERR";
		public static readonly string STD_OUT = "STDOUT";

		public string WorkingDirectory { get; set; }
		public string ProcessName {get; set;}
		public string ProcessArguments {get; set;}
		public bool CombineErrorAndOutput {get; set;}
		public bool ThrowIfNoOutput {get; set;}
		public bool EnableColor { get; set; }


        /// <summary>
        /// Set from the worker task right after the process starts.
        /// </summary>
        internal int LastProcessId { get; private set; }

        public ProcessRunner(string processName, string processArgs)
		{
            ProcessName = processName;
			ProcessArguments = processArgs;
            // Only the constructors set this default; object initializers can still turn it off.
            ThrowIfNoOutput = true;
        }

        /// <summary>
        /// With empty arguments the recorded command becomes the name followed by a single space.
        /// </summary>
        public ProcessRunner(string processName) : this(processName, "") {}


        public Task<ProcessResult> ExecuteAsync()
        {
			return ExecuteAsync(null, CancellationToken.None);
        }

        public Task<ProcessResult> ExecuteAsync(CancellationToken cancellationToken)
        {
            return ExecuteAsync(null, cancellationToken);
        }

        public Task<ProcessResult> ExecuteAsync(Action<string, string> processOutputReceivedCallback)
        {
            return ExecuteAsync(processOutputReceivedCallback, CancellationToken.None);
        }

        /// <summary>
        /// Builds the start settings and result builder synchronously, but starting, reading and
        /// waiting all happen inside the returned task.
        /// </summary>
        public Task<ProcessResult> ExecuteAsync(Action<string, string> processOutputReceivedCallback, CancellationToken cancellationToken)
		{
            var psi = new ProcessStartInfo();

			if(!string.IsNullOrEmpty(WorkingDirectory))
			{
				psi.WorkingDirectory = WorkingDirectory;
			}

			psi.FileName = ProcessName;
			psi.Arguments = ProcessArguments;
			psi.UseShellExecute = false;
			// Only stdout is decoded as UTF-8; stderr keeps the default encoding.
			psi.StandardOutputEncoding = Encoding.UTF8;
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.CreateNoWindow = true;

			var resultBuilder = new ProcessResult.Builder();
			resultBuilder.WithCommand(ProcessName + " " + ProcessArguments)
						.WithCombinedOutput(CombineErrorAndOutput);

			var p = new System.Diagnostics.Process()
			{
				EnableRaisingEvents = true,
				StartInfo = psi
			};

			var outputBuilder = new StringBuilder();
			var errorOutputBuilder = new StringBuilder();
            // Set true as soon as either stream yields a line, including an empty one.
            var anyOutput = false;

            return Task.Run(() =>
            {
				// Starting inside Task.Run means a failing Start surfaces as a faulted task rather
				// than an exception from this method.
				p.Start();
				LastProcessId = p.Id;

				try
				{
					var output = "";
					var error = "";

					// Slot 0 holds the pending stdout read and slot 1 the stderr read; a null slot
					// means no read is in flight for that stream.
					Task[] readerTasks = new Task[2]; // out and error
					do
					{
						// A new read starts only when none is pending, the process is still
						// running and cancellation has not been requested.
						if (readerTasks[0] == null && !p.HasExited && !cancellationToken.IsCancellationRequested)
						{
							readerTasks[0] = p.StandardOutput.ReadLineAsync();
                        }

                        if (readerTasks[1] == null && !p.HasExited && !cancellationToken.IsCancellationRequested)
                        {
                            readerTasks[1] = p.StandardError.ReadLineAsync();
                        }

						if (readerTasks[0] != null && readerTasks[1] != null)
						{
                            // Waiting with the token throws OperationCanceledException on
                            // cancellation, which leads to the tree kill below.
                            Task.WaitAny(readerTasks, cancellationToken);
						}
						else if (readerTasks[0] != null)
						{
                            readerTasks[0].Wait(cancellationToken);
                        } else if (readerTasks[1] != null) {
                            readerTasks[1].Wait(cancellationToken);
                        }

						cancellationToken.ThrowIfCancellationRequested();

                        // A null line means the stream ended; the slot is cleared either way so
                        // the next pass can start another read.
                        if (readerTasks[0] != null && readerTasks[0].IsCompleted)
						{
                            output = ((Task<string>)readerTasks[0]).Result;

							if(output != null)
							{
								anyOutput = true;
								outputBuilder.AppendLine(output);
								processOutputReceivedCallback?.Invoke(output, STD_OUT);
							}
							readerTasks[0] = null;
                        }

                        if (readerTasks[1] != null && readerTasks[1].IsCompleted)
						{
                            error = ((Task<string>)readerTasks[1]).Result;

							if (error != null)
							{
								anyOutput = true;
								errorOutputBuilder.AppendLine(error);
								processOutputReceivedCallback?.Invoke(error, STD_ERR);

								// Coloring happens after the callback and after the stderr buffer
								// append, so only the combined output holds the escape codes.
								if(EnableColor && error.Length > 0)
								{
									error = "\x1b[31m" + error + "\x1b[0m";
								}

								if(CombineErrorAndOutput)
								{
									outputBuilder.AppendLine(error);
								}
							}
                            readerTasks[1] = null;
                        }

                    } while (!p.HasExited || readerTasks[0] != null || readerTasks[1] != null);

					// read the rest of the data from both streams (just in case it got interrupted while .HasExited flag
					// was set to false)
					output = p.StandardOutput.ReadToEnd();
					// Trailing stdout uses AppendLine while trailing stderr uses Append, so only
					// stdout gains an extra newline here.
					outputBuilder.AppendLine(output);
					processOutputReceivedCallback?.Invoke(output, STD_OUT);

					error = p.StandardError.ReadToEnd();
					errorOutputBuilder.Append(error);
					processOutputReceivedCallback?.Invoke(error, STD_ERR);

					if(EnableColor && error.Length > 0)
					{
						error = "\x1b[31m" + error + "\x1b[0m";
					}

					if(CombineErrorAndOutput)
					{
						outputBuilder.AppendLine(error);
					}

					// we need intermediate values to count e.g. length, because we will immediately
					// dispose both StringBuilders to save memory
					var outputStr = outputBuilder.ToString();
					// Both buffers are turned into strings before the builders are dropped below.
					var errOutputStr = errorOutputBuilder.ToString();
					// The stdout buffer always holds at least one newline from the earlier
					// AppendLine, so anyOutput is taken from what the process actually wrote.
					anyOutput = anyOutput || output.Length > 0 || error.Length > 0;

                    // Run time is the process's own exit time minus its start time, not the time
                    // spent in this task.
                    var result = resultBuilder.WithOutput(outputStr)
                                  .WithNoOutput(!anyOutput)
                                  .WithErrorOutput(errOutputStr)
                                  .WithExitCode(p.ExitCode)
                                  .WithRunTime(p.ExitTime - p.StartTime)
                                  .Build();

					// help GC free these fast
					outputBuilder = null;
					errorOutputBuilder = null;

					// Only a silent run with exit code 0 throws; e.g. exit code 2 with no output
					// returns a result with NoOutput true.
					if(result.ExitCode == 0 && !anyOutput && ThrowIfNoOutput)
					{
						throw new ProcessOutputMissingException("No output detected from process: " + ProcessName + " " + psi.Arguments);
					}

					return result;

				}
				catch (OperationCanceledException)
				{
					// Cancellation during the read loop kills the started process and its
					// children, then rethrows so the task ends as canceled.
					KillProcessTree(p.Id);
					throw;
				}
				finally
				{
					// The process object is disposed on success, on cancellation and on any other
					// exception.
					p.Dispose();
				}
			}
            );
        }


        /// <summary>
		/// This will kill all the children processes of the process until the leaves of the process tree
		/// have been reached. This is to ensure that the process you originally started doesn't live on
		/// creating orphan processes.
		/// </summary>
        /// <param name="pid">PID of the original process that was killed.</param>
        private void KillProcessTree(int pid)
        {
            // Kills the given process first, then recurses into each child found by parent id, so
            // every level of the tree is visited depth first.
            var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ParentProcessID=" + pid);

			try
			{
				var currentProcess = Process.GetProcessById(pid);

				if(!currentProcess.HasExited)
				{
					currentProcess.Kill();
				}
			}
			catch (ArgumentException)
			{
				// process no longer running
			}

			// The query only runs when its results are enumerated here, after the parent has been
			// killed.
			foreach(ManagementObject managementObject in searcher.Get())
            {
                // Recursion depth equals the depth of the process tree below the first pid.
                int childProcessId = Convert.ToInt32(managementObject["ProcessID"]);

                KillProcessTree(childProcessId);
            }
        }

        public ProcessResult Execute()
		{
			return Execute(null, CancellationToken.None);
		}

		public ProcessResult Execute(CancellationToken cancellationToken)
		{
			return Execute(null, cancellationToken);
		}

		public ProcessResult Execute(Action<string, string> processOutputReceivedCallback)
		{
			return Execute(processOutputReceivedCallback, CancellationToken.None);
		}

		/// <summary>
		/// Blocks the calling thread until the task finishes and returns its ProcessResult.
		/// </summary>
		public ProcessResult Execute(Action<string, string> processOutputReceivedCallback, CancellationToken cancellationToken)
		{
			try
			{
				var task = ExecuteAsync(processOutputReceivedCallback, cancellationToken);
				task.ConfigureAwait(false);

				task.Wait();

				return task.Result;
			}
			catch (AggregateException aggregateException)
			{
				// workaround to avoid the AggregateException in the exception handlers
				if (aggregateException.InnerExceptions.Count == 1 && aggregateException.InnerException != null)
				{
					throw aggregateException.InnerException;
				}
				throw;
			}
		}

		public string GetExecutingAssemblyPath()
		{
			return ExecutingAssemblyPath;
		}

		/// <summary>
		/// Directory of the assembly that contains this class, not of the calling program.
		/// </summary>
		public static string ExecutingAssemblyPath
		{
			get
			{
				return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			}
		}

		/// <summary>
		/// Returns an independent runner with the same program, arguments and flags; LastProcessId
		/// is not copied.
		/// </summary>
		public IProcessRunner NewRunner()
		{
			return new ProcessRunner(ProcessName, ProcessArguments) {
				CombineErrorAndOutput = CombineErrorAndOutput,
				WorkingDirectory = this.WorkingDirectory,
				ThrowIfNoOutput = this.ThrowIfNoOutput,
				EnableColor = this.EnableColor
			};
		}
	}
}
