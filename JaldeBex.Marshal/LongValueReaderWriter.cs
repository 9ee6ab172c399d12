using System;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Long sized 8 bytes signed value reader/writer.
	/// </summary>
	class LongValueReaderWriter : ValueReaderWriter<long>
	{
		/// <summary>
		/// read the value from the address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		public override long Read(IntPtr address, int index)
		{
			// Reads 8 bytes regardless of platform, so this matches a native 64-bit integer, not a
			// native long that may be 4 bytes.
			return System.Runtime.InteropServices.Marshal.ReadInt64(GetIndexAddress(address, index));
		}

		/// <summary>
		/// Write the specified value to address, index:th item.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		/// <param name="value">Value.</param>
		public override void Write(IntPtr address, int index, long value)
		{
			// Writes all 8 bytes of the value at the index:th item; the native item size must be 8
			// bytes to stay aligned with Read.
			System.Runtime.InteropServices.Marshal.WriteInt64(GetIndexAddress(address, index), value);
		}

		/// <summary>
		/// Write an array values into the input memory address.
		/// </summary>
		/// <param name="address">Input memory address.</param>
		/// <param name="values">Values.</param>
		public override void WriteArray(IntPtr address, long[] values)
		{
			// Copies values.Length * 8 bytes, so 2 longs fill 16 bytes of native memory.
			System.Runtime.InteropServices.Marshal.Copy(values, 0, address, values.Length);
		}

		/// <summary>
		/// Reads an array values from the input memory address.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="address">Input memory address.</param>
		/// <param name="size">Size of the array to be read.</param>
		public override long[] ReadArray(IntPtr address, int size)
		{
			var result = new long[size];
			// size is an element count; reading 5 longs consumes 40 bytes starting at the address.
			System.Runtime.InteropServices.Marshal.Copy(address, result, 0, size);
			return result;
		}
	}
}
