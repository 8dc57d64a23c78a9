/*
 * Holds a raw COM IUnknown pointer and guards access to it with a disposed flag. GetObject hands
 * out the pointer until disposal and throws ObjectDisposedException afterwards.
 */
using System;
using System.Runtime.InteropServices;

namespace Prinonia.Media.Util
{
    public partial class PUnknown : IDisposable
    {
        public unsafe IUnknown* GetObject()
        {
            if (m_disposed)
            {
                throw new ObjectDisposedException("Attempted to access a disposed PUnknown object");    
            }

            return m_pUnk;
        }
        
        #region IDisposable implementation
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
        {
            if (bDisposing)
            {
                InternalDispose();
            }
            else
            {
                // The finalizer path skips the flag and goes straight to the unmanaged release.
                InternalUnsafeDispose();
            }
        }

        // implementation of dispose pattern
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
      
        void InternalDispose()
        {
            if (!m_disposed)
            {
                // The flag is set before releasing, so a second Dispose call returns without
                // releasing again.
                m_disposed = true;
                InternalUnsafeDispose();
            }
        }
        
        bool m_disposed;
        unsafe IUnknown* m_pUnk;
    }
}
