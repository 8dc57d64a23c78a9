/*
 * Declares a device service that takes a UI dispatcher at initialization and exposes an observable
 * device list and a weak event source. It tracks one active device, which callers acquire
 * asynchronously and release by owner name. It also offers connect, disconnect, USB hint and
 * status refresh operations.
 */
namespace CPSProUI.Services
{
    using CPSCore;
    using CPSProUI.Providers;
    using DNQ.Events;
    using Prinonia.Polygraph;
    using System.Collections.ObjectModel;
    using System.Threading.Tasks;
    using System.Windows.Threading;

    public interface IPolygraphDeviceService
    {
        void Initialize(Dispatcher dispatcher);

        IWeakEventSource EventNotifier { get; }

        ObservableCollection<RecordingDevice> Devices { get; }

        RecordingDevice GetActiveDevice();

        void SetActiveDevice(RecordingDevice device);

        Task<PolygraphDevice> AcquireActiveDevice(AcquisitionInfo info);

        Task ReleaseActiveDevice(string owner);

        IPolygraphInstrumentDisplay GetInstrumentDisplay();

        Task<bool> ConnectDevice();

        void DisconnectDevice();

        void HintUSBEvent();

        void UpdateActiveDeviceStatus();
    }
}
