using System;
using System.Threading;
using System.IO;

namespace Prinonia.Polygraph
{
	/// <summary>
	/// Represents a command sent to usb polygraph instruments
	/// </summary>
	internal class CPSCommand : IPolygraphCommand, IDisposable
	{
		private Usb.Hid _device;
		private ManualResetEventSlim _readEvent;
		private ManualResetEventSlim _writeEvent;
		private byte[] _outReport;
		private byte[] _inReport;
		private CommandCode _code;
		private bool _isTimedout;
		private int _timeoutPeriod = 2500; // Normal HID usb reads are usually > 1ms, so a 2.5 second timeout should be more than enough
		private ICommandReadCallback _callback;
		private ILogger _logger;
		private bool _isDisposed;

		/// <summary>
		/// Builds a command with no data bytes, so bytes 2 and 3 of the report stay zero.
		/// </summary>
		public CPSCommand(CommandCode code, Usb.Hid device, ILogger logger)
			: this(code, device, null, logger) { }

		/// <summary>
		/// Report layout: byte 0 is left at zero, byte 1 holds the command code, bytes 2 and 3 hold
		/// the first two data bytes or zero. Data bytes beyond the second are ignored. The report
		/// length comes from the device capabilities.
		/// </summary>
		public CPSCommand(CommandCode code, Usb.Hid device, byte[] data, ILogger logger)
		{
			_logger = logger;
			_code = code;
			_device = device;
			_outReport = new byte[(int)_device.Capabilities.OutputReportByteLength];
			_outReport[1] = (byte)code;
			_outReport[2] = (data != null && data.Length > 0) ? data[0] : (byte)0x00;
			_outReport[3] = (data != null && data.Length > 1) ? data[1] : (byte)0x00;

			_inReport = new byte[(int)_device.Capabilities.InputReportByteLength];
			_isTimedout = false;
			_readEvent = new ManualResetEventSlim(false);
			_writeEvent = new ManualResetEventSlim(false);

			// Raises the system timer resolution to 1 ms for the life of the command; Dispose
			// balances it with TimeEndPeriod, so each instance must be disposed exactly once.
			Native.Multimedia.TimeBeginPeriod(1);
		}
		/// <summary>
		/// Underlying IO Handle for the HID device
		/// </summary>
		public System.IO.FileStream IOStream { get { return _device.IOStream; } }
		/// <summary>
		/// Get the bytes to write to the HID device
		/// </summary>
		public byte[] OutReport { get { return _outReport; } }
		/// <summary>
		/// Get the bytes read from the HID device
		/// </summary>
		public byte[] InReport { get { return _inReport; } }
		/// <summary>
		/// Get the command code to be transferred to the polygraph instrument
		/// </summary>
		public CommandCode OutCode { get { return _code; } }
		/// <summary>
		/// Get the command code received from the polygraph instrument
		/// </summary>
		public CommandCode InputCode { get { return (CommandCode)InReport[1]; } }

		/// <summary>
		/// Failures are logged and swallowed, so a failed flush never stops the write or read that
		/// called it.
		/// </summary>
		private void TryFlushDeviceIOBuffers()
		{
			try
			{
				_device.IOStream.Flush();
				_device.FlushInputBuffers();
			}
			catch (Exception e)
			{
				if (_logger != null)
				{
					_logger.LogException(LogLevel.Error, "CPSCommand", "An attempt to flush IO buffers failed.", e);
				}
			}
		}

