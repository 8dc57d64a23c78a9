using System;


namespace Prinonia.Polygraph.MUSTREVIEW
{
    /// <summary>
    /// Represents the event arguments for the StatusReceived event of an InstrumentConnection object.
    /// </summary>
    public class StatusReceivedEventArgs : EventArgs
    {
        #region Constructors
        /// <summary>
        /// The constructor takes only the values sent with the status; Timestamp and TimeReceived
        /// are set afterwards by whoever raises the event.
        /// </summary>
        public StatusReceivedEventArgs(InstrumentFirmwareInfo firmwareInfo, Byte configuration, Byte digitalConfiguration)
        {
            FirmwareInfo = firmwareInfo;
            Configuration = configuration;
            DigitalConfiguration = digitalConfiguration;
        }
        #endregion

        #region Instance Properties
        /// <summary>
        /// Gets the polygraph device's firmware version information.
        /// </summary>
        public InstrumentFirmwareInfo FirmwareInfo { get; private set; }

        /// <summary>
        /// Gets the polygraph device's analog configuration.
        /// </summary>
        public byte Configuration { get; private set; }

        /// <summary>
        /// Gets the polygraph device's digital configuration.
        /// </summary>
        public byte DigitalConfiguration { get; private set; }

        /// <summary>
        /// Gets the timestamp associated with the time that the polygraph device
        /// sent this status response.
        /// </summary>
        public int Timestamp { get; set; }

        /// <summary>
        /// Gets the timestamp associated with the time that this application received
        /// the status response from the polygraph device.
        /// </summary>
        public DateTimeOffset TimeReceived { get; set; }
        #endregion
    }
}
