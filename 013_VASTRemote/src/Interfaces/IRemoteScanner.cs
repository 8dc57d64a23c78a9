using System;
using System.Collections.Generic;
using VASTRemote.Communication;

namespace VASTRemote.Interfaces
{
    /// <summary>
    /// interface for the remotescanner, used to determine if remotes are attached via usb at runtime
    /// </summary>
    public interface IRemoteScanner
    {
        /// <summary>
        /// gets the available serial ports with remotes attached
        /// </summary>
        /// <returns>a list of available ports</returns>
        IEnumerable<string> GetSerialPorts();

        /// <summary>
        /// starts the scanning service
        /// </summary>
        void Run();

        /// <summary>
        /// raised when an remote is detected is found
        /// </summary>
        event EventHandler<RemoteDetectedEventArgs> RemoteDetected;

        /// <summary>
        /// raised when a serial port is plugged in or removed
        /// </summary>
        event EventHandler<EventArgs> AvailablePortsChanged;

        /// <summary>
        /// stops the scanning service
        /// </summary>
        void Stop();

        /// <summary>
        /// gets whether the service is ready to scan
        /// </summary>
        bool IsReady { get; }
    }
}
