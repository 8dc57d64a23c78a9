using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Prinonia.Core.IO;
using Prinonia.Polygraph.MUSTREVIEW;
using VASTRemote.Communication;
using VASTRemote.Interfaces;

namespace Prinonia.Polygraph
{
    /// <summary>
    /// Base class and public interface to a polygraph device.
    /// </summary>
    public abstract class PolygraphDevice : ITemperatureAwareCalibrationSource, IPolygraphDevice
    {
        /// <summary>
        /// An object to sychronize calls for exclusive access.
        /// </summary>
        protected object SynchRoot = new object();

        /// <summary>
        /// Internal reference to the preroll sample count value;
        /// </summary>        
        private int _prerollsamplecount = 40;

        /// <summary>
        /// Initializes a new instance of the <see cref="PolygraphDevice"/> class.
        /// </summary>
        /// <param name="source">The source of the <see cref="PolygraphDevice"/>.</param>
        /// <param name="logger">The component to direct log messages to.</param>
        protected PolygraphDevice(IPolygraphDeviceSource source, ILogger logger)
        {
            // The constructor only stores its arguments. DeviceType is not assigned here, so it
            // still holds its default value while any derived constructor runs.
            Logger = logger;
            Source = source;
        }

        /// <summary>
        /// Gets the logger attached to this device.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        protected ILogger Logger { get; private set; }
        /// <summary>
        /// Gets the source used to create this device instance.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        protected IPolygraphDeviceSource Source { get; private set; }
        /// <summary>
        /// Gets the raw data recorder attached to this device.
        /// </summary>
        /// <value>
        /// The raw data recorder.
        /// </value>
        protected RawDataRecorder AttachedRawDataRecorder { get; set; }
        /// <summary>
        /// Gets a value indicating whether the polygraph device is connected.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is connected; otherwise, <c>false</c>.
        /// </value>
        public abstract bool IsConnected { get; }
        /// <summary>
        /// Gets current operating mode
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public abstract PolygraphDeviceOperatingMode OperatingMode { get; }
        /// <summary>
        /// Device frequency in HZ
        /// </summary>
        public abstract double DeviceFrequency { get; }
        /// <summary>
        /// Gets the number of packets in a sample
        /// </summary>
        /// <value>
        /// The sample count.
        /// </value>
        public abstract int SampleCount { get; }
        /// <summary>
        /// Gets the type of device.
        /// </summary>
        /// <value>
        /// The type of the device.
        /// </value>
        public PolygraphDeviceType DeviceType { get; private set; }
        /// <summary>
        /// Gets the information about the device firmware.
        /// </summary>
        /// <value>
        /// The firmware information.
        /// </value>
        public abstract InstrumentFirmwareInfo FirmwareInfo { get; }
        /// <summary>
        /// Gets the serial number of the device.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        public abstract string SerialNumber { get; }

        /// <summary>
        /// Occurs when [data received].
        /// </summary>
        public event EventHandler<DataReceivedEventArgs> DataReceived;
        /// <summary>
        /// Occurs when [status received].
        /// </summary>
        public event EventHandler<StatusReceivedEventArgs> StatusReceived;
        /// <summary>
        /// Occurs when [receive timedout].
        /// </summary>
        public event EventHandler<EventArgs> ReceiveTimedout;
        /// <summary>
        /// Occurs when [error occured].
        /// </summary>
        public event EventHandler<CPSErrorEventArgs> ErrorOccured;
        /// <summary>
        /// Occurs when [command completed].
        /// </summary>
        public event EventHandler<CommandCompletedEventArgs> CommandCompleted;

