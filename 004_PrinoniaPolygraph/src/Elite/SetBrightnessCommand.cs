/*
 * Command 0x26 sets the display brightness. It sends the value as one hex byte and allows 500 ms
 * for a reply, and Execute resolves to true when the response is a SetBrightnessCommand.
 */
using System;
using System.Threading.Tasks;
using VASTRemote.Commands;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace Prinonia.Polygraph.Elite
{
    [CommandSpec(0x26)]
    public class SetBrightnessCommand : Command
    {
        public int Brightness { get; private set; }

        internal SetBrightnessCommand() : this(0)
        {
        }

        internal SetBrightnessCommand(int brightness) : base(CommandTarget.Display)
        {
            // Brightness is limited to its low 7 bits, range 0-127: 100 stays 100 ("64"), while
            // 200 becomes 72 ("48") instead of being clamped to 127.
            Brightness = brightness & 0b0111_1111;
        }

        protected override string SerializeParameters()
        {
            return string.Format("{0:X2}", Brightness & 0b0111_1111);
        }

        protected override void OnDeserializeParams(byte[] buffer, int length)
        {

        }

        public override TimeSpan ExecutionTimeAllowed
        {
            get
            {
                return TimeSpan.FromMilliseconds(500);
            }
        }

        public Task<bool> Execute(IRemote remote)
        {
            var pendingTask = new TaskCompletionSource<bool>(this);

            // False means a response of another type; an exception from the remote faults the task
            // instead.
            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithResultsCallback((r) => pendingTask.TrySetResult(r is SetBrightnessCommand))
                .WithExceptionCallback((e) => pendingTask.TrySetException(e))
                .Build();

            remote.ExecuteCommand(cmd);

            return pendingTask.Task;
        }

        public static Task<bool> Execute(IRemote remote, int brightness)
        {
            var command = new SetBrightnessCommand(brightness);
            return command.Execute(remote);
        }
    }
}
