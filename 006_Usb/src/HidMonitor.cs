using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using static Native.Devices;

namespace Usb
{
	/// <summary>
	/// Provides notification of HID device attachment/removal.
	/// </summary>
	/// <remarks></remarks>
	public class HidMonitor : IDisposable
	{
		private const int DBT_DEVT_DEVICEINTERFACE = 5;
		private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
		private const int WM_DEVICECHANGE = 0x0219;
		private const int DBT_DEVICEARRIVAL = 0x8000;
		private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
		
		/// <summary>
		/// Zero means not registered or already unregistered; Close checks for it.
		/// </summary>
		private IntPtr _handle;		//Device notification handle obtained by Windows when a listener is actively registered 

		private string _targetDevicePathName;
		private bool _deviceConnected;

		/// <summary>
		/// Executed when the given Hid device is re(-)attached to the parent system.
		/// </summary>
		public event EventHandler DeviceAttached;

		/// <summary>
		/// Invoked when the registered device is removed from the system.
		/// </summary>
		public event EventHandler DeviceRemoved;

		/// <summary>
		/// Initializes a new instance of the <see cref="HidMonitor"/> class.
		/// </summary>
		/// <param name="handle">Device Notification Handle to listen for attachment events via.</param>
		/// <param name="devicePathName">The relevant device path name being registered.</param>
		/// <remarks></remarks>
		protected HidMonitor(IntPtr handle, string devicePathName)
		{
			// The device is assumed present at creation. Afterwards only ProcessWindowsMessage
			// changes this flag.
			_deviceConnected = true;
			_targetDevicePathName = devicePathName;
			_handle = handle;
		}

		/// <summary>
		/// Registers a window with the operating system for device notifications.
		/// </summary>
		/// <param name="frmHandle">A <see cref="Form"/> handle upon which to perform
		/// callbacks in the event that the device is detached.</param>
		/// <param name="devicePathName">The relevant device's path name (modelled by Windows internals)</param>
		/// <param name="classGuid">The guid corresponding the device class.</param>
		/// <returns>A newly minted listener after the form is registered, or null if registration failed.</returns>
		public static HidMonitor RegisterForNotifications(IntPtr frmHandle, string devicePathName, Guid classGuid)
		{
			DEV_BROADCAST_DEVICEINTERFACE devIF = new DEV_BROADCAST_DEVICEINTERFACE();
			IntPtr devIFPtr = IntPtr.Zero;
			int size = 0;

			try
			{
				//Set the properties of the struct used to register devices.
				size = Marshal.SizeOf(devIF);
				// dbcc_size is the marshalled size of the structure, which is what
				// RegisterDeviceNotification checks.
				devIF.dbcc_size = size;
				devIF.dbcc_devicetype = DBT_DEVT_DEVICEINTERFACE;
				devIF.dbcc_reserved = 0;
				// Only interfaces of this class are then reported to the window.
				devIF.dbcc_classguid = classGuid;

				//Allocate unmanaged memory and marshal the structure into it.
				devIFPtr = Marshal.AllocHGlobal(size);

				Marshal.StructureToPtr(devIF, devIFPtr, true);

				/*
				 * The final param flgs value depends on what handle is stored in the first param:  'hwnd' for a window (i.e.
				 * Form.Handle) or a service Status Handle.  Here it is a window handle.
				 */
				IntPtr notificationHandle = Native.Devices.RegisterDeviceNotification(frmHandle, devIFPtr, DEVICE_NOTIFY_WINDOW_HANDLE);//0 = DEVICE_NOTIFY_WINDOW_HANDLE

				Marshal.PtrToStructure(devIFPtr, devIF);

				// A failed registration returns null rather than throwing; the last error is not
				// read.
				if (notificationHandle != IntPtr.Zero)
					return new HidMonitor(notificationHandle, devicePathName);
				else
					return null;
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				//Pitch the objects from memory.
				if (devIFPtr != IntPtr.Zero)
					Marshal.FreeHGlobal(devIFPtr);
			}
		}


		/// <summary>
		/// Registers the given form for notifications, using its `Handle' property.
		/// </summary>
		/// <param name="form">The form.</param>
		/// <param name="devicePathName">Device path name.</param>
		/// <param name="classGuid">Class unique identifier.</param>
		/// <returns>HidMonitor.</returns>
		public static HidMonitor RegisterForNotifications(Form form, string devicePathName, Guid classGuid)
		{
			// Reading form.Handle creates the window handle if it does not exist yet.
			// Notifications go to that window, so the form must pass its messages to
			// ProcessWindowsMessage.
			return RegisterForNotifications(form.Handle, devicePathName, classGuid);
		}

		/// <summary>
		/// Unregisters the device notification.
		/// </summary>
		public void Close()
		{
			if (_handle == IntPtr.Zero)
				return;

			try
			{
				// _handle is cleared only if this call does not throw. After that, further Close
				// calls return at the top.
				Native.Devices.UnregisterDeviceNotification(_handle);

				_handle = IntPtr.Zero;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Closes the monitor; errors while closing are ignored.
		/// </summary>
		public void Dispose()
		{
			try
			{
				// Dispose never throws, even if unregistering fails.
				Close();
			}
			catch { }
		}

		/// <summary>
		/// Gets the target device path name.
		/// </summary>
		public string TargetDevicePathName
		{
			get { return _targetDevicePathName; }
		}

		/// <summary>
		/// Gets a property indicating whether the associated device is currently plugged in.
		/// </summary>
		public bool DeviceConnected
		{
			get { return _deviceConnected; }
		}

		/// <summary>
		/// To be called with each Windows message received by the registered window.
		/// Fires the attached or removed event when the target device arrives or is removed.
		/// </summary>
		/// <param name="m">M.</param>
		public void ProcessWindowsMessage(Message m)
		{
			// Callers may pass every message the window receives; all but device changes are
			// ignored here.
			if (m.Msg != WM_DEVICECHANGE)	//Only interested in Device Change messages
				return;

			if (m.WParam.ToInt32() == DBT_DEVICEARRIVAL)
			{
				// For arrival and removal, LParam points to a broadcast header. Only interface
				// broadcasts whose path equals the target, ignoring case, count.
				if (DeviceManagement.DeviceNameMatch(m.LParam, _targetDevicePathName))
				{
					// Set before the event so that handlers already see the new state.
					_deviceConnected = true;
					OnDeviceAttached();
				}
			}
			else if (m.WParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
			{
				if (DeviceManagement.DeviceNameMatch(m.LParam, _targetDevicePathName))
				{
					_deviceConnected = false;
					OnDeviceRemoved();
				}
				
			}
		}

		/// <summary>
		/// Processed internally when the device is detached, fires off a `removed' event.
		/// </summary>
		protected void OnDeviceRemoved()
		{
			// Handlers run synchronously on the thread that called ProcessWindowsMessage.
			if (DeviceRemoved != null)
				DeviceRemoved(this, EventArgs.Empty);
		}

		protected void OnDeviceAttached()
		{
			if (DeviceAttached != null)
				DeviceAttached(this, EventArgs.Empty);
		}


	}
}
