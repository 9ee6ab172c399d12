using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Reads and writes values of one type at native addresses.
	/// </summary>
	abstract class ValueReaderWriter<TYPE>
	{
		/// <summary>
		/// Native size of one item.
		/// </summary>
		static readonly int SizeOfItem = SizeOfType.Get(typeof(TYPE));

		/// <summary>
		/// Read a value from the input address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		public abstract TYPE Read(IntPtr address, int index);

		/// <summary>
		/// Write value to address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		/// <param name="value">Value.</param>
		public abstract void Write(IntPtr address, int index, TYPE value);

		/// <summary>
		/// Write an array values into the input memory address.
		/// </summary>
		/// <param name="address">Input memory address.</param>
		/// <param name="values">Values.</param>
		public abstract void WriteArray(IntPtr address, TYPE[] values);

		/// <summary>
		/// Reads an array values from the input memory address.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="address">Input memory address.</param>
		/// <param name="size">Size of the array to be read.</param>
		public abstract TYPE[] ReadArray(IntPtr address, int size);

		/// <summary>
		/// Gets the address of the index:th item.
		/// </summary>
		/// <param name="address">Address of the first item.</param>
		/// <param name="index">Index of the item.</param>
		protected static IntPtr GetIndexAddress(IntPtr address, int index)
		{
			return new IntPtr(address.ToInt64() + (long)index * SizeOfItem);
		}
	}
}
