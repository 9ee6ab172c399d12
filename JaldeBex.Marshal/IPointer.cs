using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Object that refers to native memory through a pointer.
	/// </summary>
	public interface IPointer
	{
		/// <summary>
		/// Gets the native pointer.
		/// </summary>
		IntPtr Pointer { get; }
	}
}
