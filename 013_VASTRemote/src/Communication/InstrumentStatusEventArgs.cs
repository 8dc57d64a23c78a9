/*
 * A plain bag of status values with no logic of its own. Each temperature appears twice, as the
 * raw reading and as a decimal, and the receipt time is kept next to the instrument's own
 * timestamp.
 */
using System;

namespace VASTRemote.Communication
{
    /// <summary>
    /// Instrument status, as decoded from a GetStatusCommand reply.
    /// </summary>
    public class InstrumentStatusEventArgs : EventArgs
    {
        public Version InstrumentFirmwareVersion { get; set; }
        public Version ScreenFirmwareVersion { get; set; }
        public string SerialNumber { get; set; }
        public bool IsCollecting { get; set; }
        public int Mode { get; set; }
        /// <summary>
        /// These are plain ints. InstrumentFactoryParams.GetTemperature takes a uint raw reading,
        /// so a caller converting them must cast.
        /// </summary>
        public int BPTemperatureRaw { get; set; }
        public int ARTemperatureRaw { get; set; }
        public int TRTemperatureRaw { get; set; }
        public decimal BPTemperature { get; set; }
        public decimal ARTemperature { get; set; }
        public decimal TRTemperature { get; set; }
        public decimal AmbientTemp { get; set; }
        public int Timestamp { get; set; }
        public int StreamSource { get; set; }
        public DateTimeOffset TimeReceived { get; set; }
    }
}
