using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Copies native memory.
	/// </summary>
	static class MemCopy
	{
		/// <summary>
		/// Copies size bytes from source to destination. The blocks must not overlap.
		/// </summary>
		/// <param name="source">Source address.</param>
		/// <param name="destination">Destination address.</param>
		/// <param name="size">Number of bytes.</param>
		public static unsafe void Copy(IntPtr source, IntPtr destination, int size)
		{
			Buffer.MemoryCopy(source.ToPointer(), destination.ToPointer(), size, size);
		}
	}
}
