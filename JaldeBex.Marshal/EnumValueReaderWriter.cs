using System;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Generic enum value reader/writer.
	/// </summary>
	class EnumValueReaderWriter<TYPE> : ValueReaderWriter<TYPE>
	{
		/// <summary>
		/// Read the value from the specified memoyr address.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		public override TYPE Read(IntPtr address, int index)
		{
			// Enums are always read as 4-byte ints, whatever the underlying type of TYPE is.
			var val = System.Runtime.InteropServices.Marshal.ReadInt32(GetIndexAddress(address, index));
			// Boxing the int and unboxing it to TYPE works only when the enum's underlying type is
			// int; other underlying types make this cast throw.
			return (TYPE)(object)val;
		}

		/// <summary>
		/// Write a value to the specified memory location.
		/// </summary>
		/// <param name="address">Address.</param>
		/// <param name="index">Index.</param>
		/// <param name="value">Value.</param>
		public override void Write(IntPtr address, int index, TYPE value)
		{
			// The same rule applies in reverse: the boxed enum must unbox to int, and exactly 4
			// bytes are written per item.
			System.Runtime.InteropServices.Marshal.WriteInt32(GetIndexAddress(address, index), (int)(object)value);
		}

		/// <summary>
		/// Write an array values into the input memory address.
		/// </summary>
		/// <param name="address">Input memory address.</param>
		/// <param name="values">Values.</param>
		public override void WriteArray(IntPtr address, TYPE[] values)
		{
			// Items are written one by one because an enum array cannot be handed to Marshal.Copy.
			// An empty array writes nothing.
			var index = 0;
			foreach(var value in values)
			{
				this.Write(address, index++, value);
			}
		}

		/// <summary>
		/// Reads an array values from the input memory address.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="address">Input memory address.</param>
		/// <param name="size">Size of the array to be read.</param>
		public override TYPE[] ReadArray(IntPtr address, int size)
		{
			// Each item is read separately and converted, since enums have no bulk copy. A size of
			// 0 returns an empty array.
			var result = new TYPE[size];
			for(var i = 0; i < size; ++i)
				result[i] = this.Read(address, i);
			return result;
		}
	}
}
