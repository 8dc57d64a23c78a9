/*
 * Describes a sensor channel as a Type, Method and Area triple, and converts that triple to and
 * from the other forms the program uses: CPSMoniker values, legacy labels and numeric indexes,
 * configuration names, display text and a bracketed string. GetCPSMoniker is the hub for the
 * moniker-based conversions. When it does not recognise a triple, the legacy lookups and the
 * descriptor-based configuration name throw, and ToCPSMonikerString returns null. HasCPSMoniker
 * repeats its conditions as a test that does not throw. Equality, hashing and the == and !=
 * operators compare only the triple.
 */
using System;
using System.Linq;

namespace CPSCore.CPS
{
    /// <summary>
    /// Instances cannot change after construction because every property is get-only. Two
    /// descriptors with the same Type, Method and Area are equal and hash alike, whatever their
    /// IsMultiplexed flag.
    /// </summary>
    public class SignalDescriptor
    {
        /// <summary>
        /// Monikers to be used when saving a configuration
        /// </summary>
        public enum CPSMoniker
        {
            /// <summary>
            /// The numbering lines up with the legacy scheme. For ThoracicRespiration through Aux1
            /// (1 to 7), the value equals what ToLegacyIndex returns. FromLegacyIndex(n) for n from
            /// 1 to 9 builds a descriptor whose moniker has value n. SkinResistance and
            /// ActivityMonitor2 fall outside that numbering.
            /// </summary>
            ThoracicRespiration = 1,
            AbdominalRespiration = 2,
            SkinConductance = 3,
            BloodPressure = 4,
            Plethysmograph = 5,
            ActivityMonitor = 6,
            Aux1 = 7,
            ExaminerVoice = 8,
            SubjectVoice = 9,
            SkinResistance = 10,
            ActivityMonitor2 = 11,
        }

        /// <summary>
        /// GetHashCode keeps Type in the low five bits, so values here must stay below 32.
        /// Otherwise they would spill into the Method bits.
        /// </summary>
        public enum DescriptorType
        {
            None = 0,
            Respiration = 1,
            Electrodermal = 2,
            Cardiovascular = 3,
            Movement = 4,
            Pupillary = 5,
            EyeMovement = 6,
            Audio = 7,
            Temperature = 8,
            Video = 9
        }

        /// <summary>
        /// GetHashCode shifts Area into bits 10 and up. GetAreaAsString and AreaFromString
        /// translate these values to and from display text, which differs from the identifier for
        /// some members.
        /// </summary>
        public enum DescriptorArea
        {
            None = 0,
            Thoracic = 1,
            Abdominal = 2,
            Skin = 3,
            Arm = 4,
            LeftArm = 5,
            RightArm = 6,
            Finger = 7,
            Leg = 8,
            /// <summary>
            /// An identifier cannot start with a digit, hence the underscore. The display text for
            /// this member is "12-Lead".
            /// </summary>
            _12Lead = 9,
            Seat = 10,
            Left = 11,
            Right = 12,
            Vertical = 13,
            Horizontal = 14,
            Subject = 15,
            Examiner = 16,
            Hand = 17,
            Anus = 18,
            Mouth = 19,
            Vagina = 20,
            Penis = 21,
            Head = 22,
            Face = 23,
            Ear = 24,
            Nose = 25,
            Toe = 26,
            Tongue = 27,
            Foot = 28,
            RightFoot = 29,
            LeftFoot = 30,
            /// <summary>
            /// This area value is unrelated to the IsMultiplexed property, and neither constructor
            /// sets one from the other.
            /// </summary>
            Multiplexed = 31
        }

        /// <summary>
        /// GetHashCode places Method in bits 5 to 9, so values must stay below 32 to avoid
        /// overlapping the Area bits.
        /// </summary>
        public enum DescriptorMethod
        {
            None = 0,
            Pneumatic = 1,
            Piezoelectric = 2,
            Conductance = 3,
            Resistance = 4,
            Potential = 5,
            Photoplethysmography = 6,
            Electrocardiography = 7,
            InfraredCamera = 8,
            Electrooculogram = 9,
            PupilCornealGlintVector = 10,
            Electromyography = 11,
            Infrared = 12,
            Electronic = 13,
            WebCamera = 14,
            Microphone = 15,

        }

       

        /// <summary>
        /// IsMultiplexed keeps its default of false. FromString and FromLegacyIndex both build
        /// descriptors through this constructor.
        /// </summary>
        public SignalDescriptor(DescriptorType type, DescriptorMethod method, DescriptorArea area)
        {
            Type = type;
            Method = method;
            Area = area;
        }


