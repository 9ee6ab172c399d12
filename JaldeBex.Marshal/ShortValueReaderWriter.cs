using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Short sized 2 bytes signed value reader/writer.
	/// </summary>
	class ShortValueReaderWriter : ValueReaderWriter<short>
	{
		/// <summary>
		/// Read a value from the input address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		public override short Read(IntPtr address, int index)
		{
			return System.Runtime.InteropServices.Marshal.ReadInt16(GetIndexAddress(address, index));
		}

		/// <summary>
		/// Write value to address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		/// <param name="value">Value.</param>
		public override void Write(IntPtr address, int index, short value)
		{
			System.Runtime.InteropServices.Marshal.WriteInt16(GetIndexAddress(address, index), value);
		}

		/// <summary>
		/// Write an array values into the input memory address.
		/// </summary>
		/// <param name="address">Input memory address.</param>
		/// <param name="values">Values.</param>
		public override void WriteArray(IntPtr address, short[] values)
		{
			System.Runtime.InteropServices.Marshal.Copy(values, 0, address, values.Length);
		}

		/// <summary>
		/// Reads an array values from the input memory address.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="address">Input memory address.</param>
		/// <param name="size">Size of the array to be read.</param>
		public override short[] ReadArray(IntPtr address, int size)
		{
			var result = new short[size];
			System.Runtime.InteropServices.Marshal.Copy(address, result, 0, size);
			return result;
		}
	}
}
