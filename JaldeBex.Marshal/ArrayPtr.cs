using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Pointer to an array of TYPE: either a .NET array that is pinned while native code uses it,
	/// or an array already in native memory. Generated assemblies use it for pointer and array
	/// parameters, fields and variables.
	/// </summary>
	public class ArrayPtr<TYPE> : IPinnable
	{
		/// <summary>
		/// The implementation for the element type, shared by copies.
		/// </summary>
		ArrayPtrBase<TYPE> _inner;

		/// <summary>
		/// Create an array pointer over an empty array.
		/// </summary>
		public ArrayPtr()
			: this(new TYPE[0])
		{
		}

		/// <summary>
		/// Create an array pointer over a zeroed array of the specified size.
		/// </summary>
		/// <param name="size">Number of elements.</param>
		public ArrayPtr(int size)
			: this(new TYPE[size])
		{
		}

		/// <summary>
		/// Create an array pointer over a .NET array, which is pinned while the pointer is pinned.
		/// </summary>
		/// <param name="array">The array that is wrapped by the pointer.</param>
		public ArrayPtr(TYPE[] array)
		{
			_inner = CreateInner(array, IntPtr.Zero);
		}

		/// <summary>
		/// Create an array pointer over native memory that is already allocated.
		/// </summary>
		/// <param name="pointer">Address of the first element.</param>
		public ArrayPtr(IntPtr pointer)
		{
			_inner = CreateInner(null, pointer);
		}

		/// <summary>
		/// Copy constructor: the copy refers to the same array.
		/// </summary>
		/// <param name="other">The array pointer to copy.</param>
		protected ArrayPtr(ArrayPtr<TYPE> other)
		{
			_inner = other._inner;
		}

		/// <summary>
		/// Holds the array item at specified index.
		/// </summary>
		/// <param name="index">Index of the array item to read or modify.</param>
		public TYPE this[int index]
		{
			get { return _inner[index]; }
			set { _inner[index] = value; }
		}

		/// <summary>
		/// Pins the array; the pin holds its native address and must be disposed.
		/// </summary>
		public IPin Pin()
		{
			return _inner.Pin();
		}

		/// <summary>
		/// Reads the first length elements into a new .NET array.
		/// </summary>
		/// <param name="length">Number of elements.</param>
		public TYPE[] ToArray(int length)
		{
			return _inner.ToArray(length);
		}

		/// <summary>
		/// Copies the array into native memory, or for a pointer over a .NET array, takes it as the
		/// new array.
		/// </summary>
		/// <param name="array">The array to copy from.</param>
		public void CopyFrom(TYPE[] array)
		{
			_inner.CopyFrom(array);
		}

		/// <summary>
		/// Creates the implementation for the element type: value types are held in place, and
		/// pinnable wrappers as pointers.
		/// </summary>
		static ArrayPtrBase<TYPE> CreateInner(TYPE[] array, IntPtr pointer)
		{
			if(typeof(TYPE).IsValueType)
				return (array != null)? new ArrayPtrBlittable<TYPE>(array): new ArrayPtrBlittable<TYPE>(pointer);
			return (array != null)? new ArrayPtrPinnable<TYPE>(array): new ArrayPtrPinnable<TYPE>(pointer);
		}
	}
}