        /// <summary>
        /// Create the device.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="source">The source.</param>
        /// <param name="logger">The logger.</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public static PolygraphDevice GetDevice(PolygraphDeviceType type, IPolygraphDeviceSource source, ILogger logger)
        {
            // This is the single factory for instances. Every other static switch below must map
            // the same types in the same way, or a device could be created for a type that reports
            // the wrong capabilities.
            PolygraphDevice device;
            switch (type)
            {                
                // Default is treated exactly like CPSproDevice here and in the other switches.
                case PolygraphDeviceType.Default:
                case PolygraphDeviceType.CPSproDevice:
                    device = new CPSpro.CPSproDevice(source, logger);
                    break;
                case PolygraphDeviceType.CPSproSimulator:
                    device = new Simulators.CPSproSimulator(source, logger);
                    break;
                case PolygraphDeviceType.CPSElite:
                    device = new CPSEliteInstrument(source, logger);
                    break;
                // If a new device is added, make sure there is an override for the 
                // functions below            
                default:
                    // An unmapped type throws instead of returning null, so callers never receive
                    // a null device.
                    throw new NotImplementedException();
            }

            // DeviceType is set only after construction. It therefore holds the requested type,
            // including Default, rather than anything the subclass chose.
            device.DeviceType = type;
            return device;
        }

        /// <summary>
        /// Enumerates the sources.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="logger">The logger.</param>
        /// <returns></returns>
        /// <exception cref="NotImplementedException"></exception>
        public static IEnumerable<IPolygraphDeviceSource> EnumerateSources(PolygraphDeviceType type, ILogger logger)
        {
            IEnumerable<IPolygraphDeviceSource> results;
            // Discovery goes to the static EnumerateSources of the matching implementation and
            // must stay in step with GetDevice.
            switch (type)
            {
                case PolygraphDeviceType.Default:
                case PolygraphDeviceType.CPSproDevice:
                    results = CPSpro.CPSproDevice.EnumerateSources(logger);
                    break;
                case PolygraphDeviceType.CPSproSimulator:
                    results = Simulators.CPSproSimulator.EnumerateSources(logger);
                    break;
                case PolygraphDeviceType.CPSElite:
                    results = CPSEliteInstrument.EnumerateSources(logger);
                    break;
                // If a new device is added, make sure there is an override for the 
                // functions below   
                default:
                    // As in GetDevice, an unmapped type throws instead of yielding an empty
                    // sequence.
                    throw new NotImplementedException();
            }

            return results;
        }

        /// <summary>
        /// Returns whether this device supports firmware update.
        /// </summary>
        /// <param name="type">The polygraph device type.</param>
        /// <returns></returns>
        public static bool SupportsFirmwareUpdate(PolygraphDeviceType type)
        {
            // The simulator reports no firmware update. Unlike GetDevice, an unmapped type returns
            // false here instead of throwing.
            switch (type)
            {
                case PolygraphDeviceType.Default:
                case PolygraphDeviceType.CPSproDevice:
                    return true;
                case PolygraphDeviceType.CPSproSimulator:
                    return false;
                case PolygraphDeviceType.CPSElite:
                    return true;
                    // If a new device is added, make sure there is an override for the 
                    // functions below   
                default:
                    return false;
            }
        }

        /// <summary>
        /// Creates an implementation of <see cref="IPolygraphInstrumentDisplay"/> for the specified device.
        /// </summary>
        /// <param name="type">The type of device.</param>
        /// <returns></returns>
        public static IPolygraphInstrumentDisplay CreateInstrumentDisplayInterface(PolygraphDeviceType type)
        {
            // The display captures SynchronizationContext.Current of the calling thread. Calling
            // from a thread with no context passes null.
            switch (type)
            {          
                case PolygraphDeviceType.CPSElite:
                    return new Elite.ElitePolygraphInstrumentDisplay(SynchronizationContext.Current);
                case PolygraphDeviceType.Default:
                case PolygraphDeviceType.CPSproDevice:
                case PolygraphDeviceType.CPSproSimulator:
                // Every type except CPSElite, including unmapped ones, gets a display that does
                // nothing, so no error is raised.
                default:
                    return new NoOpPolygraphInstrumentDisplay();                
            }
        }

