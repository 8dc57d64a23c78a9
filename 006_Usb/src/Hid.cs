using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.IO;
using NativeDevices = Native.Devices;
using NativeHid = Native.Hid;
using NativeFileIO = Native.FileIO;
using System.Threading;
using Microsoft.Win32.SafeHandles;
using Native;

//On Dispose(), physically closes the HID device handle (via .Close())

namespace Usb
{
	/// <summary>
	/// Functionality for talking to USB HID-class devices.
	/// </summary>
	public sealed class Hid : IDisposable
	{
		/// The Guid associated with the HID class interface, obtained from Windows.
		public static Guid ClassGUID;


		private const string MODULE_NAME = "Hid";

		/// <summary>
		/// This is the success status of the HidP_ functions; it is not zero.
		/// </summary>
		private const int HIDP_STATUS_SUCCESS = 0x00110000;

		private NativeHid.HIDP_CAPS _capabilities;

		private short _productId;

		private short _vendorId;

		private short _deviceVersionNumber;

		private SafeFileHandle _hidHandle;

		private string _devicePathName;
		/// <summary>
		/// A running OS version below this is treated as 98/ME by CheckOSVersion.
		/// </summary>
		internal Version osver_98SE = new Version(4, 10, 2183);

		private FileStream _ioStream = null;        //Created by the IOStream property - provides a way to talk to HID devices via the FileStream class - read more at the getter
		/// <summary>
		/// Guards creation, closing and invalidation of _ioStream, so two threads never build two
		/// streams.
		/// </summary>
		private object _ioStreamLockObject = new object();      //Locks creation of the IoStream in a multithreaded environment



		/// <summary>
		/// Initializes the <see cref="Hid"/> class.
		/// Initalizes the static members associated with this class, but not the object themselves.
		/// </summary>
		/// <exception cref="HIDException"></exception>
		static Hid()
		{
			try
			{
				// Runs once, before any use of ClassGUID. A failure here surfaces as a
				// TypeInitializationException on first use of Hid.
				NativeHid.HidD_GetHidGuid(ref ClassGUID);
			}
			catch (Exception ex)
			{
				throw new HIDException("Unable to obtaind the HID Class GUID from Windows", ex);
			}
		}

		/// <summary>
		/// Takes ownership of hidHandle; it is closed here if the attribute query fails.
		/// </summary>
		private Hid(SafeFileHandle hidHandle, string devicePathName)
		{
			if (hidHandle == null)
				throw new ArgumentNullException("hidHandle", "A valid, non-null USB HID handle must be passed in.");

			if (devicePathName == null)
				throw new ArgumentNullException("devicePathName", "A valid, non-null device path must be passed in.");

			NativeHid.HIDD_ATTRIBUTES attributes = new NativeHid.HIDD_ATTRIBUTES();

			try
			{
				// HidD_GetAttributes requires Size to be set before the call.
				attributes.Size = Marshal.SizeOf(attributes);
				if (NativeHid.HidD_GetAttributes(hidHandle, ref attributes))
				{
					_productId = attributes.ProductID;
					_vendorId = attributes.VendorID;
					_deviceVersionNumber = attributes.VersionNumber;
				}
				else
				{
					hidHandle.Close();

					Win32Exception win32Ex = new Win32Exception(Marshal.GetLastWin32Error());

					throw new Exception("Error querying for device attributes: " + win32Ex.Message, win32Ex);
				}

				// Assigned before GetDeviceCapabilities, which reads _hidHandle.
				_hidHandle = hidHandle;

				_devicePathName = devicePathName;

				GetDeviceCapabilities();
			}
			catch (Exception ex)
			{
				throw new HIDException("Error opening HID device", ex);
			}
		}

