/*
 * Command 0x24 writes text into display text elements in one batch, with each entry holding the
 * key id byte, the ASCII text and a zero byte. Empty batches are not sent and return a completed
 * task of true. Otherwise Execute waits up to the allowed 500 ms for the reply and resolves to
 * true only when it is an UpdateUserInterfaceTextElementsCommand.
 */
using Prinonia.Polygraph.UserInterface;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using VASTRemote.Commands;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
using Prinonia.Core.Encoders;

namespace Prinonia.Polygraph.Elite
{
    [CommandSpec(0x24)]
    public class UpdateUserInterfaceTextElementsCommand : Command
    {
        /// <summary>
        /// The longest text sent for one element; longer values are cut to their first 128
        /// characters.
        /// </summary>
        private const int c_max_text_length = 128;

        public IList<UserInterfaceTextElementSnapshot> Updates { get; private set; }

        /// <summary>
        /// The cast picks the sequence constructor over the key-and-text one, so the default
        /// command has an empty list.
        /// </summary>
        internal UpdateUserInterfaceTextElementsCommand() : this((IEnumerable<UserInterfaceTextElementSnapshot>)null)
        {
        }
        public override TimeSpan ExecutionTimeAllowed
        {
            get
            {
                return TimeSpan.FromMilliseconds(500);
            }
        }

        internal UpdateUserInterfaceTextElementsCommand(ITextElementKey textElementKey, string text) : base(CommandTarget.Display)
        {
            Updates = new List<UserInterfaceTextElementSnapshot>() {new UserInterfaceTextElementSnapshot(textElementKey, text)};
        }


        internal UpdateUserInterfaceTextElementsCommand(IEnumerable<UserInterfaceTextElementSnapshot> updates) : base(CommandTarget.Display)
        {
            if(updates is null)
            {
                Updates = new List<UserInterfaceTextElementSnapshot>();
            }
            else
            {
                // The snapshots are copied, so later changes to the caller's sequence do not alter
                // the command.
                Updates = new List<UserInterfaceTextElementSnapshot>(updates);
            }
        }

        protected override string SerializeParameters()
        {
            var result = "";

            foreach (var update in Updates)
            {
                // Encoding.ASCII writes one byte per character and turns each non-ASCII character
                // into '?', so the payload is at most 128 bytes.
                var payload = Encoding.ASCII.GetBytes((update.Value.Length < c_max_text_length) ? update.Value : update.Value.Substring(0, c_max_text_length));

                // Each entry is the key byte as two hex digits, then the HexEncoder form of the
                // text bytes, then "00" as a terminator. For example, key 1 with text "OK" gives
                // "01", then the encoded bytes 4F 4B, then "00".
                result += $"{update.Key.Id & 0b1111_1111:X2}{HexEncoder.GetString(payload)}{0x0:X2}";
            }

            return result;
        }

        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
        }

        private static Task<bool> CompletedTask = Task.FromResult(true);

        public static Task<bool> Execute(IRemote remote, IEnumerable<UserInterfaceTextElementSnapshot> updates)
        {
            var command = new UpdateUserInterfaceTextElementsCommand(updates);
            // Nothing is sent when no updates are given.
            return command.Updates.Count > 0 ? command.Execute(remote) : CompletedTask;
        }

        public static Task<bool> Execute(IRemote remote, ITextElementKey textElementKey, string text)
        {
            var command = new UpdateUserInterfaceTextElementsCommand(textElementKey, text);
            return command.Execute(remote);
        }

        public Task<bool> Execute(IRemote remote)
        {
            var pendingTask = new TaskCompletionSource<bool>(this);

            // True when the response is an UpdateUserInterfaceTextElementsCommand, false for
            // another response type, and faulted on an exception from the remote.
            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(this)
                .WithResultsCallback((r) => pendingTask.TrySetResult(r is UpdateUserInterfaceTextElementsCommand))
                .WithExceptionCallback((e) => pendingTask.TrySetException(e))
                .Build();

            remote.ExecuteCommand(cmd);

            return pendingTask.Task;
        }
    }
}