        /// <summary>
        /// Returns whether this device supports functionality check.
        /// </summary>
        /// <param name="type">The polygraph device type.</param>
        /// <returns></returns>
        public static bool SupportsFunctionalityCheck(PolygraphDeviceType type)
        {
            // This follows the same mapping as SupportsFirmwareUpdate: the simulator and unmapped
            // types report false.
            switch (type)
            {
                case PolygraphDeviceType.Default:
                case PolygraphDeviceType.CPSproDevice:
                    return true;
                case PolygraphDeviceType.CPSproSimulator:
                    return false;
                case PolygraphDeviceType.CPSElite:
                    return true;                    
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns whether this device is a simulator.
        /// </summary>
        /// <param name="type">The polygraph device type.</param>
        /// <returns></returns>
        public static bool IsSimulator(PolygraphDeviceType type)
        {
            switch (type)
            {
                // The default label sits with the real-instrument cases, so an unmapped type is
                // reported as not a simulator.
                default:
                case PolygraphDeviceType.Default:
                case PolygraphDeviceType.CPSproDevice:
                    return false;
                case PolygraphDeviceType.CPSproSimulator:
                    return true;
                case PolygraphDeviceType.CPSElite:
                    return false;                    
            }
        }

        /// <summary>
        /// Gets the firmware versions that are avaialble for the instrument type indicated.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="fileSystem">The file system.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A list of versions of firmware available for the type of instrument.</returns>
        public static IEnumerable<Version> GetFirmwareVersionsAvailable(PolygraphDeviceType type, IFileSystem fileSystem, ILogger logger)
        {
            // The null start value is overwritten in every branch that does not throw.
            IEnumerable<Version> versions = null;
            switch (type)
            {
                case PolygraphDeviceType.Default:
                case PolygraphDeviceType.CPSproDevice:
                    versions = CPSpro.CPSproDevice.EnumerateAvailableFirmwareVersions(fileSystem, logger);
                    break;
                case PolygraphDeviceType.CPSproSimulator:
                    versions = Simulators.CPSproSimulator.EnumerateAvailableFirmwareVersions(fileSystem, logger);
                    break;
                case PolygraphDeviceType.CPSElite:
                    versions = CPSEliteInstrument.EnumerateAvailableFirmwareVersions(fileSystem, logger);
                    break;                    
                default:
                    // An unmapped type throws, matching GetDevice and EnumerateSources.
                    throw new NotImplementedException();
            }

            return versions;
        }

        /// <summary>
        /// Gets the firmware versions that are avaialble for the instrument type indicated.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="logger">The logger.</param>
        /// <returns>A list of versions of firmware available for the type of instrument.</returns>
        public static IEnumerable<Version> GetFirmwareVersionsAvailable(PolygraphDeviceType type, ILogger logger)
        {
            // Each call builds a new DefaultFileSystem. Use the other overload to supply a
            // different file system.
            return GetFirmwareVersionsAvailable(type, new DefaultFileSystem(), logger);
        }

        /// <summary>
        /// Attaches the raw data recorder.
        /// </summary>
        /// <param name="recorder">The recorder.</param>
        public virtual void AttachRawDataRecorder(RawDataRecorder recorder)
        {
            // This replaces any recorder already attached without closing it, so detach first to
            // get the earlier recorder's Close result.
            this.AttachedRawDataRecorder = recorder;
        }

        /// <summary>
        /// Detaches the raw data recorder.
        /// </summary>
        public virtual string DetachRawDataRecorder()
        {
            // This requires a recorder to be attached. The reference is cleared only after Close
            // returns, so if Close throws, the recorder stays attached.
            var result = this.AttachedRawDataRecorder.Close();
            this.AttachedRawDataRecorder = null;
            return result;
        }

        /// <summary>
        /// Raises the <see cref="E:DataReceived" /> event.
        /// </summary>
        /// <param name="e">The <see cref="DataReceivedEventArgs"/> instance containing the event data.</param>
        protected virtual void RaiseDataReceivedEvent(DataReceivedEventArgs e)
        {
            // Every Raise method funnels through RaiseEvent, so each handler runs on a thread-pool
            // thread and never on the caller's thread.
            RaiseEvent(DataReceived, e);
        }

        /// <summary>
        /// Raises the <see cref="E:StatusReceived" /> event.
        /// </summary>
        /// <param name="e">The <see cref="StatusReceivedEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseStatusReceivedEvent(StatusReceivedEventArgs e)
        {
            RaiseEvent(StatusReceived, e);
        }

        /// <summary>
        /// Raises the <see cref="E:ReceiveTimedout" /> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseReceiveTimedoutEvent(EventArgs e)
        {
            RaiseEvent(ReceiveTimedout, e);
        }

        /// <summary>
        /// Raises the <see cref="E:ErrorOccured" /> event.
        /// </summary>
        /// <param name="e">The <see cref="CPSErrorEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseErrorOccuredEvent(CPSErrorEventArgs e)
        {
            RaiseEvent(ErrorOccured, e);
        }

        /// <summary>
        /// Raises the <see cref="E:CommandCompleted" /> event.
        /// </summary>
        /// <param name="e">The <see cref="CommandCompletedEventArgs" /> instance containing the event data.</param>
        protected virtual void RaiseCommandCompletedEvent(CommandCompletedEventArgs e)
        {
            RaiseEvent(CommandCompleted, e);
        }

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="ev">The ev.</param>
        /// <param name="ea">The ea.</param>
        protected virtual void RaiseEvent<T>(EventHandler<T> ev, T ea)
            where T : EventArgs
        {
            // ev is a copy of the delegate taken when the caller passed it in. Subscribers added
            // or removed after that do not affect this raise.
            if (ev != null)
            {
                // Raising is asynchronous and the caller is not blocked. Separate raises are
                // queued independently, so handlers may run in a different order from the one in
                // which events were raised.
                ThreadPool.QueueUserWorkItem(c =>
                {
                    // WORKAROUND
                    // Problem: Event handlers that throw exceptions will bubble up to this thread pool work item.  
                    // If not caught, the thread pool will restart this thread.  This results in connection objects
                    // being disposed without notification.
                    //
                    // Solution: Wrap the event raise in a try catch so that the thread pool thread doesn't terminate.
                    // Also ensure that every event notification is wrapped this way.
                    // NOTE: Exceptions that are thrown inside event handlers should be handled in there.
                    try
                    {
                        // c is the state argument passed below, which is this device, so handlers
                        // receive the device as sender.
                        ev(c, ea);
                    }
                    catch (Exception ex)
                    {
                        // Logger may be null because the constructor accepts whatever was passed.
                        // In that case a handler exception is swallowed with no record.
                        if (Logger != null)
                        {
                            Logger.LogException(LogLevel.Error, "PolygraphDevice", "Error raising event. This error will be silently ignored. (handler: " + ev.Method.ToString(), ex);
                        }
                    }
                }, this);
            }
        }

        /// <summary>
        /// Called when [data received].
        /// </summary>
        /// <param name="eventArgs">The <see cref="DataReceivedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnDataReceived(DataReceivedEventArgs eventArgs)
        {
            this.RaiseDataReceivedEvent(eventArgs);
        }

        /// <summary>
        /// Called when [command completed].
        /// </summary>
        /// <param name="eventArgs">The <see cref="CommandCompletedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnCommandCompleted(CommandCompletedEventArgs eventArgs)
        {
            this.RaiseCommandCompletedEvent(eventArgs);
        }

        /// <summary>
        /// Called when [status received].
        /// </summary>
        /// <param name="eventArgs">The <see cref="StatusReceivedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnStatusReceived(StatusReceivedEventArgs eventArgs)
        {
            this.RaiseStatusReceivedEvent(eventArgs);
        }

        /// <summary>
        /// Called when [receive timedout].
        /// </summary>
        protected virtual void OnReceiveTimedout()
        {
            // Timeouts carry no data, so listeners always receive EventArgs.Empty.
            this.RaiseReceiveTimedoutEvent(EventArgs.Empty);
        }

        /// <summary>
        /// Called when [error occured].
        /// </summary>
        /// <param name="message">The message.</param>
        protected virtual void OnErrorOccured(String message)
        {
            // Only a message string is passed on. Callers cannot attach an exception through this
            // path.
            this.RaiseErrorOccuredEvent(new CPSErrorEventArgs(message));
        }

        /// <summary>
        /// Connects to the device.
        /// </summary>
        public abstract Task<bool> Connect();

        /// <summary>
        /// Disconnects from the device.
        /// </summary>
        public abstract void Disconnect();

        /// <summary>
        /// Starts the collecting.
        /// </summary>
        /// <param name="requestedChannels">The requested channels.</param>
        public abstract Task StartCollecting(IEnumerable<PhysicalChannelSource> requestedChannels);

        /// <summary>
        /// Stops the collecting.
        /// </summary>
        public abstract Task StopCollecting();
        /// <summary>
        /// Request device to send updated status info.
        /// </summary>
        public abstract Task RequestStatus();

        /// <summary>
        /// Configures the digital out.
        /// </summary>
        /// <param name="digitalOut">The digital out.</param>
        public abstract Task ConfigureDigitalOut(byte digitalOut);

        /// <summary>
        /// Configures the channels.
        /// </summary>
        /// <param name="channelMap">The channel map.</param>
        public abstract Task ConfigureChannels(byte channelMap);

        /// <summary>
        /// Configures the sampling rate.
        /// </summary>
        /// <param name="samplingRateFlag">The sampling rate flag.</param>
        public abstract Task ConfigureSamplingRate(byte samplingRateFlag);

        /// <summary>
        /// Gets a value indicating whether this device supports client-driven seeking in raw data mode.
        /// </summary>
        /// <value>
        ///   <c>true</c> if supports seek; otherwise, <c>false</c>.
        /// </value>
        public abstract bool SupportsSeek { get; }

        /// <summary>
        /// Seeks the specified packetnumber.
        /// </summary>
        /// <param name="packetnumber">The packetnumber.</param>
        /// <returns></returns>
        public abstract bool Seek(int packetnumber);

        /// <summary>
        /// Gets a value indicating whether [supports rewind].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [supports rewind]; otherwise, <c>false</c>.
        /// </value>
        public abstract bool SupportsRewind { get; }
        /// <summary>
        /// Rewinds this instance.
        /// </summary>
        /// <returns></returns>
        public abstract bool Rewind();
        /// <summary>
        /// Gets/sets The number of samples to accumulate before delivering 
        /// sample(s).
        /// </summary>
        /// <value>
        /// The pre roll sample count.
        /// </value>
        public int PreRollSampleCount {
            get
            {
                // Reads take the same lock as writes, so a read never overlaps the mode check and
                // assignment in the setter.
                lock (SynchRoot)
                {
                    return _prerollsamplecount;
                }
            }
            set
            {
                lock (SynchRoot)
                {
                    // Only Collecting blocks the change. Idle, Streaming, Boot and the other modes
                    // allow it. OperatingMode is abstract, so the subclass's getter runs while
                    // SynchRoot is held.
                    if (this.OperatingMode == PolygraphDeviceOperatingMode.Collecting)
                    {
                        throw new System.InvalidOperationException("Cannot set the preroll sample count after data collection started.");
                    }
                    // No range check is made, so zero or negative values are stored as given.
                    _prerollsamplecount = value;
                }
            }
        }


        /// <summary>
        /// Gets/sets factory params.
        /// </summary>
        /// <value>
        /// The factory params.
        /// </value>
        public InstrumentFactoryParams FactoryParams { get; protected set; }
    }
}