		/// <summary>
		/// Finds the device attached to the local PC by its USB Device ID, or null if it cannot be found.
		/// </summary>
		/// <param name="vendorID"></param>
		/// <param name="productID"></param>
		/// <returns>The native HID object with associated I/O handles, or null if no device was found.</returns>
		public static Hid CreateFromID(int vendorID, int productID)
		{
			// Returns the first device whose path contains both IDs as 4-digit hex and whose
			// queried attributes match. Returns null when no device matches.
			Hid hid = null;
			string[] allDevicePaths = new string[0];

			try
			{
				allDevicePaths = DeviceManagement.FindDevicesByGuid(ClassGUID);
			}
			catch (Exception ex2)
			{
				throw new HIDException("Error enumerating connected HID devices", ex2);
			}

			//If there are no devices, necessarily a matched device doesn't exist
			if (allDevicePaths == null)
				return null;


			//Walk along the array of device paths obtained above for each connected HID device
			//Obtain a file-based I/O handle to the device and try to match it with the desired device's
			//VID and PID via a native call
			//Note the object is disposed of in the case of a VID/PID mismatch, since the device needs to 
			//be closed to be openable in under different share modes (below, if we find a matching device)

			foreach (string devicePath in allDevicePaths)
			{
				string devicePathUpper = devicePath.ToUpperInvariant();

				
				// This is a cheap filter on the path text. For example, vendorID 1240 becomes
				// "04D8". The text can match other parts of the path, so the attributes are
				// checked again below.
				if (devicePathUpper.Contains(vendorID.ToString("X4").ToUpperInvariant()) &&
						devicePathUpper.Contains(productID.ToString("X4").ToUpperInvariant()))
				{
					// Zero desired access is enough for the attribute and capability queries, and
					// it needs no read or write rights.
					SafeFileHandle hidHandle = NativeFileIO.CreateFile(devicePath, 0, NativeFileIO.SharingMode.FILE_SHARE_READ | NativeFileIO.SharingMode.FILE_SHARE_WRITE, IntPtr.Zero, NativeFileIO.FileMode.OPEN_EXISTING, 0, 0);

					// A device that cannot be opened is skipped, not reported.
					if (hidHandle.IsInvalid || hidHandle.IsClosed)
					{
						Win32Exception exi = new Win32Exception(Marshal.GetLastWin32Error());
					}
					else
					{
						try
						{
							hid = new Hid(hidHandle, devicePath);

							if (hid.VendorID == vendorID && hid.ProductID == productID)
							{
								break;
							}
							else
							{
								// Both release the same handle. Close skips it once it is already
								// closed.
								hidHandle.Dispose();
								hid.Dispose();

								//We don't want to exit the loop, since there's always the possiblity we could find
								//another device with the right VID/PID still connected (in a situation where there was just more
								//than one device with the same VID).
							}
						}
						catch (Exception ex2)
						{
							// A device that fails to construct ends the whole search, even if
							// later paths would match.
							throw new HIDException("Error connecting the the target HID device!", ex2);
						}

						//Don't keep a hold on other device handles if we think we find the right one on the next loop iteration
						hid = null;
					}
				}
			}
			
			return hid;
		}

		protected void GetDeviceCapabilities()
		{
			IntPtr preparsedData = IntPtr.Zero;
			bool success = false;

			try
			{
				success = NativeHid.HidD_GetPreparsedData(_hidHandle, ref preparsedData);
				_capabilities = new NativeHid.HIDP_CAPS();
				

				// Must run before the finally block frees preparsedData, which HidP_GetCaps reads.
				NativeHid.HidP_GetCaps(preparsedData, ref _capabilities);
			}
			catch (Exception ex)
			{
				throw new HIDException("Error querying device for capabilities", ex);
			}
			finally
			{
				if (preparsedData != IntPtr.Zero)
					NativeHid.HidD_FreePreparsedData(preparsedData);
			}
		}

		/// <summary>
		/// Returns a structure defining the limits, width of HID reports and more information
		/// for the referenced device object.  See HIDP_CAPS structure in hidpi.h C++ for more
		/// information.
		/// </summary>
		/// <remarks>
		/// Commonly utilized inside this class via _capabilities.
		/// </remarks>
		public NativeHid.HIDP_CAPS Capabilities { get { return _capabilities; } }

