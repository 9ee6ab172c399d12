using System;

namespace JaldeBex.Marshal
{
	/// <summary>
	/// Keeps a pinnable object at a fixed native address until it is released or disposed.
	/// </summary>
	public interface IPin : IPointer, IDisposable
	{
		/// <summary>
		/// Releases the pin. Disposing the pin does the same.
		/// </summary>
		void Release();
	}
}
