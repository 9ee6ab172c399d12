using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Reads and writes items of any value type at native addresses. Types with a value
	/// reader/writer go through it; the rest are marshalled as structures.
	/// </summary>
	static class ArrayPtrDelegates<TYPE>
	{
		/// <summary>
		/// Reader/writer of the type, or null.
		/// </summary>
		static readonly ValueReaderWriter<TYPE> ValueReaderWriter = ValueReaderWriterFactory.Create<TYPE>();

		/// <summary>
		/// Native size of one item.
		/// </summary>
		static readonly int SizeOfElementType = SizeOfType.Get(typeof(TYPE));

		/// <summary>
		/// Reads the index:th item at the address.
		/// </summary>
		public static readonly Func<IntPtr, int, TYPE> Read = (ValueReaderWriter != null)?
			(Func<IntPtr, int, TYPE>)ValueReaderWriter.Read:
			(address, index) => (TYPE)System.Runtime.InteropServices.Marshal.PtrToStructure(GetIndexAddress(address, index), typeof(TYPE));

		/// <summary>
		/// Writes the index:th item at the address.
		/// </summary>
		public static readonly Action<IntPtr, int, TYPE> Write = (ValueReaderWriter != null)?
			(Action<IntPtr, int, TYPE>)ValueReaderWriter.Write:
			(address, index, value) => System.Runtime.InteropServices.Marshal.StructureToPtr(value, GetIndexAddress(address, index), false);

		/// <summary>
		/// Reads length items from the address into a new array.
		/// </summary>
		public static TYPE[] ToArray(IntPtr address, int length)
		{
			if(ValueReaderWriter != null)
				return ValueReaderWriter.ReadArray(address, length);
			var result = new TYPE[length];
			for(var i = 0; i < length; ++i)
				result[i] = Read(address, i);
			return result;
		}

		/// <summary>
		/// Writes every item of the array to the address.
		/// </summary>
		public static void WriteArrayToPointer(TYPE[] array, IntPtr address)
		{
			if(ValueReaderWriter != null)
				ValueReaderWriter.WriteArray(address, array);
			else
				for(var i = 0; i < array.Length; ++i)
					Write(address, i, array[i]);
		}

		/// <summary>
		/// Gets the address of the index:th item.
		/// </summary>
		static IntPtr GetIndexAddress(IntPtr address, int index)
		{
			return new IntPtr(address.ToInt64() + (long)index * SizeOfElementType);
		}
	}
}