        /// <summary>
        /// Same as the three-argument form, but it also records the multiplexed flag.
        /// </summary>
        public SignalDescriptor(DescriptorType type, DescriptorMethod method, DescriptorArea area, Boolean multiplexed)
        {
            Type = type;
            Method = method;
            Area = area;
            IsMultiplexed = multiplexed;
        }

        /// <summary>
        /// Type, Method and Area are set only in the constructors. Together they form the identity
        /// used by AreEqual and GetHashCode.
        /// </summary>
        public DescriptorType Type { get; }
        public DescriptorMethod Method { get; }
        public DescriptorArea Area { get; }

        /// <summary>
        /// Equality, hashing, ToString and FromString all ignore this flag, so it does not survive
        /// a string round trip.
        /// </summary>
        public bool IsMultiplexed { get; }

        /// <summary>
        /// Get the CPSMoniker equivalent of these descriptors
        /// </summary>
        /// <param name="signalDescriptor"></param>
        /// <returns></returns>
        public static CPSMoniker GetCPSMoniker(SignalDescriptor signalDescriptor)
        {
            // Conditions are tested top to bottom and the first match wins. The respiration checks
            // ignore Method, so any method on an Abdominal or Thoracic area qualifies. A null
            // argument fails with a NullReferenceException on this first property read.
            if (signalDescriptor.Type == DescriptorType.Respiration &&
                signalDescriptor.Area == DescriptorArea.Abdominal)
            {
                return CPSMoniker.AbdominalRespiration;
            }
            // Seat gives ActivityMonitor. Every other area, including None, gives
            // ActivityMonitor2. For example, Movement, Piezoelectric, Leg maps to
            // ActivityMonitor2.
            if (signalDescriptor.Type == DescriptorType.Movement &&
                signalDescriptor.Method == DescriptorMethod.Piezoelectric)
            {
                if (signalDescriptor.Area != DescriptorArea.Seat)
                    return CPSMoniker.ActivityMonitor2;
                return CPSMoniker.ActivityMonitor;
            }
            if (signalDescriptor.Type == DescriptorType.Electrodermal &&
                signalDescriptor.Method == DescriptorMethod.Potential &&
                signalDescriptor.Area == DescriptorArea.Skin)
            {
                return CPSMoniker.Aux1;
            }
            // A pneumatic cardiovascular signal on the Arm or the Finger maps to BloodPressure.
            // Finger with Photoplethysmography is a different method and reaches the
            // Plethysmograph branch below instead.
            if (signalDescriptor.Type == DescriptorType.Cardiovascular &&
                signalDescriptor.Method == DescriptorMethod.Pneumatic &&
                (signalDescriptor.Area == DescriptorArea.Arm || signalDescriptor.Area == DescriptorArea.Finger))
            {
                return CPSMoniker.BloodPressure;
            }
            if (signalDescriptor.Type == DescriptorType.Audio &&
                signalDescriptor.Method == DescriptorMethod.Microphone &&
                signalDescriptor.Area == DescriptorArea.Examiner)
            {
                return CPSMoniker.ExaminerVoice;
            }
            if (signalDescriptor.Type == DescriptorType.Cardiovascular &&
                signalDescriptor.Method == DescriptorMethod.Photoplethysmography &&
                signalDescriptor.Area == DescriptorArea.Finger)
            {
                return CPSMoniker.Plethysmograph;
            }
            if (signalDescriptor.Type == DescriptorType.Electrodermal &&
                signalDescriptor.Method == DescriptorMethod.Conductance &&
                signalDescriptor.Area == DescriptorArea.Skin)
            {
                return CPSMoniker.SkinConductance;
            }
            if (signalDescriptor.Type == DescriptorType.Electrodermal &&
                signalDescriptor.Method == DescriptorMethod.Resistance &&
                signalDescriptor.Area == DescriptorArea.Skin)
            {
                return CPSMoniker.SkinResistance;
            }
            if (signalDescriptor.Type == DescriptorType.Audio &&
                signalDescriptor.Method == DescriptorMethod.Microphone &&
                signalDescriptor.Area == DescriptorArea.Subject)
            {
                return CPSMoniker.SubjectVoice;
            }
            if (signalDescriptor.Type == DescriptorType.Respiration &&
                signalDescriptor.Area == DescriptorArea.Thoracic)
            {
                return CPSMoniker.ThoracicRespiration;
            }
            
            // Any combination not matched above ends here. HasCPSMoniker accepts exactly the same
            // combinations and can be called first to avoid this exception.
            throw new ArgumentException("Argument type is not a valid CPSMoniker");
        }

