/*
 * Drives the display of a CPS Elite polygraph instrument over the instrument's remote link. Every
 * operation first checks that the device is a CPSEliteInstrument, and all but the event methods
 * also check that it is connected; then it sends one or two display commands and awaits their
 * task. Setup faults (wrong device, not connected, wrong UI type) surface as
 * PolygraphInstrumentDisplayException, while failed or throwing commands surface as
 * RetriablePolygraphInstrumentDisplayException, so callers can tell which ones are worth
 * repeating. RefreshStatus caches the reported display state in the read-only properties. Button
 * presses reach the caller only between EnableEvents and DisableEvents, while this instance is
 * registered as a scope on the remote and HandleEventCommand forwards them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Prinonia.Polygraph.UserInterface;
using VASTRemote.Commands;
using VASTRemote.Communication;
using NLog;
using VASTRemote.Interfaces;
using Prinonia.Polygraph.Elite.UserInterface;

namespace Prinonia.Polygraph.Elite
{
    /// <summary>
    /// Implements IPolygraphInstrumentDisplay as an execution scope, so the remote it is registered
    /// on in EnableEvents can hand event commands to HandleEventCommand.
    /// </summary>
    public class ElitePolygraphInstrumentDisplay : AbstractExecutionScope, IPolygraphInstrumentDisplay
    {
        public ElitePolygraphInstrumentDisplay(SynchronizationContext syncContext) : base(syncContext)
        {
            // The scope name comes from the CommandSpec of UserInterfaceElementPressedMessage
            // ("UserInterface"), so the Name used to unregister in DisableEvents matches the scope
            // of the pressed messages.
            Name = CommandSpecAttribute.Of(typeof(UserInterfaceElementPressedMessage)).Scope;
        }


        public override void HandleEventCommand(Command command, IRemote remote)
        {
            // Only pressed messages are forwarded, and only while EnableEvents has stored a
            // handler; any other event, or one arriving after DisableEvents, is dropped.
            if(command is UserInterfaceElementPressedMessage msg && !(eventHandlerRef is null))
            {
                eventHandlerRef.Invoke(command);
            }
        }

        /// <summary>
        /// Sends the brightness to the display. The command keeps only the low 7 bits, so 200 goes
        /// out as 72 (0x48), while the Brightness property records the value passed here.
        /// </summary>
        public async Task SetBrightness(PolygraphDevice device, int brightness)
        {
            //we can only handle CPS Elite instruments
            if (!(device is CPSEliteInstrument poly))
            {
                logger.Error("Unable to update display brightness for device: {0} (a CPSEliteInstrument is required)", device);
                throw new PolygraphInstrumentDisplayException("Unable to update display brightness: incompatible device, or device object not initialized");
            }

            //we have to have ready remote connection to the devce
            if (!poly.IsConnected)
            {
                logger.Error("Unable to update display brightness: the polyraph instrument is not connected");
                throw new PolygraphInstrumentDisplayException("Unable to update display brightness: instrument is not connected");
            }

            var remote = poly.GetRemote();

            try
            {
                if(await SetBrightnessCommand.Execute(remote, brightness))
                {
                    // Cached only after the instrument answered the command.
                    Brightness = brightness;
                }
                else
                {
                    // A false result means the response was not a SetBrightnessCommand; this
                    // exception is caught below and rethrown unchanged.
                    throw new RetriablePolygraphInstrumentDisplayException("Unable to update display brightness");
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Unable to update display brightness");
                // Exceptions that are already retriable pass through as they are; anything else
                // raised by the command is wrapped, with the original kept as the inner exception.
                if(e is RetriablePolygraphInstrumentDisplayException)
                {
                    throw;
                }
                else
                {
                    throw new RetriablePolygraphInstrumentDisplayException($"Unable to update UI: {e.Message}", e);
                }
            }
        }

        /// <summary>
        /// Switches the display to userInterface.ScreenId; the command sends only the low byte of
        /// that id.
        /// </summary>
        public async Task Navigate(PolygraphDevice device, IPolygraphInstrumentUserInterface userInterface)
        {
            //we can only handle CPS Elite instruments
            if (!(device is CPSEliteInstrument poly))
            {
                logger.Error("Unable to update display state (go to screen) for device: {0} (a CPSEliteInstrument is required)", device);
                throw new PolygraphInstrumentDisplayException("Unable to update display state (go to screen): incompatible device, or device object not initialized");
            }

            //we have to have ready remote connection to the devce
            if (!poly.IsConnected)
            {
                logger.Error("Unable to update display state (go to screen) brightness: the polyraph instrument is not connected");
                throw new PolygraphInstrumentDisplayException("Unable to update display state (go to screen): instrument is not connected");
            }

            var remote = poly.GetRemote();

            try
            {
                // A false result means the reply was of another command type.
                var isSuccessful = await GotoScreenCommand.Execute(remote, userInterface.ScreenId);
                if(!isSuccessful)
                {
                    throw new RetriablePolygraphInstrumentDisplayException("Unable to update display state (go to screen)");
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Unable to update display state (go to screen)");
                if (e is RetriablePolygraphInstrumentDisplayException)
                {
                    throw;
                }
                else
                {
                    throw new RetriablePolygraphInstrumentDisplayException($"Unable to update display state: {e.Message}", e);
                }
            }

        }

        /// <summary>
        /// Pushes the pending graphical state changes and text changes of an
        /// EliteInstrumentUserInterface as two separate commands, sent one after the other.
        /// </summary>
        public async Task Render(PolygraphDevice device, IPolygraphInstrumentUserInterface userInterface)
        {
            //we can only update UI for CPS Elite instruments
            if (!(device is CPSEliteInstrument poly))
            {
                logger.Error("Unable to update UI for device: {0} (a CPSElite Instrument is required)", device);
                throw new PolygraphInstrumentDisplayException("Unable to update UI: incompatible device, or device object not initialized");
            }

            //we have to have a ready remote connection to the device
            if (!poly.IsConnected)
            {
                logger.Error("Unable to update UI: not connected");
                throw new PolygraphInstrumentDisplayException("Unable to update UI: not connected");
            }

            //we, currently, render only EliteInstrumentUserInterface 
            if (!(userInterface is EliteInstrumentUserInterface ui))
            {
                logger.Error("Unable to update UI: incompatible user interface");
                throw new PolygraphInstrumentDisplayException("Unable to update UI: incompatible user interface");
            }

            // Collects failures, so a failed state update does not stop the text update from being
            // sent; the error is raised once both steps have run.
            var updateOk = true;
            try
            {
                var remote = poly.GetRemote();
                //handle UI graphical element state updates first
                if (ui.HasAnyElementStateUpdates())
                {
                    // Inner try: an exception from the state command is logged and recorded in
                    // updateOk instead of ending the method.
                    try
                    {
                        if(!await UpdateUserInterfaceGraphicalElementsCommand.Execute(remote, ui.RenderElementStateUpdates()))
                        {
                            updateOk = false;
                            logger.Error("Unable to update UI: UpdateUIElementsStateCommand failed");
                        }
                    }
                    catch (Exception e)
                    {
                        updateOk = false;
                        logger.Error(e, "Unable to update UI: UpdateUIElementsStateCommand failed");
                    }
                }
                //then handle text updates
                if (ui.HasAnyElementTextUpdates())
                {
                    // There is no inner try here, so an exception from the text command goes
                    // straight to the outer catch and is thrown as retriable at once.
                    if (!await UpdateUserInterfaceTextElementsCommand.Execute(remote, ui.RenderElementTextUpdates()))
                    {
                        updateOk = false;
                        logger.Error("Unable to update UI: UpdateUIElementsTextCommand failed");
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Unable to update UI");
                throw new RetriablePolygraphInstrumentDisplayException($"Unable to update UI: {e.Message}", e);
            }
            
            // Reached when no exception escaped but at least one command returned false, or the
            // state command threw.
            if(!updateOk)
            {
                throw new RetriablePolygraphInstrumentDisplayException("Unable to update UI: at least one of the update commands failed");
            }
        }

        private static NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Set from each status read. While it is false, a disconnected instrument makes
        /// RefreshStatus return silently instead of throwing.
        /// </summary>
        private bool _hasConnectedBefore = false;

        /// <summary>
        /// Polls the display status and copies it into the cached properties.
        /// </summary>
        public async Task RefreshStatus(PolygraphDevice device)
        {
            //we can only update UI for CPS Elite instruments
            if (!(device is CPSEliteInstrument poly))
            {
                logger.Error("Unable to refresh display status for device: {0} (a CPSEliteInstrument is required)", device);
                throw new PolygraphInstrumentDisplayException("Unable to refresh display status: incompatible device, or device object not initialized");
            }

            //we have to have ready remote connection to the devce
            if (!poly.IsConnected)
            {
                // Before any status has reported a connected display, a disconnected instrument is
                // not treated as an error; after that, it is.
                if (_hasConnectedBefore)
                {
                    logger.Error("Unable to refresh display status: the polyraph instrument is not connected");
                    throw new PolygraphInstrumentDisplayException("Unable to refresh display status: instrument is not connected");
                }
                else
                {
                    return;
                }
            }

            var remote = poly.GetRemote();

            try
            {
                var status = await GetDisplayStatusCommand.Execute(remote);
                // A status reporting not connected clears the flag again, so the next call on a
                // disconnected instrument returns silently.
                _hasConnectedBefore = status.IsConnected;
                IsConnected = status.IsConnected;
                // Brightness, screen, mode and bootloader version are copied only when the status
                // is a DisplayStatusEventArgs; otherwise only IsConnected changes.
                if (status is DisplayStatusEventArgs cpsStatus)
                {
                    Brightness = cpsStatus.Brightness;
                    CurrentScreenId = cpsStatus.CurrentScreen;
                    Mode = cpsStatus.Mode;
                    BootloaderVersion = cpsStatus.BootloaderVersion;
                }
            }
            catch (Exception e)
            {
                logger.Error(e, "Unable to refresh display status");
                if (e is RetriablePolygraphInstrumentDisplayException)
                {
                    throw;
                }
                else
                {
                    throw new RetriablePolygraphInstrumentDisplayException($"Unable to refresh display status: {e.Message}", e);
                }
            }
        }

        /// <summary>
        /// Cached display state, written by RefreshStatus, with Brightness also written by
        /// SetBrightness; these defaults hold until the first successful refresh.
        /// </summary>
        public bool IsConnected { get; protected set; } = false;
        public int Brightness { get; protected set; } = 0;
        public int CurrentScreenId { get; protected set; } = 0;
        public PolygraphInstrumentDisplayMode Mode { get; protected set; }
        public Version BootloaderVersion { get; protected set; }

        /// <summary>
        /// Starts display calibration; here only an exception from the command counts as a failure.
        /// </summary>
        public async Task Calibrate(PolygraphDevice device)
        {
            //we can only calibrate CPS Elite instruments
            if (!(device is CPSEliteInstrument poly))
            {
                logger.Error("Unable to calibrate display for device: {0} (a CPSEliteInstrument is required)", device);
                throw new PolygraphInstrumentDisplayException("Unable to calibrate display: incompatible device, or device object not initialized");
            }

            //we have to have ready remote connection to the device
            if (!poly.IsConnected)
            {
                logger.Error("Unable to calibrate display: the polyraph instrument is not connected");
                throw new PolygraphInstrumentDisplayException("Unable to calibrate display: instrument is not connected");
            }

            var remote = poly.GetRemote();

            try
            {
                await CalibrateDisplayCommand.Execute(remote);
            }
            catch (Exception e)
            {
                logger.Error(e, "Unable to calibrate display");
                if (e is RetriablePolygraphInstrumentDisplayException)
                {
                    throw;
                }
                else
                {
                    throw new RetriablePolygraphInstrumentDisplayException($"Unable to calibrate display: {e.Message}", e);
                }
            }
        }

        /// <summary>
        /// Handler for pressed messages; it is set by EnableEvents and cleared by DisableEvents.
        /// </summary>
        private Action<Command> eventHandlerRef = null;

        /// <summary>
        /// Registers this instance as a scope on the device's remote and stores the handler; unlike
        /// the other operations, it does not check IsConnected.
        /// </summary>
        public void EnableEvents(PolygraphDevice device, Action<Command> eventHandler)
        {
            //we can only update UI for CPS Elite instruments
            if (!(device is CPSEliteInstrument poly))
            {
                logger.Error("Unable to enable events for device: {0} (a CPSEliteInstrument is required)", device);
                throw new PolygraphInstrumentDisplayException("Unable to enable events: incompatible device, or device object not initialized");
            }

            // Only the first call takes effect: while a handler is set, later calls neither
            // register again nor replace the handler.
            if (eventHandlerRef is null)
            {
                var remote = poly.GetRemote();
                // If GetRemote returns null, no scope is registered, but the handler is still
                // stored.
                remote?.RegisterScope(this, inheritSyncContext: true);
                eventHandlerRef = eventHandler;
            }
        }
        /// <summary>
        /// Unregisters the scope by Name on every call, then drops the handler so
        /// HandleEventCommand stops forwarding.
        /// </summary>
        public void DisableEvents(PolygraphDevice device)
        {
            //we can only update UI for CPS Elite instruments
            if (!(device is CPSEliteInstrument poly))
            {
                logger.Error("Unable to disable events for device: {0} (a CPSEliteInstrument is required)", device);
                throw new PolygraphInstrumentDisplayException("Unable to disable events: incompatible device, or device object not initialized");
            }

            var remote = poly.GetRemote();
            remote.UnregisterScope(Name);

            if (!(eventHandlerRef is null))
            {
                eventHandlerRef = null;
            }
        }
    }
}
