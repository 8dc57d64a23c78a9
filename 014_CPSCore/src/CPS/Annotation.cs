/*
 * Holds a timed note on a chart: a time offset, a vertical position, a label, a version and
 * optional plain and RTF text. The three constructors chain from shortest to longest. Text and Rtf
 * therefore start empty, and each longer overload only layers its extra value on top.
 */
using System;

namespace CPSCore.CPS
{
    public class Annotation
    {
        public Annotation(Int32 timeOffset, Double yPos, String label, decimal version)
        {
            TimeOffset = timeOffset;
            YPos = yPos;
            Label = label;
            Version = version;
            this.Text = String.Empty;
            this.Rtf = String.Empty;
        }
        public Annotation(Int32 timeOffset, Double yPos, String label, decimal version, String text)
            : this(timeOffset, yPos, label, version)
        {
            // Text that equals Label, ignoring case, is dropped and Text stays empty. For example,
            // label "Q1" with text "q1" keeps Text as an empty string, while text "Did you" is
            // stored.
            if (String.Compare(text, Label, true) != 0)
            {
                Text = text;
            }
        }
        public Annotation(Int32 timeOffset, Double yPos, String label, decimal version, String text, String rtf)
            : this(timeOffset, yPos, label, version, text)
        {
            // Runs after the text overload, so Rtf is stored whether or not the plain text was
            // kept.
            this.Rtf = rtf;
        }

        public Int32 TimeOffset { get; set; }
        public Double YPos { get; set; }
        public Double LinkedChannelOffset { get; set; }
        public String Label { get; set; }
        public String Text { get; set; }
        public String Rtf { get; set; }
        public decimal Version { get; set; }
        public AnnotationSources Source { get; set; }
        public String LinkedChannel { get; set; }

        public override string ToString()
        {
            return String.Format("{0} @{1}", this.Label, this.TimeOffset);
        }
    }
}
