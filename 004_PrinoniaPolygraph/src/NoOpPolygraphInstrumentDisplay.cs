/*
 * Satisfies the instrument display interface without doing anything: every operation completes at
 * once, and every state query returns a fixed default.
 */
using System;
using System.Threading.Tasks;

using VASTRemote.Commands;

using Prinonia.Polygraph.UserInterface;

namespace Prinonia.Polygraph
{
    /// <summary>
    /// A display that does nothing.
    /// </summary>
    class NoOpPolygraphInstrumentDisplay : IPolygraphInstrumentDisplay
    {
        public Task Render(PolygraphDevice device, IPolygraphInstrumentUserInterface userInterface)
        {
            // Returns an already-completed task, so an awaiting caller continues immediately; the
            // device and user interface arguments are not used.
            return Task.CompletedTask;
        }

        public Task SetBrightness(PolygraphDevice device, int brightness)
        {
            return Task.CompletedTask;
        }

        public Task Navigate(PolygraphDevice device, IPolygraphInstrumentUserInterface userInterface)
        {
            return Task.CompletedTask;
        }

        public Task RefreshStatus(PolygraphDevice device)
        {
            return Task.CompletedTask;
        }

        public Task Calibrate(PolygraphDevice device)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Reports itself as never connected, with brightness 0, screen 0 and mode Other.
        /// </summary>
        public bool IsConnected => false;

        public int Brightness => 0;

        public int CurrentScreenId => 0;

        public PolygraphInstrumentDisplayMode Mode => PolygraphInstrumentDisplayMode.Other;

        /// <summary>
        /// The handler is discarded, so no commands are ever delivered through it.
        /// </summary>
        public void EnableEvents(PolygraphDevice device, Action<Command> eventHandler)
        {
        }

        public void DisableEvents(PolygraphDevice device)
        {
        }
    }
}
