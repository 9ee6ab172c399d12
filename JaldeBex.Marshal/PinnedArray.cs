using System;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Pins a .NET object in memory. Can be used to pass blittable data types to native code.
	/// </summary>
	public class PinnedArray<TYPE> : IPinnable, IUnpinnable
	{
		/// <summary>
		/// Enum type for automatic element conversion.
		/// </summary>
		static readonly Type EnumType = typeof(Enum);

		/// <summary>
		/// Item type.
		/// </summary>
		static readonly Type ItemType = typeof(TYPE);

		/// <summary>
		/// Is enum type.
		/// </summary>
		static readonly bool IsEnumType = EnumType.IsAssignableFrom(ItemType);

		/// <summary>
		/// Gets the GC handle.
		/// </summary>
		GCHandle _handle;

		/// <summary>
		/// Object whose pointer has to remain the same for the life
		/// of the pin.
		/// </summary>
		TYPE[] _array;

		/// <summary>
		/// Counts the pin requests on this reference, disposes will be called when
		/// pin count reaches zero.
		/// </summary>
		int _pinRefCount = 0;

		/// <summary>
		/// In the case of enum type array will hold
		/// the integer typed array.
		/// </summary>
		int[] _enumArray = null;

		/// <summary>
		/// Lock object for interlocking the pins.
		/// </summary>
		object _lock = new object();


		/// <summary>
		/// </summary>
		/// <param name="array"></param>
		public PinnedArray(TYPE[] array)
		{
			_array = array;
		}


		/// <summary>
		/// Obtain the reference to the object that keeps a pinnable pin to this object.
		/// </summary>
		public IPin Pin()
		{
			// Counting and handle setup happen under the same lock that Pin objects get, so
			// concurrent pins share one handle.
			lock(_lock)
			{
				++_pinRefCount;
				// Only the first pin allocates a handle. Later pins return the address of the same
				// pinned block.
				if(_pinRefCount == 1)
				{
					var handleAllocated = false;
					// Enum arrays cannot be handed over directly, so each value is copied into a
					// pinned int array.
					if(IsEnumType)
					{
						_enumArray = new int[_array.Length];
						for(var i = 0; i < _enumArray.Length; ++i)
						{
							var value = (IConvertible)_array[i];
							_enumArray[i] = value.ToInt32(null);
						}
						_handle = GCHandle.Alloc(_enumArray, GCHandleType.Pinned);
						handleAllocated = true;
					}
					if(!handleAllocated)
						_handle = GCHandle.Alloc(_array, GCHandleType.Pinned);
				}
				// The Pin calls IUnpinnable.Unpin on this object when it is disposed.
				return new Pin(_handle.AddrOfPinnedObject(), this, _lock, this);
			}
		}


		/// <summary>
		/// Gets the sync object on the pinvoked object.
		/// Holds the lock object, thus whoever gets this object
		/// should lock while operating on this object.
		/// </summary>
		public object SyncObject { get { return _lock; } }

		/// <summary>
		/// Releases pinned object back to the unpinned state.
		/// </summary>
		void IUnpinnable.Unpin()
		{
			// This method does not take the lock itself; it relies on the Pin object holding the
			// lock passed in SyncObject.
			--_pinRefCount;
			if(_pinRefCount == 0)
			{
				_handle.Free();
				// When the count reaches zero, native changes to the int copy are written back
				// into the enum array. Before that, the managed array does not see them.
				if(_enumArray != null)
				{
					for(var i = 0; i < _enumArray.Length; ++i)
						_array[i] = (TYPE)(object)_enumArray[i];
					_enumArray = null;
				}
			}
		}
	}
}
