/*
 * Represents annotation sources as objects holding a text label, with three shared predefined
 * instances; the public constructor allows others to be created.
 */
using System;

namespace CPSCore
{
    public class AnnotationSources
    {
        public static AnnotationSources Manual = new AnnotationSources("manual");
        public static AnnotationSources Motion = new AnnotationSources("motion");
        public static AnnotationSources SubjectVoice = new AnnotationSources("voice");

        public AnnotationSources(string label)
        {
            Label = label;
        }

        /// <summary>
        /// Only code inside this class can reassign the label after construction.
        /// </summary>
        public String Label { get; private set; }

    }
}
