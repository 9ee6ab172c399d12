using System;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Allocated pointer.
	/// </summary>
	public sealed class AllocatedPtr : IDisposable, IPointer
	{
		/// <summary>
		/// Pointer of the allocated pointer.
		/// </summary>
		IntPtr _pointer;

		/// <summary>
		/// Size of the allocation.
		/// </summary>
		int _size;

		/// <summary>
		/// Initializes a new instance of the <see cref="JaldeBex.Marshal.AllocatedPtr"/> class.
		/// </summary>
		/// <param name="size">Size to allocate.</param>
		public AllocatedPtr(int size)
		{
			_size = size;
			// AllocHGlobal leaves the block uninitialized and throws OutOfMemoryException on
			// failure.
			_pointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
		}

		/// <summary>
		/// Finalizer.
		/// </summary>
		~AllocatedPtr()
		{
			try
			{
				// Exceptions are swallowed, because an exception escaping a finalizer would end
				// the process.
				this.Dispose(false);
			}
			catch(Exception)
			{}
		}

		/// <summary>
		/// Gets the memory pointer.
		/// </summary>
		/// <value>The memory pointer.</value>
		public IntPtr Pointer { get { return _pointer; } }

		/// <summary>
		/// Gets the size of the memory pointer.
		/// </summary>
		public int Size { get { return _size; } }

		/// <summary>
		/// Releases the memory pointer.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
		}

		/// <summary>
		/// Releases the memory pointer.
		/// </summary>
		void Dispose(bool disposing)
		{
			if(_pointer != IntPtr.Zero)
			{
				// The field is cleared before the free, so repeated Dispose calls and the
				// finalizer never free the same block twice.
				var pointer = _pointer;
				_pointer = IntPtr.Zero;
				System.Runtime.InteropServices.Marshal.FreeHGlobal(pointer);
				// After an explicit Dispose the finalizer is no longer needed.
				if(disposing)
					GC.SuppressFinalize(this);
			}
		}
	}
}
