/*
 * Declares a full polygraph device. It repeats the IBasicDataCollection members and adds the
 * device type, factory parameters and a pre-roll sample count. It also raises events for completed
 * commands, received data, errors, receive timeouts and status reports. A RawDataRecorder can be
 * attached, and detaching one returns a string.
 */
using Prinonia.Polygraph.MUSTREVIEW;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VASTRemote.Communication;

namespace Prinonia.Polygraph
{
    public interface IPolygraphDevice
    {
        double DeviceFrequency { get; }

        PolygraphDeviceType DeviceType { get; }

        InstrumentFirmwareInfo FirmwareInfo { get; }

        InstrumentFactoryParams FactoryParams { get; }

        bool IsConnected { get; }

        PolygraphDeviceOperatingMode OperatingMode { get; }

        /// <summary>
        /// PreRollSampleCount is the only property callers can set on this interface.
        /// </summary>
        int PreRollSampleCount { get; set; }

        int SampleCount { get; }

        string SerialNumber { get; }

        bool SupportsRewind { get; }

        bool SupportsSeek { get; }

        event EventHandler<CommandCompletedEventArgs> CommandCompleted;

        event EventHandler<DataReceivedEventArgs> DataReceived;

        event EventHandler<CPSErrorEventArgs> ErrorOccured;

        event EventHandler<EventArgs> ReceiveTimedout;

        event EventHandler<StatusReceivedEventArgs> StatusReceived;

        void AttachRawDataRecorder(RawDataRecorder recorder);

        Task ConfigureChannels(byte channelMap);

        Task ConfigureDigitalOut(byte digitalOut);

        Task ConfigureSamplingRate(byte samplingRateFlag);

        Task<bool> Connect();

        string DetachRawDataRecorder();

        void Disconnect();

        Task RequestStatus();

        bool Rewind();

        bool Seek(int packetnumber);

        Task StartCollecting(IEnumerable<PhysicalChannelSource> requestedChannels);

        Task StopCollecting();
    }
}
