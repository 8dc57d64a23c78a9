namespace IMAPI2.Interop {
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// DFileSystemImage Client Sink Interface - to sink events of type DFileSystemImageEvents.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	internal sealed class DFileSystemImage_EventProvider : DFileSystemImage_Event, IDisposable
	{
		/// <summary>
		/// Connection point found once in the constructor. Every subscription advises and unadvises
		/// through it, and Cleanup releases it.
		/// </summary>
		System.Runtime.InteropServices.ComTypes.IConnectionPoint m_connectionPoint;
		/// <summary>
		/// Maps each subscribed delegate to its sink helper. The helper holds the cookie that
		/// Unadvise needs.
		/// </summary>
		System.Collections.Hashtable m_aEventSinkHelpers = new System.Collections.Hashtable();

		/// <summary>
		/// pointContainer must implement IConnectionPointContainer. Otherwise the cast yields null
		/// and FindConnectionPoint throws NullReferenceException.
		/// </summary>
		public DFileSystemImage_EventProvider(Object pointContainer)
		{
			lock (this)
			{
				Guid IID_DFileSystemImage_Sink = typeof(DFileSystemImageEvents).GUID;
				var cp = pointContainer as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
				cp.FindConnectionPoint(ref IID_DFileSystemImage_Sink, out m_connectionPoint);
			}
		}
		
		/// <summary>
		/// The File-system creation event that occurs intermittently.
		/// </summary>
		public event DFileSystemImage_EventHandler Update
		{
			add
			{
				lock (this)
				{
					
					// Each handler gets its own sink and its own advise cookie. The same delegate
					// can be added only once: Hashtable.Add throws on a duplicate key, and by then
					// Advise has already run.
					DFileSystemImage_SinkHelper SinkHelper = new DFileSystemImage_SinkHelper(value);
					int Cookie;
					m_connectionPoint.Advise(SinkHelper, out Cookie);
					SinkHelper.Cookie = Cookie;
					m_aEventSinkHelpers.Add(SinkHelper.UpdateDelegate, SinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					// A delegate that was never added gives null here, so removing it does
					// nothing.
					DFileSystemImage_SinkHelper SinkHelper = m_aEventSinkHelpers[value] as DFileSystemImage_SinkHelper;
					if(null != SinkHelper)
					{
						m_connectionPoint.Unadvise(SinkHelper.Cookie);
						m_aEventSinkHelpers.Remove(SinkHelper.UpdateDelegate);
					}
				}
			}
		}

		~DFileSystemImage_EventProvider()
		{
			// call the cleanup routine as AppDomain is unloading.
			Cleanup();
		}

		public void Dispose()
		{
			// call the cleanup routine from user code
			Cleanup();
			// Keeps the finalizer from running Cleanup a second time after an explicit Dispose.
			System.GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Unadvises every remaining sink before releasing the connection point, because Unadvise
		/// goes through that point. Runs from Dispose or from the finalizer.
		/// </summary>
		void Cleanup()
		{
			try
			{
				// can the object acquire a lock
				System.Threading.Monitor.Enter(this);
				try
				{
					foreach (DFileSystemImage_SinkHelper SinkHelper in m_aEventSinkHelpers.Values)
					{
						m_connectionPoint.Unadvise(SinkHelper.Cookie);
					}
					m_aEventSinkHelpers.Clear();
					// release the connection point.
					Marshal.ReleaseComObject(m_connectionPoint);
				}
				finally
				{    // unlock the object in any case
					System.Threading.Monitor.Exit(this);
				}
			}
			catch (System.Threading.SynchronizationLockException)
			{
				// some operation attempted to Dispose or Finalize this object
				// concurrently with this method - do nothing here.
			}

		}
	}

	/// <summary>
	/// DFileSystemImageImport Client Sink Interface - to sink events of type DFileSystemImageImportEvents.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	internal sealed class DFileSystemImageImport_EventProvider : DFileSystemImageImport_Event, IDisposable
	{
		/// <summary>
		/// Same pattern as DFileSystemImage_EventProvider, for import events.
		/// </summary>
		System.Runtime.InteropServices.ComTypes.IConnectionPoint m_connectionPoint;
		System.Collections.Hashtable m_aEventSinkHelpers = new System.Collections.Hashtable();

		public DFileSystemImageImport_EventProvider(Object pointContainer)
		{
			lock (this)
			{
				Guid IID_DFileSystemImageImport_Sink = typeof(DFileSystemImageImportEvents).GUID;
				var cp = pointContainer as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
				cp.FindConnectionPoint(ref IID_DFileSystemImageImport_Sink, out m_connectionPoint);
			}
		}
		
		/// <summary>
		/// The Media File-system import event that occurs intermittently.
		/// </summary>
		public event DFileSystemImageImport_EventHandler UpdateImport
		{
			add
			{
				lock (this)
				{
					
					// As in Update: one sink and cookie per handler, and each delegate only once.
					DFileSystemImageImport_SinkHelper SinkHelper = new DFileSystemImageImport_SinkHelper(value);
					int Cookie;
					m_connectionPoint.Advise(SinkHelper, out Cookie);
					SinkHelper.Cookie = Cookie;
					m_aEventSinkHelpers.Add(SinkHelper.UpdateDelegate, SinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					DFileSystemImageImport_SinkHelper SinkHelper = m_aEventSinkHelpers[value] as DFileSystemImageImport_SinkHelper;
					if(null != SinkHelper)
					{
						m_connectionPoint.Unadvise(SinkHelper.Cookie);
						m_aEventSinkHelpers.Remove(SinkHelper.UpdateDelegate);
					}
				}
			}
		}

		~DFileSystemImageImport_EventProvider()
		{
			// call the cleanup routine as AppDomain is unloading.
			Cleanup();
		}

		public void Dispose()
		{
			// call the cleanup routine from user code
			Cleanup();
			System.GC.SuppressFinalize(this);
		}

		void Cleanup()
		{
			try
			{
				// can the object acquire a lock
				System.Threading.Monitor.Enter(this);
				try
				{
					foreach (DFileSystemImageImport_SinkHelper SinkHelper in m_aEventSinkHelpers.Values)
					{
						m_connectionPoint.Unadvise(SinkHelper.Cookie);
					}
					m_aEventSinkHelpers.Clear();
					// release the connection point.
					Marshal.ReleaseComObject(m_connectionPoint);
				}
				finally
				{    // unlock the object in any case
					System.Threading.Monitor.Exit(this);
				}
			}
			catch (System.Threading.SynchronizationLockException)
			{
				// some operation attempted to Dispose or Finalize this object
				// concurrently with this method - do nothing here.
			}

		}
	}

	/// <summary>
	/// DWriteEngine2 Client Sink Interface - to sink events of type DWriteEngine2Events.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	internal sealed class DWriteEngine2_EventProvider : DWriteEngine2_Event, IDisposable
	{
		/// <summary>
		/// Same pattern as DFileSystemImage_EventProvider, for write-engine progress events.
		/// </summary>
		System.Runtime.InteropServices.ComTypes.IConnectionPoint m_connectionPoint;
		System.Collections.Hashtable m_aEventSinkHelpers = new System.Collections.Hashtable();

		public DWriteEngine2_EventProvider(Object pointContainer)
		{
			lock (this)
			{
				Guid IID_DWriteEngine2Events = typeof(DWriteEngine2Events).GUID;
				var cp = pointContainer as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;
				cp.FindConnectionPoint(ref IID_DWriteEngine2Events, out m_connectionPoint);
			}
		}
		
		/// <summary>
		/// The event that occurs intermittently during the burning process.
		/// </summary>
		public event DWriteEngine2_EventHandler Update
		{
			add
			{
				lock (this)
				{
					
					DWriteEngine2_SinkHelper SinkHelper = new DWriteEngine2_SinkHelper(value);
					int Cookie;
					m_connectionPoint.Advise(SinkHelper, out Cookie);
					SinkHelper.Cookie = Cookie;
					m_aEventSinkHelpers.Add(SinkHelper.UpdateDelegate, SinkHelper);
				}
			}
			remove
			{
				lock (this)
				{
					DWriteEngine2_SinkHelper SinkHelper = m_aEventSinkHelpers[value] as DWriteEngine2_SinkHelper;
					if(null != SinkHelper)
					{
						m_connectionPoint.Unadvise(SinkHelper.Cookie);
						m_aEventSinkHelpers.Remove(SinkHelper.UpdateDelegate);
					}
				}
			}
		}

		~DWriteEngine2_EventProvider()
		{
			// call the cleanup routine as AppDomain is unloading.
			Cleanup();
		}

		public void Dispose()
		{
			// call the cleanup routine from user code
			Cleanup();
			System.GC.SuppressFinalize(this);
		}

		void Cleanup()
		{
			try
			{
				// can the object acquire a lock
				System.Threading.Monitor.Enter(this);
				try
				{
					foreach (DWriteEngine2_SinkHelper SinkHelper in m_aEventSinkHelpers.Values)
					{
						m_connectionPoint.Unadvise(SinkHelper.Cookie);
					}
					m_aEventSinkHelpers.Clear();
					// release the connection point.
					Marshal.ReleaseComObject(m_connectionPoint);
				}
				finally
				{    // unlock the object in any case
					System.Threading.Monitor.Exit(this);
				}
			}
			catch (System.Threading.SynchronizationLockException)
			{
				// some operation attempted to Dispose or Finalize this object
				// concurrently with this method - do nothing here.
			}

		}
	}
}
