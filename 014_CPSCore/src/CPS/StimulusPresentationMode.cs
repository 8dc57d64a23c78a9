/*
 * Represents a stimulus presentation mode as a string, with shared instances for the two known
 * modes and fresh instances flagged IsUnknown for anything else.
 */
namespace CPSCore.CPS
{
    public class StimulusPresentationMode
    {
        private StimulusPresentationMode(string mode)
        {
            IsUnknown = false;
            Mode = mode;
        }

        public bool IsUnknown { get; private set; }

        public string Mode { get; private set; }

        public static readonly StimulusPresentationMode Manual = new StimulusPresentationMode("manual");

        public static readonly StimulusPresentationMode Tts = new StimulusPresentationMode("tts");

        public static StimulusPresentationMode From(string mode)
        {
            // Comparison is ordinal and case-sensitive, so 'Manual' yields a new unknown instance
            // rather than the shared Manual; null also yields an unknown one.
            if (mode == Manual.Mode)
            {
                return Manual;
            }
            if (mode == Tts.Mode)
            {
                return Tts;
            }
            return new StimulusPresentationMode(mode) { IsUnknown = true };
        }

        public override string ToString()
        {
            return Mode;
        }
    }
}
