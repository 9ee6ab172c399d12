using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Bool sized 1 byte value reader/writer.
	/// </summary>
	class BoolValueReaderWriter : ValueReaderWriter<bool>
	{
		/// <summary>
		/// Read a value from the input address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		public override bool Read(IntPtr address, int index)
		{
			// Any nonzero byte reads as true.
			return System.Runtime.InteropServices.Marshal.ReadByte(GetIndexAddress(address, index)) != 0;
		}

		/// <summary>
		/// Write value to address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		/// <param name="value">Value.</param>
		public override void Write(IntPtr address, int index, bool value)
		{
			System.Runtime.InteropServices.Marshal.WriteByte(GetIndexAddress(address, index), value? (byte)1: (byte)0);
		}

		/// <summary>
		/// Write an array values into the input memory address.
		/// </summary>
		/// <param name="address">Input memory address.</param>
		/// <param name="values">Values.</param>
		public override void WriteArray(IntPtr address, bool[] values)
		{
			var index = 0;
			foreach(var value in values)
				this.Write(address, index++, value);
		}

		/// <summary>
		/// Reads an array values from the input memory address.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="address">Input memory address.</param>
		/// <param name="size">Size of the array to be read.</param>
		public override bool[] ReadArray(IntPtr address, int size)
		{
			var result = new bool[size];
			for(var i = 0; i < size; ++i)
				result[i] = this.Read(address, i);
			return result;
		}
	}
}
