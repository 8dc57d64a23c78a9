/*
 * Command 0x22 tells the display target to show a screen, sending the screen id as one hex byte;
 * Execute resolves to true only when the remote answers with a GotoScreenCommand.
 */
using System.Threading.Tasks;
using VASTRemote.Commands;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace Prinonia.Polygraph.Elite
{
    [CommandSpec(0x22)]
    public class GotoScreenCommand : Command
    {
        public int ScreenId { get; private set; }

        internal GotoScreenCommand() : this(0)
        {
        }

        internal GotoScreenCommand(int screenId) : base(CommandTarget.Display)
        {
            // Only the low byte is kept, so 258 becomes 2 and is sent as "02".
            ScreenId = screenId & 0xFF;
        }

        protected override string SerializeParameters()
        {
            return string.Format("{0:X2}", ScreenId & 0xFF);
        }

        protected override void OnDeserializeParams(byte[] buffer, int length)
        {

        }

        public Task<bool> Execute(IRemote remote)
        {
            var pendingTask = new TaskCompletionSource<bool>(this);

            // The result is true when the response object is a GotoScreenCommand and false for any
            // other response; an exception reported by the remote faults the task instead.
            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithResultsCallback((r) => pendingTask.TrySetResult(r is GotoScreenCommand))
                .WithExceptionCallback((e) => pendingTask.TrySetException(e))
                .Build();

            remote.ExecuteCommand(cmd);

            return pendingTask.Task;
        }

        public static Task<bool> Execute(IRemote remote, int screenId)
        {
            var command = new GotoScreenCommand(screenId);
            return command.Execute(remote);
        }
    }
}
