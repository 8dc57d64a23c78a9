/*
 * Declares an instrument display with brightness, status refresh, calibration and a current screen
 * id and mode. Each operation takes the PolygraphDevice explicitly. Navigate and Render take an
 * IPolygraphInstrumentUserInterface screen model, and EnableEvents registers an Action<Command>
 * handler.
 */
using Prinonia.Polygraph.UserInterface;
using System;
using System.Threading.Tasks;
using VASTRemote.Commands;

namespace Prinonia.Polygraph
{
    public interface IPolygraphInstrumentDisplay
    {
        int Brightness { get; }

        Task SetBrightness(PolygraphDevice device, int brightness);

        Task RefreshStatus(PolygraphDevice device);

        Task Calibrate(PolygraphDevice device);

        bool IsConnected { get; }

        int CurrentScreenId { get; }

        Task Navigate(PolygraphDevice device, IPolygraphInstrumentUserInterface userInterface);

        Task Render(PolygraphDevice device, IPolygraphInstrumentUserInterface userInterface);

        PolygraphInstrumentDisplayMode Mode { get; }
        void EnableEvents(PolygraphDevice device, Action<Command> eventHandler);
        void DisableEvents(PolygraphDevice device);
    }
}
