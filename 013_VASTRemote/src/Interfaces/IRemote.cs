using System;
using System.Threading.Tasks;
using VASTRemote.Communication;

namespace VASTRemote.Interfaces
{
    /// <summary>
    /// this is the connection to a remote (or sometimes called a feather board). 
    /// This remote connects over the USB serial connection to the instrumentation. 
    /// We never know when we lose the connection (like when someone pulls it out of the wall), 
    /// so this keeps that all intact, and reestablishes and reattaches if needed.
    /// </summary>
    public interface IRemote : ITemperatureAwareCalibrationSource
    {
        /// <summary>
        /// mode of the connection changed
        /// </summary>
        event EventHandler<ModeChangedEventArgs> ModeChanged;

        /// <summary>
        /// remote disconnected
        /// </summary>
        event EventHandler Disconnected;

        /// <summary>
        /// registers an execution scope
        /// </summary>
        /// <param name="scope">scope to register</param>
        /// <param name="inheritSyncContext">sync'ed requests will be sync'ed in the same location as the remote</param>
        void RegisterScope(IExecutionScope scope, bool inheritSyncContext);

        /// <summary>
        /// unregisters an execution scope
        /// </summary>
        /// <param name="name">named of scope to unregister</param>
        void UnregisterScope(string name);

        /// <summary>
        /// current mode of the connection
        /// </summary>
        int Mode { get; }

        /// <summary>
        /// current serial number of the remote
        /// </summary>
        /// <returns>remote's serial number</returns>
        string GetSerialNumber();

        /// <summary>
        /// current factory data of the connection
        /// </summary>
        InstrumentFactoryParams FactoryParams { get; }

        /// <summary>
        /// indicates whether the connection is open and we are connected to the remote
        /// </summary>
        bool IsConnected { get; }

        /// <summary>
        /// disconnect from the remote
        /// </summary>
        void Disconnect();

        /// <summary>
        /// connect to the remote, if not available, wait for one to become available
        /// </summary>
        /// <returns>waitable object for the connection</returns>
        Task Connect();

        /// <summary>
        /// Execute a command asynchronously when queued
        /// </summary>
        /// <param name="command">command to run</param>
        void ExecuteCommand(IExecutableCommand command);

        /// <summary>
        /// returns the last X bytes (if available) from the serial connection buffer for debugging
        /// </summary>
        /// <param name="byteCount">number of bytes required</param>
        /// <returns>the numeric string containing the serial data</returns>
        string DumpBuffer(int byteCount);
    }
}