		/// <summary>
		/// Write the command to the USB Hardware
		/// </summary>
		public void Write()
		{
			lock (this)
			{
				if (_isDisposed)
				{
					if (_logger != null)
					{
						_logger.Log(LogLevel.Critical, "CPSCommand", string.Format("Attempted to write a disposed CPSCommand [{0}] -> An exception will be thrown", OutCode));
					}
					throw new ObjectDisposedException(typeof(CPSCommand).FullName);
				}

				if (_logger != null && _logger.CanDebug())
				{
					_logger.Debug("CPSCommand", string.Format("Entering {0} Write [{1}]", typeof(CPSCommand).FullName, OutCode));
				}

				IAsyncResult result = null;
				// The event has to be reset before BeginWrite, or a signal left over from an
				// earlier write would satisfy the wait below at once.
				_writeEvent.Reset();
				try
				{
					result = _device.IOStream.BeginWrite(_outReport, 0, _outReport.Length, WriteCallback, this);
					
					// I don't think we need to do this, but for some reason flushing the I/O Stream actually improves performance significantly
					// Without doing this it takes at a minimum half a second for a command to finish..usually more than 2 - Bad!
					TryFlushDeviceIOBuffers();					
					// When the write finishes synchronously the callback is called here directly,
					// and the wait below then returns at once.
					if(result.CompletedSynchronously)
						WriteCallback(result);
				}
				catch (OperationCanceledException e)
				{
					if (_logger != null)
					{
						_logger.LogException(LogLevel.Warning, "CPSCommand", "An operation cancelled occurred attempting to begin an asynchronous write to the USB hardware. This was likely caused by the device being closed somewhere else (maybe removed)", e);
					}
					// A cancelled write signals the event so the wait returns at once instead of
					// timing out.
					_writeEvent.Set();
				}
				catch (IOException ex)
				{
					if (_logger != null)
					{
						_logger.LogException(LogLevel.Critical, "CPSCommand", "An IO error occurred attempting to begin an asynchronous write to the USB hardware", ex);
					}
					throw;
				}
				catch (Exception ex)
				{
					if (_logger != null)
					{
						_logger.LogException(LogLevel.Critical, "CPSCommand", "An unexpected error occurred attempting to begin an asynchronous write to the USB hardware", ex);
					}
					throw;
				}

				// A timeout throws only once per command; once _isTimedout is set, later timeouts
				// return quietly without a signal.
				if (!_writeEvent.Wait(_timeoutPeriod) && !_isTimedout)
				{
					_isTimedout = true; // Prevent the counter from calling the operation multiple times
					throw new TimeoutException(OutCode.ToString());
				}
			}
		}

