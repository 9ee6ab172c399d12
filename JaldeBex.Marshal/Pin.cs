using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Pin on a pinnable object: holds its native address and, when released, unpins it once.
	/// </summary>
	sealed class Pin : IPin
	{
		/// <summary>
		/// The pinned address.
		/// </summary>
		IntPtr _pointer;

		/// <summary>
		/// The pinned object, referenced so it stays alive while the pin is held.
		/// </summary>
		IPinnable _pinnable;

		/// <summary>
		/// Lock of the pinned object, held while it is unpinned.
		/// </summary>
		object _syncObject;

		/// <summary>
		/// Object to unpin on release; may be null.
		/// </summary>
		IUnpinnable _unpinnable;

		/// <summary>
		/// Pin this pin depends on, released after this one; may be null.
		/// </summary>
		IPin _inner;

		/// <summary>
		/// Set once the pin has been released.
		/// </summary>
		bool _released;

		/// <summary>
		/// Initializes a new instance of the <see cref="JaldeBex.Marshal.Pin"/> class.
		/// </summary>
		/// <param name="pointer">Pinned address.</param>
		/// <param name="pinnable">Pinned object.</param>
		/// <param name="syncObject">Lock of the pinned object.</param>
		/// <param name="unpinnable">Object to unpin on release.</param>
		public Pin(IntPtr pointer, IPinnable pinnable, object syncObject, IUnpinnable unpinnable)
			: this(pointer, pinnable, syncObject, unpinnable, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JaldeBex.Marshal.Pin"/> class.
		/// </summary>
		/// <param name="pointer">Pinned address.</param>
		/// <param name="pinnable">Pinned object.</param>
		/// <param name="syncObject">Lock of the pinned object.</param>
		/// <param name="unpinnable">Object to unpin on release.</param>
		/// <param name="inner">Pin released together with this one.</param>
		public Pin(IntPtr pointer, IPinnable pinnable, object syncObject, IUnpinnable unpinnable, IPin inner)
		{
			_pointer = pointer;
			_pinnable = pinnable;
			_syncObject = syncObject;
			_unpinnable = unpinnable;
			_inner = inner;
		}

		/// <summary>
		/// Gets the pinned address.
		/// </summary>
		public IntPtr Pointer { get { return _pointer; } }

		/// <summary>
		/// Releases the pin; later calls do nothing.
		/// </summary>
		public void Release()
		{
			lock(_syncObject)
			{
				if(_released)
					return;
				_released = true;
				if(_unpinnable != null)
					_unpinnable.Unpin();
			}
			if(_inner != null)
				_inner.Dispose();
		}

		/// <summary>
		/// Releases the pin.
		/// </summary>
		public void Dispose()
		{
			this.Release();
		}
	}
}
