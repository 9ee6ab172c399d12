using System;
using System.Collections.Generic;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Array pointer implementation for pointer elements: TYPE is a pinnable wrapper (array,
	/// struct or delegate pointer), and the native array holds one pointer per element.
	/// </summary>
	class ArrayPtrPinnable<TYPE> : ArrayPtrBase<TYPE>, IUnpinnable
	{
		/// <summary>
		/// Holds a reference to the array; null when this wraps a native pointer.
		/// </summary>
		TYPE[] _array;

		/// <summary>
		/// Holds the reference to the native pointer.
		/// </summary>
		IntPtr _pointer;

		/// <summary>
		/// Native array of element pointers built for a managed array while it is pinned.
		/// </summary>
		AllocatedPtr _nativeArray;

		/// <summary>
		/// Pins of the elements of a managed array while it is pinned.
		/// </summary>
		PinCollection _pinCollection;

		/// <summary>
		/// Pins of the elements written into a native array, by index.
		/// </summary>
		Dictionary<int, IPin> _elementPins = new Dictionary<int, IPin>();

		/// <summary>
		/// Counts the pin references on the pointer.
		/// </summary>
		int _pinRefCount = 0;

		/// <summary>
		/// Initializes a new instance over a managed array.
		/// </summary>
		/// <param name="array">Array.</param>
		public ArrayPtrPinnable(TYPE[] array)
		{
			_array = array;
		}

		/// <summary>
		/// Initializes a new instance over a native array of pointers.
		/// </summary>
		/// <param name="pointer">Pointer.</param>
		public ArrayPtrPinnable(IntPtr pointer)
		{
			_pointer = pointer;
		}

		/// <summary>
		/// Holds the array item at specified index.
		/// </summary>
		/// <param name="index">Index of the array item to read or modify.</param>
		public override TYPE this[int index]
		{
			get
			{
				lock(this.SyncObject)
				{
					if(_array != null)
						return _array[index];
					return Wrap(System.Runtime.InteropServices.Marshal.ReadIntPtr(GetIndexAddress(_pointer, index)));
				}
			}
			set
			{
				lock(this.SyncObject)
				{
					if(_array != null)
					{
						_array[index] = value;
						return;
					}
					// The element stays pinned while the native array refers to it, until the
					// index is written again.
					var pinnable = (IPinnable)value;
					var pin = (pinnable == null)? null: pinnable.Pin();
					IPin oldPin;
					if(_elementPins.TryGetValue(index, out oldPin))
						oldPin.Dispose();
					_elementPins[index] = pin;
					System.Runtime.InteropServices.Marshal.WriteIntPtr(GetIndexAddress(_pointer, index), pin == null? IntPtr.Zero: pin.Pointer);
				}
			}
		}

		/// <summary>
		/// Pins the current pointer. A managed array is passed as a native array of the pinned
		/// addresses of its elements.
		/// </summary>
		/// <returns>Pinned object.</returns>
		public override IPin Pin()
		{
			lock(this.SyncObject)
			{
				++_pinRefCount;
				if(_array == null)
					return new Pin(_pointer, this, this.SyncObject, this);
				if(_pinRefCount == 1)
				{
					_nativeArray = new AllocatedPtr(Math.Max(1, _array.Length) * IntPtr.Size);
					_pinCollection = new PinCollection();
					for(var i = 0; i < _array.Length; ++i)
					{
						var pin = _pinCollection.Add((IPinnable)_array[i]);
						System.Runtime.InteropServices.Marshal.WriteIntPtr(GetIndexAddress(_nativeArray.Pointer, i), pin == null? IntPtr.Zero: pin.Pointer);
					}
				}
				return new Pin(_nativeArray.Pointer, this, this.SyncObject, this);
			}
		}

		/// <summary>
		/// Releases the pin on the current reference. When the last pin on a managed array is
		/// released, elements whose pointers native code replaced are replaced by wrappers of the
		/// new pointers, and the element pins and the native array are released.
		/// </summary>
		void IUnpinnable.Unpin()
		{
			--_pinRefCount;
			if(_pinRefCount != 0 || _array == null)
				return;
			using(var pins = _pinCollection)
			using(var nativeArray = _nativeArray)
			{
				for(var i = 0; i < _array.Length; ++i)
				{
					var pointer = System.Runtime.InteropServices.Marshal.ReadIntPtr(GetIndexAddress(nativeArray.Pointer, i));
					var pinnable = (IPinnable)_array[i];
					IntPtr oldPointer = IntPtr.Zero;
					if(pinnable != null)
						using(var pin = pinnable.Pin())
							oldPointer = pin.Pointer;
					if(pointer != oldPointer)
						_array[i] = Wrap(pointer);
				}
				_pinCollection = null;
				_nativeArray = null;
			}
		}

		/// <summary>
		/// Converts the pointer into a .NET array.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="length">Length.</param>
		public override TYPE[] ToArray(int length)
		{
			var result = new TYPE[length];
			for(var i = 0; i < length; ++i)
				result[i] = this[i];
			return result;
		}

		/// <summary>
		/// Copies the content of the .NET array to the current pointer. With a managed array, the
		/// new array is taken instead.
		/// </summary>
		/// <param name="array">Array.</param>
		public override void CopyFrom(TYPE[] array)
		{
			if(_array != null)
			{
				lock(this.SyncObject)
				{
					if(_pinRefCount != 0)
						throw new InvalidOperationException("Cannot copy to the array whilst it is pinned");
					_array = array;
				}
			}
			else
			{
				for(var i = 0; i < array.Length; ++i)
					this[i] = array[i];
			}
		}

		/// <summary>
		/// Creates the wrapper of a native pointer; null for a zero pointer.
		/// </summary>
		static TYPE Wrap(IntPtr pointer)
		{
			if(pointer == IntPtr.Zero)
				return default(TYPE);
			return (TYPE)InstanceCreator.CreateInstance(ElementType, pointer);
		}

		/// <summary>
		/// Gets the address of the index:th pointer.
		/// </summary>
		static IntPtr GetIndexAddress(IntPtr address, int index)
		{
			return new IntPtr(address.ToInt64() + (long)index * IntPtr.Size);
		}
	}
}
