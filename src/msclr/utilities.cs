/*
 * Owns unmanaged memory used in marshaling. NativeBuffer releases its pointer through
 * NativeModule.Free. MarshaledString copies a string into a UTF-16 global buffer and writes its
 * address to the caller's pointer. marshal_context disposes each IDisposable in its clean-up list
 * when it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace msclr
{
	namespace interop
	{
		// these classes are used internal
		internal class context_node_base
		{
			public static bool _Needs_Context = true;
		};

		// managed owner of a malloc'ed native buffer
		internal unsafe class NativeBuffer : context_node_base, IDisposable
		{
			private sbyte* _ptr;

			~NativeBuffer()
			{
				Dispose(false);
			}

			protected virtual void Dispose(bool disposing)
			{
				// use malloc'ed memory
				NativeModule.Free(_ptr);
				// Keeps this object reachable until Free returns, so its finalizer cannot run
				// during the call.
				GC.KeepAlive(this);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		};

		// managed owner of a wide string copied to unmanaged memory
		internal class MarshaledString : context_node_base, IDisposable
		{
			private IntPtr _ip;

			public unsafe MarshaledString(char** _to_object, string _from_object)
			{
				// A null string yields IntPtr.Zero, so the caller receives a null pointer and
				// Dispose skips the free.
				_ip = Marshal.StringToHGlobalUni(_from_object);
				*_to_object = (char*)_ip.ToPointer();
			}

			~MarshaledString()
			{
				Dispose(false);
			}

			protected virtual void Dispose(bool disposing)
			{
				if (_ip != IntPtr.Zero)
					Marshal.FreeHGlobal(_ip);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		};

		internal class marshal_context : IDisposable
		{
			internal readonly LinkedList<object> _clean_up_list;

			public marshal_context()
			{
				_clean_up_list = new LinkedList<object>();
			}

			public class Scope
			{
			}

			protected virtual void Dispose(bool disposing)
			{
				// Entries are disposed only on an explicit Dispose, and entries that are not
				// IDisposable are skipped.
				if (disposing)
				{
					foreach (object obj in _clean_up_list)
					{
						// clean everything that can be cleaned
						IDisposable disposable = obj as IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
				}
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}
		};
	}
}
