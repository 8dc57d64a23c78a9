/*
 * Declares the data-collection surface of a polygraph device: connection, status requests, and
 * channel, digital-out and sampling-rate configuration, each given as one byte. It also covers
 * starting and stopping collection over PhysicalChannelSource channels, and rewind and seek, each
 * with a Supports flag.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Prinonia.Polygraph
{
    public interface IBasicDataCollection
    {
        double DeviceFrequency { get; }

        InstrumentFirmwareInfo FirmwareInfo { get; }

        bool IsConnected { get; }

        int SampleCount { get; }

        bool SupportsRewind { get; }

        bool SupportsSeek { get; }

        bool Rewind();

        bool Seek(int packetNumber);

        Task StartCollecting(IEnumerable<PhysicalChannelSource> requestedChannels);

        Task StopCollecting();

        PolygraphDeviceOperatingMode OperatingMode { get; }

        string SerialNumber { get; }

        Task<bool> Connect();

        void Disconnect();

        Task RequestStatus();

        Task ConfigureChannels(byte channelMap);

        Task ConfigureDigitalOut(byte digitalOut);

        Task ConfigureSamplingRate(byte samplingRateFlag);
    }
}
