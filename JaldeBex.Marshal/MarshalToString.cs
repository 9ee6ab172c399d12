using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Reads strings from native memory; inside this namespace the name Marshal means the
	/// namespace, so the framework's Marshal is reached through here.
	/// </summary>
	static class MarshalToString
	{
		/// <summary>
		/// Reads UTF-16 chars up to the first null char.
		/// </summary>
		/// <param name="pointer">Address of the chars.</param>
		public static string PtrToStringUni(IntPtr pointer)
		{
			return System.Runtime.InteropServices.Marshal.PtrToStringUni(pointer);
		}

		/// <summary>
		/// Reads exactly length UTF-16 chars.
		/// </summary>
		/// <param name="pointer">Address of the chars.</param>
		/// <param name="length">Number of chars.</param>
		public static string PtrToStringUni(IntPtr pointer, int length)
		{
			return System.Runtime.InteropServices.Marshal.PtrToStringUni(pointer, length);
		}
	}
}
