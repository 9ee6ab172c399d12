namespace JaldeBex.Marshal
{
	/// <summary>
	/// Object that can be pinned to a native address, for example to be passed to native code.
	/// </summary>
	public interface IPinnable
	{
		/// <summary>
		/// Pins the object. The returned pin holds the native address and must be disposed.
		/// </summary>
		IPin Pin();
	}
}