		/// <summary>
		/// Information about the Input Report capabilities of the HID device.
		/// </summary>
		public NativeHid.HidP_Value_Caps[] GetInputValueCaps()
		{
			IntPtr preparsedData = IntPtr.Zero;
			// Taken from the capabilities cached at construction. Zero returns an empty array
			// without querying the device.
			int valueCapsLength = Capabilities.NumberInputValueCaps;
			if (valueCapsLength == 0)
				return new NativeHid.HidP_Value_Caps[0];	// Return empty set
			NativeHid.HidP_Value_Caps[] retVal = null;
			int i = 0;
			try
			{
				preparsedData = new IntPtr();

				NativeHid.HidD_GetPreparsedData(_hidHandle, ref preparsedData);

				retVal = new NativeHid.HidP_Value_Caps[valueCapsLength];

				for (; i < valueCapsLength; ++i)
					retVal[i] = new NativeHid.HidP_Value_Caps();

				// valueCapsLength goes in as the array capacity and comes back as the count
				// written. The returned array keeps its allocated length.
				NativeHid.HidPStatus valueCapsError = NativeHid.HidP_GetValueCaps(NativeHid.HidPReportType.HidP_Input, retVal, ref valueCapsLength, preparsedData);

				
				/*
				 * HIDP_STATUS_SUCCESS is defined as 0x00110000 in hidpi.h, not 0x00
				 */
				if ((int)valueCapsError != HIDP_STATUS_SUCCESS)
					throw new Exception("Error in native call HidP_GetValueCaps: 0x" + ((int)valueCapsError).ToString("X8") + " (" + valueCapsError.ToString() + ")");

				return retVal;
			}
			catch (Exception ex)
			{
				throw new HIDException("Error getting HID Device Input Value Caps array", ex);
			}
			finally
			{
				if (preparsedData != IntPtr.Zero)
					NativeHid.HidD_FreePreparsedData(preparsedData);
			}
		}
		/// <summary>
		/// Information about the Output Report capabilities of the HID device.
		/// </summary>
		public NativeHid.HidP_Value_Caps[] GetOutputValueCaps()
		{
			IntPtr preparsedData = IntPtr.Zero;
			int valueCapsLength = Capabilities.NumberOutputValueCaps;
			if (valueCapsLength == 0)
				return new NativeHid.HidP_Value_Caps[0];	// Return empty set
			NativeHid.HidP_Value_Caps[] retVal = null;
			int i = 0;
			try
			{
				preparsedData = new IntPtr();

				NativeHid.HidD_GetPreparsedData(_hidHandle, ref preparsedData);

				retVal = new NativeHid.HidP_Value_Caps[valueCapsLength];

				for (; i < valueCapsLength; ++i)
					retVal[i] = new NativeHid.HidP_Value_Caps();

				NativeHid.HidPStatus valueCapsError = NativeHid.HidP_GetValueCaps(NativeHid.HidPReportType.HidP_Output, retVal, ref valueCapsLength, preparsedData);

				/*
				 * HIDP_STATUS_SUCCESS is defined as 0x00110000 in hidpi.h, not 0x00
				 */
				if ((int)valueCapsError != HIDP_STATUS_SUCCESS)
					throw new Exception("Error in native call HidP_GetValueCaps: 0x" + ((int)valueCapsError).ToString("X8") + " (" + valueCapsError.ToString() + ")");

				return retVal;
			}
			catch (Exception ex)
			{
				throw new HIDException("Error getting HID Device Output Value Caps array.", ex);
			}
			finally
			{
				if (preparsedData != IntPtr.Zero)
					NativeHid.HidD_FreePreparsedData(preparsedData);
			}
		}

		/// <summary>
		/// Only used for HID devices with multiple device modes
		/// </summary>
		public int DeviceVersionNumber
		{
			get { return _deviceVersionNumber; }
		}

		/// <summary>
		/// A string containing the token used by Windows to represent this USB device.
		/// </summary>
		public string DevicePathName
		{
			get { return _devicePathName; }
		}

		/// <summary>
		/// Product identification number, which for microcontrollers is assigned by the manufacturer.
		/// </summary>
		public int ProductID
		{
			get { return (ushort)_productId; }
		}

		/// <summary>
		/// Vendor identification number.
		/// </summary>
		public int VendorID
		{
			get { return (ushort)_vendorId; }
		}

		/// <summary>
		/// True if the current OS version is greater than W2000 per Microsoft requirements.
		/// </summary>
		public static bool CanUseControlTransfers
		{
			get
			{
				return (Environment.OSVersion.Version >= new Version(5, 1));
			}
		}

		/// <summary>
		/// Closes and deallocates all resources utilized by this object, for its
		/// internal *and* external usages.
		/// </summary>
		/// Do not consider a Hid object to be a listener, but a direct interface to a physical USB device.
		public void Close()
		{
			// The stream is closed under the lock before the handle. The finally block clears both
			// fields even if closing throws, so a later Close does nothing.
			try
			{
				lock (_ioStreamLockObject)
				{
					//Manipulating the stream so we can't (1) keep returning an unusable stream, or (2) create two streams
					if (_ioStream != null)
						_ioStream.Close();
				}

				if (_hidHandle != null && !_hidHandle.IsInvalid && !_hidHandle.IsClosed)
					_hidHandle.Close();
			}
			catch (Exception ex)
			{
				throw new HIDException("Error closing HID Device", ex);
			}
			finally
			{
				_ioStream = null;
				_hidHandle = null;
			}
		}

