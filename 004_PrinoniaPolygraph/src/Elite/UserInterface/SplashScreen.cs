/*
 * Screen with id 0 that declares an input event key; IInputEventKey is neither a text nor a
 * graphical key, so the base class scan skips it.
 */
using Prinonia.Polygraph.UserInterface;

namespace Prinonia.Polygraph.Elite.UserInterface
{
    public class SplashScreen : EliteInstrumentUserInterface
    {
        public SplashScreen() : base(0) {}

        public class InputEventKeys : UserInterfaceElementKeyEnum<InputEventKeys>, IInputEventKey
        {
            public InputEventKeys(int id, string name) : base(id, name) { }

            public static InputEventKeys ScreenTouchedEvent = new InputEventKeys(122, "ScreenTouchedEvent");
        }
    }
}
