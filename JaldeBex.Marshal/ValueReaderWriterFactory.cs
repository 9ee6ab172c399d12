using System;
using System.Runtime.InteropServices;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Creates value reader/writer instances for certain data types.
	/// </summary>
	static class ValueReaderWriterFactory
	{
		/// <summary>
		/// Enum type.
		/// </summary>
		static readonly Type EnumType = typeof(Enum);

		/// <summary>
		/// Create a value reader/writer for the specified type. Returns
		/// null if the type is not supported.
		/// </summary>
		public static ValueReaderWriter<TYPE> Create<TYPE>()
		{
			var t = typeof(TYPE);
			ValueReaderWriter<TYPE> result = null;
			// The exact type is compared first, so only the listed primitives and enums get a
			// reader/writer. Any other type returns null, and callers use the delegate path
			// instead.
			if(t == StandardTypes.Bool)
				result = new BoolValueReaderWriter() as ValueReaderWriter<TYPE>;
			else if(t == StandardTypes.Byte)
				result = new ByteValueReaderWriter() as ValueReaderWriter<TYPE>;
			else if(t == StandardTypes.Short)
				result = new ShortValueReaderWriter() as ValueReaderWriter<TYPE>;
			else if(t == StandardTypes.Char)
				result = new CharValueReaderWriter() as ValueReaderWriter<TYPE>;
			else if(t == StandardTypes.Int)
				result = new IntValueReaderWriter() as ValueReaderWriter<TYPE>;
			else if(t == StandardTypes.Long)
				result = new LongValueReaderWriter() as ValueReaderWriter<TYPE>;
			else if(t == StandardTypes.Double)
				result = new DoubleValueReaderWriter() as ValueReaderWriter<TYPE>;
			else if(t == StandardTypes.Size_t)
				result = new IntValueReaderWriter() as ValueReaderWriter<TYPE>;
			else if(EnumType.IsAssignableFrom(t))
				result = new EnumValueReaderWriter<TYPE>();
			// For a type that is not supported, result stays null.
			return result;
		}
	}
}
