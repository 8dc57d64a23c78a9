/*
 * Records a labelled sample count stamped with the local time when the object was built.
 */
using System;

namespace CPSProUI.ChartController
{
    public class WayPoint
    {
        public WayPoint(string type, int deviceDataCount)
        {
            m_timeStamp = DateTime.Now;
            m_deviceDataCount = deviceDataCount;
            m_type = type;
        }

        public override string ToString()
        {
            // The "s" pattern gives a sortable local time to whole seconds with no time zone,
            // followed by the type and count.
            return m_timeStamp.ToString("s") + ": " + m_type + ", " + m_deviceDataCount.ToString() + " samples";
        }

        int m_deviceDataCount;

        DateTime m_timeStamp;

        string m_type;
    }
}
