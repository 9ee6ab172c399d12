using System;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Double sized 8 bytes signed value reader/writer.
	/// </summary>
	class DoubleValueReaderWriter : ValueReaderWriter<double>
	{
		/// <summary>
		/// Reads value at specified memory address.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">The index of the value to be added to the address.</param>
		public override double Read(IntPtr address, int index)
		{
			// The 8 bytes are read as an integer and reinterpreted bit for bit, so NaN payloads
			// and negative zero come back unchanged.
			return BitConverter.Int64BitsToDouble( 
				System.Runtime.InteropServices.Marshal.ReadInt64(GetIndexAddress(address, index)));
		}

		/// <summary>
		/// Writes value at specified memory address.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">The index of the value to be added to the address.</param>
		/// <param name="value">Value.</param>
		public override void Write(IntPtr address, int index, double value)
		{
			// DoubleToInt64Bits keeps the exact IEEE 754 bit pattern, so Read returns the same
			// double that was written here.
			System.Runtime.InteropServices.Marshal.WriteInt64(GetIndexAddress(address, index), BitConverter.DoubleToInt64Bits(value));
		}

		/// <summary>
		/// Write an array values into the input memory address.
		/// </summary>
		/// <param name="address">Input memory address.</param>
		/// <param name="values">Values.</param>
		public override void WriteArray(IntPtr address, double[] values)
		{
			// Copies values.Length * 8 bytes; the native buffer must be at least that large.
			System.Runtime.InteropServices.Marshal.Copy(values, 0, address, values.Length);
		}

		/// <summary>
		/// Reads an array values from the input memory address.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="address">Input memory address.</param>
		/// <param name="size">Size of the array to be read.</param>
		public override double[] ReadArray(IntPtr address, int size)
		{
			var result = new double[size];
			// size is an element count: 2 doubles read 16 bytes.
			System.Runtime.InteropServices.Marshal.Copy(address, result, 0, size);
			return result;
		}
	}
}
