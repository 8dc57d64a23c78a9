/*
 * Command 0x28 sets the image state of display elements in one batch, encoding each snapshot as a
 * key id byte followed by a state id byte. The static Execute that takes a snapshot list copies
 * it, and when the list is empty it sends nothing and returns a cached completed task of true,
 * which Render in ElitePolygraphInstrumentDisplay counts as success. The overload taking a key and
 * a state always sends exactly one pair.
 */
using Prinonia.Polygraph.UserInterface;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VASTRemote.Commands;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace Prinonia.Polygraph.Elite
{
    [CommandSpec(0x28)]
    public class UpdateUserInterfaceGraphicalElementsCommand : Command
    {
        public IList<UserInterfaceGraphicalElementSnapshot> Updates { get; private set; }
        /// <summary>
        /// The null argument selects the sequence constructor, which gives an empty update list.
        /// </summary>
        internal UpdateUserInterfaceGraphicalElementsCommand() : this(null)
        {
        }

        internal UpdateUserInterfaceGraphicalElementsCommand(IGraphicalElementKey graphicalElementKey, IGraphicalElementState state) : base(CommandTarget.Display)
        {
            Updates = new List<UserInterfaceGraphicalElementSnapshot>()
                {
                    new UserInterfaceGraphicalElementSnapshot(graphicalElementKey, state)
                };
        }

        internal UpdateUserInterfaceGraphicalElementsCommand(IEnumerable<UserInterfaceGraphicalElementSnapshot> stateUpdates) : base(CommandTarget.Display)
        {
            // A null sequence becomes an empty list; otherwise the items are copied into a new
            // list, so later changes to the caller's sequence do not alter the command.
            if (stateUpdates is null)
            {
                Updates = new List<UserInterfaceGraphicalElementSnapshot>();
            }
            else
            {
                Updates = new List<UserInterfaceGraphicalElementSnapshot>(stateUpdates);
            }
        }

        public override TimeSpan ExecutionTimeAllowed
        {
            get
            {
                return TimeSpan.FromMilliseconds(500);
            }
        }

        protected override string SerializeParameters()
        {
            var result = "";

            //works with image id (aka state)
            foreach (var update in Updates)
            {
                // Four hex digits per update, with both ids cut to one byte: key 5 with state 12
                // gives "050C", and key 261 would also be sent as "05".
                result += $"{update.Key.Id & 0b1111_1111:X2}{update.Value.Id & 0b1111_1111:X2}";
            }

            return result;
        }

        protected override void OnDeserializeParams(byte[] buffer, int length)
        {

        }

        public static Task<bool> Execute(IRemote remote, IEnumerable<UserInterfaceGraphicalElementSnapshot> stateUpdates)
        {
            var command = new UpdateUserInterfaceGraphicalElementsCommand(stateUpdates);
            // An empty batch is never sent to the remote.
            return command.Updates.Count > 0 ? command.Execute(remote) : CompletedTask;
        }

        public static Task<bool> Execute(IRemote remote, IGraphicalElementKey graphicalElementKey, UserInterface.GraphicalElementState state)
        {
            var command = new UpdateUserInterfaceGraphicalElementsCommand(graphicalElementKey, state);
            return command.Execute(remote);
        }

        /// <summary>
        /// A shared task already completed with true, reused for every empty batch.
        /// </summary>
        private static Task<bool> CompletedTask = Task.FromResult(true);

        public Task<bool> Execute(IRemote remote)
        {
            var pendingTask = new TaskCompletionSource<bool>(this);

            // True when the response is an UpdateUserInterfaceGraphicalElementsCommand, false for
            // another response type, and faulted on an exception from the remote.
            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithResultsCallback((r) => pendingTask.TrySetResult(r is UpdateUserInterfaceGraphicalElementsCommand))
                .WithExceptionCallback((e) => pendingTask.TrySetException(e))
                .Build();

            remote.ExecuteCommand(cmd);

            return pendingTask.Task;
        }
    }
}
