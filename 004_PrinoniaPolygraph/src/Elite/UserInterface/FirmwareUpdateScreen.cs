/*
 * Screen with id 7 that declares no nested key types, so its key lists are empty.
 */
using Prinonia.Polygraph.UserInterface;

namespace Prinonia.Polygraph.Elite.UserInterface
{
    public class FirmwareUpdateScreen : EliteInstrumentUserInterface
    {
        public FirmwareUpdateScreen() : base(7) { }
    }
}
