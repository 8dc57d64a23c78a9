using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using VASTRemote.Commands;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace Prinonia.Polygraph.Elite {
	/// <summary>Calibrates the display on the instrument.</summary>
	[CommandSpec((int)CommandCode.CalibrateDisplay)]
	[SuppressMessage("ReSharper", "UnusedMember.Global")]
	public class CalibrateDisplayCommand : VASTRemote.Commands.Command {
		/// <summary>Initialize an instance of the command.</summary>
		internal CalibrateDisplayCommand()
			: base(CommandTarget.Display) { }

		/// <summary>Executes this instance as a command on a remote device.</summary>
		/// <param name="remote">The remote device over which to execute.</param>
		/// <returns>A <see cref="Task{TResult}"/> representing the result of the asynchronous operation.</returns>
		public static Task<bool> Execute(IRemote remote) {
			// The command is also set as the task's AsyncState.
			var command = new CalibrateDisplayCommand();
			var pendingTask = new TaskCompletionSource<bool>(command);
			var request = ExecutableCommand.BuilderFrom(command)
				.WithResultsCallback(r => pendingTask.TrySetResult(r is CalibrateDisplayCommand))
				.WithExceptionCallback(e => pendingTask.TrySetException(e))
				.Build();
			remote.ExecuteCommand(request);
			return pendingTask.Task;
		}
	}
}
