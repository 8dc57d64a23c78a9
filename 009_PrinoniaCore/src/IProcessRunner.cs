/*
 * Contract for running an external program. The working directory, process name, arguments and
 * output flags are set as properties before calling Execute or ExecuteAsync. Either can take an
 * output callback with two strings and a cancellation token, and each returns a ProcessResult.
 * NewRunner gives a further runner instance.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace Prinonia.Core
{
	public interface IProcessRunner
	{
		string WorkingDirectory { get; set; }
		string ProcessName { get; set; }
		string ProcessArguments { get; set; }
		bool CombineErrorAndOutput { get; set; }
		bool ThrowIfNoOutput { get; set; }
		bool EnableColor { get; set; }

		Task<ProcessResult> ExecuteAsync(Action<string, string> processOutputReceivedCallback, CancellationToken cancellationToken);
		Task<ProcessResult> ExecuteAsync(Action<string, string> processOutputReceivedCallback);
		Task<ProcessResult> ExecuteAsync(CancellationToken cancellationToken);
		Task<ProcessResult> ExecuteAsync();
		ProcessResult Execute(Action<string, string> processOutputReceivedCallback, CancellationToken cancellationToken);
		ProcessResult Execute(Action<string, string> processOutputReceivedCallback);
		ProcessResult Execute(CancellationToken cancellationToken);
		ProcessResult Execute();
		IProcessRunner NewRunner();
		string GetExecutingAssemblyPath();
	}
}
