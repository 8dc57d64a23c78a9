/*
 * Model of the display's main screen, declaring its text fields and graphical elements as nested
 * key types. Both nested classes are public and implement ITextElementKey or IGraphicalElementKey,
 * so the base class's static scan picks them up through their get_List. AllTextElementKeys and
 * AllGraphicalElementKeys then return those keys for MainScreen.
 */
using Prinonia.Polygraph.UserInterface;

namespace Prinonia.Polygraph.Elite.UserInterface
{
    public class MainScreen : EliteInstrumentUserInterface
    {
        /// <summary>
        /// Screen id 1 is passed to the base class and exposed as ScreenId.
        /// </summary>
        public MainScreen() : base(1) {}

        public sealed class MainScreenTextElements : UserInterfaceElementKeyEnum<MainScreenTextElements>, ITextElementKey
        {
            /// <summary>
            /// The private constructor limits the text keys to the static fields below; each id is
            /// fixed per field and does not follow declaration order.
            /// </summary>
            private MainScreenTextElements(int id, string name) : base(id, name) { }

            /// <summary>
            /// The five text ids are 4, 5, 7, 8 and 9; MessageBoxText is 5 and MessageBoxButtonText
            /// is 4.
            /// </summary>
            public static MainScreenTextElements MessageBoxText = new MainScreenTextElements(5, "MessageBoxText");
            public static MainScreenTextElements MessageBoxButtonText = new MainScreenTextElements(4, "MessageBoxButtonText");
            public static MainScreenTextElements SensorEdaText = new MainScreenTextElements(9, "SensorEdaText");
            public static MainScreenTextElements SensorCardioText = new MainScreenTextElements(8, "SensorCardioText");
            public static MainScreenTextElements HeartRateText = new MainScreenTextElements(7, "HeartRateText");
        }

        /// <summary>
        /// Graphical keys use ids from 65 to 82; the Sensor fields run from 65 to 77, with 70 not
        /// used.
        /// </summary>
        public sealed class MainScreenGraphicalElements : UserInterfaceElementKeyEnum<MainScreenGraphicalElements>, IGraphicalElementKey
        {
            private MainScreenGraphicalElements(int id, string name) : base(id, name) { }

            /// <summary>
            /// HeartBeatIcon and SensorCheck both use id 78, so anything that goes by id alone
            /// cannot tell them apart.
            /// </summary>
            public static MainScreenGraphicalElements HeartBeatIcon = new MainScreenGraphicalElements(78, "HeartBeatIcon");
            public static MainScreenGraphicalElements PleaseWaitSpinner = new MainScreenGraphicalElements(80, "PleaseWaitSpinner");
            public static MainScreenGraphicalElements MessageBox = new MainScreenGraphicalElements(79, "MessageBox");
            public static MainScreenGraphicalElements SensorEDA = new MainScreenGraphicalElements(65, "SensorEDA");
            public static MainScreenGraphicalElements SensorPLE = new MainScreenGraphicalElements(66, "SensorPLE");
            public static MainScreenGraphicalElements SensorTR = new MainScreenGraphicalElements(67, "SensorTR");
            public static MainScreenGraphicalElements SensorAR = new MainScreenGraphicalElements(68, "SensorAR");
            public static MainScreenGraphicalElements SensorBP = new MainScreenGraphicalElements(69, "SensorBP");
            public static MainScreenGraphicalElements SensorAMSeat = new MainScreenGraphicalElements(71, "SensorAMSeat");
            public static MainScreenGraphicalElements SensorAMRightArm = new MainScreenGraphicalElements(72, "SensorAMRightArm");
            public static MainScreenGraphicalElements SensorAMLeftArm = new MainScreenGraphicalElements(73, "SensorAMLeftArm");
            public static MainScreenGraphicalElements SensorAMRightFoot = new MainScreenGraphicalElements(74, "SensorAMRightFoot");
            public static MainScreenGraphicalElements SensorAMLeftFoot = new MainScreenGraphicalElements(75, "SensorAMLeftFoot");
            public static MainScreenGraphicalElements SensorAMHead = new MainScreenGraphicalElements(76, "SensorAMHead");
            public static MainScreenGraphicalElements SensorMicrophone = new MainScreenGraphicalElements(77, "SensorMicrophone");
            public static MainScreenGraphicalElements SensorCheck = new MainScreenGraphicalElements(78, "SensorCheck");
            public static MainScreenGraphicalElements ButtonInfo = new MainScreenGraphicalElements(82, "ButtonInfo");
        }
    }
}