		/// <summary>
		/// Returns a simple mode/usage descriptor for the device HID handle.
		/// 
		/// Note: if it returns "unknown", consult the specific HID usage code.
		/// </summary>
		public string GetUsageDescription()
		{
			/* Source: http://msdn.microsoft.com/en-us/windows/hardware/drivers/hid/top-level-collections */
			int completeUsage = Capabilities.UsagePage * 256 +
						Capabilities.Usage;

			// The value is the usage page times 256 plus the usage. For example, page 0x01 and
			// usage 0x02 give 0x0102, a mouse; usage 0x06 gives 0x0106, a keyboard.
			if (completeUsage == 0x0102)
				return "mouse";
			else if (completeUsage == 0x0106)
				return "keyboard";

			return "unknown";

		}

		/// <summary>
		/// Retrieves the number of input buffers utilized to store
		/// pending input reports.
		/// </summary>
		/// <returns>The number of buffers.</returns>
		public int GetNumberOfInputBuffers()
		{
			int bufferCount = 0;

			// On 98/ME a count of 2 is assumed without any native call.
			if (CheckOSVersion(osver_98SE))       // Is OS 98 or ME?
			{
				// 98/ME:  Supports 2
				bufferCount = 2;
			}
			else if (!NativeHid.HidD_GetNumInputBuffers(_hidHandle, ref bufferCount))     // Get the number of input buffers
				throw new HIDException("Error obtaining the number of input buffers.");

			return bufferCount;
		}

		/// <summary>
		/// Sets the number of input buffers of the device.
		/// </summary>
		/// <param name="inputBuffersCount">Number of input buffers.</param>
		public bool SetNumberOfInputBuffers(int inputBuffersCount)
		{
			if (CheckOSVersion(osver_98SE))        // Is OS 98 or ME?
				throw new NotSupportedException("This operation requires Windows XP or later");
			else
				return NativeHid.HidD_SetNumInputBuffers(_hidHandle, inputBuffersCount);
		}

		/// <summary>
		/// Checks the OS version.
		/// </summary>
		/// <param name="osVerToCompare">Os version to compare.</param>
		protected bool CheckOSVersion(Version osVerToCompare)
		{
			bool blnIs98 = false;

			// The comparison is strictly less-than, so exactly 4.10.2183 does not count as 98/ME.
			if (Environment.OSVersion.Version < osVerToCompare) // OS is 98/ME
			{
				blnIs98 = true;
			}
			return blnIs98;
		}

		/// <summary>
		/// Gets the feature report data.
		/// </summary>
		/// <returns>
		/// The feature report read from the HID device buffer.
		/// </returns>
		/// <param name="featureReportID">Feature report ID.</param>
		public byte[] GetFeatureReport(byte featureReportID)
		{
			// The length from the capabilities includes the report ID byte. For example, 9 means
			// the ID plus 8 data bytes. If the device reports a length of 0, writing byte 0 throws
			// IndexOutOfRangeException.
			byte[] retBytes = new byte[_capabilities.FeatureReportByteLength];

			retBytes[0] = featureReportID;

			bool rptResult = NativeHid.HidD_GetFeature(_hidHandle, retBytes, retBytes.Length);

			if (!rptResult)
				throw new HIDException("Error getting feature report from USB HID Device.\r\n\r\n" +
					Debugging.ResultOfAPICall("HidD_GetFeature"));

			return retBytes;

		}

		public byte[] GetFeatureReport()
		{
			// Report ID 0 is the one used by devices that do not number their reports.
			return GetFeatureReport(0);
		}

		/// <summary>
		/// Reads in an input report; the report id is prefixed on the report.
		/// </summary>
		/// <param name="inputReportID"></param>
		/// <returns></returns>
		public byte[] GetInputReport(byte inputReportID)
		{
			// As with feature reports, byte 0 carries the report ID into the call and the length
			// includes it.
			byte[] retBytes = new byte[_capabilities.InputReportByteLength];

			retBytes[0] = inputReportID;

			bool rptResult = NativeHid.HidD_GetInputReport(_hidHandle, retBytes, retBytes.Length);

			if (!rptResult)
				throw new HIDException("Error reading an input report from USB HID Device.\r\n\r\n" +
					Debugging.ResultOfAPICall("HidD_GetReport"));

			return retBytes;
		}

