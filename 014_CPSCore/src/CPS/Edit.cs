/*
 * Describes one edit on CPS data as a type plus two integers whose meaning depends on the factory
 * used, with an Enabled flag whose changes raise an event. Ignore edits encode their target in the
 * signs of the two integers, and the three ignore checks below decode those signs.
 */
using System;

namespace CPSCore.CPS
{
    public class Edit
    {
        private EditType m_type;
        private int m_onset;
        private int m_offset;
        private bool m_enabled;

        public Edit(EditType type, int onset, int offset)
        {
            m_type = type;
            m_onset = onset;
            m_offset = offset;
            m_enabled = true;
        }

        public static Edit CreateIgnoreQuestionEdit(int questionIndex)
        {
            // A question ignore is stored as (-index, index): index 3 gives Onset -3, Offset 3,
            // which IsQuestionIgnore matches only for an index above 0.
            return new Edit(EditType.Ignore, -questionIndex, questionIndex);
        }

        public static Edit CreateIgnoreChannelEdit(int channelIndex)
        {
            // A channel ignore is stored as (index, -index); index 0 gives (0, 0), which
            // IsChannelIgnore also accepts.
            return new Edit(EditType.Ignore, channelIndex, -channelIndex);
        }

        public static Edit CreateIgnoreSegmentEdit(int questionIndex)
        {
            // Segment ignores use the same value twice; IsSegmentIgnore matches them only when the
            // value is positive.
            return new Edit(EditType.Ignore, questionIndex, questionIndex);
        }

        public static Edit CreateMoveEdit(int onset, int offset)
        {
            return new Edit(EditType.Move, onset, offset);
        }

        public static Edit CreateInterpolateEdit(int onset, int offset)
        {
            return new Edit(EditType.Interpolate, onset, offset);
        }

        public static Edit CreateClipEdit(int ypos)
        {
            return new Edit(EditType.Clip, ypos, ypos);
        }

        public EditType Type
        {
            get { return m_type; }
        }

        public int Onset
        {
            get { return m_onset; }
            internal set { m_onset = value; }
        }

        public int Offset
        {
            get { return m_offset; }
            internal set { m_offset = value; }
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                // The event fires only on a real change, so setting the current value again is
                // silent.
                if (m_enabled != value) 
                {
                    m_enabled = value; 
                    RaiseEditEnabledChangedEvent();
                }
            }
        }

        public event EventHandler EditEnabledChanged;
        private void RaiseEditEnabledChangedEvent()
        {
            if (EditEnabledChanged != null)
            {
                EditEnabledChanged(this, EventArgs.Empty);
            }
        }

        public override string ToString()
        {
            // Yields text such as 'Move: [Onset: 10, Offset: 20]'.
            return this.Type?.ToString() + ": [Onset: " + this.Onset.ToString() + ", Offset: " + this.Offset.ToString() + "]";
        }

        public bool IsChannelIgnore()
        {
            // An Ignore edit with both values 0 also counts here.
            return Type == EditType.Ignore && (Onset > 0 && Offset < 0 || Onset == 0 && Offset == 0);
        }

        public bool IsQuestionIgnore()
        {
            return Type == EditType.Ignore && Onset < 0 && Offset > 0;
        }

        public bool IsSegmentIgnore()
        {
            return Type == EditType.Ignore && Onset > 0 && Offset > 0;
        }
    }
}
