/*
 * Holds a type label, a device data count and the local time of construction, and formats them as
 * one comma-separated line.
 */
using System;

namespace CPSProUI.ChartController
{
    public class Waypoint
    {
        private int m_DeviceDataCount;
        private DateTime m_TimeStamp;
        private string m_Type;

        public Waypoint(string type, int devicedatacount)
        {
            // The time is taken once here, so every later string shows creation time.
            m_TimeStamp = DateTime.Now;
            m_DeviceDataCount = devicedatacount;
            m_Type = type;
        }

        public string GetWaypointString()
        {
            return m_Type.ToString() + ", " + m_DeviceDataCount.ToString() + ", " + m_TimeStamp.ToString();
        }
    }
}
