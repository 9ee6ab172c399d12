using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Array pointer implementation for blittable data types.
	/// </summary>
	class ArrayPtrBlittable<TYPE> : ArrayPtrBase<TYPE>, IUnpinnable
	{
		/// <summary>
		/// Value reader/writer for the blittable type.
		/// </summary>
		static readonly ValueReaderWriter<TYPE> ValueReaderWriter = ValueReaderWriterFactory.Create<TYPE>();

		/// <summary>
		/// Tests if value is a valid value type.
		/// </summary>
		static readonly bool TestIfNotValueType = ThrowIfNotValueType();

		/// <summary>
		/// Holds the pinnable object registry for the array.
		/// </summary>
		PinnedArray<TYPE> _pinnedArray;

		/// <summary>
		/// Holds the reference to the native pointer.
		/// </summary>
		IntPtr _pointer;

		/// <summary>
		/// Holds a reference to the array.
		/// </summary>
		TYPE[] _array;

		/// <summary>
		/// Counts the pin references on the ponter.
		/// </summary>
		int _pinRefCount = 0;

		/// <summary>
		/// Initializes a new instance of the <see cref="JaldeBex.Marshal.ArrayPtrBlittable`1"/> class.
		/// </summary>
		/// <param name="array">Array.</param>
		public ArrayPtrBlittable(TYPE[] array)
		{
			_array = array;
			_pinnedArray = new PinnedArray<TYPE>(array);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JaldeBex.Marshal.ArrayPtrBlittable`1"/> class.
		/// </summary>
		/// <param name="pointer">Pointer.</param>
		public ArrayPtrBlittable(IntPtr pointer)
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
				// Without a managed array this instance wraps a native pointer. Types the factory
				// does not support fall back to the delegate-based accessors.
				if(_array == null)
					return (ValueReaderWriter == null)?
						ArrayPtrDelegates<TYPE>.Read(_pointer, index):
						ValueReaderWriter.Read(_pointer, index);
				else
					return _array[index];
			}
			set
			{
				// The setter uses the same split as the getter: native writes go through the
				// reader/writer or the delegates, and managed writes go straight into the array.
				if(_array == null)
				{
					if(ValueReaderWriter == null)
						ArrayPtrDelegates<TYPE>.Write(_pointer, index, value);
					else
						ValueReaderWriter.Write(_pointer, index, value);
				}
				else
					_array[index] = value;
			}
		}

		/// <summary>
		/// Pins the current pointer.
		/// </summary>
		/// <returns>Pinned object.</returns>
		public override JaldeBex.Marshal.IPin Pin()
		{
			// The count goes up on every Pin call and down in Unpin, which the returned pin calls
			// when it is disposed.
			++_pinRefCount;
			// A zero pointer means this wraps a managed array, so the array has to be pinned to
			// get a stable address. The arrayPin is handed on so it is released together with
			// the outer one.
			if(_pointer == IntPtr.Zero)
			{
				var arrayPin = _pinnedArray.Pin();
				return new Pin(arrayPin.Pointer, this, this.SyncObject, this, arrayPin);
			}
			else
				return new Pin(_pointer, this, this.SyncObject, this);
		}

		/// <summary>
		/// Converts the pointer into a .NET array.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="length">Length.</param>
		public override TYPE[] ToArray(int length)
		{
			var result = new TYPE[length];
			if(_array == null)
			{
				// Pinning around the read keeps the count balanced; for a native pointer the
				// address itself is returned unchanged.
				using(var pin = this.Pin())
				{
					return ValueReaderWriter == null?
						ArrayPtrDelegates<TYPE>.ToArray(pin.Pointer, length):
						ValueReaderWriter.ReadArray(pin.Pointer, length);
				}
			}
			else
			{
				// BlockCopy works in bytes, so the length is scaled by the element size: 3 ints
				// copy 12 bytes. It works only for primitive element types.
				Buffer.BlockCopy(_array, 0, result, 0, SizeOfElementType*length);
				return result;
			}
		}

		/// <summary>
		/// Releases the pin on the current reference.
		/// </summary>
		void IUnpinnable.Unpin()
		{
			--_pinRefCount;
		}

		/// <summary>
		/// Copies the content of the .NET array to the current pointer.
		/// </summary>
		/// <param name="array">Array.</param>
		public override void CopyFrom(TYPE[] array)
		{
			// With a native pointer the data is copied into native memory. With a managed array,
			// the branch below swaps in the new array and a new PinnedArray for it.
			if(_array == null)
			{
				using(var pin = this.Pin())
				{
					if(ValueReaderWriter == null)
						ArrayPtrDelegates<TYPE>.WriteArrayToPointer(array, pin.Pointer);
					else
						ValueReaderWriter.WriteArray(pin.Pointer, array);
				}
			}
			else
			{
				_array = array;
				_pinnedArray = new PinnedArray<TYPE>(_array);
			}
		}

		/// <summary>
		/// Pointer to the native array object that this object references.
		/// </summary>
		internal IntPtr Pointer { get { return _pointer; } }

		/// <summary>
		/// Array that this object references.
		/// </summary>
		internal TYPE[] Array { get { return _array; } }

		/// <summary>
		/// Throws an exception if the element type is not value type.
		/// </summary>
		static bool ThrowIfNotValueType()
		{
			// Runs once per TYPE through the static field initializer, so a reference element type
			// fails when the class is first used. The returned value is unused.
			if(!ElementType.IsValueType)
				throw new InvalidOperationException("Element type must be a value type");
			return false;
		}
	}
}