		/// <summary>
		/// Errors from EndWrite are swallowed and leave the event unsignalled, so the caller sees
		/// them only as a timeout in Write.
		/// </summary>
		private void WriteCallback(IAsyncResult ar)
		{
			CPSCommand cpsCommand = ar.AsyncState as CPSCommand;

			if (_logger != null && _logger.CanDebug())
			{
				_logger.Debug("CPSCommand", string.Format("Entering {0} WriteCallback [{1}]", typeof(CPSCommand).FullName, cpsCommand != null ? cpsCommand.OutCode : (CommandCode?)null));
			}

			try
			{
				cpsCommand._device.IOStream.EndWrite(ar);
				cpsCommand._writeEvent.Set();
			}
			catch (OperationCanceledException)
			{
			}
			catch (IOException)
			{
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Read a response from the USB Hardware
		/// </summary>
		public void Read(ICommandReadCallback callback)
		{
			lock (this)
			{
				if (_isDisposed)
				{
					if (_logger != null)
					{
						_logger.Log(LogLevel.Critical, "CPSCommand", string.Format("Attempted to read a disposed CPSCommand [{0}] -> An exception will be thrown", OutCode));
					}
					throw new ObjectDisposedException("Prinonia.Polygraph.Command");
				}

				if (_logger != null && _logger.CanDebug())
				{
					_logger.Debug("CPSCommand", string.Format("Entering {0} Read [{1}]", typeof(CPSCommand).FullName, OutCode));
				}
				
				// The callback is stored before the read begins, because ReadCallback may run on
				// another thread before this method returns.
				_callback = callback;
				_readEvent.Reset();
				IAsyncResult result = null;
				try
				{
					if(!_device.IOStream.CanRead && _logger != null)
					{
						_logger.Log(LogLevel.Critical, "CPSCommand", string.Format("Attempted to read a CPSCommand [{0}], but the IOStream was not readable.", OutCode));
					}
					result = _device.IOStream.BeginRead(_inReport, 0, _inReport.Length, ReadCallback, this);
					TryFlushDeviceIOBuffers(); // See note above in write concerning flushing
					if(result.CompletedSynchronously)
						ReadCallback(result);
				}
				catch (OperationCanceledException e)
				{
					if (_logger != null)
					{
						_logger.LogException(LogLevel.Warning, "CPSCommand", "An operation cancelled occurred attempting to begin an asynchronous read from the USB hardware. This was likely caused by the device being closed somewhere else (maybe removed)", e);
					}
					_readEvent.Set();
				}
				catch (IOException ex)
				{
					if (_logger != null)
					{
						_logger.LogException(LogLevel.Critical, "CPSCommand", "An IO error occurred attempting to begin an asynchronous read from the USB hardware", ex);
					}
					throw;
				}
				catch (Exception ex)
				{
					if (_logger != null)
					{
						_logger.LogException(LogLevel.Critical, "CPSCommand", "An unexpected error occurred attempting to begin an asynchronous read from the USB hardware", ex);
					}
				}

				// The same rule as Write: only the first timeout throws.
				if (!_readEvent.Wait(_timeoutPeriod) && !_isTimedout)
				{
					_isTimedout = true; // Prevent the counter from calling the operation multiple times
					throw new TimeoutException(OutCode.ToString());
				}
			}
		}

		/// <summary>
		/// long.MaxValue marks that no read has completed yet, so the first delta logged is 0.
		/// </summary>
		long _lastTick = long.MaxValue;
		private void ReadCallback(IAsyncResult ar)
		{
			CPSCommand cpsCommand = ar.AsyncState as CPSCommand;

			long now = Native.Multimedia.TimeGetTime();
			int delta = 0;
											
			if (_lastTick != long.MaxValue)
			{
				delta = (int)(now - _lastTick);
			}
			_lastTick = now;

			if (_logger != null && _logger.CanDebug())
			{
				_logger.Debug("CPSCommand", string.Format("Entering {0} ReadCallback [{1}] | TID {2}:{3} | Delta = {4} | Tick = {5}", typeof(CPSCommand).FullName,
					cpsCommand != null ? cpsCommand.OutCode : (CommandCode?)null,
					System.Threading.Thread.CurrentThread.ManagedThreadId,
					System.Threading.Thread.CurrentThread.Priority,
					delta,
					_lastTick));
			}

			try
			{
				cpsCommand._device.IOStream.EndRead(ar);
				// The waiting Read is released before the callback runs, so the callback can still
				// be running after Read returns.
				cpsCommand._readEvent.Set();
				
				if (cpsCommand._callback != null)
					cpsCommand._callback(cpsCommand);
			}
			catch (OperationCanceledException)
			{
				// Set may throw here if the event has already been disposed.
				try { cpsCommand._readEvent.Set(); }
				catch { }
			}
			catch (IOException)
			{
			}
			catch
			{
			}
		}

		/// <summary>
		/// Perform any cleanup operations required by the command
		/// </summary>
		public void Dispose()
		{
			// Repeated calls do nothing, so TimeEndPeriod runs only once per instance.
			lock (this)
			{
				if (_isDisposed)
					return;

				_isDisposed = true;

				Native.Multimedia.TimeEndPeriod(1);
				
				if (_logger != null && _logger.CanDebug())
				{
					_logger.Debug("CPSCommand", string.Format("Disposing {0} [{1}]", typeof(CPSCommand).FullName, OutCode));
				}

				if (_readEvent != null)
					_readEvent.Dispose();
				if (_writeEvent != null)
					_writeEvent.Dispose();
			}
		}
	}
}
