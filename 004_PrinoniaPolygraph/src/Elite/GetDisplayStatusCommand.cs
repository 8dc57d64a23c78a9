/*
 * Reads the display's status (current screen, mode, brightness and bootloader version) as command
 * 0x23 to the display target. The static Execute builds a request, sends it through the remote and
 * completes a task with the response's Status, which OnDeserializeParams fills from the returned
 * bytes. SerializeParameters writes the same fields as five bytes when a status is held, and
 * nothing for a plain request.
 */
using System;
using System.Threading.Tasks;
using VASTRemote.Commands;
using VASTRemote.Communication;
using VASTRemote.Interfaces;
using Prinonia.Core.Encoders;
using NLog;

namespace Prinonia.Polygraph.Elite
{
    [CommandSpec(0x23)]
    public class GetDisplayStatusCommand : Command
    {
        /// <summary>
        /// Null for a request. It is set by the internal constructor or by OnDeserializeParams, and
        /// reset to null when a response is too short.
        /// </summary>
        private DisplayStatusEventArgs _displayStatus = null;

        public PolygraphInstrumentDisplayStatus Status
        {
            get { return _displayStatus; }
        }

        internal GetDisplayStatusCommand(CommandTarget target, DisplayStatusEventArgs status) : base(target)
        {
            _displayStatus = status;
        }

        public GetDisplayStatusCommand(CommandTarget target) : this(target, null)
        {

        }

        public GetDisplayStatusCommand() : this(CommandTarget.Display)
        {
        }

        /// <summary>
        /// Replies get 750 ms, longer than the 500 ms set by the brightness and element update
        /// commands.
        /// </summary>
        public override TimeSpan ExecutionTimeAllowed
        {
            get
            {
                return TimeSpan.FromMilliseconds(750);
            }
        }

        protected override string SerializeParameters()
        {
            if (_displayStatus is null) return "";

            // Layout: screen, mode, brightness, then the high and low bytes of the bootloader
            // major version. The shift binds tighter than &, so pars[3] is (Major >> 8) & 0xFF.
            // For example, screen 2, Normal, brightness 64 and major version 258 (0x0102) give the
            // bytes 02 01 40 01 02 before encoding.
            var pars = new byte[5];
            // screen number (0-255)
            pars[0] = (byte)(Status is null ? 0 : _displayStatus.CurrentScreen & 0xFF);
            //mode (1 Normal, 128 Bootloader, 0 Other)
            if (!(_displayStatus is null))
            {
                if (_displayStatus.Mode == PolygraphInstrumentDisplayMode.Normal) pars[1] = 1;
                else if (_displayStatus.Mode == PolygraphInstrumentDisplayMode.Bootloader) pars[1] = 0x80;
                else pars[1] = 0;
            }
            //brightness
            pars[2] = (byte)(Status is null ? 0 : _displayStatus.Brightness & 0xFF);
            //bootloader version
            pars[3] = (byte)(Status is null ? 0 : _displayStatus.BootloaderVersion.Major >> 8 & 0xFF);
            pars[4] = (byte)(Status is null ? 0 : _displayStatus.BootloaderVersion.Major & 0xFF);

            return HexEncoder.GetString(pars);
        }

        protected override void OnDeserializeParams(byte[] buffer, int length)
        {
            // Fewer than two bytes cannot hold both screen and mode, so Status becomes null.
            if(length >= 2)
            {
                // Mode byte: 0x01 is Normal, any value of 0x80 or above is Bootloader, and
                // everything else is Other. Every status built here gets true as its first
                // constructor argument.
                if(buffer[1] == 0x01)
                {
                    _displayStatus = new DisplayStatusEventArgs(true, PolygraphInstrumentDisplayMode.Normal);
                }
                else if(buffer[1] >= 0x80)
                {
                    _displayStatus = new DisplayStatusEventArgs(true, PolygraphInstrumentDisplayMode.Bootloader);
                }
                else
                {
                    _displayStatus = new DisplayStatusEventArgs(true, PolygraphInstrumentDisplayMode.Other);
                }

                _displayStatus.CurrentScreen = buffer[0];

                // The length picks the layout. Seven or more bytes carry brightness at index 2 and
                // the version in bytes 3-4; exactly six carry no brightness and the version in
                // bytes 2-3; two to five leave the version at 0.0. For example, 03 01 40 00 05
                // plus two more bytes gives screen 3, Normal, brightness 64 and version 5.0.
                if(length > 5)
                {
                    if (length > 6)
                    {
                        _displayStatus.Brightness = buffer[2];
                        _displayStatus.BootloaderVersion = new Version((buffer[3] << 8) + buffer[4], 0);
                    }
                    else
                    {
                        _displayStatus.BootloaderVersion = new Version((buffer[2] << 8) + buffer[3], 0);
                    }
                }
                else
                {
                    _displayStatus.BootloaderVersion = new Version(0, 0);

                }

                logger.Info("Received display status: screen={0}, brightness={1}, mode={2}", _displayStatus.CurrentScreen, _displayStatus.Brightness, _displayStatus.Mode);
            }
            else
            {
                _displayStatus = null;
            }
        }

        public static Task<PolygraphInstrumentDisplayStatus> Execute(IRemote remote)
        {
            return Execute(remote, CommandTarget.Display);
        }

        /// <summary>
        /// The task completes with the response's Status, which is null for a short reply, or
        /// faults with the exception the remote reports.
        /// </summary>
        public static Task<PolygraphInstrumentDisplayStatus> Execute(IRemote remote, CommandTarget target)
        {
            var baseCommand = new GetDisplayStatusCommand(target);
            var pendingTask = new TaskCompletionSource<PolygraphInstrumentDisplayStatus>(baseCommand);

            ExecutableCommand cmd = ExecutableCommand.BuilderFrom(baseCommand)
                .WithResultsCallback((r) => {
                    return pendingTask.TrySetResult(((GetDisplayStatusCommand)r).Status);
                })
                .WithExceptionCallback((e) =>
                {
                    return pendingTask.TrySetException(e);
                })
                .Build();

            remote.ExecuteCommand(cmd);

            return pendingTask.Task;
        }

        private static readonly NLog.ILogger logger = NLog.LogManager.GetCurrentClassLogger();
    }
}
