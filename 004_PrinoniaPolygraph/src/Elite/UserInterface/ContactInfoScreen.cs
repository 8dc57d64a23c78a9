/*
 * Describes one Elite display screen, built by passing 2 to the EliteInstrumentUserInterface
 * constructor, with two text element keys (0 and 1) and one touch event key (122).
 */
using Prinonia.Polygraph.UserInterface;

namespace Prinonia.Polygraph.Elite.UserInterface
{
    public class ContactInfoScreen : EliteInstrumentUserInterface
    {
        public ContactInfoScreen() : base(2)
        {
        }

        /// <summary>
        /// Sealed, with a private constructor, so the two fields below are the only text keys of
        /// this screen.
        /// </summary>
        public sealed class TextElementKeys : UserInterfaceElementKeyEnum<TextElementKeys>, ITextElementKey
        {
            private TextElementKeys(int id, string name) : base(id, name)
            {
            }

            public static readonly TextElementKeys SerialNumberText = new TextElementKeys(0, "SerialNumberText");
            public static readonly TextElementKeys FirmwareInfoText = new TextElementKeys(1, "FirmwareInfoText");


        }

        /// <summary>
        /// Its constructor is public, so input event keys besides ScreenTouchedEvent can be created
        /// elsewhere.
        /// </summary>
        public class InputEventKeys : UserInterfaceElementKeyEnum<InputEventKeys>, IInputEventKey
        {
            public InputEventKeys(int id, string name) : base(id, name)
            {
            }

            public static readonly InputEventKeys ScreenTouchedEvent = new InputEventKeys(122, "ScreenTouchedEvent");
        }
    }
}
