/*
 * Event command 66 in the "UserInterface" scope, carrying a pressed display element's key id and
 * status. ElitePolygraphInstrumentDisplay takes its scope name from this attribute and forwards
 * these messages to the handler given to EnableEvents.
 */
using VASTRemote.Commands;
using VASTRemote.Communication;

namespace Prinonia.Polygraph.Elite.UserInterface
{
    [CommandSpec(66, Behavior = Behavior.Event, Scope ="UserInterface")]
    public class UserInterfaceElementPressedMessage : Command
    {
        public int ElementKeyId { get; private set; }
        /// <summary>
        /// Not set by either constructor, so it stays 0 until a message is deserialized.
        /// </summary>
        public int ElementStatus { get; private set; }
        public UserInterfaceElementPressedMessage() : this(CommandTarget.Display, 0)
        {
        }

        public UserInterfaceElementPressedMessage(CommandTarget target, int elementKeyId) : base(target)
        {
            ElementKeyId = elementKeyId;
        }

        protected override string SerializeParameters()
        {
            // Both values are cut to one byte; key 122 with status 1 serializes as "7A01".
            return $"{ElementKeyId & 0b11111111:X2}{ElementStatus & 0b1111_1111:X2}";
        }

        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            // Byte 0 is the element key id and byte 1 is its status; the length argument is not
            // consulted.
            ElementKeyId = buffer[0];
            ElementStatus = buffer[1];
        }
    }
}