        /// <summary>
        /// Get the cps moniker string from the signal description
        /// </summary>
        /// <returns></returns>
        public string ToCPSMonikerString()
        {
            // Unlike GetCPSMoniker, this never throws for an unmapped triple. The exception is
            // swallowed and null is returned, so callers must handle null rather than catch.
            try
            {
                var cps = GetCPSMoniker(this);
                return Enum.GetName(typeof (CPSMoniker), cps);
            }
            catch
            {
                // ignored
            }
            return null;
        }

        /// <summary>
        /// Indicates if a mapping exists for the signalDescriptor to its
        /// corresponding CSPMoniker equivalent
        /// </summary>
        /// <param name="signalDescriptor"></param>
        /// <returns></returns>
        public static bool HasCPSMoniker(SignalDescriptor signalDescriptor)
        {
            // This must accept exactly the combinations GetCPSMoniker maps. ToString calls
            // GetCPSMoniker only after this returns true, so a combination accepted here but not
            // mapped there would make ToString throw. The two checks here cover the two
            // respiration branches of GetCPSMoniker.
            if (signalDescriptor.Type == DescriptorType.Respiration &&
                (signalDescriptor.Area == DescriptorArea.Abdominal ||
                 signalDescriptor.Area == DescriptorArea.Thoracic))
            {
                return true;
            }
            if (signalDescriptor.Type == DescriptorType.Movement &&
                signalDescriptor.Method == DescriptorMethod.Piezoelectric)
            {
                return true;
            }
            if (signalDescriptor.Type == DescriptorType.Electrodermal &&
                signalDescriptor.Method == DescriptorMethod.Potential &&
                signalDescriptor.Area == DescriptorArea.Skin)
            {
                return true;
            }
            if (signalDescriptor.Type == DescriptorType.Cardiovascular &&
                signalDescriptor.Method == DescriptorMethod.Pneumatic &&
                (signalDescriptor.Area == DescriptorArea.Arm || signalDescriptor.Area == DescriptorArea.Finger))
            {
                return true;
            }
            if (signalDescriptor.Type == DescriptorType.Audio &&
                signalDescriptor.Method == DescriptorMethod.Microphone &&
                signalDescriptor.Area == DescriptorArea.Examiner)
            {
                return true;
            }
            if (signalDescriptor.Type == DescriptorType.Cardiovascular &&
                signalDescriptor.Method == DescriptorMethod.Photoplethysmography &&
                signalDescriptor.Area == DescriptorArea.Finger)
            {
                return true;
            }
            if (signalDescriptor.Type == DescriptorType.Electrodermal &&
                signalDescriptor.Method == DescriptorMethod.Conductance &&
                signalDescriptor.Area == DescriptorArea.Skin)
            {
                return true;
            }
            if (signalDescriptor.Type == DescriptorType.Electrodermal &&
                signalDescriptor.Method == DescriptorMethod.Resistance &&
                signalDescriptor.Area == DescriptorArea.Skin)
            {
                return true;
            }
            if (signalDescriptor.Type == DescriptorType.Audio &&
                signalDescriptor.Method == DescriptorMethod.Microphone &&
                signalDescriptor.Area == DescriptorArea.Subject)
            {
                return true;
            }
            return false;
        }


        public override string ToString()
        {
            string descriptor = "";
            // When a moniker exists, the output has the form "SkinConductance: [Electrodermal,
            // Conductance, Skin]". Without one it is just "[Electrodermal, Conductance, Skin]".
            if (HasCPSMoniker(this))
                descriptor =  Enum.GetName(typeof(CPSMoniker), GetCPSMoniker(this)) + ": ";
            // These are enum identifiers (for example "_12Lead" and "PupilCornealGlintVector"),
            // not display text, so FromString can read them back with Enum.Parse.
            return descriptor + "[" +
                   Enum.GetName(typeof (DescriptorType), Type) + ", " +
                   Enum.GetName(typeof (DescriptorMethod), Method) + ", " +
                   Enum.GetName(typeof (DescriptorArea), Area) + "]";
        }

