using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// The .NET types that the native standard types map to.
	/// </summary>
	static class StandardTypes
	{
		public static readonly Type Bool = typeof(bool);
		public static readonly Type Byte = typeof(byte);
		public static readonly Type Short = typeof(short);
		public static readonly Type Char = typeof(char);
		public static readonly Type Int = typeof(int);
		public static readonly Type Long = typeof(long);
		public static readonly Type Double = typeof(double);
		public static readonly Type Size_t = typeof(int);
		public static readonly Type Enum = typeof(System.Enum);
	}
}
