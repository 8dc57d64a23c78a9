/*
 * Copies a managed string into an unmanaged UTF-16 buffer and writes the buffer's address into the
 * caller's char* slot. Disposal frees the buffer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	internal class context_node_wchar : context_node_base, IDisposable
	{
		private IntPtr _ip;

		public unsafe context_node_wchar(char** _to_object, string _from_object)
		{
			// StringToHGlobalUni returns IntPtr.Zero for a null string, so the caller receives a
			// null pointer and the free below is skipped.
			_ip = Marshal.StringToHGlobalUni(_from_object);
			*_to_object = (char*)_ip.ToPointer();
		}

		private void InternalDispose()
		{
			InternalUnsafeDispose();
		}

		private void InternalUnsafeDispose()
		{
			if ( _ip != IntPtr.Zero )
			{
				Marshal.FreeHGlobal(_ip);
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				InternalDispose();
			else
				InternalUnsafeDispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
