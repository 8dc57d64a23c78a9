/*
 * Bookkeeping for native string conversions. marshal_context keeps a list of conversion nodes and
 * disposes each one when it is disposed, so their unmanaged buffers are freed together.
 * context_node_char releases its buffer the same way on both dispose paths.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace msclr.interop
{
	internal class context_node_base
	{
		public static bool _Needs_Context = true;
	}

	internal class marshal_context : IDisposable
	{
		internal readonly LinkedList<object> _clean_up_list = new LinkedList<object>();

		public marshal_context()
		{
		}

		private void InternalDispose()
		{
			// Entries that do not implement IDisposable are skipped, and the list itself is left
			// in place after the loop.
			foreach ( object context in _clean_up_list )
			{
				IDisposable node = context as IDisposable;
				if ( node != null )
				{
					node.Dispose();
				}
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
				InternalDispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	internal class context_node_char : context_node_base, IDisposable
	{
		private unsafe sbyte* _ptr;

		/// <summary>
		/// The explicit and finalizer paths both free _ptr through the same DeleteArray call.
		/// </summary>
		private unsafe void InternalDispose()
		{
			Module1.DeleteArray((void*)_ptr);
		}

		private unsafe void InternalUnsafeDispose()
		{
			Module1.DeleteArray((void*)_ptr);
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
