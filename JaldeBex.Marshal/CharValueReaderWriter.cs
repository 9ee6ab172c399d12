using System;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Char sized 2 bytes signed value reader/writer.
	/// </summary>
	class CharValueReaderWriter : ValueReaderWriter<char>
	{
		/// <summary>
		/// Read a value from the input address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		public override char Read(IntPtr address, int index)
		{
			// The char is read as a raw 16-bit value, so the bits pass through unchanged;
			// GetIndexAddress is given the item index, not a byte offset.
			return (char)System.Runtime.InteropServices.Marshal.ReadInt16(GetIndexAddress(address, index));
		}

		/// <summary>
		/// Write value to address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		/// <param name="value">Value.</param>
		public override void Write(IntPtr address, int index, char value)
		{
			// Casting to short keeps all 16 bits, so a char above 0x7FFF is stored with the same
			// bit pattern it had in managed code.
			System.Runtime.InteropServices.Marshal.WriteInt16(GetIndexAddress(address, index), (short)value);
		}

		/// <summary>
		/// Write an array values into the input memory address.
		/// </summary>
		/// <param name="address">Input memory address.</param>
		/// <param name="values">Values.</param>
		public override void WriteArray(IntPtr address, char[] values)
		{
			// Copies every element of the array; the native block must hold at least values.Length
			// chars, two bytes each.
			System.Runtime.InteropServices.Marshal.Copy(values, 0, address, values.Length);
		}

		/// <summary>
		/// Reads an array values from the input memory address.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="address">Input memory address.</param>
		/// <param name="size">Size of the array to be read.</param>
		public override char[] ReadArray(IntPtr address, int size)
		{
			var result = new char[size];
			// size counts elements, not bytes: 4 chars read 8 bytes. A size of 0 gives an empty
			// array.
			System.Runtime.InteropServices.Marshal.Copy(address, result, 0, size);
			return result;
		}
	}
}
