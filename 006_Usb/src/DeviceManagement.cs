using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static Native.Devices;

namespace Usb
{
	/// <summary>
	/// Provides various low-level utility functions for working with Devices in Windows.
	/// </summary>
	public static class DeviceManagement
	{
		/// <summary>
		/// A broadcast of any other type has no device name to read.
		/// </summary>
		private const int DBT_DEVT_DEVICEINTERFACE = 5;

		public static string GetDevicePathFromDeviceInterfacePtr(IntPtr devBcastInterfacePtr)
		{
			DEV_BROADCAST_DEVICEINTERFACE_1 bcastInterface = new DEV_BROADCAST_DEVICEINTERFACE_1();
			DEV_BROADCAST_HDR header = new DEV_BROADCAST_HDR();

			// The header is read first to check the type and total size before the variable-length
			// structure is marshalled.
			Marshal.PtrToStructure(devBcastInterfacePtr, header);

			if (header.dbch_devicetype != DBT_DEVT_DEVICEINTERFACE)
				throw new ArgumentException("Argument must be a vaild pointer to a DEV_BROADCAST_DEVICEINTERFACE structure.", "devBcastInterfacePtr");

			// The character count comes from the total size less a fixed byte count. For example,
			// dbch_size 132 with 2-byte chars gives (132 - 32) / 2 = 50.
			int nameSize = (header.dbch_size - 32) / Marshal.SystemDefaultCharSize;
			// One slot more than the name needs; only the first nameSize chars go into the
			// returned string.
			bcastInterface.dbcc_name = new char[nameSize + 1];

			Marshal.PtrToStructure(devBcastInterfacePtr, bcastInterface);

			return new string(bcastInterface.dbcc_name, 0, nameSize);

		}


		/// <summary>
		/// Returns the interface paths of present devices of the given class. The result is an
		/// empty array, never null, when none is found.
		/// </summary>
		public static string[] FindDevicesByGuid(Guid interfaceGUID)
		{
			IntPtr hardwareDeviceInfo = IntPtr.Zero;
			IntPtr detailData = IntPtr.Zero;
			SP_DEVICE_INTERFACE_DATA deviceInterfaceData = new SP_DEVICE_INTERFACE_DATA();
			List<string> devicePaths = new List<string>();

			try
			{
				hardwareDeviceInfo = SetupDiGetClassDevs(ref interfaceGUID, IntPtr.Zero, IntPtr.Zero, DeviceInfoClassFlags.PRESENT | DeviceInfoClassFlags.DEVICEINTERFACE);

				// cbSize must be set before enumerating, or the native call rejects the structure.
				deviceInterfaceData.cbSize = Marshal.SizeOf(deviceInterfaceData);

				int requiredLength = 0;



				int deviceIndex = 0;
				bool success = true;

				// Enumeration stops at the first index that fails, which is how the end of the
				// list shows up.
				while (success)
				{
					int bufferSize = 0;


					success = SetupDiEnumDeviceInterfaces(
						hardwareDeviceInfo,
						IntPtr.Zero,		// No device info desired
						ref interfaceGUID,
						deviceIndex,
						ref deviceInterfaceData);

					if (success)
					{
						// This call only asks for the size. Its false result is expected and is
						// overwritten by the next call.
						success = SetupDiGetDeviceInterfaceDetail(
						   hardwareDeviceInfo,
						   ref deviceInterfaceData,
						   IntPtr.Zero,			// Passing NULL to query for data size only
						   0,					// Passing zero because we're querying for data size
						   ref bufferSize,		// We need to know the correct buffer size
						   IntPtr.Zero);		// No device info desired

						detailData = Marshal.AllocHGlobal(bufferSize);
						// For a 32-bit Unicode process this writes 6, and for a 64-bit process 8.
						// It is the fixed header size, not bufferSize.
						Marshal.WriteInt32(detailData, (IntPtr.Size == 4) ? (4 + Marshal.SystemDefaultCharSize) : 8);	// cbSize differs between 32-bit and 64-bit processes

						success = SetupDiGetDeviceInterfaceDetail(
						   hardwareDeviceInfo,
						   ref deviceInterfaceData,
						   detailData,
						   bufferSize,
						   ref requiredLength,
						   IntPtr.Zero);

						// The path text starts right after the 4-byte cbSize field.
						IntPtr pDevicePathName = new IntPtr(detailData.ToInt64() + 4);
						devicePaths.Add(Marshal.PtrToStringAuto(pDevicePathName));

						// Freed on every pass, so only one buffer is live at a time. Zeroing it
						// keeps the finally block from freeing it again.
						Marshal.FreeHGlobal(detailData);
						detailData = IntPtr.Zero;
					}
					deviceIndex += 1;

				}

				return devicePaths.ToArray();
			}
			catch (Exception)
			{
				throw;
			}
			finally
			{
				// Clean up the unmanaged memory allocations.

				if (detailData != IntPtr.Zero)
					Marshal.FreeHGlobal(detailData);

				if (hardwareDeviceInfo != IntPtr.Zero)
					SetupDiDestroyDeviceInfoList(hardwareDeviceInfo);
			}
		}

		/// <summary>
		/// Matches a known device path against a provided 'required' device path.
		/// </summary>
		/// <param name="devBroadcastParam"></param>
		/// <param name="requiredDevicePathName"></param>
		/// <returns>True if the device paths match.</returns>
		public static bool DeviceNameMatch(IntPtr devBroadcastParam, string requiredDevicePathName)
		{
			try
			{
				DEV_BROADCAST_HDR header = new DEV_BROADCAST_HDR();

				Marshal.PtrToStructure(devBroadcastParam, header);

				string deviceName = string.Empty;

				if (header.dbch_devicetype == DBT_DEVT_DEVICEINTERFACE)
					deviceName = DeviceManagement.GetDevicePathFromDeviceInterfacePtr(devBroadcastParam);

				// The comparison ignores case. A non-interface broadcast leaves the name empty, so
				// it never matches a non-empty path.
				return (string.Compare(deviceName, requiredDevicePathName, true) == 0);

			}
			catch (Exception)
			{
				throw;
			}
		}
	}
}
