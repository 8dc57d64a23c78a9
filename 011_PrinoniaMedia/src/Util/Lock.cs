/*
 * Scoped mutual exclusion built on Monitor. Constructing a Lock enters the monitor on the given
 * object and disposing it exits, so callers wrap critical sections in a using block. A named lock
 * also logs each release to the console.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Prinonia.Media.Util
{
	// Lock based on Monitor.  A Lock structure is declared as a using resource
	//	- on destruction it releases any lock held
    public class Lock : IDisposable
	{
		private object _lockObject;
		private string _lockName;
		private bool _lockTaken;

		public Lock( Object lockObject, string lockName )
		{
			_lockObject = lockObject;
			_lockName = lockName;
			_lockTaken = false;
			// The ref overload sets _lockTaken only once the monitor is actually held, so Dispose
			// never exits a monitor this instance did not acquire.
			Monitor.Enter(_lockObject, ref _lockTaken);
		}
		
		public Lock( Object lockObject )
		{
			_lockObject = lockObject;
			_lockName = null;
			_lockTaken = false;
			Monitor.Enter(_lockObject, ref _lockTaken);
		}

		private void InternalDispose()
		{
			if ( _lockName != null )
			{
				System.Console.WriteLine("Lock ({0},{1}) --> Releasing", _lockName, _lockTaken);
			}

			if ( _lockTaken )
			{
				Monitor.Exit(_lockObject);
			}
		}

		#region IDisposable implementation
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				InternalDispose();
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