		/// <summary>
		/// Sends a feature report to the attached USB device.
		/// </summary>
		/// <param name="featureReportBuffer">
		/// The feature report to write to the device.
		/// </param>
		public void SendFeatureReport(byte[] featureReportBuffer)
		{
			// The whole buffer is sent, and its first byte is the report ID. A null buffer throws
			// NullReferenceException before the native call.
			bool rptResult = NativeHid.HidD_SetFeature(_hidHandle, featureReportBuffer, featureReportBuffer.Length);

			if (!rptResult)
				throw new HIDException("Error sending feature report to the USB HID Device.\r\n\r\n" +
					Debugging.ResultOfAPICall("HidD_SetFeature"));
		}

		/// <summary>
		/// Sends a user-defined output report.
		/// </summary>
		/// <param name="outputReportBuffer">
		/// User-defined output report buffer.
		/// </param>
		public void SendOutputReport(byte[] outputReportBuffer)
		{
			bool rptResult = NativeHid.HidD_SetOutputReport(_hidHandle, outputReportBuffer, outputReportBuffer.Length);

			if (!rptResult)
				throw new HIDException("Error sending an Output Report to the USB HID device.\r\n\r\n" +
					Debugging.ResultOfAPICall("HidD_SetOutputReport"));
		}

		/// <summary>
		/// Empties the accumulated Input Report buffers in the Operating System (since Win XP only),
		/// and also discards any pending Input Reports.
		/// </summary>
		public void FlushInputBuffers()
		{
			// After Close has cleared the handle, this silently does nothing.
			if (_hidHandle != null && !NativeHid.HidD_FlushQueue(_hidHandle))
				throw new HIDException("Error flushing the USB HID device Input Report buffers.");
		}

		/// <summary>
		/// Gets a stream for overlapped reading and writing over the HID device's file handle.
		/// The stream is created on first access.
		/// </summary>
		public FileStream IOStream
		{
			get
			{
				lock (_ioStreamLockObject)
				{
					try
					{
						if (_ioStream == null)
						{
							// A second handle, opened with read/write access and the overlapped
							// flag; the construction handle has no access rights. ForceClose
							// releases it.
							_originalIOHandle = NativeFileIO.CreateFile(DevicePathName, (uint)(NativeFileIO.EFileAccess.GenericWrite | NativeFileIO.EFileAccess.GenericRead),
							NativeFileIO.SharingMode.FILE_SHARE_READ | NativeFileIO.SharingMode.FILE_SHARE_WRITE, IntPtr.Zero, NativeFileIO.FileMode.OPEN_EXISTING,
							(int)NativeFileIO.EFileAttributes.Overlapped, 0);
							// isAsync true must agree with the overlapped flag above, or
							// FileStream rejects the handle.
							_ioStream = new FileStream(_originalIOHandle, FileAccess.ReadWrite, 8, true);
						}
					}
					catch (Exception)
					{
						throw new HIDException("Error creating a new HID Report Stream");
					}
				}
				return _ioStream;
			}
		}

		/// <summary>
		/// Each release is attempted even if an earlier one throws, as happens with an unplugged
		/// device. None of it takes the stream lock.
		/// </summary>
		public void ForceClose()
		{
			if (_originalIOHandle != null)
			{
				try
				{
					_originalIOHandle.Dispose();
				}
				catch
				{
					//Exception from not-connected device exceptions
				}
				_originalIOHandle = null;
			}
			if (_hidHandle != null)
			{
				try
				{
					_hidHandle.Dispose();
				}
				catch
				{
					//Exception from not-connected device exceptions
				}
				_hidHandle = null;
			}
			if (_ioStream != null)
			{
				try
				{
					_ioStream.Dispose();
				}
				catch
				{
					//Exception from not-connected device exceptions
				}
				_ioStream = null;
			}
		}

		/// <summary>
		/// Drops the cached stream so that the next IOStream access opens a new one.
		/// </summary>
		internal void InvalidateIoStream()
		{
			lock (_ioStreamLockObject)
			{
				if (_ioStream != null)
					_ioStream.Dispose();

				_ioStream = null;
			}
		}
		private SafeFileHandle _originalIOHandle;
		/// <summary>
		/// A stream over its own overlapped file handle to the HID device, used
		/// to read and write HID reports.
		/// </summary>
		public class ReportStream : FileStream
		{
			private Hid _ownerHid = null;
			private SafeFileHandle _ioHandle = null;
			private bool _disposed = false;
			private IntPtr _originalRefToHandle = IntPtr.Zero;


