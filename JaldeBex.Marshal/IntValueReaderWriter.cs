using System.Runtime.InteropServices;
using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Int sized 4 bytes signed value reader/writer.
	/// </summary>
	class IntValueReaderWriter : ValueReaderWriter<int>
	{
		/// <summary>
		/// Read the value at specified address.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">INdex of the item to be read.</param>
		public override int Read(IntPtr address, int index)
		{
			// Reads 4 bytes at the index:th item; the address is expected to point to a block of
			// 32-bit items.
			return System.Runtime.InteropServices.Marshal.ReadInt32(GetIndexAddress(address, index));
		}

		/// <summary>
		/// Write the value at specified address.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">INdex of the item to be written.</param>
		/// <param name="value">Value.</param>
		public override void Write(IntPtr address, int index, int value)
		{
			// Writes exactly 4 bytes, so neighbouring items in the native block are left
			// unchanged.
			System.Runtime.InteropServices.Marshal.WriteInt32(GetIndexAddress(address, index), value);
		}

		/// <summary>
		/// Write an array values into the input memory address.
		/// </summary>
		/// <param name="address">Input memory address.</param>
		/// <param name="values">Values.</param>
		public override void WriteArray(IntPtr address, int[] values)
		{
			// The whole array is copied; the destination must have room for values.Length * 4 bytes,
			// or memory past it is overwritten.
			System.Runtime.InteropServices.Marshal.Copy(values, 0, address, values.Length);
		}

		/// <summary>
		/// Reads an array values from the input memory address.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="address">Input memory address.</param>
		/// <param name="size">Size of the array to be read.</param>
		public override int[] ReadArray(IntPtr address, int size)
		{
			var result = new int[size];
			// size is an element count: 3 ints read 12 bytes from the address. A negative size
			// fails when the array is allocated.
			System.Runtime.InteropServices.Marshal.Copy(address, result, 0, size);
			return result;
		}
	}
}
