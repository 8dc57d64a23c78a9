using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace Prinonia.Media.Filters
{
    /// <summary>
    /// Interface for creating a filter instance and for getting information about the filter.
    /// </summary>
    public partial class DSFilterFactory : IDSFilterFactory
    {
        
		private bool _disposed;
		
		private IDSFilterInfo _filterInfo;
		/// <summary>
		/// Set up from the library so CreateFilterInstance can create instances without loading the
		/// library again.
		/// </summary>
		private unsafe IClassFactory* _classFactory;
		private unsafe HINSTANCE__* _libHandle;
		
		
		/// <summary>
		/// Creates an instance of a filter of this type.
		/// </summary>
		/// <returns> A DSFilter instance. </returns>
		/// <remarks> Uses the GetClassObject on the DLL to get a handle to the factory.  The exported DLL 
		/// must allow us to retrieve such an instance </remarks>
        public virtual unsafe IDSFilter CreateFilterInstance()
        {
            // The class factory is released on dispose, so creating instances after that is
            // refused instead of using a dangling pointer.
            if ( _disposed  )
            {
                throw new ObjectDisposedException("DSFilterFactory", "Attempt to create a filter instance failed on disposed filter factory");
            }
            
            return CreateFilterInstance(_classFactory);
        }

        /// <summary>
        /// Returns information about the kind of filters that this object creates
        /// </summary>
        /// <returns> An instance of IDSFilterInfo .</returns>
        public virtual IDSFilterInfo GetFilterInfo()
       {
            return _filterInfo;
        }
        
		#region IDisposable implementation
        private void InternalDispose()
        {
            if ( !_disposed )
            {
                // The flag is set only after the release succeeds, so a failed release can be
                // retried by calling Dispose again.
                InternalUnsafeDispose();
                _disposed = true;
            }       
        }

        /// <summary>
        /// Implementation for standard dispose method is the IDisposable design pattern.
        /// </summary>
        /// <param name="bDisposing">True if this is the dispose method call.  If this is false, then we're being called from the finalizer
        /// thread and we should have release semantics WITHOUT releasing reference counted resouces
        /// </param>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool bDisposing)
        {
            if (bDisposing)
            {
                InternalDispose();
            }
            else
            {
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
        
    }
}