			/// <summary>
			/// The buffer size is the larger report length. For example, input 65 and output 33
			/// give 65. If both are 0, FileStream throws ArgumentOutOfRangeException.
			/// </summary>
			private ReportStream(SafeFileHandle ioHandle, Hid hid) 
				: base(ioHandle, FileAccess.ReadWrite, (int)Math.Max(hid.Capabilities.OutputReportByteLength, hid.Capabilities.InputReportByteLength), true)
			{
				_ioHandle = ioHandle;
				_ownerHid = hid;

				
			}

			/// <summary>
			/// Every call opens its own handle; the owner's handles are not touched. An invalid
			/// handle makes the FileStream constructor throw.
			/// </summary>
			internal static ReportStream Create(Hid hid)
			{
				SafeFileHandle ioHandle = NativeFileIO.CreateFile(hid.DevicePathName,
						(uint)(NativeFileIO.EFileAccess.GenericWrite | NativeFileIO.EFileAccess.GenericRead),
						NativeFileIO.SharingMode.FILE_SHARE_READ | NativeFileIO.SharingMode.FILE_SHARE_WRITE, IntPtr.Zero, NativeFileIO.FileMode.OPEN_EXISTING,
						(int)NativeFileIO.EFileAttributes.Overlapped, 0);

				return new ReportStream(ioHandle, hid);
			}

			public bool IsClosed
			{
				get { return _disposed; }
			}

			public override void Close()
			{
				if (_disposed)
					return;

				ManualResetEvent mre = new ManualResetEvent(false);
				ThreadPool.QueueUserWorkItem((obj) =>
				{
					try
					{
						var ptr = Handle.ToInt32();
						ptr ^= ptr;
						if (ptr > 0)
						{
							Console.WriteLine("THIS SHOULD NEVER HAPPEN");
						}
					}
					catch (Exception)
					{
					}
					finally
					{
						mre.Set();
					}
				});
				// Close goes on after at most 2000 ms whether or not the work item finished.
				if (!mre.WaitOne(2000)) ;
				// Set before anything is released, so repeated Close or Dispose calls return at
				// the top.
				_disposed = true;
				
				try
				{
					// Errors are ignored here so the owner's stream is still invalidated and the
					// base stream still closed.
					_ioHandle.Close();
				}
				catch
				{
				}
				try
				{
					// Drops the owner's cached IOStream, which is a separate stream from this one.
					_ownerHid.InvalidateIoStream();
				}
				catch
				{
				}

				base.Close();
			}

			/// <summary>
			/// No wait and no guard against a second call. An exception from closing the handle is
			/// not caught here.
			/// </summary>
			public void ForceClose()
			{
				_disposed = true;
				_ioHandle.Close();
				try
				{
					_ownerHid.InvalidateIoStream();
				}
				catch
				{
				}
				base.Close();
			}


		}

		/// <summary>
		/// Only the first successful call closes the device. If Close throws, _isDisposed stays
		/// false and Dispose can be called again.
		/// </summary>
		public void Dispose()
		{



			lock (this)// Read this http://msdn.microsoft.com/en-us/library/ms228964.aspx
			{
				if (_isDisposed)
					return;
				Close();
				_isDisposed = true;
			}
		}
		private bool _isDisposed = new bool();

		/// <summary>
		/// Pairs a stream with a buffer. Dispose releases only the stream, once; the buffer is left
		/// to the caller.
		/// </summary>
		public class IOStreamAndBuffer : IDisposable
		{
			private byte[] _buffer;

			private FileStream _stream;

			private bool _isDisposed = new bool();

			public IOStreamAndBuffer(FileStream stream, byte[] buffer)
			{
				_stream = stream;
				_buffer = buffer;
			}

			public FileStream IOStream
			{
				get { return _stream; }
			}

			public byte[] Buffer
			{
				get { return _buffer; }
			}

			public void Dispose()
			{
				lock (this)// Read this http://msdn.microsoft.com/en-us/library/ms228964.aspx
				{
					if (_isDisposed)
						return;

					_isDisposed = true;

					if (_stream != null)
						_stream.Dispose();
				}
			}
		}
	}
}