        /// <summary>
        /// Return legacy label for this signal
        /// </summary>
        public string ToLegacyLabel()
        {
            // ToCPSMoniker throws ArgumentException for an unmapped triple, so the default branch
            // is reached only by mapped monikers that have no label: Aux1, ExaminerVoice and
            // SubjectVoice.
            switch (ToCPSMoniker())
            {
                case CPSMoniker.AbdominalRespiration:
                    return "AR";
                case CPSMoniker.ActivityMonitor:
                    return "AM";
                case CPSMoniker.BloodPressure:
                    return "BP";
                case CPSMoniker.Plethysmograph:
                    return "PL";
                case CPSMoniker.SkinConductance:
                    return "SC";
                case CPSMoniker.SkinResistance:
                    return "SR";
                case CPSMoniker.ThoracicRespiration:
                    return "TR";
                // GetLegacyIndexFromLegacyLabel has no case for "AM2", so passing this label back
                // to FromLegacyLabel throws.
                case CPSMoniker.ActivityMonitor2:
                    return "AM2";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Return legacy position to a signal
        /// Used when converting data records from cps3 to
        /// a legacy format
        /// </summary>
        public int ToLegacyIndex()
        {
            // Legacy signals
            // 1 Thoracic respiration
            // 2 Abdominal respiration
            // 3 Skin conductance
            // 4 Cuff pressure
            // 5 Plethysmograph
            // 6 Activity monitor
            // 7 Auxiliary
            switch (ToCPSMoniker())
            {
                // Example: Respiration, Pneumatic, Thoracic maps to ThoracicRespiration and
                // returns 1. Each value here equals the CPSMoniker number, except for
                // SkinResistance.
                case CPSMoniker.ThoracicRespiration:
                    return 1;
                case CPSMoniker.AbdominalRespiration:
                    return 2;
                case CPSMoniker.SkinConductance:
                // Both electrodermal monikers share slot 3. FromLegacyIndex(3) builds a
                // Conductance descriptor, so a SkinResistance signal comes back as SkinConductance
                // after a legacy round trip.
                case CPSMoniker.SkinResistance:
                    return 3;
                case CPSMoniker.BloodPressure:
                    return 4;
                case CPSMoniker.Plethysmograph:
                    return 5;
                case CPSMoniker.ActivityMonitor:
                    return 6;
                case CPSMoniker.Aux1:
                    return 7;
                default:
                    // ActivityMonitor2, ExaminerVoice and SubjectVoice land here with a plain
                    // Exception. An unmapped triple never gets this far, because ToCPSMoniker has
                    // already thrown ArgumentException.
                    throw new Exception($"{ToString()} does not exist or is not implemented");
            }
        }

        /// <summary>
        /// True if descriptor has an index in the legacy format
        /// </summary>
        /// <returns></returns>
        public bool HasLegacyIndex()
        {
            // This returns true for exactly the monikers ToLegacyIndex accepts. Because it goes
            // through ToCPSMoniker, it still throws for a triple with no moniker, so callers that
            // may hold such a triple should check HasCPSMoniker first.
            switch (ToCPSMoniker())
            {
                case CPSMoniker.ThoracicRespiration:
                    return true;
                case CPSMoniker.AbdominalRespiration:
                    return true;
                case CPSMoniker.SkinConductance:
                case CPSMoniker.SkinResistance:
                    return true;
                case CPSMoniker.BloodPressure:
                    return true;
                case CPSMoniker.Plethysmograph:
                    return true;
                case CPSMoniker.ActivityMonitor:
                    return true;
                case CPSMoniker.Aux1:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Parses the ToString format back into a descriptor. For example, "SkinConductance:
        /// [Electrodermal, Conductance, Skin]" has the separator at index 15, so the fields start
        /// at index 18 and run up to the first "]".
        /// </summary>
        public static SignalDescriptor FromString(string descriptorToString)
        {
            var indexOfColonSeparator = descriptorToString.IndexOf(": [", StringComparison.OrdinalIgnoreCase);
            var closeBracket = descriptorToString.IndexOf(']');

            // A string without a moniker prefix, as ToString produces for unmapped triples, has no
            // ": [" and is rejected here. So is a string whose first "]" comes before the
            // separator.
            if (indexOfColonSeparator == -1 || closeBracket <= indexOfColonSeparator)
            {
                throw new ArgumentException("String format is incorrect");
            }

            // The 3 skips the length of ": [" itself. The moniker text before it is not used, and
            // the triple alone decides the result.
            var split = descriptorToString.Substring(indexOfColonSeparator + 3,
                closeBracket - (indexOfColonSeparator + 3)).Split(',');
            // Exactly three comma-separated fields are required. Each is trimmed to drop the space
            // ToString writes after each comma.
            if (split.Length != 3) throw new ArgumentException("String format is incorrect");
            var descType = split[0].Trim();
            var descMethod = split[1].Trim();
            var descArea = split[2].Trim();
            // Enum.Parse without an ignoreCase argument is case-sensitive and expects identifiers
            // such as "_12Lead", not display text like "12-Lead". It also accepts numeric strings,
            // and it throws ArgumentException for an unknown name.
            var type = (DescriptorType) Enum.Parse(typeof (DescriptorType), descType);
            var method = (DescriptorMethod) Enum.Parse(typeof (DescriptorMethod), descMethod);
            var area = (DescriptorArea) Enum.Parse(typeof (DescriptorArea), descArea);
            // The result always has IsMultiplexed false.
            return new SignalDescriptor(type, method, area);
        }

        /// <summary>
        /// Produces readable text, splitting compound names with a space. None and any undefined
        /// value give "", which AreaFromString turns back into None.
        /// </summary>
        public string GetAreaAsString()
        {
            switch (Area)
            {
                case DescriptorArea._12Lead:
                    return "12-Lead";
                case DescriptorArea.Abdominal:
                    return "Abdominal";
                case DescriptorArea.Anus:
                    return "Anus";
                case DescriptorArea.Arm:
                    return "Arm";
                case DescriptorArea.LeftArm:
                    return "Left Arm";
                case DescriptorArea.RightArm:
                    return "Right Arm";
                case DescriptorArea.Examiner:
                    return "Examiner";
                case DescriptorArea.Finger:
                    return "Finger";
                case DescriptorArea.Hand:
                    return "Hand";
                case DescriptorArea.Horizontal:
                    return "Horizontal";
                case DescriptorArea.Left:
                    return "Left";
                case DescriptorArea.Leg:
                    return "Leg";
                case DescriptorArea.Mouth:
                    return "Mouth";
                case DescriptorArea.Right:
                    return "Right";
                case DescriptorArea.Seat:
                    return "Seat";
                case DescriptorArea.Skin:
                    return "Skin";
                case DescriptorArea.Subject:
                    return "Subject";
                case DescriptorArea.Thoracic:
                    return "Thoracic";
                case DescriptorArea.Vagina:
                    return "Vagina";
                case DescriptorArea.Vertical:
                    return "Vertical";
                case DescriptorArea.Penis:
                    return "Penis";
                case DescriptorArea.Head:
                    return "Head";
                case DescriptorArea.Face:
                    return "Face";
                case DescriptorArea.Ear:
                    return "Ear";
                case DescriptorArea.Nose:
                    return "Nose";
                case DescriptorArea.Toe:
                    return "Toe";
                case DescriptorArea.Tongue:
                    return "Tongue";
                case DescriptorArea.Foot:
                    return "Foot";
                case DescriptorArea.RightFoot:
                    return "Right Foot";
                case DescriptorArea.LeftFoot:
                    return "Left Foot";
                case DescriptorArea.Multiplexed:
                    return "Multiplexed";
                default:
                    return "";
            }
        }

        public static DescriptorArea AreaFromString(string area)
        {
            // Each check compares the whole string ordinally and ignores case, so "left arm"
            // matches LeftArm and "Left" cannot match "Left Arm". A null or unrecognised string
            // falls through every check and returns None.
            if (string.Compare(area, "12-Lead",StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea._12Lead;
            if (string.Compare(area, "Abdominal", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Abdominal;
            if (string.Compare(area, "Anus", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Anus;
            if (string.Compare(area, "Arm", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Arm;
            if (string.Compare(area, "Left Arm", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.LeftArm;
            if (string.Compare(area, "Right Arm", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.RightArm;
            if (string.Compare(area, "Examiner", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Examiner;
            if (string.Compare(area, "Finger", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Finger;
            if (string.Compare(area, "Hand", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Hand;
            if (string.Compare(area, "Horizontal", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Horizontal;
            if (string.Compare(area, "Left", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Left;
            if (string.Compare(area, "Leg", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Leg;
            if (string.Compare(area, "Mouth", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Mouth;
            if (string.Compare(area, "Right", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Right;
            if (string.Compare(area, "Seat", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Seat;
            if (string.Compare(area, "Skin", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Skin;
            if (string.Compare(area, "Subject", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Subject;
            if (string.Compare(area, "Thoracic", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Thoracic;
            if (string.Compare(area, "Vagina", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Vagina;
            if (string.Compare(area, "Vertical", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Vertical;
            if (string.Compare(area, "Penis", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Penis;
            if (string.Compare(area, "Head", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Head;
            if (string.Compare(area, "Face", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Face;
            if (string.Compare(area, "Ear", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Ear;
            if (string.Compare(area, "Nose", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Nose;
            if (string.Compare(area, "Toe", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Toe;
            if (string.Compare(area, "Tongue", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Tongue;
            if (string.Compare(area, "Foot", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Foot;
            if (string.Compare(area, "Left Foot", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.LeftFoot;
            if (string.Compare(area, "Right Foot", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.RightFoot;
            if (string.Compare(area, "Multiplexed", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorArea.Multiplexed;
            return DescriptorArea.None;
        }

        /// <summary>
        /// Display text for the method. It is the inverse of MethodFromString, and None or
        /// undefined values give "".
        /// </summary>
        public string GetMethodAsString()
        {
            switch (Method)
            {
                case DescriptorMethod.Conductance:
                    return "Conductance";
                case DescriptorMethod.Electrocardiography:
                    return "Electrocardiography";
                case DescriptorMethod.Electromyography:
                    return "Electromyography";
                case DescriptorMethod.Electronic:
                    return "Electronic";
                case DescriptorMethod.Electrooculogram:
                    return "Electrooculogram";
                case DescriptorMethod.Infrared:
                    return "Infrared";
                case DescriptorMethod.InfraredCamera:
                    return "Infrared Camera";
                case DescriptorMethod.Microphone:
                    return "Microphone";
                case DescriptorMethod.Photoplethysmography:
                    return "Photoplethysmography";
                case DescriptorMethod.Piezoelectric:
                    return "Piezoelectric";
                case DescriptorMethod.Pneumatic:
                    return "Pneumatic";
                case DescriptorMethod.Potential:
                    return "Potential";
                case DescriptorMethod.PupilCornealGlintVector:
                    return "Pupil and Corneal Glint Vector";
                case DescriptorMethod.Resistance:
                    return "Resistance";
                case DescriptorMethod.WebCamera:
                    return "Web Camera";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The match is whole-string and ignores case, so "Infrared" and "Infrared Camera" stay
        /// distinct. Null or unmatched input returns None.
        /// </summary>
        public static DescriptorMethod MethodFromString(string method)
        {
            if (string.Compare(method, "Conductance", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Conductance;
            if (string.Compare(method, "Electrocardiography", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Electrocardiography;
            if (string.Compare(method, "Electromyography", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Electromyography;
            if (string.Compare(method, "Electronic", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Electronic;
            if (string.Compare(method, "Electrooculogram", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Electrooculogram;
            if (string.Compare(method, "Infrared", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Infrared;
            if (string.Compare(method, "Infrared Camera", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.InfraredCamera;
            if (string.Compare(method, "Microphone", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Microphone;
            if (string.Compare(method, "Photoplethysmography", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Photoplethysmography;
            if (string.Compare(method, "Piezoelectric", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Piezoelectric;
            if (string.Compare(method, "Pneumatic", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Pneumatic;
            if (string.Compare(method, "Potential", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Potential;
            if (string.Compare(method, "Pupil and Corneal Glint Vector", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.PupilCornealGlintVector;
            if (string.Compare(method, "Resistance", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.Resistance;
            if (string.Compare(method, "Web Camera", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorMethod.WebCamera;
            return DescriptorMethod.None;
        }

        /// <summary>
        /// Display text for the type, with "Eye Movement" spelled with a space. None or undefined
        /// values give "".
        /// </summary>
        public string GetTypeAsString()
        {
            switch (Type)
            {
                case DescriptorType.Audio:
                    return "Audio";
                case DescriptorType.Cardiovascular:
                    return "Cardiovascular";
                case DescriptorType.Electrodermal:
                    return "Electrodermal";
                case DescriptorType.EyeMovement:
                    return "Eye Movement";
                case DescriptorType.Movement:
                    return "Movement";
                case DescriptorType.Pupillary:
                    return "Pupillary";
                case DescriptorType.Respiration:
                    return "Respiration";
                case DescriptorType.Temperature:
                    return "Temperature";
                case DescriptorType.Video:
                    return "Video";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Whole-string comparison keeps "Movement" from matching "Eye Movement". Null or unmatched
        /// input returns None.
        /// </summary>
        public static DescriptorType TypeFromString(string type)
        {
            if (string.Compare(type, "Audio", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorType.Audio;
            if (string.Compare(type, "Cardiovascular", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorType.Cardiovascular;
            if (string.Compare(type, "Electrodermal", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorType.Electrodermal;
            if (string.Compare(type, "Eye Movement", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorType.EyeMovement;
            if (string.Compare(type, "Movement", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorType.Movement;
            if (string.Compare(type, "Pupillary", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorType.Pupillary;
            if (string.Compare(type, "Respiration", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorType.Respiration;
            if (string.Compare(type, "Temperature", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorType.Temperature;
            if (string.Compare(type, "Video", StringComparison.OrdinalIgnoreCase) == 0)
                return DescriptorType.Video;
            return DescriptorType.None;
        }

        public static SignalDescriptor FromLegacyLabel(string label)
        {
            // Goes from label to index to descriptor. For example, "SR" becomes 3, which builds
            // Electrodermal, Conductance, Skin. So the resistance label yields a conductance
            // descriptor.
            return FromLegacyIndex(GetLegacyIndexFromLegacyLabel(label));
        }

        /// <summary>
        /// Return cps2 legacy signal type index
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        public static int GetLegacyIndexFromLegacyLabel(string label)
        {
            // The switch on the string is case-sensitive, so "ar" throws. "RS" is accepted as a
            // second label for index 2 and "FC" as a second label for index 4, and neither is
            // produced by ToLegacyLabel.
            switch (label)
            {
                case "RS":
                case "AR":
                    return 2;
                case "TR":
                    return 1;
                case "SC":
                case "SR":
                    return 3;
                case "FC":
                case "BP":
                    return 4;
                case "AM":
                    return 6;
                case "PL":
                    return 5;
                default:
                    // Null, "AM2" and any other unlisted label reach this default and throw.
                    throw new ArgumentOutOfRangeException(nameof(label));
            }
        }

        public static SignalDescriptor FromLegacyIndex(int index)
        {
            // Indexes 1 to 7 reproduce the legacy list that ToLegacyIndex maps back to. Indexes 8
            // and 9 build the two voice descriptors, which ToLegacyIndex rejects. Any other number
            // throws.
            switch (index)
            {
                case 1:
                    return new SignalDescriptor(DescriptorType.Respiration, DescriptorMethod.Pneumatic,
                        DescriptorArea.Thoracic);
                case 2:
                    return new SignalDescriptor(DescriptorType.Respiration, DescriptorMethod.Pneumatic,
                        DescriptorArea.Abdominal);
                case 3:
                    return new SignalDescriptor(DescriptorType.Electrodermal, DescriptorMethod.Conductance,
                        DescriptorArea.Skin);
                case 4:
                    // Index 4 uses the Arm area. GetCPSMoniker maps this to BloodPressure, and
                    // ToLegacyIndex then returns 4 again.
                    return new SignalDescriptor(DescriptorType.Cardiovascular, DescriptorMethod.Pneumatic,
                        DescriptorArea.Arm);
                case 5:
                    return new SignalDescriptor(DescriptorType.Cardiovascular, DescriptorMethod.Photoplethysmography,
                        DescriptorArea.Finger);
                case 6:
                    // Seat is required here so the moniker comes back as ActivityMonitor (index 6)
                    // rather than ActivityMonitor2.
                    return new SignalDescriptor(DescriptorType.Movement, DescriptorMethod.Piezoelectric,
                        DescriptorArea.Seat);
                case 7:
                    return new SignalDescriptor(DescriptorType.Electrodermal, DescriptorMethod.Potential,
                        DescriptorArea.Skin);
                case 8:
                    return new SignalDescriptor(DescriptorType.Audio, DescriptorMethod.Microphone,
                        DescriptorArea.Examiner);
                case 9:
                    return new SignalDescriptor(DescriptorType.Audio, DescriptorMethod.Microphone, DescriptorArea.Subject);
                default:
                    throw new ArgumentOutOfRangeException(nameof(index));
            }
        }

        public static bool operator ==(SignalDescriptor a, SignalDescriptor b)
        {
            // Compares by value through AreEqual, so two separately constructed descriptors with
            // the same triple compare equal.
            return AreEqual(a, b);
        }

        public static bool operator !=(SignalDescriptor a, SignalDescriptor b)
        {
            return !AreEqual(a, b);
        }

        public override bool Equals(object obj)
        {
            // The as cast yields null for any other type, and AreEqual then returns false because
            // this instance is not null.
            return AreEqual(this, obj as SignalDescriptor);
        }

        public static bool AreEqual(SignalDescriptor sd1, SignalDescriptor sd2)
        {

            // This covers both the same instance and two null references.
            if (ReferenceEquals(sd1, sd2))
                return true;
            // The casts to object compare references directly. Using == on SignalDescriptor here
            // would call this class's own operator and recurse without end.
            if ((object) sd1 == null || (object) sd2 == null)
            {
                return false;
            }
            // This is a fast rejection. The field comparison below still decides when the hashes
            // are equal.
            if (sd1.GetHashCode() != sd2.GetHashCode())
                return false;
            // IsMultiplexed is deliberately not compared, matching GetHashCode.
            return sd1.Area == sd2.Area && sd1.Method == sd2.Method && sd1.Type == sd2.Type;
        }

        public override int GetHashCode()
        {
            var ar = Area.GetHashCode();
            var me = Method.GetHashCode();
            var ty = Type.GetHashCode();
            // Each enum's hash is its numeric value, and shift binds tighter than bitwise OR. For
            // Electrodermal, Conductance, Skin this gives 3<<10 | 3<<5 | 2 = 3072 | 96 | 2 = 3170.
            // Defined values of Type and Method fit in five bits, so distinct defined triples give
            // distinct hashes.
            return (ar << 10 | me << 5 | ty);
        }

        public CPSMoniker ToCPSMoniker()
        {
            // This is an instance shorthand for GetCPSMoniker and throws ArgumentException for the
            // same unmapped triples.
            return GetCPSMoniker(this);
        }

        public static string GetNameForConfiguration(CPSMoniker cpsMoniker)
        {

            // Maps each moniker to its configuration key. SkinConductance and SkinResistance share
            // "electrodermal", so the key alone cannot tell them apart. A value outside the enum
            // returns null instead of throwing.
            switch (cpsMoniker)
            {
                case CPSMoniker.ActivityMonitor:
                    return "activity-monitor";
                case CPSMoniker.AbdominalRespiration:
                    return "abdominal-respiration";
                case CPSMoniker.Aux1:
                    return "aux";
                case CPSMoniker.BloodPressure:
                    return "cuff-pressure";
                case CPSMoniker.ExaminerVoice:
                    return "examiner-voice";
                case CPSMoniker.Plethysmograph:
                    return "plethysmograph";
                case CPSMoniker.SkinConductance:
                case CPSMoniker.SkinResistance:
                    return "electrodermal";
                case CPSMoniker.SubjectVoice:
                    return "voice";
                case CPSMoniker.ThoracicRespiration:
                    return "thoracic-respiration";
                case CPSMoniker.ActivityMonitor2:
                    return "activity-monitor2";
                default:
                    return null;
            }
        }

        public static string GetNameForConfiguration(SignalDescriptor sigDescriptor)
        {
            // Unlike the moniker overload, this throws ArgumentException when the descriptor has
            // no moniker.
            return GetNameForConfiguration(GetCPSMoniker(sigDescriptor));
        }

        /// <summary>
        /// Return true if attributes of SigDescriptor corresponds
        /// to the arguments
        /// </summary>
        /// <param name="e"></param>
        public bool Matches(Enum e)
        {
            // The runtime type of the boxed enum chooses which property to compare. A CPSMoniker,
            // any other enum type, or null matches none of the tests and returns false.
            if (e is DescriptorArea) return Area == (DescriptorArea)e;
            if (e is DescriptorMethod) return Method == (DescriptorMethod)e;
            if (e is DescriptorType) return Type == ((DescriptorType)e);
            return false;
        }

        /// <summary>
        /// All the args must match this 
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public bool Matches(Enum[] e)
        {
            // Every element must match, so an empty array returns true. The method group binds to
            // the Matches(Enum) overload, which lets the array mix areas, methods and types.
            return e.All(Matches);
        }

        /// <summary>
        /// Return true if each attribute of SigDescriptor matches
        /// the arg
        /// </summary>
        /// <param name="area"></param>
        public bool Matches(DescriptorArea area)
        {
            // The compiler picks this and the next two typed overloads when the argument's static
            // type is the specific enum. A value typed as Enum goes to Matches(Enum) instead, with
            // the same result.
            return Area == area;
        }

        /// <summary>
        /// Return true if each attribute of SigDescriptor matches
        /// the arg
        /// </summary>
        /// <param name="method"></param>
        public bool Matches(DescriptorMethod method)
        {
            return Method == method;
        }

        /// <summary>
        /// Return true if each attribute of SigDescriptor matches
        /// the arg
        /// </summary>
        /// <param name="type"></param>
        public bool Matches(DescriptorType type)
        {
            return Type == type;
        }
    }
}
