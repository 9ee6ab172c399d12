using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Base of the array pointer implementations that ArrayPtr hands its work to.
	/// </summary>
	abstract class ArrayPtrBase<TYPE> : IPinnable
	{
		/// <summary>
		/// Element type.
		/// </summary>
		protected static readonly Type ElementType = typeof(TYPE);

		/// <summary>
		/// Native size of one element.
		/// </summary>
		protected static int SizeOfElementType { get { return SizeOfType.Get(ElementType); } }

		/// <summary>
		/// Lock object for the pins.
		/// </summary>
		readonly object _lock = new object();

		/// <summary>
		/// Gets the lock that the pins of this pointer hold while unpinning.
		/// </summary>
		public object SyncObject { get { return _lock; } }

		/// <summary>
		/// Holds the array item at specified index.
		/// </summary>
		/// <param name="index">Index of the array item to read or modify.</param>
		public abstract TYPE this[int index] { get; set; }

		/// <summary>
		/// Pins the current pointer.
		/// </summary>
		/// <returns>Pinned object.</returns>
		public abstract IPin Pin();

		/// <summary>
		/// Converts the pointer into a .NET array.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="length">Length.</param>
		public abstract TYPE[] ToArray(int length);

		/// <summary>
		/// Copies the content of the .NET array to the current pointer.
		/// </summary>
		/// <param name="array">Array.</param>
		public abstract void CopyFrom(TYPE[] array);
	}
}
